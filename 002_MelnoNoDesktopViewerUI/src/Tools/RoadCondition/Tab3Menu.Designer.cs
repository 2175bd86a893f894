namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
    partial class Tab3Menu
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Tab3Menu));
            this._tsiHideAll = new System.Windows.Forms.ToolStripMenuItem();
            this._tsiInvertSelection = new System.Windows.Forms.ToolStripMenuItem();
            this._tsiShowAll = new System.Windows.Forms.ToolStripMenuItem();
            this._tsiAddAll = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.SuspendLayout();
            // 
            // _tsiHideAll
            // 
            this._tsiHideAll.Name = "_tsiHideAll";
            resources.ApplyResources(this._tsiHideAll, "_tsiHideAll");
            // 
            // _tsiInvertSelection
            // 
            this._tsiInvertSelection.Name = "_tsiInvertSelection";
            resources.ApplyResources(this._tsiInvertSelection, "_tsiInvertSelection");
            // 
            // _tsiShowAll
            // 
            this._tsiShowAll.Name = "_tsiShowAll";
            resources.ApplyResources(this._tsiShowAll, "_tsiShowAll");
            // 
            // _tsiAddAll
            // 
            this._tsiAddAll.Name = "_tsiAddAll";
            resources.ApplyResources(this._tsiAddAll, "_tsiAddAll");
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // Tab3Menu
            // 
            this.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._tsiAddAll,
            this.toolStripSeparator1,
            this._tsiShowAll,
            this._tsiHideAll,
            this._tsiInvertSelection});
            resources.ApplyResources(this, "$this");
            this.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.OnContextMenuClosed);
            this.Opening += new System.ComponentModel.CancelEventHandler(this.OnContextMenuOpening);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ToolStripMenuItem _tsiHideAll;
        private System.Windows.Forms.ToolStripMenuItem _tsiInvertSelection;
        private System.Windows.Forms.ToolStripMenuItem _tsiShowAll;
        private System.Windows.Forms.ToolStripMenuItem _tsiAddAll;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;


    }
}
