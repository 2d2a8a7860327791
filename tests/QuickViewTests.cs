/*
 * Drives frmMain's Quick View pane through the OpenFile call and checks which viewer each kind of
 * file lands in: rotated JPEGs, PDFs shown from a copy, G-code, office files, HTML pages that post
 * messages back, and the DXF, drawing and diagram editors that write to disk. Each test makes its
 * own folder, builds a form through Start, opens files with OpenTab and inspects the selected
 * PreviewTabPage. WebView2 pages are driven with Script, which runs JavaScript and decodes its
 * JSON result, and Until is handed each condition a page must reach before the test goes on.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CustomTools;
using Microsoft.Web.WebView2.WinForms;
using SurferBuddy.Controls;
using SurferBuddy.PreviewControls;
using Xunit;
using static SurferBuddy.Tests.TestHelpers;

namespace SurferBuddy.Tests
{
    /// <summary>
    /// QuickView on frmMain: each test opens files of its own through frmMain.OpenFile, as the
    /// folder tree and the carousel do.
    /// </summary>
    [Collection("Alibre")]
    public class QuickViewTests : IDisposable
    {
        /// <summary>
        /// Captured when xUnit builds the test class, before Start switches the thread's context,
        /// so Dispose can hand the runner's own context back through GiveContextBack after each
        /// test.
        /// </summary>
        private readonly System.Threading.SynchronizationContext runnerContext = System.Threading.SynchronizationContext.Current;

        // Two pages, "Page one" and "Page two", 300 x 200 points each.
        private const string TwoPagePdf = "%PDF-1.4\n1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n2 0 obj\n<< /Type /Pages /Kids [3 0 R 5 0 R] /Count 2 >>\nendobj\n"
            + "3 0 obj\n<< /Type /Page /Parent 2 0 R /MediaBox [0 0 300 200] /Contents 4 0 R /Resources << /Font << /F1 7 0 R >> >> >>\nendobj\n"
            + "4 0 obj\n<< /Length 39 >>\nstream\nBT /F1 36 Tf 40 100 Td (Page one) Tj ET\nendstream\nendobj\n"
            + "5 0 obj\n<< /Type /Page /Parent 2 0 R /MediaBox [0 0 300 200] /Contents 6 0 R /Resources << /Font << /F1 7 0 R >> >> >>\nendobj\n"
            + "6 0 obj\n<< /Length 39 >>\nstream\nBT /F1 36 Tf 40 100 Td (Page two) Tj ET\nendstream\nendobj\n"
            + "7 0 obj\n<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>\nendobj\ntrailer\n<< /Size 8 /Root 1 0 R >>\n%%EOF\n";

        public void Dispose()
        {
            GiveContextBack(runnerContext);
        }

        /// <summary>
        /// The web views raise their events, and QuickView continues after its awaits, on the
        /// synchronization context they start on: the window thread's.
        /// </summary>
        private static frmMain Start(string componentFolder)
        {
            // UseThisThread has to run before the form is built, because the web views take the
            // synchronization context that is current when they start.
            UseThisThread();
            return SurferBuddyTests.Start(componentFolder);
        }

        private static TabControl Tabs(frmMain form)
        {
            // Single throws unless the pane holds exactly one TabControl among its direct child
            // controls, so a second tab strip would fail every test that calls this.
            return form.quickView.Controls.OfType<TabControl>().Single();
        }

        internal static PreviewTabPage OpenTab(frmMain form, string path)
        {
            // OpenFile is expected to select the tab it opens; the cast then throws if the
            // selected tab is not a PreviewTabPage, and the result is null when no tab opened at
            // all.
            form.OpenFile(path);
            return (PreviewTabPage)Tabs(form).SelectedTab;
        }

        /// <summary>A 30 x 10 JPEG whose EXIF orientation (6) says it is turned a quarter.</summary>
        private static string TurnedJpeg(string folder)
        {
            MemoryStream jpeg = new MemoryStream();
            // Only the pixel size matters here: an unpainted 30 x 10 bitmap.
            new Bitmap(30, 10).Save(jpeg, System.Drawing.Imaging.ImageFormat.Jpeg);
            byte[] plain = jpeg.ToArray();
            byte[] exif = { 0xFF, 0xE1, 0, 34, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0, (byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0, 1, 0, 0x12, 0x01, 3, 0, 1, 0, 0, 0, 6, 0, 0, 0, 0, 0, 0, 0 };
            string path = Path.Combine(folder, "photo.jpg");
            // The EXIF segment goes in after the first two bytes, the JPEG start-of-image marker,
            // so it sits ahead of everything the encoder wrote.
            File.WriteAllBytes(path, plain.Take(2).Concat(exif).Concat(plain.Skip(2)).ToArray());
            return path;
        }

        private static string Script(WebView2 view, string script)
        {
            // ExecuteScriptAsync hands back the script's last value as JSON text, so a string
            // result arrives quoted and escaped.
            System.Threading.Tasks.Task<string> result = view.CoreWebView2.ExecuteScriptAsync(script);
            // Result is read only after the task has completed, so reading it never blocks the
            // window thread.
            Until(() => result.IsCompleted);
            // A JSON null, such as a missing element's value, deserializes to a null string, which
            // is why callers add ?? "". A JSON number or boolean throws instead, so scripts run
            // for their effect end in '' and return an empty string.
            return System.Text.Json.JsonSerializer.Deserialize<string>(result.Result);
        }

        /// <summary>A text DXF with one line, open in the DXF editor tab once its text is in the page.</summary>
        private static WebView2 OpenDxfEditor(frmMain form, string dxf)
        {
            // One LINE entity on layer 0 from (0, 0) to (100, 50), by the DXF group codes 10/20
            // and 11/21; the values 100.0 and 50.0 are the text EditDxf later replaces.
            File.WriteAllText(dxf, "0\nSECTION\n2\nENTITIES\n0\nLINE\n8\n0\n10\n0.0\n20\n0.0\n11\n100.0\n21\n50.0\n0\nENDSEC\n0\nEOF\n");
            WebView2 view = OpenTab(form, dxf).Controls.OfType<WebView2>().Single();
            // The page counts as loaded only when its text box holds the file's closing EOF, so a
            // half-filled box does not pass; the web view's core is null until it has started.
            Until(() => view.CoreWebView2 != null && (Script(view, "document.getElementById('text').value") ?? "").Contains("EOF"));
            return view;
        }

        /// <summary>Types into the editor page as the user would: the text changes and the page says so.</summary>
        private static void EditDxf(WebView2 view, string from, string to)
        {
            // The values are pasted into single-quoted JavaScript strings, so they must hold no
            // quote or backslash. String.replace with a plain string changes only the first match,
            // and the input event is what lets the page notice the edit as if typed.
            Script(view, "var t = document.getElementById('text'); t.value = t.value.replace('" + from + "', '" + to + "'); t.dispatchEvent(new Event('input')); ''");
        }

        [Fact]
        public void Image_OpensInAnImagePaneTurnedByItsExifOrientation()
        {
            string folder = LibraryTests.NewFolder();
            using (frmMain form = Start(folder))
            {
                PreviewTabPage tab = OpenTab(form, TurnedJpeg(folder));
                Assert.Equal(VIEW_TYPE.image, tab.Type);
                Bitmap shown = tab.Controls.OfType<ImagePane>().Single().Image;
                // The saved bitmap is 30 wide and 10 high, so a quarter turn must show it as 10
                // wide and 30 high.
                Assert.Equal(new Size(10, 30), shown.Size);
            }
        }

        [Fact]
        public void UnreadableImage_OpensNoTabAndSaysSo()
        {
            string folder = LibraryTests.NewFolder();
            string broken = Path.Combine(folder, "broken.png");
            File.WriteAllText(broken, "not an image");
            using (frmMain form = Start(folder))
            {
                form.OpenFile(broken);
                // No tab is left behind for a file that fails to load, and the status line names
                // the full path.
                Assert.Equal(0, Tabs(form).TabCount);
                Assert.Equal(broken + " could not be shown.", form.labelStatus.Text);
            }
        }

        [Fact]
        public void Pdf_ShowsItsPagesFromACopyThatGoesWithTheTab()
        {
            string folder = LibraryTests.NewFolder();
            string pdf = Path.Combine(folder, "drawing.pdf");
            File.WriteAllText(pdf, TwoPagePdf);
            using (frmMain form = Start(folder))
            {
                PreviewTabPage tab = OpenTab(form, pdf);
                PdfiumViewer.PdfViewer viewer = tab.Controls.OfType<PdfiumViewer.PdfViewer>().Single();
                string copy = viewer.Document.FilePath;
                // The viewer reads a copy, so its path differs from the file the user opened.
                Assert.NotEqual(pdf, copy);

                form.quickView.RemoveTabPage(tab);
                // Closing the tab removes the copy and only the copy; the opened PDF stays.
                Assert.False(File.Exists(copy));
                Assert.True(File.Exists(pdf));

                // A damaged PDF opens no tab, says so, and leaves no copy behind.
                string damaged = Path.Combine(folder, "damaged.pdf");
                // The Guid makes the content unique to this run, so the search of the temp folder
                // below can only match a copy made from this damaged file.
                string text = "damaged " + Guid.NewGuid();
                File.WriteAllText(damaged, text);
                form.OpenFile(damaged);
                Assert.Equal(0, Tabs(form).TabCount);
                Assert.Equal(damaged + " could not be shown.", form.labelStatus.Text);
                // Every .tmp file in the temp folder is read, and none may hold this run's text.
                Assert.DoesNotContain(Directory.GetFiles(Path.GetTempPath(), "*.tmp"), file => File.ReadAllText(file) == text);
            }
        }

        [Fact]
        public void Nc_OpensInTheGCodePreview_AlsoWhenItEndsInG()
        {
            string folder = LibraryTests.NewFolder();
            string nc = Path.Combine(folder, "part.nc");
            File.WriteAllText(nc, "%\nO1000\nN10 G01 X10.5 Y-2\nN20 G");
            using (frmMain form = Start(folder))
            {
                CNCPreview preview = OpenTab(form, nc).Controls.OfType<CNCPreview>().Single();
                // The "%" and "O1000" lines are not in the preview's text, while the newline that
                // ended "O1000" is, and the final line keeps its lone trailing G: "%\nO1000\nN10
                // G01 X10.5 Y-2\nN20 G" shows as "\nN10 G01 X10.5 Y-2\nN20 G".
                Assert.Equal("\nN10 G01 X10.5 Y-2\nN20 G", preview.Text);
            }
        }

        [Fact]
        public void InMemoryImages_EachGetAPictureFileOfTheirOwn()
        {
            string folder = LibraryTests.NewFolder();
            string csv = Path.Combine(folder, "list.csv");
            File.WriteAllText(csv, "a,b\n");
            using (frmMain form = Start(folder))
            {
                // The CSV tab is opened first so that the first image is added with one tab
                // already there, which the tab close below undoes.
                OpenTab(form, csv);
                form.quickView.AddImage(new Bitmap(8, 8));
                PreviewTabPage first = (PreviewTabPage)Tabs(form).SelectedTab;
                // With the CSV tab closed, the tab count is again what it was for the first image.
                form.quickView.RemoveTabPage((PreviewTabPage)Tabs(form).TabPages[0]);
                form.quickView.AddImage(new Bitmap(8, 8));
                // Two tabs again, the first image and the second, just as when the first image was
                // added beside the CSV tab; their files must still differ, so the name cannot come
                // from the tab count alone.
                Assert.Equal(2, Tabs(form).TabCount);
                Assert.NotEqual(first.SOURCEFILEPATH, ((PreviewTabPage)Tabs(form).SelectedTab).SOURCEFILEPATH);
                // The pictures go beside the program; libgdiplus keeps their backslash in the file name.
                foreach (PreviewTabPage tab in Tabs(form).TabPages)
                    System.Diagnostics.Process.Start("rm", "\"" + tab.SOURCEFILEPATH + "\"").WaitForExit();
                // Directory.Delete without recursion throws if anything is left in Pictures, so
                // every picture must have been removed by the loop above.
                Directory.Delete(AppDomain.CurrentDomain.BaseDirectory + "Pictures");
            }
        }

        [Fact]
        public void OfficeFilesAndCsv_OpenedOrDropped_OpenAnOfficeViewerTab()
        {
            string folder = LibraryTests.NewFolder();
            string csv = Path.Combine(folder, "list.csv");
            File.WriteAllText(csv, "a,b\n1,2\n");
            using (frmMain form = Start(folder))
            {
                PreviewTabPage tab = OpenTab(form, csv);
                Assert.Equal(VIEW_TYPE.excel, tab.Type);
                // Unlike the PDF viewer, the office viewer is given the opened path itself, not a
                // copy.
                Assert.Equal(csv, tab.Controls.OfType<OfficeViewer>().Single().FilePath);

                string word = Path.Combine(folder, "notes.docx");
                File.WriteAllText(word, "docx");
                // The private drop handler is called with a FileDrop holding one .docx path, as a
                // drag from the file manager would deliver it.
                Call(form.quickView, "tabControl_DragDrop", Tabs(form), new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { word }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
                Assert.Equal(VIEW_TYPE.word, ((PreviewTabPage)Tabs(form).SelectedTab).Type);
            }
        }

        [Fact]
        public void Html_BalloonLinkSelectsThePartWithoutNavigating_AndSb3dIsWritten()
        {
            string root = LibraryTests.NewFolder();
            // The part folder named in the link's part= value has to exist, so the tree has a
            // 400200 node to select.
            Directory.CreateDirectory(Path.Combine(root, "400200"));
            string page = Path.Combine(root, "AI_Explosion.html");
            File.WriteAllText(page, "<html><body><a id='b' href='http://127.0.0.1:47647/select?part=400200&k=400100' target='sbstatus'>400200</a>"
                + "<script>window.onload = function () { window.chrome.webview.postMessage('sb3d view 1 2 3'); document.getElementById('b').click(); };</script></body></html>");
            string written = Path.Combine(Path.GetTempPath(), "SurferBuddy.explosion3d.txt");
            // A file left by an earlier run would satisfy the wait below at once; File.Delete does
            // nothing when the file is absent.
            File.Delete(written);
            using (frmMain form = Start(root))
            {
                WebView2 view = OpenTab(form, page).Controls.OfType<WebView2>().Single();
                // The page posts 'sb3d view 1 2 3' on load and then clicks the balloon link, so
                // both the written file and the tree selection are waited for.
                Until(() => File.Exists(written));
                Until(() => form.treeViewParts.SelectedNode != null);
                // The node chosen is the one named by part=400200, not by k=400100.
                Assert.Equal("400200", form.treeViewParts.SelectedNode.Text);
                // The link targets another frame and still points at a local address, yet the web
                // view stays on the page, so the link click was handled without navigating.
                Assert.EndsWith("/AI_Explosion.html", view.CoreWebView2.Source);
                Assert.Equal("sb3d view 1 2 3", File.ReadAllText(written));
            }
        }

        [Fact]
        public void Mp4_OpensInAWebViewTab()
        {
            string folder = LibraryTests.NewFolder();
            string video = Path.Combine(folder, "AI_Explosion.mp4");
            // Sixteen zero bytes are enough: the test checks only that the web view points at the
            // file, not that it plays.
            File.WriteAllBytes(video, new byte[16]);
            using (frmMain form = Start(folder))
            {
                PreviewTabPage tab = OpenTab(form, video);
                // Videos are given the info view type, shown in a web view.
                Assert.Equal(VIEW_TYPE.info, tab.Type);
                WebView2 view = tab.Controls.OfType<WebView2>().Single();
                Until(() => view.CoreWebView2 != null && view.CoreWebView2.Source.EndsWith("/AI_Explosion.mp4"));
            }
        }
        [Fact]
        public void Dxf_OpensInTheEditorAndSaveWritesTheFileWithABackup_ButNotOverAReadOnlyFile()
        {
            string folder = LibraryTests.NewFolder();
            string dxf = Path.Combine(folder, "plate.dxf");
            using (frmMain form = Start(folder))
            {
                // OpenDxfEditor also writes plate.dxf, so the folder's first version holds 100.0.
                WebView2 view = OpenDxfEditor(form, dxf);
                EditDxf(view, "100.0", "120.0");
                Script(view, "document.getElementById('save').click(); ''");
                Until(() => File.ReadAllText(dxf).Contains("120.0"));
                // The first save keeps the previous text in Backup/plate.dxf_001 beside the
                // drawing before it writes 120.0 into plate.dxf.
                Assert.Contains("100.0", File.ReadAllText(Path.Combine(folder, "Backup", "plate.dxf_001")));
                // The page's status line reports the save once the host has written the file.
                Until(() => Script(view, "document.getElementById('status').textContent").StartsWith("Saved plate.dxf"));

                // With the file read-only the second save must fail, report "Save failed" on the
                // page, and leave the 120.0 version untouched.
                File.SetAttributes(dxf, FileAttributes.ReadOnly);
                EditDxf(view, "120.0", "130.0");
                Script(view, "document.getElementById('save').click(); ''");
                Until(() => Script(view, "document.getElementById('status').textContent").StartsWith("Save failed"));
                Assert.Contains("120.0", File.ReadAllText(dxf));
                // Read-only is cleared again so the file can be changed or removed afterwards.
                File.SetAttributes(dxf, FileAttributes.Normal);
            }
        }

        [Fact]
        public void Tabs_CloseByGlyphCtrlWAndCtrlF4_AskFirstWhenUnsaved_AndCloseAll()
        {
            string folder = LibraryTests.NewFolder();
            string csv = Path.Combine(folder, "list.csv");
            File.WriteAllText(csv, "a,b\n");
            using (frmMain form = Start(folder))
            {
                TabControl tabs = Tabs(form);
                OpenTab(form, csv);
                // The click is 8 pixels in from the right edge and the top of the selected tab's
                // rectangle, where the close glyph is drawn.
                Rectangle tab = tabs.GetTabRect(tabs.SelectedIndex);
                Call(form.quickView, "tabControl_MouseClick", tabs, new MouseEventArgs(MouseButtons.Left, 1, tab.Right - 8, tab.Top + 8, 0));
                Assert.Equal(0, tabs.TabCount);

                OpenTab(form, csv);
                // Keys.W | Keys.Control is how Ctrl+W reaches the KeyUp handler.
                Call(form.quickView, "tabControl_KeyUp", tabs, new KeyEventArgs(Keys.W | Keys.Control));
                Assert.Equal(0, tabs.TabCount);

                WebView2 view = OpenDxfEditor(form, Path.Combine(folder, "plate.dxf"));
                EditDxf(view, "100.0", "120.0");
                // The private drawingEditors map holds the open editors; the one DXF editor's
                // PageDirty flag turns on only after the input event from EditDxf has reached the
                // host.
                System.Collections.IDictionary editors = Field<System.Collections.IDictionary>(form.quickView, "drawingEditors");
                Until(() => editors.Values.Cast<IQuickViewEditor>().Single().PageDirty);
                // Answer returns a function that reports the caption of the box it answered; a No
                // answer keeps the dirty tab open, a Yes lets Ctrl+F4 close it.
                Func<string> asked = Answer(DialogResult.No);
                Call(form.quickView, "tabControl_KeyUp", tabs, new KeyEventArgs(Keys.F4 | Keys.Control));
                Assert.Equal("Quick View", asked());
                Assert.Equal(1, tabs.TabCount);
                asked = Answer(DialogResult.Yes);
                Call(form.quickView, "tabControl_KeyUp", tabs, new KeyEventArgs(Keys.F4 | Keys.Control));
                Assert.Equal(0, tabs.TabCount);

                OpenTab(form, csv);
                OpenTab(form, Path.Combine(folder, "plate.dxf"));
                ContextMenuStrip menu = tabs.TabPages[0].ContextMenuStrip;
                // Close All on the first tab's menu closes both tabs, the CSV one and the clean
                // DXF one.
                menu.Items.Cast<ToolStripItem>().Single(item => item.Text == "Close All").PerformClick();
                Assert.Equal(0, tabs.TabCount);
            }
        }

        [Fact]
        public void Tabs_TornOffIntoAFloatWindowDockBack()
        {
            string folder = LibraryTests.NewFolder();
            string csv = Path.Combine(folder, "list.csv");
            File.WriteAllText(csv, "a,b\n");
            using (frmMain form = Start(folder))
            {
                TabControl tabs = Tabs(form);
                PreviewTabPage page = OpenTab(form, csv);
                // TearOff is private; the point (400, 400) is where the drag is let go, and the
                // float window it returns must be placed so the page's content shows inside it.
                QuickViewFloatWindow window = (QuickViewFloatWindow)Call(form.quickView, "TearOff", page, tabs, new Point(400, 400));
                Assert.Same(page, window.Page);
                Assert.True(window.Bounds.Contains(page.Controls[0].PointToScreen(Point.Empty)));
                Assert.Equal(0, tabs.TabCount);
                // LoadFile still reports success for a file that is already open in a float
                // window, but opens no second docked tab for it.
                Assert.True(form.quickView.LoadFile(csv));
                Assert.Equal(0, tabs.TabCount);

                // The float window's menu acts on its page: Copy Image with no tab docked, and Send
                // to USB sends its file, not the docked tab's (with no removable drive the user
                // picks a folder).
                Action<string> click = text =>
                {
                    // The menu comes from the page's content, as Mono's right-click gives it.
                    Call(page.ContextMenuStrip, "SetSourceControl", page.Controls[0]);
                    // Single throws unless exactly one menu item has the given text.
                    page.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(item => item.Text == text).PerformClick();
                };
                // The copy is taken from the screen, xvfb-run's 640 x 480 here.
                window.Bounds = new Rectangle(0, 0, 320, 240);
                // Clearing first means ContainsImage can only be true if Copy Image put something
                // there.
                Clipboard.Clear();
                click("Copy Image");
                Assert.True(Clipboard.ContainsImage());
                string other = Path.Combine(folder, "other.csv");
                File.WriteAllText(other, "c\n");
                // A different file is now the docked, selected tab, so the USB send must prove it
                // took the float window's file instead.
                OpenTab(form, other);
                string usb = LibraryTests.NewFolder();
                Answer(DialogResult.OK);
                // The folder picker is reached through the dialog form's private owner field; its
                // path is set to the fake USB folder and the form closed with OK. The second
                // lambda picks out that form by its type name.
                OnDialog<Form>(dialog =>
                {
                    ((FolderBrowserDialog)Field<CommonDialog>(dialog, "owner")).SelectedPath = usb;
                    dialog.DialogResult = DialogResult.OK;
                }, dialog => dialog.GetType().Name == "DialogForm");
                click("Send File To USB Memory Stick");
                // Only list.csv, the float window's file, lands in the folder; other.csv does not.
                Assert.Equal(new[] { "list.csv" }, Directory.GetFiles(usb).Select(Path.GetFileName));

                form.quickView.Controls.OfType<Button>().Single(button => button.Text == "Redock all floating tabs").PerformClick();
                // Redocking puts the page back into the tab strip, selects it and disposes the
                // float window.
                Assert.Same(page, tabs.SelectedTab);
                Assert.True(window.IsDisposed);
            }
        }
        /// <summary>Opens the drawing and presses its editor bar's button.</summary>
        private static WebView2 OpenEditorFromBar(frmMain form, string drawing, string button)
        {
            PreviewTabPage tab = OpenTab(form, drawing);
            WebView2 view = tab.Controls.OfType<WebView2>().Single();
            // The web view must show the drawing itself before the bar's button is pressed, so the
            // button acts on a loaded page.
            Until(() => view.CoreWebView2 != null && view.CoreWebView2.Source.EndsWith("/" + Path.GetFileName(drawing)));
            // The editor bar is the tab's only FlowLayoutPanel, and Single also throws if no
            // button or several carry the text.
            tab.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(item => item.Text == button).PerformClick();
            return view;
        }

        [Fact]
        public void DrawingEditor_SaveWritesTheDocumentsFiles()
        {
            string folder = LibraryTests.NewFolder();
            string drawing = Path.Combine(folder, "123456_PLATE.html");
            File.WriteAllText(drawing, "<html><body>DOC 123456</body></html>");
            File.WriteAllText(Path.Combine(folder, "123456_PLATE_DATA_editor.html"), "<html><body><script>"
                + "window.chrome.webview.postMessage(JSON.stringify({ sb: 'save', files: { '123456_holes.csv': 'x,y\\n10,20\\n' } }));</script></body></html>");
            using (frmMain form = Start(folder))
            {
                // The button's text follows the editor page's name, 123456_PLATE_DATA_editor.html,
                // with underscores shown as spaces and _editor.html left off.
                OpenEditorFromBar(form, drawing, "Edit drawing 123456 PLATE DATA");
                Until(() => File.Exists(Path.Combine(folder, "123456_holes.csv")));
                Assert.Equal("x,y\n10,20\n", File.ReadAllText(Path.Combine(folder, "123456_holes.csv")));
            }
        }

        [Fact]
        public void DiagramEditor_SavesBuilds_AndANewDrawingsPropertiesGoThroughFrmMain()
        {
            string root = LibraryTests.NewFolder();
            string folder = Path.Combine(root, "001000");
            Directory.CreateDirectory(folder);
            string diagram = Path.Combine(folder, "001000_diagram.json");
            // Two sheets: S1 with parts J1 and K1 joined by wire W1 in colour RD, and S2 with part
            // M1 alone. The output name 001000_Pump_box is the number and the title with its space
            // as an underscore.
            File.WriteAllText(diagram, "{\"format\": \"sb-diagram 1\", \"doc\": {\"number\": \"001000\", \"title\": \"Pump box\", \"rev\": \"A\", \"page\": {\"size\": \"A4\"}, \"output\": \"001000_Pump_box\"},"
                + " \"sheets\": [{\"id\": \"S1\", \"parts\": [{\"id\": \"J1\", \"x\": 20, \"y\": 20}, {\"id\": \"K1\", \"x\": 260, \"y\": 120}], \"wires\": [{\"id\": \"W1\", \"from\": \"J1.1\", \"to\": \"K1.A1\", \"colour\": \"RD\"}]},"
                + " {\"id\": \"S2\", \"parts\": [{\"id\": \"M1\", \"x\": 20, \"y\": 20}], \"wires\": []}]}");
            string drawing = Path.Combine(folder, "001000_Pump_box.html");
            File.WriteAllText(drawing, "<html><body>DOC 001000</body></html>");
            using (frmMain form = Start(root))
            {
                WebView2 view = OpenEditorFromBar(form, drawing, "Edit diagram 001000");
                Until(() => (Script(view, "document.getElementById('json').value") ?? "").Contains("Pump box"));
                // The edit, the input event and the save all run in one script, so the host sees
                // the page marked changed before the click.
                Script(view, "var j = document.getElementById('json'); j.value = j.value.replace('Pump box', 'Pump housing'); j.dispatchEvent(new Event('input')); document.getElementById('save').click(); ''");
                Until(() => File.ReadAllText(diagram).Contains("Pump housing"));
                // The save keeps the previous diagram as 001000_diagram.json.bak.
                Assert.Contains("Pump box", File.ReadAllText(diagram + ".bak"));

                Script(view, "document.getElementById('rev').value = 'B'; document.getElementById('build').click(); ''");
                Until(() => Script(view, "document.getElementById('status').textContent").StartsWith("DOC 001000 Rev B"));
                // More than 10000 bytes rules out an empty or stub PDF.
                Assert.True(new FileInfo(Path.Combine(folder, "001000_Pump_box.pdf")).Length > 10000);
                Assert.Contains("<svg", File.ReadAllText(drawing));
                // The wire list row gives the sheet, wire id, both ends and colour: S1, W1, J1.1,
                // K1.A1 and RD.
                Assert.Contains("S1,W1,J1.1,K1.A1,RD,", File.ReadAllText(Path.Combine(folder, "001000_wirelist.csv")));

                Script(view, "document.getElementById('sheet').value = 'S2'; document.getElementById('title').value = 'Pump motor'; document.getElementById('newDoc').click(); ''");
                // The new drawing takes the next number after 001000, which is 001001, in a folder
                // of its own under the component root.
                Until(() => Script(view, "document.getElementById('status').textContent").StartsWith("New drawing DOC 001001"));
                Assert.Equal(new[] { "001001", "Pump motor" }, frmMain.DeSerializeArray(Path.Combine(root, "001001", "Properties")).Take(2));
                // As with the first drawing, the title's space becomes an underscore in the file
                // name: "Pump motor" gives 001001_Pump_motor.pdf.
                Assert.True(File.Exists(Path.Combine(root, "001001", "001001_Pump_motor.pdf")));
            }
        }
        [Fact]
        public void Menu_CopiesTheImageAddsItToTheGalleryAndOpensTheFileLocation()
        {
            string folder = LibraryTests.NewFolder();
            // An Explorer that writes down what it was given.
            string explorer = Path.Combine(FakeTools("explorer.exe"), "explorer.exe");
            using (frmMain form = Start(folder))
            {
                // The copy is taken from the screen, xvfb-run's 640 x 480 here.
                form.Bounds = new Rectangle(0, 0, 620, 460);
                string photo = TurnedJpeg(folder);
                ToolStripItem[] menu = OpenTab(form, photo).ContextMenuStrip.Items.Cast<ToolStripItem>().ToArray();
                Clipboard.Clear();
                // This is the image tab's own menu, collected once and clicked item by item.
                menu.Single(item => item.Text == "Copy Image").PerformClick();
                Assert.True(Clipboard.ContainsImage());

                menu.Single(item => item.Text == "Add to Gallery View").PerformClick();
                // The private listGallery list must hold exactly one entry, carrying the photo's
                // path.
                GalleryImage added = Field<System.Collections.Generic.List<GalleryImage>>(form.carousel, "listGallery").Single();
                Assert.Equal(photo, added.FilePath);

                // Mono looks for explorer.exe in the current folder first.
                string current = Environment.CurrentDirectory;
                // The current folder is restored right after the click, before the wait, so the
                // rest of the test runs in the folder it started in.
                Environment.CurrentDirectory = Path.GetDirectoryName(explorer);
                menu.Single(item => item.Text == "Open file location").PerformClick();
                Environment.CurrentDirectory = current;
                Until(() => File.Exists(explorer + ".txt"));
                // Trim removes the line break the fake tool writes after its argument.
                Assert.Equal("/select," + photo, File.ReadAllText(explorer + ".txt").Trim());
            }
        }
    }
}
