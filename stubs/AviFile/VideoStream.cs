// Stand-in for the AviFile library's VideoStream: turns each bitmap into an uncompressed
// bottom-up DIB frame (24 or 32 bits per pixel, as the bitmap comes) and hands it to its AviManager.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace AviFile
{
    public class VideoStream
    {
        private readonly AviManager _manager;
        private readonly PixelFormat _format;

        internal int Width { get; }
        internal int Height { get; }
        internal int BitCount { get; }
        internal double FrameRate { get; }
        private int Stride { get { return ((Width * BitCount / 8) + 3) & ~3; } }
        internal int FrameSize { get { return Stride * Height; } }

        internal VideoStream(AviManager manager, double frameRate, Bitmap firstFrame)
        {
            _manager = manager;
            FrameRate = frameRate;
            Width = firstFrame.Width;
            Height = firstFrame.Height;
            _format = Image.GetPixelFormatSize(firstFrame.PixelFormat) == 24 ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppRgb;
            BitCount = Image.GetPixelFormatSize(_format);
        }

        public void AddFrame(Bitmap bmp)
        {
            if (bmp.Width != Width || bmp.Height != Height)
            {
                throw new ArgumentException("The frame size differs from the stream's.");
            }
            byte[] arrDib = new byte[FrameSize];
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, _format);
            try
            {
                int iRowBytes = Width * BitCount / 8;
                for (int y = 0; y < Height; y++)
                {
                    Marshal.Copy(new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), arrDib, (Height - 1 - y) * Stride, iRowBytes);
                }
            }
            finally
            {
                bmp.UnlockBits(data);
            }
            _manager.WriteFrame(arrDib);
        }
    }
}
