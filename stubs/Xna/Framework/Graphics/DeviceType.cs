// Stand-in for XNA Framework 3.1's DeviceType (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public enum DeviceType
    {
        Hardware = 1,
        Reference = 2,
        NullReference = 4
    }
}
