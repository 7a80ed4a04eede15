/*
 * Draws a check box centred in a column header and turns a click on it into a toggle of Checked,
 * an OnCheckBoxClicked call with the column index and the new state, and a repaint of the cell.
 * Paint records where the box was drawn, and OnMouseClick uses that record to tell a click on the
 * box from a click elsewhere on the header.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace Welnolia.Tormetro.Views.Window
{
    /// <summary>
    /// A column header that shows a check box; a click on the box flips Checked and raises OnCheckBoxClicked, which
    /// the grids use for select-all.
    /// </summary>
    internal class DatagridViewCheckBoxHeaderCell : DataGridViewColumnHeaderCell
    {
        private Rectangle _checkBoxBounds;

        public bool Checked { get; set; }

        public event CheckBoxClickedHandler OnCheckBoxClicked;

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates dataGridViewElementState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, dataGridViewElementState, value, formattedValue,
                errorText, cellStyle, advancedBorderStyle, paintParts);
            var size = CheckBoxRenderer.GetGlyphSize(graphics, CheckBoxState.UncheckedNormal);
            var location = new Point(cellBounds.X + (cellBounds.Width - size.Width) / 2, cellBounds.Y + (cellBounds.Height - size.Height) / 2);
            // Stored relative to the cell because the click location arrives in cell coordinates;
            // e.g. a 100x24 cell and a 13x13 glyph give (43, 5, 13, 13), since (24 - 13) / 2
            // rounds down to 5.
            _checkBoxBounds = new Rectangle(location.X - cellBounds.X, location.Y - cellBounds.Y, size.Width, size.Height);
            CheckBoxRenderer.DrawCheckBox(graphics, location, Checked ? CheckBoxState.CheckedNormal : CheckBoxState.UncheckedNormal);
        }

        protected override void OnMouseClick(DataGridViewCellMouseEventArgs e)
        {
            // An empty box (before the first paint) takes the whole header.
            if (_checkBoxBounds.IsEmpty || _checkBoxBounds.Contains(e.Location))
            {
                Checked = !Checked;
                OnCheckBoxClicked?.Invoke(e.ColumnIndex, Checked);
                DataGridView?.InvalidateCell(this);
            }
            // The base handler runs after the toggle, whether or not the click hit the box.
            base.OnMouseClick(e);
        }
    }
}
