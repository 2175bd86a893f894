using Shared.CCF3;

namespace Shared.Interfaces
{
    /// <summary>
    /// Gives the blocks of the loaded model by index.
    /// </summary>
    public interface IBlockManager
    {
        IBlock GetBlock(BlockIdx blockIdx);
    }
}
