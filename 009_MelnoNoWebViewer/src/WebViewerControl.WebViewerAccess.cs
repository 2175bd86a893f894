/*
 * Exposes the viewer control to a hosting page: script-callable model loading, camera commands,
 * and outgoing events. Most entry points first move to the UI thread through Invoke or
 * BeginInvoke, then work on `_runtime`. The loaders share one pattern: call CleanUp, work out an
 * optional start and look-at location, then either dispose a different loaded model and load,
 * refresh the same URL through UpdateModel, or store the request in `_strPreInitLoadRequest` and
 * the start fields when no runtime exists yet. Outgoing notifications go both to the .NET event
 * and to `_evFirefoxListener`, each only if present. Camera commands change `_runtime.Camera` and
 * then render.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Globalization;
using System.Drawing.Drawing2D;

using CityViewer.XML.Types;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using NetTopologySuite.Geometries;
using Location = Shared.Classes.Location;
using SlimMath;
using Shared.Classes;
using MelnoNo.WebViewer.UI.Tools.ObjectProperties;
using Shared.Interfaces;


using WebViewer;

using System.Security.Permissions;
using Shared.ProxyClient;
using System.Diagnostics;
using MelnoNo.BasicRuntime;

using System.Linq;
using Shared.CCF3;
using Shared.ProxyClient.XML;
using CityViewer.XML;
using Microsoft.Xna.Framework.Input;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using log4net;

namespace MelnoNo.WebViewer
{
    public partial class WebViewerControl : UserControl,
        IWebViewerNETEvents, IObjectSafety,
           IWebViewerAccess, IBrowserProxy, ICityViewerControl

    {
        #region Public methodes

        #region Legacy events

        public event SimpleVoidDelegate ModelLoadedEvent;
        public event SimpleVoidDelegate ModelLoadingFailedEvent;
        public event SimpleVoidDelegate ModelClosedEvent;

        #endregion
        #region Legal notice event

        public event LegalNoticeEventHandler LegalNoticeEvent;
        #endregion

        #region Camera Modified Event

        /// <summary>
        /// Returns at once when neither the event nor the listener is attached, or when Runtime is
        /// null. Off the UI thread it re-posts itself with BeginInvoke, so the calling thread does
        /// not wait for the handlers.
        /// </summary>
        private void FireCameraModifiedBrowserEvent()
        {
            if ((CameraModifiedEvent == null && _evFirefoxListener == null) || Runtime == null)
                return;

            if (this.InvokeRequired)
            {
                this.BeginInvoke(new SimpleVoidDelegate(FireCameraModifiedBrowserEvent));
                return;
            }

            // get angle
            float fAlx;
            float fAlz;
            // The heading is atan2(-Direction.X, Direction.Z) in degrees, shifted into 0..360. For
            // example, a direction with X = -1, Z = 0 gives atan2(1, 0) = 90; X = 1, Z = 0 gives
            // -90, which becomes 270.
            fAlx = -1.0f * _runtime.Camera.Direction.X;
            fAlz = _runtime.Camera.Direction.Z;
            double dAngle = Math.Atan2(fAlx, fAlz) * 180.0 / Math.PI;
            if (dAngle < 0)
                dAngle = 360.0 + dAngle;
            // A NaN angle, which can only come from NaN direction components, is reported as 0
            // instead.
            float fAngle = 0.0f;
            if (!float.IsNaN((float)dAngle))
                fAngle = (float)dAngle;

            // get position
            var vert = (IVertex)Runtime.Camera.Position.Geo;
            
            // Both receivers get the same position and angle. Either one may be missing
            // independently, so each is checked on its own.
            if (CameraModifiedEvent != null)
                CameraModifiedEvent((double)vert.X, (double)vert.Y, (double)vert.Z, fAngle);
            if (_evFirefoxListener != null)
                _evFirefoxListener.CameraModifiedEvent((double)vert.X, (double)vert.Y, (double)vert.Z, fAngle);
        }

        public event CameraModifiedEventHandler CameraModifiedEvent;

        #endregion

        #region Object Properties Event
        /// <summary>
        /// Off the UI thread it re-posts itself asynchronously with the id packed into an argument
        /// array. On the UI thread it passes the id straight to `_toolProperty.GetProperties`.
        /// </summary>
        public void RaiseObjectPropertiesEvents(string strId)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Shared.Classes.FuncIn<string>(RaiseObjectPropertiesEvents), new object[] { strId });
                return;
            }
            _toolProperty.GetProperties(strId);
        }

        #endregion

        #region Object Selected Event

        /// <summary>
        /// Handler for a selection event carrying a string id. It re-posts itself with sender and
        /// args as the invoke arguments. The id is URI-encoded once here before it reaches the .NET
        /// event and the browser listener.
        /// </summary>
        private void OnObjectSelected(object sender, Shared.Classes.EventArgs<string> e)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new EventHandler<Shared.Classes.EventArgs<string>>(OnObjectSelected), new[] { sender, e });
                return;
            }
            // double escaping is necessary
            string strValue = Shared.Classes.Tools.encodeURIComponent(e.Value);
            if (ObjectSelectedEvent != null)
                ObjectSelectedEvent(strValue);
            if (_evFirefoxListener != null)
                _evFirefoxListener.ObjectSelectedEvent(strValue);
        }

        public event ObjectSelectedEventHandler ObjectSelectedEvent;
        #endregion

        #region Object Properties Event

        /// <summary>
        /// Same marshal-then-encode path as OnObjectSelected, but it raises ObjectPropertiesEvent
        /// and the listener's ObjectPropertiesEvent instead.
        /// </summary>
        private void OnObjectProperties(object sender, Shared.Classes.EventArgs<string> e)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new EventHandler<Shared.Classes.EventArgs<string>>(OnObjectProperties), new[] { sender, e });
                return;
            }
            // double escaping is necessary
            string strValue = Shared.Classes.Tools.encodeURIComponent(e.Value);
            if (ObjectPropertiesEvent != null)
                ObjectPropertiesEvent(strValue);
            if (_evFirefoxListener != null)
                _evFirefoxListener.ObjectPropertiesEvent(strValue);
        }

        public event ObjectPropertiesEventHandler ObjectPropertiesEvent;

        #endregion

        #region IObjectSafety Member

        /// <summary>
        /// Reports option bits 1 and 2 combined (value 3) as both supported and enabled, whatever
        /// interface id is asked about. It returns 0, the COM success code.
        /// </summary>
        public int GetInterfaceSafetyOptions(ref Guid riid,
            out int pdwSupportedOptions, out int pdwEnabledOptions)
        {
            const int iSafeForUntrustedCaller = 1;
            const int iSafeForUntrustedData = 2;

            const int iActiveScriptingFlags =
                iSafeForUntrustedCaller | iSafeForUntrustedData;

            pdwSupportedOptions = iActiveScriptingFlags;
            pdwEnabledOptions = iActiveScriptingFlags;

            return 0;
        }

        /// <summary>
        /// Accepts any option mask, stores nothing and reports success with 0.
        /// </summary>
        public int SetInterfaceSafetyOptions(ref Guid riid, int dwOptionSetMask,
            int dwEnabledOptions)
        {
            return 0;
        }

        #endregion

        #region InvokeMethod
        /// <summary>
        /// Chooses how InvokeMethod marshals. false (the default) uses a blocking Invoke, so the
        /// caller waits and sees exceptions. true uses BeginInvoke, so the caller returns before
        /// the work runs.
        /// </summary>
        public bool InvokeMethodMode { get; set; }
        
        /// <summary>
        /// Used by ResetCamera, SetCameraDirectionFromNorth, SetCameraPosition,
        /// SetCameraPositionString and NavigateToCameraTarget. The other methods in this file pick
        /// Invoke or BeginInvoke directly.
        /// </summary>
        private void InvokeMethod(System.Delegate method, object[] args = null)
        {
            if (!this.InvokeMethodMode)
                this.Invoke(method, args);
            else
                this.BeginInvoke(method, args);
        }

        #endregion

        #region IWebViewerAccess Member

        /// <summary>
        /// Plain load with no jump-to or highlight id. It goes through all the checks of
        /// LoadModelWithHighlight.
        /// </summary>
        [ComVisible(true)]
        public void LoadModel(string strUrl)
        {
            LoadModelWithHighlight(strUrl, null, null);
        }

        [ComVisible(true)]
        public void LoadModelWithHighlight(string strUrl, string strJumptoId, string strHighlightId)
        {
            // Before initialization the call is dropped silently; no request is stored for later.
            if (!IsInitialized)
                return; 

            if (InvokeRequired)
            {
                // Re-enters on the UI thread with a blocking Invoke, so the script caller waits
                // until loading has been dispatched.
                Invoke(new MethodInvoker(() => LoadModelWithHighlight(strUrl, strJumptoId, strHighlightId)));
                return;
            }

            try
            {
                // cleanup
                CleanUp();

                // Three outcomes. A different URL already loaded is disposed and then loaded
                // fresh. The same URL already loaded is refreshed through UpdateModel. No runtime
                // means the request is only remembered.
                if (_runtime != null)
                {
                    if (_runtime.IsModelLoaded)
                    {
                        if (_strCurrentModel != strUrl)
                        {
                            Runtime.Model.Dispose();
                        }
                        else
                        {
                            // Same URL: no reload happens. UpdateModel gets zeros for all six
                            // start and target coordinates, plus the jump-to and highlight ids.
                            UpdateModel(strUrl, 0, 0, 0, 0, 0, 0, strJumptoId, strHighlightId);
                            return;
                        }
                    }

                    LoadModel(strUrl, null, null, strJumptoId, strHighlightId);
                }
                else
                {
                    // No runtime yet: the URL and ids are only written to fields and nothing is
                    // loaded on this path.
                    _strPreInitLoadRequest = strUrl;
                    _strHighlightId = strHighlightId;
                    _strJumptoId = strJumptoId;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and shown in a modal dialog but not rethrown, so the script
                // caller sees a normal return.
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                Shared.UI.Forms.TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex);
            }
        }

        /// <summary>
        /// Unlike the highlight loader, this always disposes a loaded model and reloads, even when
        /// the URL matches the current one.
        /// </summary>
        [ComVisible(true)]
        public void LoadModelWithWall(string strUrl,
            String strWallPoints, float fWallHeight, float fWallWidth,
            Int32 iRed, Int32 iGreen, Int32 iBlue)
        {
            if (!IsInitialized)
                return;

            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => LoadModelWithWall(strUrl, strWallPoints, fWallHeight, fWallWidth, iRed, iGreen, iBlue)));
                return;
            }

            try
            {
                // cleanup
                this.CleanUp();

                _bPostModifyCameraHeight = true;

                // string handling
                _listWallLocations = ConvertStringToLocationList(strWallPoints);
                // Fewer than two wall points throws. The catch below then shows the error, and
                // CleanUp has already run by then.
                if (_listWallLocations.Count < 2)
                    throw new Exception(Properties.Resources.strInvalidWallDefinition);
                _fWallHeight = fWallHeight;
                // Heights at or below 0.3 are raised to 0.3, so 0 or -5 both become 0.3. Width is
                // stored unchanged.
                if (_fWallHeight <= 0.3f)
                    _fWallHeight = 0.3f;
                _fWallWidth = fWallWidth;
                // Color.FromArgb throws ArgumentException for a component outside 0..255; that
                // exception lands in the catch below.
                _colWall = System.Drawing.Color.FromArgb(iRed, iGreen, iBlue);

                Location locStart;
                Location locStartLookAtTarget;
                // CalcInitialPosition receives fWallHeight as passed in. For an input of 0.1 it
                // gets 0.1, not the 0.3 kept in `_fWallHeight`.
                CalcInitialPosition(fWallHeight, out locStart, out locStartLookAtTarget);

                if (_runtime != null)
                {
                    // A top view is switched to free flight before loading; any other camera mode
                    // is left as it is.
                    if (_runtime.Camera.Mode == CameraMode.TOPVIEW)
                        _runtime.Camera.Mode = CameraMode.FREEFLY;

                    // overwrite
                    if (_runtime.IsModelLoaded)
                        _runtime.Model.Dispose();

                    LoadModel(strUrl, locStart, locStartLookAtTarget, null, null);
                }
                else
                {
                    // Before the runtime exists, the URL and computed locations are stored. The
                    // wall settings already sit in their fields from the lines above.
                    _strPreInitLoadRequest = strUrl;
                    _locStart = locStart;
                    _locStartLookAtTarget = locStartLookAtTarget;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                Shared.UI.Forms.TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex);
            }
        }

        /// <summary>
        /// Loads with a start position only, so LoadModel gets a null look-at target.
        /// </summary>
        [ComVisible(true)]
        public void LoadModelWithStart(string strUrl, double decX, double decY, double decZ)
        {
            if (!IsInitialized)
                return;

            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => LoadModelWithStart(strUrl, decX, decY, decZ)));
                return;
            }

            try
            {
                // cleanup
                this.CleanUp();

                // The coordinates are taken as geo values and wrapped through GeoVector3 into a
                // Location.
                var locStart = new Location(new GeoVector3(decX, decY, decZ));

                if (_runtime != null)
                {
                    if (_runtime.IsModelLoaded)
                    {
                        if (_strCurrentModel != strUrl)
                        {
                            Runtime.Model.Dispose();
                        }
                        else
                        {
                            // Same URL: UpdateModel receives the start coordinates and zeros for
                            // the target.
                            UpdateModel(strUrl, decX, decY, decZ, 0, 0, 0, null, null);
                            return;
                        }
                    }

                    LoadModel(strUrl, locStart, null, null, null);
                }
                else
                {
                    _strPreInitLoadRequest = strUrl;
                    _locStart = locStart;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                Shared.UI.Forms.TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex);
            }
        }

        /// <summary>
        /// Loads with both a start position and a look-at target, both given as geo coordinates.
        /// </summary>
        [ComVisible(true)]
        public void LoadModelWithStartTarget(string strUrl,
                double decStartX, double decStartY, double decStartZ,
                double decTargetX, double decTargetY, double decTargetZ)
        {
            if (!IsInitialized)
                return;

            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => LoadModelWithStartTarget(strUrl, decStartX, decStartY, decStartZ, decTargetX, decTargetY, decTargetZ)));
                return;
            }

            try
            {
                // cleanup
                this.CleanUp();
                // string handling
                GeoVector3 vStart = new GeoVector3(decStartX, decStartY, decStartZ);
                // The two vectors become Locations only at the point of use, either for LoadModel
                // or for the stored fields.
                GeoVector3 vTarget = new GeoVector3(decTargetX, decTargetY, decTargetZ);

                if (_runtime != null)
                {
                    if (_runtime.IsModelLoaded)
                    {
                        if (_strCurrentModel != strUrl)
                        {
                            Runtime.Model.Dispose();
                        }
                        else
                        {
                            // Same URL: all six coordinates are handed to UpdateModel as given.
                            UpdateModel(strUrl, decStartX, decStartY, decStartZ,
                                                decTargetX, decTargetY, decTargetZ, null, null);
                            return;
                        }
                    }
                    LoadModel(strUrl, new Location(vStart), new Location(vTarget), null, null);
                }
                else
                {
                    _strPreInitLoadRequest = strUrl;
                    _locStart = new Location(vStart);
                    _locStartLookAtTarget = new Location(vTarget);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                Shared.UI.Forms.TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex);
            }

        }

        /// <summary>
        /// Derives the start and target from a box to focus on, rather than taking them from the
        /// caller.
        /// </summary>
        [ComVisible(true)]
        public void LoadModelWithFocusBox(string strUrl,
                double dBoxCenterX, double dBoxCenterY, double dBoxCenterZ,
                double dBoxWidth, double dBoxDepth, double dBoxHeight)
        {
            if (!IsInitialized)
                return;

            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => LoadModelWithFocusBox(strUrl, dBoxCenterX, dBoxCenterY, dBoxCenterZ, dBoxWidth, dBoxDepth, dBoxHeight)));
                return;
            }

            try
            {
                // cleanup
                this.CleanUp();

                // These are static settings on Location, so they change every later Location
                // conversion, not only this request. The offset vector is built as (centerX, 0,
                // centerY); for a center of (1000, 2000, 50) it is (1000, 0, 2000). This runs
                // before the runtime check, so it also applies when the request is only stored.
                Shared.Classes.Location.UpAxis = CoordinateSystemAxis.Z;
                // In der Darstellung werden alle Objekte so weit verschoben, wie im Request angegeben!
                //  -> Zunächst auf (0,0,0) verschieben!
                Shared.Classes.Location.SetTransformation(GeoTransformationType.Offset, new GeoVector3(dBoxCenterX, 0, dBoxCenterY));

                Location locStart;
                SlimMath.Vector3 vDirection;
                // The box is centred on the Model form of the center, which already reflects the
                // offset just set. Its size arguments are passed as width, height, depth, while
                // this method's parameters come as width, depth, height.
                BasicRuntime.Geometry.BoundingBox3D inputBox = new BasicRuntime.Geometry.BoundingBox3D(new Location(dBoxCenterX,dBoxCenterY,dBoxCenterZ).Model, (float)dBoxWidth, (float)dBoxHeight, (float)dBoxDepth);
                // Produces a start location and view direction for the box with perspective
                // forced. The target is the start moved by that direction in model space.
                Camera.GetFocusBoxValues(inputBox, null, out locStart, out vDirection, forcePerspective: true);
                Location locTarget = new Location(locStart.Model + vDirection);

                if (_runtime != null)
                {
                    if (_runtime.IsModelLoaded)
                    {
                        if (_strCurrentModel != strUrl)
                        {
                            Runtime.Model.Dispose();
                        }
                        else
                        {
                            // Same URL: start and target are turned back into geo coordinates,
                            // because UpdateModel takes geo values.
                            UpdateModel(strUrl, (double)locStart.Geo.X, (double)locStart.Geo.Y, (double)locStart.Geo.Z,
                                                (double)locTarget.Geo.X, (double)locTarget.Geo.Y, (double)locTarget.Geo.Z, null, null);
                            return;
                        }
                    }

                    LoadModel(strUrl, locStart, locTarget, null, null);
                }
                else
                {
                    _strPreInitLoadRequest = strUrl;
                    _locStart = locStart;
                    _locStartLookAtTarget = locTarget;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                Shared.UI.Forms.TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex);
            }
        }

        /// <summary>
        /// Wall load with an explicit start position instead of one from CalcInitialPosition. No
        /// look-at target is given.
        /// </summary>
        [ComVisible(true)]
        public void LoadModelWithWallStart(string strUrl, string strWallPoints, float fWallHeight, float fWallWidth, int iRed, int iGreen, int iBlue, double decStartX, double decStartY, double decStartZ)
        {
            if (!IsInitialized)
                return;

            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => LoadModelWithWallStart(strUrl, strWallPoints, fWallHeight, fWallWidth, iRed, iGreen, iBlue, decStartX, decStartY, decStartZ)));
                return;
            }

            try
            {
                // cleanup
                this.CleanUp();

                // wall stuff
                _listWallLocations = ConvertStringToLocationList(strWallPoints);
                // Same wall checks as LoadModelWithWall: at least two points, height floor of 0.3,
                // width unchanged, and RGB components within 0..255.
                if (_listWallLocations.Count < 2)
                    throw new Exception(MelnoNo.WebViewer.Properties.Resources.strInvalidWallDefinition);
                _fWallHeight = fWallHeight;
                if (_fWallHeight <= 0.3f)
                    _fWallHeight = 0.3f;
                _fWallWidth = fWallWidth;
                _colWall = System.Drawing.Color.FromArgb(iRed, iGreen, iBlue);

                // string handling
                GeoVector3 vStart = new GeoVector3(decStartX, decStartY, decStartZ);

                if (_runtime != null)
                {
                    // As in the other wall loaders, any loaded model is disposed and reloaded even
                    // for the same URL.
                    if (_runtime.Camera.Mode == CameraMode.TOPVIEW)
                        _runtime.Camera.Mode = CameraMode.FREEFLY;

                    // overwrite
                    if (_runtime.IsModelLoaded)
                        _runtime.Model.Dispose();

                    LoadModel(strUrl, new Location(vStart), null, null, null);
                }
                else
                {
                    _strPreInitLoadRequest = strUrl;
                    _locStart = new Location(vStart);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                Shared.UI.Forms.TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex);
            }
        }

        /// <summary>
        /// Wall load with both an explicit start and a look-at target; the wall handling matches
        /// the other wall loaders.
        /// </summary>
        [ComVisible(true)]
        public void LoadModelWithWallStartTarget(string strUrl,
            string strWallPoints, float fWallHeight, float fWallWidth,
            Int32 iRed, Int32 iGreen, Int32 iBlue,
            double decStartX, double decStartY, double decStartZ,
            double decTargetX, double decTargetY, double decTargetZ)
        {
            if (!IsInitialized)
                return;

            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => LoadModelWithWallStartTarget(strUrl, strWallPoints, fWallHeight, fWallWidth, iRed, iGreen, iBlue, decStartX, decStartY, decStartZ, decTargetX, decTargetY, decTargetZ)));
                return;
            }

            try
            {
                // cleanup
                this.CleanUp();

                // wall stuff
                _listWallLocations = ConvertStringToLocationList(strWallPoints);
                // An invalid wall definition is reported through the catch below after CleanUp has
                // already run.
                if (_listWallLocations.Count < 2)
                    throw new Exception(Properties.Resources.strInvalidWallDefinition);
                _fWallHeight = fWallHeight;
                if (_fWallHeight <= 0.3f)
                    _fWallHeight = 0.3f;
                _fWallWidth = fWallWidth;
                _colWall = System.Drawing.Color.FromArgb(iRed, iGreen, iBlue);

                // string handling
                GeoVector3 vStart = new GeoVector3(decStartX, decStartY, decStartZ);
                GeoVector3 vTarget = new GeoVector3(decTargetX, decTargetY, decTargetZ);

                // Leaves top view for free flight, then always reloads.
                if (_runtime != null)
                {
                    if (_runtime.Camera.Mode == CameraMode.TOPVIEW)
                        _runtime.Camera.Mode = CameraMode.FREEFLY;

                    // overwrite
                    if (_runtime.IsModelLoaded)
                        _runtime.Model.Dispose();

                    LoadModel(strUrl, new Location(vStart), new Location(vTarget), null, null);
                }
                else
                {
                    _strPreInitLoadRequest = strUrl;
                    _locStart = new Location(vStart);
                    _locStartLookAtTarget = new Location(vTarget);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                Shared.UI.Forms.TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex);
            }
        }

        /// <summary>
        /// Returns 1 both after closing a model and when nothing was loaded, so the result does not
        /// tell the two apart.
        /// </summary>
        [ComVisible(true)]
        public int CloseModel()
        {
            try
            {
                if (_runtime != null && _runtime.IsModelLoaded)
                {
                    // The model is disposed first, then the UI is refreshed. ModelClosed is raised
                    // last, with null event args.
                    Runtime.Model.Dispose();
                    this.UpdateUi();

                    // fire clean up event
                    if (ModelClosed != null)
                        ModelClosed(this, null);

                    return 1;
                }
                else
                {
                    return 1;
                }
            }
            catch (Exception ex)
            {
                // Unlike the loaders, errors here break into an attached debugger, are logged and
                // are then rethrown to the caller.
                if (Debugger.IsAttached)
                    Debugger.Break();
                log4net.LogManager.GetLogger(this.GetType()).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Returns an int instead of a bool: 1 when a runtime exists and has a model, otherwise 0.
        /// </summary>
        [ComVisible(true)]
        public int IsModelLoaded()
        {
            if ((_runtime == null) || (!_runtime.IsModelLoaded))
                return 0;
            else
                return 1;
        }

        /// <summary>
        /// The angle goes into the fourth of Camera.Modify's five values. The sibling commands each
        /// use one other slot: MoveUpDown the first, MoveLeftRight the second, MoveForwardBackward
        /// the third and RotateUpDown the fifth.
        /// </summary>
        public void RotateLeftRight(float fAngle)
        {
            // The loaded-model check runs before marshalling, so calls without a model return at
            // once on any thread. Marshalling then uses a blocking Invoke, not InvokeMethodMode.
            if (_runtime != null && _runtime.IsModelLoaded)
            {
                if (InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() => RotateLeftRight(fAngle)));
                    return;
                }
                _runtime.Camera.Modify(0f, 0f, 0f, fAngle, 0f);
                _runtime.Render();
            }
        }

        /// <summary>
        /// Moves along the camera's forward axis with the third Modify slot, then renders once.
        /// </summary>
        public void MoveForwardBackward(float fSpeed)
        {
            if (_runtime != null && _runtime.IsModelLoaded)
            {
                if (InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() => MoveForwardBackward(fSpeed)));
                    return;
                }
                _runtime.Camera.Modify(0f, 0f, fSpeed, 0f, 0f);
                _runtime.Render();
            }
        }

        /// <summary>
        /// Shifts sideways with the second Modify slot, then renders once.
        /// </summary>
        public void MoveLeftRight(float fSpeed)
        {
            if (_runtime != null && _runtime.IsModelLoaded)
            {
                if (InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() => MoveLeftRight(fSpeed)));
                    return;
                }
                _runtime.Camera.Modify(0f, fSpeed, 0f, 0f, 0f);
                _runtime.Render();
            }
        }

        /// <summary>
        /// Changes height with the first Modify slot, then renders once.
        /// </summary>
        public void MoveUpDown(float fValue)
        {
            if (_runtime != null && _runtime.IsModelLoaded)
            {
                if (InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() => MoveUpDown(fValue)));
                    return;
                }
                _runtime.Camera.Modify(fValue, 0f, 0f, 0f, 0f);
                _runtime.Render();
            }
        }

        /// <summary>
        /// Uses Camera.Zoom instead of Modify; the render right after makes the change visible.
        /// </summary>
        public void ZoomInOut(float fValue)
        {
            if (_runtime != null && _runtime.IsModelLoaded)
            {
                if (InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() => ZoomInOut(fValue)));
                    return;
                }
                _runtime.Camera.Zoom(fValue);
                _runtime.Render();
            }
        }

        /// <summary>
        /// Tilts with the fifth Modify slot, then renders once.
        /// </summary>
        public void RotateUpDown(float fAngle)
        {
            if (_runtime != null && _runtime.IsModelLoaded)
            {
                if (InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() => RotateUpDown(fAngle)));
                    return;
                }
                _runtime.Camera.Modify(0f, 0f, 0f, 0f, fAngle);
                _runtime.Render();
            }
        }

        /// <summary>
        /// Marshals through InvokeMethod, so whether the caller waits depends on InvokeMethodMode.
        /// </summary>
        public void ResetCamera()
        {
            if (InvokeRequired)
            {
                this.InvokeMethod(new MethodInvoker(ResetCamera));
                return;
            }

            if (_runtime != null && _runtime.IsModelLoaded)
            {
                _runtime.Camera.Reset();
                // After the reset, drawing is left to `_timerDelayedRender`: OnDelayedRenderTimer
                // is attached and the timer enabled, instead of calling Render directly.
                _timerDelayedRender.Tick += OnDelayedRenderTimer;
                _timerDelayedRender.Enabled = true;
            }
        }

        /// <summary>
        /// No thread marshalling and no render here. The caller's (x, y, z) becomes camera (-x, z,
        /// y); for example (1, 2, 3) becomes (-1, 3, 2). This matches the heading formula in
        /// FireCameraModifiedBrowserEvent, which negates X again.
        /// </summary>
        public void SetCameraDirection(float fX, float fY, float fZ)
        {
            if (_runtime != null && _runtime.IsModelLoaded)
            {
                _runtime.Camera.Direction = new SlimMath.Vector3(-fX, fZ, fY);
            }
        }

        /// <summary>
        /// Always posts asynchronously with BeginInvoke when off the UI thread, whatever
        /// InvokeMethodMode is. The first pass starts with the retry flag false.
        /// </summary>
        public void SetCameraTarget(double decTargetX, double decTargetY, double decTargetZ)
        {
            if (InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(() => SetCameraTarget_(decTargetX, decTargetY, decTargetZ, false)));
                return;
            }
            SetCameraTarget_(decTargetX, decTargetY, decTargetZ, false);
        }

        /// <summary>
        /// A negative Z is read as a height relative to the model's level at that point. For
        /// example, level 120 and Z = -2 give a target height of 122. When the level comes back as
        /// 0, the camera's current height is used instead.
        /// </summary>
        private void SetCameraTarget_(double decTargetX, double decTargetY, double decTargetZ, bool bRek)
        {
            if (_runtime != null && _runtime.IsModelLoaded)
            {
                Location target = new Location(decTargetX, decTargetY, decTargetZ);

                bool bModelHeight = false;

                if (decTargetZ < 0)
                {
                    // GetLevelAboveMeanSea is also given OnModelHeightKnown and a delegate that
                    // repeats this call with bRek true, for when the level becomes known later.
                    float fSealevelAboveMeanSea = _runtime.Model.GetLevelAboveMeanSea(target, OnModelHeightKnown, new MethodInvoker(() => SetCameraTarget_(decTargetX, decTargetY, decTargetZ, true)));

                    if (Math.Abs(fSealevelAboveMeanSea - 0) > float.Epsilon)
                    {
                        decimal decZ = Convert.ToDecimal(fSealevelAboveMeanSea) - Convert.ToDecimal(decTargetZ);


                        target = new Location(Convert.ToDecimal(decTargetX), Convert.ToDecimal(decTargetY), decZ);
                        bModelHeight = true;
                    }
                    else
                    {
                        target = new Location(target.Geo.X, target.Geo.Y, _runtime.Camera.Position.Geo.Z);
                    }
                }

                // If the target is reached without turning, the method stops. Otherwise the camera
                // is pointed at the target, rendered, and the navigation is tried again. The
                // second try passes true when this is a retry or a model height was used.
                if (this.TryNavigateToTargetObject(target, false))
                {
                    return;
                }
                else
                {
                    var pos = _runtime.Camera.Position.Geo;
                    // The geo difference is mapped into camera axes as (-dX, dZ, dY). From (0, 0,
                    // 10) toward (10, 0, 10) the difference is (10, 0, 0), so the direction
                    // becomes (-10, 0, 0).
                    GeoVector3 diff = (GeoVector3)(target - pos);
                    var dir = new SlimMath.Vector3(-Convert.ToSingle(diff.X), Convert.ToSingle(diff.Z), Convert.ToSingle(diff.Y));
                    _runtime.Camera.Direction = dir;
                    _runtime.Render();
                    this.TryNavigateToTargetObject(target, bRek || bModelHeight);
                }
            }
        }

        /// <summary>
        /// Parses with the invariant culture, so "12.5" means twelve and a half. Any conversion
        /// error is swallowed and the camera stays unchanged.
        /// </summary>
        public void SetCameraTargetString(string strX, string strY, string strZ)
        {
            try
            {
                // cast
                var decTargetX = Convert.ToDouble(strX, CultureInfo.InvariantCulture);
                double decTargetY = Convert.ToDouble(strY, CultureInfo.InvariantCulture);
                double decTargetZ = Convert.ToDouble(strZ, CultureInfo.InvariantCulture);
                SetCameraTarget(decTargetX, decTargetY, decTargetZ);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Angles arrive in degrees and become radians as deg / 360 * 2π, so 90 becomes π/2.
        /// </summary>
        public void SetCameraDirectionFromNorth(float fYawAngle, float fPitchAngle)
        {
            if (_runtime != null && _runtime.IsModelLoaded)
            {
                if (this.InvokeRequired)
                {
                    this.InvokeMethod(new MethodInvoker(() => SetCameraDirectionFromNorth(fYawAngle, fPitchAngle)));
                    return;
                }

                // convert
                fYawAngle = fYawAngle / 360.0f * 2.0f * (float)Math.PI;
                fPitchAngle = fPitchAngle / 360.0f * 2.0f * (float)Math.PI;

                // note: the caller uses different turning directions
                fYawAngle = -fYawAngle;
                fPitchAngle = -fPitchAngle;
                // After the sign flip, yaw rotates north (0, 0, 1) about the vertical axis. A yaw
                // of 90 gives roughly (-1, 0, 0), which FireCameraModifiedBrowserEvent reports as
                // heading 90.
                var matRot = SlimMath.Matrix.RotationYawPitchRoll(fYawAngle, fPitchAngle, 0.0f);
                var vNorth = new SlimMath.Vector3(0, 0, 1);
                _runtime.Camera.Direction = SlimMath.Vector3.TransformNormal(vNorth, matRot);
                _runtime.Render();
            }
        }

        /// <summary>
        /// Uses the same negative-Z rule as SetCameraTarget_. For example, level 80 and Z = -1.5
        /// give height 81.5; a level of 0 keeps the camera's current height.
        /// </summary>
        public void SetCameraPosition(double decX, double decY, double decZ)
        {
            if (_runtime != null && _runtime.IsModelLoaded)
            {
                if (this.InvokeRequired)
                {
                    this.InvokeMethod(new MethodInvoker(() => SetCameraPosition(decX, decY, decZ)));
                    return;
                }

                var pos = new Location(new GeoVector3(decX, decY, decZ));
                if (pos.Geo.Z < 0m && _runtime.IsModelLoaded)
                {
                    // The retry delegate calls this public method again with the original values.
                    // A later call therefore repeats the height lookup instead of skipping it.
                    var height = _runtime.Model.GetLevelAboveMeanSea(pos, OnModelHeightKnown, new MethodInvoker(() => SetCameraPosition(decX, decY, decZ)));

                    if (Math.Abs(height - 0) > float.Epsilon)
                    {
                        decimal decHeight = Convert.ToDecimal(height) - pos.Geo.Z;
                        pos = new Location(pos.Geo.X, pos.Geo.Y, decHeight);
                    }
                    else
                    {
                        pos = new Location(pos.Geo.X, pos.Geo.Y, _runtime.Camera.Position.Geo.Z);
                    }
                }

                _runtime.Camera.Position = pos;
                _runtime.Render();
            }
        }

        /// <summary>
        /// Marshals before parsing. Unlike SetCameraTargetString, conversion errors here are logged
        /// and shown in a dialog.
        /// </summary>
        public void SetCameraPositionString(string strX, string strY, string strZ)
        {
            if (this.InvokeRequired)
            {
                this.InvokeMethod(new MethodInvoker(() => SetCameraPositionString(strX, strY, strZ)));
                return;
            }

            try
            {
                // cast
                var decX = Convert.ToDouble(strX, CultureInfo.InvariantCulture);
                double decY = Convert.ToDouble(strY, CultureInfo.InvariantCulture);
                double decZ = Convert.ToDouble(strZ, CultureInfo.InvariantCulture);
                SetCameraPosition(decX, decY, decZ);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(this.GetType()).Error(ex.Message, ex);
                Shared.UI.Forms.TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex);
            }
        }

        /// <summary>
        /// Moves to the UI thread through InvokeMethod and passes false as the last argument on the
        /// first pass.
        /// </summary>
        public void NavigateToCameraTarget(double decTargetX, double decTargetY, double decTargetZ)
        {
            if (this.InvokeRequired)
            {
                this.InvokeMethod(new MethodInvoker(() => NavigateToCameraTarget_(decTargetX, decTargetY, decTargetZ, false)));
                return;
            }
            NavigateToCameraTarget_(decTargetX, decTargetY, decTargetZ, false);
        }
        #endregion
        #endregion
    }
}
