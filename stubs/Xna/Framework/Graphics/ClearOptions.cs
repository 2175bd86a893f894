// Stand-in for XNA Framework 3.1's ClearOptions (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    [System.Flags]
    public enum ClearOptions
    {
        Target = 1,
        DepthBuffer = 2,
        Stencil = 4
    }
}
