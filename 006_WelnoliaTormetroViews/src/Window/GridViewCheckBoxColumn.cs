/*
 * A data grid check box column whose header holds a check box; clicking that header check box sets
 * every editable cell in the column to the header's state.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Entity;

namespace Welnolia.Tormetro.Views.Window;

[ToolboxBitmap(typeof(DataGridViewCheckBoxColumn))]
internal class GridViewCheckBoxColumn : DataGridViewCheckBoxColumn
{
    public const int WIDTH = 40;

    public GridViewCheckBoxColumn()
    {
        var datagridviewCheckBoxHeaderCell = new DatagridViewCheckBoxHeaderCell();
        base.HeaderCell = datagridviewCheckBoxHeaderCell;
        base.Width = WIDTH;
        datagridviewCheckBoxHeaderCell.OnCheckBoxClicked += new CheckBoxClickedHandler(datagridViewCheckBoxHeaderCell_OnCheckBoxClicked);
    }

    private void datagridViewCheckBoxHeaderCell_OnCheckBoxClicked(int columnIndex, bool state)
    {
        // Called before and after the loop so the current cell's displayed edit value is reloaded
        // from the cell values.
        base.DataGridView.RefreshEdit();
        foreach (DataGridViewRow row in base.DataGridView.Rows)
        {
            // Read-only cells keep their value when the header is toggled.
            if (!row.Cells[columnIndex].ReadOnly)
            {
                row.Cells[columnIndex].Value = state;
            }
        }
        base.DataGridView.RefreshEdit();
    }

    internal void ApplyDpi(float scaleFactor)
    {
        // Scales from the constant, not the current width, so repeated calls do not compound; e.g.
        // a scale factor of 1.5 gives a width of about 60.
        base.Width = DpiLayoutHelper.ScaleInt(WIDTH, scaleFactor);
    }
}

internal class DataGridViewCheckBoxHeaderCellEventArgs : EventArgs
{
    private bool _bChecked;

    public bool Checked => _bChecked;

    public DataGridViewCheckBoxHeaderCellEventArgs(int columnIndex, bool bChecked)
    {
        _bChecked = bChecked;
    }
}
