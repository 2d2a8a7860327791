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

namespace SurferBuddy.Tests
{
    /// <summary>
    /// QuickView on frmMain: each test opens files of its own through frmMain.OpenFile, as the
    /// folder tree and the carousel do.
    /// </summary>
    [Collection("Alibre")]
    public class QuickViewTests
    {
        // Two pages, "Page one" and "Page two", 300 x 200 points each.
        private const string TwoPagePdf = "%PDF-1.4\n1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n2 0 obj\n<< /Type /Pages /Kids [3 0 R 5 0 R] /Count 2 >>\nendobj\n"
            + "3 0 obj\n<< /Type /Page /Parent 2 0 R /MediaBox [0 0 300 200] /Contents 4 0 R /Resources << /Font << /F1 7 0 R >> >> >>\nendobj\n"
            + "4 0 obj\n<< /Length 39 >>\nstream\nBT /F1 36 Tf 40 100 Td (Page one) Tj ET\nendstream\nendobj\n"
            + "5 0 obj\n<< /Type /Page /Parent 2 0 R /MediaBox [0 0 300 200] /Contents 6 0 R /Resources << /Font << /F1 7 0 R >> >> >>\nendobj\n"
            + "6 0 obj\n<< /Length 39 >>\nstream\nBT /F1 36 Tf 40 100 Td (Page two) Tj ET\nendstream\nendobj\n"
            + "7 0 obj\n<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>\nendobj\ntrailer\n<< /Size 8 /Root 1 0 R >>\n%%EOF\n";

        /// <summary>
        /// The web views raise their events, and QuickView continues after its awaits, on the
        /// synchronization context they start on. Mono's window context sends everything to the
        /// one thread that first made it, so a test thread has this one instead, run by Until.
        /// </summary>
        private sealed class TestContext : System.Threading.SynchronizationContext
        {
            public readonly System.Collections.Concurrent.ConcurrentQueue<Action> Posted = new System.Collections.Concurrent.ConcurrentQueue<Action>();

            public override void Post(System.Threading.SendOrPostCallback callback, object state)
            {
                Posted.Enqueue(() => callback(state));
            }
        }

        private static frmMain Start(string componentFolder)
        {
            WindowsFormsSynchronizationContext.AutoInstall = false;
            System.Threading.SynchronizationContext.SetSynchronizationContext(new TestContext());
            return SurferBuddyTests.Start(componentFolder);
        }

        private static TabControl Tabs(frmMain form)
        {
            return form.quickView.Controls.OfType<TabControl>().Single();
        }

        private static PreviewTabPage OpenTab(frmMain form, string path)
        {
            form.OpenFile(path);
            return (PreviewTabPage)Tabs(form).SelectedTab;
        }

        /// <summary>Pumps the window's messages until the condition holds (30 s at most).</summary>
        private static void Until(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!condition() && DateTime.Now < end)
            {
                Action posted;
                while (((TestContext)System.Threading.SynchronizationContext.Current).Posted.TryDequeue(out posted))
                {
                    posted();
                }
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        /// <summary>A 30 x 10 JPEG whose EXIF orientation (6) says it is turned a quarter.</summary>
        private static string TurnedJpeg(string folder)
        {
            MemoryStream jpeg = new MemoryStream();
            new Bitmap(30, 10).Save(jpeg, System.Drawing.Imaging.ImageFormat.Jpeg);
            byte[] plain = jpeg.ToArray();
            byte[] exif = { 0xFF, 0xE1, 0, 34, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0, (byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0, 1, 0, 0x12, 0x01, 3, 0, 1, 0, 0, 0, 6, 0, 0, 0, 0, 0, 0, 0 };
            string path = Path.Combine(folder, "photo.jpg");
            File.WriteAllBytes(path, plain.Take(2).Concat(exif).Concat(plain.Skip(2)).ToArray());
            return path;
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
                Assert.NotEqual(pdf, copy);
                // Two pages of 200 points at 96 dpi (267 pixels) one under the other.
                Assert.True(viewer.AutoScrollMinSize.Height > 2 * 267, viewer.AutoScrollMinSize.ToString());

                form.quickView.RemoveTabPage(tab);
                Assert.False(File.Exists(copy));
                Assert.True(File.Exists(pdf));
            }
        }

        [Fact]
        public void OfficeFilesAndCsv_OpenAnOfficeViewerTab()
        {
            string folder = LibraryTests.NewFolder();
            string csv = Path.Combine(folder, "list.csv");
            File.WriteAllText(csv, "a,b\n1,2\n");
            using (frmMain form = Start(folder))
            {
                PreviewTabPage tab = OpenTab(form, csv);
                Assert.Equal(VIEW_TYPE.excel, tab.Type);
                Assert.Equal(csv, tab.Controls.OfType<OfficeViewer>().Single().FilePath);
            }
        }

        [Fact]
        public void Html_BalloonLinkSelectsThePartWithoutNavigating_AndSb3dIsWritten()
        {
            string root = LibraryTests.NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "400200"));
            string page = Path.Combine(root, "AI_Explosion.html");
            File.WriteAllText(page, "<html><body><a id='b' href='http://127.0.0.1:47647/select?part=400200&k=400100' target='sbstatus'>400200</a>"
                + "<script>window.onload = function () { window.chrome.webview.postMessage('sb3d view 1 2 3'); document.getElementById('b').click(); };</script></body></html>");
            string written = Path.Combine(Path.GetTempPath(), "SurferBuddy.explosion3d.txt");
            File.Delete(written);
            using (frmMain form = Start(root))
            {
                WebView2 view = OpenTab(form, page).Controls.OfType<WebView2>().Single();
                Until(() => File.Exists(written));
                Until(() => form.treeViewParts.SelectedNode != null);
                Assert.Equal("400200", form.treeViewParts.SelectedNode.Text);
                Assert.EndsWith("/AI_Explosion.html", view.CoreWebView2.Source);
                Assert.Equal("sb3d view 1 2 3", File.ReadAllText(written));
            }
        }

        [Fact]
        public void Mp4_OpensInAWebViewTab()
        {
            string folder = LibraryTests.NewFolder();
            string video = Path.Combine(folder, "AI_Explosion.mp4");
            File.WriteAllBytes(video, new byte[16]);
            using (frmMain form = Start(folder))
            {
                PreviewTabPage tab = OpenTab(form, video);
                Assert.Equal(VIEW_TYPE.info, tab.Type);
                WebView2 view = tab.Controls.OfType<WebView2>().Single();
                Until(() => view.CoreWebView2 != null && view.CoreWebView2.Source.EndsWith("/AI_Explosion.mp4"));
            }
        }
    }
}
