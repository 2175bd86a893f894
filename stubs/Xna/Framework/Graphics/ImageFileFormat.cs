// Stand-in for XNA Framework 3.1's ImageFileFormat (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public enum ImageFileFormat
    {
        Bmp = 0,
        Jpg = 1,
        Tga = 2,
        Png = 3,
        Dds = 4
    }
}
