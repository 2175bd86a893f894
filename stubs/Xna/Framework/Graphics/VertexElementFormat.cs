// Stand-in for XNA Framework 3.1's VertexElementFormat (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public enum VertexElementFormat
    {
        Single = 0,
        Vector2 = 1,
        Vector3 = 2,
        Vector4 = 3,
        Color = 4,
        Byte4 = 5,
        Short2 = 6,
        Short4 = 7,
        HalfVector2 = 15,
        HalfVector4 = 16,
        Unused = 17
    }
}
