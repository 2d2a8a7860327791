// Stand-in for the PdfiumViewer package (not served here): PdfDocument.Load and a PdfViewer control
// that shows a document's pages one under another. The pages are drawn by Debian's poppler-utils
// (pdftoppm) into a temporary folder, which goes when the document is disposed.
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace PdfiumViewer
{
    public class PdfDocument : IDisposable
    {
        PdfDocument(string filePath, string folder)
        {
            FilePath = filePath;
            PageFolder = folder;
        }

        public string FilePath { get; }

        internal string PageFolder { get; }

        /// <summary>The pages as PNG files in page order (pdftoppm numbers them with equal widths).</summary>
        internal string[] PagePictures => Directory.GetFiles(PageFolder, "page-*.png").OrderBy(name => name, StringComparer.Ordinal).ToArray();

        /// <summary>Draws every page at 96 dpi; a file that is no PDF throws.</summary>
        public static PdfDocument Load(string path)
        {
            string folder = Path.Combine(Path.GetTempPath(), "pdf-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var start = new ProcessStartInfo("pdftoppm", "-png -r 96 \"" + path + "\" \"" + Path.Combine(folder, "page") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            using (Process pdftoppm = Process.Start(start))
            {
                string error = pdftoppm.StandardError.ReadToEnd();
                pdftoppm.WaitForExit();
                if (pdftoppm.ExitCode != 0)
                {
                    Directory.Delete(folder, true);
                    throw new IOException("The PDF could not be read: " + error.Trim());
                }
            }
            return new PdfDocument(path, folder);
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(PageFolder, true);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>The document's pages one under another in a scrolling panel.</summary>
    public class PdfViewer : Panel
    {
        const int Gap = 8;
        PdfDocument document;
        Image[] pages = new Image[0];

        public PdfViewer()
        {
            AutoScroll = true;
            BackColor = Color.Gray;
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        public PdfDocument Document
        {
            get { return document; }
            set
            {
                ClearPages();
                document = value;
                // Read through a copy, so no page file stays open.
                pages = document == null ? new Image[0] : document.PagePictures.Select(page => Image.FromStream(new MemoryStream(File.ReadAllBytes(page)))).ToArray();
                AutoScrollMinSize = new Size(pages.Select(page => page.Width).DefaultIfEmpty(0).Max() + 2 * Gap, pages.Sum(page => page.Height + Gap) + Gap);
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int top = Gap + AutoScrollPosition.Y;
            foreach (Image page in pages)
            {
                e.Graphics.DrawImage(page, Gap + AutoScrollPosition.X, top, page.Width, page.Height);
                top += page.Height + Gap;
            }
        }

        void ClearPages()
        {
            foreach (Image page in pages)
                page.Dispose();
            pages = new Image[0];
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClearPages();
                document?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
