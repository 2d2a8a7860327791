/*
 * Intercepts keystrokes system-wide with a low-level keyboard hook; while a registered guest
 * window has focus, it swallows them and posts the key-downs to the form. Install must run on a
 * thread that pumps messages, because low-level hook callbacks arrive through that thread's
 * message loop. Remove undoes the hook. Watch and Forget maintain the guest set under Gate, and
 * OnKey checks that set on every key event.
 */
using System.Runtime.InteropServices;

namespace AI_BUDDY;

/// <summary>
/// Redirects keyboard input aimed at hosted console windows to the form.
///
/// A low-level keyboard hook observes keystrokes before they reach the
/// focused window. When the focused window is one of the watched guest
/// windows, the keystroke is swallowed and, for key-down events, posted
/// to the form as ForwardMessage with the virtual-key code as wParam and
/// the guest window as lParam. Alt+F4 and Ctrl+Tab pass through, and keys
/// typed anywhere else are untouched.
/// </summary>
internal static class ConsoleKeyHook
{

    /// <summary>
    /// The struct mirrors GUITHREADINFO, with the caret RECT flattened into four ints. Size must
    /// hold the struct's byte size before the call.
    /// </summary>
    struct GuiThreadInfo
    {
        public int Size;
        public int Flags;
        public IntPtr Active;
        public IntPtr Focus;
        public IntPtr Capture;
        public IntPtr MenuOwner;
        public IntPtr MoveSize;
        public IntPtr Caret;
        public int CaretLeft;
        public int CaretTop;
        public int CaretRight;
        public int CaretBottom;
    }

    /// <summary>
    /// The value lies in the WM_APP range (0x8000 and up), so it cannot collide with system
    /// messages.
    /// </summary>
    public const int ForwardMessage = 0x8029;
    const int WhKeyboardLl = 13;
    const int KeyDown = 0x0100;
    const int KeyUp = 0x0101;
    const int SysKeyDown = 0x0104;
    const int SysKeyUp = 0x0105;

    static readonly object Gate = new();
    static readonly HashSet<IntPtr> Guests = new();

    /// <summary>
    /// Keeping the delegate in a static field stops it from being garbage-collected while the
    /// native hook still calls it.
    /// </summary>
    static HookProc? _proc;
    static IntPtr _hook;
    static IntPtr _form;
    static bool _alt;
    static bool _control;

    public static void Install(IntPtr formHandle)
    {
        // A second Install while a hook exists is ignored, and so is a zero form handle.
        if (_hook != IntPtr.Zero || formHandle == IntPtr.Zero)
            return;

        _form = formHandle;
        _proc = OnKey;
        // Module zero with thread 0 installs a global low-level hook.
        _hook = SetWindowsHookEx(WhKeyboardLl, _proc, IntPtr.Zero, 0);
    }

    public static void Remove()
    {
        if (_hook == IntPtr.Zero)
            return;

        UnhookWindowsHookEx(_hook);
        _hook = IntPtr.Zero;
        _proc = null;
    }

    public static void Watch(IntPtr guestHandle)
    {
        // Zero is rejected, so a failed focus lookup, which returns zero, can never match a guest.
        if (guestHandle == IntPtr.Zero)
            return;

        lock (Gate)
            Guests.Add(guestHandle);
    }

    public static void Forget(IntPtr guestHandle)
    {
        lock (Gate)
            Guests.Remove(guestHandle);
    }

    static IntPtr OnKey(int code, IntPtr wParam, IntPtr lParam)
    {
        // Negative codes must be passed on untouched, as the hook contract requires.
        if (code < 0 || _form == IntPtr.Zero)
            return CallNextHookEx(_hook, code, wParam, lParam);

        int message = wParam.ToInt32();
        bool down = message is KeyDown or SysKeyDown;
        bool up = message is KeyUp or SysKeyUp;
        if (!down && !up)
            return CallNextHookEx(_hook, code, wParam, lParam);

        // lParam points to a KBDLLHOOKSTRUCT, whose first field is the virtual-key code.
        int virtualKey = Marshal.ReadInt32(lParam);
        // The modifiers' own keys are swallowed below, so no key state shows them held: the hook
        // follows them itself, from every key event. It reports left and right keys (0xA2-0xA5).
        if (virtualKey is 0x11 or 0xA2 or 0xA3)
            _control = down;
        if (virtualKey is 0x12 or 0xA4 or 0xA5)
            _alt = down;

        IntPtr focused = FocusedWindow();
        bool watched;
        lock (Gate)
            watched = Guests.Contains(focused);
        if (!watched)
            return CallNextHookEx(_hook, code, wParam, lParam);

        if (PassThrough(virtualKey))
            return CallNextHookEx(_hook, code, wParam, lParam);

        // Only key-downs are forwarded, auto-repeats included, while key-ups are swallowed as
        // well. The guest therefore never sees half a keystroke.
        if (down)
            PostMessage(_form, ForwardMessage, (IntPtr)virtualKey, focused);
        // Returning nonzero keeps the key from reaching the focused window and any later hooks.
        return (IntPtr)1;
    }

    static bool PassThrough(int virtualKey)
    {
        // 0x73 is F4 and 0x09 is Tab, which gives the Alt+F4 and Ctrl+Tab exceptions.
        return (_alt && virtualKey == 0x73) || (_control && virtualKey == 0x09);
    }


    static IntPtr FocusedWindow()
    {
        // Thread id 0 asks about the foreground thread. If the call fails, the result is zero and
        // no guest matches.
        GuiThreadInfo info = new() { Size = Marshal.SizeOf<GuiThreadInfo>() };
        return GetGUIThreadInfo(0, ref info) ? info.Focus : IntPtr.Zero;
    }

    [DllImport("user32.dll", SetLastError = true)]
    static extern IntPtr SetWindowsHookEx(int idHook, HookProc proc, IntPtr module, uint threadId);

    [DllImport("user32.dll")]
    static extern bool UnhookWindowsHookEx(IntPtr hook);

    [DllImport("user32.dll")]
    static extern IntPtr CallNextHookEx(IntPtr hook, int code, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll")]
    static extern bool GetGUIThreadInfo(uint threadId, ref GuiThreadInfo info);

    [DllImport("user32.dll")]
    static extern bool PostMessage(IntPtr windowHandle, int message, IntPtr wParam, IntPtr lParam);

    delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);
}
