/*
 * Provides a tool window for switching stereo rendering on and off and for tuning its eye and
 * focal distance. A settings object holds the stored values. InitializeUi copies them into the
 * check box and track bars and, when a model is loaded and a stereo service was obtained, pushes
 * them to that service. OnModelLoaded tries to activate the service and OnModelClosed drops it.
 * The status label shows a locked or unlocked image depending on whether the service exists. The
 * scroll and check handlers write each change to the service and then re-render the viewer.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.DesktopViewer.UI.General;
using MelnoNo.DesktopViewer.Properties;
using CityViewer.XML.Tools;
using log4net;
using Shared.Classes;
using Shared.UI.Forms;


// ReSharper disable LocalizableElement
namespace MelnoNo.DesktopViewer.UI.Tools.Stereo
{
	[ComVisible(false)]
	internal class StereoForm : TemplateToolWindow
	{
        #region Fields
	    /// <summary>
	    /// Status-strip label whose image and tooltip show whether the stereo service was obtained
	    /// for the current model.
	    /// </summary>
	    private readonly ToolStripLabel _tslStereo;
	    private StereoSettings _settings;
        /// <summary>
        /// Null until OnModelLoaded obtains a service, and null again after the model closes.
        /// </summary>
        private StereoService _svcStereo;
        #endregion

        #region Properties
        /// <summary>
        /// The setter's "as" cast leaves the field null for any value that is not a StereoSettings.
        /// </summary>
        protected internal override ToolSettings Settings
        {
            set
            {
                _settings = value as StereoSettings;
                SetCheckDirtyingSettings(_settings);
            }
            get
            {
                // Current control values are copied back only once the window handle exists;
                // before that, the stored values are returned unchanged.
                if (IsHandleCreated)
                {
                    _settings.Active = _cbActivate.Checked;
                    _settings.EyeDistance = Convert.ToSingle(_trackEyeDistance.Value);
                    _settings.FocalDistance = Convert.ToSingle(_trackFocalDistance.Value);
                }

                return _settings;
            }
        }
        #endregion

		internal StereoForm(CityViewerControl ctrlViewer) : base(ctrlViewer, ToolCategory.Presentation)
		{
			// Must run first, because the tooltips, track bars and status strip used below are
			// created here.
			InitializeComponent();
			_settings = new StereoSettings(GetType().FullName);
            _ttEyeDistance.SetToolTip(_trackEyeDistance, Resources.strEyeDistanceTipTitle);
            _ttFocalDistance.SetToolTip(_trackFocalDistance, Resources.strFocalDistanceTipTitle);
		    _tslStereo = new ToolStripLabel(Resources.strLabelStereo, Resources.imgLock16);
		    // Inserted at index 0 so the stereo label comes before the other status items.
		    _stripStatus.Items.Insert(0, _tslStereo);
		}

		protected override void InitializeUi()
		{
		    base.InitializeUi();
            try
            {
                _cbActivate.Checked = _settings.Active;

                // Stored values outside the bar range are skipped, so the designer default stays.
                // For example, a focal distance of 2 is below the minimum of 5, so the bar keeps
                // 600.
                if (_settings.EyeDistance >= _trackEyeDistance.Minimum && _settings.EyeDistance <= _trackEyeDistance.Maximum)
                    _trackEyeDistance.SetValueSafe(Convert.ToInt32(_settings.EyeDistance));

                if (_settings.FocalDistance >= _trackFocalDistance.Minimum && _settings.FocalDistance <= _trackFocalDistance.Maximum)
                    _trackFocalDistance.SetValueSafe(Convert.ToInt32(_settings.FocalDistance));

                if (_ctrlViewer.Runtime.IsModelLoaded)
                {
                    // Without a service the user cannot toggle stereo, and the group box keeps its
                    // current enabled state.
                    _cbActivate.Enabled = _svcStereo != null;
                    if (_svcStereo != null)
                    {
                        _svcStereo.Active = _settings.Active;
                        // The bar values are pushed rather than the settings, so a skipped
                        // out-of-range setting is replaced by the bar's value.
                        _svcStereo.EyeDistance = Convert.ToSingle(_trackEyeDistance.Value);
                        _svcStereo.FocalDistance = Convert.ToSingle(_trackFocalDistance.Value);
                        _grpSettings.Enabled = _cbActivate.Checked;
                    }
                    _tslStereo.Image = _svcStereo != null ? Resources.imgLockOpen16 : Resources.imgLock16;
                    _tslStereo.ToolTipText = _svcStereo != null ? Resources.strFeatureUnlocked : Resources.strFeatureLocked;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
		}

	    protected override void ResetUi()
	    {
	        try
	        {
	            _cbActivate.Checked = false;
	            _grpSettings.Enabled = false;
	            _tslStereo.Image = Resources.imgLock16;
	            _tslStereo.ToolTipText = null;
	        }
	        catch (Exception ex)
	        {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
	        }
	        finally
	        {
                // Runs in finally so the base reset happens even if clearing the local controls
                // throws.
                base.ResetUi();
	        }
	    }

        #region Event Handlers
        protected override void OnModelLoaded(object sender, EventArgs<CityModel> e)
        {
            try
            {
                // The result may be null, which the rest of the form treats as the feature being
                // locked.
                _svcStereo = e.Value.ServiceManager.TryActivateService<StereoService>();
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();

                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
            finally
            {
                // Runs in finally so base model-load handling proceeds even when service
                // activation failed.
                base.OnModelLoaded(sender, e);
            }
        }

	    protected override void OnModelClosed(object sender, System.EventArgs e)
	    {
	        base.OnModelClosed(sender, e);
	        // With the reference cleared, the check-box handler returns early until the next model
	        // load supplies a service.
	        _svcStereo = null;
	    }

		private void OnEyeDistanceScroll(object sender, System.EventArgs e)
		{
			try
			{
                // The title shows the raw bar value in centimetres, such as "6 cm".
                _ttEyeDistance.ToolTipTitle = _trackEyeDistance.Value.ToString(CultureInfo.InvariantCulture) + " cm";
			    _svcStereo.EyeDistance = Convert.ToSingle(_trackEyeDistance.Value);

                _ctrlViewer.Runtime.Render();
			}
			catch (Exception ex)
			{
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
			}
		}

		private void OnFocalDistanceScroll(object sender, System.EventArgs e)
		{
			try
			{
                // The title shows the raw bar value in metres, such as "600 m".
                _ttFocalDistance.ToolTipTitle = _trackFocalDistance.Value.ToString(CultureInfo.InvariantCulture) + " m";
                _svcStereo.FocalDistance = Convert.ToSingle(_trackFocalDistance.Value);

                _ctrlViewer.Runtime.Render();
			}
			catch (Exception ex)
			{
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
			}
		}

		private void OnActivateCheckedChanged(object sender, System.EventArgs e)
		{
		    try
		    {
                if (_svcStereo == null)
                    return;

                // One chained assignment stores the check state in the settings and the service,
                // and uses it to enable the settings group.
                _grpSettings.Enabled = _svcStereo.Active = _settings.Active = _cbActivate.Checked;
                _ctrlViewer.Runtime.Render();
		    }
            catch (NotSupportedException ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strWarning, ex.Message, SystemIcons.Warning, MessageBoxButtons.OK);
            }
		    catch (Exception ex)
		    {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
		    }
		}
        #endregion

        #region Window Forms Designer Generated Code
        protected override void Dispose(bool disposing)
		{
			if ((disposing) && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Sets the eye bar to 0–12 with a default of 6, and the focal bar to 5–1200 with a default
		/// of 600. Also wires the scroll and check handlers.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StereoForm));
            this._ttEyeDistance = new System.Windows.Forms.ToolTip(this.components);
            this._ttFocalDistance = new System.Windows.Forms.ToolTip(this.components);
            this._cbActivate = new System.Windows.Forms.CheckBox();
            this._grpSettings = new System.Windows.Forms.GroupBox();
            this._pbGoggles = new System.Windows.Forms.PictureBox();
            this._lblFocalDistance = new System.Windows.Forms.Label();
            this._trackEyeDistance = new System.Windows.Forms.TrackBar();
            this._trackFocalDistance = new System.Windows.Forms.TrackBar();
            this._lblEyeDistance = new System.Windows.Forms.Label();
            this._pnlContent.SuspendLayout();
            this._grpSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pbGoggles)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._trackEyeDistance)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._trackFocalDistance)).BeginInit();
            this.SuspendLayout();
            // 
            // _lblDescription
            // 
            this._hlpProvider.SetShowHelp(this._lblDescription, ((bool)(resources.GetObject("_lblDescription.ShowHelp"))));
            resources.ApplyResources(this._lblDescription, "_lblDescription");
            // 
            // _lblTitle
            // 
            this._hlpProvider.SetShowHelp(this._lblTitle, ((bool)(resources.GetObject("_lblTitle.ShowHelp"))));
            resources.ApplyResources(this._lblTitle, "_lblTitle");
            // 
            // _pnlContent
            // 
            this._pnlContent.Controls.Add(this._cbActivate);
            this._pnlContent.Controls.Add(this._grpSettings);
            resources.ApplyResources(this._pnlContent, "_pnlContent");
            // 
            // _cbActivate
            // 
            resources.ApplyResources(this._cbActivate, "_cbActivate");
            this._cbActivate.Name = "_cbActivate";
            this._hlpProvider.SetShowHelp(this._cbActivate, ((bool)(resources.GetObject("_cbActivate.ShowHelp"))));
            this._cbActivate.UseVisualStyleBackColor = true;
            this._cbActivate.CheckedChanged += new System.EventHandler(this.OnActivateCheckedChanged);
            // 
            // _grpSettings
            // 
            resources.ApplyResources(this._grpSettings, "_grpSettings");
            this._grpSettings.Controls.Add(this._pbGoggles);
            this._grpSettings.Controls.Add(this._lblFocalDistance);
            this._grpSettings.Controls.Add(this._trackEyeDistance);
            this._grpSettings.Controls.Add(this._trackFocalDistance);
            this._grpSettings.Controls.Add(this._lblEyeDistance);
            this._grpSettings.Name = "_grpSettings";
            this._hlpProvider.SetShowHelp(this._grpSettings, ((bool)(resources.GetObject("_grpSettings.ShowHelp"))));
            this._grpSettings.TabStop = false;
            // 
            // _pbGoggles
            // 
            resources.ApplyResources(this._pbGoggles, "_pbGoggles");
            this._pbGoggles.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgStereoGoggles;
            this._pbGoggles.Name = "_pbGoggles";
            this._hlpProvider.SetShowHelp(this._pbGoggles, ((bool)(resources.GetObject("_pbGoggles.ShowHelp"))));
            this._pbGoggles.TabStop = false;
            // 
            // _lblFocalDistance
            // 
            resources.ApplyResources(this._lblFocalDistance, "_lblFocalDistance");
            this._lblFocalDistance.Name = "_lblFocalDistance";
            this._hlpProvider.SetShowHelp(this._lblFocalDistance, ((bool)(resources.GetObject("_lblFocalDistance.ShowHelp"))));
            // 
            // _trackEyeDistance
            // 
            resources.ApplyResources(this._trackEyeDistance, "_trackEyeDistance");
            this._trackEyeDistance.LargeChange = 2;
            this._trackEyeDistance.Maximum = 12;
            this._trackEyeDistance.Name = "_trackEyeDistance";
            this._hlpProvider.SetShowHelp(this._trackEyeDistance, ((bool)(resources.GetObject("_trackEyeDistance.ShowHelp"))));
            this._trackEyeDistance.TickFrequency = 2;
            this._trackEyeDistance.TickStyle = System.Windows.Forms.TickStyle.Both;
            this._trackEyeDistance.Value = 6;
            this._trackEyeDistance.Scroll += new System.EventHandler(this.OnEyeDistanceScroll);
            // 
            // _trackFocalDistance
            // 
            resources.ApplyResources(this._trackFocalDistance, "_trackFocalDistance");
            this._trackFocalDistance.LargeChange = 50;
            this._trackFocalDistance.Maximum = 1200;
            this._trackFocalDistance.Minimum = 5;
            this._trackFocalDistance.Name = "_trackFocalDistance";
            this._hlpProvider.SetShowHelp(this._trackFocalDistance, ((bool)(resources.GetObject("_trackFocalDistance.ShowHelp"))));
            this._trackFocalDistance.SmallChange = 10;
            this._trackFocalDistance.TickFrequency = 50;
            this._trackFocalDistance.TickStyle = System.Windows.Forms.TickStyle.Both;
            this._trackFocalDistance.Value = 600;
            this._trackFocalDistance.Scroll += new System.EventHandler(this.OnFocalDistanceScroll);
            // 
            // _lblEyeDistance
            // 
            resources.ApplyResources(this._lblEyeDistance, "_lblEyeDistance");
            this._lblEyeDistance.Name = "_lblEyeDistance";
            this._hlpProvider.SetShowHelp(this._lblEyeDistance, ((bool)(resources.GetObject("_lblEyeDistance.ShowHelp"))));
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.Description = "Stereorendering für Anaglyphenbrillen";
            this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.Name = "StereoForm";
            this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this._pnlContent.ResumeLayout(false);
            this._pnlContent.PerformLayout();
            this._grpSettings.ResumeLayout(false);
            this._grpSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pbGoggles)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._trackEyeDistance)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._trackFocalDistance)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		/// <summary>
		/// Owns both tooltips, so Dispose releases them through this container.
		/// </summary>
		private IContainer components;
		private ToolTip _ttEyeDistance;
		private ToolTip _ttFocalDistance;
		private CheckBox _cbActivate;
        private GroupBox _grpSettings;
		private PictureBox _pbGoggles;
		private Label _lblFocalDistance;
		private TrackBar _trackEyeDistance;
		private TrackBar _trackFocalDistance;
		private Label _lblEyeDistance;
        #endregion
          
	}
}
