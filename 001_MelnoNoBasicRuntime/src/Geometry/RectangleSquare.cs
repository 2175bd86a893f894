/*
 * Binds the generic rectangle to int coordinates indexed by GlobalSquareIdx; the constructors only
 * forward, and the casts pick the base overload.
 */
using Shared.CCF3;

namespace MelnoNo.BasicRuntime.Geometry
{
    /// <summary>
    /// Eine Rechteck mit GlobalSquareIdx
    /// </summary>
    public class RectangleSquare : Rectangle<int, GlobalSquareIdx>
    {
        #region CTOR
        public RectangleSquare(GlobalSquareIdx minBlock, GlobalSquareIdx maxBlock) : base((IdxBase<int, GlobalSquareIdx>)minBlock, (IdxBase<int, GlobalSquareIdx>)maxBlock) { }
        public RectangleSquare() : base() { }
        /// <summary>
        /// The base constructor reads these arguments as min X, min Y, width and height.
        /// </summary>
        public RectangleSquare(int minValue, int maxBlock, int maxValue, int iHeight) : base(minValue, maxBlock, maxValue, iHeight) { }
        public RectangleSquare(RectangleSquare rectViewFrustum) : base((Rectangle<int, GlobalSquareIdx>)rectViewFrustum) { }

        #endregion
    }
}
