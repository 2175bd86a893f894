// Stand-in for XNA Framework 3.1's SpriteBlendMode (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteBlendMode
    {
        None,
        AlphaBlend,
        Additive
    }
}
