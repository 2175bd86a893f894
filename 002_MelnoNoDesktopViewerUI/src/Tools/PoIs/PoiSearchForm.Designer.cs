namespace MelnoNo.DesktopViewer.UI.Tools.PoIs
{
    partial class PoiSearchForm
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
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PoiSearchForm));
            this.panel2 = new System.Windows.Forms.Panel();
            this.listView2 = new System.Windows.Forms.ListView();
            this.panel3 = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this._grpDetails = new System.Windows.Forms.GroupBox();
            this._htmlPoi = new Shared.UI.Controls.HtmlControl();
            this._tvPois = new System.Windows.Forms.TreeView();
            this._cbShowMarkers = new System.Windows.Forms.CheckBox();
            this._grpSearch = new System.Windows.Forms.GroupBox();
            this._textSearch = new System.Windows.Forms.TextBox();
            this._pnlContent.SuspendLayout();
            this.panel2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this._grpDetails.SuspendLayout();
            this._grpSearch.SuspendLayout();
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
            this._pnlContent.Controls.Add(this._grpDetails);
            this._pnlContent.Controls.Add(this._tvPois);
            this._pnlContent.Controls.Add(this._cbShowMarkers);
            this._pnlContent.Controls.Add(this._grpSearch);
            this._hlpProvider.SetHelpKeyword(this._pnlContent, resources.GetString("_pnlContent.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._pnlContent, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pnlContent.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._pnlContent, resources.GetString("_pnlContent.HelpString"));
            this._hlpProvider.SetShowHelp(this._pnlContent, ((bool)(resources.GetObject("_pnlContent.ShowHelp"))));
            this._ttControls.SetToolTip(this._pnlContent, resources.GetString("_pnlContent.ToolTip"));
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Controls.Add(this.listView2);
            this._hlpProvider.SetHelpKeyword(this.panel2, resources.GetString("panel2.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.panel2, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("panel2.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.panel2, resources.GetString("panel2.HelpString"));
            this.panel2.Name = "panel2";
            this._hlpProvider.SetShowHelp(this.panel2, ((bool)(resources.GetObject("panel2.ShowHelp"))));
            this._ttControls.SetToolTip(this.panel2, resources.GetString("panel2.ToolTip"));
            // 
            // listView2
            // 
            resources.ApplyResources(this.listView2, "listView2");
            this.listView2.FullRowSelect = true;
            this._hlpProvider.SetHelpKeyword(this.listView2, resources.GetString("listView2.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.listView2, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("listView2.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.listView2, resources.GetString("listView2.HelpString"));
            this.listView2.Name = "listView2";
            this._hlpProvider.SetShowHelp(this.listView2, ((bool)(resources.GetObject("listView2.ShowHelp"))));
            this._ttControls.SetToolTip(this.listView2, resources.GetString("listView2.ToolTip"));
            this.listView2.UseCompatibleStateImageBehavior = false;
            // 
            // panel3
            // 
            resources.ApplyResources(this.panel3, "panel3");
            this._hlpProvider.SetHelpKeyword(this.panel3, resources.GetString("panel3.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.panel3, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("panel3.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.panel3, resources.GetString("panel3.HelpString"));
            this.panel3.Name = "panel3";
            this._hlpProvider.SetShowHelp(this.panel3, ((bool)(resources.GetObject("panel3.ShowHelp"))));
            this._ttControls.SetToolTip(this.panel3, resources.GetString("panel3.ToolTip"));
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.webBrowser1);
            this._hlpProvider.SetHelpKeyword(this.groupBox1, resources.GetString("groupBox1.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.groupBox1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("groupBox1.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.groupBox1, resources.GetString("groupBox1.HelpString"));
            this.groupBox1.Name = "groupBox1";
            this._hlpProvider.SetShowHelp(this.groupBox1, ((bool)(resources.GetObject("groupBox1.ShowHelp"))));
            this.groupBox1.TabStop = false;
            this._ttControls.SetToolTip(this.groupBox1, resources.GetString("groupBox1.ToolTip"));
            // 
            // webBrowser1
            // 
            resources.ApplyResources(this.webBrowser1, "webBrowser1");
            this.webBrowser1.AllowWebBrowserDrop = false;
            this._hlpProvider.SetHelpKeyword(this.webBrowser1, resources.GetString("webBrowser1.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.webBrowser1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("webBrowser1.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.webBrowser1, resources.GetString("webBrowser1.HelpString"));
            this.webBrowser1.Name = "webBrowser1";
            this._hlpProvider.SetShowHelp(this.webBrowser1, ((bool)(resources.GetObject("webBrowser1.ShowHelp"))));
            this._ttControls.SetToolTip(this.webBrowser1, resources.GetString("webBrowser1.ToolTip"));
            this.webBrowser1.WebBrowserShortcutsEnabled = false;
            // 
            // _grpDetails
            // 
            resources.ApplyResources(this._grpDetails, "_grpDetails");
            this._grpDetails.Controls.Add(this._htmlPoi);
            this._hlpProvider.SetHelpKeyword(this._grpDetails, resources.GetString("_grpDetails.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._grpDetails, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpDetails.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._grpDetails, resources.GetString("_grpDetails.HelpString"));
            this._grpDetails.Name = "_grpDetails";
            this._hlpProvider.SetShowHelp(this._grpDetails, ((bool)(resources.GetObject("_grpDetails.ShowHelp"))));
            this._grpDetails.TabStop = false;
            this._ttControls.SetToolTip(this._grpDetails, resources.GetString("_grpDetails.ToolTip"));
            // 
            // _htmlPoi
            // 
            resources.ApplyResources(this._htmlPoi, "_htmlPoi");
            this._htmlPoi.Content = "";
            this._hlpProvider.SetHelpKeyword(this._htmlPoi, resources.GetString("_htmlPoi.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._htmlPoi, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_htmlPoi.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._htmlPoi, resources.GetString("_htmlPoi.HelpString"));
            this._htmlPoi.Name = "_htmlPoi";
            this._hlpProvider.SetShowHelp(this._htmlPoi, ((bool)(resources.GetObject("_htmlPoi.ShowHelp"))));
            this._ttControls.SetToolTip(this._htmlPoi, resources.GetString("_htmlPoi.ToolTip"));
            // 
            // _tvPois
            // 
            resources.ApplyResources(this._tvPois, "_tvPois");
            this._hlpProvider.SetHelpKeyword(this._tvPois, resources.GetString("_tvPois.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tvPois, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tvPois.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tvPois, resources.GetString("_tvPois.HelpString"));
            this._tvPois.HideSelection = false;
            this._tvPois.Name = "_tvPois";
            this._hlpProvider.SetShowHelp(this._tvPois, ((bool)(resources.GetObject("_tvPois.ShowHelp"))));
            this._ttControls.SetToolTip(this._tvPois, resources.GetString("_tvPois.ToolTip"));
            this._tvPois.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.OnPoiTreeAfterCollapse);
            this._tvPois.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.OnPoiTreeAfterExpand);
            this._tvPois.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnPoiTreeViewAfterSelect);
            this._tvPois.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.OnPoiTreeNodeDoubleClick);
            // 
            // _cbShowMarkers
            // 
            resources.ApplyResources(this._cbShowMarkers, "_cbShowMarkers");
            this._hlpProvider.SetHelpKeyword(this._cbShowMarkers, resources.GetString("_cbShowMarkers.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._cbShowMarkers, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_cbShowMarkers.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._cbShowMarkers, resources.GetString("_cbShowMarkers.HelpString"));
            this._cbShowMarkers.Name = "_cbShowMarkers";
            this._hlpProvider.SetShowHelp(this._cbShowMarkers, ((bool)(resources.GetObject("_cbShowMarkers.ShowHelp"))));
            this._ttControls.SetToolTip(this._cbShowMarkers, resources.GetString("_cbShowMarkers.ToolTip"));
            this._cbShowMarkers.UseVisualStyleBackColor = true;
            this._cbShowMarkers.Click += new System.EventHandler(this.OnShowMarkersClick);
            // 
            // _grpSearch
            // 
            resources.ApplyResources(this._grpSearch, "_grpSearch");
            this._grpSearch.Controls.Add(this._textSearch);
            this._hlpProvider.SetHelpKeyword(this._grpSearch, resources.GetString("_grpSearch.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._grpSearch, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpSearch.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._grpSearch, resources.GetString("_grpSearch.HelpString"));
            this._grpSearch.Name = "_grpSearch";
            this._hlpProvider.SetShowHelp(this._grpSearch, ((bool)(resources.GetObject("_grpSearch.ShowHelp"))));
            this._grpSearch.TabStop = false;
            this._ttControls.SetToolTip(this._grpSearch, resources.GetString("_grpSearch.ToolTip"));
            // 
            // _textSearch
            // 
            resources.ApplyResources(this._textSearch, "_textSearch");
            this._hlpProvider.SetHelpKeyword(this._textSearch, resources.GetString("_textSearch.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._textSearch, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textSearch.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._textSearch, resources.GetString("_textSearch.HelpString"));
            this._textSearch.Name = "_textSearch";
            this._hlpProvider.SetShowHelp(this._textSearch, ((bool)(resources.GetObject("_textSearch.ShowHelp"))));
            this._ttControls.SetToolTip(this._textSearch, resources.GetString("_textSearch.ToolTip"));
            this._textSearch.TextChanged += new System.EventHandler(this.OnSearchTextChanged);
            // 
            // PoiSearchForm
            // 
            resources.ApplyResources(this, "$this");
            this.Description = "Suche nach PoIs in einem Model";
            this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
            this.Name = "PoiSearchForm";
            this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this._ttControls.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.Activated += new System.EventHandler(this.OnFormActivated);
            this.VisibleChanged += new System.EventHandler(this.OnFormVisibleChanged);
            this._pnlContent.ResumeLayout(false);
            this._pnlContent.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this._grpDetails.ResumeLayout(false);
            this._grpSearch.ResumeLayout(false);
            this._grpSearch.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.ListView listView2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.WebBrowser webBrowser1;
        private System.Windows.Forms.GroupBox _grpDetails;
        private Shared.UI.Controls.HtmlControl _htmlPoi;
        private System.Windows.Forms.TreeView _tvPois;
        private System.Windows.Forms.CheckBox _cbShowMarkers;
        private System.Windows.Forms.GroupBox _grpSearch;
        private System.Windows.Forms.TextBox _textSearch;
    }
}
