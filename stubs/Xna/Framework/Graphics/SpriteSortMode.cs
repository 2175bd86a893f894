// Stand-in for XNA Framework 3.1's SpriteSortMode (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteSortMode
    {
        Deferred,
        Immediate,
        Texture,
        BackToFront,
        FrontToBack
    }
}
