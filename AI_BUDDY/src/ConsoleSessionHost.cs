/*
 * Hosts one agent conversation in a tab: a terminal control on top shows the agent running under a
 * pseudo console, and a read-only text box below shows a cleaned transcript. BeginCapture leads to
 * OpenTerminal, which builds the terminal, binds it to a ConPtySession, opens the transcript file
 * and starts the session inside the launch's environment. Output events feed two buffers: a
 * trimmed screen copy for ReadScreen, and a plain-text log that TakePlain strips of escape codes.
 * The plain-text log is rewritten to disk at most every four seconds and shown in full when the
 * agent exits. Prompts and navigation keys reach the agent through SendText, and focus is steered
 * to the terminal's inner text window.
 */
namespace AI_BUDDY;

using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using WindowsTerminalControl.Core;
using WindowsTerminalControl.WinForms;

// One conversation tab. The agent runs under a pseudo console and is shown in a terminal
// control, with a plain-text conversation log below it.
internal sealed class ConsoleSessionHost : Panel
{
    // Longest text shown in the log box; the file on disk keeps the whole transcript.
    private const int LogBoxLimit = 400_000;

    private readonly ConsoleLaunch _launch;
    private readonly SplitContainer _split;
    private readonly Label _statusLabel;
    private readonly Label _logCaption;
    private readonly TextBox _logBox;
    /// <summary>
    /// The three gates exist because output events can arrive off the UI thread, as the
    /// InvokeRequired check in Session_Exited allows. _screenGate guards _screen, _plainGate guards
    /// _rawLog and _pendingEscape, and _fileGate serializes file rewrites.
    /// </summary>
    private readonly object _screenGate = new();
    private readonly object _plainGate = new();
    private readonly StringBuilder _screen = new();
    private readonly StringBuilder _rawLog = new();
    /// <summary>
    /// The unfinished escape sequence at the end of the last chunk, held until the next chunk
    /// completes it.
    /// </summary>
    private string _pendingEscape = "";
    private string? _logPath;
    /// <summary>
    /// Set once when the file is opened, so every rewrite of the header shows the same start time.
    /// </summary>
    private string _logStarted = "";
    /// <summary>
    /// MinValue makes the first output after start write the file at once.
    /// </summary>
    private DateTime _lastFileFlush = DateTime.MinValue;
    private readonly object _fileGate = new();
    private TerminalControl? _terminal;
    private ConPtySession? _session;
    private TerminalSessionBinding? _binding;
    private System.Windows.Forms.Timer? _promptTimer;
    private TerminalKeyFilter? _keyFilter;
    /// <summary>
    /// Guards OpenTerminal against running twice, for example when both BeginCapture and a later
    /// HandleCreated reach it.
    /// </summary>
    private bool _opening;
    /// <summary>
    /// Set only after the session started without throwing. SendText and ReadScreen refuse to work
    /// before it is set.
    /// </summary>
    private bool _started;
    private bool _exited;
    private bool _failed;
    private bool _released;
    private bool _closedRaised;
    private bool _logSplitPlaced;
    /// <summary>
    /// Shared by all hosts, so the installed font list is scanned once per process.
    /// </summary>
    private static string? _consoleFamily;

    /// <summary>
    /// Builds only the controls. No terminal or session exists until BeginCapture runs
    /// OpenTerminal.
    /// </summary>
    public ConsoleSessionHost(ConsoleLaunch launch, TabPage tabPage)
    {
        _launch = launch;
        TabPage = tabPage;
        Dock = DockStyle.Fill;
        BackColor = Color.Black;
        ForeColor = Color.White;
        Name = "consoleSessionHost";
        TabStop = true;

        // Fills Panel1 until the terminal starts, and is shown again with the error text by
        // FailStart.
        _statusLabel = new Label
        {
            Name = "lblCaptureStatus",
            Dock = DockStyle.Fill,
            TextAlign = ContentAlignment.MiddleCenter,
            ForeColor = Color.White,
            BackColor = Color.Black,
            Font = UiStyle.Text,
            Text = "Starting " + launch.Provider.DisplayName + "...",
        };

        // Terminal on top, conversation log below. The log holds plain text taken from the
        // session's output with escape sequences removed.
        _split = new SplitContainer
        {
            Name = "splitConversation",
            Dock = DockStyle.Fill,
            Orientation = Orientation.Horizontal,
            FixedPanel = FixedPanel.Panel2,
            SplitterWidth = 8,
            Panel1MinSize = 25,
            Panel2MinSize = 25,
        };
        _split.Panel1.BackColor = Color.Black;
        _split.Panel1.Controls.Add(_statusLabel);

        _logCaption = new Label
        {
            Name = "lblConversationLog",
            Dock = DockStyle.Top,
            AutoEllipsis = true,
            Height = 28,
            Padding = new Padding(8, 4, 8, 0),
            Font = new Font("Segoe UI", 11F, FontStyle.Regular, GraphicsUnit.Point),
            Text = "Conversation log (shows when the agent finishes)",
        };

        // Filled only by ShowFinishedLog. While the agent runs it holds a placeholder, so the UI
        // never copies the growing transcript.
        _logBox = new TextBox
        {
            Name = "txtConversationLog",
            Dock = DockStyle.Fill,
            Multiline = true,
            ReadOnly = true,
            WordWrap = true,
            ScrollBars = ScrollBars.Vertical,
            HideSelection = false,
            Font = new Font(ConsoleFamily(), 12F, FontStyle.Regular, GraphicsUnit.Point),
            BackColor = Color.White,
            ForeColor = Color.Black,
        };
        // WinForms docks children from the end of the collection. The caption is added last, so it
        // takes its top strip first and the Fill box gets the rest.
        _split.Panel2.Controls.Add(_logBox);
        _split.Panel2.Controls.Add(_logCaption);

        Controls.Add(_split);
    }

