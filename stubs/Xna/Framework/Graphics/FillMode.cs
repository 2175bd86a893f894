// Stand-in for XNA Framework 3.1's FillMode (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public enum FillMode
    {
        Point = 1,
        WireFrame = 2,
        Solid = 3
    }
}
