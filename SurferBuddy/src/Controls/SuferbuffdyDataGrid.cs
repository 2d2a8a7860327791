using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace SurferBuddy.Controls
{
    /// <summary>
    /// A grid that shows a CSV file: frmMain.LoadCsvFile sets DataSourceCSVFile to the file it
    /// loaded. F5 asks the owner to load the file again through ReloadRequestEvent.
    /// </summary>
    public class SuferbuffdyDataGrid : DataGridView
    {
        public string DataSourceCSVFile { get; set; } = "";

        public event EventHandler ReloadRequestEvent;

        /// <summary>
        /// Kept but not handed to the grid: Mono, binding with a sizing mode, sizes every column
        /// as each is added, before the rows hold its cells, and throws. The panel sizes the
        /// columns itself after each load.
        /// </summary>
        public new DataGridViewAutoSizeColumnsMode AutoSizeColumnsMode { get; set; }

        /// <summary>
        /// Mono binds the columns anew, at their default widths, when the handle is made: it is
        /// made now, so the widths set after a load stay when the grid is first shown.
        /// </summary>
        protected override void OnDataSourceChanged(EventArgs e)
        {
            if (!IsHandleCreated)
            {
                CreateHandle();
            }
            DataTable table = DataSource as DataTable;
            if (table != null)
            {
                table.Columns.CollectionChanged -= TableColumnsChanged;
                table.Columns.CollectionChanged += TableColumnsChanged;
            }
            base.OnDataSourceChanged(e);
        }

        /// <summary>
        /// Mono makes no grid column for a column added to the bound table later: bound anew.
        /// </summary>
        private void TableColumnsChanged(object sender, CollectionChangeEventArgs e)
        {
            object table = DataSource;
            DataSource = null;
            DataSource = table;
        }

        /// <summary>
        /// Mono draws no text in a cell too low for its font: the rows are made tall enough for
        /// the alternating rows' larger font.
        /// </summary>
        protected override void OnAlternatingRowsDefaultCellStyleChanged(EventArgs e)
        {
            Font font = AlternatingRowsDefaultCellStyle.Font;
            if (font != null)
            {
                RowTemplate.Height = Math.Max(RowTemplate.Height, font.Height + 6);
            }
            base.OnAlternatingRowsDefaultCellStyleChanged(e);
        }

        /// <summary>
        /// Mono adds a row to the bound table whenever the current cell reaches the new row, and
        /// one added while another is pending resets the rows, which reaches the new row again,
        /// without end. Rows come from the code that fills the grid.
        /// </summary>
        protected override void OnUserAddedRow(DataGridViewRowEventArgs e)
        {
        }

        protected override DataGridViewRowCollection CreateRowsInstance()
        {
            return new BoundRowCollection(this);
        }

        /// <summary>
        /// Mono takes a bound row out of the grid only, and the table's next binding, such as a
        /// sort, brings it back: the table's row is removed as well.
        /// </summary>
        private class BoundRowCollection : DataGridViewRowCollection
        {
            public BoundRowCollection(DataGridView grid) : base(grid)
            {
            }

            public override void RemoveAt(int index)
            {
                DataRowView item = this[index].DataBoundItem as DataRowView;
                int count = Count;
                if (item != null)
                {
                    item.Row.Table.Rows.Remove(item.Row);
                }
                if (Count == count)
                {
                    base.RemoveAt(index);
                }
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F5)
            {
                ReloadRequestEvent?.Invoke(this, EventArgs.Empty);
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }
    }
}
