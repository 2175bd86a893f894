namespace MelnoNo.DesktopViewer.UI.Tools.Object
{
    partial class ObjectToolForm
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ObjectToolForm));
            this._cmSelection = new System.Windows.Forms.ContextMenuStrip(this.components);
            this._miJumpTo = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this._miGroup = new System.Windows.Forms.ToolStripMenuItem();
            this._miUngroup = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this._miRename = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this._miRemove = new System.Windows.Forms.ToolStripMenuItem();
            this._btnCopy = new System.Windows.Forms.Button();
            this._cbActivateSelection = new System.Windows.Forms.CheckBox();
            this._textSelectedObjectId = new System.Windows.Forms.TextBox();
            this._lblSelected = new System.Windows.Forms.Label();
            this._cbHighlightObjects = new System.Windows.Forms.CheckBox();
            this._tvSelectedObjects = new System.Windows.Forms.IntelligentTreeView();
            this._pnlContent.SuspendLayout();
            this._cmSelection.SuspendLayout();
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
            this._pnlContent.Controls.Add(this._btnCopy);
            this._pnlContent.Controls.Add(this._cbActivateSelection);
            this._pnlContent.Controls.Add(this._textSelectedObjectId);
            this._pnlContent.Controls.Add(this._lblSelected);
            this._pnlContent.Controls.Add(this._cbHighlightObjects);
            this._pnlContent.Controls.Add(this._tvSelectedObjects);
            resources.ApplyResources(this._pnlContent, "_pnlContent");
            // 
            // _cmSelection
            // 
            this._cmSelection.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._miJumpTo,
            this.toolStripMenuItem1,
            this._miGroup,
            this._miUngroup,
            this.toolStripMenuItem2,
            this._miRename,
            this.toolStripMenuItem3,
            this._miRemove});
            this._cmSelection.Name = "_cmSelection";
            this._hlpProvider.SetShowHelp(this._cmSelection, ((bool)(resources.GetObject("_cmSelection.ShowHelp"))));
            resources.ApplyResources(this._cmSelection, "_cmSelection");
            this._cmSelection.Opening += new System.ComponentModel.CancelEventHandler(this.OnContextMenuOpening);
            // 
            // _miJumpTo
            // 
            this._miJumpTo.Name = "_miJumpTo";
            resources.ApplyResources(this._miJumpTo, "_miJumpTo");
            this._miJumpTo.Click += new System.EventHandler(this.OnJumpItemClick);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            // 
            // _miGroup
            // 
            this._miGroup.Name = "_miGroup";
            resources.ApplyResources(this._miGroup, "_miGroup");
            this._miGroup.Click += new System.EventHandler(this.OnGroupItemClick);
            // 
            // _miUngroup
            // 
            this._miUngroup.Name = "_miUngroup";
            resources.ApplyResources(this._miUngroup, "_miUngroup");
            this._miUngroup.Click += new System.EventHandler(this.OnUngroupItemClick);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            resources.ApplyResources(this.toolStripMenuItem2, "toolStripMenuItem2");
            // 
            // _miRename
            // 
            this._miRename.Name = "_miRename";
            resources.ApplyResources(this._miRename, "_miRename");
            this._miRename.Click += new System.EventHandler(this.OnRenameItemClick);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            resources.ApplyResources(this.toolStripMenuItem3, "toolStripMenuItem3");
            // 
            // _miRemove
            // 
            this._miRemove.Name = "_miRemove";
            resources.ApplyResources(this._miRemove, "_miRemove");
            this._miRemove.Click += new System.EventHandler(this.OnRemoveItemClick);
            // 
            // _btnCopy
            // 
            resources.ApplyResources(this._btnCopy, "_btnCopy");
            this._btnCopy.Name = "_btnCopy";
            this._hlpProvider.SetShowHelp(this._btnCopy, ((bool)(resources.GetObject("_btnCopy.ShowHelp"))));
            this._btnCopy.UseVisualStyleBackColor = true;
            this._btnCopy.Click += new System.EventHandler(this.OnCopyBtnClick);
            // 
            // _cbActivateSelection
            // 
            resources.ApplyResources(this._cbActivateSelection, "_cbActivateSelection");
            this._cbActivateSelection.Name = "_cbActivateSelection";
            this._hlpProvider.SetShowHelp(this._cbActivateSelection, ((bool)(resources.GetObject("_cbActivateSelection.ShowHelp"))));
            this._cbActivateSelection.UseVisualStyleBackColor = true;
            this._cbActivateSelection.CheckedChanged += new System.EventHandler(this.OnActivateSelectionBtnCheckedChanged);
            // 
            // _textSelectedObjectId
            // 
            resources.ApplyResources(this._textSelectedObjectId, "_textSelectedObjectId");
            this._textSelectedObjectId.Name = "_textSelectedObjectId";
            this._textSelectedObjectId.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textSelectedObjectId, ((bool)(resources.GetObject("_textSelectedObjectId.ShowHelp"))));
            // 
            // _lblSelected
            // 
            resources.ApplyResources(this._lblSelected, "_lblSelected");
            this._lblSelected.Name = "_lblSelected";
            this._hlpProvider.SetShowHelp(this._lblSelected, ((bool)(resources.GetObject("_lblSelected.ShowHelp"))));
            // 
            // _cbHighlightObjects
            // 
            resources.ApplyResources(this._cbHighlightObjects, "_cbHighlightObjects");
            this._cbHighlightObjects.Name = "_cbHighlightObjects";
            this._hlpProvider.SetShowHelp(this._cbHighlightObjects, ((bool)(resources.GetObject("_cbHighlightObjects.ShowHelp"))));
            this._cbHighlightObjects.UseVisualStyleBackColor = true;
            this._cbHighlightObjects.CheckedChanged += new System.EventHandler(this.OnHighlightCheckedChanged);
            // 
            // _tvSelectedObjects
            // 
            this._tvSelectedObjects.AllowDrop = true;
            resources.ApplyResources(this._tvSelectedObjects, "_tvSelectedObjects");
            this._tvSelectedObjects.FullRowSelect = true;
            this._tvSelectedObjects.HideSelection = false;
            this._tvSelectedObjects.LabelEdit = true;
            this._tvSelectedObjects.Name = "_tvSelectedObjects";
            this._hlpProvider.SetShowHelp(this._tvSelectedObjects, ((bool)(resources.GetObject("_tvSelectedObjects.ShowHelp"))));
            this._tvSelectedObjects.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterNodeCheck);
            this._tvSelectedObjects.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.OnTreeNodeDrag);
            this._tvSelectedObjects.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterNodeSelected);
            this._tvSelectedObjects.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.OnNodeMouseClick);
            this._tvSelectedObjects.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.OnNodeDoubleClick);
            this._tvSelectedObjects.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDrop);
            this._tvSelectedObjects.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnDragEnter);
            this._tvSelectedObjects.DragOver += new System.Windows.Forms.DragEventHandler(this.OnDragOver);
            this._tvSelectedObjects.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnTreeViewKeyDown);
            // 
            // ObjectToolForm
            // 
            resources.ApplyResources(this, "$this");
            this.Description = "Objekte auswählen und ausblenden";
            this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.Name = "ObjectToolForm";
            this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.DockStateChanged += new System.EventHandler(this.OnDockStateChanged);
            this.VisibleChanged += new System.EventHandler(this.OnFormVisibleChanged);
            this.Controls.SetChildIndex(this._pnlContent, 0);
            this._pnlContent.ResumeLayout(false);
            this._pnlContent.PerformLayout();
            this._cmSelection.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ContextMenuStrip _cmSelection;
        private System.Windows.Forms.ToolStripMenuItem _miRemove;
        private System.Windows.Forms.ToolStripMenuItem _miJumpTo;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem _miGroup;
        private System.Windows.Forms.ToolStripMenuItem _miUngroup;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem _miRename;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.Button _btnCopy;
        internal System.Windows.Forms.CheckBox _cbActivateSelection;
        private System.Windows.Forms.TextBox _textSelectedObjectId;
        private System.Windows.Forms.Label _lblSelected;
        private System.Windows.Forms.CheckBox _cbHighlightObjects;
        private System.Windows.Forms.IntelligentTreeView _tvSelectedObjects;
    }
}
