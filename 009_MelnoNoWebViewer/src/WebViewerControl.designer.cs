namespace MelnoNo.WebViewer
{
    /// <summary>
    /// The CityViewer UserControl.
    /// </summary>
    public partial class WebViewerControl :
        System.Windows.Forms.UserControl,
        global::WebViewer.IWebViewerNETEvents,
        global::WebViewer.IObjectSafety,
        global::WebViewer.IWebViewerAccess,
        Shared.ProxyClient.XML.IBrowserProxy,
        ICityViewerControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.ToolStripLabel m_lblEasting;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebViewerControl));
            System.Windows.Forms.ToolStripLabel m_lblNorthing;
            System.Windows.Forms.ToolStripLabel m_lblHeight;
            this._tscMainContainer = new System.Windows.Forms.ToolStripContainer();
            this._stripMainMenu = new System.Windows.Forms.MenuStrip();
            this._menuFile = new System.Windows.Forms.ToolStripMenuItem();
            this.m_itemFind = new System.Windows.Forms.ToolStripMenuItem();
            this._itemOpen = new System.Windows.Forms.ToolStripMenuItem();
            this._itemClose = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this._itemScreenshot = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this._menuModel = new System.Windows.Forms.ToolStripMenuItem();
            this._itemModelInfo = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem12 = new System.Windows.Forms.ToolStripSeparator();
            this._itemLayerSelection = new System.Windows.Forms.ToolStripMenuItem();
            this._menuDisplay = new System.Windows.Forms.ToolStripMenuItem();
            this._itemDisplayOptions = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem9 = new System.Windows.Forms.ToolStripSeparator();
            this._itemDisplayMode = new System.Windows.Forms.ToolStripMenuItem();
            this._itemSolid = new System.Windows.Forms.ToolStripMenuItem();
            this._itemWireframe = new System.Windows.Forms.ToolStripMenuItem();
            this._itemVertices = new System.Windows.Forms.ToolStripMenuItem();
            this._itemFaceOrientation = new System.Windows.Forms.ToolStripMenuItem();
            this._itemShowFrontFaces = new System.Windows.Forms.ToolStripMenuItem();
            this._itemShowBackFaces = new System.Windows.Forms.ToolStripMenuItem();
            this._itemShowFrontAndBackFaces = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this._itemShowAddressInfo = new System.Windows.Forms.ToolStripMenuItem();
            this._itemShowCompass = new System.Windows.Forms.ToolStripMenuItem();
            this._itemShowLegend = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem14 = new System.Windows.Forms.ToolStripSeparator();
            this._itemAlwaysOnTop = new System.Windows.Forms.ToolStripMenuItem();
            this._menuCamera = new System.Windows.Forms.ToolStripMenuItem();
            this._itemControls = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            this._itemPlanePerspective = new System.Windows.Forms.ToolStripMenuItem();
            this._itemPedPerspective = new System.Windows.Forms.ToolStripMenuItem();
            this._itemOrtho = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem13 = new System.Windows.Forms.ToolStripSeparator();
            this._itemResetCam = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem8 = new System.Windows.Forms.ToolStripSeparator();
            this._itemCollision = new System.Windows.Forms.ToolStripMenuItem();
            this._menuTools = new System.Windows.Forms.ToolStripMenuItem();
            this._itemToolbars = new System.Windows.Forms.ToolStripMenuItem();
            this._itemDisplayBar = new System.Windows.Forms.ToolStripMenuItem();
            this._itemLocationBar = new System.Windows.Forms.ToolStripMenuItem();
            this._itemCameraBar = new System.Windows.Forms.ToolStripMenuItem();
            this._itemModel = new System.Windows.Forms.ToolStripMenuItem();
            this._itemLastLocations = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this._itemAnalysisTools = new System.Windows.Forms.ToolStripMenuItem();
            this._itemPresentationTools = new System.Windows.Forms.ToolStripMenuItem();
            this._itemSearchTools = new System.Windows.Forms.ToolStripMenuItem();
            this._itemVisualizationTools = new System.Windows.Forms.ToolStripMenuItem();
            this._menuSettings = new System.Windows.Forms.ToolStripMenuItem();
            this._itemProxy = new System.Windows.Forms.ToolStripMenuItem();
            this._itemCache = new System.Windows.Forms.ToolStripMenuItem();
            this._menuHelp = new System.Windows.Forms.ToolStripMenuItem();
            this._itemHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem10 = new System.Windows.Forms.ToolStripSeparator();
            this._itemUpdates = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem6 = new System.Windows.Forms.ToolStripSeparator();
            this._itemFeedback = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem11 = new System.Windows.Forms.ToolStripSeparator();
            this._itemChangelog = new System.Windows.Forms.ToolStripMenuItem();
            this._itemAbout = new System.Windows.Forms.ToolStripMenuItem();
            this._menuDebug = new System.Windows.Forms.ToolStripMenuItem();
            this._itemDebugWindow = new System.Windows.Forms.ToolStripMenuItem();
            this._stripCamera = new System.Windows.Forms.ToolStrip();
            this._tsBtnPlane = new System.Windows.Forms.ToolStripButton();
            this._tsBtnPedestrian = new System.Windows.Forms.ToolStripButton();
            this._tsBtnOrtho = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this._tsBtnCollision = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this._tsBtnResetCamera = new System.Windows.Forms.ToolStripButton();
            this._stripModel = new System.Windows.Forms.ToolStrip();
            this._tsBtnModelInfo = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this._tsBtnLayerSelector = new System.Windows.Forms.ToolStripButton();
            this._stripDisplay = new System.Windows.Forms.ToolStrip();
            this._tsBtnSolid = new System.Windows.Forms.ToolStripButton();
            this._tsBtnWireframe = new System.Windows.Forms.ToolStripButton();
            this._tsBtnVertices = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this._tsBtnFront = new System.Windows.Forms.ToolStripButton();
            this._tsBtnBack = new System.Windows.Forms.ToolStripButton();
            this._tsBtnBoth = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this._tsBtnShowCompass = new System.Windows.Forms.ToolStripButton();
            this._tsBtnShowLegend = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this._tsBtnAlwaysOnTop = new System.Windows.Forms.ToolStripButton();
            this._stripLocation = new System.Windows.Forms.ToolStrip();
            this._textEasting = new System.Windows.Forms.ToolStripTextBox();
            this._textNorthing = new System.Windows.Forms.ToolStripTextBox();
            this._textHeight = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this._tsBtnJumpPosition = new System.Windows.Forms.ToolStripButton();
            this._tsBtnCopyLocation = new System.Windows.Forms.ToolStripButton();
            this._stripTools = new System.Windows.Forms.ToolStrip();
            this._stripLastLocations = new System.Windows.Forms.ToolStrip();
            this._tsComboLastLocations = new System.Windows.Forms.ToolStripComboBox();
            this._tsBtnAutoJump = new System.Windows.Forms.ToolStripButton();
            this._stripStatus = new System.Windows.Forms.StatusStrip();
            this._tslProject = new System.Windows.Forms.ToolStripStatusLabel();
            this._tslModel = new System.Windows.Forms.ToolStripStatusLabel();
            this._tslDescription = new System.Windows.Forms.ToolStripStatusLabel();
            this._tslPedHeight = new System.Windows.Forms.ToolStripStatusLabel();
            this._tslLoading = new System.Windows.Forms.ToolStripStatusLabel();
            this._tspOperation = new System.Windows.Forms.ToolStripProgressBar();
            this._cmControl = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.cacheToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.proxyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.showMenuToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            m_lblEasting = new System.Windows.Forms.ToolStripLabel();
            m_lblNorthing = new System.Windows.Forms.ToolStripLabel();
            m_lblHeight = new System.Windows.Forms.ToolStripLabel();
            this._tscMainContainer.TopToolStripPanel.SuspendLayout();
            this._tscMainContainer.SuspendLayout();
            this._stripMainMenu.SuspendLayout();
            this._stripCamera.SuspendLayout();
            this._stripModel.SuspendLayout();
            this._stripDisplay.SuspendLayout();
            this._stripLocation.SuspendLayout();
            this._stripLastLocations.SuspendLayout();
            this._stripStatus.SuspendLayout();
            this._cmControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_lblEasting
            // 
            m_lblEasting.Name = "m_lblEasting";
            resources.ApplyResources(m_lblEasting, "m_lblEasting");
            // 
            // _tscMainContainer
            // 
            this._tscMainContainer.BottomToolStripPanelVisible = false;
            // 
            // _tscMainContainer.ContentPanel
            // 
            this._tscMainContainer.ContentPanel.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this._tscMainContainer.ContentPanel, "_tscMainContainer.ContentPanel");
            this._tscMainContainer.ContentPanel.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDrop);
            this._tscMainContainer.ContentPanel.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnDragEnter);
            resources.ApplyResources(this._tscMainContainer, "_tscMainContainer");
            this._tscMainContainer.LeftToolStripPanelVisible = false;
            this._tscMainContainer.Name = "_tscMainContainer";
            this._tscMainContainer.RightToolStripPanelVisible = false;
            // 
            // _tscMainContainer.TopToolStripPanel
            // 
            this._tscMainContainer.TopToolStripPanel.Controls.Add(this._stripMainMenu);
            this._tscMainContainer.TopToolStripPanel.Controls.Add(this._stripCamera);
            this._tscMainContainer.TopToolStripPanel.Controls.Add(this._stripModel);
            this._tscMainContainer.TopToolStripPanel.Controls.Add(this._stripDisplay);
            this._tscMainContainer.TopToolStripPanel.Controls.Add(this._stripLocation);
            this._tscMainContainer.TopToolStripPanel.Controls.Add(this._stripTools);
            this._tscMainContainer.TopToolStripPanel.Controls.Add(this._stripLastLocations);
            // 
            // _stripMainMenu
            // 
            resources.ApplyResources(this._stripMainMenu, "_stripMainMenu");
            this._stripMainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._menuFile,
            this._menuModel,
            this._menuDisplay,
            this._menuCamera,
            this._menuTools,
            this._menuSettings,
            this._menuHelp,
            this._menuDebug});
            this._stripMainMenu.Name = "_stripMainMenu";
            // 
            // _menuFile
            // 
            this._menuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_itemFind,
            this._itemOpen,
            this._itemClose,
            this.toolStripSeparator2,
            this._itemScreenshot,
            this.toolStripMenuItem1});
            this._menuFile.Name = "_menuFile";
            resources.ApplyResources(this._menuFile, "_menuFile");
            this._menuFile.DropDownOpening += new System.EventHandler(this.OnFileMenuOpening);
            // 
            // m_itemFind
            // 
            this.m_itemFind.Image = global::MelnoNo.WebViewer.Properties.Resources.imgFolderNetwork16;
            this.m_itemFind.Name = "m_itemFind";
            resources.ApplyResources(this.m_itemFind, "m_itemFind");
            this.m_itemFind.Click += new System.EventHandler(this.OnDirectoryBrowserItemClick);
            // 
            // _itemOpen
            // 
            this._itemOpen.Image = global::MelnoNo.WebViewer.Properties.Resources.imgFolderOut16;
            resources.ApplyResources(this._itemOpen, "_itemOpen");
            this._itemOpen.Name = "_itemOpen";
            this._itemOpen.Click += new System.EventHandler(this.OnOpenItemClick);
            // 
            // _itemClose
            // 
            this._itemClose.Name = "_itemClose";
            resources.ApplyResources(this._itemClose, "_itemClose");
            this._itemClose.Click += new System.EventHandler(this.OnCloseItemClick);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // _itemScreenshot
            // 
            this._itemScreenshot.Image = global::MelnoNo.WebViewer.Properties.Resources.imgCamera16;
            this._itemScreenshot.Name = "_itemScreenshot";
            resources.ApplyResources(this._itemScreenshot, "_itemScreenshot");
            this._itemScreenshot.Click += new System.EventHandler(this.OnScreenshotItemClick);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            // 
            // _menuModel
            // 
            this._menuModel.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._itemModelInfo,
            this.toolStripMenuItem12,
            this._itemLayerSelection});
            this._menuModel.Name = "_menuModel";
            resources.ApplyResources(this._menuModel, "_menuModel");
            this._menuModel.DropDownOpening += new System.EventHandler(this.OnModelMenuOpening);
            // 
            // _itemModelInfo
            // 
            this._itemModelInfo.Image = global::MelnoNo.WebViewer.Properties.Resources.imgInformation16;
            this._itemModelInfo.Name = "_itemModelInfo";
            resources.ApplyResources(this._itemModelInfo, "_itemModelInfo");
            this._itemModelInfo.Click += new System.EventHandler(this.OnModelInfoItemClick);
            // 
            // toolStripMenuItem12
            // 
            this.toolStripMenuItem12.Name = "toolStripMenuItem12";
            resources.ApplyResources(this.toolStripMenuItem12, "toolStripMenuItem12");
            // 
            // _itemLayerSelection
            // 
            this._itemLayerSelection.Image = global::MelnoNo.WebViewer.Properties.Resources.imgLayers16;
            this._itemLayerSelection.Name = "_itemLayerSelection";
            resources.ApplyResources(this._itemLayerSelection, "_itemLayerSelection");
            // 
            // _menuDisplay
            // 
            this._menuDisplay.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._itemDisplayOptions,
            this.toolStripMenuItem9,
            this._itemDisplayMode,
            this._itemFaceOrientation,
            this.toolStripMenuItem2,
            this._itemShowAddressInfo,
            this._itemShowCompass,
            this._itemShowLegend,
            this.toolStripMenuItem14,
            this._itemAlwaysOnTop});
            this._menuDisplay.Name = "_menuDisplay";
            resources.ApplyResources(this._menuDisplay, "_menuDisplay");
            this._menuDisplay.DropDownOpening += new System.EventHandler(this.OnDisplayMenuOpening);
            // 
            // _itemDisplayOptions
            // 
            this._itemDisplayOptions.Image = global::MelnoNo.WebViewer.Properties.Resources.imgMonitorPreferences16;
            this._itemDisplayOptions.Name = "_itemDisplayOptions";
            resources.ApplyResources(this._itemDisplayOptions, "_itemDisplayOptions");
            this._itemDisplayOptions.Click += new System.EventHandler(this.OnDisplayOptionsClick);
            // 
            // toolStripMenuItem9
            // 
            this.toolStripMenuItem9.Name = "toolStripMenuItem9";
            resources.ApplyResources(this.toolStripMenuItem9, "toolStripMenuItem9");
            // 
            // _itemDisplayMode
            // 
            this._itemDisplayMode.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._itemSolid,
            this._itemWireframe,
            this._itemVertices});
            this._itemDisplayMode.Name = "_itemDisplayMode";
            resources.ApplyResources(this._itemDisplayMode, "_itemDisplayMode");
            this._itemDisplayMode.DropDownOpening += new System.EventHandler(this.OnPresentationModeOpening);
            // 
            // _itemSolid
            // 
            resources.ApplyResources(this._itemSolid, "_itemSolid");
            this._itemSolid.Name = "_itemSolid";
            this._itemSolid.Click += new System.EventHandler(this.OnPresentationModeClick);
            // 
            // _itemWireframe
            // 
            resources.ApplyResources(this._itemWireframe, "_itemWireframe");
            this._itemWireframe.Name = "_itemWireframe";
            this._itemWireframe.Click += new System.EventHandler(this.OnPresentationModeClick);
            // 
            // _itemVertices
            // 
            resources.ApplyResources(this._itemVertices, "_itemVertices");
            this._itemVertices.Name = "_itemVertices";
            this._itemVertices.Click += new System.EventHandler(this.OnPresentationModeClick);
            // 
            // _itemFaceOrientation
            // 
            this._itemFaceOrientation.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._itemShowFrontFaces,
            this._itemShowBackFaces,
            this._itemShowFrontAndBackFaces});
            this._itemFaceOrientation.Name = "_itemFaceOrientation";
            resources.ApplyResources(this._itemFaceOrientation, "_itemFaceOrientation");
            this._itemFaceOrientation.DropDownOpening += new System.EventHandler(this.OnFaceOrientationMenuOpening);
            // 
            // _itemShowFrontFaces
            // 
            this._itemShowFrontFaces.Image = global::MelnoNo.WebViewer.Properties.Resources.imgFront16;
            this._itemShowFrontFaces.Name = "_itemShowFrontFaces";
            resources.ApplyResources(this._itemShowFrontFaces, "_itemShowFrontFaces");
            this._itemShowFrontFaces.Click += new System.EventHandler(this.OnCullModeBtnClick);
            // 
            // _itemShowBackFaces
            // 
            this._itemShowBackFaces.Image = global::MelnoNo.WebViewer.Properties.Resources.imgBack16;
            this._itemShowBackFaces.Name = "_itemShowBackFaces";
            resources.ApplyResources(this._itemShowBackFaces, "_itemShowBackFaces");
            this._itemShowBackFaces.Click += new System.EventHandler(this.OnCullModeBtnClick);
            // 
            // _itemShowFrontAndBackFaces
            // 
            this._itemShowFrontAndBackFaces.Image = global::MelnoNo.WebViewer.Properties.Resources.imgFrontBack16;
            this._itemShowFrontAndBackFaces.Name = "_itemShowFrontAndBackFaces";
            resources.ApplyResources(this._itemShowFrontAndBackFaces, "_itemShowFrontAndBackFaces");
            this._itemShowFrontAndBackFaces.Click += new System.EventHandler(this.OnCullModeBtnClick);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            resources.ApplyResources(this.toolStripMenuItem2, "toolStripMenuItem2");
            // 
            // _itemShowAddressInfo
            // 
            this._itemShowAddressInfo.Image = global::MelnoNo.WebViewer.Properties.Resources.imgAddress16;
            this._itemShowAddressInfo.Name = "_itemShowAddressInfo";
            resources.ApplyResources(this._itemShowAddressInfo, "_itemShowAddressInfo");
            this._itemShowAddressInfo.Click += new System.EventHandler(this.OnAddressInfoItemClick);
            // 
            // _itemShowCompass
            // 
            this._itemShowCompass.Image = global::MelnoNo.WebViewer.Properties.Resources.imgCompass16;
            this._itemShowCompass.Name = "_itemShowCompass";
            resources.ApplyResources(this._itemShowCompass, "_itemShowCompass");
            this._itemShowCompass.Click += new System.EventHandler(this.OnCompassItemClick);
            // 
            // _itemShowLegend
            // 
            this._itemShowLegend.Image = global::MelnoNo.WebViewer.Properties.Resources.imgLegend16;
            this._itemShowLegend.Name = "_itemShowLegend";
            resources.ApplyResources(this._itemShowLegend, "_itemShowLegend");
            this._itemShowLegend.Click += new System.EventHandler(this.OnLegendItemClick);
            // 
            // toolStripMenuItem14
            // 
            this.toolStripMenuItem14.Name = "toolStripMenuItem14";
            resources.ApplyResources(this.toolStripMenuItem14, "toolStripMenuItem14");
            // 
            // _itemAlwaysOnTop
            // 
            this._itemAlwaysOnTop.Image = global::MelnoNo.WebViewer.Properties.Resources.imgWindows16;
            this._itemAlwaysOnTop.Name = "_itemAlwaysOnTop";
            resources.ApplyResources(this._itemAlwaysOnTop, "_itemAlwaysOnTop");
            this._itemAlwaysOnTop.Click += new System.EventHandler(this.OnAlwaysOnTopClick);
            // 
            // _menuCamera
            // 
            this._menuCamera.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._itemControls,
            this.toolStripMenuItem5,
            this._itemPlanePerspective,
            this._itemPedPerspective,
            this._itemOrtho,
            this.toolStripMenuItem13,
            this._itemResetCam,
            this.toolStripMenuItem8,
            this._itemCollision});
            this._menuCamera.Name = "_menuCamera";
            resources.ApplyResources(this._menuCamera, "_menuCamera");
            this._menuCamera.DropDownOpening += new System.EventHandler(this.OnCameraMenuOpening);
            // 
            // _itemControls
            // 
            this._itemControls.Image = global::MelnoNo.WebViewer.Properties.Resources.imgKeyboardKey16;
            this._itemControls.Name = "_itemControls";
            resources.ApplyResources(this._itemControls, "_itemControls");
            this._itemControls.Click += new System.EventHandler(this.OnCameraControlsItemClick);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            resources.ApplyResources(this.toolStripMenuItem5, "toolStripMenuItem5");
            // 
            // _itemPlanePerspective
            // 
            this._itemPlanePerspective.Image = global::MelnoNo.WebViewer.Properties.Resources.imgFlight16;
            this._itemPlanePerspective.Name = "_itemPlanePerspective";
            resources.ApplyResources(this._itemPlanePerspective, "_itemPlanePerspective");
            this._itemPlanePerspective.Click += new System.EventHandler(this.OnCameraModeClick);
            // 
            // _itemPedPerspective
            // 
            this._itemPedPerspective.Image = global::MelnoNo.WebViewer.Properties.Resources.imgPedestrian16;
            this._itemPedPerspective.Name = "_itemPedPerspective";
            resources.ApplyResources(this._itemPedPerspective, "_itemPedPerspective");
            this._itemPedPerspective.Click += new System.EventHandler(this.OnCameraModeClick);
            // 
            // _itemOrtho
            // 
            resources.ApplyResources(this._itemOrtho, "_itemOrtho");
            this._itemOrtho.Name = "_itemOrtho";
            this._itemOrtho.Click += new System.EventHandler(this.OnCameraModeClick);
            // 
            // toolStripMenuItem13
            // 
            this.toolStripMenuItem13.Name = "toolStripMenuItem13";
            resources.ApplyResources(this.toolStripMenuItem13, "toolStripMenuItem13");
            // 
            // _itemResetCam
            // 
            this._itemResetCam.Image = global::MelnoNo.WebViewer.Properties.Resources.imgUndo16;
            this._itemResetCam.Name = "_itemResetCam";
            resources.ApplyResources(this._itemResetCam, "_itemResetCam");
            this._itemResetCam.Click += new System.EventHandler(this.OnResetCameraItemClick);
            // 
            // toolStripMenuItem8
            // 
            this.toolStripMenuItem8.Name = "toolStripMenuItem8";
            resources.ApplyResources(this.toolStripMenuItem8, "toolStripMenuItem8");
            // 
            // _itemCollision
            // 
            this._itemCollision.Image = global::MelnoNo.WebViewer.Properties.Resources.imgCollision16;
            this._itemCollision.Name = "_itemCollision";
            resources.ApplyResources(this._itemCollision, "_itemCollision");
            this._itemCollision.Click += new System.EventHandler(this.OnCollisionItemClick);
            // 
            // _menuTools
            // 
            this._menuTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._itemToolbars,
            this.toolStripMenuItem4,
            this._itemAnalysisTools,
            this._itemPresentationTools,
            this._itemSearchTools,
            this._itemVisualizationTools});
            this._menuTools.Name = "_menuTools";
            resources.ApplyResources(this._menuTools, "_menuTools");
            this._menuTools.DropDownOpening += new System.EventHandler(this.OnToolsMenuOpening);
            // 
            // _itemToolbars
            // 
            this._itemToolbars.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._itemDisplayBar,
            this._itemLocationBar,
            this._itemCameraBar,
            this._itemModel,
            this._itemLastLocations});
            this._itemToolbars.Name = "_itemToolbars";
            resources.ApplyResources(this._itemToolbars, "_itemToolbars");
            this._itemToolbars.DropDownOpening += new System.EventHandler(this.OnToolbarDropDownOpening);
            // 
            // _itemDisplayBar
            // 
            this._itemDisplayBar.Name = "_itemDisplayBar";
            resources.ApplyResources(this._itemDisplayBar, "_itemDisplayBar");
            this._itemDisplayBar.Click += new System.EventHandler(this.OnDisplayBarItemClick);
            // 
            // _itemLocationBar
            // 
            this._itemLocationBar.Name = "_itemLocationBar";
            resources.ApplyResources(this._itemLocationBar, "_itemLocationBar");
            this._itemLocationBar.Click += new System.EventHandler(this.OnLocationBarItemClick);
            // 
            // _itemCameraBar
            // 
            this._itemCameraBar.Name = "_itemCameraBar";
            resources.ApplyResources(this._itemCameraBar, "_itemCameraBar");
            this._itemCameraBar.Click += new System.EventHandler(this.OnCameraBarItemClick);
            // 
            // _itemModel
            // 
            this._itemModel.Name = "_itemModel";
            resources.ApplyResources(this._itemModel, "_itemModel");
            this._itemModel.Click += new System.EventHandler(this.OnModelBarItemClick);
            // 
            // _itemLastLocations
            // 
            this._itemLastLocations.Name = "_itemLastLocations";
            resources.ApplyResources(this._itemLastLocations, "_itemLastLocations");
            this._itemLastLocations.Click += new System.EventHandler(this.OnLastLocationsBarItemClick);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            resources.ApplyResources(this.toolStripMenuItem4, "toolStripMenuItem4");
            // 
            // _itemAnalysisTools
            // 
            this._itemAnalysisTools.Name = "_itemAnalysisTools";
            resources.ApplyResources(this._itemAnalysisTools, "_itemAnalysisTools");
            this._itemAnalysisTools.DropDownOpening += new System.EventHandler(this.OnAnalysisToolsMenuOpening);
            // 
            // _itemPresentationTools
            // 
            this._itemPresentationTools.Name = "_itemPresentationTools";
            resources.ApplyResources(this._itemPresentationTools, "_itemPresentationTools");
            this._itemPresentationTools.DropDownOpening += new System.EventHandler(this.OnPresentationToolsMenuOpening);
            // 
            // _itemSearchTools
            // 
            this._itemSearchTools.Name = "_itemSearchTools";
            resources.ApplyResources(this._itemSearchTools, "_itemSearchTools");
            this._itemSearchTools.DropDownOpening += new System.EventHandler(this.OnSearchToolsMenuOpening);
            // 
            // _itemVisualizationTools
            // 
            this._itemVisualizationTools.Name = "_itemVisualizationTools";
            resources.ApplyResources(this._itemVisualizationTools, "_itemVisualizationTools");
            this._itemVisualizationTools.DropDownOpening += new System.EventHandler(this.OnVisualizationToolsMenuOpening);
            // 
            // _menuSettings
            // 
            this._menuSettings.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._itemProxy,
            this._itemCache});
            this._menuSettings.Name = "_menuSettings";
            resources.ApplyResources(this._menuSettings, "_menuSettings");
            // 
            // _itemProxy
            // 
            this._itemProxy.Image = global::MelnoNo.WebViewer.Properties.Resources.imgEarthNetwork16;
            this._itemProxy.Name = "_itemProxy";
            resources.ApplyResources(this._itemProxy, "_itemProxy");
            this._itemProxy.Click += new System.EventHandler(this.OnProxyItemClick);
            // 
            // _itemCache
            // 
            this._itemCache.Image = global::MelnoNo.WebViewer.Properties.Resources.imgHarddisk16;
            this._itemCache.Name = "_itemCache";
            resources.ApplyResources(this._itemCache, "_itemCache");
            this._itemCache.Click += new System.EventHandler(this.OnCacheItemClick);
            // 
            // _menuHelp
            // 
            this._menuHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._itemHelp,
            this.toolStripMenuItem10,
            this._itemUpdates,
            this.toolStripMenuItem6,
            this._itemFeedback,
            this.toolStripMenuItem11,
            this._itemChangelog,
            this._itemAbout});
            this._menuHelp.Name = "_menuHelp";
            resources.ApplyResources(this._menuHelp, "_menuHelp");
            // 
            // _itemHelp
            // 
            this._itemHelp.Image = global::MelnoNo.WebViewer.Properties.Resources.imgHelp16;
            this._itemHelp.Name = "_itemHelp";
            resources.ApplyResources(this._itemHelp, "_itemHelp");
            this._itemHelp.Click += new System.EventHandler(this.OnHelpItemClick);
            // 
            // toolStripMenuItem10
            // 
            this.toolStripMenuItem10.Name = "toolStripMenuItem10";
            resources.ApplyResources(this.toolStripMenuItem10, "toolStripMenuItem10");
            // 
            // _itemUpdates
            // 
            this._itemUpdates.Image = global::MelnoNo.WebViewer.Properties.Resources.imgApplicationNew16;
            this._itemUpdates.Name = "_itemUpdates";
            resources.ApplyResources(this._itemUpdates, "_itemUpdates");
            this._itemUpdates.Click += new System.EventHandler(this.OnUpdateItemClick);
            // 
            // toolStripMenuItem6
            // 
            this.toolStripMenuItem6.Name = "toolStripMenuItem6";
            resources.ApplyResources(this.toolStripMenuItem6, "toolStripMenuItem6");
            // 
            // _itemFeedback
            // 
            this._itemFeedback.Image = global::MelnoNo.WebViewer.Properties.Resources.imgMailForward16;
            this._itemFeedback.Name = "_itemFeedback";
            resources.ApplyResources(this._itemFeedback, "_itemFeedback");
            this._itemFeedback.Click += new System.EventHandler(this.OnFeedbackItemClick);
            // 
            // toolStripMenuItem11
            // 
            this.toolStripMenuItem11.Name = "toolStripMenuItem11";
            resources.ApplyResources(this.toolStripMenuItem11, "toolStripMenuItem11");
            // 
            // _itemChangelog
            // 
            this._itemChangelog.Image = global::MelnoNo.WebViewer.Properties.Resources.imgNote16;
            this._itemChangelog.Name = "_itemChangelog";
            resources.ApplyResources(this._itemChangelog, "_itemChangelog");
            this._itemChangelog.Click += new System.EventHandler(this.OnChangelogItemClick);
            // 
            // _itemAbout
            // 
            this._itemAbout.Image = global::MelnoNo.WebViewer.Properties.Resources.imgAbout16;
            this._itemAbout.Name = "_itemAbout";
            resources.ApplyResources(this._itemAbout, "_itemAbout");
            this._itemAbout.Click += new System.EventHandler(this.OnAboutItemClick);
            // 
            // _menuDebug
            // 
            this._menuDebug.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._itemDebugWindow});
            this._menuDebug.Name = "_menuDebug";
            resources.ApplyResources(this._menuDebug, "_menuDebug");
            // 
            // _itemDebugWindow
            // 
            this._itemDebugWindow.Name = "_itemDebugWindow";
            resources.ApplyResources(this._itemDebugWindow, "_itemDebugWindow");
            this._itemDebugWindow.Click += new System.EventHandler(this.OnDebugWindowClick);
            // 
            // _stripCamera
            // 
            resources.ApplyResources(this._stripCamera, "_stripCamera");
            this._stripCamera.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._tsBtnPlane,
            this._tsBtnPedestrian,
            this._tsBtnOrtho,
            this.toolStripSeparator6,
            this._tsBtnCollision,
            this.toolStripSeparator3,
            this._tsBtnResetCamera});
            this._stripCamera.Name = "_stripCamera";
            // 
            // _tsBtnPlane
            // 
            this._tsBtnPlane.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tsBtnPlane.Image = global::MelnoNo.WebViewer.Properties.Resources.imgFlight16;
            resources.ApplyResources(this._tsBtnPlane, "_tsBtnPlane");
            this._tsBtnPlane.Name = "_tsBtnPlane";
            this._tsBtnPlane.Click += new System.EventHandler(this.OnCameraModeClick);
            // 
            // _tsBtnPedestrian
            // 
            this._tsBtnPedestrian.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tsBtnPedestrian.Image = global::MelnoNo.WebViewer.Properties.Resources.imgPedestrian16;
            resources.ApplyResources(this._tsBtnPedestrian, "_tsBtnPedestrian");
            this._tsBtnPedestrian.Name = "_tsBtnPedestrian";
            this._tsBtnPedestrian.Click += new System.EventHandler(this.OnCameraModeClick);
            // 
            // _tsBtnOrtho
            // 
            this._tsBtnOrtho.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tsBtnOrtho.Image = global::MelnoNo.WebViewer.Properties.Resources.imgOrthogonal16;
            resources.ApplyResources(this._tsBtnOrtho, "_tsBtnOrtho");
            this._tsBtnOrtho.Name = "_tsBtnOrtho";
            this._tsBtnOrtho.Click += new System.EventHandler(this.OnCameraModeClick);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            resources.ApplyResources(this.toolStripSeparator6, "toolStripSeparator6");
            // 
            // _tsBtnCollision
            // 
            this._tsBtnCollision.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tsBtnCollision.Image = global::MelnoNo.WebViewer.Properties.Resources.imgCollision16;
            resources.ApplyResources(this._tsBtnCollision, "_tsBtnCollision");
            this._tsBtnCollision.Name = "_tsBtnCollision";
            this._tsBtnCollision.Click += new System.EventHandler(this.OnCollisionItemClick);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // _tsBtnResetCamera
            // 
            this._tsBtnResetCamera.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tsBtnResetCamera.Image = global::MelnoNo.WebViewer.Properties.Resources.imgUndo16;
            resources.ApplyResources(this._tsBtnResetCamera, "_tsBtnResetCamera");
            this._tsBtnResetCamera.Name = "_tsBtnResetCamera";
            // 
            // _stripModel
            // 
            resources.ApplyResources(this._stripModel, "_stripModel");
            this._stripModel.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._tsBtnModelInfo,
            this.toolStripSeparator8,
            this._tsBtnLayerSelector});
            this._stripModel.Name = "_stripModel";
            // 
            // _tsBtnModelInfo
            // 
            this._tsBtnModelInfo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tsBtnModelInfo.Image = global::MelnoNo.WebViewer.Properties.Resources.imgInformation16;
            resources.ApplyResources(this._tsBtnModelInfo, "_tsBtnModelInfo");
            this._tsBtnModelInfo.Name = "_tsBtnModelInfo";
            this._tsBtnModelInfo.Click += new System.EventHandler(this.OnModelInfoItemClick);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            resources.ApplyResources(this.toolStripSeparator8, "toolStripSeparator8");
            // 
            // _tsBtnLayerSelector
            // 
            this._tsBtnLayerSelector.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tsBtnLayerSelector.Image = global::MelnoNo.WebViewer.Properties.Resources.imgLayers16;
            resources.ApplyResources(this._tsBtnLayerSelector, "_tsBtnLayerSelector");
            this._tsBtnLayerSelector.Name = "_tsBtnLayerSelector";
            // 
            // _stripDisplay
            // 
            resources.ApplyResources(this._stripDisplay, "_stripDisplay");
            this._stripDisplay.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._tsBtnSolid,
            this._tsBtnWireframe,
            this._tsBtnVertices,
            this.toolStripSeparator1,
            this._tsBtnFront,
            this._tsBtnBack,
            this._tsBtnBoth,
            this.toolStripSeparator5,
            this._tsBtnShowCompass,
            this._tsBtnShowLegend,
            this.toolStripSeparator7,
            this._tsBtnAlwaysOnTop});
            this._stripDisplay.Name = "_stripDisplay";
            // 
            // _tsBtnSolid
            // 
            this._tsBtnSolid.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tsBtnSolid.Image = global::MelnoNo.WebViewer.Properties.Resources.imgSolid16;
            resources.ApplyResources(this._tsBtnSolid, "_tsBtnSolid");
            this._tsBtnSolid.Name = "_tsBtnSolid";
            this._tsBtnSolid.Click += new System.EventHandler(this.OnPresentationModeClick);
            // 
            // _tsBtnWireframe
            // 
            this._tsBtnWireframe.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tsBtnWireframe.Image = global::MelnoNo.WebViewer.Properties.Resources.imgWireframe16;
            resources.ApplyResources(this._tsBtnWireframe, "_tsBtnWireframe");
            this._tsBtnWireframe.Name = "_tsBtnWireframe";
            this._tsBtnWireframe.Click += new System.EventHandler(this.OnPresentationModeClick);
            // 
            // _tsBtnVertices
            // 
            this._tsBtnVertices.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tsBtnVertices.Image = global::MelnoNo.WebViewer.Properties.Resources.imgVertices16;
            resources.ApplyResources(this._tsBtnVertices, "_tsBtnVertices");
            this._tsBtnVertices.Name = "_tsBtnVertices";
            this._tsBtnVertices.Click += new System.EventHandler(this.OnPresentationModeClick);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // _tsBtnFront
            // 
            this._tsBtnFront.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tsBtnFront.Image = global::MelnoNo.WebViewer.Properties.Resources.imgFront16;
            this._tsBtnFront.Name = "_tsBtnFront";
            resources.ApplyResources(this._tsBtnFront, "_tsBtnFront");
            this._tsBtnFront.Click += new System.EventHandler(this.OnCullModeBtnClick);
            // 
            // _tsBtnBack
            // 
            this._tsBtnBack.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tsBtnBack.Image = global::MelnoNo.WebViewer.Properties.Resources.imgBack16;
            this._tsBtnBack.Name = "_tsBtnBack";
            resources.ApplyResources(this._tsBtnBack, "_tsBtnBack");
            this._tsBtnBack.Click += new System.EventHandler(this.OnCullModeBtnClick);
            // 
            // _tsBtnBoth
            // 
            this._tsBtnBoth.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tsBtnBoth.Image = global::MelnoNo.WebViewer.Properties.Resources.imgFrontBack16;
            this._tsBtnBoth.Name = "_tsBtnBoth";
            resources.ApplyResources(this._tsBtnBoth, "_tsBtnBoth");
            this._tsBtnBoth.Click += new System.EventHandler(this.OnCullModeBtnClick);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            resources.ApplyResources(this.toolStripSeparator5, "toolStripSeparator5");
            // 
            // _tsBtnShowCompass
            // 
            this._tsBtnShowCompass.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tsBtnShowCompass.Image = global::MelnoNo.WebViewer.Properties.Resources.imgCompass16;
            resources.ApplyResources(this._tsBtnShowCompass, "_tsBtnShowCompass");
            this._tsBtnShowCompass.Name = "_tsBtnShowCompass";
            this._tsBtnShowCompass.Click += new System.EventHandler(this.OnCompassItemClick);
            // 
            // _tsBtnShowLegend
            // 
            this._tsBtnShowLegend.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tsBtnShowLegend.Image = global::MelnoNo.WebViewer.Properties.Resources.imgLegend16;
            resources.ApplyResources(this._tsBtnShowLegend, "_tsBtnShowLegend");
            this._tsBtnShowLegend.Name = "_tsBtnShowLegend";
            this._tsBtnShowLegend.Click += new System.EventHandler(this.OnLegendItemClick);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            resources.ApplyResources(this.toolStripSeparator7, "toolStripSeparator7");
            // 
            // _tsBtnAlwaysOnTop
            // 
            this._tsBtnAlwaysOnTop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tsBtnAlwaysOnTop.Image = global::MelnoNo.WebViewer.Properties.Resources.imgWindows16;
            resources.ApplyResources(this._tsBtnAlwaysOnTop, "_tsBtnAlwaysOnTop");
            this._tsBtnAlwaysOnTop.Name = "_tsBtnAlwaysOnTop";
            this._tsBtnAlwaysOnTop.Click += new System.EventHandler(this.OnAlwaysOnTopClick);
            // 
            // _stripLocation
            // 
            resources.ApplyResources(this._stripLocation, "_stripLocation");
            this._stripLocation.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            m_lblEasting,
            this._textEasting,
            m_lblNorthing,
            this._textNorthing,
            m_lblHeight,
            this._textHeight,
            this.toolStripSeparator4,
            this._tsBtnJumpPosition,
            this._tsBtnCopyLocation});
            this._stripLocation.Name = "_stripLocation";
            // 
            // _textEasting
            // 
            this._textEasting.Name = "_textEasting";
            resources.ApplyResources(this._textEasting, "_textEasting");
            this._textEasting.TextChanged += new System.EventHandler(this.OnStripLocationTextChanged);
            // 
            // m_lblNorthing
            // 
            m_lblNorthing.Name = "m_lblNorthing";
            resources.ApplyResources(m_lblNorthing, "m_lblNorthing");
            // 
            // _textNorthing
            // 
            this._textNorthing.Name = "_textNorthing";
            resources.ApplyResources(this._textNorthing, "_textNorthing");
            this._textNorthing.TextChanged += new System.EventHandler(this.OnStripLocationTextChanged);
            // 
            // m_lblHeight
            // 
            m_lblHeight.Name = "m_lblHeight";
            resources.ApplyResources(m_lblHeight, "m_lblHeight");
            // 
            // _textHeight
            // 
            this._textHeight.Name = "_textHeight";
            resources.ApplyResources(this._textHeight, "_textHeight");
            this._textHeight.TextChanged += new System.EventHandler(this.OnStripLocationTextChanged);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
            // 
            // _tsBtnJumpPosition
            // 
            this._tsBtnJumpPosition.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tsBtnJumpPosition.Image = global::MelnoNo.WebViewer.Properties.Resources.imgTarget16;
            resources.ApplyResources(this._tsBtnJumpPosition, "_tsBtnJumpPosition");
            this._tsBtnJumpPosition.Name = "_tsBtnJumpPosition";
            this._tsBtnJumpPosition.Click += new System.EventHandler(this.OnJumpBtnClick);
            // 
            // _tsBtnCopyLocation
            // 
            this._tsBtnCopyLocation.AutoToolTip = false;
            this._tsBtnCopyLocation.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tsBtnCopyLocation.Image = global::MelnoNo.WebViewer.Properties.Resources.imgCopy16;
            this._tsBtnCopyLocation.Name = "_tsBtnCopyLocation";
            resources.ApplyResources(this._tsBtnCopyLocation, "_tsBtnCopyLocation");
            this._tsBtnCopyLocation.Click += new System.EventHandler(this.OnCopyLocationBtnClick);
            // 
            // _stripTools
            // 
            resources.ApplyResources(this._stripTools, "_stripTools");
            this._stripTools.Name = "_stripTools";
            // 
            // _stripLastLocations
            // 
            resources.ApplyResources(this._stripLastLocations, "_stripLastLocations");
            this._stripLastLocations.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._tsComboLastLocations,
            this._tsBtnAutoJump});
            this._stripLastLocations.Name = "_stripLastLocations";
            // 
            // _tsComboLastLocations
            // 
            this._tsComboLastLocations.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this._tsComboLastLocations, "_tsComboLastLocations");
            this._tsComboLastLocations.Name = "_tsComboLastLocations";
            this._tsComboLastLocations.SelectedIndexChanged += new System.EventHandler(this.OnSelectedStartLocationIndexChanged);
            // 
            // _tsBtnAutoJump
            // 
            this._tsBtnAutoJump.CheckOnClick = true;
            this._tsBtnAutoJump.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this._tsBtnAutoJump, "_tsBtnAutoJump");
            this._tsBtnAutoJump.Name = "_tsBtnAutoJump";
            // 
            // _stripStatus
            // 
            this._stripStatus.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._tslProject,
            this._tslModel,
            this._tslDescription,
            this._tslPedHeight,
            this._tslLoading,
            this._tspOperation});
            resources.ApplyResources(this._stripStatus, "_stripStatus");
            this._stripStatus.Name = "_stripStatus";
            this._stripStatus.SizingGrip = false;
            // 
            // _tslProject
            // 
            this._tslProject.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
            this._tslProject.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this._tslProject.Name = "_tslProject";
            resources.ApplyResources(this._tslProject, "_tslProject");
            // 
            // _tslModel
            // 
            this._tslModel.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
            this._tslModel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this._tslModel.Name = "_tslModel";
            resources.ApplyResources(this._tslModel, "_tslModel");
            // 
            // _tslDescription
            // 
            this._tslDescription.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
            this._tslDescription.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this._tslDescription.Name = "_tslDescription";
            resources.ApplyResources(this._tslDescription, "_tslDescription");
            this._tslDescription.Spring = true;
            // 
            // _tslPedHeight
            // 
            this._tslPedHeight.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
            this._tslPedHeight.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this._tslPedHeight.Name = "_tslPedHeight";
            resources.ApplyResources(this._tslPedHeight, "_tslPedHeight");
            // 
            // _tslLoading
            // 
            this._tslLoading.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
            this._tslLoading.Image = global::MelnoNo.WebViewer.Properties.Resources.imgLoading16;
            this._tslLoading.Name = "_tslLoading";
            resources.ApplyResources(this._tslLoading, "_tslLoading");
            // 
            // _tspOperation
            // 
            this._tspOperation.Name = "_tspOperation";
            resources.ApplyResources(this._tspOperation, "_tspOperation");
            // 
            // _cmControl
            // 
            this._cmControl.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem,
            this.toolStripSeparator9,
            this.cacheToolStripMenuItem,
            this.proxyToolStripMenuItem,
            this.toolStripSeparator10,
            this.showMenuToolStripMenuItem});
            this._cmControl.Name = "_cmControl";
            resources.ApplyResources(this._cmControl, "_cmControl");
            this._cmControl.Opening += new System.ComponentModel.CancelEventHandler(this.OnControlMenuOpening);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            resources.ApplyResources(this.aboutToolStripMenuItem, "aboutToolStripMenuItem");
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.OnControlMenuAboutClick);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            resources.ApplyResources(this.toolStripSeparator9, "toolStripSeparator9");
            // 
            // cacheToolStripMenuItem
            // 
            this.cacheToolStripMenuItem.Name = "cacheToolStripMenuItem";
            resources.ApplyResources(this.cacheToolStripMenuItem, "cacheToolStripMenuItem");
            this.cacheToolStripMenuItem.Click += new System.EventHandler(this.OnControlMenuCacheClick);
            // 
            // proxyToolStripMenuItem
            // 
            this.proxyToolStripMenuItem.Name = "proxyToolStripMenuItem";
            resources.ApplyResources(this.proxyToolStripMenuItem, "proxyToolStripMenuItem");
            this.proxyToolStripMenuItem.Click += new System.EventHandler(this.OnControlMenuProxyClick);
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            resources.ApplyResources(this.toolStripSeparator10, "toolStripSeparator10");
            // 
            // showMenuToolStripMenuItem
            // 
            this.showMenuToolStripMenuItem.Name = "showMenuToolStripMenuItem";
            resources.ApplyResources(this.showMenuToolStripMenuItem, "showMenuToolStripMenuItem");
            this.showMenuToolStripMenuItem.Click += new System.EventHandler(this.OnControlMenuShowMenuClick);
            // 
            // WebViewerControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._tscMainContainer);
            this.Controls.Add(this._stripStatus);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.MinimumSize = new System.Drawing.Size(100, 100);
            this.Name = "WebViewerControl";
            this._tscMainContainer.TopToolStripPanel.ResumeLayout(false);
            this._tscMainContainer.TopToolStripPanel.PerformLayout();
            this._tscMainContainer.ResumeLayout(false);
            this._tscMainContainer.PerformLayout();
            this._stripMainMenu.ResumeLayout(false);
            this._stripMainMenu.PerformLayout();
            this._stripCamera.ResumeLayout(false);
            this._stripCamera.PerformLayout();
            this._stripModel.ResumeLayout(false);
            this._stripModel.PerformLayout();
            this._stripDisplay.ResumeLayout(false);
            this._stripDisplay.PerformLayout();
            this._stripLocation.ResumeLayout(false);
            this._stripLocation.PerformLayout();
            this._stripLastLocations.ResumeLayout(false);
            this._stripLastLocations.PerformLayout();
            this._stripStatus.ResumeLayout(false);
            this._stripStatus.PerformLayout();
            this._cmControl.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.ToolStripContainer _tscMainContainer;
        private System.Windows.Forms.MenuStrip _stripMainMenu;
        private System.Windows.Forms.ToolStripMenuItem _menuFile;
        private System.Windows.Forms.ToolStripMenuItem m_itemFind;
        private System.Windows.Forms.ToolStripMenuItem _itemOpen;
        private System.Windows.Forms.ToolStripMenuItem _itemClose;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem _itemScreenshot;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem _menuModel;
        private System.Windows.Forms.ToolStripMenuItem _itemModelInfo;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem12;
        private System.Windows.Forms.ToolStripMenuItem _itemLayerSelection;
        private System.Windows.Forms.ToolStripMenuItem _menuDisplay;
        private System.Windows.Forms.ToolStripMenuItem _itemDisplayOptions;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem9;
        private System.Windows.Forms.ToolStripMenuItem _itemDisplayMode;
        private System.Windows.Forms.ToolStripMenuItem _itemSolid;
        private System.Windows.Forms.ToolStripMenuItem _itemWireframe;
        private System.Windows.Forms.ToolStripMenuItem _itemVertices;
        private System.Windows.Forms.ToolStripMenuItem _itemFaceOrientation;
        private System.Windows.Forms.ToolStripMenuItem _itemShowFrontFaces;
        private System.Windows.Forms.ToolStripMenuItem _itemShowBackFaces;
        private System.Windows.Forms.ToolStripMenuItem _itemShowFrontAndBackFaces;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem _itemShowAddressInfo;
        private System.Windows.Forms.ToolStripMenuItem _itemShowCompass;
        private System.Windows.Forms.ToolStripMenuItem _itemShowLegend;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem14;
        private System.Windows.Forms.ToolStripMenuItem _itemAlwaysOnTop;
        private System.Windows.Forms.ToolStripMenuItem _menuCamera;
        private System.Windows.Forms.ToolStripMenuItem _itemControls;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem5;
        private System.Windows.Forms.ToolStripMenuItem _itemPlanePerspective;
        private System.Windows.Forms.ToolStripMenuItem _itemPedPerspective;
        private System.Windows.Forms.ToolStripMenuItem _itemOrtho;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem13;
        private System.Windows.Forms.ToolStripMenuItem _itemResetCam;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem8;
        private System.Windows.Forms.ToolStripMenuItem _itemCollision;
        private System.Windows.Forms.ToolStripMenuItem _menuTools;
        private System.Windows.Forms.ToolStripMenuItem _itemToolbars;
        private System.Windows.Forms.ToolStripMenuItem _itemDisplayBar;
        private System.Windows.Forms.ToolStripMenuItem _itemLocationBar;
        private System.Windows.Forms.ToolStripMenuItem _itemCameraBar;
        private System.Windows.Forms.ToolStripMenuItem _itemModel;
        private System.Windows.Forms.ToolStripMenuItem _itemLastLocations;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem _itemAnalysisTools;
        private System.Windows.Forms.ToolStripMenuItem _itemPresentationTools;
        private System.Windows.Forms.ToolStripMenuItem _itemSearchTools;
        private System.Windows.Forms.ToolStripMenuItem _itemVisualizationTools;
        private System.Windows.Forms.ToolStripMenuItem _menuSettings;
        private System.Windows.Forms.ToolStripMenuItem _itemProxy;
        private System.Windows.Forms.ToolStripMenuItem _itemCache;
        private System.Windows.Forms.ToolStripMenuItem _menuHelp;
        private System.Windows.Forms.ToolStripMenuItem _itemHelp;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem10;
        private System.Windows.Forms.ToolStripMenuItem _itemUpdates;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem6;
        private System.Windows.Forms.ToolStripMenuItem _itemFeedback;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem11;
        private System.Windows.Forms.ToolStripMenuItem _itemChangelog;
        private System.Windows.Forms.ToolStripMenuItem _itemAbout;
        private System.Windows.Forms.ToolStripMenuItem _menuDebug;
        private System.Windows.Forms.ToolStripMenuItem _itemDebugWindow;
        private System.Windows.Forms.ToolStrip _stripCamera;
        private System.Windows.Forms.ToolStripButton _tsBtnPlane;
        private System.Windows.Forms.ToolStripButton _tsBtnPedestrian;
        private System.Windows.Forms.ToolStripButton _tsBtnOrtho;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripButton _tsBtnCollision;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton _tsBtnResetCamera;
        private System.Windows.Forms.ToolStrip _stripModel;
        private System.Windows.Forms.ToolStripButton _tsBtnModelInfo;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripButton _tsBtnLayerSelector;
        private System.Windows.Forms.ToolStrip _stripDisplay;
        private System.Windows.Forms.ToolStripButton _tsBtnSolid;
        private System.Windows.Forms.ToolStripButton _tsBtnWireframe;
        private System.Windows.Forms.ToolStripButton _tsBtnVertices;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton _tsBtnFront;
        private System.Windows.Forms.ToolStripButton _tsBtnBack;
        private System.Windows.Forms.ToolStripButton _tsBtnBoth;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripButton _tsBtnShowCompass;
        private System.Windows.Forms.ToolStripButton _tsBtnShowLegend;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripButton _tsBtnAlwaysOnTop;
        private System.Windows.Forms.ToolStrip _stripLocation;
        private System.Windows.Forms.ToolStripTextBox _textEasting;
        private System.Windows.Forms.ToolStripTextBox _textNorthing;
        private System.Windows.Forms.ToolStripTextBox _textHeight;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton _tsBtnJumpPosition;
        private System.Windows.Forms.ToolStripButton _tsBtnCopyLocation;
        private System.Windows.Forms.ToolStrip _stripTools;
        private System.Windows.Forms.ToolStrip _stripLastLocations;
        private System.Windows.Forms.ToolStripComboBox _tsComboLastLocations;
        private System.Windows.Forms.ToolStripButton _tsBtnAutoJump;
        private System.Windows.Forms.StatusStrip _stripStatus;
        private System.Windows.Forms.ToolStripStatusLabel _tslProject;
        private System.Windows.Forms.ToolStripStatusLabel _tslModel;
        private System.Windows.Forms.ToolStripStatusLabel _tslDescription;
        private System.Windows.Forms.ToolStripStatusLabel _tslPedHeight;
        private System.Windows.Forms.ToolStripStatusLabel _tslLoading;
        private System.Windows.Forms.ToolStripProgressBar _tspOperation;
        private System.Windows.Forms.ContextMenuStrip _cmControl;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStripMenuItem cacheToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem proxyToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
        private System.Windows.Forms.ToolStripMenuItem showMenuToolStripMenuItem;
    }
}
