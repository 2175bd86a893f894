/*
 * Binds the generic rectangle to short coordinates indexed by BlockIdx; the constructors only
 * forward, and the casts pick the base overload.
 */
using Shared.CCF3;

namespace MelnoNo.BasicRuntime.Geometry
{
    /// <summary>
    /// Eine Rechteck mit BlockIdx
    /// </summary>
    public class RectangleBlockGrid : Rectangle<short, BlockIdx>
    {
        #region CTOR
        public RectangleBlockGrid(BlockIdx minBlock, BlockIdx maxBlock) : base((IdxBase<short, BlockIdx>)minBlock, (IdxBase<short, BlockIdx>)maxBlock) { }
        public RectangleBlockGrid() : base() { }
        /// <summary>
        /// The base constructor reads these arguments as min X, min Y, width and height.
        /// </summary>
        public RectangleBlockGrid(int minValue, int maxBlock, int maxValue, int iHeight) : base(minValue, maxBlock, maxValue, iHeight) { }
        public RectangleBlockGrid(RectangleBlockGrid rectViewFrustum) : base((Rectangle<short, BlockIdx>)rectViewFrustum) { }

        #endregion
    }
}
