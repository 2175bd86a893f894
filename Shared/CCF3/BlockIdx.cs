using System;

namespace Shared.CCF3
{
    /// <summary>
    /// Index of a block of the model. Its text form "X_Y" names the block's files
    /// ("X_Y.ccg", "X_Y.ccb"); new BlockIdx(name) reads it back from such a name.
    /// </summary>
    public class BlockIdx : IdxBase<short, BlockIdx>
    {
        public BlockIdx(int x, int y) : base((short)x, (short)y)
        {
        }

        public BlockIdx(string name) : base(name)
        {
        }
    }
}
