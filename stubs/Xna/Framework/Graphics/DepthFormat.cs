// Stand-in for XNA Framework 3.1's DepthFormat (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public enum DepthFormat
    {
        Unknown = -1,
        Depth15Stencil1 = 56,
        Depth16 = 54,
        Depth24 = 51,
        Depth24Stencil4 = 50,
        Depth24Stencil8 = 48,
        Depth24Stencil8Single = 49,
        Depth32 = 52
    }
}
