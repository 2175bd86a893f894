using System.Collections.Generic;
using System.Drawing;

namespace System.Windows.Forms
{
    /// <summary>
    /// A tree of IntelligentTreeNodes: a click on a node's state image (check box or radio button)
    /// toggles that node, and the nodes report their check changes through BeforeCheck and
    /// AfterCheck.
    /// </summary>
    public class IntelligentTreeView : TreeView
    {
        /// <summary>
        /// The state images that IntelligentTreeNode.UpdateImageIndex picks: 0 check box off,
        /// 1 check box on, 2 radio button off, 3 radio button on.
        /// </summary>
        public IntelligentTreeView()
        {
            StateImageList = new ImageList { ImageSize = new Size(16, 16) };
            for (int i = 0; i < 4; i++)
            {
                var image = new Bitmap(16, 16);
                using (Graphics g = Graphics.FromImage(image))
                {
                    ButtonState state = i % 2 == 1 ? ButtonState.Checked : ButtonState.Normal;
                    if (i < 2)
                        ControlPaint.DrawCheckBox(g, 1, 1, 14, 14, state | ButtonState.Flat);
                    else
                        ControlPaint.DrawRadioButton(g, 1, 1, 14, 14, state);
                }
                StateImageList.Images.Add(image);
            }
        }

        internal void FireBeforeCheckEvent(IntelligentTreeNode node)
        {
            OnBeforeCheck(new TreeViewCancelEventArgs(node, false, TreeViewAction.Unknown));
        }

        internal void FireAfterCheckEvent(IntelligentTreeNode node)
        {
            OnAfterCheck(new TreeViewEventArgs(node, TreeViewAction.Unknown));
        }

        private readonly List<TreeNode> _selectedNodes = new List<TreeNode>();

        /// <summary>Raised for each node that leaves the selection.</summary>
        public event EventHandler<TreeViewEventArgs> NodeUnselected;

        /// <summary>
        /// The selected nodes: a click selects one node, a click with Ctrl adds the node to the
        /// selection or takes it out again.
        /// </summary>
        public IList<TreeNode> SelectedNodes
        {
            get
            {
                // Nodes removed from the tree leave the selection.
                _selectedNodes.RemoveAll(n => n.TreeView != this);
                return _selectedNodes.AsReadOnly();
            }
            set
            {
                // Null (or an empty list) clears the selection.
                foreach (var node in _selectedNodes.ToArray())
                {
                    if (value == null || !value.Contains(node)) Unselect(node);
                }
                if (value == null) return;
                foreach (var node in value)
                {
                    if (node.TreeView == this && !_selectedNodes.Contains(node))
                    {
                        _selectedNodes.Add(node);
                        node.BackColor = SystemColors.Highlight;
                        node.ForeColor = SystemColors.HighlightText;
                    }
                }
            }
        }

        protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
        {
            base.OnBeforeSelect(e);
            if (e.Cancel || e.Node == null) return;
            if ((ModifierKeys & Keys.Control) != 0 && _selectedNodes.Contains(e.Node) && _selectedNodes.Count > 1)
            {
                // Ctrl on a selected node takes it out of the selection.
                Unselect(e.Node);
                e.Cancel = true;
                return;
            }
            if ((ModifierKeys & Keys.Control) == 0)
            {
                foreach (var node in _selectedNodes.ToArray())
                {
                    if (node != e.Node) Unselect(node);
                }
            }
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            if (e.Node != null && !_selectedNodes.Contains(e.Node))
            {
                _selectedNodes.Add(e.Node);
                e.Node.BackColor = SystemColors.Highlight;
                e.Node.ForeColor = SystemColors.HighlightText;
            }
            base.OnAfterSelect(e);
        }

        private void Unselect(TreeNode node)
        {
            if (!_selectedNodes.Remove(node)) return;
            node.BackColor = BackColor;
            node.ForeColor = ForeColor;
            NodeUnselected?.Invoke(this, new TreeViewEventArgs(node));
        }

        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            var node = e.Node as IntelligentTreeNode;
            if (node != null && e.Button == MouseButtons.Left && HitTest(e.Location).Location == TreeViewHitTestLocations.StateImage)
            {
                node.Checked = !node.Checked;
            }
            base.OnNodeMouseClick(e);
        }
    }
}
