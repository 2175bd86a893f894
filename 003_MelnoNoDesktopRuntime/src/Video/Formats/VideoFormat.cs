/*
 * Provides the concrete sinks a recording can write frames to, each following the cycle of
 * Initialize with a target filename and size, AddFrame once per captured bitmap, then Dispose. Two
 * sinks save each frame as a separately numbered image file next to the target name. The AVI sink
 * writes through the AviFile library and takes compression options gathered by its configuration
 * dialog. Three sinks hand locked pixel memory to the same native entry points and differ only in
 * the mode number they pass, their display name and extension. Each native-backed sink keeps a
 * preset string that its dialog can change and that the next Initialize uses.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

using FormTasks = System.Windows.Forms;

using CityViewer.XML.Tools;

using log4net;

using AviFile;

using AviFileAviManager = AviFile.AviManager;

namespace MelnoNo.DesktopRuntime.Video.Formats
{
    /// <summary>
    /// Writes each frame as its own JPEG file; the width and height given to Initialize are unused,
    /// so each file takes its bitmap's size.
    /// </summary>
    internal class SingleFrameJpgWriter : VideoWriter
    {
        private string _strOutputFilePrefix;
        private int _iFrameCounter;

        public override string Name { get { return "Einzelbilder (JPG)"; } }
        public override string Extension { get { return ".jpg"; } }
        public override bool HasConfigDialog { get { return false; } }
        public override bool CodecConfigured { get { return true; } }

        internal SingleFrameJpgWriter()
        {
            _iFrameCounter = 0;
        }

        internal override void Initialize(string strFilename, int iWidth, int iHeight)
        {
            // Directory plus the base name without extension forms the prefix; e.g. out\clip.avi
            // yields out\clip, and frames become clip_0.jpg, clip_1.jpg and so on.
            _strOutputFilePrefix = Path.Combine(Path.GetDirectoryName(strFilename), Path.GetFileNameWithoutExtension(strFilename));
            // The counter restarts with each Initialize, so a second recording under the same name
            // saves over the earlier frame files.
            _iFrameCounter = 0;
        }

        /// <summary>
        /// Nothing is held open between frames: each file is written completely by Save.
        /// </summary>
        internal override void Dispose()
        {
        }

        internal override void AddFrame(Bitmap bmpFrame)
        {
            // The frame number is not zero-padded, so sorted as text the names run _0, _1, _10,
            // _11, ..., _2.
            string strTargetFilename = _strOutputFilePrefix + "_" + _iFrameCounter.ToString() + Extension;
            bmpFrame.Save(strTargetFilename, ImageFormat.Jpeg);
            _iFrameCounter++;
        }
    }

    /// <summary>
    /// Same naming and counting as the JPEG writer, but frames are saved as PNG files.
    /// </summary>
    internal class SingleFramePngWriter : VideoWriter
    {
        private string _strOutputFilePrefix;
        private int _iFrameCounter;

        public override string Name { get { return "Einzelbilder (PNG)"; } }
        public override string Extension { get { return ".png"; } }
        public override bool HasConfigDialog { get { return false; } }
        public override bool CodecConfigured { get { return true; } }

        internal SingleFramePngWriter()
        {
            _iFrameCounter = 0;
        }

        internal override void Initialize(string strFilename, int iWidth, int iHeight)
        {
            _strOutputFilePrefix = Path.Combine(Path.GetDirectoryName(strFilename), Path.GetFileNameWithoutExtension(strFilename));
            _iFrameCounter = 0;
        }

        internal override void Dispose()
        {
        }

        internal override void AddFrame(Bitmap bmpFrame)
        {
            string strTargetFilename = _strOutputFilePrefix + "_" + _iFrameCounter.ToString() + Extension;
            bmpFrame.Save(strTargetFilename, ImageFormat.Png);
            _iFrameCounter++;
        }
    }

    /// <summary>
    /// Writes all frames into one AVI file through AviFile's AviManager. The options gathered by
    /// ShowConfigDialog are kept in _options and used when the first frame creates the video
    /// stream; CodecConfigured stays false until that dialog call has completed once.
    /// </summary>
    internal class AviWriter : VideoWriter
    {
        private AviFileAviManager _aviManager;
        private VideoStream _streamVideo;
        private int _iWidth;
        private int _iHeight;

        /// <summary>
        /// Filled by reference in ShowConfigDialog and reused for every later recording made with
        /// this writer.
        /// </summary>
        private AviFile.Avi.AVICOMPRESSOPTIONS _options;

        /// <summary>
        /// Set while ShowConfigDialog runs, so a second call during that time returns at once.
        /// </summary>
        bool _bConfiguringCodec;
        bool _bCodecConfigured;

        public override string Name { get { return "Audio Video Interleave"; } }
        public override string Extension { get { return ".avi"; } }
        public override bool HasConfigDialog { get { return true; } }
        public override bool CodecConfigured { get { return _bCodecConfigured; } }

        internal AviWriter()
        {
            _bCodecConfigured = false;
            _bConfiguringCodec = false;
        }

        internal override void Initialize(string strFilename, int iWidth, int iHeight)
        {
            // A manager left open by an earlier recording is closed before the new file is opened.
            if (_aviManager != null)
            {
                _aviManager.Close();
            }
            _aviManager = new AviFileAviManager(strFilename, false);
            // Clearing the stream makes the next AddFrame build a new video stream from its
            // bitmap.
            _streamVideo = null;
            // The given size is stored but replaced by the first frame's size in AddFrame.
            _iWidth = iWidth;
            _iHeight = iHeight;
        }

        /// <summary>
        /// Close failures are logged and not thrown, and the manager field stays set when Close
        /// throws.
        /// </summary>
        internal override void Dispose()
        {
            try
            {
                if (_aviManager != null)
                {
                    _aviManager.Close();
                    _aviManager = null;
                }
            }
            catch (Exception exp)
            {
                ILog logger = LogManager.GetLogger(GetType());
                logger.Warn(null,exp);
            }
        }

        internal override void AddFrame(Bitmap bmpFrame)
        {
            if (_aviManager == null)
            {
                throw new Exception("AviWriter has not been initialized!");
            }
            // The first frame defines the stream: its size becomes the required size for every
            // later frame, and the stream is created from it with the stored options and a rate
            // argument of 30.
            if (_streamVideo == null) // 1st Bitmap added to AVI, no codec selected yet...
            {
                _iHeight = bmpFrame.Height;
                _iWidth = bmpFrame.Width;
                _streamVideo = _aviManager.AddVideoStream(_options ,30, bmpFrame);
            }
            else if ((_iHeight == bmpFrame.Height) && (_iWidth == bmpFrame.Width)) // Bitmap width and Height are conform with definitionen width and heigth!
            {
                _streamVideo.AddFrame(bmpFrame);
            }
            else
            {
                // Example: a 1280x720 frame after a 1920x1080 first frame ends up here and throws.
                throw new Exception("Bitmap has a bad format. Check Heigth and Width of Bitmap.");
            }
        }

        /// <summary>
        /// Creates a throwaway AVI stream in the product temp folder solely to obtain compression
        /// options; the temp file is closed and, if it exists, deleted afterwards. If the call
        /// throws, CodecConfigured stays false.
        /// </summary>
        public override void ShowConfigDialog()
        {
            if (!_bConfiguringCodec)
            {
                _bConfiguringCodec = true;

                // GetRandomFileName's own extension is dropped and replaced by .avi, giving a
                // fresh file name for each call.
                string strRanFilename = CityViewer.XML.Tools.RuntimeConstants.ProductTempPath + Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ".avi";
                AviFileAviManager _manager_AVI = new AviFileAviManager(strRanFilename, false);

                try
                {
                    // Create empty strem with pixelformat of requested video container. Wrting anything to the sream is not required.
                    using (Bitmap dummy = new Bitmap(1, 1, RequiredPixelFormat))
                    {
                        // With the flag set to true and _options passed by reference, this call is
                        // where the stored options come from.
                        _manager_AVI.AddVideoStream(true, 30, dummy, ref _options);
                    }

                    _bCodecConfigured = true;
                }
                finally
                {
                    _manager_AVI.Close();

                    if (File.Exists(strRanFilename))
                    {
                        File.Delete(strRanFilename);
                    }

                    // Reset in the finally block so the dialog can be opened again after an
                    // exception.
                    _bConfiguringCodec = false;
                }
            }
        }
    }

    /// <summary>
    /// Sends frames to the native entry points with mode 1; CodecConfigured is inherited and
    /// reports true, so no dialog is needed before recording.
    /// </summary>
    internal class FlvWriter : VideoWriter
    {
        /// <summary>
        /// The three imports bind the entry points CvPrepareRecording, CvAddFrame and CvCleanUp of
        /// one DLL; both int results are checked, with zero taken as failure.
        /// </summary>
        [DllImport("libx264-120.dll", EntryPoint = "CvPrepareRecording")]
        static extern int PrepareRecording(string strFilename, int iWidth, int iHeight, int iFrameRate, string strPreset, int iMode);

        [DllImport("libx264-120.dll", EntryPoint = "CvAddFrame")]
        static extern int AddFrame(IntPtr ptrFrame);

        [DllImport("libx264-120.dll", EntryPoint = "CvCleanUp")]
        static extern void CleanUp();

        /// <summary>
        /// Passed to the native side at Initialize; it starts as medium and the config dialog may
        /// replace it.
        /// </summary>
        private string _strPreset = "medium";

        public override string Name { get { return "Flash Video"; } }
        public override string Extension { get { return ".flv"; } }
        public override bool HasConfigDialog { get { return true; } }

        internal override void Initialize(string strFilename, int iWidth, int iHeight)
        {
            // The frame rate argument is fixed at 30, alongside the current preset and mode 1; a
            // zero result throws. Only these dimensions reach the native side, since AddFrame
            // passes no size or stride.
            if (PrepareRecording(strFilename, iWidth, iHeight, Convert.ToInt32(30.000000f), _strPreset, 1) == 0)
            {
                throw new Exception("Recorder initialization failed!");
            }
        }

        internal override void AddFrame(Bitmap bmp)
        {
            // The bitmap is locked in its own pixel format, so no conversion happens here and the
            // layout is whatever the caller supplies.
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, bmp.PixelFormat);

            try
            {
                if (AddFrame(data.Scan0) == 0)
                {
                    throw new Exception("Frame encoding failed!");
                }
            }
            finally
            {
                // Unlocking in finally keeps a failed encode from leaving the bitmap locked.
                bmp.UnlockBits(data);
            }
        }

        internal override void Dispose()
        {
            try
            {
                // Cleanup failures are logged rather than rethrown.
                CleanUp();
            }
            catch (Exception exp)
            {
                ILog logger = LogManager.GetLogger(GetType());
                logger.Warn(null, exp);
            }
        }

        /// <summary>
        /// Shows the preset dialog modally and then takes its Preset, regardless of how the dialog
        /// was closed.
        /// </summary>
        public override void ShowConfigDialog()
        {
            Mp4WriterConfigForm formConfig = new Mp4WriterConfigForm(_strPreset);
            formConfig.ShowDialog();
            
            _strPreset = formConfig.Preset;
        }
    }

    // Same as FLV

    internal class MkvWriter : VideoWriter
    {
        /// <summary>
        /// Same as the FLV writer except for the display name, the .mkv extension and mode 2 at
        /// Initialize.
        /// </summary>
        [DllImport("libx264-120.dll", EntryPoint = "CvPrepareRecording")]
        static extern int PrepareRecording(string strFilename, int iWidth, int iHeight, int iFrameRate, string strPreset, int iMode);

        [DllImport("libx264-120.dll", EntryPoint = "CvAddFrame")]
        static extern int AddFrame(IntPtr ptrFrame);

        [DllImport("libx264-120.dll", EntryPoint = "CvCleanUp")]
        static extern void CleanUp();

        private string _strPreset = "medium";

        public override string Name { get { return "Matroska"; } }
        public override string Extension { get { return ".mkv"; } }
        public override bool HasConfigDialog { get { return true; } }

        internal override void Initialize(string strFilename, int iWidth, int iHeight)
        {
            if (PrepareRecording(strFilename, iWidth, iHeight, Convert.ToInt32(30.000000f), _strPreset, 2) == 0)
            {
                throw new Exception("Recorder initialization failed!");
            }
        }

        internal override void AddFrame(Bitmap bmp)
        {
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, bmp.PixelFormat);

            try
            {
                if (AddFrame(data.Scan0) == 0)
                {
                    throw new Exception("Frame encoding failed!");
                }
            }
            finally
            {
                bmp.UnlockBits(data);
            }
        }

        internal override void Dispose()
        {
            try
            {
                CleanUp();
            }
            catch (Exception exp)
            {
                ILog logger = LogManager.GetLogger(GetType());
                logger.Warn(null, exp);
            }
        }

        public override void ShowConfigDialog()
        {
            Mp4WriterConfigForm formConfig = new Mp4WriterConfigForm(_strPreset);
            formConfig.ShowDialog();

            _strPreset = formConfig.Preset;
        }
    }

    // Same as FLV

    internal class Mp4Writer : VideoWriter
    {
        /// <summary>
        /// Same as the FLV writer except for the display name, the .mp4 extension and mode 0 at
        /// Initialize.
        /// </summary>
        [DllImport("libx264-120.dll", EntryPoint = "CvPrepareRecording")]
        static extern int PrepareRecording(string strFilename, int iWidth, int iHeight, int iFrameRate, string strPreset, int iMode);

        [DllImport("libx264-120.dll", EntryPoint = "CvAddFrame")]
        static extern int AddFrame(IntPtr ptrFrame);

        [DllImport("libx264-120.dll", EntryPoint = "CvCleanUp")]
        static extern void CleanUp();

        private string _strPreset = "medium";

        public override string Name { get { return "MPEG-4"; } }
        public override string Extension { get { return ".mp4"; } }
        public override bool HasConfigDialog { get { return true; } }

        internal override void Initialize(string strFilename, int iWidth, int iHeight)
        {
            // Mode 0 here, 1 for FLV and 2 for Matroska: apart from the filename, this number is
            // the only input that tells the three writers apart on the native side.
            if (PrepareRecording(strFilename, iWidth, iHeight, Convert.ToInt32(30.000000f), _strPreset, 0) == 0)
            {
                throw new Exception("Recorder initialization failed!");
            }
        }

        internal override void AddFrame(Bitmap bmp)
        {
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, bmp.PixelFormat);

            try
            {
                if (AddFrame(data.Scan0) == 0)
                {
                    throw new Exception("Frame encoding failed!");
                }
            }
            finally
            {
                bmp.UnlockBits(data);
            }
        }

        internal override void Dispose()
        {
            try
            {
                CleanUp();
            }
            catch (Exception exp)
            {
                ILog logger = LogManager.GetLogger(GetType());
                logger.Warn(null, exp);
            }
        }

        public override void ShowConfigDialog()
        {
            Mp4WriterConfigForm formConfig = new Mp4WriterConfigForm(_strPreset);
            formConfig.ShowDialog();

            _strPreset = formConfig.Preset;
        }
    }
}
