namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
    partial class RoadConditionPartsMenu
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RoadConditionPartsMenu));
            this._tsiClearAll = new System.Windows.Forms.ToolStripMenuItem();
            this._tsiRemove = new System.Windows.Forms.ToolStripMenuItem();
            this._tsiSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this._tsiCopy = new System.Windows.Forms.ToolStripMenuItem();
            this._tsiPaste = new System.Windows.Forms.ToolStripMenuItem();
            this._tsiSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this._tsiJumpToPart = new System.Windows.Forms.ToolStripMenuItem();
            this._tsiSelectSection = new System.Windows.Forms.ToolStripMenuItem();
            this._tsiSelectStreet = new System.Windows.Forms.ToolStripMenuItem();
            this._tsiSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this._tsiEditScreenshot = new System.Windows.Forms.ToolStripMenuItem();
            this._tsiSelectPart = new System.Windows.Forms.ToolStripMenuItem();
            this.SuspendLayout();
            // 
            // _tsiClearAll
            // 
            this._tsiClearAll.Name = "_tsiClearAll";
            resources.ApplyResources(this._tsiClearAll, "_tsiClearAll");
            // 
            // _tsiRemove
            // 
            this._tsiRemove.Name = "_tsiRemove";
            resources.ApplyResources(this._tsiRemove, "_tsiRemove");
            // 
            // _tsiSeparator1
            // 
            this._tsiSeparator1.Name = "_tsiSeparator1";
            resources.ApplyResources(this._tsiSeparator1, "_tsiSeparator1");
            // 
            // _tsiCopy
            // 
            this._tsiCopy.Name = "_tsiCopy";
            resources.ApplyResources(this._tsiCopy, "_tsiCopy");
            // 
            // _tsiPaste
            // 
            this._tsiPaste.Name = "_tsiPaste";
            resources.ApplyResources(this._tsiPaste, "_tsiPaste");
            // 
            // _tsiSeparator2
            // 
            this._tsiSeparator2.Name = "_tsiSeparator2";
            resources.ApplyResources(this._tsiSeparator2, "_tsiSeparator2");
            // 
            // _tsiJumpToPart
            // 
            this._tsiJumpToPart.Name = "_tsiJumpToPart";
            resources.ApplyResources(this._tsiJumpToPart, "_tsiJumpToPart");
            // 
            // _tsiSelectSection
            // 
            this._tsiSelectSection.Name = "_tsiSelectSection";
            resources.ApplyResources(this._tsiSelectSection, "_tsiSelectSection");
            // 
            // _tsiSelectStreet
            // 
            this._tsiSelectStreet.Name = "_tsiSelectStreet";
            resources.ApplyResources(this._tsiSelectStreet, "_tsiSelectStreet");
            // 
            // _tsiSeparator3
            // 
            this._tsiSeparator3.Name = "_tsiSeparator3";
            resources.ApplyResources(this._tsiSeparator3, "_tsiSeparator3");
            // 
            // _tsiEditScreenshot
            // 
            this._tsiEditScreenshot.Name = "_tsiEditScreenshot";
            resources.ApplyResources(this._tsiEditScreenshot, "_tsiEditScreenshot");
            // 
            // _tsiSelectPart
            // 
            this._tsiSelectPart.Name = "_tsiSelectPart";
            resources.ApplyResources(this._tsiSelectPart, "_tsiSelectPart");
            // 
            // RoadConditionPartsMenu
            // 
            this.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._tsiRemove,
            this._tsiClearAll,
            this._tsiSeparator1,
            this._tsiCopy,
            this._tsiPaste,
            this._tsiSeparator2,
            this._tsiEditScreenshot,
            this._tsiSeparator3,
            this._tsiJumpToPart,
            this._tsiSelectPart,
            this._tsiSelectSection,
            this._tsiSelectStreet});
            resources.ApplyResources(this, "$this");
            this.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.OnContextMenuClosed);
            this.Opening += new System.ComponentModel.CancelEventHandler(this.OnContextMenuOpening);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ToolStripMenuItem _tsiClearAll;
        private System.Windows.Forms.ToolStripMenuItem _tsiRemove;
        private System.Windows.Forms.ToolStripSeparator _tsiSeparator1;
        private System.Windows.Forms.ToolStripMenuItem _tsiCopy;
        private System.Windows.Forms.ToolStripMenuItem _tsiPaste;
        private System.Windows.Forms.ToolStripSeparator _tsiSeparator2;
        private System.Windows.Forms.ToolStripMenuItem _tsiJumpToPart;
        private System.Windows.Forms.ToolStripMenuItem _tsiSelectSection;
        private System.Windows.Forms.ToolStripMenuItem _tsiSelectStreet;
        private System.Windows.Forms.ToolStripSeparator _tsiSeparator3;
        private System.Windows.Forms.ToolStripMenuItem _tsiEditScreenshot;
        private System.Windows.Forms.ToolStripMenuItem _tsiSelectPart;


    }
}
