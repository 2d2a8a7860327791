/*
 * Embeds the console window of a launched process inside a host window using Win32 calls. It finds
 * the console, strips its frame and makes it a child of the host, and later either returns it to
 * the desktop with its saved styles and bounds or closes it and kills both process trees. Font and
 * grid changes work by briefly attaching this process to the guest's console, acting on its active
 * screen buffer through CONOUT$, and detaching again, trying each process of the window owner's
 * tree until one succeeds. Font defaults are also written into per-user Console registry keys, so
 * a console that reads them opens with the chosen face and pixel height. Three static fields
 * remember the last fitted window and size, so a repeated fit with an unchanged size does nothing
 * while the window is still within a few pixels of it. ReleaseToDesktop relies on the
 * GuestPlacement that TryEmbed filled in.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Net.Mail;
using System.Windows.Forms;
using WindowsTerminalControl;
using HorizontalAlignment = System.Windows.Forms.HorizontalAlignment;

namespace AI_BUDDY
{
    internal static class GuestWindow
    {
        /// <summary>
        /// Window-long indices and style bits that TryEmbed clears or sets to turn a top-level
        /// console into a borderless child, and that ReleaseToDesktop restores from the saved
        /// GuestPlacement.
        /// </summary>
        private const int GwlStyle = -16;
        private const int GwlExStyle = -20;
        private const int WsCaption = 0x00C00000;
        private const int WsThickFrame = 0x00040000;
        private const int WsMinimizeBox = 0x00020000;
        private const int WsMaximizeBox = 0x00010000;
        private const int WsSysMenu = 0x00080000;
        /// <summary>
        /// The popup bit is the sign bit of a 32-bit value, hence the unchecked cast.
        /// </summary>
        private const int WsPopup = unchecked((int)0x80000000);
        private const int WsChild = 0x40000000;
        private const int WsVisible = 0x10000000;
        private const int SwHide = 0;
        private const int SwShow = 5;
        private const int WmClose = 0x0010;
        private const int SwpNoZOrder = 0x0004;
        private const int SwpNoMove = 0x0002;
        private const int SwpNoSize = 0x0001;
        private const int SwpNoActivate = 0x0010;
        private const int SwpFrameChanged = 0x0020;
        private const int WmSize = 0x0005;
        /// <summary>
        /// Snapshot flag that makes CreateToolhelp32Snapshot list every process, read by
        /// GetProcessTree to build parent links.
        /// </summary>
        private const uint Th32CsSnapProcess = 0x00000002;
        private const int StdOutputHandle = -11;
        /// <summary>
        /// Access, sharing and disposition values for opening CONOUT$, the active screen buffer of
        /// whichever console this process is attached to at that moment.
        /// </summary>
        private const uint GenericRead = 0x80000000;
        private const uint GenericWrite = 0x40000000;
        private const uint FileShareRead = 0x00000001;
        private const uint FileShareWrite = 0x00000002;
        private const uint OpenExisting = 3;
        private const int FontFamilyTrueTypeModern = 54;
        private const uint GaRoot = 2;
        /// <summary>
        /// Cache of the last successful fit: the window and the requested pixel size.
        /// FitConsoleToPixels sets it only when the window ended within 12 pixels of that size, and
        /// clears the window to zero otherwise, so a failed fit is tried again on the next call.
        /// </summary>
        private static nint _fittedWindow;
        private static int _fittedWidth;
        private static int _fittedHeight;
        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc callback, nint lParam);
        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(nint windowHandle, out uint processId);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(nint windowHandle, StringBuilder className, int maxCount);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(nint windowHandle, StringBuilder title, int maxCount);
        [DllImport("user32.dll")]
        private static extern bool IsWindowVisible(nint windowHandle);
        [DllImport("user32.dll")]
        private static extern bool IsWindow(nint windowHandle);
        [DllImport("user32.dll")]
        private static extern nint SetParent(nint childHandle, nint parentHandle);
        [DllImport("user32.dll")]
        private static extern bool MoveWindow(nint windowHandle, int left, int top, int width, int height, bool repaint);
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(nint windowHandle, int command);
        [DllImport("user32.dll")]
        private static extern bool PostMessage(nint windowHandle, int message, nint wParam, nint lParam);
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(nint windowHandle);
        [DllImport("user32.dll")]
        private static extern nint SetFocus(nint windowHandle);
        [DllImport("user32.dll")]
        private static extern bool AttachThreadInput(uint attachFrom, uint attachTo, bool attach);
        [DllImport("user32.dll")]
        private static extern nint GetAncestor(nint windowHandle, uint flags);
        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();
        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(nint windowHandle, out Rect rect);

        [DllImport("user32.dll")]
        private static extern bool GetClientRect(nint windowHandle, out Rect rect);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(nint windowHandle, nint insertAfter, int left, int top, int width, int height, int flags);
        /// <summary>
        /// user32 exports GetWindowLongPtr and SetWindowLongPtr only on 64-bit Windows, so both
        /// pairs are declared and the wrappers near the end choose one by pointer size.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern int GetWindowLong32(nint windowHandle, int index);
        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong32(nint windowHandle, int index, int newValue);
        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtr")]
        private static extern nint GetWindowLongPtr64(nint windowHandle, int index);
        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
        private static extern nint SetWindowLongPtr64(nint windowHandle, int index, nint newValue);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern nint CreateToolhelp32Snapshot(uint flags, uint processId);
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool Process32First(nint snapshot, ref ProcessEntry32 entry);
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool Process32Next(nint snapshot, ref ProcessEntry32 entry);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(nint handle);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(uint processId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern nint GetStdHandle(int stdHandle);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern nint CreateFile(
            string fileName,
            uint desiredAccess,
            uint shareMode,
            nint securityAttributes,
            uint creationDisposition,
            uint flagsAndAttributes,
            nint templateFile);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetCurrentConsoleFont(
            nint consoleOutput,
            bool maximumWindow,
            ref ConsoleFontInfo font);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetCurrentConsoleFontEx(
            nint consoleOutput,
            bool maximumWindow,
            ref ConsoleFontInfoEx font);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetConsoleScreenBufferInfo(
            nint consoleOutput,
            out ConsoleScreenBufferInfo info);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetConsoleScreenBufferSize(
            nint consoleOutput,
            Coord size);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetConsoleWindowInfo(
            nint consoleOutput,
            bool absolute,
            ref SmallRect window);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetConsoleCursorPosition(
            nint consoleOutput,
            Coord cursor);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool ScrollConsoleScreenBuffer(
            nint consoleOutput,
            ref SmallRect scrollRectangle,
            nint clipRectangle,
            Coord destinationOrigin,
            ref CharInfo fill);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetCurrentConsoleFontEx(
            nint consoleOutput,
            bool maximumWindow,
            ref ConsoleFontInfoEx font);

        /// <summary>
        /// Callers treat any DPI result below 96 as unusable and fall back to the next source.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern uint GetDpiForWindow(nint windowHandle);

        [DllImport("user32.dll")]
        private static extern uint GetDpiForSystem();

        public static bool IsAlive(nint windowHandle)
        {
            return windowHandle != nint.Zero && IsWindow(windowHandle);
        }

        /// <summary>Finds the visible console window. Prefer title token; fall back to process tree.</summary>
        public static nint FindConsole(Process? hostProcess, string titleToken)
        {
            // Zero means not found throughout this class; an exited process, or one whose state
            // can't be read, has no console to find.
            if (hostProcess == null)
                return nint.Zero;
            try
            {
                if (hostProcess.HasExited)
                    return nint.Zero;
            }
            catch (Exception)
            {
                return nint.Zero;
            }

            // Three searches run from most to least specific: a visible console-class window whose
            // title contains the token, a console-class window owned by any process in the host's
            // tree, then any visible non-IME window in that tree. Each takes the first match in
            // EnumWindows order.
            var byTitle = FindByTitleToken(titleToken);
            if (byTitle != nint.Zero)
                return byTitle;

            // The tree holds the host's PID plus every descendant from one snapshot, so a console
            // opened by a child process is still found.
            var tree = GetProcessTree(hostProcess.Id);
            var byProcess = FindConsoleInTree(tree);
            if (byProcess != nint.Zero)
                return byProcess;

            return FindAnyVisibleInTree(tree);
        }

        /// <summary>Moves the fresh console window into our parent HWND. Do not use on the app's main window.</summary>
        public static bool TryEmbed(nint guestHandle, nint hostHandle, out GuestPlacement original)
        {
            // original is reset first, so after a false return its Handle is zero and
            // ReleaseToDesktop ignores it.
            original = default;
            if (guestHandle == nint.Zero || hostHandle == nint.Zero)
                return false;
            if (!IsWindow(guestHandle) || !IsWindow(hostHandle))
                return false;

            // The saved size gets floors of 640 by 400 pixels, so a window saved at 300 by 200 is
            // restored at 640 by 400; the saved position is kept as read.
            GetWindowRect(guestHandle, out var rect);
            original = new GuestPlacement
            {
                Handle = guestHandle,
                Style = GetWindowLongPtr(guestHandle, GwlStyle),
                ExStyle = GetWindowLongPtr(guestHandle, GwlExStyle),
                Left = rect.Left,
                Top = rect.Top,
                Width = Math.Max(rect.Right - rect.Left, 640),
                Height = Math.Max(rect.Bottom - rect.Top, 400)
            };

            // The window stays hidden while its style and parent change and is shown only after
            // SetWindowPos has applied the new frame.
            ShowWindow(guestHandle, SwHide);

            // Caption, sizing border, system menu, minimize and maximize boxes and the popup bit
            // are removed and the child bit set, so the console draws no frame and is clipped to
            // the host; the extended style is saved but not changed.
            var style = original.Style;
            style &= ~WsCaption;
            style &= ~WsThickFrame;
            style &= ~WsSysMenu;
            style &= ~WsMinimizeBox;
            style &= ~WsMaximizeBox;
            style &= ~WsPopup;
            style |= WsChild;
            style |= WsVisible;
            SetWindowLongPtr(guestHandle, GwlStyle, style);
            SetParent(guestHandle, hostHandle);
            // With move, size and z-order suppressed, this call only makes Windows recompute the
            // non-client area from the new style; position and size stay as they were.
            SetWindowPos(guestHandle, nint.Zero, 0, 0, 0, 0,
                SwpNoMove | SwpNoSize | SwpNoZOrder | SwpFrameChanged);
            ShowWindow(guestHandle, SwShow);
            return true;
        }

        public static void CloseAndKill(nint guestHandle, Process? hostProcess)
        {
            // A set, so a PID reached through both the host's tree and the window owner's tree is
            // killed once.
            var victims = new HashSet<int>();
            if (hostProcess != null)
            {
                // Reading Id can throw, e.g. for a Process object that was never started; the
                // host's tree is then skipped and only the window's tree is used.
                try
                {
                    victims.UnionWith(GetProcessTree(hostProcess.Id));
                }
                catch (Exception)
                {
                }
            }

            // The window's owning process may lie outside the host's tree, so its own tree is
            // added too. WM_CLOSE is posted rather than sent, so this call does not wait on the
            // guest before the kills.
            if (IsAlive(guestHandle))
            {
                GetWindowThreadProcessId(guestHandle, out var pid);
                victims.UnionWith(GetProcessTree((int)pid));
                PostMessage(guestHandle, WmClose, nint.Zero, nint.Zero);
            }

            // Each PID is killed together with its descendants; a process that already exited,
            // including one taken down earlier in this loop as part of a tree, makes
            // GetProcessById throw, which TryKill swallows.
            foreach (var processId in victims)
                TryKill(processId);
        }

        private static void TryKill(int processId)
        {
            try
            {
                using var victim = Process.GetProcessById(processId);
                victim.Kill(true);
            }
            catch (Exception)
            {
            }
        }

        public static void ReleaseToDesktop(GuestPlacement original)
        {
            // A default placement from a failed TryEmbed, or a window already destroyed, leaves
            // nothing to restore.
            if (original.Handle == nint.Zero) return;
            if (!IsWindow(original.Handle)) return;

            // The parent is cleared before the saved styles go back, so the window is top-level
            // again when the caption and popup bits return.
            SetParent(original.Handle, nint.Zero);
            SetWindowLongPtr(original.Handle, GwlStyle, original.Style);
            SetWindowLongPtr(original.Handle, GwlExStyle, original.ExStyle);

            // With no primary screen, a 1280 by 800 area at the origin is used as the working
            // area.
            var work = Screen.PrimaryScreen?.WorkingArea ?? new Rectangle(0, 0, 1280, 800);
            var left = original.Left;
            var top = original.Top;
            var width = original.Width;
            var height = original.Height;
            var rect = new Rectangle(left, top, width, height);
            // Only the primary screen is checked: a saved rectangle that doesn't overlap it is
            // moved 80 pixels in from its top-left, keeping the saved size; e.g. a window saved at
            // (3000, 100) with a 1920-wide work area at (0, 0) reopens at (80, 80).
            if (!rect.IntersectsWith(work))
            {
                left = work.Left + 80;
                top = work.Top + 80;
            }

            // Position and size are applied together with SwpFrameChanged so the restored caption
            // and border are laid out again.
            SetWindowPos(original.Handle, nint.Zero, left, top, width, height,
                SwpNoZOrder | SwpFrameChanged);
            ShowWindow(original.Handle, SwShow);
        }

        public static void WriteConsoleFontProperties(string titleToken, string providerExePath, int pointSize)
        {
            // FontSize is a DWORD with the cell height in pixels in the high word and width, left
            // zero, in the low word; passing no window takes the DPI from the system. E.g. 24
            // points is 32 pixels, at 150% scaling 21, stored as 21 << 16 = 1376256.
            pointSize = AppSettings.NormalizeFontPoints(pointSize);
            var fontSize = PointSizeToPixels(nint.Zero, pointSize) << 16;
            var faceName = PickConsoleFace();

            // The same values go under the title-token key, the provider executable's path key,
            // and keys for conhost.exe and cmd.exe. Path keys are full paths with backslashes
            // turned into underscores; cmd.exe is written in three spellings, including the
            // unexpanded %SystemRoot% form.
            WriteConsoleKey("Console\\" + titleToken, faceName, fontSize);

            if (!string.IsNullOrWhiteSpace(providerExePath))
            {
                var exeKey = "Console\\" + Path.GetFullPath(providerExePath).Replace('\\', '_');
                WriteConsoleKey(exeKey, faceName, fontSize);
            }

            var conhost = Path.Combine(Environment.SystemDirectory, "conhost.exe");
            WriteConsoleKey("Console\\" + Path.GetFullPath(conhost).Replace('\\', '_'), faceName, fontSize);

            var cmd = Path.Combine(Environment.SystemDirectory, "cmd.exe");
            WriteConsoleKey("Console\\" + Path.GetFullPath(cmd).Replace('\\', '_'), faceName, fontSize);
            var cmdAlt = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "System32", "cmd.exe");
            WriteConsoleKey("Console\\" + cmdAlt.Replace('\\', '_'), faceName, fontSize);
            WriteConsoleKey("Console\\%SystemRoot%_System32_cmd.exe", faceName, fontSize);
        }

        public static void DeleteConsoleTitleProperties(string titleToken)
        {
            // Removes only the title-token key; the per-executable keys from
            // WriteConsoleFontProperties remain. A missing key is not an error and any registry
            // failure is ignored.
            if (string.IsNullOrWhiteSpace(titleToken)) return;
            try
            {
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKey("Console\\" + titleToken, false);
            }
            catch (Exception)
            {
            }
        }

        private static void WriteConsoleKey(string subkey, string faceName, int fontSizeValue)
        {
            try
            {
                // Creates or opens the key under HKEY_CURRENT_USER; a null key or a registry
                // exception ends the write, possibly with some values already stored.
                using var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(subkey);
                if (key is null)
                {
                    return;
                }

                key.SetValue("FaceName", faceName, Microsoft.Win32.RegistryValueKind.String);
                key.SetValue("FontFamily", FontFamilyTrueTypeModern, Microsoft.Win32.RegistryValueKind.DWord);
                key.SetValue("FontPitchAndFamily", FontFamilyTrueTypeModern, Microsoft.Win32.RegistryValueKind.DWord);
                key.SetValue("FontWeight", 400, Microsoft.Win32.RegistryValueKind.DWord);
                key.SetValue("FontSize", fontSizeValue, Microsoft.Win32.RegistryValueKind.DWord);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>Root PID first, then descendants, so font APIs hit the console process that owns the guest HWND.</summary>
        internal static List<int> ConsoleProcessCandidates(nint consoleWindow)
        {
            // An empty list means the window is gone or has no owning process. GetProcessTree
            // includes the root itself, so the Contains check keeps it from appearing twice.
            var ordered = new List<int>();
            if (!IsAlive(consoleWindow)) return ordered;
            GetWindowThreadProcessId(consoleWindow, out var rootPid);
            if (rootPid == 0) return ordered;

            ordered.Add((int)rootPid);
            foreach (var descendant in GetProcessTree((int)rootPid))
            {
                if (!ordered.Contains(descendant))
                    ordered.Add(descendant);
            }

            return ordered;
        }

        public static void SetConsolePointFont(nint consoleWindow, int pointSize)
        {
            if (!IsAlive(consoleWindow)) return;
            pointSize = AppSettings.NormalizeFontPoints(pointSize);
            // Every process in the window owner's tree is a candidate; they are tried in set order
            // until one accepts the font, and nothing is reported when all fail.
            var processIds = new HashSet<int>();
            GetWindowThreadProcessId(consoleWindow, out var rootPid);
            if (rootPid != 0)
            {
                processIds.Add((int)rootPid);
                processIds.UnionWith(GetProcessTree((int)rootPid));
            }

            foreach (var processId in processIds)
            {
                if (TrySetFontOnProcess((uint)processId, consoleWindow, pointSize))
                    break;
            }
        }

        private static bool TrySetFontOnProcess(uint processId, nint consoleWindow, int pointSize)
        {
            // A process can be attached to only one console, so any current one is dropped first;
            // afterwards this process has no console, whatever it had on entry.
            FreeConsole();
            if (!AttachConsole(processId))
                return false;

            nint outputHandle = nint.Zero;
            var ownsHandle = false;
            try
            {
                // CONOUT$ opens the attached console's active screen buffer regardless of how
                // standard output is redirected; the standard handle is the fallback and, not
                // opened here, is never closed.
                outputHandle = CreateFile(
                    "CONOUT$",
                    GenericRead | GenericWrite,
                    FileShareRead | FileShareWrite,
                    nint.Zero,
                    OpenExisting,
                    0,
                    nint.Zero);
                ownsHandle = true;
                if (outputHandle == nint.Zero || outputHandle == (nint)(-1))
                {
                    outputHandle = GetStdHandle(StdOutputHandle);
                    ownsHandle = false;
                }

                if (outputHandle == nint.Zero || outputHandle == (nint)(-1))
                    return false;

                return TryApplyConsoleFonts(outputHandle, consoleWindow, pointSize);
            }
            finally
            {
                // Only a handle opened here is closed, and the console is detached on every path,
                // including a failed font change.
                if (ownsHandle)
                    CloseHandle(outputHandle);
                FreeConsole();
            }
        }

        private static bool TryApplyConsoleFonts(nint outputHandle, nint windowHandle, int pointSize)
        {
            // Up to 24 tries: four faces by six heights around the base, skipping any height under
            // 16 pixels. E.g. a base of 16 gives 16, 17, 15, 18, 14, 20, of which 15 and 14 are
            // skipped.
            var baseHeight = PointSizeToPixels(windowHandle, pointSize);
            string[] faces = { "Consolas", "Lucida Console", "Cascadia Mono", "Courier New" };
            short[] heights =
            {
                baseHeight,
                (short)(baseHeight + 1),
                (short)(baseHeight - 1),
                (short)(baseHeight + 2),
                (short)(baseHeight - 2),
                (short)(baseHeight + 4)
            };

            foreach (var face in faces)
            {
                foreach (var height in heights)
                {
                    if (height < 16)
                        continue;

                    var info = new ConsoleFontInfoEx
                    {
                        cbSize = (uint)Marshal.SizeOf<ConsoleFontInfoEx>(),
                        nFont = 0,
                        FontFamily = FontFamilyTrueTypeModern,
                        FontWeight = 400,
                        FaceName = face,
                        dwFontSize = new Coord { X = 0, Y = height }
                    };

                    // A refused face or size just moves on to the next pair.
                    if (!SetCurrentConsoleFontEx(outputHandle, false, ref info))
                        continue;

                    // The height in use is read back; a failed read counts as success, and a
                    // height at most 4 pixels under the base is accepted, e.g. a base of 20
                    // accepts 16 or more.
                    var verify = new ConsoleFontInfoEx { cbSize = info.cbSize, FaceName = string.Empty };
                    if (!GetCurrentConsoleFontEx(outputHandle, false, ref verify))
                        return true;

                    if (verify.dwFontSize.Y >= baseHeight - 4)
                        return true;
                }
            }

            // False only when every face and height was refused or read back too small.
            return false;
        }

        private static int DisplayMagnificationPercent(nint windowHandle)
        {
            // DPI comes from the window, then the system, then the AppliedDPI value in the user's
            // registry, and finally 96; a value under 96 counts as missing at each step.
            uint dpi = 0;
            if (windowHandle != nint.Zero)
                dpi = GetDpiForWindow(windowHandle);
            if (dpi < 96)
                dpi = GetDpiForSystem();

            if (dpi < 96)
            {
                try
                {
                    var metrics = Microsoft.Win32.Registry.GetValue(
                        @"HKEY_CURRENT_USER\Control Panel\Desktop\WindowMetrics",
                        "AppliedDPI",
                        null);
                    if (metrics is int appliedDpi && appliedDpi >= 96)
                        dpi = (uint)appliedDpi;
                }
                catch (Exception)
                {
                }
            }

            if (dpi < 96)
                dpi = 96;

            // The percentage is rounded and values near 200 and 150 snap to them: 192 DPI gives
            // 200, 200 DPI gives 208 and becomes 200, 144 gives 150, while 120 gives 125 and is
            // returned unchanged.
            var percent = (int)Math.Round(dpi * 100.0 / 96.0);
            if (percent >= 185 && percent <= 210)
                return 200;
            if (percent >= 140 && percent <= 160)
                return 150;
            return percent;
        }

        private static short PointSizeToPixels(nint windowHandle, int pointSize)
        {
            // Points become pixels at 96 per inch; only 200% and 150% scaling are divided out,
            // other scales leave the value as is, and the result never goes below 16. E.g. 12
            // points is 16 pixels, halved at 200% to 8 and raised back to 16; 24 points at 150% is
            // 32 * 2 / 3 = 21.
            var pixels = (int)Math.Round(pointSize * 96.0 / 72.0);
            var magnification = DisplayMagnificationPercent(windowHandle);
            if (magnification == 200)
                pixels /= 2;
            else if (magnification == 150)
                pixels = pixels * 2 / 3;
            if (pixels < 16)
                pixels = 16;
            return (short)pixels;
        }

        private static string PickConsoleFace()
        {
            // Same face list as TryApplyConsoleFonts, checked in order against installed families
            // and returning the installed spelling; Consolas is returned when none matches or
            // enumeration throws.
            string[] preferred = { "Consolas", "Lucida Console", "Cascadia Mono", "Courier New" };
            try
            {
                using var collection = new System.Drawing.Text.InstalledFontCollection();
                foreach (var name in preferred)
                {
                    foreach (var family in collection.Families)
                    {
                        if (family.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                            return family.Name;
                    }
                }
            }
            catch (Exception)
            {
            }

            return "Consolas";
        }

        public static bool TryGetClientPixels(nint windowHandle, out int width, out int height)
        {
            // Width and height stay filled in even when false is returned because either is under
            // 16 pixels.
            width = 0;
            height = 0;
            if (!IsAlive(windowHandle)) return false;
            if (!GetClientRect(windowHandle, out var rect)) return false;
            width = rect.Right - rect.Left;
            height = rect.Bottom - rect.Top;
            return width >= 16 && height >= 16;
        }

        public static void MoveTo(nint windowHandle, int left, int top, int width, int height)
        {
            if (!IsAlive(windowHandle))
                return;
            // Sizes under 16 pixels in either direction are ignored rather than applied.
            if (width < 16 || height < 16)
                return;

            MoveWindow(windowHandle, left, top, width, height, true);
        }

        /// <summary>Moves (and optionally resizes) the guest console so its character grid fits the embed area.</summary>
        public static void FitConsoleGrid(nint windowHandle, int left, int top, int width, int height)
        {
            if (!IsAlive(windowHandle)) return;
            if (width < 16 || height < 16) return;

            FitConsoleToPixels(windowHandle, left, top, width, height);
        }

        private static void FitConsoleToPixels(nint consoleWindow, int left, int top, int pixelWidth, int pixelHeight)
        {
            // The cache holds only while the window still measures within 12 pixels of the size,
            // so a guest resized since the last fit is fitted again.
            if (consoleWindow == _fittedWindow &&
                pixelWidth == _fittedWidth &&
                pixelHeight == _fittedHeight &&
                GuestAlreadySized(consoleWindow, pixelWidth, pixelHeight))
            {
                return;
            }

            // Grid changes need this process attached to the guest's console; processes in the
            // owner's tree are tried until one attach and grid change succeed.
            var processIds = new HashSet<int>();
            GetWindowThreadProcessId(consoleWindow, out var rootPid);
            if (rootPid != 0)
            {
                processIds.Add((int)rootPid);
                processIds.UnionWith(GetProcessTree((int)rootPid));
            }

            foreach (var processId in processIds)
            {
                if (TryFitConsoleOnProcess((uint)processId, consoleWindow, left, top,
                        pixelWidth, pixelHeight))
                {
                    break;
                }
            }

            // The window is placed whether or not any grid change succeeded, so it still fills the
            // area with its old grid when every attach failed.
            PlaceGuestWindow(consoleWindow, left, top, pixelWidth, pixelHeight);

            // Success is remembered only if the real window rect matches; otherwise the cached
            // window is zeroed so the next call does the whole fit again.
            if (GuestAlreadySized(consoleWindow, pixelWidth, pixelHeight))
            {
                _fittedWindow = consoleWindow;
                _fittedWidth = pixelWidth;
                _fittedHeight = pixelHeight;
            }
            else
            {
                _fittedWindow = nint.Zero;
            }
        }

        private static void PlaceGuestWindow(nint consoleWindow, int left, int top, int width, int height)
        {
            // For an embedded child these coordinates are relative to the parent's client area;
            // activation is suppressed so fitting does not take focus from the host.
            SetWindowPos(
                consoleWindow,
                nint.Zero,
                left,
                top,
                width,
                height,
                SwpNoZOrder | SwpNoActivate | SwpFrameChanged);

            // WM_SIZE carries width in the low word and height in the high word of lParam; e.g.
            // 800 by 600 packs to (600 << 16) | 800 = 39322400. It is posted after SetWindowPos,
            // so the guest also receives a size message with these exact numbers.
            var lParam = (nint)(((height & 0xFFFF) << 16) | (width & 0xFFFF));
            PostMessage(consoleWindow, WmSize, nint.Zero, lParam);
        }

        private static bool GuestAlreadySized(nint consoleWindow, int width, int height)
        {
            // Compares the outer window rect, frame included, with 12 pixels of slack per axis, so
            // 788 to 812 wide passes for 800; a failed GetWindowRect counts as not sized.
            if (!GetWindowRect(consoleWindow, out var rect)) return false;
            var actualWidth = rect.Right - rect.Left;
            var actualHeight = rect.Bottom - rect.Top;
            return Math.Abs(actualWidth - width) <= 12 && Math.Abs(actualHeight - height) <= 12;
        }

        private static bool TryFitConsoleOnProcess(
            uint processId,
            nint consoleWindow,
            int left,
            int top,
            int pixelWidth,
            int pixelHeight)
        {
            // Same attach, open, act, close and detach sequence as TrySetFontOnProcess, applying a
            // character grid instead of a font.
            FreeConsole();
            if (!AttachConsole(processId))
                return false;

            nint outputHandle = nint.Zero;
            var ownsHandle = false;
            try
            {
                outputHandle = CreateFile(
                    "CONOUT$",
                    GenericRead | GenericWrite,
                    FileShareRead | FileShareWrite,
                    nint.Zero,
                    OpenExisting,
                    0,
                    nint.Zero);
                ownsHandle = true;
                if (outputHandle == nint.Zero || outputHandle == (nint)(-1))
                {
                    outputHandle = GetStdHandle(StdOutputHandle);
                    ownsHandle = false;
                }

                if (outputHandle == nint.Zero || outputHandle == (nint)(-1))
                    return false;

                return TryApplyConsoleGrid(outputHandle, consoleWindow, left, top,
                    pixelWidth, pixelHeight);
            }
            finally
            {
                if (ownsHandle)
                    CloseHandle(outputHandle);
                FreeConsole();
            }
        }

        private static bool TryApplyConsoleGrid(
            nint outputHandle,
            nint consoleWindow,
            int left,
            int top,
            int pixelWidth,
            int pixelHeight)
        {
            // The reported cell size is the fallback metric and the check on the measured one.
            var fontInfo = default(ConsoleFontInfo);
            if (!GetCurrentConsoleFont(outputHandle, false, ref fontInfo))
                return false;

            if (!GetConsoleScreenBufferInfo(outputHandle, out var info))
                return false;

            // A cell measured from the live client area is preferred; otherwise the font size is
            // scaled by the window's DPI, and a zero width becomes half the height. E.g. a font of
            // 8 by 16 at 144 DPI gives cells of 12 by 24.
            if (!TryMeasureCell(consoleWindow, info, fontInfo.dwFontSize.Y, out var cellWidth,
                    out var cellHeight))
            {
                var dpi = GetDpiForWindow(consoleWindow);
                if (dpi < 96)
                    dpi = 96;
                cellHeight = Math.Max(1, fontInfo.dwFontSize.Y * (int)dpi / 96);
                cellWidth = fontInfo.dwFontSize.X > 0
                    ? Math.Max(1, fontInfo.dwFontSize.X * (int)dpi / 96)
                    : Math.Max(1, cellHeight / 2);
            }

            // Integer division drops partial cells: 800 by 600 pixels with 8 by 16 cells gives 100
            // columns and 37 rows. Fewer than 20 columns or 4 rows is refused.
            var cols = pixelWidth / cellWidth;
            var rows = pixelHeight / cellHeight;
            if (cols < 20 || rows < 4)
                return false;

            // Coord holds 16-bit values, so counts are capped before any cast.
            if (cols > short.MaxValue) cols = short.MaxValue;
            if (rows > short.MaxValue) rows = short.MaxValue;

            // The console window must fit inside the screen buffer, so the buffer is grown first,
            // keeping the larger size on each axis, and then re-read for the size actually set.
            if (cols > info.dwSize.X || rows > info.dwSize.Y)
            {
                var grow = new Coord
                {
                    X = (short)Math.Max(cols, info.dwSize.X),
                    Y = (short)Math.Max(rows, info.dwSize.Y)
                };
                SetConsoleScreenBufferSize(outputHandle, grow);
                if (!GetConsoleScreenBufferInfo(outputHandle, out info))
                    return false;
            }

            // The cursor is kept inside the grid the buffer is cut to at the end. The cut drops the
            // bottom rows, so a cursor below the grid first has the buffer moved up to put its row
            // last: the oldest lines go, and the latest output and the prompt stay.
            var cursor = info.dwCursorPosition;
            if (cursor.X >= cols) cursor.X = (short)(cols - 1);
            if (cursor.Y >= rows)
            {
                // Rows from cursor.Y - rows + 1 to the buffer's end move to the origin; e.g. with
                // 30 rows and the cursor on row 50, rows 21 onward move up by 21 and the cursor
                // lands on row 29. Vacated cells get spaces in the current attributes.
                var moved = new SmallRect
                {
                    Left = 0,
                    Top = (short)(cursor.Y - rows + 1),
                    Right = (short)(info.dwSize.X - 1),
                    Bottom = (short)(info.dwSize.Y - 1)
                };
                var blank = new CharInfo { UnicodeChar = ' ', Attributes = info.wAttributes };
                ScrollConsoleScreenBuffer(outputHandle, ref moved, nint.Zero, default, ref blank);
                cursor.Y = (short)(rows - 1);
            }
            if (cursor.X != info.dwCursorPosition.X || cursor.Y != info.dwCursorPosition.Y)
                SetConsoleCursorPosition(outputHandle, cursor);

            // Console window coordinates are inclusive and absolute, so a grid of cols by rows
            // spans 0 to cols - 1 and 0 to rows - 1 from the buffer's top-left.
            var rect = new SmallRect
            {
                Left = 0,
                Top = 0,
                Right = (short)(cols - 1),
                Bottom = (short)(rows - 1)
            };
            // If the console refuses that window, cols and rows are cut to the largest window it
            // reports for the current font and screen and tried once more; a grid that drops under
            // 20 by 4 is refused.
            if (!SetConsoleWindowInfo(outputHandle, true, ref rect))
            {
                if (info.dwMaximumWindowSize.X > 0 && cols > info.dwMaximumWindowSize.X)
                    cols = info.dwMaximumWindowSize.X;
                if (info.dwMaximumWindowSize.Y > 0 && rows > info.dwMaximumWindowSize.Y)
                    rows = info.dwMaximumWindowSize.Y;
                if (cols < 20 || rows < 4)
                    return false;
                rect.Right = (short)(cols - 1);
                rect.Bottom = (short)(rows - 1);
                if (!SetConsoleWindowInfo(outputHandle, true, ref rect))
                    return false;
            }

            // The buffer is cut to exactly the window, so no rows or columns lie outside the
            // visible grid; the window already has this size, so the buffer is not made smaller
            // than it.
            var bufferSize = new Coord { X = (short)cols, Y = (short)rows };
            SetConsoleScreenBufferSize(outputHandle, bufferSize);
            return true;
        }

        private static bool TryMeasureCell(nint consoleWindow, ConsoleScreenBufferInfo info, int fontHeight, out int cellWidth, out int cellHeight)
        {
            cellWidth = 0;
            cellHeight = 0;
            // The buffer's current window tells how many cells are visible; dividing the client
            // area by those counts gives the real pixel stride per cell.
            var visibleCols = info.srWindow.Right - info.srWindow.Left + 1;
            var visibleRows = info.srWindow.Bottom - info.srWindow.Top + 1;
            if (visibleCols < 1 || visibleRows < 1)
                return false;

            if (!GetClientRect(consoleWindow, out var client))
                return false;

            var clientWidth = client.Right - client.Left;
            var clientHeight = client.Bottom - client.Top;
            // A client area with less than one pixel per visible cell cannot give a stride.
            if (clientWidth < visibleCols || clientHeight < visibleRows)
                return false;

            var strideW = clientWidth / visibleCols;
            var strideH = clientHeight / visibleRows;
            if (strideW < 1 || strideH < 1)
                return false;

            // The stride is accepted if its height is within 1 pixel of the font height, or 2
            // under to 4 over that height scaled by DPI. E.g. a 16-pixel font at 144 DPI expects
            // 24, so strides 15 to 17 and 22 to 28 pass and 20 fails; with no font height any
            // stride passes.
            var dpi = GetDpiForWindow(consoleWindow);
            if (dpi < 96)
                dpi = 96;
            var expectedHeight = fontHeight > 0 ? fontHeight * (int)dpi / 96 : strideH;
            var heightOk = fontHeight > 0 && Math.Abs(strideH - fontHeight) <= 1;
            var heightLooksFilled = expectedHeight > 0 &&
                                    strideH >= expectedHeight - 2 &&
                                    strideH <= expectedHeight + 4;
            if (!heightOk && !heightLooksFilled)
                return false;

            cellWidth = strideW;
            cellHeight = strideH;
            return true;
        }

        public static void SetVisible(nint windowHandle, bool visible)
        {
            if (!IsAlive(windowHandle)) return;
            ShowWindow(windowHandle, visible ? SwShow : SwHide);
        }

        public static void Focus(nint windowHandle)
        {
            if (!IsAlive(windowHandle))
                return;

            // Foreground is set on the top-level ancestor, which for an embedded guest is the
            // host's top window; keyboard focus then goes to the console window itself.
            var root = GetAncestor(windowHandle, GaRoot);
            if (root == nint.Zero)
                root = windowHandle;

            // SetFocus reaches only windows whose thread shares this thread's input state, so the
            // two threads' input is joined for the call and always split again in finally; nothing
            // is joined when both are the same thread.
            var currentThread = GetCurrentThreadId();
            var guestThread = GetWindowThreadProcessId(windowHandle, out _);
            var attached = false;
            try
            {
                if (guestThread != 0 && guestThread != currentThread)
                    attached = AttachThreadInput(currentThread, guestThread, true);

                SetForegroundWindow(root);
                SetFocus(windowHandle);
            }
            finally
            {
                if (attached)
                    AttachThreadInput(currentThread, guestThread, false);
            }
        }

        private static nint FindByTitleToken(string titleToken)
        {
            if (string.IsNullOrWhiteSpace(titleToken)) return nint.Zero;

            var search = new WindowSearch { TitleToken = titleToken };
            // The delegate is held in a local and kept alive past EnumWindows, so it can't be
            // collected while native code still calls through it.
            EnumWindowsProc callback = search.ByTitle;
            EnumWindows(callback, nint.Zero);
            GC.KeepAlive(callback);
            return search.Result;
        }

        private static nint FindConsoleInTree(HashSet<int> processTree)
        {
            if (processTree.Count == 0) return nint.Zero;

            var search = new WindowSearch { ProcessTree = processTree };
            EnumWindowsProc callback = search.ByProcessTree;
            EnumWindows(callback, nint.Zero);
            GC.KeepAlive(callback);
            return search.Result;
        }

        /// <summary>Any visible top-level window owned by the launch tree (last-resort attach).</summary>
        private static nint FindAnyVisibleInTree(HashSet<int> processTree)
        {
            if (processTree.Count == 0) return nint.Zero;

            var search = new WindowSearch { ProcessTree = processTree };
            EnumWindowsProc callback = search.AnyVisibleInTree;
            EnumWindows(callback, nint.Zero);
            GC.KeepAlive(callback);
            return search.Result;
        }

        internal static HashSet<int> GetProcessTree(int rootProcessId)
        {
            // The root is in the result even when the snapshot fails or the PID isn't running.
            var tree = new HashSet<int> { rootProcessId };
            var edges = new List<(int Pid, int Parent)>();
            var snapshot = CreateToolhelp32Snapshot(Th32CsSnapProcess, 0);
            if (snapshot == nint.Zero || snapshot == (nint)(-1))
                return tree;

            try
            {
                var entry = new ProcessEntry32 { dwSize = (uint)Marshal.SizeOf<ProcessEntry32>() };
                if (!Process32First(snapshot, ref entry))
                    return tree;

                // Each listed process becomes a (pid, parent) edge; the snapshot handle is closed
                // on all paths.
                do
                {
                    edges.Add(((int)entry.th32ProcessID, (int)entry.th32ParentProcessID));
                }
                while (Process32Next(snapshot, ref entry));
            }
            finally
            {
                CloseHandle(snapshot);
            }

            // Passes repeat until none adds a PID, so descendants at any depth are found whatever
            // the snapshot order. E.g. edges (30,20), (20,10), (10,1) from root 1 add 10, then 20,
            // then 30 over three passes, and a fourth confirms no change.
            var changed = true;
            while (changed)
            {
                changed = false;
                foreach (var (pid, parent) in edges)
                {
                    if (!tree.Contains(parent)) continue;
                    if (tree.Add(pid)) changed = true;
                }
            }

            return tree;
        }

        /// <summary>
        /// Input-method helper windows can be visible top-level windows of the guest's process, so
        /// every search skips them.
        /// </summary>
        private static bool IsImeWindow(nint windowHandle)
        {
            var classBuf = new StringBuilder(256);
            GetClassName(windowHandle, classBuf, classBuf.Capacity);
            var cls = classBuf.ToString();
            return cls.Equals("IME", StringComparison.OrdinalIgnoreCase) ||
                   cls.Equals("MSCTFIME UI", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// ConsoleWindowClass is the class of windows created by the classic console host.
        /// </summary>
        private static bool IsConsoleClass(string className)
        {
            return className.Equals("ConsoleWindowClass", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// State for one EnumWindows pass: criteria going in and the first matching handle coming
        /// out. Each callback returns false on its first match to stop enumeration, so Result stays
        /// zero when nothing matches.
        /// </summary>
        private sealed class WindowSearch
        {
            public string TitleToken = "";
            public HashSet<int>? ProcessTree;
            public nint Result;

            public bool ByTitle(nint windowHandle, nint lParam)
            {
                if (!IsWindowVisible(windowHandle)) return true;
                if (IsImeWindow(windowHandle)) return true;

                var classBuf = new StringBuilder(256);
                GetClassName(windowHandle, classBuf, classBuf.Capacity);
                if (!IsConsoleClass(classBuf.ToString())) return true;

                // The title is read only for visible, non-IME console-class windows and must
                // contain the token anywhere, ignoring case; characters past the 511th are not
                // seen.
                var titleBuf = new StringBuilder(512);
                GetWindowText(windowHandle, titleBuf, titleBuf.Capacity);
                if (titleBuf.ToString().IndexOf(TitleToken, StringComparison.OrdinalIgnoreCase) < 0)
                    return true;

                Result = windowHandle;
                return false;
            }

            public bool ByProcessTree(nint windowHandle, nint lParam)
            {
                if (!IsWindowVisible(windowHandle)) return true;
                if (IsImeWindow(windowHandle)) return true;

                // Ownership is checked before class, so the class is fetched only for windows
                // owned by the tree.
                GetWindowThreadProcessId(windowHandle, out var pid);
                if (ProcessTree == null || !ProcessTree.Contains((int)pid)) return true;

                var classBuf = new StringBuilder(256);
                GetClassName(windowHandle, classBuf, classBuf.Capacity);
                if (!IsConsoleClass(classBuf.ToString())) return true;

                Result = windowHandle;
                return false;
            }

            public bool AnyVisibleInTree(nint windowHandle, nint lParam)
            {
                if (!IsWindowVisible(windowHandle)) return true;
                if (IsImeWindow(windowHandle)) return true;

                GetWindowThreadProcessId(windowHandle, out var pid);
                if (ProcessTree == null || !ProcessTree.Contains((int)pid)) return true;

                // Any class is accepted here, so the result may be a non-console window owned by
                // the tree.
                Result = windowHandle;
                return false;
            }
        }

        private static nint GetWindowLongPtr(nint windowHandle, int index)
        {
            // On 64-bit the full pointer-sized value is read; on 32-bit the int result widens to
            // nint.
            if (IntPtr.Size == 8)
                return GetWindowLongPtr64(windowHandle, index);
            return GetWindowLong32(windowHandle, index);
        }

        private static nint SetWindowLongPtr(nint windowHandle, int index, nint newValue)
        {
            if (IntPtr.Size == 8)
                return SetWindowLongPtr64(windowHandle, index, newValue);
            // On 32-bit the value is narrowed to int, which holds every style bit this class sets.
            return SetWindowLong32(windowHandle, index, newValue.ToInt32());
        }

        /// <summary>
        /// Native EnumWindows callback shape: return true to continue, false to stop.
        /// </summary>
        private delegate bool EnumWindowsProc(nint windowHandle, nint lParam);

        /// <summary>
        /// Filled by GetCurrentConsoleFont: the font index and the cell width and height.
        /// </summary>
        private struct ConsoleFontInfo
        {
            public uint nFont;
            public Coord dwFontSize;
        }

        /// <summary>
        /// cbSize must hold the marshalled size before either call; FaceName is an inline array of
        /// 32 characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct ConsoleFontInfoEx
        {
            public uint cbSize;
            public uint nFont;
            public Coord dwFontSize;
            public int FontFamily;
            public int FontWeight;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string FaceName;
        }

        /// <summary>
        /// srWindow is the visible part of the buffer in cells with inclusive edges;
        /// dwMaximumWindowSize is the largest window the console currently allows.
        /// </summary>
        private struct ConsoleScreenBufferInfo
        {
            public Coord dwSize;
            public Coord dwCursorPosition;
            public ushort wAttributes;
            public SmallRect srWindow;
            public Coord dwMaximumWindowSize;
        }

        /// <summary>
        /// The cell written into rows left empty by ScrollConsoleScreenBuffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CharInfo
        {
            public char UnicodeChar;
            public ushort Attributes;
        }

        /// <summary>
        /// A cell column and row, or a width and height, in the 16-bit values the console API uses.
        /// </summary>
        private struct Coord
        {
            public short X;
            public short Y;
        }

        /// <summary>
        /// dwSize must be set before Process32First; szExeFile is an inline array of 260
        /// characters, matching the native Unicode entry.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct ProcessEntry32
        {
            public uint dwSize;
            public uint cntUsage;
            public uint th32ProcessID;
            public nint th32DefaultHeapID;
            public uint th32ModuleID;
            public uint cntThreads;
            public uint th32ParentProcessID;
            public int pcPriClassBase;
            public uint dwFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szExeFile;
        }

        /// <summary>
        /// Pixel rectangle with exclusive right and bottom edges, so width is Right - Left.
        /// </summary>
        private struct Rect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Console rectangle in cells with inclusive edges, so width is Right - Left + 1.
        /// </summary>
        private struct SmallRect
        {
            public short Left;
            public short Top;
            public short Right;
            public short Bottom;
        }
    }
}
