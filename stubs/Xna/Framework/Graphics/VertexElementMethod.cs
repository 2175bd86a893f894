// Stand-in for XNA Framework 3.1's VertexElementMethod (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public enum VertexElementMethod
    {
        Default = 0
    }
}
