/*
 * Part of a COM-visible WinForms viewer control that covers measuring and initialization
 * signalling. The measuring part attaches to a MeasuringService, mirrors its measurements in a
 * dictionary keyed by id, and forwards each service event both to the control's .NET events and to
 * an optional Firefox listener. Integer flags and integer codes stand in for booleans and
 * selectors so that COM and script callers can use the public methods. The initialization part
 * reports success or failure exactly once, on the UI thread, and replays that outcome on a 500 ms
 * timer to handlers that subscribe after it has already fired. _bInitializationFired and
 * _bInitializationResult carry the outcome between the firing methods, the replay timer and the
 * event accessors.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.WebViewer.Utils;
using MelnoNo.WebViewer.UI.General;
using MelnoNo.WebViewer.UI.Popups;
using MelnoNo.WebViewer.UI.Tools;
using MelnoNo.WebViewer.UI.Tools.Measuring;
using MelnoNo.WebViewer.UI.Tools.ObjectProperties;
using MelnoNo.WebViewer.UI.Tools.ShadowSimulation;
using MelnoNo.WebViewer.UI.Tools.Stereo;
using log4net;
using Shared;
using Shared.Assembly;
using Shared.ProxyClient;
using Shared.ProxyClient.XML;
using Shared.UI;
using Shared.UpdateClient;
using WebViewer;

using System.Reflection;

using Shared.Classes;
using Shared.Interfaces.Delegates;

namespace MelnoNo.WebViewer
{
    /// <summary>
    /// The implementation of the WebViewer control.
    /// </summary>
    [ProgId("RENRODOR.WebViewer")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IWebViewerAccess))]
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(IWebViewerEvents))]
    [Guid("0803DD33-04F2-41F4-8795-6FAF8AC6252D")]
    public partial class WebViewerControl : UserControl, IWebViewerNETEvents, IObjectSafety, IWebViewerAccess, IBrowserProxy, ICityViewerControl
    {
        private HighlightingService.HighlightingContext _ctxHighlighting;
        /// <summary>
        /// When set, JumpToMeasurement hands the target box to this service; when null it moves the
        /// camera directly.
        /// </summary>
        private FlightService _svcFlight;
        private HighlightingService _svcHighlighting;

        // Surrounding-measure
        public event SimpleMeasureDelegate MeasurementStartedEvent;
        public event SimpleMeasureDelegate MeasurementDeletedEvent;
        public event SimpleMeasureDelegate MeasurementFinishedEvent;
        public event SimpleVoidDelegate MeasurementCanceledEvent;
        public event SimpleMeasureDelegate MeasurementUpdatedEvent;

        #region Measuring

        /// <summary>
        /// While this is null, every public measuring method returns a neutral value (-1, 0, null
        /// or NaN) or does nothing.
        /// </summary>
        private MeasuringService _svcMeasuring;
        /// <summary>
        /// Mouse listener registered only while a measurement is being drawn; the finished and
        /// canceled handlers unregister it and null it.
        /// </summary>
        private MeasuringMouseListener _Listener;
        /// <summary>
        /// Id of the measurement most recently started, or -1 when there is none;
        /// RemoveLastMeasurement targets this id.
        /// </summary>
        private int _iCurMeasuringId;
        /// <summary>
        /// Control-side copy of measurements by id, filled by MeasurementStarted and emptied by the
        /// delete, cancel and Remove* paths.
        /// </summary>
        private Dictionary<Int32, MeasuringService.Measurement> _dicMeasurements;
        private bool _bLocked;

        /// <summary>
        /// Detaches the handlers from the previous service before attaching them to the new one, so
        /// no service ends up with two subscriptions and an old service cannot keep calling into
        /// this control. Passing null only detaches.
        /// </summary>
        private void InitMeasuring(MeasuringService svcMeasure)
        {
            if (_svcMeasuring != null)
            {
                _svcMeasuring.MeasurementCanceled -= MeasurementCanceled;
                _svcMeasuring.MeasurementFinished -= MeasurementFinished;
                _svcMeasuring.MeasurementStarted -= MeasurementStarted;
                _svcMeasuring.MeasurementUpdated -= MeasurementUpdated;
                _svcMeasuring.MeasurementDeleted -= MeasurementDeleted;
            }

            _svcMeasuring = svcMeasure;

            if (_svcMeasuring != null)
            {
                _svcMeasuring.MeasurementCanceled += MeasurementCanceled;
                _svcMeasuring.MeasurementFinished += MeasurementFinished;
                _svcMeasuring.MeasurementStarted += MeasurementStarted;
                _svcMeasuring.MeasurementUpdated += MeasurementUpdated;
                _svcMeasuring.MeasurementDeleted += MeasurementDeleted;
            }

            // A new dictionary replaces the old one rather than clearing it, so ids known from the
            // previous service stop being found by the lookup methods.
            _dicMeasurements = new Dictionary<Int32, MeasuringService.Measurement>();
            _iCurMeasuringId = -1;
        }

        private void MeasurementDeleted(object sender, EventArgs<MeasuringService.Measurement> e)
        {
            // Dictionary.Remove returns false rather than throwing when the id is unknown, so a
            // delete for an untracked measurement is harmless.
            _dicMeasurements.Remove(e.Value.Id);

            if (MeasurementDeletedEvent != null)
            {
                MeasurementDeletedEvent(e.Value.Id);
            }
            // The Firefox listener is notified in addition to the .NET event subscribers, not
            // instead of them; the same pattern is repeated in every handler here.
            if (_evFirefoxListener != null)
            {
                _evFirefoxListener.MeasurementDeletedEvent(e.Value.Id);
            }
        }

        private void MeasurementUpdated(object sender, EventArgs<MeasuringService.Measurement> e)
        {
            if (MeasurementUpdatedEvent != null)
            {
                MeasurementUpdatedEvent(e.Value.Id);
            }
            if (_evFirefoxListener != null)
            {
                _evFirefoxListener.MeasurementUpdatedEvent(e.Value.Id);
            }
        }

        private void MeasurementStarted(object sender, EventArgs<MeasuringService.Measurement> e)
        {
            // StartMeasurement reads this field right after Begin, so when the service raises this
            // event inside Begin the caller gets the new id back.
            _iCurMeasuringId = e.Value.Id;
            // Dictionary.Add throws ArgumentException on a duplicate id, so the service must not
            // report the same id as started twice.
            _dicMeasurements.Add(e.Value.Id, e.Value);

            if (MeasurementStartedEvent != null)
            {
                MeasurementStartedEvent(e.Value.Id);
            }
            if (_evFirefoxListener != null)
            {
                _evFirefoxListener.MeasurementStartedEvent(e.Value.Id);
            }
        }

        /// <summary>
        /// The finished measurement stays in the dictionary and _iCurMeasuringId keeps its id; only
        /// the mouse listener is released.
        /// </summary>
        private void MeasurementFinished(object sender, EventArgs<MeasuringService.Measurement> e)
        {
            if (_Listener != null)
            {
                UnregisterToolListener(_Listener);
            }

            _Listener = null;

            if (MeasurementFinishedEvent != null)
            {
                MeasurementFinishedEvent(e.Value.Id);
            }
            if (_evFirefoxListener != null)
            {
                _evFirefoxListener.MeasurementFinishedEvent(e.Value.Id);
            }
        }

        /// <summary>
        /// A canceled measurement is dropped from the dictionary, because it was added when it
        /// started and never finished.
        /// </summary>
        private void MeasurementCanceled(object sender, System.EventArgs e)
        {
            if (_iCurMeasuringId != -1)
            {
                _dicMeasurements.Remove(_iCurMeasuringId);
            }
            _iCurMeasuringId = -1;

            if (_Listener != null)
            {
                UnregisterToolListener(_Listener);
            }
            _Listener = null;

            if (MeasurementCanceledEvent != null)
            {
                MeasurementCanceledEvent();
            }
            if (_evFirefoxListener != null)
            {
                _evFirefoxListener.MeasurementCanceledEvent();
            }
        }

        /// <summary>
        /// Returns -1 without a service and throws FormatException when iType is not a
        /// MeasuringMode value. While a measurement is active it returns the current id and starts
        /// nothing new. bAlwaysOnTop is an integer flag where any nonzero value means true.
        /// </summary>
        public int StartMeasurement(int iType, float fWidth, int iRed, int iGreen, int iBlue, int bAlwaysOnTop)
        {
            if (_svcMeasuring == null)
            {
                return -1;
            }

            if (!Enum.IsDefined(typeof (MeasuringService.MeasuringMode), iType))
            {
                throw new FormatException("Invalid CS_CAMERA_MODE: " + iType + Environment.NewLine + "Valid values are: " +
                                          Shared.Classes.Tools.Enum<MeasuringService.MeasuringMode>.GetValidValuesAndNamesDescription());
            }

            if (_svcMeasuring.Active)
            {
                return _iCurMeasuringId;
            }

            // The cross-cursor listener is registered before Begin so that the first mouse clicks
            // already reach the measuring tool.
            _Listener = new MeasuringMouseListener(this);
            RegisterToolListener(_Listener, Cursors.Cross);

            MeasuringService.MeasuringMode mode = (MeasuringService.MeasuringMode) iType;

            // Reset so that, if Begin raises no MeasurementStarted synchronously, the caller
            // receives -1 rather than the id of an earlier measurement.
            _iCurMeasuringId = -1;
            // Color.FromArgb with three components gives an opaque color, and each component must
            // lie between 0 and 255. For example, 255, 0, 0 gives fully opaque red.
            _svcMeasuring.Begin(mode, fWidth, Color.FromArgb(iRed, iGreen, iBlue), (bAlwaysOnTop != 0));

            return _iCurMeasuringId;
        }

        /// <summary>
        /// Returns the current id after Stop. If the service raises MeasurementCanceled during
        /// Stop, that handler has already reset the id to -1.
        /// </summary>
        public int StopMeasurement()
        {
            if (_svcMeasuring == null)
            {
                return -1;
            }

            _svcMeasuring.Stop();
            return _iCurMeasuringId;
        }

        /// <summary>
        /// Returns 1 or 0 instead of a bool so that COM and script callers get a plain integer.
        /// </summary>
        public int IsMeasuring()
        {
            if (_svcMeasuring == null)
            {
                return 0;
            }

            if (_svcMeasuring.Active)
            {
                return 1;
            }

            return 0;
        }

        public int GetMeasurementCount()
        {
            if (_svcMeasuring == null)
            {
                return 0;
            }

            // Counts the service's own list, not _dicMeasurements, so the two numbers can differ
            // after the Remove* methods have run.
            return _svcMeasuring.Measurements.Count;
        }

        public void SaveMeasurement(int iId, string strFilename)
        {
            if (_svcMeasuring == null)
            {
                return;
            }
        }

        public int RemoveMeasurement(int iId)
        {
            return RemoveMeasurement(iId, true);
        }

        /// <summary>
        /// Disposes the measurement, forgets it, and clears _iCurMeasuringId when it was the
        /// current one. Returns 1 when the id was found and 0 otherwise. A null entry is still
        /// removed from the dictionary.
        /// </summary>
        public int RemoveMeasurement(int iId, Boolean bRender)
        {
            if (_svcMeasuring == null)
            {
                return 0;
            }

            MeasuringService.Measurement mCurrentMeasurement;
            if (_dicMeasurements.TryGetValue(iId, out mCurrentMeasurement))
            {
                if(mCurrentMeasurement != null)
                {
                    mCurrentMeasurement.Dispose();
                }

                _dicMeasurements.Remove(iId);

                if (iId == _iCurMeasuringId)
                {
                    _iCurMeasuringId = -1;
                }

                // Callers that remove several items pass false and render once at the end, which
                // avoids one redraw per removal.
                if (bRender && _runtime != null)
                {
                    _runtime.Render();
                }

                return 1;
            }

            // Not found
            return 0;
        }

        /// <summary>
        /// When no measurement is current the id is -1, no entry matches, and the call does
        /// nothing.
        /// </summary>
        public void RemoveLastMeasurement()
        {
            RemoveMeasurement(_iCurMeasuringId);
        }

        public void RemoveAllMeasurements()
        {
            // The count is taken before clearing, so an empty dictionary causes no redraw.
            Boolean bRender = _dicMeasurements.Count > 0;

            foreach (MeasuringService.Measurement mMeasurement in _dicMeasurements.Values)
            {
                mMeasurement.Dispose();
            }

            // _iCurMeasuringId is left unchanged here.
            _dicMeasurements.Clear();

            if (bRender && _runtime != null)
            {
                _runtime.Render();
            }
        }

        public void RemoveSelectedMeasurements()
        {
            // Keys are collected first because removing entries while enumerating the same
            // Dictionary would throw InvalidOperationException.
            List<Int32> lstToDelete = new List<Int32>();

            foreach (KeyValuePair<int, MeasuringService.Measurement> pair in _dicMeasurements)
            {
                if (pair.Value != null && pair.Value.Highlighted)
                {
                    lstToDelete.Add(pair.Key);
                }
            }

            foreach (int i in lstToDelete)
            {
                RemoveMeasurement(i, false);
            }

            if(lstToDelete.Count > 0 && _runtime != null)
            {
                _runtime.Render();
            }
        }

        /// <summary>
        /// Redraws only when the highlight actually changes. For example, an already highlighted
        /// measurement with bSelect = 1 gives bRender = false and no redraw. Unknown ids are
        /// ignored.
        /// </summary>
        public void SelectMeasurement(int iId, int bSelect)
        {
            MeasuringService.Measurement mMeasurement;
            Boolean bRender = false;
            if (_dicMeasurements.TryGetValue(iId, out mMeasurement))
            {
                bRender |= mMeasurement.Highlighted != (bSelect != 0);
                mMeasurement.Highlighted = (bSelect != 0);
            }

            if (bRender && _runtime != null)
            {
                _runtime.Render();
            }
        }

        /// <summary>
        /// Picks one text property of a measurement by numeric code. An unknown id or code returns
        /// null.
        /// </summary>
        public String GetMeasurementString(int iId, int iMTValue)
        {
            MeasuringService.Measurement mMeasurement;
            if (_dicMeasurements.TryGetValue(iId, out mMeasurement))
            {
                switch (iMTValue)
                {
                    case 110050: //measure_name
                        return mMeasurement.Name;
                    case 110010: //measure_type
                        return mMeasurement.ToString();
                    case 110020: //measure_start
                        return mMeasurement.Start.Geo.ToString();
                    case 110030: //measure_end
                        return mMeasurement.End.Geo.ToString();
                    case 110040: //measure_nodes
                        // Writes one node per line, each ended by Environment.NewLine, so the
                        // result ends with a line break whenever there are nodes.
                        StringBuilder sb = new StringBuilder();

                        foreach (Location node in mMeasurement.Nodes)
                        {
                            sb.AppendLine(node.Geo.ToString());
                        }

                        return sb.ToString();

                    default:
                        break;
                }
            }

            return null;
        }

        /// <summary>
        /// Picks one numeric property by code. Booleans come back as 0 or 1 and the mode as its
        /// enum integer. An unknown id or code returns NaN, which callers must test with
        /// float.IsNaN rather than ==.
        /// </summary>
        public float GetMeasurementValue(int iId, int iMTValue)
        {
            MeasuringService.Measurement mMeasurement;
            if (_dicMeasurements.TryGetValue(iId, out mMeasurement))
            {
                switch (iMTValue)
                {
                    case 120010: //measure_mode
                        return (Convert.ToInt32(mMeasurement.Mode));
                    case 120020: //measure_height
                        return mMeasurement.Height;
                    case 120030: //measure_highlighted
                        return Convert.ToInt32(mMeasurement.Highlighted);
                    case 120040: //measure_length
                        return mMeasurement.Length;
                    case 120050: //pitch
                        return mMeasurement.Pitch;
                    case 120060: //measure_width
                        return mMeasurement.Width;
                    case 120070: //measure_AlwaysOnTop
                        return Convert.ToInt32(mMeasurement.AlwaysOnTop);
                    case 120080: //measure_Area
                        return mMeasurement.Area;
                    case 120090: // measure_Count
                        return mMeasurement.Nodes.Count;

                    default:
                        break;
                }
            }

            return float.NaN;
        }

        public void JumpToMeasurement(int iId)
        {
            MeasuringService.Measurement mMeasurement;
            if (_dicMeasurements.TryGetValue(iId, out mMeasurement))
            {
                // The box starts empty and grows to cover every node, so the view targets the
                // whole measurement rather than only its start or end point.
                BoundingBox3D bbBounds = BoundingBox3D.Empty;
                foreach (Location node in mMeasurement.Nodes)
                {
                    bbBounds.Union(node);
                }

                if (_svcFlight != null)
                {
                    _svcFlight.NavigateTo(bbBounds);
                }
                else
                {
                    // Without a flight service, the camera is placed at once on the focus values
                    // computed for the box, and then the scene is redrawn.
                    Location loc;
                    SlimMath.Vector3 dir;
                    Runtime.Camera.GetFocusBoxValues(bbBounds, out loc, out dir);

                    Runtime.Camera.Direction = dir;
                    Runtime.Camera.Position = loc;
                    Runtime.Render();
                }
            }
        }

        #endregion

        #region Popups

        private Form _formDialog;
        private MeasuringForm _formMeasuring;

        #endregion

        #region New Methods 20090202

        private ShadowSimulation _shadowSimulation = null;
        private Stereo _Stereo;

        #endregion

        #region Configuration members

        private Boolean _bAllowOpenMenuInContextMenu = true;
        private Boolean _bCS_THROW_ERROR_ON_UNKNOWN_CONSTANT;

        #endregion

        #region Highlighting

        private const String HighlightingContextKey = "WallHighlightingContext";

        private Boolean _bPostModifyCameraHeight;
        private Color _colWall;
        private float _fCameraDistanceToBoundingBox;
        private float _fWallHeight;
        private float _fWallWidth;
        private HighlightingService.Wall _hoWall;
        private IList< Location > _listWallLocations;

        #endregion

        #region Variables

        #region Initialization

        /// <summary>
        /// Set by whichever of the two Fire...BrowserEvent methods runs first. From then on both
        /// methods return at once, so the outcome is reported only once.
        /// </summary>
        private Boolean _bInitializationFired;
        /// <summary>
        /// The outcome kept for late subscribers: true after completion, false after failure. It
        /// only has meaning while _bInitializationFired is true.
        /// </summary>
        private Boolean _bInitializationResult;
        /// <summary>
        /// One-shot timer that replays the stored outcome to a handler attached after
        /// initialization has already fired.
        /// </summary>
        private Timer _timerDeferredInitialization;

        #endregion

        #region UI

        private Boolean _bBackgroundLogoVisible;

        #endregion

        #region (Unsorted)

        private ProgressController _progressController;
        private SaveMemoryByDecreaseFarplane _SaveMemoryByDecreaseFarplane;
        #endregion

        #endregion

        #region Constants

        /// <summary>
        /// Option bits of the standard IObjectSafety interface, combined with a bitwise OR when
        /// reported to the host.
        /// </summary>
        private const int INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001;
        private const int INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002;

        /// <summary>
        /// The COM HRESULT value for success.
        /// </summary>
        private const int S_OK = 0;

        #endregion

        #region Firefox

        /// <summary>
        /// Second receiver for every event raised here; it is called alongside the .NET events and
        /// is skipped when null.
        /// </summary>
        private IWebViewerEvents _evFirefoxListener;

        private FirefoxWindow _wndFirefox = null;

        #endregion
        /// <summary>
        /// Backing delegate for the public InitializationCompleteEvent, whose custom accessors add
        /// the late-subscriber replay.
        /// </summary>
        private event SimpleVoidDelegate _evInitializationCompleteEvent;

        private event SimpleVoidDelegate _evInitializationFailedEvent;

        /// <summary>
        /// The fired flag is checked before the thread check, so an off-thread call after firing
        /// does not need a costly Invoke. Otherwise the call is marshalled to the UI thread and the
        /// flags are set there.
        /// </summary>
        private void FireInitializationCompleteBrowserEvent()
        {
            try
            {
                if (_bInitializationFired)
                {
                    return;
                }

                if (InvokeRequired)
                {
                    Invoke(new SimpleVoid(FireInitializationCompleteBrowserEvent));
                    return;
                }

                _bInitializationFired = true;
                _bInitializationResult = true;

                if (_evInitializationCompleteEvent != null)
                {
                    // The logo call and the scroll event only happen when a .NET completion
                    // handler is attached. A handler that throws is logged, and the scroll event
                    // is still raised.
                    SetBackgroundLogoVisible(1);

                    try
                    {
                        _evInitializationCompleteEvent();
                    }
                    catch (Exception e)
                    {
                        LogManager.GetLogger(GetType()).Error(e);
                    }

                    // Fire AllowBrowserScrollEvent with Initialization = true
                    FireAllowBrowserScrollEvent(true);
                }

                if (_evFirefoxListener != null)
                {
                    _evFirefoxListener.InitializationCompleteEvent();
                }

                // The condition tests the failure event, not the completion event, so the fallback
                // runs whenever neither a Firefox listener nor a failure handler is attached, even
                // if completion handlers exist.
                if (_evFirefoxListener == null && _evInitializationFailedEvent == null)
                {
                    /*
                     * if neither InitializationCompleteEvent nor InitializationFailedEvent is registered
                     * we have to hide the logo somehow...
                     * */

                    var t = new Timer { Interval = 1000, Enabled = true };
                    // After 1000 ms the tick performs the logo and scroll steps once. The timer
                    // then stops and disposes itself through sender, since no field refers to it.
                    // Errors in the tick are swallowed.
                    t.Tick += (sender, args) =>
                    {
                        try
                        {
                            SetBackgroundLogoVisible(1);

                            FireAllowBrowserScrollEvent(true);

                            var o = (Timer)sender;
                            o.Stop();
                            o.Enabled = false;
                            o.Dispose();
                        }
                        catch (Exception)
                        {
                        }
                    };

                    t.Start();
                }
            }
            catch (Exception e)
            {
                LogManager.GetLogger(GetType()).Error(e.Message, e);
            }
        }

        /// <summary>
        /// Mirrors the completion path, except that the logo call runs whether or not a handler is
        /// attached.
        /// </summary>
        private void FireInitializationFailedBrowserEvent()
        {
            try
            {
                if (_bInitializationFired)
                {
                    return;
                }

                if (InvokeRequired)
                {
                    Invoke(new SimpleVoid(FireInitializationFailedBrowserEvent));
                    return;
                }

                _bInitializationFired = true;
                _bInitializationResult = false;

                SetBackgroundLogoVisible(1);

                if (_evInitializationFailedEvent != null)
                {
                    try
                    {
                        _evInitializationFailedEvent();
                    }
                    catch (Exception e)
                    {
                        LogManager.GetLogger(GetType()).Error(e);
                    }
                }

                if (_evFirefoxListener != null)
                {
                    _evFirefoxListener.InitializationFailedEvent();
                }
            }
            catch (Exception e)
            {
                LogManager.GetLogger(GetType()).Error(e.Message, e);
            }
        }

        /// <summary>
        /// Replay for late subscribers. The timer is unhooked and disposed first so that it fires
        /// only once. Then the stored outcome is raised to every current subscriber, including any
        /// that were attached before the original firing.
        /// </summary>
        private void FireInitializationEventDeferred(Object sender, System.EventArgs eventArgs)
        {
            _timerDeferredInitialization.Stop();
            _timerDeferredInitialization.Enabled = false;
            _timerDeferredInitialization.Tick -= FireInitializationEventDeferred;
            // The field keeps its reference after disposal, so the null checks in the accessors
            // allow only one replay for the lifetime of the control.
            _timerDeferredInitialization.Dispose();

            SetBackgroundLogoVisible(1);

            try
            {
                if (_bInitializationFired && _bInitializationResult)
                {
                    if (_evInitializationCompleteEvent != null)
                    {
                        _evInitializationCompleteEvent();
                    }
                }
                else if (_bInitializationFired && !_bInitializationResult && _evInitializationFailedEvent != null)
                {
                    _evInitializationFailedEvent();
                }

                // Fire AllowBrowserScrollEvent with Initialization = true
                FireAllowBrowserScrollEvent(true);
            }
            catch (Exception e)
            {
                LogManager.GetLogger(GetType()).Error(e);
            }
        }

        /// <summary>
        /// Subscribing after a successful initialization schedules a replay 500 ms later. For
        /// example, if completion already fired and a script then attaches a handler, that handler
        /// is called by FireInitializationEventDeferred.
        /// </summary>
        public event SimpleVoidDelegate InitializationCompleteEvent
        {
            add
            {
                _evInitializationCompleteEvent += value;

                // The timer is created only when no replay timer exists yet, so several handlers
                // added together share one replay.
                if (_bInitializationFired && _bInitializationResult && _timerDeferredInitialization == null)
                {
                    _timerDeferredInitialization = new Timer();
                    _timerDeferredInitialization.Interval = 500;
                    _timerDeferredInitialization.Tick += FireInitializationEventDeferred;
                    _timerDeferredInitialization.Enabled = true;
                    _timerDeferredInitialization.Start();
                }
            }
            remove
            {
                _evInitializationCompleteEvent -= value;
            }
        }

        /// <summary>
        /// The same late-subscriber replay as InitializationCompleteEvent, used when the stored
        /// outcome is a failure.
        /// </summary>
        public event SimpleVoidDelegate InitializationFailedEvent
        {
            add
            {
                _evInitializationFailedEvent += value;

                if (_bInitializationFired && !_bInitializationResult && _timerDeferredInitialization == null)
                {
                    _timerDeferredInitialization = new Timer();
                    _timerDeferredInitialization.Interval = 500;
                    _timerDeferredInitialization.Tick += FireInitializationEventDeferred;
                    _timerDeferredInitialization.Enabled = true;
                    _timerDeferredInitialization.Start();
                }
            }
            remove
            {
                _evInitializationFailedEvent -= value;
            }
        }

        /// <summary>
        /// Raised with true after the initialization handlers have run, both on the direct path and
        /// in the deferred replay.
        /// </summary>
        public event AllowBrowserScrollEventHandler AllowBrowserScrollEvent;

        #region Inputs

        private const float MouseWheelFactor = 0.05f;

        private const float LookFactor = 6.666667e-05f;
        private const float MoveFactor = 0.0033333334f;
        protected const int InputInterval = 25;
        private const int DelayedRenderInterval = 250;
        private const int DelayRenderCount = 6;

        #endregion
    }
}
