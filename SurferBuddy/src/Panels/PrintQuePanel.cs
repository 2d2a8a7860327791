/*
 * Keeps a 3D print queue in three grids, each backed by a CSV file under the ComponentFolder
 * setting: parts to print, parts sent to a printer, and parts received. Rows move forward in two
 * steps. PartsOrderedDGVAddPart moves the selected queue rows into the ordered grid, and the
 * context-menu handler moves ordered rows into the received grid. Each step appends the row to
 * that part's PurchaseHistory.csv and then saves both grids. AddPartToPrintQue, and the buttons
 * that change quantity or delete rows, edit the queue and save it at once. The methods that add
 * rows cast each grid's DataSource to DataTable, so the grids must be loaded (LoadData) before any
 * rows are moved or added.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SurferBuddy;
using SurferBuddy.Controls;
using Utils;

namespace SurferBuddy.Panels {
    public partial class PrintQuePanel : UserControl {

        /// <summary>
        /// Bare file names that GetCSVPath joins to the ComponentFolder setting. The first holds
        /// the printer names; the other three back the queue, ordered and received grids.
        /// </summary>
        public const string PrintListPath = "3dPrinterList.csv";
        public const string PrintQuePath = "PrintQue.csv";
        public const string PrintQueOrderedPath = "PrintQueOrdered.csv";
        public const string PrintQueReceivedPath = "PrintQueReceived.csv";

        /// <summary>
        /// Cell last double-clicked in any of the three grids. DatePickerSelected writes the chosen
        /// date into it.
        /// </summary>
        DataGridViewCell CurrentDateCell;

        /// <summary>
        /// Each grid can raise its own reload request, and each request reloads only that grid's
        /// file.
        /// </summary>
        public PrintQuePanel() {
            InitializeComponent();

            //handle reload event
            DGVPartsOrdered.ReloadRequestEvent += DGVPartsOrdered_ReloadRequestEvent;
            DGVParts2Order.ReloadRequestEvent += DGVParts2Order_ReloadRequestEvent;
            DGVPartsReceived.ReloadRequestEvent += DGVPartsReceived_ReloadRequestEvent;
        }

        private void DGVPartsReceived_ReloadRequestEvent(object sender, EventArgs e)
        {
            LoadPartsReceivedLIst();
        }

        private void DGVParts2Order_ReloadRequestEvent(object sender, EventArgs e)
        {
            LoadOrderLIst();
        }

        private void DGVPartsOrdered_ReloadRequestEvent(object sender, EventArgs e)
        {
            LoadPartOnOrderLIst();
        }

        /// <summary>
        /// Loads all three grids, each from its own file and independently of the others.
        /// </summary>
        public void LoadData()
        {
            LoadOrderLIst();
            LoadPartOnOrderLIst();
            LoadPartsReceivedLIst();
        }

        /// <summary>
        /// The main form fills the grid from the file, then AutoResizeDGV caps the column widths.
        /// </summary>
        public void LoadOrderLIst()
        {
            frmMain.main.LoadCsvFile(DGVParts2Order, GetCSVPath(PrintQuePath));
            AutoResizeDGV(DGVParts2Order);

            // Column 5 is "Due Date" in the ten-column layout. Making it read-only means it is
            // filled through the date picker opened by DGVParts_MouseDoubleClick. The count check
            // skips files with six columns or fewer, such as an empty file.
            if (DGVParts2Order.Columns.Count > 5)
                DGVParts2Order.Columns[5].ReadOnly = true;
        }

        public void LoadPartOnOrderLIst() {
            frmMain.main.LoadCsvFile(DGVPartsOrdered, GetCSVPath(PrintQueOrderedPath));
            AutoResizeDGV(DGVPartsOrdered);

            if (DGVPartsOrdered.Columns.Count > 5)
                DGVPartsOrdered.Columns[5].ReadOnly = true;
        }

        public void LoadPartsReceivedLIst()
        {
            frmMain.main.LoadCsvFile(DGVPartsReceived, GetCSVPath(PrintQueReceivedPath));
            AutoResizeDGV(DGVPartsReceived);

            if (DGVPartsReceived.Columns.Count > 5)
                DGVPartsReceived.Columns[5].ReadOnly = true;
        }

        public string GetCSVPath(string filename) {
            // The path is the ComponentFolder setting plus the name. Only AddPartToPrintQue checks
            // that the folder exists.
            return Path.Combine(RegSettings.SurferBuddy["ComponentFolder"], filename);
        }

        /// <summary>
        /// Rebuilds the drop-down on every click, so edits made to the printer file appear the next
        /// time it is opened.
        /// </summary>
        private void TSMI3dPrinterList_Click(object sender, EventArgs e) {            
            TSMI3dPrinterList.DropDownItems.Clear();
            string filePath = GetCSVPath(PrintListPath);

            // A missing list is first written with the default printers, so the drop-down is never
            // empty on first use.
            if (!File.Exists(filePath)) {
                CreateDefault3dPrinterList(filePath);
            }
            
            string[] lines = File.ReadAllLines(filePath);

            // Only the text before the first comma becomes the item's label. A blank line gives an
            // item with empty text, which PrinterItem_Click ignores.
            foreach (var line in lines) {
                ToolStripMenuItem printerItem = new ToolStripMenuItem()
                {                 
                    Text = line.Split(new char[]{','})[0],                    
                    Font = new Font(FontFamily.GenericSansSerif, 18, FontStyle.Bold)
                };
                
                
                printerItem.Click += new EventHandler(PrinterItem_Click);
                TSMI3dPrinterList.DropDownItems.Add(printerItem);                
            }

            // The separator and the edit entry always come after the printers.
            ToolStripSeparator sep = new ToolStripSeparator();
            ToolStripMenuItem settings = new ToolStripMenuItem() {
                Text = "Edit 3D printer list",
                Font = new Font(FontFamily.GenericSansSerif, 18, FontStyle.Bold)

            };
            settings.Click += new EventHandler(Edit_3DPrinterList_List_Click);
            TSMI3dPrinterList.DropDownItems.Add(sep);
            TSMI3dPrinterList.DropDownItems.Add(settings);
        }

        private void Edit_3DPrinterList_List_Click(object sender, EventArgs e) {
            string filePath = GetCSVPath(PrintListPath);
            // The file is only created by the drop-down click, so this entry does nothing until
            // the list has been opened once.
            if (!File.Exists(filePath))
            {
                return;
            }

            // call shell execute for ITEM (xdg-open off Windows, where Mono's cannot open a document)
            Process.Start(AI_BUDDY.ProcessRunner.ShellOpen(filePath));

        }

        /// <summary>
        /// Writes one printer per line. Only the first comma-separated field of each line is read
        /// by the drop-down.
        /// </summary>
        private void CreateDefault3dPrinterList(string printerListFilePath) {

            string[] lines = new string[]{
                "Hydra 21,102.688.182.1,bedrom3, Hydra21,PLA",
                "System 30M,21,102.688.182.1,bedrom3,System30M,PLA",
                                "Engine SR,21,102.688.182.1,bedrom3,EngineSR,PLA",
                                                "Engine HR,21,102.688.182.1,bedrom3,EngineHR,PLA"
            };

            FileUtil.FileWriteAllLines(printerListFilePath, lines);
        }

        private void PrinterItem_Click(object sender, EventArgs e) {
            // A direct cast throws if the sender is of another type, so the check below only
            // catches a null sender or empty text.
            ToolStripMenuItem item = (ToolStripMenuItem)sender;

            if (item == null || item.Text == "") {
                return;
            }
            PartsOrderedDGVAddPart(item.Text);
        }

        /// <summary>
        /// The printer name goes into column 7, "Status ?". This method uses SelectedRows, so it
        /// acts only on whole selected rows, unlike the delete and quantity buttons, which accept
        /// any selected cell.
        /// </summary>
        public void PartsOrderedDGVAddPart(string SupplierName) {
            if (DGVParts2Order.SelectedRows.Count == 0) {
                return;
            }
            // One array is reused for every row. DataRowCollection.Add copies the values into a
            // new row, and AddPurchaseHistory works on a copy, so reuse does not carry changes
            // between rows.
            string[] dataRow = new string[10];
             string url = frmMain.main.ChromBrowser.Url;
             DataTable ordered = (DataTable)DGVPartsOrdered.DataSource;
           // A table with fewer than ten columns, such as one loaded from an empty or missing
           // file, loses any rows it has and is rebuilt with the ten standard headers.
           if(ordered.Columns.Count < 10)
             {
                    ordered.Rows.Clear();
                    ordered.Columns.Clear();

                    ordered.Columns.Add("Qty");
                    ordered.Columns.Add("GEPart#");
                    ordered.Columns.Add("Description");
                    ordered.Columns.Add("Date Entered");
                    ordered.Columns.Add("Raw Mat Order Date");
                    ordered.Columns.Add("Due Date");
                    ordered.Columns.Add("Date Reqrd");
                    ordered.Columns.Add("Status ?");
                    ordered.Columns.Add("Date Ordered");
                    ordered.Columns.Add("URL");
             }
                               

            foreach (DataGridViewRow row in DGVParts2Order.SelectedRows) {

                // The grid's last row is left out.
                if (row.Index != DGVParts2Order.Rows.Count - 1) { //skip last row
                    dataRow[0] = row.Cells[0].Value.ToString();
                    dataRow[1] = row.Cells[1].Value.ToString();
                    dataRow[2] = row.Cells[2].Value.ToString();
                    dataRow[3] = row.Cells[3].Value.ToString();
                    dataRow[4] = row.Cells[4].Value.ToString();
                    dataRow[5] = row.Cells[5].Value.ToString();
                    dataRow[6] = row.Cells[6].Value.ToString();
                    // Cells 0 to 6 are copied as they stand. Every copied cell must hold a value,
                    // since ToString is called on each one.
                    dataRow[7] = SupplierName;
                    dataRow[8] = DateTime.Now.ToString("MM/dd/yyyy");
                    dataRow[9] = url;
                    // Each row goes into the ordered table before its history entry is written
                    // with status "Purchase".
                    ordered.Rows.Add(dataRow);
                    AddPurchaseHistory(dataRow[1], "Purchase", dataRow);
                }
            }
            AutoResizeDGV(DGVPartsOrdered);            
            // The ordered file is saved before the rows are taken off the queue.
            frmMain.main.SaveCsvFile(DGVPartsOrdered, GetCSVPath(PrintQueOrderedPath));


            foreach (DataGridViewRow row in DGVParts2Order.SelectedRows) {
                if (row.Index != DGVParts2Order.Rows.Count - 1) { //skip last row                    
                    DGVParts2Order.Rows.RemoveAt(row.Index);
                }
            }           
            
            // The queue is kept sorted by part number (column 1) after every change.
            DGVParts2Order.Sort(DGVParts2Order.Columns[1], ListSortDirection.Ascending);
            AutoResizeDGV(DGVParts2Order);
            frmMain.main.SaveCsvFile(DGVParts2Order, frmMain.main.GetParts2OrderFileName());
            tabControlParts.SelectedTab = tabPageOrdered;

        }

        /// <summary>
        /// Does nothing if the part has no folder under ComponentFolder. Otherwise the eleven
        /// headers are written once, when the file is first created. Each call then appends the ten
        /// data fields plus the status, which gives eleven fields to match the eleven headers.
        /// </summary>
        private void AddPurchaseHistory(string partNum, string orderStatus, string[] data)
        {
            string path = RegSettings.SurferBuddy["ComponentFolder"] + "\\" + partNum;

            if (!Directory.Exists(path))
            {
                return;
            }

            string fileName = path + "\\PurchaseHistory.csv";
            if (!File.Exists(fileName))
            {                
                string[]headers = new string[]{"Qty","GEPart#","Description","Date Entered","Raw Mat Order Date","Due Date","Date reqrd","Status ?","Date Ordered","URL","Order Status"};
                AppendLineToCSV(fileName, headers);
            }
            // ToList makes a copy, so the in-place quoting done by AppendLineToCSV does not reach
            // the caller's array, which has already been added to a grid.
            var list2append = data.ToList();
            list2append.Add(orderStatus);

            AppendLineToCSV(fileName, list2append.ToArray());
        }

        private void AppendLineToCSV(string file, string[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                // Modifies the passed array in place. Inner double quotes become single quotes,
                // then the value is wrapped in double quotes so commas stay inside one field. For
                // example, 6" bracket is written as "6' bracket".
                // A value may be null, such as the browser's address before its first page.
                string str = (data[i] ?? "").Replace('"', '\'');
                data[i] = "\"" + str + "\"";
            }

            // Each call adds one joined line. File.AppendAllLines creates the file if it does not
            // exist.
            File.AppendAllLines(file, new string[] { String.Join(",", data) });
        }

        /// <summary>
        /// Sizes the columns to their contents, then caps each one at the main form's maximum
        /// column width. For example, with a maximum of 200, a column that autosizes to 350 is set
        /// to 200. Calls from another thread are marshalled to the UI thread through Invoke.
        /// </summary>
        public void AutoResizeDGV(DataGridView grd) {
            if (grd.InvokeRequired){
                this.Invoke(new MethodInvoker(delegate {grd.AutoResizeColumns(); }));
            }
            else
                grd.AutoResizeColumns();


            foreach (DataGridViewColumn col in grd.Columns) {
                // The column's autosize mode is turned off first, so the grid's DisplayedCells
                // mode does not widen the column again.
                if (col.Width > frmMain.main.NUDMaxColumnWidth.Value) {
                    col.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                    if (grd.InvokeRequired) {
                        this.Invoke(new MethodInvoker(delegate { col.Width = Decimal.ToInt32(frmMain.main.NUDMaxColumnWidth.Value); }));
                    }
                    else
                        col.Width = Decimal.ToInt32(frmMain.main.NUDMaxColumnWidth.Value);
                }

            }

            if (grd.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate { grd.Refresh(); }));
            }
            else
                grd.Refresh();
        }

        //mark as Received
        private void CMPartsOrdered_Click(object sender, EventArgs e) {
            // The handler sits on the context menu strip itself, so a click anywhere in the menu
            // runs it; the strip's only item is labelled Mark as Received. It follows the same
            // steps as PartsOrderedDGVAddPart, moving rows from ordered to received with status
            // "Receive".
            if (DGVPartsOrdered.Rows.Count == 0) {
                return;
            }

            // SelectedRows only counts whole selected rows, so selecting a single cell does
            // nothing.
            if (DGVPartsOrdered.SelectedRows.Count == 0) {
                return;
            }

            string filePath = GetCSVPath(PrintQueReceivedPath);
            string[] dataRow = new string[10];
            string url = frmMain.main.ChromBrowser.Url;
            DataTable received = (DataTable)DGVPartsReceived.DataSource;

            // Same rebuild rule as for the ordered table: fewer than ten columns clears the rows
            // and sets the standard headers.
            if (received.Columns.Count < 10)
            {
                received.Rows.Clear();
                received.Columns.Clear();

                received.Columns.Add("Qty");
                received.Columns.Add("GEPart#");
                received.Columns.Add("Description");
                received.Columns.Add("Date Entered");
                received.Columns.Add("Raw Mat Order Date");
                received.Columns.Add("Due Date");
                received.Columns.Add("Date Reqrd");
                received.Columns.Add("Status ?");
                received.Columns.Add("Date Ordered");
                received.Columns.Add("URL");
            }

            //copy to dgv
            foreach (DataGridViewRow row in DGVPartsOrdered.SelectedRows)
            {

                // The grid's last row is left out here as well.
                if (row.Index != DGVPartsOrdered.Rows.Count - 1)
                { //skip last row
                    dataRow[0] = row.Cells[0].Value.ToString();
                    dataRow[1] = row.Cells[1].Value.ToString();
                    dataRow[2] = row.Cells[2].Value.ToString();
                    dataRow[3] = row.Cells[3].Value.ToString();
                    dataRow[4] = row.Cells[4].Value.ToString();
                    dataRow[5] = row.Cells[5].Value.ToString();
                    dataRow[6] = row.Cells[6].Value.ToString();
                    dataRow[7] = row.Cells[7].Value.ToString();
                    dataRow[8] = row.Cells[8].Value.ToString();
                    // Cells 0 to 8 come from the ordered row, but the URL field is replaced with
                    // the browser's current address.
                    dataRow[9] = url;
                    received.Rows.Add(dataRow);
                    AddPurchaseHistory(dataRow[1], "Receive", dataRow);
                }
            }

            //save the file to the Get Received PART csv
            AutoResizeDGV(DGVPartsReceived);            
            // The received file is saved before the rows are taken off the ordered grid, and the
            // ordered file is saved after that.
            frmMain.main.SaveCsvFile(DGVPartsReceived, GetCSVPath(PrintQueReceivedPath));

            //delete line from original.
            foreach (DataGridViewRow row in DGVPartsOrdered.SelectedRows)
            {
                // Each row that is removed is taken out of the grid's data, and the ordered file
                // is saved again below.
                if (row.Index != DGVPartsOrdered.Rows.Count - 1) { //skip last row                    
                    DGVPartsOrdered.Rows.RemoveAt(row.Index);
                }
            }

            AutoResizeDGV(DGVPartsOrdered);            
            frmMain.main.SaveCsvFile(DGVPartsOrdered, GetCSVPath(PrintQueOrderedPath));
            tabControlParts.SelectedTab = tabPageReceived;

        }

        /// <summary>
        /// Adds a quantity of a part to the queue. If a row with the same part in column 1 and the
        /// same material in column 7 already exists, the quantity is added to that row; otherwise a
        /// new row is added. In both cases the queue is saved at once.
        /// </summary>
        public void AddPartToPrintQue(string partName,int Quantity2Order, string MaterialToPrintFrom) {//used by alibre SaveBOM            
            if (!Directory.Exists(RegSettings.SurferBuddy["ComponentFolder"])) {
                MessageBox.Show("componenet directory is invalid, please go to settings under help and choose working directory");
                return;
            }

            string filePath = GetCSVPath(PrintQuePath);
            
            string PropertiesPath = RegSettings.SurferBuddy["ComponentFolder"] + "\\" + partName + "\\Properties";
            // The part must have a Properties file in its own folder. Elements 0 and 1 of that
            // file become the part number and the description.
            if (!File.Exists(PropertiesPath)) {
                MessageBox.Show("Invalid Part Name, cannot find file " + PropertiesPath);
                return;
            }

            string[] properties = frmMain.DeSerializeArray(PropertiesPath);
            string[] dataRow = new string[10];
            dataRow[0] = Quantity2Order.ToString();            
            dataRow[1] = properties[0];
            dataRow[2] = properties[1];
            // Two-digit year here, while the moves between grids write four-digit years.
            dataRow[3] = DateTime.Now.ToString("MM/dd/yy");
            // Fixed placeholder text for the order and due dates until a real date is picked.
            dataRow[4] = "00/00/0000";
            dataRow[5] = "00/00/0000";
            dataRow[6] = "";
            dataRow[7] = MaterialToPrintFrom;
            dataRow[8] = "";
            dataRow[9] = "URL";
            // The "Request" history entry is written before the duplicate check, so a merged
            // quantity is also recorded.
            AddPurchaseHistory(partName, "Request",dataRow);

            int nrows = DGVParts2Order.Rows.Count;
            string mat = "";
            // Rows whose column 1 cell is null are skipped, but a matching candidate must also
            // have a value in column 7.
            for (int i = 0; i < nrows; i++) {
                if (DGVParts2Order.Rows[i].Cells[1].Value != null)
                {
                    string pn = DGVParts2Order.Rows[i].Cells[1].Value.ToString();
                    mat = DGVParts2Order.Rows[i].Cells[7].Value.ToString();
                    if (pn == partName && mat == MaterialToPrintFrom)
                    {
                        frmMain.main.TALK(DGVParts2Order.Rows[i].Cells[0].Value.ToString() + " pieces Already on Print List, Press Undo to remove last quantity ");
                        int q = Convert.ToInt32(
                                    DGVParts2Order.Rows[i].Cells[0].Value.ToString());
                        frmMain.main.TALK(q.ToString() + " pieces Already on Print List, Press Undo to remove last order");
                        // Adds to the existing count, for example 3 on the list plus 2 requested
                        // gives 5. The method then saves and returns without sorting.
                        q = q + Quantity2Order;
                        DGVParts2Order.Rows[i].Cells[0].Value =
                            q.ToString();

                        frmMain.main.SaveCsvFile(DGVParts2Order, filePath);
                        return;
                    }
                }
            }

            //new row
                        DataTable parts2Order = (DataTable)DGVParts2Order.DataSource;
            // The queue table gets the same rebuild-to-ten-columns rule before the new row is
            // added.
            if (parts2Order.Columns.Count < 10)
            {
                parts2Order.Rows.Clear();
                parts2Order.Columns.Clear();

                parts2Order.Columns.Add("Qty");
                parts2Order.Columns.Add("GEPart#");
                parts2Order.Columns.Add("Description");
                parts2Order.Columns.Add("Date Entered");
                parts2Order.Columns.Add("Raw Mat Order Date");
                parts2Order.Columns.Add("Due Date");
                parts2Order.Columns.Add("Date Reqrd");
                parts2Order.Columns.Add("Status ?");
                parts2Order.Columns.Add("Date Ordered");
                parts2Order.Columns.Add("URL");
            }
            parts2Order.Rows.Add(dataRow);
            // The new row is placed by the part-number sort, then the column widths are capped and
            // the file is saved.
            DGVParts2Order.Sort(DGVParts2Order.Columns[1], ListSortDirection.Ascending);
            AutoResizeDGV(DGVParts2Order);
            frmMain.main.SaveCsvFile(DGVParts2Order, filePath);
            frmMain.main.TALK(Quantity2Order+ " parts added to Print list");
        }

        /// <summary>
        /// Callback given to the date picker. It does nothing if no cell has been double-clicked
        /// yet.
        /// </summary>
        public void DatePickerSelected(string date) {
            if (CurrentDateCell == null) {
                return;
            }
            CurrentDateCell.Value = date;
        }

        private void DGVParts_MouseDoubleClick(object sender, MouseEventArgs e) {
            DataGridView grd = (DataGridView)sender;
            // The cell is stored before the column check, so the picker writes into whichever cell
            // was double-clicked last, even one double-clicked after the picker opened.
            CurrentDateCell = grd.CurrentCell;
            // Only columns whose name contains "DUE", in any case, such as "Due Date", open the
            // picker.
            if (!grd.Columns[CurrentDateCell.ColumnIndex].Name.ToUpper().Contains("DUE")) {
                return;
            }

            DatePicker picker = new DatePicker();
            picker.DateSelected = DatePickerSelected;
            picker.Show();
            // The picker is shown first and then moved to the mouse position, converted to screen
            // coordinates.
            picker.Location = grd.PointToScreen(e.Location);
        }

        private void toolStripButtonDeletedPartOrderRow_Click(object sender, EventArgs e) {
            if (DGVParts2Order.Rows.Count < 1) {
                return;
            }
            // A row is deleted if any one of its cells is selected, not only when the whole row is
            // selected.
            // The rows are all found before any is removed: after a RemoveAt the grid selects the
            // next row's cell. The new row is left out, as the current cell may move to it.
            List<DataGridViewRow> selectedRows = new List<DataGridViewRow>();
            foreach (DataGridViewRow row in DGVParts2Order.Rows.Cast<DataGridViewRow>().Where(row => !row.IsNewRow)) {
                bool cellSelected = false;
                foreach (DataGridViewCell cell in row.Cells) {
                    if (cell.Selected) {
                        cellSelected = cell.Selected;
                        break;
                    }
                }
                if (cellSelected) {
                    selectedRows.Add(row);
                }
            }
            foreach (DataGridViewRow row in selectedRows) {
                DGVParts2Order.Rows.RemoveAt(row.Index);
            }
            // The queue is sorted again after the deletions and then saved.
            DGVParts2Order.Sort(DGVParts2Order.Columns[1], ListSortDirection.Ascending);
            AutoResizeDGV(DGVParts2Order);
            frmMain.main.SaveCsvFile(DGVParts2Order, GetCSVPath(PrintQuePath));
        }

        /// <summary>
        /// Acts on the first row, in grid order, that has any selected cell. Text that is not a
        /// number counts as 0, so an increase gives 1 and a decrease gives -1.
        /// </summary>
        public void Increase2DecreaseQty(bool Increase)
        {
            if (DGVParts2Order.Rows.Count < 1)
            {
                return;
            }

            int index = -1;
            foreach (DataGridViewRow row in DGVParts2Order.Rows)
            {
                bool cellSelected = false;
                foreach (DataGridViewCell cell in row.Cells)
                {
                    if (cell.Selected)
                    {
                        cellSelected = cell.Selected;
                        break;
                    }
                }
                if (cellSelected)
                {
                    index = row.Index;
                    break;
                }
            }
            if (index == -1)
                return;

            //found a row

            DataGridViewRow r = DGVParts2Order.Rows[index];
            int q = 0;
            int.TryParse(r.Cells[0].Value.ToString(), out q);

            if(Increase)
                q += 1;
            else
                q -= 1;

            // A count below 1 removes the row. For example, a quantity of 1 decreased gives 0, and
            // the row is deleted instead of showing 0.
            if (q < 1) //delete this part?
            {
                DGVParts2Order.Rows.RemoveAt(index);                
            }
            else
            {
                r.Cells[0].Value = q.ToString();
            }

            // Each change is sorted, resized and saved at once, with no separate save step.
            DGVParts2Order.Sort(DGVParts2Order.Columns[1], ListSortDirection.Ascending);
            AutoResizeDGV(DGVParts2Order);
            frmMain.main.SaveCsvFile(DGVParts2Order, GetCSVPath(PrintQuePath));            
        }

        private void toolStripButtonDecreement_Click(object sender, EventArgs e)
        {
            Increase2DecreaseQty(false);
        }

        private void toolStripButtonIncreement_Click(object sender, EventArgs e)
        {
            Increase2DecreaseQty(true);
        }

        /// <summary>
        /// The three save buttons write their grid back to its file as it stands.
        /// </summary>
        private void tsbSaveCSVFilePurchasing_Click(object sender, EventArgs e)
        {
            frmMain.main.SaveCsvFile(DGVParts2Order, GetCSVPath(PrintQuePath));
        }

        private void TSBSaveToPartsOrdered_Click(object sender, EventArgs e)
        {
            frmMain.main.SaveCsvFile(DGVPartsOrdered, GetCSVPath(PrintQueOrderedPath));
        }

        private void TSBSaveToPartsReceived_Click(object sender, EventArgs e)
        {
            frmMain.main.SaveCsvFile(DGVPartsReceived, GetCSVPath(PrintQueReceivedPath));
        }

        /// <summary>
        /// The three reload buttons call the same loaders as the grids' reload events.
        /// </summary>
        private void reloadBtn2_Click(object sender, EventArgs e)
        {
            LoadPartOnOrderLIst();
        }

        private void reloadButton_Click(object sender, EventArgs e)
        {
            LoadOrderLIst();
        }

        private void reloadPartsReceivedBtn_Click(object sender, EventArgs e)
        {
            LoadPartsReceivedLIst();
        }
    }//end class
}
