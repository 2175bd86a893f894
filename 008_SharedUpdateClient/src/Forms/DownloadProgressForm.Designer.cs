namespace Shared.UpdateClient.Forms
{
    partial class DownloadProgressForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DownloadProgressForm));
            this._prgDownload = new System.Windows.Forms.ProgressBar();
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
            // _prgDownload
            // 
            resources.ApplyResources(this._prgDownload, "_prgDownload");
            this._prgDownload.Name = "_prgDownload";
            this._hlpProvider.SetShowHelp(this._prgDownload, ((bool)(resources.GetObject("_prgDownload.ShowHelp"))));
            // 
            // DownloadProgressForm
            // 
            resources.ApplyResources(this, "$this");
            this.ControlBox = false;
            this.Controls.Add(this._prgDownload);
            this.HelpButton = false;
            this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.Name = "DownloadProgressForm";
            this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Load += new System.EventHandler(this.OnFormLoad);
            this.Shown += new System.EventHandler(this.OnFormShown);
            this.Controls.SetChildIndex(this._prgDownload, 0);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.ProgressBar _prgDownload;
    }
}
