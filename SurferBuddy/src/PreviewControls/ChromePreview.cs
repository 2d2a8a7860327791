/*
 * Hosts a WebView2 browser inside a user control with a shortcut toolbar, an address box and
 * bookmark buttons, and reports page changes to its owner through events. The constructor lays out
 * the controls, points WebView2 at a writable data folder and starts async core initialization.
 * Only after that finishes are the source, title, favicon and navigation handlers attached and the
 * start URL loaded. Each handler copies the browser's state into fields (_url, title, favicon,
 * html) and then raises the matching event, so listeners read the new value from the sender. The
 * cached page HTML feeds the add-part flow: it scrapes image links and a heading, downloads the
 * images with curl on a worker task behind a modal progress dialog, then opens the part-creation
 * form.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using HtmlAgilityPack;
using HtmlDocument = HtmlAgilityPack.HtmlDocument;


namespace SurferBuddy.PreviewControls
{
    public partial class ChromePreview : UserControl
    {
        /// <summary>
        /// AddNewTab is a plain callback field set by the owner, not an event; GoToURL calls it
        /// when a page should open in a new tab instead of in this control.
        /// </summary>
        public delegate void IntDelegate(int id);
        public delegate void StringDelegate(string url);
        /// <summary>
        /// This EventHandler hides System.EventHandler inside the class, which is why the control
        /// handlers are written against the fully qualified System.EventHandler. Every event here
        /// passes only the control itself, so listeners read Url, title, favicon or HTML from the
        /// sender.
        /// </summary>
        public delegate void EventHandler(ChromePreview sender);
        public StringDelegate AddNewTab;
        public event EventHandler onUrlChanged;
        public event EventHandler onFaviconChanged;
        public event EventHandler onTitleChanged;
        public event EventHandler onPageLoaded;
        public event EventHandler onClickBookMark;
        public event EventHandler onClickOpenBookMark;

        private bool _bookmarked;
        /// <summary>
        /// Setting this only swaps the bookmark button icon (follow when true, unfollow when
        /// false). Clicking the button does not change it; the owner sets it after handling
        /// onClickBookMark.
        /// </summary>
        public bool Bookmarked
        {
            get { return _bookmarked; }
            set
            {
                _bookmarked = value;
                btnBookMark.Image = value ? Properties.Resources.follow : Properties.Resources.unfollow;
            }
        }

        private string _url;
        /// <summary>
        /// Assigning Url navigates at once through LoadUrl. The getter returns the last requested
        /// or reported address, because SourceChanged overwrites _url with the address WebView2
        /// actually settled on, for example after a redirect.
        /// </summary>
        public string Url
        {
            get { return _url; }
            set
            {
                _url = value;
                LoadUrl(_url);
            }
        }
        
        public string title { get; set; }
        private bool isActivated = false;
        private int id;
        private string html;
        /// <summary>
        /// Holds the outerHTML of the last successful navigation, or an empty string after a failed
        /// one. It stays null until the first navigation completes.
        /// </summary>
        public string HTML
        {
            get { return html; }
        }

        /// <summary>
        /// Both are written by the favicon handler. favicon is replaced only when a download
        /// decodes, so after a failed fetch it still holds the previous page's icon.
        /// </summary>
        public string favicon_url;
        public Image favicon;

        public IntDelegate GetFocused;


        private List<ToolStripItem> OrigialBookMarks;
        public Bitmap snapshot;
        /// <summary>
        /// Returns the bitmap stored by the last GetSnapshotAsync call, or null before any capture.
        /// </summary>
        public Bitmap SnapShot { get { return snapshot; } }

        private string selectedBookmark = "";

        /// <summary>
        /// Captures the visible page as PNG, stores it in snapshot and also returns it.
        /// CoreWebView2 must already be initialized, so this cannot run before InitializeWebView2
        /// has finished.
        /// </summary>
        public async Task<Bitmap> GetSnapshotAsync()
        {
            var memoryStream = new MemoryStream();
            await webView2.CoreWebView2.CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat.Png, memoryStream);
            // CapturePreviewAsync leaves the stream positioned at its end; without the rewind,
            // Bitmap would read from the end and find no image data.
            memoryStream.Seek(0, SeekOrigin.Begin);
            snapshot = new Bitmap(memoryStream);
            return snapshot;
        }

        /// <summary>
        /// With the default empty url nothing is loaded, because InitializeWebView2 only navigates
        /// to addresses starting with "http". The writable folder must be set before
        /// EnsureCoreWebView2Async runs, hence its place between InitializeComponent and
        /// InitializeWebView2.
        /// </summary>
        public ChromePreview(string url = "")
        {
            InitializeComponent();
            AppPaths.UseWritableWebView2Folder(webView2);
            InitializeWebView2(url);
            MouseWheel += Chrome_MouseWheel;
        }

        /// <summary>
        /// Being async void, this returns to the constructor at the first await. Until
        /// EnsureCoreWebView2Async completes, CoreWebView2 is null, so a LoadUrl call made earlier
        /// records _url but its Navigate throws and is swallowed.
        /// </summary>
        private async void InitializeWebView2(string url = "")
        {
            await webView2.EnsureCoreWebView2Async();
            webView2.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompletedAsync;
            webView2.CoreWebView2.DocumentTitleChanged += CoreWebView2_DocumentTitleChanged;
            webView2.CoreWebView2.FaviconChanged += CoreWebView2_FaviconChanged;
            webView2.CoreWebView2.SourceChanged += CoreWebView2_SourceChanged;
            if (url.StartsWith("http"))
            {
                LoadUrl(url);
            }
        }

        /// <summary>
        /// Fires for every address change, including back, forward and clicked links, so the
        /// address box and listeners stay in step. It writes _url rather than Url so that it does
        /// not start another navigation.
        /// </summary>
        private void CoreWebView2_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {
            _url = webView2.CoreWebView2.Source;
            textUrl.Text = _url;
            onUrlChanged?.Invoke(this);
        }

        private void CoreWebView2_FaviconChanged(object sender, object e)
        {
            favicon_url = webView2.CoreWebView2.FaviconUri;
            if (!favicon_url.StartsWith("http"))
            {
                Uri sourceUri = new Uri(webView2.CoreWebView2.Source);
                string domain = sourceUri.Host;
                favicon_url = "http://www.google.com/s2/favicons?domain=" + domain;
            }
            // Any failure, such as a network error, a bad address or a response that is not an
            // image, is swallowed, and onFaviconChanged is raised only for an icon that decoded.
            try
            {
                // Read whole and closed, so that each fetch gives its connection back: under Mono,
                // Image.FromStream does not read the response to its end.
                MemoryStream stream = new MemoryStream();
                // The request runs synchronously inside the event handler, so the handler returns
                // only after the icon has been fetched or has failed.
                using (WebResponse response = WebRequest.Create(favicon_url).GetResponse())
                {
                    response.GetResponseStream().CopyTo(stream);
                }
                favicon = Image.FromStream(stream);
                onFaviconChanged?.Invoke(this);
            }
            catch(Exception)
            {

            }
        }

        private void CoreWebView2_DocumentTitleChanged(object sender, object e)
        {
            title = webView2.CoreWebView2.DocumentTitle;
            onTitleChanged?.Invoke(this);
        }

        /// <summary>
        /// On failure html is cleared so the add-part flow cannot scrape an earlier page. Because
        /// the script result arrives asynchronously, HTML can still hold the previous page for a
        /// moment after a successful navigation.
        /// </summary>
        private async void CoreWebView2_NavigationCompletedAsync(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                html = await GetPageHtmlAsync();
            }
            else
            {
                html = "";
            }
        }

        private async Task<string> GetPageHtmlAsync()
        {
            // ExecuteScriptAsync returns the script's result JSON-encoded, so a string comes back
            // quoted and escaped; deserializing it as a string turns "\"<html>…\"" back into raw
            // markup.
            string script = "document.documentElement.outerHTML";
            string result = await webView2.CoreWebView2.ExecuteScriptAsync(script);
            return JsonSerializer.Deserialize<string>(result);
        }

        /// <summary>
        /// Returns the trimmed text of the first h1, falling back to the first h2 and then the
        /// first h3, or null if the page has none. btnAddPart_Click passes the result as the first
        /// argument of CreateWebPartForm.
        /// </summary>
        private static string GetH1TagContent(string html)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(html);
            var h1Node = doc.DocumentNode.SelectSingleNode("//h1");
            if (h1Node == null)
            {
                h1Node = doc.DocumentNode.SelectSingleNode("//h2");
            }

            if (h1Node == null)
            {
                h1Node = doc.DocumentNode.SelectSingleNode("//h3");
            }

            if (h1Node == null)
            {
                return null;
            }
            return h1Node.InnerText.Trim();
        }

        private static List<string> GetImageLinksFromHtml(string host, string html)
        {
            var imageUrls = new List<string>();
            HtmlDocument doc = new();
            doc.LoadHtml(html);
            // Extract image URLs from <img> tags
            var imgNodes = doc.DocumentNode.SelectNodes("//img");
            if (imgNodes != null)
            {
                foreach (var node in imgNodes)
                {
                    string src = node.GetAttributeValue("src", string.Empty);
                    if (!string.IsNullOrEmpty(src))
                    {
                        int queryCharIndex = src.IndexOf('?');
                        // The query must go before the extension test:
                        // Path.GetExtension("a.png?v=2") returns ".png?v=2", which would match
                        // none of the accepted extensions.
                        string imageUrl = queryCharIndex >= 0 ? src[..queryCharIndex] : src;
                        if (!src.StartsWith("http"))
                        {
                            imageUrl = host + imageUrl;
                        }
                        var extension = Path.GetExtension(imageUrl).ToLower();
                        imageUrl = imageUrl.Replace("///", "//");
                        if (extension == ".png" || extension == ".jpg" || extension == ".bmp" || extension == ".gif")
                        {
                            // This linear membership check keeps the first occurrence's position,
                            // so an address found in both img and a tags appears once.
                            if (imageUrls.IndexOf(imageUrl) < 0)
                            {
                                imageUrls.Add(imageUrl);
                            }
                        }

                    }
                }
            }
            // Links whose target carries an image extension are collected too, with the same
            // normalization and de-duplication as the img pass.
            var aNodes = doc.DocumentNode.SelectNodes("//a");
            if (aNodes != null)
            {
                foreach (var node in aNodes)
                {
                    string src = node.GetAttributeValue("href", string.Empty);
                    if (!string.IsNullOrEmpty(src))
                    {
                        int queryCharIndex = src.IndexOf('?');
                        string imageUrl = queryCharIndex >= 0 ? src[..queryCharIndex] : src;
                        if (!src.StartsWith("http"))
                        {
                            imageUrl = host + imageUrl;
                        }
                        var extension = Path.GetExtension(imageUrl).ToLower();
                        imageUrl = imageUrl.Replace("///", "//");
                        if (extension == ".png" || extension == ".jpg" || extension == ".bmp" || extension == ".gif")
                        {
                            if (imageUrls.IndexOf(imageUrl) < 0)
                            {
                                imageUrls.Add(imageUrl);
                            }
                        }
                    }
                }
            }
            return imageUrls;
        }

        /// <summary>
        /// The image list and the heading come from the cached HTML on the UI thread. The download
        /// task starts before the modal progress dialog; ShowDialog blocks until the task closes it
        /// through Invoke, and only then does the part form open. Url must be absolute, or new Uri
        /// throws before any dialog appears.
        /// </summary>
        private void btnAddPart_Click(object sender, EventArgs e)
        {
            Progressor frmProgressor = new();
            Uri pageUri = new Uri(this.Url);
            string baseUrl = pageUri.Scheme + "://" + pageUri.Authority;
            var imageUrls = GetImageLinksFromHtml(baseUrl, HTML);
            var curlPath = Application.StartupPath + "\\curl.exe";
            string h1Content = GetH1TagContent(HTML);
            Task.Run(async delegate
            {
                var count = 0;
                var total = imageUrls.Count;
                // The folder is deleted and recreated on every run, so it holds only files from
                // this run.
                var downloadFolder = Path.Combine(frmMain.main.appDataPath, "TempDownloads");
                if (Directory.Exists(downloadFolder))
                {
                    Directory.Delete(downloadFolder, true);
                }
                Directory.CreateDirectory(downloadFolder);
                foreach (var imageUrl in imageUrls)
                {
                    try
                    {
                        // Files are named after the last URL segment, so images with the same file
                        // name from different paths land on one file, and the last one downloaded
                        // wins.
                        var toPath = Path.Combine(downloadFolder, Path.GetFileName(imageUrl));
                        // curl gets its arguments as a list, so no shell quoting is involved.
                        // Waiting for each process to exit makes the downloads run one at a time;
                        // curl.exe is expected next to the application executable.
                        Process process = new()
                        {
                            StartInfo = new ProcessStartInfo
                            {
                                FileName = curlPath,    // curl.exe path
                                ArgumentList = { imageUrl, "-o", toPath },
                                UseShellExecute = false,
                                WindowStyle = ProcessWindowStyle.Hidden,
                                CreateNoWindow = true
                            }
                        };
                        process.Start();

                        process.WaitForExit();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                    // The count is shown before it is incremented: the first image reports [0/N],
                    // and the last value set is N-1 before the dialog closes.
                    frmProgressor.Description = $"Downloading [{count}/{total}]: {imageUrl} ";
                    frmProgressor.Value = count;
                    count += 1;
                }
                // Close is marshalled to the UI thread through this control's Invoke, and closing
                // the dialog ends the ShowDialog call below.
                this.Invoke(delegate
                {
                    frmProgressor.Close();
                });
            });
            frmProgressor.Initialize("Downloading images from site", imageUrls.Count);
            frmProgressor.Value = 0;
            frmProgressor.ShowDialog();
            CreateWebPartForm form = new(h1Content, this.Url);
            form.ShowDialog();
        }

        /// <summary>
        /// Downloads the icon on a new thread and stores it in favicon without raising
        /// onFaviconChanged, so callers must read favicon later themselves. Errors leave favicon
        /// unchanged.
        /// </summary>
        public void LoadFavicon(string url)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    Stream stream = WebRequest.Create(url).GetResponse().GetResponseStream();
                    favicon = Image.FromStream(stream);
                }
                catch (Exception)
                {
                    return;
                }
            });
            thread.Start();
        }

        /// <summary>
        /// _url is recorded even when navigation fails. Navigate throws for a malformed or relative
        /// address, or while CoreWebView2 is still null, and those failures are swallowed here.
        /// </summary>
        public void LoadUrl(string url)
        {
            _url = url;
            try
            {
                webView2.CoreWebView2.Navigate(_url);
            }
            catch(Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Control plus wheel changes the zoom by one fixed step per wheel event, however large the
        /// delta; without Control the wheel is ignored here.
        /// </summary>
        private void Chrome_MouseWheel(object sender, MouseEventArgs e)
        {
            if (ModifierKeys.HasFlag(Keys.Control))
            {
                if (e.Delta > 0)
                {
                    ZoomIn();
                }
                else if (e.Delta < 0)
                {
                    ZoomOut();
                }
            }
        }

        /// <summary>
        /// Each step adds 0.5, so from the initial 1.0 the factor goes 1.5, 2.0 and so on, with no
        /// upper limit here.
        /// </summary>
        public void ZoomIn()
        {
            webView2.ZoomFactor += 0.5;
        }

        /// <summary>
        /// Starting from 1.0 in steps of 0.5, the factor reaches 0.5 after one step and then stays
        /// there.
        /// </summary>
        public void ZoomOut()
        {
            // 0.5 is the last step out; one more would leave no zoom at all.
            if (webView2.ZoomFactor > 0.5)
                webView2.ZoomFactor -= 0.5;
        }


        /// <summary>
        /// Reads the clipboard text, not the page selection: it gives whatever was last copied, or
        /// an empty string when the clipboard holds no text.
        /// </summary>
        public string SelectedText
        {
            get { return Clipboard.GetText(); }
        }


        private void toolStripButtonNext_Click(object sender, EventArgs e)
        {
            webView2.GoForward();
        }

        private void toolStripButtonPrev_Click(object sender, EventArgs e)
        {
            webView2.GoBack();
        }

        /// <summary>
        /// With isNew set, the owner opens the page through AddNewTab; if no owner has set it, the
        /// request does nothing. The shortcut handlers pass whether Control is held, so
        /// Control-click opens a new tab and a plain click navigates this one.
        /// </summary>
        public void GoToURL(string url, bool isNew = false)
        {
            if (isNew)
            {
                AddNewTab?.Invoke(url);
            }
            else
            {
                LoadUrl(url);
            }
        }

        private void toolStripButtonGoogle_Click(object sender, EventArgs e)
        {
            GoToURL("https://www.google.com/", ModifierKeys.HasFlag(Keys.Control));
        }

        private void toolStripButtonDigitKey_Click(object sender, EventArgs e)
        {
            GoToURL("https://www.digikey.com/", ModifierKeys.HasFlag(Keys.Control));
        }

        private void toolStripButtonMcmaster_Click(object sender, EventArgs e)
        {
            GoToURL("https://www.mcmaster.com/#", ModifierKeys.HasFlag(Keys.Control));
        }

        private void toolStripButtonMouser_Click(object sender, EventArgs e)
        {
            GoToURL("https://www.Mouser.com/", ModifierKeys.HasFlag(Keys.Control));
        }

        private void toolStripMenuItemTraceParts01_Click(object sender, EventArgs e)
        {
            GoToURL("https://www.tracepartsonline.net/%28S%28warekdvz1z5yue45ghelpdn5%29%29/content.aspx?", ModifierKeys.HasFlag(Keys.Control));
        }

        private void toolStripMenuItemTraceParts02_Click(object sender, EventArgs e)
        {
            GoToURL("https://www.tracepartsonline.net/%28S%28warekdvz1z5yue45ghelpdn5%29%29/content.aspx?class=ASSMANN", ModifierKeys.HasFlag(Keys.Control));
        }

        private void toolStripMenuItemTraceParts03_Click(object sender, EventArgs e)
        {
            GoToURL("https://www.tracepartsonline.net/%28S%28warekdvz1z5yue45ghelpdn5%29%29/content.aspx?SKeywords=header&Smode=0&st=1&sa=0&Class=ASSMANN&clsid=&ttl=", ModifierKeys.HasFlag(Keys.Control));
        }

        private void toolStripMenuItemTraceParts04_Click(object sender, EventArgs e)
        {
            GoToURL("https://www.tracepartsonline.net/%28S%28warekdvz1z5yue45ghelpdn5%29%29/content.aspx?SKeywords=header&Smode=0&st=1&sa=0&Class=ASSMANN&clsid=&ttl=", ModifierKeys.HasFlag(Keys.Control));
        }

        private void toolStripMenuItemSolidWorks01_Click(object sender, EventArgs e)
        {
            GoToURL("https://www.3dcontentcentral.com/Search.aspx?arg=Capacitor", ModifierKeys.HasFlag(Keys.Control));
        }

        private void toolStripMenuItemSolidWorks02_Click(object sender, EventArgs e)
        {
            GoToURL("https://www.3dcontentcentral.com/Search.aspx?arg=soic", ModifierKeys.HasFlag(Keys.Control));
        }

        private void toolStripMenuItemSolidWorks03_Click(object sender, EventArgs e)
        {
            GoToURL("https://www.3dcontentcentral.com/Default.aspx", ModifierKeys.HasFlag(Keys.Control));
        }

        private void toolStripMenuItemSolidWorks04_Click(object sender, EventArgs e)
        {
            GoToURL("https://www.3dcontentcentral.com/Search.aspx?arg=led", ModifierKeys.HasFlag(Keys.Control));
        }

        private void toolStripMenuItemSolidWorks05_Click(object sender, EventArgs e)
        {
            GoToURL("https://www.3dcontentcentral.com/Search.aspx?arg=QFP", ModifierKeys.HasFlag(Keys.Control));
        }

        private void toolStripMenuItemSolidWorks06_Click(object sender, EventArgs e)
        {
            GoToURL("https://www.3dcontentcentral.com/Search.aspx?arg=resistor", ModifierKeys.HasFlag(Keys.Control));
        }

        private void toolStripMenuItemSolidWorks07_Click(object sender, EventArgs e)
        {
            GoToURL("https://www.3dcontentcentral.com/Search.aspx?arg=DSUB", ModifierKeys.HasFlag(Keys.Control));
        }

        private void toolStripMenuItemSolidWorks08_Click(object sender, EventArgs e)
        {
            GoToURL("https://www.3dcontentcentral.com/Search.aspx?arg=usb&contentsourcefilter=Supplier|UserSupplied%20%28SupplierAgent%29|User&keywordsnavigator=Electronic%20connectors", ModifierKeys.HasFlag(Keys.Control));
        }

        private void toolStripMenuItemSolidWorks09_Click(object sender, EventArgs e)
        {
            GoToURL("https://www.3dcontentcentral.com/Search.aspx?arg=DPak", ModifierKeys.HasFlag(Keys.Control));
        }

        private void toolStripMenuItemSolidWorks10_Click(object sender, EventArgs e)
        {
            GoToURL("https://www.3dcontentcentral.com/Search.aspx?arg=SOT", ModifierKeys.HasFlag(Keys.Control));
        }

        private void toolStripMenuItemSolidWorks11_Click(object sender, EventArgs e)
        {
            GoToURL("https://www.3dcontentcentral.com/Search.aspx?arg=header", ModifierKeys.HasFlag(Keys.Control));
        }

        private void toolStripDropDownButtonEbay_Click(object sender, EventArgs e)
        {
            GoToURL("https://www.ebay.com/", ModifierKeys.HasFlag(Keys.Control));
        }

        /// <summary>
        /// On Enter, text not starting with "http" becomes a search: "lm317 datasheet" is rewritten
        /// to the search address plus that text. Input such as "example.com" without a scheme is
        /// therefore searched, not opened. The box shows the rewritten text until SourceChanged
        /// replaces it.
        /// </summary>
        private void textBoxAddress_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                if (!textUrl.Text.StartsWith("http"))
                {
                    textUrl.Text = "https://www.google.com/search?q=" + textUrl.Text;
                }
                    GoToURL(textUrl.Text, ModifierKeys.HasFlag(Keys.Control));
            }
        }

        /// <summary>
        /// Both bookmark buttons only raise events; the owner stores bookmarks and reports the
        /// state back through Bookmarked.
        /// </summary>
        private void btnBookMark_Click(object sender, EventArgs e)
        {
            onClickBookMark?.Invoke(this);
        }

        private void btnOpenBookMark_Click(object sender, EventArgs e)
        {
            onClickOpenBookMark?.Invoke(this);
        }

        /// <summary>
        /// Selecting everything on mouse down lets one click replace the whole address.
        /// </summary>
        private void textUrl_MouseDown(object sender, MouseEventArgs e)
        {
            textUrl.SelectAll();
        }

        /// <summary>
        /// Follows the same pattern as the other shortcuts: a fixed address, opened in a new tab
        /// when Control is held.
        /// </summary>
        private void toolStripButtonCars_Click(object sender, EventArgs e)
        {
            GoToURL("https://atlanta.craigslist.org/search/atl/cta?purveyor=owner#search=1~gallery~0~0", ModifierKeys.HasFlag(Keys.Control));
        }
    }
}
