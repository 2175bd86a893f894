/*
 * Shows a settings dialog whose controls edit the live viewer runtime: camera, multisampling,
 * texture scale, HUD compass and legend, environment and effect. OnLoad copies the runtime's
 * current values into the controls while _bInitializing is true. Each control event then writes
 * its value straight back to the runtime and calls Render, so changes show at once rather than on
 * OK. Several handlers call one another to keep control enabling and runtime state in step. Two
 * colors are also stored in the ViewerSettings singleton, and a custom compass image is kept as
 * compass.png in the user settings folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

using MelnoNo.BasicRuntime.Effects;
using MelnoNo.BasicRuntime.Environments;
using MelnoNo.WebViewer.Properties;
using MelnoNo.BasicRuntime.Utils.Xna;

using CityViewer.XML.Settings;
using CityViewer.XML.Tools;
using CityViewer.XML.Types;

using log4net;

using Microsoft.Xna.Framework.Graphics;

using Shared.Classes;
using Shared.UI.Controls.ColorChooser;
using Shared.UI.Forms;

using Color = Microsoft.Xna.Framework.Graphics.Color;
using Effect = MelnoNo.BasicRuntime.Effects.Effect;
using Environment = MelnoNo.BasicRuntime.Environments.Environment;

namespace MelnoNo.WebViewer.UI.Settings
{
    /// <summary>
    /// Dialog for the display settings.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DisplaySettingsForm : TemplateDialogForm
    {
        #region CONSTANTS

        #endregion

        #region DELEGATES

        #endregion

        #region EVENT_HANDLERS

        #endregion

        #region FIELDS

        /// <summary>
        /// Every read and write in this dialog goes through this runtime, and each change is
        /// followed by a Render call on it.
        /// </summary>
        private readonly BasicRuntime.BasicRuntime _runtime;
        /// <summary>
        /// True only while OnLoad fills the controls. Handlers that check it skip writing back when
        /// controls are set in code; handlers that do not check it, such as fog or shininess, still
        /// run during load and write back the value just read.
        /// </summary>
        private bool _bInitializing;
        /// <summary>
        /// Multisample types offered by the runtime; the antialiasing trackbar position is an index
        /// into this list, so it must be filled by OnLoad before any scroll event.
        /// </summary>
        private IList<MultiSampleType> _listMultisampling;

        #endregion

        #region PROPERTIES

        #endregion

        #region INDEXERS

        #endregion

        #region CONSTRUCTION

        /// <summary>
        /// Only stores the runtime; controls get their values later, in OnLoad.
        /// </summary>
        public DisplaySettingsForm(BasicRuntime.BasicRuntime runtime)
        {
            InitializeComponent();

            _runtime = runtime;
        }

        #endregion

        #region INITIALIZATION

        /// <summary>
        /// Fills all controls from the runtime and settings. In design mode it returns at once so
        /// the designer never touches the runtime.
        /// </summary>
        private void OnLoad(object sender, EventArgs e)
        {
            if (Utils.Tools.IsDesignMode(this))
            {
                return;
            }

            // From here until the end of OnLoad, guarded handlers ignore the control changes made
            // in code.
            _bInitializing = true;

            // Camera
            _trackCameraAngle.SetValueSafe(Convert.ToInt32(_runtime.Camera.FieldOfView * (180 / Math.PI)));
            // The far plane is rounded to an int for the trackbar, whose designer range is 200 to
            // 3500.
            _trackRange.SetValueSafe(Convert.ToInt32(_runtime.Camera.Farplane));
            _ttRange.SetToolTip(_trackRange, Resources.strRangeTipCaption);

            // Multisampling
            _listMultisampling = _runtime.MultiSampleCaps;
            // With one type or none there is nothing to choose, so the trackbar is disabled.
            _trackAntialiasing.Enabled = _listMultisampling.Count > 1;
            // Positions run from 0 to Count - 1, so each position maps to one list entry; with
            // three types the positions are 0, 1 and 2.
            _trackAntialiasing.Maximum = _listMultisampling.Count - 1;
            int iTrackPosition = _listMultisampling.IndexOf(_runtime.MultiSampleType);
            // IndexOf gives -1 when the current type is not in the list; the trackbar then keeps
            // its existing position.
            if (iTrackPosition >= 0)
            {
                _trackAntialiasing.SetValueSafe(iTrackPosition);
            }

            // Texture quality
            if (_runtime.TextureScaleFactor <= 0.25f)
            {
                // Maps the scale factor back to the positions used by OnTexturequalityScroll. Each
                // branch takes the first bound the factor does not exceed, so 0.75 lands on
                // position 2 and 3 lands on position 0.
                _trackTexturequality.SetValueSafe(4);
            }
            else if (_runtime.TextureScaleFactor <= 0.5f)
            {
                _trackTexturequality.SetValueSafe(3);
            }
            else if (_runtime.TextureScaleFactor <= 1f)
            {
                _trackTexturequality.SetValueSafe(2);
            }
            else if (_runtime.TextureScaleFactor <= 2f)
            {
                _trackTexturequality.SetValueSafe(1);
            }
            else
            {
                _trackTexturequality.SetValueSafe(0);
            }

            // Untextured color
            _pnlUntexturedColor.BackColor = Converter.StringToColorUnscaled(ViewerSettings.GetInstance().UntexturedSurfaceColor);

            // Background color
            _pnlBackgroundColor.BackColor = Converter.StringToColorUnscaled(ViewerSettings.GetInstance().BackgroundColor);

            // Activate camera light
            _cbCameraLight.Checked = _runtime.CameraLightEnabled;

            // Compass scale mode
            switch (_runtime.Hud.CompassScaleMode)
            {
                case ElementScaleMode.None:
                    {
                        _rbCompassNoScale.Checked = true;
                        break;
                    }
                case ElementScaleMode.Free:
                    {
                        _rbCompassFreeScale.Checked = true;
                        break;
                    }
                case ElementScaleMode.Height:
                    {
                        _rbCompassHeightScale.Checked = true;
                        break;
                    }
                case ElementScaleMode.Width:
                    {
                        _rbCompassWidthScale.Checked = true;
                        break;
                    }
            }
            // Called directly so that only the up/down matching the checked radio is enabled;
            // because _bInitializing is true it returns before writing any scale back.
            OnCompassScaleRadioClick(this, EventArgs.Empty);

            // Compass scale factor
            switch (_runtime.Hud.CompassScaleMode)
            {
                // Free mode shows the factor as is, while Height and Width show it as a
                // percentage: a factor of 0.25 appears as 25. In None mode the up/downs keep their
                // designer values.
                case ElementScaleMode.Free:
                    {
                        _udCompassFactorScale.SetValueSafe(Convert.ToDecimal(_runtime.Hud.CompassScaleFactor));
                        break;
                    }
                case ElementScaleMode.Height:
                    {
                        _udCompassHeightScale.SetValueSafe(Convert.ToDecimal(_runtime.Hud.CompassScaleFactor * 100));
                        break;
                    }
                case ElementScaleMode.Width:
                    {
                        _udCompassWidthScale.SetValueSafe(Convert.ToDecimal(_runtime.Hud.CompassScaleFactor * 100));
                        break;
                    }
            }

            // Compass Priority
            _radioModelCustomDefault.Checked = (_runtime.Hud.CompassPriority == CompassSourcePriority.ModelCustomDefault);
            // Setting Checked in code does not raise Click, so OnCompassPriorityRadioClick is not
            // triggered here.
            _radioCustomDefault.Checked = (_runtime.Hud.CompassPriority == CompassSourcePriority.CustomDefault);
            _radioDefault.Checked = (_runtime.Hud.CompassPriority == CompassSourcePriority.Default);

            // Custom compass image
            string strCompassImageFilePath = Path.Combine(RuntimeConstants.UserSettingsPath, "compass.png");
            // The image is read through a stream and cloned, so the PictureBox holds its own
            // bitmap and the file is not kept open; OnBrowseCompassBtnClick later deletes and
            // rewrites this file.
            if (File.Exists(strCompassImageFilePath))
            {
                using (FileStream fs = new FileStream(strCompassImageFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (Image img = Image.FromStream(fs))
                {
                    _pbCustomCompass.Image = (Image)img.Clone();
                    img.Dispose();
                }
            }

            //Legend scale mode
            switch (_runtime.Hud.LegendScaleMode)
            {
                case ElementScaleMode.None:
                    {
                        _rbLegendNoScale.Checked = true;
                        break;
                    }
                case ElementScaleMode.Free:
                    {
                        _rbLegendFreeScale.Checked = true;
                        break;
                    }
                case ElementScaleMode.Height:
                    {
                        _rbLegendHeightScale.Checked = true;
                        break;
                    }
                case ElementScaleMode.Width:
                    {
                        _rbLegendWidthScale.Checked = true;
                        break;
                    }
            }
            // Same as for the compass: enables the matching legend up/down without writing back
            // during load.
            OnLegendScaleRadioClick(this, EventArgs.Empty);

            // Legend scale factor
            switch (_runtime.Hud.LegendScaleMode)
            {
                // Same mapping as the compass factor: Height and Width are shown as percentages,
                // so 0.5 appears as 50.
                case ElementScaleMode.Free:
                    {
                        _udLegendFactorScale.SetValueSafe(Convert.ToDecimal(_runtime.Hud.LegendScaleFactor));
                        break;
                    }
                case ElementScaleMode.Height:
                    {
                        _udLegendHeightScale.SetValueSafe(Convert.ToDecimal(_runtime.Hud.LegendScaleFactor * 100));
                        break;
                    }
                case ElementScaleMode.Width:
                    {
                        _udLegendWidthScale.SetValueSafe(Convert.ToDecimal(_runtime.Hud.LegendScaleFactor * 100));
                        break;
                    }
            }

            // Environment
            SetInitialEnvironmentValues();
            // Stays 0 when no environment equals the current one, so the first entry is selected.
            int iPosition = 0;
            foreach (Environment environment in _runtime.EnvironmentManager.Environments)
            {
                _comboBackgrounds.Items.Add(environment);
                if (environment.Equals(_runtime.EnvironmentManager.CurrentEnvironment))
                {
                    iPosition = _comboBackgrounds.Items.Count - 1;
                }
            }
            // Raises SelectedIndexChanged, which already reaches OnSelectedEnvironmentChanged
            // through the subscription made in InitializeComponent; the sun and time handlers it
            // calls return early while _bInitializing is set.
            _comboBackgrounds.SelectedIndex = iPosition;

            // The fog group, including the background color panel, is usable only when the runtime
            // supports fog.
            _grpFog.Enabled = _runtime.FogSupported;

            _comboBackgrounds.SelectedIndexChanged += OnSelectedEnvironmentChanged;

            Color specular = _runtime.EnvironmentManager.CurrentEnvironment.DirectionalLightSpecularColor;
            // Derives shininess from the specular red channel: with a 0 to 100 range, R = 51 gives
            // 100 * 51 / 255 = 20. Setting Value fires OnShininessValueChanged, which maps 20 back
            // to 51.
            _udShininess.Value = (_udShininess.Maximum - _udShininess.Minimum) * Convert.ToDecimal(specular.R) / 255;

            // Effect
            _comboEffects.SelectedIndexChanged += OnSelectedEffectChanged;
            // The handler is attached before the items are added, so the SelectedIndex assignment
            // below raises it, applies the effect and renders.
            foreach (Effect effect in _runtime.EffectManager.Effects)
            {
                _comboEffects.Items.Add(effect);
                if (effect.Equals(_runtime.EffectManager.CurrentEffect))
                {
                    iPosition = _comboEffects.Items.Count - 1;
                }
            }
            _comboEffects.SelectedIndex = iPosition;

            // From now on every control change is written to the runtime.
            _bInitializing = false;
        }

        /// <summary>
        /// Copies the current environment's fog, light, time, cloud cover and preview into the
        /// environment tab. It is called only from OnLoad, so switching environments later does not
        /// refresh these controls.
        /// </summary>
        private void SetInitialEnvironmentValues()
        {
            _cbFog.Checked = _runtime.EnvironmentManager.CurrentEnvironment.FogEnabled;
            _trackAmbient.SetValueSafe(_runtime.EnvironmentManager.CurrentEnvironment.AmbientLightColor.R);
            _udShininess.Enabled = _runtime.EnvironmentManager.CurrentEnvironment.DirectionalLightEnabled;
            label7.Enabled = _runtime.EnvironmentManager.CurrentEnvironment.DirectionalLightEnabled;
            _cbActivateSun.Checked = _runtime.EnvironmentManager.CurrentEnvironment.DirectionalLightEnabled;
            _cbSyncToTime.Enabled = _runtime.EnvironmentManager.CurrentEnvironment.DirectionalLightEnabled;
            _cbSyncToTime.Checked = _runtime.EnvironmentManager.CurrentEnvironment.RealTime;
            // The date and time pickers can be edited only when the sun is on and not synced to
            // the clock; OnActivateSunCheckedChanged keeps the same rule.
            _dtpTime.Enabled = _dtpDate.Enabled = (_runtime.EnvironmentManager.CurrentEnvironment.RealTime == false) && _runtime.EnvironmentManager.CurrentEnvironment.DirectionalLightEnabled;
            // In real-time mode the pickers show the current moment. Their ValueChanged events
            // reach UpdateTime, which does nothing during load.
            if (_runtime.EnvironmentManager.CurrentEnvironment.RealTime == true)
            {
                _dtpDate.Value = DateTime.Now;
                _dtpTime.Value = DateTime.Now;
            }
            else
            {
                // TimeOfDay holds a full DateTime: the date picker takes its date, and UpdateTime
                // later reads only the time-of-day part of the time picker.
                _dtpDate.Value = _runtime.EnvironmentManager.CurrentEnvironment.TimeOfDay.Date;
                _dtpTime.Value = _runtime.EnvironmentManager.CurrentEnvironment.TimeOfDay;
            }

            _grpCloudCover.Enabled = _runtime.EnvironmentManager.CurrentEnvironment.SupportsCloudCover;
            // Maps cloud cover from -1..1 onto the 0..200 trackbar: 0.5 * 100 + 100 = 150.
            // OnCloudCoverTrackScroll applies the inverse.
            _trackCloudCover.SetValueSafe(Convert.ToInt32((_runtime.EnvironmentManager.CurrentEnvironment.CloudCover * 100) + 100));

            // A null preview leaves the picture box as it is here, while
            // OnSelectedEnvironmentChanged assigns the preview even when it is null.
            if (_runtime.EnvironmentManager.CurrentEnvironment.Preview != null)
            {
                _pbBackground.Image = _runtime.EnvironmentManager.CurrentEnvironment.Preview;
            }
        }

        #endregion

        #region EVENT_HOOKS

        /// <summary>
        /// The far plane equals the trackbar value, from 200 to 3500; the tooltip title shows the
        /// same number.
        /// </summary>
        private void OnRangeScroll(object sender, EventArgs e)
        {
            _ttRange.ToolTipTitle = _trackRange.Value.ToString(CultureInfo.InvariantCulture);
            _runtime.Camera.Farplane = Convert.ToSingle(_trackRange.Value);
            _runtime.Render();
        }

        /// <summary>
        /// The trackbar position indexes the list captured in OnLoad.
        /// </summary>
        private void OnAntialiasingScroll(object sender, EventArgs e)
        {
            var mult = _listMultisampling[_trackAntialiasing.Value];
            _runtime.MultiSampleType = mult;
            _runtime.Render();
        }

        /// <summary>
        /// Position 0 gives a scale of 4, 1 gives 2, 2 gives 1, 3 gives 0.5 and 4 gives 0.25, so
        /// moving right lowers the scale. Position 2 and any other value fall through to 1.
        /// </summary>
        private void OnTexturequalityScroll(object sender, EventArgs e)
        {
            int iIndex = _trackTexturequality.Value;
            float fScaleFactor;
            switch (iIndex)
            {
                case 0:
                    {
                        fScaleFactor = 4f;
                        break;
                    }
                case 1:
                    {
                        fScaleFactor = 2f;
                        break;
                    }
                case 3:
                    {
                        fScaleFactor = 0.5f;
                        break;
                    }
                case 4:
                    {
                        fScaleFactor = 0.25f;
                        break;
                    }

                case 2:
                default:
                    {
                        fScaleFactor = 1f;
                        break;
                    }

            }

            _runtime.TextureScaleFactor = fScaleFactor;
            _runtime.Render();
        }

        /// <summary>
        /// After switching, the handlers below push the dialog's current fog, ambient, cloud, sun
        /// and sync settings into the new environment. The new environment therefore takes the
        /// dialog's values rather than keeping its own; with fog checked, the new environment gets
        /// FogEnabled true.
        /// </summary>
        private void OnSelectedEnvironmentChanged(object sender, EventArgs e)
        {
            _runtime.EnvironmentManager.CurrentEnvironment = (Environment)_comboBackgrounds.SelectedItem;
            _grpCloudCover.Enabled = _runtime.EnvironmentManager.CurrentEnvironment.SupportsCloudCover;
            _pbBackground.Image = _runtime.EnvironmentManager.CurrentEnvironment.Preview;

            OnActivateSunCheckedChanged(this, EventArgs.Empty);
            OnAmbientLightTrackScroll(this, EventArgs.Empty);
            OnCloudCoverTrackScroll(this, EventArgs.Empty);
            OnShowFogCheckedChanged(this, EventArgs.Empty);
            OnSyncSunPositionCheckedChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// A null preview leaves the previous effect's picture in place.
        /// </summary>
        private void OnSelectedEffectChanged(object sender, EventArgs e)
        {
            _runtime.EffectManager.CurrentEffect = (Effect)_comboEffects.SelectedItem;
            _runtime.Render();
            if (_runtime.EffectManager.CurrentEffect.Preview != null)
            {
                _pbEffect.Image = _runtime.EffectManager.CurrentEffect.Preview;
            }
        }

        /// <summary>
        /// Resets the field of view to 45 degrees, which is π/4 ≈ 0.785 radians.
        /// </summary>
        private void OnStandardAngleBtnClick(object sender, EventArgs e)
        {
            _trackCameraAngle.SetValueSafe(45);
            _runtime.Camera.FieldOfView = Convert.ToSingle(_trackCameraAngle.Value * Math.PI / 180);
            _runtime.Render();
        }

        /// <summary>
        /// The trackbar is in degrees (1 to 120) while the camera takes radians; 90 becomes π/2.
        /// </summary>
        private void OnCameraAngleScroll(object sender, EventArgs e)
        {
            _runtime.Camera.FieldOfView = Convert.ToSingle(_trackCameraAngle.Value * Math.PI / 180);
            _runtime.Render();
        }

        /// <summary>
        /// This enables the pickers from the sync box alone, without checking the sun box as
        /// OnActivateSunCheckedChanged does. UpdateTime then applies the chosen time.
        /// </summary>
        private void OnSyncSunPositionCheckedChanged(object sender, EventArgs e)
        {
            _dtpTime.Enabled = _dtpDate.Enabled = !_cbSyncToTime.Checked;
            _runtime.EnvironmentManager.CurrentEnvironment.RealTime = _cbSyncToTime.Checked;
            UpdateTime();
        }

        /// <summary>
        /// Builds the sun time either from the clock or from the date picker's date plus the time
        /// picker's time of day, e.g. midnight of the chosen day plus 14:30. During load it returns
        /// without writing anything.
        /// </summary>
        private void UpdateTime()
        {
            if (_bInitializing)
            {
                return;
            }

            DateTime time;
            if (_cbSyncToTime.Checked == true)
            {
                time = DateTime.Now;
            }
            else
            {
                time = _dtpDate.Value.Date;
                time = time.Add(_dtpTime.Value.TimeOfDay);
            }

            _runtime.EnvironmentManager.CurrentEnvironment.TimeOfDay = time;
            _runtime.Render();
        }

        /// <summary>
        /// Writes a gray with all three channels equal to the trackbar value; the 0 to 255 range
        /// fits a byte, and OnLoad reads back only the red channel.
        /// </summary>
        private void OnAmbientLightTrackScroll(object sender, EventArgs e)
        {
            _runtime.EnvironmentManager.CurrentEnvironment.AmbientLightColor = new Color(Convert.ToByte(_trackAmbient.Value), Convert.ToByte(_trackAmbient.Value), Convert.ToByte(_trackAmbient.Value));
            _runtime.Render();
        }

        /// <summary>
        /// Maps 0..200 to -1..1: 0 gives -1, 100 gives 0, and 150 gives 0.5.
        /// </summary>
        private void OnCloudCoverTrackScroll(object sender, EventArgs e)
        {
            float value = (_trackCloudCover.Value - 100) / 100f;
            _runtime.EnvironmentManager.CurrentEnvironment.CloudCover = value;
            _runtime.Render();
        }

        /// <summary>
        /// Not guarded by _bInitializing, so it also runs when the checkbox is set in code.
        /// </summary>
        private void OnShowFogCheckedChanged(object sender, EventArgs e)
        {
            _runtime.EnvironmentManager.CurrentEnvironment.FogEnabled = _cbFog.Checked;
            _runtime.Render();
        }

        /// <summary>
        /// Opens a modeless color chooser that starts from the stored setting.
        /// </summary>
        private void OnUntexturedColorPanelClick(object sender, EventArgs e)
        {
            ColorChooser dlg = new ColorChooser();
            dlg.Color = Converter.StringToColorUnscaled(ViewerSettings.GetInstance().UntexturedSurfaceColor);

            // Every change in the chooser is previewed live on the runtime.
            dlg.ColorChanged += delegate
            {
                _runtime.UntexturedSurfaceColor = ConverterXna.DrawingColorToXnaColor(dlg.Color);
                _runtime.Render();
            };

            // Only on OK is the color shown in the panel, saved to ViewerSettings and applied
            // again.
            dlg.Closed += delegate
            {
                if (dlg.DialogResult == DialogResult.OK)
                {
                    _pnlUntexturedColor.BackColor = dlg.Color;

                    ViewerSettings.GetInstance().UntexturedSurfaceColor = Converter.ColorToStringUnscaled(dlg.Color);
                    _runtime.UntexturedSurfaceColor = ConverterXna.DrawingColorToXnaColor(dlg.Color);
                    _runtime.Render();
                }
            };

            dlg.Show(this);
        }

        /// <summary>
        /// Same pattern as the untextured color, but it writes Environment.ClearColor on the type,
        /// so it is shared by all environments.
        /// </summary>
        private void OnBackgroundColorPanelClick(object sender, EventArgs e)
        {
            ColorChooser dlg = new ColorChooser();
            dlg.Color = Converter.StringToColorUnscaled(ViewerSettings.GetInstance().BackgroundColor);

            dlg.ColorChanged += delegate
            {
                Environment.ClearColor = ConverterXna.DrawingColorToXnaColor(dlg.Color);
                _runtime.Render();
            };

            dlg.Closed += delegate
            {
                if (dlg.DialogResult == DialogResult.OK)
                {
                    _pnlBackgroundColor.BackColor = dlg.Color;

                    ViewerSettings.GetInstance().BackgroundColor = Converter.ColorToStringUnscaled(dlg.Color);
                    Environment.ClearColor = ConverterXna.DrawingColorToXnaColor(dlg.Color);
                    _runtime.Render();
                }
            };

            dlg.Show(this);
        }

        /// <summary>
        /// Enables the sun-related controls to match the checkbox and turns the directional light
        /// on or off. During load it returns, because SetInitialEnvironmentValues sets these
        /// controls itself.
        /// </summary>
        private void OnActivateSunCheckedChanged(object sender, EventArgs e)
        {
            if (_bInitializing)
            {
                return;
            }

            _cbSyncToTime.Enabled = _cbActivateSun.Checked;

            _udShininess.Enabled = label7.Enabled = _cbActivateSun.Checked;
            // The pickers need the sun on and syncing off.
            _dtpDate.Enabled = _dtpTime.Enabled = (_cbSyncToTime.Checked == false) && (_cbActivateSun.Checked == true);
            _runtime.EnvironmentManager.CurrentEnvironment.DirectionalLightEnabled = _cbActivateSun.Checked;
            _runtime.Render();
        }

        private void OnTimeValueChanged(object sender, EventArgs e)
        {
            UpdateTime();
        }

        private void OnDateValueChanged(object sender, EventArgs e)
        {
            UpdateTime();
        }

        /// <summary>
        /// The enabling below runs even during load so the up/downs match the radio chosen in
        /// OnLoad; writing the scale back happens only after load.
        /// </summary>
        private void OnCompassScaleRadioClick(object sender, EventArgs e)
        {
            _udCompassFactorScale.Enabled = _rbCompassFreeScale.Checked;
            _udCompassHeightScale.Enabled = _rbCompassHeightScale.Checked;
            _udCompassWidthScale.Enabled = _rbCompassWidthScale.Checked;

            if (_bInitializing)
            {
                return;
            }

            OnCompassScaleFactorChanged(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Also wired to all three compass up/downs, but only the value beside the checked radio is
        /// used. None forces a factor of 1, and Width and Height turn a percentage into a factor:
        /// 25 becomes 0.25.
        /// </summary>
        private void OnCompassScaleFactorChanged(object sender, EventArgs e)
        {
            if (_bInitializing)
            {
                return;
            }

            if (_rbCompassNoScale.Checked)
            {
                _runtime.Hud.CompassScaleMode = ElementScaleMode.None;
                _runtime.Hud.CompassScaleFactor = 1;
            }
            else if (_rbCompassFreeScale.Checked)
            {
                _runtime.Hud.CompassScaleMode = ElementScaleMode.Free;
                _runtime.Hud.CompassScaleFactor = Convert.ToSingle(_udCompassFactorScale.Value);
            }
            else if (_rbCompassWidthScale.Checked)
            {
                _runtime.Hud.CompassScaleMode = ElementScaleMode.Width;
                _runtime.Hud.CompassScaleFactor = Convert.ToSingle(_udCompassWidthScale.Value / 100);
            }
            else if (_rbCompassHeightScale.Checked)
            {
                _runtime.Hud.CompassScaleMode = ElementScaleMode.Height;
                _runtime.Hud.CompassScaleFactor = Convert.ToSingle(_udCompassHeightScale.Value / 100);
            }
            _runtime.Render();
        }

        /// <summary>
        /// Legend counterpart of OnCompassScaleRadioClick.
        /// </summary>
        private void OnLegendScaleRadioClick(object sender, EventArgs e)
        {
            _udLegendFactorScale.Enabled = _rbLegendFreeScale.Checked;
            _udLegendHeightScale.Enabled = _rbLegendHeightScale.Checked;
            _udLegendWidthScale.Enabled = _rbLegendWidthScale.Checked;

            if (_bInitializing)
            {
                return;
            }

            OnLegendScaleFactorChanged(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Legend counterpart of OnCompassScaleFactorChanged; a height of 40 percent becomes a
        /// factor of 0.4.
        /// </summary>
        private void OnLegendScaleFactorChanged(object sender, EventArgs e)
        {
            if (_bInitializing)
            {
                return;
            }

            if (_rbLegendNoScale.Checked)
            {
                _runtime.Hud.LegendScaleMode = ElementScaleMode.None;
                _runtime.Hud.LegendScaleFactor = 1;
            }
            else if (_rbLegendFreeScale.Checked)
            {
                _runtime.Hud.LegendScaleMode = ElementScaleMode.Free;
                _runtime.Hud.LegendScaleFactor = Convert.ToSingle(_udLegendFactorScale.Value);
            }
            else if (_rbLegendWidthScale.Checked)
            {
                _runtime.Hud.LegendScaleMode = ElementScaleMode.Width;
                _runtime.Hud.LegendScaleFactor = Convert.ToSingle(_udLegendWidthScale.Value / 100);
            }
            else if (_rbLegendHeightScale.Checked)
            {
                _runtime.Hud.LegendScaleMode = ElementScaleMode.Height;
                _runtime.Hud.LegendScaleFactor = Convert.ToSingle(_udLegendHeightScale.Value / 100);
            }
            _runtime.Render();
        }

        /// <summary>
        /// Guarded so that setting the checkbox during load does not write the value back.
        /// </summary>
        private void OnActivateCameraLightCheckedChanged(object sender, EventArgs e)
        {
            if (_bInitializing)
            {
                return;
            }

            _runtime.CameraLightEnabled = _cbCameraLight.Checked;
            _runtime.Render();
        }

        /// <summary>
        /// The sender decides the priority; any other sender leaves it unchanged but still triggers
        /// a Render.
        /// </summary>
        private void OnCompassPriorityRadioClick(object sender, EventArgs e)
        {
            if (sender == _radioModelCustomDefault)
            {
                _runtime.Hud.CompassPriority = CompassSourcePriority.ModelCustomDefault;
            }
            else if (sender == _radioCustomDefault)
            {
                _runtime.Hud.CompassPriority = CompassSourcePriority.CustomDefault;
            }
            else if (sender == _radioDefault)
            {
                _runtime.Hud.CompassPriority = CompassSourcePriority.Default;
            }
            _runtime.Render();
        }

        /// <summary>
        /// Copies the chosen image into compass.png in the user settings folder, shows it, and
        /// reapplies the current priority so the HUD can pick up the new file.
        /// </summary>
        private void OnBrowseCompassBtnClick(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = Resources.strFilterImages;
            try
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    // Save the image
                    string strPath = Path.Combine(RuntimeConstants.UserSettingsPath, "compass.png");
                    // FromFile keeps the source open until the image is disposed, so the
                    // PictureBox gets a clone that outlives the using block.
                    using (Image img = Image.FromFile(dlg.FileName))
                    {
                        if (File.Exists(strPath))
                        {
                            File.Delete(strPath);
                        }
                        img.Save(strPath);
                        _pbCustomCompass.Image = (Image)img.Clone();
                    }
                    // Notify viewer
                    _runtime.Hud.CompassPriority = _runtime.Hud.CompassPriority;
                    _runtime.Render();
                }
            }
            catch (Exception ex)
            {
                // Any failure in the dialog, in loading, or in deleting or saving the file is
                // logged and shown to the user; nothing is rethrown.
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strInputError, ex);
            }
        }

        /// <summary>
        /// Inverse of the mapping in OnLoad: with a 0 to 100 range, 20 gives 255 * 20 / 100 = 51 on
        /// each channel of the specular gray.
        /// </summary>
        private void OnShininessValueChanged(object sender, EventArgs e)
        {
            try
            {
                byte intensity = (byte)(255 * _udShininess.Value / (_udShininess.Maximum - _udShininess.Minimum));
                _runtime.EnvironmentManager.CurrentEnvironment.DirectionalLightSpecularColor = new Color(intensity, intensity, intensity);
                _runtime.Render();
            }
            catch (Exception ex)
            {
                // A failed conversion or runtime call is logged and reported instead of leaving
                // the event handler.
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strInputError, ex);
            }
        }

        #endregion

        #region METHODS

        #endregion

        #region WINDOWS FORM DESIGNER

        /// <summary>
        /// Owns the tooltip and is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TrackBar _trackRange;
        private System.Windows.Forms.GroupBox m_grpRange;
        /// <summary>
        /// One tooltip component carries the tips for every control; OnRangeScroll also sets its
        /// title to the current range.
        /// </summary>
        private System.Windows.Forms.ToolTip _ttRange;
        private System.Windows.Forms.GroupBox m_grpAntialiasing;
        private System.Windows.Forms.TrackBar _trackAntialiasing;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TabControl _ctrlTabs;
        private System.Windows.Forms.TabPage m_tabOptions;
        private System.Windows.Forms.TabPage m_tabEnvironment;
        private System.Windows.Forms.TabPage m_tabEffect;
        private System.Windows.Forms.PictureBox _pbBackground;
        private System.Windows.Forms.ComboBox _comboBackgrounds;
        private System.Windows.Forms.PictureBox _pbEffect;
        private System.Windows.Forms.ComboBox _comboEffects;
        private System.Windows.Forms.GroupBox m_grpCameraAngle;
        private System.Windows.Forms.TrackBar _trackCameraAngle;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button _btnStandardAngle;
        private System.Windows.Forms.GroupBox _grpFog;
        private System.Windows.Forms.GroupBox _grpCloudCover;
        private System.Windows.Forms.TrackBar _trackCloudCover;
        private System.Windows.Forms.CheckBox _cbFog;
        private System.Windows.Forms.GroupBox _grpSunPosition;
        private System.Windows.Forms.CheckBox _cbSyncToTime;
        private System.Windows.Forms.Label _lblCloudy;
        private System.Windows.Forms.Label _lblClear;
        private System.Windows.Forms.GroupBox _grpAmbientLight;
        private System.Windows.Forms.TrackBar _trackAmbient;
        private System.Windows.Forms.Label _lblBright;
        private System.Windows.Forms.Label _lblDark;
        private System.Windows.Forms.GroupBox _grpUntexturedSurfaces;
        private System.Windows.Forms.Label _lblUntexturedColor;
        private System.Windows.Forms.Panel _pnlUntexturedColor;
        private System.Windows.Forms.Label _lblDate;
        private System.Windows.Forms.DateTimePicker _dtpTime;
        private System.Windows.Forms.DateTimePicker _dtpDate;
        private System.Windows.Forms.TabPage m_tabDisplayElements;
        private System.Windows.Forms.GroupBox _grpCompassScaling;
        private System.Windows.Forms.Label _lblCompassScale;
        private System.Windows.Forms.RadioButton _rbCompassHeightScale;
        private System.Windows.Forms.RadioButton _rbCompassWidthScale;
        private System.Windows.Forms.RadioButton _rbCompassFreeScale;
        private System.Windows.Forms.RadioButton _rbCompassNoScale;
        private System.Windows.Forms.NumericUpDown _udCompassFactorScale;
        private System.Windows.Forms.NumericUpDown _udCompassHeightScale;
        private System.Windows.Forms.NumericUpDown _udCompassWidthScale;
        private System.Windows.Forms.GroupBox _grpLegendScaling;
        private System.Windows.Forms.Label _lblLegendHeightPercentage;
        private System.Windows.Forms.Label _lblLegendWidthPercentage;
        private System.Windows.Forms.NumericUpDown _udLegendFactorScale;
        private System.Windows.Forms.NumericUpDown _udLegendHeightScale;
        private System.Windows.Forms.NumericUpDown _udLegendWidthScale;
        private System.Windows.Forms.Label _lblLegendScale;
        private System.Windows.Forms.RadioButton _rbLegendHeightScale;
        private System.Windows.Forms.RadioButton _rbLegendWidthScale;
        private System.Windows.Forms.RadioButton _rbLegendFreeScale;
        private System.Windows.Forms.RadioButton _rbLegendNoScale;
        private System.Windows.Forms.Label _lblCompassHeightPercentage;
        private System.Windows.Forms.Label _lblCompassWidthPercentage;
        private System.Windows.Forms.CheckBox _cbActivateSun;
        private System.Windows.Forms.GroupBox _grpCameraLight;
        private System.Windows.Forms.CheckBox _cbCameraLight;
        private System.Windows.Forms.TabControl _ctrlDisplayTabs;
        private System.Windows.Forms.TabPage _tabCompass;
        private System.Windows.Forms.TabPage _tabLegend;
        private System.Windows.Forms.GroupBox _grpCompassImagePriority;
        private System.Windows.Forms.RadioButton _radioDefault;
        private System.Windows.Forms.RadioButton _radioCustomDefault;
        private System.Windows.Forms.RadioButton _radioModelCustomDefault;
        private System.Windows.Forms.GroupBox _grpCustomCompassImage;
        private System.Windows.Forms.Button _btnBrowseCustomCompass;
        private System.Windows.Forms.PictureBox _pbCustomCompass;
        private System.Windows.Forms.Panel _pnlBackgroundColor;
        /// <summary>
        /// Label of the shininess box; it is enabled and disabled together with _udShininess.
        /// </summary>
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.NumericUpDown _udShininess;
        private System.Windows.Forms.GroupBox m_grpTextureQuality;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TrackBar _trackTexturequality;

        /// <summary>
        /// Disposes the components container and then the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer code: creates the controls, applies localized resources and help settings (the
        /// description, title and help provider are declared in the base form), and wires the
        /// events. It sets the ranges the handlers rely on: range 200 to 3500, camera angle 1 to
        /// 120 starting at 45, texture quality 0 to 4 starting at 2, ambient 0 to 255, and cloud
        /// cover 0 to 200.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DisplaySettingsForm));
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this._trackRange = new System.Windows.Forms.TrackBar();
            this.m_grpRange = new System.Windows.Forms.GroupBox();
            this._ttRange = new System.Windows.Forms.ToolTip(this.components);
            this.m_grpAntialiasing = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this._trackAntialiasing = new System.Windows.Forms.TrackBar();
            this._ctrlTabs = new System.Windows.Forms.TabControl();
            this.m_tabOptions = new System.Windows.Forms.TabPage();
            this._grpCameraLight = new System.Windows.Forms.GroupBox();
            this._cbCameraLight = new System.Windows.Forms.CheckBox();
            this._grpUntexturedSurfaces = new System.Windows.Forms.GroupBox();
            this._lblUntexturedColor = new System.Windows.Forms.Label();
            this._pnlUntexturedColor = new System.Windows.Forms.Panel();
            this.m_grpTextureQuality = new System.Windows.Forms.GroupBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this._trackTexturequality = new System.Windows.Forms.TrackBar();
            this.m_grpCameraAngle = new System.Windows.Forms.GroupBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this._btnStandardAngle = new System.Windows.Forms.Button();
            this._trackCameraAngle = new System.Windows.Forms.TrackBar();
            this.m_tabDisplayElements = new System.Windows.Forms.TabPage();
            this._ctrlDisplayTabs = new System.Windows.Forms.TabControl();
            this._tabCompass = new System.Windows.Forms.TabPage();
            this._grpCompassImagePriority = new System.Windows.Forms.GroupBox();
            this._radioDefault = new System.Windows.Forms.RadioButton();
            this._radioCustomDefault = new System.Windows.Forms.RadioButton();
            this._radioModelCustomDefault = new System.Windows.Forms.RadioButton();
            this._grpCustomCompassImage = new System.Windows.Forms.GroupBox();
            this._btnBrowseCustomCompass = new System.Windows.Forms.Button();
            this._pbCustomCompass = new System.Windows.Forms.PictureBox();
            this._grpCompassScaling = new System.Windows.Forms.GroupBox();
            this._lblCompassHeightPercentage = new System.Windows.Forms.Label();
            this._lblCompassWidthPercentage = new System.Windows.Forms.Label();
            this._udCompassFactorScale = new System.Windows.Forms.NumericUpDown();
            this._udCompassHeightScale = new System.Windows.Forms.NumericUpDown();
            this._udCompassWidthScale = new System.Windows.Forms.NumericUpDown();
            this._lblCompassScale = new System.Windows.Forms.Label();
            this._rbCompassHeightScale = new System.Windows.Forms.RadioButton();
            this._rbCompassWidthScale = new System.Windows.Forms.RadioButton();
            this._rbCompassFreeScale = new System.Windows.Forms.RadioButton();
            this._rbCompassNoScale = new System.Windows.Forms.RadioButton();
            this._tabLegend = new System.Windows.Forms.TabPage();
            this._grpLegendScaling = new System.Windows.Forms.GroupBox();
            this._lblLegendHeightPercentage = new System.Windows.Forms.Label();
            this._lblLegendWidthPercentage = new System.Windows.Forms.Label();
            this._udLegendFactorScale = new System.Windows.Forms.NumericUpDown();
            this._udLegendHeightScale = new System.Windows.Forms.NumericUpDown();
            this._udLegendWidthScale = new System.Windows.Forms.NumericUpDown();
            this._lblLegendScale = new System.Windows.Forms.Label();
            this._rbLegendHeightScale = new System.Windows.Forms.RadioButton();
            this._rbLegendWidthScale = new System.Windows.Forms.RadioButton();
            this._rbLegendFreeScale = new System.Windows.Forms.RadioButton();
            this._rbLegendNoScale = new System.Windows.Forms.RadioButton();
            this.m_tabEnvironment = new System.Windows.Forms.TabPage();
            this._grpAmbientLight = new System.Windows.Forms.GroupBox();
            this._lblBright = new System.Windows.Forms.Label();
            this._lblDark = new System.Windows.Forms.Label();
            this._trackAmbient = new System.Windows.Forms.TrackBar();
            this._grpSunPosition = new System.Windows.Forms.GroupBox();
            this.label7 = new System.Windows.Forms.Label();
            this._udShininess = new System.Windows.Forms.NumericUpDown();
            this._cbActivateSun = new System.Windows.Forms.CheckBox();
            this._lblDate = new System.Windows.Forms.Label();
            this._dtpTime = new System.Windows.Forms.DateTimePicker();
            this._dtpDate = new System.Windows.Forms.DateTimePicker();
            this._cbSyncToTime = new System.Windows.Forms.CheckBox();
            this._grpCloudCover = new System.Windows.Forms.GroupBox();
            this._lblCloudy = new System.Windows.Forms.Label();
            this._lblClear = new System.Windows.Forms.Label();
            this._trackCloudCover = new System.Windows.Forms.TrackBar();
            this._grpFog = new System.Windows.Forms.GroupBox();
            this._pnlBackgroundColor = new System.Windows.Forms.Panel();
            this._cbFog = new System.Windows.Forms.CheckBox();
            this._pbBackground = new System.Windows.Forms.PictureBox();
            this._comboBackgrounds = new System.Windows.Forms.ComboBox();
            this.m_tabEffect = new System.Windows.Forms.TabPage();
            this._comboEffects = new System.Windows.Forms.ComboBox();
            this._pbEffect = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this._trackRange)).BeginInit();
            this.m_grpRange.SuspendLayout();
            this.m_grpAntialiasing.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackAntialiasing)).BeginInit();
            this._ctrlTabs.SuspendLayout();
            this.m_tabOptions.SuspendLayout();
            this._grpCameraLight.SuspendLayout();
            this._grpUntexturedSurfaces.SuspendLayout();
            this.m_grpTextureQuality.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackTexturequality)).BeginInit();
            this.m_grpCameraAngle.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackCameraAngle)).BeginInit();
            this.m_tabDisplayElements.SuspendLayout();
            this._ctrlDisplayTabs.SuspendLayout();
            this._tabCompass.SuspendLayout();
            this._grpCompassImagePriority.SuspendLayout();
            this._grpCustomCompassImage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pbCustomCompass)).BeginInit();
            this._grpCompassScaling.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._udCompassFactorScale)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._udCompassHeightScale)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._udCompassWidthScale)).BeginInit();
            this._tabLegend.SuspendLayout();
            this._grpLegendScaling.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._udLegendFactorScale)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._udLegendHeightScale)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._udLegendWidthScale)).BeginInit();
            this.m_tabEnvironment.SuspendLayout();
            this._grpAmbientLight.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackAmbient)).BeginInit();
            this._grpSunPosition.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._udShininess)).BeginInit();
            this._grpCloudCover.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackCloudCover)).BeginInit();
            this._grpFog.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pbBackground)).BeginInit();
            this.m_tabEffect.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pbEffect)).BeginInit();
            this.SuspendLayout();
            // 
            // _lblDescription
            // 
            resources.ApplyResources(this._lblDescription, "_lblDescription");
            this._lblDescription.Appearance.DisabledImage = ((System.Drawing.Image)(resources.GetObject("resource.Image")));
            this._lblDescription.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("resource.Font1")));
            this._lblDescription.Appearance.FontSizeDelta = ((int)(resources.GetObject("resource.FontSizeDelta")));
            this._lblDescription.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("resource.FontStyleDelta")));
            this._lblDescription.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("resource.GradientMode")));
            this._lblDescription.Appearance.HoverImage = ((System.Drawing.Image)(resources.GetObject("resource.Image1")));
            this._lblDescription.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("resource.Image2")));
            this._lblDescription.Appearance.PressedImage = ((System.Drawing.Image)(resources.GetObject("resource.Image3")));
            this._hlpProvider.SetHelpKeyword(this._lblDescription, resources.GetString("this.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblDescription, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("this.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblDescription, resources.GetString("this.HelpString"));
            this._hlpProvider.SetShowHelp(this._lblDescription, ((bool)(resources.GetObject("this.ShowHelp"))));
            this._ttRange.SetToolTip(this._lblDescription, resources.GetString("this.ToolTip"));
            // 
            // _lblTitle
            // 
            resources.ApplyResources(this._lblTitle, "_lblTitle");
            this._lblTitle.Appearance.DisabledImage = ((System.Drawing.Image)(resources.GetObject("resource.Image4")));
            this._lblTitle.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("resource.Font2")));
            this._lblTitle.Appearance.FontSizeDelta = ((int)(resources.GetObject("resource.FontSizeDelta1")));
            this._lblTitle.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("resource.FontStyleDelta1")));
            this._lblTitle.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("resource.GradientMode1")));
            this._lblTitle.Appearance.HoverImage = ((System.Drawing.Image)(resources.GetObject("resource.Image5")));
            this._lblTitle.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("resource.Image6")));
            this._lblTitle.Appearance.PressedImage = ((System.Drawing.Image)(resources.GetObject("resource.Image7")));
            this._hlpProvider.SetHelpKeyword(this._lblTitle, resources.GetString("this.HelpKeyword1"));
            this._hlpProvider.SetHelpNavigator(this._lblTitle, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("this.HelpNavigator1"))));
            this._hlpProvider.SetHelpString(this._lblTitle, resources.GetString("this.HelpString1"));
            this._hlpProvider.SetShowHelp(this._lblTitle, ((bool)(resources.GetObject("this.ShowHelp1"))));
            this._ttRange.SetToolTip(this._lblTitle, resources.GetString("this.ToolTip1"));
            // 
            // _hlpProvider
            // 
            resources.ApplyResources(this._hlpProvider, "_hlpProvider");
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this._hlpProvider.SetHelpKeyword(this.label2, resources.GetString("label2.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.label2, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label2.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.label2, resources.GetString("label2.HelpString"));
            this.label2.Name = "label2";
            this._hlpProvider.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));
            this._ttRange.SetToolTip(this.label2, resources.GetString("label2.ToolTip"));
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this._hlpProvider.SetHelpKeyword(this.label1, resources.GetString("label1.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.label1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label1.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.label1, resources.GetString("label1.HelpString"));
            this.label1.Name = "label1";
            this._hlpProvider.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
            this._ttRange.SetToolTip(this.label1, resources.GetString("label1.ToolTip"));
            // 
            // _trackRange
            // 
            resources.ApplyResources(this._trackRange, "_trackRange");
            this._hlpProvider.SetHelpKeyword(this._trackRange, resources.GetString("_trackRange.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._trackRange, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_trackRange.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._trackRange, resources.GetString("_trackRange.HelpString"));
            this._trackRange.LargeChange = 20;
            this._trackRange.Maximum = 3500;
            this._trackRange.Minimum = 200;
            this._trackRange.Name = "_trackRange";
            this._hlpProvider.SetShowHelp(this._trackRange, ((bool)(resources.GetObject("_trackRange.ShowHelp"))));
            this._trackRange.SmallChange = 10;
            this._trackRange.TickFrequency = 200;
            this._trackRange.TickStyle = System.Windows.Forms.TickStyle.Both;
            this._ttRange.SetToolTip(this._trackRange, resources.GetString("_trackRange.ToolTip"));
            this._trackRange.Value = 200;
            this._trackRange.Scroll += new System.EventHandler(this.OnRangeScroll);
            // 
            // m_grpRange
            // 
            resources.ApplyResources(this.m_grpRange, "m_grpRange");
            this.m_grpRange.Controls.Add(this.label2);
            this.m_grpRange.Controls.Add(this._trackRange);
            this.m_grpRange.Controls.Add(this.label1);
            this._hlpProvider.SetHelpKeyword(this.m_grpRange, resources.GetString("m_grpRange.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.m_grpRange, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("m_grpRange.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.m_grpRange, resources.GetString("m_grpRange.HelpString"));
            this.m_grpRange.Name = "m_grpRange";
            this._hlpProvider.SetShowHelp(this.m_grpRange, ((bool)(resources.GetObject("m_grpRange.ShowHelp"))));
            this.m_grpRange.TabStop = false;
            this._ttRange.SetToolTip(this.m_grpRange, resources.GetString("m_grpRange.ToolTip"));
            // 
            // _ttRange
            // 
            this._ttRange.AutomaticDelay = 200;
            this._ttRange.ShowAlways = true;
            // 
            // m_grpAntialiasing
            // 
            resources.ApplyResources(this.m_grpAntialiasing, "m_grpAntialiasing");
            this.m_grpAntialiasing.Controls.Add(this.label4);
            this.m_grpAntialiasing.Controls.Add(this.label3);
            this.m_grpAntialiasing.Controls.Add(this._trackAntialiasing);
            this._hlpProvider.SetHelpKeyword(this.m_grpAntialiasing, resources.GetString("m_grpAntialiasing.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.m_grpAntialiasing, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("m_grpAntialiasing.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.m_grpAntialiasing, resources.GetString("m_grpAntialiasing.HelpString"));
            this.m_grpAntialiasing.Name = "m_grpAntialiasing";
            this._hlpProvider.SetShowHelp(this.m_grpAntialiasing, ((bool)(resources.GetObject("m_grpAntialiasing.ShowHelp"))));
            this.m_grpAntialiasing.TabStop = false;
            this._ttRange.SetToolTip(this.m_grpAntialiasing, resources.GetString("m_grpAntialiasing.ToolTip"));
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this._hlpProvider.SetHelpKeyword(this.label4, resources.GetString("label4.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.label4, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label4.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.label4, resources.GetString("label4.HelpString"));
            this.label4.Name = "label4";
            this._hlpProvider.SetShowHelp(this.label4, ((bool)(resources.GetObject("label4.ShowHelp"))));
            this._ttRange.SetToolTip(this.label4, resources.GetString("label4.ToolTip"));
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this._hlpProvider.SetHelpKeyword(this.label3, resources.GetString("label3.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.label3, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label3.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.label3, resources.GetString("label3.HelpString"));
            this.label3.Name = "label3";
            this._hlpProvider.SetShowHelp(this.label3, ((bool)(resources.GetObject("label3.ShowHelp"))));
            this._ttRange.SetToolTip(this.label3, resources.GetString("label3.ToolTip"));
            // 
            // _trackAntialiasing
            // 
            resources.ApplyResources(this._trackAntialiasing, "_trackAntialiasing");
            this._hlpProvider.SetHelpKeyword(this._trackAntialiasing, resources.GetString("_trackAntialiasing.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._trackAntialiasing, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_trackAntialiasing.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._trackAntialiasing, resources.GetString("_trackAntialiasing.HelpString"));
            this._trackAntialiasing.LargeChange = 1;
            this._trackAntialiasing.Maximum = 3;
            this._trackAntialiasing.Name = "_trackAntialiasing";
            this._hlpProvider.SetShowHelp(this._trackAntialiasing, ((bool)(resources.GetObject("_trackAntialiasing.ShowHelp"))));
            this._trackAntialiasing.TickStyle = System.Windows.Forms.TickStyle.Both;
            this._ttRange.SetToolTip(this._trackAntialiasing, resources.GetString("_trackAntialiasing.ToolTip"));
            this._trackAntialiasing.Value = 3;
            this._trackAntialiasing.Scroll += new System.EventHandler(this.OnAntialiasingScroll);
            // 
            // _ctrlTabs
            // 
            resources.ApplyResources(this._ctrlTabs, "_ctrlTabs");
            this._ctrlTabs.Controls.Add(this.m_tabOptions);
            this._ctrlTabs.Controls.Add(this.m_tabDisplayElements);
            this._ctrlTabs.Controls.Add(this.m_tabEnvironment);
            this._ctrlTabs.Controls.Add(this.m_tabEffect);
            this._hlpProvider.SetHelpKeyword(this._ctrlTabs, resources.GetString("_ctrlTabs.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._ctrlTabs, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_ctrlTabs.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._ctrlTabs, resources.GetString("_ctrlTabs.HelpString"));
            this._ctrlTabs.Name = "_ctrlTabs";
            this._ctrlTabs.SelectedIndex = 0;
            this._hlpProvider.SetShowHelp(this._ctrlTabs, ((bool)(resources.GetObject("_ctrlTabs.ShowHelp"))));
            this._ttRange.SetToolTip(this._ctrlTabs, resources.GetString("_ctrlTabs.ToolTip"));
            // 
            // m_tabOptions
            // 
            resources.ApplyResources(this.m_tabOptions, "m_tabOptions");
            this.m_tabOptions.BackColor = System.Drawing.Color.Transparent;
            this.m_tabOptions.Controls.Add(this._grpCameraLight);
            this.m_tabOptions.Controls.Add(this._grpUntexturedSurfaces);
            this.m_tabOptions.Controls.Add(this.m_grpTextureQuality);
            this.m_tabOptions.Controls.Add(this.m_grpAntialiasing);
            this.m_tabOptions.Controls.Add(this.m_grpCameraAngle);
            this.m_tabOptions.Controls.Add(this.m_grpRange);
            this._hlpProvider.SetHelpKeyword(this.m_tabOptions, resources.GetString("m_tabOptions.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.m_tabOptions, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("m_tabOptions.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.m_tabOptions, resources.GetString("m_tabOptions.HelpString"));
            this.m_tabOptions.Name = "m_tabOptions";
            this._hlpProvider.SetShowHelp(this.m_tabOptions, ((bool)(resources.GetObject("m_tabOptions.ShowHelp"))));
            this._ttRange.SetToolTip(this.m_tabOptions, resources.GetString("m_tabOptions.ToolTip"));
            this.m_tabOptions.UseVisualStyleBackColor = true;
            // 
            // _grpCameraLight
            // 
            resources.ApplyResources(this._grpCameraLight, "_grpCameraLight");
            this._grpCameraLight.Controls.Add(this._cbCameraLight);
            this._hlpProvider.SetHelpKeyword(this._grpCameraLight, resources.GetString("_grpCameraLight.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._grpCameraLight, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpCameraLight.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._grpCameraLight, resources.GetString("_grpCameraLight.HelpString"));
            this._grpCameraLight.Name = "_grpCameraLight";
            this._hlpProvider.SetShowHelp(this._grpCameraLight, ((bool)(resources.GetObject("_grpCameraLight.ShowHelp"))));
            this._grpCameraLight.TabStop = false;
            this._ttRange.SetToolTip(this._grpCameraLight, resources.GetString("_grpCameraLight.ToolTip"));
            // 
            // _cbCameraLight
            // 
            resources.ApplyResources(this._cbCameraLight, "_cbCameraLight");
            this._hlpProvider.SetHelpKeyword(this._cbCameraLight, resources.GetString("_cbCameraLight.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._cbCameraLight, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_cbCameraLight.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._cbCameraLight, resources.GetString("_cbCameraLight.HelpString"));
            this._cbCameraLight.Name = "_cbCameraLight";
            this._hlpProvider.SetShowHelp(this._cbCameraLight, ((bool)(resources.GetObject("_cbCameraLight.ShowHelp"))));
            this._ttRange.SetToolTip(this._cbCameraLight, resources.GetString("_cbCameraLight.ToolTip"));
            this._cbCameraLight.UseVisualStyleBackColor = true;
            this._cbCameraLight.CheckedChanged += new System.EventHandler(this.OnActivateCameraLightCheckedChanged);
            // 
            // _grpUntexturedSurfaces
            // 
            resources.ApplyResources(this._grpUntexturedSurfaces, "_grpUntexturedSurfaces");
            this._grpUntexturedSurfaces.Controls.Add(this._lblUntexturedColor);
            this._grpUntexturedSurfaces.Controls.Add(this._pnlUntexturedColor);
            this._hlpProvider.SetHelpKeyword(this._grpUntexturedSurfaces, resources.GetString("_grpUntexturedSurfaces.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._grpUntexturedSurfaces, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpUntexturedSurfaces.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._grpUntexturedSurfaces, resources.GetString("_grpUntexturedSurfaces.HelpString"));
            this._grpUntexturedSurfaces.Name = "_grpUntexturedSurfaces";
            this._hlpProvider.SetShowHelp(this._grpUntexturedSurfaces, ((bool)(resources.GetObject("_grpUntexturedSurfaces.ShowHelp"))));
            this._grpUntexturedSurfaces.TabStop = false;
            this._ttRange.SetToolTip(this._grpUntexturedSurfaces, resources.GetString("_grpUntexturedSurfaces.ToolTip"));
            // 
            // _lblUntexturedColor
            // 
            resources.ApplyResources(this._lblUntexturedColor, "_lblUntexturedColor");
            this._hlpProvider.SetHelpKeyword(this._lblUntexturedColor, resources.GetString("_lblUntexturedColor.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblUntexturedColor, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblUntexturedColor.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblUntexturedColor, resources.GetString("_lblUntexturedColor.HelpString"));
            this._lblUntexturedColor.Name = "_lblUntexturedColor";
            this._hlpProvider.SetShowHelp(this._lblUntexturedColor, ((bool)(resources.GetObject("_lblUntexturedColor.ShowHelp"))));
            this._ttRange.SetToolTip(this._lblUntexturedColor, resources.GetString("_lblUntexturedColor.ToolTip"));
            // 
            // _pnlUntexturedColor
            // 
            resources.ApplyResources(this._pnlUntexturedColor, "_pnlUntexturedColor");
            this._pnlUntexturedColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._pnlUntexturedColor.Cursor = System.Windows.Forms.Cursors.Hand;
            this._hlpProvider.SetHelpKeyword(this._pnlUntexturedColor, resources.GetString("_pnlUntexturedColor.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._pnlUntexturedColor, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pnlUntexturedColor.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._pnlUntexturedColor, resources.GetString("_pnlUntexturedColor.HelpString"));
            this._pnlUntexturedColor.Name = "_pnlUntexturedColor";
            this._hlpProvider.SetShowHelp(this._pnlUntexturedColor, ((bool)(resources.GetObject("_pnlUntexturedColor.ShowHelp"))));
            this._ttRange.SetToolTip(this._pnlUntexturedColor, resources.GetString("_pnlUntexturedColor.ToolTip"));
            this._pnlUntexturedColor.Click += new System.EventHandler(this.OnUntexturedColorPanelClick);
            // 
            // m_grpTextureQuality
            // 
            resources.ApplyResources(this.m_grpTextureQuality, "m_grpTextureQuality");
            this.m_grpTextureQuality.Controls.Add(this.label8);
            this.m_grpTextureQuality.Controls.Add(this.label9);
            this.m_grpTextureQuality.Controls.Add(this._trackTexturequality);
            this._hlpProvider.SetHelpKeyword(this.m_grpTextureQuality, resources.GetString("m_grpTextureQuality.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.m_grpTextureQuality, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("m_grpTextureQuality.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.m_grpTextureQuality, resources.GetString("m_grpTextureQuality.HelpString"));
            this.m_grpTextureQuality.Name = "m_grpTextureQuality";
            this._hlpProvider.SetShowHelp(this.m_grpTextureQuality, ((bool)(resources.GetObject("m_grpTextureQuality.ShowHelp"))));
            this.m_grpTextureQuality.TabStop = false;
            this._ttRange.SetToolTip(this.m_grpTextureQuality, resources.GetString("m_grpTextureQuality.ToolTip"));
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this._hlpProvider.SetHelpKeyword(this.label8, resources.GetString("label8.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.label8, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label8.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.label8, resources.GetString("label8.HelpString"));
            this.label8.Name = "label8";
            this._hlpProvider.SetShowHelp(this.label8, ((bool)(resources.GetObject("label8.ShowHelp"))));
            this._ttRange.SetToolTip(this.label8, resources.GetString("label8.ToolTip"));
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this._hlpProvider.SetHelpKeyword(this.label9, resources.GetString("label9.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.label9, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label9.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.label9, resources.GetString("label9.HelpString"));
            this.label9.Name = "label9";
            this._hlpProvider.SetShowHelp(this.label9, ((bool)(resources.GetObject("label9.ShowHelp"))));
            this._ttRange.SetToolTip(this.label9, resources.GetString("label9.ToolTip"));
            // 
            // _trackTexturequality
            // 
            resources.ApplyResources(this._trackTexturequality, "_trackTexturequality");
            this._hlpProvider.SetHelpKeyword(this._trackTexturequality, resources.GetString("_trackTexturequality.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._trackTexturequality, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_trackTexturequality.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._trackTexturequality, resources.GetString("_trackTexturequality.HelpString"));
            this._trackTexturequality.LargeChange = 1;
            this._trackTexturequality.Maximum = 4;
            this._trackTexturequality.Name = "_trackTexturequality";
            this._hlpProvider.SetShowHelp(this._trackTexturequality, ((bool)(resources.GetObject("_trackTexturequality.ShowHelp"))));
            this._trackTexturequality.TickStyle = System.Windows.Forms.TickStyle.Both;
            this._ttRange.SetToolTip(this._trackTexturequality, resources.GetString("_trackTexturequality.ToolTip"));
            this._trackTexturequality.Value = 2;
            this._trackTexturequality.Scroll += new System.EventHandler(this.OnTexturequalityScroll);
            // 
            // m_grpCameraAngle
            // 
            resources.ApplyResources(this.m_grpCameraAngle, "m_grpCameraAngle");
            this.m_grpCameraAngle.Controls.Add(this.label6);
            this.m_grpCameraAngle.Controls.Add(this.label5);
            this.m_grpCameraAngle.Controls.Add(this._btnStandardAngle);
            this.m_grpCameraAngle.Controls.Add(this._trackCameraAngle);
            this._hlpProvider.SetHelpKeyword(this.m_grpCameraAngle, resources.GetString("m_grpCameraAngle.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.m_grpCameraAngle, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("m_grpCameraAngle.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.m_grpCameraAngle, resources.GetString("m_grpCameraAngle.HelpString"));
            this.m_grpCameraAngle.Name = "m_grpCameraAngle";
            this._hlpProvider.SetShowHelp(this.m_grpCameraAngle, ((bool)(resources.GetObject("m_grpCameraAngle.ShowHelp"))));
            this.m_grpCameraAngle.TabStop = false;
            this._ttRange.SetToolTip(this.m_grpCameraAngle, resources.GetString("m_grpCameraAngle.ToolTip"));
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this._hlpProvider.SetHelpKeyword(this.label6, resources.GetString("label6.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.label6, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label6.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.label6, resources.GetString("label6.HelpString"));
            this.label6.Name = "label6";
            this._hlpProvider.SetShowHelp(this.label6, ((bool)(resources.GetObject("label6.ShowHelp"))));
            this._ttRange.SetToolTip(this.label6, resources.GetString("label6.ToolTip"));
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this._hlpProvider.SetHelpKeyword(this.label5, resources.GetString("label5.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.label5, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label5.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.label5, resources.GetString("label5.HelpString"));
            this.label5.Name = "label5";
            this._hlpProvider.SetShowHelp(this.label5, ((bool)(resources.GetObject("label5.ShowHelp"))));
            this._ttRange.SetToolTip(this.label5, resources.GetString("label5.ToolTip"));
            // 
            // _btnStandardAngle
            // 
            resources.ApplyResources(this._btnStandardAngle, "_btnStandardAngle");
            this._hlpProvider.SetHelpKeyword(this._btnStandardAngle, resources.GetString("_btnStandardAngle.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._btnStandardAngle, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnStandardAngle.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._btnStandardAngle, resources.GetString("_btnStandardAngle.HelpString"));
            this._btnStandardAngle.Name = "_btnStandardAngle";
            this._hlpProvider.SetShowHelp(this._btnStandardAngle, ((bool)(resources.GetObject("_btnStandardAngle.ShowHelp"))));
            this._ttRange.SetToolTip(this._btnStandardAngle, resources.GetString("_btnStandardAngle.ToolTip"));
            this._btnStandardAngle.UseVisualStyleBackColor = true;
            this._btnStandardAngle.Click += new System.EventHandler(this.OnStandardAngleBtnClick);
            // 
            // _trackCameraAngle
            // 
            resources.ApplyResources(this._trackCameraAngle, "_trackCameraAngle");
            this._hlpProvider.SetHelpKeyword(this._trackCameraAngle, resources.GetString("_trackCameraAngle.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._trackCameraAngle, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_trackCameraAngle.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._trackCameraAngle, resources.GetString("_trackCameraAngle.HelpString"));
            this._trackCameraAngle.LargeChange = 20;
            this._trackCameraAngle.Maximum = 120;
            this._trackCameraAngle.Minimum = 1;
            this._trackCameraAngle.Name = "_trackCameraAngle";
            this._hlpProvider.SetShowHelp(this._trackCameraAngle, ((bool)(resources.GetObject("_trackCameraAngle.ShowHelp"))));
            this._trackCameraAngle.SmallChange = 2;
            this._trackCameraAngle.TickFrequency = 10;
            this._trackCameraAngle.TickStyle = System.Windows.Forms.TickStyle.Both;
            this._ttRange.SetToolTip(this._trackCameraAngle, resources.GetString("_trackCameraAngle.ToolTip"));
            this._trackCameraAngle.Value = 45;
            this._trackCameraAngle.Scroll += new System.EventHandler(this.OnCameraAngleScroll);
            // 
            // m_tabDisplayElements
            // 
            resources.ApplyResources(this.m_tabDisplayElements, "m_tabDisplayElements");
            this.m_tabDisplayElements.Controls.Add(this._ctrlDisplayTabs);
            this._hlpProvider.SetHelpKeyword(this.m_tabDisplayElements, resources.GetString("m_tabDisplayElements.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.m_tabDisplayElements, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("m_tabDisplayElements.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.m_tabDisplayElements, resources.GetString("m_tabDisplayElements.HelpString"));
            this.m_tabDisplayElements.Name = "m_tabDisplayElements";
            this._hlpProvider.SetShowHelp(this.m_tabDisplayElements, ((bool)(resources.GetObject("m_tabDisplayElements.ShowHelp"))));
            this._ttRange.SetToolTip(this.m_tabDisplayElements, resources.GetString("m_tabDisplayElements.ToolTip"));
            this.m_tabDisplayElements.UseVisualStyleBackColor = true;
            // 
            // _ctrlDisplayTabs
            // 
            resources.ApplyResources(this._ctrlDisplayTabs, "_ctrlDisplayTabs");
            this._ctrlDisplayTabs.Controls.Add(this._tabCompass);
            this._ctrlDisplayTabs.Controls.Add(this._tabLegend);
            this._hlpProvider.SetHelpKeyword(this._ctrlDisplayTabs, resources.GetString("_ctrlDisplayTabs.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._ctrlDisplayTabs, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_ctrlDisplayTabs.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._ctrlDisplayTabs, resources.GetString("_ctrlDisplayTabs.HelpString"));
            this._ctrlDisplayTabs.Name = "_ctrlDisplayTabs";
            this._ctrlDisplayTabs.SelectedIndex = 0;
            this._hlpProvider.SetShowHelp(this._ctrlDisplayTabs, ((bool)(resources.GetObject("_ctrlDisplayTabs.ShowHelp"))));
            this._ttRange.SetToolTip(this._ctrlDisplayTabs, resources.GetString("_ctrlDisplayTabs.ToolTip"));
            // 
            // _tabCompass
            // 
            resources.ApplyResources(this._tabCompass, "_tabCompass");
            this._tabCompass.Controls.Add(this._grpCompassImagePriority);
            this._tabCompass.Controls.Add(this._grpCustomCompassImage);
            this._tabCompass.Controls.Add(this._grpCompassScaling);
            this._hlpProvider.SetHelpKeyword(this._tabCompass, resources.GetString("_tabCompass.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tabCompass, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tabCompass.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tabCompass, resources.GetString("_tabCompass.HelpString"));
            this._tabCompass.Name = "_tabCompass";
            this._hlpProvider.SetShowHelp(this._tabCompass, ((bool)(resources.GetObject("_tabCompass.ShowHelp"))));
            this._ttRange.SetToolTip(this._tabCompass, resources.GetString("_tabCompass.ToolTip"));
            this._tabCompass.UseVisualStyleBackColor = true;
            // 
            // _grpCompassImagePriority
            // 
            resources.ApplyResources(this._grpCompassImagePriority, "_grpCompassImagePriority");
            this._grpCompassImagePriority.Controls.Add(this._radioDefault);
            this._grpCompassImagePriority.Controls.Add(this._radioCustomDefault);
            this._grpCompassImagePriority.Controls.Add(this._radioModelCustomDefault);
            this._hlpProvider.SetHelpKeyword(this._grpCompassImagePriority, resources.GetString("_grpCompassImagePriority.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._grpCompassImagePriority, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpCompassImagePriority.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._grpCompassImagePriority, resources.GetString("_grpCompassImagePriority.HelpString"));
            this._grpCompassImagePriority.Name = "_grpCompassImagePriority";
            this._hlpProvider.SetShowHelp(this._grpCompassImagePriority, ((bool)(resources.GetObject("_grpCompassImagePriority.ShowHelp"))));
            this._grpCompassImagePriority.TabStop = false;
            this._ttRange.SetToolTip(this._grpCompassImagePriority, resources.GetString("_grpCompassImagePriority.ToolTip"));
            // 
            // _radioDefault
            // 
            resources.ApplyResources(this._radioDefault, "_radioDefault");
            this._hlpProvider.SetHelpKeyword(this._radioDefault, resources.GetString("_radioDefault.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._radioDefault, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_radioDefault.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._radioDefault, resources.GetString("_radioDefault.HelpString"));
            this._radioDefault.Name = "_radioDefault";
            this._hlpProvider.SetShowHelp(this._radioDefault, ((bool)(resources.GetObject("_radioDefault.ShowHelp"))));
            this._radioDefault.TabStop = true;
            this._ttRange.SetToolTip(this._radioDefault, resources.GetString("_radioDefault.ToolTip"));
            this._radioDefault.UseVisualStyleBackColor = true;
            this._radioDefault.Click += new System.EventHandler(this.OnCompassPriorityRadioClick);
            // 
            // _radioCustomDefault
            // 
            resources.ApplyResources(this._radioCustomDefault, "_radioCustomDefault");
            this._hlpProvider.SetHelpKeyword(this._radioCustomDefault, resources.GetString("_radioCustomDefault.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._radioCustomDefault, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_radioCustomDefault.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._radioCustomDefault, resources.GetString("_radioCustomDefault.HelpString"));
            this._radioCustomDefault.Name = "_radioCustomDefault";
            this._hlpProvider.SetShowHelp(this._radioCustomDefault, ((bool)(resources.GetObject("_radioCustomDefault.ShowHelp"))));
            this._radioCustomDefault.TabStop = true;
            this._ttRange.SetToolTip(this._radioCustomDefault, resources.GetString("_radioCustomDefault.ToolTip"));
            this._radioCustomDefault.UseVisualStyleBackColor = true;
            this._radioCustomDefault.Click += new System.EventHandler(this.OnCompassPriorityRadioClick);
            // 
            // _radioModelCustomDefault
            // 
            resources.ApplyResources(this._radioModelCustomDefault, "_radioModelCustomDefault");
            this._hlpProvider.SetHelpKeyword(this._radioModelCustomDefault, resources.GetString("_radioModelCustomDefault.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._radioModelCustomDefault, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_radioModelCustomDefault.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._radioModelCustomDefault, resources.GetString("_radioModelCustomDefault.HelpString"));
            this._radioModelCustomDefault.Name = "_radioModelCustomDefault";
            this._hlpProvider.SetShowHelp(this._radioModelCustomDefault, ((bool)(resources.GetObject("_radioModelCustomDefault.ShowHelp"))));
            this._radioModelCustomDefault.TabStop = true;
            this._ttRange.SetToolTip(this._radioModelCustomDefault, resources.GetString("_radioModelCustomDefault.ToolTip"));
            this._radioModelCustomDefault.UseVisualStyleBackColor = true;
            this._radioModelCustomDefault.Click += new System.EventHandler(this.OnCompassPriorityRadioClick);
            // 
            // _grpCustomCompassImage
            // 
            resources.ApplyResources(this._grpCustomCompassImage, "_grpCustomCompassImage");
            this._grpCustomCompassImage.Controls.Add(this._btnBrowseCustomCompass);
            this._grpCustomCompassImage.Controls.Add(this._pbCustomCompass);
            this._hlpProvider.SetHelpKeyword(this._grpCustomCompassImage, resources.GetString("_grpCustomCompassImage.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._grpCustomCompassImage, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpCustomCompassImage.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._grpCustomCompassImage, resources.GetString("_grpCustomCompassImage.HelpString"));
            this._grpCustomCompassImage.Name = "_grpCustomCompassImage";
            this._hlpProvider.SetShowHelp(this._grpCustomCompassImage, ((bool)(resources.GetObject("_grpCustomCompassImage.ShowHelp"))));
            this._grpCustomCompassImage.TabStop = false;
            this._ttRange.SetToolTip(this._grpCustomCompassImage, resources.GetString("_grpCustomCompassImage.ToolTip"));
            // 
            // _btnBrowseCustomCompass
            // 
            resources.ApplyResources(this._btnBrowseCustomCompass, "_btnBrowseCustomCompass");
            this._hlpProvider.SetHelpKeyword(this._btnBrowseCustomCompass, resources.GetString("_btnBrowseCustomCompass.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._btnBrowseCustomCompass, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnBrowseCustomCompass.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._btnBrowseCustomCompass, resources.GetString("_btnBrowseCustomCompass.HelpString"));
            this._btnBrowseCustomCompass.Name = "_btnBrowseCustomCompass";
            this._hlpProvider.SetShowHelp(this._btnBrowseCustomCompass, ((bool)(resources.GetObject("_btnBrowseCustomCompass.ShowHelp"))));
            this._ttRange.SetToolTip(this._btnBrowseCustomCompass, resources.GetString("_btnBrowseCustomCompass.ToolTip"));
            this._btnBrowseCustomCompass.UseVisualStyleBackColor = true;
            this._btnBrowseCustomCompass.Click += new System.EventHandler(this.OnBrowseCompassBtnClick);
            // 
            // _pbCustomCompass
            // 
            resources.ApplyResources(this._pbCustomCompass, "_pbCustomCompass");
            this._pbCustomCompass.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._hlpProvider.SetHelpKeyword(this._pbCustomCompass, resources.GetString("_pbCustomCompass.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._pbCustomCompass, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pbCustomCompass.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._pbCustomCompass, resources.GetString("_pbCustomCompass.HelpString"));
            this._pbCustomCompass.Name = "_pbCustomCompass";
            this._hlpProvider.SetShowHelp(this._pbCustomCompass, ((bool)(resources.GetObject("_pbCustomCompass.ShowHelp"))));
            this._pbCustomCompass.TabStop = false;
            this._ttRange.SetToolTip(this._pbCustomCompass, resources.GetString("_pbCustomCompass.ToolTip"));
            // 
            // _grpCompassScaling
            // 
            resources.ApplyResources(this._grpCompassScaling, "_grpCompassScaling");
            this._grpCompassScaling.Controls.Add(this._lblCompassHeightPercentage);
            this._grpCompassScaling.Controls.Add(this._lblCompassWidthPercentage);
            this._grpCompassScaling.Controls.Add(this._udCompassFactorScale);
            this._grpCompassScaling.Controls.Add(this._udCompassHeightScale);
            this._grpCompassScaling.Controls.Add(this._udCompassWidthScale);
            this._grpCompassScaling.Controls.Add(this._lblCompassScale);
            this._grpCompassScaling.Controls.Add(this._rbCompassHeightScale);
            this._grpCompassScaling.Controls.Add(this._rbCompassWidthScale);
            this._grpCompassScaling.Controls.Add(this._rbCompassFreeScale);
            this._grpCompassScaling.Controls.Add(this._rbCompassNoScale);
            this._hlpProvider.SetHelpKeyword(this._grpCompassScaling, resources.GetString("_grpCompassScaling.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._grpCompassScaling, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpCompassScaling.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._grpCompassScaling, resources.GetString("_grpCompassScaling.HelpString"));
            this._grpCompassScaling.Name = "_grpCompassScaling";
            this._hlpProvider.SetShowHelp(this._grpCompassScaling, ((bool)(resources.GetObject("_grpCompassScaling.ShowHelp"))));
            this._grpCompassScaling.TabStop = false;
            this._ttRange.SetToolTip(this._grpCompassScaling, resources.GetString("_grpCompassScaling.ToolTip"));
            // 
            // _lblCompassHeightPercentage
            // 
            resources.ApplyResources(this._lblCompassHeightPercentage, "_lblCompassHeightPercentage");
            this._hlpProvider.SetHelpKeyword(this._lblCompassHeightPercentage, resources.GetString("_lblCompassHeightPercentage.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblCompassHeightPercentage, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblCompassHeightPercentage.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblCompassHeightPercentage, resources.GetString("_lblCompassHeightPercentage.HelpString"));
            this._lblCompassHeightPercentage.Name = "_lblCompassHeightPercentage";
            this._hlpProvider.SetShowHelp(this._lblCompassHeightPercentage, ((bool)(resources.GetObject("_lblCompassHeightPercentage.ShowHelp"))));
            this._ttRange.SetToolTip(this._lblCompassHeightPercentage, resources.GetString("_lblCompassHeightPercentage.ToolTip"));
            // 
            // _lblCompassWidthPercentage
            // 
            resources.ApplyResources(this._lblCompassWidthPercentage, "_lblCompassWidthPercentage");
            this._hlpProvider.SetHelpKeyword(this._lblCompassWidthPercentage, resources.GetString("_lblCompassWidthPercentage.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblCompassWidthPercentage, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblCompassWidthPercentage.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblCompassWidthPercentage, resources.GetString("_lblCompassWidthPercentage.HelpString"));
            this._lblCompassWidthPercentage.Name = "_lblCompassWidthPercentage";
            this._hlpProvider.SetShowHelp(this._lblCompassWidthPercentage, ((bool)(resources.GetObject("_lblCompassWidthPercentage.ShowHelp"))));
            this._ttRange.SetToolTip(this._lblCompassWidthPercentage, resources.GetString("_lblCompassWidthPercentage.ToolTip"));
            // 
            // _udCompassFactorScale
            // 
            resources.ApplyResources(this._udCompassFactorScale, "_udCompassFactorScale");
            this._udCompassFactorScale.DecimalPlaces = 2;
            this._hlpProvider.SetHelpKeyword(this._udCompassFactorScale, resources.GetString("_udCompassFactorScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._udCompassFactorScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_udCompassFactorScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._udCompassFactorScale, resources.GetString("_udCompassFactorScale.HelpString"));
            this._udCompassFactorScale.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this._udCompassFactorScale.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this._udCompassFactorScale.Name = "_udCompassFactorScale";
            this._hlpProvider.SetShowHelp(this._udCompassFactorScale, ((bool)(resources.GetObject("_udCompassFactorScale.ShowHelp"))));
            this._ttRange.SetToolTip(this._udCompassFactorScale, resources.GetString("_udCompassFactorScale.ToolTip"));
            this._udCompassFactorScale.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._udCompassFactorScale.ValueChanged += new System.EventHandler(this.OnCompassScaleFactorChanged);
            // 
            // _udCompassHeightScale
            // 
            resources.ApplyResources(this._udCompassHeightScale, "_udCompassHeightScale");
            this._hlpProvider.SetHelpKeyword(this._udCompassHeightScale, resources.GetString("_udCompassHeightScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._udCompassHeightScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_udCompassHeightScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._udCompassHeightScale, resources.GetString("_udCompassHeightScale.HelpString"));
            this._udCompassHeightScale.Name = "_udCompassHeightScale";
            this._hlpProvider.SetShowHelp(this._udCompassHeightScale, ((bool)(resources.GetObject("_udCompassHeightScale.ShowHelp"))));
            this._ttRange.SetToolTip(this._udCompassHeightScale, resources.GetString("_udCompassHeightScale.ToolTip"));
            this._udCompassHeightScale.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this._udCompassHeightScale.ValueChanged += new System.EventHandler(this.OnCompassScaleFactorChanged);
            // 
            // _udCompassWidthScale
            // 
            resources.ApplyResources(this._udCompassWidthScale, "_udCompassWidthScale");
            this._hlpProvider.SetHelpKeyword(this._udCompassWidthScale, resources.GetString("_udCompassWidthScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._udCompassWidthScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_udCompassWidthScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._udCompassWidthScale, resources.GetString("_udCompassWidthScale.HelpString"));
            this._udCompassWidthScale.Name = "_udCompassWidthScale";
            this._hlpProvider.SetShowHelp(this._udCompassWidthScale, ((bool)(resources.GetObject("_udCompassWidthScale.ShowHelp"))));
            this._ttRange.SetToolTip(this._udCompassWidthScale, resources.GetString("_udCompassWidthScale.ToolTip"));
            this._udCompassWidthScale.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this._udCompassWidthScale.ValueChanged += new System.EventHandler(this.OnCompassScaleFactorChanged);
            // 
            // _lblCompassScale
            // 
            resources.ApplyResources(this._lblCompassScale, "_lblCompassScale");
            this._hlpProvider.SetHelpKeyword(this._lblCompassScale, resources.GetString("_lblCompassScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblCompassScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblCompassScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblCompassScale, resources.GetString("_lblCompassScale.HelpString"));
            this._lblCompassScale.Name = "_lblCompassScale";
            this._hlpProvider.SetShowHelp(this._lblCompassScale, ((bool)(resources.GetObject("_lblCompassScale.ShowHelp"))));
            this._ttRange.SetToolTip(this._lblCompassScale, resources.GetString("_lblCompassScale.ToolTip"));
            // 
            // _rbCompassHeightScale
            // 
            resources.ApplyResources(this._rbCompassHeightScale, "_rbCompassHeightScale");
            this._hlpProvider.SetHelpKeyword(this._rbCompassHeightScale, resources.GetString("_rbCompassHeightScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._rbCompassHeightScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_rbCompassHeightScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._rbCompassHeightScale, resources.GetString("_rbCompassHeightScale.HelpString"));
            this._rbCompassHeightScale.Name = "_rbCompassHeightScale";
            this._hlpProvider.SetShowHelp(this._rbCompassHeightScale, ((bool)(resources.GetObject("_rbCompassHeightScale.ShowHelp"))));
            this._ttRange.SetToolTip(this._rbCompassHeightScale, resources.GetString("_rbCompassHeightScale.ToolTip"));
            this._rbCompassHeightScale.UseVisualStyleBackColor = true;
            this._rbCompassHeightScale.Click += new System.EventHandler(this.OnCompassScaleRadioClick);
            // 
            // _rbCompassWidthScale
            // 
            resources.ApplyResources(this._rbCompassWidthScale, "_rbCompassWidthScale");
            this._hlpProvider.SetHelpKeyword(this._rbCompassWidthScale, resources.GetString("_rbCompassWidthScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._rbCompassWidthScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_rbCompassWidthScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._rbCompassWidthScale, resources.GetString("_rbCompassWidthScale.HelpString"));
            this._rbCompassWidthScale.Name = "_rbCompassWidthScale";
            this._hlpProvider.SetShowHelp(this._rbCompassWidthScale, ((bool)(resources.GetObject("_rbCompassWidthScale.ShowHelp"))));
            this._ttRange.SetToolTip(this._rbCompassWidthScale, resources.GetString("_rbCompassWidthScale.ToolTip"));
            this._rbCompassWidthScale.UseVisualStyleBackColor = true;
            this._rbCompassWidthScale.Click += new System.EventHandler(this.OnCompassScaleRadioClick);
            // 
            // _rbCompassFreeScale
            // 
            resources.ApplyResources(this._rbCompassFreeScale, "_rbCompassFreeScale");
            this._hlpProvider.SetHelpKeyword(this._rbCompassFreeScale, resources.GetString("_rbCompassFreeScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._rbCompassFreeScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_rbCompassFreeScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._rbCompassFreeScale, resources.GetString("_rbCompassFreeScale.HelpString"));
            this._rbCompassFreeScale.Name = "_rbCompassFreeScale";
            this._hlpProvider.SetShowHelp(this._rbCompassFreeScale, ((bool)(resources.GetObject("_rbCompassFreeScale.ShowHelp"))));
            this._ttRange.SetToolTip(this._rbCompassFreeScale, resources.GetString("_rbCompassFreeScale.ToolTip"));
            this._rbCompassFreeScale.UseVisualStyleBackColor = true;
            this._rbCompassFreeScale.Click += new System.EventHandler(this.OnCompassScaleRadioClick);
            // 
            // _rbCompassNoScale
            // 
            resources.ApplyResources(this._rbCompassNoScale, "_rbCompassNoScale");
            this._rbCompassNoScale.Checked = true;
            this._hlpProvider.SetHelpKeyword(this._rbCompassNoScale, resources.GetString("_rbCompassNoScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._rbCompassNoScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_rbCompassNoScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._rbCompassNoScale, resources.GetString("_rbCompassNoScale.HelpString"));
            this._rbCompassNoScale.Name = "_rbCompassNoScale";
            this._hlpProvider.SetShowHelp(this._rbCompassNoScale, ((bool)(resources.GetObject("_rbCompassNoScale.ShowHelp"))));
            this._rbCompassNoScale.TabStop = true;
            this._ttRange.SetToolTip(this._rbCompassNoScale, resources.GetString("_rbCompassNoScale.ToolTip"));
            this._rbCompassNoScale.UseVisualStyleBackColor = true;
            this._rbCompassNoScale.Click += new System.EventHandler(this.OnCompassScaleRadioClick);
            // 
            // _tabLegend
            // 
            resources.ApplyResources(this._tabLegend, "_tabLegend");
            this._tabLegend.Controls.Add(this._grpLegendScaling);
            this._hlpProvider.SetHelpKeyword(this._tabLegend, resources.GetString("_tabLegend.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tabLegend, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tabLegend.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tabLegend, resources.GetString("_tabLegend.HelpString"));
            this._tabLegend.Name = "_tabLegend";
            this._hlpProvider.SetShowHelp(this._tabLegend, ((bool)(resources.GetObject("_tabLegend.ShowHelp"))));
            this._ttRange.SetToolTip(this._tabLegend, resources.GetString("_tabLegend.ToolTip"));
            this._tabLegend.UseVisualStyleBackColor = true;
            // 
            // _grpLegendScaling
            // 
            resources.ApplyResources(this._grpLegendScaling, "_grpLegendScaling");
            this._grpLegendScaling.Controls.Add(this._lblLegendHeightPercentage);
            this._grpLegendScaling.Controls.Add(this._lblLegendWidthPercentage);
            this._grpLegendScaling.Controls.Add(this._udLegendFactorScale);
            this._grpLegendScaling.Controls.Add(this._udLegendHeightScale);
            this._grpLegendScaling.Controls.Add(this._udLegendWidthScale);
            this._grpLegendScaling.Controls.Add(this._lblLegendScale);
            this._grpLegendScaling.Controls.Add(this._rbLegendHeightScale);
            this._grpLegendScaling.Controls.Add(this._rbLegendWidthScale);
            this._grpLegendScaling.Controls.Add(this._rbLegendFreeScale);
            this._grpLegendScaling.Controls.Add(this._rbLegendNoScale);
            this._hlpProvider.SetHelpKeyword(this._grpLegendScaling, resources.GetString("_grpLegendScaling.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._grpLegendScaling, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpLegendScaling.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._grpLegendScaling, resources.GetString("_grpLegendScaling.HelpString"));
            this._grpLegendScaling.Name = "_grpLegendScaling";
            this._hlpProvider.SetShowHelp(this._grpLegendScaling, ((bool)(resources.GetObject("_grpLegendScaling.ShowHelp"))));
            this._grpLegendScaling.TabStop = false;
            this._ttRange.SetToolTip(this._grpLegendScaling, resources.GetString("_grpLegendScaling.ToolTip"));
            // 
            // _lblLegendHeightPercentage
            // 
            resources.ApplyResources(this._lblLegendHeightPercentage, "_lblLegendHeightPercentage");
            this._hlpProvider.SetHelpKeyword(this._lblLegendHeightPercentage, resources.GetString("_lblLegendHeightPercentage.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblLegendHeightPercentage, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblLegendHeightPercentage.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblLegendHeightPercentage, resources.GetString("_lblLegendHeightPercentage.HelpString"));
            this._lblLegendHeightPercentage.Name = "_lblLegendHeightPercentage";
            this._hlpProvider.SetShowHelp(this._lblLegendHeightPercentage, ((bool)(resources.GetObject("_lblLegendHeightPercentage.ShowHelp"))));
            this._ttRange.SetToolTip(this._lblLegendHeightPercentage, resources.GetString("_lblLegendHeightPercentage.ToolTip"));
            // 
            // _lblLegendWidthPercentage
            // 
            resources.ApplyResources(this._lblLegendWidthPercentage, "_lblLegendWidthPercentage");
            this._hlpProvider.SetHelpKeyword(this._lblLegendWidthPercentage, resources.GetString("_lblLegendWidthPercentage.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblLegendWidthPercentage, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblLegendWidthPercentage.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblLegendWidthPercentage, resources.GetString("_lblLegendWidthPercentage.HelpString"));
            this._lblLegendWidthPercentage.Name = "_lblLegendWidthPercentage";
            this._hlpProvider.SetShowHelp(this._lblLegendWidthPercentage, ((bool)(resources.GetObject("_lblLegendWidthPercentage.ShowHelp"))));
            this._ttRange.SetToolTip(this._lblLegendWidthPercentage, resources.GetString("_lblLegendWidthPercentage.ToolTip"));
            // 
            // _udLegendFactorScale
            // 
            resources.ApplyResources(this._udLegendFactorScale, "_udLegendFactorScale");
            this._udLegendFactorScale.DecimalPlaces = 2;
            this._hlpProvider.SetHelpKeyword(this._udLegendFactorScale, resources.GetString("_udLegendFactorScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._udLegendFactorScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_udLegendFactorScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._udLegendFactorScale, resources.GetString("_udLegendFactorScale.HelpString"));
            this._udLegendFactorScale.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this._udLegendFactorScale.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this._udLegendFactorScale.Name = "_udLegendFactorScale";
            this._hlpProvider.SetShowHelp(this._udLegendFactorScale, ((bool)(resources.GetObject("_udLegendFactorScale.ShowHelp"))));
            this._ttRange.SetToolTip(this._udLegendFactorScale, resources.GetString("_udLegendFactorScale.ToolTip"));
            this._udLegendFactorScale.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._udLegendFactorScale.ValueChanged += new System.EventHandler(this.OnLegendScaleFactorChanged);
            // 
            // _udLegendHeightScale
            // 
            resources.ApplyResources(this._udLegendHeightScale, "_udLegendHeightScale");
            this._hlpProvider.SetHelpKeyword(this._udLegendHeightScale, resources.GetString("_udLegendHeightScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._udLegendHeightScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_udLegendHeightScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._udLegendHeightScale, resources.GetString("_udLegendHeightScale.HelpString"));
            this._udLegendHeightScale.Name = "_udLegendHeightScale";
            this._hlpProvider.SetShowHelp(this._udLegendHeightScale, ((bool)(resources.GetObject("_udLegendHeightScale.ShowHelp"))));
            this._ttRange.SetToolTip(this._udLegendHeightScale, resources.GetString("_udLegendHeightScale.ToolTip"));
            this._udLegendHeightScale.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this._udLegendHeightScale.ValueChanged += new System.EventHandler(this.OnLegendScaleFactorChanged);
            // 
            // _udLegendWidthScale
            // 
            resources.ApplyResources(this._udLegendWidthScale, "_udLegendWidthScale");
            this._hlpProvider.SetHelpKeyword(this._udLegendWidthScale, resources.GetString("_udLegendWidthScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._udLegendWidthScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_udLegendWidthScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._udLegendWidthScale, resources.GetString("_udLegendWidthScale.HelpString"));
            this._udLegendWidthScale.Name = "_udLegendWidthScale";
            this._hlpProvider.SetShowHelp(this._udLegendWidthScale, ((bool)(resources.GetObject("_udLegendWidthScale.ShowHelp"))));
            this._ttRange.SetToolTip(this._udLegendWidthScale, resources.GetString("_udLegendWidthScale.ToolTip"));
            this._udLegendWidthScale.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this._udLegendWidthScale.ValueChanged += new System.EventHandler(this.OnLegendScaleFactorChanged);
            // 
            // _lblLegendScale
            // 
            resources.ApplyResources(this._lblLegendScale, "_lblLegendScale");
            this._hlpProvider.SetHelpKeyword(this._lblLegendScale, resources.GetString("_lblLegendScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblLegendScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblLegendScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblLegendScale, resources.GetString("_lblLegendScale.HelpString"));
            this._lblLegendScale.Name = "_lblLegendScale";
            this._hlpProvider.SetShowHelp(this._lblLegendScale, ((bool)(resources.GetObject("_lblLegendScale.ShowHelp"))));
            this._ttRange.SetToolTip(this._lblLegendScale, resources.GetString("_lblLegendScale.ToolTip"));
            // 
            // _rbLegendHeightScale
            // 
            resources.ApplyResources(this._rbLegendHeightScale, "_rbLegendHeightScale");
            this._hlpProvider.SetHelpKeyword(this._rbLegendHeightScale, resources.GetString("_rbLegendHeightScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._rbLegendHeightScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_rbLegendHeightScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._rbLegendHeightScale, resources.GetString("_rbLegendHeightScale.HelpString"));
            this._rbLegendHeightScale.Name = "_rbLegendHeightScale";
            this._hlpProvider.SetShowHelp(this._rbLegendHeightScale, ((bool)(resources.GetObject("_rbLegendHeightScale.ShowHelp"))));
            this._ttRange.SetToolTip(this._rbLegendHeightScale, resources.GetString("_rbLegendHeightScale.ToolTip"));
            this._rbLegendHeightScale.UseVisualStyleBackColor = true;
            this._rbLegendHeightScale.Click += new System.EventHandler(this.OnLegendScaleRadioClick);
            // 
            // _rbLegendWidthScale
            // 
            resources.ApplyResources(this._rbLegendWidthScale, "_rbLegendWidthScale");
            this._hlpProvider.SetHelpKeyword(this._rbLegendWidthScale, resources.GetString("_rbLegendWidthScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._rbLegendWidthScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_rbLegendWidthScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._rbLegendWidthScale, resources.GetString("_rbLegendWidthScale.HelpString"));
            this._rbLegendWidthScale.Name = "_rbLegendWidthScale";
            this._hlpProvider.SetShowHelp(this._rbLegendWidthScale, ((bool)(resources.GetObject("_rbLegendWidthScale.ShowHelp"))));
            this._ttRange.SetToolTip(this._rbLegendWidthScale, resources.GetString("_rbLegendWidthScale.ToolTip"));
            this._rbLegendWidthScale.UseVisualStyleBackColor = true;
            this._rbLegendWidthScale.Click += new System.EventHandler(this.OnLegendScaleRadioClick);
            // 
            // _rbLegendFreeScale
            // 
            resources.ApplyResources(this._rbLegendFreeScale, "_rbLegendFreeScale");
            this._hlpProvider.SetHelpKeyword(this._rbLegendFreeScale, resources.GetString("_rbLegendFreeScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._rbLegendFreeScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_rbLegendFreeScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._rbLegendFreeScale, resources.GetString("_rbLegendFreeScale.HelpString"));
            this._rbLegendFreeScale.Name = "_rbLegendFreeScale";
            this._hlpProvider.SetShowHelp(this._rbLegendFreeScale, ((bool)(resources.GetObject("_rbLegendFreeScale.ShowHelp"))));
            this._ttRange.SetToolTip(this._rbLegendFreeScale, resources.GetString("_rbLegendFreeScale.ToolTip"));
            this._rbLegendFreeScale.UseVisualStyleBackColor = true;
            this._rbLegendFreeScale.Click += new System.EventHandler(this.OnLegendScaleRadioClick);
            // 
            // _rbLegendNoScale
            // 
            resources.ApplyResources(this._rbLegendNoScale, "_rbLegendNoScale");
            this._rbLegendNoScale.Checked = true;
            this._hlpProvider.SetHelpKeyword(this._rbLegendNoScale, resources.GetString("_rbLegendNoScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._rbLegendNoScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_rbLegendNoScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._rbLegendNoScale, resources.GetString("_rbLegendNoScale.HelpString"));
            this._rbLegendNoScale.Name = "_rbLegendNoScale";
            this._hlpProvider.SetShowHelp(this._rbLegendNoScale, ((bool)(resources.GetObject("_rbLegendNoScale.ShowHelp"))));
            this._rbLegendNoScale.TabStop = true;
            this._ttRange.SetToolTip(this._rbLegendNoScale, resources.GetString("_rbLegendNoScale.ToolTip"));
            this._rbLegendNoScale.UseVisualStyleBackColor = true;
            this._rbLegendNoScale.Click += new System.EventHandler(this.OnLegendScaleRadioClick);
            // 
            // m_tabEnvironment
            // 
            resources.ApplyResources(this.m_tabEnvironment, "m_tabEnvironment");
            this.m_tabEnvironment.BackColor = System.Drawing.Color.Transparent;
            this.m_tabEnvironment.Controls.Add(this._grpAmbientLight);
            this.m_tabEnvironment.Controls.Add(this._grpSunPosition);
            this.m_tabEnvironment.Controls.Add(this._grpCloudCover);
            this.m_tabEnvironment.Controls.Add(this._grpFog);
            this.m_tabEnvironment.Controls.Add(this._pbBackground);
            this.m_tabEnvironment.Controls.Add(this._comboBackgrounds);
            this._hlpProvider.SetHelpKeyword(this.m_tabEnvironment, resources.GetString("m_tabEnvironment.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.m_tabEnvironment, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("m_tabEnvironment.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.m_tabEnvironment, resources.GetString("m_tabEnvironment.HelpString"));
            this.m_tabEnvironment.Name = "m_tabEnvironment";
            this._hlpProvider.SetShowHelp(this.m_tabEnvironment, ((bool)(resources.GetObject("m_tabEnvironment.ShowHelp"))));
            this._ttRange.SetToolTip(this.m_tabEnvironment, resources.GetString("m_tabEnvironment.ToolTip"));
            this.m_tabEnvironment.UseVisualStyleBackColor = true;
            // 
            // _grpAmbientLight
            // 
            resources.ApplyResources(this._grpAmbientLight, "_grpAmbientLight");
            this._grpAmbientLight.Controls.Add(this._lblBright);
            this._grpAmbientLight.Controls.Add(this._lblDark);
            this._grpAmbientLight.Controls.Add(this._trackAmbient);
            this._hlpProvider.SetHelpKeyword(this._grpAmbientLight, resources.GetString("_grpAmbientLight.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._grpAmbientLight, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpAmbientLight.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._grpAmbientLight, resources.GetString("_grpAmbientLight.HelpString"));
            this._grpAmbientLight.Name = "_grpAmbientLight";
            this._hlpProvider.SetShowHelp(this._grpAmbientLight, ((bool)(resources.GetObject("_grpAmbientLight.ShowHelp"))));
            this._grpAmbientLight.TabStop = false;
            this._ttRange.SetToolTip(this._grpAmbientLight, resources.GetString("_grpAmbientLight.ToolTip"));
            // 
            // _lblBright
            // 
            resources.ApplyResources(this._lblBright, "_lblBright");
            this._hlpProvider.SetHelpKeyword(this._lblBright, resources.GetString("_lblBright.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblBright, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblBright.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblBright, resources.GetString("_lblBright.HelpString"));
            this._lblBright.Name = "_lblBright";
            this._hlpProvider.SetShowHelp(this._lblBright, ((bool)(resources.GetObject("_lblBright.ShowHelp"))));
            this._ttRange.SetToolTip(this._lblBright, resources.GetString("_lblBright.ToolTip"));
            // 
            // _lblDark
            // 
            resources.ApplyResources(this._lblDark, "_lblDark");
            this._hlpProvider.SetHelpKeyword(this._lblDark, resources.GetString("_lblDark.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblDark, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblDark.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblDark, resources.GetString("_lblDark.HelpString"));
            this._lblDark.Name = "_lblDark";
            this._hlpProvider.SetShowHelp(this._lblDark, ((bool)(resources.GetObject("_lblDark.ShowHelp"))));
            this._ttRange.SetToolTip(this._lblDark, resources.GetString("_lblDark.ToolTip"));
            // 
            // _trackAmbient
            // 
            resources.ApplyResources(this._trackAmbient, "_trackAmbient");
            this._hlpProvider.SetHelpKeyword(this._trackAmbient, resources.GetString("_trackAmbient.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._trackAmbient, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_trackAmbient.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._trackAmbient, resources.GetString("_trackAmbient.HelpString"));
            this._trackAmbient.Maximum = 255;
            this._trackAmbient.Name = "_trackAmbient";
            this._hlpProvider.SetShowHelp(this._trackAmbient, ((bool)(resources.GetObject("_trackAmbient.ShowHelp"))));
            this._trackAmbient.TickFrequency = 25;
            this._trackAmbient.TickStyle = System.Windows.Forms.TickStyle.Both;
            this._ttRange.SetToolTip(this._trackAmbient, resources.GetString("_trackAmbient.ToolTip"));
            this._trackAmbient.Scroll += new System.EventHandler(this.OnAmbientLightTrackScroll);
            // 
            // _grpSunPosition
            // 
            resources.ApplyResources(this._grpSunPosition, "_grpSunPosition");
            this._grpSunPosition.Controls.Add(this.label7);
            this._grpSunPosition.Controls.Add(this._udShininess);
            this._grpSunPosition.Controls.Add(this._cbActivateSun);
            this._grpSunPosition.Controls.Add(this._lblDate);
            this._grpSunPosition.Controls.Add(this._dtpTime);
            this._grpSunPosition.Controls.Add(this._dtpDate);
            this._grpSunPosition.Controls.Add(this._cbSyncToTime);
            this._hlpProvider.SetHelpKeyword(this._grpSunPosition, resources.GetString("_grpSunPosition.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._grpSunPosition, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpSunPosition.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._grpSunPosition, resources.GetString("_grpSunPosition.HelpString"));
            this._grpSunPosition.Name = "_grpSunPosition";
            this._hlpProvider.SetShowHelp(this._grpSunPosition, ((bool)(resources.GetObject("_grpSunPosition.ShowHelp"))));
            this._grpSunPosition.TabStop = false;
            this._ttRange.SetToolTip(this._grpSunPosition, resources.GetString("_grpSunPosition.ToolTip"));
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this._hlpProvider.SetHelpKeyword(this.label7, resources.GetString("label7.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.label7, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label7.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.label7, resources.GetString("label7.HelpString"));
            this.label7.Name = "label7";
            this._hlpProvider.SetShowHelp(this.label7, ((bool)(resources.GetObject("label7.ShowHelp"))));
            this._ttRange.SetToolTip(this.label7, resources.GetString("label7.ToolTip"));
            // 
            // _udShininess
            // 
            resources.ApplyResources(this._udShininess, "_udShininess");
            this._hlpProvider.SetHelpKeyword(this._udShininess, resources.GetString("_udShininess.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._udShininess, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_udShininess.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._udShininess, resources.GetString("_udShininess.HelpString"));
            this._udShininess.Name = "_udShininess";
            this._hlpProvider.SetShowHelp(this._udShininess, ((bool)(resources.GetObject("_udShininess.ShowHelp"))));
            this._ttRange.SetToolTip(this._udShininess, resources.GetString("_udShininess.ToolTip"));
            this._udShininess.ValueChanged += new System.EventHandler(this.OnShininessValueChanged);
            // 
            // _cbActivateSun
            // 
            resources.ApplyResources(this._cbActivateSun, "_cbActivateSun");
            this._hlpProvider.SetHelpKeyword(this._cbActivateSun, resources.GetString("_cbActivateSun.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._cbActivateSun, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_cbActivateSun.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._cbActivateSun, resources.GetString("_cbActivateSun.HelpString"));
            this._cbActivateSun.Name = "_cbActivateSun";
            this._hlpProvider.SetShowHelp(this._cbActivateSun, ((bool)(resources.GetObject("_cbActivateSun.ShowHelp"))));
            this._ttRange.SetToolTip(this._cbActivateSun, resources.GetString("_cbActivateSun.ToolTip"));
            this._cbActivateSun.UseVisualStyleBackColor = true;
            this._cbActivateSun.CheckedChanged += new System.EventHandler(this.OnActivateSunCheckedChanged);
            // 
            // _lblDate
            // 
            resources.ApplyResources(this._lblDate, "_lblDate");
            this._hlpProvider.SetHelpKeyword(this._lblDate, resources.GetString("_lblDate.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblDate, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblDate.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblDate, resources.GetString("_lblDate.HelpString"));
            this._lblDate.Name = "_lblDate";
            this._hlpProvider.SetShowHelp(this._lblDate, ((bool)(resources.GetObject("_lblDate.ShowHelp"))));
            this._ttRange.SetToolTip(this._lblDate, resources.GetString("_lblDate.ToolTip"));
            // 
            // _dtpTime
            // 
            resources.ApplyResources(this._dtpTime, "_dtpTime");
            this._dtpTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this._hlpProvider.SetHelpKeyword(this._dtpTime, resources.GetString("_dtpTime.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._dtpTime, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_dtpTime.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._dtpTime, resources.GetString("_dtpTime.HelpString"));
            this._dtpTime.Name = "_dtpTime";
            this._hlpProvider.SetShowHelp(this._dtpTime, ((bool)(resources.GetObject("_dtpTime.ShowHelp"))));
            this._dtpTime.ShowUpDown = true;
            this._ttRange.SetToolTip(this._dtpTime, resources.GetString("_dtpTime.ToolTip"));
            this._dtpTime.ValueChanged += new System.EventHandler(this.OnTimeValueChanged);
            // 
            // _dtpDate
            // 
            resources.ApplyResources(this._dtpDate, "_dtpDate");
            this._hlpProvider.SetHelpKeyword(this._dtpDate, resources.GetString("_dtpDate.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._dtpDate, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_dtpDate.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._dtpDate, resources.GetString("_dtpDate.HelpString"));
            this._dtpDate.Name = "_dtpDate";
            this._hlpProvider.SetShowHelp(this._dtpDate, ((bool)(resources.GetObject("_dtpDate.ShowHelp"))));
            this._ttRange.SetToolTip(this._dtpDate, resources.GetString("_dtpDate.ToolTip"));
            this._dtpDate.ValueChanged += new System.EventHandler(this.OnDateValueChanged);
            // 
            // _cbSyncToTime
            // 
            resources.ApplyResources(this._cbSyncToTime, "_cbSyncToTime");
            this._hlpProvider.SetHelpKeyword(this._cbSyncToTime, resources.GetString("_cbSyncToTime.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._cbSyncToTime, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_cbSyncToTime.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._cbSyncToTime, resources.GetString("_cbSyncToTime.HelpString"));
            this._cbSyncToTime.Name = "_cbSyncToTime";
            this._hlpProvider.SetShowHelp(this._cbSyncToTime, ((bool)(resources.GetObject("_cbSyncToTime.ShowHelp"))));
            this._ttRange.SetToolTip(this._cbSyncToTime, resources.GetString("_cbSyncToTime.ToolTip"));
            this._cbSyncToTime.UseVisualStyleBackColor = true;
            this._cbSyncToTime.CheckedChanged += new System.EventHandler(this.OnSyncSunPositionCheckedChanged);
            // 
            // _grpCloudCover
            // 
            resources.ApplyResources(this._grpCloudCover, "_grpCloudCover");
            this._grpCloudCover.Controls.Add(this._lblCloudy);
            this._grpCloudCover.Controls.Add(this._lblClear);
            this._grpCloudCover.Controls.Add(this._trackCloudCover);
            this._hlpProvider.SetHelpKeyword(this._grpCloudCover, resources.GetString("_grpCloudCover.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._grpCloudCover, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpCloudCover.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._grpCloudCover, resources.GetString("_grpCloudCover.HelpString"));
            this._grpCloudCover.Name = "_grpCloudCover";
            this._hlpProvider.SetShowHelp(this._grpCloudCover, ((bool)(resources.GetObject("_grpCloudCover.ShowHelp"))));
            this._grpCloudCover.TabStop = false;
            this._ttRange.SetToolTip(this._grpCloudCover, resources.GetString("_grpCloudCover.ToolTip"));
            // 
            // _lblCloudy
            // 
            resources.ApplyResources(this._lblCloudy, "_lblCloudy");
            this._hlpProvider.SetHelpKeyword(this._lblCloudy, resources.GetString("_lblCloudy.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblCloudy, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblCloudy.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblCloudy, resources.GetString("_lblCloudy.HelpString"));
            this._lblCloudy.Name = "_lblCloudy";
            this._hlpProvider.SetShowHelp(this._lblCloudy, ((bool)(resources.GetObject("_lblCloudy.ShowHelp"))));
            this._ttRange.SetToolTip(this._lblCloudy, resources.GetString("_lblCloudy.ToolTip"));
            // 
            // _lblClear
            // 
            resources.ApplyResources(this._lblClear, "_lblClear");
            this._hlpProvider.SetHelpKeyword(this._lblClear, resources.GetString("_lblClear.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblClear, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblClear.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblClear, resources.GetString("_lblClear.HelpString"));
            this._lblClear.Name = "_lblClear";
            this._hlpProvider.SetShowHelp(this._lblClear, ((bool)(resources.GetObject("_lblClear.ShowHelp"))));
            this._ttRange.SetToolTip(this._lblClear, resources.GetString("_lblClear.ToolTip"));
            // 
            // _trackCloudCover
            // 
            resources.ApplyResources(this._trackCloudCover, "_trackCloudCover");
            this._hlpProvider.SetHelpKeyword(this._trackCloudCover, resources.GetString("_trackCloudCover.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._trackCloudCover, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_trackCloudCover.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._trackCloudCover, resources.GetString("_trackCloudCover.HelpString"));
            this._trackCloudCover.Maximum = 200;
            this._trackCloudCover.Name = "_trackCloudCover";
            this._hlpProvider.SetShowHelp(this._trackCloudCover, ((bool)(resources.GetObject("_trackCloudCover.ShowHelp"))));
            this._trackCloudCover.TickFrequency = 20;
            this._trackCloudCover.TickStyle = System.Windows.Forms.TickStyle.Both;
            this._ttRange.SetToolTip(this._trackCloudCover, resources.GetString("_trackCloudCover.ToolTip"));
            this._trackCloudCover.Scroll += new System.EventHandler(this.OnCloudCoverTrackScroll);
            // 
            // _grpFog
            // 
            resources.ApplyResources(this._grpFog, "_grpFog");
            this._grpFog.Controls.Add(this._pnlBackgroundColor);
            this._grpFog.Controls.Add(this._cbFog);
            this._hlpProvider.SetHelpKeyword(this._grpFog, resources.GetString("_grpFog.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._grpFog, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpFog.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._grpFog, resources.GetString("_grpFog.HelpString"));
            this._grpFog.Name = "_grpFog";
            this._hlpProvider.SetShowHelp(this._grpFog, ((bool)(resources.GetObject("_grpFog.ShowHelp"))));
            this._grpFog.TabStop = false;
            this._ttRange.SetToolTip(this._grpFog, resources.GetString("_grpFog.ToolTip"));
            // 
            // _pnlBackgroundColor
            // 
            resources.ApplyResources(this._pnlBackgroundColor, "_pnlBackgroundColor");
            this._pnlBackgroundColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._pnlBackgroundColor.Cursor = System.Windows.Forms.Cursors.Hand;
            this._hlpProvider.SetHelpKeyword(this._pnlBackgroundColor, resources.GetString("_pnlBackgroundColor.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._pnlBackgroundColor, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pnlBackgroundColor.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._pnlBackgroundColor, resources.GetString("_pnlBackgroundColor.HelpString"));
            this._pnlBackgroundColor.Name = "_pnlBackgroundColor";
            this._hlpProvider.SetShowHelp(this._pnlBackgroundColor, ((bool)(resources.GetObject("_pnlBackgroundColor.ShowHelp"))));
            this._ttRange.SetToolTip(this._pnlBackgroundColor, resources.GetString("_pnlBackgroundColor.ToolTip"));
            this._pnlBackgroundColor.Click += new System.EventHandler(this.OnBackgroundColorPanelClick);
            // 
            // _cbFog
            // 
            resources.ApplyResources(this._cbFog, "_cbFog");
            this._hlpProvider.SetHelpKeyword(this._cbFog, resources.GetString("_cbFog.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._cbFog, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_cbFog.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._cbFog, resources.GetString("_cbFog.HelpString"));
            this._cbFog.Name = "_cbFog";
            this._hlpProvider.SetShowHelp(this._cbFog, ((bool)(resources.GetObject("_cbFog.ShowHelp"))));
            this._ttRange.SetToolTip(this._cbFog, resources.GetString("_cbFog.ToolTip"));
            this._cbFog.UseVisualStyleBackColor = true;
            this._cbFog.CheckedChanged += new System.EventHandler(this.OnShowFogCheckedChanged);
            // 
            // _pbBackground
            // 
            resources.ApplyResources(this._pbBackground, "_pbBackground");
            this._hlpProvider.SetHelpKeyword(this._pbBackground, resources.GetString("_pbBackground.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._pbBackground, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pbBackground.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._pbBackground, resources.GetString("_pbBackground.HelpString"));
            this._pbBackground.Name = "_pbBackground";
            this._hlpProvider.SetShowHelp(this._pbBackground, ((bool)(resources.GetObject("_pbBackground.ShowHelp"))));
            this._pbBackground.TabStop = false;
            this._ttRange.SetToolTip(this._pbBackground, resources.GetString("_pbBackground.ToolTip"));
            // 
            // _comboBackgrounds
            // 
            resources.ApplyResources(this._comboBackgrounds, "_comboBackgrounds");
            this._comboBackgrounds.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboBackgrounds.FormattingEnabled = true;
            this._hlpProvider.SetHelpKeyword(this._comboBackgrounds, resources.GetString("_comboBackgrounds.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._comboBackgrounds, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_comboBackgrounds.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._comboBackgrounds, resources.GetString("_comboBackgrounds.HelpString"));
            this._comboBackgrounds.Name = "_comboBackgrounds";
            this._hlpProvider.SetShowHelp(this._comboBackgrounds, ((bool)(resources.GetObject("_comboBackgrounds.ShowHelp"))));
            this._ttRange.SetToolTip(this._comboBackgrounds, resources.GetString("_comboBackgrounds.ToolTip"));
            this._comboBackgrounds.SelectedIndexChanged += new System.EventHandler(this.OnSelectedEnvironmentChanged);
            // 
            // m_tabEffect
            // 
            resources.ApplyResources(this.m_tabEffect, "m_tabEffect");
            this.m_tabEffect.BackColor = System.Drawing.Color.Transparent;
            this.m_tabEffect.Controls.Add(this._comboEffects);
            this.m_tabEffect.Controls.Add(this._pbEffect);
            this._hlpProvider.SetHelpKeyword(this.m_tabEffect, resources.GetString("m_tabEffect.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.m_tabEffect, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("m_tabEffect.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.m_tabEffect, resources.GetString("m_tabEffect.HelpString"));
            this.m_tabEffect.Name = "m_tabEffect";
            this._hlpProvider.SetShowHelp(this.m_tabEffect, ((bool)(resources.GetObject("m_tabEffect.ShowHelp"))));
            this._ttRange.SetToolTip(this.m_tabEffect, resources.GetString("m_tabEffect.ToolTip"));
            this.m_tabEffect.UseVisualStyleBackColor = true;
            // 
            // _comboEffects
            // 
            resources.ApplyResources(this._comboEffects, "_comboEffects");
            this._comboEffects.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboEffects.FormattingEnabled = true;
            this._hlpProvider.SetHelpKeyword(this._comboEffects, resources.GetString("_comboEffects.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._comboEffects, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_comboEffects.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._comboEffects, resources.GetString("_comboEffects.HelpString"));
            this._comboEffects.Name = "_comboEffects";
            this._hlpProvider.SetShowHelp(this._comboEffects, ((bool)(resources.GetObject("_comboEffects.ShowHelp"))));
            this._ttRange.SetToolTip(this._comboEffects, resources.GetString("_comboEffects.ToolTip"));
            // 
            // _pbEffect
            // 
            resources.ApplyResources(this._pbEffect, "_pbEffect");
            this._hlpProvider.SetHelpKeyword(this._pbEffect, resources.GetString("_pbEffect.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._pbEffect, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pbEffect.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._pbEffect, resources.GetString("_pbEffect.HelpString"));
            this._pbEffect.Name = "_pbEffect";
            this._hlpProvider.SetShowHelp(this._pbEffect, ((bool)(resources.GetObject("_pbEffect.ShowHelp"))));
            this._pbEffect.TabStop = false;
            this._ttRange.SetToolTip(this._pbEffect, resources.GetString("_pbEffect.ToolTip"));
            // 
            // this
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._ctrlTabs);
            this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
            this.Name = "DisplaySettingsForm";
            this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this._ttRange.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.Load += new System.EventHandler(this.OnLoad);
            this.Controls.SetChildIndex(this._ctrlTabs, 0);
            ((System.ComponentModel.ISupportInitialize)(this._trackRange)).EndInit();
            this.m_grpRange.ResumeLayout(false);
            this.m_grpRange.PerformLayout();
            this.m_grpAntialiasing.ResumeLayout(false);
            this.m_grpAntialiasing.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackAntialiasing)).EndInit();
            this._ctrlTabs.ResumeLayout(false);
            this.m_tabOptions.ResumeLayout(false);
            this._grpCameraLight.ResumeLayout(false);
            this._grpUntexturedSurfaces.ResumeLayout(false);
            this.m_grpTextureQuality.ResumeLayout(false);
            this.m_grpTextureQuality.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackTexturequality)).EndInit();
            this.m_grpCameraAngle.ResumeLayout(false);
            this.m_grpCameraAngle.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackCameraAngle)).EndInit();
            this.m_tabDisplayElements.ResumeLayout(false);
            this._ctrlDisplayTabs.ResumeLayout(false);
            this._tabCompass.ResumeLayout(false);
            this._grpCompassImagePriority.ResumeLayout(false);
            this._grpCompassImagePriority.PerformLayout();
            this._grpCustomCompassImage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._pbCustomCompass)).EndInit();
            this._grpCompassScaling.ResumeLayout(false);
            this._grpCompassScaling.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._udCompassFactorScale)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._udCompassHeightScale)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._udCompassWidthScale)).EndInit();
            this._tabLegend.ResumeLayout(false);
            this._grpLegendScaling.ResumeLayout(false);
            this._grpLegendScaling.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._udLegendFactorScale)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._udLegendHeightScale)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._udLegendWidthScale)).EndInit();
            this.m_tabEnvironment.ResumeLayout(false);
            this._grpAmbientLight.ResumeLayout(false);
            this._grpAmbientLight.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackAmbient)).EndInit();
            this._grpSunPosition.ResumeLayout(false);
            this._grpSunPosition.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._udShininess)).EndInit();
            this._grpCloudCover.ResumeLayout(false);
            this._grpCloudCover.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackCloudCover)).EndInit();
            this._grpFog.ResumeLayout(false);
            this._grpFog.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pbBackground)).EndInit();
            this.m_tabEffect.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._pbEffect)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
