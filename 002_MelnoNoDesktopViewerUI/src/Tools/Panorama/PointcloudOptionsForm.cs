/*
 * A dialog for adjusting how the panorama point cloud is drawn. The constructor copies a
 * PointcloudPanoramaSettings object into the controls. Each control's handler then writes its
 * value straight into PointcloudService and calls Render on the runtime, so changes show while the
 * dialog is open. OnClosing copies the final values back into the settings object, which is shared
 * with the caller.
 */
using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.PointCloud;
using MelnoNo.BasicRuntime.Services;
using CityViewer.XML.Tools;
using Shared.Classes;
using Shared.UI.Forms;
using System;
using System.Windows.Forms;

namespace MelnoNo.DesktopViewer.UI.Tools.Panorama
{

  public class PointcloudOptionsForm : TemplateDialogForm {

    private readonly MelnoNo.BasicRuntime.BasicRuntime _runtime;
    private readonly PointcloudService _svcPointcloud;
    private readonly PointcloudPanoramaSettings _settings;
    /// <summary>
    /// True only while the constructor fills the controls. The size, thinning-factor and
    /// thinning-checkbox handlers check it and return early, so loading stored values does not push
    /// them to the service or trigger a render.
    /// </summary>
    private readonly Boolean _bInitializing;

    private System.ComponentModel.IContainer components;
    private GroupBox _grpColor;
    private Label label4;
    private Label label3;
    private NumericUpDown _udColorRepetition;
    private RadioButton _radioColorByHeight;
    private RadioButton _radioColorIntensity;
    private RadioButton _radioColorNatural;
    private GroupBox _grpThinning;
    private NumericUpDown _udThinningFactor;
    private CheckBox _checkMovementThinning;
    private CheckBox _checkDistanceThinning;
    private Label label5;
    private GroupBox _grpPoints;
    private NumericUpDown _udSize;
    private Label label1;

