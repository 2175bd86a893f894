namespace MelnoNo.DesktopViewer.UI.Tools.ObjectProperties
{
  partial class ObjectPropertiesForm
  {
    /// <summary> 
    /// Erforderliche Designervariable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Windows Form-Designer generierter Code
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ObjectPropertiesForm));
      this._grpLinks = new System.Windows.Forms.GroupBox();
      this._btnOpenLink = new System.Windows.Forms.Button();
      this._comboLinks = new System.Windows.Forms.ComboBox();
      this._grpDimensions = new System.Windows.Forms.GroupBox();
      this._textHeight = new System.Windows.Forms.TextBox();
      this._lblHeight = new System.Windows.Forms.Label();
      this.label6 = new System.Windows.Forms.Label();
      this._textDepth = new System.Windows.Forms.TextBox();
      this._lblDepth = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this._textWidth = new System.Windows.Forms.TextBox();
      this._lblWidth = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this._textMaxZ = new System.Windows.Forms.TextBox();
      this._lblMaxZ = new System.Windows.Forms.Label();
      this._textMinZ = new System.Windows.Forms.TextBox();
      this._lblMinZ = new System.Windows.Forms.Label();
      this._textMaxY = new System.Windows.Forms.TextBox();
      this._lblMaxY = new System.Windows.Forms.Label();
      this._textMinY = new System.Windows.Forms.TextBox();
      this._lblMinY = new System.Windows.Forms.Label();
      this._textMaxX = new System.Windows.Forms.TextBox();
      this._lblMaxX = new System.Windows.Forms.Label();
      this._textMinX = new System.Windows.Forms.TextBox();
      this._lblMinX = new System.Windows.Forms.Label();
      this._grpProperties = new System.Windows.Forms.GroupBox();
      this._textProperties = new System.Windows.Forms.TextBox();
      this._pnlContent.SuspendLayout();
      this._grpLinks.SuspendLayout();
      this._grpDimensions.SuspendLayout();
      this._grpProperties.SuspendLayout();
      this.SuspendLayout();
      // 
      // _lblDescription
      // 
      resources.ApplyResources(this._lblDescription, "_lblDescription");
      this._hlpProvider.SetHelpKeyword(this._lblDescription, resources.GetString("_lblDescription.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this._lblDescription, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblDescription.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this._lblDescription, resources.GetString("_lblDescription.HelpString"));
      this._hlpProvider.SetShowHelp(this._lblDescription, ((bool)(resources.GetObject("_lblDescription.ShowHelp"))));
      this._ttControls.SetToolTip(this._lblDescription, resources.GetString("_lblDescription.ToolTip"));
      // 
      // _lblTitle
      // 
      resources.ApplyResources(this._lblTitle, "_lblTitle");
      this._hlpProvider.SetHelpKeyword(this._lblTitle, resources.GetString("_lblTitle.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this._lblTitle, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblTitle.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this._lblTitle, resources.GetString("_lblTitle.HelpString"));
      this._hlpProvider.SetShowHelp(this._lblTitle, ((bool)(resources.GetObject("_lblTitle.ShowHelp"))));
      this._ttControls.SetToolTip(this._lblTitle, resources.GetString("_lblTitle.ToolTip"));
      // 
      // _hlpProvider
      // 
      resources.ApplyResources(this._hlpProvider, "_hlpProvider");
      // 
      // _pnlContent
      // 
      resources.ApplyResources(this._pnlContent, "_pnlContent");
      this._pnlContent.Controls.Add(this._grpLinks);
      this._pnlContent.Controls.Add(this._grpProperties);
      this._pnlContent.Controls.Add(this._grpDimensions);
      this._hlpProvider.SetHelpKeyword(this._pnlContent, resources.GetString("_pnlContent.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this._pnlContent, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pnlContent.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this._pnlContent, resources.GetString("_pnlContent.HelpString"));
      this._hlpProvider.SetShowHelp(this._pnlContent, ((bool)(resources.GetObject("_pnlContent.ShowHelp"))));
      this._ttControls.SetToolTip(this._pnlContent, resources.GetString("_pnlContent.ToolTip"));
      // 
      // _grpLinks
      // 
      resources.ApplyResources(this._grpLinks, "_grpLinks");
      this._grpLinks.Controls.Add(this._btnOpenLink);
      this._grpLinks.Controls.Add(this._comboLinks);
      this._hlpProvider.SetHelpKeyword(this._grpLinks, resources.GetString("_grpLinks.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this._grpLinks, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpLinks.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this._grpLinks, resources.GetString("_grpLinks.HelpString"));
      this._grpLinks.Name = "_grpLinks";
      this._hlpProvider.SetShowHelp(this._grpLinks, ((bool)(resources.GetObject("_grpLinks.ShowHelp"))));
      this._grpLinks.TabStop = false;
      this._ttControls.SetToolTip(this._grpLinks, resources.GetString("_grpLinks.ToolTip"));
      // 
      // _btnOpenLink
      // 
      resources.ApplyResources(this._btnOpenLink, "_btnOpenLink");
      this._hlpProvider.SetHelpKeyword(this._btnOpenLink, resources.GetString("_btnOpenLink.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this._btnOpenLink, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnOpenLink.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this._btnOpenLink, resources.GetString("_btnOpenLink.HelpString"));
      this._btnOpenLink.Name = "_btnOpenLink";
      this._hlpProvider.SetShowHelp(this._btnOpenLink, ((bool)(resources.GetObject("_btnOpenLink.ShowHelp"))));
      this._ttControls.SetToolTip(this._btnOpenLink, resources.GetString("_btnOpenLink.ToolTip"));
      this._btnOpenLink.UseVisualStyleBackColor = true;
      this._btnOpenLink.Click += new System.EventHandler(this.OnOpenLinkBtnClick);
      // 
      // _comboLinks
      // 
      resources.ApplyResources(this._comboLinks, "_comboLinks");
      this._comboLinks.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this._comboLinks.FormattingEnabled = true;
      this._hlpProvider.SetHelpKeyword(this._comboLinks, resources.GetString("_comboLinks.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this._comboLinks, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_comboLinks.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this._comboLinks, resources.GetString("_comboLinks.HelpString"));
      this._comboLinks.Name = "_comboLinks";
      this._hlpProvider.SetShowHelp(this._comboLinks, ((bool)(resources.GetObject("_comboLinks.ShowHelp"))));
      this._ttControls.SetToolTip(this._comboLinks, resources.GetString("_comboLinks.ToolTip"));
      // 
      // _grpDimensions
      // 
      resources.ApplyResources(this._grpDimensions, "_grpDimensions");
      this._grpDimensions.Controls.Add(this._textHeight);
      this._grpDimensions.Controls.Add(this._lblHeight);
      this._grpDimensions.Controls.Add(this.label6);
      this._grpDimensions.Controls.Add(this._textDepth);
      this._grpDimensions.Controls.Add(this._lblDepth);
      this._grpDimensions.Controls.Add(this.label4);
      this._grpDimensions.Controls.Add(this._textWidth);
      this._grpDimensions.Controls.Add(this._lblWidth);
      this._grpDimensions.Controls.Add(this.label1);
      this._grpDimensions.Controls.Add(this._textMaxZ);
      this._grpDimensions.Controls.Add(this._lblMaxZ);
      this._grpDimensions.Controls.Add(this._textMinZ);
      this._grpDimensions.Controls.Add(this._lblMinZ);
      this._grpDimensions.Controls.Add(this._textMaxY);
      this._grpDimensions.Controls.Add(this._lblMaxY);
      this._grpDimensions.Controls.Add(this._textMinY);
      this._grpDimensions.Controls.Add(this._lblMinY);
      this._grpDimensions.Controls.Add(this._textMaxX);
      this._grpDimensions.Controls.Add(this._lblMaxX);
      this._grpDimensions.Controls.Add(this._textMinX);
      this._grpDimensions.Controls.Add(this._lblMinX);
      this._hlpProvider.SetHelpKeyword(this._grpDimensions, resources.GetString("_grpDimensions.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this._grpDimensions, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpDimensions.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this._grpDimensions, resources.GetString("_grpDimensions.HelpString"));
      this._grpDimensions.Name = "_grpDimensions";
      this._hlpProvider.SetShowHelp(this._grpDimensions, ((bool)(resources.GetObject("_grpDimensions.ShowHelp"))));
      this._grpDimensions.TabStop = false;
      this._ttControls.SetToolTip(this._grpDimensions, resources.GetString("_grpDimensions.ToolTip"));
      // 
      // _textHeight
      // 
      resources.ApplyResources(this._textHeight, "_textHeight");
      this._hlpProvider.SetHelpKeyword(this._textHeight, resources.GetString("_textHeight.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this._textHeight, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textHeight.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this._textHeight, resources.GetString("_textHeight.HelpString"));
      this._textHeight.Name = "_textHeight";
      this._textHeight.ReadOnly = true;
      this._hlpProvider.SetShowHelp(this._textHeight, ((bool)(resources.GetObject("_textHeight.ShowHelp"))));
      this._ttControls.SetToolTip(this._textHeight, resources.GetString("_textHeight.ToolTip"));
      // 
      // _lblHeight
      // 
      resources.ApplyResources(this._lblHeight, "_lblHeight");
      this._hlpProvider.SetHelpKeyword(this._lblHeight, resources.GetString("_lblHeight.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this._lblHeight, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblHeight.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this._lblHeight, resources.GetString("_lblHeight.HelpString"));
      this._lblHeight.Name = "_lblHeight";
      this._hlpProvider.SetShowHelp(this._lblHeight, ((bool)(resources.GetObject("_lblHeight.ShowHelp"))));
      this._ttControls.SetToolTip(this._lblHeight, resources.GetString("_lblHeight.ToolTip"));
      // 
      // label6
      // 
      resources.ApplyResources(this.label6, "label6");
      this._hlpProvider.SetHelpKeyword(this.label6, resources.GetString("label6.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this.label6, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label6.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this.label6, resources.GetString("label6.HelpString"));
      this.label6.Name = "label6";
      this._hlpProvider.SetShowHelp(this.label6, ((bool)(resources.GetObject("label6.ShowHelp"))));
      this._ttControls.SetToolTip(this.label6, resources.GetString("label6.ToolTip"));
      // 
      // _textDepth
      // 
      resources.ApplyResources(this._textDepth, "_textDepth");
      this._hlpProvider.SetHelpKeyword(this._textDepth, resources.GetString("_textDepth.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this._textDepth, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textDepth.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this._textDepth, resources.GetString("_textDepth.HelpString"));
      this._textDepth.Name = "_textDepth";
      this._textDepth.ReadOnly = true;
      this._hlpProvider.SetShowHelp(this._textDepth, ((bool)(resources.GetObject("_textDepth.ShowHelp"))));
      this._ttControls.SetToolTip(this._textDepth, resources.GetString("_textDepth.ToolTip"));
      // 
      // _lblDepth
      // 
      resources.ApplyResources(this._lblDepth, "_lblDepth");
      this._hlpProvider.SetHelpKeyword(this._lblDepth, resources.GetString("_lblDepth.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this._lblDepth, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblDepth.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this._lblDepth, resources.GetString("_lblDepth.HelpString"));
      this._lblDepth.Name = "_lblDepth";
      this._hlpProvider.SetShowHelp(this._lblDepth, ((bool)(resources.GetObject("_lblDepth.ShowHelp"))));
      this._ttControls.SetToolTip(this._lblDepth, resources.GetString("_lblDepth.ToolTip"));
      // 
      // label4
      // 
      resources.ApplyResources(this.label4, "label4");
      this._hlpProvider.SetHelpKeyword(this.label4, resources.GetString("label4.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this.label4, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label4.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this.label4, resources.GetString("label4.HelpString"));
      this.label4.Name = "label4";
      this._hlpProvider.SetShowHelp(this.label4, ((bool)(resources.GetObject("label4.ShowHelp"))));
      this._ttControls.SetToolTip(this.label4, resources.GetString("label4.ToolTip"));
      // 
      // _textWidth
      // 
      resources.ApplyResources(this._textWidth, "_textWidth");
      this._hlpProvider.SetHelpKeyword(this._textWidth, resources.GetString("_textWidth.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this._textWidth, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textWidth.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this._textWidth, resources.GetString("_textWidth.HelpString"));
      this._textWidth.Name = "_textWidth";
      this._textWidth.ReadOnly = true;
      this._hlpProvider.SetShowHelp(this._textWidth, ((bool)(resources.GetObject("_textWidth.ShowHelp"))));
      this._ttControls.SetToolTip(this._textWidth, resources.GetString("_textWidth.ToolTip"));
      // 
      // _lblWidth
      // 
      resources.ApplyResources(this._lblWidth, "_lblWidth");
      this._hlpProvider.SetHelpKeyword(this._lblWidth, resources.GetString("_lblWidth.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this._lblWidth, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblWidth.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this._lblWidth, resources.GetString("_lblWidth.HelpString"));
      this._lblWidth.Name = "_lblWidth";
      this._hlpProvider.SetShowHelp(this._lblWidth, ((bool)(resources.GetObject("_lblWidth.ShowHelp"))));
      this._ttControls.SetToolTip(this._lblWidth, resources.GetString("_lblWidth.ToolTip"));
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this._hlpProvider.SetHelpKeyword(this.label1, resources.GetString("label1.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this.label1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label1.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this.label1, resources.GetString("label1.HelpString"));
      this.label1.Name = "label1";
      this._hlpProvider.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
      this._ttControls.SetToolTip(this.label1, resources.GetString("label1.ToolTip"));
      // 
      // _textMaxZ
      // 
      resources.ApplyResources(this._textMaxZ, "_textMaxZ");
      this._hlpProvider.SetHelpKeyword(this._textMaxZ, resources.GetString("_textMaxZ.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this._textMaxZ, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textMaxZ.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this._textMaxZ, resources.GetString("_textMaxZ.HelpString"));
      this._textMaxZ.Name = "_textMaxZ";
      this._textMaxZ.ReadOnly = true;
      this._hlpProvider.SetShowHelp(this._textMaxZ, ((bool)(resources.GetObject("_textMaxZ.ShowHelp"))));
      this._ttControls.SetToolTip(this._textMaxZ, resources.GetString("_textMaxZ.ToolTip"));
      // 
      // _lblMaxZ
      // 
      resources.ApplyResources(this._lblMaxZ, "_lblMaxZ");
      this._hlpProvider.SetHelpKeyword(this._lblMaxZ, resources.GetString("_lblMaxZ.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this._lblMaxZ, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblMaxZ.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this._lblMaxZ, resources.GetString("_lblMaxZ.HelpString"));
      this._lblMaxZ.Name = "_lblMaxZ";
      this._hlpProvider.SetShowHelp(this._lblMaxZ, ((bool)(resources.GetObject("_lblMaxZ.ShowHelp"))));
      this._ttControls.SetToolTip(this._lblMaxZ, resources.GetString("_lblMaxZ.ToolTip"));
      // 
      // _textMinZ
      // 
      resources.ApplyResources(this._textMinZ, "_textMinZ");
      this._hlpProvider.SetHelpKeyword(this._textMinZ, resources.GetString("_textMinZ.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this._textMinZ, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textMinZ.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this._textMinZ, resources.GetString("_textMinZ.HelpString"));
      this._textMinZ.Name = "_textMinZ";
      this._textMinZ.ReadOnly = true;
      this._hlpProvider.SetShowHelp(this._textMinZ, ((bool)(resources.GetObject("_textMinZ.ShowHelp"))));
      this._ttControls.SetToolTip(this._textMinZ, resources.GetString("_textMinZ.ToolTip"));
      // 
      // _lblMinZ
      // 
      resources.ApplyResources(this._lblMinZ, "_lblMinZ");
      this._hlpProvider.SetHelpKeyword(this._lblMinZ, resources.GetString("_lblMinZ.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this._lblMinZ, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblMinZ.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this._lblMinZ, resources.GetString("_lblMinZ.HelpString"));
      this._lblMinZ.Name = "_lblMinZ";
      this._hlpProvider.SetShowHelp(this._lblMinZ, ((bool)(resources.GetObject("_lblMinZ.ShowHelp"))));
      this._ttControls.SetToolTip(this._lblMinZ, resources.GetString("_lblMinZ.ToolTip"));
      // 
      // _textMaxY
      // 
      resources.ApplyResources(this._textMaxY, "_textMaxY");
      this._hlpProvider.SetHelpKeyword(this._textMaxY, resources.GetString("_textMaxY.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this._textMaxY, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textMaxY.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this._textMaxY, resources.GetString("_textMaxY.HelpString"));
      this._textMaxY.Name = "_textMaxY";
      this._textMaxY.ReadOnly = true;
      this._hlpProvider.SetShowHelp(this._textMaxY, ((bool)(resources.GetObject("_textMaxY.ShowHelp"))));
      this._ttControls.SetToolTip(this._textMaxY, resources.GetString("_textMaxY.ToolTip"));
      // 
      // _lblMaxY
      // 
      resources.ApplyResources(this._lblMaxY, "_lblMaxY");
      this._hlpProvider.SetHelpKeyword(this._lblMaxY, resources.GetString("_lblMaxY.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this._lblMaxY, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblMaxY.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this._lblMaxY, resources.GetString("_lblMaxY.HelpString"));
      this._lblMaxY.Name = "_lblMaxY";
      this._hlpProvider.SetShowHelp(this._lblMaxY, ((bool)(resources.GetObject("_lblMaxY.ShowHelp"))));
      this._ttControls.SetToolTip(this._lblMaxY, resources.GetString("_lblMaxY.ToolTip"));
      // 
      // _textMinY
      // 
      resources.ApplyResources(this._textMinY, "_textMinY");
      this._hlpProvider.SetHelpKeyword(this._textMinY, resources.GetString("_textMinY.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this._textMinY, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textMinY.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this._textMinY, resources.GetString("_textMinY.HelpString"));
      this._textMinY.Name = "_textMinY";
      this._textMinY.ReadOnly = true;
      this._hlpProvider.SetShowHelp(this._textMinY, ((bool)(resources.GetObject("_textMinY.ShowHelp"))));
      this._ttControls.SetToolTip(this._textMinY, resources.GetString("_textMinY.ToolTip"));
      // 
      // _lblMinY
      // 
      resources.ApplyResources(this._lblMinY, "_lblMinY");
      this._hlpProvider.SetHelpKeyword(this._lblMinY, resources.GetString("_lblMinY.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this._lblMinY, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblMinY.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this._lblMinY, resources.GetString("_lblMinY.HelpString"));
      this._lblMinY.Name = "_lblMinY";
      this._hlpProvider.SetShowHelp(this._lblMinY, ((bool)(resources.GetObject("_lblMinY.ShowHelp"))));
      this._ttControls.SetToolTip(this._lblMinY, resources.GetString("_lblMinY.ToolTip"));
      // 
      // _textMaxX
      // 
      resources.ApplyResources(this._textMaxX, "_textMaxX");
      this._hlpProvider.SetHelpKeyword(this._textMaxX, resources.GetString("_textMaxX.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this._textMaxX, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textMaxX.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this._textMaxX, resources.GetString("_textMaxX.HelpString"));
      this._textMaxX.Name = "_textMaxX";
      this._textMaxX.ReadOnly = true;
      this._hlpProvider.SetShowHelp(this._textMaxX, ((bool)(resources.GetObject("_textMaxX.ShowHelp"))));
      this._ttControls.SetToolTip(this._textMaxX, resources.GetString("_textMaxX.ToolTip"));
      // 
      // _lblMaxX
      // 
      resources.ApplyResources(this._lblMaxX, "_lblMaxX");
      this._hlpProvider.SetHelpKeyword(this._lblMaxX, resources.GetString("_lblMaxX.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this._lblMaxX, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblMaxX.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this._lblMaxX, resources.GetString("_lblMaxX.HelpString"));
      this._lblMaxX.Name = "_lblMaxX";
      this._hlpProvider.SetShowHelp(this._lblMaxX, ((bool)(resources.GetObject("_lblMaxX.ShowHelp"))));
      this._ttControls.SetToolTip(this._lblMaxX, resources.GetString("_lblMaxX.ToolTip"));
      // 
      // _textMinX
      // 
      resources.ApplyResources(this._textMinX, "_textMinX");
      this._hlpProvider.SetHelpKeyword(this._textMinX, resources.GetString("_textMinX.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this._textMinX, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textMinX.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this._textMinX, resources.GetString("_textMinX.HelpString"));
      this._textMinX.Name = "_textMinX";
      this._textMinX.ReadOnly = true;
      this._hlpProvider.SetShowHelp(this._textMinX, ((bool)(resources.GetObject("_textMinX.ShowHelp"))));
      this._ttControls.SetToolTip(this._textMinX, resources.GetString("_textMinX.ToolTip"));
      // 
      // _lblMinX
      // 
      resources.ApplyResources(this._lblMinX, "_lblMinX");
      this._hlpProvider.SetHelpKeyword(this._lblMinX, resources.GetString("_lblMinX.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this._lblMinX, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblMinX.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this._lblMinX, resources.GetString("_lblMinX.HelpString"));
      this._lblMinX.Name = "_lblMinX";
      this._hlpProvider.SetShowHelp(this._lblMinX, ((bool)(resources.GetObject("_lblMinX.ShowHelp"))));
      this._ttControls.SetToolTip(this._lblMinX, resources.GetString("_lblMinX.ToolTip"));
      // 
      // _grpProperties
      // 
      resources.ApplyResources(this._grpProperties, "_grpProperties");
      this._grpProperties.Controls.Add(this._textProperties);
      this._hlpProvider.SetHelpKeyword(this._grpProperties, resources.GetString("_grpProperties.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this._grpProperties, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpProperties.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this._grpProperties, resources.GetString("_grpProperties.HelpString"));
      this._grpProperties.Name = "_grpProperties";
      this._hlpProvider.SetShowHelp(this._grpProperties, ((bool)(resources.GetObject("_grpProperties.ShowHelp"))));
      this._grpProperties.TabStop = false;
      this._ttControls.SetToolTip(this._grpProperties, resources.GetString("_grpProperties.ToolTip"));
      // 
      // _textProperties
      // 
      resources.ApplyResources(this._textProperties, "_textProperties");
      this._hlpProvider.SetHelpKeyword(this._textProperties, resources.GetString("_textProperties.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this._textProperties, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textProperties.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this._textProperties, resources.GetString("_textProperties.HelpString"));
      this._textProperties.Name = "_textProperties";
      this._textProperties.ReadOnly = true;
      this._hlpProvider.SetShowHelp(this._textProperties, ((bool)(resources.GetObject("_textProperties.ShowHelp"))));
      this._ttControls.SetToolTip(this._textProperties, resources.GetString("_textProperties.ToolTip"));
      // 
      // ObjectPropertiesForm
      // 
      resources.ApplyResources(this, "$this");
      this.Description = global::MelnoNo.DesktopViewer.Properties.Resources.strObjectPropertiesDescription;
      this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
      this._hlpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
      this.Name = "ObjectPropertiesForm";
      this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
      this._ttControls.SetToolTip(this, resources.GetString("$this.ToolTip"));
      this._pnlContent.ResumeLayout(false);
      this._grpLinks.ResumeLayout(false);
      this._grpDimensions.ResumeLayout(false);
      this._grpDimensions.PerformLayout();
      this._grpProperties.ResumeLayout(false);
      this._grpProperties.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    private System.Windows.Forms.GroupBox _grpLinks;
    private System.Windows.Forms.Button _btnOpenLink;
    private System.Windows.Forms.ComboBox _comboLinks;
    private System.Windows.Forms.GroupBox _grpProperties;
    private System.Windows.Forms.TextBox _textProperties;
    private System.Windows.Forms.GroupBox _grpDimensions;
    private System.Windows.Forms.TextBox _textHeight;
    private System.Windows.Forms.Label _lblHeight;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.TextBox _textDepth;
    private System.Windows.Forms.Label _lblDepth;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.TextBox _textWidth;
    private System.Windows.Forms.Label _lblWidth;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.TextBox _textMaxZ;
    private System.Windows.Forms.Label _lblMaxZ;
    private System.Windows.Forms.TextBox _textMinZ;
    private System.Windows.Forms.Label _lblMinZ;
    private System.Windows.Forms.TextBox _textMaxY;
    private System.Windows.Forms.Label _lblMaxY;
    private System.Windows.Forms.TextBox _textMinY;
    private System.Windows.Forms.Label _lblMinY;
    private System.Windows.Forms.TextBox _textMaxX;
    private System.Windows.Forms.Label _lblMaxX;
    private System.Windows.Forms.TextBox _textMinX;
    private System.Windows.Forms.Label _lblMinX;
  }
}
