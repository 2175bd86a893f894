namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
    partial class Tab4Menu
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Tab4Menu));
            this._tsiHideAll = new System.Windows.Forms.ToolStripMenuItem();
            this._tsiInvertSelection = new System.Windows.Forms.ToolStripMenuItem();
            this._tsiShowAll = new System.Windows.Forms.ToolStripMenuItem();
            this._tsiAddAll = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this._tsiAdd = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this._tsiJump = new System.Windows.Forms.ToolStripMenuItem();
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
            // _tsiAdd
            // 
            this._tsiAdd.Name = "_tsiAdd";
            resources.ApplyResources(this._tsiAdd, "_tsiAdd");
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // _tsiJump
            // 
            this._tsiJump.Name = "_tsiJump";
            resources.ApplyResources(this._tsiJump, "_tsiJump");
            // 
            // Tab4Menu
            // 
            this.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._tsiAdd,
            this._tsiAddAll,
            this.toolStripSeparator1,
            this._tsiJump,
            this.toolStripSeparator2,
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
        private System.Windows.Forms.ToolStripMenuItem _tsiAdd;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem _tsiJump;


    }
}
