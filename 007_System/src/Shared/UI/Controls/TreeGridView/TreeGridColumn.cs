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

        /// <summary>The image drawn for nodes that have no image index (none when null).</summary>
        public System.Drawing.Image DefaultNodeImage { get; set; }
    }
}
