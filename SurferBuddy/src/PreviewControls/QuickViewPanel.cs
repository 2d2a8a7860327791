/*
 * Shows files in a tabbed preview. LoadFile and AddImage pick a viewer by extension: PDF, image,
 * Office, DXF, 3D, CNC, video or HTML. The viewer goes into a PreviewTabPage, which is then
 * selected, unless CheckDuplicate finds a tab or float window already showing that path. HTML,
 * video and DXF tabs run WebView2 controls that load pages from their own virtual host; HTML pages
 * also get injected zoom/pan and balloon-click scripts, and a balloon link ends in
 * frmMain.SelectPartFromDataBase. While any HTML preview is tracked, a SetWindowsHookEx hook turns
 * Ctrl+wheel over such a view into a call of the page's zoom function. Tabs can be torn off into
 * float windows and redocked, and closing, redocking and the editor prompts all read the shared
 * floatWindows, activeTear and drawingEditors state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SurferBuddy.PreviewControls
{
    public class QuickViewPanel : UserControl
    {
        /// <summary>
        /// Counter put into every virtual host name (sbhtml0.local, sbdraw1.local, ...) so each
        /// navigation maps a host of its own; the HTML, video, DXF, drawing and diagram starters
        /// all share it and increase it after each use.
        /// </summary>
        private int htmlPreviewSerial;
        /// <summary>
        /// Numbers the in-memory images AddImage saves, giving Picture0.jpg, Picture1.jpg and so
        /// on; it only counts up, so a later image never reuses the file of an earlier one.
        /// </summary>
        private int pictureSerial;
        /// <summary>
        /// Hook id passed to SetWindowsHookEx by EnsureHtmlWheelHook.
        /// </summary>
        private const int HtmlWheelHookId = 14;
        /// <summary>
        /// wParam value HtmlWheelHook treats as a wheel event; any other message is passed on
        /// untouched.
        /// </summary>
        private const int HtmlWheelMessage = 522;
        /// <summary>
        /// Virtual-key code polled with GetAsyncKeyState; the hook acts on the wheel only while
        /// this key is down.
        /// </summary>
        private const int HtmlControlKey = 17;
        /// <summary>
        /// Flag passed to GetAncestor so HtmlViewUnderPoint compares root windows.
        /// </summary>
        private const uint HtmlRootWindow = 2;
        /// <summary>
        /// Hook handle, or IntPtr.Zero when none is set; EnsureHtmlWheelHook and
        /// ReleaseHtmlWheelHook both test it, so the hook is installed and removed at most once
        /// each.
        /// </summary>
        private IntPtr htmlWheelHook = IntPtr.Zero;
        /// <summary>
        /// Holds the delegate handed to native code so the garbage collector cannot collect it
        /// while the hook is installed.
        /// </summary>
        private HtmlWheelHookProc htmlWheelHookProc;

        public delegate void stringDelegate(string path);
        public stringDelegate SendFileToUsb;
        public delegate void galleryDelegate(GalleryImage image);
        /// <summary>
        /// Set by the host; TSMIAddToGallery_Click invokes it with the captured tab image, and
        /// nothing is sent when it is null.
        /// </summary>
        public galleryDelegate SendToGallery;
        /// <summary>
        /// Replaced on every capture; TSMIAddToGallery_Click reads it right after
        /// GetImagebeingDisplayed fills it.
        /// </summary>
        private Bitmap MemoryImage; //used to copy images to clipboard
        private Image CloseImage;   //small icon to show mouse has select tab
        private CustomTools.FileTool FileTool; //convert from subdirs to one zipfile
        /// <summary>
        /// The tab drag in progress, or null. BeginTabTear will not start a second one, and EndTear
        /// clears it only for the drag that is current.
        /// </summary>
        private QuickViewTabDrag activeTear;
        /// <summary>
        /// While set, tabControl_MouseClick ignores clicks; ArmIgnoreNextTabClick sets it and posts
        /// its clearing through BeginInvoke.
        /// </summary>
        private bool ignoreTabClick;
        /// <summary>
        /// Makes sure FormClosing is subscribed on the owner form once. It is set only after
        /// FindForm returns a form, so a call made before the panel has a parent simply tries again
        /// later.
        /// </summary>
        private bool ownerHooked;
        /// <summary>
        /// Orange bar docked at the top, visible only while floatWindows has entries (see
        /// UpdateRedockButton).
        /// </summary>
        private Button redockAllButton;
        /// <summary>
        /// Created in BuildRedockMenu for the redock bar and disposed in QuickViewPanel_Disposed.
        /// </summary>
        private Font redockFont;
        /// <summary>
        /// Menu shown by a right click on a tab header: Open file location for the header under the
        /// click, and Redock all.
        /// </summary>
        private ContextMenuStrip redockMenu;
        private ToolStripMenuItem redockAllItem;
        private ToolStripMenuItem headerOpenLocationItem;
        /// <summary>
        /// Path of the tab under the last header right click, set by ShowRedockMenu just before the
        /// menu opens; null when the click was not on a PreviewTabPage header.
        /// </summary>
        private string headerMenuFilePath;
        /// <summary>
        /// Redock entry placed at the top of CMSImabePreview; enabled only while a float window
        /// exists.
        /// </summary>
        private ToolStripMenuItem imageRedockAllItem;

        /// <summary>
        /// Page script that picks the largest svg by on-screen area (viewBox area if it is not laid
        /// out), adding a viewBox when missing, and zooms or pans by moving that viewBox about the
        /// cursor, width kept within 1/20 to 20 times its first value. With no svg it scales and
        /// shifts the root element by CSS, scale clamped to 0.2..12. Each 100 of deltaY is one
        /// notch of factor 1.12, at most 4 per call. A drag past 4 px sets __sbHtmlPanned until 80
        /// ms after release, so the click that ends it is swallowed.
        /// </summary>
        private const string HtmlZoomPanScript = "(function () { var picture = null; var originWidth = 0; var originHeight = 0; var useViewBox = false; var modeChosen = false; var scale = 1; var panX = 0; var panY = 0; var dragging = false; var moved = false; var lastX = 0; var lastY = 0; var activePointer = -1; var dragSlop = 4; function isScene3d() {  var root = document.documentElement;  var view = root ? root.getAttribute('data-sb-view') : '';  return view === '3d' || view === 'editor'; } function findPicture() {  var list = document.getElementsByTagName('svg');  var best = null;  var bestArea = 0;  var index;  for (index = 0; index < list.length; index++) {   var node = list[index];   var box = node.getBoundingClientRect();   var area = box.width * box.height;   var viewBox = node.viewBox && node.viewBox.baseVal;   if (area <= 0 && viewBox && viewBox.width > 0) area = viewBox.width * viewBox.height;   if (area > bestArea) { bestArea = area; best = node; }  }  return best; } function choosePicture() {  if (modeChosen) return;  var found = findPicture();  if (!found) { if (document.body) modeChosen = true; return; }  var viewBox = found.viewBox && found.viewBox.baseVal;  if (!viewBox || viewBox.width <= 0 || viewBox.height <= 0) {   if (found.clientWidth < 1 || found.clientHeight < 1) return;   found.setAttribute('viewBox', '0 0 ' + found.clientWidth + ' ' + found.clientHeight);   viewBox = found.viewBox.baseVal;  }  picture = found;  originWidth = viewBox.width;  originHeight = viewBox.height;  useViewBox = true;  modeChosen = true;  picture.style.cursor = 'grab'; } function applyCss() {  document.documentElement.style.transformOrigin = '0 0';  document.documentElement.style.transform = 'translate(' + panX + 'px,' + panY + 'px) scale(' + scale + ')'; } function clampScale(nextScale) {  if (nextScale < 0.2) return 0.2;  if (nextScale > 12) return 12;  return nextScale; } var pageMouse = null; document.addEventListener('pointermove', function (event) { pageMouse = { x: event.clientX, y: event.clientY }; }, true); window.__sbHtmlZoom = function (deltaY, clientX, clientY) {  if (isScene3d()) return;  if (pageMouse) { clientX = pageMouse.x; clientY = pageMouse.y; }  choosePicture();  var notches = deltaY / 100;  if (notches > 4) notches = 4;  if (notches < -4) notches = -4;  if (useViewBox && picture) {   var viewBox = picture.viewBox.baseVal;   var screenMatrix = picture.getScreenCTM();   if (!screenMatrix) return;   var point = picture.createSVGPoint();   point.x = clientX;   point.y = clientY;   var cursor = point.matrixTransform(screenMatrix.inverse());   var factor = Math.pow(1.12, notches);   var newWidth = viewBox.width * factor;   var newHeight = viewBox.height * factor;   if (newWidth < originWidth / 20 || newWidth > originWidth * 20) return;   var widthRatio = newWidth / viewBox.width;   var heightRatio = newHeight / viewBox.height;   viewBox.x = cursor.x - (cursor.x - viewBox.x) * widthRatio;   viewBox.y = cursor.y - (cursor.y - viewBox.y) * heightRatio;   viewBox.width = newWidth;   viewBox.height = newHeight;   return;  }  var nextScale = clampScale(scale * Math.pow(1.12, -notches));  var localX = (clientX - panX) / scale;  var localY = (clientY - panY) / scale;  panX = clientX - localX * nextScale;  panY = clientY - localY * nextScale;  scale = nextScale;  applyCss(); }; document.addEventListener('wheel', function (event) {  if (isScene3d()) return;  if (!event.ctrlKey || !window.__sbHtmlZoom) return;  event.preventDefault();  window.__sbHtmlZoom(event.deltaY, event.clientX, event.clientY); }, { passive: false }); function formControl(node) {  var tag = node && node.tagName ? node.tagName.toLowerCase() : '';  return tag === 'input' || tag === 'textarea' || tag === 'select'; } document.addEventListener('pointerdown', function (event) {  if (isScene3d()) return;  if (event.button !== 0) return;  if (formControl(event.target)) return;  choosePicture();  dragging = true;  moved = false;  lastX = event.clientX;  lastY = event.clientY;  activePointer = event.pointerId; }, true); document.addEventListener('pointermove', function (event) {  if (!dragging || event.pointerId !== activePointer) return;  var deltaX = event.clientX - lastX;  var deltaY = event.clientY - lastY;  if (!moved) {   if ((deltaX * deltaX + deltaY * deltaY) < dragSlop * dragSlop) return;   moved = true;   window.__sbHtmlPanned = true;   try { if (picture && picture.setPointerCapture) picture.setPointerCapture(event.pointerId); } catch (captureError) {}   if (picture) picture.style.cursor = 'grabbing';  }  event.preventDefault();  if (useViewBox && picture) {   var viewBox = picture.viewBox.baseVal;   var rect = picture.getBoundingClientRect();   if (rect.width < 1 || rect.height < 1) return;   viewBox.x -= deltaX * (viewBox.width / rect.width);   viewBox.y -= deltaY * (viewBox.height / rect.height);  } else {   panX += deltaX;   panY += deltaY;   applyCss();  }  lastX = event.clientX;  lastY = event.clientY; }, true); function endDrag(event) {  if (!dragging) return;  if (event && event.pointerId !== activePointer) return;  if (moved) {   window.__sbHtmlPanned = true;   setTimeout(function () { window.__sbHtmlPanned = false; }, 80);  }  dragging = false;  moved = false;  activePointer = -1;  if (picture) picture.style.cursor = 'grab'; } document.addEventListener('pointerup', endDrag, true); document.addEventListener('pointercancel', endDrag, true); document.addEventListener('click', function (event) {  if (!window.__sbHtmlPanned) return;  event.preventDefault();  event.stopImmediatePropagation(); }, true); if (document.readyState === 'loading') document.addEventListener('DOMContentLoaded', choosePicture); else choosePicture();})();";
        /// <summary>
        /// Catches clicks in the capture phase, walks up from the target to the nearest a element
        /// and reads href or xlink:href. When it contains ':47647/select' the navigation is stopped
        /// and the href is posted to the host with chrome.webview.postMessage, where
        /// HtmlPreview_WebMessageReceived parses it. A click that ends a pan is left alone.
        /// </summary>
        private const string BalloonClickScript = "document.addEventListener('click', function (event) { if (window.__sbHtmlPanned) return; var node = event.target; while (node && node.tagName && node.tagName.toLowerCase() !== 'a') node = node.parentNode; if (!node || !node.getAttribute) return; var href = node.getAttribute('href') || node.getAttribute('xlink:href') || ''; if (href.indexOf(':47647/select') < 0) return; event.preventDefault(); event.stopPropagation(); if (window.chrome && window.chrome.webview) window.chrome.webview.postMessage(href);}, true);";

        /// <summary>
        /// Designer container; it owns both context menus and is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The home strip: docked tabs live here and are owner-drawn by DrawQuickViewTab. Torn-off
        /// pages leave it for float windows, and DockFloatingPage puts them back.
        /// </summary>
        private TabControl tabControl;
        /// <summary>
        /// Designer pages; the constructor clears them before any file is shown.
        /// </summary>
        private TabPage tabPage1;
        private TabPage tabPage2;
        /// <summary>
        /// Content menu set on each tab page LoadFile creates and on each AddImage image pane; its
        /// handlers find the tab through MenuTabPage.
        /// </summary>
        private ContextMenuStrip CMSImabePreview;
        private ToolStripMenuItem TSMICopyImageToClipBoard;
        private ToolStripMenuItem TSMIOpenFileLocation;
        private ToolStripMenuItem sendFileToUSBMemoryStickToolStripMenuItem;
        private ToolStripMenuItem toolStripMenuItemCloseAllImages;
        private ToolStripMenuItem sendAllFilesToUSBMemoryStickToolStripMenuItem;
        private ToolStripMenuItem TSMIAddToGallery;

        /// <summary>
        /// Native calls behind Ctrl+wheel zoom: the first two set and remove the hook,
        /// CallNextHookEx passes events on, and the rest read the key state, the foreground window
        /// and root ancestors.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetWindowsHookEx(int hookId, HtmlWheelHookProc hookProc, IntPtr module, uint threadId);

        [DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hook);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hook, int code, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int virtualKey);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern IntPtr GetAncestor(IntPtr window, uint flags);

        /// <summary>
        /// Layout read from the hook's lParam by Marshal.PtrToStructure, which copies fields by
        /// position, so their order and sizes must stay as declared. HtmlWheelHook reads the screen
        /// point and the signed wheel delta in the high 16 bits of MouseData.
        /// </summary>
        private struct HtmlWheelHookInfo
        {
            public int PointX;
            public int PointY;
            public uint MouseData;
            public uint Flags;
            public uint Time;
            public IntPtr ExtraInfo;
        }

        /// <summary>
        /// Signature of the hook callback; an instance must stay referenced through
        /// htmlWheelHookProc for as long as the hook is set.
        /// </summary>
        private delegate IntPtr HtmlWheelHookProc(int code, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// HTML preview views whose WebView2 core is ready. The hook searches only these, and it is
        /// removed when the last one is disposed.
        /// </summary>
        private readonly List<Microsoft.Web.WebView2.WinForms.WebView2> htmlPreviewViews = new List<Microsoft.Web.WebView2.WinForms.WebView2>();
        /// <summary>
        /// Offsets DrawQuickViewTab uses: X places the close glyph back from the tab's right edge,
        /// Y sets the top of the glyph and the file icon.
        /// </summary>
        private Point _imageLocation = new Point(13, 5);
        /// <summary>
        /// Float windows that currently own a torn-off page. It drives the redock bar and menu
        /// items, and loops that close or dock windows copy it to an array first, because
        /// ForgetFloat removes entries while they run.
        /// </summary>
        private readonly List<QuickViewFloatWindow> floatWindows = new List<QuickViewFloatWindow>();
        /// <summary>
        /// Pages being removed right now. A second RemoveTabPage call for the same page, made while
        /// the first is still disposing and closing it, returns at once.
        /// </summary>
        private readonly HashSet<CustomTools.PreviewTabPage> removingPages = new HashSet<CustomTools.PreviewTabPage>();
        /// <summary>
        /// Editor host for each WebView2 core that has an editor page open. Web messages go to it
        /// first, and the close and leave prompts read PageDirty and BuildRunning from it. Entries
        /// are removed when the user leaves or discards, when a DXF editor fails to load, or when
        /// ForgetClosedEditors finds the core gone.
        /// </summary>
        private readonly Dictionary<Microsoft.Web.WebView2.Core.CoreWebView2, IQuickViewEditor> drawingEditors =
            new Dictionary<Microsoft.Web.WebView2.Core.CoreWebView2, IQuickViewEditor>();
        /// <summary>
        /// CloseImage is set before any tab is drawn. The strip is switched to owner draw so
        /// DrawQuickViewTab paints the glyph and icon. BuildRedockMenu uses components and
        /// CMSImabePreview, so it must run after InitializeComponent.
        /// </summary>
        public QuickViewPanel()
        {

            CloseImage = Properties.Resources.close_32;
            InitializeComponent();
            tabControl.TabPages.Clear();     //default to none
            tabControl.DrawMode = TabDrawMode.OwnerDrawFixed;
            tabControl.DrawItem += TabControl_DrawItem;
            tabControl.MouseDown += tabControl_MouseDown;
            tabControl.MouseUp += tabControl_MouseUp;
            FileTool = new CustomTools.FileTool();
            BuildRedockMenu();
            Disposed += QuickViewPanel_Disposed;
        }

        /// <summary>
        /// Removes the wheel hook even if HTML views are still tracked, cancels a tab drag in
        /// progress and frees the redock font.
        /// </summary>
        private void QuickViewPanel_Disposed(object sender, EventArgs e)
        {
            ReleaseHtmlWheelHook();
            if (activeTear != null)
            {
                activeTear.Cancel();
            }
            if (redockFont != null)
            {
                redockFont.Dispose();
            }
        }

        /// <summary>
        /// The owner form can first be found once the handle exists. The redock bar height is set
        /// from 44 logical pixels, which is 66 at 144 DPI.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            HookOwnerForm();
            if (redockAllButton != null)
            {
                redockAllButton.Height = ScaleForDpi(44);
            }
        }

        /// <summary>
        /// Keeps the redock bar at 44 logical pixels after a DPI change.
        /// </summary>
        protected override void OnDpiChangedAfterParent(EventArgs dpiArgs)
        {
            base.OnDpiChangedAfterParent(dpiArgs);
            if (redockAllButton != null)
            {
                redockAllButton.Height = ScaleForDpi(44);
            }
        }

        /// <summary>
        /// Ctrl+Shift+D redocks every float window while focus is anywhere inside the panel;
        /// returning true stops further handling of the key.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message message, Keys keyData)
        {
            if (keyData == (Keys.D | Keys.Control | Keys.Shift))
            {
                DockAllFloatingTabs();
                return true;
            }
            return base.ProcessCmdKey(ref message, keyData);
        }

        /// <summary>
        /// Converts logical pixels at 96 DPI to the panel's current DPI, never scaling below 1:1.
        /// At 120 DPI, 44 becomes round(44 * 1.25) = 55; at 96 DPI or lower the input comes back
        /// unchanged.
        /// </summary>
        private int ScaleForDpi(int pixels)
        {
            int dpi;
            // Mono has no Control.DeviceDpi; the window's graphics tell the same.
            using (Graphics graphics = CreateGraphics())
            {
                dpi = (int)graphics.DpiX;
            }
            if (dpi < 96)
            {
                dpi = 96;
            }
            return (int)Math.Round(pixels * (dpi / 96.0f));
        }

        /// <summary>
        /// Called once the view's core is ready. A view is added only once, and its Disposed
        /// handler removes it again, so the hook comes off after the last HTML view goes.
        /// </summary>
        private void TrackHtmlPreview(Microsoft.Web.WebView2.WinForms.WebView2 htmlView)
        {
            if (!htmlPreviewViews.Contains(htmlView))
            {
                htmlPreviewViews.Add(htmlView);
                htmlView.Disposed += HtmlPreviewView_Disposed;
            }
            EnsureHtmlWheelHook();
        }

        /// <summary>
        /// Runs when a tracked view is disposed. Once none remain the hook is released; a later
        /// HTML preview installs it again.
        /// </summary>
        private void HtmlPreviewView_Disposed(object sender, EventArgs e)
        {
            Microsoft.Web.WebView2.WinForms.WebView2 htmlView = sender as Microsoft.Web.WebView2.WinForms.WebView2;
            if (htmlView != null)
            {
                htmlPreviewViews.Remove(htmlView);
            }
            if (htmlPreviewViews.Count == 0)
            {
                ReleaseHtmlWheelHook();
            }
        }

        /// <summary>
        /// The delegate is stored in a field before native code gets it. If SetWindowsHookEx fails
        /// it returns zero, so the next TrackHtmlPreview tries again.
        /// </summary>
        private void EnsureHtmlWheelHook()
        {
            if (htmlWheelHook != IntPtr.Zero)
            {
                return;
            }
            htmlWheelHookProc = HtmlWheelHook;
            htmlWheelHook = SetWindowsHookEx(HtmlWheelHookId, htmlWheelHookProc, IntPtr.Zero, 0);
        }

        /// <summary>
        /// Does nothing when no hook is set; clearing the handle lets EnsureHtmlWheelHook install a
        /// new one later.
        /// </summary>
        private void ReleaseHtmlWheelHook()
        {
            if (htmlWheelHook == IntPtr.Zero)
            {
                return;
            }
            UnhookWindowsHookEx(htmlWheelHook);
            htmlWheelHook = IntPtr.Zero;
        }

        /// <summary>
        /// Negative codes, other messages and wheel events without Ctrl go straight to
        /// CallNextHookEx. With Ctrl held over a tracked HTML view whose window is in front, the
        /// zoom is queued on the panel's thread and 1 is returned, which keeps the event from going
        /// further. Any exception falls through to passing the event on.
        /// </summary>
        private IntPtr HtmlWheelHook(int code, IntPtr wParam, IntPtr lParam)
        {
            try
            {
                // Bit 0x8000 of GetAsyncKeyState is set while the key is down at the moment of the
                // call, whatever the queued input says.
                if (code >= 0
                    && wParam.ToInt32() == HtmlWheelMessage
                    && (GetAsyncKeyState(HtmlControlKey) & 0x8000) != 0)
                {
                    HtmlWheelHookInfo info = (HtmlWheelHookInfo)Marshal.PtrToStructure(lParam, typeof(HtmlWheelHookInfo));
                    // The high 16 bits are cast to short so the sign survives: MouseData
                    // 0xFF880000 gives -120 and 0x00780000 gives 120.
                    int wheelDelta = (short)(info.MouseData >> 16);
                    Point screenPoint = new Point(info.PointX, info.PointY);
                    Microsoft.Web.WebView2.WinForms.WebView2 htmlView = HtmlViewUnderPoint(screenPoint);
                    if (htmlView != null)
                    {
                        // BeginInvoke lets the callback return at once and runs the script call
                        // later on the panel's thread, with the captured view and point.
                        BeginInvoke(new Action(() => ZoomHtmlView(htmlView, wheelDelta, screenPoint)));
                        return (IntPtr)1;
                    }
                }
            }
            catch
            {
            }
            // Passing events on with the stored handle keeps other hooks and the target window
            // receiving them.
            return CallNextHookEx(htmlWheelHook, code, wParam, lParam);
        }

        /// <summary>
        /// Returns the first tracked view that is alive, visible and contains the screen point, and
        /// whose form is in front or shares a root ancestor with the window in front; otherwise
        /// null, and the wheel passes through. A preview in a window that is not in front therefore
        /// never takes the wheel.
        /// </summary>
        private Microsoft.Web.WebView2.WinForms.WebView2 HtmlViewUnderPoint(Point screenPoint)
        {
            IntPtr active = GetForegroundWindow();
            foreach (Microsoft.Web.WebView2.WinForms.WebView2 htmlView in htmlPreviewViews)
            {
                if (htmlView.IsDisposed || !htmlView.IsHandleCreated || !htmlView.Visible)
                {
                    continue;
                }
                if (!htmlView.RectangleToScreen(htmlView.ClientRectangle).Contains(screenPoint))
                {
                    continue;
                }

                Form parentForm = htmlView.FindForm();
                if (parentForm == null || !parentForm.IsHandleCreated)
                {
                    continue;
                }
                // Either the view's own form is the foreground window, or the foreground window
                // has the same root ancestor as that form.
                IntPtr root = GetAncestor(parentForm.Handle, HtmlRootWindow);
                if (active != parentForm.Handle && GetAncestor(active, HtmlRootWindow) != root)
                {
                    continue;
                }
                return htmlView;
            }
            return null;
        }

        /// <summary>
        /// Turns the wheel delta and point into a call of window.__sbHtmlZoom; the leading
        /// &amp;&amp; guard makes pages without the injected script ignore it. Example: delta 120
        /// gives notches -100, which the script reads as factor 1.12^-1, shrinking the svg viewBox
        /// (zoom in), or in CSS mode multiplying the scale by 1.12.
        /// </summary>
        private void ZoomHtmlView(Microsoft.Web.WebView2.WinForms.WebView2 htmlView, int wheelDelta, Point screenPoint)
        {
            // A view disposed before the queued call ran, or one without a core, is skipped.
            if (htmlView.IsDisposed || htmlView.CoreWebView2 == null)
            {
                return;
            }

            // A wheel notch is 120; the page script reads 100 per notch.
            double notches = -wheelDelta / 120.0 * 100.0;

            Point clientPoint = htmlView.PointToClient(screenPoint);
            // Converts device pixels to CSS pixels for the page script. At 144 DPI with ZoomFactor
            // 1, cssPerDevicePixel is 1/1.5, so client X 300 becomes 200. A ZoomFactor of zero or less counts as
            // 1. The script replaces these coordinates with the last pointermove position whenever
            // it has one.
            double cssPerDevicePixel = 1.0 / ((ScaleForDpi(96) / 96.0) * (htmlView.ZoomFactor > 0 ? htmlView.ZoomFactor : 1.0));
            // InvariantCulture keeps a dot as the decimal point, so a culture that writes commas
            // cannot break the argument list.
            string script = "window.__sbHtmlZoom&&window.__sbHtmlZoom("
                + notches.ToString(System.Globalization.CultureInfo.InvariantCulture) + ","
                + (clientPoint.X * cssPerDevicePixel).ToString(System.Globalization.CultureInfo.InvariantCulture) + ","
                + (clientPoint.Y * cssPerDevicePixel).ToString(System.Globalization.CultureInfo.InvariantCulture) + ");";
            htmlView.CoreWebView2.ExecuteScriptAsync(script);
        }
        private void TabControl_DrawItem(object sender, DrawItemEventArgs drawArgs)
        {
            DrawQuickViewTab((TabControl)sender, drawArgs);
        }

        /// <summary>
        /// Paints one header: a 3 px orange bar across the top of the selected tab, the text 27 px
        /// in to leave room for the file icon, the close glyph near the right edge, and a 20 px
        /// icon chosen from the source extension. Glyph and icon take their y from _imageLocation,
        /// not rec.Y. A tab that is not a PreviewTabPage gets no icon, and any drawing exception is
        /// swallowed.
        /// </summary>
        internal void DrawQuickViewTab(TabControl tabs, DrawItemEventArgs draw)
        {
            if (tabs == null || draw.Index < 0 || draw.Index >= tabs.TabCount) return;

            try
            {
                Rectangle rec = tabs.GetTabRect(draw.Index);
                using (Font font = new Font(Font.FontFamily, 11))
                {
                    string s = tabs.TabPages[draw.Index].Text;
                    if (draw.Index == tabs.SelectedIndex)
                    {
                        using (SolidBrush brush = new SolidBrush(Color.FromArgb(250, 170, 68)))
                        {
                            draw.Graphics.FillRectangle(brush, rec.X, rec.Y, rec.Width, 3);
                        }
                    }
                    draw.Graphics.DrawString(s, font, Brushes.Black, new PointF(rec.X + 27, rec.Y + 5));
                    // For a 100 px tab at X 0 the glyph lands at 0 + (100 - 13) - 8 = 79, covering
                    // 79..95 across and 6..22 down.
                    draw.Graphics.DrawImage(CloseImage, (rec.X) + (rec.Width - _imageLocation.X) - 8, _imageLocation.Y + 1, 16, 16);
                    Image image = null;
                    CustomTools.PreviewTabPage tab = tabs.TabPages[draw.Index] as CustomTools.PreviewTabPage;
                    if (tab == null) return;
                    // Extensions are compared uppercased with their dot; ones with no case, such
                    // as .MP4, .HTML or .NC, get no icon.
                    switch (System.IO.Path.GetExtension(tab.SOURCEFILEPATH).ToUpper())
                    {
                        case ".PDF": image = Properties.Resources.pdf_20x20; break;
                        case ".XLS": image = Properties.Resources.excel_20x20; break;
                        case ".XLSX": image = Properties.Resources.excel_20x20; break;
                        case ".JPG": image = Properties.Resources.photo_20x20; break;
                        case ".BMP": image = Properties.Resources.photo_20x20; break;
                        case ".PNG": image = Properties.Resources.photo_20x20; break;
                        case ".GIF": image = Properties.Resources.photo_20x20; break;
                        case ".TIFF": image = Properties.Resources.photo_20x20; break;
                        case ".JPEG": image = Properties.Resources.photo_20x20; break;
                        case ".DOC": image = Properties.Resources.word_20x20; break;
                        case ".RTF": image = Properties.Resources.word_20x20; break;
                        case ".DOCX": image = Properties.Resources.word_20x20; break;
                        case ".PPT": image = Properties.Resources.powerpoint_20x20; break;
                        case ".PPTX": image = Properties.Resources.powerpoint_20x20; break;
                        case ".GCODE": image = Properties.Resources.file_gcode_20x20; break;
                        case ".STL": image = Properties.Resources.file_stl_20x20; break;
                        case ".DXF": image = Properties.Resources.file_dxf_20x20; break;
                        case ".GBR": image = Properties.Resources.file_gbr_20x20; break;
                        case ".HYTXT": image = Properties.Resources.file_txt_20x20; break;
                        case ".SVG": image = Properties.Resources.file_svg_20x20; break;
                        case ".PCD": image = Properties.Resources.file_pcd_20x20; break;
                    }
                    if (image != null)
                        draw.Graphics.DrawImage(image, rec.X + 4, _imageLocation.Y + 2, 20, 20);
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Closes a tab wherever it is, home strip or float window. The dirty-editor prompt comes
        /// first so a No leaves everything as it was. The PDF temp path is read before the viewer
        /// is disposed, then the page is detached and its float window closed, and only then is the
        /// temp copy deleted. The finally step releases the re-entry guard whatever happened.
        /// </summary>
        public void RemoveTabPage(CustomTools.PreviewTabPage tab)
        {
            if (tab == null || removingPages.Contains(tab))
            {
                return;
            }
            if (!ConfirmCloseEditor(tab))
            {
                return;
            }
            removingPages.Add(tab);
            try
            {
                string filename = "";
                if (tab.Type == CustomTools.VIEW_TYPE.pdf && tab.Controls.Count > 0)
                {
                    // Only tabs LoadFile typed pdf hold a PdfViewer as first child; its document
                    // path is the temp copy LoadFile made, not the source file.
                    PdfiumViewer.PdfViewer pdfView = (PdfiumViewer.PdfViewer)tab.Controls[0];
                    if (pdfView.Document != null)
                    {
                        filename = pdfView.Document.FilePath;
                    }
                }
                if (tab.Controls.Count > 0)
                {
                    // Disposing the viewer (the first child) lets go of its file or browser; for a
                    // PDF this must come before the temp copy is deleted.
                    tab.Controls[0].Dispose();
                }
                // The page sits in whichever TabControl holds it, the home strip or a float
                // window's, and is removed from that one.
                TabControl parentTabs = tab.Parent as TabControl;
                if (parentTabs != null && parentTabs.TabPages.Contains(tab))
                {
                    parentTabs.TabPages.Remove(tab);
                }
                // If the page was floating, its window gives it up and is closed.
                DropFloatWindow(tab);
                if (System.IO.File.Exists(filename))
                {
                    System.IO.File.Delete(filename);
                }
            }
            finally
            {
                removingPages.Remove(tab);
            }
        }
        /// <summary>
        /// Closes the selected tab when a left click lands in its close glyph. Testing only the
        /// selected tab works because pressing a header selects that tab before the click arrives.
        /// </summary>
        private void tabControl_MouseClick(object sender, MouseEventArgs mouse)
        {
            if (ignoreTabClick)
            {
                return;
            }
            if (mouse.Button != MouseButtons.Left) return;
            TabControl tabs = (TabControl)sender;
            if (tabs.SelectedIndex < 0)
            {
                return;
            }
            if (!CloseGlyphContains(tabs, tabs.SelectedIndex, mouse.Location)) return;
            CustomTools.PreviewTabPage tab = tabs.TabPages[tabs.SelectedIndex] as CustomTools.PreviewTabPage;
            if (tab == null) return;
            RemoveTabPage(tab);
        }
        /// <summary>
        /// Compares paths exactly and case-sensitively. The home strip is searched first and a
        /// match there is selected; float windows come next and a match is activated. False means
        /// neither holds the path, and the caller builds a new tab.
        /// </summary>
        public bool CheckDuplicate(string szfilepath)
        {
            //search each open tab for same full pathfilename
            for (int i = 0; i < tabControl.TabPages.Count; i++)
            {
                if (((CustomTools.PreviewTabPage)tabControl.TabPages[i]).SOURCEFILEPATH == szfilepath)
                {
                    tabControl.SelectedTab = tabControl.TabPages[i];
                    return true;
                }
            }
            foreach (QuickViewFloatWindow floatWindow in floatWindows)
            {
                if (!floatWindow.IsDisposed && floatWindow.Page != null && floatWindow.Page.SOURCEFILEPATH == szfilepath)
                {
                    floatWindow.Activate();
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns true when the file is shown, including when an existing tab is reused. A PDF,
        /// image or 3D file that fails to load returns false and adds no tab; the other listed
        /// types add their tab whatever their viewer reports.
        /// </summary>
        public bool LoadFile(string szfilepath)
        {
            if (CheckDuplicate(szfilepath)) return true;
            string FileName = System.IO.Path.GetFileName(szfilepath);
            string Extension = System.IO.Path.GetExtension(szfilepath).ToUpper();
            //trim filename if > 10 chars .. to avoid tabs getting to big
            CustomTools.PreviewTabPage tabpage = new CustomTools.PreviewTabPage((FileName.Length > 10 ? FileName.Substring(0, 10) + "..." : FileName) + "      ");
            tabpage.SOURCEFILEPATH = szfilepath;
            // A file inside a part folder (a folder just under the component folder) carries that part's number.
            string componentFolder = System.IO.Path.GetFullPath(RegSettings.SurferBuddy["ComponentFolder"]).TrimEnd(System.IO.Path.DirectorySeparatorChar);
            string partFolder = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(szfilepath));
            while (partFolder != null && !string.Equals(System.IO.Path.GetDirectoryName(partFolder), componentFolder, StringComparison.OrdinalIgnoreCase))
                partFolder = System.IO.Path.GetDirectoryName(partFolder);
            if (partFolder != null) tabpage.SourcePartNumber = System.IO.Path.GetFileName(partFolder);
            switch (Extension)
            {
                case ".PDF":
                    PdfiumViewer.PdfViewer pdfViewer = new PdfiumViewer.PdfViewer();
                    tabpage.Type = CustomTools.VIEW_TYPE.pdf;
                    tabpage.Controls.Add(pdfViewer);
                    // PDFs are shown from a temp copy so the source file is not held open while
                    // previewed. RemoveTabPage deletes this copy when the tab closes; a PDF that
                    // cannot be read adds no tab, and its copy goes at once.
                    string tempFile = System.IO.Path.GetTempFileName();
                    try
                    {
                        // GetTempFileName has already created the file, so the copy must overwrite
                        // it.
                        System.IO.File.Copy(szfilepath, tempFile, true);
                        pdfViewer.Document = PdfiumViewer.PdfDocument.Load(tempFile);
                    }
                    catch (Exception)
                    {
                        System.IO.File.Delete(tempFile);
                        return false;
                    }
                    pdfViewer.Dock = DockStyle.Fill;
                    break;
                case ".JPG":
                case ".BMP":
                case ".PNG":
                case ".GIF":
                case ".TIFF":
                case ".JPEG":
                    SurferBuddy.Controls.ImagePane imagePane = new SurferBuddy.Controls.ImagePane();
                    try
                    {
                        // LoadImageWithoutLock leaves the file free. A null result, or an image
                        // that is not a Bitmap (the cast throws), returns false with no tab;
                        // FixRotate then turns the bitmap by its Orientation tag.
                        Image img = Global.LoadImageWithoutLock(szfilepath);
                        if (img == null) return false;
                        imagePane.Image = FixRotate((Bitmap)img);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                    tabpage.Type = CustomTools.VIEW_TYPE.image;
                    tabpage.Controls.Add(imagePane);
                    tabpage.SOURCEFILEPATH = szfilepath;
                    imagePane.Dock = DockStyle.Fill;
                    break;
                case ".DOC":
                case ".DOCX":
                    OfficeViewer word = new OfficeViewer();
                    tabpage.Type = CustomTools.VIEW_TYPE.word;
                    tabpage.Controls.Add(word);
                    word.Dock = DockStyle.Fill;
                    // The second argument names the Office application the viewer should use. Its
                    // success is not checked, so the tab is added either way.
                    word.LoadFile(szfilepath, "Word.Application");
                    break;
                case ".PPT":
                case ".PPTX":
                    OfficeViewer powerpoint = new OfficeViewer();
                    tabpage.Controls.Add(powerpoint);
                    tabpage.Type = CustomTools.VIEW_TYPE.powerpoint;
                    powerpoint.Dock = DockStyle.Fill;
                    powerpoint.LoadFile(szfilepath, "PowerPoint.Application");
                    break;
                case ".CSV":
                case ".XLS":
                case ".XLSX":
                    OfficeViewer excel = new OfficeViewer();
                    tabpage.Controls.Add(excel);
                    tabpage.Type = CustomTools.VIEW_TYPE.excel;
                    excel.Dock = DockStyle.Fill;
                    excel.LoadFile(szfilepath, "Excel.Application");
                    break;
                case ".DXF":
                    tabpage.Type = CustomTools.VIEW_TYPE.dxf;
                    // Files DxfEditorHost.CanEdit accepts open in the WebView2 DXF editor, which
                    // falls back to DxfViewer if the editor reports a load failure; other DXF
                    // files go straight to DxfViewer.
                    if (DxfEditorHost.CanEdit(szfilepath))
                    {
                        Microsoft.Web.WebView2.WinForms.WebView2 dxfView = new Microsoft.Web.WebView2.WinForms.WebView2();
                        AppPaths.UseWritableWebView2Folder(dxfView);
                        dxfView.Dock = DockStyle.Fill;
                        tabpage.Controls.Add(dxfView);
                        // StartDxfEditor is async void and returns at its first await, so the tab
                        // is added before the editor has loaded.
                        StartDxfEditor(tabpage, dxfView, szfilepath);
                    }
                    else
                    {
                        ShowOldDxfViewer(tabpage, szfilepath);
                    }
                    break;
                case ".CNC":
                case ".SVG":
                case ".PCD":
                case ".STL":
                case ".GCODE":
                case ".HYTXT":
                    // Loads synchronously; on failure a message is shown and no tab is added.
                    SurferBuddy.PreviewControls.ThreeDViewer v3d = new SurferBuddy.PreviewControls.ThreeDViewer();
                    if (v3d.LoadFile(szfilepath))
                    {
                        tabpage.Controls.Add(v3d);
                        tabpage.Type = CustomTools.VIEW_TYPE.threeD;
                        v3d.Dock = DockStyle.Fill;
                    }
                    else
                    {
                        MessageBox.Show("This file can't open!");
                        return false;
                    }
                    break;
                case ".NC":
                    CNCPreview cncPreview = new CNCPreview();
                    tabpage.Controls.Add(cncPreview);
                    tabpage.Type = CustomTools.VIEW_TYPE.info;
                    cncPreview.Dock = DockStyle.Fill;
                    cncPreview.Preview(szfilepath);
                    break;
                case ".MP4":
                    Microsoft.Web.WebView2.WinForms.WebView2 videoView = new Microsoft.Web.WebView2.WinForms.WebView2();
                    AppPaths.UseWritableWebView2Folder(videoView);
                    videoView.Dock = DockStyle.Fill;
                    tabpage.Controls.Add(videoView);
                    tabpage.Type = CustomTools.VIEW_TYPE.info;
                    // Like the HTML starter, this finishes after the tab is added: it maps the
                    // file's folder to a new host and navigates to the file.
                    StartVideoPreview(videoView, szfilepath);
                    break;
                case ".HTM":
                case ".HTML":
                    // PageForTemplate may return a different page to show. The editor bar and the
                    // preview both use the returned path, while SOURCEFILEPATH keeps the requested
                    // one, so duplicate checks still match it.
                    szfilepath = DiagramEditorHost.PageForTemplate(szfilepath);
                    Microsoft.Web.WebView2.WinForms.WebView2 htmlView = new Microsoft.Web.WebView2.WinForms.WebView2();
                    AppPaths.UseWritableWebView2Folder(htmlView);
                    htmlView.Dock = DockStyle.Fill;
                    tabpage.Controls.Add(htmlView);
                    AddDrawingEditorBar(tabpage, htmlView, szfilepath);
                    tabpage.Type = CustomTools.VIEW_TYPE.info;
                    StartHtmlPreview(htmlView, szfilepath);
                    break;
            }
            tabpage.ContextMenuStrip = CMSImabePreview;
            tabControl.TabPages.Add(tabpage);
            tabControl.SelectedIndex = tabControl.TabCount - 1;
            return true;
        }

        /// <summary>
        /// Rotates or flips the bitmap in place and returns the same instance. Without tag 0x0112
        /// it comes back untouched, and value 1 or anything outside 2..8 also leaves it as it is.
        /// </summary>
        private Bitmap FixRotate(Bitmap bmp)
        {
            // here we are loading an image with an Orientation header so we can correct any rotating
            // of the image. The Orientation are as follows (from Adobe spec)... :

            // Value  0th Row      0th Column
            //   1     top           left side
            //   2     top           right side
            //   3     bottom        right side
            //   4     bottom        left side
            //   5     left side     top
            //   6     right side    top
            //   7     right side    bottom
            //   8     left side     bottom

            // Orientation is tag value 0x0112, a SHORT of 1..8.

            var prop = bmp.PropertyItems.Select(x => x).FirstOrDefault(x => x.Id == 0x0112);
            if (prop == null) return bmp;
            // Either byte: Mono's libgdiplus hands the SHORT back in the file's own byte order.
            var value = prop.Value[0] | prop.Value[1];

            if (value == 2)
                bmp.RotateFlip(RotateFlipType.RotateNoneFlipX);

            if (value == 3)
                bmp.RotateFlip(RotateFlipType.Rotate180FlipNone);

            if (value == 4)
                bmp.RotateFlip(RotateFlipType.Rotate180FlipX);

            if (value == 5)
                bmp.RotateFlip(RotateFlipType.Rotate90FlipX);

            if (value == 6)
                bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);

            if (value == 7)
                bmp.RotateFlip(RotateFlipType.Rotate270FlipX);

            if (value == 8)
                bmp.RotateFlip(RotateFlipType.Rotate270FlipNone);
            return bmp;

        }

        /// <summary>
        /// Takes the text after the last dot, uppercased; a dot at index 0, or no dot at all, gives
        /// false. This list is kept apart from LoadFile's cases, so a new type has to be added to
        /// both.
        /// </summary>
        public bool QuickViewAvailable(string FullFilename)
        {
            int lastdot_index = FullFilename.LastIndexOf(".");
            if (lastdot_index < 1) return false;
            string Extension = FullFilename.Substring(lastdot_index).ToUpper();
            switch (Extension)
            {
                case ".PDF":
                case ".JPG":
                case ".PPT":
                case ".MP4":
                case ".BMP":
                case ".PNG":
                case ".CNC":
                case ".GIF":
                case ".TIFF":
                case ".DOC":
                case ".XLS":
                case ".DXF":
                case ".SVG":
                case ".PCD":
                case ".STL":
                case ".HTM":
                case ".JPEG":
                case ".DOCX":
                case ".PPTX":
                case ".XLSX":
                case ".HTML":
                case ".GCODE":
                case ".HYTXT":
                case ".NC":
                    return true;

                default:
                    return false;

            }
        }

        /// <summary>
        /// Adds a top bar of edit buttons when the drawing has editors or a diagram, and nothing
        /// otherwise. Pressing an edit button hides all edit buttons and shows Back; Back asks
        /// LeaveDrawingEditor first, then restores the buttons and reloads the drawing.
        /// BringToFront puts the Fill-docked view last in docking order, so it fills the space the
        /// Top bar leaves.
        /// </summary>
        private void AddDrawingEditorBar(Control tabPage, Microsoft.Web.WebView2.WinForms.WebView2 htmlView, string drawingPath)
        {
            string docNumber;
            List<string> editors = DrawingEditorHost.FindEditors(drawingPath, out docNumber);
            string diagramPath = DiagramEditorHost.FindDiagram(drawingPath, out string diagramNumber);
            if (diagramPath != null && !System.IO.File.Exists(System.IO.Path.Combine(
                DiagramEditorHost.EditorFolder, "sb_diagram_editor.html")))
            {
                diagramPath = null; // editor files missing, stay a plain viewer
            }
            if (diagramPath != null)
            {
                editors.Clear(); // a diagram page is edited only with its own editor
            }
            if (editors.Count == 0 && diagramPath == null)
            {
                return;
            }

            FlowLayoutPanel bar = new FlowLayoutPanel();
            bar.Dock = DockStyle.Top;
            bar.AutoSize = true;
            bar.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            bar.WrapContents = true;
            bar.BackColor = Color.FromArgb(29, 35, 48);
            bar.Padding = new Padding(4, 3, 4, 3);

            List<Button> editButtons = new List<Button>();
            Button backButton = MakeEditorBarButton("Back to drawing");
            backButton.Visible = false;
            // If the editor will not close (a build running, or unsaved changes kept), the buttons
            // stay as they are.
            backButton.Click += delegate
            {
                if (!LeaveDrawingEditor(htmlView))
                {
                    return;
                }
                backButton.Visible = false;
                foreach (Button button in editButtons)
                {
                    button.Visible = true;
                }
                ShowDrawing(htmlView, drawingPath);
            };

            foreach (string editor in editors)
            {
                Button editButton = MakeEditorBarButton(DrawingEditorHost.EditorLabel(editor, docNumber));
                string editorToOpen = editor;
                editButton.Click += delegate
                {
                    // A view whose core is not created yet ignores the click.
                    if (htmlView.CoreWebView2 == null)
                    {
                        return;
                    }
                    OpenDrawingEditor(htmlView, editorToOpen, docNumber);
                    foreach (Button button in editButtons)
                    {
                        button.Visible = false;
                    }
                    backButton.Visible = true;
                };
                editButtons.Add(editButton);
                bar.Controls.Add(editButton);
            }
            if (diagramPath != null)
            {
                Button diagramButton = MakeEditorBarButton("Edit diagram " + diagramNumber);
                diagramButton.Click += delegate
                {
                    if (htmlView.CoreWebView2 == null)
                    {
                        return;
                    }
                    OpenDiagramEditor(htmlView, diagramPath, diagramNumber);
                    foreach (Button button in editButtons)
                    {
                        button.Visible = false;
                    }
                    backButton.Visible = true;
                };
                editButtons.Add(diagramButton);
                bar.Controls.Add(diagramButton);
            }
            bar.Controls.Add(backButton);
            tabPage.Controls.Add(bar);
            htmlView.BringToFront();
            // When the view goes, editor entries whose core went with it are dropped.
            htmlView.Disposed += delegate { ForgetClosedEditors(); };
        }

        /// <summary>
        /// Finds dead cores by reading Source, which throws for a core whose view is gone; that
        /// entry is then removed. Removals are collected first because a Dictionary cannot change
        /// while its keys are enumerated.
        /// </summary>
        private void ForgetClosedEditors()
        {
            List<Microsoft.Web.WebView2.Core.CoreWebView2> closedCores = new List<Microsoft.Web.WebView2.Core.CoreWebView2>();
            foreach (Microsoft.Web.WebView2.Core.CoreWebView2 core in drawingEditors.Keys)
            {
                try
                {
                    string probe = core.Source;
                }
                catch (Exception)
                {
                    closedCores.Add(core);
                }
            }
            foreach (Microsoft.Web.WebView2.Core.CoreWebView2 core in closedCores)
            {
                drawingEditors.Remove(core);
            }
        }

        private Button MakeEditorBarButton(string caption)
        {
            return new Button
            {
                Text = caption,
                AutoSize = true,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(21, 101, 192),
                ForeColor = Color.White,
                TabStop = false
            };
        }

        /// <summary>
        /// Maps a new host to the editor file's folder and registers a DrawingEditorHost for the
        /// core, then navigates with ?sbhost=1. Registering before Navigate means the first message
        /// from the new page already finds its host.
        /// </summary>
        private void OpenDrawingEditor(Microsoft.Web.WebView2.WinForms.WebView2 htmlView, string editorPath, string docNumber)
        {
            Microsoft.Web.WebView2.Core.CoreWebView2 core = htmlView.CoreWebView2;
            string host = "sbdraw" + htmlPreviewSerial + ".local";
            htmlPreviewSerial++;
            core.SetVirtualHostNameToFolderMapping(host, System.IO.Path.GetDirectoryName(editorPath),
                Microsoft.Web.WebView2.Core.CoreWebView2HostResourceAccessKind.Allow);
            drawingEditors[core] = new DrawingEditorHost(core, editorPath, docNumber, this);
            core.Navigate("https://" + host + "/" + Uri.EscapeDataString(System.IO.Path.GetFileName(editorPath)) + "?sbhost=1");
        }

        /// <summary>
        /// Same pattern for the diagram editor in EditorFolder. The two static callbacks on
        /// DiagramEditorHost, one reading the component folder setting and one writing part
        /// properties, are set before the page can send its first message.
        /// </summary>
        private void OpenDiagramEditor(Microsoft.Web.WebView2.WinForms.WebView2 htmlView, string diagramPath, string docNumber)
        {
            Microsoft.Web.WebView2.Core.CoreWebView2 core = htmlView.CoreWebView2;
            string host = "sbdiag" + htmlPreviewSerial + ".local";
            htmlPreviewSerial++;
            core.SetVirtualHostNameToFolderMapping(host, DiagramEditorHost.EditorFolder,
                Microsoft.Web.WebView2.Core.CoreWebView2HostResourceAccessKind.Allow);
            DiagramEditorHost.ComponentFolderSource = delegate ()
            {
                return RegSettings.SurferBuddy["ComponentFolder"];
            };
            DiagramEditorHost.WritePartProperties = frmMain.SerializeArray;
            drawingEditors[core] = new DiagramEditorHost(core, diagramPath, docNumber, this);
            core.Navigate("https://" + host + "/sb_diagram_editor.html" + EditorVersionQuery("sb_diagram_editor.html"));
        }

        /// <summary>
        /// Returns ?v= followed by the file's last write time in UTC ticks, so a changed editor
        /// file gets a new URL and an earlier cached copy is not used; a missing file adds no
        /// query.
        /// </summary>
        private static string EditorVersionQuery(string editorFile)
        {
            string editorFull = System.IO.Path.Combine(DiagramEditorHost.EditorFolder, editorFile);
            if (!System.IO.File.Exists(editorFull))
            {
                return "";
            }
            return "?v=" + System.IO.File.GetLastWriteTimeUtc(editorFull).Ticks
                .ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Adds a DxfViewer to the page if it loads the file. Otherwise the viewer is disposed, a
        /// message is shown, and the page is left without a viewer.
        /// </summary>
        private void ShowOldDxfViewer(Control tabPage, string filePath)
        {
            DxfViewer viewer = new DxfViewer();
            if (viewer.LoadFile(filePath))
            {
                tabPage.Controls.Add(viewer);
                viewer.Dock = DockStyle.Fill;
            }
            else
            {
                viewer.Dispose();
                MessageBox.Show("This file can't open!");
            }
        }

        /// <summary>
        /// Creates the core, turns off its zoom controls and pinch zoom, maps a new host to
        /// EditorFolder and loads sb_dxf_editor.html with a ?v= query. The DxfEditorHost is
        /// registered before Navigate so it gets the page's messages. This view is not added to
        /// htmlPreviewViews, so the wheel hook leaves Ctrl+wheel over it alone.
        /// </summary>
        private async void StartDxfEditor(Control tabPage, Microsoft.Web.WebView2.WinForms.WebView2 dxfView, string filePath)
        {
            try
            {
                await dxfView.EnsureCoreWebView2Async(null, null);
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
                return;
            }
            // The tab may have closed while the core was being created.
            if (dxfView.IsDisposed || dxfView.CoreWebView2 == null)
            {
                return;
            }
            Microsoft.Web.WebView2.Core.CoreWebView2 core = dxfView.CoreWebView2;
            core.Settings.IsZoomControlEnabled = false;
            core.Settings.IsPinchZoomEnabled = false;
            core.WebMessageReceived += HtmlPreview_WebMessageReceived;
            string host = "sbdxf" + htmlPreviewSerial + ".local";
            htmlPreviewSerial++;
            core.SetVirtualHostNameToFolderMapping(host, DiagramEditorHost.EditorFolder,
                Microsoft.Web.WebView2.Core.CoreWebView2HostResourceAccessKind.Allow);
            DxfEditorHost editor = new DxfEditorHost(core, filePath);
            editor.LoadFailed = delegate (string reason)
            {
                // The module could not load: swap in the classic viewer.
                drawingEditors.Remove(core);
                // A view already disposed means the tab has closed, so no classic viewer is added.
                if (dxfView.IsDisposed)
                {
                    return;
                }
                tabPage.Controls.Remove(dxfView);
                dxfView.Dispose();
                ShowOldDxfViewer(tabPage, filePath);
            };
            drawingEditors[core] = editor;
            dxfView.Disposed += delegate { ForgetClosedEditors(); };
            core.Navigate("https://" + host + "/sb_dxf_editor.html" + EditorVersionQuery("sb_dxf_editor.html"));
        }

        /// <summary>
        /// Asks once for each web view child that has a registered editor with unsaved changes. No
        /// keeps the tab open; Yes drops that editor entry. The prompt uses the file name from
        /// SourceFilePath, or the tab text when that is empty.
        /// </summary>
        private bool ConfirmCloseEditor(Control tab)
        {
            foreach (Control control in tab.Controls)
            {
                Microsoft.Web.WebView2.WinForms.WebView2 view = control as Microsoft.Web.WebView2.WinForms.WebView2;
                IQuickViewEditor editor;
                if (view != null && !view.IsDisposed && view.CoreWebView2 != null
                    && drawingEditors.TryGetValue(view.CoreWebView2, out editor) && editor.PageDirty)
                {
                    CustomTools.PreviewTabPage previewTab = tab as CustomTools.PreviewTabPage;
                    string pageName = previewTab != null && !string.IsNullOrEmpty(previewTab.SourceFilePath)
                        ? System.IO.Path.GetFileName(previewTab.SourceFilePath)
                        : tab.Text;
                    DialogResult answer = MessageBox.Show(this,
                        pageName + " has unsaved changes. Close it without saving?",
                        "Quick View", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (answer != DialogResult.Yes)
                    {
                        return false;
                    }
                    drawingEditors.Remove(view.CoreWebView2);
                }
            }
            return true;
        }

        /// <summary>
        /// True when there is no editor to leave. False while a build is running, or when the user
        /// keeps unsaved changes. On true the entry is removed, so messages from the reloaded
        /// drawing no longer reach the editor.
        /// </summary>
        private bool LeaveDrawingEditor(Microsoft.Web.WebView2.WinForms.WebView2 htmlView)
        {
            Microsoft.Web.WebView2.Core.CoreWebView2 core = htmlView.CoreWebView2;
            IQuickViewEditor editor;
            if (core == null || !drawingEditors.TryGetValue(core, out editor))
            {
                return true;
            }
            if (editor.BuildRunning)
            {
                MessageBox.Show(this, "The drawing build is still running. Wait for it to finish.", "Edit drawing");
                return false;
            }
            if (editor.PageDirty && MessageBox.Show(this,
                    "The drawing has unsaved changes. Leave the editor without saving?",
                    "Edit drawing", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return false;
            }
            drawingEditors.Remove(core);
            return true;
        }

        /// <summary>
        /// Returns to the drawing under a new host mapped to its folder; nothing happens if the
        /// core is not created yet.
        /// </summary>
        private void ShowDrawing(Microsoft.Web.WebView2.WinForms.WebView2 htmlView, string drawingPath)
        {
            Microsoft.Web.WebView2.Core.CoreWebView2 core = htmlView.CoreWebView2;
            if (core == null)
            {
                return;
            }
            string host = "sbhtml" + htmlPreviewSerial + ".local";
            htmlPreviewSerial++;
            core.SetVirtualHostNameToFolderMapping(host, System.IO.Path.GetDirectoryName(drawingPath),
                Microsoft.Web.WebView2.Core.CoreWebView2HostResourceAccessKind.Allow);
            core.Navigate("https://" + host + "/" + Uri.EscapeDataString(System.IO.Path.GetFileName(drawingPath)));
        }

        /// <summary>
        /// Creates the core, then serves the video's folder under a new host and navigates to the
        /// file. EscapeDataString keeps spaces and # in the name from breaking the URL. A failure
        /// to create the core is shown in a message box.
        /// </summary>
        private async void StartVideoPreview(Microsoft.Web.WebView2.WinForms.WebView2 videoView, string filePath)
        {
            try
            {
                await videoView.EnsureCoreWebView2Async(null, null);
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
                return;
            }
            if (videoView.IsDisposed || videoView.CoreWebView2 == null)
            {
                return;
            }
            string folder = System.IO.Path.GetDirectoryName(filePath);
            string fileName = System.IO.Path.GetFileName(filePath);
            string host = "sbhtml" + htmlPreviewSerial + ".local";
            htmlPreviewSerial++;
            videoView.CoreWebView2.SetVirtualHostNameToFolderMapping(
                host,
                folder,
                Microsoft.Web.WebView2.Core.CoreWebView2HostResourceAccessKind.Allow);
            videoView.CoreWebView2.Navigate("https://" + host + "/" + Uri.EscapeDataString(fileName));
        }

        /// <summary>
        /// The view is tracked for the wheel hook, handlers are attached and built-in zoom and
        /// pinch are turned off, so only the script's zoom applies. Both scripts are registered
        /// before Navigate, so the first document already runs them.
        /// </summary>
        private async void StartHtmlPreview(Microsoft.Web.WebView2.WinForms.WebView2 htmlView, string filePath)
        {
            try
            {
                await htmlView.EnsureCoreWebView2Async(null, null);
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
                return;
            }

            if (htmlView.IsDisposed || htmlView.CoreWebView2 == null)
            {
                return;
            }
            TrackHtmlPreview(htmlView);
            string folder = System.IO.Path.GetDirectoryName(filePath);
            string fileName = System.IO.Path.GetFileName(filePath);
            string hostName = "sbhtml" + htmlPreviewSerial + ".local";
            htmlPreviewSerial++;

            // Top-level and frame navigations are both checked for balloon links.
            htmlView.CoreWebView2.NavigationStarting += HtmlPreview_NavigationStarting;
            htmlView.CoreWebView2.FrameNavigationStarting += HtmlPreview_NavigationStarting;
            htmlView.CoreWebView2.WebMessageReceived += HtmlPreview_WebMessageReceived;
            htmlView.CoreWebView2.Settings.IsZoomControlEnabled = false;
            htmlView.CoreWebView2.Settings.IsPinchZoomEnabled = false;
            // The zoom script leaves pages whose root has data-sb-view set to 3d or editor to
            // their own handling.
            await htmlView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(HtmlZoomPanScript);
            await htmlView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(BalloonClickScript);
            htmlView.CoreWebView2.SetVirtualHostNameToFolderMapping(
                hostName,
                folder,
                Microsoft.Web.WebView2.Core.CoreWebView2HostResourceAccessKind.Allow);
            htmlView.CoreWebView2.Navigate(
                "https://" + hostName + "/" + Uri.EscapeDataString(fileName));
        }

        /// <summary>
        /// Cancels a navigation to a balloon URL (see TryReadBalloonPart) and selects that part
        /// instead; every other navigation goes ahead.
        /// </summary>
        private void HtmlPreview_NavigationStarting(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs args)
        {
            string partNumber;
            if (!TryReadBalloonPart(args.Uri, out partNumber))
            {
                return;
            }
            args.Cancel = true;
            SelectBalloonPart(partNumber);
        }

        /// <summary>
        /// String messages are handled in order. A registered editor for the sending core gets
        /// first refusal. A message starting 'sb3d ' is written whole to
        /// SurferBuddy.explosion3d.txt in the temp folder, replacing the last one, with write
        /// errors ignored. Anything else is tried as a balloon URL.
        /// </summary>
        private void HtmlPreview_WebMessageReceived(object sender, Microsoft.Web.WebView2.Core.CoreWebView2WebMessageReceivedEventArgs args)
        {
            string message;
            try
            {
                message = args.TryGetWebMessageAsString();
            }
            catch (ArgumentException)
            {
                return; // a JSON message, not a string
            }
            Microsoft.Web.WebView2.Core.CoreWebView2 core = sender as Microsoft.Web.WebView2.Core.CoreWebView2;
            IQuickViewEditor editor;
            if (core != null && drawingEditors.TryGetValue(core, out editor) && editor.HandleMessage(message))
            {
                return;
            }
            if (message != null && message.StartsWith("sb3d "))
            {
                try
                {
                    System.IO.File.WriteAllText(
                        System.IO.Path.Combine(System.IO.Path.GetTempPath(), "SurferBuddy.explosion3d.txt"), message);
                }
                catch (Exception)
                {
                }
                return;
            }
            string partNumber;
            if (!TryReadBalloonPart(message, out partNumber))
            {
                return;
            }
            SelectBalloonPart(partNumber);
        }

        /// <summary>
        /// Uses the form hosting the panel, and does nothing when that is not frmMain. A call from
        /// another thread is moved to the form's thread with BeginInvoke.
        /// </summary>
        private void SelectBalloonPart(string partNumber)
        {
            frmMain mainForm = FindForm() as frmMain;
            if (mainForm == null)
            {
                return;
            }
            if (mainForm.InvokeRequired)
            {
                mainForm.BeginInvoke(new Action(() => mainForm.SelectPartFromDataBase(partNumber)));
                return;
            }
            mainForm.SelectPartFromDataBase(partNumber);
        }

        public static bool TryReadBalloonPart(string uriText, out string partNumber)
        {
            partNumber = null;
            Uri uri;
            if (!Uri.TryCreate(uriText, UriKind.Absolute, out uri))
            {
                return false;
            }
            if (!string.Equals(uri.Host, "127.0.0.1", StringComparison.OrdinalIgnoreCase) || uri.Port != 47647)
            {
                return false;
            }
            if (!uri.AbsolutePath.Equals("/select", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            string query = uri.Query.StartsWith("?") ? uri.Query.Substring(1) : uri.Query;
            foreach (string pair in query.Split('&'))
            {
                int equal = pair.IndexOf('=');
                // Pairs with no '=' or an empty key are skipped.
                if (equal <= 0)
                {
                    continue;
                }
                if (!Uri.UnescapeDataString(pair.Substring(0, equal)).Equals("part", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                string candidate = Uri.UnescapeDataString(pair.Substring(equal + 1)).Trim();
                if (candidate.Length < 3)
                {
                    return false;
                }
                if (candidate.Contains(".."))
                {
                    return false;
                }
                if (candidate.IndexOf('\\') >= 0 || candidate.IndexOf('/') >= 0 || candidate.IndexOf(':') >= 0)
                {
                    return false;
                }
                partNumber = candidate;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates the Pictures folder under the application base directory if needed and returns
        /// the path of PictureN.jpg in it; index 3 gives Picture3.jpg.
        /// </summary>
        public string GetPicturePath(int index)
        {
            string dirpath = AppDomain.CurrentDomain.BaseDirectory + "Pictures";
            if (!System.IO.Directory.Exists(dirpath))
                System.IO.Directory.CreateDirectory(dirpath);
            return dirpath + "\\" + "Picture" + index + ".jpg";
        }
        /// <summary>
        /// Shows an image that may have no file behind it. If Tag is null or names a missing file,
        /// the image is saved and its Tag set; otherwise Tag is the path. A path already open just
        /// activates that tab. The pane gets a clone, so the image passed in stays with the caller.
        /// </summary>
        public void AddImage(Image ImageToAdd)
        {
            string filename = "";
            //only for in memory image (ID.Tag is null) or file no longer exists... save to temp location
            if (ImageToAdd.Tag == null || !System.IO.File.Exists(((ImageToAdd.Tag != null) ? ImageToAdd.Tag.ToString() : "")))
            {
                try
                {
                    // An in-memory image is saved as Pictures\PictureN.jpg next to the executable,
                    // where N counts the in-memory images added so far, so no picture a tab still
                    // shows is written over. Its Tag is then set to that path. A save failure adds
                    // no tab.
                    filename = GetPicturePath(pictureSerial);
                    pictureSerial++;
                    ImageToAdd.Tag = filename;
                    ImageToAdd.Save(filename, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
                catch (Exception) { return; }
            }
            else
            {
                filename = ImageToAdd.Tag.ToString();
            }
            if (CheckDuplicate(filename)) return;
            // Full file name plus four spaces; unlike LoadFile, the name is not shortened.
            string tabFileName = System.IO.Path.GetFileName(filename) + "    ";
            CustomTools.PreviewTabPage tabpage = new CustomTools.PreviewTabPage(tabFileName);
            tabpage.Tag = tabFileName;//save needed info to this tab
            tabpage.SOURCEFILEPATH = filename;
            SurferBuddy.Controls.ImagePane imagePane = new SurferBuddy.Controls.ImagePane();
            imagePane.Image = (Bitmap)ImageToAdd.Clone();
            imagePane.ContextMenuStrip = CMSImabePreview;
            tabpage.Controls.Add(imagePane);
            tabpage.Tag = tabFileName;//save needed info to this tab
            imagePane.Dock = DockStyle.Fill;
            tabControl.TabPages.Add(tabpage);
            tabControl.SelectedIndex = tabControl.TabCount - 1;
        }
        //get image being displayed so we can save or copy to clipboard
        public void GetImagebeingDisplayed(TabPage selectTab = null)
        {
            // Copies the given tab's area (by default the selected tab's) from the screen, not
            // from its content. Anything covering that area is captured too. The result stays in
            // MemoryImage for the gallery call that follows.
            selectTab = selectTab ?? tabControl.SelectedTab;
            Graphics captureGraphics = selectTab.CreateGraphics();
            Size s = new Size(selectTab.Width, selectTab.Height);
            // The bitmap is sized to the tab and made compatible with its graphics; PointToScreen
            // turns the tab's client origin into the screen point the copy starts from.
            MemoryImage = new Bitmap(s.Width, s.Height, captureGraphics);
            Graphics memoryGraphics = Graphics.FromImage(MemoryImage);
            Point sourcePoint = new Point(0, 0);
            Point destinationPoint = selectTab.PointToScreen(sourcePoint);
            memoryGraphics.CopyFromScreen(destinationPoint.X, destinationPoint.Y, 0, 0, s, CopyPixelOperation.SourceCopy);
            // The capture always goes to the clipboard too, so Add to Gallery also replaces what
            // the clipboard held.
            Clipboard.SetImage(MemoryImage);
        }
        //get the image being displayed and save to clipboard
        private void TSMICopyImageToClipBoard_Click(object sender, EventArgs e)
        {
            // Captures the tab the menu was opened on (null falls back to the selected tab), then
            // plays a sound to confirm.
            GetImagebeingDisplayed(MenuTabPage(sender));
            System.Media.SystemSounds.Exclamation.Play();
        }
        //User Pressed Key... Ctrl-W or Ctrl-F4 to close tab
        private void tabControl_KeyUp(object sender, KeyEventArgs e)
        {
            // Ctrl+W or Ctrl+F4 closes the selected home tab through RemoveTabPage, so a dirty
            // editor still gets its prompt.
            switch (e.KeyCode)
            {
                //Ctrl-W (write) close current TAB
                case Keys.W:
                case Keys.F4:
                    if ((e.Modifiers & Keys.Control) == Keys.Control)
                    {
                        if (tabControl.SelectedTab != null)
                        {
                            RemoveTabPage((CustomTools.PreviewTabPage)tabControl.SelectedTab);
                        }
                    }
                    break;

            }
        }


        private void tabControl_ControlRemoved(object sender, ControlEventArgs e)
        {
            if (e.Control.Controls.Count == 0) return;
            e.Control.Controls[0].Dispose();  //dispose of tabpage content
        }


        /// <summary>
        /// Uses the tab the menu was opened on, or the selected home tab.
        /// </summary>
        private void TSMIOpenFileLocation_Click(object sender, EventArgs e)
        {
            CustomTools.PreviewTabPage tabPage =
                MenuTabPage(sender) ?? tabControl.SelectedTab as CustomTools.PreviewTabPage;
            if (tabPage == null)
            {
                return;
            }
            OpenFileLocation(tabPage.SOURCEFILEPATH);
        }

        /// <summary>
        /// Walks up from the menu's SourceControl to the nearest PreviewTabPage. The menu may open
        /// on a pane inside a tab (AddImage) or on the tab itself (LoadFile), in the home strip or
        /// a float window. Returns null when the sender is not an item of a ContextMenuStrip or no
        /// tab encloses the source.
        /// </summary>
        private static CustomTools.PreviewTabPage MenuTabPage(object menuItemSender)
        {
            ToolStripItem item = menuItemSender as ToolStripItem;
            ContextMenuStrip menu = item != null ? item.Owner as ContextMenuStrip : null;
            Control source = menu != null ? menu.SourceControl : null;
            while (source != null && !(source is CustomTools.PreviewTabPage))
            {
                source = source.Parent;
            }
            return source as CustomTools.PreviewTabPage;
        }

        /// <summary>
        /// For an existing file, Explorer opens with the file selected. Otherwise its folder is
        /// opened if it exists, or a message names the missing folder. Errors starting Explorer are
        /// shown rather than thrown, and a null or blank path does nothing.
        /// </summary>
        public static void OpenFileLocation(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return;
            }
            try
            {
                if (System.IO.File.Exists(filePath))
                {
                    System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + filePath + "\"");
                    return;
                }
                string folder = System.IO.Path.GetDirectoryName(filePath);
                if (System.IO.Directory.Exists(folder))
                {
                    System.Diagnostics.Process.Start("explorer.exe", "\"" + folder + "\"");
                }
                else
                {
                    MessageBox.Show("This folder does not exist:\n" + folder, "Open file location");
                }
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message, "Open file location");
            }
        }

        /// <summary>
        /// Each dropped path goes through LoadFile in order, so one already open just activates its
        /// tab; the results are ignored.
        /// </summary>
        private void tabControl_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(DataFormats.FileDrop) is string[] aFiles)
                foreach (String aFile in aFiles)
                    LoadFile(aFile);
        }
        /// <summary>
        /// Only file drops are accepted, and only as copies.
        /// </summary>
        private void tabControl_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.Copy;
            else
                e.Effect = DragDropEffects.None;
        }
        /// <summary>
        /// A Shift+left drag offers the selected tab's source file to any drop target as a copy.
        /// BeginTabTear returns at once under Shift, so a tear and a file drag never both start,
        /// and no file drag starts while a tear is active.
        /// </summary>
        private void tabControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            if ((ModifierKeys & Keys.Shift) != Keys.Shift) return;//only shift-drag copies the file out
            if (activeTear != null)
            {
                return;
            }
            CustomTools.PreviewTabPage tabpage = tabControl.SelectedTab as CustomTools.PreviewTabPage;
            if (tabpage == null || string.IsNullOrEmpty(tabpage.SOURCEFILEPATH)) return;
            string[] fileNames = new string[] { tabpage.SOURCEFILEPATH };
            tabControl.DoDragDrop(new DataObject(DataFormats.FileDrop, fileNames), DragDropEffects.Copy);
        }
        private void sendFileToUSBMemoryStickToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The tab the menu was opened on, which may be in a float window; with no tab, the
            // null path copies nothing.
            string FullFileNameToCopy = (MenuTabPage(sender) ?? tabControl.SelectedTab as CustomTools.PreviewTabPage)?.SOURCEFILEPATH;
            copyFileToFirstUSBDrive(FullFileNameToCopy);
        }
        /// <summary>
        /// Copies to the root of the first ready removable drive, or asks for a folder when there
        /// is none. An existing target is replaced only on Yes; No or Cancel stops. A missing
        /// source returns at once.
        /// </summary>
        public void copyFileToFirstUSBDrive(string FullFileNameToCopy)
        {
            if(!System.IO.File.Exists(FullFileNameToCopy)) return;
            string FileNameOnly = System.IO.Path.GetFileName(FullFileNameToCopy);
            var allDrives = System.IO.DriveInfo.GetDrives().Where(drive => drive.IsReady && drive.DriveType == System.IO.DriveType.Removable);
            string szDestFolderAndFileName;
            if (allDrives.Count() == 0)
            {
                MessageBox.Show("No USB Jump Drive Found, please browse and select");
                FolderBrowserDialog folderDlg = new FolderBrowserDialog();
                folderDlg.Description = "Please select another path";
                if (folderDlg.ShowDialog() != DialogResult.OK)
                    return;//none... just return;
                szDestFolderAndFileName = folderDlg.SelectedPath + "\\" + FileNameOnly;
            }
            else
            {
                // A drive's root text ends with a separator, so E:\ and report.pdf give
                // E:\report.pdf.
                szDestFolderAndFileName = allDrives.ElementAt(0).RootDirectory.ToString() + FileNameOnly;
            }
            if (System.IO.File.Exists(szDestFolderAndFileName))
            {
                if (MessageBox.Show("FileExiston UsbDrive:" + szDestFolderAndFileName + "\nDo you want to write over existing file?",
                     "Y/N", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) != DialogResult.Yes)
                    return;
                System.IO.File.Delete(szDestFolderAndFileName);
            }
            System.IO.File.Copy(FullFileNameToCopy, szDestFolderAndFileName);
        }
        private void QuickViewPanel_ControlRemoved(object sender, ControlEventArgs e)
        {
        }

        /// <summary>
        /// Closes home and floating tabs alike.
        /// </summary>
        private void toolStripMenuItemCloseAllImages_Click(object sender, EventArgs e)
        {
            CloseAllTabs();
        }

        /// <summary>
        /// Zips the source file of every home tab (floating tabs are left out) into images.zip in
        /// the current working directory, copies it like a single file, then deletes it.
        /// </summary>
        private void sendAllFilesToUSBMemoryStickToolStripMenuItem_Click(object sender, EventArgs e)
        {
            List<System.IO.FileInfo> files = new List<System.IO.FileInfo>();
            foreach (CustomTools.PreviewTabPage tab in tabControl.TabPages)
            {
                files.Add(new System.IO.FileInfo(tab.SOURCEFILEPATH));
            }
            FileTool.ZipFiles(files.ToArray(), "images.zip");
            copyFileToFirstUSBDrive("images.zip");
            System.IO.File.Delete("images.zip");
        }

        /// <summary>
        /// Captures the tab's screen area into MemoryImage and passes it to SendToGallery with the
        /// tab's source path and part number.
        /// </summary>
        private void TSMIAddToGallery_Click(object sender, EventArgs e)
        {
            CustomTools.PreviewTabPage preview = MenuTabPage(sender) ?? (CustomTools.PreviewTabPage)tabControl.SelectedTab;
            GetImagebeingDisplayed(preview);
            SendToGallery?.Invoke(new GalleryImage(MemoryImage, preview.SourceFilePath, preview.SourcePartNumber, ""));
        }
        /// <summary>
        /// Home tabs are copied to an array first because RemoveTabPage changes TabPages; float
        /// windows are then handled from a copy of floatWindows. A tab whose editor prompt is
        /// answered No stays open.
        /// </summary>
        public void CloseAllTabs()
        {
            CustomTools.PreviewTabPage[] tabs = new CustomTools.PreviewTabPage[tabControl.TabPages.Count];
            for (int i = 0; i < tabControl.TabPages.Count; i++)
            {
                tabs[i] = tabControl.TabPages[i] as CustomTools.PreviewTabPage;
            }
            for (int i = 0; i < tabs.Length; i++)
            {
                if (tabs[i] != null)
                {
                    RemoveTabPage(tabs[i]);
                }
            }
            QuickViewFloatWindow[] floats = floatWindows.ToArray();
            for (int i = 0; i < floats.Length; i++)
            {
                if (floats[i].Page != null)
                {
                    RemoveTabPage(floats[i].Page);
                }
            }
        }

        /// <summary>
        /// Puts Redock all and a separator at the top of the content menu, builds the header menu
        /// with Open file location and Redock all, and creates the hidden orange bar. SendToBack
        /// gives the Top-docked bar the first docking slot, so the Fill-docked tabControl takes the
        /// space below it.
        /// </summary>
        private void BuildRedockMenu()
        {
            imageRedockAllItem = new ToolStripMenuItem("Redock all floating tabs");
            imageRedockAllItem.Name = "redockAllFloatingTabsItem";
            imageRedockAllItem.Click += RedockAllFloatingTabs_Click;
            CMSImabePreview.Items.Insert(0, new ToolStripSeparator());
            CMSImabePreview.Items.Insert(0, imageRedockAllItem);
            CMSImabePreview.Opening += ImageMenu_Opening;

            redockAllItem = new ToolStripMenuItem("Redock all floating tabs");
            redockAllItem.Name = "redockAllFloatingTabsStripItem";
            redockAllItem.Click += RedockAllFloatingTabs_Click;
            redockMenu = new ContextMenuStrip(components);
            redockMenu.Font = CMSImabePreview.Font;
            headerOpenLocationItem = new ToolStripMenuItem("Open file location");
            headerOpenLocationItem.Name = "headerOpenFileLocationItem";
            headerOpenLocationItem.Image = Properties.Resources.open_32x32;
            headerOpenLocationItem.Click += delegate { OpenFileLocation(headerMenuFilePath); };
            redockMenu.Items.Add(headerOpenLocationItem);
            redockMenu.Items.Add(redockAllItem);
            redockMenu.Opening += RedockMenu_Opening;
            redockFont = new Font(Font.FontFamily, 11, FontStyle.Bold);
            redockAllButton = new Button();
            redockAllButton.Name = "redockAllButton";
            redockAllButton.Text = "Redock all floating tabs";
            redockAllButton.Dock = DockStyle.Top;
            // Replaced by a DPI-scaled 44 once the handle exists.
            redockAllButton.Height = 44;
            redockAllButton.FlatStyle = FlatStyle.Flat;
            redockAllButton.BackColor = Color.FromArgb(250, 170, 68);
            redockAllButton.Font = redockFont;
            redockAllButton.Margin = new Padding(0);
            redockAllButton.TabStop = false;
            redockAllButton.Visible = false;
            redockAllButton.Click += RedockAllFloatingTabs_Click;
            Controls.Add(redockAllButton);
            redockAllButton.SendToBack();
        }

        /// <summary>
        /// Both menus check on each opening whether anything floats, and enable Redock all only
        /// then.
        /// </summary>
        private void ImageMenu_Opening(object sender, System.ComponentModel.CancelEventArgs openingArgs)
        {
            imageRedockAllItem.Enabled = floatWindows.Count > 0;
        }

        private void RedockMenu_Opening(object sender, System.ComponentModel.CancelEventArgs openingArgs)
        {
            redockAllItem.Enabled = floatWindows.Count > 0;
        }

        private void RedockAllFloatingTabs_Click(object sender, EventArgs clickArgs)
        {
            DockAllFloatingTabs();
        }

        /// <summary>
        /// Cancels any tear in progress, then docks each window that is not disposed, working from
        /// a snapshot because DockFloatingPage removes windows from floatWindows.
        /// </summary>
        public void DockAllFloatingTabs()
        {
            HookOwnerForm();
            if (activeTear != null)
            {
                activeTear.Cancel();
            }
            QuickViewFloatWindow[] windows = floatWindows.ToArray();
            for (int i = 0; i < windows.Length; i++)
            {
                if (!windows[i].IsDisposed)
                {
                    DockFloatingPage(windows[i]);
                }
            }
        }

        /// <summary>
        /// Shows the header menu at the click point. The first header rectangle that contains the
        /// point supplies the path for Open file location, which is disabled when the click missed
        /// every PreviewTabPage header or anchor is not a TabControl.
        /// </summary>
        internal void ShowRedockMenu(Control anchor, Point clientPoint)
        {
            if (anchor == null || redockMenu == null)
            {
                return;
            }
            redockAllItem.Enabled = floatWindows.Count > 0;
            headerMenuFilePath = null;
            TabControl tabs = anchor as TabControl;
            if (tabs != null)
            {
                for (int i = 0; i < tabs.TabCount; i++)
                {
                    if (!tabs.GetTabRect(i).Contains(clientPoint))
                    {
                        continue;
                    }
                    CustomTools.PreviewTabPage tab = tabs.TabPages[i] as CustomTools.PreviewTabPage;
                    if (tab != null)
                    {
                        headerMenuFilePath = tab.SOURCEFILEPATH;
                    }
                    break;
                }
            }
            headerOpenLocationItem.Enabled = !string.IsNullOrEmpty(headerMenuFilePath);
            redockMenu.Show(anchor, clientPoint);
        }

        /// <summary>
        /// Every left press may start a tear; BeginTabTear turns away presses with Shift held, on a
        /// close glyph, or off the headers.
        /// </summary>
        private void tabControl_MouseDown(object sender, MouseEventArgs mouse)
        {
            HookOwnerForm();
            if (mouse.Button != MouseButtons.Left)
            {
                return;
            }
            BeginTabTear((TabControl)sender, mouse.Location);
        }

        /// <summary>
        /// A right-button release opens the header menu, except while a tear is running.
        /// </summary>
        private void tabControl_MouseUp(object sender, MouseEventArgs mouse)
        {
            if (mouse.Button != MouseButtons.Right)
            {
                return;
            }
            if (activeTear != null)
            {
                return;
            }
            ShowRedockMenu((TabControl)sender, mouse.Location);
        }

        /// <summary>
        /// Presses on the close glyph are left to tabControl_MouseClick, and only PreviewTabPage
        /// headers can be torn off. The drag object receives the press point in screen coordinates.
        /// </summary>
        internal void BeginTabTear(TabControl source, Point clientPoint)
        {
            if (activeTear != null)
            {
                return;
            }
            if ((ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                // Shift-drag belongs to the file copy drag.
                return;
            }
            if (source == null || !source.IsHandleCreated || source.TabCount == 0)
            {
                return;
            }
            int index = TabIndexAt(source, clientPoint);
            if (index < 0)
            {
                return;
            }
            if (CloseGlyphContains(source, index, clientPoint))
            {
                return;
            }
            CustomTools.PreviewTabPage page = source.TabPages[index] as CustomTools.PreviewTabPage;
            if (page == null)
            {
                return;
            }
            activeTear = new QuickViewTabDrag(this, source, page, source.PointToScreen(clientPoint));
        }

        /// <summary>
        /// Ignores a drag that is no longer current, so an older drag ending cannot clear a newer
        /// one.
        /// </summary>
        internal void EndTear(QuickViewTabDrag tear)
        {
            if (activeTear == tear)
            {
                activeTear = null;
            }
        }

        /// <summary>
        /// The clearing is posted with BeginInvoke, so the flag lasts until the panel's message
        /// loop reaches that call.
        /// </summary>
        internal void ArmIgnoreNextTabClick()
        {
            ignoreTabClick = true;
            if (IsHandleCreated)
            {
                BeginInvoke(new Action(ClearIgnoreTabClick));
            }
        }

        private void ClearIgnoreTabClick()
        {
            ignoreTabClick = false;
        }

        /// <summary>
        /// Returns the existing window if the page already floats. Otherwise the new window is
        /// sized to the home strip's client area, at least 480 by 360, and keeps the cursor's
        /// offset inside the header. Example: cursor (500, 300) over a header whose screen
        /// rectangle starts at (460, 280) gives grab (40, 20); (12, 8) is used when the header
        /// cannot be found.
        /// </summary>
        internal QuickViewFloatWindow TearOff(CustomTools.PreviewTabPage page, TabControl source, Point cursor)
        {
            HookOwnerForm();
            QuickViewFloatWindow existing = FloatWindowFor(page);
            if (existing != null)
            {
                return existing;
            }
            Point grab = new Point(12, 8);
            int tabIndex = source.TabPages.IndexOf(page);
            if (tabIndex >= 0 && source.IsHandleCreated)
            {
                Rectangle tabRect = source.RectangleToScreen(source.GetTabRect(tabIndex));
                grab = new Point(cursor.X - tabRect.Left, cursor.Y - tabRect.Top);
            }
            QuickViewFloatWindow floatWindow = new QuickViewFloatWindow(this, page);
            int width = tabControl.ClientSize.Width;
            int height = tabControl.ClientSize.Height;
            if (width < 480)
            {
                width = 480;
            }
            if (height < 360)
            {
                height = 360;
            }
            floatWindow.ClientSize = new Size(width, height);
            // First placement, 30 px up and left of the cursor, before PlaceTabUnderCursor gets
            // the grab offset.
            floatWindow.Location = new Point(cursor.X - 30, cursor.Y - 30);
            floatWindow.AttachTo(FindForm());
            floatWindow.PlaceTabUnderCursor(cursor, grab);
            RememberFloat(floatWindow);
            return floatWindow;
        }

        /// <summary>
        /// Forgets the window first so the redock bar updates, then takes the page back, adds it to
        /// the home strip if it is not there, selects it and closes the window. A window without a
        /// page is just closed. The IsClosing checks avoid calling Close on a window already
        /// closing.
        /// </summary>
        internal void DockFloatingPage(QuickViewFloatWindow window)
        {
            if (window == null || window.IsDisposed)
            {
                return;
            }
            CustomTools.PreviewTabPage page = window.Page;
            ForgetFloat(window);
            if (page == null)
            {
                if (!window.IsDisposed && !window.IsClosing)
                {
                    window.Close();
                }
                return;
            }
            window.ReleasePage();
            if (!tabControl.IsDisposed && !tabControl.TabPages.Contains(page))
            {
                tabControl.TabPages.Add(page);
            }
            if (!tabControl.IsDisposed)
            {
                tabControl.SelectedTab = page;
            }
            if (!window.IsDisposed && !window.IsClosing)
            {
                window.Close();
            }
        }

        /// <summary>
        /// Removing a window that is not in the list does nothing; the redock bar is refreshed
        /// either way.
        /// </summary>
        internal void ForgetFloat(QuickViewFloatWindow window)
        {
            if (window == null)
            {
                return;
            }
            floatWindows.Remove(window);
            UpdateRedockButton();
        }

        private void RememberFloat(QuickViewFloatWindow window)
        {
            if (window != null && !floatWindows.Contains(window))
            {
                floatWindows.Add(window);
            }
            UpdateRedockButton();
        }

        /// <summary>
        /// PerformLayout runs only when the bar's visibility actually changes, so docking space is
        /// recomputed just then.
        /// </summary>
        private void UpdateRedockButton()
        {
            if (redockAllButton == null)
            {
                return;
            }
            bool anyFloating = floatWindows.Count > 0;
            if (redockAllButton.Visible == anyFloating)
            {
                return;
            }
            redockAllButton.Visible = anyFloating;
            PerformLayout();
        }

        /// <summary>
        /// The page is released from its window before the window is closed.
        /// </summary>
        private void DropFloatWindow(CustomTools.PreviewTabPage tab)
        {
            QuickViewFloatWindow window = FloatWindowFor(tab);
            if (window == null)
            {
                return;
            }
            ForgetFloat(window);
            window.ReleasePage();
            if (!window.IsDisposed && !window.IsClosing)
            {
                window.Close();
            }
        }

        /// <summary>
        /// Search by reference; null when the page is docked.
        /// </summary>
        private QuickViewFloatWindow FloatWindowFor(CustomTools.PreviewTabPage page)
        {
            foreach (QuickViewFloatWindow window in floatWindows)
            {
                if (window.Page == page)
                {
                    return window;
                }
            }
            return null;
        }

        /// <summary>
        /// The hit box is the rightmost 16 px of the header, 16 px tall from its top. For a header
        /// at (0, 0, 100, 20) it is (84, 0, 16, 16), so a press at (90, 5) is inside and one at
        /// (90, 18) is not.
        /// </summary>
        internal bool CloseGlyphContains(TabControl tabs, int index, Point clientPoint)
        {
            if (tabs == null || index < 0 || index >= tabs.TabCount)
            {
                return false;
            }
            Rectangle close = tabs.GetTabRect(index);
            close.X += close.Width - 16;
            close.Width = 16;
            close.Height = 16;
            return close.Contains(clientPoint);
        }

        /// <summary>
        /// First header containing the client point, or -1 for space beside the headers or below
        /// the strip.
        /// </summary>
        internal int TabIndexAt(TabControl tabs, Point clientPoint)
        {
            if (tabs == null)
            {
                return -1;
            }
            for (int i = 0; i < tabs.TabCount; i++)
            {
                if (tabs.GetTabRect(i).Contains(clientPoint))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// False for a strip that is disposed, has no handle or has no tabs; otherwise tests the
        /// span of its headers on screen.
        /// </summary>
        internal bool ScreenPointIsOnTabStrip(TabControl tabs, Point screenPoint)
        {
            if (tabs == null || tabs.IsDisposed || !tabs.IsHandleCreated || tabs.TabCount == 0)
            {
                return false;
            }
            return TabStripScreen(tabs).Contains(screenPoint);
        }

        /// <summary>
        /// Grows the strip by 12 logical pixels on each side, so a point just off the headers still
        /// counts; an empty strip uses a 32-pixel band along its top. At 144 DPI, Inflate(18, 18)
        /// turns a 200 by 24 strip into 236 by 60.
        /// </summary>
        internal bool ScreenPointIsOnHomeStrip(Point screenPoint)
        {
            if (tabControl == null || tabControl.IsDisposed || !tabControl.IsHandleCreated)
            {
                return false;
            }
            Rectangle strip = tabControl.TabCount > 0
                ? TabStripScreen(tabControl)
                : EmptyHomeStrip();
            strip.Inflate(ScaleForDpi(12), ScaleForDpi(12));
            return strip.Contains(screenPoint);
        }

        private Rectangle EmptyHomeStrip()
        {
            Rectangle bounds = tabControl.RectangleToScreen(tabControl.ClientRectangle);
            return new Rectangle(bounds.Left, bounds.Top, Math.Max(bounds.Width, 1), ScaleForDpi(32));
        }

        /// <summary>
        /// The union of the first and last header rectangles on screen; GetTabRect(0) needs at
        /// least one tab, which both callers check first.
        /// </summary>
        private static Rectangle TabStripScreen(TabControl tabs)
        {
            Rectangle first = tabs.RectangleToScreen(tabs.GetTabRect(0));
            Rectangle last = tabs.RectangleToScreen(tabs.GetTabRect(tabs.TabCount - 1));
            return Rectangle.Union(first, last);
        }

        /// <summary>
        /// Subscribes once. It is called from handle creation, mouse-down, redock and tear-off
        /// because the panel may get its form only later.
        /// </summary>
        private void HookOwnerForm()
        {
            if (ownerHooked)
            {
                return;
            }
            Form owner = FindForm();
            if (owner == null)
            {
                return;
            }
            ownerHooked = true;
            owner.FormClosing += OwnerForm_FormClosing;
        }

        /// <summary>
        /// When the owner form starts closing, any tear is cancelled and every float window that is
        /// not disposed is closed, working from a snapshot of the list.
        /// </summary>
        private void OwnerForm_FormClosing(object sender, FormClosingEventArgs closingArgs)
        {
            if (activeTear != null)
            {
                activeTear.Cancel();
            }
            QuickViewFloatWindow[] windows = floatWindows.ToArray();
            for (int i = 0; i < windows.Length; i++)
            {
                if (!windows[i].IsDisposed)
                {
                    windows[i].Close();
                }
            }
        }

        /// <summary>
        /// Disposes the designer container, which holds both context menus; the wheel hook and
        /// redock font are released in the Disposed handler.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// tabControl fills the panel and accepts file drops; CMSImabePreview uses 18-point bold
        /// Tahoma with 48 px images, a font redockMenu copies. Drag-drop, key-up, click and move
        /// handlers are wired here, while mouse-down, mouse-up and owner draw are attached in the
        /// constructor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            tabControl = new TabControl();
            tabPage1 = new TabPage();
            tabPage2 = new TabPage();
            CMSImabePreview = new ContextMenuStrip(components);
            toolStripMenuItemCloseAllImages = new ToolStripMenuItem();
            TSMICopyImageToClipBoard = new ToolStripMenuItem();
            TSMIAddToGallery = new ToolStripMenuItem();
            TSMIOpenFileLocation = new ToolStripMenuItem();
            sendFileToUSBMemoryStickToolStripMenuItem = new ToolStripMenuItem();
            sendAllFilesToUSBMemoryStickToolStripMenuItem = new ToolStripMenuItem();
            tabControl.SuspendLayout();
            tabPage1.SuspendLayout();
            CMSImabePreview.SuspendLayout();
            SuspendLayout();
            // tabControl
            tabControl.AllowDrop = true;
            tabControl.Controls.Add(tabPage1);
            tabControl.Controls.Add(tabPage2);
            tabControl.Dock = DockStyle.Fill;
            tabControl.Location = new Point(0, 0);
            tabControl.Margin = new Padding(0);
            tabControl.Name = "tabControl";
            tabControl.SelectedIndex = 0;
            tabControl.Size = new Size(568, 363);
            tabControl.TabIndex = 0;
            tabControl.DragDrop += tabControl_DragDrop;
            tabControl.DragOver += tabControl_DragOver;
            tabControl.KeyUp += tabControl_KeyUp;
            tabControl.MouseClick += tabControl_MouseClick;
            tabControl.MouseMove += tabControl_MouseMove;
            // tabPage1
            tabPage1.BackColor = Color.Gray;
            tabPage1.Location = new Point(4, 22);
            tabPage1.Name = "tabPage1";
            tabPage1.Padding = new Padding(3);
            tabPage1.Size = new Size(560, 337);
            tabPage1.TabIndex = 0;
            tabPage1.Text = "tabPage1";
            // tabPage2
            tabPage2.Location = new Point(4, 22);
            tabPage2.Name = "tabPage2";
            tabPage2.Padding = new Padding(3);
            tabPage2.Size = new Size(560, 337);
            tabPage2.TabIndex = 1;
            tabPage2.Text = "tabPage2";
            tabPage2.UseVisualStyleBackColor = true;
            // CMSImabePreview
            CMSImabePreview.Font = new Font("Tahoma", 18F, FontStyle.Bold, GraphicsUnit.Point, 0);
            CMSImabePreview.ImageScalingSize = new Size(48, 48);
            CMSImabePreview.Items.AddRange(new ToolStripItem[] {
                toolStripMenuItemCloseAllImages,
                TSMICopyImageToClipBoard,
                TSMIAddToGallery,
                TSMIOpenFileLocation,
                sendFileToUSBMemoryStickToolStripMenuItem,
                sendAllFilesToUSBMemoryStickToolStripMenuItem});
            CMSImabePreview.Name = "CMSImabePreview";
            CMSImabePreview.Size = new Size(479, 290);
            // toolStripMenuItemCloseAllImages
            toolStripMenuItemCloseAllImages.Image = Properties.Resources.btn_close_32x32;
            toolStripMenuItemCloseAllImages.ImageScaling = ToolStripItemImageScaling.None;
            toolStripMenuItemCloseAllImages.Name = "toolStripMenuItemCloseAllImages";
            toolStripMenuItemCloseAllImages.Size = new Size(478, 44);
            toolStripMenuItemCloseAllImages.Text = "Close All";
            toolStripMenuItemCloseAllImages.Click += toolStripMenuItemCloseAllImages_Click;
            // TSMICopyImageToClipBoard
            TSMICopyImageToClipBoard.Image = Properties.Resources.photo_32x32;
            TSMICopyImageToClipBoard.ImageScaling = ToolStripItemImageScaling.None;
            TSMICopyImageToClipBoard.Name = "TSMICopyImageToClipBoard";
            TSMICopyImageToClipBoard.Size = new Size(478, 44);
            TSMICopyImageToClipBoard.Text = "Copy Image";
            TSMICopyImageToClipBoard.Click += TSMICopyImageToClipBoard_Click;
            // TSMIAddToGallery
            TSMIAddToGallery.Image = Properties.Resources.photo_32x32;
            TSMIAddToGallery.ImageScaling = ToolStripItemImageScaling.None;
            TSMIAddToGallery.Name = "TSMIAddToGallery";
            TSMIAddToGallery.Size = new Size(478, 44);
            TSMIAddToGallery.Text = "Add to Gallery View";
            TSMIAddToGallery.Click += TSMIAddToGallery_Click;
            // TSMIOpenFileLocation
            TSMIOpenFileLocation.Image = Properties.Resources.open_32x32;
            TSMIOpenFileLocation.ImageScaling = ToolStripItemImageScaling.None;
            TSMIOpenFileLocation.Name = "TSMIOpenFileLocation";
            TSMIOpenFileLocation.Size = new Size(478, 44);
            TSMIOpenFileLocation.Text = "Open file location";
            TSMIOpenFileLocation.Click += TSMIOpenFileLocation_Click;
            // sendFileToUSBMemoryStickToolStripMenuItem
            sendFileToUSBMemoryStickToolStripMenuItem.Image = Properties.Resources.usb_32x32;
            sendFileToUSBMemoryStickToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            sendFileToUSBMemoryStickToolStripMenuItem.Name = "sendFileToUSBMemoryStickToolStripMenuItem";
            sendFileToUSBMemoryStickToolStripMenuItem.Size = new Size(478, 44);
            sendFileToUSBMemoryStickToolStripMenuItem.Text = "Send File To USB Memory Stick";
            sendFileToUSBMemoryStickToolStripMenuItem.Click += sendFileToUSBMemoryStickToolStripMenuItem_Click;
            // sendAllFilesToUSBMemoryStickToolStripMenuItem
            sendAllFilesToUSBMemoryStickToolStripMenuItem.Image = Properties.Resources.usb_32x32;
            sendAllFilesToUSBMemoryStickToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            sendAllFilesToUSBMemoryStickToolStripMenuItem.Name = "sendAllFilesToUSBMemoryStickToolStripMenuItem";
            sendAllFilesToUSBMemoryStickToolStripMenuItem.Size = new Size(478, 44);
            sendAllFilesToUSBMemoryStickToolStripMenuItem.Text = "Zip All Files and Ship to USB";
            sendAllFilesToUSBMemoryStickToolStripMenuItem.Click += sendAllFilesToUSBMemoryStickToolStripMenuItem_Click;
            // QuickViewPanel
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tabControl);
            Name = "QuickViewPanel";
            Size = new Size(568, 363);
            ControlRemoved += QuickViewPanel_ControlRemoved;
            tabControl.ResumeLayout(false);
            tabPage1.ResumeLayout(false);
            CMSImabePreview.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
