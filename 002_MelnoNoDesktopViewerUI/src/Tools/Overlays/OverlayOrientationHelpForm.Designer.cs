namespace MelnoNo.DesktopViewer.UI.Tools.Overlays
{
    partial class OverlayOrientationHelpForm
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OverlayOrientationHelpForm));
            this._pbOrientation = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this._pbOrientation)).BeginInit();
            this.SuspendLayout();
            // 
            // _lblDescription
            // 
            resources.ApplyResources(this._lblDescription, "_lblDescription");
            this._hlpProvider.SetHelpKeyword(this._lblDescription, resources.GetString("_lblDescription.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblDescription, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblDescription.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblDescription, resources.GetString("_lblDescription.HelpString"));
            // 
            // _lblTitle
            // 
            resources.ApplyResources(this._lblTitle, "_lblTitle");
            this._hlpProvider.SetHelpKeyword(this._lblTitle, resources.GetString("_lblTitle.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblTitle, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblTitle.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblTitle, resources.GetString("_lblTitle.HelpString"));
            // 
            // _hlpProvider
            // 
            resources.ApplyResources(this._hlpProvider, "_hlpProvider");
            // 
            // _pbOrientation
            // 
            resources.ApplyResources(this._pbOrientation, "_pbOrientation");
            this._hlpProvider.SetHelpKeyword(this._pbOrientation, resources.GetString("_pbOrientation.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._pbOrientation, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pbOrientation.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._pbOrientation, resources.GetString("_pbOrientation.HelpString"));
            this._pbOrientation.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgYawPitchRoll;
            this._pbOrientation.Name = "_pbOrientation";
            this._hlpProvider.SetShowHelp(this._pbOrientation, ((bool)(resources.GetObject("_pbOrientation.ShowHelp"))));
            this._pbOrientation.TabStop = false;
            // 
            // OverlayOrientationHelpForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._pbOrientation);
            this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
            this.Name = "OverlayOrientationHelpForm";
            this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Controls.SetChildIndex(this._pbOrientation, 0);
            ((System.ComponentModel.ISupportInitialize)(this._pbOrientation)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.PictureBox _pbOrientation;
    }
}
