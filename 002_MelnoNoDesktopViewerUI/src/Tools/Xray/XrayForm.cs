/*
 * X-ray tool window: a checkbox switches the runtime's alpha blending on and off, and two track
 * bars with a maximum of 100 set building and terrain transparency, which become the runtime alpha
 * (100 − value) / 100 before each render. Changes made here are broadcast through the viewer's
 * ToolInteropEvents with this window as the sender. Changes broadcast by others arrive in
 * OnRuntimeAlphaChanged, which ignores its own events, stores the runtime values in _settings and
 * moves the controls while _bFireModelVisibilityOnCheckedChanged is false. _settings is the
 * persisted state: the Settings getter copies the controls into it and InitializeUi pushes it back
 * into them.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using MelnoNo.DesktopViewer.UI.General;
using CityViewer.XML.Tools;

using JetBrains.Annotations;

using log4net;

using Shared.Classes;
using Shared.UI.Forms;
// ReSharper disable MemberCanBePrivate.Global

namespace MelnoNo.DesktopViewer.UI.Tools.Xray
{
    [ComVisible(false)]
    internal partial class XrayForm : TemplateToolWindow
    {
        #region PROPERTIES

        /// <summary>
        /// Once the handle exists, the getter writes the controls into _settings and returns that
        /// same instance, so IsDirty sees the live UI state.
        /// </summary>
        protected internal override ToolSettings Settings
        {
            get
            {
                if (IsHandleCreated)
                {
                    _settings.BuildingTransparency = _trackBuildingTransparency.Value;
                    _settings.TransparencyTerrain = _trackTerrainTransparency.Value;
                    _settings.Active = _cbActivate.Checked;
                }

                return _settings;
            }

            set
            {
                // A value of any other settings type gives null here; the value also becomes the
                // dirty-check baseline.
                _settings = value as XraySettings;

                SetCheckDirtyingSettings(_settings);
            }
        }
        #endregion
        #region FIELDS

        private XraySettings _settings;

        /// <summary>
        /// Status-strip labels whose lock or open-lock icon shows whether each transparency feature
        /// can be used.
        /// </summary>
        private readonly ToolStripLabel _tslBuildingTransparency;
        private readonly ToolStripLabel _tslTerrainTransparency;

        /// <summary>
        /// While false, controls that change update the runtime but do not broadcast; it is cleared
        /// only around the control updates in OnRuntimeAlphaChanged.
        /// </summary>
        private bool _bFireModelVisibilityOnCheckedChanged;

        #endregion

        public XrayForm(CityViewerControl ctrlViewer)
            : base(ctrlViewer, ToolCategory.AnalysisSimulation)
        {
            // The base constructor has already built the shared frame; this adds the X-ray
            // controls into _pnlContent.
            InitializeComponent();

            _settings = new XraySettings(GetType().FullName);

            // register interop events
            _ctrlViewer.ToolInteropEvents["Runtime.Alpha"] += OnRuntimeAlphaChanged;
            // One handler serves all three keys and picks the control by key.
            _ctrlViewer.ToolInteropEvents["Runtime.AlphaTerrain"] += OnRuntimeAlphaChanged;
            _ctrlViewer.ToolInteropEvents["Runtime.AlphaBlendingEnabled"] += OnRuntimeAlphaChanged;
            _bFireModelVisibilityOnCheckedChanged = true;

            _tslTerrainTransparency = new ToolStripLabel(Properties.Resources.strLabelTerrainTransparency, Properties.Resources.imgLock16);
            _tslBuildingTransparency = new ToolStripLabel(Properties.Resources.strLabelBuildingTransaprency, Properties.Resources.imgLock16);

            // Index 0 and 1 put both labels before the right-aligned progress bar.
            _stripStatus.Items.Insert(0, _tslBuildingTransparency);
            _stripStatus.Items.Insert(1, _tslTerrainTransparency);
        }

        [UsedImplicitly]
        protected override void InitializeUi()
        {
            base.InitializeUi();
            try
            {
                // A stored value outside the track's range is ignored and the track keeps its
                // current value.
                if (_settings.BuildingTransparency >= _trackBuildingTransparency.Minimum && _settings.BuildingTransparency <= _trackBuildingTransparency.Maximum)
                {
                    _trackBuildingTransparency.SetValueSafe(_settings.BuildingTransparency);
                }
                if (_settings.TransparencyTerrain >= _trackTerrainTransparency.Minimum && _settings.TransparencyTerrain <= _trackTerrainTransparency.Maximum)
                {
                    _trackTerrainTransparency.SetValueSafe(_settings.TransparencyTerrain);
                }
                // Pushes both track values into the runtime as if the user had scrolled,
                // broadcasting any alpha that changes.
                OnTransparencyTrackScroll(_trackBuildingTransparency, EventArgs.Empty);
                OnTransparencyTrackScroll(_trackTerrainTransparency, EventArgs.Empty);

                // Setting Checked raises CheckedChanged only when the value differs, and that then
                // applies blending and renders.
                _cbActivate.Checked = _settings.Active;

                if(_ctrlViewer.Runtime.IsModelLoaded)
                {
                    Enabled = true;

                    _grpBuildingTransparency.Enabled = _cbActivate.Checked;
                    _tslBuildingTransparency.Image = Properties.Resources.imgLockOpen16;
                    _tslBuildingTransparency.ToolTipText = Properties.Resources.strFeatureUnlocked;

                    // Terrain transparency is offered only for CCF3 models; the lock icon and tip
                    // say the same.
                    _grpTerrainTransparency.Enabled = _cbActivate.Checked && _ctrlViewer.Runtime.Model.IsCcf3;
                    _tslTerrainTransparency.Image = _ctrlViewer.Runtime.Model.IsCcf3 ? Properties.Resources.imgLockOpen16 : Properties.Resources.imgLock16;
                    _tslTerrainTransparency.ToolTipText = _ctrlViewer.Runtime.Model.IsCcf3 ? Properties.Resources.strFeatureUnlocked : Properties.Resources.strFeatureLocked;
                }
            }
            catch (Exception e)
            {
                LogManager.GetLogger(GetType()).Error(e.Message, e);
                TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, e, true);
            }
        }

        protected override void ResetUi()
        {
            try
            {
                _grpBuildingTransparency.Enabled = _grpTerrainTransparency.Enabled = false;
                _tslBuildingTransparency.Image = _tslTerrainTransparency.Image = Properties.Resources.imgLock16;
                _tslBuildingTransparency.ToolTipText = _tslTerrainTransparency.ToolTipText = null;
            }
            catch (Exception e)
            {
                LogManager.GetLogger(GetType()).Error(e.Message, e);
                TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, e, true);
            }
            finally
            {
                // Runs in finally so the base can still recompute Enabled after a failure above.
                base.ResetUi();
            }
        }

        private void OnRuntimeAlphaChanged(object sender, string key, object o)
        {
            if (sender == this)
                return;

            // Turns the runtime alpha into the track scale, e.g. alpha 0.25 over 0–100 gives (1 −
            // 0.25) × 100 = 75; the cast truncates, so 0.333 gives 66. _settings is updated even
            // without a handle, so a later InitializeUi shows these values.
            _settings.BuildingTransparency = (int)((1.0f - _ctrlViewer.Runtime.Alpha) * (_trackBuildingTransparency.Maximum - _trackBuildingTransparency.Minimum));
            _settings.TransparencyTerrain = (int)((1.0f - _ctrlViewer.Runtime.AlphaTerrain) * (_trackTerrainTransparency.Maximum - _trackTerrainTransparency.Minimum));
            _settings.Active = _ctrlViewer.Runtime.AlphaBlendingEnabled;

            if (!IsHandleCreated)
                return;

            switch (key)
            {
                case "Runtime.Alpha":
                    _bFireModelVisibilityOnCheckedChanged = false;
                    _trackBuildingTransparency.SetValueSafe(_settings.BuildingTransparency);
                    _bFireModelVisibilityOnCheckedChanged = true;
                    break;

                case "Runtime.AlphaTerrain":
                    _bFireModelVisibilityOnCheckedChanged = false;
                    _trackTerrainTransparency.SetValueSafe(_settings.TransparencyTerrain);
                    _bFireModelVisibilityOnCheckedChanged = true;
                    break;

                case "Runtime.AlphaBlendingEnabled":
                    _bFireModelVisibilityOnCheckedChanged = false;
                    // This raises OnActivateCheckedChanged, which updates the runtime but, with
                    // the flag cleared, broadcasts nothing back.
                    _cbActivate.Checked = _settings.Active;
                    _bFireModelVisibilityOnCheckedChanged = true;
                    break;
            }
        }

        private void OnActivateCheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // Recorded before the assignment, so a broadcast goes out only on a real change.
                bool bChange = _ctrlViewer.Runtime.AlphaBlendingEnabled != _cbActivate.Checked;
                _ctrlViewer.Runtime.AlphaBlendingEnabled = _cbActivate.Checked;
                if (bChange && _bFireModelVisibilityOnCheckedChanged)
                {
                    _ctrlViewer.ToolInteropEvents.TryInvoke("Runtime.AlphaBlendingEnabled", this);
                }

                _grpBuildingTransparency.Enabled = _cbActivate.Checked;
                // IsModelLoaded is tested first so Model is read only when a model exists.
                _grpTerrainTransparency.Enabled = _cbActivate.Checked && _ctrlViewer.Runtime.IsModelLoaded && _ctrlViewer.Runtime.Model.IsCcf3;

                // E.g. a track value of 30 gives alpha 0.7.
                float newAlpha = (100 - _trackBuildingTransparency.Value) / 100.0f;
                // float.Epsilon is the smallest positive float, so any nonzero difference counts
                // as a change.
                bChange = Math.Abs(newAlpha - _ctrlViewer.Runtime.Alpha) > float.Epsilon;
                _ctrlViewer.Runtime.Alpha = newAlpha;
                if (bChange && _bFireModelVisibilityOnCheckedChanged)
                {
                    _ctrlViewer.ToolInteropEvents.TryInvoke("Runtime.Alpha", this);
                }

                _ctrlViewer.Runtime.AlphaTerrain = (100 - _trackTerrainTransparency.Value) / 100.0f;
                _ctrlViewer.Runtime.Render();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Shared by both tracks and told apart by the sender; InitializeUi also calls it directly.
        /// The runtime renders even if the sender is neither track.
        /// </summary>
        private void OnTransparencyTrackScroll(object sender, EventArgs e)
        {
            try
            {
                if (sender == _trackBuildingTransparency)
                {
                    float newAlpha = (100 - _trackBuildingTransparency.Value) / 100.0f;
                    bool bChange = Math.Abs(newAlpha - _ctrlViewer.Runtime.Alpha) > float.Epsilon;
                    _ctrlViewer.Runtime.Alpha = newAlpha;
                    if (bChange && _bFireModelVisibilityOnCheckedChanged)
                    {
                        _ctrlViewer.ToolInteropEvents.TryInvoke("Runtime.Alpha", this);
                    }
                }
                else if (sender == _trackTerrainTransparency)
                {
                    float newAlpha = (100 - _trackTerrainTransparency.Value) / 100.0f;
                    bool bChange = Math.Abs(newAlpha - _ctrlViewer.Runtime.AlphaTerrain) > float.Epsilon;
                    _ctrlViewer.Runtime.AlphaTerrain = newAlpha;
                    if (bChange && _bFireModelVisibilityOnCheckedChanged)
                    {
                        _ctrlViewer.ToolInteropEvents.TryInvoke("Runtime.AlphaTerrain", this);
                    }
                }

                _ctrlViewer.Runtime.Render();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
            }
        }
    }
}
