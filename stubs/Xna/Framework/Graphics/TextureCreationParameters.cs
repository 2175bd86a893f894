// Stand-in for XNA Framework 3.1's TextureCreationParameters (0 width/height/levels: take them from the file) (see README).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    [Serializable]
    public struct TextureCreationParameters
    {
        public TextureCreationParameters(int width, int height, int depth, int mipLevels, SurfaceFormat format,
                                         TextureUsage textureUsage, Color colorKey, FilterOptions filter, FilterOptions mipFilter)
        {
            Width = width;
            Height = height;
            Depth = depth;
            MipLevels = mipLevels;
            Format = format;
            TextureUsage = textureUsage;
            ColorKey = colorKey;
            Filter = filter;
            MipFilter = mipFilter;
        }

        public static TextureCreationParameters Default =>
            new TextureCreationParameters(0, 0, 0, 0, SurfaceFormat.Unknown, TextureUsage.None, Color.TransparentBlack,
                                          FilterOptions.Dither | FilterOptions.Triangle, FilterOptions.Box);

        public int Width { get; set; }
        public int Height { get; set; }
        public int Depth { get; set; }
        public int MipLevels { get; set; }
        public SurfaceFormat Format { get; set; }
        public TextureUsage TextureUsage { get; set; }
        public Color ColorKey { get; set; }
        public FilterOptions Filter { get; set; }
        public FilterOptions MipFilter { get; set; }
    }
}
