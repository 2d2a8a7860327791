/*
 * Sends synthetic keyboard and mouse input records to a hosted window's console, and reads screen
 * text back from it. Every public operation takes the process ids from
 * GuestWindow.ConsoleProcessCandidates and tries each one in turn. For each candidate it detaches
 * from any console, attaches to the candidate, opens CONIN$ or CONOUT$ and does its work, then
 * closes the handles and detaches again. Key presses share WithConsoleInput and WriteRecords.
 * ClickPixel and ReadVisibleText open their own handles because they also need the screen buffer
 * geometry. No console stays attached between calls, so calls can come in any order.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace AI_BUDDY;

/// <summary>
/// Writes input into, and reads text from, a hosted console window.
/// AttachConsole only succeeds for a process that actually owns the
/// console, and that process can sit anywhere in the launched process
/// tree. ConsoleProcessCandidates walks the whole tree, and each
/// operation tries the processes in turn.
/// We attach and detach around every operation rather than holding the
/// console, because a process can be attached to only one console at a
/// time.
/// </summary>
internal static class ConsoleIO
{
    /// <summary>
    /// These are the access and share flags for opening CONIN$ and CONOUT$. Sharing read and write
    /// lets the handle open while the hosted program holds its own handles to the same console.
    /// </summary>
    const uint GenericRead = 0x80000000;
    const uint GenericWrite = 0x40000000;
    const uint FileShareRead = 0x00000001;
    const uint FileShareWrite = 0x00000002;
    const uint OpenExisting = 3;
    /// <summary>
    /// KeyEvent marks an INPUT_RECORD as a key record. MouseEvent, declared further down, marks the
    /// mouse variant.
    /// </summary>
    const ushort KeyEvent = 0x0001;
    const ushort VirtualKeyReturn = 0x0D;

    /// <summary>
    /// AttachConsole fails while this process is already attached to a console, which is why every
    /// loop calls FreeConsole before it.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    static extern bool AttachConsole(uint processId);

    [DllImport("kernel32.dll", SetLastError = true)]
    static extern bool FreeConsole();

    /// <summary>
    /// On failure CreateFile returns INVALID_HANDLE_VALUE (-1), so every caller tests the handle
    /// against both zero and -1.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern IntPtr CreateFile(
        string fileName,
        uint access,
        uint share,
        IntPtr security,
        uint creation,
        uint flags,
        IntPtr template);

    [DllImport("kernel32.dll", SetLastError = true)]
    static extern bool CloseHandle(IntPtr handle);

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern bool WriteConsoleInput(
        IntPtr inputHandle,
        InputRecord[] records,
        uint length,
        out uint written);

    [DllImport("kernel32.dll", SetLastError = true)]
    static extern bool GetConsoleScreenBufferInfo(IntPtr outputHandle, out ScreenBufferInfo info);

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern bool ReadConsoleOutputCharacter(
        IntPtr outputHandle,
        StringBuilder buffer,
        uint length,
        Coord readCoord,
        out uint charsRead);

    /// <summary>
    /// Map type 0 translates a virtual-key code into a scan code.
    /// </summary>
    [DllImport("user32.dll")]
    static extern uint MapVirtualKey(uint virtualKey, uint mapType);

    /// <summary>
    /// The high bit (0x8000) of the result is set while the key is held down.
    /// </summary>
    [DllImport("user32.dll")]
    static extern short GetKeyState(int virtualKey);

    /// <summary>
    /// Types text into the given console window.
    /// The text is written one UTF-16 code unit at a time, so non-ASCII
    /// characters arrive intact. Embedded newlines become " | ": each one
    /// would otherwise submit a partial command.
    /// </summary>
    public static bool TypeText(IntPtr consoleWindow, string text)
    {
        // Any "\r\n" or lone "\r" becomes "\n" first, so each line break turns into exactly one
        // separator. For example, "ls\r\ncd x" becomes "ls | cd x".
        string single = text.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", " | ");
        if (single.Length == 0)
            return true;

        // Each character gets two records, a key-down and a key-up. A virtual key of 0 leaves the
        // receiving program to go by UnicodeChar alone.
        List<InputRecord> records = new(single.Length * 2);
        foreach (char character in single)
        {
            records.Add(MakeKey(character, virtualKey: 0, keyDown: true));
            records.Add(MakeKey(character, virtualKey: 0, keyDown: false));
        }
        return WithConsoleInput(consoleWindow, (inputHandle) => WriteRecords(inputHandle, records));
    }

    /// <summary>Presses Enter in the given console.</summary>
    public static bool PressEnter(IntPtr consoleWindow)
    {
        // Enter carries both the Return virtual key and '\r', whereas TypeText never sends a key
        // code.
        List<InputRecord> records = new()
        {
            MakeKey('\r', VirtualKeyReturn, keyDown: true),
            MakeKey('\r', VirtualKeyReturn, keyDown: false)
        };
        return WithConsoleInput(consoleWindow, (inputHandle) => WriteRecords(inputHandle, records));
    }

    /// <summary>
    /// Presses a key by its virtual-key code, e.g. 38 for the Up arrow.
    /// The character goes to the KEY_EVENT_RECORD's UnicodeChar, so
    /// programs reading either the key code or the character see the key.
    /// The control-key state carries shift, control, and alt as they are
    /// currently held, and marks navigation keys as extended.
    /// Shift, control and alt on their own are not sent.
    /// </summary>
    public static bool PressVirtualKey(IntPtr consoleWindow, ushort virtualKey)
    {
        // A modifier on its own returns false without touching the console. Its state reaches the
        // console instead through the control-key flags of the next key.
        if (virtualKey is 0x10 or 0x11 or 0x12)
            return false;


        ushort scanCode = (ushort)MapVirtualKey(virtualKey, 0);
        // The modifiers are read as they are held right now. Shift held during a key press
        // therefore sets both the Shift flag and a shifted character.
        bool shift = (GetKeyState(0x10) & 0x8000) != 0;
        bool control = (GetKeyState(0x11) & 0x8000) != 0;
        bool alt = (GetKeyState(0x12) & 0x8000) != 0;
        char character = CharacterFor(virtualKey, scanCode, shift, control, alt);
        // The bits follow the console control-key state: 0x0010 for Shift, 0x0008 for left Ctrl
        // and 0x0002 for left Alt.
        uint controlKeyState = 0;
        if (shift)
            controlKeyState |= 0x0010;
        if (control)
            controlKeyState |= 0x0008;
        if (alt)
            controlKeyState |= 0x0002;
        // Page Up through the arrow keys (0x21–0x28), Insert (0x2D) and Delete (0x2E) get the
        // enhanced-key bit 0x0100. This bit tells them apart from the numeric-keypad keys that
        // share their scan codes.
        bool extended = virtualKey is >= 0x21 and <= 0x28 or 0x2D or 0x2E;
        if (extended)
            controlKeyState |= 0x0100;

        List<InputRecord> records = new()
        {
            MakeKey(character, virtualKey, keyDown: true, scanCode, controlKeyState),
            MakeKey(character, virtualKey, keyDown: false, scanCode, controlKeyState)
        };
        return WithConsoleInput(consoleWindow, (inputHandle) => WriteRecords(inputHandle, records));
    }

    /// <summary>
    /// Delivers a mouse move, a left-button press and a release to the
    /// hosted console, at the cell under the given client pixel.
    /// The records are written straight into the console input buffer,
    /// without the activation or focus state that SendInput requires.
    /// </summary>
    public static bool ClickPixel(IntPtr consoleWindow, int pixelX, int pixelY)
    {
        // The client size is needed to turn pixels into cells; without it the click is dropped.
        if (!GuestWindow.TryGetClientPixels(consoleWindow, out int clientWidth, out int clientHeight))
            return false;

        foreach (int processId in GuestWindow.ConsoleProcessCandidates(consoleWindow))
        {
            FreeConsole();
            if (!AttachConsole((uint)processId))
                continue;

            IntPtr outputHandle = IntPtr.Zero;
            IntPtr inputHandle = IntPtr.Zero;
            try
            {
                outputHandle = CreateFile("CONOUT$", GenericRead | GenericWrite,
                    FileShareRead | FileShareWrite, IntPtr.Zero, OpenExisting, 0, IntPtr.Zero);
                inputHandle = CreateFile("CONIN$", GenericRead | GenericWrite,
                    FileShareRead | FileShareWrite, IntPtr.Zero, OpenExisting, 0, IntPtr.Zero);
                // A continue inside the try still runs the finally block, so any handle already
                // opened is closed and the console released before the next candidate.
                if (outputHandle == IntPtr.Zero || outputHandle == new IntPtr(-1))
                    continue;
                if (inputHandle == IntPtr.Zero || inputHandle == new IntPtr(-1))
                    continue;
                if (!GetConsoleScreenBufferInfo(outputHandle, out ScreenBufferInfo info))
                    continue;

                // Window is an inclusive rectangle, so a window spanning columns 0 to 119 is 120
                // columns wide.
                int columns = info.Window.Right - info.Window.Left + 1;
                int rows = info.Window.Bottom - info.Window.Top + 1;
                if (columns < 1 || rows < 1)
                    continue;

                // Cell size is the client size divided evenly by the visible cells, floored at 1.
                // Example: 960 pixels over 120 columns gives 8 pixels per column, so pixelX 205
                // maps to column 25 plus Window.Left. A pixel past the last cell is clamped to
                // column 119.
                int pixelsPerColumn = Math.Max(1, clientWidth / columns);
                int pixelsPerRow = Math.Max(1, clientHeight / rows);
                int column = info.Window.Left + Math.Clamp(pixelX / pixelsPerColumn, 0, columns - 1);
                int row = info.Window.Top + Math.Clamp(pixelY / pixelsPerRow, 0, rows - 1);

                // The sequence is a move, then a left-button press (0x0001), then a release with
                // no buttons, all at the same cell. The program thus sees the pointer position
                // before the click.
                List<InputRecord> records = new()
                {
                    MakeMouse(column, row, buttonState: 0, moved: true),
                    MakeMouse(column, row, buttonState: 0x0001, moved: false),
                    MakeMouse(column, row, buttonState: 0, moved: false)
                };
                // The first candidate that gets this far decides the result, and no further
                // candidates are tried even when the write fails.
                return WriteRecords(inputHandle, records);
            }
            finally
            {
                if (outputHandle != IntPtr.Zero && outputHandle != new IntPtr(-1))
                    CloseHandle(outputHandle);
                if (inputHandle != IntPtr.Zero && inputHandle != new IntPtr(-1))
                    CloseHandle(inputHandle);
                FreeConsole();
            }
        }
        return false;
    }

    /// <summary>
    /// Reads the console's visible rows, with trailing blanks and trailing
    /// empty rows removed. Returns null when no console could be read.
    /// </summary>
    public static string? ReadVisibleText(IntPtr consoleWindow)
    {
        string? result = null;

        foreach (int processId in GuestWindow.ConsoleProcessCandidates(consoleWindow))
        {
            FreeConsole();
            if (!AttachConsole((uint)processId))
                continue;

            IntPtr outputHandle = CreateFile("CONOUT$", GenericRead | GenericWrite,
                FileShareRead | FileShareWrite, IntPtr.Zero, OpenExisting, 0, IntPtr.Zero);
            try
            {
                if (outputHandle == IntPtr.Zero || outputHandle == new IntPtr(-1))
                    continue;
                if (!GetConsoleScreenBufferInfo(outputHandle, out ScreenBufferInfo info))
                    continue;

                // Each row is read across the full buffer width, Size.X, starting at column 0.
                // Text scrolled out of view horizontally is therefore included.
                int width = info.Size.X;
                List<string> lines = new();
                StringBuilder line = new(width);
                // Only the visible rows, Window.Top to Window.Bottom inclusive, are read, not the
                // scrollback above them.
                for (short y = info.Window.Top; y <= info.Window.Bottom; y++)
                {
                    line.Clear();
                    line.EnsureCapacity(width);
                    Coord coord = new() { X = 0, Y = y };
                    // A failed read stops at that row but keeps the rows already read, so the
                    // result can be shorter than the window.
                    if (!ReadConsoleOutputCharacter(outputHandle, line, (uint)width, coord, out uint charsRead))
                        break;

                    // At most charsRead characters are kept, and the trailing blanks that pad each
                    // console row are trimmed.
                    lines.Add(line.ToString(0, (int)Math.Min(charsRead, (uint)line.Length)).TrimEnd());
                }

                // Empty rows are dropped only at the bottom; empty rows between lines of text
                // stay.
                while (lines.Count > 0 && lines[^1].Length == 0)
                    lines.RemoveAt(lines.Count - 1);
                result = string.Join(Environment.NewLine, lines);
                // The first successful read ends the search, and the finally block still runs on
                // the way out.
                break;
            }
            finally
            {
                if (outputHandle != IntPtr.Zero && outputHandle != new IntPtr(-1))
                    CloseHandle(outputHandle);
                FreeConsole();
            }
        }

        return result;
    }


    /// <summary>
    /// Runs action on the first candidate whose CONIN$ opens and returns action's result unchanged,
    /// or false when no candidate works. The handle is closed right after action returns, so action
    /// must not keep it.
    /// </summary>
    static bool WithConsoleInput(IntPtr consoleWindow, Func<IntPtr, bool> action)
    {
        foreach (int processId in GuestWindow.ConsoleProcessCandidates(consoleWindow))
        {
            FreeConsole();
            if (!AttachConsole((uint)processId))
                continue;

            IntPtr inputHandle = CreateFile("CONIN$", GenericRead | GenericWrite,
                FileShareRead | FileShareWrite, IntPtr.Zero, OpenExisting, 0, IntPtr.Zero);
            try
            {
                if (inputHandle == IntPtr.Zero || inputHandle == new IntPtr(-1))
                    continue;
                return action(inputHandle);
            }
            finally
            {
                if (inputHandle != IntPtr.Zero && inputHandle != new IntPtr(-1))
                    CloseHandle(inputHandle);
                FreeConsole();
            }
        }
        return false;
    }

    static bool WriteRecords(IntPtr inputHandle, List<InputRecord> records)
    {
        // Records are written in chunks of at most 512, advancing by the count actually written,
        // so a partial write resends the remainder. Example: 1300 records go out as 512, 512 and
        // 276 when every write completes.
        InputRecord[] buffer = records.ToArray();
        int offset = 0;
        while (offset < buffer.Length)
        {
            int take = Math.Min(512, buffer.Length - offset);
            InputRecord[] chunk = new InputRecord[take];
            Array.Copy(buffer, offset, chunk, 0, take);
            if (!WriteConsoleInput(inputHandle, chunk, (uint)take, out uint written))
                return false;
            // A successful call that writes nothing would otherwise loop forever, so it counts as
            // failure.
            if (written == 0)
                return false;
            offset += (int)written;
        }
        return true;
    }


    /// <summary>
    /// The explicit layout mirrors the 20-byte INPUT_RECORD: a 2-byte event type, 2 bytes of
    /// padding and a 16-byte union. Key and mouse fields overlap, so only the set matching
    /// EventType is meaningful.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 20, CharSet = CharSet.Unicode)]
    struct InputRecord
    {
        [FieldOffset(0)] public ushort EventType;
        // KEY_EVENT_RECORD, starting 4 bytes in (after the union's
        // natural 4-byte alignment padding).
        [FieldOffset(4)] public int KeyDown;
        [FieldOffset(8)] public ushort RepeatCount;
        [FieldOffset(10)] public ushort VirtualKeyCode;
        [FieldOffset(12)] public ushort VirtualScanCode;
        [FieldOffset(14)] public char UnicodeChar;
        [FieldOffset(16)] public uint ControlKeyState;
        // MOUSE_EVENT_RECORD shares the same bytes after EventType.
        [FieldOffset(4)] public short MouseX;
        [FieldOffset(6)] public short MouseY;
        /// <summary>
        /// MouseButton is the button state, where bit 0x0001 is the leftmost button. Offset 12, the
        /// mouse control-key state, stays zero in MakeMouse records.
        /// </summary>
        [FieldOffset(8)] public uint MouseButton;
        /// <summary>
        /// A MouseFlags value of MouseMoved (0x0001) marks a move rather than a button change.
        /// </summary>
        [FieldOffset(16)] public uint MouseFlags;
    }

    [StructLayout(LayoutKind.Sequential)]
    struct Coord
    {
        public short X;
        public short Y;
    }

    [StructLayout(LayoutKind.Sequential)]
    struct SmallRect
    {
        public short Left;
        public short Top;
        public short Right;
        public short Bottom;
    }

    /// <summary>
    /// The fields follow CONSOLE_SCREEN_BUFFER_INFO: Size is the whole buffer, and Window is the
    /// visible part in buffer coordinates.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct ScreenBufferInfo
    {
        public Coord Size;
        public Coord CursorPosition;
        public ushort Attributes;
        public SmallRect Window;
        public Coord MaximumWindowSize;
    }
    const ushort MouseEvent = 0x0002;
    const uint MouseMoved = 0x0001;

    /// <summary>
    /// RepeatCount is 1, so each key-down counts as a single press.
    /// </summary>
    static InputRecord MakeKey(
        char character,
        ushort virtualKey,
        bool keyDown,
        ushort scanCode = 0,
        uint controlState = 0)
    {
        return new InputRecord
        {
            EventType = KeyEvent,
            KeyDown = keyDown ? 1 : 0,
            RepeatCount = 1,
            VirtualKeyCode = virtualKey,
            VirtualScanCode = scanCode,
            UnicodeChar = character,
            ControlKeyState = controlState
        };
    }

    /// <summary>
    /// Column and row are cast to short, the COORD field type. Callers only pass cells inside the
    /// console window.
    /// </summary>
    static InputRecord MakeMouse(int column, int row, uint buttonState, bool moved)
    {
        return new InputRecord
        {
            EventType = MouseEvent,
            MouseX = (short)column,
            MouseY = (short)row,
            MouseButton = buttonState,
            MouseFlags = moved ? MouseMoved : 0
        };
    }

    /// <summary>
    /// Builds a keyboard state in which only the given modifiers are pressed (0x80 in their slots)
    /// and asks ToUnicode what the key yields on the current layout. It returns the first UTF-16
    /// unit, or '\0' when ToUnicode yields nothing or reports a dead key (a negative result).
    /// Example: 0x41 with shift gives 'A' on a US layout.
    /// </summary>
    static char CharacterFor(ushort virtualKey, ushort scanCode, bool shift, bool control, bool alt)
    {
        byte[] state = new byte[256];
        if (shift)
            state[0x10] = 0x80;
        if (control)
            state[0x11] = 0x80;
        if (alt)
            state[0x12] = 0x80;

        StringBuilder buffer = new(4);
        return ToUnicode(virtualKey, scanCode, state, buffer, buffer.Capacity, 0) > 0
            ? buffer[0]
            : '\0';
    }

    [DllImport("user32.dll")]
    static extern int ToUnicode(
        uint virtualKey,
        uint scanCode,
        byte[] keyboardState,
        StringBuilder buffer,
        int bufferSize,
        uint flags);
}
