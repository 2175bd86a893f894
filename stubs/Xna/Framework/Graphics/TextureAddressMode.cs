// Stand-in for XNA Framework 3.1's TextureAddressMode (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public enum TextureAddressMode
    {
        Wrap = 1,
        Mirror = 2,
        Clamp = 3,
        Border = 4,
        MirrorOnce = 5
    }
}
