/*
 * Builds and starts up the viewer user control in stages, and keeps its menus and toolbar in step
 * with the 3D runtime. Initialize creates the timers, listener lists and render window. OnLoad
 * goes on only when _bInitialized is true: it adds the property tool and progress overlay, then
 * starts a 500 ms one-shot timer whose tick calls LoadRuntime. LoadRuntime creates the runtime
 * from ViewerSettings, subscribes to its events, copies settings onto camera, HUD and environment,
 * sets up updates and cache recovery, raises the initialization event and replays a model load
 * requested earlier. Most later handlers read Runtime, return early while IsInitialized is false,
 * and log errors rather than throw.
 */
#region using
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CityViewer.XML.Settings;
using CityViewer.XML.Types;
using CityViewer.XML.Tools;
using MelnoNo.BasicRuntime.Effects;
using Effect = MelnoNo.BasicRuntime.Effects.Effect;
using MelnoNo.BasicRuntime.Exceptions;
using MelnoNo.BasicRuntime.Utils;
using MelnoNo.BasicRuntime.Utils.Xna;
using MelnoNo.WebViewer.Properties;
using MelnoNo.WebViewer.UI.General;
using MelnoNo.WebViewer.UI.Testing;
using MelnoNo.WebViewer.UI.Tools;
using MelnoNo.WebViewer.UI.Tools.ObjectProperties;
using MelnoNo.WebViewer.Utils;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;
using Shared.ProxyClient.XML;
using Shared.Semantic;
using Shared.UpdateClient.Client;
using Shared.UpdateClient.Forms;
using Shared.Assembly;
using Shared.UI.Forms;
using Shared.Auth;
using Keys=System.Windows.Forms.Keys;
using KeyEventArgs=System.Windows.Forms.KeyEventArgs;
using Timer=System.Windows.Forms.Timer;
using Shared.FeedbackClient;
using WebViewer;
#endregion

namespace MelnoNo.WebViewer
{
    public partial class WebViewerControl : UserControl, IWebViewerNETEvents, IObjectSafety
    {
        #region methods
        /// <summary>
        /// Sets up the state the rest of the control relies on. It creates no runtime, so Runtime
        /// stays null until LoadRuntime runs. The lock result stored in _bLocked later decides
        /// whether cache recovery runs and when the background logo is refreshed.
        /// </summary>
        private void Initialize()
        {
            InitializeComponent();

            // Exception handling and the instance lock are configured before any control state,
            // using the browser-mode and browser-type flags from RuntimeConstants.
            LastChanceExceptionHandler.Initialize(RuntimeConstants.IsInBrowserMode, RuntimeConstants.IsRunningInFirefox);
            LastChanceExceptionHandler.UpdateProductInfo(this, Assembly.GetCallingAssembly(), Build);
            AppLocker.SetApplicationToLock(RuntimeConstants.IsInBrowserMode, RuntimeConstants.IsRunningInInternetExplorer);
            // _bLocked is true when AppLocker reports that this is not the single instance;
            // OnRenderTargetGotFocus checks it again later.
            _bLocked = !AppLocker.IsSingleInstance();

            TemplateMessageBox.BrowserMode = true;
            TemplateMessageBox.FireFoxMode = RuntimeConstants.IsRunningInFirefox;
            ToolInteropEvents = new KeyEventHandler<string, Object>();
            _setLoadingInstances = new Dictionary<Object, Object>();
            _listPermanentToolMouseListeners = new List<IToolMouseListener>();
            _listPermanentToolKeyboardListeners = new List<IToolKeyboardListener>();
            // All three timers start disabled. The input and hover timers get their Tick handlers
            // here, while the delayed-render timer only gets its interval.
            _timerDelayedRender = new Timer();
            _timerDelayedRender.Enabled = false;
            _timerDelayedRender.Interval = DelayedRenderInterval;
            _timerInput = new Timer();
            _timerInput.Enabled = false;
            _timerInput.Interval = InputInterval;
            _timerInput.Tick += OnInputTimer;
            _timerHover = new Timer();
            _timerHover.Enabled = false;
            // A 40 ms interval lets the hover check run at most about 25 times per second while
            // the timer is enabled.
            _timerHover.Interval = 40;
            _timerHover.Tick += OnRenderControlMouseMoveIntermittent;
            _ptPanningStart.X = -1;
            _ptPanningStart.Y = -1;
            _listPressedKeys = new List<Keys>();
            _bAllowOpenMenuInContextMenu = true;
            // The render window is created here but only added to the content panel in
            // LoadRuntime. Its focus and mouse enter/leave events are hooked now so they already
            // work once it is shown.
            _wndRender = new RenderTargetControl();
            _wndRender.RenderTarget.GotFocus += OnRenderTargetGotFocus;
            _wndRender.RenderTarget.MouseEnter += OnRenderControlMouseEnter;
            _wndRender.RenderTarget.MouseLeave += OnRenderControlMouseLeave;

            // Reparenting leads to a device reset once a runtime exists, see
            // OnControlParentChanged.
            ParentChanged += OnControlParentChanged;
            
           BuildMemoryCriticalToolTip();
            // Left false rather than null, so OnLoad stops early unless the flag is set to true
            // before the Load event.
            _bInitialized = false;
        }

