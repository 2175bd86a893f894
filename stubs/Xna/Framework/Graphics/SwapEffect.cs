// Stand-in for XNA Framework 3.1's SwapEffect (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public enum SwapEffect
    {
        Default = 0,
        Discard = 1,
        Flip = 2,
        Copy = 3
    }
}
