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