        /// <summary>
        /// Copies current state from Runtime into the toolbar and status strip. It is called after
        /// load, after runtime creation and after camera mode clicks. It never throws: any
        /// exception is logged and, under a debugger, breaks.
        /// </summary>
        private void UpdateUi()
        {
            try
            {
                // Runtime is null until LoadRuntime succeeds, so the button states in this block
                // are only refreshed after that.
                if (Runtime != null)
                {
                    _tsBtnSolid.Checked = Runtime.FillMode == FillMode.Solid;
                    _tsBtnWireframe.Checked = Runtime.FillMode == FillMode.WireFrame;
                    _tsBtnVertices.Checked = Runtime.FillMode == FillMode.Point;
                    _tsBtnFront.Checked = Runtime.CullMode == CullMode.CullClockwiseFace;
                    _tsBtnBack.Checked = Runtime.CullMode == CullMode.CullCounterClockwiseFace;
                    _tsBtnBoth.Checked = Runtime.CullMode == CullMode.None;
                    _tsBtnShowCompass.Checked = Runtime.Hud.ShowCompass;
                    // The legend button also shows as checked when _bShowLegendIfAvailable is set,
                    // even if the HUD legend is currently off.
                    _tsBtnShowLegend.Checked = Runtime.Hud.ShowLegend || _bShowLegendIfAvailable;
                    _tsBtnModelInfo.Enabled = Runtime.IsModelLoaded;
                    // Always-on-top needs a host form; without one the button is both disabled and
                    // unchecked.
                    if (ParentForm != null)
                    {
                        _tsBtnAlwaysOnTop.Enabled = true;
                        _tsBtnAlwaysOnTop.Checked = ParentForm.TopMost;
                    }
                    else
                    {
                        _tsBtnAlwaysOnTop.Enabled = _tsBtnAlwaysOnTop.Checked = false;
                    }
                    _tsBtnPedestrian.Checked = Runtime.Camera.Mode == CameraMode.Pedestrian;
                    _tsBtnPlane.Checked = Runtime.Camera.Mode == CameraMode.Plane;
                    _tsBtnOrtho.Checked = Runtime.Camera.Mode == CameraMode.Orthogonal;
                    _tsBtnCollision.Checked = Runtime.Camera.CollisionDetection;
                    // The pedestrian height label is visible only in pedestrian mode.
                    _tslPedHeight.Visible = Runtime.Camera.Mode == CameraMode.Pedestrian;
                    SetBackgroundLogoVisible( _bBackgroundLogoVisible? 1:0);
                }
                // Position entry, jumping, copying and the recent-locations combo are enabled only
                // with a loaded model, and so stay disabled while Runtime is still null.
                Boolean bModelLoaded = Runtime != null && Runtime.IsModelLoaded;
                _tsBtnJumpPosition.Enabled = _tsBtnCopyLocation.Enabled = _textHeight.Enabled =
                    _textEasting.Enabled = _textNorthing.Enabled = _tsComboLastLocations.Enabled = bModelLoaded;
                if (bModelLoaded)
                {
                    _tslProject.Visible = false;
                    _tslDescription.Text = Runtime.Model.ModelDescription;
                    _tslModel.Text = Runtime.Model.ModelName;
                    if (_ctrlProgress != null)
                        _ctrlProgress.Visible = false;
                }
                else
                {
                    // With no model loaded, the strip shows company and product, plus a version
                    // text built as "v" + Version + " (Build " + Build + ")".
                    _tslProject.Visible = true;
                    _tslDescription.Text = Company;
                    _tslModel.Text = "v" + Version + " (Build " + Build + ")";
                    _tslProject.Text = Product;
                }
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached) Debugger.Break();
                log4net.LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            }
        }

        #region overridden members

        /// <summary>
        /// Logs the new parent's window handle, which WinForms creates on first access if needed,
        /// and asks the runtime to reset its device. Before LoadRuntime has run, nothing is reset.
        /// </summary>
        protected void OnControlParentChanged(Object sender, System.EventArgs e)
        {
            log4net.LogManager.GetLogger(GetType()).Info("OnControlParentChanged: " + (Parent != null ? Parent.Handle.ToString() : null));
            if (Runtime != null)
            {
                Runtime.ResetDevice();
            }
        }

