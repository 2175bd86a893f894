/*
 * Defines the contract every recording sink implements, plus pixel-format helpers. VideoWriter
 * fixes the cycle of Initialize, AddFrame per frame and Dispose, along with display name,
 * extension, the pixel format a sink wants (24-bit RGB unless overridden) and an optional codec
 * dialog. VideoUtils converts a bitmap between 24-bit RGB and 32-bit ARGB row by row using each
 * bitmap's stride, and offers raw pointer and array copies between Bgr565, Bgr24 and Bgr32 byte
 * layouts.
 */
using System;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;

using AviFile;

using CityViewer.XML.Tools;

using log4net;

using Microsoft.Win32;

using FormTasks = System.Windows.Forms;

using AviFileAviManager = AviFile.AviManager;

namespace MelnoNo.DesktopRuntime.Video
{
    internal static class VideoUtils
    {
        /// <summary>
        /// Returns the input itself when it already has the target format, otherwise a new bitmap
        /// that the caller owns. Only 32-bit ARGB to 24-bit RGB and 24-bit RGB to 32-bit ARGB are
        /// converted; any other pair throws. Since the result may be the original, it cannot be
        /// disposed without checking.
        /// </summary>
        internal static Bitmap CreateCompatibleBitmap(Bitmap bmp, System.Drawing.Imaging.PixelFormat fmtTarget)
        {
            if (bmp.PixelFormat == fmtTarget)
            {
                return bmp;
            }
            else
            {
                Bitmap bmpOk = new Bitmap(bmp.Width, bmp.Height, fmtTarget);

                // Both bitmaps stay locked for the whole copy and are unlocked in the finally
                // block, even when a format pair throws.
                System.Drawing.Imaging.BitmapData bmpOkData = bmpOk.LockBits(new Rectangle(0, 0, bmpOk.Width, bmpOk.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, fmtTarget);
                System.Drawing.Imaging.BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, bmp.PixelFormat);

                try
                {
                    switch (fmtTarget)
                    {
                        case System.Drawing.Imaging.PixelFormat.Format24bppRgb:  // 32Bit -> 24Bit
                            if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
                            {
                                for (int y = 0; y < bmpOk.Height; y++)
                                {
                                    // Each row is addressed through its own Stride because 24-bit
                                    // rows are padded to four bytes; e.g. a 3-pixel-wide image has
                                    // 9 data bytes per 24-bit row but a stride of 12.
                                    CopyBgr32ToBgr24(new IntPtr(bmpData.Scan0.ToInt64() + (long)y * bmpData.Stride), new IntPtr(bmpOkData.Scan0.ToInt64() + (long)y * bmpOkData.Stride), bmpOk.Width);
                                }
                            }
                            else
                            {
                                throw new Exception(Properties.Resources.strInvalidRecordingColorDepth);
                            }
                            break;
                        case System.Drawing.Imaging.PixelFormat.Format32bppArgb: // Bgr24 -> Bgr32
                            if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
                            {
                                for (int y = 0; y < bmpOk.Height; y++)
                                {
                                    // Same per-row stepping, with the helper writing 0 into the
                                    // fourth byte of every pixel.
                                    CopyBgr24ToBgr32(new IntPtr(bmpData.Scan0.ToInt64() + (long)y * bmpData.Stride), new IntPtr(bmpOkData.Scan0.ToInt64() + (long)y * bmpOkData.Stride), bmpOk.Width);
                                }
                            }
                            else
                            {
                                throw new Exception(Properties.Resources.strInvalidRecordingColorDepth);
                            }
                            break;
                        default:
                            throw new Exception(Properties.Resources.strInvalidRecordingColorDepth);
                    }
                }
                finally
                {
                    bmpOk.UnlockBits(bmpOkData);
                    bmp.UnlockBits(bmpData);
                }
                return bmpOk;
            }
        }

        /// <summary>
        /// Copies the first three bytes of each four-byte source pixel; it works on one row or any
        /// packed run, since no stride is involved.
        /// </summary>
        internal static unsafe void CopyBgr32ToBgr24(IntPtr ptrSrc, IntPtr ptrDest, int iNumPixels)
        {
            byte* srcPtr = (byte*)ptrSrc;
            byte* dstPtr = (byte*)ptrDest.ToPointer();

            for (int i = 0; i < iNumPixels; i++)
            {
                dstPtr[i * 3] = srcPtr[i * 4];
                dstPtr[i * 3 + 1] = srcPtr[i * 4 + 1];
                dstPtr[i * 3 + 2] = srcPtr[i * 4 + 2];
            }
        }

