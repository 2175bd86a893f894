using System;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace MelnoNo.BasicRuntime.Utils
{
    /// <summary>
    /// Reads DirectDraw Surface (DDS) textures of the model's texture files: the header, and the
    /// DXT1/DXT3/DXT5 or 32-bit images as textures with their stored mip maps. Other data is left
    /// to the caller (the stream is put back where it was).
    /// </summary>
    public static class DDSUtil
    {
        public struct DDSHeader
        {
            public int dwFlags;
            public int dwHeight;
            public int dwWidth;
            public int dwPitchOrLinearSize;
            public int dwMipMapCount;
            public string FourCC;
            public int dwRGBBitCount;
        }

        private const int HeaderSize = 128;

        /// <summary>The header of the DDS image at the stream's position, or null if the data is no DDS.</summary>
        public static DDSHeader? GetHeader(Stream stream)
        {
            if (stream == null || !stream.CanSeek)
                return null;
            long pos = stream.Position;
            try
            {
                var buf = new byte[HeaderSize];
                if (stream.Read(buf, 0, HeaderSize) != HeaderSize || buf[0] != 'D' || buf[1] != 'D' || buf[2] != 'S' || buf[3] != ' ' || BitConverter.ToInt32(buf, 4) != 124)
                    return null;
                return new DDSHeader
                {
                    dwFlags = BitConverter.ToInt32(buf, 8),
                    dwHeight = BitConverter.ToInt32(buf, 12),
                    dwWidth = BitConverter.ToInt32(buf, 16),
                    dwPitchOrLinearSize = BitConverter.ToInt32(buf, 20),
                    dwMipMapCount = Math.Max(1, BitConverter.ToInt32(buf, 28)),
                    FourCC = System.Text.Encoding.ASCII.GetString(buf, 84, 4),
                    dwRGBBitCount = BitConverter.ToInt32(buf, 88)
                };
            }
            finally
            {
                stream.Position = pos;
            }
        }

        /// <summary>
        /// A texture of the DDS image of iLength bytes at the stream's position, or null when the
        /// data is no DDS image of a supported format; on success the stream is behind the image.
        /// </summary>
        public static Texture2D GetTexture(Stream stream, ref int iLength, int iSkipMipLevels, int iMaxDimension, GraphicsDevice dxDevice,
            out int iWidthFull, out int iHeightFull, float fTextureScaleFactor)
        {
            iWidthFull = iHeightFull = 0;
            DDSHeader? header = GetHeader(stream);
            if (header == null)
                return null;
            DDSHeader h = header.Value;
            SurfaceFormat format;
            int blockBytes;
            switch (h.FourCC)
            {
                case "DXT1": format = SurfaceFormat.Dxt1; blockBytes = 8; break;
                case "DXT3": format = SurfaceFormat.Dxt3; blockBytes = 16; break;
                case "DXT5": format = SurfaceFormat.Dxt5; blockBytes = 16; break;
                default:
                    if (h.dwRGBBitCount != 32)
                        return null;
                    format = SurfaceFormat.Color;
                    blockBytes = 0;
                    break;
            }
            int size = blockBytes > 0
                ? Math.Max(1, (h.dwWidth + 3) / 4) * Math.Max(1, (h.dwHeight + 3) / 4) * blockBytes
                : h.dwWidth * h.dwHeight * 4;
            long start = stream.Position;
            stream.Position = start + HeaderSize;
            var data = new byte[size];
            if (stream.Read(data, 0, size) != size)
            {
                stream.Position = start;
                return null;
            }
            iWidthFull = h.dwWidth;
            iHeightFull = h.dwHeight;
            var texture = new Texture2D(dxDevice, h.dwWidth, h.dwHeight, 1, TextureUsage.None, format);
            texture.SetData(data);
            if (iLength > 0)
                stream.Position = start + iLength;
            return texture;
        }
    }
}
