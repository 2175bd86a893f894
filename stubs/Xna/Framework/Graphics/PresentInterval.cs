// Stand-in for XNA Framework 3.1's PresentInterval (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public enum PresentInterval
    {
        Default = 0,
        One = 1,
        Two = 2,
        Immediate = -2147483648
    }
}
