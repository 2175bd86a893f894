/*
 * Shows a dialog of panorama display options. It fills the controls from a settings object and
 * from the panorama service. While a model is loaded, it sends most edits to the service right
 * away and re-renders. When the form closes, it writes every control value back to the settings
 * object. A flag set only during construction keeps change handlers from acting on the values the
 * constructor loads.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

using MelnoNo.BasicRuntime;

using Shared.Classes;
using Shared.UI.Forms;


using MelnoNo.BasicRuntime.Services;

using CityViewer.XML.Tools;


namespace MelnoNo.DesktopViewer.UI.Tools.Panorama
{
    /// <summary>Class <c>PanoramaOptionsForm</c> provides a
    /// dialog form for specifying/changing options for 3d panoramas.
    /// </summary>

    public class PanoramaOptionsForm : TemplateDialogForm
    {
        private readonly BasicRuntime.BasicRuntime _runtime;
        private readonly PanoramaPictureController _picController;
        private readonly PanoramaService _svcPanorama;
        private readonly PointcloudPanoramaSettings _settings;

        /// <summary>
        /// True only while the constructor fills the controls. Setting a control value raises its
        /// change event, so the guarded handlers return early during that time.
        /// </summary>
        readonly bool _bInitializing;

        private IContainer components;
        private GroupBox _grpPanorama;
        private Panel _pnlPanoramaOptions;
        private CheckBox _checkCircles;
        private NumericUpDown _nudPanoheight;
        private Label label6;
        private CheckBox _checkRenderInBackground;
        private NumericUpDown _nudPanoradius;
        private Label label1;
        private Label label3;
        private Label label2;
        private NumericUpDown _jumpStepSize;
        private Label label4;
        private CheckBox _checkActivatedSphere;


        internal PanoramaOptionsForm(BasicRuntime.BasicRuntime runtime, PanoramaPictureController picController, PointcloudPanoramaSettings settings)
        {
            _bInitializing = true;

            _runtime = runtime;            
            _picController = picController;
            _svcPanorama = picController.PanoramaService;
            _settings = settings;

            InitializeComponent();

            // These are set after the designer code runs, so they override it. The radius minimum
            // becomes 0.1 instead of the designer's -10000.
            _nudPanoheight.Increment = 0.1M;
            _nudPanoradius.Increment = 0.1M;
            _nudPanoradius.Minimum = 0.1M;

            _nudPanoheight.SetValueSafe((decimal)_settings.PanoramaHeightOffset);
            // The circles box takes its starting state from the service's current flag, not from
            // the settings object.
            _checkCircles.Checked = _svcPanorama.UsePanoramaCircles;
            _checkRenderInBackground.Checked = _settings.RenderInBackground;
            _nudPanoradius.SetValueSafe((decimal)_settings.PanoramaPlacemarkRadius);
            _jumpStepSize.SetValueSafe(_settings.PanoramaJumpStep);
            _checkActivatedSphere.Checked = _settings.ShowActivated;

            _bInitializing = false;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // This runs on every close, however the dialog is dismissed. Decimal values become
            // float, and the jump step becomes int.
            _settings.PanoramaHeightOffset = (float)_nudPanoheight.Value;
            _settings.UsePanoramCircles = _checkCircles.Checked;
            _settings.RenderInBackground = _checkRenderInBackground.Checked;
            _settings.PanoramaPlacemarkRadius = (float)_nudPanoradius.Value;
            _settings.PanoramaJumpStep = (int)_jumpStepSize.Value;
            _settings.ShowActivated = _checkActivatedSphere.Checked;

            base.OnClosing(e);
        }

        private void OnPanoheightValueChanged(object sender, EventArgs e)
        {
            if (_bInitializing)
                return;

            // Without a loaded model, an edit reaches no service and causes no render. It takes
            // effect only through the settings written on close.
            if (_runtime.IsModelLoaded)
            {
                _svcPanorama.PlacemarkOffset = (float)_nudPanoheight.Value;
                _runtime.Render();
            }
        }

        private void OnCirclePlacemarksCheckedChanged(object sender, EventArgs e)
        {
            if (_bInitializing)
                return;

            if (_runtime.IsModelLoaded)
            {
                // Unlike the other live handlers, this one also writes the settings object at once
                // instead of waiting for close.
                _settings.UsePanoramCircles = _checkCircles.Checked;

                _svcPanorama.SetPlacemarkStyle(_checkCircles.Checked);
                _runtime.Render();
            }
        }

        private void OnPictureInBackgroundCheckedChange(object sender, EventArgs e)
        {
            if (_bInitializing)
                return;

            if (_runtime.IsModelLoaded)
            {
                _svcPanorama.RenderInBackground = _checkRenderInBackground.Checked;
                _runtime.Render();
            }
        }

        private void OnPlacemarkRadiusValueChanged(object sender, EventArgs e)
        {
            if (_bInitializing)
                return;

            if (_runtime.IsModelLoaded)
            {
                _svcPanorama.PlacemarkRadius = (float)_nudPanoradius.Value;
                _runtime.Render();
            }
        }

        private void OnJumpStepSizeValueChanged(object sender, EventArgs e)
        {
            // This writes a static value on the controller type. There is no initializing or model
            // check, so the constructor's seeding of this control can also set it.
            PanoramaPictureController.PanoramaStep = (int)_jumpStepSize.Value;
        }

        private void OnActivatedSphereCheckedChanged(object sender, EventArgs e)
        {
            if (_bInitializing)
                return;

            if (_runtime.IsModelLoaded)
            {
                _svcPanorama.RenderActivated = _checkActivatedSphere.Checked;
                _runtime.Render();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Frees the designer's component container before the base form disposes itself.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The jump step ranges from 1 to 100000 with a start value of 1. Height
        /// and radius range from -10000 to 10000 with two decimal places. Handlers are attached
        /// here, before the constructor loads values, which is why the initializing flag is needed.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PanoramaOptionsForm));
            this._grpPanorama = new GroupBox();
            this._pnlPanoramaOptions = new Panel();
            this._jumpStepSize = new NumericUpDown();
            this.label4 = new Label();
            this._checkActivatedSphere = new CheckBox();
            this._checkRenderInBackground = new CheckBox();
            this._nudPanoradius = new NumericUpDown();
            this._nudPanoheight = new NumericUpDown();
            this._checkCircles = new CheckBox();
            this.label1 = new Label();
            this.label3 = new Label();
            this.label2 = new Label();
            this.label6 = new Label();
            this._grpPanorama.SuspendLayout();
            this._pnlPanoramaOptions.SuspendLayout();
            ((ISupportInitialize)(this._jumpStepSize)).BeginInit();
            ((ISupportInitialize)(this._nudPanoradius)).BeginInit();
            ((ISupportInitialize)(this._nudPanoheight)).BeginInit();
            this.SuspendLayout();
            // 
            // _lblDescription
            // 
            this._lblDescription.Appearance.Font = ((Font)(resources.GetObject("_lblDescription.Appearance.Font")));
            resources.ApplyResources(this._lblDescription, "_lblDescription");
            this._hlpProvider.SetShowHelp(this._lblDescription, ((bool)(resources.GetObject("_lblDescription.ShowHelp"))));
            // 
            // _lblTitle
            // 
            this._lblTitle.Appearance.Font = ((Font)(resources.GetObject("_lblTitle.Appearance.Font")));
            this._hlpProvider.SetShowHelp(this._lblTitle, ((bool)(resources.GetObject("_lblTitle.ShowHelp"))));
            resources.ApplyResources(this._lblTitle, "_lblTitle");
            // 
            // _grpPanorama
            // 
            resources.ApplyResources(this._grpPanorama, "_grpPanorama");
            this._grpPanorama.Controls.Add(this._pnlPanoramaOptions);
            this._grpPanorama.Name = "_grpPanorama";
            this._hlpProvider.SetShowHelp(this._grpPanorama, ((bool)(resources.GetObject("_grpPanorama.ShowHelp"))));
            this._grpPanorama.TabStop = false;
            // 
            // _pnlPanoramaOptions
            // 
            resources.ApplyResources(this._pnlPanoramaOptions, "_pnlPanoramaOptions");
            this._pnlPanoramaOptions.Controls.Add(this._jumpStepSize);
            this._pnlPanoramaOptions.Controls.Add(this.label4);
            this._pnlPanoramaOptions.Controls.Add(this._checkActivatedSphere);
            this._pnlPanoramaOptions.Controls.Add(this._checkRenderInBackground);
            this._pnlPanoramaOptions.Controls.Add(this._nudPanoradius);
            this._pnlPanoramaOptions.Controls.Add(this._nudPanoheight);
            this._pnlPanoramaOptions.Controls.Add(this._checkCircles);
            this._pnlPanoramaOptions.Controls.Add(this.label1);
            this._pnlPanoramaOptions.Controls.Add(this.label3);
            this._pnlPanoramaOptions.Controls.Add(this.label2);
            this._pnlPanoramaOptions.Controls.Add(this.label6);
            this._pnlPanoramaOptions.Name = "_pnlPanoramaOptions";
            this._hlpProvider.SetShowHelp(this._pnlPanoramaOptions, ((bool)(resources.GetObject("_pnlPanoramaOptions.ShowHelp"))));
            // 
            // _jumpStepSize
            // 
            resources.ApplyResources(this._jumpStepSize, "_jumpStepSize");
            this._jumpStepSize.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this._jumpStepSize.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._jumpStepSize.Name = "_jumpStepSize";
            this._hlpProvider.SetShowHelp(this._jumpStepSize, ((bool)(resources.GetObject("_jumpStepSize.ShowHelp"))));
            this._jumpStepSize.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._jumpStepSize.ValueChanged += new EventHandler(this.OnJumpStepSizeValueChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            this._hlpProvider.SetShowHelp(this.label4, ((bool)(resources.GetObject("label4.ShowHelp"))));
            // 
            // _checkActivatedSphere
            // 
            resources.ApplyResources(this._checkActivatedSphere, "_checkActivatedSphere");
            this._checkActivatedSphere.Name = "_checkActivatedSphere";
            this._hlpProvider.SetShowHelp(this._checkActivatedSphere, ((bool)(resources.GetObject("_checkActivatedSphere.ShowHelp"))));
            this._checkActivatedSphere.UseVisualStyleBackColor = true;
            this._checkActivatedSphere.CheckedChanged += new EventHandler(this.OnActivatedSphereCheckedChanged);
            // 
            // _checkRenderInBackground
            // 
            resources.ApplyResources(this._checkRenderInBackground, "_checkRenderInBackground");
            this._checkRenderInBackground.Name = "_checkRenderInBackground";
            this._hlpProvider.SetShowHelp(this._checkRenderInBackground, ((bool)(resources.GetObject("_checkRenderInBackground.ShowHelp"))));
            this._checkRenderInBackground.UseVisualStyleBackColor = true;
            this._checkRenderInBackground.CheckedChanged += new EventHandler(this.OnPictureInBackgroundCheckedChange);
            // 
            // _nudPanoradius
            // 
            this._nudPanoradius.DecimalPlaces = 2;
            resources.ApplyResources(this._nudPanoradius, "_nudPanoradius");
            this._nudPanoradius.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this._nudPanoradius.Minimum = new decimal(new int[] {
            10000,
            0,
            0,
            -2147483648});
            this._nudPanoradius.Name = "_nudPanoradius";
            this._hlpProvider.SetShowHelp(this._nudPanoradius, ((bool)(resources.GetObject("_nudPanoradius.ShowHelp"))));
            this._nudPanoradius.ValueChanged += new EventHandler(this.OnPlacemarkRadiusValueChanged);
            // 
            // _nudPanoheight
            // 
            this._nudPanoheight.DecimalPlaces = 2;
            resources.ApplyResources(this._nudPanoheight, "_nudPanoheight");
            this._nudPanoheight.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this._nudPanoheight.Minimum = new decimal(new int[] {
            10000,
            0,
            0,
            -2147483648});
            this._nudPanoheight.Name = "_nudPanoheight";
            this._hlpProvider.SetShowHelp(this._nudPanoheight, ((bool)(resources.GetObject("_nudPanoheight.ShowHelp"))));
            this._nudPanoheight.ValueChanged += new EventHandler(this.OnPanoheightValueChanged);
            // 
            // _checkCircles
            // 
            resources.ApplyResources(this._checkCircles, "_checkCircles");
            this._checkCircles.Name = "_checkCircles";
            this._hlpProvider.SetShowHelp(this._checkCircles, ((bool)(resources.GetObject("_checkCircles.ShowHelp"))));
            this._checkCircles.UseVisualStyleBackColor = true;
            this._checkCircles.CheckedChanged += new EventHandler(this.OnCirclePlacemarksCheckedChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this._hlpProvider.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            this._hlpProvider.SetShowHelp(this.label3, ((bool)(resources.GetObject("label3.ShowHelp"))));
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            this._hlpProvider.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            this._hlpProvider.SetShowHelp(this.label6, ((bool)(resources.GetObject("label6.ShowHelp"))));
            // 
            // PanoramaOptionsForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this._grpPanorama);
            this.Name = "PanoramaOptionsForm";
            this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Controls.SetChildIndex(this._grpPanorama, 0);
            this._grpPanorama.ResumeLayout(false);
            this._pnlPanoramaOptions.ResumeLayout(false);
            this._pnlPanoramaOptions.PerformLayout();
            ((ISupportInitialize)(this._jumpStepSize)).EndInit();
            ((ISupportInitialize)(this._nudPanoradius)).EndInit();
            ((ISupportInitialize)(this._nudPanoheight)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
