// Stand-in for OpenTK.GLControl (OpenTK's WinForms control, not served with OpenTK 2.0.0). It gives
// the control's own window an OpenTK GraphicsContext, so the 3D viewer renders with real OpenGL
// (Mesa under Xvfb). Only the members that ThreeDViewer calls are here.
using System;
using System.Reflection;
using System.Windows.Forms;
using OpenTK.Graphics;
using OpenTK.Platform;

namespace OpenTK
{
    public class GLControl : Control
    {
        private IGraphicsContext context;
        private IWindowInfo windowInfo;

        public GLControl()
        {
            // GL paints every pixel itself; WinForms must not erase the window under it.
            SetStyle(ControlStyles.Opaque | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
        }

        /// <summary>Waits for the display's refresh on SwapBuffers when true.</summary>
        public bool VSync { get; set; }

        public void MakeCurrent()
        {
            if (context == null)
            {
                CreateContext();
            }
            context.MakeCurrent(windowInfo);
        }

        public void SwapBuffers()
        {
            if (context == null)
            {
                CreateContext();
            }
            context.SwapBuffers();
        }

        private void CreateContext()
        {
            if (Configuration.RunningOnWindows)
            {
                windowInfo = Utilities.CreateWindowsWindowInfo(Handle);
            }
            else
            {
                // Mono's X11 driver keeps the display connection, screen and root window that its
                // windows live on; Handle is this control's X window.
                Type x11 = Type.GetType("System.Windows.Forms.XplatUIX11, System.Windows.Forms");
                BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
                IntPtr display = (IntPtr)x11.GetField("DisplayHandle", flags).GetValue(null);
                int screen = (int)x11.GetField("ScreenNo", flags).GetValue(null);
                IntPtr root = (IntPtr)x11.GetField("RootWindow", flags).GetValue(null);
                windowInfo = Utilities.CreateX11WindowInfo(display, screen, Handle, root, IntPtr.Zero);
            }
            context = new GraphicsContext(GraphicsMode.Default, windowInfo);
            context.MakeCurrent(windowInfo);
            ((IGraphicsContextInternal)context).LoadAll();
            context.SwapInterval = VSync ? 1 : 0;
        }

        protected override void OnResize(EventArgs e)
        {
            context?.Update(windowInfo);
            base.OnResize(e);
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            context?.Dispose();
            windowInfo?.Dispose();
            context = null;
            windowInfo = null;
            base.OnHandleDestroyed(e);
        }
    }
}
