// Stand-in for XNA Framework 3.1's DisplayMode: the primary screen's size (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public class DisplayMode
    {
        internal DisplayMode(int width, int height, SurfaceFormat format, int refreshRate)
        {
            Width = width;
            Height = height;
            Format = format;
            RefreshRate = refreshRate;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public SurfaceFormat Format { get; private set; }
        public int RefreshRate { get; private set; }
        public float AspectRatio => Height == 0 ? 0f : (float)Width / Height;
    }
}
