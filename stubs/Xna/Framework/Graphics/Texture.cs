// Stand-in for XNA Framework 3.1's Texture: keeps its pixels, draws nothing; files are read and
// written through System.Drawing (see README).
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Graphics
{
    public abstract class Texture : GraphicsResource
    {
        protected Texture(GraphicsDevice graphicsDevice) : base(graphicsDevice) { }

        /// <summary>Mip levels are not kept by this stand-in: nothing to generate.</summary>
        public void GenerateMipMaps(TextureFilter filterType)
        {
            ThrowIfDisposed();
        }

        public abstract void Save(string filename, ImageFileFormat format);

        public static Texture FromFile(GraphicsDevice graphicsDevice, string filename) => Texture2D.FromFile(graphicsDevice, filename);
        public static Texture FromFile(GraphicsDevice graphicsDevice, Stream textureStream) => Texture2D.FromFile(graphicsDevice, textureStream);
    }
}
