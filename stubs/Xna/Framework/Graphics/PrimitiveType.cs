// Stand-in for XNA Framework 3.1's PrimitiveType (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public enum PrimitiveType
    {
        PointList = 1,
        LineList = 2,
        LineStrip = 3,
        TriangleList = 4,
        TriangleStrip = 5,
        TriangleFan = 6
    }
}
