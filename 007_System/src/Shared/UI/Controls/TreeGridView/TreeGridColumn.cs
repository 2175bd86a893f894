using System.Windows.Forms;

namespace Shared.UI.Controls.TreeGridView
{
    /// <summary>The text column of a TreeGridView that draws the tree (indent, glyph, image).</summary>
    public class TreeGridColumn : DataGridViewTextBoxColumn
    {
        public TreeGridColumn()
        {
            CellTemplate = new TreeGridCell();
        }
    }
}
