// Stand-in for XNA Framework 3.1's RenderTargetUsage (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public enum RenderTargetUsage
    {
        DiscardContents,
        PreserveContents,
        PlatformContents
    }
}
