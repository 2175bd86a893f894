/*
 * Exposes the viewer's script and plugin entry points: layer queries and toggles, screenshots,
 * logging, version and update checks, and Firefox plugin hosting. It also holds private helpers
 * for model loading, delayed rendering, wall-based camera placement and input wiring. Most public
 * entry points check `_runtime` (and usually `IsModelLoaded`) first and return a neutral value
 * such as 0 or an empty string when nothing is loaded, while an undefined layer type integer
 * raises `FormatException`. Shared state runs through `_runtime`, `_wndRender`, `_bLocked`,
 * `_bBackgroundLogoVisible`, the pending-load fields that `LoadModel` fills and `CleanUp` clears,
 * and the remaining-tick count kept in `_timerDelayedRender.Tag`.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.Services;
using static MelnoNo.BasicRuntime.Services.HighlightingService;
using MelnoNo.WebViewer.Properties;
using MelnoNo.WebViewer.UI.General;
using log4net;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;
using Shared.FeedbackClient;
using Shared.ProxyClient.XML;
using Shared.UI;
using Shared.UI.Forms;
using Shared.UpdateClient.Client;
using CityViewer.XML.Tools;
using SlimMath;
using WebViewer;
using Rect = Shared.Classes.Native.Rect;
namespace MelnoNo.WebViewer
{
    public partial class WebViewerControl : UserControl, IWebViewerNETEvents, IObjectSafety, IWebViewerAccess, IBrowserProxy, ICityViewerControl
    {
        #region Public Events, Properties and Methods

        #region WebViewerNETEvents_Interface
        /// <summary>
        /// Returns 0 when no model is loaded. For `LAYER_BASIC` it returns the numeric value of the
        /// highest `LAYER.BASIC` member, not the number of members, so members numbered 0 to 5
        /// yield 5.
        /// </summary>
        public int GetLayerCount(int layerType)
        {
            if (_runtime == null || !_runtime.IsModelLoaded)
                return 0;

            // The integer is validated before it is cast, so an undefined value fails here with a
            // message listing every valid value and name, instead of reaching the switch.
            if (!Enum.IsDefined(typeof(LAYER.TYPE), layerType))
                throw new FormatException("Invalid LAYER_TYPE: " + layerType + Environment.NewLine +
                                          "Valid values are: " +
                                          Tools.Enum<LAYER.TYPE>.GetValidValuesAndNamesDescription());

            LAYER.TYPE type = (LAYER.TYPE)layerType;

            switch (type)
            {
                case LAYER.TYPE.LAYER_GEOMETRY:
                    return _runtime.Model.GeometryVariantCount;
                case LAYER.TYPE.LAYER_TERRAINTEXTURE:
                    return _runtime.Model.TerrainTextureVariantCount;
                case LAYER.TYPE.LAYER_BASIC:
                    // `Enum.GetValues` orders values by their unsigned magnitude, so the last
                    // element is the largest declared value.
                    Array values = Enum.GetValues(typeof(LAYER.BASIC));
                    return Convert.ToInt32(values.GetValue(values.Length - 1));
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Returns 0 when no model is loaded. That is also the variant `EnableLayer` selects when a
        /// terrain texture layer is switched off, so the caller cannot tell the two cases apart.
        /// </summary>
        public int GetSelectedTerrainTextureLayer()
        {
            if (_runtime == null || !_runtime.IsModelLoaded)
                return 0;

            return _runtime.Model.SelectedTerrainTextureVariant;
        }

        /// <summary>
        /// Toggles one layer on the loaded model, then renders. Geometry variants are switched one
        /// by one. Terrain texture is a single selection: enabling selects `iVariant`, and
        /// disabling selects variant 0 whatever variant was passed.
        /// </summary>
        public void EnableLayer(int layerType, int iVariant, Boolean bEnable)
        {
            if (_runtime == null || !_runtime.IsModelLoaded)
                return;

            if (!Enum.IsDefined(typeof(LAYER.TYPE), layerType))
                throw new FormatException("Invalid LAYER_TYPE: " + layerType + Environment.NewLine +
                                          "Valid values are: " +
                                          Tools.Enum<LAYER.TYPE>.GetValidValuesAndNamesDescription());

            switch (layerType)
            {
                case (int)LAYER.TYPE.LAYER_GEOMETRY:
                    _runtime.Model.EnableGeometryVariant(iVariant, bEnable);
                    break;
                case (int)LAYER.TYPE.LAYER_TERRAINTEXTURE:
                    if (bEnable)
                        _runtime.Model.SelectTerrainTextureVariant(iVariant);
                    else
                        _runtime.Model.SelectTerrainTextureVariant(0);
                    break;
                case (int)LAYER.TYPE.LAYER_BASIC:
                    // `iVariant` is cast without a check, so a value matching no `LAYER.BASIC`
                    // case changes nothing, but the method still renders below.
                    switch ((LAYER.BASIC)iVariant)
                    {
                        case LAYER.BASIC.LAYER_BASIC_TERRAIN:
                            _runtime.Model.RenderTerrain = bEnable;
                            break;
                        case LAYER.BASIC.LAYER_BASIC_OBJECTS:
                            _runtime.Model.RenderHouses = bEnable;
                            break;
                        // Textures and materials each switch the model and the overlay flags
                        // together, so the two can't be set apart through this call.
                        case LAYER.BASIC.LAYER_BASIC_OBJECTTEXTURES:
                            _runtime.Model.ShowModelTextures = bEnable;
                            _runtime.Model.ShowOverlayTextures = bEnable;
                            break;
                        case LAYER.BASIC.LAYER_BASIC_OBJECTMATERIALS:
                            _runtime.Model.ShowModelMaterials = bEnable;
                            _runtime.Model.ShowOverlayMaterials = bEnable;
                            break;
                        case LAYER.BASIC.LAYER_BASIC_POINTCLOUD:
                            // The layer counts as absent unless the service both activates and
                            // reports a loaded point cloud, so the flag is only written once data
                            // exists.
                            PointcloudService pointServ = Runtime.Model.ServiceManager.TryActivateService<PointcloudService>();
                            if (pointServ != null && !pointServ.IsPointcloudLoaded)
                                pointServ = null;
                            if (pointServ != null)
                                pointServ.RenderPointCloud = bEnable;
                            break;
                        case LAYER.BASIC.LAYER_BASIC_PANORAMA:
                            // Same rule as the point cloud: the panorama place marks are only
                            // switched when the panorama pictures are already loaded.
                            PanoramaService panoServ = Runtime.Model.ServiceManager.TryActivateService<PanoramaService>();
                            if (panoServ != null && !panoServ.ArePanoramaPicturesLoaded)
                                panoServ = null;
                            if (panoServ != null)
                                panoServ.RenderPlaceMarks = bEnable;
                            break;
                    }
                    break;
            }

            // Every accepted call renders once at once, then hands off to
            // `StartDelayedRenderTimer`, whose ticks run `OnDelayedRenderTimer` to render further
            // frames.
            Runtime.Render();
            StartDelayedRenderTimer();
        }

        /// <summary>
        /// Looks up a display name for a layer, then URI-encodes it for the script side. Basic
        /// layer names come from localized resources, and an unmatched basic variant leaves the
        /// result empty.
        /// </summary>
        public string GetLayerName(int layerType, int iVariant)
        {
            string strResult = "";

            // This early exit returns the empty string directly, without passing it through the
            // encoding step at the end.
            if (_runtime == null || !_runtime.IsModelLoaded)
                return "";

            if (!Enum.IsDefined(typeof(LAYER.TYPE), layerType))
                throw new FormatException("Invalid LAYER_TYPE: " + layerType + Environment.NewLine +
                                          "Valid values are: " +
                                          Tools.Enum<LAYER.TYPE>.GetValidValuesAndNamesDescription());

            LAYER.TYPE type = (LAYER.TYPE)layerType;
            if (type == LAYER.TYPE.LAYER_GEOMETRY)
            {
                strResult = _runtime.Model.GetGeometryVariantName(iVariant);
            }
            else if (type == LAYER.TYPE.LAYER_TERRAINTEXTURE)
            {
                strResult = _runtime.Model.GetTerrainTextureVariantName(iVariant);
            }
            else if (type == LAYER.TYPE.LAYER_BASIC)
            {
                switch ((LAYER.BASIC)iVariant)
                {
                    case LAYER.BASIC.LAYER_BASIC_TERRAIN:
                        strResult = Resources.strLayerTerrain;
                        break;
                    case LAYER.BASIC.LAYER_BASIC_OBJECTS:
                        strResult = Resources.strLayerBuildings;
                        break;
                    case LAYER.BASIC.LAYER_BASIC_OBJECTTEXTURES:
                        strResult = Resources.strLayerObjectTextures;
                        break;
                    case LAYER.BASIC.LAYER_BASIC_OBJECTMATERIALS:
                        strResult = Resources.strLayerObjectMaterials;
                        break;
                    case LAYER.BASIC.LAYER_BASIC_POINTCLOUD:
                        strResult = Resources.strLayerPointcloud;
                        break;
                    case LAYER.BASIC.LAYER_BASIC_PANORAMA:
                        strResult = Resources.strLayerPanorama;
                        break;
                }
            }
            // Encoding applies to every name, including model-supplied variant names, so callers
            // must decode them.
            return Tools.encodeURIComponent(strResult);
        }

        /// <summary>
        /// Any nonzero value counts as true, the same convention as the other `Int32` flags of this
        /// interface.
        /// </summary>
        public void AllowShowMenu(Int32 bAllow)
        {
            _bAllowOpenMenuInContextMenu = bAllow != 0;
        }

        public String GetVersion()
        {
            // For example, a `Version` of "2.1" and a `Build` of "300" give "2.1.300".
            return Version + "." + Build;
        }

        /// <summary>
        /// Forces automatic updating on only for the duration of `CheckUpdates(false)`, then puts
        /// back the setting that was read first.
        /// </summary>
        public void CheckForWebViewerUpdate()
        {
            bool bAutoUpdate = UpdateClient.Settings.AutomaticUpdate;
            UpdateClient.Settings.AutomaticUpdate = true;
            UpdateClient.CheckUpdates(false);
            UpdateClient.Settings.AutomaticUpdate = bAutoUpdate;
        }

        /// <summary>
        /// Returns 0 when there is no runtime. The format picks the save dialog filter and
        /// extension, and any unknown format falls back to bitmap. The chosen path is written by
        /// `_SaveScreenshot` inside the delegate passed to `InternetExplorer.SaveFile`, and the
        /// method returns 1 only if that delegate reported success.
        /// </summary>
        public Int32 SaveScreenshot(Int32 iWidth, Int32 iHeight, Int32 iFormat, Int64 iQuality, Int32 bMaxMultiSampling)
        {
            if (_runtime == null)
                return 0;
            string outTempPath = InternetExplorer.GetTempFileName(".tmp");
            bool bRes = false;
            string filter, defaultExtension;
            switch (iFormat)
            {
                case (int)ScreenshotFormat.FORMAT_JPG:
                    filter = "JPEG (*.jpg)|*.jpg";
                    defaultExtension = "jpg";
                    break;
                case (int)ScreenshotFormat.FORMAT_PNG:
                    filter = "PNG (*.png)|*.png";
                    defaultExtension = "png";
                    break;
                default:
                    filter = "Bitmap (*.bmp)|*.bmp";
                    defaultExtension = "bmp";
                    break;
            }
            // The delegate writes the captured local `bRes`, so the value returned below reflects
            // the save only if the delegate has run by the time `SaveFile` returns.
            InternetExplorer.SaveFile(this, outTempPath, filter, defaultExtension, delegate { bRes = _SaveScreenshot(outTempPath, iWidth, iHeight, iFormat, iQuality, bMaxMultiSampling != 0, _runtime); });
            return bRes ? 1 : 0;
        }

        /// <summary>
        /// Renders the scene to a temporary PNG at the requested size, optionally at the highest
        /// multisampling level. It then moves the PNG to the target path or re-encodes it there.
        /// The finally block always restores the multisampling type and removes the temporary file.
        /// </summary>
        internal static bool _SaveScreenshot(String pathScreenshot, Int32 iWidth, Int32 iHeight, Int32 iFormat,
            Int64 iQuality, bool bMaxMultiSampling, BasicRuntime.BasicRuntime runtime)
        {
            bool bRes = false;
            MultiSampleType prevMS = MultiSampleType.None;
            string tempPath = null;
            try
            {
                if (runtime == null)
                    return false;
                if (String.IsNullOrEmpty(pathScreenshot))
                    return bRes;
                // Either dimension 0 or below replaces both with the current rendering size, and
                // each side is then raised to at least 10. For example, 0 by 300 becomes the full
                // render size, and 5 by 600 becomes 10 by 600.
                if (iWidth <= 0 || iHeight <= 0)
                {
                    iWidth = runtime.CurrentRenderingSize.Width;
                    iHeight = runtime.CurrentRenderingSize.Height;
                }
                if (iWidth < 10)
                    iWidth = 10;
                if (iHeight < 10)
                    iHeight = 10;

                // The image is always rendered as PNG first; every output format is derived from
                // this file.
                tempPath = InternetExplorer.GetTempFileName(".png");
                prevMS = runtime.MultiSampleType;
                // The last entry of `MultiSampleCaps` is taken as the highest level. `prevMS` was
                // saved just above so the finally block can restore it, and the thread pauses 100
                // ms after the switch before capturing.
                if (bMaxMultiSampling && runtime.MultiSampleType != runtime.MultiSampleCaps[runtime.MultiSampleCaps.Count - 1])
                {
                    runtime.MultiSampleType = runtime.MultiSampleCaps[runtime.MultiSampleCaps.Count - 1];
                    Thread.Sleep(100);
                }

                bRes = runtime.SaveScreenshot(
                    tempPath, 
                    ImageFileFormat.Png, 
                    iWidth, 
                    iHeight);

                if (bRes)
                {
                    // `File.Move` throws when the destination exists, so any existing target is
                    // deleted first.
                    if (File.Exists(pathScreenshot))
                        File.Delete(pathScreenshot);

                    if (iFormat == (int)ScreenshotFormat.FORMAT_PNG)
                    {
                        // After the move the temporary file no longer exists, so the finally block
                        // finds nothing to delete.
                        File.Move(tempPath, pathScreenshot);
                    }
                    else
                    {
                        // `Image.FromFile` keeps the file locked until the image is disposed; the
                        // using block releases it before the finally block tries to delete it.
                        using (Image image = Image.FromFile(tempPath))
                        {
                            switch (iFormat)
                            {
                                case (int)ScreenshotFormat.FORMAT_JPG:
                                    // The JPEG codec is found by format GUID among the installed
                                    // decoders. If none matches, nothing is written and `bRes`
                                    // keeps the true value from the render step.
                                    ImageCodecInfo jpgInfo = null;
                                    foreach (ImageCodecInfo enc in ImageCodecInfo.GetImageDecoders())
                                    {
                                        if (enc.FormatID == ImageFormat.Jpeg.Guid)
                                        {
                                            jpgInfo = enc;
                                            break;
                                        }
                                    }

                                    if (jpgInfo != null)
                                    {
                                        System.Drawing.Imaging.Encoder ptr = System.Drawing.Imaging.Encoder.Quality;
                                        using (EncoderParameters encParams = new EncoderParameters(1))
                                        {
                                            // `iQuality` is a long, which selects the
                                            // `EncoderParameter` overload that GDI+ expects for
                                            // the JPEG quality parameter.
                                            using (EncoderParameter ep = new EncoderParameter(ptr, iQuality))
                                            {
                                                encParams.Param[0] = ep;
                                                image.Save(pathScreenshot, jpgInfo, encParams);
                                                bRes = true;
                                            }
                                        }
                                    }
                                    break;
                                case (int)ScreenshotFormat.FORMAT_PNG:
                                    image.Save(pathScreenshot, System.Drawing.Imaging.ImageFormat.Png);
                                    break;
                                case (int)ScreenshotFormat.FORMAT_BMP:
                                    image.Save(pathScreenshot, System.Drawing.Imaging.ImageFormat.Bmp);
                                    break;
                            }
                        }
                    }
                }
                return bRes;
            }
            catch (Exception e)
            {
                // Failure path: the error is logged with the temp file name, then the rendered PNG
                // is kept if it exists. It is placed beside the target with a .png extension, so
                // shot.jpg becomes shot.png and the result stays false. In protected mode it is
                // moved onto the target path itself and the call counts as a success.
                LogManager.GetLogger(typeof(ScreenshotForm)).Error(e.Message + " (Temp file=" + tempPath + ")", e);
                // save something
                // in protected mode JPEG-Encoder is not available, we allow PNG in this case
                try
                {
                    bRes = false;
                    if (File.Exists(tempPath))
                    {
                        string pngPath = Path.ChangeExtension(pathScreenshot, Path.GetExtension(tempPath));
                        if (InternetExplorer.IsInProtecteMode)
                        {
                            pngPath = pathScreenshot;
                            bRes = true;
                        }
                        if (File.Exists(pngPath))
                            File.Delete(pngPath);
                        File.Move(tempPath, pngPath);
                    }
                }
                catch (Exception x)
                {
                    // An error during recovery is only logged, so it does not hide the original
                    // exception passed on below.
                    LogManager.GetLogger(typeof(ScreenshotForm)).Error(x.Message, x);
                }
                // The original exception always reaches the last-chance handler, even when the PNG
                // was recovered.
                LastChanceExceptionHandler.ProcessException(e);
                return bRes;
            }
            finally
            {
                // Runs after every exit, including the early returns where `tempPath` is still
                // null. Cleanup errors are logged and never rethrown.
                try
                {
                    if (runtime != null)
                        runtime.MultiSampleType = prevMS;
                    if (tempPath != null && File.Exists(tempPath))
                        File.Delete(tempPath);
                }
                catch (Exception e)
                {
                    if (Debugger.IsAttached)
                        Debugger.Break();
                    LogManager.GetLogger(typeof(ScreenshotForm)).Error(e.Message, e);
                }
            }
        }


        /// <summary>
        /// Does nothing without a runtime, so the flag is then not stored either. Otherwise no
        /// image is shown when a model is loaded or the logo is hidden; else the locked logo is
        /// shown while `_bLocked` is set, and the plain logo otherwise. `LoadModel` calls this with
        /// the stored flag to refresh the image after locking.
        /// </summary>
        public void SetBackgroundLogoVisible(Int32 bVisible)
        {
            if (_runtime == null)
                return;
            try
            {
                _bBackgroundLogoVisible = bVisible != 0;
                if (_wndRender != null)
                    _wndRender.Image = (_runtime.IsModelLoaded || !_bBackgroundLogoVisible)
                                           ? MelnoNo.WebViewer.UI.General.RenderTargetControl.ImageMode.None
                                           : (_bLocked
                                                  ? MelnoNo.WebViewer.UI.General.RenderTargetControl.ImageMode.LogoLocked
                                                  : MelnoNo.WebViewer.UI.General.RenderTargetControl.ImageMode.Logo);
            }
            catch (Exception e)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                LogManager.GetLogger(typeof(ScreenshotForm)).Error(e.Message, e);
            }
        }

        /// <summary>
        /// Routes script messages to the logger named "JavaScript" at the matching level; any
        /// unknown type is logged at Debug.
        /// </summary>
        public void Log(Int32 logType, string msg)
        {
            ILog logger = LogManager.GetLogger("JavaScript");
            switch (logType)
            {
                case (int)LOG.TYPE_INFO:  logger.Info(msg);
                    break;
                case (int)LOG.TYPE_WARN: logger.Warn(msg);
                    break;
                case (int)LOG.TYPE_ERROR: logger.Error(msg);
                    break;
                case (int)LOG.TYPE_FATAL: logger.Fatal(msg);
                    break;
                default: logger.Debug(msg);
                    break;
            }
        }
        #endregion

        #region Firefox
        /// <summary>
        /// Sizes this control to the plugin window and subclasses that window through
        /// `FirefoxWindow`. It then parents this control's own window inside it and stores the
        /// listener. If initialization already finished before the listener arrived, the stored
        /// outcome is replayed at once so a late listener still gets it. Finally it registers this
        /// control as the browser proxy source. Errors are logged and swallowed.
        /// </summary>
        public void FirefoxInit(IntPtr handle, IWebViewerEvents listener)
        {
            try
            {
                Rect rcPlugin = default(Rect);
                Shared.Classes.Native.GetWindowRect(handle, ref rcPlugin);
                Size = new Size(rcPlugin.Width, rcPlugin.Height);  
                _wndFirefox = new FirefoxWindow(this);
                _wndFirefox.AssignHandle(handle);
                Shared.Classes.Native.SetParent(Handle, handle);
                _evFirefoxListener = listener;
                if (_evFirefoxListener != null && _bInitializationFired)
                {
                    if (_bInitializationResult)
                        _evFirefoxListener.InitializationCompleteEvent();
                    else
                        _evFirefoxListener.InitializationFailedEvent();
                }
                ProxySettings.BrowserProxy = this;
            }
            catch (Exception e)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                LogManager.GetLogger(typeof(ScreenshotForm)).Error(e.Message, e);
            }
        }

        /// <summary>
        /// Asks the Firefox listener for a proxy and returns null whenever there is no answer. The
        /// retry counter is checked before it is decremented, so from a start of 2 the third
        /// failure is the one that drops the listener. After that, every call returns null at once.
        /// </summary>
        public String GetProxyForURLFromBrowser(string strUrl)
        {
            if (_evFirefoxListener != null)
            {
                try
                {
                    return _evFirefoxListener.GetBrowserProxyEvent(strUrl);
                }
                catch(Exception ex)
                {
                    if (_GetBrowserProxyEventTrys-- <= 0)
                    {
                        _evFirefoxListener = null;
                        LogManager.GetLogger(GetType()).Warn("GetBrowserProxyEvent failed 20 times. Fallback using WebViewer ProxySettings.", ex);
                    }
                }                
            }
            return null;
        }

        /// <summary>
        /// The proxy registration is removed before disposing, so `ProxySettings` stops calling
        /// into this control once it is torn down.
        /// </summary>
        public void FirefoxRelease()
        {
            try
            {
                ProxySettings.BrowserProxy = null;
                Dispose(true);
            }
            catch (Exception e)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                LogManager.GetLogger(typeof(ScreenshotForm)).Error(e.Message, e);
            }
        }
        #endregion
        #endregion

        #region Methods

        /// <summary>
        /// Requests the runtime instance named "WebViewer" with both search folders and the render
        /// target's window handle, so `_wndRender` must exist before this is called. It is virtual,
        /// so a derived class can supply its own runtime.
        /// </summary>
        protected virtual BasicRuntime.BasicRuntime CreateRuntime(int iAntialiasingLevel)
        {
            List<string> searchPaths = new List<string> { "WebViewer", "CityViewer" };
            return BasicRuntime.BasicRuntime.GetInstance("WebViewer", searchPaths, _wndRender.RenderTarget.Handle, iAntialiasingLevel);
        }

        /// <summary>
        /// Takes the single-instance lock, strips a "cityviewer:" scheme prefix, then either
        /// streams the model at once or, while the runtime is missing or its cache busy, stores the
        /// request in the pending fields. Returns true only when streaming started.
        /// </summary>
        private Boolean LoadModel(String strModel, Location locStart, Location locStartLookAtTarget, String strJumptoId, String strHighlightId)
        {
            if (Runtime == null)
                LoadRuntime();

            try
            {
                _strCurrentModel = strModel;
                // While already locked, another instance is checked first. If that is still active
                // the user is told and nothing loads; otherwise loading goes on and tries to take
                // the lock.
                if (_bLocked)
                {
                    _bLocked = !Utils.AppLocker.IsSingleInstance();
                    if(_bLocked)
                    {
                        TemplateMessageBox.ShowDialog(
                                      this,
                                      Resources.strLockTitle,
                                      Resources.strLockActive,
                                      Resources.icoElementCopy,
                                      MessageBoxButtons.OK);
                        return false;
                    }
                }
                // Failing to take the lock marks the control locked and refreshes the background
                // so the locked logo variant appears.
                if(!Utils.AppLocker.TryGetSingleInstanceLock())
                {
                    _bLocked = true;
                    SetBackgroundLogoVisible(_bBackgroundLogoVisible ? 1 : 0);
                    TemplateMessageBox.ShowDialog(
                                      this,
                                      Resources.strLockTitle,
                                      Resources.strLockActive,
                                      Resources.icoElementCopy,
                                      MessageBoxButtons.OK);
                    return false;
                }
                // For example, "cityviewer:abc" becomes "abc"; any other string is passed on
                // unchanged.
                if (!String.IsNullOrEmpty(strModel) && strModel.StartsWith(@"cityviewer:"))
                    strModel = strModel.Substring(@"cityviewer:".Length, strModel.Length - @"cityviewer:".Length);
                // The proxy handlers detach themselves on first use, so they are attached again on
                // each load. Pending fields are cleared because this request supersedes any stored
                // one.
                if (_runtime != null && !_runtime.IsCacheBusy)
                {
                    _runtime.ProxyAuthenticationFailed += OnProxyAuthenticationFailed;
                    _runtime.ProxyAuthenticationRequired += OnProxyAuthenticationRequired;
                    _strPreInitLoadRequest = null;
                    _locStart = null;
                    _locStartLookAtTarget = null;
                    _strHighlightId = null;
                    _strJumptoId = null;
                    // With a start location, the overload taking the location and look-at target
                    // is used; otherwise only the jump-to and highlight ids are passed.
                    if (locStart != null)
                        _runtime.StreamModel(strModel, locStart, locStartLookAtTarget, strJumptoId, strHighlightId);
                    else
                        _runtime.StreamModel(strModel, strJumptoId, strHighlightId);
                    return true;
                }
                else
                {
                    // The request is parked here and false is returned. The fields stay until the
                    // next immediate load or `CleanUp` clears them.
                    _strPreInitLoadRequest = strModel ;
                    _locStart = locStart;
                    _locStartLookAtTarget = locStartLookAtTarget;
                    _strJumptoId = strJumptoId;
                    _strHighlightId = strHighlightId;
                }
            }
            catch (Exception e)
            {
                // Any error is logged only, and the method reports false.
                LogManager.GetLogger(GetType()).Error(e.Message, e);
            }
            return false;
        }

        /// <summary>
        /// Detaches itself before showing the dialog, so a burst of failures after one subscription
        /// produces one message.
        /// </summary>
        private void OnProxyAuthenticationFailed(object sender, EventArgs e)
        {
            if (Runtime == null)
                return;
            Runtime.ProxyAuthenticationFailed -= OnProxyAuthenticationFailed;
            TemplateMessageBox.ShowDialog(
                          this,
                          Resources.strProxyAuthFailedTitle,
                          Resources.strProxyAuthFailedText,
                          SystemIcons.Error,
                          MessageBoxButtons.OK);
        }

        /// <summary>
        /// One-shot in the same way as the failure handler, but shown as information, not error.
        /// </summary>
        private void OnProxyAuthenticationRequired(object sender, EventArgs e)
        {
            if(Runtime == null)
                return;
            Runtime.ProxyAuthenticationRequired -= OnProxyAuthenticationRequired;
            TemplateMessageBox.ShowDialog(
                          this,
                          Resources.strProxyAuthRequiredTitle,
                          Resources.strProxyAuthRequiredText,
                          SystemIcons.Information,
                          MessageBoxButtons.OK);
        }

        /// <summary>
        /// `Tag` holds the remaining tick count, and a null `Tag` makes the tick a no-op. A
        /// positive count is decremented, and the tick that sees 0 stops the timer and detaches
        /// this handler, yet still renders. A count of 2 therefore yields three renders, and
        /// restarting the timer needs the Tick handler attached again.
        /// </summary>
        private void OnDelayedRenderTimer(Object sender, EventArgs e)
        {
            try
            {
                if (_timerDelayedRender.Tag == null)
                    return;
                Int32 count = (Int32)_timerDelayedRender.Tag;
                if (count <= 0)
                {
                    _timerDelayedRender.Stop();
                    _timerDelayedRender.Enabled = false;
                    _timerDelayedRender.Tick -= OnDelayedRenderTimer;
                }
                else
                {
                    count--;
                }
                _timerDelayedRender.Tag = count;
                // `_fpreset` reinitializes the C runtime floating-point state before each render.
                Shared.Classes.Native._fpreset();
                if (_runtime != null && _runtime.IsModelLoaded)
                    _runtime.Render();
            }
            catch (Exception ex)
            {
                if(Debugger.IsAttached)
                    Debugger.Break();
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Copies the chosen distance from the closed form into the runtime. It clears
        /// `_dicCheckCollisionHint` because its entries predate the new distance, then refreshes
        /// the UI.
        /// </summary>
        private void OnCollisionFormClosed(object sender, FormClosedEventArgs e)
        {
            var frm = (UI.Settings.CollisionForm) sender;
            frm.FormClosed -= OnCollisionFormClosed;
            if (_runtime != null)
                _runtime.MaxCollisionDistance = frm.MaxCollisionDistance;
            _dicCheckCollisionHint.Clear();
            UpdateUi();
        }

        /// <summary>
        /// Requires `_listWallLocations` to hold at least one point. The XY bounding box of the
        /// wall points is built with Z from 0 to wall height, and the camera distance is the larger
        /// horizontal extent. Model vectors are (x, height, y). From the centre raised to wall
        /// height, the camera moves that distance toward the midpoint of the box's min-Y edge, then
        /// rises by the wall height again. For example, walls spanning X 0..40, Y 0..20 at height
        /// 10 put the camera at geo (20, -30, 20).
        /// </summary>
        private void CalcInitialPosition(float fWallHeight, out Location locStartLocation, out Location locStartLookAtTarget)
        {
            GeoVector3 minVertex = _listWallLocations[0].Geo;
            GeoVector3 maxVertex = _listWallLocations[0].Geo;
            foreach (Location lo in _listWallLocations)
            {
               GeoVector3 vertex = (GeoVector3)lo;
               if (minVertex.X > vertex.X)
                    minVertex.X = vertex.X;
                if (minVertex.Y > vertex.Y)
                    minVertex.Y = vertex.Y;
                if (maxVertex.X < vertex.X)
                    maxVertex.X = vertex.X;
                if (maxVertex.Y < vertex.Y)
                    maxVertex.Y = vertex.Y;
            }
            minVertex.Z = decimal.Zero;
            maxVertex.Z = Convert.ToDecimal(fWallHeight);
            GeoVector3 maxVertex2 = maxVertex;
            GeoVector3 minVertex2 = minVertex;
            if (maxVertex.X - minVertex.X > maxVertex.Y - minVertex.Y)
                _fCameraDistanceToBoundingBox = (float)(maxVertex.X - minVertex.X);
            else
                _fCameraDistanceToBoundingBox = (float)(maxVertex.Y - minVertex.Y);
            Vector3 v1_ = new Vector3((float)minVertex2.X, (float)minVertex2.Z, (float)minVertex2.Y);
            Vector3 v2_ = new Vector3((float)maxVertex2.X, (float)maxVertex2.Z, (float)maxVertex2.Y);
            // Despite these local names, `v1` takes min X and `v2` max X, and both take min Y, so
            // `vector3` is the midpoint of the min-Y edge.
            var maxX = Convert.ToSingle(minVertex2.X);
            var minY = Convert.ToSingle(maxVertex2.X);
            var minX = Convert.ToSingle(minVertex2.Y);
            var v1 = new Vector3(maxX, fWallHeight, minX);
            var v2 = new Vector3(minY, fWallHeight, minX);
            var vector = v2_ + (v1_ - v2_) * 0.5f;
            var vector2 = vector;
            vector2.Y = fWallHeight;
            var vector3 = v1 + Vector3.Multiply(v2 - v1, 0.5f);
            var vector4 = vector2 + Vector3.Normalize(vector3 - vector2) * _fCameraDistanceToBoundingBox;
            vector4.Y += fWallHeight;
            locStartLocation = new Location(new GeoVector3(vector4.X, vector4.Z, vector4.Y));
            // The look-at target is one unit from the start position in the direction of the box
            // centre.
            var normal = locStartLocation.Model + Vector3.Normalize(vector - vector4);
            locStartLookAtTarget = new Location(normal);
        }

        /// <summary>
        /// Parses numbers in pairs as X,Y with height 0, so four numbers give two locations. A null
        /// or empty string yields an empty list, and an odd count throws with the localized
        /// invalid-coordinates message.
        /// </summary>
        private static IList<Location> ConvertStringToLocationList(string strCoords)
        {
            if (String.IsNullOrEmpty(strCoords))
                return new List<Location>();

            var array = Converter.StringToDecimals(strCoords);
            if (array.Length % 2 != 0)
                throw new Exception(Resources.strInvalidCoords);

            IList<Location> result = new List<Location>();
            for (int i = 0; i < array.Length; i += 2)
                result.Add(new Location(new GeoVector3(array[i], array[i + 1], decimal.Zero)));
            return result;
        }

        private void CleanUp()
        {
            // The wall object is only disposed and released while a runtime exists; without one,
            // the reference is kept.
            if (_hoWall != null && _runtime != null)
            {
                _hoWall.Dispose();
                _hoWall = null;
            }
            _listWallLocations = null;
            _strPreInitLoadRequest = null;
            _locStart = null;
            _locStartLookAtTarget = null;
            _strHighlightId = null;
            _strJumptoId = null;
            _bPostModifyCameraHeight = false;
        }

        /// <summary>
        /// True only for a trimmed absolute local path ending in .zcf (any case) whose file exists,
        /// and whose folder has no "model" subfolder or no model.zcm inside it. A relative path
        /// fails the `Uri` constructor and gives false.
        /// </summary>
        internal static Boolean CheckOpenTemporaryZcf(string fileName)
        {
            if (String.IsNullOrEmpty(fileName))
                return false;
            fileName = fileName.Trim();
            if (fileName.ToLower().EndsWith(".zcf"))
            {
                Uri uri;
                try
                {
                    uri = new Uri(fileName);
                }
                catch (Exception)
                {
                    return false;
                }
                if (!uri.IsFile)
                    return false;
                if (!File.Exists(fileName))
                    return false;
            
                string sourcePath = Path.GetDirectoryName(fileName);
                if (sourcePath != null)
                {
                    sourcePath = Path.Combine(sourcePath, "model");
                    if (!Directory.Exists(sourcePath))
                        return true;
                    if (!File.Exists(Path.Combine(sourcePath, "model.zcm")))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// One-time process setup guarded by a static flag. Visual styles only take effect for
        /// controls created after `EnableVisualStyles`, so this must run before any control is
        /// built.
        /// </summary>
        public static void MainInit()
        {
            if (!_bMainInitialized)
            {
                LastChanceExceptionHandler.Initialize(RuntimeConstants.IsInBrowserMode,
                                                      RuntimeConstants.IsRunningInFirefox);
                Application.EnableVisualStyles();
                _bMainInitialized = true;
            }
        }

        /// <summary>
        /// True only when a runtime exists and `_bInitialized` holds true. On false it logs a
        /// warning naming the calling method, taken from stack frame 1.
        /// </summary>
        private bool IsInitialized
        {
            get
            {
                var result = _runtime != null && _bInitialized.HasValue && _bInitialized.Value;
                if (!result)
                {
                    var frame = new StackTrace().GetFrame(1);
                    if (frame != null)
                    {
                        LogManager.GetLogger(GetType()).Warn("Not Initialized from: " + frame.GetMethod().Name);
                        return result;
                    }
                    LogManager.GetLogger(GetType()).Warn("Not Initialized from: unknown");
                }
                return result;
            }
        }

        /// <summary>
        /// Attaches or detaches the same eight render-target input handlers. The equality check
        /// stops a second attach from wiring each handler twice. Without `_wndRender` the setter is
        /// ignored and the stored value stays unchanged.
        /// </summary>
        public bool InputEnabled
        {
            get { return _bInputEnabled; }
            set
            {
                if (_wndRender== null)
                    return;
                if (value == _bInputEnabled)
                    return;

                if (value)
                {
                    _wndRender.RenderTarget.KeyDown += OnRenderControlKeyDown;
                    _wndRender.RenderTarget.KeyUp += OnRenderControlKeyUp;
                    _wndRender.RenderTarget.DoubleClick += OnRenderControlMouseDoubleClick;
                    _wndRender.RenderTarget.MouseDown += OnRenderControlMouseDown;
                    _wndRender.RenderTarget.MouseUp += OnRenderControlMouseUp;
                    _wndRender.RenderTarget.MouseMove += OnRenderControlMouseMove;
                    _wndRender.RenderTarget.MouseWheel += OnRenderControlMouseWheel;
                    _wndRender.RenderTarget.LostFocus += OnRenderControlFocusLost;
                }
                else
                {
                    _wndRender.RenderTarget.KeyDown -= OnRenderControlKeyDown;
                    _wndRender.RenderTarget.KeyUp -= OnRenderControlKeyUp;
                    _wndRender.RenderTarget.DoubleClick -= OnRenderControlMouseDoubleClick;
                    _wndRender.RenderTarget.MouseDown -= OnRenderControlMouseDown;
                    _wndRender.RenderTarget.MouseUp -= OnRenderControlMouseUp;
                    _wndRender.RenderTarget.MouseMove -= OnRenderControlMouseMove;
                    _wndRender.RenderTarget.MouseWheel -= OnRenderControlMouseWheel;
                    _wndRender.RenderTarget.LostFocus -= OnRenderControlFocusLost;
                }
                _bInputEnabled = value;
            }
        }

        /// <summary>
        /// The position stored in `_lastMoveArgs`, not a live cursor query.
        /// </summary>
        public Point CurrentMousePosition
        {
            get { return _lastMoveArgs.Location; }
        }

        public BasicRuntime.BasicRuntime Runtime
        {
            get { return _runtime; }
        }

        /// <summary>
        /// The render target inside `_wndRender`, the same control the input handlers are attached
        /// to.
        /// </summary>
        public Control RenderControl
        {
            get { return _wndRender.RenderTarget; }
        }
        #endregion
    }
}
