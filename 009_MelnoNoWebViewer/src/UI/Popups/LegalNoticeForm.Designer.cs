using System.Windows.Forms;

namespace MelnoNo.WebViewer.UI.Popups
{
    partial class LegalNoticeForm
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Panel panel2;
        private Shared.UI.Controls.HtmlControl _htmlLicense;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region component designer

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LegalNoticeForm));
            this.panel2 = new System.Windows.Forms.Panel();
            this._htmlLicense = new Shared.UI.Controls.HtmlControl();
            this.panel2.SuspendLayout();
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
            // panel2
            // 
            this.panel2.Controls.Add(this._htmlLicense);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            this._hlpProvider.SetShowHelp(this.panel2, ((bool)(resources.GetObject("panel2.ShowHelp"))));
            // 
            // _htmlLicense
            // 
            resources.ApplyResources(this._htmlLicense, "_htmlLicense");
            this._htmlLicense.Content = null;
            this._htmlLicense.Name = "_htmlLicense";
            // 
            // LegalNoticeForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.panel2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this.Name = "LegalNoticeForm";
            this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Controls.SetChildIndex(this.panel2, 0);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
