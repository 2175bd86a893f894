namespace MelnoNo.DesktopViewer.UI.Tools
{
    partial class TemplateToolWindow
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TemplateToolWindow));
            this._tloLayout = new System.Windows.Forms.TableLayoutPanel();
            this._pbImage = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this._lblDescription = new System.Windows.Forms.Label();
            this._lblTitle = new System.Windows.Forms.Label();
            this._hlpProvider = new System.Windows.Forms.HelpProvider();
            this._stripStatus = new System.Windows.Forms.StatusStrip();
            this._tspProgress = new System.Windows.Forms.ToolStripProgressBar();
            this._pnlContent = new System.Windows.Forms.Panel();
            this._ttControls = new System.Windows.Forms.ToolTip(this.components);
            this._tloLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pbImage)).BeginInit();
            this.panel1.SuspendLayout();
            this._stripStatus.SuspendLayout();
            this.SuspendLayout();
            // 
            // _tloLayout
            // 
            this._tloLayout.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this._tloLayout, "_tloLayout");
            this._tloLayout.Controls.Add(this._pbImage, 1, 0);
            this._tloLayout.Controls.Add(this.panel1, 0, 0);
            this._tloLayout.Name = "_tloLayout";
            // 
            // _pbImage
            // 
            resources.ApplyResources(this._pbImage, "_pbImage");
            this._pbImage.Name = "_pbImage";
            this._pbImage.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this._lblDescription);
            this.panel1.Controls.Add(this._lblTitle);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // _lblDescription
            // 
            resources.ApplyResources(this._lblDescription, "_lblDescription");
            this._lblDescription.Name = "_lblDescription";
            // 
            // _lblTitle
            // 
            resources.ApplyResources(this._lblTitle, "_lblTitle");
            this._lblTitle.Name = "_lblTitle";
            // 
            // _stripStatus
            // 
            resources.ApplyResources(this._hlpProvider, "_hlpProvider");
            this._stripStatus.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._tspProgress});
            this._stripStatus.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            resources.ApplyResources(this._stripStatus, "_stripStatus");
            this._stripStatus.Name = "_stripStatus";
            this._stripStatus.ShowItemToolTips = true;
            this._stripStatus.SizingGrip = false;
            // 
            // _tspProgress
            // 
            this._tspProgress.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this._tspProgress.Name = "_tspProgress";
            resources.ApplyResources(this._tspProgress, "_tspProgress");
            this._tspProgress.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // 
            // _pnlContent
            // 
            resources.ApplyResources(this._pnlContent, "_pnlContent");
            this._pnlContent.Name = "_pnlContent";
            this._hlpProvider.SetShowHelp(this._pnlContent, ((bool)(resources.GetObject("_pnlContent.ShowHelp"))));
            // 
            // TemplateToolWindow
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._pnlContent);
            this.Controls.Add(this._tloLayout);
            this.Controls.Add(this._stripStatus);
            this.DockAreas = WeifenLuo.WinFormsUI.Docking.DockAreas.DockLeft | WeifenLuo.WinFormsUI.Docking.DockAreas.DockRight;
            this.HelpButton = true;
            this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.HideOnClose = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TemplateToolWindow";
            this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.DockLeft;
            this._tloLayout.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._pbImage)).EndInit();
            this.panel1.ResumeLayout(false);
            this._stripStatus.ResumeLayout(false);
            this._stripStatus.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel _tloLayout;
        private System.Windows.Forms.PictureBox _pbImage;
        private System.Windows.Forms.Panel panel1;
        protected System.Windows.Forms.Label _lblDescription;
        protected System.Windows.Forms.Label _lblTitle;
        protected System.Windows.Forms.HelpProvider _hlpProvider;
        protected System.Windows.Forms.StatusStrip _stripStatus;
        private System.Windows.Forms.ToolStripProgressBar _tspProgress;
        protected internal System.Windows.Forms.Panel _pnlContent;
        protected System.Windows.Forms.ToolTip _ttControls;
    }
}
