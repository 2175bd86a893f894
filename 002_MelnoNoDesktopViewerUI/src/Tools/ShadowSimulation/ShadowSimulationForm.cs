/*
 * Tool window for switching a shadow simulation on and off and setting its sun date and time,
 * shadow range, smoothing, opacity and whether shadows are always drawn. Control changes are
 * forwarded to a ShadowSimulationService obtained when a model loads, usually followed by a render
 * of the viewer. Reading Settings copies the control values into a ShadowSimulationSettings
 * object. InitializeUi loads the controls from those settings, ResetUi disables them again, and
 * OnModelClosed drops the service so the handlers stop forwarding. The range slider's maximum
 * follows the camera far plane.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.DesktopViewer.Properties;
using MelnoNo.DesktopViewer.UI.General;
using MelnoNo.DesktopViewer.UI.Tools;
using CityViewer.XML.Tools;
using log4net;
using Shared.Classes;
using Shared.UI.Forms;

namespace MelnoNo.DesktopViewer.UI.Tools.ShadowSimulation
{
    [System.Runtime.InteropServices.ComVisible(false)]
    partial class ShadowSimulationForm : TemplateToolWindow
    {
        /// <summary>
        /// Inserted at the front of the status strip; its image and tooltip show whether the
        /// simulation service could be activated for the loaded model.
        /// </summary>
        private readonly ToolStripLabel _tslShadowSimulation;

        /// <summary>
        /// Persisted tool values; the Settings setter's `as` cast leaves this null when it is given
        /// a settings object of another type.
        /// </summary>
        private CityViewer.XML.Tools.ShadowSimulationSettings _settings;
        private ShadowSimulationService _svcSimulation;

        /// <summary>
        /// True while InitializeUi writes the controls; UpdateDateTime returns at once while it is
        /// set, so partly loaded values are not pushed out.
        /// </summary>
        private bool _bUpdating;
        private TimeSpan _lastTime;

        protected internal override ToolSettings Settings
        {
            get
            {
                // Before the window handle exists the controls have not been loaded, so the stored
                // values are returned unchanged.
                if (IsHandleCreated)
                {
                    // The 0..100 slider maps to 0.0..1.0, e.g. 35 becomes 0.35.
                    _settings.Opacity = _trackOpacity.Value/100f;
                    _settings.SmoothingType = (CityViewer.XML.Types.ShadowSmoothingType)_trackSmooting.Value;
                    _settings.Range = _trackRange.Value;
                    _settings.RenderAlways = _checkRenderAlways.Checked;
                    _settings.Active = _checkActivate.Checked;
                }
                return _settings;
            }
            set
            {
                _settings = value as CityViewer.XML.Tools.ShadowSimulationSettings;
                SetCheckDirtyingSettings(_settings);
            }
        }

        public ShadowSimulationForm(CityViewerControl ctrlViewer)
            : base(ctrlViewer, ToolCategory.AnalysisSimulation, null, null)
        {
            InitializeComponent();

            _settings = new CityViewer.XML.Tools.ShadowSimulationSettings(GetType().FullName);

            // Replaces the designer's 50..200 range; InitializeUi later sets the maximum to the
            // camera far plane.
            _trackRange.Minimum = 50;
            _trackRange.Maximum = 500;
            _ttRange.SetToolTip(_trackRange, Resources.strShadowRange);
            _ttDate.SetToolTip(_trackWeek, Resources.strDateRange);
            _ttTime.SetToolTip(_trackTime, Resources.strTime);

            _tslShadowSimulation = new ToolStripLabel(Resources.strLabelShadowSimulation, Resources.imgLock16);
            _stripStatus.Items.Insert(0, _tslShadowSimulation);
        }

        protected override void InitializeUi()
        {
            try
            {
                base.InitializeUi();

                _bUpdating = true;

                _lastTime = _settings.Time.TimeOfDay;
                // Week slider position is the day of year divided by 7, clamped to 0..52; day 100
                // gives week 14.
                int nValue = _settings.Time.DayOfYear/7;
                _trackWeek.SetValueSafe(Math.Min(_trackWeek.Maximum, Math.Max(_trackWeek.Minimum, nValue)));
                // Half-hour steps counted from 05:00, clamped to 0..34 (05:00 to 22:00); 14:00 is
                // 840 minutes, 840/30 - 10 = 18. UpdateDateTime reverses this as 300 + 18*30 = 840
                // minutes.
                int nTime = ((int)(_settings.Time.TimeOfDay.TotalMinutes))/30-10;
                _trackTime.SetValueSafe(Math.Min(_trackTime.Maximum, Math.Max(_trackTime.Minimum, nTime)));

                _trackOpacity.SetValueSafe(Convert.ToInt32(_settings.Opacity*100f));

                // A stored range outside 50..far plane is ignored and the slider keeps its current
                // value.
                _trackRange.Maximum = Convert.ToInt32(_ctrlViewer.Runtime.Camera.Farplane);
                if (_settings.Range >= _trackRange.Minimum && _settings.Range <= _trackRange.Maximum)
                    _trackRange.SetValueSafe(Convert.ToInt32(_settings.Range));

                _trackSmooting.SetValueSafe((int)_settings.SmoothingType);

                _checkRenderAlways.Checked = _settings.RenderAlways;

                _checkActivate.Checked = _settings.Active;

                _bUpdating = false;

                // Runs after the flag is cleared so the loaded date and time reach the service,
                // but only if the activate box is checked.
                UpdateDateTime();

                if (_ctrlViewer.Runtime.IsModelLoaded)
                {
                    Enabled = true;

                    // Frustum changes are watched only when shading is supported; re-running the
                    // activate handler pushes every control value to the service and renders.
                    if (_svcSimulation != null && _svcSimulation.ShadowingSupported)
                    {
                        _ctrlViewer.Runtime.Camera.FrustumModified += OnCameraFrustumModified;
                        _checkActivate.Enabled = true;
                        if (_checkActivate.Checked)
                            OnActivateCheckClick(this, EventArgs.Empty);
                    }

                    // The option groups are usable only while the simulation is active.
                    _grpRange.Enabled = _grpSmoothing.Enabled = _grpSolarAltitude.Enabled = _grpOpacity.Enabled = _grpOptions.Enabled = _checkActivate.Checked;

                    _tslShadowSimulation.Image = _svcSimulation != null ? Resources.imgLockOpen16 : Resources.imgLock16;
                    _tslShadowSimulation.ToolTipText = _svcSimulation != null ? Resources.strFeatureUnlocked : Resources.strFeatureLocked;
                }
            }
            catch (Exception exception)
            {
                LogManager.GetLogger(GetType()).Error(exception.Message, exception);
                TemplateMessageBox.ShowDialog(this, Resources.strError, exception, true);
            }
        }

        protected override void ResetUi()
        {
            try
            {
                // Disables everything regardless of the current check state, then lets the base
                // class finish in the finally block even if this throws.
                _checkActivate.Enabled = false;
                _grpRange.Enabled = _grpSmoothing.Enabled = _grpSolarAltitude.Enabled = _grpOpacity.Enabled = _grpOptions.Enabled = false;

                _tslShadowSimulation.Image = Resources.imgLock16;
                _tslShadowSimulation.ToolTipText = null;
            }
            catch (Exception exception)
            {
                LogManager.GetLogger(GetType()).Error(exception.Message, exception);
                TemplateMessageBox.ShowDialog(this, Resources.strError, exception, true);
            }
            finally
            {
                base.ResetUi();
            }
        }

        protected override void OnModelLoaded(object sender, Shared.Classes.EventArgs<CityModel> e)
        {
            try
            {
                // Activation result is kept for all later handlers, which check it for null before
                // forwarding values.
                _svcSimulation = e.Value.ServiceManager.TryActivateService<ShadowSimulationService>();
            }
            catch (Exception exception)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                LogManager.GetLogger(GetType()).Error(exception.Message, exception);
                TemplateMessageBox.ShowDialog(this, Resources.strError, exception, true);
            }
            finally
            {
                // In finally so the base handling runs even when activating the service fails.
                base.OnModelLoaded(sender, e);
            }
        }

        protected override void OnModelClosed(object sender, EventArgs e)
        {
            // Clearing the service makes the scroll and check handlers skip forwarding until the
            // next model is loaded.
            _svcSimulation = null;

            base.OnModelClosed(sender, e);
        }

        private void OnCameraFrustumModified(object sender, EventArgs e)
        {
            // Nothing to do when the slider already fits the far plane and its maximum already
            // matches it.
            if (_trackRange.Value <= _ctrlViewer.Runtime.Camera.Farplane
                && _trackRange.Maximum == Convert.ToInt32(_ctrlViewer.Runtime.Camera.Farplane))
                return;

            // The camera may raise this on another thread; the call is re-posted to the UI thread
            // with the same arguments.
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler(OnCameraFrustumModified), sender, e);
                return;
            }
            // The value is lowered first and OnRangeTrackScroll called so the service receives the
            // new range; lowering Maximum alone would not forward it. E.g. far plane 300 and value
            // 400 gives value 300, then maximum 300.
            if (_trackRange.Value > _ctrlViewer.Runtime.Camera.Farplane)
            {
                var farPlane = _ctrlViewer.Runtime.Camera.Farplane;
                _trackRange.SetValueSafe(Math.Max(_trackRange.Minimum, Convert.ToInt32(farPlane)));
                OnRangeTrackScroll(sender, e);
            }
            _trackRange.Maximum = Convert.ToInt32(_ctrlViewer.Runtime.Camera.Farplane);
        }

        private void UpdateDateTime()
        {
            if (_bUpdating)
                return;

            try
            {
                if (!_checkActivate.Checked)
                    return;

                // The date is built in the current year: 1 January plus week*7 days, so week 14 is
                // 98 days after 1 January.
                var csrYear = new DateTime(DateTime.Now.Year, 1, 1);
                csrYear = csrYear.AddDays(_trackWeek.Value*7);

                // Minutes from midnight are 300 + value*30, so slider position 0 is 05:00 and 34
                // is 22:00.
                var time = new TimeSpan(0, 0, 300 + _trackTime.Value * 30, 0);
                _lastTime = time;
                csrYear = csrYear.Add(time);

                _ttDate.ToolTipTitle = csrYear.ToShortDateString();
                _ttTime.ToolTipTitle = csrYear.ToShortTimeString();
                _trackWeek.Text = _trackWeek.Text;

                // Stored in the settings even when no service exists, so the chosen date is kept
                // for saving.
                _settings.Time = csrYear;
                if (_svcSimulation == null)
                    return;
                _svcSimulation.DateTime = csrYear;
                _ctrlViewer.Runtime.Render();
            }
            catch (Exception exception)
            {
                LogManager.GetLogger(GetType()).Error(exception.Message, exception);
                TemplateMessageBox.ShowDialog(this, Resources.strError, exception, true);
            }
        }

        private void OnActivateCheckClick(object sender, EventArgs e)
        {
            try
            {
                // Each value is pushed before rendering so enabling starts with the current range,
                // smoothing, opacity, options and sun time.
                if (_svcSimulation.ShadowingSupported)
                {
                    _svcSimulation.Enabled = _checkActivate.Checked;
                    _svcSimulation.Range = _trackRange.Value;
                    _svcSimulation.SmoothingType = Converter.IntToEnum<CityViewer.XML.Types.ShadowSmoothingType>(typeof(CityViewer.XML.Types.ShadowSmoothingType), _trackSmooting.Value);
                    _svcSimulation.Opacity = _trackOpacity.Value / 100f;
                    _svcSimulation.RenderShadowAlways = _checkRenderAlways.Checked;
                    UpdateDateTime();
                    _ctrlViewer.Runtime.Render();
                }
            }
            catch (Exception exception)
            {
                LogManager.GetLogger(GetType()).Error(exception.Message, exception);
                // A failure leaves the simulation shown as inactive; the finally block then
                // disables the option groups to match.
                _checkActivate.Checked = false;
                TemplateMessageBox.ShowDialog(this, Resources.strError, exception, true);
            }
            finally
            {
                // Runs on success and failure, keeping group availability tied to the activate
                // box.
                _grpRange.Enabled = _grpOpacity.Enabled = _grpSolarAltitude.Enabled = _grpSmoothing.Enabled = _grpOptions.Enabled = _checkActivate.Checked;
            }
        }

        private void OnRangeTrackScroll(object sender, EventArgs e)
        {
            try
            {
                // Changes are forwarded only while a service exists and is enabled; otherwise the
                // slider value is picked up when the simulation is next activated.
                if (_svcSimulation != null && _svcSimulation.Enabled)
                {
                    // The range tooltip title shows the numeric slider value.
                    _ttRange.ToolTipTitle = Convert.ToString(_trackRange.Value);
                    _svcSimulation.Range = _trackRange.Value;
                    _ctrlViewer.Runtime.Render();
                }
            }
            catch (Exception exception)
            {
                LogManager.GetLogger(GetType()).Error(exception.Message, exception);
                TemplateMessageBox.ShowDialog(this, Resources.strError, exception, true);
            }
        }

        private void OnSmoothingTrackScroll(object sender, EventArgs e)
        {
            try
            {
                if (_svcSimulation != null && _svcSimulation.Enabled)
                {
                    // Slider positions 0..3 are converted to the smoothing enum by their integer
                    // value.
                    _svcSimulation.SmoothingType = Converter.IntToEnum<CityViewer.XML.Types.ShadowSmoothingType>(typeof(CityViewer.XML.Types.ShadowSmoothingType), _trackSmooting.Value);
                    _ctrlViewer.Runtime.Render();
                }
            }
            catch (Exception exception)
            {
                LogManager.GetLogger(GetType()).Error(exception.Message, exception);
                TemplateMessageBox.ShowDialog(this, Resources.strError, exception, true);
            }
        }

        private void OnOpacityTrackScroll(object sender, EventArgs e)
        {
            try
            {
                if (_svcSimulation != null && _svcSimulation.Enabled)
                {
                    // Same 0..100 to 0.0..1.0 mapping as in the Settings getter.
                    _svcSimulation.Opacity = _trackOpacity.Value/100f;
                    _ctrlViewer.Runtime.Render();
                }
            }
            catch (Exception exception)
            {
                LogManager.GetLogger(GetType()).Error(exception.Message, exception);
                TemplateMessageBox.ShowDialog(this, Resources.strError, exception, true);
            }
        }

        private void OnDateTrackScroll(object sender, EventArgs e)
        {
            UpdateDateTime();
        }

        private void OnTimePickerValueChanged(object sender, EventArgs e)
        {
            UpdateDateTime();
        }

        private void OnRenderAlwaysCheckClick(object sender, EventArgs e)
        {
            try
            {
                if (_svcSimulation != null && _svcSimulation.Enabled)
                {
                    // Like the other option handlers, this applies only while the service is
                    // enabled and then re-renders.
                    _svcSimulation.RenderShadowAlways = _checkRenderAlways.Checked;
                    _ctrlViewer.Runtime.Render();
                }
            }
            catch (Exception exception)
            {
                LogManager.GetLogger(GetType()).Error(exception.Message, exception);
                TemplateMessageBox.ShowDialog(this, Resources.strError, exception, true);
            }
        }
    }
}