        /// <summary>
        /// Checks the single-instance lock again when focus arrives and the control is either
        /// locked or idle, meaning no model is loaded and no cache operation is running. Example: a
        /// second instance starts locked; after the first one closes, the next focus finds
        /// IsSingleInstance true, clears _bLocked and refreshes the logo.
        /// </summary>
        protected void OnRenderTargetGotFocus(Object sender, System.EventArgs eventArgs)
        {
            if (!IsInitialized)
                return;

            try
            {
                if (_bLocked || (!Runtime.IsModelLoaded && !Runtime.IsCacheBusy))
                {
                    _bLocked = !AppLocker.IsSingleInstance();
                    SetBackgroundLogoVisible(_bBackgroundLogoVisible ? 1:0);
                }
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached) Debugger.Break();
                log4net.LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Raises the event only while the flag says browser scrolling is allowed, so repeated
        /// enters send no duplicate event; the leave handler does the reverse.
        /// </summary>
        private void OnRenderControlMouseEnter(Object sender, System.EventArgs eventArgs)
        {
            if (_bAllowBrowserScroll)
                FireAllowBrowserScrollEvent(false);
        }

        private void OnRenderControlMouseLeave(Object sender, System.EventArgs eventArgs)
        {
            if (!_bAllowBrowserScroll)
                FireAllowBrowserScrollEvent(true);
        }

        /// <summary>
        /// Finishes the setup that needs the control's layout: debug menu, property tool, progress
        /// overlay and first UI state. Runtime creation is put off to OnAfterOnLoadTimer so the
        /// Load event returns first. Failures are logged and passed to LastChanceExceptionHandler
        /// without being rethrown.
        /// </summary>
        protected override void OnLoad(System.EventArgs e)
        {
            try
            {
                base.OnLoad(e);

                // Both null and false stop here, after base.OnLoad has already run.
                if (!_bInitialized.HasValue || !_bInitialized.Value)
                {
                    return;
                }
                PerformLayout();
                // The debug menu appears only when a debugger is attached at load time.
                _menuDebug.Visible = Debugger.IsAttached;
                _toolProperty = new ObjectPropertyTool(this);
                // The property tool shows a hand cursor over objects carrying the thematic
                // parent-data function, does not highlight them, and opens its menu even when
                // nothing is under the mouse.
                _toolProperty.HandCursorForMouseOver.AddRange(new[] { SemanticFunction.Thematic_DataOfTheParentObject });
                _toolProperty.HighlightObjects = false;
                _toolProperty.OpenMenuIfNoMouseOver = true;
                _toolProperty.ObjectSelected += OnObjectSelected;
                _toolProperty.ObjectProperties += OnObjectProperties;
                // The progress control is a child of the render target, so it draws on top of the
                // 3D view. SetBlindMode and UpdateUi do nothing with it until this line has run.
                _ctrlProgress = new ProgressControl();
                _wndRender.RenderTarget.Controls.Add(_ctrlProgress);
                _timerDelayedRender.Enabled = false;
                // Records the location strip's visibility as it stands at load time.
                _bShowLocation = _stripLocation.Visible;
                UpdateUi();
                // react user experience: load ViewerSettings and load model after load event
                Timer timer = new Timer();
                // The timer is a local with no other reference; its tick handler unsubscribes and
                // disposes it, which makes it a one-shot 500 ms delay.
                timer.Tick += OnAfterOnLoadTimer;
                timer.Interval = 500;
                timer.Start();
            }
            catch (Exception ex)
            {
                log4net.LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                LastChanceExceptionHandler.ProcessException("Exception in WebViewerControl OnLoad", ex, false);
            }
        }

        /// <summary>
        /// Tears the timer down before calling LoadRuntime, so the handler runs once even if
        /// LoadRuntime takes longer than the interval or throws. Under a debugger it also opens the
        /// access test form, labelled "Locked" when no runtime was created.
        /// </summary>
        private void OnAfterOnLoadTimer(Object sender, System.EventArgs eventArgs)
        {
            Timer timer = (Timer)sender;
            timer.Tick -= OnAfterOnLoadTimer;
            timer.Stop();
            timer.Dispose();
            LoadRuntime();
            if (Debugger.IsAttached)
            {
                new WebViewerAccessTestForm(this, this, Runtime != null ? Runtime.ApplicationId : "Locked").Show(this);
            }
        }

        /// <summary>
        /// Clearing _listPressedKeys when focus is lost keeps keys released outside the control
        /// from staying pressed. The input timer is stopped unless the render window is in the
        /// middle of taking focus, and a delayed render is scheduled in either case.
        /// </summary>
        private void OnRenderControlFocusLost(Object sender, System.EventArgs e)
        {
            try
            {
                _listPressedKeys.Clear();
                if (_timerInput.Enabled && !_wndRender.Focussing)
                    _timerInput.Enabled = false;
                StartDelayedRenderTimer();
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached) Debugger.Break();
                log4net.LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            }
        }

