/*
 * Stores the control's per-instance state and sends render-target input on to tools or the camera.
 * Each mouse or key event first goes to the active tool listener and then to the permanent
 * listeners. The camera moves only when none of them reports the event as handled. A mouse button
 * press starts a drag mode that each move turns into a camera change, and the button release ends
 * it. Held navigation keys are collected in a list, and a timer moves the camera on each tick
 * until the last key is released. Runtime model events may arrive on other threads, so they are
 * posted to the UI thread before they touch any control, and then they notify both the .NET events
 * and the Firefox listener.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using CityViewer.XML.Settings;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.WebViewer.UI.General;
using MelnoNo.WebViewer.UI.Popups;
using MelnoNo.WebViewer.UI.Tools;
using MelnoNo.WebViewer.UI.Tools.ObjectProperties;
using log4net;
using Shared.Classes;
using Shared.FeedbackClient;
using Shared.UI.Forms;
using WebViewer;
using Converter = Shared.Classes.Converter;
using Timer = System.Windows.Forms.Timer;

namespace MelnoNo.WebViewer
{
    /// <summary>
    /// The state and the members of WebViewerControl that its other pieces use and none of them
    /// holds: the fields, the tool listener registration, the render target's input handling
    /// and the handlers of the runtime's model events.
    /// </summary>
    public partial class WebViewerControl
    {
        #region Fields

        /// <summary>Set by a test host: a process whose name holds "test" counts as Internet Explorer.</summary>
        public static bool WebViewerExeAsIE;
        /// <summary>Set by a test host: the log also goes to the console.</summary>
        public static bool UseConsole;

        /// <summary>
        /// Static fields are shared by every control instance in the process.
        /// </summary>
        private static int _iInstanceCounter;
        private static bool _bMainInitialized;
        private int _iInstance;

        private BasicRuntime.BasicRuntime _runtime;
        private RenderTargetControl _wndRender;
        private ProgressControl _ctrlProgress;
        private ObjectPropertyTool _toolProperty;
        private ObjectPropertiesForm _formProperties;
        private LegalNoticeForm _formLegalNotice;
        private ToolTip _ttMemoryCritical;

        /// <summary>
        /// Nullable, so it carries a third state besides true and false.
        /// </summary>
        private bool? _bInitialized;
        private bool _bInputEnabled;
        /// <summary>
        /// Starts true. FireAllowBrowserScrollEvent keeps it in step with what the hosts were last
        /// told.
        /// </summary>
        private bool _bAllowBrowserScroll = true;
        private bool _bLoadingProgressActive;
        private bool _bGettingModelInformation;
        private bool _bShowLocation;
        private bool _bShowLegendIfAvailable;

        private string _strPreInitLoadRequest;
        private string _strJumptoId;
        private string _strHighlightId;
        private string _strCurrentModel;
        private Location _locStart;
        private Location _locStartLookAtTarget;

        private Timer _timerDelayedRender;
        private Timer _timerInput;
        private Timer _timerHover;
        private Timer _timerCheckMemoryCritical;
        private int _iLastUiUpdate;

        private Dictionary<object, object> _setLoadingInstances;
        /// <summary>
        /// Emptied on each model load.
        /// </summary>
        private Dictionary<object, bool> _dicCheckCollisionHint;
        /// <summary>
        /// Only these keys start keyboard navigation. While this list is null, KeyDown ignores all
        /// keys after the tool listeners have had them.
        /// </summary>
        private List<Keys> _listValidKeys;
        /// <summary>
        /// Holds the keys currently pressed, each one at most once, and drives OnInputTimer.
        /// </summary>
        private List<Keys> _listPressedKeys;

        /// <summary>
        /// At most one active tool per input kind. Registering another one displaces it.
        /// </summary>
        private IToolMouseListener _tmlMouseListener;
        private IToolKeyboardListener _tmlKeyboardListener;
        /// <summary>
        /// Permanent listeners are kept beside the active tool, and each one appears only once.
        /// </summary>
        private List<IToolMouseListener> _listPermanentToolMouseListeners;
        private List<IToolKeyboardListener> _listPermanentToolKeyboardListeners;

        /// <summary>
        /// None means no drag is in progress. It is set on button down and reset on button up.
        /// </summary>
        private MouseMode _mouseMode = MouseMode.None;
        /// <summary>
        /// Last mouse position of a running drag. It is set to (-1,-1) on release, and MouseMove
        /// treats a negative X as no drag.
        /// </summary>
        private Point _ptPanningStart;
        /// <summary>
        /// Kept so that hover ticks and double-clicks, which carry no position, can use the latest
        /// cursor position.
        /// </summary>
        private MouseEventArgs _lastMoveArgs = new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0);
        /// <summary>
        /// Set on the first movement after a press, so that MouseUp can tell a click from a drag.
        /// </summary>
        private bool _bMouseMovedAfterDown;

        private decimal _decEasting;
        private decimal _decNorthing;
        private decimal _decHeight;
        private float _fPedHeight;

        #endregion

        #region Browser events

        /// <summary>
        /// The flag is stored before notifying. Both the .NET event and the Firefox listener get 1
        /// or 0 instead of a bool.
        /// </summary>
        private void FireAllowBrowserScrollEvent(bool bAllow)
        {
            _bAllowBrowserScroll = bAllow;
            if (AllowBrowserScrollEvent != null)
                AllowBrowserScrollEvent(bAllow ? 1 : 0);
            if (_evFirefoxListener != null)
                _evFirefoxListener.AllowBrowserScrollEvent(bAllow ? 1 : 0);
        }

        private void FireModelClosedBrowserEvent()
        {
            if (ModelClosedEvent != null)
                ModelClosedEvent();
            if (_evFirefoxListener != null)
                _evFirefoxListener.ModelClosedEvent();
        }

        #endregion

        #region Tool listeners (ICityViewerControl)

        /// <summary>
        /// Registering the same listener twice is ignored.
        /// </summary>
        public void RegisterPermanentToolListener(IToolMouseListener listener)
        {
            if (!_listPermanentToolMouseListeners.Contains(listener))
                _listPermanentToolMouseListeners.Add(listener);
        }

        public void UnregisterPermanentToolListener(IToolMouseListener listener)
        {
            // Remove returns true only when the listener was in the list, so it is told about
            // unregistration only once.
            if (_listPermanentToolMouseListeners.Remove(listener))
                listener.OnMouseListenerUnregistered();
        }

        /// <summary>
        /// Re-registering the listener that is already active does not send it an unregistered
        /// callback. A null cursor falls back to the default. The cursor changes only once the
        /// render window exists.
        /// </summary>
        public void RegisterToolListener(IToolMouseListener listener, Cursor cursor)
        {
            if (_tmlMouseListener != null && _tmlMouseListener != listener)
                _tmlMouseListener.OnMouseListenerUnregistered();
            _tmlMouseListener = listener;
            if (_wndRender != null)
                _wndRender.RenderTarget.Cursor = cursor ?? Cursors.Default;
        }

        /// <summary>
        /// Only the current active listener can be removed. Any other listener, or no active one,
        /// leaves everything unchanged.
        /// </summary>
        public void UnregisterToolListener(IToolMouseListener listener)
        {
            if (_tmlMouseListener == null || _tmlMouseListener != listener)
                return;
            _tmlMouseListener = null;
            listener.OnMouseListenerUnregistered();
            if (_wndRender != null)
                _wndRender.RenderTarget.Cursor = Cursors.Default;
        }

        public void RegisterPermanentToolListener(IToolKeyboardListener listener)
        {
            if (!_listPermanentToolKeyboardListeners.Contains(listener))
                _listPermanentToolKeyboardListeners.Add(listener);
        }

        public void UnregisterPermanentToolListener(IToolKeyboardListener listener)
        {
            if (_listPermanentToolKeyboardListeners.Remove(listener))
                listener.OnKeyboardListenerUnregistered();
        }

        /// <summary>
        /// Same replacement rule as the mouse overload, without a cursor.
        /// </summary>
        public void RegisterToolListener(IToolKeyboardListener listener)
        {
            if (_tmlKeyboardListener != null && _tmlKeyboardListener != listener)
                _tmlKeyboardListener.OnKeyboardListenerUnregistered();
            _tmlKeyboardListener = listener;
        }

        public void UnregisterToolListener(IToolKeyboardListener listener)
        {
            if (_tmlKeyboardListener == null || _tmlKeyboardListener != listener)
                return;
            _tmlKeyboardListener = null;
            listener.OnKeyboardListenerUnregistered();
        }

        /// <summary>
        /// Because o is typed object, the compiler wraps it in a one-element array. An array passed
        /// here therefore reaches the delegate as a single argument.
        /// </summary>
        public void BeginControlInvoke(Delegate del, object o)
        {
            BeginInvoke(del, o);
        }

        /// <summary>
        /// Here the array itself becomes the delegate's argument list.
        /// </summary>
        public void BeginControlInvoke(Delegate del, params object[] o)
        {
            BeginInvoke(del, o);
        }

        /// <summary>
        /// Renders a few more frames after the camera came to rest, so that data streamed in
        /// meanwhile shows up.
        /// </summary>
        public void StartDelayedRenderTimer()
        {
            // Each call resets the Tag to DelayRenderCount, so a new camera stop extends the
            // delayed rendering again.
            _timerDelayedRender.Tag = DelayRenderCount;
            // Removing the handler before adding it keeps exactly one subscription however often
            // this is called. Removing a handler that is not attached does nothing.
            _timerDelayedRender.Tick -= OnDelayedRenderTimer;
            _timerDelayedRender.Tick += OnDelayedRenderTimer;
            _timerDelayedRender.Enabled = true;
        }

        #endregion

        #region Render target input

        /// <summary>
        /// Yields the active tool first and then the permanent ones. ToArray takes a snapshot, so a
        /// listener may register or unregister during dispatch without breaking the enumeration.
        /// </summary>
        private IEnumerable<IToolMouseListener> MouseListeners()
        {
            if (_tmlMouseListener != null)
                yield return _tmlMouseListener;
            foreach (var tml in _listPermanentToolMouseListeners.ToArray())
                yield return tml;
        }

        private IEnumerable<IToolKeyboardListener> KeyboardListeners()
        {
            if (_tmlKeyboardListener != null)
                yield return _tmlKeyboardListener;
            foreach (var tkl in _listPermanentToolKeyboardListeners.ToArray())
                yield return tkl;
        }

        /// <summary>The active tool is asked first, then the permanent ones; the first that cancels wins.</summary>
        private bool DispatchMouse(Func<IToolMouseListener, bool> call)
        {
            // A throwing listener is logged at debug level and the next one is asked. The result
            // is true only if some listener reported the event as handled.
            foreach (var tml in MouseListeners())
            {
                try
                {
                    if (call(tml))
                        return true;
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Debug("Tool mouse listener " + tml, ex);
                }
            }
            return false;
        }

        /// <summary>
        /// Same order and error handling as DispatchMouse, for keys.
        /// </summary>
        private bool DispatchKeyboard(Func<IToolKeyboardListener, bool> call)
        {
            foreach (var tkl in KeyboardListeners())
            {
                try
                {
                    if (call(tkl))
                        return true;
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Debug("Tool keyboard listener " + tkl, ex);
                }
            }
            return false;
        }

        /// <summary>
        /// Nothing happens without a loaded model.
        /// </summary>
        private void OnRenderControlMouseDown(object sender, MouseEventArgs e)
        {
            if (_runtime == null || !_runtime.IsModelLoaded)
                return;
            // Focusing the render target lets the following key events reach it.
            _wndRender.RenderTarget.Focus();
            if (DispatchMouse(l => { l.OnRenderControlMouseDown(e, out var b); return b; }))
                return;
            // A press of a second button during a drag does not change the drag mode.
            if (_mouseMode != MouseMode.None)
                return;
            _ptPanningStart = e.Location;
            _bMouseMovedAfterDown = false;
            // Left rotates, right moves and middle rises or falls. Any other button leaves the
            // mode None, so no drag starts.
            _mouseMode = e.Button == MouseButtons.Left ? MouseMode.Rotating
                : e.Button == MouseButtons.Right ? MouseMode.Moving
                : e.Button == MouseButtons.Middle ? MouseMode.RiseFall : MouseMode.None;
        }

        private void OnRenderControlMouseMove(object sender, MouseEventArgs e)
        {
            // Stored before the model check, so the latest position is kept even while nothing is
            // loaded.
            _lastMoveArgs = e;
            if (_runtime == null || !_runtime.IsModelLoaded)
                return;
            if (DispatchMouse(l => { l.OnRenderControlMouseMove(e, out var b); return b; }))
                return;
            if (_mouseMode == MouseMode.None || _ptPanningStart.X < 0)
                return;

            // The delta is measured from the previous event, and the start then moves to the
            // current point. Each move therefore applies only its own increment. For example,
            // going from (100,100) to (103,98) gives dx 3 and dy -2.
            float dx = e.X - _ptPanningStart.X;
            float dy = e.Y - _ptPanningStart.Y;
            if (dx == 0 && dy == 0)
                return;
            _bMouseMovedAfterDown = true;
            _ptPanningStart = e.Location;
            var settings = ViewerSettings.GetInstance();
            // Sensitivity maps linearly onto 0.1 to 4.0 when it runs from 0 to 1. For example, 0.5
            // gives a factor of 2.05.
            float fSpeed = MoveFactor * 10f * (0.1f + 3.9f * settings.SensitivityWalk);
            float fLook = LookFactor * 100f * (0.1f + 3.9f * settings.SensitivityLook);
            switch (_mouseMode)
            {
                case MouseMode.Rotating:
                    // Arguments follow the order used in OnInputTimer: up, side, forward, yaw, and
                    // a fifth that only the drag modes change. Horizontal drag turns and vertical
                    // drag tilts, both opposite to the mouse.
                    _runtime.Camera.Modify(0f, 0f, 0f, -dx * fLook, -dy * fLook);
                    break;
                case MouseMode.Moving:
                    // Dragging right moves the camera left, and dragging down moves it forward.
                    _runtime.Camera.Modify(0f, -dx * fSpeed, dy * fSpeed, 0f, 0f);
                    break;
                case MouseMode.RiseFall:
                    // Dragging up raises the camera.
                    _runtime.Camera.Modify(-dy * fSpeed, 0f, 0f, 0f, 0f);
                    break;
            }
            _runtime.Render();
        }

        /// <summary>
        /// Listeners only get the last known position while no drag is running, and their answer is
        /// ignored.
        /// </summary>
        private void OnRenderControlMouseMoveIntermittent(object sender, EventArgs e)
        {
            if (_runtime == null || !_runtime.IsModelLoaded || _mouseMode != MouseMode.None)
                return;
            var args = _lastMoveArgs;
            DispatchMouse(l => { l.OnRenderControlMouseMoveIntermittent(args, out var b); return b; });
        }

        private void OnRenderControlMouseUp(object sender, MouseEventArgs e)
        {
            if (_runtime == null || !_runtime.IsModelLoaded)
                return;
            // The moved flag is read before the drag state is cleared. The state is cleared before
            // dispatch, so a tool that handles the release still ends the drag.
            bool bMoved = _bMouseMovedAfterDown;
            _mouseMode = MouseMode.None;
            _ptPanningStart = new Point(-1, -1);
            if (DispatchMouse(l => { l.OnRenderControlMouseUp(e, bMoved, out var b); return b; }))
                return;
            // Only a real drag updates the visible address info and schedules the extra frames. A
            // plain click does neither.
            if (bMoved)
            {
                if (_wndRender.AddressInfo.Visible)
                    _wndRender.AddressInfo.ForceUpdate(_runtime.Camera);
                StartDelayedRenderTimer();
            }
        }

        private void OnRenderControlMouseWheel(object sender, MouseEventArgs e)
        {
            if (_runtime == null || !_runtime.IsModelLoaded)
                return;
            if (DispatchMouse(l => { l.OnRenderControlMouseWheel(e, out var b); return b; }))
                return;
            // Zooms toward the cursor position. In Windows Forms, one wheel notch usually reports
            // a Delta of 120, which is scaled by MouseWheelFactor.
            _runtime.Camera.Zoom(e.Delta * MouseWheelFactor, false, e.X, e.Y);
            _runtime.Render();
            StartDelayedRenderTimer();
        }

        private void OnRenderControlMouseDoubleClick(object sender, EventArgs e)
        {
            if (_runtime == null || !_runtime.IsModelLoaded)
                return;
            // The double-click event carries no position, so a left-button, two-click argument is
            // built at the last move position.
            var args = new MouseEventArgs(MouseButtons.Left, 2, _lastMoveArgs.X, _lastMoveArgs.Y, 0);
            DispatchMouse(l => { l.OnRenderControlMouseDoubleClick(args, out var b); return b; });
        }

        private void OnRenderControlKeyDown(object sender, KeyEventArgs e)
        {
            // Keyboard tools are asked before the model check, so they get keys even with no model
            // loaded.
            if (DispatchKeyboard(l => { l.OnRenderControlKeyDown(e, out var b); return b; }))
                return;
            if (_runtime == null || !_runtime.IsModelLoaded || _listValidKeys == null)
                return;
            // Auto-repeated KeyDown events for a key already held neither add it twice nor restart
            // anything.
            if (_listValidKeys.Contains(e.KeyCode) && !_listPressedKeys.Contains(e.KeyCode))
            {
                _listPressedKeys.Add(e.KeyCode);
                _timerInput.Enabled = true;
            }
        }

        private void OnRenderControlKeyUp(object sender, KeyEventArgs e)
        {
            // Every released key is removed, including keys that were never added. When the last
            // key goes up while the timer runs, the timer stops and extra frames are scheduled.
            // Tools hear about the release afterwards, and their answer is ignored.
            _listPressedKeys.Remove(e.KeyCode);
            if (_listPressedKeys.Count == 0 && _timerInput.Enabled)
            {
                _timerInput.Enabled = false;
                StartDelayedRenderTimer();
            }
            DispatchKeyboard(l => { l.OnRenderControlKeyUp(e, out var b); return b; });
        }

        /// <summary>
        /// Moves the camera while navigation keys are held: W/S and Up/Down forward and back,
        /// A/D sideways, Left/Right turn, Prior/Next and +/- up and down; Shift runs faster,
        /// Control slower.
        /// </summary>
        private void OnInputTimer(object sender, EventArgs e)
        {
            // The timer switches itself off once there is no model or no key left.
            if (_runtime == null || !_runtime.IsModelLoaded || _listPressedKeys.Count == 0)
            {
                _timerInput.Enabled = false;
                return;
            }
            var settings = ViewerSettings.GetInstance();
            // The step grows with the timer interval, so movement per second does not depend on
            // how often the timer ticks. Holding Shift and Control together gives 5 divided by 5,
            // which is the normal step.
            float fStep = MoveFactor * InputInterval * (0.1f + 3.9f * settings.SensitivityWalk);
            if (_listPressedKeys.Contains(Keys.ShiftKey)) fStep *= 5f;
            if (_listPressedKeys.Contains(Keys.ControlKey)) fStep /= 5f;
            float fTurn = LookFactor * InputInterval * 10f * (0.1f + 3.9f * settings.SensitivityLook);
            float fUp = 0, fSide = 0, fFwd = 0, fYaw = 0;
            // Opposite keys cancel each other, so W with S gives no forward motion. Two keys for
            // the same direction, such as W with Up, add up to a double step.
            foreach (var key in _listPressedKeys)
            {
                switch (key)
                {
                    case Keys.W: case Keys.Up: fFwd += fStep; break;
                    case Keys.S: case Keys.Down: fFwd -= fStep; break;
                    case Keys.A: fSide -= fStep; break;
                    case Keys.D: fSide += fStep; break;
                    case Keys.Left: fYaw += fTurn; break;
                    case Keys.Right: fYaw -= fTurn; break;
                    case Keys.Prior: case Keys.Add: fUp += fStep; break;
                    case Keys.Next: case Keys.Subtract: fUp -= fStep; break;
                }
            }
            _runtime.Camera.Modify(fUp, fSide, fFwd, fYaw, 0f);
            _runtime.Render();
        }

        #endregion

        #region Runtime model events

        private void OnModelLoaded(object sender, EventArgs<bool> eventArgs)
        {
            // Events raised off the UI thread are re-posted there and handled later.
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<EventArgs<bool>>(OnModelLoaded), sender, eventArgs);
                return;
            }

            try
            {
                _bGettingModelInformation = false;
                _strCurrentModel = _runtime.Model.Url;

                // A model that does not offer a service throws NotSupportedException. That feature
                // is then left without its service for this load, and the load continues.
                try
                {
                    _svcFlight = _runtime.Model.ServiceManager.ActivateService<FlightService>();
                    _svcFlight.NavigationStopped += OnFlightServiceNavigationStopped;
                }
                catch (NotSupportedException)
                {
                }
                try
                {
                    InitMeasuring(_runtime.Model.ServiceManager.ActivateService<MeasuringService>());
                }
                catch (NotSupportedException)
                {
                }

                // the wall given with the load request ("x1,y1,x2,y2,...", as SetWall reads it)
                if (_listWallLocations != null && _listWallLocations.Count >= 2)
                {
                    // Coordinates are written with the invariant culture, so decimal points cannot
                    // clash with the comma separator. For example, (10.5, 20) and (11, 21) become
                    // "10.5,20,11,21".
                    var listCoords = new List<string>();
                    foreach (var loc in _listWallLocations)
                    {
                        listCoords.Add(loc.Geo.X.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        listCoords.Add(loc.Geo.Y.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }
                    SetWall(string.Join(",", listCoords), _fWallHeight, _fWallWidth, _colWall.R, _colWall.G, _colWall.B);
                }

                _tsComboLastLocations.Items.Clear();
                foreach (var stLoc in ViewerSettings.GetInstance().StartLocationList)
                    _tsComboLastLocations.Items.Add(stLoc);

                UpdateUi();
                _dicCheckCollisionHint.Clear();
                _ttMemoryCritical.Tag = false;
                // Memory checks restart every second for the new model, with the warning tooltip's
                // Tag reset to false.
                _timerCheckMemoryCritical.Interval = 1000;
                _timerCheckMemoryCritical.Start();

                _wndRender.AddressInfo.Initialize(_runtime.Model.SRID);

                CityModel model = _runtime.Model;
                if (ModelLoaded != null)
                    ModelLoaded(this, new EventArgs<CityModel>(model));

                // A host's .NET handler returning true, or the Firefox listener returning
                // non-zero, stops the control's own notice form. The .NET handler takes precedence
                // over the Firefox listener.
                if (!string.IsNullOrEmpty(model.LegalNotice))
                {
                    bool bShowNotice = true;
                    if (LegalNoticeEvent != null)
                        bShowNotice = !LegalNoticeEvent(model.LegalNotice);
                    else if (_evFirefoxListener != null)
                        bShowNotice = _evFirefoxListener.LegalNoticeEvent(model.LegalNotice) == 0;
                    if (bShowNotice)
                    {
                        _formLegalNotice = new LegalNoticeForm();
                        // The reference is dropped when the notice form closes.
                        _formLegalNotice.Closed += (o, args) => _formLegalNotice = null;
                        _formLegalNotice.LegalNotice = model.LegalNotice;
                        _formLegalNotice.Show(this);
                    }
                }

                if (ModelLoadedEvent != null)
                    ModelLoadedEvent();
                if (_evFirefoxListener != null)
                    _evFirefoxListener.ModelLoadedEvent();

                _timerHover.Start();
                FireCameraModifiedBrowserEvent();
            }
            catch (Exception ex)
            {
                // Any exception is logged, and the remaining steps of the load handling are
                // skipped.
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            }
        }

        private void OnModelLoadingFailed(object sender, EventArgs<Pair<string, Exception>> eventArgs)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<EventArgs<Pair<string, Exception>>>(OnModelLoadingFailed), sender, eventArgs);
                return;
            }

            // Resets the loading state before anyone is told about the failure.
            _bGettingModelInformation = false;
            SetBlindMode(false, null);
            UpdateUi();
            LogManager.GetLogger(GetType()).Error("Loading failed: " + eventArgs.Value.value1, eventArgs.Value.value2);

            if (ModelLoadingFailed != null)
                ModelLoadingFailed(this, new EventArgs<Exception>(eventArgs.Value.value2));
            if (ModelLoadingFailedEvent != null)
                ModelLoadingFailedEvent();
            if (_evFirefoxListener != null)
                _evFirefoxListener.ModelLoadingFailedEvent();

            // The built-in error box appears only when no browser-side handler exists. Subscribers
            // to ModelLoadingFailed do not suppress it.
            if (ModelLoadingFailedEvent == null && _evFirefoxListener == null)
            {
                string strText = Properties.Resources.strLoadingFailedMessage + Environment.NewLine + eventArgs.Value.value1;
                if (eventArgs.Value.value2 != null)
                    strText += Environment.NewLine + eventArgs.Value.value2.Message;
                TemplateMessageBox.ShowDialog(this, Properties.Resources.strLoadingFailedTitle, strText, SystemIcons.Error, MessageBoxButtons.OK);
            }
        }

        private void OnRuntimeErrorOccurred(object sender, EventArgs<Pair<string, Exception>> eventArgs)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<EventArgs<Pair<string, Exception>>>(OnRuntimeErrorOccurred), sender, eventArgs);
                return;
            }
            LastChanceExceptionHandler.ProcessException(eventArgs.Value.value1, eventArgs.Value.value2, false);
        }

        private void OnPasswordRequest(object sender, ServiceAccessArgs e)
        {
            if (InvokeRequired)
            {
                // Invoke blocks the asking thread until the user answered.
                Invoke(new EventHandler<ServiceAccessArgs>(OnPasswordRequest), sender, e);
                return;
            }
            // The dialog is modal and gets the request arguments.
            new UserPasswordForm(e).ShowDialog(this);
        }

        /// <summary>
        /// The stored location string is parsed to a geo position, and its direction string to a
        /// target. The camera then looks from the start toward that target in model coordinates.
        /// </summary>
        private void JumpToStartLocation(StartLocation location)
        {
            if (_runtime == null || !_runtime.IsModelLoaded)
                return;
            var locStart = new Location(Converter.StringToGeoVector(location.Location));
            var locTarget = Converter.StringToTarget(locStart, location.Direction);
            _runtime.Camera.Position = locStart;
            _runtime.Camera.Direction = locTarget.Model - locStart.Model;
            _runtime.Render();
        }

        #endregion

        #region Control menu (the context menu of the control)

        private void OnControlMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Offers "show menu" only when the host allows it and the main menu is hidden.
            showMenuToolStripMenuItem.Visible = _bAllowOpenMenuInContextMenu && !_stripMainMenu.Visible;
        }

        private void OnControlMenuAboutClick(object sender, EventArgs e)
        {
            OnAboutItemClick(sender, e);
        }

        private void OnControlMenuCacheClick(object sender, EventArgs e)
        {
            OnCacheItemClick(sender, e);
        }

        private void OnControlMenuProxyClick(object sender, EventArgs e)
        {
            OnProxyItemClick(sender, e);
        }

        private void OnControlMenuShowMenuClick(object sender, EventArgs e)
        {
            // Once the menu is shown, OnControlMenuOpening hides this item again.
            _stripMainMenu.Visible = true;
        }

        #endregion
    }
}
