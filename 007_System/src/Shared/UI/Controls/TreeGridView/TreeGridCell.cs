/*
 * Paints the tree column's cells: it widens the left padding by the node's indent plus its image
 * width, lets the base class draw the text there, then draws the expand box and the node image in
 * the freed space. Rows that are not TreeGridNodes paint as plain text. GlyphHit works out the
 * box's position the same way Paint does, so TreeGridView's mouse handler toggles a node only on a
 * click inside its drawn box.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Shared.UI.Controls.TreeGridView
{
    /// <summary>A text cell indented by its node's level, with an expand glyph and the node's image.</summary>
    public class TreeGridCell : DataGridViewTextBoxCell
    {
        private const int Indent = 16;
        private const int Glyph = 9;

        /// <summary>
        /// Null when the owning row is a plain DataGridViewRow; every member below then skips the
        /// tree drawing.
        /// </summary>
        private TreeGridNode Node
        {
            get { return OwningRow as TreeGridNode; }
        }

        /// <summary>The node's image: from the grid's image list, else the column's default image.</summary>
        private Image NodeImage
        {
            get
            {
                var grid = DataGridView as TreeGridView;
                var node = Node;
                if (node == null)
                    return null;
                // ImageIndex -1 (the node's default) or an index past the end of the list falls
                // back to the column's DefaultNodeImage.
                if (grid != null && grid.ImageList != null && node.ImageIndex >= 0 && node.ImageIndex < grid.ImageList.Images.Count)
                    return grid.ImageList.Images[node.ImageIndex];
                var column = OwningColumn as TreeGridColumn;
                return column != null ? column.DefaultNodeImage : null;
            }
        }

        private int ImageWidth
        {
            get
            {
                var image = NodeImage;
                // Adds a 2 px gap between the image and the text; with no image the text starts
                // right after the indent.
                return image != null ? image.Width + 2 : 0;
            }
        }

        /// <summary>True when x (within the cell) falls on the node's glyph.</summary>
        internal static bool GlyphHit(TreeGridNode node, int x)
        {
            // Must match the x used by Paint; for a top node (level 1) the box starts at 2. The
            // hit range runs a few pixels past the drawn 8 px box.
            int left = (node.Level - 1) * Indent + 2;
            return x >= left && x <= left + Glyph + 2;
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState,
            object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            var node = Node;
            // For example, level 2 with a 16 px image gives 2 * 16 + 18 = 50 px of extra left
            // padding, leaving room for the box and the image.
            int offset = node != null ? node.Level * Indent + ImageWidth : 0;
            var padded = cellStyle.Clone();
            padded.Padding = new Padding(cellStyle.Padding.Left + offset, cellStyle.Padding.Top, cellStyle.Padding.Right, cellStyle.Padding.Bottom);
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, padded, advancedBorderStyle, paintParts);
            if (node == null) return;

            int x = cellBounds.Left + (node.Level - 1) * Indent + 2;
            // Centres the box vertically in the row.
            int y = cellBounds.Top + (cellBounds.Height - Glyph) / 2;
            // Nodes without children get no box, only their indent.
            if (node.Nodes.Count > 0)
            {
                graphics.FillRectangle(Brushes.White, x, y, Glyph - 1, Glyph - 1);
                graphics.DrawRectangle(Pens.Gray, x, y, Glyph - 1, Glyph - 1);
                graphics.DrawLine(Pens.Black, x + 2, y + Glyph / 2, x + Glyph - 3, y + Glyph / 2);
                // The horizontal bar is drawn every time, so an expanded node shows a minus; a
                // collapsed one also gets the vertical bar and shows a plus.
                if (!node.IsExpanded) graphics.DrawLine(Pens.Black, x + Glyph / 2, y + 2, x + Glyph / 2, y + Glyph - 3);
            }
            var image = NodeImage;
            if (image != null)
                graphics.DrawImage(image, cellBounds.Left + node.Level * Indent, cellBounds.Top + (cellBounds.Height - image.Height) / 2, image.Width, image.Height);
        }
    }
}
