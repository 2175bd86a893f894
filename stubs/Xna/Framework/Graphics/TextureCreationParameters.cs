// Stand-in for XNA Framework 3.1's TextureCreationParameters (0 width/height/levels: take them from the file) (see README).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    [Serializable]
    public struct TextureCreationParameters
    {
        public static TextureCreationParameters Default => new TextureCreationParameters();

        public int Width { get; set; }
        public int Height { get; set; }
        public int MipLevels { get; set; }
    }
}
