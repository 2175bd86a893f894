namespace MelnoNo.DesktopViewer.UI.Tools.Xray
{
    partial class XrayForm
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(XrayForm));
            this._cbActivate = new System.Windows.Forms.CheckBox();
            this._grpBuildingTransparency = new System.Windows.Forms.GroupBox();
            this._trackBuildingTransparency = new System.Windows.Forms.TrackBar();
            this._grpTerrainTransparency = new System.Windows.Forms.GroupBox();
            this._trackTerrainTransparency = new System.Windows.Forms.TrackBar();
            this._pnlContent.SuspendLayout();
            this._grpBuildingTransparency.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackBuildingTransparency)).BeginInit();
            this._grpTerrainTransparency.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackTerrainTransparency)).BeginInit();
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
            this._pnlContent.Controls.Add(this._grpBuildingTransparency);
            this._pnlContent.Controls.Add(this._grpTerrainTransparency);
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
            // _grpBuildingTransparency
            // 
            resources.ApplyResources(this._grpBuildingTransparency, "_grpBuildingTransparency");
            this._grpBuildingTransparency.Controls.Add(this._trackBuildingTransparency);
            this._grpBuildingTransparency.Name = "_grpBuildingTransparency";
            this._hlpProvider.SetShowHelp(this._grpBuildingTransparency, ((bool)(resources.GetObject("_grpBuildingTransparency.ShowHelp"))));
            this._grpBuildingTransparency.TabStop = false;
            // 
            // _trackBuildingTransparency
            // 
            resources.ApplyResources(this._trackBuildingTransparency, "_trackBuildingTransparency");
            this._trackBuildingTransparency.Maximum = 100;
            this._trackBuildingTransparency.Name = "_trackBuildingTransparency";
            this._hlpProvider.SetShowHelp(this._trackBuildingTransparency, ((bool)(resources.GetObject("_trackBuildingTransparency.ShowHelp"))));
            this._trackBuildingTransparency.TickFrequency = 10;
            this._trackBuildingTransparency.TickStyle = System.Windows.Forms.TickStyle.Both;
            this._trackBuildingTransparency.Scroll += new System.EventHandler(this.OnTransparencyTrackScroll);
            // 
            // _grpTerrainTransparency
            // 
            resources.ApplyResources(this._grpTerrainTransparency, "_grpTerrainTransparency");
            this._grpTerrainTransparency.Controls.Add(this._trackTerrainTransparency);
            this._grpTerrainTransparency.Name = "_grpTerrainTransparency";
            this._hlpProvider.SetShowHelp(this._grpTerrainTransparency, ((bool)(resources.GetObject("_grpTerrainTransparency.ShowHelp"))));
            this._grpTerrainTransparency.TabStop = false;
            // 
            // _trackTerrainTransparency
            // 
            this._trackTerrainTransparency.Scroll += new System.EventHandler(this.OnTransparencyTrackScroll);
            resources.ApplyResources(this._trackTerrainTransparency, "_trackTerrainTransparency");
            this._trackTerrainTransparency.Maximum = 100;
            this._trackTerrainTransparency.Name = "_trackTerrainTransparency";
            this._hlpProvider.SetShowHelp(this._trackTerrainTransparency, ((bool)(resources.GetObject("_trackTerrainTransparency.ShowHelp"))));
            this._trackTerrainTransparency.TickFrequency = 10;
            this._trackTerrainTransparency.TickStyle = System.Windows.Forms.TickStyle.Both;
            // 
            // XrayForm
            // 
            resources.ApplyResources(this, "$this");
            this.Description = "Transparente Darstellung eines Modells";
            this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.Name = "XrayForm";
            this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this._pnlContent.ResumeLayout(false);
            this._pnlContent.PerformLayout();
            this._grpBuildingTransparency.ResumeLayout(false);
            this._grpBuildingTransparency.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackBuildingTransparency)).EndInit();
            this._grpTerrainTransparency.ResumeLayout(false);
            this._grpTerrainTransparency.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackTerrainTransparency)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox _cbActivate;
        private System.Windows.Forms.GroupBox _grpBuildingTransparency;
        private System.Windows.Forms.TrackBar _trackBuildingTransparency;
        private System.Windows.Forms.GroupBox _grpTerrainTransparency;
        private System.Windows.Forms.TrackBar _trackTerrainTransparency;
    }
}
