// Stand-in for Microsoft.Web.WebView2.Core.CoreWebView2 and the types around it: one chromium page
// target, driven through the DevTools protocol (see CoreWebView2Environment). Its events are raised
// on the thread that created the view (the UI thread).
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core
{
    /// <summary>
    /// Stands in for the WebView2 core object by driving one browser page target through the
    /// DevTools protocol. OpenAsync creates and attaches the target, turns on the page, runtime and
    /// fetch domains, and installs MessageScript, which gives each page window.chrome.webview. The
    /// environment finds the view by its session id in its views and passes that session's events
    /// to OnEvent. OnEvent turns frame, load, title, binding and screencast events into the public
    /// events, posted to the thread that created the view. Paused requests go to Paused, which asks
    /// NavigationStarting before a document loads and serves mapped hosts from their folders.
    /// </summary>
    public class CoreWebView2
    {
        // Gives the page window.chrome.webview: postMessage goes out through the __webviewPost
        // binding; the host's messages come in through __post as 'message' events. Title changes
        // go out (from the top document) through __webviewTitle.
        const string MessageScript = "(function () { if (window.chrome && window.chrome.webview) return; var target = new EventTarget(); window.chrome = window.chrome || {}; window.chrome.webview = { postMessage: function (message) { window.__webviewPost(JSON.stringify(message)); }, addEventListener: target.addEventListener.bind(target), removeEventListener: target.removeEventListener.bind(target), __post: function (text) { target.dispatchEvent(new MessageEvent('message', { data: text })); } }; var title = ''; if (window === window.top) new MutationObserver(function () { if (document.title != title) window.__webviewTitle(title = document.title); }).observe(document, { subtree: true, childList: true, characterData: true }); })();";
        const string FaviconScript = "(function () { var link = document.querySelector('link[rel~=\"icon\"]'); return link ? link.href : location.protocol.indexOf('http') == 0 ? location.origin + '/favicon.ico' : ''; })()";

        static readonly JsonSerializerOptions ResultJson = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        readonly CoreWebView2Environment environment;
        readonly SynchronizationContext ui;
        internal string targetId;
        string session;
        bool closed;
        bool failed;
        string source = "about:blank";
        string title = "";
        readonly ConcurrentDictionary<string, string> hostFolders = new ConcurrentDictionary<string, string>();
        internal Action<Bitmap> FrameShown;

        CoreWebView2(CoreWebView2Environment environment)
        {
            this.environment = environment;
            ui = SynchronizationContext.Current;
        }

        internal static async Task<CoreWebView2> OpenAsync(CoreWebView2Environment environment)
        {
            var view = new CoreWebView2(environment);
            view.targetId = (string)(await environment.Call("Target.createTarget", new JsonObject { ["url"] = "about:blank", ["newWindow"] = true, ["width"] = 800, ["height"] = 600 }).ConfigureAwait(false))["targetId"];
            view.session = (string)(await environment.Call("Target.attachToTarget", new JsonObject { ["targetId"] = view.targetId, ["flatten"] = true }).ConfigureAwait(false))["sessionId"];
            environment.views[view.session] = view;
            await view.Call("Page.enable").ConfigureAwait(false);
            await view.Call("Runtime.enable").ConfigureAwait(false);
            await view.Call("Emulation.setFocusEmulationEnabled", new JsonObject { ["enabled"] = true }).ConfigureAwait(false);
            await view.Call("Runtime.addBinding", new JsonObject { ["name"] = "__webviewPost" }).ConfigureAwait(false);
            await view.Call("Runtime.addBinding", new JsonObject { ["name"] = "__webviewTitle" }).ConfigureAwait(false);
            await view.Call("Page.addScriptToEvaluateOnNewDocument", new JsonObject { ["source"] = MessageScript, ["runImmediately"] = true }).ConfigureAwait(false);
            await view.Call("Fetch.enable", view.Patterns()).ConfigureAwait(false);
            return view;
        }

        public CoreWebView2Environment Environment => environment;

        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();

        /// <summary>The address shown; throws once the view is closed.</summary>
        public string Source
        {
            get
            {
                if (closed)
                    throw new InvalidOperationException("The CoreWebView2 is closed.");
                return source;
            }
        }

        public string DocumentTitle { get; private set; } = "";

        public string FaviconUri { get; private set; } = "";

        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2NavigationStartingEventArgs> FrameNavigationStarting;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        public event EventHandler<CoreWebView2SourceChangedEventArgs> SourceChanged;
        public event EventHandler<object> DocumentTitleChanged;
        public event EventHandler<object> FaviconChanged;
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;

        public void Navigate(string uri)
        {
            Uri address;
            if (!Uri.TryCreate(uri, UriKind.Absolute, out address))
                throw new ArgumentException("The address is not a valid URI.", nameof(uri));
            Send("Page.navigate", new JsonObject { ["url"] = address.AbsoluteUri });
        }

        public async Task<string> ExecuteScriptAsync(string javaScript)
        {
            JsonNode answer = await Call("Runtime.evaluate", new JsonObject { ["expression"] = javaScript, ["returnByValue"] = true }).ConfigureAwait(false);
            if (answer["exceptionDetails"] != null)
                return "null";
            return answer["result"]["value"]?.ToJsonString(ResultJson) ?? "null";
        }

        public async Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript)
        {
            return (string)(await Call("Page.addScriptToEvaluateOnNewDocument", new JsonObject { ["source"] = javaScript }).ConfigureAwait(false))["identifier"];
        }

        public void PostWebMessageAsString(string webMessageAsString)
        {
            Send("Runtime.evaluate", new JsonObject { ["expression"] = "window.chrome.webview.__post(" + JsonSerializer.Serialize(webMessageAsString) + ")" });
        }

        /// <summary>Serves folder under https://hostName/ (requests are fulfilled from it in Fetch).</summary>
        public void SetVirtualHostNameToFolderMapping(string hostName, string folderPath, CoreWebView2HostResourceAccessKind accessKind)
        {
            // accessKind is ignored in this stub, and its enum has only Allow; WebView2 also
            // offers Deny and DenyCors to limit which pages may reach the mapped files.
            hostFolders[hostName.ToLowerInvariant()] = folderPath;
            Send("Fetch.enable", Patterns());
        }

        public async Task CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat imageFormat, Stream imageStream)
        {
            // Always asks for PNG because imageFormat is ignored here, while WebView2 also writes
            // JPEG when asked for it.
            JsonNode shot = await Call("Page.captureScreenshot", new JsonObject { ["format"] = "png" }).ConfigureAwait(false);
            byte[] image = Convert.FromBase64String((string)shot["data"]);
            await imageStream.WriteAsync(image, 0, image.Length).ConfigureAwait(false);
        }

        public async Task<bool> PrintToPdfAsync(string ResultFilePath, CoreWebView2PrintSettings printSettings = null)
        {
            CoreWebView2PrintSettings settings = printSettings ?? new CoreWebView2PrintSettings();
            try
            {
                JsonNode pdf = await Call("Page.printToPDF", new JsonObject
                {
                    ["printBackground"] = settings.ShouldPrintBackgrounds,
                    ["displayHeaderFooter"] = settings.ShouldPrintHeaderAndFooter,
                    ["paperWidth"] = settings.PageWidth,
                    ["paperHeight"] = settings.PageHeight,
                    ["marginTop"] = settings.MarginTop,
                    ["marginBottom"] = settings.MarginBottom,
                    ["marginLeft"] = settings.MarginLeft,
                    ["marginRight"] = settings.MarginRight
                }).ConfigureAwait(false);
                File.WriteAllBytes(ResultFilePath, Convert.FromBase64String((string)pdf["data"]));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal void Close()
        {
            if (closed)
                return;
            closed = true;
            CoreWebView2 gone;
            environment.views.TryRemove(session, out gone);
            environment.Call("Target.closeTarget", new JsonObject { ["targetId"] = targetId }).ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
        }

        internal Task<JsonNode> Call(string method, JsonObject args = null)
        {
            if (closed)
                throw new InvalidOperationException("The CoreWebView2 is closed.");
            return environment.Call(method, args, session);
        }

        /// <summary>A command whose answer nobody waits for.</summary>
        internal void Send(string method, JsonObject args = null)
        {
            Call(method, args).ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
        }

        // Every document request is paused (for NavigationStarting), and so is every request to a
        // mapped host (to serve it from its folder).
        JsonObject Patterns()
        {
            var patterns = new JsonArray { new JsonObject { ["urlPattern"] = "*", ["resourceType"] = "Document" } };
            foreach (string host in hostFolders.Keys)
                patterns.Add(new JsonObject { ["urlPattern"] = "https://" + host + "/*" });
            return new JsonObject { ["patterns"] = patterns };
        }

        void Raise(Action raise)
        {
            if (ui == null)
                raise();
            else
                ui.Post(delegate { raise(); }, null);
        }

        /// <summary>An event of this page's session, on the reading thread.</summary>
        internal void OnEvent(string method, JsonNode args)
        {
            switch (method)
            {
                case "Page.frameNavigated":
                    JsonNode frame = args["frame"];
                    if (frame["parentId"] != null)
                        return;
                    failed = frame["unreachableUrl"] != null;
                    ChangeSource((string)(frame["unreachableUrl"] ?? frame["url"]) + (string)frame["urlFragment"]);
                    break;
                case "Page.navigatedWithinDocument":
                    if ((string)args["frameId"] == targetId)
                        ChangeSource((string)args["url"]);
                    break;
                case "Page.loadEventFired":
                    var completed = new CoreWebView2NavigationCompletedEventArgs(!failed);
                    Raise(() => NavigationCompleted?.Invoke(this, completed));
                    LookForFavicon();
                    break;
                case "Target.targetInfoChanged":
                    ChangeTitle((string)args["targetInfo"]["title"]);
                    break;
                case "Runtime.bindingCalled":
                    if ((string)args["name"] == "__webviewTitle")
                        ChangeTitle((string)args["payload"]);
                    else if ((string)args["name"] == "__webviewPost")
                    {
                        var message = new CoreWebView2WebMessageReceivedEventArgs((string)args["payload"]);
                        Raise(() => WebMessageReceived?.Invoke(this, message));
                    }
                    break;
                case "Fetch.requestPaused":
                    Paused(args);
                    break;
                case "Page.screencastFrame":
                    Send("Page.screencastFrameAck", new JsonObject { ["sessionId"] = (int)args["sessionId"] });
                    var picture = new Bitmap(new MemoryStream(Convert.FromBase64String((string)args["data"])));
                    Raise(() => FrameShown?.Invoke(picture));
                    break;
            }
        }

        void ChangeSource(string url)
        {
            if (url == source)
                return;
            source = url;
            var changed = new CoreWebView2SourceChangedEventArgs();
            Raise(() => SourceChanged?.Invoke(this, changed));
        }

        // The browser names a page without a title by its address; the page tells its own title.
        void ChangeTitle(string text)
        {
            if (text == title)
                return;
            title = text;
            Raise(() =>
            {
                DocumentTitle = text;
                DocumentTitleChanged?.Invoke(this, null);
            });
        }

        async void LookForFavicon()
        {
            try
            {
                string icon = JsonSerializer.Deserialize<string>(await ExecuteScriptAsync(FaviconScript).ConfigureAwait(false)) ?? "";
                Raise(() =>
                {
                    if (icon == FaviconUri)
                        return;
                    FaviconUri = icon;
                    FaviconChanged?.Invoke(this, null);
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A paused request: a document asks NavigationStarting (or FrameNavigationStarting for a
        /// frame) first and is dropped when cancelled; a mapped host's file is served from its folder.
        /// </summary>
        async void Paused(JsonNode args)
        {
            string id = (string)args["requestId"];
            var address = new Uri((string)args["request"]["url"]);
            try
            {
                if ((string)args["resourceType"] == "Document")
                {
                    bool main = (string)args["frameId"] == targetId;
                    var starting = new CoreWebView2NavigationStartingEventArgs(address.AbsoluteUri);
                    var asked = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                    Raise(() =>
                    {
                        try
                        {
                            (main ? NavigationStarting : FrameNavigationStarting)?.Invoke(this, starting);
                        }
                        finally
                        {
                            asked.SetResult(starting.Cancel);
                        }
                    });
                    if (await asked.Task.ConfigureAwait(false))
                    {
                        Send("Fetch.failRequest", new JsonObject { ["requestId"] = id, ["errorReason"] = "Aborted" });
                        if (main)
                            Raise(() => NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(false)));
                        return;
                    }
                }
                string folder;
                if (address.Scheme != "https" || !hostFolders.TryGetValue(address.Host, out folder))
                {
                    Send("Fetch.continueRequest", new JsonObject { ["requestId"] = id });
                    return;
                }
                string path = Path.Combine(folder, Uri.UnescapeDataString(address.AbsolutePath.TrimStart('/')));
                bool found = File.Exists(path);
                Send("Fetch.fulfillRequest", new JsonObject
                {
                    ["requestId"] = id,
                    ["responseCode"] = found ? 200 : 404,
                    ["responseHeaders"] = new JsonArray { new JsonObject { ["name"] = "Content-Type", ["value"] = found ? ContentType(path) : "text/plain" } },
                    ["body"] = found ? Convert.ToBase64String(File.ReadAllBytes(path)) : ""
                });
            }
            catch (Exception)
            {
                if (!closed)
                    Send("Fetch.failRequest", new JsonObject { ["requestId"] = id, ["errorReason"] = "Failed" });
            }
        }

        static string ContentType(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".htm":
                case ".html": return "text/html; charset=utf-8";
                case ".js":
                case ".mjs": return "text/javascript; charset=utf-8";
                case ".css": return "text/css; charset=utf-8";
                case ".json": return "application/json";
                case ".svg": return "image/svg+xml";
                case ".png": return "image/png";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".gif": return "image/gif";
                case ".mp4": return "video/mp4";
                case ".wasm": return "application/wasm";
                case ".txt":
                case ".csv": return "text/plain; charset=utf-8";
                default: return "application/octet-stream";
            }
        }
    }

    public class CoreWebView2Settings
    {
        /// <summary>
        /// These settings are kept but never applied to the page in this stub, while in WebView2
        /// they switch the zoom controls and pinch zoom on or off.
        /// </summary>
        public bool IsZoomControlEnabled { get; set; } = true;

        public bool IsPinchZoomEnabled { get; set; } = true;
    }

    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        internal CoreWebView2NavigationStartingEventArgs(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; }

        public bool Cancel { get; set; }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2NavigationCompletedEventArgs(bool isSuccess)
        {
            IsSuccess = isSuccess;
        }

        public bool IsSuccess { get; }
    }

    /// <summary>
    /// Carries nothing in this stub; WebView2's version also tells, through IsNewDocument, whether
    /// the change came with a new document.
    /// </summary>
    public class CoreWebView2SourceChangedEventArgs : EventArgs
    {
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        private readonly string webMessageAsJson;

        internal CoreWebView2WebMessageReceivedEventArgs(string webMessageAsJson)
        {
            this.webMessageAsJson = webMessageAsJson;
        }

        /// <summary>The message when the page posted a string; ArgumentException otherwise.</summary>
        public string TryGetWebMessageAsString()
        {
            if (!webMessageAsJson.StartsWith("\""))
                throw new ArgumentException("The message is not a string.");
            return JsonSerializer.Deserialize<string>(webMessageAsJson);
        }
    }

    /// <summary>Page size and margins in inches.</summary>
    public class CoreWebView2PrintSettings
    {
        /// <summary>
        /// Orientation is never sent to the browser in PrintToPdfAsync, and its enum has only
        /// Portrait, while WebView2 also prints in Landscape.
        /// </summary>
        public CoreWebView2PrintOrientation Orientation { get; set; }
        public double PageWidth { get; set; } = 8.5;
        public double PageHeight { get; set; } = 11;
        public double MarginTop { get; set; } = 0.4;
        public double MarginBottom { get; set; } = 0.4;
        public double MarginLeft { get; set; } = 0.4;
        public double MarginRight { get; set; } = 0.4;
        public bool ShouldPrintBackgrounds { get; set; }
        public bool ShouldPrintHeaderAndFooter { get; set; }
    }

    public enum CoreWebView2PrintOrientation
    {
        Portrait
    }

    public enum CoreWebView2CapturePreviewImageFormat
    {
        Png
    }

    public enum CoreWebView2HostResourceAccessKind
    {
        Allow
    }
}
