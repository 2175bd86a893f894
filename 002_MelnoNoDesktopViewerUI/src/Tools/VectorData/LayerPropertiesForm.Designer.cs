namespace MelnoNo.DesktopViewer.UI.Tools.VectorData
{
    partial class LayerPropertiesForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LayerPropertiesForm));
            this._textCaption = new System.Windows.Forms.TextBox();
            this._checkLabelsVisible = new System.Windows.Forms.CheckBox();
            this._trackScale = new System.Windows.Forms.TrackBar();
            this._tloStyle = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this._pbSymbol = new System.Windows.Forms.PictureBox();
            this._radioPointSymbol = new System.Windows.Forms.RadioButton();
            this._radioPointSphere = new System.Windows.Forms.RadioButton();
            this._radioPointCircle = new System.Windows.Forms.RadioButton();
            this.label6 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this._radioLineSegmentedLine = new System.Windows.Forms.RadioButton();
            this._radioLineSimpleLine = new System.Windows.Forms.RadioButton();
            this._radioLineSegmentedPlane = new System.Windows.Forms.RadioButton();
            this._radioLineSimplePlane = new System.Windows.Forms.RadioButton();
            this._radioLineSegmentedQuad = new System.Windows.Forms.RadioButton();
            this._radioLineSimpleQuad = new System.Windows.Forms.RadioButton();
            this.label7 = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this._radioPolygonBordered = new System.Windows.Forms.RadioButton();
            this._radioPolygonSimple = new System.Windows.Forms.RadioButton();
            this.label8 = new System.Windows.Forms.Label();
            this._checkMeasureVisible = new System.Windows.Forms.CheckBox();
            this._checkGeometryVisible = new System.Windows.Forms.CheckBox();
            this._checkTooltipVisible = new System.Windows.Forms.CheckBox();
            this._grpStyle = new System.Windows.Forms.GroupBox();
            this._grpVisibility = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this._grpScale = new System.Windows.Forms.GroupBox();
            this._grpHeight = new System.Windows.Forms.GroupBox();
            this._checkLayerOffset = new Shared.UI.Controls.CheckGroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this._udLayerOffset = new System.Windows.Forms.NumericUpDown();
            this._checkRelHeight = new Shared.UI.Controls.CheckGroupBox();
            this._comboRelHeight = new System.Windows.Forms.ComboBox();
            this._radioRelHeightSubtract = new System.Windows.Forms.RadioButton();
            this._radioRelHeightAdd = new System.Windows.Forms.RadioButton();
            this._checkAbsHeight = new Shared.UI.Controls.CheckGroupBox();
            this._radioAbsHeightTerrain = new System.Windows.Forms.RadioButton();
            this._radioAbsHeightOriginal = new System.Windows.Forms.RadioButton();
            this._ctrlTabs = new System.Windows.Forms.TabControl();
            this._tabDisplay = new System.Windows.Forms.TabPage();
            this._grpSelection = new System.Windows.Forms.GroupBox();
            this._checkSelectable = new System.Windows.Forms.CheckBox();
            this._grpColor = new System.Windows.Forms.GroupBox();
            this._btnColor = new System.Windows.Forms.Button();
            this._tabDataSource = new System.Windows.Forms.TabPage();
            this._grpAttributes = new System.Windows.Forms.GroupBox();
            this._textSymbolAttribute = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this._textActionAttribute = new System.Windows.Forms.TextBox();
            this._textColorAttribute = new System.Windows.Forms.TextBox();
            this._textScaleAttribute = new System.Windows.Forms.TextBox();
            this._textIdAttribute = new System.Windows.Forms.TextBox();
            this._textLabelAttribute = new System.Windows.Forms.TextBox();
            this._textHeightAttribute = new System.Windows.Forms.TextBox();
            this._lblScale = new System.Windows.Forms.Label();
            this._lblLabel = new System.Windows.Forms.Label();
            this._lblId = new System.Windows.Forms.Label();
            this._lblColor = new System.Windows.Forms.Label();
            this._lblHeight = new System.Windows.Forms.Label();
            this._lblAction = new System.Windows.Forms.Label();
            this._grpSource = new System.Windows.Forms.GroupBox();
            this._textUri = new System.Windows.Forms.TextBox();
            this._textType = new System.Windows.Forms.TextBox();
            this._lblUri = new System.Windows.Forms.Label();
            this._lblType = new System.Windows.Forms.Label();
            this._ttControls = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this._trackScale)).BeginInit();
            this._tloStyle.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pbSymbol)).BeginInit();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this._grpStyle.SuspendLayout();
            this._grpVisibility.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this._grpScale.SuspendLayout();
            this._grpHeight.SuspendLayout();
            this._checkLayerOffset.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._udLayerOffset)).BeginInit();
            this._checkRelHeight.SuspendLayout();
            this._checkAbsHeight.SuspendLayout();
            this._ctrlTabs.SuspendLayout();
            this._tabDisplay.SuspendLayout();
            this._grpSelection.SuspendLayout();
            this._grpColor.SuspendLayout();
            this._tabDataSource.SuspendLayout();
            this._grpAttributes.SuspendLayout();
            this._grpSource.SuspendLayout();
            this.SuspendLayout();
            // 
            // _lblDescription
            // 
            resources.ApplyResources(this._lblDescription, "_lblDescription");
            this._lblDescription.Appearance.DisabledImage = ((System.Drawing.Image)(resources.GetObject("_lblDescription.Appearance.DisabledImage")));
            this._lblDescription.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("_lblDescription.Appearance.Font")));
            this._lblDescription.Appearance.FontSizeDelta = ((int)(resources.GetObject("_lblDescription.Appearance.FontSizeDelta")));
            this._lblDescription.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("_lblDescription.Appearance.FontStyleDelta")));
            this._lblDescription.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("_lblDescription.Appearance.GradientMode")));
            this._lblDescription.Appearance.HoverImage = ((System.Drawing.Image)(resources.GetObject("_lblDescription.Appearance.HoverImage")));
            this._lblDescription.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("_lblDescription.Appearance.Image")));
            this._lblDescription.Appearance.PressedImage = ((System.Drawing.Image)(resources.GetObject("_lblDescription.Appearance.PressedImage")));
            this._hlpProvider.SetHelpKeyword(this._lblDescription, resources.GetString("_lblDescription.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblDescription, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblDescription.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblDescription, resources.GetString("_lblDescription.HelpString"));
            this._hlpProvider.SetShowHelp(this._lblDescription, ((bool)(resources.GetObject("_lblDescription.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblDescription, resources.GetString("_lblDescription.ToolTip1"));
            // 
            // _lblTitle
            // 
            resources.ApplyResources(this._lblTitle, "_lblTitle");
            this._lblTitle.Appearance.DisabledImage = ((System.Drawing.Image)(resources.GetObject("_lblTitle.Appearance.DisabledImage")));
            this._lblTitle.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("_lblTitle.Appearance.Font")));
            this._lblTitle.Appearance.FontSizeDelta = ((int)(resources.GetObject("_lblTitle.Appearance.FontSizeDelta")));
            this._lblTitle.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("_lblTitle.Appearance.FontStyleDelta")));
            this._lblTitle.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("_lblTitle.Appearance.GradientMode")));
            this._lblTitle.Appearance.HoverImage = ((System.Drawing.Image)(resources.GetObject("_lblTitle.Appearance.HoverImage")));
            this._lblTitle.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("_lblTitle.Appearance.Image")));
            this._lblTitle.Appearance.PressedImage = ((System.Drawing.Image)(resources.GetObject("_lblTitle.Appearance.PressedImage")));
            this._hlpProvider.SetHelpKeyword(this._lblTitle, resources.GetString("_lblTitle.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblTitle, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblTitle.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblTitle, resources.GetString("_lblTitle.HelpString"));
            this._hlpProvider.SetShowHelp(this._lblTitle, ((bool)(resources.GetObject("_lblTitle.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblTitle, resources.GetString("_lblTitle.ToolTip1"));
            // 
            // _hlpProvider
            // 
            resources.ApplyResources(this._hlpProvider, "_hlpProvider");
            // 
            // _textCaption
            // 
            resources.ApplyResources(this._textCaption, "_textCaption");
            this._hlpProvider.SetHelpKeyword(this._textCaption, resources.GetString("_textCaption.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._textCaption, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textCaption.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._textCaption, resources.GetString("_textCaption.HelpString"));
            this._textCaption.Name = "_textCaption";
            this._textCaption.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textCaption, ((bool)(resources.GetObject("_textCaption.ShowHelp"))));
            this._ttControls.SetToolTip(this._textCaption, resources.GetString("_textCaption.ToolTip"));
            // 
            // _checkLabelsVisible
            // 
            resources.ApplyResources(this._checkLabelsVisible, "_checkLabelsVisible");
            this._hlpProvider.SetHelpKeyword(this._checkLabelsVisible, resources.GetString("_checkLabelsVisible.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._checkLabelsVisible, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_checkLabelsVisible.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._checkLabelsVisible, resources.GetString("_checkLabelsVisible.HelpString"));
            this._checkLabelsVisible.Name = "_checkLabelsVisible";
            this._hlpProvider.SetShowHelp(this._checkLabelsVisible, ((bool)(resources.GetObject("_checkLabelsVisible.ShowHelp"))));
            this._ttControls.SetToolTip(this._checkLabelsVisible, resources.GetString("_checkLabelsVisible.ToolTip"));
            this._checkLabelsVisible.UseVisualStyleBackColor = true;
            this._checkLabelsVisible.Click += new System.EventHandler(this.OnLabelsVisibleCheckClick);
            // 
            // _trackScale
            // 
            resources.ApplyResources(this._trackScale, "_trackScale");
            this._hlpProvider.SetHelpKeyword(this._trackScale, resources.GetString("_trackScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._trackScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_trackScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._trackScale, resources.GetString("_trackScale.HelpString"));
            this._trackScale.LargeChange = 10;
            this._trackScale.Maximum = 200;
            this._trackScale.Name = "_trackScale";
            this._hlpProvider.SetShowHelp(this._trackScale, ((bool)(resources.GetObject("_trackScale.ShowHelp"))));
            this._trackScale.TickFrequency = 10;
            this._trackScale.TickStyle = System.Windows.Forms.TickStyle.Both;
            this._ttControls.SetToolTip(this._trackScale, resources.GetString("_trackScale.ToolTip"));
            this._trackScale.Scroll += new System.EventHandler(this.OnScaleTrackScroll);
            // 
            // _tloStyle
            // 
            resources.ApplyResources(this._tloStyle, "_tloStyle");
            this._tloStyle.Controls.Add(this.panel1, 0, 0);
            this._tloStyle.Controls.Add(this.panel2, 1, 0);
            this._tloStyle.Controls.Add(this.panel3, 2, 0);
            this._hlpProvider.SetHelpKeyword(this._tloStyle, resources.GetString("_tloStyle.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tloStyle, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tloStyle.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tloStyle, resources.GetString("_tloStyle.HelpString"));
            this._tloStyle.Name = "_tloStyle";
            this._hlpProvider.SetShowHelp(this._tloStyle, ((bool)(resources.GetObject("_tloStyle.ShowHelp"))));
            this._ttControls.SetToolTip(this._tloStyle, resources.GetString("_tloStyle.ToolTip"));
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this._pbSymbol);
            this.panel1.Controls.Add(this._radioPointSymbol);
            this.panel1.Controls.Add(this._radioPointSphere);
            this.panel1.Controls.Add(this._radioPointCircle);
            this.panel1.Controls.Add(this.label6);
            this._hlpProvider.SetHelpKeyword(this.panel1, resources.GetString("panel1.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.panel1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("panel1.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.panel1, resources.GetString("panel1.HelpString"));
            this.panel1.Name = "panel1";
            this._hlpProvider.SetShowHelp(this.panel1, ((bool)(resources.GetObject("panel1.ShowHelp"))));
            this._ttControls.SetToolTip(this.panel1, resources.GetString("panel1.ToolTip"));
            // 
            // _pbSymbol
            // 
            resources.ApplyResources(this._pbSymbol, "_pbSymbol");
            this._pbSymbol.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._pbSymbol.Cursor = System.Windows.Forms.Cursors.Hand;
            this._hlpProvider.SetHelpKeyword(this._pbSymbol, resources.GetString("_pbSymbol.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._pbSymbol, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pbSymbol.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._pbSymbol, resources.GetString("_pbSymbol.HelpString"));
            this._pbSymbol.Name = "_pbSymbol";
            this._hlpProvider.SetShowHelp(this._pbSymbol, ((bool)(resources.GetObject("_pbSymbol.ShowHelp"))));
            this._pbSymbol.TabStop = false;
            this._ttControls.SetToolTip(this._pbSymbol, resources.GetString("_pbSymbol.ToolTip"));
            this._pbSymbol.Click += new System.EventHandler(this.OnSymbolImageClick);
            // 
            // _radioPointSymbol
            // 
            resources.ApplyResources(this._radioPointSymbol, "_radioPointSymbol");
            this._hlpProvider.SetHelpKeyword(this._radioPointSymbol, resources.GetString("_radioPointSymbol.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._radioPointSymbol, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_radioPointSymbol.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._radioPointSymbol, resources.GetString("_radioPointSymbol.HelpString"));
            this._radioPointSymbol.Name = "_radioPointSymbol";
            this._hlpProvider.SetShowHelp(this._radioPointSymbol, ((bool)(resources.GetObject("_radioPointSymbol.ShowHelp"))));
            this._radioPointSymbol.TabStop = true;
            this._ttControls.SetToolTip(this._radioPointSymbol, resources.GetString("_radioPointSymbol.ToolTip"));
            this._radioPointSymbol.UseVisualStyleBackColor = true;
            this._radioPointSymbol.Click += new System.EventHandler(this.OnStyleRadioClick);
            // 
            // _radioPointSphere
            // 
            resources.ApplyResources(this._radioPointSphere, "_radioPointSphere");
            this._hlpProvider.SetHelpKeyword(this._radioPointSphere, resources.GetString("_radioPointSphere.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._radioPointSphere, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_radioPointSphere.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._radioPointSphere, resources.GetString("_radioPointSphere.HelpString"));
            this._radioPointSphere.Name = "_radioPointSphere";
            this._hlpProvider.SetShowHelp(this._radioPointSphere, ((bool)(resources.GetObject("_radioPointSphere.ShowHelp"))));
            this._radioPointSphere.TabStop = true;
            this._ttControls.SetToolTip(this._radioPointSphere, resources.GetString("_radioPointSphere.ToolTip"));
            this._radioPointSphere.UseVisualStyleBackColor = true;
            this._radioPointSphere.Click += new System.EventHandler(this.OnStyleRadioClick);
            // 
            // _radioPointCircle
            // 
            resources.ApplyResources(this._radioPointCircle, "_radioPointCircle");
            this._hlpProvider.SetHelpKeyword(this._radioPointCircle, resources.GetString("_radioPointCircle.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._radioPointCircle, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_radioPointCircle.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._radioPointCircle, resources.GetString("_radioPointCircle.HelpString"));
            this._radioPointCircle.Name = "_radioPointCircle";
            this._hlpProvider.SetShowHelp(this._radioPointCircle, ((bool)(resources.GetObject("_radioPointCircle.ShowHelp"))));
            this._radioPointCircle.TabStop = true;
            this._ttControls.SetToolTip(this._radioPointCircle, resources.GetString("_radioPointCircle.ToolTip"));
            this._radioPointCircle.UseVisualStyleBackColor = true;
            this._radioPointCircle.Click += new System.EventHandler(this.OnStyleRadioClick);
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
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Controls.Add(this._radioLineSegmentedLine);
            this.panel2.Controls.Add(this._radioLineSimpleLine);
            this.panel2.Controls.Add(this._radioLineSegmentedPlane);
            this.panel2.Controls.Add(this._radioLineSimplePlane);
            this.panel2.Controls.Add(this._radioLineSegmentedQuad);
            this.panel2.Controls.Add(this._radioLineSimpleQuad);
            this.panel2.Controls.Add(this.label7);
            this._hlpProvider.SetHelpKeyword(this.panel2, resources.GetString("panel2.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.panel2, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("panel2.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.panel2, resources.GetString("panel2.HelpString"));
            this.panel2.Name = "panel2";
            this._hlpProvider.SetShowHelp(this.panel2, ((bool)(resources.GetObject("panel2.ShowHelp"))));
            this._ttControls.SetToolTip(this.panel2, resources.GetString("panel2.ToolTip"));
            // 
            // _radioLineSegmentedLine
            // 
            resources.ApplyResources(this._radioLineSegmentedLine, "_radioLineSegmentedLine");
            this._hlpProvider.SetHelpKeyword(this._radioLineSegmentedLine, resources.GetString("_radioLineSegmentedLine.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._radioLineSegmentedLine, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_radioLineSegmentedLine.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._radioLineSegmentedLine, resources.GetString("_radioLineSegmentedLine.HelpString"));
            this._radioLineSegmentedLine.Name = "_radioLineSegmentedLine";
            this._hlpProvider.SetShowHelp(this._radioLineSegmentedLine, ((bool)(resources.GetObject("_radioLineSegmentedLine.ShowHelp"))));
            this._radioLineSegmentedLine.TabStop = true;
            this._ttControls.SetToolTip(this._radioLineSegmentedLine, resources.GetString("_radioLineSegmentedLine.ToolTip"));
            this._radioLineSegmentedLine.UseVisualStyleBackColor = true;
            this._radioLineSegmentedLine.Click += new System.EventHandler(this.OnStyleRadioClick);
            // 
            // _radioLineSimpleLine
            // 
            resources.ApplyResources(this._radioLineSimpleLine, "_radioLineSimpleLine");
            this._hlpProvider.SetHelpKeyword(this._radioLineSimpleLine, resources.GetString("_radioLineSimpleLine.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._radioLineSimpleLine, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_radioLineSimpleLine.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._radioLineSimpleLine, resources.GetString("_radioLineSimpleLine.HelpString"));
            this._radioLineSimpleLine.Name = "_radioLineSimpleLine";
            this._hlpProvider.SetShowHelp(this._radioLineSimpleLine, ((bool)(resources.GetObject("_radioLineSimpleLine.ShowHelp"))));
            this._radioLineSimpleLine.TabStop = true;
            this._ttControls.SetToolTip(this._radioLineSimpleLine, resources.GetString("_radioLineSimpleLine.ToolTip"));
            this._radioLineSimpleLine.UseVisualStyleBackColor = true;
            this._radioLineSimpleLine.Click += new System.EventHandler(this.OnStyleRadioClick);
            // 
            // _radioLineSegmentedPlane
            // 
            resources.ApplyResources(this._radioLineSegmentedPlane, "_radioLineSegmentedPlane");
            this._hlpProvider.SetHelpKeyword(this._radioLineSegmentedPlane, resources.GetString("_radioLineSegmentedPlane.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._radioLineSegmentedPlane, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_radioLineSegmentedPlane.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._radioLineSegmentedPlane, resources.GetString("_radioLineSegmentedPlane.HelpString"));
            this._radioLineSegmentedPlane.Name = "_radioLineSegmentedPlane";
            this._hlpProvider.SetShowHelp(this._radioLineSegmentedPlane, ((bool)(resources.GetObject("_radioLineSegmentedPlane.ShowHelp"))));
            this._radioLineSegmentedPlane.TabStop = true;
            this._ttControls.SetToolTip(this._radioLineSegmentedPlane, resources.GetString("_radioLineSegmentedPlane.ToolTip"));
            this._radioLineSegmentedPlane.UseVisualStyleBackColor = true;
            this._radioLineSegmentedPlane.Click += new System.EventHandler(this.OnStyleRadioClick);
            // 
            // _radioLineSimplePlane
            // 
            resources.ApplyResources(this._radioLineSimplePlane, "_radioLineSimplePlane");
            this._hlpProvider.SetHelpKeyword(this._radioLineSimplePlane, resources.GetString("_radioLineSimplePlane.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._radioLineSimplePlane, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_radioLineSimplePlane.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._radioLineSimplePlane, resources.GetString("_radioLineSimplePlane.HelpString"));
            this._radioLineSimplePlane.Name = "_radioLineSimplePlane";
            this._hlpProvider.SetShowHelp(this._radioLineSimplePlane, ((bool)(resources.GetObject("_radioLineSimplePlane.ShowHelp"))));
            this._radioLineSimplePlane.TabStop = true;
            this._ttControls.SetToolTip(this._radioLineSimplePlane, resources.GetString("_radioLineSimplePlane.ToolTip"));
            this._radioLineSimplePlane.UseVisualStyleBackColor = true;
            this._radioLineSimplePlane.Click += new System.EventHandler(this.OnStyleRadioClick);
            // 
            // _radioLineSegmentedQuad
            // 
            resources.ApplyResources(this._radioLineSegmentedQuad, "_radioLineSegmentedQuad");
            this._hlpProvider.SetHelpKeyword(this._radioLineSegmentedQuad, resources.GetString("_radioLineSegmentedQuad.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._radioLineSegmentedQuad, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_radioLineSegmentedQuad.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._radioLineSegmentedQuad, resources.GetString("_radioLineSegmentedQuad.HelpString"));
            this._radioLineSegmentedQuad.Name = "_radioLineSegmentedQuad";
            this._hlpProvider.SetShowHelp(this._radioLineSegmentedQuad, ((bool)(resources.GetObject("_radioLineSegmentedQuad.ShowHelp"))));
            this._radioLineSegmentedQuad.TabStop = true;
            this._ttControls.SetToolTip(this._radioLineSegmentedQuad, resources.GetString("_radioLineSegmentedQuad.ToolTip"));
            this._radioLineSegmentedQuad.UseVisualStyleBackColor = true;
            this._radioLineSegmentedQuad.Click += new System.EventHandler(this.OnStyleRadioClick);
            // 
            // _radioLineSimpleQuad
            // 
            resources.ApplyResources(this._radioLineSimpleQuad, "_radioLineSimpleQuad");
            this._hlpProvider.SetHelpKeyword(this._radioLineSimpleQuad, resources.GetString("_radioLineSimpleQuad.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._radioLineSimpleQuad, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_radioLineSimpleQuad.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._radioLineSimpleQuad, resources.GetString("_radioLineSimpleQuad.HelpString"));
            this._radioLineSimpleQuad.Name = "_radioLineSimpleQuad";
            this._hlpProvider.SetShowHelp(this._radioLineSimpleQuad, ((bool)(resources.GetObject("_radioLineSimpleQuad.ShowHelp"))));
            this._radioLineSimpleQuad.TabStop = true;
            this._ttControls.SetToolTip(this._radioLineSimpleQuad, resources.GetString("_radioLineSimpleQuad.ToolTip"));
            this._radioLineSimpleQuad.UseVisualStyleBackColor = true;
            this._radioLineSimpleQuad.Click += new System.EventHandler(this.OnStyleRadioClick);
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this._hlpProvider.SetHelpKeyword(this.label7, resources.GetString("label7.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.label7, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label7.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.label7, resources.GetString("label7.HelpString"));
            this.label7.Name = "label7";
            this._hlpProvider.SetShowHelp(this.label7, ((bool)(resources.GetObject("label7.ShowHelp"))));
            this._ttControls.SetToolTip(this.label7, resources.GetString("label7.ToolTip"));
            // 
            // panel3
            // 
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Controls.Add(this._radioPolygonBordered);
            this.panel3.Controls.Add(this._radioPolygonSimple);
            this.panel3.Controls.Add(this.label8);
            this._hlpProvider.SetHelpKeyword(this.panel3, resources.GetString("panel3.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.panel3, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("panel3.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.panel3, resources.GetString("panel3.HelpString"));
            this.panel3.Name = "panel3";
            this._hlpProvider.SetShowHelp(this.panel3, ((bool)(resources.GetObject("panel3.ShowHelp"))));
            this._ttControls.SetToolTip(this.panel3, resources.GetString("panel3.ToolTip"));
            // 
            // _radioPolygonBordered
            // 
            resources.ApplyResources(this._radioPolygonBordered, "_radioPolygonBordered");
            this._hlpProvider.SetHelpKeyword(this._radioPolygonBordered, resources.GetString("_radioPolygonBordered.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._radioPolygonBordered, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_radioPolygonBordered.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._radioPolygonBordered, resources.GetString("_radioPolygonBordered.HelpString"));
            this._radioPolygonBordered.Name = "_radioPolygonBordered";
            this._hlpProvider.SetShowHelp(this._radioPolygonBordered, ((bool)(resources.GetObject("_radioPolygonBordered.ShowHelp"))));
            this._radioPolygonBordered.TabStop = true;
            this._ttControls.SetToolTip(this._radioPolygonBordered, resources.GetString("_radioPolygonBordered.ToolTip"));
            this._radioPolygonBordered.UseVisualStyleBackColor = true;
            this._radioPolygonBordered.Click += new System.EventHandler(this.OnStyleRadioClick);
            // 
            // _radioPolygonSimple
            // 
            resources.ApplyResources(this._radioPolygonSimple, "_radioPolygonSimple");
            this._hlpProvider.SetHelpKeyword(this._radioPolygonSimple, resources.GetString("_radioPolygonSimple.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._radioPolygonSimple, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_radioPolygonSimple.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._radioPolygonSimple, resources.GetString("_radioPolygonSimple.HelpString"));
            this._radioPolygonSimple.Name = "_radioPolygonSimple";
            this._hlpProvider.SetShowHelp(this._radioPolygonSimple, ((bool)(resources.GetObject("_radioPolygonSimple.ShowHelp"))));
            this._radioPolygonSimple.TabStop = true;
            this._ttControls.SetToolTip(this._radioPolygonSimple, resources.GetString("_radioPolygonSimple.ToolTip"));
            this._radioPolygonSimple.UseVisualStyleBackColor = true;
            this._radioPolygonSimple.Click += new System.EventHandler(this.OnStyleRadioClick);
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this._hlpProvider.SetHelpKeyword(this.label8, resources.GetString("label8.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.label8, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label8.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.label8, resources.GetString("label8.HelpString"));
            this.label8.Name = "label8";
            this._hlpProvider.SetShowHelp(this.label8, ((bool)(resources.GetObject("label8.ShowHelp"))));
            this._ttControls.SetToolTip(this.label8, resources.GetString("label8.ToolTip"));
            // 
            // _checkMeasureVisible
            // 
            resources.ApplyResources(this._checkMeasureVisible, "_checkMeasureVisible");
            this._hlpProvider.SetHelpKeyword(this._checkMeasureVisible, resources.GetString("_checkMeasureVisible.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._checkMeasureVisible, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_checkMeasureVisible.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._checkMeasureVisible, resources.GetString("_checkMeasureVisible.HelpString"));
            this._checkMeasureVisible.Name = "_checkMeasureVisible";
            this._hlpProvider.SetShowHelp(this._checkMeasureVisible, ((bool)(resources.GetObject("_checkMeasureVisible.ShowHelp"))));
            this._ttControls.SetToolTip(this._checkMeasureVisible, resources.GetString("_checkMeasureVisible.ToolTip"));
            this._checkMeasureVisible.UseVisualStyleBackColor = true;
            this._checkMeasureVisible.Click += new System.EventHandler(this.OnMeasureVisibleCheckClick);
            // 
            // _checkGeometryVisible
            // 
            resources.ApplyResources(this._checkGeometryVisible, "_checkGeometryVisible");
            this._hlpProvider.SetHelpKeyword(this._checkGeometryVisible, resources.GetString("_checkGeometryVisible.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._checkGeometryVisible, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_checkGeometryVisible.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._checkGeometryVisible, resources.GetString("_checkGeometryVisible.HelpString"));
            this._checkGeometryVisible.Name = "_checkGeometryVisible";
            this._hlpProvider.SetShowHelp(this._checkGeometryVisible, ((bool)(resources.GetObject("_checkGeometryVisible.ShowHelp"))));
            this._ttControls.SetToolTip(this._checkGeometryVisible, resources.GetString("_checkGeometryVisible.ToolTip"));
            this._checkGeometryVisible.UseVisualStyleBackColor = true;
            this._checkGeometryVisible.Click += new System.EventHandler(this.OnGeometryVisibleCheck);
            // 
            // _checkTooltipVisible
            // 
            resources.ApplyResources(this._checkTooltipVisible, "_checkTooltipVisible");
            this._hlpProvider.SetHelpKeyword(this._checkTooltipVisible, resources.GetString("_checkTooltipVisible.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._checkTooltipVisible, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_checkTooltipVisible.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._checkTooltipVisible, resources.GetString("_checkTooltipVisible.HelpString"));
            this._checkTooltipVisible.Name = "_checkTooltipVisible";
            this._hlpProvider.SetShowHelp(this._checkTooltipVisible, ((bool)(resources.GetObject("_checkTooltipVisible.ShowHelp"))));
            this._ttControls.SetToolTip(this._checkTooltipVisible, resources.GetString("_checkTooltipVisible.ToolTip"));
            this._checkTooltipVisible.UseVisualStyleBackColor = true;
            this._checkTooltipVisible.Click += new System.EventHandler(this.OnTooltipVisibleCheckClick);
            // 
            // _grpStyle
            // 
            resources.ApplyResources(this._grpStyle, "_grpStyle");
            this._grpStyle.Controls.Add(this._tloStyle);
            this._hlpProvider.SetHelpKeyword(this._grpStyle, resources.GetString("_grpStyle.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._grpStyle, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpStyle.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._grpStyle, resources.GetString("_grpStyle.HelpString"));
            this._grpStyle.Name = "_grpStyle";
            this._hlpProvider.SetShowHelp(this._grpStyle, ((bool)(resources.GetObject("_grpStyle.ShowHelp"))));
            this._grpStyle.TabStop = false;
            this._ttControls.SetToolTip(this._grpStyle, resources.GetString("_grpStyle.ToolTip"));
            // 
            // _grpVisibility
            // 
            resources.ApplyResources(this._grpVisibility, "_grpVisibility");
            this._grpVisibility.Controls.Add(this.tableLayoutPanel1);
            this._hlpProvider.SetHelpKeyword(this._grpVisibility, resources.GetString("_grpVisibility.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._grpVisibility, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpVisibility.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._grpVisibility, resources.GetString("_grpVisibility.HelpString"));
            this._grpVisibility.Name = "_grpVisibility";
            this._hlpProvider.SetShowHelp(this._grpVisibility, ((bool)(resources.GetObject("_grpVisibility.ShowHelp"))));
            this._grpVisibility.TabStop = false;
            this._ttControls.SetToolTip(this._grpVisibility, resources.GetString("_grpVisibility.ToolTip"));
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this._checkLabelsVisible, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this._checkTooltipVisible, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this._checkGeometryVisible, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this._checkMeasureVisible, 2, 0);
            this._hlpProvider.SetHelpKeyword(this.tableLayoutPanel1, resources.GetString("tableLayoutPanel1.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.tableLayoutPanel1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("tableLayoutPanel1.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.tableLayoutPanel1, resources.GetString("tableLayoutPanel1.HelpString"));
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this._hlpProvider.SetShowHelp(this.tableLayoutPanel1, ((bool)(resources.GetObject("tableLayoutPanel1.ShowHelp"))));
            this._ttControls.SetToolTip(this.tableLayoutPanel1, resources.GetString("tableLayoutPanel1.ToolTip"));
            // 
            // _grpScale
            // 
            resources.ApplyResources(this._grpScale, "_grpScale");
            this._grpScale.Controls.Add(this._trackScale);
            this._hlpProvider.SetHelpKeyword(this._grpScale, resources.GetString("_grpScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._grpScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._grpScale, resources.GetString("_grpScale.HelpString"));
            this._grpScale.Name = "_grpScale";
            this._hlpProvider.SetShowHelp(this._grpScale, ((bool)(resources.GetObject("_grpScale.ShowHelp"))));
            this._grpScale.TabStop = false;
            this._ttControls.SetToolTip(this._grpScale, resources.GetString("_grpScale.ToolTip"));
            // 
            // _grpHeight
            // 
            resources.ApplyResources(this._grpHeight, "_grpHeight");
            this._grpHeight.Controls.Add(this._checkLayerOffset);
            this._grpHeight.Controls.Add(this._checkRelHeight);
            this._grpHeight.Controls.Add(this._checkAbsHeight);
            this._hlpProvider.SetHelpKeyword(this._grpHeight, resources.GetString("_grpHeight.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._grpHeight, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpHeight.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._grpHeight, resources.GetString("_grpHeight.HelpString"));
            this._grpHeight.Name = "_grpHeight";
            this._hlpProvider.SetShowHelp(this._grpHeight, ((bool)(resources.GetObject("_grpHeight.ShowHelp"))));
            this._grpHeight.TabStop = false;
            this._ttControls.SetToolTip(this._grpHeight, resources.GetString("_grpHeight.ToolTip"));
            // 
            // _checkLayerOffset
            // 
            resources.ApplyResources(this._checkLayerOffset, "_checkLayerOffset");
            this._checkLayerOffset.Controls.Add(this.label3);
            this._checkLayerOffset.Controls.Add(this._udLayerOffset);
            this._hlpProvider.SetHelpKeyword(this._checkLayerOffset, resources.GetString("_checkLayerOffset.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._checkLayerOffset, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_checkLayerOffset.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._checkLayerOffset, resources.GetString("_checkLayerOffset.HelpString"));
            this._checkLayerOffset.Name = "_checkLayerOffset";
            this._hlpProvider.SetShowHelp(this._checkLayerOffset, ((bool)(resources.GetObject("_checkLayerOffset.ShowHelp"))));
            this._checkLayerOffset.TabStop = false;
            this._ttControls.SetToolTip(this._checkLayerOffset, resources.GetString("_checkLayerOffset.ToolTip"));
            this._checkLayerOffset.CheckedChanged += new System.EventHandler(this.OnLayerOffsetChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this._hlpProvider.SetHelpKeyword(this.label3, resources.GetString("label3.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.label3, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label3.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.label3, resources.GetString("label3.HelpString"));
            this.label3.Name = "label3";
            this._hlpProvider.SetShowHelp(this.label3, ((bool)(resources.GetObject("label3.ShowHelp"))));
            this._ttControls.SetToolTip(this.label3, resources.GetString("label3.ToolTip"));
            // 
            // _udLayerOffset
            // 
            resources.ApplyResources(this._udLayerOffset, "_udLayerOffset");
            this._udLayerOffset.DecimalPlaces = 2;
            this._hlpProvider.SetHelpKeyword(this._udLayerOffset, resources.GetString("_udLayerOffset.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._udLayerOffset, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_udLayerOffset.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._udLayerOffset, resources.GetString("_udLayerOffset.HelpString"));
            this._udLayerOffset.Increment = new decimal(new int[] {
            1, 0, 0, 131072});
            this._udLayerOffset.Maximum = new decimal(new int[] {
            1410065407, 2, 0, 0});
            this._udLayerOffset.Minimum = new decimal(new int[] {
            999999999, 0, 0, -2147483648});
            this._udLayerOffset.Name = "_udLayerOffset";
            this._hlpProvider.SetShowHelp(this._udLayerOffset, ((bool)(resources.GetObject("_udLayerOffset.ShowHelp"))));
            this._ttControls.SetToolTip(this._udLayerOffset, resources.GetString("_udLayerOffset.ToolTip"));
            this._udLayerOffset.ValueChanged += new System.EventHandler(this.OnLayerOffsetChanged);
            // 
            // _checkRelHeight
            // 
            resources.ApplyResources(this._checkRelHeight, "_checkRelHeight");
            this._checkRelHeight.Controls.Add(this._comboRelHeight);
            this._checkRelHeight.Controls.Add(this._radioRelHeightSubtract);
            this._checkRelHeight.Controls.Add(this._radioRelHeightAdd);
            this._hlpProvider.SetHelpKeyword(this._checkRelHeight, resources.GetString("_checkRelHeight.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._checkRelHeight, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_checkRelHeight.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._checkRelHeight, resources.GetString("_checkRelHeight.HelpString"));
            this._checkRelHeight.Name = "_checkRelHeight";
            this._hlpProvider.SetShowHelp(this._checkRelHeight, ((bool)(resources.GetObject("_checkRelHeight.ShowHelp"))));
            this._checkRelHeight.TabStop = false;
            this._ttControls.SetToolTip(this._checkRelHeight, resources.GetString("_checkRelHeight.ToolTip"));
            this._checkRelHeight.CheckedChanged += new System.EventHandler(this.OnRelHeightChanged);
            // 
            // _comboRelHeight
            // 
            resources.ApplyResources(this._comboRelHeight, "_comboRelHeight");
            this._comboRelHeight.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboRelHeight.FormattingEnabled = true;
            this._hlpProvider.SetHelpKeyword(this._comboRelHeight, resources.GetString("_comboRelHeight.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._comboRelHeight, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_comboRelHeight.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._comboRelHeight, resources.GetString("_comboRelHeight.HelpString"));
            this._comboRelHeight.Name = "_comboRelHeight";
            this._hlpProvider.SetShowHelp(this._comboRelHeight, ((bool)(resources.GetObject("_comboRelHeight.ShowHelp"))));
            this._ttControls.SetToolTip(this._comboRelHeight, resources.GetString("_comboRelHeight.ToolTip"));
            this._comboRelHeight.SelectedIndexChanged += new System.EventHandler(this.OnRelHeightChanged);
            // 
            // _radioRelHeightSubtract
            // 
            resources.ApplyResources(this._radioRelHeightSubtract, "_radioRelHeightSubtract");
            this._hlpProvider.SetHelpKeyword(this._radioRelHeightSubtract, resources.GetString("_radioRelHeightSubtract.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._radioRelHeightSubtract, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_radioRelHeightSubtract.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._radioRelHeightSubtract, resources.GetString("_radioRelHeightSubtract.HelpString"));
            this._radioRelHeightSubtract.Name = "_radioRelHeightSubtract";
            this._hlpProvider.SetShowHelp(this._radioRelHeightSubtract, ((bool)(resources.GetObject("_radioRelHeightSubtract.ShowHelp"))));
            this._ttControls.SetToolTip(this._radioRelHeightSubtract, resources.GetString("_radioRelHeightSubtract.ToolTip"));
            this._radioRelHeightSubtract.UseVisualStyleBackColor = true;
            // 
            // _radioRelHeightAdd
            // 
            resources.ApplyResources(this._radioRelHeightAdd, "_radioRelHeightAdd");
            this._radioRelHeightAdd.Checked = true;
            this._hlpProvider.SetHelpKeyword(this._radioRelHeightAdd, resources.GetString("_radioRelHeightAdd.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._radioRelHeightAdd, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_radioRelHeightAdd.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._radioRelHeightAdd, resources.GetString("_radioRelHeightAdd.HelpString"));
            this._radioRelHeightAdd.Name = "_radioRelHeightAdd";
            this._hlpProvider.SetShowHelp(this._radioRelHeightAdd, ((bool)(resources.GetObject("_radioRelHeightAdd.ShowHelp"))));
            this._radioRelHeightAdd.TabStop = true;
            this._ttControls.SetToolTip(this._radioRelHeightAdd, resources.GetString("_radioRelHeightAdd.ToolTip"));
            this._radioRelHeightAdd.UseVisualStyleBackColor = true;
            this._radioRelHeightAdd.CheckedChanged += new System.EventHandler(this.OnRelHeightChanged);
            // 
            // _checkAbsHeight
            // 
            resources.ApplyResources(this._checkAbsHeight, "_checkAbsHeight");
            this._checkAbsHeight.Controls.Add(this._radioAbsHeightTerrain);
            this._checkAbsHeight.Controls.Add(this._radioAbsHeightOriginal);
            this._hlpProvider.SetHelpKeyword(this._checkAbsHeight, resources.GetString("_checkAbsHeight.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._checkAbsHeight, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_checkAbsHeight.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._checkAbsHeight, resources.GetString("_checkAbsHeight.HelpString"));
            this._checkAbsHeight.Name = "_checkAbsHeight";
            this._hlpProvider.SetShowHelp(this._checkAbsHeight, ((bool)(resources.GetObject("_checkAbsHeight.ShowHelp"))));
            this._checkAbsHeight.TabStop = false;
            this._ttControls.SetToolTip(this._checkAbsHeight, resources.GetString("_checkAbsHeight.ToolTip"));
            this._checkAbsHeight.CheckedChanged += new System.EventHandler(this.OnAbsHeightChanged);
            // 
            // _radioAbsHeightTerrain
            // 
            resources.ApplyResources(this._radioAbsHeightTerrain, "_radioAbsHeightTerrain");
            this._hlpProvider.SetHelpKeyword(this._radioAbsHeightTerrain, resources.GetString("_radioAbsHeightTerrain.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._radioAbsHeightTerrain, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_radioAbsHeightTerrain.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._radioAbsHeightTerrain, resources.GetString("_radioAbsHeightTerrain.HelpString"));
            this._radioAbsHeightTerrain.Name = "_radioAbsHeightTerrain";
            this._hlpProvider.SetShowHelp(this._radioAbsHeightTerrain, ((bool)(resources.GetObject("_radioAbsHeightTerrain.ShowHelp"))));
            this._ttControls.SetToolTip(this._radioAbsHeightTerrain, resources.GetString("_radioAbsHeightTerrain.ToolTip"));
            this._radioAbsHeightTerrain.UseVisualStyleBackColor = true;
            // 
            // _radioAbsHeightOriginal
            // 
            resources.ApplyResources(this._radioAbsHeightOriginal, "_radioAbsHeightOriginal");
            this._radioAbsHeightOriginal.Checked = true;
            this._hlpProvider.SetHelpKeyword(this._radioAbsHeightOriginal, resources.GetString("_radioAbsHeightOriginal.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._radioAbsHeightOriginal, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_radioAbsHeightOriginal.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._radioAbsHeightOriginal, resources.GetString("_radioAbsHeightOriginal.HelpString"));
            this._radioAbsHeightOriginal.Name = "_radioAbsHeightOriginal";
            this._hlpProvider.SetShowHelp(this._radioAbsHeightOriginal, ((bool)(resources.GetObject("_radioAbsHeightOriginal.ShowHelp"))));
            this._radioAbsHeightOriginal.TabStop = true;
            this._ttControls.SetToolTip(this._radioAbsHeightOriginal, resources.GetString("_radioAbsHeightOriginal.ToolTip"));
            this._radioAbsHeightOriginal.UseVisualStyleBackColor = true;
            this._radioAbsHeightOriginal.CheckedChanged += new System.EventHandler(this.OnAbsHeightChanged);
            // 
            // _ctrlTabs
            // 
            resources.ApplyResources(this._ctrlTabs, "_ctrlTabs");
            this._ctrlTabs.Controls.Add(this._tabDisplay);
            this._ctrlTabs.Controls.Add(this._tabDataSource);
            this._hlpProvider.SetHelpKeyword(this._ctrlTabs, resources.GetString("_ctrlTabs.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._ctrlTabs, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_ctrlTabs.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._ctrlTabs, resources.GetString("_ctrlTabs.HelpString"));
            this._ctrlTabs.Name = "_ctrlTabs";
            this._ctrlTabs.SelectedIndex = 0;
            this._hlpProvider.SetShowHelp(this._ctrlTabs, ((bool)(resources.GetObject("_ctrlTabs.ShowHelp"))));
            this._ttControls.SetToolTip(this._ctrlTabs, resources.GetString("_ctrlTabs.ToolTip"));
            // 
            // _tabDisplay
            // 
            resources.ApplyResources(this._tabDisplay, "_tabDisplay");
            this._tabDisplay.Controls.Add(this._grpSelection);
            this._tabDisplay.Controls.Add(this._grpColor);
            this._tabDisplay.Controls.Add(this._grpStyle);
            this._tabDisplay.Controls.Add(this._grpHeight);
            this._tabDisplay.Controls.Add(this._textCaption);
            this._tabDisplay.Controls.Add(this._grpVisibility);
            this._tabDisplay.Controls.Add(this._grpScale);
            this._hlpProvider.SetHelpKeyword(this._tabDisplay, resources.GetString("_tabDisplay.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tabDisplay, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tabDisplay.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tabDisplay, resources.GetString("_tabDisplay.HelpString"));
            this._tabDisplay.Name = "_tabDisplay";
            this._hlpProvider.SetShowHelp(this._tabDisplay, ((bool)(resources.GetObject("_tabDisplay.ShowHelp"))));
            this._ttControls.SetToolTip(this._tabDisplay, resources.GetString("_tabDisplay.ToolTip"));
            this._tabDisplay.UseVisualStyleBackColor = true;
            // 
            // _grpSelection
            // 
            resources.ApplyResources(this._grpSelection, "_grpSelection");
            this._grpSelection.Controls.Add(this._checkSelectable);
            this._hlpProvider.SetHelpKeyword(this._grpSelection, resources.GetString("_grpSelection.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._grpSelection, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpSelection.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._grpSelection, resources.GetString("_grpSelection.HelpString"));
            this._grpSelection.Name = "_grpSelection";
            this._hlpProvider.SetShowHelp(this._grpSelection, ((bool)(resources.GetObject("_grpSelection.ShowHelp"))));
            this._grpSelection.TabStop = false;
            this._ttControls.SetToolTip(this._grpSelection, resources.GetString("_grpSelection.ToolTip"));
            // 
            // _checkSelectable
            // 
            resources.ApplyResources(this._checkSelectable, "_checkSelectable");
            this._hlpProvider.SetHelpKeyword(this._checkSelectable, resources.GetString("_checkSelectable.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._checkSelectable, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_checkSelectable.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._checkSelectable, resources.GetString("_checkSelectable.HelpString"));
            this._checkSelectable.Name = "_checkSelectable";
            this._hlpProvider.SetShowHelp(this._checkSelectable, ((bool)(resources.GetObject("_checkSelectable.ShowHelp"))));
            this._ttControls.SetToolTip(this._checkSelectable, resources.GetString("_checkSelectable.ToolTip"));
            this._checkSelectable.UseVisualStyleBackColor = true;
            this._checkSelectable.Click += new System.EventHandler(this.OnSelectableCheckClick);
            // 
            // _grpColor
            // 
            resources.ApplyResources(this._grpColor, "_grpColor");
            this._grpColor.Controls.Add(this._btnColor);
            this._hlpProvider.SetHelpKeyword(this._grpColor, resources.GetString("_grpColor.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._grpColor, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpColor.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._grpColor, resources.GetString("_grpColor.HelpString"));
            this._grpColor.Name = "_grpColor";
            this._hlpProvider.SetShowHelp(this._grpColor, ((bool)(resources.GetObject("_grpColor.ShowHelp"))));
            this._grpColor.TabStop = false;
            this._ttControls.SetToolTip(this._grpColor, resources.GetString("_grpColor.ToolTip"));
            // 
            // _btnColor
            // 
            resources.ApplyResources(this._btnColor, "_btnColor");
            this._hlpProvider.SetHelpKeyword(this._btnColor, resources.GetString("_btnColor.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._btnColor, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnColor.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._btnColor, resources.GetString("_btnColor.HelpString"));
            this._btnColor.Name = "_btnColor";
            this._hlpProvider.SetShowHelp(this._btnColor, ((bool)(resources.GetObject("_btnColor.ShowHelp"))));
            this._ttControls.SetToolTip(this._btnColor, resources.GetString("_btnColor.ToolTip"));
            this._btnColor.UseVisualStyleBackColor = true;
            this._btnColor.Click += new System.EventHandler(this.OnColorBtnClick);
            // 
            // _tabDataSource
            // 
            resources.ApplyResources(this._tabDataSource, "_tabDataSource");
            this._tabDataSource.Controls.Add(this._grpAttributes);
            this._tabDataSource.Controls.Add(this._grpSource);
            this._hlpProvider.SetHelpKeyword(this._tabDataSource, resources.GetString("_tabDataSource.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tabDataSource, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tabDataSource.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tabDataSource, resources.GetString("_tabDataSource.HelpString"));
            this._tabDataSource.Name = "_tabDataSource";
            this._hlpProvider.SetShowHelp(this._tabDataSource, ((bool)(resources.GetObject("_tabDataSource.ShowHelp"))));
            this._ttControls.SetToolTip(this._tabDataSource, resources.GetString("_tabDataSource.ToolTip"));
            this._tabDataSource.UseVisualStyleBackColor = true;
            // 
            // _grpAttributes
            // 
            resources.ApplyResources(this._grpAttributes, "_grpAttributes");
            this._grpAttributes.Controls.Add(this._textSymbolAttribute);
            this._grpAttributes.Controls.Add(this.label1);
            this._grpAttributes.Controls.Add(this._textActionAttribute);
            this._grpAttributes.Controls.Add(this._textColorAttribute);
            this._grpAttributes.Controls.Add(this._textScaleAttribute);
            this._grpAttributes.Controls.Add(this._textIdAttribute);
            this._grpAttributes.Controls.Add(this._textLabelAttribute);
            this._grpAttributes.Controls.Add(this._textHeightAttribute);
            this._grpAttributes.Controls.Add(this._lblScale);
            this._grpAttributes.Controls.Add(this._lblLabel);
            this._grpAttributes.Controls.Add(this._lblId);
            this._grpAttributes.Controls.Add(this._lblColor);
            this._grpAttributes.Controls.Add(this._lblHeight);
            this._grpAttributes.Controls.Add(this._lblAction);
            this._hlpProvider.SetHelpKeyword(this._grpAttributes, resources.GetString("_grpAttributes.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._grpAttributes, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpAttributes.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._grpAttributes, resources.GetString("_grpAttributes.HelpString"));
            this._grpAttributes.Name = "_grpAttributes";
            this._hlpProvider.SetShowHelp(this._grpAttributes, ((bool)(resources.GetObject("_grpAttributes.ShowHelp"))));
            this._grpAttributes.TabStop = false;
            this._ttControls.SetToolTip(this._grpAttributes, resources.GetString("_grpAttributes.ToolTip"));
            // 
            // _textSymbolAttribute
            // 
            resources.ApplyResources(this._textSymbolAttribute, "_textSymbolAttribute");
            this._hlpProvider.SetHelpKeyword(this._textSymbolAttribute, resources.GetString("_textSymbolAttribute.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._textSymbolAttribute, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textSymbolAttribute.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._textSymbolAttribute, resources.GetString("_textSymbolAttribute.HelpString"));
            this._textSymbolAttribute.Name = "_textSymbolAttribute";
            this._textSymbolAttribute.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textSymbolAttribute, ((bool)(resources.GetObject("_textSymbolAttribute.ShowHelp"))));
            this._ttControls.SetToolTip(this._textSymbolAttribute, resources.GetString("_textSymbolAttribute.ToolTip"));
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
            // _textActionAttribute
            // 
            resources.ApplyResources(this._textActionAttribute, "_textActionAttribute");
            this._hlpProvider.SetHelpKeyword(this._textActionAttribute, resources.GetString("_textActionAttribute.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._textActionAttribute, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textActionAttribute.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._textActionAttribute, resources.GetString("_textActionAttribute.HelpString"));
            this._textActionAttribute.Name = "_textActionAttribute";
            this._textActionAttribute.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textActionAttribute, ((bool)(resources.GetObject("_textActionAttribute.ShowHelp"))));
            this._ttControls.SetToolTip(this._textActionAttribute, resources.GetString("_textActionAttribute.ToolTip"));
            // 
            // _textColorAttribute
            // 
            resources.ApplyResources(this._textColorAttribute, "_textColorAttribute");
            this._hlpProvider.SetHelpKeyword(this._textColorAttribute, resources.GetString("_textColorAttribute.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._textColorAttribute, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textColorAttribute.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._textColorAttribute, resources.GetString("_textColorAttribute.HelpString"));
            this._textColorAttribute.Name = "_textColorAttribute";
            this._textColorAttribute.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textColorAttribute, ((bool)(resources.GetObject("_textColorAttribute.ShowHelp"))));
            this._ttControls.SetToolTip(this._textColorAttribute, resources.GetString("_textColorAttribute.ToolTip"));
            // 
            // _textScaleAttribute
            // 
            resources.ApplyResources(this._textScaleAttribute, "_textScaleAttribute");
            this._hlpProvider.SetHelpKeyword(this._textScaleAttribute, resources.GetString("_textScaleAttribute.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._textScaleAttribute, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textScaleAttribute.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._textScaleAttribute, resources.GetString("_textScaleAttribute.HelpString"));
            this._textScaleAttribute.Name = "_textScaleAttribute";
            this._textScaleAttribute.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textScaleAttribute, ((bool)(resources.GetObject("_textScaleAttribute.ShowHelp"))));
            this._ttControls.SetToolTip(this._textScaleAttribute, resources.GetString("_textScaleAttribute.ToolTip"));
            // 
            // _textIdAttribute
            // 
            resources.ApplyResources(this._textIdAttribute, "_textIdAttribute");
            this._hlpProvider.SetHelpKeyword(this._textIdAttribute, resources.GetString("_textIdAttribute.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._textIdAttribute, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textIdAttribute.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._textIdAttribute, resources.GetString("_textIdAttribute.HelpString"));
            this._textIdAttribute.Name = "_textIdAttribute";
            this._textIdAttribute.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textIdAttribute, ((bool)(resources.GetObject("_textIdAttribute.ShowHelp"))));
            this._ttControls.SetToolTip(this._textIdAttribute, resources.GetString("_textIdAttribute.ToolTip"));
            // 
            // _textLabelAttribute
            // 
            resources.ApplyResources(this._textLabelAttribute, "_textLabelAttribute");
            this._hlpProvider.SetHelpKeyword(this._textLabelAttribute, resources.GetString("_textLabelAttribute.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._textLabelAttribute, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textLabelAttribute.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._textLabelAttribute, resources.GetString("_textLabelAttribute.HelpString"));
            this._textLabelAttribute.Name = "_textLabelAttribute";
            this._textLabelAttribute.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textLabelAttribute, ((bool)(resources.GetObject("_textLabelAttribute.ShowHelp"))));
            this._ttControls.SetToolTip(this._textLabelAttribute, resources.GetString("_textLabelAttribute.ToolTip"));
            // 
            // _textHeightAttribute
            // 
            resources.ApplyResources(this._textHeightAttribute, "_textHeightAttribute");
            this._hlpProvider.SetHelpKeyword(this._textHeightAttribute, resources.GetString("_textHeightAttribute.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._textHeightAttribute, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textHeightAttribute.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._textHeightAttribute, resources.GetString("_textHeightAttribute.HelpString"));
            this._textHeightAttribute.Name = "_textHeightAttribute";
            this._textHeightAttribute.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textHeightAttribute, ((bool)(resources.GetObject("_textHeightAttribute.ShowHelp"))));
            this._ttControls.SetToolTip(this._textHeightAttribute, resources.GetString("_textHeightAttribute.ToolTip"));
            // 
            // _lblScale
            // 
            resources.ApplyResources(this._lblScale, "_lblScale");
            this._hlpProvider.SetHelpKeyword(this._lblScale, resources.GetString("_lblScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblScale, resources.GetString("_lblScale.HelpString"));
            this._lblScale.Name = "_lblScale";
            this._hlpProvider.SetShowHelp(this._lblScale, ((bool)(resources.GetObject("_lblScale.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblScale, resources.GetString("_lblScale.ToolTip"));
            // 
            // _lblLabel
            // 
            resources.ApplyResources(this._lblLabel, "_lblLabel");
            this._hlpProvider.SetHelpKeyword(this._lblLabel, resources.GetString("_lblLabel.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblLabel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblLabel.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblLabel, resources.GetString("_lblLabel.HelpString"));
            this._lblLabel.Name = "_lblLabel";
            this._hlpProvider.SetShowHelp(this._lblLabel, ((bool)(resources.GetObject("_lblLabel.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblLabel, resources.GetString("_lblLabel.ToolTip"));
            // 
            // _lblId
            // 
            resources.ApplyResources(this._lblId, "_lblId");
            this._hlpProvider.SetHelpKeyword(this._lblId, resources.GetString("_lblId.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblId, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblId.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblId, resources.GetString("_lblId.HelpString"));
            this._lblId.Name = "_lblId";
            this._hlpProvider.SetShowHelp(this._lblId, ((bool)(resources.GetObject("_lblId.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblId, resources.GetString("_lblId.ToolTip"));
            // 
            // _lblColor
            // 
            resources.ApplyResources(this._lblColor, "_lblColor");
            this._hlpProvider.SetHelpKeyword(this._lblColor, resources.GetString("_lblColor.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblColor, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblColor.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblColor, resources.GetString("_lblColor.HelpString"));
            this._lblColor.Name = "_lblColor";
            this._hlpProvider.SetShowHelp(this._lblColor, ((bool)(resources.GetObject("_lblColor.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblColor, resources.GetString("_lblColor.ToolTip"));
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
            // _lblAction
            // 
            resources.ApplyResources(this._lblAction, "_lblAction");
            this._hlpProvider.SetHelpKeyword(this._lblAction, resources.GetString("_lblAction.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblAction, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblAction.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblAction, resources.GetString("_lblAction.HelpString"));
            this._lblAction.Name = "_lblAction";
            this._hlpProvider.SetShowHelp(this._lblAction, ((bool)(resources.GetObject("_lblAction.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblAction, resources.GetString("_lblAction.ToolTip"));
            // 
            // _grpSource
            // 
            resources.ApplyResources(this._grpSource, "_grpSource");
            this._grpSource.Controls.Add(this._textUri);
            this._grpSource.Controls.Add(this._textType);
            this._grpSource.Controls.Add(this._lblUri);
            this._grpSource.Controls.Add(this._lblType);
            this._hlpProvider.SetHelpKeyword(this._grpSource, resources.GetString("_grpSource.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._grpSource, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpSource.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._grpSource, resources.GetString("_grpSource.HelpString"));
            this._grpSource.Name = "_grpSource";
            this._hlpProvider.SetShowHelp(this._grpSource, ((bool)(resources.GetObject("_grpSource.ShowHelp"))));
            this._grpSource.TabStop = false;
            this._ttControls.SetToolTip(this._grpSource, resources.GetString("_grpSource.ToolTip"));
            // 
            // _textUri
            // 
            resources.ApplyResources(this._textUri, "_textUri");
            this._hlpProvider.SetHelpKeyword(this._textUri, resources.GetString("_textUri.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._textUri, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textUri.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._textUri, resources.GetString("_textUri.HelpString"));
            this._textUri.Name = "_textUri";
            this._textUri.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textUri, ((bool)(resources.GetObject("_textUri.ShowHelp"))));
            this._ttControls.SetToolTip(this._textUri, resources.GetString("_textUri.ToolTip"));
            // 
            // _textType
            // 
            resources.ApplyResources(this._textType, "_textType");
            this._hlpProvider.SetHelpKeyword(this._textType, resources.GetString("_textType.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._textType, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textType.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._textType, resources.GetString("_textType.HelpString"));
            this._textType.Name = "_textType";
            this._textType.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textType, ((bool)(resources.GetObject("_textType.ShowHelp"))));
            this._ttControls.SetToolTip(this._textType, resources.GetString("_textType.ToolTip"));
            // 
            // _lblUri
            // 
            resources.ApplyResources(this._lblUri, "_lblUri");
            this._hlpProvider.SetHelpKeyword(this._lblUri, resources.GetString("_lblUri.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblUri, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblUri.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblUri, resources.GetString("_lblUri.HelpString"));
            this._lblUri.Name = "_lblUri";
            this._hlpProvider.SetShowHelp(this._lblUri, ((bool)(resources.GetObject("_lblUri.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblUri, resources.GetString("_lblUri.ToolTip"));
            // 
            // _lblType
            // 
            resources.ApplyResources(this._lblType, "_lblType");
            this._hlpProvider.SetHelpKeyword(this._lblType, resources.GetString("_lblType.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblType, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblType.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblType, resources.GetString("_lblType.HelpString"));
            this._lblType.Name = "_lblType";
            this._hlpProvider.SetShowHelp(this._lblType, ((bool)(resources.GetObject("_lblType.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblType, resources.GetString("_lblType.ToolTip"));
            // 
            // LayerPropertiesForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._ctrlTabs);
            this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
            this.Name = "LayerPropertiesForm";
            this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this._ttControls.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
            this.Load += new System.EventHandler(this.OnFormLoad);
            this.Controls.SetChildIndex(this._ctrlTabs, 0);
            ((System.ComponentModel.ISupportInitialize)(this._trackScale)).EndInit();
            this._tloStyle.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pbSymbol)).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this._grpStyle.ResumeLayout(false);
            this._grpVisibility.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this._grpScale.ResumeLayout(false);
            this._grpScale.PerformLayout();
            this._grpHeight.ResumeLayout(false);
            this._checkLayerOffset.ResumeLayout(false);
            this._checkLayerOffset.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._udLayerOffset)).EndInit();
            this._checkRelHeight.ResumeLayout(false);
            this._checkRelHeight.PerformLayout();
            this._checkAbsHeight.ResumeLayout(false);
            this._checkAbsHeight.PerformLayout();
            this._ctrlTabs.ResumeLayout(false);
            this._tabDisplay.ResumeLayout(false);
            this._tabDisplay.PerformLayout();
            this._grpSelection.ResumeLayout(false);
            this._grpSelection.PerformLayout();
            this._grpColor.ResumeLayout(false);
            this._tabDataSource.ResumeLayout(false);
            this._grpAttributes.ResumeLayout(false);
            this._grpAttributes.PerformLayout();
            this._grpSource.ResumeLayout(false);
            this._grpSource.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TextBox _textCaption;
        private System.Windows.Forms.CheckBox _checkLabelsVisible;
        private System.Windows.Forms.TrackBar _trackScale;
        private System.Windows.Forms.TableLayoutPanel _tloStyle;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.RadioButton _radioPointSphere;
        private System.Windows.Forms.RadioButton _radioPointCircle;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.RadioButton _radioLineSegmentedQuad;
        private System.Windows.Forms.RadioButton _radioLineSimpleQuad;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.RadioButton _radioPolygonBordered;
        private System.Windows.Forms.RadioButton _radioPolygonSimple;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.RadioButton _radioLineSegmentedPlane;
        private System.Windows.Forms.RadioButton _radioLineSimplePlane;
        private System.Windows.Forms.CheckBox _checkMeasureVisible;
        private System.Windows.Forms.CheckBox _checkGeometryVisible;
        private System.Windows.Forms.CheckBox _checkTooltipVisible;
        private System.Windows.Forms.GroupBox _grpStyle;
        private System.Windows.Forms.GroupBox _grpVisibility;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.GroupBox _grpScale;
        private System.Windows.Forms.GroupBox _grpHeight;
        private System.Windows.Forms.RadioButton _radioAbsHeightTerrain;
        private System.Windows.Forms.RadioButton _radioAbsHeightOriginal;
        private System.Windows.Forms.TabControl _ctrlTabs;
        private System.Windows.Forms.TabPage _tabDisplay;
        private System.Windows.Forms.TabPage _tabDataSource;
        private System.Windows.Forms.GroupBox _grpSource;
        private System.Windows.Forms.GroupBox _grpAttributes;
        private System.Windows.Forms.Label _lblLabel;
        private System.Windows.Forms.Label _lblColor;
        private System.Windows.Forms.Label _lblHeight;
        private System.Windows.Forms.Label _lblAction;
        private System.Windows.Forms.Label _lblScale;
        private System.Windows.Forms.Label _lblId;
        private System.Windows.Forms.TextBox _textUri;
        private System.Windows.Forms.TextBox _textType;
        private System.Windows.Forms.Label _lblType;
        private System.Windows.Forms.Label _lblUri;
        private System.Windows.Forms.GroupBox _grpColor;
        private System.Windows.Forms.Button _btnColor;
        private System.Windows.Forms.TextBox _textActionAttribute;
        private System.Windows.Forms.TextBox _textColorAttribute;
        private System.Windows.Forms.TextBox _textScaleAttribute;
        private System.Windows.Forms.TextBox _textIdAttribute;
        private System.Windows.Forms.TextBox _textLabelAttribute;
        private System.Windows.Forms.TextBox _textHeightAttribute;
        private System.Windows.Forms.ToolTip _ttControls;
        private System.Windows.Forms.GroupBox _grpSelection;
        private System.Windows.Forms.CheckBox _checkSelectable;
        private System.Windows.Forms.TextBox _textSymbolAttribute;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox _pbSymbol;
        private System.Windows.Forms.RadioButton _radioPointSymbol;
        private Shared.UI.Controls.CheckGroupBox _checkRelHeight;
        private Shared.UI.Controls.CheckGroupBox _checkAbsHeight;
        private Shared.UI.Controls.CheckGroupBox _checkLayerOffset;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown _udLayerOffset;
        private System.Windows.Forms.ComboBox _comboRelHeight;
        private System.Windows.Forms.RadioButton _radioRelHeightSubtract;
        private System.Windows.Forms.RadioButton _radioRelHeightAdd;
        private System.Windows.Forms.RadioButton _radioLineSegmentedLine;
        private System.Windows.Forms.RadioButton _radioLineSimpleLine;
    }
}
