/*
 * Watches mouse clicks system-wide with a low-level mouse hook and reports each left or right
 * button press to the form as message 0x802A, with the window under the pointer as wParam, so a
 * click into a hosted guest window gives that tab the focus back. Install must run on a thread that
 * pumps messages; Remove undoes the hook.
 */
using System.Runtime.InteropServices;

namespace AI_BUDDY;

internal static class GuestMouseHook
{
    public const int ClickMessage = 0x802A;
    const int WhMouseLl = 14;
    const int LeftButtonDown = 0x0201;
    const int RightButtonDown = 0x0204;

    /// <summary>
    /// Kept in a static field so the delegate lives as long as the native hook.
    /// </summary>
    static HookProc? _proc;
    static IntPtr _hook;
    static IntPtr _form;

    public static void Install(IntPtr formHandle)
    {
        if (_hook != IntPtr.Zero || formHandle == IntPtr.Zero)
            return;
        _form = formHandle;
        _proc = OnMouse;
        _hook = SetWindowsHookEx(WhMouseLl, _proc, IntPtr.Zero, 0);
    }

    public static void Remove()
    {
        if (_hook == IntPtr.Zero)
            return;
        UnhookWindowsHookEx(_hook);
        _hook = IntPtr.Zero;
        _proc = null;
    }

    static IntPtr OnMouse(int code, IntPtr wParam, IntPtr lParam)
    {
        int message = wParam.ToInt32();
        if (code >= 0 && (message == LeftButtonDown || message == RightButtonDown))
        {
            // lParam points to an MSLLHOOKSTRUCT, whose first fields are the screen point.
            Point point = new(Marshal.ReadInt32(lParam), Marshal.ReadInt32(lParam, 4));
            PostMessage(_form, ClickMessage, WindowFromPoint(point), IntPtr.Zero);
        }
        return CallNextHookEx(_hook, code, wParam, lParam);
    }

    [DllImport("user32.dll", SetLastError = true)]
    static extern IntPtr SetWindowsHookEx(int idHook, HookProc proc, IntPtr module, uint threadId);

    [DllImport("user32.dll")]
    static extern bool UnhookWindowsHookEx(IntPtr hook);

    [DllImport("user32.dll")]
    static extern IntPtr CallNextHookEx(IntPtr hook, int code, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll")]
    static extern IntPtr WindowFromPoint(Point point);

    [DllImport("user32.dll")]
    static extern bool PostMessage(IntPtr windowHandle, int message, IntPtr wParam, IntPtr lParam);

    delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);
}

/// <summary>
/// A guest window's handle, styles and bounds from before it was embedded, so it can be released
/// to the desktop as it was.
/// </summary>
internal struct GuestPlacement
{
    public nint Handle;
    public nint Style;
    public nint ExStyle;
    public int Left;
    public int Top;
    public int Width;
    public int Height;
}