        /// <summary>
        /// Array variant of the copy above, treating the destination as one unpadded run of
        /// iNumPixels * 3 bytes.
        /// </summary>
        internal static unsafe void CopyBgr32ToBgr24(byte[] arrSrc, IntPtr ptrDest, int iNumPixels)
        {
            fixed (byte* srcPtr = arrSrc)
            {
                byte* dstPtr = (byte*)ptrDest.ToPointer();

                for (int i = 0; i < iNumPixels; i++)
                {
                    dstPtr[i * 3] = arrSrc[i * 4];
                    dstPtr[i * 3 + 1] = arrSrc[i * 4 + 1];
                    dstPtr[i * 3 + 2] = arrSrc[i * 4 + 2];
                }
            }
        }

        /// <summary>
        /// Unpacks 5-6-5 pixels stored with the high byte second. Example: bytes 0xE0, 0x07 (value
        /// 0x07E0) give green 0xFC with red and blue 0.
        /// </summary>
        internal static unsafe void CopyBgr565ToBgr32(byte[] arrSrc, IntPtr ptrDest, int iNumPixels)
        {
            fixed (byte* srcPtr = arrSrc)
            {
                byte* dstPtr = (byte*)ptrDest.ToPointer();

                for (int i = 0; i < iNumPixels; i++)
                {
                    byte red = (byte)(arrSrc[2 * i + 1] & 0xF8);
                    byte green = (byte)(((arrSrc[2 * i + 1] & 0x07) << 5) | ((arrSrc[2 * i] & 0xE0) >> 3));
                    byte blue = (byte)((arrSrc[2 * i] & 0x1F) << 3);

                    dstPtr[i * 4] = blue;
                    dstPtr[i * 4 + 1] = green;
                    dstPtr[i * 4 + 2] = red;
                    dstPtr[i * 4 + 3] = 0;
                }
            }
        }

        /// <summary>
        /// Reads iNumPixels * 3 bytes and writes iNumPixels * 4, keeping B, G, R order and setting
        /// the fourth byte to 0.
        /// </summary>
        internal static unsafe void CopyBgr24ToBgr32(IntPtr ptrSrc, IntPtr ptrDest, int iNumPixels)
        {
            byte* srcPtr = (byte*)ptrSrc;
            byte* dstPtr = (byte*)ptrDest.ToPointer();

            for (int i = 0; i < iNumPixels; i++)
            {
                dstPtr[i * 4] = srcPtr[i * 3];
                dstPtr[i * 4 + 1] = srcPtr[i * 3 + 1];
                dstPtr[i * 4 + 2] = srcPtr[i * 3 + 2];
                dstPtr[i * 4 + 3] = 0;
            }
        }

        internal static unsafe void CopyBgr24ToBgr32(byte[] arrSrc, IntPtr ptrDest, int iNumPixels)
        {
            fixed (byte* srcPtr = arrSrc)
            {
                byte* dstPtr = (byte*)ptrDest.ToPointer();

                for (int i = 0; i < iNumPixels; i++)
                {
                    dstPtr[i * 4] = arrSrc[i * 3];
                    dstPtr[i * 4 + 1] = arrSrc[i * 3 + 1];
                    dstPtr[i * 4 + 2] = arrSrc[i * 3 + 2];
                    dstPtr[i * 4 + 3] = 0;
                }
            }
        }
    }

    public abstract class VideoWriter
    {
        public abstract string Name { get; }
        public abstract string Extension { get; }
        internal abstract void Initialize(string strFilename, int iWidth, int iHeight);
        internal abstract void AddFrame(Bitmap bmp);
        /// <summary>
        /// Dispose is an abstract internal method, not IDisposable, so using blocks do not apply
        /// and it has to be called explicitly.
        /// </summary>
        internal abstract void Dispose();
        /// <summary>
        /// The AVI writer uses this format to build the dummy bitmap for its codec dialog; a sink
        /// needing another layout overrides it.
        /// </summary>
        internal virtual System.Drawing.Imaging.PixelFormat RequiredPixelFormat { get { return System.Drawing.Imaging.PixelFormat.Format24bppRgb; } }

        /// <summary>
        /// The defaults describe a sink that needs no configuration and has no dialog; writers with
        /// a dialog override HasConfigDialog and ShowConfigDialog, and the AVI writer also
        /// overrides CodecConfigured.
        /// </summary>
        public virtual bool CodecConfigured { get { return true; } }
        public virtual bool HasConfigDialog { get { return false; } }
        public virtual void ShowConfigDialog() { }

        /// <summary>
        /// Gives e.g. Matroska (.mkv), combining the display name and extension.
        /// </summary>
        public override string ToString()
        {
            return Name + " (" + Extension + ")";
        }
    }
}
