// Stand-in for XNA Framework 3.1's Texture2D: keeps the pixels of its first level (32-bit colours as
// B, G, R, A bytes like the real SurfaceFormat.Color); reads images through System.Drawing (DDS files
// keep their block data undecoded) and saves Color textures through it (see README).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Texture2D : Texture
    {
        private DataStore _data;

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
            : this(graphicsDevice, width, height, 1, TextureUsage.None, SurfaceFormat.Color) { }

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, TextureUsage usage, SurfaceFormat format)
            : base(graphicsDevice)
        {
            if (width <= 0) throw new ArgumentOutOfRangeException(nameof(width));
            if (height <= 0) throw new ArgumentOutOfRangeException(nameof(height));
            Width = width;
            Height = height;
            TextureUsage = usage;
            Format = format;
            _data = new DataStore(LevelSize(width, height, format));
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public SurfaceFormat Format { get; private set; }
        public TextureUsage TextureUsage { get; private set; }

        private static int LevelSize(int width, int height, SurfaceFormat format)
        {
            switch (format)
            {
                case SurfaceFormat.Dxt1: return Math.Max(1, (width + 3) / 4) * Math.Max(1, (height + 3) / 4) * 8;
                case SurfaceFormat.Dxt3:
                case SurfaceFormat.Dxt5: return Math.Max(1, (width + 3) / 4) * Math.Max(1, (height + 3) / 4) * 16;
                case SurfaceFormat.Alpha8: return width * height;
                case SurfaceFormat.Bgr24: return width * height * 3;
                case SurfaceFormat.Bgr565:
                case SurfaceFormat.Bgra5551:
                case SurfaceFormat.Bgra4444:
                case SurfaceFormat.HalfSingle: return width * height * 2;
                case SurfaceFormat.Vector2:
                case SurfaceFormat.HalfVector4: return width * height * 8;
                case SurfaceFormat.Vector4: return width * height * 16;
                default: return width * height * 4;
            }
        }

        public void SetData<T>(T[] data) where T : struct => SetData(data, 0, data.Length);
        public void SetData<T>(T[] data, int startIndex, int elementCount) where T : struct
        {
            ThrowIfDisposed();
            _data.Set(0, data, startIndex, elementCount, 0);
        }

        public void GetData<T>(T[] data) where T : struct => GetData(data, 0, data.Length);
        public void GetData<T>(T[] data, int startIndex, int elementCount) where T : struct
        {
            ThrowIfDisposed();
            _data.Get(0, data, startIndex, elementCount, 0);
        }

        public new static Texture2D FromFile(GraphicsDevice graphicsDevice, string filename)
            => FromFile(graphicsDevice, filename, TextureCreationParameters.Default);

        public static Texture2D FromFile(GraphicsDevice graphicsDevice, string filename, TextureCreationParameters creationParameters)
        {
            if (filename == null) throw new ArgumentNullException(nameof(filename));
            using (FileStream fs = File.OpenRead(filename))
                return FromFile(graphicsDevice, fs, creationParameters);
        }

        public new static Texture2D FromFile(GraphicsDevice graphicsDevice, Stream textureStream)
            => FromFile(graphicsDevice, textureStream, TextureCreationParameters.Default);

        public static Texture2D FromFile(GraphicsDevice graphicsDevice, Stream textureStream, int numberBytes, TextureCreationParameters creationParameters)
        {
            if (textureStream == null) throw new ArgumentNullException(nameof(textureStream));
            byte[] bytes = new byte[numberBytes];
            int read = 0, n;
            while (read < numberBytes && (n = textureStream.Read(bytes, read, numberBytes - read)) > 0) read += n;
            using (MemoryStream ms = new MemoryStream(bytes, 0, read))
                return FromFile(graphicsDevice, ms, creationParameters);
        }

        public static Texture2D FromFile(GraphicsDevice graphicsDevice, Stream textureStream, TextureCreationParameters creationParameters)
        {
            if (textureStream == null) throw new ArgumentNullException(nameof(textureStream));
            MemoryStream ms = new MemoryStream();
            textureStream.CopyTo(ms);
            byte[] bytes = ms.ToArray();
            // Only the first four bytes are checked for DDS. Any other file goes to
            // System.Drawing, so a TGA file, which XNA loads through Direct3D, makes Bitmap throw
            // an ArgumentException here.
            if (bytes.Length >= 128 && bytes[0] == 'D' && bytes[1] == 'D' && bytes[2] == 'S' && bytes[3] == ' ')
                return FromDds(graphicsDevice, bytes);
            ms.Position = 0;
            using (Bitmap source = new Bitmap(ms))
            {
                // Only Width, Height and MipLevels exist on this stub's creation parameters, and a
                // non-DDS image always comes back as Color; XNA also takes the format, filters and
                // colour key from them.
                int width = creationParameters.Width > 0 ? creationParameters.Width : source.Width;
                int height = creationParameters.Height > 0 ? creationParameters.Height : source.Height;
                using (Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb))
                {
                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp))
                        g.DrawImage(source, 0, 0, width, height);
                    Texture2D tex = new Texture2D(graphicsDevice, width, height, creationParameters.MipLevels, TextureUsage.None, SurfaceFormat.Color);
                    tex.SetData(ReadBgra(bmp));
                    return tex;
                }
            }
        }

        /// <summary>A DDS file: the size from its header, its first level's bytes kept as they are.</summary>
        private static Texture2D FromDds(GraphicsDevice graphicsDevice, byte[] bytes)
        {
            int height = BitConverter.ToInt32(bytes, 12);
            int width = BitConverter.ToInt32(bytes, 16);
            int mipCount = BitConverter.ToInt32(bytes, 28);
            string fourCC = System.Text.Encoding.ASCII.GetString(bytes, 84, 4);
            // Any fourCC other than DXT1, DXT3 or DXT5, including an uncompressed file, is taken
            // as Color and its bytes are kept as they are, whereas XNA keeps the file's own
            // format.
            SurfaceFormat format = fourCC == "DXT1" ? SurfaceFormat.Dxt1
                                 : fourCC == "DXT3" ? SurfaceFormat.Dxt3
                                 : fourCC == "DXT5" ? SurfaceFormat.Dxt5 : SurfaceFormat.Color;
            Texture2D tex = new Texture2D(graphicsDevice, width, height, mipCount, TextureUsage.None, format);
            int size = Math.Min(tex._data.Length, bytes.Length - 128);
            tex._data.Set(0, bytes, 128, size, 1);
            return tex;
        }

        private static byte[] ReadBgra(Bitmap bmp)
        {
            Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            BitmapData bd = bmp.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                byte[] pixels = new byte[bmp.Width * bmp.Height * 4];
                for (int y = 0; y < bmp.Height; y++)
                    Marshal.Copy(IntPtr.Add(bd.Scan0, y * bd.Stride), pixels, y * bmp.Width * 4, bmp.Width * 4);
                return pixels;
            }
            finally
            {
                bmp.UnlockBits(bd);
            }
        }

        /// <summary>Writes a Color texture as an image file (Bmp, Jpg, Png).</summary>
        public override void Save(string filename, ImageFileFormat format)
        {
            ThrowIfDisposed();
            if (Format != SurfaceFormat.Color && Format != SurfaceFormat.Bgr32)
                throw new NotSupportedException("This stand-in saves Color textures only.");
            ImageFormat imageFormat;
            // Dds, Tga and the other ImageFileFormat values throw here, as do textures that are
            // not Color or Bgr32; XNA's Save also writes these formats and compressed textures.
            switch (format)
            {
                case ImageFileFormat.Bmp: imageFormat = ImageFormat.Bmp; break;
                case ImageFileFormat.Jpg: imageFormat = ImageFormat.Jpeg; break;
                case ImageFileFormat.Png: imageFormat = ImageFormat.Png; break;
                default: throw new NotSupportedException("This stand-in writes Bmp, Jpg and Png files.");
            }
            byte[] pixels = new byte[Width * Height * 4];
            _data.Get(0, pixels, 0, pixels.Length, 1);
            if (Format == SurfaceFormat.Bgr32)
                for (int i = 3; i < pixels.Length; i += 4) pixels[i] = 255; // X8R8G8B8: the fourth byte is unused
            using (Bitmap bmp = new Bitmap(Width, Height, PixelFormat.Format32bppArgb))
            {
                BitmapData bd = bmp.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                try
                {
                    for (int y = 0; y < Height; y++)
                        Marshal.Copy(pixels, y * Width * 4, IntPtr.Add(bd.Scan0, y * bd.Stride), Width * 4);
                }
                finally
                {
                    bmp.UnlockBits(bd);
                }
                bmp.Save(filename, imageFormat);
            }
        }
    }
}