    public PointcloudOptionsForm(MelnoNo.BasicRuntime.BasicRuntime runtime, PointcloudService svcPointcloud, PointcloudPanoramaSettings settings) {

      _bInitializing = true;
      _runtime = runtime;
      _svcPointcloud = svcPointcloud;
      _settings = settings;
      InitializeComponent();

      _udSize.SetValueSafe(_settings.Pointsize);
      _checkDistanceThinning.Checked = _settings.PointDistanceThinning;
      _checkMovementThinning.Checked = _settings.PointMovementThinning;
      _udThinningFactor.SetValueSafe(_settings.ThinningFactor);
      _udColorRepetition.SetValueSafe((Decimal)_settings.ColorRepetition);

      // The stored render mode is an Int32. Only Natural and HeightCodedGaussAlpha map to a radio
      // button; any other value throws with the enum's name, and the dialog is not created.
      switch (_settings.PointcloudRenderMode) {
        case (Int32)PointcloudRenderMode.Natural:
          _radioColorNatural.Checked = true;
          break;

        case (Int32)PointcloudRenderMode.HeightCodedGaussAlpha:
          _radioColorByHeight.Checked = true;
          break;

        default:
          throw new NotImplementedException(((PointcloudRenderMode)_settings.PointcloudRenderMode).ToString());
      }

      _udColorRepetition.Enabled = _radioColorByHeight.Checked;

      _bInitializing = false;
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {

      _settings.Pointsize = (Int32)_udSize.Value;
      _settings.PointDistanceThinning = _checkDistanceThinning.Checked;
      _settings.PointMovementThinning = _checkMovementThinning.Checked;
      _settings.ThinningFactor = (Int32)_udThinningFactor.Value;
      _settings.ColorRepetition = (Single)_udColorRepetition.Value;
      // The render mode is read back from the service, which OnColorRadioCheckedChanged keeps
      // current, not from the radio buttons.
      _settings.PointcloudRenderMode = (Int32)_svcPointcloud.PointcloudRenderMode;

      base.OnClosing(e);
    }

    /// <summary>
    /// Decimal-to-Int32 casts here and in OnClosing drop any fraction; this control sets no decimal
    /// places.
    /// </summary>
    private void OnSizeValueChanged(object sender, EventArgs e) {
      if (_bInitializing) {
        return;
      }

      _svcPointcloud.PointCloudPointSize = (Int32)_udSize.Value;
      _runtime.Render();
    }

    private void OnThinningFactorValueChanged(object sender, EventArgs e) {
      if (_bInitializing) {
        return;
      }

      _svcPointcloud.ThinningFactor = (Int32)_udThinningFactor.Value;
      _runtime.Render();
    }

    private void OnDistanceThinningCheckClick(object sender, EventArgs e) {
      if (_bInitializing) {
        return;
      }

      _svcPointcloud.DistanceThinning = _checkDistanceThinning.Checked;
      _runtime.Render();
    }

    private void OnMovementThinningCheckClick(object sender, EventArgs e) {
      if (_bInitializing) {
        return;
      }

      _svcPointcloud.MovementThinning = _checkMovementThinning.Checked;
      _runtime.Render();
    }

    /// <summary>
    /// Only the Natural button subscribes to this handler. Because the three buttons share a group
    /// box, changing the selection toggles Natural's state and lands here. Any choice other than
    /// by-height, including Intensity, sets Natural. There is no initializing guard, so the
    /// constructor's radio assignment already reaches the service.
    /// </summary>
    private void OnColorRadioCheckedChanged(object sender, EventArgs e) {

      _udColorRepetition.Enabled = _radioColorByHeight.Checked;

      if (_radioColorByHeight.Checked) {
        _svcPointcloud.PointcloudRenderMode = PointcloudRenderMode.HeightCodedGaussAlpha;
      }
      else {
        _svcPointcloud.PointcloudRenderMode = PointcloudRenderMode.Natural;
      }

      _runtime.Render();
    }

    /// <summary>
    /// There is no initializing guard here either, so the constructor's SetValueSafe call can push
    /// the repetition value and render.
    /// </summary>
    private void OnRepetitionValueChanged(object sender, EventArgs e) {

      _svcPointcloud.ColorRepetition = (Single)_udColorRepetition.Value;

      _runtime.Render();
    }

    protected override void Dispose(Boolean disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// The Decimal arrays are the standard bits form: repetition steps by 0.01 (scale 2) with a
    /// minimum of -100 (sign bit set). Thinning ranges from 1 to 32 and size from 1 to 1000; both
    /// start at 1.
    /// </summary>
    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PointcloudOptionsForm));
      _grpColor = new GroupBox();
      label4 = new Label();
      label3 = new Label();
      _udColorRepetition = new NumericUpDown();
      _radioColorByHeight = new RadioButton();
      _radioColorIntensity = new RadioButton();
      _radioColorNatural = new RadioButton();
      _grpThinning = new GroupBox();
      _udThinningFactor = new NumericUpDown();
      _checkMovementThinning = new CheckBox();
      _checkDistanceThinning = new CheckBox();
      label5 = new Label();
      _grpPoints = new GroupBox();
      _udSize = new NumericUpDown();
      label1 = new Label();
      _grpColor.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)_udColorRepetition).BeginInit();
      _grpThinning.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)_udThinningFactor).BeginInit();
      _grpPoints.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)_udSize).BeginInit();
      SuspendLayout();
      //
      // _lblDescription
      //
      resources.ApplyResources(_lblDescription, "_lblDescription");
      _hlpProvider.SetHelpKeyword(_lblDescription, resources.GetString("_lblDescription.HelpKeyword"));
      _hlpProvider.SetHelpNavigator(_lblDescription, (HelpNavigator)resources.GetObject("_lblDescription.HelpNavigator"));
      _hlpProvider.SetHelpString(_lblDescription, resources.GetString("_lblDescription.HelpString"));
      _hlpProvider.SetShowHelp(_lblDescription, (Boolean)resources.GetObject("_lblDescription.ShowHelp"));
      //
      // _lblTitle
      //
      resources.ApplyResources(_lblTitle, "_lblTitle");
      _hlpProvider.SetHelpKeyword(_lblTitle, resources.GetString("_lblTitle.HelpKeyword"));
      _hlpProvider.SetHelpNavigator(_lblTitle, (HelpNavigator)resources.GetObject("_lblTitle.HelpNavigator"));
      _hlpProvider.SetHelpString(_lblTitle, resources.GetString("_lblTitle.HelpString"));
      _hlpProvider.SetShowHelp(_lblTitle, (Boolean)resources.GetObject("_lblTitle.ShowHelp"));
      //
      // _hlpProvider
      //
      resources.ApplyResources(_hlpProvider, "_hlpProvider");
      //
      // _grpColor
      //
      resources.ApplyResources(_grpColor, "_grpColor");
      _grpColor.Controls.Add(label4);
      _grpColor.Controls.Add(label3);
      _grpColor.Controls.Add(_udColorRepetition);
      _grpColor.Controls.Add(_radioColorByHeight);
      _grpColor.Controls.Add(_radioColorIntensity);
      _grpColor.Controls.Add(_radioColorNatural);
      _hlpProvider.SetHelpKeyword(_grpColor, resources.GetString("_grpColor.HelpKeyword"));
      _hlpProvider.SetHelpNavigator(_grpColor, (HelpNavigator)resources.GetObject("_grpColor.HelpNavigator"));
      _hlpProvider.SetHelpString(_grpColor, resources.GetString("_grpColor.HelpString"));
      _grpColor.Name = "_grpColor";
      _hlpProvider.SetShowHelp(_grpColor, (Boolean)resources.GetObject("_grpColor.ShowHelp"));
      _grpColor.TabStop = false;
      //
      // label4
      //
      resources.ApplyResources(label4, "label4");
      _hlpProvider.SetHelpKeyword(label4, resources.GetString("label4.HelpKeyword"));
      _hlpProvider.SetHelpNavigator(label4, (HelpNavigator)resources.GetObject("label4.HelpNavigator"));
      _hlpProvider.SetHelpString(label4, resources.GetString("label4.HelpString"));
      label4.Name = "label4";
      _hlpProvider.SetShowHelp(label4, (Boolean)resources.GetObject("label4.ShowHelp"));
      //
      // label3
      //
      resources.ApplyResources(label3, "label3");
      _hlpProvider.SetHelpKeyword(label3, resources.GetString("label3.HelpKeyword"));
      _hlpProvider.SetHelpNavigator(label3, (HelpNavigator)resources.GetObject("label3.HelpNavigator"));
      _hlpProvider.SetHelpString(label3, resources.GetString("label3.HelpString"));
      label3.Name = "label3";
      _hlpProvider.SetShowHelp(label3, (Boolean)resources.GetObject("label3.ShowHelp"));
      //
      // _udColorRepetition
      //
      resources.ApplyResources(_udColorRepetition, "_udColorRepetition");
      _udColorRepetition.DecimalPlaces = 2;
      _hlpProvider.SetHelpKeyword(_udColorRepetition, resources.GetString("_udColorRepetition.HelpKeyword"));
      _hlpProvider.SetHelpNavigator(_udColorRepetition, (HelpNavigator)resources.GetObject("_udColorRepetition.HelpNavigator"));
      _hlpProvider.SetHelpString(_udColorRepetition, resources.GetString("_udColorRepetition.HelpString"));
      _udColorRepetition.Increment = new Decimal(new Int32[] { 1, 0, 0, 131072 });
      _udColorRepetition.Minimum = new Decimal(new Int32[] { 100, 0, 0, Int32.MinValue });
      _udColorRepetition.Name = "_udColorRepetition";
      _hlpProvider.SetShowHelp(_udColorRepetition, (Boolean)resources.GetObject("_udColorRepetition.ShowHelp"));
      _udColorRepetition.ValueChanged += new EventHandler(OnRepetitionValueChanged);
      //
      // _radioColorByHeight
      //
      resources.ApplyResources(_radioColorByHeight, "_radioColorByHeight");
      _hlpProvider.SetHelpKeyword(_radioColorByHeight, resources.GetString("_radioColorByHeight.HelpKeyword"));
      _hlpProvider.SetHelpNavigator(_radioColorByHeight, (HelpNavigator)resources.GetObject("_radioColorByHeight.HelpNavigator"));
      _hlpProvider.SetHelpString(_radioColorByHeight, resources.GetString("_radioColorByHeight.HelpString"));
      _radioColorByHeight.Name = "_radioColorByHeight";
      _hlpProvider.SetShowHelp(_radioColorByHeight, (Boolean)resources.GetObject("_radioColorByHeight.ShowHelp"));
      _radioColorByHeight.TabStop = true;
      _radioColorByHeight.UseVisualStyleBackColor = true;
      //
      // _radioColorIntensity
      //
      resources.ApplyResources(_radioColorIntensity, "_radioColorIntensity");
      _hlpProvider.SetHelpKeyword(_radioColorIntensity, resources.GetString("_radioColorIntensity.HelpKeyword"));
      _hlpProvider.SetHelpNavigator(_radioColorIntensity, (HelpNavigator)resources.GetObject("_radioColorIntensity.HelpNavigator"));
      _hlpProvider.SetHelpString(_radioColorIntensity, resources.GetString("_radioColorIntensity.HelpString"));
      _radioColorIntensity.Name = "_radioColorIntensity";
      _hlpProvider.SetShowHelp(_radioColorIntensity, (Boolean)resources.GetObject("_radioColorIntensity.ShowHelp"));
      _radioColorIntensity.TabStop = true;
      _radioColorIntensity.UseVisualStyleBackColor = true;
      //
      // _radioColorNatural
      //
      resources.ApplyResources(_radioColorNatural, "_radioColorNatural");
      _hlpProvider.SetHelpKeyword(_radioColorNatural, resources.GetString("_radioColorNatural.HelpKeyword"));
      _hlpProvider.SetHelpNavigator(_radioColorNatural, (HelpNavigator)resources.GetObject("_radioColorNatural.HelpNavigator"));
      _hlpProvider.SetHelpString(_radioColorNatural, resources.GetString("_radioColorNatural.HelpString"));
      _radioColorNatural.Name = "_radioColorNatural";
      _hlpProvider.SetShowHelp(_radioColorNatural, (Boolean)resources.GetObject("_radioColorNatural.ShowHelp"));
      _radioColorNatural.TabStop = true;
      _radioColorNatural.UseVisualStyleBackColor = true;
      _radioColorNatural.CheckedChanged += new EventHandler(OnColorRadioCheckedChanged);
      //
      // _grpThinning
      //
      resources.ApplyResources(_grpThinning, "_grpThinning");
      _grpThinning.Controls.Add(_udThinningFactor);
      _grpThinning.Controls.Add(_checkMovementThinning);
      _grpThinning.Controls.Add(_checkDistanceThinning);
      _grpThinning.Controls.Add(label5);
      _hlpProvider.SetHelpKeyword(_grpThinning, resources.GetString("_grpThinning.HelpKeyword"));
      _hlpProvider.SetHelpNavigator(_grpThinning, (HelpNavigator)resources.GetObject("_grpThinning.HelpNavigator"));
      _hlpProvider.SetHelpString(_grpThinning, resources.GetString("_grpThinning.HelpString"));
      _grpThinning.Name = "_grpThinning";
      _hlpProvider.SetShowHelp(_grpThinning, (Boolean)resources.GetObject("_grpThinning.ShowHelp"));
      _grpThinning.TabStop = false;
      //
      // _udThinningFactor
      //
      resources.ApplyResources(_udThinningFactor, "_udThinningFactor");
      _hlpProvider.SetHelpKeyword(_udThinningFactor, resources.GetString("_udThinningFactor.HelpKeyword"));
      _hlpProvider.SetHelpNavigator(_udThinningFactor, (HelpNavigator)resources.GetObject("_udThinningFactor.HelpNavigator"));
      _hlpProvider.SetHelpString(_udThinningFactor, resources.GetString("_udThinningFactor.HelpString"));
      _udThinningFactor.Maximum = new Decimal(new Int32[] { 32, 0, 0, 0 });
      _udThinningFactor.Minimum = new Decimal(new Int32[] { 1, 0, 0, 0 });
      _udThinningFactor.Name = "_udThinningFactor";
      _hlpProvider.SetShowHelp(_udThinningFactor, (Boolean)resources.GetObject("_udThinningFactor.ShowHelp"));
      _udThinningFactor.Value = new Decimal(new Int32[] { 1, 0, 0, 0 });
      _udThinningFactor.ValueChanged += new EventHandler(OnThinningFactorValueChanged);
      //
      // _checkMovementThinning
      //
      resources.ApplyResources(_checkMovementThinning, "_checkMovementThinning");
      _hlpProvider.SetHelpKeyword(_checkMovementThinning, resources.GetString("_checkMovementThinning.HelpKeyword"));
      _hlpProvider.SetHelpNavigator(_checkMovementThinning, (HelpNavigator)resources.GetObject("_checkMovementThinning.HelpNavigator"));
      _hlpProvider.SetHelpString(_checkMovementThinning, resources.GetString("_checkMovementThinning.HelpString"));
      _checkMovementThinning.Name = "_checkMovementThinning";
      _hlpProvider.SetShowHelp(_checkMovementThinning, (Boolean)resources.GetObject("_checkMovementThinning.ShowHelp"));
      _checkMovementThinning.UseVisualStyleBackColor = true;
      _checkMovementThinning.Click += new EventHandler(OnMovementThinningCheckClick);
      //
      // _checkDistanceThinning
      //
      resources.ApplyResources(_checkDistanceThinning, "_checkDistanceThinning");
      _hlpProvider.SetHelpKeyword(_checkDistanceThinning, resources.GetString("_checkDistanceThinning.HelpKeyword"));
      _hlpProvider.SetHelpNavigator(_checkDistanceThinning, (HelpNavigator)resources.GetObject("_checkDistanceThinning.HelpNavigator"));
      _hlpProvider.SetHelpString(_checkDistanceThinning, resources.GetString("_checkDistanceThinning.HelpString"));
      _checkDistanceThinning.Name = "_checkDistanceThinning";
      _hlpProvider.SetShowHelp(_checkDistanceThinning, (Boolean)resources.GetObject("_checkDistanceThinning.ShowHelp"));
      _checkDistanceThinning.UseVisualStyleBackColor = true;
      _checkDistanceThinning.Click += new EventHandler(OnDistanceThinningCheckClick);
      //
      // label5
      //
      resources.ApplyResources(label5, "label5");
      _hlpProvider.SetHelpKeyword(label5, resources.GetString("label5.HelpKeyword"));
      _hlpProvider.SetHelpNavigator(label5, (HelpNavigator)resources.GetObject("label5.HelpNavigator"));
      _hlpProvider.SetHelpString(label5, resources.GetString("label5.HelpString"));
      label5.Name = "label5";
      _hlpProvider.SetShowHelp(label5, (Boolean)resources.GetObject("label5.ShowHelp"));
      //
      // _grpPoints
      //
      resources.ApplyResources(_grpPoints, "_grpPoints");
      _grpPoints.Controls.Add(_udSize);
      _grpPoints.Controls.Add(label1);
      _hlpProvider.SetHelpKeyword(_grpPoints, resources.GetString("_grpPoints.HelpKeyword"));
      _hlpProvider.SetHelpNavigator(_grpPoints, (HelpNavigator)resources.GetObject("_grpPoints.HelpNavigator"));
      _hlpProvider.SetHelpString(_grpPoints, resources.GetString("_grpPoints.HelpString"));
      _grpPoints.Name = "_grpPoints";
      _hlpProvider.SetShowHelp(_grpPoints, (Boolean)resources.GetObject("_grpPoints.ShowHelp"));
      _grpPoints.TabStop = false;
      //
      // _udSize
      //
      resources.ApplyResources(_udSize, "_udSize");
      _hlpProvider.SetHelpKeyword(_udSize, resources.GetString("_udSize.HelpKeyword"));
      _hlpProvider.SetHelpNavigator(_udSize, (HelpNavigator)resources.GetObject("_udSize.HelpNavigator"));
      _hlpProvider.SetHelpString(_udSize, resources.GetString("_udSize.HelpString"));
      _udSize.Maximum = new Decimal(new Int32[] { 1000, 0, 0, 0 });
      _udSize.Minimum = new Decimal(new Int32[] { 1, 0, 0, 0 });
      _udSize.Name = "_udSize";
      _hlpProvider.SetShowHelp(_udSize, (Boolean)resources.GetObject("_udSize.ShowHelp"));
      _udSize.Value = new Decimal(new Int32[] { 1, 0, 0, 0 });
      _udSize.ValueChanged += new EventHandler(OnSizeValueChanged);
      //
      // label1
      //
      resources.ApplyResources(label1, "label1");
      _hlpProvider.SetHelpKeyword(label1, resources.GetString("label1.HelpKeyword"));
      _hlpProvider.SetHelpNavigator(label1, (HelpNavigator)resources.GetObject("label1.HelpNavigator"));
      _hlpProvider.SetHelpString(label1, resources.GetString("label1.HelpString"));
      label1.Name = "label1";
      _hlpProvider.SetShowHelp(label1, (Boolean)resources.GetObject("label1.ShowHelp"));
      //
      // PointcloudOptionsForm
      //
      resources.ApplyResources(this, "$this");
      AutoScaleMode = AutoScaleMode.Font;
      Controls.Add(_grpColor);
      Controls.Add(_grpThinning);
      Controls.Add(_grpPoints);
      HelpButton = false;
      _hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
      _hlpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
      _hlpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
      Name = "PointcloudOptionsForm";
      _hlpProvider.SetShowHelp(this, (Boolean)resources.GetObject("$this.ShowHelp"));
      Controls.SetChildIndex(_grpPoints, 0);
      Controls.SetChildIndex(_grpThinning, 0);
      Controls.SetChildIndex(_grpColor, 0);
      _grpColor.ResumeLayout(false);
      _grpColor.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)_udColorRepetition).EndInit();
      _grpThinning.ResumeLayout(false);
      _grpThinning.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)_udThinningFactor).EndInit();
      _grpPoints.ResumeLayout(false);
      _grpPoints.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)_udSize).EndInit();
      ResumeLayout(false);
    }
  }

}
