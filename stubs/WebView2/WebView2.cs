// Stand-in for Microsoft.Web.WebView2.WinForms.WebView2: a control that shows its chromium page
// (a DevTools screencast, see CoreWebView2) and hands the mouse, the wheel and keys on to it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control, ISupportInitialize
    {
        // DOM key names of the keys that type no character.
        static readonly Dictionary<Keys, string> KeyNames = new Dictionary<Keys, string>
        {
            [Keys.Enter] = "Enter", [Keys.Back] = "Backspace", [Keys.Tab] = "Tab", [Keys.Escape] = "Escape",
            [Keys.Delete] = "Delete", [Keys.Left] = "ArrowLeft", [Keys.Right] = "ArrowRight", [Keys.Up] = "ArrowUp",
            [Keys.Down] = "ArrowDown", [Keys.Home] = "Home", [Keys.End] = "End", [Keys.PageUp] = "PageUp", [Keys.PageDown] = "PageDown"
        };

        Task starting;
        Bitmap frame;
        double zoom = 1;
        int clicks;

        public WebView2()
        {
            // No OptimizedDoubleBuffer: under Mono it leaves a control inside another one blank.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.Selectable, true);
        }

        public CoreWebView2 CoreWebView2 { get; private set; }

        /// <summary>
        /// AllowExternalDrop is stored but nothing reads it in this stub. In the WebView2 control
        /// it decides whether items dragged onto the control are dropped into the page.
        /// </summary>
        public bool AllowExternalDrop { get; set; } = true;

        public CoreWebView2CreationProperties CreationProperties { get; set; }

        public Color DefaultBackgroundColor { get; set; } = Color.White;

        /// <summary>The page's zoom, kept within 0.25 and 5.</summary>
        public double ZoomFactor
        {
            get { return zoom; }
            set
            {
                zoom = Math.Max(0.25, Math.Min(5, value));
                FitPage();
            }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        /// <summary>Opens this control's page in the program's chromium (started by the first call).</summary>
        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null, CoreWebView2ControllerOptions controllerOptions = null)
        {
            // controllerOptions and CreationProperties are not used here. Without an environment
            // argument the stub joins the shared chromium, while the WebView2 control builds its
            // environment from CreationProperties, such as its UserDataFolder, when none is
            // passed.
            return starting ??= StartAsync(environment);
        }

        async Task StartAsync(CoreWebView2Environment environment)
        {
            CoreWebView2 view = await CoreWebView2.OpenAsync(environment ?? await CoreWebView2Environment.JoinAsync());
            if (IsDisposed)
            {
                view.Close();
                return;
            }
            CoreWebView2 = view;
            view.FrameShown = ShowFrame;
            FitPage();
            view.Send("Page.startScreencast", new JsonObject { ["format"] = "png", ["maxWidth"] = 4096, ["maxHeight"] = 4096 });
        }

        public void GoBack()
        {
            GoInHistory(-1);
        }

        public void GoForward()
        {
            GoInHistory(1);
        }

        async void GoInHistory(int step)
        {
            if (CoreWebView2 == null)
                return;
            try
            {
                JsonNode history = await CoreWebView2.Call("Page.getNavigationHistory");
                int index = (int)history["currentIndex"] + step;
                JsonArray entries = history["entries"].AsArray();
                if (index >= 0 && index < entries.Count)
                    CoreWebView2.Send("Page.navigateToHistoryEntry", new JsonObject { ["entryId"] = (int)entries[index]["id"] });
            }
            catch (Exception)
            {
            }
        }

        // The page is laid out at the control's size over the zoom and drawn at the zoom, so a
        // frame fills the control.
        void FitPage()
        {
            if (CoreWebView2 == null || Width < 1 || Height < 1)
                return;
            CoreWebView2.Send("Emulation.setDeviceMetricsOverride", new JsonObject
            {
                ["width"] = (int)(Width / zoom),
                ["height"] = (int)(Height / zoom),
                ["deviceScaleFactor"] = zoom,
                ["mobile"] = false
            });
        }

        void ShowFrame(Bitmap picture)
        {
            if (IsDisposed)
            {
                picture.Dispose();
                return;
            }
            frame?.Dispose();
            frame = picture;
            Invalidate();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            FitPage();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // A frame comes at the page's own size, before the zoom.
            int width = frame == null ? 0 : (int)(frame.Width * zoom);
            int height = frame == null ? 0 : (int)(frame.Height * zoom);
            if (width < Width || height < Height)
                e.Graphics.Clear(DefaultBackgroundColor);
            if (frame != null)
                e.Graphics.DrawImage(frame, 0, 0, width, height);
            base.OnPaint(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            clicks = Math.Max(e.Clicks, 1);
            Mouse("mousePressed", e, clicks, 0);
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            Mouse("mouseReleased", e, clicks, 0);
            base.OnMouseUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            Mouse("mouseMoved", e, 0, 0);
            base.OnMouseMove(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (CoreWebView2 != null && CoreWebView2.Settings.IsZoomControlEnabled && (ModifierKeys & Keys.Control) != 0)
                ZoomFactor *= e.Delta > 0 ? 1.1 : 1 / 1.1;
            else
                Mouse("mouseWheel", e, 0, -e.Delta);
            base.OnMouseWheel(e);
        }

        void Mouse(string type, MouseEventArgs e, int clickCount, int wheel)
        {
            MouseButtons held = MouseButtons;
            CoreWebView2?.Send("Input.dispatchMouseEvent", new JsonObject
            {
                ["type"] = type,
                ["x"] = e.X / zoom,
                ["y"] = e.Y / zoom,
                ["button"] = e.Button == MouseButtons.Left ? "left" : e.Button == MouseButtons.Right ? "right" : e.Button == MouseButtons.Middle ? "middle" : "none",
                ["buttons"] = ((held & MouseButtons.Left) != 0 ? 1 : 0) | ((held & MouseButtons.Right) != 0 ? 2 : 0) | ((held & MouseButtons.Middle) != 0 ? 4 : 0),
                ["clickCount"] = clickCount,
                ["deltaX"] = 0,
                ["deltaY"] = wheel,
                ["modifiers"] = Modifiers()
            });
        }

        protected override bool IsInputKey(Keys keyData)
        {
            return true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            Key("rawKeyDown", e.KeyCode, null);
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            Key("keyUp", e.KeyCode, null);
            base.OnKeyUp(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            Key("char", Keys.None, e.KeyChar.ToString());
            base.OnKeyPress(e);
        }

        void Key(string type, Keys key, string text)
        {
            string name;
            var args = new JsonObject { ["type"] = type, ["windowsVirtualKeyCode"] = (int)key, ["modifiers"] = Modifiers() };
            if (text != null)
            {
                args["text"] = text;
                args["key"] = text;
            }
            else if (KeyNames.TryGetValue(key, out name))
                args["key"] = name;
            CoreWebView2?.Send("Input.dispatchKeyEvent", args);
        }

        static int Modifiers()
        {
            Keys held = ModifierKeys;
            return ((held & Keys.Alt) != 0 ? 1 : 0) | ((held & Keys.Control) != 0 ? 2 : 0) | ((held & Keys.Shift) != 0 ? 8 : 0);
        }

        /// <summary>Closing the control closes its page.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CoreWebView2?.Close();
                frame?.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>Kept for the callers; chromium's profile is always a fresh temporary folder.</summary>
    public class CoreWebView2CreationProperties
    {
        public string UserDataFolder { get; set; }
    }
}
