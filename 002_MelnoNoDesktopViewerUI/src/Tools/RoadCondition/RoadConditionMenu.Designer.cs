using System.ComponentModel;
using System.Windows.Forms;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition {
    partial class RoadConditionMenu {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;


        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        /// true if managed resources should be disposed; otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RoadConditionMenu));
            this._tsiAdd = new System.Windows.Forms.ToolStripMenuItem();
            this._tsiSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this._tsiSelectSection = new System.Windows.Forms.ToolStripMenuItem();
            this._tsiSelectStreet = new System.Windows.Forms.ToolStripMenuItem();
            this._tsiHideNonSelected = new System.Windows.Forms.ToolStripMenuItem();
            this._tsiSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this._tsiSelectPart = new System.Windows.Forms.ToolStripMenuItem();
            this._tsiHideDone = new System.Windows.Forms.ToolStripMenuItem();
            this._tsiShowParts = new System.Windows.Forms.ToolStripMenuItem();
            this.SuspendLayout();
            // 
            // _tsiAdd
            // 
            this._tsiAdd.Name = "_tsiAdd";
            resources.ApplyResources(this._tsiAdd, "_tsiAdd");
            // 
            // _tsiSeparator1
            // 
            this._tsiSeparator1.Name = "_tsiSeparator1";
            resources.ApplyResources(this._tsiSeparator1, "_tsiSeparator1");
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
            // _tsiHideNonSelected
            // 
            this._tsiHideNonSelected.CheckOnClick = true;
            this._tsiHideNonSelected.Name = "_tsiHideNonSelected";
            resources.ApplyResources(this._tsiHideNonSelected, "_tsiHideNonSelected");
            // 
            // _tsiSeparator2
            // 
            this._tsiSeparator2.Name = "_tsiSeparator2";
            resources.ApplyResources(this._tsiSeparator2, "_tsiSeparator2");
            // 
            // _tsiSelectPart
            // 
            this._tsiSelectPart.Name = "_tsiSelectPart";
            resources.ApplyResources(this._tsiSelectPart, "_tsiSelectPart");
            // 
            // _tsiHideDone
            // 
            this._tsiHideDone.CheckOnClick = true;
            this._tsiHideDone.Name = "_tsiHideDone";
            resources.ApplyResources(this._tsiHideDone, "_tsiHideDone");
            // 
            // _tsiShowParts
            // 
            this._tsiShowParts.CheckOnClick = true;
            this._tsiShowParts.Name = "_tsiShowParts";
            resources.ApplyResources(this._tsiShowParts, "_tsiShowParts");
            // 
            // RoadConditionMenu
            // 
            this.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._tsiAdd,
            this._tsiSeparator1,
            this._tsiShowParts,
            this._tsiHideNonSelected,
            this._tsiHideDone,
            this._tsiSeparator2,
            this._tsiSelectPart,
            this._tsiSelectSection,
            this._tsiSelectStreet});
            resources.ApplyResources(this, "$this");
            this.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.OnContextMenuClosed);
            this.Opening += new System.ComponentModel.CancelEventHandler(this.OnContextMenuOpening);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ToolStripMenuItem _tsiAdd;
        private System.Windows.Forms.ToolStripSeparator _tsiSeparator1;
        private System.Windows.Forms.ToolStripMenuItem _tsiSelectSection;
        private System.Windows.Forms.ToolStripMenuItem _tsiSelectStreet;
        private System.Windows.Forms.ToolStripMenuItem _tsiHideNonSelected;
        private System.Windows.Forms.ToolStripSeparator _tsiSeparator2;
        private System.Windows.Forms.ToolStripMenuItem _tsiSelectPart;
        private ToolStripMenuItem _tsiHideDone;
        private ToolStripMenuItem _tsiShowParts;
    }
}
