namespace Shared.Classes
{
    /// <summary>
    /// An axis-aligned rectangle given by its left/top corner and its size; right and bottom
    /// follow from them.
    /// </summary>
    public class BoundingBox2D
    {
        /// <summary>The empty rectangle (negative size).</summary>
        public static BoundingBox2D EMTPY
        {
            get { return new BoundingBox2D { Width = -1f, Height = -1f }; }
        }

        public float left;
        public float top;

        public float Width { get; set; }
        public float Height { get; set; }

        public float right
        {
            get { return left + Width; }
        }

        public float bottom
        {
            get { return top + Height; }
        }

        /// <summary>
        /// Whether the model point lies in the rectangle, taken in the horizontal plane: X and Z
        /// when Y is up (<see cref="Location.UpAxis"/>), else X and Y.
        /// </summary>
        public bool Contains(SlimMath.Vector3 point)
        {
            if (isEmtpy())
                return false;
            float b = Location.UpAxis == CoordinateSystemAxis.Y ? point.Z : point.Y;
            return point.X >= System.Math.Min(left, right) && point.X <= System.Math.Max(left, right)
                && b >= System.Math.Min(top, bottom) && b <= System.Math.Max(top, bottom);
        }

        public bool isEmtpy()
        {
            return Width < 0f || Height < 0f;
        }

        public override string ToString()
        {
            return "[" + left + ", " + top + ", " + Width + " x " + Height + "]";
        }
    }
}
