namespace MelnoNo.DesktopViewer.UI.Tools.VectorData
{
    partial class SymbolChooserForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.ToolTip _ttControls;
        private System.Windows.Forms.Button _btnOk;
        private System.Windows.Forms.GroupBox _grpExternal;
        private System.Windows.Forms.Button _btnBrowse;
        private System.Windows.Forms.TextBox _textExternalSymbol;
        private System.Windows.Forms.GroupBox _grpIntegrated;
        private System.Windows.Forms.ListView _lvSymbol;
        private System.Windows.Forms.RadioButton _radioIntegrated;
        private System.Windows.Forms.RadioButton _radioExternal;
        private System.Windows.Forms.ImageList _ilSymbols;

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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SymbolChooserForm));
            this._ttControls = new System.Windows.Forms.ToolTip(this.components);
            this._btnOk = new System.Windows.Forms.Button();
            this._grpExternal = new System.Windows.Forms.GroupBox();
            this._btnBrowse = new System.Windows.Forms.Button();
            this._textExternalSymbol = new System.Windows.Forms.TextBox();
            this._grpIntegrated = new System.Windows.Forms.GroupBox();
            this._lvSymbol = new System.Windows.Forms.ListView();
            this._ilSymbols = new System.Windows.Forms.ImageList(this.components);
            this._radioIntegrated = new System.Windows.Forms.RadioButton();
            this._radioExternal = new System.Windows.Forms.RadioButton();
            this._grpExternal.SuspendLayout();
            this._grpIntegrated.SuspendLayout();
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
            // _btnOk
            // 
            resources.ApplyResources(this._btnOk, "_btnOk");
            this._hlpProvider.SetHelpKeyword(this._btnOk, resources.GetString("_btnOk.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._btnOk, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnOk.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._btnOk, resources.GetString("_btnOk.HelpString"));
            this._btnOk.Name = "_btnOk";
            this._hlpProvider.SetShowHelp(this._btnOk, ((bool)(resources.GetObject("_btnOk.ShowHelp"))));
            this._ttControls.SetToolTip(this._btnOk, resources.GetString("_btnOk.ToolTip"));
            this._btnOk.UseVisualStyleBackColor = true;
            this._btnOk.Click += new System.EventHandler(this.OnOkBtnClick);
            // 
            // _grpExternal
            // 
            resources.ApplyResources(this._grpExternal, "_grpExternal");
            this._grpExternal.Controls.Add(this._btnBrowse);
            this._grpExternal.Controls.Add(this._textExternalSymbol);
            this._hlpProvider.SetHelpKeyword(this._grpExternal, resources.GetString("_grpExternal.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._grpExternal, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpExternal.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._grpExternal, resources.GetString("_grpExternal.HelpString"));
            this._grpExternal.Name = "_grpExternal";
            this._hlpProvider.SetShowHelp(this._grpExternal, ((bool)(resources.GetObject("_grpExternal.ShowHelp"))));
            this._grpExternal.TabStop = false;
            this._ttControls.SetToolTip(this._grpExternal, resources.GetString("_grpExternal.ToolTip"));
            // 
            // _btnBrowse
            // 
            resources.ApplyResources(this._btnBrowse, "_btnBrowse");
            this._hlpProvider.SetHelpKeyword(this._btnBrowse, resources.GetString("_btnBrowse.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._btnBrowse, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnBrowse.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._btnBrowse, resources.GetString("_btnBrowse.HelpString"));
            this._btnBrowse.Name = "_btnBrowse";
            this._hlpProvider.SetShowHelp(this._btnBrowse, ((bool)(resources.GetObject("_btnBrowse.ShowHelp"))));
            this._ttControls.SetToolTip(this._btnBrowse, resources.GetString("_btnBrowse.ToolTip"));
            this._btnBrowse.UseVisualStyleBackColor = true;
            this._btnBrowse.Click += new System.EventHandler(this.OnBrowseBtnClick);
            // 
            // _textExternalSymbol
            // 
            resources.ApplyResources(this._textExternalSymbol, "_textExternalSymbol");
            this._hlpProvider.SetHelpKeyword(this._textExternalSymbol, resources.GetString("_textExternalSymbol.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._textExternalSymbol, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textExternalSymbol.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._textExternalSymbol, resources.GetString("_textExternalSymbol.HelpString"));
            this._textExternalSymbol.Name = "_textExternalSymbol";
            this._hlpProvider.SetShowHelp(this._textExternalSymbol, ((bool)(resources.GetObject("_textExternalSymbol.ShowHelp"))));
            this._ttControls.SetToolTip(this._textExternalSymbol, resources.GetString("_textExternalSymbol.ToolTip"));
            // 
            // _grpIntegrated
            // 
            resources.ApplyResources(this._grpIntegrated, "_grpIntegrated");
            this._grpIntegrated.Controls.Add(this._lvSymbol);
            this._hlpProvider.SetHelpKeyword(this._grpIntegrated, resources.GetString("_grpIntegrated.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._grpIntegrated, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpIntegrated.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._grpIntegrated, resources.GetString("_grpIntegrated.HelpString"));
            this._grpIntegrated.Name = "_grpIntegrated";
            this._hlpProvider.SetShowHelp(this._grpIntegrated, ((bool)(resources.GetObject("_grpIntegrated.ShowHelp"))));
            this._grpIntegrated.TabStop = false;
            this._ttControls.SetToolTip(this._grpIntegrated, resources.GetString("_grpIntegrated.ToolTip"));
            // 
            // _lvSymbol
            // 
            resources.ApplyResources(this._lvSymbol, "_lvSymbol");
            this._hlpProvider.SetHelpKeyword(this._lvSymbol, resources.GetString("_lvSymbol.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lvSymbol, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lvSymbol.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lvSymbol, resources.GetString("_lvSymbol.HelpString"));
            this._lvSymbol.LargeImageList = this._ilSymbols;
            this._lvSymbol.MultiSelect = false;
            this._lvSymbol.Name = "_lvSymbol";
            this._hlpProvider.SetShowHelp(this._lvSymbol, ((bool)(resources.GetObject("_lvSymbol.ShowHelp"))));
            this._lvSymbol.TileSize = new System.Drawing.Size(64, 64);
            this._ttControls.SetToolTip(this._lvSymbol, resources.GetString("_lvSymbol.ToolTip"));
            this._lvSymbol.UseCompatibleStateImageBehavior = false;
            this._lvSymbol.View = System.Windows.Forms.View.Tile;
            // 
            // _ilSymbols
            // 
            this._ilSymbols.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this._ilSymbols, "_ilSymbols");
            this._ilSymbols.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // _radioIntegrated
            // 
            resources.ApplyResources(this._radioIntegrated, "_radioIntegrated");
            this._hlpProvider.SetHelpKeyword(this._radioIntegrated, resources.GetString("_radioIntegrated.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._radioIntegrated, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_radioIntegrated.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._radioIntegrated, resources.GetString("_radioIntegrated.HelpString"));
            this._radioIntegrated.Name = "_radioIntegrated";
            this._hlpProvider.SetShowHelp(this._radioIntegrated, ((bool)(resources.GetObject("_radioIntegrated.ShowHelp"))));
            this._radioIntegrated.TabStop = true;
            this._ttControls.SetToolTip(this._radioIntegrated, resources.GetString("_radioIntegrated.ToolTip"));
            this._radioIntegrated.UseVisualStyleBackColor = true;
            this._radioIntegrated.Click += new System.EventHandler(this.OnSymbolSourceRadioClick);
            // 
            // _radioExternal
            // 
            resources.ApplyResources(this._radioExternal, "_radioExternal");
            this._hlpProvider.SetHelpKeyword(this._radioExternal, resources.GetString("_radioExternal.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._radioExternal, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_radioExternal.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._radioExternal, resources.GetString("_radioExternal.HelpString"));
            this._radioExternal.Name = "_radioExternal";
            this._hlpProvider.SetShowHelp(this._radioExternal, ((bool)(resources.GetObject("_radioExternal.ShowHelp"))));
            this._radioExternal.TabStop = true;
            this._ttControls.SetToolTip(this._radioExternal, resources.GetString("_radioExternal.ToolTip"));
            this._radioExternal.UseVisualStyleBackColor = true;
            this._radioExternal.Click += new System.EventHandler(this.OnSymbolSourceRadioClick);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._radioExternal);
            this.Controls.Add(this._radioIntegrated);
            this.Controls.Add(this._grpIntegrated);
            this.Controls.Add(this._grpExternal);
            this.Controls.Add(this._btnOk);
            this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
            this.Name = "SymbolChooserForm";
            this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this._ttControls.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.Load += new System.EventHandler(this.OnFormLoad);
            this.Controls.SetChildIndex(this._btnOk, 0);
            this.Controls.SetChildIndex(this._grpExternal, 0);
            this.Controls.SetChildIndex(this._grpIntegrated, 0);
            this.Controls.SetChildIndex(this._radioIntegrated, 0);
            this.Controls.SetChildIndex(this._radioExternal, 0);
            this._grpExternal.ResumeLayout(false);
            this._grpExternal.PerformLayout();
            this._grpIntegrated.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
