// Stand-in for XNA Framework 3.1's CullMode (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public enum CullMode
    {
        None = 1,
        CullClockwiseFace = 2,
        CullCounterClockwiseFace = 3
    }
}