    public TabPage TabPage { get; }
    public string? FolderPath => _launch.FolderPath;
    public IAiProvider Provider => _launch.Provider;
    public int SessionId => _launch.SessionId;

    /// <summary>
    /// When set, this decides whether the tab counts as shown for focus. Otherwise OpenTerminal
    /// falls back to checking the parent TabControl's selection.
    /// </summary>
    [System.ComponentModel.DesignerSerializationVisibility(
        System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    public Func<bool>? IsShownCheck { get; set; }

    // Tab label, for the conversation file name.
    public string TabLabel => _launch.TabLabel;

    // Always true: this host shows the agent in a terminal control.
    public bool UsesTerminal => true;

    // There is no separate guest window to hand out.
    public nint GuestHandle => IntPtr.Zero;

    // True until the agent has exited, failed to start or the host was shut down.
    public bool IsAlive => !_exited && !_failed && !_released;

    // Sends the prompt now, or retries every two seconds until the session accepts it.
    public void QueuePrompt(string text)
    {
        // A prompt sent before the session has started fails here and goes to the retry timer.
        if (SendText(text, pressEnter: true))
        {
            return;
        }

        // The timer is local and not stored. After release SendText keeps returning false, so the
        // timer simply uses up its tries and disposes itself. With 15 tries at 2 seconds, it gives
        // up about 30 seconds after the first attempt.
        var retryTimer = new System.Windows.Forms.Timer { Interval = 2000 };
        var triesLeft = 15;
        retryTimer.Tick += (_, _) =>
        {
            if (SendText(text, pressEnter: true) || --triesLeft <= 0)
            {
                retryTimer.Stop();
                retryTimer.Dispose();
            }
        };
        retryTimer.Start();
    }

    /// <summary>
    /// Returns false before start, after exit or release, or when the write throws. Callers use the
    /// false result to retry.
    /// </summary>
    public bool SendText(string text, bool pressEnter)
    {
        var session = _session;
        if (session is null || !_started || _exited || _released)
        {
            return false;
        }

        var payload = ForTerminal(text, pressEnter);
        try
        {
            // The async write runs on the thread pool and this thread waits for it. A continuation
            // therefore does not need the UI thread that is blocked here.
            Task.Run(() => session.WriteAsync(payload).AsTask()).GetAwaiter().GetResult();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    // The console's recent output with escape sequences removed, or null before the session
    // has started. The newest output is at the end of the string.
    public string? ReadScreen()
    {
        if (!_started)
        {
            return null;
        }

        lock (_screenGate)
        {
            // Strips escape sequences at read time, so _screen itself keeps the raw output and can
            // grow by appending only.
            return AnsiEscape.Replace(_screen.ToString(), "");
        }
    }

    /// <summary>
    /// OpenTerminal needs this control's handle for BeginInvoke and for parenting the terminal, so
    /// it waits for HandleCreated if the handle does not exist yet.
    /// </summary>
    public void BeginCapture()
    {
        if (IsHandleCreated)
        {
            OpenTerminal();
            return;
        }

        HandleCreated += (_, _) => OpenTerminal();
    }

    public void FitToHost()
    {
        if (_released || _terminal is null || _terminal.IsDisposed)
        {
            return;
        }

        _terminal.Dock = DockStyle.Fill;
    }

    // No extra chrome to hide: this is just another control in the tab.
    public void SetGuestVisible(bool visible)
    {
        if (!visible)
        {
            return;
        }

        FocusGuest();
    }

    // Keyboard reaches the agent through the terminal control, not through this host.
    public bool ForwardKey(Keys keyData) => false;

    /// <summary>
    /// Focus is not taken from the log box, so the user can select and copy transcript text.
    /// </summary>
    public void FocusGuest()
    {
        if (_logBox.Focused)
        {
            return;
        }

        if (_terminal is null || _terminal.IsDisposed)
        {
            return;
        }

        // Focusing the WinForms control alone is not enough. Keys must land in the inner native
        // text window, which FocusTextArea focuses directly.
        _terminal.Focus();
        FocusTextArea();
    }

    // Gives native focus to the terminal's text area window.
    private void FocusTextArea()
    {
        if (_terminal is null || _terminal.IsDisposed || !_terminal.IsHandleCreated)
        {
            return;
        }

        // Looks for the first child window of that class under the terminal's handle. No match
        // means the text area is not created yet, and focus is left as it is.
        var textArea = FindWindowEx(_terminal.Handle, IntPtr.Zero, "WPFTermControl", null);
        if (textArea == IntPtr.Zero)
        {
            return;
        }

        SetFocus(textArea);
    }

    // A click on the scroll bar would take focus away from the text area, so the scroll bar
    // stays out of the tab order and hands focus back when it gets it.
    private void KeepScrollBarOffKeyboard(Control child)
    {
        if (child is not ScrollBar scrollBar)
        {
            return;
        }

        scrollBar.TabStop = false;
        // BeginInvoke runs the refocus after the current focus change has finished. Calling
        // SetFocus inside GotFocus would compete with it.
        scrollBar.GotFocus += (_, _) => BeginInvoke(new Action(FocusTextArea));
    }

    [DllImport("user32.dll", EntryPoint = "FindWindowEx", CharSet = CharSet.Unicode)]
    private static extern nint FindWindowEx(nint parentHandle, nint childAfter, string className, string? windowTitle);

    [DllImport("user32.dll", EntryPoint = "SetFocus")]
    private static extern nint SetFocus(nint windowHandle);

    // Keys can spend a moment going to the wrong place while the terminal takes focus, so the
    // tab checks again when the pointer rests on it. Only the pointer: asking for focus after
    // every keystroke would fight the terminal getting it.
    public void RegainFocusFromPointer()
    {
        if (IsDisposed || _logBox.Focused)
        {
            return;
        }

        if (_terminal is null || _terminal.IsDisposed)
        {
            return;
        }

        // A hidden tab must not take focus just because the pointer passes over it.
        if (IsShownCheck is not null && !IsShownCheck())
        {
            return;
        }

        var form = FindForm();
        if (form is null || form.WindowState == FormWindowState.Minimized)
        {
            return;
        }

        // Activating the form first is needed, because focusing a child does not bring an inactive
        // window forward.
        if (!form.ContainsFocus)
        {
            form.Activate();
        }

        if (!ContainsFocus)
        {
            FocusGuest();
        }
    }

    protected override void OnMouseEnter(EventArgs eventArgs)
    {
        base.OnMouseEnter(eventArgs);
        RegainFocusFromPointer();
    }

    /// <summary>
    /// Nothing is handed to the desktop: releasing a terminal-based session means closing it.
    /// </summary>
    public void ReleaseToDesktop()
    {
        CloseCapturedSession();
    }

    /// <summary>
    /// Can be called any number of times; only the first call acts. It sets _exited as well, so
    /// SendText refuses at once. Output handlers are unsubscribed before the binding is disposed,
    /// so no event reaches a half-torn-down host.
    /// </summary>
    public void CloseCapturedSession()
    {
        if (_released)
        {
            return;
        }

        _released = true;
        _exited = true;

        if (_keyFilter is not null)
        {
            Application.RemoveMessageFilter(_keyFilter);
        }
        _keyFilter = null;

        StopPromptTimer();
        DetachSession();
        _binding?.Dispose();
        _binding = null;
        _session = null;
    }

    // Cascadia Mono where installed, otherwise Consolas.
    private static string ConsoleFamily()
    {
        if (_consoleFamily is not null)
        {
            return _consoleFamily;
        }

        var installed = false;
        foreach (var family in FontFamily.Families)
        {
            if (family.Name.Equals("Cascadia Mono", StringComparison.OrdinalIgnoreCase))
            {
                installed = true;
                break;
            }
        }

        _consoleFamily = installed ? "Cascadia Mono" : "Consolas";
        return _consoleFamily;
    }

    // Sets the terminal font to the launch's point size unless it already matches.
    public void ApplyConsoleFont()
    {
        if (_terminal is null || _terminal.IsDisposed)
        {
            return;
        }

        var currentFont = _terminal.Font;
        var wantedPoints = _launch.FontPoints;
        var wanted = new Font(ConsoleFamily(), wantedPoints, FontStyle.Regular, GraphicsUnit.Point);
        if (currentFont.FontFamily.Name == wanted.FontFamily.Name
            && Math.Abs(currentFont.SizeInPoints - wanted.SizeInPoints) < 0.1F)
        {
            wanted.Dispose();
            return;
        }

        _terminal.Font = wanted;
        // A terminal with no font of its own shows the shared default, which is not its to dispose.
        if (currentFont != Control.DefaultFont)
        {
            currentFont.Dispose();
        }
    }


    protected override void OnResize(EventArgs eventArgs)
    {
        base.OnResize(eventArgs);
        PlaceLogSplit();
        try
        {
            FitToHost();
        }
        catch (FileNotFoundException)
        {
        }
    }

    protected override void OnGotFocus(EventArgs eventArgs)
    {
        base.OnGotFocus(eventArgs);
        FocusGuest();
    }

    /// <summary>
    /// Closes the session first, so the key filter is removed from the application and events stop
    /// before the controls go away.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && !_released)
        {
            CloseCapturedSession();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Order matters: terminal and key filter first, then the native handle, then the session and
    /// its binding, the transcript file, and finally the start. Any failure in the handle or start
    /// step goes to FailStart, which puts back the status label.
    /// </summary>
    private void OpenTerminal()
    {
        if (_opening || _released)
        {
            return;
        }
        _opening = true;

        var terminal = new TerminalControl
        {
            Name = "terminalControl",
            Dock = DockStyle.Fill,
            TabStop = true,
        };
        _terminal = terminal;
        // Scroll bars added later and those present now are both kept off the keyboard.
        terminal.ControlAdded += (_, controlArgs) => KeepScrollBarOffKeyboard(controlArgs.Control);
        foreach (Control child in terminal.Controls)
        {
            KeepScrollBarOffKeyboard(child);
        }
        terminal.GotFocus += (_, _) => BeginInvoke(new Action(FocusTextArea));

        // The filter is application-wide. It ignores every key message not aimed at this terminal
        // or a direct child window of it.
        _keyFilter = new TerminalKeyFilter(this);
        Application.AddMessageFilter(_keyFilter);

        // Setting the font before the handle exists makes the terminal start out at the launch's
        // size.
        ApplyConsoleFont();

        try
        {
            // Inside Panel1, the terminal's half of the split container.
            _split.Panel1.Controls.Add(terminal);
            // Force the control to create its native window now.
            _ = terminal.Handle;
        }
        catch (Exception exception)
        {
            FailStart(exception.Message);
            return;
        }

        // Handlers are attached before the start, so output produced during start-up is not
        // missed.
        var session = new ConPtySession(_launch.CommandLine, _launch.FolderPath);
        session.OutputReceived += Session_OutputReceived;
        session.Exited += Session_Exited;
        session.Failed += Session_Failed;
        _session = session;

        _binding = new TerminalSessionBinding(terminal, session);

        // The file gets its header before the session can produce output and trigger a flush.
        OpenLogFile();

        try
        {
            // The session starts inside the launch's environment, and the lock keeps another
            // host from starting its own session in a different environment at the same moment.
            lock (EnvironmentGate)
            {
                _launch.RunInEnvironment(() =>
                {
                    _binding.StartAsync().GetAwaiter().GetResult();
                });
            }
        }
        catch (Exception exception)
        {
            FailStart(exception.Message);
            return;
        }

        // From here on SendText accepts text, and Session_Failed no longer marks the host failed.
        _started = true;
        _statusLabel.Visible = false;
        terminal.BringToFront();
        // Does nothing once the split has been placed; it covers a host that had no usable height
        // at earlier resizes.
        PlaceLogSplit();

        if (!string.IsNullOrWhiteSpace(_launch.PendingPrompt))
        {
            StartPendingPromptTimer();
        }

        // Focus is taken only when this tab is the visible one, so starting a background tab does
        // not take keys from the current one.
        var shown = IsShownCheck is not null
            ? IsShownCheck()
            : TabPage.Parent is TabControl shownTabs && shownTabs.SelectedTab == TabPage;
        if (shown)
        {
            FocusGuest();
        }
    }

    /// <summary>
    /// Marks the host both failed and exited, so IsAlive is false and SendText refuses. It removes
    /// the half-built terminal and shows the message where the terminal was.
    /// </summary>
    private void FailStart(string message)
    {
        _failed = true;
        _exited = true;

        DetachSession();
        _binding?.Dispose();
        _binding = null;
        _session = null;

        if (_terminal is not null)
        {
            _terminal.Parent?.Controls.Remove(_terminal);
            _terminal.Dispose();
            _terminal = null;
        }

        _statusLabel.Visible = true;
        _statusLabel.Text = "Could not start " + _launch.Provider.DisplayName + ".\n" + message;
        _statusLabel.BringToFront();
    }

    /// <summary>
    /// Fires once, eight seconds after start, then stops itself. It sends the pending prompt a
    /// single time and ignores the result, unlike QueuePrompt's retries.
    /// </summary>
    private void StartPendingPromptTimer()
    {
        _promptTimer = new System.Windows.Forms.Timer { Interval = 8000 };
        _promptTimer.Tick += (_, _) =>
        {
            StopPromptTimer();
            if (!string.IsNullOrWhiteSpace(_launch.PendingPrompt))
            {
                SendText(_launch.PendingPrompt!, pressEnter: true);
            }
        };
        _promptTimer.Start();
    }

    private void StopPromptTimer()
    {
        if (_promptTimer is null)
        {
            return;
        }
        _promptTimer.Stop();
        _promptTimer.Dispose();
        _promptTimer = null;
    }

    /// <summary>
    /// _screen keeps only recent output. Past 16,000 characters it is cut back to the newest
    /// 12,000; for example 16,500 loses its first 4,500. Cutting below the limit means the removal
    /// happens about once per 4,000 characters, not on every chunk.
    /// </summary>
    private void Session_OutputReceived(object? sender, TerminalDataEventArgs eventArgs)
    {
        lock (_screenGate)
        {
            _screen.Append(eventArgs.Data);
            if (_screen.Length > 16000)
            {
                _screen.Remove(0, _screen.Length - 12000);
            }
        }
        TakePlain(eventArgs.Data);
        MaybeFlushFile();
    }

    private void Session_Exited(object? sender, EventArgs eventArgs)
    {
        _exited = true;
        TakePlain("");
        try
        {
            // The host may already be gone when the process exits. The catch covers a BeginInvoke
            // that fails because the handle was destroyed meanwhile.
            if (IsDisposed)
            {
                return;
            }
            if (InvokeRequired)
            {
                BeginInvoke(new Action(ShowFinishedLog));
            }
            else
            {
                ShowFinishedLog();
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Only a failure before start counts. After start, the exit handling owns the outcome.
    /// </summary>
    private void Session_Failed(object? sender, TerminalErrorEventArgs eventArgs)
    {
        if (_started)
        {
            return;
        }
        _failed = true;
    }

    private void DetachSession()
    {
        if (_session is null)
        {
            return;
        }
        _session.OutputReceived -= Session_OutputReceived;
        _session.Exited -= Session_Exited;
        _session.Failed -= Session_Failed;
    }

    private void BeginClose()
    {
        if (_closedRaised)
        {
            return;
        }
        if (IsDisposed)
        {
            RaiseClosed();
            return;
        }
        try
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(BeginClose));
                return;
            }
        }
        catch (Exception)
        {
            RaiseClosed();
            return;
        }
        RaiseClosed();
    }

    private void RaiseClosed()
    {
        if (_closedRaised)
        {
            return;
        }

        _closedRaised = true;
        SessionClosed?.Invoke(this);
    }

    /// <summary>
    /// Raised at most once; _closedRaised blocks a second raise.
    /// </summary>
    public event Action<ConsoleSessionHost>? SessionClosed;

    // Placed once: the log gets a quarter of the height, between 80 and 220 pixels, and the
    // terminal takes the rest.
    private void PlaceLogSplit()
    {
        if (_logSplitPlaced || _split.Height < 160)
        {
            return;
        }

        var logHeight = Math.Min(220, _split.Height / 4);
        if (logHeight < 80)
        {
            logHeight = 80;
        }
        var terminalHeight = _split.Height - logHeight - _split.SplitterWidth;
        if (terminalHeight < 80)
        {
            return;
        }

        // SplitterDistance throws when the value breaks the current limits, so any failure leaves
        // _logSplitPlaced false for the next try. The larger minimum sizes are set only after the
        // distance fits them.
        try
        {
            _split.SplitterDistance = terminalHeight;
            _split.Panel1MinSize = 80;
            _split.Panel2MinSize = 72;
            _logSplitPlaced = true;
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The file goes in docs/conversations under the project folder. Its name is the cleaned tab
    /// label, cut to 40 characters and trimmed, then a date-and-time stamp without colons, since
    /// colons cannot appear in file names. Any failure, including a null folder, leaves _logPath
    /// null, which turns off all later file writes.
    /// </summary>
    private void OpenLogFile()
    {
        try
        {
            var directory = Path.Combine(_launch.FolderPath!, "docs", "conversations");
            Directory.CreateDirectory(directory);
            var stamp = DateTime.Now.ToString("yyyy-MM-dd HHmmss");
            var safe = SafeFileName(_launch.TabLabel);
            if (safe.Length > 40)
            {
                safe = safe[..40].Trim();
            }
            _logPath = Path.Combine(directory, safe + " " + stamp + ".txt");
            _logStarted = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            var header = "AI_BUDDY conversation" + Environment.NewLine
                + "Tab: " + _launch.TabLabel + Environment.NewLine
                + "Folder: " + _launch.FolderPath + Environment.NewLine
                + "Started: " + _logStarted + Environment.NewLine + Environment.NewLine;
            File.WriteAllText(_logPath, header, LogEncoding);
            _logCaption.Text = _logPath;
            _logBox.Text = "Logging. This box fills when the agent finishes.";
        }
        catch (Exception exception)
        {
            _logPath = null;
            _logCaption.Text = "Conversation log could not be saved. " + exception.Message;
        }
    }

    /// <summary>
    /// Runs on each output event but rewrites the file at most every four seconds. Output from the
    /// last few seconds reaches the file in the final write made by ShowFinishedLog.
    /// </summary>
    private void MaybeFlushFile()
    {
        if (_logPath is null)
        {
            return;
        }
        if ((DateTime.UtcNow - _lastFileFlush).TotalSeconds < 4)
        {
            return;
        }
        _lastFileFlush = DateTime.UtcNow;
        try
        {
            WriteTranscriptFile();
        }
        catch (Exception)
        {
        }
    }

    private void ShowFinishedLog()
    {
        if (_logBox.IsDisposed)
        {
            return;
        }

        // If the write fails, the transcript is still built from memory and shown, with the error
        // in the caption.
        var clean = "";
        var saved = true;
        try
        {
            clean = WriteTranscriptFile();
        }
        catch (Exception exception)
        {
            clean = CopyTranscript();
            _logCaption.Text = "Conversation log could not be saved. " + exception.Message;
            saved = false;
        }

        if (clean.Length == 0)
        {
            clean = "(no conversation text)";
        }
        // Keeps the end of the transcript, where the latest conversation is. The cursor is then
        // moved to the end so the box opens scrolled to it.
        if (clean.Length > LogBoxLimit)
        {
            clean = clean[^LogBoxLimit..];
        }
        _logBox.Text = clean;
        _logBox.SelectionStart = _logBox.TextLength;
        _logBox.ScrollToCaret();
        if (_logPath is not null && saved)
        {
            _logCaption.Text = "Saved  " + _logPath;
        }
    }

    // Rewrites the file with the header and the whole transcript so far, and returns the
    // transcript. Failures are left to the caller.
    private string WriteTranscriptFile()
    {
        // The lock serializes rewrites from the output thread and the UI thread's final write, so
        // two full rewrites never mix in one file.
        lock (_fileGate)
        {
            var raw = CopyTranscript();
            if (_logPath is null)
            {
                return raw;
            }
            var header = "AI_BUDDY conversation" + Environment.NewLine
                + "Tab: " + _launch.TabLabel + Environment.NewLine
                + "Folder: " + _launch.FolderPath + Environment.NewLine
                + "Started: " + _logStarted + Environment.NewLine + Environment.NewLine;
            File.WriteAllText(_logPath, header + raw, LogEncoding);
            return raw;
        }
    }

    private string CopyTranscript()
    {
        // The raw text is copied under the lock and cleaned outside it, so slow cleanup does not
        // hold up incoming output.
        string raw;
        lock (_plainGate)
        {
            raw = _rawLog.ToString();
        }
        return BuildTranscript(raw);
    }

    // An escape sequence that has not finished is held back until the next chunk, so a
    // sequence arriving in two reads neither leaks one half nor gets dropped.
    private string TakePlain(string chunk)
    {
        lock (_plainGate)
        {
            // Example: a held "\x1B[3" plus the chunk "1mHello" makes "\x1B[31mHello". The last
            // ESC begins a complete sequence, so everything is kept and stripping leaves "Hello".
            // A chunk "Hi\x1B[" keeps "Hi" and holds "\x1B[".
            var text = _pendingEscape + chunk;
            var keep = text.Length;
            // Only the last ESC is examined; an unfinished sequence can only sit at the end of the
            // text.
            var escape = text.LastIndexOf('\u001B');
            if (escape >= 0 && !EscapeIsComplete(text[escape..]))
            {
                keep = escape;
            }
            _pendingEscape = text[keep..];
            var stripped = text[..keep];
            // Titles first, because their BEL terminator is not a character the CSI rule
            // below would end on.
            stripped = OscEscape.Replace(stripped, "");
            stripped = AnsiEscape.Replace(stripped, "");
            // Returns only what was added to _rawLog; empty results add nothing.
            var kept = KeepControls(stripped);
            if (kept.Length > 0)
            {
                _rawLog.Append(kept);
            }
            return kept;
        }
    }

    // False while the tail is a CSI sequence without its final byte or an OSC sequence
    // without its terminator.
    private static bool EscapeIsComplete(string tail)
    {
        if (tail.Length == 0 || tail[0] != '\u001B')
        {
            return true;
        }
        if (tail.Length == 1)
        {
            return false;
        }
        if (tail[1] == '[')
        {
            for (var index = 2; index < tail.Length; index++)
            {
                var ch = tail[index];
                if (ch is >= '@' and <= '~')
                {
                    return true;
                }
            }
            return false;
        }
        if (tail[1] == ']')
        {
            // An OSC ends with BEL or with ESC followed by a backslash.
            if (tail.Contains('\u0007'))
            {
                return true;
            }
            if (tail.Contains("\u001B\\"))
            {
                return true;
            }
            return false;
        }
        return true;
    }

    // Only line breaks, spaces and tabs (tabs for source code) are structure
    // worth keeping; everything else that is not text goes.
    private static string KeepControls(string stripped)
    {
        var builder = new StringBuilder(stripped.Length);
        foreach (var ch in stripped)
        {
            // Drops the other control characters, such as BEL and backspace, that would show as
            // junk in the text file.
            if (ch is '\n' or '\r' or '\t' || ch >= ' ')
            {
                builder.Append(ch);
            }
        }
        return builder.ToString();
    }

    // Splits the logged text into lines, drops lines overwritten by a carriage return,
    // cleans each line and skips empty lines and direct repeats.
    private static string BuildTranscript(string raw)
    {
        var lines = new List<string>();
        var builder = new StringBuilder();
        var returnPending = false;
        foreach (var ch in raw)
        {
            if (ch == '\r')
            {
                // A repaint of the same line goes back to column 0 and draws again. If
                // text comes next, the old text is stale; if the next byte is a line
                // break, it already stands as a line of its own.
                returnPending = true;
                continue;
            }
            if (returnPending)
            {
                returnPending = false;
                if (ch != '\n')
                {
                    builder.Clear();
                }
            }
            if (ch == '\n')
            {
                CommitLine(lines, builder);
                builder.Clear();
            }
            else
            {
                builder.Append(ch);
            }
        }
        CommitLine(lines, builder);
        return string.Join(Environment.NewLine, lines);
    }

    private static void CommitLine(List<string> lines, StringBuilder line)
    {
        var text = CleanLine(line.ToString());
        if (text.Length == 0)
        {
            return;
        }
        // Only a line equal to the one just before it is dropped; the same line later in the
        // transcript is kept.
        if (lines.Count > 0 && lines[^1] == text)
        {
            return;
        }
        lines.Add(text);
    }

    // Box drawing and block characters, diamonds and arrows are taken out one character at
    // a time; keyboard hints and lines with too few letters are dropped.
    private static string CleanLine(string line)
    {
        var stripped = new StringBuilder(line.Length);
        foreach (var ch in line)
        {
            // U+2500 to U+259F covers the Unicode box drawing and block element characters, and
            // U+2190 to U+21FF covers the arrows.
            if (ch >= 0x2500 && ch <= 0x259F)
            {
                continue;
            }
            if (ch is (char)0x2666 or (char)0x25C6)
            {
                continue;
            }
            if (ch >= 0x2190 && ch <= 0x21FF)
            {
                continue;
            }
            stripped.Append(ch);
        }
        // Runs of two or more spaces collapse to one before the checks below, so text spaced out
        // to draw columns compares and counts like normal text.
        var text = Regex.Replace(stripped.ToString(), "[ ]{2,}", " ").Trim();
        if (text.Length == 0)
        {
            return "";
        }
        if (text.Contains("Ctrl+", StringComparison.Ordinal)
            || text.Contains("Shift+Tab", StringComparison.Ordinal))
        {
            return "";
        }
        if (text.Contains("shortcuts", StringComparison.Ordinal)
            && text.Contains('|'))
        {
            return "";
        }
        var letters = 0;
        foreach (var ch in text)
        {
            if (char.IsLetter(ch))
            {
                letters++;
            }
        }
        // A line needs at least 8 letters, and letters must make up at least half its length.
        // "Cost $0.000123 total" has 9 letters in 20 characters, and 18 is less than 20, so it is
        // dropped.
        if (letters < 8)
        {
            return "";
        }
        if (letters * 2 < text.Length)
        {
            return "";
        }
        return text;
    }

    private static string SafeFileName(string label)
    {
        var invalid = Path.GetInvalidFileNameChars();
        var builder = new StringBuilder(label.Length);
        foreach (var ch in label)
        {
            // The middle dot and every character Windows forbids in file names become '-', so
            // "a/b" turns into "a-b". A label that trims to nothing is named "conversation".
            if (ch == '·' || Array.IndexOf(invalid, ch) >= 0)
            {
                builder.Append('-');
            }
            else
            {
                builder.Append(ch);
            }
        }
        var safe = builder.ToString().Trim();
        return safe.Length == 0 ? "conversation" : safe;
    }

    // Line breaks become CR, the key a terminal sends for Enter; with pressEnter a final CR
    // is added if the text has none.
    private static string ForTerminal(string text, bool pressEnter)
    {
        // CRLF is replaced before LF, so a Windows line break becomes one CR, not two. For
        // example, "one\r\ntwo\n" becomes "one\rtwo\r", which already ends in CR, so no CR is
        // added.
        var normalized = text.Replace("\r\n", "\r").Replace("\n", "\r");
        if (pressEnter && !normalized.EndsWith('\r'))
        {
            normalized += "\r";
        }
        return normalized;
    }

    /// <summary>
    /// Static, so it is one lock shared by every host in the process.
    /// </summary>
    private static readonly object EnvironmentGate = new();
    /// <summary>
    /// Follows the ECMA-48 CSI shape: ESC and '[', parameter bytes '0' to '?', intermediate bytes
    /// from space to '/', and one final byte from '@' to '~'.
    /// </summary>
    private static readonly Regex AnsiEscape = new(@"\x1B\[[0-?]*[ -/]*[@-~]", RegexOptions.Compiled);
    /// <summary>
    /// The terminator is optional, so an OSC with no terminator is still removed, up to the next
    /// ESC.
    /// </summary>
    private static readonly Regex OscEscape = new(
        @"\x1B\][^\x07\x1B]*(?:\x07|\x1B\\)?", RegexOptions.Compiled);

    // No BOM, so the file begins with the header text.
    private static readonly UTF8Encoding LogEncoding = new(encoderShouldEmitUTF8Identifier: false);

    // Sees key-down messages for the terminal before they are dispatched and writes the
    // terminal sequences for navigation keys to the session directly. Other keys go on to
    // the terminal control as usual.
    private sealed class TerminalKeyFilter : IMessageFilter
    {
        private const int WmKeyDown = 0x0100;

        private readonly ConsoleSessionHost _host;

        [DllImport("user32.dll", EntryPoint = "GetParent")]
        private static extern nint GetParent(nint windowHandle);

        public TerminalKeyFilter(ConsoleSessionHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Returning true swallows the key, so the terminal control does not also send its own
        /// version of it.
        /// </summary>
        public bool PreFilterMessage(ref Message message)
        {
            if (message.Msg != WmKeyDown)
            {
                return false;
            }
            var terminal = _host._terminal;
            if (terminal is null || terminal.IsDisposed || !terminal.IsHandleCreated)
            {
                return false;
            }
            if (message.HWnd != terminal.Handle && GetParent(message.HWnd) != terminal.Handle)
            {
                return false;
            }
            // WParam carries the virtual-key code. ModifierKeys reads the current keyboard state
            // when the message is filtered.
            var sequence = VtSequence((Keys)(int)message.WParam, ModifierKeys);
            if (sequence is null)
            {
                return false;
            }
            // pressEnter is false, so the sequence goes out as it stands. The CR for Enter passes
            // through ForTerminal unchanged.
            _host.SendText(sequence, false);
            return true;
        }

        // null leaves the key to the terminal's own handling (typed characters, any key
        // with Ctrl or Alt held, and keys not listed here).
        private static string? VtSequence(Keys key, Keys modifiers)
        {
            if ((modifiers & (Keys.Control | Keys.Alt)) != 0)
            {
                return null;
            }
            var shift = (modifiers & Keys.Shift) != 0;
            return key switch
            {
                Keys.Up => "\u001b[A",
                Keys.Down => "\u001b[B",
                Keys.Right => "\u001b[C",
                Keys.Left => "\u001b[D",
                Keys.Home => "\u001b[H",
                Keys.End => "\u001b[F",
                Keys.Delete => "\u001b[3~",
                Keys.PageUp => "\u001b[5~",
                Keys.PageDown => "\u001b[6~",
                Keys.Tab => shift ? "\u001b[Z" : "\t",
                Keys.Enter => "\r",
                Keys.Escape => "\u001b",
                _ => null,
            };
        }
    }
}
