// Stand-in for XNA Framework 3.1's ResourceType (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public enum ResourceType
    {
        DepthStencilBuffer = 1,
        Texture2D = 3,
        Texture3D = 4,
        TextureCube = 5,
        RenderTarget = 8
    }
}
