/*
 * Connects a loaded city model's point-cloud and panorama services to the controls of this tool
 * window: visibility, transparency, gamma, visible point distance and a shared height offset. On
 * model load it activates the point-cloud service and builds a PanoramaPictureController that gets
 * this form as its source of buttons and sliders. It then pushes the stored settings into both
 * services, registers permanent mouse and keyboard listeners and subscribes to service events;
 * closing the model undoes these steps. Visibility and alpha changes are broadcast by key through
 * the viewer's ToolInteropEvents, and the same keys are subscribed so changes made in other
 * windows are mirrored here. While the form writes control values itself, _bInitializing and
 * _bFireModelVisibilityOnCheckedChange stop the handlers from acting or re-broadcasting.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Panorama;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.WebViewer.UI.Tools;
using CityViewer.XML.Tools;
using MelnoNo.DesktopViewer.UI.General;
using Shared.Classes;
using Shared.UI.Forms;
using log4net;

namespace MelnoNo.DesktopViewer.UI.Tools.Panorama
{
    internal partial class PointCloudPanoramaForm : TemplateToolWindow, IPanoramaButtonProvider, IToolMouseListener, IToolKeyboardListener
    {
        #region Fields

        /// <summary>
        /// Status-strip label whose lock or unlock image and tooltip show whether a panorama
        /// service was found for the model; _tslPointcloud does the same for the point-cloud
        /// service.
        /// </summary>
        private readonly ToolStripLabel _tslPanorama;
        private readonly ToolStripLabel _tslPointcloud;
        /// <summary>
        /// Settings object shared with the options dialogs; created in the constructor, replaced
        /// through the Settings setter, and read back from the sliders by the Settings getter.
        /// </summary>
        private PointcloudPanoramaSettings _settings;
        /// <summary>
        /// True only during the later part of InitializeUi; while it is set, the scroll, checkbox
        /// and index-box handlers return at once, so values copied from the runtime are not written
        /// back to it.
        /// </summary>
        private bool _bInitializing;

        /// <summary>
        /// Remembers whether this form is registered as a permanent mouse listener, so
        /// OnModelLoaded registers it only once and ResetUi unregisters it only when needed; the
        /// unregistered callbacks clear it as well.
        /// </summary>
        private bool _bToolListenerRegisteredMouse;
        private bool _bToolListenerRegisteredKeyboard;

        /// <summary>
        /// Created anew on each model load and set back to null on model close; most handlers below
        /// dereference it without a null check, so they rely on a model being loaded.
        /// </summary>
        private PanoramaPictureController _picController;
        private PointcloudService _svcPointcloud;

        /// <summary>
        /// Stays true except while ModelVisibilityChanged mirrors a change from another window;
        /// while it is false, the handlers neither write to the model nor raise interop events
        /// again, which keeps two windows from echoing each other.
        /// </summary>
        private bool _bFireModelVisibilityOnCheckedChange;

        /// <summary>
        /// Never added to the form; InitializeUi creates it and fills it with the camera field of
        /// view in degrees (1 to 120), and TrackZoom hands it to the panorama controller.
        /// </summary>
        public TrackBar _trackZoom;

        #endregion

        #region Properties
        /// <summary>
        /// Returns the settings, first copying four values from the controls when the window handle
        /// exists; alpha sliders are inverted, so panorama alpha slider 250 on 0..1000 yields 1 -
        /// 250/1000 = 0.75.
        /// </summary>
        protected internal override ToolSettings Settings
        {
            get
            {
                if (IsHandleCreated)
                {
                    _settings.GlobalHeightOffset = (float)_nudGlobalOffset.Value;
                    _settings.PanoramaAlpha = 1f - (float)(_trackPanoramaAlpha.Value - _trackPanoramaAlpha.Minimum) / _trackPanoramaAlpha.Maximum;
                    // Gamma slider runs from 1 to 100; value 51 gives (51 - 1) / 100 = 0.5, and
                    // InitializeUi maps 0.5 back to (int)(0.5 * 100) + 1 = 51.
                    _settings.PanoramaGamma = (float)(_trackGamma.Value - _trackGamma.Minimum) / _trackGamma.Maximum;
                    _settings.PointcloudAlpha = 1f - (float)(_trackPointcloudAlpha.Value - _trackPointcloudAlpha.Minimum) / _trackPointcloudAlpha.Maximum;
                }
                return _settings;
            }
            set
            {
                // An object of any other type than PointcloudPanoramaSettings leaves _settings
                // null after this cast.
                _settings = value as PointcloudPanoramaSettings;
                SetCheckDirtyingSettings(_settings);
            }
        }

        #endregion

        #region Contructor

        /// <summary>
        /// Hooks ModelVisibilityChanged to seven interop keys with Delegate.Combine, so handlers
        /// already stored under a key stay attached and this one is added after them.
        /// </summary>
        public PointCloudPanoramaForm(CityViewerControl ctrlViewer)
            : base(ctrlViewer, ToolCategory.Visualization)
        {
            InitializeComponent();

            // listen for model show/hide events triggered by other dialogs
            _ctrlViewer.ToolInteropEvents["Model.RenderTerrain"] = (Shared.Classes.KeyEventHandler<string, object>.Handler)System.Delegate.Combine(_ctrlViewer.ToolInteropEvents["Model.RenderTerrain"], new Shared.Classes.KeyEventHandler<string, object>.Handler(ModelVisibilityChanged));
            _ctrlViewer.ToolInteropEvents["Model.RenderHouses"] = (Shared.Classes.KeyEventHandler<string, object>.Handler)System.Delegate.Combine(_ctrlViewer.ToolInteropEvents["Model.RenderHouses"], new Shared.Classes.KeyEventHandler<string, object>.Handler(ModelVisibilityChanged));
            _ctrlViewer.ToolInteropEvents["PointcloudService.RenderPointCloud"] = (Shared.Classes.KeyEventHandler<string, object>.Handler)System.Delegate.Combine(_ctrlViewer.ToolInteropEvents["PointcloudService.RenderPointCloud"], new Shared.Classes.KeyEventHandler<string, object>.Handler(ModelVisibilityChanged));
            _ctrlViewer.ToolInteropEvents["PanoramaService.RenderPlaceMarks"] = (Shared.Classes.KeyEventHandler<string, object>.Handler)System.Delegate.Combine(_ctrlViewer.ToolInteropEvents["PanoramaService.RenderPlaceMarks"], new Shared.Classes.KeyEventHandler<string, object>.Handler(ModelVisibilityChanged));
            _ctrlViewer.ToolInteropEvents["Runtime.Alpha"] = (Shared.Classes.KeyEventHandler<string, object>.Handler)System.Delegate.Combine(_ctrlViewer.ToolInteropEvents["Runtime.Alpha"], new Shared.Classes.KeyEventHandler<string, object>.Handler(ModelVisibilityChanged));
            _ctrlViewer.ToolInteropEvents["Runtime.AlphaTerrain"] = (Shared.Classes.KeyEventHandler<string, object>.Handler)System.Delegate.Combine(_ctrlViewer.ToolInteropEvents["Runtime.AlphaTerrain"], new Shared.Classes.KeyEventHandler<string, object>.Handler(ModelVisibilityChanged));
            _ctrlViewer.ToolInteropEvents["Runtime.AlphaBlendingEnabled"] = (Shared.Classes.KeyEventHandler<string, object>.Handler)System.Delegate.Combine(_ctrlViewer.ToolInteropEvents["Runtime.AlphaBlendingEnabled"], new Shared.Classes.KeyEventHandler<string, object>.Handler(ModelVisibilityChanged));

            // Default settings until the Settings setter supplies stored ones; the type's full
            // name is handed to the settings constructor.
            _settings = new PointcloudPanoramaSettings(GetType().FullName);
            _bFireModelVisibilityOnCheckedChange = true;            

            // add new tool strip feature labels
            _tslPanorama = new ToolStripLabel(Properties.Resources.strLabelPanorama, Properties.Resources.imgLock16);
            // Both labels start locked; InitializeUi swaps in the unlocked image once the matching
            // service exists.
            _tslPointcloud = new ToolStripLabel(Properties.Resources.strLabelPointcloud, Properties.Resources.imgLock16);
            // Inserting at 0 and then 1 puts the point-cloud label first and the panorama label
            // second, ahead of the strip's existing items.
            _stripStatus.Items.Insert(0, _tslPointcloud);
            _stripStatus.Items.Insert(1, _tslPanorama);

            // The offset control has two decimal places and, from the designer, a range of -10000
            // to 10000, so each arrow step moves it by 0.1.
            _nudGlobalOffset.Increment = 0.1M;
        }
        #endregion

        #region Templatemethods
        
        /// <summary>
        /// Copies the settings into the controls, then reads model, camera and service state into
        /// the rest; the inner try lets _bInitializing be cleared even when reading the runtime
        /// throws.
        /// </summary>
        protected override void InitializeUi()
        {
            base.InitializeUi();

            try
            {
                Enabled = true;

                // The checkbox, the panorama options panel and its button all take the single
                // ShowPanorama value.
                _checkRenderPanorama.Checked = _pnlPanoramaOptions.Enabled = _btnPanoramaOptions.Enabled = _settings.ShowPanorama;

                // Inverse of the Settings getter mapping: stored alpha 0.75 gives (1 - 0.75) *
                // (1000 - 0) + 0 = 250.
                _trackPanoramaAlpha.SetValueSafe((int)((1f - _settings.PanoramaAlpha) * (_trackPanoramaAlpha.Maximum - _trackPanoramaAlpha.Minimum) + _trackPanoramaAlpha.Minimum));
                _trackGamma.SetValueSafe((int)(_settings.PanoramaGamma * _trackGamma.Maximum) + _trackGamma.Minimum);

                _checkRenderPointCloud.Checked = _pnlCloudOptions.Enabled = _btnPointcloudOptions.Enabled = _settings.ShowPointcloud;

                _trackPointcloudAlpha.SetValueSafe((int)((1f - _settings.PointcloudAlpha) * (_trackPointcloudAlpha.Maximum - _trackPointcloudAlpha.Minimum) + _trackPointcloudAlpha.Minimum));
                // Clamps the stored distance into the slider range, e.g. a stored 800 with maximum
                // 500 becomes 500; the next line writes the clamped value back so the settings
                // match what the slider shows.
                _trackDistance.SetValueSafe((int)Math.Min(Math.Max(_trackDistance.Minimum, _settings.PointcloudDistance), _trackDistance.Maximum));

                _settings.PointcloudDistance = (float)_trackDistance.Value;

                _nudGlobalOffset.SetValueSafe((decimal)_settings.GlobalHeightOffset);

                _bInitializing = true;

				Enabled = true;

				try
				{
				    // Without a loaded model the whole model group is disabled; with one, the
				    // terrain checkbox is usable only when Model.IsCcf3 is true.
				    _grpModel.Enabled = _ctrlViewer.Runtime.IsModelLoaded;
				    if (_ctrlViewer.Runtime.IsModelLoaded)
				    {
                        _checkRenderTerrain.Enabled = _ctrlViewer.Runtime.Model.IsCcf3;
				    }

				    _labelName.Text = "";

                    _checkRenderBuildings.Checked = _ctrlViewer.Runtime.IsModelLoaded ? _ctrlViewer.Runtime.Model.RenderHouses : false;
                    _checkRenderTerrain.Checked = _ctrlViewer.Runtime.IsModelLoaded ? _ctrlViewer.Runtime.Model.RenderTerrain : false;
                    // With blending on, runtime alpha 0.25 gives 1000 - 250 = 750; with blending
                    // off the slider sits at its minimum, which the scroll handler reads as alpha
                    // 1.
                    _trackModelAlpha.SetValueSafe(_ctrlViewer.Runtime.AlphaBlendingEnabled ? _trackModelAlpha.Maximum - (int)(_ctrlViewer.Runtime.Alpha * _trackModelAlpha.Maximum) : _trackModelAlpha.Minimum);

					_trackZoom = new TrackBar
					{
						Minimum = 1,
						Maximum = 120
					};
				    // Converts the field of view from radians to degrees and clamps it to 1..120;
				    // 0.785 rad is about 44.98 degrees and truncates to 44.
				    _trackZoom.SetValueSafe(Math.Max(Math.Min((int)(_ctrlViewer.Runtime.Camera.FieldOfView * 180.0f/3.14159265358979323846), _trackZoom.Maximum), _trackZoom.Minimum));

                    // Visible point distance may not go past the far plane nor past 500;
                    // OnCameraFrustumModified keeps this limit current afterwards.
                    _trackDistance.Maximum = (int)(Math.Min(500, _ctrlViewer.Runtime.Camera.Farplane));

                    // The index box and the panorama sliders are switched on only when both
                    // services are present, and the sliders only while the camera is inside a
                    // panorama picture.
                    if (_svcPointcloud != null && _picController != null && _picController.PanoramaService != null)
                    {
                        _textPanoramaIndex.Enabled = true;
                        _trackPanoramaAlpha.Enabled = _trackGamma.Enabled = _picController.PanoramaService.InnerPanoramaView;
                    }
                    _trackPointcloudAlpha.Enabled = _trackDistance.Enabled = _checkRenderPointCloud.Checked;

                    // enable features gui
                    _grpPanorama.Enabled = (_picController != null && _picController.PanoramaService != null && _picController.PanoramaService.ArePanoramaPicturesLoaded);
                    _grpPointcloud.Enabled = (_svcPointcloud != null && _svcPointcloud.IsPointcloudLoaded);

                    // Lets the distance slider's maximum follow far-plane changes through
                    // OnCameraFrustumModified.
                    _ctrlViewer.Runtime.Camera.FrustumModified += OnCameraFrustumModified;

                    // Shows the unlocked image and text for each feature whose service was found
                    // on model load.
                    _tslPointcloud.Image = _svcPointcloud != null ? Properties.Resources.imgLockOpen16 : Properties.Resources.imgLock16;
                    _tslPointcloud.ToolTipText = _svcPointcloud != null ? Properties.Resources.strFeatureUnlocked : Properties.Resources.strFeatureLocked;
                    _tslPanorama.Image = _picController != null && _picController.PanoramaService != null ? Properties.Resources.imgLockOpen16 : Properties.Resources.imgLock16;
                    _tslPanorama.ToolTipText = _picController != null && _picController.PanoramaService != null ? Properties.Resources.strFeatureUnlocked : Properties.Resources.strFeatureLocked;
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                    TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
                }

				_bInitializing = false;
			}
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Obtains the services for the new model, registers the listeners if at least one service
        /// exists, copies the settings into each service, announces the new state through interop
        /// events and subscribes to service events; the finally block still runs the base handler
        /// when setup throws.
        /// </summary>
        protected override void OnModelLoaded(object sender, EventArgs<CityModel> e)
        {
            try
            {
                // get services
                _svcPointcloud = e.Value.ServiceManager.TryActivateService<PointcloudService>();

                // activate panorama Service
                _picController = new PanoramaPictureController(_ctrlViewer, this);
                _picController.OnModelLoaded(e, false /* No zoomall */);

                // activate controller events
                if (_svcPointcloud != null || _picController.PanoramaService != null)
                {
                    // setup keyboard and mouse listeners
                    if (!_bToolListenerRegisteredMouse)
                    {
                        // Registering the same object as mouse and keyboard listener is done as
                        // two separate calls, each guarded by its own flag.
                        _ctrlViewer.RegisterPermanentToolListener((IToolMouseListener)this);
                        _bToolListenerRegisteredMouse = true;
                    }
                    if (!_bToolListenerRegisteredKeyboard)
                    {
                        _ctrlViewer.RegisterPermanentToolListener((IToolKeyboardListener)this);
                        _bToolListenerRegisteredKeyboard = true;
                    }
                }

                if (_picController.PanoramaService != null)
                {
                    _picController.PanoramaService.RenderPlaceMarks = _settings.ShowPanorama;
                    _picController.PanoramaService.RenderActivated = _settings.ShowActivated;
                    _picController.PanoramaService.PanoramaAlpha = _settings.PanoramaAlpha;
                    _picController.PanoramaService.PlacemarkOffset = _settings.PanoramaHeightOffset;
                    _picController.PanoramaService.HeightOffset = _settings.GlobalHeightOffset;
                    _picController.PanoramaService.SetPlacemarkStyle(_settings.UsePanoramCircles, _settings.PanoramaPlacemarkRadius);
                    _picController.PanoramaService.RenderInBackground = _settings.RenderInBackground;
                    // PanoramaStep is static, so this jump step applies to every
                    // PanoramaPictureController.
                    PanoramaPictureController.PanoramaStep = _settings.PanoramaJumpStep;

                    // Raised with this form as sender, so its own ModelVisibilityChanged ignores
                    // it while other windows update their checkboxes.
                    _ctrlViewer.ToolInteropEvents.TryInvoke("PanoramaService.RenderPlaceMarks", this);

                    _picController.PanoramaService.PanoramaReady += PanoramaServiceOnPanoramaReady;
                    _picController.PanoramaService.PanoramaFailed += PanoramaServiceOnPanoramaFailed;
                    _picController.PanoramaService.PanoramaModeChanged += PanoramaServiceOnPanoramaModeChanged;
                }

                if (_svcPointcloud != null)
                {
                    _svcPointcloud.RenderPointCloud = _settings.ShowPointcloud;
                    _svcPointcloud.PointCloudPointSize = _settings.Pointsize;
                    _svcPointcloud.PointCloudVisibleRadius = _settings.PointcloudDistance;
                    _svcPointcloud.AlphaPointCloud = _settings.PointcloudAlpha;
                    _svcPointcloud.HeightOffset = _settings.GlobalHeightOffset;
                    _svcPointcloud.DistanceThinning = _settings.PointDistanceThinning;
                    _svcPointcloud.MovementThinning = _settings.PointMovementThinning;
                    _svcPointcloud.ThinningFactor = _settings.ThinningFactor;
                    _svcPointcloud.ColorRepetition = _settings.ColorRepetition;
                    _svcPointcloud.PointcloudRenderMode = (MelnoNo.BasicRuntime.PointCloud.PointcloudRenderMode)_settings.PointcloudRenderMode;

                    _ctrlViewer.ToolInteropEvents.TryInvoke("PointcloudService.RenderPointCloud", this);

                    // Ready events later enable or disable the group; OnModelClosed removes
                    // exactly these subscriptions.
                    _svcPointcloud.PointcloudReady += PointcloudOnPointCloudReady;
                }
            }
            catch (Exception ex)
            {
                // Breaks into an attached debugger before logging and showing the error.
                if (System.Diagnostics.Debugger.IsAttached)
                    System.Diagnostics.Debugger.Break();
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
            }
            finally 
            {
                base.OnModelLoaded(sender, e);
            }
        }
        
        /// <summary>
        /// Re-queues itself on the UI thread when called from another thread, then runs the base
        /// handler before unhooking the service events and dropping both service references.
        /// </summary>
        protected override void OnModelClosed(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler(OnModelClosed), sender, e);
                return;
            }

            base.OnModelClosed(sender, e);

            try
            {
                if (_svcPointcloud != null)
                {
                    _svcPointcloud.PointcloudReady -= PointcloudOnPointCloudReady;
                }

                if (_picController != null)
                {
                    if (_picController.PanoramaService != null)
                    {
                        _picController.PanoramaService.PanoramaReady -= PanoramaServiceOnPanoramaReady;
                        _picController.PanoramaService.PanoramaFailed -= PanoramaServiceOnPanoramaFailed;
                        _picController.PanoramaService.PanoramaModeChanged -= PanoramaServiceOnPanoramaModeChanged;
                    }
                    _picController.OnModelClosed();
                }
                // Cleared so that later handlers see no controller; if an earlier step throws,
                // these two assignments are skipped and the old references stay.
                _picController = null;
                _svcPointcloud = null;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
            }
        }


        /// <summary>
        /// Returns the status labels to locked, clears the panorama index and name, unregisters the
        /// permanent listeners and disables all three groups; base.ResetUi runs even when one of
        /// these steps throws.
        /// </summary>
        protected override void ResetUi()
        {
            try
            {
                _tslPointcloud.Image = _tslPanorama.Image = Properties.Resources.imgLock16;
                _tslPointcloud.ToolTipText = _tslPanorama.ToolTipText = null;

                _textPanoramaIndex.Text = _labelName.Text = "";
                _labelPanoramaIndex.Text = "-";

                if (_bToolListenerRegisteredMouse)
                {
                    _ctrlViewer.UnregisterPermanentToolListener((IToolMouseListener)this);
                    _bToolListenerRegisteredMouse = false;
                }
                if (_bToolListenerRegisteredKeyboard)
                {
                    _ctrlViewer.UnregisterPermanentToolListener((IToolKeyboardListener)this);
                    _bToolListenerRegisteredKeyboard = false;
                }

                _grpModel.Enabled = _grpPanorama.Enabled = _grpPointcloud.Enabled = false;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
            }
            finally
            {
                base.ResetUi();
            }
        }

        #endregion

        #region Event (Un)Wiring

        /// <summary>
        /// Enables the point-cloud group when the event reports true and disables it on false; the
        /// BeginInvoke re-entry is taken only when called off the UI thread with a state that
        /// differs from the group's current one.
        /// </summary>
        void PointcloudOnPointCloudReady(object sender, EventArgs<bool> eventArgs)
        {
            if (InvokeRequired && _grpPointcloud.Enabled != eventArgs.Value)
            {
                BeginInvoke(new MethodInvoker(() => 
                    PointcloudOnPointCloudReady(sender, eventArgs)));
                return;
            }
            
            _grpPointcloud.Enabled = eventArgs.Value;
        }

        /// <summary>
        /// Records the active panorama index and the controller's original field of view so
        /// PanoramaServiceOnPanoramaReady can return to them later.
        /// </summary>
        void PanoramaServiceOnPanoramaModeChanged(object sender, System.EventArgs eventArgs)
        {
            if (_picController != null && _picController.PanoramaService != null)
            {
                _settings.LastPanoramaIndex = _picController.PanoramaService.CurrentActivatedIndex;
                _settings.LastPanoramaZoom = _picController._fOriginalFov;
            }
        }

        /// <summary>
        /// When pictures are ready and the project is not the default one, reopens the last active
        /// panorama; the group is then enabled or disabled from the event value.
        /// </summary>
        void PanoramaServiceOnPanoramaReady(object sender, EventArgs<bool> eventArgs)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<EventArgs<bool>>(PanoramaServiceOnPanoramaReady), sender, eventArgs);
                return;
            }

            // restore last panorama?
            if (!Project.IsDefault && _settings.LastPanoramaIndex != -1 && _picController != null && _picController.PanoramaService != null)
            {
                // A stored zoom of 0 counts as none, so the controller's current field of view is
                // stored instead.
                if (_settings.LastPanoramaZoom != 0)
                {
                    _picController._fOriginalFov = _settings.LastPanoramaZoom;
                }
                else
                {
                    _settings.LastPanoramaZoom = _picController._fOriginalFov;
                }
                _picController._bZoomedInPanoMode = true;
                var pp = _picController.PanoramaService.Activate(_settings.LastPanoramaIndex);
                // Flies into the picture only when Activate returned one whose position equals the
                // camera's current position.
                if (pp != null && pp.Position == _ctrlViewer.Runtime.Camera.Position)
                {
                    _picController.FlyToPanoramaPosAndEnterPicture(pp, 0f);
                }
            }

            _grpPanorama.Enabled = eventArgs.Value;
        }

        /// <summary>
        /// Shows the exception message inside the caption text and passes the failing picture's
        /// file as the second argument.
        /// </summary>
        private void PanoramaServiceOnPanoramaFailed(object sender, EventArgs<Pair<PanoramaPicture, Exception>> e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<EventArgs<Pair<PanoramaPicture, Exception>>>(PanoramaServiceOnPanoramaFailed), sender, e);
                return;
            }

            TemplateMessageBox.ShowDialog(this,
                string.Format("{0} ({1})", Properties.Resources.strError, e.Value.value2.Message),
                e.Value.value1.PanoramaFile,
                SystemIcons.Error,
                MessageBoxButtons.OK);
        }

        /// <summary>
        /// Slider value 400 of 1000 gives alpha 0.6; this formula skips the minimum, which is 0 for
        /// this slider, so it matches the Settings getter.
        /// </summary>
        private void OnPanoramaAlphaScroll(object sender, EventArgs e)
        {
            if (_bInitializing)
                return;

            float fAlpha = 1.0f - ((float)_trackPanoramaAlpha.Value) / ((float)_trackPanoramaAlpha.Maximum);
            _picController.PanoramaService.PanoramaAlpha = fAlpha;
            _ctrlViewer.Runtime.Render();
        }

        private void OnPanoramaZoomScroll(object sender, EventArgs e)
        {
            if (_bInitializing)
                return;
            _picController.OnPanoramaZoomScroll();
        }

        /// <summary>
        /// The controller applies the gamma itself.
        /// </summary>
        private void OnPanoramaGammaScroll(object sender, EventArgs e)
        {
            if (_bInitializing)
                return;

            _picController.OnPanoramaGammaScroll();
       }

        /// <summary>
        /// Reaches the point-cloud service through the controller rather than through
        /// _svcPointcloud.
        /// </summary>
        private void OnPointcloudAlphaScroll(object sender, EventArgs e)
        {
            if (_bInitializing)
                return;

            float fAlpha = 1.0f - ((float)_trackPointcloudAlpha.Value) / ((float)_trackPointcloudAlpha.Maximum);
            _picController.PointcloudService.AlphaPointCloud = fAlpha;
            _ctrlViewer.Runtime.Render();
        }

        /// <summary>
        /// Changes nothing until the point cloud is loaded; after that the settings and the service
        /// radius both get the slider value, and the tooltip title shows it, e.g. "250", in
        /// invariant culture.
        /// </summary>
        private void OnDistanceSizeScroll(object sender, EventArgs e)
        {
            if (_bInitializing)
                return;

            if (_svcPointcloud.IsPointcloudLoaded)
            {                
                _settings.PointcloudDistance = _svcPointcloud.PointCloudVisibleRadius = _trackDistance.Value;
                _ttRange.ToolTipTitle = _trackDistance.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                _ctrlViewer.Runtime.Render();
            }
        }

        /// <summary>
        /// Slider 0 gives alpha 1.0, which turns blending off; any other value turns it on, and
        /// terrain alpha always gets the same value as model alpha.
        /// </summary>
        private void OnModelAlphaScroll(object sender, EventArgs e)
        {
            if (_bInitializing)
                return;

            if (_ctrlViewer.Runtime.IsModelLoaded)
            {
                var fAlpha = 1.0f - ((float)_trackModelAlpha.Value) / ((float)_trackModelAlpha.Maximum);

                // Interop events are raised only when the blending flag or an alpha value actually
                // changes and broadcasting is allowed, so dragging to the same value stays silent.
                var bAlphaBlendingChanged = _ctrlViewer.Runtime.AlphaBlendingEnabled != (fAlpha != 1.0f);
                _ctrlViewer.Runtime.AlphaBlendingEnabled = fAlpha != 1.0f;
                if (bAlphaBlendingChanged && _bFireModelVisibilityOnCheckedChange)
                    _ctrlViewer.ToolInteropEvents.TryInvoke("Runtime.AlphaBlendingEnabled", this);

                var bBlendingPropsChanged = _ctrlViewer.Runtime.Alpha != fAlpha || _ctrlViewer.Runtime.AlphaTerrain != fAlpha;
                _ctrlViewer.Runtime.Alpha = fAlpha;
                _ctrlViewer.Runtime.AlphaTerrain = fAlpha;
                if (bBlendingPropsChanged && _bFireModelVisibilityOnCheckedChange)
                {
                    _ctrlViewer.ToolInteropEvents.TryInvoke("Runtime.Alpha", this);
                    _ctrlViewer.ToolInteropEvents.TryInvoke("Runtime.AlphaTerrain", this);
                }

                _ctrlViewer.Runtime.Render();
            }
        }

        /// <summary>
        /// While a change from another window is being mirrored, the model already holds the value,
        /// so only a re-render is done.
        /// </summary>
        private void OnRenderBuildingsCheckedChanged(object sender, EventArgs e)
        {
            if (_bInitializing)
                return;

            if (_ctrlViewer.Runtime.IsModelLoaded)
            {
                if (_bFireModelVisibilityOnCheckedChange)
                {
                    _ctrlViewer.Runtime.Model.RenderHouses = _checkRenderBuildings.Checked;
                    _ctrlViewer.ToolInteropEvents.TryInvoke("Model.RenderHouses", this);
                }

                _ctrlViewer.Runtime.Render();
            }
        }

        private void OnRenderTerrainCheckedChanged(object sender, EventArgs e)
        {
            if (_bInitializing)
                return;

            if (_ctrlViewer.Runtime.IsModelLoaded)
            {
                if (_bFireModelVisibilityOnCheckedChange)
                {
                    _ctrlViewer.Runtime.Model.RenderTerrain = _checkRenderTerrain.Checked;
                    _ctrlViewer.ToolInteropEvents.TryInvoke("Model.RenderTerrain", this);
                }

                _ctrlViewer.Runtime.Render();
            }
        }

        /// <summary>
        /// Mirrors changes announced by other windows into this form's controls with broadcasting
        /// turned off; the checkbox handlers still run, but they then only update panels and
        /// render.
        /// </summary>
        private void ModelVisibilityChanged(object sender, string key, object o)
        {
            if (sender == this)
                return; // the event was raised by this window itself

            switch (key)
            {
                case "Model.RenderHouses":
                    _bFireModelVisibilityOnCheckedChange = false;
                    _checkRenderBuildings.Checked = _ctrlViewer.Runtime.Model.RenderHouses;
                    _bFireModelVisibilityOnCheckedChange = true;
                    break;
                case "Model.RenderTerrain":
                    _bFireModelVisibilityOnCheckedChange = false;
                    _checkRenderTerrain.Checked = _ctrlViewer.Runtime.Model.RenderTerrain;
                    _bFireModelVisibilityOnCheckedChange = true;
                    break;
                case "PointcloudService.RenderPointCloud":
                    _bFireModelVisibilityOnCheckedChange = false;
                    // Fetches the service again from the model's service manager, so the checkbox
                    // also follows services other windows have activated; the settings take the
                    // same value.
                    var ps = _ctrlViewer.Runtime.Model.ServiceManager.TryActivateService<PointcloudService>();
                    if (ps != null)
                    {
                        _checkRenderPointCloud.Checked = _settings.ShowPointcloud = ps.RenderPointCloud;
                    }
                    _bFireModelVisibilityOnCheckedChange = true;
                    break;
                case "PanoramaService.RenderPlaceMarks":
                    _bFireModelVisibilityOnCheckedChange = false;
                    var sp = _ctrlViewer.Runtime.Model.ServiceManager.TryActivateService<PanoramaService>();
                    if (sp != null)
                    {
                        _checkRenderPanorama.Checked = _settings.ShowPanorama = sp.RenderPlaceMarks;
                    }
                    _bFireModelVisibilityOnCheckedChange = true;
                    break;
                case "Runtime.Alpha":
                case "Runtime.AlphaTerrain":
                case "Runtime.AlphaBlendingEnabled":
                    _bFireModelVisibilityOnCheckedChange = false;
                    // Uses the mean of model and terrain alpha: 0.6 and 0.8 give 0.7, so the
                    // slider goes to (1 - 0.7) * 1000 = 300.
                    var fAlpha = (_ctrlViewer.Runtime.Alpha + _ctrlViewer.Runtime.AlphaTerrain)/2f;
                    _trackModelAlpha.SetValueSafe(_ctrlViewer.Runtime.AlphaBlendingEnabled ? (int)((1f - fAlpha) * (_trackModelAlpha.Maximum - _trackModelAlpha.Minimum)) : _trackModelAlpha.Minimum);
                    _bFireModelVisibilityOnCheckedChange = true;
                    break;
            }
        }

        /// <summary>
        /// The settings follow the checkbox in any case; the service, the sliders and the broadcast
        /// are only touched once points are loaded and a model is open.
        /// </summary>
        private void OnRenderPointCloudCheckedChanged(object sender, EventArgs e)
        {
            if (_bInitializing)
                return;

            // The options panel and button stay usable only while the checkbox is both checked and
            // enabled.
            _pnlCloudOptions.Enabled = _btnPointcloudOptions.Enabled = _checkRenderPointCloud.Checked && _checkRenderPointCloud.Enabled;
            _settings.ShowPointcloud = _checkRenderPointCloud.Checked;

            if (_svcPointcloud != null && _svcPointcloud.IsPointcloudLoaded && _ctrlViewer.Runtime.IsModelLoaded)
            {
                _svcPointcloud.RenderPointCloud = _checkRenderPointCloud.Checked;
                _trackDistance.Enabled = _trackPointcloudAlpha.Enabled = _checkRenderPointCloud.Checked;
                if (_bFireModelVisibilityOnCheckedChange)
                    _ctrlViewer.ToolInteropEvents.TryInvoke("PointcloudService.RenderPointCloud", this);
                _ctrlViewer.Runtime.Render();
            }
        }

        /// <summary>
        /// As for the point cloud: settings always follow the checkbox, and the placemarks change
        /// only when a panorama service exists and a model is loaded.
        /// </summary>
        private void OnRenderPanoramaCheckedChanged(object sender, EventArgs e)
        {
            if (_bInitializing)
                return;

            _pnlPanoramaOptions.Enabled = _btnPanoramaOptions.Enabled = _checkRenderPanorama.Checked && _checkRenderPanorama.Enabled;
            _settings.ShowPanorama = _checkRenderPanorama.Checked;

            if (_picController != null && _picController.PanoramaService != null && _ctrlViewer.Runtime.IsModelLoaded)
            {
                _picController.PanoramaService.RenderPlaceMarks = _checkRenderPanorama.Checked;
                if (_bFireModelVisibilityOnCheckedChange)
                    _ctrlViewer.ToolInteropEvents.TryInvoke("PanoramaService.RenderPlaceMarks", this);
                _ctrlViewer.Runtime.Render();
            }
        }
       
        private void OnPreviousPanoramaButtonClick(object sender, EventArgs e)
        {
            _picController.OnPreviousPanoramaButtonClick();
        }

        private void OnNextPanoramaButtonClick(object sender, EventArgs e)
        {
            _picController.OnNextPanoramaButtonClick();
        }

        /// <summary>
        /// Accepts empty text or a whole number of at least 0 and clears the error icon; "-3" or
        /// "abc" set the error icon. Cancel is never set, so focus can still leave the box.
        /// </summary>
        private void _textPanoramaIndex_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _errorProvider.SetIconAlignment(_textPanoramaIndex, ErrorIconAlignment.MiddleLeft);
            int index;

            if (string.IsNullOrEmpty(_textPanoramaIndex.Text) || (int.TryParse(_textPanoramaIndex.Text, out index) && index >= 0))
            {
                _errorProvider.SetError(_textPanoramaIndex, "");
                return;
            }
            _errorProvider.SetError(_textPanoramaIndex, "Invalid index");
        }

        /// <summary>
        /// Applies the new height offset to both services. Going from 2.0 to 2.5 gives delta -0.5,
        /// and subtracting (0, -0.5, 0) raises the camera by 0.5, so inside a picture it stays at
        /// the shifted panorama's height.
        /// </summary>
        private void OnGlobalOffsetValueChanged(object sender, EventArgs e)
        {           
            if (_bInitializing)
                return;

            if (_ctrlViewer.Runtime.IsModelLoaded)
            {
                if (_picController.PanoramaService != null)
                {
                    // The settings take the value here only when a panorama service exists; the
                    // Settings getter reads the control again anyway.
                    _settings.GlobalHeightOffset = (float)_nudGlobalOffset.Value;
                    var fGlobalOffsetDelta = _picController.PanoramaService.HeightOffset - (float)_nudGlobalOffset.Value;
                    _picController.PanoramaService.HeightOffset = (float)_nudGlobalOffset.Value;
                    if (_picController.PanoramaService.InnerPanoramaView)
                        _ctrlViewer.Runtime.Camera.Position -= new SlimMath.Vector3(0, fGlobalOffsetDelta, 0);
                }
                if (_svcPointcloud != null)
                {
                    _svcPointcloud.HeightOffset = (float)_nudGlobalOffset.Value;
                }

                _ctrlViewer.Runtime.Render();
            }
        }

        /// <summary>
        /// Opens a modal dialog that gets the same settings object, so its changes land in this
        /// form's settings.
        /// </summary>
        private void OnPointcloudOptionsClick(object sender, EventArgs e)
        {
            PointcloudOptionsForm dlg = new PointcloudOptionsForm(_ctrlViewer.Runtime, _svcPointcloud, _settings);
            dlg.ShowDialog(this);
        }

        private void OnPanoramaOptionsClick(object sender, EventArgs e) 
        {
            PanoramaOptionsForm dlg = new PanoramaOptionsForm(_ctrlViewer.Runtime, _picController, _settings);
            dlg.ShowDialog(this);
        }

		/// <summary>
		/// Adds the range tooltip on load and reuses _ttRange, whose title the distance handler
		/// sets to the current value.
		/// </summary>
		private void OnLoad(object sender, EventArgs e)
		{
			_ttRange.SetToolTip(_trackDistance, WebViewer.Properties.Resources.strRangeTipCaption);
		}

        #endregion
        #region IPointcloudControlProvider Members

        /// <summary>
        /// Null until InitializeUi has run for the first time.
        /// </summary>
        public System.Windows.Forms.TrackBar TrackZoom
        {
            get { return _trackZoom; }
        }

        public TrackBar TrackGamma
        {
            get { return _trackGamma; }
        }

        /// <summary>
        /// Brightness and contrast always return null because this form has no such sliders.
        /// </summary>
        public TrackBar TrackBrightness
        {
            get { return null; }
        }
        public TrackBar TrackContrast
        {
            get { return null; }
        }

        public Button NextPanoramaButton
        {
            get { return _btnNextPanorama; }
        }

        public Button PreviousPanoramaButton
        {
            get { return _btnPreviousPanorama; }
        }

        public CheckBox RenderPanoramaCheckBox
        {
            get { return _checkRenderPanorama; }
        }

        public TextBox PanoramaIndexBox
        {
            get { return _textPanoramaIndex; }
        }

        public Label PanoramaIndexLabel
        {
            get { return _labelPanoramaIndex; }
        }

        public Label PanoramaNameLabel
        {
            get { return _labelName; }
        }

        #endregion

        #region IToolMouseListener Members

        /// <summary>
        /// Down, move and up never cancel the event; only the intermittent move, the wheel and the
        /// double click are passed to the panorama controller.
        /// </summary>
        public void OnRenderControlMouseDown(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;
        }

        public void OnRenderControlMouseMove(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;
        }

        public void OnRenderControlMouseUp(MouseEventArgs args, bool bMouseMovedAfterDown, out bool bCancelEvent)
        {
            bCancelEvent = false;
        }

        public void OnRenderControlMouseMoveIntermittent(MouseEventArgs args, out bool bCancelEvent)
        {
            _picController.OnRenderControlMouseMoveIntermittent(args, out bCancelEvent);
        }

        public void OnRenderControlMouseWheel(MouseEventArgs args, out bool bCancelEvent)
        {
            _picController.OnRenderControlMouseWheel(args, out bCancelEvent);
        }

        /// <summary>
        /// Cancels the event only when the controller reports that it handled the double click.
        /// </summary>
        public void OnRenderControlMouseDoubleClick(MouseEventArgs args, out bool bCancelEvent)
        {
            if (_picController.OnRenderControlMouseDoubleClick(args))
            {
                bCancelEvent = true;
                return;
            }
            bCancelEvent = false;
        }

        /// <summary>
        /// Called when the viewer drops this listener, so the next model load registers it again.
        /// </summary>
        public void OnMouseListenerUnregistered()
        {
            _bToolListenerRegisteredMouse = false;
        }

        #endregion

        #region IToolKeyboardListener Members
        public void OnRenderControlProcessCmdKey(ref Message msg, Keys keyData, out bool bCancel)
        {
            bCancel = false;
        }

        /// <summary>
        /// Escape leaves the panorama picture only while the camera is inside one, and then cancels
        /// the key; other keys pass on.
        /// </summary>
        public void OnRenderControlKeyDown(KeyEventArgs e, out bool bCancel)
        {
            bCancel = false;
            if (e.KeyCode == Keys.Escape && _picController.PanoramaService != null && _picController.PanoramaService.InnerPanoramaView)
            {
                // get out of image mode                
                _picController.LeavePanoramaPictureMode(); 
                bCancel = true;
            }
        }

        public void OnRenderControlKeyUp(KeyEventArgs e, out bool bCancel)
        {
            bCancel = false;
        }

        public void OnKeyboardListenerUnregistered()
        {
            _bToolListenerRegisteredKeyboard = false;
        }
        #endregion

        #region IPanoramaButtonProvider Members

        /// <summary>
        /// The form itself is handed out as this control.
        /// </summary>
        public Control InvokeControl
        {
            get { return this; }
        }

        #endregion

        #region Event handling
        /// <summary>
        /// Re-queues itself on the UI thread, then caps the distance maximum at 500: far plane 300
        /// gives 300, far plane 2000 gives 500.
        /// </summary>
        private void OnCameraFrustumModified(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler(OnCameraFrustumModified), sender, e);
                return;
            }
            _trackDistance.Maximum = (int)(Math.Min(500, _ctrlViewer.Runtime.Camera.Farplane));
        }
        #endregion

        #region IPanoramaControlProvider Members

        /// <summary>
        /// Control and Shift are always reported as not pressed.
        /// </summary>
        public bool IsControlPressed
        {
            get { return false; }
        }

        public bool IsShiftPressed
        {
            get { return false; }
        }

        public void OnFlyingToPano()
        {
        }

        /// <summary>
        /// This method, OnPanoramaModeLeft and UpdateUI do the same on the UI thread: sync the
        /// point-cloud checkbox with the service and allow the panorama sliders only inside a
        /// picture.
        /// </summary>
        public void OnPanoramaModeEntered()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Func(OnPanoramaModeEntered));
                return;
            }

            if (_picController.PointcloudService != null)
                _checkRenderPointCloud.Checked = _picController.PointcloudService.RenderPointCloud;
            _trackPanoramaAlpha.Enabled = _trackGamma.Enabled = _picController.PanoramaService.InnerPanoramaView;
        }

        public void OnPanoramaModeLeft()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Func(OnPanoramaModeLeft));
                return;
            }

            if (_picController.PointcloudService != null)
                _checkRenderPointCloud.Checked = _picController.PointcloudService.RenderPointCloud;
            _trackPanoramaAlpha.Enabled = _trackGamma.Enabled = _picController.PanoramaService.InnerPanoramaView;
        }

        public void UpdateUI()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Func(UpdateUI));
                return;
            }

            if (_picController.PointcloudService != null)
                _checkRenderPointCloud.Checked = _picController.PointcloudService.RenderPointCloud;
            _trackPanoramaAlpha.Enabled = _trackGamma.Enabled = _picController.PanoramaService.InnerPanoramaView;
        }
        #endregion

        /// <summary>
        /// Enter commits the typed index to the controller; leaving the box commits it as well
        /// through _textPanoramaIndex_Leave.
        /// </summary>
        private void _textPanoramaIndex_KeyDown(object sender, KeyEventArgs e)
        {
            if (_bInitializing)
                return;

            if (e.KeyCode == Keys.Enter)
            {
                _picController.OnPanoramaIndexTextChanged();
            }
        }

        private void _textPanoramaIndex_Leave(object sender, EventArgs e)
        {
            _picController.OnPanoramaIndexTextChanged();
        }
#pragma warning disable 1591
    }   
}
#pragma warning restore 1591
