// Stand-in for the WebView2 runtime (Microsoft.Web.WebView2.Core.CoreWebView2Environment): instead
// of Edge it starts Debian's headless chromium on loopback, once per program, and talks to it through
// the DevTools protocol over one WebSocket. Every view is a page target of that browser, attached
// as a flat session.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2Environment
    {
        // Flags that keep chromium off the network and out of the user's own profile.
        const string Flags = "--headless --no-sandbox --disable-gpu --disable-quic --no-first-run " +
            "--disable-background-networking --disable-component-update --disable-sync " +
            "--remote-debugging-port=0";

        static readonly object starting = new object();
        static Task<CoreWebView2Environment> running;

        Process chromium;
        string profile;
        readonly ClientWebSocket socket = new ClientWebSocket();
        readonly SemaphoreSlim sending = new SemaphoreSlim(1);
        int lastId;
        readonly ConcurrentDictionary<int, TaskCompletionSource<JsonNode>> waiting = new ConcurrentDictionary<int, TaskCompletionSource<JsonNode>>();
        internal readonly ConcurrentDictionary<string, CoreWebView2> views = new ConcurrentDictionary<string, CoreWebView2>();

        CoreWebView2Environment() { }

        /// <summary>The program's browser: started by the first view, joined by the others (started again if it went away).</summary>
        internal static Task<CoreWebView2Environment> JoinAsync()
        {
            lock (starting)
            {
                if (running == null || running.IsFaulted || running.IsCompleted && running.Result.socket.State != WebSocketState.Open)
                    running = StartAsync();
                return running;
            }
        }

        static async Task<CoreWebView2Environment> StartAsync()
        {
            var environment = new CoreWebView2Environment();
            environment.profile = Path.Combine(Path.GetTempPath(), "webview2-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(environment.profile);
            var start = new ProcessStartInfo("/usr/bin/chromium", Flags + " --user-data-dir=\"" + environment.profile + "\" about:blank")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            Process chromium = environment.chromium = Process.Start(start);
            chromium.OutputDataReceived += delegate { };
            chromium.ErrorDataReceived += delegate { };
            chromium.BeginOutputReadLine();
            chromium.BeginErrorReadLine();
            AppDomain.CurrentDomain.ProcessExit += delegate { environment.Stop(); };

            // chromium writes its port and browser path to DevToolsActivePort once it listens.
            string portFile = Path.Combine(environment.profile, "DevToolsActivePort");
            string[] port = new string[0];
            for (int tries = 0; port.Length < 2; tries++)
            {
                if (chromium.HasExited || tries > 300)
                    throw new InvalidOperationException("chromium did not start.");
                await Task.Delay(100).ConfigureAwait(false);
                if (File.Exists(portFile))
                    port = File.ReadAllLines(portFile);
            }
            await environment.socket.ConnectAsync(new Uri("ws://127.0.0.1:" + port[0] + port[1]), CancellationToken.None).ConfigureAwait(false);
            Task reading = environment.ReadAsync();
            await environment.Call("Target.setDiscoverTargets", new JsonObject { ["discover"] = true }).ConfigureAwait(false);
            return environment;
        }

        void Stop()
        {
            try
            {
                if (!chromium.HasExited)
                {
                    chromium.Kill();
                    chromium.WaitForExit(5000);
                }
                Directory.Delete(profile, true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// ParentWindow is ignored here: the page runs in a headless chromium and nothing is drawn
        /// into that window. The WebView2 runtime, by contrast, hosts the controller's view inside
        /// the given parent window.
        /// </summary>
        public async Task<CoreWebView2Controller> CreateCoreWebView2ControllerAsync(IntPtr ParentWindow)
        {
            return new CoreWebView2Controller(await CoreWebView2.OpenAsync(this));
        }

        public CoreWebView2PrintSettings CreatePrintSettings()
        {
            return new CoreWebView2PrintSettings();
        }

        /// <summary>Sends one DevTools command (to a page when session is given) and returns its result.</summary>
        internal async Task<JsonNode> Call(string method, JsonObject args = null, string session = null)
        {
            int id = Interlocked.Increment(ref lastId);
            var message = new JsonObject { ["id"] = id, ["method"] = method, ["params"] = args ?? new JsonObject() };
            if (session != null)
                message["sessionId"] = session;
            var answer = new TaskCompletionSource<JsonNode>(TaskCreationOptions.RunContinuationsAsynchronously);
            waiting[id] = answer;
            byte[] bytes = Encoding.UTF8.GetBytes(message.ToJsonString());
            await sending.WaitAsync().ConfigureAwait(false);
            try
            {
                await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception error)
            {
                waiting.TryRemove(id, out answer);
                throw new InvalidOperationException("chromium is not reachable.", error);
            }
            finally
            {
                sending.Release();
            }
            return await answer.Task.ConfigureAwait(false);
        }

        async Task ReadAsync()
        {
            var buffer = new byte[1 << 16];
            var text = new MemoryStream();
            try
            {
                while (true)
                {
                    WebSocketReceiveResult part = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).ConfigureAwait(false);
                    if (part.MessageType == WebSocketMessageType.Close)
                        break;
                    text.Write(buffer, 0, part.Count);
                    if (!part.EndOfMessage)
                        continue;
                    JsonNode message = JsonNode.Parse(Encoding.UTF8.GetString(text.GetBuffer(), 0, (int)text.Length));
                    text.SetLength(0);
                    try
                    {
                        Dispatch(message);
                    }
                    catch (Exception)
                    {
                        // A view that went away meanwhile; the others go on.
                    }
                }
            }
            catch (Exception)
            {
            }
            foreach (TaskCompletionSource<JsonNode> answer in waiting.Values)
                answer.TrySetException(new InvalidOperationException("chromium closed."));
        }

        void Dispatch(JsonNode message)
        {
            if (message["id"] != null)
            {
                TaskCompletionSource<JsonNode> answer;
                if (waiting.TryRemove((int)message["id"], out answer))
                {
                    if (message["error"] != null)
                        answer.TrySetException(new InvalidOperationException((string)message["error"]["message"]));
                    else
                        answer.TrySetResult(message["result"]);
                }
                return;
            }
            string method = (string)message["method"];
            JsonNode args = message["params"];
            CoreWebView2 view = null;
            if (message["sessionId"] != null)
                views.TryGetValue((string)message["sessionId"], out view);
            else if (method == "Target.targetInfoChanged")
                view = views.Values.FirstOrDefault(v => v.targetId == (string)args["targetInfo"]["targetId"]);
            view?.OnEvent(method, args);
        }
    }

    /// <summary>A view without a control of its own (hidden), such as the print view.</summary>
    public class CoreWebView2Controller
    {
        internal CoreWebView2Controller(CoreWebView2 view)
        {
            CoreWebView2 = view;
        }

        public CoreWebView2 CoreWebView2 { get; }

        /// <summary>
        /// Setting IsVisible only stores the flag in this stub, whereas the public controller shows
        /// or hides the view with it.
        /// </summary>
        public bool IsVisible { get; set; }

        public void Close()
        {
            CoreWebView2.Close();
        }
    }

    public class CoreWebView2ControllerOptions
    {
    }
}
