// Stand-in for XNA Framework 3.1's FilterOptions (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    [System.Flags]
    public enum FilterOptions
    {
        None = 1,
        Point = 2,
        Linear = 3,
        Triangle = 4,
        Box = 5,
        Dither = 524288
    }
}
