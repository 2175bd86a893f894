using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Shared.UI.Controls.TreeGridView
{
    /// <summary>
    /// A DataGridView whose rows form a tree: Nodes holds the top nodes, each TreeGridNode its
    /// children. The rows of the grid are the nodes that are shown (top nodes and the children of
    /// expanded, shown nodes). The first TreeGridColumn draws the indent, the expand glyph and the
    /// node's image from ImageList; a click on the glyph expands or collapses the node.
    /// </summary>
    public class TreeGridView : DataGridView
    {
        public TreeGridView()
        {
            Nodes = new TreeGridNodeCollection(this, null);
            AllowUserToAddRows = false;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TreeGridNodeCollection Nodes { get; private set; }

        public ImageList ImageList { get; set; }

        /// <summary>The column that draws the tree, if any.</summary>
        internal TreeGridColumn TreeColumn
        {
            get { return Columns.OfType<TreeGridColumn>().FirstOrDefault(); }
        }

        /// <summary>Shows the node's row (and those of its expanded children) below what comes before it.</summary>
        internal void ShowNode(TreeGridNode node)
        {
            if (node.DataGridView == this) return;
            int index = IndexAfter(node);
            if (node.Cells.Count == 0) node.CreateCells(this, node.PendingValues ?? new object[0]);
            Rows.Insert(index, node);
            if (node.IsExpanded)
            {
                foreach (var child in node.Nodes) ShowNode(child);
            }
        }

        /// <summary>Takes the node's row and those of its children out of the grid.</summary>
        internal void HideNode(TreeGridNode node)
        {
            foreach (var child in node.Nodes) HideNode(child);
            if (node.DataGridView == this) Rows.Remove(node);
        }

        /// <summary>The row index that a node takes: after its previous sibling's last shown row, or after its parent.</summary>
        private int IndexAfter(TreeGridNode node)
        {
            var siblings = node.Parent != null ? node.Parent.Nodes : Nodes;
            int position = siblings.IndexOf(node);
            for (int i = position - 1; i >= 0; i--)
            {
                var last = LastShown(siblings[i]);
                if (last != null) return last.Index + 1;
            }
            if (node.Parent != null && node.Parent.DataGridView == this) return node.Parent.Index + 1;
            return node.Parent == null ? 0 : Rows.Count;
        }

        private TreeGridNode LastShown(TreeGridNode node)
        {
            if (node.DataGridView != this) return null;
            if (node.IsExpanded)
            {
                for (int i = node.Nodes.Count - 1; i >= 0; i--)
                {
                    var last = LastShown(node.Nodes[i]);
                    if (last != null) return last;
                }
            }
            return node;
        }

        protected override void OnCellMouseDown(DataGridViewCellMouseEventArgs e)
        {
            var column = TreeColumn;
            if (e.RowIndex >= 0 && column != null && e.ColumnIndex == column.Index)
            {
                var node = Rows[e.RowIndex] as TreeGridNode;
                if (node != null && node.Nodes.Count > 0 && TreeGridCell.GlyphHit(node, e.X))
                {
                    if (node.IsExpanded) node.Collapse(); else node.Expand();
                    return;
                }
            }
            base.OnCellMouseDown(e);
        }
    }
}
