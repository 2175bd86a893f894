using System;

namespace Shared.CCF3
{
    /// <summary>
    /// Properties of a whole block geometry; Use32BitIndices means its index buffer holds 32-bit
    /// indices (otherwise 16-bit).
    /// </summary>
    [Flags]
    public enum BlockBitMask
    {
        Use32BitIndices = 1 << 0
    }
}
