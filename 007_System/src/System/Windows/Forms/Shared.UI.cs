using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace System.Windows.Forms
{
    /// <summary>
    /// Provides a table layout panel that highlights rows when told to.
    /// </summary>
    public class HighlightableTableLayoutPanel : TableLayoutPanel
    {
        readonly IDictionary<int, SolidBrush> _dicRowHighlighting = new Dictionary<int, SolidBrush>();

        /// <summary>
        /// Adds the row highlighting.
        /// </summary>
        /// <param name="iRow">The i row.</param>
        /// <param name="color">The color.</param>
        public void AddRowHighlighting(int iRow, Color color)
        {
            // Dictionary.Add throws on an existing key, so an earlier highlight for the row is
            // removed first and the new colour replaces it.
            if (_dicRowHighlighting.ContainsKey(iRow))
            {
                _dicRowHighlighting.Remove(iRow);
            }

            _dicRowHighlighting.Add(iRow, new SolidBrush(color));

            Invalidate();
        }

        /// <summary>
        /// Removes the row highlighting.
        /// </summary>
        /// <param name="iRow">The i row.</param>
        public void RemoveRowHighlighting(int iRow)
        {
            if (_dicRowHighlighting.ContainsKey(iRow))
            {
                _dicRowHighlighting.Remove(iRow);
            }

            Invalidate();
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.ControlAdded"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.ControlEventArgs"/> that contains the event data.</param>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);

            // Labels get a transparent background so the row fill painted on the panel shows
            // behind them instead of the label's own colour.
            if(e.Control is Label)
            {
                e.Control.BackColor = Color.Transparent;
            }
        }

        /// <summary>
        /// Raises the CellPaint event and fills the cells of highlighted rows.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Forms.TableLayoutCellPaintEventArgs"/> instance containing the event data.</param>
        protected override void OnCellPaint(TableLayoutCellPaintEventArgs e)
        {
            base.OnCellPaint(e);

            if (_dicRowHighlighting.ContainsKey(e.Row))
            {
                var brush = _dicRowHighlighting[e.Row];

                // Drawn after the base painting and filling the whole cell; rows without an entry
                // are left as the base drew them.
                e.Graphics.FillRectangle(brush, e.CellBounds);
            }
        }
    }
}
