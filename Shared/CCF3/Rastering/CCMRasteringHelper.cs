using System;

namespace Shared.CCF3.Rastering
{
    /// <summary>
    /// A large model's header is split into heaps (model_X_Y.ccm), each covering BlocksPerCCM x
    /// BlocksPerCCM blocks; the index of a heap counts like a block index (no 0 on an axis).
    /// </summary>
    public static class CCMRasteringHelper
    {
        public const int BlocksPerCCM = 10;

        /// <summary>
        /// The index of the heap that holds the block (e.g. blocks 1..10 lie in heap 1, blocks
        /// -1..-10 in heap -1, block 11 in heap 2).
        /// </summary>
        public static BlockIdx GetCCMIdx(BlockIdx blockIdx)
        {
            return new BlockIdx(GetCCMIdx(blockIdx.X), GetCCMIdx(blockIdx.Y));
        }

        private static int GetCCMIdx(int iBlock)
        {
            if (iBlock == 0)
                throw new ArgumentException("Block index 0 does not exist");
            int iCcm = (Math.Abs(iBlock) - 1) / BlocksPerCCM + 1;
            return iBlock < 0 ? -iCcm : iCcm;
        }
    }
}
