// Stand-in for XNA Framework 3.1's IndexElementSize (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public enum IndexElementSize
    {
        SixteenBits,
        ThirtyTwoBits
    }
}
