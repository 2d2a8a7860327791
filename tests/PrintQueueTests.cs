/*
 * Drives the print queue panel of frmMain through its grids, tool strip buttons and menus, and
 * checks the CSV files it reads and writes. Each test builds a component folder with
 * NewComponentFolder, starts the form on it with SurferBuddyTests.Start and disposes it when its
 * using block ends. Spoken messages and opened files are read back with Given, which waits for a
 * fake tool's record and then deletes it. Belonging to the "Alibre" collection keeps xUnit from
 * running these tests in parallel with others in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SurferBuddy;
using SurferBuddy.Panels;
using Xunit;
using static SurferBuddy.Tests.TestHelpers;

namespace SurferBuddy.Tests
{
    /// <summary>
    /// The print queue panel on frmMain, on a component folder of its own. espeak-ng and xdg-open
    /// are scripts on PATH that write down what they were given.
    /// </summary>
    [Collection("Alibre")]
    public class PrintQueueTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so clearing both records here keeps lines left
        /// by an earlier test out of this one's Given calls.
        /// </summary>
        public PrintQueueTests()
        {
            File.Delete(Path.Combine(Tools, "espeak-ng.txt"));
            File.Delete(Path.Combine(Tools, "xdg-open.txt"));
        }

        /// <summary>
        /// Every list file starts with these ten column names. A queue written from scratch is
        /// expected to begin with exactly this line.
        /// </summary>
        private const string Header = "Qty,GEPart#,Description,Date Entered,Raw Mat Order Date,Due Date,Date Reqrd,Status ?,Date Ordered,URL";
        /// <summary>
        /// FakeTools gives the folder the fake scripts live in and write their records to. Being
        /// static, it is set up once for the class.
        /// </summary>
        private static readonly string Tools = FakeTools("espeak-ng", "xdg-open");

        /// <summary>The lines a fake tool was given, once it has been given count of them.</summary>
        private static string[] Given(string tool, int count)
        {
            string file = Path.Combine(Tools, tool + ".txt");
            // The tools write on their own, so the record is polled until it holds at least count
            // lines.
            WaitFor(() => File.Exists(file) && File.ReadAllLines(file).Length >= count);
            // If the file still isn't there, an empty array is returned instead of throwing.
            string[] lines = File.Exists(file) ? File.ReadAllLines(file) : new string[0];
            // Deleting the record means the next call counts only lines written after this one.
            File.Delete(file);
            return lines;
        }

        /// <summary>Parts 100001 to 100003 with their Properties, and the three lists unless left out.</summary>
        private static string NewComponentFolder(bool withLists = true)
        {
            string root = LibraryTests.NewFolder();
            // Each part is a folder named by its number, holding a Properties file with the number
            // and the description the panel takes descriptions from.
            string[][] parts = { new[] { "100001", "Motor mount" }, new[] { "100002", "Gear cover" }, new[] { "100003", "Bracket" } };
            foreach (string[] part in parts)
            {
                Directory.CreateDirectory(Path.Combine(root, part[0]));
                frmMain.SerializeArray(part, Path.Combine(root, part[0], "Properties"));
            }
            if (withLists)
            {
                // PrintQue.csv holds two waiting parts. The first has a quoted description that
                // contains commas and is longer than the column cap used in the load test.
                File.WriteAllLines(Path.Combine(root, "PrintQue.csv"), new[] { Header,
                    "2,100001,\"Motor mount, left side, with a description longer than any column may be\",12/01/26,00/00/0000,00/00/0000,,PLA,,URL",
                    "1,100002,Gear cover,12/02/26,00/00/0000,00/00/0000,,PETG,,URL" });
                // There is one ordered part, 100003 on Hydra 21, and one received part, 100009,
                // which has no folder of its own.
                File.WriteAllLines(Path.Combine(root, "PrintQueOrdered.csv"), new[] { Header, "4,100003,Bracket,11/20/26,00/00/0000,00/00/0000,,Hydra 21,12/01/2026,https://example.test/a" });
                File.WriteAllLines(Path.Combine(root, "PrintQueReceived.csv"), new[] { Header, "1,100009,Old knob,10/01/26,00/00/0000,00/00/0000,,System 30M,10/05/2026,https://example.test/b" });
            }
            return root;
        }

        private static ToolStripItem Item(Control control, string name)
        {
            ToolStrip strip = control as ToolStrip;
            // ToolStrip items aren't controls, so a strip is searched by item name first.
            // Otherwise the search goes depth first through the child controls and returns null if
            // no item has the name.
            if (strip != null && strip.Items[name] != null)
            {
                return strip.Items[name];
            }
            return control.Controls.Cast<Control>().Select(child => Item(child, name)).FirstOrDefault(item => item != null);
        }

        private static string[] Rows(DataGridView grid)
        {
            // The placeholder new row is skipped and cell values are joined with commas, so a grid
            // row can be compared with a CSV line; quotes around a field are gone by then.
            return grid.Rows.Cast<DataGridViewRow>().Where(row => !row.IsNewRow).Select(row => string.Join(",", row.Cells.Cast<DataGridViewCell>().Select(cell => cell.Value))).ToArray();
        }

        private static string[] Lines(string root, string file)
        {
            return File.ReadAllLines(Path.Combine(root, file));
        }

        [Fact]
        public void Load_FillsTheThreeGridsWithColumnsNoWiderThanTheMaximum()
        {
            string root = NewComponentFolder();
            using (frmMain form = SurferBuddyTests.Start(root))
            {
                PrintQuePanel panel = form.printQuePanel;
                // The cap is set before LoadData is called again, so it applies to the columns
                // built here. The long description is cut to exactly 80 and Qty stays narrower.
                form.NUDMaxColumnWidth.Value = 80;
                panel.LoadData();
                // The quoted description is shown without its quotes, commas intact.
                Assert.Equal(new[] { "2,100001,Motor mount, left side, with a description longer than any column may be,12/01/26,00/00/0000,00/00/0000,,PLA,,URL", "1,100002,Gear cover,12/02/26,00/00/0000,00/00/0000,,PETG,,URL" }, Rows(panel.DGVParts2Order));
                Assert.Equal("Bracket", panel.DGVPartsOrdered.Rows[0].Cells["Description"].Value);
                Assert.Equal("Old knob", panel.DGVPartsReceived.Rows[0].Cells["Description"].Value);
                Assert.Equal(80, panel.DGVParts2Order.Columns["Description"].Width);
                Assert.All(panel.DGVParts2Order.Columns.Cast<DataGridViewColumn>(), column => Assert.True(column.Width <= 80));
                Assert.True(panel.DGVParts2Order.Columns["Qty"].Width < 80);
            }
        }

        [Fact]
        public void Load_WithoutTheLists_ShowsEmptyGridsAndAddingWritesTheQueue()
        {
            string root = NewComponentFolder(false);
            using (frmMain form = SurferBuddyTests.Start(root))
            {
                PrintQuePanel panel = form.printQuePanel;
                // With no lists on disk, the status line names the received list as missing and
                // the grids stay empty.
                Assert.Equal(Path.Combine(root, "PrintQueReceived.csv") + " was not found.", form.labelStatus.Text);
                Assert.Empty(Rows(panel.DGVParts2Order));
                Assert.Empty(Rows(panel.DGVPartsOrdered));

                panel.AddPartToPrintQue("100002", 1, "PLA");
                // Adding to a queue file that doesn't exist creates it, header first.
                Assert.Equal(Header, Lines(root, "PrintQue.csv")[0]);
                Assert.StartsWith("1,100002,Gear cover,", Lines(root, "PrintQue.csv")[1]);
                // Consumes the spoken confirmation of the add.
                Given("espeak-ng", 1);
            }
        }

        [Fact]
        public void AddPartToPrintQue_AddsTheQuantityWithTheDescriptionFromProperties()
        {
            string root = NewComponentFolder();
            using (frmMain form = SurferBuddyTests.Start(root))
            {
                form.printQuePanel.AddPartToPrintQue("100003", 3, "PLA");
                // Dates entered are today's, in MM/dd/yy form.
                string today = DateTime.Now.ToString("MM/dd/yy");
                // Index 3 follows the header and the two existing rows. The new part goes at the
                // end with the quantity, the description from its Properties, and PLA.
                Assert.Equal("3,100003,Bracket," + today + ",00/00/0000,00/00/0000,,PLA,,URL", Lines(root, "PrintQue.csv")[3]);
                Assert.Equal(new[] { "3 parts added to Print list" }, Given("espeak-ng", 1));
                // The part's PurchaseHistory.csv gets the same fields, each quoted, plus Request
                // as an eleventh.
                Assert.Equal("\"3\",\"100003\",\"Bracket\",\"" + today + "\",\"00/00/0000\",\"00/00/0000\",\"\",\"PLA\",\"\",\"URL\",\"Request\"", Lines(root, Path.Combine("100003", "PurchaseHistory.csv"))[1]);
            }
        }

        [Fact]
        public void AddPartToPrintQue_PartAlreadyListed_AddsToItsRowAndSaysSo()
        {
            string root = NewComponentFolder();
            using (frmMain form = SurferBuddyTests.Start(root))
            {
                form.printQuePanel.AddPartToPrintQue("100002", 2, "PETG");
                // 100002 is already queued as 1 in PETG. Adding 2 in PETG turns that row into 3,
                // keeps its original date 12/02/26 and adds no line.
                Assert.StartsWith("3,100002,Gear cover,12/02/26,", Lines(root, "PrintQue.csv")[2]);
                Assert.Equal(3, Lines(root, "PrintQue.csv").Length);
                // Two lines are spoken; the second tells how many pieces were already listed.
                Assert.Equal("1 pieces Already on Print List, Press Undo to remove last order", Given("espeak-ng", 2)[1]);

                form.printQuePanel.AddPartToPrintQue("100002", 1, "PLA");
                // The same part in a different material, PLA, gets a line of its own, making four
                // lines.
                Assert.Equal(4, Lines(root, "PrintQue.csv").Length);
                Given("espeak-ng", 1);
            }
        }

        [Fact]
        public void IncreaseDecreaseAndDelete_SaveThePrintQueue()
        {
            string root = NewComponentFolder();
            using (frmMain form = SurferBuddyTests.Start(root))
            {
                PrintQuePanel panel = form.printQuePanel;
                // Row 1 is 100002 with quantity 1; a cell in that row picks it for the buttons.
                panel.DGVParts2Order.CurrentCell = panel.DGVParts2Order.Rows[1].Cells[2];
                Item(panel, "toolStripButtonIncreement").PerformClick();
                // Increase raises the quantity to 2 and saves at once.
                Assert.StartsWith("2,100002,", Lines(root, "PrintQue.csv")[2]);
                Item(panel, "toolStripButtonDecreement").PerformClick();
                Assert.StartsWith("1,100002,", Lines(root, "PrintQue.csv")[2]);
                Item(panel, "toolStripButtonDecreement").PerformClick();
                // A decrease from 1 removes the row instead of leaving 0, leaving the header and
                // 100001.
                Assert.Equal(2, Lines(root, "PrintQue.csv").Length);

                string[] three = { "1,100001,Motor mount,12/01/26,,,,PLA,,URL", "1,100002,Gear cover,12/02/26,,,,PLA,,URL", "1,100003,Bracket,12/03/26,,,,PLA,,URL" };
                File.WriteAllLines(Path.Combine(root, "PrintQue.csv"), new[] { Header }.Concat(three));
                // The file is replaced with three rows of quantity 1 and reloaded so the grid
                // matches it.
                Item(panel, "reloadButton").PerformClick();
                // Cells in two adjacent rows: both rows go, the one below stays.
                panel.DGVParts2Order.CurrentCell = panel.DGVParts2Order.Rows[1].Cells[3];
                panel.DGVParts2Order.Rows[0].Cells[2].Selected = true;
                // toolStripButton81 deletes every row that has a selected cell, here rows 0 and 1,
                // then saves.
                Item(panel, "toolStripButton81").PerformClick();
                Assert.Equal(new[] { three[2] }, Rows(panel.DGVParts2Order));
                Assert.Equal(new[] { Header, three[2] }, Lines(root, "PrintQue.csv"));
            }
        }

        [Fact]
        public void DueDate_ComesFromTheDatePickerAndIsSavedToTheOrderedList()
        {
            string root = NewComponentFolder();
            using (frmMain form = SurferBuddyTests.Start(root))
            {
                DataGridView ordered = form.printQuePanel.DGVPartsOrdered;
                ordered.CurrentCell = ordered.Rows[0].Cells["Description"];
                // A double-click on a column other than Due Date opens no date picker.
                Call(ordered, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 10, 10, 0));
                Assert.Empty(Application.OpenForms.OfType<DatePicker>());

                ordered.CurrentCell = ordered.Rows[0].Cells["Due Date"];
                Call(ordered, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 10, 10, 0));
                // On Due Date, exactly one picker opens.
                DatePicker picker = Application.OpenForms.OfType<DatePicker>().Single();
                picker.Choose(new DateTime(2027, 1, 15));
                // Choosing a date closes the picker and writes the date to the cell as MM/dd/yyyy,
                // so 15 January 2027 becomes 01/15/2027.
                Assert.Empty(Application.OpenForms.OfType<DatePicker>());
                Assert.Equal("01/15/2027", ordered.Rows[0].Cells["Due Date"].Value);

                // The new due date reaches disk only through this save button, in the sixth field.
                Item(form.printQuePanel, "TSBSaveToPartsOrdered").PerformClick();
                Assert.Equal("4,100003,Bracket,11/20/26,00/00/0000,01/15/2027,,Hydra 21,12/01/2026,https://example.test/a", Lines(root, "PrintQueOrdered.csv")[1]);
            }
        }

        [Fact]
        public void MarkAsReceived_MovesTheRowAndAddsToThePartsHistory()
        {
            string root = NewComponentFolder();
            using (frmMain form = SurferBuddyTests.Start(root))
            {
                DataGridView ordered = form.printQuePanel.DGVPartsOrdered;
                ordered.Rows[0].Selected = true;
                // The browser's URL is read before the click because it replaces the last field of
                // the received row.
                string url = form.ChromBrowser.Url;
                // Clicking the grid's context menu marks the selected row as received.
                Call(ordered.ContextMenuStrip, "OnClick", EventArgs.Empty);
                // The ordered list keeps only its header.
                Assert.Equal(new[] { Header }, Lines(root, "PrintQueOrdered.csv"));
                // The row is appended at index 2, after the header and the old 100009 row.
                Assert.Equal("4,100003,Bracket,11/20/26,00/00/0000,00/00/0000,,Hydra 21,12/01/2026," + url, Lines(root, "PrintQueReceived.csv")[2]);
                // The part's history gains a Receive entry.
                Assert.EndsWith(",\"Receive\"", Lines(root, Path.Combine("100003", "PurchaseHistory.csv"))[1]);
            }
        }

        [Fact]
        public void PrinterList_WrittenOnFirstUse_SendsTheSelectedRowsToThePrinterAndOpensForEditing()
        {
            string root = NewComponentFolder();
            using (frmMain form = SurferBuddyTests.Start(root))
            {
                PrintQuePanel panel = form.printQuePanel;
                ToolStripDropDownButton printers = (ToolStripDropDownButton)Item(panel, "TSMI3dPrinterList");
                // Clicked as a user does, on its tab: the first click builds the list, the second opens it.
                form.tabControlMain.SelectedTab = (TabPage)panel.Parent;
                // Each click is sent to the button's owning strip as a move, press and release at
                // a point 5 pixels inside the button.
                MouseEventArgs mouse = new MouseEventArgs(MouseButtons.Left, 1, printers.Bounds.X + 5, printers.Bounds.Y + 5, 0);
                for (int click = 0; click < 2; click++)
                {
                    foreach (string method in new[] { "OnMouseMove", "OnMouseDown", "OnMouseUp" })
                    {
                        Call(printers.Owner, method, mouse);
                    }
                }
                // After two clicks the drop-down is open and 3dPrinterList.csv exists with four
                // lines.
                Assert.True(printers.DropDown.Visible);
                Assert.Equal(4, Lines(root, "3dPrinterList.csv").Length);
                // The list holds four printers, an entry with empty text, and the edit entry.
                Assert.Equal(new[] { "Hydra 21", "System 30M", "Engine SR", "Engine HR", "", "Edit 3D printer list" }, printers.DropDownItems.Cast<ToolStripItem>().Select(item => item.Text));

                panel.DGVParts2Order.Rows[1].Selected = true;
                string url = form.ChromBrowser.Url;
                // Item 2, Engine SR, orders the selected 100002 row.
                printers.DropDownItems[2].PerformClick();
                // The row lands in the ordered list after the existing 100003 row. Engine SR
                // replaces its material, today's date in MM/dd/yyyy becomes the order date, and
                // the browser URL fills the last field.
                Assert.Equal("1,100002,Gear cover,12/02/26,00/00/0000,00/00/0000,,Engine SR," + DateTime.Now.ToString("MM/dd/yyyy") + "," + url, Lines(root, "PrintQueOrdered.csv")[2]);
                // The queue keeps just the header and one row, which is 100001 with its quantity
                // 2.
                Assert.Equal(new[] { Header, Lines(root, "PrintQue.csv")[1] }, Lines(root, "PrintQue.csv"));
                Assert.StartsWith("2,100001,", Lines(root, "PrintQue.csv")[1]);
                Assert.EndsWith(",\"Purchase\"", Lines(root, Path.Combine("100002", "PurchaseHistory.csv"))[1]);

                // Item 5, the edit entry, hands the printer list's full path to xdg-open.
                printers.DropDownItems[5].PerformClick();
                Assert.Equal(new[] { Path.Combine(root, "3dPrinterList.csv") }, Given("xdg-open", 1));
            }
        }

        [Fact]
        public void Reload_ReadsEachListAgain()
        {
            string root = NewComponentFolder();
            using (frmMain form = SurferBuddyTests.Start(root))
            {
                PrintQuePanel panel = form.printQuePanel;
                // Each list is rewritten behind the panel's back, and each of the three reload
                // buttons reads one list again.
                File.WriteAllLines(Path.Combine(root, "PrintQue.csv"), new[] { Header, "5,100003,Bracket,12/03/26,,,,PLA,,URL" });
                File.WriteAllLines(Path.Combine(root, "PrintQueOrdered.csv"), new[] { Header });
                File.WriteAllLines(Path.Combine(root, "PrintQueReceived.csv"), new[] { Header });
                Item(panel, "reloadButton").PerformClick();
                Item(panel, "reloadBtn2").PerformClick();
                Item(panel, "reloadPartsReceivedBtn").PerformClick();
                Assert.Equal(new[] { "5,100003,Bracket,12/03/26,,,,PLA,,URL" }, Rows(panel.DGVParts2Order));
                Assert.Empty(Rows(panel.DGVPartsOrdered));
                Assert.Empty(Rows(panel.DGVPartsReceived));

                File.WriteAllLines(Path.Combine(root, "PrintQue.csv"), new[] { Header });
                // F5 in the to-order grid also reloads it, so emptying the file empties the grid.
                Call(panel.DGVParts2Order, "OnKeyDown", new KeyEventArgs(Keys.F5));
                Assert.Empty(Rows(panel.DGVParts2Order));
            }
        }
    }
}