        /// <summary>User defined changes in default ViewerSettings</summary>
        /// <remarks>Most settings are rewritten by webviewer! Due to no mechanism on webserver side 
        ///  there are some overwrites for defaults, that only can be done in usercontrol. 
        ///  There are comments indicating that the delegate is only used for default values!</remarks>
        /// <param name="settings">current viewer settings</param>
        private void delChangeDefaultSettings(ViewerSettings settings)
        {
            settings.ShowAddressInfo = false;// <<< Default for AddressInfo 
        }

        /// <summary>
        /// Creates and configures the runtime once: later calls do nothing while Runtime is
        /// non-null, and nothing happens in design mode. Errors raised before the runtime exists
        /// are swallowed after FireInitializationFailedBrowserEvent; once _runtime is set, the same
        /// event fires and the exception is rethrown. Example: GetInstance returns null, the throw
        /// is caught with _runtime still null, and the call returns normally.
        /// </summary>
        public virtual void LoadRuntime()
        
        {
            try
            {
                if (!Utils.Tools.IsDesignMode(this))
                {
                    if (Runtime == null)
                    {
                        // Settings come from the shared instance, created if needed, with
                        // delChangeDefaultSettings applied to its defaults.
                        ViewerSettings viewerSettings = ViewerSettings.GetInstance(true, delChangeDefaultSettings);
                        if (viewerSettings == null)
                        {
                            throw new RuntimeException("ViewerSettings is null");
                        }
                        // The antialiasing level is the only setting needed to construct the
                        // runtime; all the others are applied after creation.
                        int antialiasingLevel = viewerSettings.AntialiasingLevel;
                        _runtime = CreateRuntime(antialiasingLevel);
                        if (Runtime == null)
                        {
                            throw new RuntimeException("Runtime is null");
                        }
                        InputEnabled = true;

                        try
                        {
                            // The farplane memory saver is registered with MemoryModeManager
                            // before any model can load.
                            _SaveMemoryByDecreaseFarplane = new SaveMemoryByDecreaseFarplane(_runtime);
                            MemoryModeManager.RegisterMemoryUsageManager(_SaveMemoryByDecreaseFarplane);

                            // Idle-loop rendering and focus-on-hover are switched off for the
                            // embedded control.
                            Runtime.UseOnIdleRenderMode = false;
                            _wndRender.FocusOnMouseHover = false;

                            #region event registering

                            // Streaming and overlay loading share the same start and finish
                            // handlers.
                            Runtime.ModelLoading += OnModelLoading;
                            Runtime.ModelLoaded += OnModelLoaded;
                            Runtime.ModelClosed += OnModelClosed;
                            Runtime.ModelLoadingFailed += OnModelLoadingFailed;
                            Runtime.ErrorOccured += OnRuntimeErrorOccurred;
                            Runtime.CacheManager.OperationStarted += OnCacheOperationStarted;
                            Runtime.CacheManager.OperationFinished += OnCacheOperationFinished;
                            Runtime.Camera.CameraModified += OnCameraModified;
                            Runtime.PasswordRequest += OnPasswordRequest;
                            Runtime.StreamingStarted += OnLoadingStarted;
                            Runtime.StreamingFinished += OnLoadingFinished;
						    Runtime.OverlayLoadingStarted += OnLoadingStarted;
						    Runtime.OverlayLoadingFinished += OnLoadingFinished;
                        }
                        catch (Exception ex)
                        {
                            // Registration failures are wrapped in a RuntimeException and
                            // rethrown. Because _runtime is already set by then, the outer catch
                            // rethrows them to the caller.
                            log4net.LogManager.GetLogger(typeof (ScreenshotForm)).Error("Error during event registration: " + ex.Message, ex);
                            throw new RuntimeException("Error during event registration: " + ex.Message, ex);
                        }

                        #endregion

                        _bLoadingProgressActive = false;

                        #region applying settings to runtime

                        // Settings are applied in their own try block. A failure partway through
                        // leaves the earlier properties set and the rest at runtime defaults, and
                        // start-up continues.
                        try
                        {
                            // AlwaysOnTop is applied only when the control sits in a form.
                            if (ParentForm != null)
                                ParentForm.TopMost = viewerSettings.AlwaysOnTop;
                            _wndRender.AddressInfo.Visible = false;


                            Runtime.Camera.FieldOfView = viewerSettings.FieldOfView;
                            Runtime.Camera.Farplane = viewerSettings.Farplane;
                            Runtime.FillMode = viewerSettings.FillModeXna;
                            Runtime.Hud.ShowCompass = viewerSettings.ShowCompass;
                            Runtime.Hud.ShowLegend = viewerSettings.ShowLegend;
                            Runtime.Hud.CompassScaleFactor = viewerSettings.CompassScaleFactor;
                            Runtime.Hud.CompassScaleMode = viewerSettings.CompassScaleMode;
                            Runtime.Hud.CompassPriority = viewerSettings.CompassPriority;
                            Runtime.Hud.LegendScaleFactor = viewerSettings.LegendScaleFactor;
                            Runtime.Hud.LegendScaleMode = viewerSettings.LegendScaleMode;
                            Runtime.Hud.LegendFetched += OnRuntimeHudLegendFetched;
                            Runtime.CullMode = viewerSettings.CullModeXna;
                            Runtime.UntexturedSurfaceColor = ConverterXna.StringToXnaColor(viewerSettings.UntexturedSurfaceColor, "0 0 0");
                            Runtime.AlphaThreshold = viewerSettings.AlphaThreshold;
                            Runtime.MaxCollisionDistance = viewerSettings.MaxCollisionDistance;
                            Runtime.CameraLightEnabled = viewerSettings.CameraLightEnabled;
                            // Effects are matched by comparing ToString() with the configured
                            // name. With several matches the last one wins; with none, the current
                            // effect stays as it was.
                            foreach (Effect effect in Runtime.EffectManager.Effects)
                            {
                                if (effect.ToString().Equals(viewerSettings.Effect))
                                {
                                    Runtime.EffectManager.CurrentEffect = effect;
                                }
                            }
                            // Environments are matched by Name in the same way. The lines after
                            // this loop configure whatever environment is current, whether or not
                            // one matched.
                            foreach (MelnoNo.BasicRuntime.Environments.Environment environment in Runtime.EnvironmentManager.Environments)
                            {
                                if (environment.Name.Equals(viewerSettings.Environment))
                                {
                                    Runtime.EnvironmentManager.CurrentEnvironment = environment;
                                }
                            }
                            Runtime.EnvironmentManager.CurrentEnvironment.FogEnabled = viewerSettings.FogEnabled;
                            Runtime.EnvironmentManager.CurrentEnvironment.AmbientLightColor = ConverterXna.StringToXnaColor(viewerSettings.AmbientIntensity, "0 0 0");
                            Runtime.EnvironmentManager.CurrentEnvironment.CloudCover = viewerSettings.CloudCover;
                            Runtime.EnvironmentManager.CurrentEnvironment.RealTime = viewerSettings.SyncSunToSystemTime;
                            Runtime.EnvironmentManager.CurrentEnvironment.DirectionalLightEnabled = viewerSettings.SunEnabled;
                            // SunShininess is used for all three channels, which gives a grey
                            // specular color.
                            Runtime.EnvironmentManager.CurrentEnvironment.DirectionalLightSpecularColor = new Color(viewerSettings.SunShininess, viewerSettings.SunShininess, viewerSettings.SunShininess);
                            Runtime.EnvironmentManager.CurrentEnvironment.TimeOfDay = viewerSettings.TimeOfDay;
                            Runtime.Camera.CollisionDetection = viewerSettings.CollisionDetection;
                            Runtime.Camera.PedestrianHeight = viewerSettings.PedestrianHeight;
                            Runtime.Camera.Mode = viewerSettings.CameraMode;

                            // The auto-jump button mirrors the setting; the value is not passed to
                            // the runtime here.
                            _tsBtnAutoJump.Checked = viewerSettings.AutomaticallyJumpToLastLocation;
                        }
                        catch (Exception ex)
                        {
                            if (Debugger.IsAttached) Debugger.Break();
                            log4net.LogManager.GetLogger(typeof (ScreenshotForm)).Error("Apply ViewerSettings to Runtime failed", ex);
                        }
                        #endregion
                        // These are the keys accepted for camera input, 14 in all: the two
                        // modifier keys, page up and down, plus and minus, W, A, S, D and the four
                        // arrow keys.
                        _listValidKeys = new List<Keys>();
                        _listValidKeys.Add(Keys.ShiftKey);
                        _listValidKeys.Add(Keys.ControlKey);
                        _listValidKeys.Add(Keys.Prior);
                        _listValidKeys.Add(Keys.Add);
                        _listValidKeys.Add(Keys.Subtract);
                        _listValidKeys.Add(Keys.Next);
                        _listValidKeys.Add(Keys.A);
                        _listValidKeys.Add(Keys.D);
                        _listValidKeys.Add(Keys.W);
                        _listValidKeys.Add(Keys.S);
                        _listValidKeys.Add(Keys.Up);
                        _listValidKeys.Add(Keys.Down);
                        _listValidKeys.Add(Keys.Left);
                        _listValidKeys.Add(Keys.Right);
                        // The update client is initialized with product, version and build each
                        // time a runtime is created.
                        UpdateClient.Initialize(Product, Version, Build, this, false, RuntimeConstants.IsRunningInFirefox, false, false, false, null);
                        // When updates are disabled in the registry, the menu item is disabled and
                        // automatic updates are turned off; settings are saved only if the flag
                        // was on.
                        if (RegistryHelper.IsUpdateDisabled())
                        {
                            _itemUpdates.Enabled = false;
                            if (UpdateClient.Settings.AutomaticUpdate)
                            {
                                UpdateClient.Settings.AutomaticUpdate = false;
                                UpdateClient.Settings.Save();
                            }
                        }

                        // Cache recovery runs only for the instance that holds the lock. A failed
                        // recovery is logged and start-up continues.
                        if (!_bLocked)
                        {
                            // Recover
                            try { Runtime.CacheManager.RecoverIfNecessary(); }
                            catch (Exception ex)
                            {
                                if (Debugger.IsAttached) Debugger.Break();
                                log4net.LogManager.GetLogger(GetType()).Error("Error in Cache recovery", ex);
                            }
                        }

                        // Render Target
                        try
                        {
                            // The Contains check keeps the render target from being added to the
                            // content panel twice.
                            if (!_tscMainContainer.ContentPanel.Controls.Contains(_wndRender.RenderTarget))
                                _tscMainContainer.ContentPanel.Controls.Add(_wndRender.RenderTarget);
                        }
                        catch (Exception ex)
                        {
                            if (Debugger.IsAttached) Debugger.Break();
                            log4net.LogManager.GetLogger(GetType()).Error("Error in _tscMainContainer.ContentPanel", ex);
                        }
                        // The initialization event fires before any queued load is replayed, so
                        // the page hears of completion first.
                        FireInitializationCompleteBrowserEvent();
                        // A load requested before the runtime existed is replayed here. The stored
                        // arguments are cleared only when LoadModel returns true, so a failed
                        // attempt keeps them.
                        if (_strPreInitLoadRequest != null)
                        {
                            if (LoadModel(_strPreInitLoadRequest, _locStart, _locStartLookAtTarget, _strJumptoId, _strHighlightId))
                            {
                                _strPreInitLoadRequest = null;
                                _locStart = null;
                                _locStartLookAtTarget = null;
                                _strHighlightId = null;
                                _strJumptoId = null;
                            }
                        }
                        // UpdateUi runs last so the toolbar reflects the applied settings and any
                        // model just loaded.
                        UpdateUi();
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged at Info level before the failure event is fired.
                log4net.LogManager.GetLogger(GetType()).Info("InitializationFailedEvent", ex);
                FireInitializationFailedBrowserEvent();
                if (_runtime != null)
                    throw;
            }
        }

        #endregion

        #region render target

        #endregion

        #region blind mode

        /// <summary>
        /// Shows or hides the progress overlay with a message. Before OnLoad has created the
        /// overlay, the call has no effect.
        /// </summary>
        internal void SetBlindMode(Boolean bActive, String strText)
        {
            if (_ctrlProgress != null)
            {
                _ctrlProgress.Text = strText;
                _ctrlProgress.Visible = bActive;
                Invalidate();
            }
        }

        #endregion

        #region progress

        /// <summary>
        /// Drops the reference to the released progress controller.
        /// </summary>
        private void OnProgressControllerReleased(Object sender, System.EventArgs e)
        {
            _progressController = null;
        }
        #endregion

        #region combobox handling

        /// <summary>
        /// Jumps to the chosen recent location while a model is loaded; a non-null Tag on the combo
        /// suppresses the jump. A selected item that is not a StartLocation reaches
        /// JumpToStartLocation as null.
        /// </summary>
        private void OnSelectedStartLocationIndexChanged(Object sender, System.EventArgs e)
        {
            if (!IsInitialized)
                return;
            try
            {
                if (_tsComboLastLocations.Tag == null)
                {
                    if (Runtime.IsModelLoaded)
                    {
                        StartLocation startLocation = _tsComboLastLocations.SelectedItem as StartLocation;
                        JumpToStartLocation(startLocation);
                    }
                }
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached) Debugger.Break();
                log4net.LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            }
        }
        #endregion

        #region event handling

        /// <summary>
        /// Opens the help document through the shell. Failures are logged and also shown in an
        /// error dialog, unlike most handlers here, which only log.
        /// </summary>
        private void OnHelpItemClick(Object sender, System.EventArgs e)
        {
            if (!IsInitialized)
                return;
            try
            {
                System.Diagnostics.Process.Start("http://www.viewer-docs.example/Downloads/WebViewer/WebViewer.pdf");
            }
            catch (Exception ex)
            {
                log4net.LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// A camera reset applies only with a model loaded, and is followed by a delayed render
        /// that shows the new view.
        /// </summary>
        private void OnResetCameraItemClick(Object sender, System.EventArgs e)
        {
            if (!IsInitialized)
                return;
            try
            {
                if (Runtime.IsModelLoaded)
                {
                    Runtime.Camera.Reset();
                    StartDelayedRenderTimer();
                }
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached) Debugger.Break();
                log4net.LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// This and several other menu handlers only forward a fixed numeric code to Open and do no
        /// IsInitialized check of their own.
        /// </summary>
        protected void OnOpenItemClick(Object sender, System.EventArgs e)
        {
            Open(1000010);
        }

        /// <summary>
        /// Screenshot and Close need a loaded model; Close is also disabled while model information
        /// is being gathered.
        /// </summary>
        private void OnFileMenuOpening(Object sender, System.EventArgs e)
        {
            if (!IsInitialized)
                return;
            _itemScreenshot.Enabled = Runtime.IsModelLoaded;
            _itemClose.Enabled = Runtime.IsModelLoaded && !_bGettingModelInformation;
        }

        /// <summary>
        /// Layer selection is unchecked every time the menu opens.
        /// </summary>
        private void OnModelMenuOpening(Object sender, System.EventArgs e)
        {
            if (!IsInitialized)
                return;
            _itemModelInfo.Enabled = Runtime.IsModelLoaded;
            _itemLayerSelection.Checked = false;
        }

        private void OnAboutItemClick(Object sender, System.EventArgs e)
        {
            Open(1000090);
        }

        /// <summary>
        /// Unlike the debug path in OnAfterOnLoadTimer, nothing opens here when no runtime exists.
        /// </summary>
        private void OnDebugWindowClick(Object sender, System.EventArgs e)
        {
            if (Runtime != null)
            {
                new WebViewerAccessTestForm(this, this, Runtime.ApplicationId).Show(this);
            }
        }

        /// <summary>
        /// Closes through CloseModel directly, with no initialization check here.
        /// </summary>
        private void OnCloseItemClick(Object sender, System.EventArgs e)
        {
            CloseModel();
        }

        private void OnScreenshotItemClick(Object sender, System.EventArgs e)
        {
            Open(1000080);
        }

        /// <summary>
        /// Menu items and toolbar buttons share this handler, and the sender decides the camera
        /// mode.
        /// </summary>
        private void OnCameraModeClick(Object sender, System.EventArgs e)
        {
            if (!IsInitialized)
                return;
            try
            {
                // -99 marks a sender that matches none of the six controls; SetInteger is then
                // skipped, but UpdateUi still runs. Example: a click on _tsBtnOrtho passes the
                // Orthogonal value to SetInteger under key 1010.
                Int32 nValue = -99;
                if (sender.Equals(_itemPlanePerspective) || sender.Equals(_tsBtnPlane))
                    nValue = Convert.ToInt32(CameraMode.Plane);
                else if (sender.Equals(_itemPedPerspective) || sender.Equals(_tsBtnPedestrian))
                    nValue = Convert.ToInt32(CameraMode.Pedestrian);
                else if (sender.Equals(_itemOrtho) || sender.Equals(_tsBtnOrtho))
                    nValue = Convert.ToInt32(CameraMode.Orthogonal);

                if (nValue != -99)
                    SetInteger(1010, nValue);
                UpdateUi();
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached) Debugger.Break();
                log4net.LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            }
        }

        private void OnCameraControlsItemClick(Object sender, System.EventArgs e)
        {
            Open(1000060);
        }

        private void OnCollisionItemClick(Object sender, System.EventArgs e)
        {
            Open(1000110);
        }

        /// <summary>
        /// Refreshes the display menu checks from the HUD and from the settings instance each time
        /// the menu opens.
        /// </summary>
        private void OnDisplayMenuOpening(Object sender, System.EventArgs e)
        {
            if (!IsInitialized)
                return;
            try
            {
                _itemShowCompass.Checked = Runtime.Hud.ShowCompass;
                _itemShowLegend.Checked = Runtime.Hud.ShowLegend;
                // since ViewerSettings is instance that could be rewritten empty instance (e.g. ProxyClient)
                _itemShowAddressInfo.Checked = ViewerSettings.GetInstance(false, null).ShowAddressInfo;
                if (ParentForm != null)
                {
                    _itemAlwaysOnTop.Enabled = true;
                    _itemAlwaysOnTop.Checked = ParentForm.TopMost;
                }
                else
                {
                    _itemAlwaysOnTop.Enabled = _itemAlwaysOnTop.Checked = false;
                }
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached) Debugger.Break();
                log4net.LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// These checks mirror FillMode, so at most one of them is set.
        /// </summary>
        private void OnPresentationModeOpening(Object sender, System.EventArgs e)
        {
            if (!IsInitialized)
                return;
            try
            {
                _itemWireframe.Checked = Runtime.FillMode == FillMode.WireFrame;
                _itemSolid.Checked = Runtime.FillMode == FillMode.Solid;
                _itemVertices.Checked = Runtime.FillMode == FillMode.Point;
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached) Debugger.Break();
                log4net.LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Culling clockwise faces shows as front faces, culling counter-clockwise faces as back
        /// faces, and no culling as both.
        /// </summary>
        private void OnFaceOrientationMenuOpening(Object sender, System.EventArgs e)
        {
            if (!IsInitialized)
                return;
            try
            {
                _itemShowFrontFaces.Checked = Runtime.CullMode == CullMode.CullClockwiseFace;
                _itemShowBackFaces.Checked = Runtime.CullMode == CullMode.CullCounterClockwiseFace;
                _itemShowFrontAndBackFaces.Checked = Runtime.CullMode == CullMode.None;
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached) Debugger.Break();
                log4net.LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// The checks mirror the camera mode and the collision flag at the moment the menu opens.
        /// </summary>
        private void OnCameraMenuOpening(Object sender, System.EventArgs e)
        {
            if (!IsInitialized)
                return;
            try
            {
                _itemPlanePerspective.Checked = Runtime.Camera.Mode == CameraMode.Plane;
                _itemPedPerspective.Checked = Runtime.Camera.Mode == CameraMode.Pedestrian;
                _itemOrtho.Checked = Runtime.Camera.Mode == CameraMode.Orthogonal;
                _itemCollision.Checked = Runtime.Camera.CollisionDetection;
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached) Debugger.Break();
                log4net.LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            }
        }

        private void OnFeedbackItemClick(Object sender, System.EventArgs e)
        {
            Open(1000020);
        }

        private void OnDirectoryBrowserItemClick(Object sender, System.EventArgs e)
        {
            Open(1000070);
        }

        /// <summary>
        /// The update form is shown through ShowDialogForm only after initialization.
        /// </summary>
        private void OnUpdateItemClick(Object sender, System.EventArgs e)
        {
            if (!IsInitialized)
                return;
            ShowDialogForm(new UpdateForm(false, Product, RuntimeConstants.IsInBrowserMode, false, false));
        }

        /// <summary>
        /// Each tools menu and submenu routes its opening through UpdateDropDownItemState.
        /// </summary>
        private void OnToolsMenuOpening(Object sender, System.EventArgs e)
        {
            UpdateDropDownItemState(_menuTools.DropDownItems);
        }

        private void OnAnalysisToolsMenuOpening(Object sender, System.EventArgs e)
        {
            UpdateDropDownItemState(_itemAnalysisTools.DropDownItems);
        }

        private void OnVisualizationToolsMenuOpening(Object sender, System.EventArgs e)
        {
            UpdateDropDownItemState(_itemVisualizationTools.DropDownItems);
        }

        private void OnPresentationToolsMenuOpening(Object sender, System.EventArgs e)
        {
            UpdateDropDownItemState(_itemPresentationTools.DropDownItems);
        }

        private void OnSearchToolsMenuOpening(Object sender, System.EventArgs e)
        {
            UpdateDropDownItemState(_itemSearchTools.DropDownItems);
        }

        /// <summary>
        /// Once initialized, hides all four tool category submenus on every call; failures are
        /// logged.
        /// </summary>
        private void UpdateDropDownItemState(ToolStripItemCollection items)
        {
            if (!IsInitialized)
                return;
            try
            {
                _itemAnalysisTools.Visible = false;
                _itemPresentationTools.Visible = false;
                _itemSearchTools.Visible = false;
                _itemVisualizationTools.Visible = false;
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached) Debugger.Break();
                log4net.LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            }
        }
        #endregion
        #endregion
    }
}
