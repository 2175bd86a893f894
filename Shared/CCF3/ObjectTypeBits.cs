using System;

namespace Shared.CCF3
{
    /// <summary>
    /// Kinds of object a primitive of the model belongs to, as bits; a part carries the union of
    /// its kinds. LayerNoColorsS marks parts that are drawn without per-vertex colours.
    /// </summary>
    [Flags]
    public enum ObjectTypeBits : long
    {
        Polygon = 1L << 0,
        Line = 1L << 1,
        Point = 1L << 2,
        Surface = 1L << 3,
        LayerNoColorsS = 1L << 30,
        ALL = ~0L
    }
}
