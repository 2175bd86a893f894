using System.Collections.ObjectModel;

namespace Shared.UI.Controls.TreeGridView
{
    /// <summary>The children of a TreeGridNode, or the top nodes of a TreeGridView.</summary>
    public class TreeGridNodeCollection : Collection<TreeGridNode>
    {
        private readonly TreeGridView _grid;
        private readonly TreeGridNode _owner;

        internal TreeGridNodeCollection(TreeGridView grid, TreeGridNode owner)
        {
            _grid = grid;
            _owner = owner;
        }

        private TreeGridView Grid
        {
            get { return _grid ?? (_owner != null ? _owner.Grid : null); }
        }

        /// <summary>Adds a node with the given cell values and returns it.</summary>
        public TreeGridNode Add(params object[] values)
        {
            var node = new TreeGridNode { PendingValues = values };
            base.Add(node);
            return node;
        }

        protected override void InsertItem(int index, TreeGridNode item)
        {
            base.InsertItem(index, item);
            item.Parent = _owner;
            Attach(item, Grid);
            var grid = Grid;
            // A node is shown when it is a top node, or its parent is expanded and shown.
            if (grid != null && (_owner == null || (_owner.IsExpanded && _owner.DataGridView == grid)))
            {
                grid.ShowNode(item);
            }
            else if (_owner != null && _owner.DataGridView != null)
            {
                _owner.DataGridView.InvalidateRow(_owner.Index);
            }
        }

        /// <summary>The node and its children join the grid, and get their cells (of its columns) then.</summary>
        private static void Attach(TreeGridNode node, TreeGridView grid)
        {
            node.Grid = grid;
            if (grid != null && node.Cells.Count == 0) node.CreateCells(grid, node.PendingValues ?? new object[0]);
            foreach (var child in node.Nodes) Attach(child, grid);
        }

        protected override void RemoveItem(int index)
        {
            var node = this[index];
            if (Grid != null) Grid.HideNode(node);
            base.RemoveItem(index);
            node.Parent = null;
        }

        protected override void ClearItems()
        {
            if (Grid != null)
            {
                foreach (var node in this) Grid.HideNode(node);
            }
            base.ClearItems();
        }
    }
}
