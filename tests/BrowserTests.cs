/*
 * Drives frmMain's browser panel on the test thread against pages served by a small HTTP server on
 * a free loopback port. Site serves fixed byte arrays from a dictionary on a background thread and
 * answers 404 for any other path. Start moves the form onto the runner's thread and selects the
 * browser tab, and Dispose hands the saved synchronization context back. Open and Until wait until
 * the page reflects a navigation. Private handlers and fields are reached by name through helper
 * calls, and dialogs are answered by registering a handler before the click that opens them. The
 * bookmark and part tests then check files on disk: bookmark.csv under application data, and part
 * folders under a fresh library root.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using SurferBuddy.Controls;
using SurferBuddy.Panels;
using SurferBuddy.PreviewControls;
using Xunit;
using static SurferBuddy.Tests.TestHelpers;

namespace SurferBuddy.Tests
{
    /// <summary>
    /// The browser panel on frmMain (ChromBrowser), on pages served here on loopback, through the
    /// WebView2 stand-in on headless chromium.
    /// </summary>
    [Collection("Alibre")]
    public class BrowserTests : IDisposable
    {
        /// <summary>The pages: "/" a relay with an h1, a large and a small image and an icon; "/plain.html" text only.</summary>
        private sealed class Site : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            /// <summary>
            /// Keyed by request path, such as "/big.png"; any path not here gets a 404.
            /// </summary>
            private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
            /// <summary>
            /// The port is picked once per Site, so each test's server gets its own address.
            /// </summary>
            public readonly string Url = "http://127.0.0.1:" + FreePort() + "/";

            public Site()
            {
                // The red background is what the snapshot test looks for. The title names the tab,
                // and the h1 text becomes the new part's description. Of the two images, only the
                // large one passes the dialog's filter.
                files["/"] = Text("<html><head><title>Relay page</title><link rel='icon' href='/icon.png'></head><body style='background:#f00'><h1>Relay 12V 10A</h1><img src='/big.png'><img src='/small.png'></body></html>");
                files["/plain.html"] = Text("<html><head><title>Plain page</title></head><body><h2>Plain</h2></body></html>");
                // The fixed seed gives the same noise on every run. Noisy pixels compress poorly,
                // so the 120 by 120 image makes a large file, while the single-colour ones stay
                // small.
                files["/big.png"] = Png(120, new Random(1));
                files["/small.png"] = Png(4, null);
                files["/icon.png"] = Png(16, null);
                listener.Prefixes.Add(Url);
                listener.Start();
                // A background thread does not keep the test process alive if the listener is
                // never closed.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            private static byte[] Text(string html)
            {
                return System.Text.Encoding.UTF8.GetBytes(html);
            }

            /// <summary>Noise makes a large PNG; no noise a small one.</summary>
            private static byte[] Png(int size, Random noise)
            {
                using (Bitmap bitmap = new Bitmap(size, size))
                using (MemoryStream stream = new MemoryStream())
                {
                    for (int x = 0; x < size; x++)
                        for (int y = 0; y < size; y++)
                            bitmap.SetPixel(x, y, noise == null ? Color.Blue : Color.FromArgb(noise.Next(256), noise.Next(256), noise.Next(256)));
                    bitmap.Save(stream, ImageFormat.Png);
                    return stream.ToArray();
                }
            }

            private void Serve()
            {
                while (listener.IsListening)
                {
                    try
                    {
                        // GetContext blocks until a request arrives. Closing the listener in
                        // Dispose makes it throw, and the catch then ends the thread.
                        HttpListenerContext context = listener.GetContext();
                        byte[] body;
                        if (files.TryGetValue(context.Request.Url.AbsolutePath, out body))
                        {
                            // Only the extension decides the type: .png is served as an image and
                            // every other known path as HTML.
                            context.Response.ContentType = context.Request.Url.AbsolutePath.EndsWith(".png") ? "image/png" : "text/html";
                            context.Response.OutputStream.Write(body, 0, body.Length);
                        }
                        else
                        {
                            context.Response.StatusCode = 404;
                        }
                        // Close sends the response, including a 404 with an empty body.
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            }

            public void Dispose()
            {
                listener.Close();
            }
        }

        /// <summary>
        /// Saved before Start changes this thread's synchronization context, and handed back in
        /// Dispose so the test runner gets its own context again.
        /// </summary>
        private readonly SynchronizationContext runnerContext = SynchronizationContext.Current;

        public void Dispose()
        {
            GiveContextBack(runnerContext);
        }

        /// <summary>frmMain as Main builds it, on the browser tab; the test's controls keep its context.</summary>
        private static frmMain Start(string componentFolder)
        {
            UseThisThread();
            frmMain form = SurferBuddyTests.Start(componentFolder);
            // The browser panel's parent is its tab page, so selecting that page shows the
            // browser.
            form.tabControlMain.SelectedTab = (TabPage)form.ChromBrowser.Parent;
            return form;
        }

        private static void ClickTab(KTabButton tab, int x)
        {
            // The x position picks where on the tab button the click lands. The tests use 10 to
            // select a tab and Width - 10 to hit its close button.
            Call(tab, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, x, 5, 0));
        }

        /// <summary>Opens the address in the selected tab and waits until the page's HTML is read.</summary>
        private static ChromePreview Open(frmMain form, string url, string text)
        {
            ChromePreview page = form.ChromBrowser.SelectedPage;
            // Waits for the tab's first page to load, so a later change comes from the new address
            // and not from the start page still loading.
            Until(() => page.HTML != null);
            form.ChromBrowser.Url = url;
            // The text check is needed because HTML from the previous page may still be set when
            // Url already shows the new address.
            Until(() => page.Url == url && page.HTML != null && page.HTML.Contains(text));
            return page;
        }

        [Fact]
        public void Panel_OpensWithATab_TypedAddressShowsThePageWithItsTitleAndIcon()
        {
            using (Site site = new Site())
            using (frmMain form = Start(LibraryTests.NewFolder()))
            {
                ChromeViewPanel browser = form.ChromBrowser;
                // Single also checks that the panel starts with exactly one tab.
                ChromePreview page = Assert.Single(browser.ktabPages).chrome;
                Until(() => page.HTML != null);
                TextBox address = Field<TextBox>(page, "textUrl");
                address.Text = site.Url;
                // The Enter key handler is what navigates to the typed address.
                Call(page, "textBoxAddress_KeyUp", address, new KeyEventArgs(Keys.Enter));

                KTabButton tab = browser.ktabPages[0].btn;
                // The icon comes from the page's /icon.png link, and the tab must show the same
                // image object as the page.
                Until(() => tab.Text == "Relay page" && page.favicon != null && tab.Icon == page.favicon);
                Assert.Equal(site.Url, browser.Url);
                Assert.Equal(site.Url, address.Text);
            }
        }

        [Fact]
        public void LauncherLink_OpensInTheBrowserTab()
        {
            using (Site site = new Site())
            using (frmMain form = Start(LibraryTests.NewFolder()))
            {
                ChromePreview page = form.ChromBrowser.SelectedPage;
                Until(() => page.HTML != null);
                // Moving to the first main tab first lets the next assertion prove that the link
                // switched to the browser tab.
                form.tabControlMain.SelectedIndex = 0;
                AppItem item = form.AddLauncher(new AppItemObject("site", "Site", "/bin/true", site.Url));
                Call(item, "buttonGOTOURL_MouseDown", item.buttonGOTOURL, new MouseEventArgs(MouseButtons.Right, 1, 1, 1, 0));
                Assert.Same(form.ChromBrowser.Parent, form.tabControlMain.SelectedTab);
                Until(() => page.Url == site.Url && page.title == "Relay page");
            }
        }

        [Fact]
        public void BackForwardZoomAndSnapshot()
        {
            using (Site site = new Site())
            using (frmMain form = Start(LibraryTests.NewFolder()))
            {
                ChromeViewPanel browser = form.ChromBrowser;
                ChromePreview page = Open(form, site.Url, "Relay");
                Bitmap snapshot = null;
                // Snapshots are retried until the page has rendered, that is, until a pixel 5 in
                // from the bottom-right corner shows the page's red background.
                Until(() =>
                {
                    System.Threading.Tasks.Task<Bitmap> capture = browser.GetSnapShotAsync();
                    Wait(capture);
                    snapshot = capture.Result;
                    return snapshot.GetPixel(snapshot.Width - 5, snapshot.Height - 5).ToArgb() == Color.Red.ToArgb();
                });
                // The panel keeps the last captured bitmap itself, not a copy.
                Assert.Same(snapshot, browser.SnapShot);

                Open(form, site.Url + "plain.html", "Plain");
                // Prev and Next move through the tab's history, and the tab text follows each
                // page's title.
                Field<ToolStripButton>(page, "toolStripButtonPrev").PerformClick();
                Until(() => page.Url == site.Url && browser.ktabPages[0].btn.Text == "Relay page");
                Field<ToolStripButton>(page, "toolStripButtonNext").PerformClick();
                Until(() => page.Url == site.Url + "plain.html" && browser.ktabPages[0].btn.Text == "Plain page");

                var view = Field<Microsoft.Web.WebView2.WinForms.WebView2>(page, "webView2");
                // From the starting factor of 1.0, each step moves 0.5: 1.0 to 1.5, then 1.5 to
                // 1.0 to 0.5.
                browser.ZoomIn();
                Assert.Equal(1.5, view.ZoomFactor);
                browser.ZoomOut();
                browser.ZoomOut();
                Assert.Equal(0.5, view.ZoomFactor);
                // Another step out would leave no zoom at all: 0.5 stays.
                browser.ZoomOut();
                Assert.Equal(0.5, view.ZoomFactor);
            }
        }

        [Fact]
        public void Tabs_AddSelectListAndClose()
        {
            using (Site site = new Site())
            using (frmMain form = Start(LibraryTests.NewFolder()))
            {
                ChromeViewPanel browser = form.ChromBrowser;
                // Adding a tab also selects it, so the new tab's index is 1.
                Field<KButton>(browser, "btnAdd").PerformClick();
                Assert.Equal(2, browser.ktabPages.Count);
                Assert.Equal(1, browser.SelectedTabIndex);
                Open(form, site.Url, "Relay");
                Until(() => browser.ktabPages[1].btn.Text == "Relay page");

                // Clicking near the left edge selects the tab and does not close it.
                ClickTab(browser.ktabPages[0].btn, 10);
                Assert.Equal(0, browser.SelectedTabIndex);
                Assert.True(browser.ktabPages[0].chrome.Visible);
                Assert.False(browser.ktabPages[1].chrome.Visible);
                Assert.True(browser.ktabPages[0].btn.Selected);

                Field<KButton>(browser, "btnOpenTab").PerformClick();
                ContextMenuStrip list = Field<ContextMenuStrip>(browser, "contextMenuStripOpenTabs");
                // One menu item per open tab, in tab order, each named by its page's title.
                Assert.Equal(2, list.Items.Count);
                Assert.Equal("Relay page", list.Items[1].Text);
                list.Items[1].PerformClick();
                list.Close();
                Assert.Equal(1, browser.SelectedTabIndex);
                Assert.Equal(site.Url, browser.Url);

                KTabButton second = browser.ktabPages[1].btn;
                // A click near the right edge closes the second tab. The one tab left is selected
                // and shows no close button.
                ClickTab(second, second.Width - 10);
                Assert.Single(browser.ktabPages);
                Assert.Equal(0, browser.SelectedTabIndex);
                Assert.True(browser.ktabPages[0].chrome.Visible);
                Assert.False(browser.ktabPages[0].btn.VisibleCloseButton);
            }
        }

        [Fact]
        public void Bookmarks_ListAddWithANameOpenAndDelete()
        {
            // This is the bookmark file under the real application data folder; the test
            // overwrites it.
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SurferBuddy", "bookmark.csv");
            using (Site site = new Site())
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // A header, then one bookmark with an empty icon field.
                File.WriteAllLines(file, new[] { "Title,URL,ICON", "Plain," + site.Url + "plain.html," });
                using (frmMain form = Start(LibraryTests.NewFolder()))
                {
                    ChromeViewPanel browser = form.ChromBrowser;
                    Panel pane = Field<Panel>(browser, "bookMarkContainer");
                    Assert.Equal(new[] { "Plain" }, pane.Controls.Cast<BookmarkItem>().Select(item => item.bookMark.text));

                    ChromePreview page = Open(form, site.Url, "Relay");
                    // The handler answers the name prompt, found by its "ToolTip" caption. The
                    // comma typed in the name is stored as a space, "Relay  12V", which keeps the
                    // CSV columns intact.
                    OnDialog<Form>(dialog =>
                    {
                        dialog.Controls.OfType<TextBox>().Single().Text = "Relay, 12V";
                        ((Button)dialog.AcceptButton).PerformClick();
                    }, dialog => dialog.Text == "ToolTip");
                    Field<KButton>(page, "btnBookMark").PerformClick();
                    string[] lines = File.ReadAllLines(file);
                    // The lines are the header, the Plain bookmark and the new Relay bookmark.
                    Assert.Equal(3, lines.Length);
                    Assert.StartsWith("Relay  12V," + site.Url + ",", lines[2]);
                    Assert.True(page.Bookmarked);

                    Field<KButton>(page, "btnOpenBookMark").PerformClick();
                    Assert.True(pane.Visible);
                    BookmarkItem plain = pane.Controls.Cast<BookmarkItem>().First();
                    // Clicking a bookmark's label opens its address in the shown page and updates
                    // the address box.
                    Call(plain.labelText, "OnClick", EventArgs.Empty);
                    Until(() => page.Url == site.Url + "plain.html" && Field<TextBox>(page, "textUrl").Text == page.Url);

                    // The last item is the Relay bookmark just added. Deleting it brings the file
                    // back to its first two lines.
                    pane.Controls.Cast<BookmarkItem>().Last().btnDelete.PerformClick();
                    Assert.Equal(new[] { "Title,URL,ICON", "Plain," + site.Url + "plain.html," }, File.ReadAllLines(file));
                    Assert.Single(pane.Controls);
                    // The page shown keeps its own bookmark.
                    Assert.True(page.Bookmarked);
                }
            }
        }

        /// <summary>Clicks Add part, and in CreateWebPartForm: the list, then filtered, then the range's next number, then what else is given, then Create.</summary>
        private static void AddPart(ChromePreview page, int range, out string[] shown, out string[] filtered, out string next, Action<CreateWebPartForm> more = null)
        {
            // The program runs curl.exe from its own folder, here the test host's: a link to curl there.
            string curl = Path.Combine(Application.StartupPath, "curl.exe");
            // The link is made only once per host folder; -sf replaces any link already there.
            if (!File.Exists(curl))
            {
                System.Diagnostics.Process.Start("ln", "-sf /usr/bin/curl \"" + curl + "\"").WaitForExit();
            }
            // Locals collect the dialog's values, because out parameters cannot be used inside a
            // lambda; they are copied out after the click returns.
            string[] all = null, kept = null, number = null;
            OnDialog<CreateWebPartForm>(dialog =>
            {
                ListView list = Field<ListView>(dialog, "listView1");
                // Unfiltered names are sorted so the check does not depend on list order. Filtered
                // names keep the list's own order.
                all = list.Items.Cast<ListViewItem>().Select(item => item.Text).OrderBy(name => name).ToArray();
                Field<CheckBox>(dialog, "chkFilter").Checked = true;
                kept = list.Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();
                // The category sets the number range. Category 3 with folder 300007 present gives
                // 300008, and category 0 on an empty root gives 000001.
                Field<ComboBox>(dialog, "cmbCategory").SelectedIndex = range;
                number = new[] { Field<TextBox>(dialog, "txtNextNumber").Text };
                more?.Invoke(dialog);
                Field<Button>(dialog, "btnCreate").PerformClick();
            });
            // The handler is registered first, because the dialog opens during this click.
            Field<KButton>(page, "btnAddPart").PerformClick();
            shown = all;
            filtered = kept;
            next = number[0];
        }

        [Fact]
        public void AddPartFromWebsite_DownloadsTheImagesAndCreatesThePart()
        {
            string root = LibraryTests.NewFolder();
            // An existing part folder in range 3, so the next number is 300008.
            Directory.CreateDirectory(Path.Combine(root, "300007"));
            using (Site site = new Site())
            using (frmMain form = Start(root))
            {
                ChromePreview page = Open(form, site.Url, "Relay");
                string[] shown, filtered;
                string next;
                AddPart(page, 3, out shown, out filtered, out next);

                Assert.Equal(new[] { "big.png", "small.png" }, shown);
                Assert.Equal(new[] { "big.png" }, filtered);
                Assert.Equal("300008", next);
                string part = Path.Combine(root, "300008");
                // Properties holds the part number, the page's h1 text and the page address.
                Assert.Equal(new[] { "300008", "Relay 12V 10A", site.Url }, frmMain.DeSerializeArray(Path.Combine(part, "Properties")));
                // Ordinal order puts capitals before lowercase. Only big.png, the filtered image,
                // is downloaded, beside the default label image and Properties.
                Assert.Equal(new[] { "DefaultLabelImage.jpg", "Properties", "big.png" }, Directory.GetFiles(part).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
                // The new part is selected in the parts tree.
                Assert.Equal("300008", form.treeViewParts.SelectedNode.Text);
            }
        }

        [Fact]
        public void AddPartFromWebsite_DeletingTheDefaultPicture_MakesTheNextOneTheDefault()
        {
            string root = LibraryTests.NewFolder();
            using (Site site = new Site())
            using (frmMain form = Start(root))
            {
                ChromePreview page = Open(form, site.Url, "Relay");
                string[] shown, filtered;
                string next;
                AddPart(page, 3, out shown, out filtered, out next, dialog =>
                {
                    // Unfiltered, the first listed is the default picture.
                    Field<CheckBox>(dialog, "chkFilter").Checked = false;
                    Field<ListView>(dialog, "listView1").Items[0].Selected = true;
                    Field<Button>(dialog, "btnDelete").PerformClick();
                });
                Assert.True(File.Exists(Path.Combine(root, next, "DefaultLabelImage.jpg")));
            }
        }

        [Fact]
        public void AddPartFromWebsite_OnAPageWithoutImages_CreatesThePartWithoutPictures()
        {
            string root = LibraryTests.NewFolder();
            using (Site site = new Site())
            using (frmMain form = Start(root))
            {
                ChromePreview page = Open(form, site.Url + "plain.html", "Plain");
                string[] shown, filtered;
                string next;
                AddPart(page, 0, out shown, out filtered, out next);

                // The plain page has no img elements, so the list is empty.
                Assert.Empty(shown);
                Assert.Equal("000001", next);
                Assert.Equal(new[] { "000001", "Plain", site.Url + "plain.html" }, frmMain.DeSerializeArray(Path.Combine(root, "000001", "Properties")));
                // Only Properties is written: with no pictures there is no default label image.
                Assert.Single(Directory.GetFiles(Path.Combine(root, "000001")));
            }
        }

        [Fact]
        public void UnreachableAddress_IsReportedAndThePanelStaysUsable()
        {
            using (Site site = new Site())
            using (frmMain form = Start(LibraryTests.NewFolder()))
            {
                ChromePreview page = Open(form, site.Url, "Relay");
                // A fresh free port that nothing listens on, so the navigation fails.
                string unreachable = "http://127.0.0.1:" + FreePort() + "/";
                form.ChromBrowser.Url = unreachable;
                // A failed load leaves HTML as an empty string, and the title no longer shows the
                // old page.
                Until(() => page.HTML == "" && page.title != "Relay page");
                Assert.Equal(unreachable, page.Url);

                // The same tab can still load a reachable page after the failure.
                Open(form, site.Url + "plain.html", "Plain");
                Until(() => form.ChromBrowser.ktabPages[0].btn.Text == "Plain page");
            }
        }
    }
}
