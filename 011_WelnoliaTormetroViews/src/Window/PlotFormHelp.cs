/*
 * Checkbox-column helpers and event arguments for grid and preview events. GridViewCheckBoxColumn
 * puts a checkbox header cell on the column, and clicking that header sets every writable cell in
 * the column to the header's state. The column is 40 wide at base scale. The remaining classes
 * carry a checked flag and the requests, device and style sheet for a preview.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Helper;
using System.Drawing.Printing;

namespace Welnolia.Tormetro.Views.Window
{
    [ToolboxBitmap(typeof(DataGridViewCheckBoxColumn))]
    internal class GridViewCheckBoxColumn : DataGridViewCheckBoxColumn
    {
        public const int WIDTH = 40;
        #region Constructors

        public GridViewCheckBoxColumn()
        {
            DatagridViewCheckBoxHeaderCell headerCell = new DatagridViewCheckBoxHeaderCell();
            this.HeaderCell = headerCell;
            this.Width = WIDTH;
            headerCell.OnCheckBoxClicked += new CheckBoxClickedHandler(datagridViewCheckBoxHeaderCell_OnCheckBoxClicked);

        }

        /// <summary>
        /// 全选
        /// </summary>
        private void datagridViewCheckBoxHeaderCell_OnCheckBoxClicked(int columnIndex, bool state)
        {
            // Refreshing before and after the loop makes a cell in edit mode show the value
            // written here instead of its pending edit.
            DataGridView.RefreshEdit();

            foreach (DataGridViewRow row in DataGridView.Rows)
            {
                // Read-only cells keep their value when the header toggles.
                if (!row.Cells[columnIndex].ReadOnly)
                {
                    row.Cells[columnIndex].Value = state;
                }
            }

            DataGridView.RefreshEdit();
        }

        internal void ApplyDpi(float scaleFactor)
        {
            // Scales from the base WIDTH each time, so repeated calls do not compound.
            this.Width = DpiLayoutHelper.ScaleInt(WIDTH, scaleFactor);
        }

        #endregion
    }

    internal class DataGridViewCheckBoxHeaderCellEventArgs : EventArgs
    {
        bool _bChecked;

        public DataGridViewCheckBoxHeaderCellEventArgs(int columnIndex, bool bChecked)
        {
            _bChecked = bChecked;
        }

        public bool Checked
        {
            get
            {
                return _bChecked;
            }
        }
    }
    internal class PreviewArg : EventArgs
    {
        public List<Core.Interface.PlotRequest> Requests { get; set; }
        public string Device { get; set; }
        public string StyleSheet { get; set; }
    }
}
