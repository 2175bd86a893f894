// Stand-in for XNA Framework 3.1's TextureUsage (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    [System.Flags]
    public enum TextureUsage
    {
        None = 0,
        AutoGenerateMipMap = 1024,
        Linear = 1073741824,
        Tiled = -2147483648
    }
}
