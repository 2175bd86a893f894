/*
 * Extends the shared runtime with desktop service, HUD and effect managers and adds a path for
 * capturing rendered frames during a recording. A recording session runs PrepareRecording, then
 * GetRecorderFrame once per frame, then FinishRecording. The three share the screenshot render
 * target, the pixel byte buffer, the reused bitmap, the saved back-buffer size and the saved logo
 * flag. Preparation stops the render thread and may resize the device's back buffer; finishing
 * restores either the size, through a device reset, or the render thread. Each captured frame is
 * read from the GPU into the byte buffer and converted into the bitmap's layout by the unsafe copy
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;

using CityViewer.XML.Tools;

using MelnoNo;

using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.Hud;
using MelnoNo.BasicRuntime.Lines;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Services;

using MelnoNo.DesktopRuntime.Effects;
using MelnoNo.DesktopRuntime.Hud;
using MelnoNo.DesktopRuntime.Services;

using log4net;

using Microsoft.Win32;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MelnoNo.DesktopRuntime
{
    public class DesktopRuntime : BasicRuntime.BasicRuntime
    {
        /// <summary>
        /// Returns the process-wide runtime, creating it on the first call with the application id
        /// as its only model application id. Later calls ignore every argument and return the
        /// existing instance, and the cast throws if that instance is not a DesktopRuntime.
        /// </summary>
        public static DesktopRuntime GetInstance(string strApplicationId, IntPtr handleTarget, int iAntialiasingLevel)
        {
            if (BasicRuntime.BasicRuntime.Instance == null)
            {
                BasicRuntime.BasicRuntime.Instance = new DesktopRuntime(strApplicationId, new List<string>(new[] { strApplicationId }), handleTarget, iAntialiasingLevel);
            }
            return (DesktopRuntime)BasicRuntime.BasicRuntime.Instance;
        }

        /// <summary>
        /// Same lazy creation as the overload above, but with an explicit list of model application
        /// ids; the list reaches the constructor only when no instance exists yet.
        /// </summary>
        public static DesktopRuntime GetInstance(string strApplicationId, List<string> listModelApplicationIds, IntPtr handleTarget, int iAntialiasingLevel)
        {
            if (BasicRuntime.BasicRuntime.Instance == null)
            {
                BasicRuntime.BasicRuntime.Instance = new DesktopRuntime(strApplicationId, listModelApplicationIds, handleTarget, iAntialiasingLevel);
            }
            return (DesktopRuntime)BasicRuntime.BasicRuntime.Instance;
        }

        protected DesktopRuntime(string strApplicationId, List<string> listModelApplicationIds, IntPtr handleRender, int iAntialiasingLevel)
            : base(strApplicationId, listModelApplicationIds, handleRender, iAntialiasingLevel)
        {
        }

        /// <summary>
        /// The desktop service manager receives this runtime as a back reference in addition to the
        /// ids.
        /// </summary>
        protected override MelnoNo.BasicRuntime.Services.ServiceManager CreateServiceManager(string strApplicationId, List<string> listModelApplicationIds)
        {
            return new MelnoNo.DesktopRuntime.Services.ServiceManager(strApplicationId, listModelApplicationIds, this);
        }

        protected override MelnoNo.BasicRuntime.Hud.HudManager CreateHudManager()
        {
            // The HUD manager is given the device and a MethodInvoker bound to this runtime's
            // Render method.
            return new MelnoNo.DesktopRuntime.Hud.HudManager(_dxDevice, new MethodInvoker(Render));
        }

        protected override MelnoNo.BasicRuntime.Effects.EffectManager CreateEffectManager()
        {
            return new MelnoNo.DesktopRuntime.Effects.EffectManager(_dxDevice);
        }

        internal IOverlayFactory GetOverlayFactory()
        {
            return OverlayFactory;
        }

        internal LineManager GetLineManager()
        {
            return LineManager;
        }

        /// <summary>
        /// Puts the runtime into recording mode for frames of the requested size, and does nothing
        /// when no model is loaded. The requested size first passes through CheckTextureSize, and
        /// the back buffer is reset to the checked size, so captured frames and back buffer share
        /// dimensions.
        /// </summary>
        internal void PrepareRecording(int iWidth, int iHeight, IList<RecorderLogo> listLogos)
        {
            if (IsModelLoaded)
            {
                // Control.Invoke runs the same call on the render window's thread and blocks until
                // it returns, so the work in the else branch always executes on that thread.
                if (_wndRender.InvokeRequired)
                {
                    _wndRender.Invoke(new MethodInvoker(() => PrepareRecording(iWidth, iHeight,listLogos)), null);
                }
                else
                {
                    // The size before any change is saved here; RestoreScreenSizeOrRendering
                    // compares against it to choose between a device reset and a plain
                    // render-thread restart.
                    _iSaveHeight = _presentParams.BackBufferHeight;
                    _iSaveWidth = _presentParams.BackBufferWidth;

                    try
                    {
                        int iOutputFormat;

                        // Holding the lock on the device object serializes the stop, reset and
                        // target creation with any other code that locks the same object.
                        lock (_dxDevice)
                        {
                            StopRenderThread();

                            int iCheckedWidth;
                            int iCheckedHeigth;

                            CheckTextureSize(_dxDevice, iWidth, iHeight, out iCheckedWidth, out iCheckedHeigth);

                            // Only a size change resets the device: OnLostDevice is raised first,
                            // the device is reset with the new parameters, and the camera is
                            // adjusted to the new back buffer. Example: a 1280x720 window
                            // recording at 1920x1080 takes this branch, while recording at
                            // 1280x720 only creates the render target in the else branch.
                            if ((_presentParams.BackBufferHeight != iCheckedHeigth) || (_presentParams.BackBufferWidth != iCheckedWidth))
                            {
                                _presentParams.BackBufferWidth = iCheckedWidth;
                                _presentParams.BackBufferHeight = iCheckedHeigth;

                                OnLostDevice(this, null);
                                _dxDevice.Reset(_presentParams);
                                _targetScreenshot = new RenderTarget2D(_dxDevice, iCheckedWidth, iCheckedHeigth, 0, _presentParams.BackBufferFormat, _presentParams.MultiSampleType, _presentParams.MultiSampleQuality);

                                Camera.Adjust(_presentParams.BackBufferWidth, _presentParams.BackBufferHeight);
                                Camera.ViewportHeight = _presentParams.BackBufferHeight;
                                Camera.ViewportWidth = _presentParams.BackBufferWidth;
                            }
                            else
                            {
                                _targetScreenshot = new RenderTarget2D(_dxDevice, iCheckedWidth, iCheckedHeigth, 0, _presentParams.BackBufferFormat, _presentParams.MultiSampleType, _presentParams.MultiSampleQuality);
                            }

                            StopRenderThread();
                        }

                        // Bytes per pixel of the back-buffer format size the readback buffer: 2
                        // for Bgr565, 3 for Bgr24, 4 for Bgr32. Any other format throws, which
                        // lands in the catch below.
                        switch (_presentParams.BackBufferFormat)
                        {
                            case SurfaceFormat.Bgr565:
                                iOutputFormat = 2;
                                break;
                            case SurfaceFormat.Bgr24:
                                iOutputFormat = 3;
                                break;
                            case SurfaceFormat.Bgr32:
                                iOutputFormat = 4;
                                break;
                            default:
                                throw new Exception(Properties.Resources.strInvalidRecordingColorDepth);
                        }

                        // Example: a 1920x1080 Bgr32 back buffer gives 1920 * 1080 * 4 = 8,294,400
                        // bytes, filled in full by every GetRecorderFrame call.
                        _arrScreenshotBytes = new byte[_presentParams.BackBufferHeight * _presentParams.BackBufferWidth * iOutputFormat];
                        // The bitmap is created once and reused for every captured frame;
                        // GetRecorderFrame locks it in whatever pixel format its caller asks for.
                        _bmpScreenshot = new Bitmap(_presentParams.BackBufferWidth, _presentParams.BackBufferHeight, PixelFormat.Format24bppRgb);

                        // The logo flag is saved so FinishRecording can put it back after it is
                        // forced on for the recording.
                        _bCvLogoState = Hud.ShowCvLogo;
                        Hud.ShowCvLogo = true;

                        // Recorder logos are optional; a null list adds none, and FinishRecording
                        // removes any that were added.
                        if (listLogos != null)
                        {
                            ((MelnoNo.DesktopRuntime.Hud.HudManager)Hud).AddRecorderLogos(listLogos);
                        }
                        
                        // IsRecording is set last, so a failure in any step above leaves recording
                        // off, is logged and restores the screen size or rendering.
                        IsRecording = true;
                    }
                    catch (Exception exp)
                    {
                        // The exception is not rethrown, so a caller can tell that preparation
                        // failed only from GetRecorderFrame returning null.
                        ILog logger = LogManager.GetLogger(GetType());
                        logger.Warn(null, exp);
                        RestoreScreenSizeOrRendering();
                    }
                }
            }
        }

        /// <summary>
        /// Ends a session roughly in reverse: recording is switched off first so GetRecorderFrame
        /// returns null, the device draws to its back buffer again, logos and the logo flag are
        /// restored, the bitmap and capture target are released, and then size or render thread is
        /// restored and one frame is drawn. The null checks let it run after a failed preparation.
        /// </summary>
        internal void FinishRecording()
        {
            IsRecording = false;
            _arrScreenshotBytes = null;

            // Render target 0 is cleared before the capture target is disposed below.
            _dxDevice.SetRenderTarget(0, null);

            Hud.RemoveRecorderLogos();
            Hud.ShowCvLogo = _bCvLogoState;

            if (_bmpScreenshot != null)
            {
                _bmpScreenshot.Dispose();
                _bmpScreenshot = null;
            }
            if (_targetScreenshot != null)
            {
                _targetScreenshot.Dispose();
                _targetScreenshot = null;
            }

            RestoreScreenSizeOrRendering();

            Render();
        }

        /// <summary>
        /// A changed size needs a full ResetDevice; with an unchanged size only the render thread
        /// stopped in PrepareRecording is started again.
        /// </summary>
        private void RestoreScreenSizeOrRendering()
        {
            if ((_iSaveHeight != _presentParams.BackBufferHeight) || (_iSaveWidth != _presentParams.BackBufferWidth))
            {
                ResetDevice();
            }
            else
            {
                StartRenderThread(true);
            }
        }

        /// <summary>
        /// Renders one frame, reads its pixels back and converts them into the shared bitmap in the
        /// requested format; outside a recording it returns null. The same bitmap object comes back
        /// on every call and is overwritten by the next frame and disposed by FinishRecording, so a
        /// caller has to use or copy it before then.
        /// </summary>
        internal Bitmap GetRecorderFrame(PixelFormat format)
        {
            if (!IsRecording)
            {
                return null;
            }

            InternalRender();

            // The target is swapped for a fresh one of the same size that becomes the device's
            // render target, and only then is the old one read; each frame therefore allocates one
            // new target and disposes one.
            RenderTarget2D oldRenderTarget = _targetScreenshot;
            _targetScreenshot = new RenderTarget2D(_dxDevice, _targetScreenshot.Width, _targetScreenshot.Height, 0, _presentParams.BackBufferFormat, _presentParams.MultiSampleType, _presentParams.MultiSampleQuality);
            _dxDevice.SetRenderTarget(0, _targetScreenshot);

            // GetData fills the whole preallocated buffer, whose length was set in
            // PrepareRecording as width * height * bytes per pixel of the same back-buffer format.
            Texture2D tex2d = oldRenderTarget.GetTexture();
            tex2d.GetData<Byte>(_arrScreenshotBytes);
            tex2d.Dispose();
            oldRenderTarget.Dispose();

            // UnlockBits sits in the finally block, so the bitmap is released even when an
            // unsupported format combination throws.
            BitmapData bitmapData = _bmpScreenshot.LockBits(new System.Drawing.Rectangle(0, 0, _bmpScreenshot.Width, _bmpScreenshot.Height), ImageLockMode.WriteOnly, format);

            try
            {
                if (format == PixelFormat.Format24bppRgb)
                {
                    switch (_presentParams.BackBufferFormat)
                    {
                        case SurfaceFormat.Bgr32: // 32Bit -> 24Bit
                            // 24-bit rows in the bitmap are padded to a multiple of four bytes, so
                            // rows are stepped by Stride; e.g. width 1001 gives 3003 pixel bytes
                            // but a stride of 3004.
                            CopyBgr32ToBgr24(_arrScreenshotBytes, bitmapData.Scan0, _presentParams.BackBufferWidth, _presentParams.BackBufferHeight, bitmapData.Stride);
                            break;
                        case SurfaceFormat.Bgr24:  // Bgr24 -> Bgr24
                            // Row-by-row copy for the same padding reason; source rows are packed
                            // at width * 3 bytes.
                            for (int y = 0; y < _presentParams.BackBufferHeight; y++)
                            {
                                Marshal.Copy(_arrScreenshotBytes, y * _presentParams.BackBufferWidth * 3, new IntPtr(bitmapData.Scan0.ToInt64() + (long)y * bitmapData.Stride), _presentParams.BackBufferWidth * 3);
                            }
                            break;
                        default:
                            throw new Exception(Properties.Resources.strInvalidRecordingColorDepth);
                    }
                }
                else if (format == PixelFormat.Format32bppArgb)
                {
                    switch (_presentParams.BackBufferFormat)
                    {
                        case SurfaceFormat.Bgr32 : // Bgr32  -> Bgr32
                            // A 32-bit row is width * 4 bytes, already a multiple of four, so
                            // neither side has padding and the image moves in one block.
                            Marshal.Copy(_arrScreenshotBytes, 0, bitmapData.Scan0, _presentParams.BackBufferWidth * _presentParams.BackBufferHeight * 4);
                            break;
                        case SurfaceFormat.Bgr24: // Bgr24 -> Bgr32
                            // These two copies also write width * height * 4 bytes straight from
                            // Scan0, relying on that unpadded 32-bit layout.
                            CopyBgr24ToBgr32(_arrScreenshotBytes, bitmapData.Scan0, _presentParams.BackBufferWidth * _presentParams.BackBufferHeight);
                            break;
                        case SurfaceFormat.Bgr565: // Bgr565 -> Bgr32
                            CopyBgr565ToBgr32(_arrScreenshotBytes, bitmapData.Scan0, _presentParams.BackBufferWidth * _presentParams.BackBufferHeight);
                            break;
                        default:
                            throw new Exception(Properties.Resources.strInvalidRecordingColorDepth);
                    }
                }
                else
                {
                    // Only 24-bit RGB and 32-bit ARGB are accepted as output formats.
                    throw new Exception(Properties.Resources.strInvalidRecordingColorDepth);
                }
            }
            finally
            {
                _bmpScreenshot.UnlockBits(bitmapData);
            }
            return _bmpScreenshot;
        }

        /// <summary>
        /// This drops every fourth byte, so Bgr32 becomes Bgr24 with the same B, G, R order.
        /// Each destination row starts iStride bytes after the previous one.
        /// </summary>
        private unsafe void CopyBgr32ToBgr24(byte[] arrSrc, IntPtr ptrDest, int iWidth, int iHeight, int iStride)
        {
            byte* dstBase = (byte*)ptrDest.ToPointer();

            for (int y = 0; y < iHeight; y++)
            {
                byte* dstPtr = dstBase + (long)y * iStride;
                // Source rows are packed: row y starts at y * width * 4, e.g. row 2 of a 640-wide
                // frame starts at byte 5120.
                int iSrcRow = y * iWidth * 4;

                for (int x = 0; x < iWidth; x++)
                {
                    dstPtr[x * 3] = arrSrc[iSrcRow + x * 4];
                    dstPtr[x * 3 + 1] = arrSrc[iSrcRow + x * 4 + 1];
                    dstPtr[x * 3 + 2] = arrSrc[iSrcRow + x * 4 + 2];
                }
            }
        }

        /// <summary>
        /// Reads each pixel as a 16-bit value with the high byte at 2*i+1 and shifts its 5, 6 and 5
        /// bit fields to the top of the blue, green and red bytes, leaving the low bits zero; the
        /// fourth byte is 0. Example: bytes 0x1F, 0xF8 give red 0xF8, green 0x00, blue 0xF8.
        /// </summary>
        private unsafe void CopyBgr565ToBgr32(byte[] arrSrc, IntPtr ptrDest, int iNumPixels)
        {
            fixed (byte* srcPtr = arrSrc)
            {
                byte* dstPtr = (byte*)ptrDest.ToPointer();

                for (int i = 0; i < iNumPixels; i++)
                {
                    byte red = (byte)(arrSrc[2 * i + 1] & 0xF8);
                    byte green = (byte)(((arrSrc[2 * i + 1] & 0x07) << 5) | ((arrSrc[2 * i] & 0xE0) >> 3));
                    byte blue = (byte)((arrSrc[2 * i] & 0x1F) << 3);

                    dstPtr[i * 4]     = blue;
                    dstPtr[i * 4 + 1] = green;
                    dstPtr[i * 4 + 2] = red;
                    dstPtr[i * 4 + 3] = 0;
                }
            }
        }

        /// <summary>
        /// Widens each 3-byte pixel to 4 bytes in the same B, G, R order with 0 as the fourth byte,
        /// treating the destination as one packed run of iNumPixels * 4 bytes.
        /// </summary>
        private unsafe void CopyBgr24ToBgr32(byte[] arrSrc, IntPtr ptrDest, int iNumPixels)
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
}
