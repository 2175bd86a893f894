// Stand-in for XNA Framework 3.1's PresentOptions (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    [System.Flags]
    public enum PresentOptions
    {
        None = 0,
        DiscardDepthStencil = 2
    }
}
