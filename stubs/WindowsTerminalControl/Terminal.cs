/*
 * Stand-in for the WindowsTerminalControl package (its .Core and .WinForms parts), which is not
 * served: a pseudo-console session and a terminal control, with only the members AI_BUDDY calls.
 * The session runs its Windows command line under Linux's `script`, which gives the program a
 * pseudo-terminal; the program is looked up as Windows does, beside the application first, then
 * on PATH. The control shows what the program prints, escape sequences removed, and sends typed
 * keys to it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace WindowsTerminalControl.Core
{
    public sealed class TerminalDataEventArgs : EventArgs
    {
        public TerminalDataEventArgs(string data) { Data = data; }
        public string Data { get; }
    }

    public sealed class TerminalErrorEventArgs : EventArgs
    {
    }

    public sealed class ConPtySession : IDisposable
    {
        private Process? _process;

        public ConPtySession(string commandLine, string? workingDirectory)
        {
            CommandLine = commandLine;
            WorkingDirectory = workingDirectory;
        }

        public string CommandLine { get; }
        public string? WorkingDirectory { get; }
        public event EventHandler<TerminalDataEventArgs>? OutputReceived;
        public event EventHandler? Exited;
        public event EventHandler<TerminalErrorEventArgs>? Failed;

        /// <summary>
        /// Starts the program with the current environment; Failed is raised and the error thrown
        /// when it cannot start.
        /// </summary>
        public void Start()
        {
            try
            {
                List<string> arguments = SplitCommandLine(CommandLine);
                arguments[0] = FindProgram(arguments[0]);
                string shellLine = string.Join(" ", arguments.Select(argument => "'" + argument.Replace("'", "'\\''") + "'"));
                ProcessStartInfo info = new("script", "-qfec " + QuoteForScript(shellLine) + " /dev/null")
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    WorkingDirectory = WorkingDirectory ?? Environment.CurrentDirectory
                };
                Process process = new() { StartInfo = info, EnableRaisingEvents = true };
                process.Start();
                _process = process;
                Task errors = Pump(process.StandardError.BaseStream);
                Task output = Pump(process.StandardOutput.BaseStream);
                Task.WhenAll(output, errors).ContinueWith(_ =>
                {
                    process.WaitForExit();
                    Exited?.Invoke(this, EventArgs.Empty);
                });
            }
            catch (Exception ex)
            {
                Failed?.Invoke(this, new TerminalErrorEventArgs());
                throw;
            }
        }

        private async Task Pump(Stream stream)
        {
            byte[] buffer = new byte[4096];
            Decoder decoder = new UTF8Encoding(false).GetDecoder();
            char[] chars = new char[4096];
            int read;
            while ((read = await stream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
            {
                int count = decoder.GetChars(buffer, 0, read, chars, 0);
                if (count > 0) OutputReceived?.Invoke(this, new TerminalDataEventArgs(new string(chars, 0, count)));
            }
        }

        public async ValueTask WriteAsync(string text)
        {
            Process process = _process ?? throw new InvalidOperationException("The session has not started.");
            byte[] bytes = new UTF8Encoding(false).GetBytes(text);
            await process.StandardInput.BaseStream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
            await process.StandardInput.BaseStream.FlushAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Ends the session: closing the pseudo-terminal hangs up every program running in it.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_process != null && !_process.HasExited) _process.Kill();
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Windows' rules: spaces split arguments outside quotes, a quote toggles quoting, and
        /// backslashes count only before a quote.
        /// </summary>
        internal static List<string> SplitCommandLine(string commandLine)
        {
            List<string> arguments = new();
            StringBuilder current = new();
            bool quoted = false, any = false;
            for (int index = 0; index < commandLine.Length; index++)
            {
                char character = commandLine[index];
                if (character == '\\')
                {
                    int slashes = 0;
                    while (index < commandLine.Length && commandLine[index] == '\\') { slashes++; index++; }
                    if (index < commandLine.Length && commandLine[index] == '"')
                    {
                        current.Append('\\', slashes / 2);
                        if (slashes % 2 == 1) current.Append('"');
                        else quoted = !quoted;
                    }
                    else
                    {
                        current.Append('\\', slashes);
                        index--;
                    }
                    any = true;
                }
                else if (character == '"') { quoted = !quoted; any = true; }
                else if (!quoted && (character == ' ' || character == '\t'))
                {
                    if (any) arguments.Add(current.ToString());
                    current.Clear();
                    any = false;
                }
                else { current.Append(character); any = true; }
            }
            if (any) arguments.Add(current.ToString());
            return arguments;
        }

        /// <summary>
        /// As CreateProcess looks: the application's folder first, then each PATH folder.
        /// </summary>
        private static string FindProgram(string program)
        {
            if (Path.IsPathRooted(program)) return program;
            IEnumerable<string> folders = new[] { AppDomain.CurrentDomain.BaseDirectory }
                .Concat((Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator));
            foreach (string folder in folders.Where(folder => folder.Length > 0))
            {
                string candidate = Path.Combine(folder, program);
                if (File.Exists(candidate)) return candidate;
            }
            throw new FileNotFoundException(program + " was not found.");
        }

        private static string QuoteForScript(string shellLine) => "\"" + shellLine.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }
}

namespace WindowsTerminalControl.WinForms
{
    using WindowsTerminalControl.Core;

    /// <summary>
    /// Shows the newest lines of the session's output and sends typed characters to it.
    /// </summary>
    public class TerminalControl : Control
    {
        private static readonly Regex Escapes = new(@"\x1B(\[[0-?]*[ -/]*[@-~]|\][^\x07\x1B]*(\x07|\x1B\\)?|[@-Z\\-_])");
        private readonly StringBuilder _text = new();

        public TerminalControl()
        {
            BackColor = Color.Black;
            ForeColor = Color.Gainsboro;
            // A font of its own: the host disposes the font it replaces.
            Font = new Font(FontFamily.GenericMonospace, 12F);
            SetStyle(ControlStyles.Selectable | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        internal event Action<string>? Typed;

        /// <summary>All text shown so far, without escape sequences.</summary>
        public string ScreenText { get { lock (_text) return _text.ToString(); } }

        internal void Write(string data)
        {
            string plain = Escapes.Replace(data, "").Replace("\r\n", "\n").Replace("\r", "");
            lock (_text) _text.Append(plain);
            if (IsHandleCreated && !IsDisposed) BeginInvoke(new Action(Invalidate));
        }

        protected override bool IsInputKey(Keys keyData) => true;

        protected override void OnKeyPress(KeyPressEventArgs eventArgs)
        {
            base.OnKeyPress(eventArgs);
            Typed?.Invoke(eventArgs.KeyChar == '\b' ? "\u007f" : eventArgs.KeyChar.ToString());
            eventArgs.Handled = true;
        }

        protected override void OnMouseDown(MouseEventArgs eventArgs)
        {
            base.OnMouseDown(eventArgs);
            Focus();
        }

        protected override void OnPaint(PaintEventArgs eventArgs)
        {
            base.OnPaint(eventArgs);
            string[] lines = ScreenText.Split('\n');
            int lineHeight = Font.Height;
            int shown = Math.Max(1, ClientSize.Height / lineHeight);
            int first = Math.Max(0, lines.Length - shown);
            using SolidBrush brush = new(ForeColor);
            for (int line = first; line < lines.Length; line++)
                eventArgs.Graphics.DrawString(lines[line], Font, brush, 4, (line - first) * lineHeight);
        }
    }

    public sealed class TerminalSessionBinding : IDisposable
    {
        private readonly TerminalControl _control;
        private readonly ConPtySession _session;

        public TerminalSessionBinding(TerminalControl control, ConPtySession session)
        {
            _control = control;
            _session = session;
        }

        public Task StartAsync()
        {
            _session.OutputReceived += Session_OutputReceived;
            _control.Typed += Control_Typed;
            _session.Start();
            return Task.CompletedTask;
        }

        private void Session_OutputReceived(object? sender, TerminalDataEventArgs eventArgs) => _control.Write(eventArgs.Data);

        private void Control_Typed(string text) => _session.WriteAsync(text).AsTask().ContinueWith(_ => { });

        public void Dispose()
        {
            _session.OutputReceived -= Session_OutputReceived;
            _control.Typed -= Control_Typed;
            _session.Dispose();
        }
    }
}
