using System;
using Shared.Classes;
using Shared.Interfaces;

namespace Shared.CCF3.Rastering
{
    /// <summary>
    /// The square raster of a point cloud: squares of SquareLength, counted from origin (a geo
    /// coordinate) like blocks (1 is the first square at or above the origin, -1 the first below;
    /// no 0).
    /// </summary>
    public class SquareRasteringHelper
    {
        public readonly IVertex origin;
        private readonly decimal _squareLength;
        private readonly bool _bYUp;

        public SquareRasteringHelper(IVertex origin, decimal squareLength, bool bYUp)
        {
            if (squareLength <= 0)
                throw new ArgumentException("The square length must be positive");
            this.origin = origin;
            _squareLength = squareLength;
            _bYUp = bYUp;
        }

        /// <summary>
        /// Turns a geo coordinate (height in Z) into a coordinate relative to the origin, in the
        /// axis order of the model (height in Y, X negated, when the model's up axis is Y).
        /// </summary>
        public void TransformCoordinate_GeoToModel(IVertex v)
        {
            decimal x = v.X - origin.X;
            decimal y = v.Y - origin.Y;
            decimal z = v.Z;
            v.X = _bYUp ? -x : x;
            if (_bYUp)
            {
                v.Y = z;
                v.Z = y;
            }
            else
            {
                v.Y = y;
                v.Z = z;
            }
        }

        /// <summary>
        /// The square of a coordinate made by TransformCoordinate_GeoToModel.
        /// </summary>
        public GlobalSquareIdx GetIndex(IVertex v)
        {
            return new GlobalSquareIdx(GetIndex(v.X), GetIndex(_bYUp ? v.Z : v.Y));
        }

        private int GetIndex(decimal d)
        {
            int i = 1 + (int)(Math.Abs(d) / _squareLength);
            return d < 0 ? -i : i;
        }
    }
}
