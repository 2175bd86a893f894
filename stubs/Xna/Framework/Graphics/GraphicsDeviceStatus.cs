// Stand-in for XNA Framework 3.1's GraphicsDeviceStatus (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public enum GraphicsDeviceStatus
    {
        Normal,
        Lost,
        NotReset
    }
}
