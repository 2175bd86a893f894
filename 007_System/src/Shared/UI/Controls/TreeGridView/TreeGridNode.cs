/*
 * A grid row that is also a tree node: it keeps its parent, children, image index and expanded
 * flag. The owning collection sets Grid when the node joins a TreeGridView, and Expand and
 * Collapse ask that grid to insert or remove the children's rows. Level walks up the Parent chain.
 */
using System.Windows.Forms;

namespace Shared.UI.Controls.TreeGridView
{
    /// <summary>A row of a TreeGridView that is also a tree node; see TreeGridView.</summary>
    public class TreeGridNode : DataGridViewRow
    {
        public TreeGridNode()
        {
            // The child collection has no grid of its own and finds it through this node's Grid.
            Nodes = new TreeGridNodeCollection(null, this);
            ImageIndex = -1;
        }

        internal TreeGridView Grid { get; set; }

        /// <summary>The cell values given when the node was added, set when it joins a grid.</summary>
        internal object[] PendingValues { get; set; }

        public TreeGridNodeCollection Nodes { get; private set; }

        public TreeGridNode Parent { get; internal set; }

        public int ImageIndex { get; set; }

        public bool IsExpanded { get; private set; }

        /// <summary>The depth: 1 for a top node.</summary>
        public int Level
        {
            get { return Parent == null ? 1 : Parent.Level + 1; }
        }

        public bool Expand()
        {
            if (IsExpanded) return true;
            IsExpanded = true;
            // The flag is set even when this row is not in the grid; the children then appear
            // later, when ShowNode shows this node and finds it expanded.
            if (Grid != null && DataGridView == Grid)
            {
                foreach (var child in Nodes) Grid.ShowNode(child);
                Grid.InvalidateRow(Index);
            }
            return true;
        }

        public bool Collapse()
        {
            if (!IsExpanded) return true;
            IsExpanded = false;
            // Children's rows are removed even when this node's own row is not shown.
            if (Grid != null)
            {
                foreach (var child in Nodes) Grid.HideNode(child);
                if (DataGridView == Grid) Grid.InvalidateRow(Index);
            }
            return true;
        }

        /// <summary>
        /// Carries the tree state over to the copy, so it keeps the same parent, grid, values,
        /// image and expanded flag.
        /// </summary>
        public override object Clone()
        {
            var clone = (TreeGridNode)base.Clone();
            clone.Grid = Grid;
            clone.PendingValues = PendingValues;
            clone.Parent = Parent;
            clone.ImageIndex = ImageIndex;
            clone.IsExpanded = IsExpanded;
            return clone;
        }
    }
}
