// The previews that need Office (COM interop) or Windows Media Player, moved out of
// RALMEBEX___TALRANIA_CNC_CONTROLPREVIEWS.cs. The build leaves this file out (README).
using System;
using SurferBuddy.Interfaces;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using AxWMPLib;

namespace SurferBuddy.PreviewControls
{
    #region Excel Preview

    /// <summary>
    /// Converts the workbook to an HTML file in the Internet cache folder through Excel, then
    /// browses to it.
    /// </summary>
    public class ExcelPreview : WebBrowser, IPreview
    {
        public void Preview(string path)
        {
            // A fresh GUID per preview gives every conversion its own output file name.
            Guid g = Guid.NewGuid();
            ConvertDocument(g, path);
            // This must be built exactly as the path in ConvertDocument is, or the browser opens a
            // file that was never written.
            this.Url = new Uri(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache) + g.ToString() + ".html");
        }

        private void ConvertDocument(Guid g, string fileName)
        {
            object missing = System.Reflection.Missing.Value;
            object readOnly = false;
            Microsoft.Office.Interop.Excel.Application app = null;
            CultureInfo originalCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // Excel runs under en-US culture for the whole call. The caller's culture is
                // restored in finally, even when Open or SaveAs throws.
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                app = new Microsoft.Office.Interop.Excel.ApplicationClass();
                // The third argument is ReadOnly, passed as false.
                Microsoft.Office.Interop.Excel.Workbook doc = app.Workbooks.Open(fileName, missing, readOnly,
                missing, missing, missing, missing, missing, missing, missing, missing, missing, missing,
                missing, missing);
                object fn = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache) + g.ToString() + ".html";
                object format = Microsoft.Office.Interop.Excel.XlFileFormat.xlHtml;
                doc.SaveAs(fn, format,
                    missing, missing, missing, missing, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlExclusive, missing, missing, missing, missing, missing);
            }
            finally
            {
                // app is still null if Excel could not be created. Otherwise it is quit on every
                // path, so no Excel process is left running.
                if (app != null)
                    app.Quit();

                Thread.CurrentThread.CurrentCulture = originalCulture;
            }
        }
    }
    #endregion

    #region Media Preview
    public class MediaPreview : AxWindowsMediaPlayer, IPreview
    {
        public void Preview(string path)
        {
            WMPLib.IWMPMedia soundMedia = this.newMedia(path);
            // Clearing first means only the new file is in the playlist, and it starts playing
            // straight away.
            this.currentPlaylist.clear();
            this.currentPlaylist.appendItem(soundMedia);
            this.Ctlcontrols.play();
        }
    }
    #endregion

    #region Power Point
    public class PowerPointPreview : WebBrowser, IPreview
    {

        public void Preview(string path)
        {
            Guid g = Guid.NewGuid();
            ConvertDocument(g, path);
            this.Url = new Uri(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache) + g.ToString() + ".html");
        }

        private void ConvertDocument(Guid g, string fileName)
        {
            object missing = System.Reflection.Missing.Value;
            Microsoft.Office.Interop.PowerPoint.Application app = null;
            CultureInfo originalCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                app = new Microsoft.Office.Interop.PowerPoint.ApplicationClass();
                // The arguments are ReadOnly, Untitled and WithWindow, all false, so no PowerPoint
                // window opens.
                Microsoft.Office.Interop.PowerPoint.Presentation doc = app.Presentations.Open(fileName, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse);
                string fn = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache) + g.ToString() + ".html";
                // The last argument turns off embedding of TrueType fonts in the HTML.
                doc.SaveAs(fn, Microsoft.Office.Interop.PowerPoint.PpSaveAsFileType.ppSaveAsHTML, Microsoft.Office.Core.MsoTriState.msoFalse);
            }
            finally
            {
                if (app != null)
                    app.Quit();

                Thread.CurrentThread.CurrentCulture = originalCulture;
            }
        }
    }
    #endregion

    #region Word Preview 
    public class WordPreview : WebBrowser, IPreview
    {

        #region IPreview Members

        public void Preview(string path)
        {
            Guid g = Guid.NewGuid();
            ConvertDocument(g, path);
            this.Url = new Uri(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache) + g.ToString() + ".html");
        }

        private void ConvertDocument(Guid g, string fileName)
        {
            object missing = System.Reflection.Missing.Value;
            // This holds the file name; it fills Documents.Open's first
            // argument.
            object fileToOpen = fileName;
            // Also passed to Quit as SaveChanges, so Word closes the document without saving it.
            object readOnly = false;
            Microsoft.Office.Interop.Word.Application app = null;

            try
            {
                app = new Microsoft.Office.Interop.Word.ApplicationClass();
                Microsoft.Office.Interop.Word.Document doc = app.Documents.Open
                (ref fileToOpen,
                ref missing, ref readOnly, ref missing, ref missing,
                ref missing, ref missing, ref missing, ref missing,
                ref missing, ref missing, ref missing, ref missing,
                ref missing, ref missing, ref missing);

                object fn = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache) + g.ToString() + ".html";
                object format = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatHTML;
                doc.SaveAs(ref fn, ref format,
                ref missing, ref missing, ref missing, ref missing,
                ref missing, ref missing, ref missing, ref missing,
                ref missing, ref missing, ref missing, ref missing,
                ref missing, ref missing);
            }
            finally
            {
                if (app != null)
                    app.Quit(ref readOnly, ref missing, ref missing);

            }

        }

        #endregion
    }
    #endregion
}
