namespace MelnoNo.DesktopViewer.UI.Tools.Recorder
{
 internal partial class RecorderForm
 {
  /// <summary>
  /// Designer layout; Suspend/BeginInit calls wrap all property setup before EndInit/ResumeLayout.
  /// </summary>
  private void InitializeComponent()
  {
   this.components = new System.ComponentModel.Container();
   System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecorderForm));
   this._npiRoute = new VIBlend.WinForms.Controls.vNavPaneItem();
   this._gvWaypoints = new System.Windows.Forms.DataGridView();
   this._colId = new System.Windows.Forms.DataGridViewTextBoxColumn();
   this._colCaption = new System.Windows.Forms.DataGridViewTextBoxColumn();
   this._colPosition = new System.Windows.Forms.DataGridViewTextBoxColumn();
   this._floWaypointButtons = new System.Windows.Forms.FlowLayoutPanel();
   this._btnAdd = new System.Windows.Forms.Button();
   this._btnAddAbove = new System.Windows.Forms.Button();
   this._btnAddBelow = new System.Windows.Forms.Button();
   this._btnRemove = new System.Windows.Forms.Button();
   this._btnClear = new System.Windows.Forms.Button();
   this._btnSave = new System.Windows.Forms.Button();
   this._btnLoad = new System.Windows.Forms.Button();
   this._pnlRouteLength = new System.Windows.Forms.Panel();
   this._lblLength = new System.Windows.Forms.Label();
   this._lblRouteLength = new System.Windows.Forms.Label();
   this._pnlDisplayOptions = new System.Windows.Forms.Panel();
   this._cbDisplayWaypoints = new System.Windows.Forms.CheckBox();
   this._cbDisplayRoute = new System.Windows.Forms.CheckBox();
   this._npiMovement = new VIBlend.WinForms.Controls.vNavPaneItem();
   this._grpCameraDirection = new System.Windows.Forms.GroupBox();
   this._radioLocationDirection = new System.Windows.Forms.RadioButton();
   this._radioMovingDirection = new System.Windows.Forms.RadioButton();
   this._grpCameraSpeed = new System.Windows.Forms.GroupBox();
   this._lblSeconds = new System.Windows.Forms.Label();
   this._rbFixedTime = new System.Windows.Forms.RadioButton();
   this._udRouteTime = new System.Windows.Forms.NumericUpDown();
   this.label3 = new System.Windows.Forms.Label();
   this._rbFixedSpeed = new System.Windows.Forms.RadioButton();
   this._udRouteSpeed = new System.Windows.Forms.NumericUpDown();
   this._grpHeight = new System.Windows.Forms.GroupBox();
   this.label1 = new System.Windows.Forms.Label();
   this._cbUseFixedHeight = new System.Windows.Forms.CheckBox();
   this._udHeight = new System.Windows.Forms.NumericUpDown();
   this.label2 = new System.Windows.Forms.Label();
   this._npiRecording = new VIBlend.WinForms.Controls.vNavPaneItem();
   this._grpVideoSettings = new System.Windows.Forms.GroupBox();
   this._pnlWriterSettings = new System.Windows.Forms.Panel();
   this._comboWriter = new System.Windows.Forms.ComboBox();
   this._btnConfigureCodec = new System.Windows.Forms.Button();
   this.panel2 = new System.Windows.Forms.Panel();
   this._lblPixelHeight = new System.Windows.Forms.Label();
   this._lblPixelWidth = new System.Windows.Forms.Label();
   this._udVideoHeight = new System.Windows.Forms.NumericUpDown();
   this.label6 = new System.Windows.Forms.Label();
   this.label7 = new System.Windows.Forms.Label();
   this._udVideoWidth = new System.Windows.Forms.NumericUpDown();
   this._pnlOutput = new System.Windows.Forms.Panel();
   this._textOutput = new System.Windows.Forms.TextBox();
   this.panel4 = new System.Windows.Forms.Panel();
   this._btnChooseOutput = new System.Windows.Forms.Button();
   this._lblOutput = new System.Windows.Forms.Label();
   this._grpControl = new System.Windows.Forms.GroupBox();
   this._pnlProgress = new System.Windows.Forms.Panel();
   this._pbRecording = new System.Windows.Forms.ProgressBar();
   this._lblStatus = new System.Windows.Forms.Label();
   this._pnlButtons = new System.Windows.Forms.Panel();
   this._btnPlay = new System.Windows.Forms.Button();
   this._btnRecord = new System.Windows.Forms.Button();
   this._btnStop = new System.Windows.Forms.Button();
   this._npiLogos = new VIBlend.WinForms.Controls.vNavPaneItem();
   this._gmlLogoVisibilityHint = new GFramework.WinForm.GMarkupLabel();
   this.panel6 = new System.Windows.Forms.Panel();
   this.panel8 = new System.Windows.Forms.Panel();
   this._pbPreview = new System.Windows.Forms.PictureBox();
   this._lblPreview = new System.Windows.Forms.Label();
   this.panel7 = new System.Windows.Forms.Panel();
   this._tloLogoPlacement = new System.Windows.Forms.TableLayoutPanel();
   this._cbBottomLeft = new System.Windows.Forms.CheckBox();
   this._cbTopRight = new System.Windows.Forms.CheckBox();
   this._cbBottomRight = new System.Windows.Forms.CheckBox();
   this._lblPosition = new System.Windows.Forms.Label();
   this.panel5 = new System.Windows.Forms.Panel();
   this._lbLogos = new System.Windows.Forms.ListBox();
   this._floLogoButtons = new System.Windows.Forms.FlowLayoutPanel();
   this._btnLoadLogo = new System.Windows.Forms.Button();
   this._btnRemoveLogo = new System.Windows.Forms.Button();
   this._lblAvailableLogos = new System.Windows.Forms.Label();
   this._gmlLogoPlacementHint = new GFramework.WinForm.GMarkupLabel();
   this._npiIntroExtro = new VIBlend.WinForms.Controls.vNavPaneItem();
   this._gmlCreditsResolutionInfo = new GFramework.WinForm.GMarkupLabel();
   this._grpExtro = new System.Windows.Forms.GroupBox();
   this._pnlExtro = new System.Windows.Forms.Panel();
   this._pbExtro = new System.Windows.Forms.PictureBox();
   this._pnlExtroButton = new System.Windows.Forms.Panel();
   this._btnBrowseExtro = new System.Windows.Forms.Button();
   this._cbUseExtro = new System.Windows.Forms.CheckBox();
   this._pnlExtroDuration = new System.Windows.Forms.Panel();
   this._lblExtroSeconds = new System.Windows.Forms.Label();
   this._udExtroDuration = new System.Windows.Forms.NumericUpDown();
   this._lblExtroDuration = new System.Windows.Forms.Label();
   this._grpIntro = new System.Windows.Forms.GroupBox();
   this._pnlIntro = new System.Windows.Forms.Panel();
   this._pbIntro = new System.Windows.Forms.PictureBox();
   this._pnlIntroButton = new System.Windows.Forms.Panel();
   this._btnBrowseInput = new System.Windows.Forms.Button();
   this._cbUseIntro = new System.Windows.Forms.CheckBox();
   this._pnlIntroDuration = new System.Windows.Forms.Panel();
   this._lblIntroSeconds = new System.Windows.Forms.Label();
   this._udIntroDuration = new System.Windows.Forms.NumericUpDown();
   this._lblIntroDuration = new System.Windows.Forms.Label();
   this._npRecorder = new VIBlend.WinForms.Controls.vNavPane();
   this._ttButtons = new System.Windows.Forms.ToolTip(this.components);
   this._npiRoute.ItemPanel.SuspendLayout();
   this._npiRoute.SuspendLayout();
   ((System.ComponentModel.ISupportInitialize)(this._gvWaypoints)).BeginInit();
   this._floWaypointButtons.SuspendLayout();
   this._pnlRouteLength.SuspendLayout();
   this._pnlDisplayOptions.SuspendLayout();
   this._npiMovement.ItemPanel.SuspendLayout();
   this._npiMovement.SuspendLayout();
   this._grpCameraDirection.SuspendLayout();
   this._grpCameraSpeed.SuspendLayout();
   ((System.ComponentModel.ISupportInitialize)(this._udRouteTime)).BeginInit();
   ((System.ComponentModel.ISupportInitialize)(this._udRouteSpeed)).BeginInit();
   this._grpHeight.SuspendLayout();
   ((System.ComponentModel.ISupportInitialize)(this._udHeight)).BeginInit();
   this._npiRecording.ItemPanel.SuspendLayout();
   this._npiRecording.SuspendLayout();
   this._grpVideoSettings.SuspendLayout();
   this._pnlWriterSettings.SuspendLayout();
   this.panel2.SuspendLayout();
   ((System.ComponentModel.ISupportInitialize)(this._udVideoHeight)).BeginInit();
   ((System.ComponentModel.ISupportInitialize)(this._udVideoWidth)).BeginInit();
   this._pnlOutput.SuspendLayout();
   this.panel4.SuspendLayout();
   this._grpControl.SuspendLayout();
   this._pnlProgress.SuspendLayout();
   this._pnlButtons.SuspendLayout();
   this._npiLogos.ItemPanel.SuspendLayout();
   this._npiLogos.SuspendLayout();
   this.panel6.SuspendLayout();
   this.panel8.SuspendLayout();
   ((System.ComponentModel.ISupportInitialize)(this._pbPreview)).BeginInit();
   this.panel7.SuspendLayout();
   this._tloLogoPlacement.SuspendLayout();
   this.panel5.SuspendLayout();
   this._floLogoButtons.SuspendLayout();
   this._npiIntroExtro.ItemPanel.SuspendLayout();
   this._npiIntroExtro.SuspendLayout();
   this._grpExtro.SuspendLayout();
   this._pnlExtro.SuspendLayout();
   ((System.ComponentModel.ISupportInitialize)(this._pbExtro)).BeginInit();
   this._pnlExtroButton.SuspendLayout();
   this._pnlExtroDuration.SuspendLayout();
   ((System.ComponentModel.ISupportInitialize)(this._udExtroDuration)).BeginInit();
   this._grpIntro.SuspendLayout();
   this._pnlIntro.SuspendLayout();
   ((System.ComponentModel.ISupportInitialize)(this._pbIntro)).BeginInit();
   this._pnlIntroButton.SuspendLayout();
   this._pnlIntroDuration.SuspendLayout();
   ((System.ComponentModel.ISupportInitialize)(this._udIntroDuration)).BeginInit();
   this._npRecorder.SuspendLayout();
   this.SuspendLayout();
   // 
   // _hlpProvider
   // 
   resources.ApplyResources(this._hlpProvider, "_hlpProvider");
   // 
   // _npiRoute
   // 
   resources.ApplyResources(this._npiRoute, "_npiRoute");
   this._npiRoute.BackColor = System.Drawing.Color.White;
   this._npiRoute.HeaderText = "  Route";
   this._hlpProvider.SetHelpKeyword(this._npiRoute, resources.GetString("_npiRoute.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._npiRoute, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_npiRoute.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._npiRoute, resources.GetString("_npiRoute.HelpString"));
   this._npiRoute.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgPinBlue16;
   resources.ApplyResources(this._npiRoute.ItemPanel, "_npiRoute.ItemPanel");
   this._npiRoute.ItemPanel.Controls.Add(this._gvWaypoints);
   this._npiRoute.ItemPanel.Controls.Add(this._floWaypointButtons);
   this._npiRoute.ItemPanel.Controls.Add(this._pnlRouteLength);
   this._npiRoute.ItemPanel.Controls.Add(this._pnlDisplayOptions);
   this._hlpProvider.SetHelpKeyword(this._npiRoute.ItemPanel, resources.GetString("_npiRoute.ItemPanel.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._npiRoute.ItemPanel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_npiRoute.ItemPanel.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._npiRoute.ItemPanel, resources.GetString("_npiRoute.ItemPanel.HelpString"));
   this._npiRoute.ItemPanel.Name = "ItemPanel";
   this._hlpProvider.SetShowHelp(this._npiRoute.ItemPanel, ((bool)(resources.GetObject("_npiRoute.ItemPanel.ShowHelp"))));
   this._ttButtons.SetToolTip(this._npiRoute.ItemPanel, resources.GetString("_npiRoute.ItemPanel.ToolTip"));
   this._npiRoute.Name = "_npiRoute";
   this._hlpProvider.SetShowHelp(this._npiRoute, ((bool)(resources.GetObject("_npiRoute.ShowHelp"))));
   this._ttButtons.SetToolTip(this._npiRoute, resources.GetString("_npiRoute.ToolTip"));
   this._npiRoute.TooltipText = "  Route";
   // 
   // _gvWaypoints
   // 
   resources.ApplyResources(this._gvWaypoints, "_gvWaypoints");
   this._gvWaypoints.AllowUserToAddRows = false;
   this._gvWaypoints.AllowUserToDeleteRows = false;
   this._gvWaypoints.AllowUserToResizeRows = false;
   this._gvWaypoints.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
   this._gvWaypoints.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this._colId,
            this._colCaption,
            this._colPosition});
   this._hlpProvider.SetHelpKeyword(this._gvWaypoints, resources.GetString("_gvWaypoints.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._gvWaypoints, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_gvWaypoints.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._gvWaypoints, resources.GetString("_gvWaypoints.HelpString"));
   this._gvWaypoints.MultiSelect = false;
   this._gvWaypoints.Name = "_gvWaypoints";
   this._gvWaypoints.RowHeadersVisible = false;
   this._gvWaypoints.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
   this._gvWaypoints.ShowCellErrors = false;
   this._gvWaypoints.ShowEditingIcon = false;
   this._hlpProvider.SetShowHelp(this._gvWaypoints, ((bool)(resources.GetObject("_gvWaypoints.ShowHelp"))));
   this._gvWaypoints.ShowRowErrors = false;
   this._ttButtons.SetToolTip(this._gvWaypoints, resources.GetString("_gvWaypoints.ToolTip"));
   this._gvWaypoints.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.OnGridViewCellDoubleClick);
   this._gvWaypoints.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.OnGridViewRowAdded);
   this._gvWaypoints.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.OnGridViewRowRemoved);
   this._gvWaypoints.SelectionChanged += new System.EventHandler(this.OnGridViewSelectionChanged);
   // 
   // _colId
   // 
   resources.ApplyResources(this._colId, "_colId");
   this._colId.Name = "_colId";
   this._colId.ReadOnly = true;
   this._colId.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
   // 
   // _colCaption
   // 
   resources.ApplyResources(this._colCaption, "_colCaption");
   this._colCaption.Name = "_colCaption";
   this._colCaption.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
   // 
   // _colPosition
   // 
   this._colPosition.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
   resources.ApplyResources(this._colPosition, "_colPosition");
   this._colPosition.Name = "_colPosition";
   this._colPosition.ReadOnly = true;
   this._colPosition.Resizable = System.Windows.Forms.DataGridViewTriState.False;
   // 
   // _floWaypointButtons
   // 
   resources.ApplyResources(this._floWaypointButtons, "_floWaypointButtons");
   this._floWaypointButtons.Controls.Add(this._btnAdd);
   this._floWaypointButtons.Controls.Add(this._btnAddAbove);
   this._floWaypointButtons.Controls.Add(this._btnAddBelow);
   this._floWaypointButtons.Controls.Add(this._btnRemove);
   this._floWaypointButtons.Controls.Add(this._btnClear);
   this._floWaypointButtons.Controls.Add(this._btnSave);
   this._floWaypointButtons.Controls.Add(this._btnLoad);
   this._hlpProvider.SetHelpKeyword(this._floWaypointButtons, resources.GetString("_floWaypointButtons.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._floWaypointButtons, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_floWaypointButtons.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._floWaypointButtons, resources.GetString("_floWaypointButtons.HelpString"));
   this._floWaypointButtons.Name = "_floWaypointButtons";
   this._hlpProvider.SetShowHelp(this._floWaypointButtons, ((bool)(resources.GetObject("_floWaypointButtons.ShowHelp"))));
   this._ttButtons.SetToolTip(this._floWaypointButtons, resources.GetString("_floWaypointButtons.ToolTip"));
   // 
   // _btnAdd
   // 
   resources.ApplyResources(this._btnAdd, "_btnAdd");
   this._hlpProvider.SetHelpKeyword(this._btnAdd, resources.GetString("_btnAdd.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._btnAdd, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnAdd.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._btnAdd, resources.GetString("_btnAdd.HelpString"));
   this._btnAdd.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgNavigatePlus16;
   this._btnAdd.Name = "_btnAdd";
   this._hlpProvider.SetShowHelp(this._btnAdd, ((bool)(resources.GetObject("_btnAdd.ShowHelp"))));
   this._ttButtons.SetToolTip(this._btnAdd, resources.GetString("_btnAdd.ToolTip"));
   this._btnAdd.UseVisualStyleBackColor = true;
   this._btnAdd.Click += new System.EventHandler(this.OnAddBtnClick);
   // 
   // _btnAddAbove
   // 
   resources.ApplyResources(this._btnAddAbove, "_btnAddAbove");
   this._hlpProvider.SetHelpKeyword(this._btnAddAbove, resources.GetString("_btnAddAbove.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._btnAddAbove, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnAddAbove.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._btnAddAbove, resources.GetString("_btnAddAbove.HelpString"));
   this._btnAddAbove.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgNavigatePlusAbove16;
   this._btnAddAbove.Name = "_btnAddAbove";
   this._hlpProvider.SetShowHelp(this._btnAddAbove, ((bool)(resources.GetObject("_btnAddAbove.ShowHelp"))));
   this._ttButtons.SetToolTip(this._btnAddAbove, resources.GetString("_btnAddAbove.ToolTip"));
   this._btnAddAbove.UseVisualStyleBackColor = true;
   this._btnAddAbove.Click += new System.EventHandler(this.OnAddAboveBtnClick);
   // 
   // _btnAddBelow
   // 
   resources.ApplyResources(this._btnAddBelow, "_btnAddBelow");
   this._hlpProvider.SetHelpKeyword(this._btnAddBelow, resources.GetString("_btnAddBelow.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._btnAddBelow, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnAddBelow.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._btnAddBelow, resources.GetString("_btnAddBelow.HelpString"));
   this._btnAddBelow.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgNavigatePlusBelow16;
   this._btnAddBelow.Name = "_btnAddBelow";
   this._hlpProvider.SetShowHelp(this._btnAddBelow, ((bool)(resources.GetObject("_btnAddBelow.ShowHelp"))));
   this._ttButtons.SetToolTip(this._btnAddBelow, resources.GetString("_btnAddBelow.ToolTip"));
   this._btnAddBelow.UseVisualStyleBackColor = true;
   this._btnAddBelow.Click += new System.EventHandler(this.OnAddBelowBtnClick);
   // 
   // _btnRemove
   // 
   resources.ApplyResources(this._btnRemove, "_btnRemove");
   this._hlpProvider.SetHelpKeyword(this._btnRemove, resources.GetString("_btnRemove.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._btnRemove, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnRemove.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._btnRemove, resources.GetString("_btnRemove.HelpString"));
   this._btnRemove.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgNavigateMinus16;
   this._btnRemove.Name = "_btnRemove";
   this._hlpProvider.SetShowHelp(this._btnRemove, ((bool)(resources.GetObject("_btnRemove.ShowHelp"))));
   this._ttButtons.SetToolTip(this._btnRemove, resources.GetString("_btnRemove.ToolTip"));
   this._btnRemove.UseVisualStyleBackColor = true;
   this._btnRemove.Click += new System.EventHandler(this.OnRemoveBtnClick);
   // 
   // _btnClear
   // 
   resources.ApplyResources(this._btnClear, "_btnClear");
   this._hlpProvider.SetHelpKeyword(this._btnClear, resources.GetString("_btnClear.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._btnClear, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnClear.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._btnClear, resources.GetString("_btnClear.HelpString"));
   this._btnClear.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgNavigateCross16;
   this._btnClear.Name = "_btnClear";
   this._hlpProvider.SetShowHelp(this._btnClear, ((bool)(resources.GetObject("_btnClear.ShowHelp"))));
   this._ttButtons.SetToolTip(this._btnClear, resources.GetString("_btnClear.ToolTip"));
   this._btnClear.UseVisualStyleBackColor = true;
   this._btnClear.Click += new System.EventHandler(this.OnClearBtnClick);
   // 
   // _btnSave
   // 
   resources.ApplyResources(this._btnSave, "_btnSave");
   this._hlpProvider.SetHelpKeyword(this._btnSave, resources.GetString("_btnSave.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._btnSave, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnSave.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._btnSave, resources.GetString("_btnSave.HelpString"));
   this._btnSave.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgSave16;
   this._btnSave.Name = "_btnSave";
   this._hlpProvider.SetShowHelp(this._btnSave, ((bool)(resources.GetObject("_btnSave.ShowHelp"))));
   this._ttButtons.SetToolTip(this._btnSave, resources.GetString("_btnSave.ToolTip"));
   this._btnSave.UseVisualStyleBackColor = true;
   this._btnSave.Click += new System.EventHandler(this.OnSaveBtnClick);
   // 
   // _btnLoad
   // 
   resources.ApplyResources(this._btnLoad, "_btnLoad");
   this._hlpProvider.SetHelpKeyword(this._btnLoad, resources.GetString("_btnLoad.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._btnLoad, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnLoad.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._btnLoad, resources.GetString("_btnLoad.HelpString"));
   this._btnLoad.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgLoad16;
   this._btnLoad.Name = "_btnLoad";
   this._hlpProvider.SetShowHelp(this._btnLoad, ((bool)(resources.GetObject("_btnLoad.ShowHelp"))));
   this._ttButtons.SetToolTip(this._btnLoad, resources.GetString("_btnLoad.ToolTip"));
   this._btnLoad.UseVisualStyleBackColor = true;
   this._btnLoad.Click += new System.EventHandler(this.OnLoadBtnClick);
   // 
   // _pnlRouteLength
   // 
   resources.ApplyResources(this._pnlRouteLength, "_pnlRouteLength");
   this._pnlRouteLength.Controls.Add(this._lblLength);
   this._pnlRouteLength.Controls.Add(this._lblRouteLength);
   this._hlpProvider.SetHelpKeyword(this._pnlRouteLength, resources.GetString("_pnlRouteLength.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._pnlRouteLength, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pnlRouteLength.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._pnlRouteLength, resources.GetString("_pnlRouteLength.HelpString"));
   this._pnlRouteLength.Name = "_pnlRouteLength";
   this._hlpProvider.SetShowHelp(this._pnlRouteLength, ((bool)(resources.GetObject("_pnlRouteLength.ShowHelp"))));
   this._ttButtons.SetToolTip(this._pnlRouteLength, resources.GetString("_pnlRouteLength.ToolTip"));
   // 
   // _lblLength
   // 
   resources.ApplyResources(this._lblLength, "_lblLength");
   this._hlpProvider.SetHelpKeyword(this._lblLength, resources.GetString("_lblLength.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._lblLength, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblLength.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._lblLength, resources.GetString("_lblLength.HelpString"));
   this._lblLength.Name = "_lblLength";
   this._hlpProvider.SetShowHelp(this._lblLength, ((bool)(resources.GetObject("_lblLength.ShowHelp"))));
   this._ttButtons.SetToolTip(this._lblLength, resources.GetString("_lblLength.ToolTip"));
   // 
   // _lblRouteLength
   // 
   resources.ApplyResources(this._lblRouteLength, "_lblRouteLength");
   this._hlpProvider.SetHelpKeyword(this._lblRouteLength, resources.GetString("_lblRouteLength.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._lblRouteLength, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblRouteLength.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._lblRouteLength, resources.GetString("_lblRouteLength.HelpString"));
   this._lblRouteLength.Name = "_lblRouteLength";
   this._hlpProvider.SetShowHelp(this._lblRouteLength, ((bool)(resources.GetObject("_lblRouteLength.ShowHelp"))));
   this._ttButtons.SetToolTip(this._lblRouteLength, resources.GetString("_lblRouteLength.ToolTip"));
   // 
   // _pnlDisplayOptions
   // 
   resources.ApplyResources(this._pnlDisplayOptions, "_pnlDisplayOptions");
   this._pnlDisplayOptions.Controls.Add(this._cbDisplayWaypoints);
   this._pnlDisplayOptions.Controls.Add(this._cbDisplayRoute);
   this._hlpProvider.SetHelpKeyword(this._pnlDisplayOptions, resources.GetString("_pnlDisplayOptions.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._pnlDisplayOptions, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pnlDisplayOptions.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._pnlDisplayOptions, resources.GetString("_pnlDisplayOptions.HelpString"));
   this._pnlDisplayOptions.Name = "_pnlDisplayOptions";
   this._hlpProvider.SetShowHelp(this._pnlDisplayOptions, ((bool)(resources.GetObject("_pnlDisplayOptions.ShowHelp"))));
   this._ttButtons.SetToolTip(this._pnlDisplayOptions, resources.GetString("_pnlDisplayOptions.ToolTip"));
   // 
   // _cbDisplayWaypoints
   // 
   resources.ApplyResources(this._cbDisplayWaypoints, "_cbDisplayWaypoints");
   this._cbDisplayWaypoints.Checked = true;
   this._cbDisplayWaypoints.CheckState = System.Windows.Forms.CheckState.Checked;
   this._hlpProvider.SetHelpKeyword(this._cbDisplayWaypoints, resources.GetString("_cbDisplayWaypoints.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._cbDisplayWaypoints, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_cbDisplayWaypoints.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._cbDisplayWaypoints, resources.GetString("_cbDisplayWaypoints.HelpString"));
   this._cbDisplayWaypoints.Name = "_cbDisplayWaypoints";
   this._hlpProvider.SetShowHelp(this._cbDisplayWaypoints, ((bool)(resources.GetObject("_cbDisplayWaypoints.ShowHelp"))));
   this._ttButtons.SetToolTip(this._cbDisplayWaypoints, resources.GetString("_cbDisplayWaypoints.ToolTip"));
   this._cbDisplayWaypoints.UseVisualStyleBackColor = true;
   this._cbDisplayWaypoints.CheckedChanged += new System.EventHandler(this.OnDisplayWaypointsCheckedChanged);
   // 
   // _cbDisplayRoute
   // 
   resources.ApplyResources(this._cbDisplayRoute, "_cbDisplayRoute");
   this._cbDisplayRoute.Checked = true;
   this._cbDisplayRoute.CheckState = System.Windows.Forms.CheckState.Checked;
   this._hlpProvider.SetHelpKeyword(this._cbDisplayRoute, resources.GetString("_cbDisplayRoute.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._cbDisplayRoute, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_cbDisplayRoute.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._cbDisplayRoute, resources.GetString("_cbDisplayRoute.HelpString"));
   this._cbDisplayRoute.Name = "_cbDisplayRoute";
   this._hlpProvider.SetShowHelp(this._cbDisplayRoute, ((bool)(resources.GetObject("_cbDisplayRoute.ShowHelp"))));
   this._ttButtons.SetToolTip(this._cbDisplayRoute, resources.GetString("_cbDisplayRoute.ToolTip"));
   this._cbDisplayRoute.UseVisualStyleBackColor = true;
   this._cbDisplayRoute.CheckedChanged += new System.EventHandler(this.OnDisplayRouteCheckedChanged);
   // 
   // _npiMovement
   // 
   resources.ApplyResources(this._npiMovement, "_npiMovement");
   this._npiMovement.BackColor = System.Drawing.Color.White;
   this._npiMovement.Cursor = System.Windows.Forms.Cursors.Default;
   this._npiMovement.HeaderText = "  Bewegungsoptionen";
   this._hlpProvider.SetHelpKeyword(this._npiMovement, resources.GetString("_npiMovement.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._npiMovement, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_npiMovement.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._npiMovement, resources.GetString("_npiMovement.HelpString"));
   this._npiMovement.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgUpDown16;
   resources.ApplyResources(this._npiMovement.ItemPanel, "_npiMovement.ItemPanel");
   this._npiMovement.ItemPanel.Controls.Add(this._grpCameraDirection);
   this._npiMovement.ItemPanel.Controls.Add(this._grpCameraSpeed);
   this._npiMovement.ItemPanel.Controls.Add(this._grpHeight);
   this._hlpProvider.SetHelpKeyword(this._npiMovement.ItemPanel, resources.GetString("_npiMovement.ItemPanel.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._npiMovement.ItemPanel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_npiMovement.ItemPanel.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._npiMovement.ItemPanel, resources.GetString("_npiMovement.ItemPanel.HelpString"));
   this._npiMovement.ItemPanel.Name = "ItemPanel";
   this._hlpProvider.SetShowHelp(this._npiMovement.ItemPanel, ((bool)(resources.GetObject("_npiMovement.ItemPanel.ShowHelp"))));
   this._ttButtons.SetToolTip(this._npiMovement.ItemPanel, resources.GetString("_npiMovement.ItemPanel.ToolTip"));
   this._npiMovement.Name = "_npiMovement";
   this._hlpProvider.SetShowHelp(this._npiMovement, ((bool)(resources.GetObject("_npiMovement.ShowHelp"))));
   this._ttButtons.SetToolTip(this._npiMovement, resources.GetString("_npiMovement.ToolTip"));
   this._npiMovement.TooltipText = "  Bewegungsoptionen";
   // 
   // _grpCameraDirection
   // 
   resources.ApplyResources(this._grpCameraDirection, "_grpCameraDirection");
   this._grpCameraDirection.Controls.Add(this._radioLocationDirection);
   this._grpCameraDirection.Controls.Add(this._radioMovingDirection);
   this._hlpProvider.SetHelpKeyword(this._grpCameraDirection, resources.GetString("_grpCameraDirection.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._grpCameraDirection, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpCameraDirection.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._grpCameraDirection, resources.GetString("_grpCameraDirection.HelpString"));
   this._grpCameraDirection.Name = "_grpCameraDirection";
   this._hlpProvider.SetShowHelp(this._grpCameraDirection, ((bool)(resources.GetObject("_grpCameraDirection.ShowHelp"))));
   this._grpCameraDirection.TabStop = false;
   this._ttButtons.SetToolTip(this._grpCameraDirection, resources.GetString("_grpCameraDirection.ToolTip"));
   // 
   // _radioLocationDirection
   // 
   resources.ApplyResources(this._radioLocationDirection, "_radioLocationDirection");
   this._hlpProvider.SetHelpKeyword(this._radioLocationDirection, resources.GetString("_radioLocationDirection.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._radioLocationDirection, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_radioLocationDirection.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._radioLocationDirection, resources.GetString("_radioLocationDirection.HelpString"));
   this._radioLocationDirection.Name = "_radioLocationDirection";
   this._hlpProvider.SetShowHelp(this._radioLocationDirection, ((bool)(resources.GetObject("_radioLocationDirection.ShowHelp"))));
   this._ttButtons.SetToolTip(this._radioLocationDirection, resources.GetString("_radioLocationDirection.ToolTip"));
   this._radioLocationDirection.UseVisualStyleBackColor = true;
   // 
   // _radioMovingDirection
   // 
   resources.ApplyResources(this._radioMovingDirection, "_radioMovingDirection");
   this._radioMovingDirection.Checked = true;
   this._hlpProvider.SetHelpKeyword(this._radioMovingDirection, resources.GetString("_radioMovingDirection.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._radioMovingDirection, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_radioMovingDirection.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._radioMovingDirection, resources.GetString("_radioMovingDirection.HelpString"));
   this._radioMovingDirection.Name = "_radioMovingDirection";
   this._hlpProvider.SetShowHelp(this._radioMovingDirection, ((bool)(resources.GetObject("_radioMovingDirection.ShowHelp"))));
   this._radioMovingDirection.TabStop = true;
   this._ttButtons.SetToolTip(this._radioMovingDirection, resources.GetString("_radioMovingDirection.ToolTip"));
   this._radioMovingDirection.UseVisualStyleBackColor = true;
   // 
   // _grpCameraSpeed
   // 
   resources.ApplyResources(this._grpCameraSpeed, "_grpCameraSpeed");
   this._grpCameraSpeed.Controls.Add(this._lblSeconds);
   this._grpCameraSpeed.Controls.Add(this._rbFixedTime);
   this._grpCameraSpeed.Controls.Add(this._udRouteTime);
   this._grpCameraSpeed.Controls.Add(this.label3);
   this._grpCameraSpeed.Controls.Add(this._rbFixedSpeed);
   this._grpCameraSpeed.Controls.Add(this._udRouteSpeed);
   this._hlpProvider.SetHelpKeyword(this._grpCameraSpeed, resources.GetString("_grpCameraSpeed.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._grpCameraSpeed, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpCameraSpeed.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._grpCameraSpeed, resources.GetString("_grpCameraSpeed.HelpString"));
   this._grpCameraSpeed.Name = "_grpCameraSpeed";
   this._hlpProvider.SetShowHelp(this._grpCameraSpeed, ((bool)(resources.GetObject("_grpCameraSpeed.ShowHelp"))));
   this._grpCameraSpeed.TabStop = false;
   this._ttButtons.SetToolTip(this._grpCameraSpeed, resources.GetString("_grpCameraSpeed.ToolTip"));
   // 
   // _lblSeconds
   // 
   resources.ApplyResources(this._lblSeconds, "_lblSeconds");
   this._hlpProvider.SetHelpKeyword(this._lblSeconds, resources.GetString("_lblSeconds.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._lblSeconds, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblSeconds.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._lblSeconds, resources.GetString("_lblSeconds.HelpString"));
   this._lblSeconds.Name = "_lblSeconds";
   this._hlpProvider.SetShowHelp(this._lblSeconds, ((bool)(resources.GetObject("_lblSeconds.ShowHelp"))));
   this._ttButtons.SetToolTip(this._lblSeconds, resources.GetString("_lblSeconds.ToolTip"));
   // 
   // _rbFixedTime
   // 
   resources.ApplyResources(this._rbFixedTime, "_rbFixedTime");
   this._hlpProvider.SetHelpKeyword(this._rbFixedTime, resources.GetString("_rbFixedTime.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._rbFixedTime, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_rbFixedTime.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._rbFixedTime, resources.GetString("_rbFixedTime.HelpString"));
   this._rbFixedTime.Name = "_rbFixedTime";
   this._hlpProvider.SetShowHelp(this._rbFixedTime, ((bool)(resources.GetObject("_rbFixedTime.ShowHelp"))));
   this._rbFixedTime.TabStop = true;
   this._ttButtons.SetToolTip(this._rbFixedTime, resources.GetString("_rbFixedTime.ToolTip"));
   this._rbFixedTime.UseVisualStyleBackColor = true;
   // 
   // _udRouteTime
   // 
   resources.ApplyResources(this._udRouteTime, "_udRouteTime");
   this._udRouteTime.DecimalPlaces = 1;
   this._hlpProvider.SetHelpKeyword(this._udRouteTime, resources.GetString("_udRouteTime.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._udRouteTime, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_udRouteTime.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._udRouteTime, resources.GetString("_udRouteTime.HelpString"));
   this._udRouteTime.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
   this._udRouteTime.Name = "_udRouteTime";
   this._hlpProvider.SetShowHelp(this._udRouteTime, ((bool)(resources.GetObject("_udRouteTime.ShowHelp"))));
   this._ttButtons.SetToolTip(this._udRouteTime, resources.GetString("_udRouteTime.ToolTip"));
   this._udRouteTime.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
   this._udRouteTime.ValueChanged += new System.EventHandler(this.OnRouteTimeValueChanged);
   // 
   // label3
   // 
   resources.ApplyResources(this.label3, "label3");
   this._hlpProvider.SetHelpKeyword(this.label3, resources.GetString("label3.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this.label3, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label3.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this.label3, resources.GetString("label3.HelpString"));
   this.label3.Name = "label3";
   this._hlpProvider.SetShowHelp(this.label3, ((bool)(resources.GetObject("label3.ShowHelp"))));
   this._ttButtons.SetToolTip(this.label3, resources.GetString("label3.ToolTip"));
   // 
   // _rbFixedSpeed
   // 
   resources.ApplyResources(this._rbFixedSpeed, "_rbFixedSpeed");
   this._rbFixedSpeed.Checked = true;
   this._hlpProvider.SetHelpKeyword(this._rbFixedSpeed, resources.GetString("_rbFixedSpeed.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._rbFixedSpeed, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_rbFixedSpeed.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._rbFixedSpeed, resources.GetString("_rbFixedSpeed.HelpString"));
   this._rbFixedSpeed.Name = "_rbFixedSpeed";
   this._hlpProvider.SetShowHelp(this._rbFixedSpeed, ((bool)(resources.GetObject("_rbFixedSpeed.ShowHelp"))));
   this._rbFixedSpeed.TabStop = true;
   this._ttButtons.SetToolTip(this._rbFixedSpeed, resources.GetString("_rbFixedSpeed.ToolTip"));
   this._rbFixedSpeed.UseVisualStyleBackColor = true;
   this._rbFixedSpeed.CheckedChanged += new System.EventHandler(this.OnUseFixedSpeedCheckedChanged);
   // 
   // _udRouteSpeed
   // 
   resources.ApplyResources(this._udRouteSpeed, "_udRouteSpeed");
   this._udRouteSpeed.DecimalPlaces = 1;
   this._hlpProvider.SetHelpKeyword(this._udRouteSpeed, resources.GetString("_udRouteSpeed.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._udRouteSpeed, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_udRouteSpeed.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._udRouteSpeed, resources.GetString("_udRouteSpeed.HelpString"));
   this._udRouteSpeed.Maximum = new decimal(new int[] {
            int.MaxValue,
            0,
            0,
            0});
   this._udRouteSpeed.Name = "_udRouteSpeed";
   this._hlpProvider.SetShowHelp(this._udRouteSpeed, ((bool)(resources.GetObject("_udRouteSpeed.ShowHelp"))));
   this._ttButtons.SetToolTip(this._udRouteSpeed, resources.GetString("_udRouteSpeed.ToolTip"));
   this._udRouteSpeed.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
   this._udRouteSpeed.ValueChanged += new System.EventHandler(this.OnRouteSpeedValueChanged);
   // 
   // _grpHeight
   // 
   resources.ApplyResources(this._grpHeight, "_grpHeight");
   this._grpHeight.Controls.Add(this.label1);
   this._grpHeight.Controls.Add(this._cbUseFixedHeight);
   this._grpHeight.Controls.Add(this._udHeight);
   this._grpHeight.Controls.Add(this.label2);
   this._hlpProvider.SetHelpKeyword(this._grpHeight, resources.GetString("_grpHeight.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._grpHeight, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpHeight.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._grpHeight, resources.GetString("_grpHeight.HelpString"));
   this._grpHeight.Name = "_grpHeight";
   this._hlpProvider.SetShowHelp(this._grpHeight, ((bool)(resources.GetObject("_grpHeight.ShowHelp"))));
   this._grpHeight.TabStop = false;
   this._ttButtons.SetToolTip(this._grpHeight, resources.GetString("_grpHeight.ToolTip"));
   // 
   // label1
   // 
   resources.ApplyResources(this.label1, "label1");
   this._hlpProvider.SetHelpKeyword(this.label1, resources.GetString("label1.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this.label1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label1.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this.label1, resources.GetString("label1.HelpString"));
   this.label1.Name = "label1";
   this._hlpProvider.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
   this._ttButtons.SetToolTip(this.label1, resources.GetString("label1.ToolTip"));
   // 
   // _cbUseFixedHeight
   // 
   resources.ApplyResources(this._cbUseFixedHeight, "_cbUseFixedHeight");
   this._hlpProvider.SetHelpKeyword(this._cbUseFixedHeight, resources.GetString("_cbUseFixedHeight.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._cbUseFixedHeight, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_cbUseFixedHeight.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._cbUseFixedHeight, resources.GetString("_cbUseFixedHeight.HelpString"));
   this._cbUseFixedHeight.Name = "_cbUseFixedHeight";
   this._hlpProvider.SetShowHelp(this._cbUseFixedHeight, ((bool)(resources.GetObject("_cbUseFixedHeight.ShowHelp"))));
   this._ttButtons.SetToolTip(this._cbUseFixedHeight, resources.GetString("_cbUseFixedHeight.ToolTip"));
   this._cbUseFixedHeight.UseVisualStyleBackColor = true;
   this._cbUseFixedHeight.CheckedChanged += new System.EventHandler(this.OnMaintainHeightCheckedChanged);
   // 
   // _udHeight
   // 
   resources.ApplyResources(this._udHeight, "_udHeight");
   this._udHeight.DecimalPlaces = 2;
   this._hlpProvider.SetHelpKeyword(this._udHeight, resources.GetString("_udHeight.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._udHeight, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_udHeight.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._udHeight, resources.GetString("_udHeight.HelpString"));
   this._udHeight.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
   this._udHeight.Maximum = new decimal(new int[] {
            50,
            0,
            0,
            0});
   this._udHeight.Name = "_udHeight";
   this._hlpProvider.SetShowHelp(this._udHeight, ((bool)(resources.GetObject("_udHeight.ShowHelp"))));
   this._ttButtons.SetToolTip(this._udHeight, resources.GetString("_udHeight.ToolTip"));
   this._udHeight.Value = new decimal(new int[] {
            23,
            0,
            0,
            65536});
   this._udHeight.ValueChanged += new System.EventHandler(this.OnHeightValueChanged);
   // 
   // label2
   // 
   resources.ApplyResources(this.label2, "label2");
   this._hlpProvider.SetHelpKeyword(this.label2, resources.GetString("label2.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this.label2, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label2.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this.label2, resources.GetString("label2.HelpString"));
   this.label2.Name = "label2";
   this._hlpProvider.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));
   this._ttButtons.SetToolTip(this.label2, resources.GetString("label2.ToolTip"));
   // 
   // _npiRecording
   // 
   resources.ApplyResources(this._npiRecording, "_npiRecording");
   this._npiRecording.BackColor = System.Drawing.Color.White;
   this._npiRecording.HeaderText = "  Aufnahme";
   this._hlpProvider.SetHelpKeyword(this._npiRecording, resources.GetString("_npiRecording.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._npiRecording, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_npiRecording.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._npiRecording, resources.GetString("_npiRecording.HelpString"));
   this._npiRecording.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgFilm16;
   resources.ApplyResources(this._npiRecording.ItemPanel, "_npiRecording.ItemPanel");
   this._npiRecording.ItemPanel.Controls.Add(this._grpVideoSettings);
   this._npiRecording.ItemPanel.Controls.Add(this._grpControl);
   this._hlpProvider.SetHelpKeyword(this._npiRecording.ItemPanel, resources.GetString("_npiRecording.ItemPanel.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._npiRecording.ItemPanel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_npiRecording.ItemPanel.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._npiRecording.ItemPanel, resources.GetString("_npiRecording.ItemPanel.HelpString"));
   this._npiRecording.ItemPanel.Name = "ItemPanel";
   this._hlpProvider.SetShowHelp(this._npiRecording.ItemPanel, ((bool)(resources.GetObject("_npiRecording.ItemPanel.ShowHelp"))));
   this._ttButtons.SetToolTip(this._npiRecording.ItemPanel, resources.GetString("_npiRecording.ItemPanel.ToolTip"));
   this._npiRecording.Name = "_npiRecording";
   this._hlpProvider.SetShowHelp(this._npiRecording, ((bool)(resources.GetObject("_npiRecording.ShowHelp"))));
   this._ttButtons.SetToolTip(this._npiRecording, resources.GetString("_npiRecording.ToolTip"));
   this._npiRecording.TooltipText = "  Aufnahme";
   // 
   // _grpVideoSettings
   // 
   resources.ApplyResources(this._grpVideoSettings, "_grpVideoSettings");
   this._grpVideoSettings.Controls.Add(this._pnlWriterSettings);
   this._grpVideoSettings.Controls.Add(this.panel2);
   this._grpVideoSettings.Controls.Add(this._pnlOutput);
   this._hlpProvider.SetHelpKeyword(this._grpVideoSettings, resources.GetString("_grpVideoSettings.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._grpVideoSettings, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpVideoSettings.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._grpVideoSettings, resources.GetString("_grpVideoSettings.HelpString"));
   this._grpVideoSettings.Name = "_grpVideoSettings";
   this._hlpProvider.SetShowHelp(this._grpVideoSettings, ((bool)(resources.GetObject("_grpVideoSettings.ShowHelp"))));
   this._grpVideoSettings.TabStop = false;
   this._ttButtons.SetToolTip(this._grpVideoSettings, resources.GetString("_grpVideoSettings.ToolTip"));
   // 
   // _pnlWriterSettings
   // 
   resources.ApplyResources(this._pnlWriterSettings, "_pnlWriterSettings");
   this._pnlWriterSettings.Controls.Add(this._comboWriter);
   this._pnlWriterSettings.Controls.Add(this._btnConfigureCodec);
   this._hlpProvider.SetHelpKeyword(this._pnlWriterSettings, resources.GetString("_pnlWriterSettings.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._pnlWriterSettings, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pnlWriterSettings.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._pnlWriterSettings, resources.GetString("_pnlWriterSettings.HelpString"));
   this._pnlWriterSettings.Name = "_pnlWriterSettings";
   this._hlpProvider.SetShowHelp(this._pnlWriterSettings, ((bool)(resources.GetObject("_pnlWriterSettings.ShowHelp"))));
   this._ttButtons.SetToolTip(this._pnlWriterSettings, resources.GetString("_pnlWriterSettings.ToolTip"));
   // 
   // _comboWriter
   // 
   resources.ApplyResources(this._comboWriter, "_comboWriter");
   this._comboWriter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
   this._comboWriter.FormattingEnabled = true;
   this._hlpProvider.SetHelpKeyword(this._comboWriter, resources.GetString("_comboWriter.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._comboWriter, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_comboWriter.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._comboWriter, resources.GetString("_comboWriter.HelpString"));
   this._comboWriter.Name = "_comboWriter";
   this._hlpProvider.SetShowHelp(this._comboWriter, ((bool)(resources.GetObject("_comboWriter.ShowHelp"))));
   this._ttButtons.SetToolTip(this._comboWriter, resources.GetString("_comboWriter.ToolTip"));
   this._comboWriter.SelectedIndexChanged += new System.EventHandler(this.OnSelectedWriterChanged);
   // 
   // _btnConfigureCodec
   // 
   resources.ApplyResources(this._btnConfigureCodec, "_btnConfigureCodec");
   this._hlpProvider.SetHelpKeyword(this._btnConfigureCodec, resources.GetString("_btnConfigureCodec.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._btnConfigureCodec, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnConfigureCodec.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._btnConfigureCodec, resources.GetString("_btnConfigureCodec.HelpString"));
   this._btnConfigureCodec.Name = "_btnConfigureCodec";
   this._hlpProvider.SetShowHelp(this._btnConfigureCodec, ((bool)(resources.GetObject("_btnConfigureCodec.ShowHelp"))));
   this._ttButtons.SetToolTip(this._btnConfigureCodec, resources.GetString("_btnConfigureCodec.ToolTip"));
   this._btnConfigureCodec.UseVisualStyleBackColor = true;
   this._btnConfigureCodec.Click += new System.EventHandler(this.OnConfigureCodecBtnClick);
   // 
   // panel2
   // 
   resources.ApplyResources(this.panel2, "panel2");
   this.panel2.Controls.Add(this._lblPixelHeight);
   this.panel2.Controls.Add(this._lblPixelWidth);
   this.panel2.Controls.Add(this._udVideoHeight);
   this.panel2.Controls.Add(this.label6);
   this.panel2.Controls.Add(this.label7);
   this.panel2.Controls.Add(this._udVideoWidth);
   this._hlpProvider.SetHelpKeyword(this.panel2, resources.GetString("panel2.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this.panel2, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("panel2.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this.panel2, resources.GetString("panel2.HelpString"));
   this.panel2.Name = "panel2";
   this._hlpProvider.SetShowHelp(this.panel2, ((bool)(resources.GetObject("panel2.ShowHelp"))));
   this._ttButtons.SetToolTip(this.panel2, resources.GetString("panel2.ToolTip"));
   // 
   // _lblPixelHeight
   // 
   resources.ApplyResources(this._lblPixelHeight, "_lblPixelHeight");
   this._hlpProvider.SetHelpKeyword(this._lblPixelHeight, resources.GetString("_lblPixelHeight.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._lblPixelHeight, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblPixelHeight.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._lblPixelHeight, resources.GetString("_lblPixelHeight.HelpString"));
   this._lblPixelHeight.Name = "_lblPixelHeight";
   this._hlpProvider.SetShowHelp(this._lblPixelHeight, ((bool)(resources.GetObject("_lblPixelHeight.ShowHelp"))));
   this._ttButtons.SetToolTip(this._lblPixelHeight, resources.GetString("_lblPixelHeight.ToolTip"));
   // 
   // _lblPixelWidth
   // 
   resources.ApplyResources(this._lblPixelWidth, "_lblPixelWidth");
   this._hlpProvider.SetHelpKeyword(this._lblPixelWidth, resources.GetString("_lblPixelWidth.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._lblPixelWidth, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblPixelWidth.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._lblPixelWidth, resources.GetString("_lblPixelWidth.HelpString"));
   this._lblPixelWidth.Name = "_lblPixelWidth";
   this._hlpProvider.SetShowHelp(this._lblPixelWidth, ((bool)(resources.GetObject("_lblPixelWidth.ShowHelp"))));
   this._ttButtons.SetToolTip(this._lblPixelWidth, resources.GetString("_lblPixelWidth.ToolTip"));
   // 
   // _udVideoHeight
   // 
   resources.ApplyResources(this._udVideoHeight, "_udVideoHeight");
   this._hlpProvider.SetHelpKeyword(this._udVideoHeight, resources.GetString("_udVideoHeight.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._udVideoHeight, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_udVideoHeight.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._udVideoHeight, resources.GetString("_udVideoHeight.HelpString"));
   this._udVideoHeight.Maximum = new decimal(new int[] {
            3000,
            0,
            0,
            0});
   this._udVideoHeight.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            0});
   this._udVideoHeight.Name = "_udVideoHeight";
   this._hlpProvider.SetShowHelp(this._udVideoHeight, ((bool)(resources.GetObject("_udVideoHeight.ShowHelp"))));
   this._ttButtons.SetToolTip(this._udVideoHeight, resources.GetString("_udVideoHeight.ToolTip"));
   this._udVideoHeight.Value = new decimal(new int[] {
            480,
            0,
            0,
            0});
   // 
   // label6
   // 
   resources.ApplyResources(this.label6, "label6");
   this._hlpProvider.SetHelpKeyword(this.label6, resources.GetString("label6.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this.label6, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label6.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this.label6, resources.GetString("label6.HelpString"));
   this.label6.Name = "label6";
   this._hlpProvider.SetShowHelp(this.label6, ((bool)(resources.GetObject("label6.ShowHelp"))));
   this._ttButtons.SetToolTip(this.label6, resources.GetString("label6.ToolTip"));
   // 
   // label7
   // 
   resources.ApplyResources(this.label7, "label7");
   this._hlpProvider.SetHelpKeyword(this.label7, resources.GetString("label7.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this.label7, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label7.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this.label7, resources.GetString("label7.HelpString"));
   this.label7.Name = "label7";
   this._hlpProvider.SetShowHelp(this.label7, ((bool)(resources.GetObject("label7.ShowHelp"))));
   this._ttButtons.SetToolTip(this.label7, resources.GetString("label7.ToolTip"));
   // 
   // _udVideoWidth
   // 
   resources.ApplyResources(this._udVideoWidth, "_udVideoWidth");
   this._hlpProvider.SetHelpKeyword(this._udVideoWidth, resources.GetString("_udVideoWidth.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._udVideoWidth, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_udVideoWidth.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._udVideoWidth, resources.GetString("_udVideoWidth.HelpString"));
   this._udVideoWidth.Maximum = new decimal(new int[] {
            3000,
            0,
            0,
            0});
   this._udVideoWidth.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            0});
   this._udVideoWidth.Name = "_udVideoWidth";
   this._hlpProvider.SetShowHelp(this._udVideoWidth, ((bool)(resources.GetObject("_udVideoWidth.ShowHelp"))));
   this._ttButtons.SetToolTip(this._udVideoWidth, resources.GetString("_udVideoWidth.ToolTip"));
   this._udVideoWidth.Value = new decimal(new int[] {
            640,
            0,
            0,
            0});
   // 
   // _pnlOutput
   // 
   resources.ApplyResources(this._pnlOutput, "_pnlOutput");
   this._pnlOutput.Controls.Add(this._textOutput);
   this._pnlOutput.Controls.Add(this.panel4);
   this._pnlOutput.Controls.Add(this._lblOutput);
   this._hlpProvider.SetHelpKeyword(this._pnlOutput, resources.GetString("_pnlOutput.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._pnlOutput, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pnlOutput.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._pnlOutput, resources.GetString("_pnlOutput.HelpString"));
   this._pnlOutput.Name = "_pnlOutput";
   this._hlpProvider.SetShowHelp(this._pnlOutput, ((bool)(resources.GetObject("_pnlOutput.ShowHelp"))));
   this._ttButtons.SetToolTip(this._pnlOutput, resources.GetString("_pnlOutput.ToolTip"));
   // 
   // _textOutput
   // 
   resources.ApplyResources(this._textOutput, "_textOutput");
   this._hlpProvider.SetHelpKeyword(this._textOutput, resources.GetString("_textOutput.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._textOutput, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textOutput.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._textOutput, resources.GetString("_textOutput.HelpString"));
   this._textOutput.Name = "_textOutput";
   this._textOutput.ReadOnly = true;
   this._hlpProvider.SetShowHelp(this._textOutput, ((bool)(resources.GetObject("_textOutput.ShowHelp"))));
   this._ttButtons.SetToolTip(this._textOutput, resources.GetString("_textOutput.ToolTip"));
   // 
   // panel4
   // 
   resources.ApplyResources(this.panel4, "panel4");
   this.panel4.Controls.Add(this._btnChooseOutput);
   this._hlpProvider.SetHelpKeyword(this.panel4, resources.GetString("panel4.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this.panel4, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("panel4.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this.panel4, resources.GetString("panel4.HelpString"));
   this.panel4.Name = "panel4";
   this._hlpProvider.SetShowHelp(this.panel4, ((bool)(resources.GetObject("panel4.ShowHelp"))));
   this._ttButtons.SetToolTip(this.panel4, resources.GetString("panel4.ToolTip"));
   // 
   // _btnChooseOutput
   // 
   resources.ApplyResources(this._btnChooseOutput, "_btnChooseOutput");
   this._hlpProvider.SetHelpKeyword(this._btnChooseOutput, resources.GetString("_btnChooseOutput.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._btnChooseOutput, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnChooseOutput.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._btnChooseOutput, resources.GetString("_btnChooseOutput.HelpString"));
   this._btnChooseOutput.Name = "_btnChooseOutput";
   this._hlpProvider.SetShowHelp(this._btnChooseOutput, ((bool)(resources.GetObject("_btnChooseOutput.ShowHelp"))));
   this._ttButtons.SetToolTip(this._btnChooseOutput, resources.GetString("_btnChooseOutput.ToolTip"));
   this._btnChooseOutput.UseVisualStyleBackColor = true;
   this._btnChooseOutput.Click += new System.EventHandler(this.OnChooseOutputBtnClick);
   // 
   // _lblOutput
   // 
   resources.ApplyResources(this._lblOutput, "_lblOutput");
   this._hlpProvider.SetHelpKeyword(this._lblOutput, resources.GetString("_lblOutput.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._lblOutput, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblOutput.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._lblOutput, resources.GetString("_lblOutput.HelpString"));
   this._lblOutput.Name = "_lblOutput";
   this._hlpProvider.SetShowHelp(this._lblOutput, ((bool)(resources.GetObject("_lblOutput.ShowHelp"))));
   this._ttButtons.SetToolTip(this._lblOutput, resources.GetString("_lblOutput.ToolTip"));
   // 
   // _grpControl
   // 
   resources.ApplyResources(this._grpControl, "_grpControl");
   this._grpControl.Controls.Add(this._pnlProgress);
   this._grpControl.Controls.Add(this._pnlButtons);
   this._hlpProvider.SetHelpKeyword(this._grpControl, resources.GetString("_grpControl.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._grpControl, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpControl.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._grpControl, resources.GetString("_grpControl.HelpString"));
   this._grpControl.Name = "_grpControl";
   this._hlpProvider.SetShowHelp(this._grpControl, ((bool)(resources.GetObject("_grpControl.ShowHelp"))));
   this._grpControl.TabStop = false;
   this._ttButtons.SetToolTip(this._grpControl, resources.GetString("_grpControl.ToolTip"));
   // 
   // _pnlProgress
   // 
   resources.ApplyResources(this._pnlProgress, "_pnlProgress");
   this._pnlProgress.Controls.Add(this._pbRecording);
   this._pnlProgress.Controls.Add(this._lblStatus);
   this._hlpProvider.SetHelpKeyword(this._pnlProgress, resources.GetString("_pnlProgress.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._pnlProgress, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pnlProgress.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._pnlProgress, resources.GetString("_pnlProgress.HelpString"));
   this._pnlProgress.Name = "_pnlProgress";
   this._hlpProvider.SetShowHelp(this._pnlProgress, ((bool)(resources.GetObject("_pnlProgress.ShowHelp"))));
   this._ttButtons.SetToolTip(this._pnlProgress, resources.GetString("_pnlProgress.ToolTip"));
   // 
   // _pbRecording
   // 
   resources.ApplyResources(this._pbRecording, "_pbRecording");
   this._hlpProvider.SetHelpKeyword(this._pbRecording, resources.GetString("_pbRecording.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._pbRecording, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pbRecording.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._pbRecording, resources.GetString("_pbRecording.HelpString"));
   this._pbRecording.Maximum = 1000;
   this._pbRecording.Name = "_pbRecording";
   this._hlpProvider.SetShowHelp(this._pbRecording, ((bool)(resources.GetObject("_pbRecording.ShowHelp"))));
   this._pbRecording.Step = 1;
   this._pbRecording.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
   this._ttButtons.SetToolTip(this._pbRecording, resources.GetString("_pbRecording.ToolTip"));
   // 
   // _lblStatus
   // 
   resources.ApplyResources(this._lblStatus, "_lblStatus");
   this._hlpProvider.SetHelpKeyword(this._lblStatus, resources.GetString("_lblStatus.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._lblStatus, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblStatus.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._lblStatus, resources.GetString("_lblStatus.HelpString"));
   this._lblStatus.Name = "_lblStatus";
   this._hlpProvider.SetShowHelp(this._lblStatus, ((bool)(resources.GetObject("_lblStatus.ShowHelp"))));
   this._ttButtons.SetToolTip(this._lblStatus, resources.GetString("_lblStatus.ToolTip"));
   // 
   // _pnlButtons
   // 
   resources.ApplyResources(this._pnlButtons, "_pnlButtons");
   this._pnlButtons.Controls.Add(this._btnPlay);
   this._pnlButtons.Controls.Add(this._btnRecord);
   this._pnlButtons.Controls.Add(this._btnStop);
   this._hlpProvider.SetHelpKeyword(this._pnlButtons, resources.GetString("_pnlButtons.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._pnlButtons, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pnlButtons.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._pnlButtons, resources.GetString("_pnlButtons.HelpString"));
   this._pnlButtons.Name = "_pnlButtons";
   this._hlpProvider.SetShowHelp(this._pnlButtons, ((bool)(resources.GetObject("_pnlButtons.ShowHelp"))));
   this._ttButtons.SetToolTip(this._pnlButtons, resources.GetString("_pnlButtons.ToolTip"));
   // 
   // _btnPlay
   // 
   resources.ApplyResources(this._btnPlay, "_btnPlay");
   this._hlpProvider.SetHelpKeyword(this._btnPlay, resources.GetString("_btnPlay.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._btnPlay, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnPlay.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._btnPlay, resources.GetString("_btnPlay.HelpString"));
   this._btnPlay.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgPlay16;
   this._btnPlay.Name = "_btnPlay";
   this._hlpProvider.SetShowHelp(this._btnPlay, ((bool)(resources.GetObject("_btnPlay.ShowHelp"))));
   this._ttButtons.SetToolTip(this._btnPlay, resources.GetString("_btnPlay.ToolTip"));
   this._btnPlay.UseVisualStyleBackColor = true;
   this._btnPlay.Click += new System.EventHandler(this.OnStartBtnClick);
   // 
   // _btnRecord
   // 
   resources.ApplyResources(this._btnRecord, "_btnRecord");
   this._hlpProvider.SetHelpKeyword(this._btnRecord, resources.GetString("_btnRecord.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._btnRecord, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnRecord.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._btnRecord, resources.GetString("_btnRecord.HelpString"));
   this._btnRecord.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgRecord16;
   this._btnRecord.Name = "_btnRecord";
   this._hlpProvider.SetShowHelp(this._btnRecord, ((bool)(resources.GetObject("_btnRecord.ShowHelp"))));
   this._ttButtons.SetToolTip(this._btnRecord, resources.GetString("_btnRecord.ToolTip"));
   this._btnRecord.UseVisualStyleBackColor = true;
   this._btnRecord.Click += new System.EventHandler(this.OnRecordBtnClick);
   // 
   // _btnStop
   // 
   resources.ApplyResources(this._btnStop, "_btnStop");
   this._hlpProvider.SetHelpKeyword(this._btnStop, resources.GetString("_btnStop.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._btnStop, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnStop.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._btnStop, resources.GetString("_btnStop.HelpString"));
   this._btnStop.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgStop16;
   this._btnStop.Name = "_btnStop";
   this._hlpProvider.SetShowHelp(this._btnStop, ((bool)(resources.GetObject("_btnStop.ShowHelp"))));
   this._ttButtons.SetToolTip(this._btnStop, resources.GetString("_btnStop.ToolTip"));
   this._btnStop.UseVisualStyleBackColor = true;
   this._btnStop.Click += new System.EventHandler(this.OnStopBtnClick);
   // 
   // _npiLogos
   // 
   resources.ApplyResources(this._npiLogos, "_npiLogos");
   this._npiLogos.BackColor = System.Drawing.Color.White;
   this._npiLogos.HeaderText = "  Logos";
   this._hlpProvider.SetHelpKeyword(this._npiLogos, resources.GetString("_npiLogos.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._npiLogos, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_npiLogos.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._npiLogos, resources.GetString("_npiLogos.HelpString"));
   this._npiLogos.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgLogoPlacement16;
   resources.ApplyResources(this._npiLogos.ItemPanel, "_npiLogos.ItemPanel");
   this._npiLogos.ItemPanel.Controls.Add(this._gmlLogoVisibilityHint);
   this._npiLogos.ItemPanel.Controls.Add(this.panel6);
   this._npiLogos.ItemPanel.Controls.Add(this.panel5);
   this._hlpProvider.SetHelpKeyword(this._npiLogos.ItemPanel, resources.GetString("_npiLogos.ItemPanel.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._npiLogos.ItemPanel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_npiLogos.ItemPanel.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._npiLogos.ItemPanel, resources.GetString("_npiLogos.ItemPanel.HelpString"));
   this._npiLogos.ItemPanel.Name = "ItemPanel";
   this._hlpProvider.SetShowHelp(this._npiLogos.ItemPanel, ((bool)(resources.GetObject("_npiLogos.ItemPanel.ShowHelp"))));
   this._ttButtons.SetToolTip(this._npiLogos.ItemPanel, resources.GetString("_npiLogos.ItemPanel.ToolTip"));
   this._npiLogos.Name = "_npiLogos";
   this._hlpProvider.SetShowHelp(this._npiLogos, ((bool)(resources.GetObject("_npiLogos.ShowHelp"))));
   this._ttButtons.SetToolTip(this._npiLogos, resources.GetString("_npiLogos.ToolTip"));
   this._npiLogos.TooltipText = "  Logos";
   // 
   // _gmlLogoVisibilityHint
   // 
   resources.ApplyResources(this._gmlLogoVisibilityHint, "_gmlLogoVisibilityHint");
   this._hlpProvider.SetHelpKeyword(this._gmlLogoVisibilityHint, resources.GetString("_gmlLogoVisibilityHint.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._gmlLogoVisibilityHint, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_gmlLogoVisibilityHint.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._gmlLogoVisibilityHint, resources.GetString("_gmlLogoVisibilityHint.HelpString"));
   this._gmlLogoVisibilityHint.Name = "_gmlLogoVisibilityHint";
   this._hlpProvider.SetShowHelp(this._gmlLogoVisibilityHint, ((bool)(resources.GetObject("_gmlLogoVisibilityHint.ShowHelp"))));
   this._ttButtons.SetToolTip(this._gmlLogoVisibilityHint, resources.GetString("_gmlLogoVisibilityHint.ToolTip"));
   // 
   // panel6
   // 
   resources.ApplyResources(this.panel6, "panel6");
   this.panel6.Controls.Add(this.panel8);
   this.panel6.Controls.Add(this.panel7);
   this._hlpProvider.SetHelpKeyword(this.panel6, resources.GetString("panel6.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this.panel6, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("panel6.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this.panel6, resources.GetString("panel6.HelpString"));
   this.panel6.Name = "panel6";
   this._hlpProvider.SetShowHelp(this.panel6, ((bool)(resources.GetObject("panel6.ShowHelp"))));
   this._ttButtons.SetToolTip(this.panel6, resources.GetString("panel6.ToolTip"));
   // 
   // panel8
   // 
   resources.ApplyResources(this.panel8, "panel8");
   this.panel8.Controls.Add(this._pbPreview);
   this.panel8.Controls.Add(this._lblPreview);
   this._hlpProvider.SetHelpKeyword(this.panel8, resources.GetString("panel8.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this.panel8, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("panel8.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this.panel8, resources.GetString("panel8.HelpString"));
   this.panel8.Name = "panel8";
   this._hlpProvider.SetShowHelp(this.panel8, ((bool)(resources.GetObject("panel8.ShowHelp"))));
   this._ttButtons.SetToolTip(this.panel8, resources.GetString("panel8.ToolTip"));
   // 
   // _pbPreview
   // 
   resources.ApplyResources(this._pbPreview, "_pbPreview");
   this._pbPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
   this._hlpProvider.SetHelpKeyword(this._pbPreview, resources.GetString("_pbPreview.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._pbPreview, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pbPreview.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._pbPreview, resources.GetString("_pbPreview.HelpString"));
   this._pbPreview.Name = "_pbPreview";
   this._hlpProvider.SetShowHelp(this._pbPreview, ((bool)(resources.GetObject("_pbPreview.ShowHelp"))));
   this._pbPreview.TabStop = false;
   this._ttButtons.SetToolTip(this._pbPreview, resources.GetString("_pbPreview.ToolTip"));
   // 
   // _lblPreview
   // 
   resources.ApplyResources(this._lblPreview, "_lblPreview");
   this._hlpProvider.SetHelpKeyword(this._lblPreview, resources.GetString("_lblPreview.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._lblPreview, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblPreview.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._lblPreview, resources.GetString("_lblPreview.HelpString"));
   this._lblPreview.Name = "_lblPreview";
   this._hlpProvider.SetShowHelp(this._lblPreview, ((bool)(resources.GetObject("_lblPreview.ShowHelp"))));
   this._ttButtons.SetToolTip(this._lblPreview, resources.GetString("_lblPreview.ToolTip"));
   // 
   // panel7
   // 
   resources.ApplyResources(this.panel7, "panel7");
   this.panel7.Controls.Add(this._tloLogoPlacement);
   this.panel7.Controls.Add(this._lblPosition);
   this._hlpProvider.SetHelpKeyword(this.panel7, resources.GetString("panel7.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this.panel7, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("panel7.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this.panel7, resources.GetString("panel7.HelpString"));
   this.panel7.Name = "panel7";
   this._hlpProvider.SetShowHelp(this.panel7, ((bool)(resources.GetObject("panel7.ShowHelp"))));
   this._ttButtons.SetToolTip(this.panel7, resources.GetString("panel7.ToolTip"));
   // 
   // _tloLogoPlacement
   // 
   resources.ApplyResources(this._tloLogoPlacement, "_tloLogoPlacement");
   this._tloLogoPlacement.Controls.Add(this._cbBottomLeft, 0, 1);
   this._tloLogoPlacement.Controls.Add(this._cbTopRight, 1, 0);
   this._tloLogoPlacement.Controls.Add(this._cbBottomRight, 1, 1);
   this._hlpProvider.SetHelpKeyword(this._tloLogoPlacement, resources.GetString("_tloLogoPlacement.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._tloLogoPlacement, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tloLogoPlacement.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._tloLogoPlacement, resources.GetString("_tloLogoPlacement.HelpString"));
   this._tloLogoPlacement.Name = "_tloLogoPlacement";
   this._hlpProvider.SetShowHelp(this._tloLogoPlacement, ((bool)(resources.GetObject("_tloLogoPlacement.ShowHelp"))));
   this._ttButtons.SetToolTip(this._tloLogoPlacement, resources.GetString("_tloLogoPlacement.ToolTip"));
   // 
   // _cbBottomLeft
   // 
   resources.ApplyResources(this._cbBottomLeft, "_cbBottomLeft");
   this._hlpProvider.SetHelpKeyword(this._cbBottomLeft, resources.GetString("_cbBottomLeft.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._cbBottomLeft, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_cbBottomLeft.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._cbBottomLeft, resources.GetString("_cbBottomLeft.HelpString"));
   this._cbBottomLeft.Name = "_cbBottomLeft";
   this._hlpProvider.SetShowHelp(this._cbBottomLeft, ((bool)(resources.GetObject("_cbBottomLeft.ShowHelp"))));
   this._ttButtons.SetToolTip(this._cbBottomLeft, resources.GetString("_cbBottomLeft.ToolTip"));
   this._cbBottomLeft.UseVisualStyleBackColor = true;
   this._cbBottomLeft.Click += new System.EventHandler(this.OnLogoPositionCheckClick);
   // 
   // _cbTopRight
   // 
   resources.ApplyResources(this._cbTopRight, "_cbTopRight");
   this._hlpProvider.SetHelpKeyword(this._cbTopRight, resources.GetString("_cbTopRight.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._cbTopRight, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_cbTopRight.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._cbTopRight, resources.GetString("_cbTopRight.HelpString"));
   this._cbTopRight.Name = "_cbTopRight";
   this._hlpProvider.SetShowHelp(this._cbTopRight, ((bool)(resources.GetObject("_cbTopRight.ShowHelp"))));
   this._ttButtons.SetToolTip(this._cbTopRight, resources.GetString("_cbTopRight.ToolTip"));
   this._cbTopRight.UseVisualStyleBackColor = true;
   this._cbTopRight.Click += new System.EventHandler(this.OnLogoPositionCheckClick);
   // 
   // _cbBottomRight
   // 
   resources.ApplyResources(this._cbBottomRight, "_cbBottomRight");
   this._hlpProvider.SetHelpKeyword(this._cbBottomRight, resources.GetString("_cbBottomRight.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._cbBottomRight, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_cbBottomRight.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._cbBottomRight, resources.GetString("_cbBottomRight.HelpString"));
   this._cbBottomRight.Name = "_cbBottomRight";
   this._hlpProvider.SetShowHelp(this._cbBottomRight, ((bool)(resources.GetObject("_cbBottomRight.ShowHelp"))));
   this._ttButtons.SetToolTip(this._cbBottomRight, resources.GetString("_cbBottomRight.ToolTip"));
   this._cbBottomRight.UseVisualStyleBackColor = true;
   this._cbBottomRight.Click += new System.EventHandler(this.OnLogoPositionCheckClick);
   // 
   // _lblPosition
   // 
   resources.ApplyResources(this._lblPosition, "_lblPosition");
   this._hlpProvider.SetHelpKeyword(this._lblPosition, resources.GetString("_lblPosition.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._lblPosition, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblPosition.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._lblPosition, resources.GetString("_lblPosition.HelpString"));
   this._lblPosition.Name = "_lblPosition";
   this._hlpProvider.SetShowHelp(this._lblPosition, ((bool)(resources.GetObject("_lblPosition.ShowHelp"))));
   this._ttButtons.SetToolTip(this._lblPosition, resources.GetString("_lblPosition.ToolTip"));
   // 
   // panel5
   // 
   resources.ApplyResources(this.panel5, "panel5");
   this.panel5.Controls.Add(this._lbLogos);
   this.panel5.Controls.Add(this._floLogoButtons);
   this.panel5.Controls.Add(this._lblAvailableLogos);
   this.panel5.Controls.Add(this._gmlLogoPlacementHint);
   this._hlpProvider.SetHelpKeyword(this.panel5, resources.GetString("panel5.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this.panel5, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("panel5.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this.panel5, resources.GetString("panel5.HelpString"));
   this.panel5.Name = "panel5";
   this._hlpProvider.SetShowHelp(this.panel5, ((bool)(resources.GetObject("panel5.ShowHelp"))));
   this._ttButtons.SetToolTip(this.panel5, resources.GetString("panel5.ToolTip"));
   // 
   // _lbLogos
   // 
   resources.ApplyResources(this._lbLogos, "_lbLogos");
   this._lbLogos.FormattingEnabled = true;
   this._hlpProvider.SetHelpKeyword(this._lbLogos, resources.GetString("_lbLogos.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._lbLogos, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lbLogos.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._lbLogos, resources.GetString("_lbLogos.HelpString"));
   this._lbLogos.Name = "_lbLogos";
   this._hlpProvider.SetShowHelp(this._lbLogos, ((bool)(resources.GetObject("_lbLogos.ShowHelp"))));
   this._ttButtons.SetToolTip(this._lbLogos, resources.GetString("_lbLogos.ToolTip"));
   this._lbLogos.SelectedIndexChanged += new System.EventHandler(this.OnSelectedLogoChanged);
   // 
   // _floLogoButtons
   // 
   resources.ApplyResources(this._floLogoButtons, "_floLogoButtons");
   this._floLogoButtons.Controls.Add(this._btnLoadLogo);
   this._floLogoButtons.Controls.Add(this._btnRemoveLogo);
   this._hlpProvider.SetHelpKeyword(this._floLogoButtons, resources.GetString("_floLogoButtons.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._floLogoButtons, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_floLogoButtons.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._floLogoButtons, resources.GetString("_floLogoButtons.HelpString"));
   this._floLogoButtons.Name = "_floLogoButtons";
   this._hlpProvider.SetShowHelp(this._floLogoButtons, ((bool)(resources.GetObject("_floLogoButtons.ShowHelp"))));
   this._ttButtons.SetToolTip(this._floLogoButtons, resources.GetString("_floLogoButtons.ToolTip"));
   // 
   // _btnLoadLogo
   // 
   resources.ApplyResources(this._btnLoadLogo, "_btnLoadLogo");
   this._hlpProvider.SetHelpKeyword(this._btnLoadLogo, resources.GetString("_btnLoadLogo.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._btnLoadLogo, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnLoadLogo.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._btnLoadLogo, resources.GetString("_btnLoadLogo.HelpString"));
   this._btnLoadLogo.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgNavigatePlus16;
   this._btnLoadLogo.Name = "_btnLoadLogo";
   this._hlpProvider.SetShowHelp(this._btnLoadLogo, ((bool)(resources.GetObject("_btnLoadLogo.ShowHelp"))));
   this._ttButtons.SetToolTip(this._btnLoadLogo, resources.GetString("_btnLoadLogo.ToolTip"));
   this._btnLoadLogo.UseVisualStyleBackColor = true;
   this._btnLoadLogo.Click += new System.EventHandler(this.OnLoadLogoBtnClick);
   // 
   // _btnRemoveLogo
   // 
   resources.ApplyResources(this._btnRemoveLogo, "_btnRemoveLogo");
   this._hlpProvider.SetHelpKeyword(this._btnRemoveLogo, resources.GetString("_btnRemoveLogo.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._btnRemoveLogo, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnRemoveLogo.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._btnRemoveLogo, resources.GetString("_btnRemoveLogo.HelpString"));
   this._btnRemoveLogo.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgNavigateMinus16;
   this._btnRemoveLogo.Name = "_btnRemoveLogo";
   this._hlpProvider.SetShowHelp(this._btnRemoveLogo, ((bool)(resources.GetObject("_btnRemoveLogo.ShowHelp"))));
   this._ttButtons.SetToolTip(this._btnRemoveLogo, resources.GetString("_btnRemoveLogo.ToolTip"));
   this._btnRemoveLogo.UseVisualStyleBackColor = true;
   this._btnRemoveLogo.Click += new System.EventHandler(this.OnRemoveLogoBtnClick);
   // 
   // _lblAvailableLogos
   // 
   resources.ApplyResources(this._lblAvailableLogos, "_lblAvailableLogos");
   this._hlpProvider.SetHelpKeyword(this._lblAvailableLogos, resources.GetString("_lblAvailableLogos.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._lblAvailableLogos, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblAvailableLogos.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._lblAvailableLogos, resources.GetString("_lblAvailableLogos.HelpString"));
   this._lblAvailableLogos.Name = "_lblAvailableLogos";
   this._hlpProvider.SetShowHelp(this._lblAvailableLogos, ((bool)(resources.GetObject("_lblAvailableLogos.ShowHelp"))));
   this._ttButtons.SetToolTip(this._lblAvailableLogos, resources.GetString("_lblAvailableLogos.ToolTip"));
   // 
   // _gmlLogoPlacementHint
   // 
   resources.ApplyResources(this._gmlLogoPlacementHint, "_gmlLogoPlacementHint");
   this._hlpProvider.SetHelpKeyword(this._gmlLogoPlacementHint, resources.GetString("_gmlLogoPlacementHint.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._gmlLogoPlacementHint, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_gmlLogoPlacementHint.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._gmlLogoPlacementHint, resources.GetString("_gmlLogoPlacementHint.HelpString"));
   this._gmlLogoPlacementHint.Name = "_gmlLogoPlacementHint";
   this._hlpProvider.SetShowHelp(this._gmlLogoPlacementHint, ((bool)(resources.GetObject("_gmlLogoPlacementHint.ShowHelp"))));
   this._ttButtons.SetToolTip(this._gmlLogoPlacementHint, resources.GetString("_gmlLogoPlacementHint.ToolTip"));
   // 
   // _npiIntroExtro
   // 
   resources.ApplyResources(this._npiIntroExtro, "_npiIntroExtro");
   this._npiIntroExtro.BackColor = System.Drawing.Color.White;
   this._npiIntroExtro.HeaderText = "  Vor-/Abspann";
   this._hlpProvider.SetHelpKeyword(this._npiIntroExtro, resources.GetString("_npiIntroExtro.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._npiIntroExtro, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_npiIntroExtro.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._npiIntroExtro, resources.GetString("_npiIntroExtro.HelpString"));
   this._npiIntroExtro.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgIntroExtro16;
   resources.ApplyResources(this._npiIntroExtro.ItemPanel, "_npiIntroExtro.ItemPanel");
   this._npiIntroExtro.ItemPanel.Controls.Add(this._gmlCreditsResolutionInfo);
   this._npiIntroExtro.ItemPanel.Controls.Add(this._grpExtro);
   this._npiIntroExtro.ItemPanel.Controls.Add(this._grpIntro);
   this._hlpProvider.SetHelpKeyword(this._npiIntroExtro.ItemPanel, resources.GetString("_npiIntroExtro.ItemPanel.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._npiIntroExtro.ItemPanel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_npiIntroExtro.ItemPanel.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._npiIntroExtro.ItemPanel, resources.GetString("_npiIntroExtro.ItemPanel.HelpString"));
   this._npiIntroExtro.ItemPanel.Name = "ItemPanel";
   this._hlpProvider.SetShowHelp(this._npiIntroExtro.ItemPanel, ((bool)(resources.GetObject("_npiIntroExtro.ItemPanel.ShowHelp"))));
   this._ttButtons.SetToolTip(this._npiIntroExtro.ItemPanel, resources.GetString("_npiIntroExtro.ItemPanel.ToolTip"));
   this._npiIntroExtro.Name = "_npiIntroExtro";
   this._hlpProvider.SetShowHelp(this._npiIntroExtro, ((bool)(resources.GetObject("_npiIntroExtro.ShowHelp"))));
   this._ttButtons.SetToolTip(this._npiIntroExtro, resources.GetString("_npiIntroExtro.ToolTip"));
   this._npiIntroExtro.TooltipText = "  Vor-/Abspann";
   // 
   // _gmlCreditsResolutionInfo
   // 
   resources.ApplyResources(this._gmlCreditsResolutionInfo, "_gmlCreditsResolutionInfo");
   this._hlpProvider.SetHelpKeyword(this._gmlCreditsResolutionInfo, resources.GetString("_gmlCreditsResolutionInfo.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._gmlCreditsResolutionInfo, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_gmlCreditsResolutionInfo.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._gmlCreditsResolutionInfo, resources.GetString("_gmlCreditsResolutionInfo.HelpString"));
   this._gmlCreditsResolutionInfo.Name = "_gmlCreditsResolutionInfo";
   this._hlpProvider.SetShowHelp(this._gmlCreditsResolutionInfo, ((bool)(resources.GetObject("_gmlCreditsResolutionInfo.ShowHelp"))));
   this._ttButtons.SetToolTip(this._gmlCreditsResolutionInfo, resources.GetString("_gmlCreditsResolutionInfo.ToolTip"));
   // 
   // _grpExtro
   // 
   resources.ApplyResources(this._grpExtro, "_grpExtro");
   this._grpExtro.Controls.Add(this._pnlExtro);
   this._grpExtro.Controls.Add(this._cbUseExtro);
   this._grpExtro.Controls.Add(this._pnlExtroDuration);
   this._hlpProvider.SetHelpKeyword(this._grpExtro, resources.GetString("_grpExtro.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._grpExtro, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpExtro.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._grpExtro, resources.GetString("_grpExtro.HelpString"));
   this._grpExtro.Name = "_grpExtro";
   this._hlpProvider.SetShowHelp(this._grpExtro, ((bool)(resources.GetObject("_grpExtro.ShowHelp"))));
   this._grpExtro.TabStop = false;
   this._ttButtons.SetToolTip(this._grpExtro, resources.GetString("_grpExtro.ToolTip"));
   // 
   // _pnlExtro
   // 
   resources.ApplyResources(this._pnlExtro, "_pnlExtro");
   this._pnlExtro.Controls.Add(this._pbExtro);
   this._pnlExtro.Controls.Add(this._pnlExtroButton);
   this._hlpProvider.SetHelpKeyword(this._pnlExtro, resources.GetString("_pnlExtro.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._pnlExtro, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pnlExtro.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._pnlExtro, resources.GetString("_pnlExtro.HelpString"));
   this._pnlExtro.Name = "_pnlExtro";
   this._hlpProvider.SetShowHelp(this._pnlExtro, ((bool)(resources.GetObject("_pnlExtro.ShowHelp"))));
   this._ttButtons.SetToolTip(this._pnlExtro, resources.GetString("_pnlExtro.ToolTip"));
   // 
   // _pbExtro
   // 
   resources.ApplyResources(this._pbExtro, "_pbExtro");
   this._pbExtro.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
   this._hlpProvider.SetHelpKeyword(this._pbExtro, resources.GetString("_pbExtro.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._pbExtro, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pbExtro.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._pbExtro, resources.GetString("_pbExtro.HelpString"));
   this._pbExtro.Name = "_pbExtro";
   this._hlpProvider.SetShowHelp(this._pbExtro, ((bool)(resources.GetObject("_pbExtro.ShowHelp"))));
   this._pbExtro.TabStop = false;
   this._ttButtons.SetToolTip(this._pbExtro, resources.GetString("_pbExtro.ToolTip"));
   // 
   // _pnlExtroButton
   // 
   resources.ApplyResources(this._pnlExtroButton, "_pnlExtroButton");
   this._pnlExtroButton.Controls.Add(this._btnBrowseExtro);
   this._hlpProvider.SetHelpKeyword(this._pnlExtroButton, resources.GetString("_pnlExtroButton.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._pnlExtroButton, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pnlExtroButton.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._pnlExtroButton, resources.GetString("_pnlExtroButton.HelpString"));
   this._pnlExtroButton.Name = "_pnlExtroButton";
   this._hlpProvider.SetShowHelp(this._pnlExtroButton, ((bool)(resources.GetObject("_pnlExtroButton.ShowHelp"))));
   this._ttButtons.SetToolTip(this._pnlExtroButton, resources.GetString("_pnlExtroButton.ToolTip"));
   // 
   // _btnBrowseExtro
   // 
   resources.ApplyResources(this._btnBrowseExtro, "_btnBrowseExtro");
   this._hlpProvider.SetHelpKeyword(this._btnBrowseExtro, resources.GetString("_btnBrowseExtro.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._btnBrowseExtro, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnBrowseExtro.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._btnBrowseExtro, resources.GetString("_btnBrowseExtro.HelpString"));
   this._btnBrowseExtro.Name = "_btnBrowseExtro";
   this._hlpProvider.SetShowHelp(this._btnBrowseExtro, ((bool)(resources.GetObject("_btnBrowseExtro.ShowHelp"))));
   this._ttButtons.SetToolTip(this._btnBrowseExtro, resources.GetString("_btnBrowseExtro.ToolTip"));
   this._btnBrowseExtro.UseVisualStyleBackColor = true;
   this._btnBrowseExtro.Click += new System.EventHandler(this.OnChooseExtroBtnClick);
   // 
   // _cbUseExtro
   // 
   resources.ApplyResources(this._cbUseExtro, "_cbUseExtro");
   this._hlpProvider.SetHelpKeyword(this._cbUseExtro, resources.GetString("_cbUseExtro.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._cbUseExtro, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_cbUseExtro.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._cbUseExtro, resources.GetString("_cbUseExtro.HelpString"));
   this._cbUseExtro.Name = "_cbUseExtro";
   this._hlpProvider.SetShowHelp(this._cbUseExtro, ((bool)(resources.GetObject("_cbUseExtro.ShowHelp"))));
   this._ttButtons.SetToolTip(this._cbUseExtro, resources.GetString("_cbUseExtro.ToolTip"));
   this._cbUseExtro.UseVisualStyleBackColor = true;
   this._cbUseExtro.Click += new System.EventHandler(this.OnUseExtroCheckClick);
   // 
   // _pnlExtroDuration
   // 
   resources.ApplyResources(this._pnlExtroDuration, "_pnlExtroDuration");
   this._pnlExtroDuration.Controls.Add(this._lblExtroSeconds);
   this._pnlExtroDuration.Controls.Add(this._udExtroDuration);
   this._pnlExtroDuration.Controls.Add(this._lblExtroDuration);
   this._hlpProvider.SetHelpKeyword(this._pnlExtroDuration, resources.GetString("_pnlExtroDuration.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._pnlExtroDuration, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pnlExtroDuration.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._pnlExtroDuration, resources.GetString("_pnlExtroDuration.HelpString"));
   this._pnlExtroDuration.Name = "_pnlExtroDuration";
   this._hlpProvider.SetShowHelp(this._pnlExtroDuration, ((bool)(resources.GetObject("_pnlExtroDuration.ShowHelp"))));
   this._ttButtons.SetToolTip(this._pnlExtroDuration, resources.GetString("_pnlExtroDuration.ToolTip"));
   // 
   // _lblExtroSeconds
   // 
   resources.ApplyResources(this._lblExtroSeconds, "_lblExtroSeconds");
   this._hlpProvider.SetHelpKeyword(this._lblExtroSeconds, resources.GetString("_lblExtroSeconds.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._lblExtroSeconds, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblExtroSeconds.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._lblExtroSeconds, resources.GetString("_lblExtroSeconds.HelpString"));
   this._lblExtroSeconds.Name = "_lblExtroSeconds";
   this._hlpProvider.SetShowHelp(this._lblExtroSeconds, ((bool)(resources.GetObject("_lblExtroSeconds.ShowHelp"))));
   this._ttButtons.SetToolTip(this._lblExtroSeconds, resources.GetString("_lblExtroSeconds.ToolTip"));
   // 
   // _udExtroDuration
   // 
   resources.ApplyResources(this._udExtroDuration, "_udExtroDuration");
   this._udExtroDuration.DecimalPlaces = 1;
   this._hlpProvider.SetHelpKeyword(this._udExtroDuration, resources.GetString("_udExtroDuration.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._udExtroDuration, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_udExtroDuration.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._udExtroDuration, resources.GetString("_udExtroDuration.HelpString"));
   this._udExtroDuration.Maximum = new decimal(new int[] {
            120,
            0,
            0,
            0});
   this._udExtroDuration.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            65536});
   this._udExtroDuration.Name = "_udExtroDuration";
   this._hlpProvider.SetShowHelp(this._udExtroDuration, ((bool)(resources.GetObject("_udExtroDuration.ShowHelp"))));
   this._ttButtons.SetToolTip(this._udExtroDuration, resources.GetString("_udExtroDuration.ToolTip"));
   this._udExtroDuration.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
   // 
   // _lblExtroDuration
   // 
   resources.ApplyResources(this._lblExtroDuration, "_lblExtroDuration");
   this._hlpProvider.SetHelpKeyword(this._lblExtroDuration, resources.GetString("_lblExtroDuration.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._lblExtroDuration, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblExtroDuration.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._lblExtroDuration, resources.GetString("_lblExtroDuration.HelpString"));
   this._lblExtroDuration.Name = "_lblExtroDuration";
   this._hlpProvider.SetShowHelp(this._lblExtroDuration, ((bool)(resources.GetObject("_lblExtroDuration.ShowHelp"))));
   this._ttButtons.SetToolTip(this._lblExtroDuration, resources.GetString("_lblExtroDuration.ToolTip"));
   // 
   // _grpIntro
   // 
   resources.ApplyResources(this._grpIntro, "_grpIntro");
   this._grpIntro.Controls.Add(this._pnlIntro);
   this._grpIntro.Controls.Add(this._cbUseIntro);
   this._grpIntro.Controls.Add(this._pnlIntroDuration);
   this._hlpProvider.SetHelpKeyword(this._grpIntro, resources.GetString("_grpIntro.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._grpIntro, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpIntro.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._grpIntro, resources.GetString("_grpIntro.HelpString"));
   this._grpIntro.Name = "_grpIntro";
   this._hlpProvider.SetShowHelp(this._grpIntro, ((bool)(resources.GetObject("_grpIntro.ShowHelp"))));
   this._grpIntro.TabStop = false;
   this._ttButtons.SetToolTip(this._grpIntro, resources.GetString("_grpIntro.ToolTip"));
   // 
   // _pnlIntro
   // 
   resources.ApplyResources(this._pnlIntro, "_pnlIntro");
   this._pnlIntro.Controls.Add(this._pbIntro);
   this._pnlIntro.Controls.Add(this._pnlIntroButton);
   this._hlpProvider.SetHelpKeyword(this._pnlIntro, resources.GetString("_pnlIntro.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._pnlIntro, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pnlIntro.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._pnlIntro, resources.GetString("_pnlIntro.HelpString"));
   this._pnlIntro.Name = "_pnlIntro";
   this._hlpProvider.SetShowHelp(this._pnlIntro, ((bool)(resources.GetObject("_pnlIntro.ShowHelp"))));
   this._ttButtons.SetToolTip(this._pnlIntro, resources.GetString("_pnlIntro.ToolTip"));
   // 
   // _pbIntro
   // 
   resources.ApplyResources(this._pbIntro, "_pbIntro");
   this._pbIntro.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
   this._hlpProvider.SetHelpKeyword(this._pbIntro, resources.GetString("_pbIntro.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._pbIntro, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pbIntro.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._pbIntro, resources.GetString("_pbIntro.HelpString"));
   this._pbIntro.Name = "_pbIntro";
   this._hlpProvider.SetShowHelp(this._pbIntro, ((bool)(resources.GetObject("_pbIntro.ShowHelp"))));
   this._pbIntro.TabStop = false;
   this._ttButtons.SetToolTip(this._pbIntro, resources.GetString("_pbIntro.ToolTip"));
   // 
   // _pnlIntroButton
   // 
   resources.ApplyResources(this._pnlIntroButton, "_pnlIntroButton");
   this._pnlIntroButton.Controls.Add(this._btnBrowseInput);
   this._hlpProvider.SetHelpKeyword(this._pnlIntroButton, resources.GetString("_pnlIntroButton.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._pnlIntroButton, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pnlIntroButton.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._pnlIntroButton, resources.GetString("_pnlIntroButton.HelpString"));
   this._pnlIntroButton.Name = "_pnlIntroButton";
   this._hlpProvider.SetShowHelp(this._pnlIntroButton, ((bool)(resources.GetObject("_pnlIntroButton.ShowHelp"))));
   this._ttButtons.SetToolTip(this._pnlIntroButton, resources.GetString("_pnlIntroButton.ToolTip"));
   // 
   // _btnBrowseInput
   // 
   resources.ApplyResources(this._btnBrowseInput, "_btnBrowseInput");
   this._hlpProvider.SetHelpKeyword(this._btnBrowseInput, resources.GetString("_btnBrowseInput.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._btnBrowseInput, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnBrowseInput.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._btnBrowseInput, resources.GetString("_btnBrowseInput.HelpString"));
   this._btnBrowseInput.Name = "_btnBrowseInput";
   this._hlpProvider.SetShowHelp(this._btnBrowseInput, ((bool)(resources.GetObject("_btnBrowseInput.ShowHelp"))));
   this._ttButtons.SetToolTip(this._btnBrowseInput, resources.GetString("_btnBrowseInput.ToolTip"));
   this._btnBrowseInput.UseVisualStyleBackColor = true;
   this._btnBrowseInput.Click += new System.EventHandler(this.OnChooseIntroBtnClick);
   // 
   // _cbUseIntro
   // 
   resources.ApplyResources(this._cbUseIntro, "_cbUseIntro");
   this._hlpProvider.SetHelpKeyword(this._cbUseIntro, resources.GetString("_cbUseIntro.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._cbUseIntro, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_cbUseIntro.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._cbUseIntro, resources.GetString("_cbUseIntro.HelpString"));
   this._cbUseIntro.Name = "_cbUseIntro";
   this._hlpProvider.SetShowHelp(this._cbUseIntro, ((bool)(resources.GetObject("_cbUseIntro.ShowHelp"))));
   this._ttButtons.SetToolTip(this._cbUseIntro, resources.GetString("_cbUseIntro.ToolTip"));
   this._cbUseIntro.UseVisualStyleBackColor = true;
   this._cbUseIntro.Click += new System.EventHandler(this.OnUseIntroCheckClick);
   // 
   // _pnlIntroDuration
   // 
   resources.ApplyResources(this._pnlIntroDuration, "_pnlIntroDuration");
   this._pnlIntroDuration.Controls.Add(this._lblIntroSeconds);
   this._pnlIntroDuration.Controls.Add(this._udIntroDuration);
   this._pnlIntroDuration.Controls.Add(this._lblIntroDuration);
   this._hlpProvider.SetHelpKeyword(this._pnlIntroDuration, resources.GetString("_pnlIntroDuration.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._pnlIntroDuration, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pnlIntroDuration.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._pnlIntroDuration, resources.GetString("_pnlIntroDuration.HelpString"));
   this._pnlIntroDuration.Name = "_pnlIntroDuration";
   this._hlpProvider.SetShowHelp(this._pnlIntroDuration, ((bool)(resources.GetObject("_pnlIntroDuration.ShowHelp"))));
   this._ttButtons.SetToolTip(this._pnlIntroDuration, resources.GetString("_pnlIntroDuration.ToolTip"));
   // 
   // _lblIntroSeconds
   // 
   resources.ApplyResources(this._lblIntroSeconds, "_lblIntroSeconds");
   this._hlpProvider.SetHelpKeyword(this._lblIntroSeconds, resources.GetString("_lblIntroSeconds.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._lblIntroSeconds, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblIntroSeconds.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._lblIntroSeconds, resources.GetString("_lblIntroSeconds.HelpString"));
   this._lblIntroSeconds.Name = "_lblIntroSeconds";
   this._hlpProvider.SetShowHelp(this._lblIntroSeconds, ((bool)(resources.GetObject("_lblIntroSeconds.ShowHelp"))));
   this._ttButtons.SetToolTip(this._lblIntroSeconds, resources.GetString("_lblIntroSeconds.ToolTip"));
   // 
   // _udIntroDuration
   // 
   resources.ApplyResources(this._udIntroDuration, "_udIntroDuration");
   this._udIntroDuration.DecimalPlaces = 1;
   this._hlpProvider.SetHelpKeyword(this._udIntroDuration, resources.GetString("_udIntroDuration.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._udIntroDuration, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_udIntroDuration.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._udIntroDuration, resources.GetString("_udIntroDuration.HelpString"));
   this._udIntroDuration.Maximum = new decimal(new int[] {
            120,
            0,
            0,
            0});
   this._udIntroDuration.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            65536});
   this._udIntroDuration.Name = "_udIntroDuration";
   this._hlpProvider.SetShowHelp(this._udIntroDuration, ((bool)(resources.GetObject("_udIntroDuration.ShowHelp"))));
   this._ttButtons.SetToolTip(this._udIntroDuration, resources.GetString("_udIntroDuration.ToolTip"));
   this._udIntroDuration.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
   // 
   // _lblIntroDuration
   // 
   resources.ApplyResources(this._lblIntroDuration, "_lblIntroDuration");
   this._hlpProvider.SetHelpKeyword(this._lblIntroDuration, resources.GetString("_lblIntroDuration.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._lblIntroDuration, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblIntroDuration.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._lblIntroDuration, resources.GetString("_lblIntroDuration.HelpString"));
   this._lblIntroDuration.Name = "_lblIntroDuration";
   this._hlpProvider.SetShowHelp(this._lblIntroDuration, ((bool)(resources.GetObject("_lblIntroDuration.ShowHelp"))));
   this._ttButtons.SetToolTip(this._lblIntroDuration, resources.GetString("_lblIntroDuration.ToolTip"));
   // 
   // _npRecorder
   // 
   resources.ApplyResources(this._npRecorder, "_npRecorder");
   this._npRecorder.Controls.Add(this._npiRoute);
   this._npRecorder.Controls.Add(this._npiMovement);
   this._npRecorder.Controls.Add(this._npiLogos);
   this._npRecorder.Controls.Add(this._npiIntroExtro);
   this._npRecorder.Controls.Add(this._npiRecording);
   this._hlpProvider.SetHelpKeyword(this._npRecorder, resources.GetString("_npRecorder.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this._npRecorder, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_npRecorder.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this._npRecorder, resources.GetString("_npRecorder.HelpString"));
   this._npRecorder.Items.Add(this._npiRoute);
   this._npRecorder.Items.Add(this._npiMovement);
   this._npRecorder.Items.Add(this._npiLogos);
   this._npRecorder.Items.Add(this._npiIntroExtro);
   this._npRecorder.Items.Add(this._npiRecording);
   this._npRecorder.Name = "_npRecorder";
   this._hlpProvider.SetShowHelp(this._npRecorder, ((bool)(resources.GetObject("_npRecorder.ShowHelp"))));
   this._ttButtons.SetToolTip(this._npRecorder, resources.GetString("_npRecorder.ToolTip"));
   this._npRecorder.VIBlendTheme = VIBlend.Utilities.VIBLEND_THEME.OFFICE2013;
   // 
   // RecorderForm
   // 
   resources.ApplyResources(this, "$this");
   this.Controls.Add(this._npRecorder);
   this.Description = "Videoaufzeichnung von Kameraflügen";
   this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
   this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
   this._hlpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
   this.Name = "RecorderForm";
   this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
   this._ttButtons.SetToolTip(this, resources.GetString("$this.ToolTip"));
   this.DockStateChanged += new System.EventHandler(this.OnDockStateChanged);
   this.VisibleChanged += new System.EventHandler(this.OnFormVisibleChanged);
   this.Controls.SetChildIndex(this._npRecorder, 0);
   this._npiRoute.ItemPanel.ResumeLayout(false);
   this._npiRoute.ResumeLayout(false);
   ((System.ComponentModel.ISupportInitialize)(this._gvWaypoints)).EndInit();
   this._floWaypointButtons.ResumeLayout(false);
   this._pnlRouteLength.ResumeLayout(false);
   this._pnlDisplayOptions.ResumeLayout(false);
   this._pnlDisplayOptions.PerformLayout();
   this._npiMovement.ItemPanel.ResumeLayout(false);
   this._npiMovement.ResumeLayout(false);
   this._grpCameraDirection.ResumeLayout(false);
   this._grpCameraDirection.PerformLayout();
   this._grpCameraSpeed.ResumeLayout(false);
   this._grpCameraSpeed.PerformLayout();
   ((System.ComponentModel.ISupportInitialize)(this._udRouteTime)).EndInit();
   ((System.ComponentModel.ISupportInitialize)(this._udRouteSpeed)).EndInit();
   this._grpHeight.ResumeLayout(false);
   this._grpHeight.PerformLayout();
   ((System.ComponentModel.ISupportInitialize)(this._udHeight)).EndInit();
   this._npiRecording.ItemPanel.ResumeLayout(false);
   this._npiRecording.ResumeLayout(false);
   this._grpVideoSettings.ResumeLayout(false);
   this._pnlWriterSettings.ResumeLayout(false);
   this.panel2.ResumeLayout(false);
   this.panel2.PerformLayout();
   ((System.ComponentModel.ISupportInitialize)(this._udVideoHeight)).EndInit();
   ((System.ComponentModel.ISupportInitialize)(this._udVideoWidth)).EndInit();
   this._pnlOutput.ResumeLayout(false);
   this._pnlOutput.PerformLayout();
   this.panel4.ResumeLayout(false);
   this._grpControl.ResumeLayout(false);
   this._pnlProgress.ResumeLayout(false);
   this._pnlButtons.ResumeLayout(false);
   this._npiLogos.ItemPanel.ResumeLayout(false);
   this._npiLogos.ResumeLayout(false);
   this.panel6.ResumeLayout(false);
   this.panel8.ResumeLayout(false);
   this.panel8.PerformLayout();
   ((System.ComponentModel.ISupportInitialize)(this._pbPreview)).EndInit();
   this.panel7.ResumeLayout(false);
   this.panel7.PerformLayout();
   this._tloLogoPlacement.ResumeLayout(false);
   this._tloLogoPlacement.PerformLayout();
   this.panel5.ResumeLayout(false);
   this.panel5.PerformLayout();
   this._floLogoButtons.ResumeLayout(false);
   this._npiIntroExtro.ItemPanel.ResumeLayout(false);
   this._npiIntroExtro.ResumeLayout(false);
   this._grpExtro.ResumeLayout(false);
   this._grpExtro.PerformLayout();
   this._pnlExtro.ResumeLayout(false);
   ((System.ComponentModel.ISupportInitialize)(this._pbExtro)).EndInit();
   this._pnlExtroButton.ResumeLayout(false);
   this._pnlExtroDuration.ResumeLayout(false);
   ((System.ComponentModel.ISupportInitialize)(this._udExtroDuration)).EndInit();
   this._grpIntro.ResumeLayout(false);
   this._grpIntro.PerformLayout();
   this._pnlIntro.ResumeLayout(false);
   ((System.ComponentModel.ISupportInitialize)(this._pbIntro)).EndInit();
   this._pnlIntroButton.ResumeLayout(false);
   this._pnlIntroDuration.ResumeLayout(false);
   ((System.ComponentModel.ISupportInitialize)(this._udIntroDuration)).EndInit();
   this._npRecorder.ResumeLayout(false);
   this.ResumeLayout(false);
   this.PerformLayout();
  }
 }
}
