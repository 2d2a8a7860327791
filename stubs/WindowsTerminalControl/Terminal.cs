/*
 * Stand-in for the WindowsTerminalControl package (its .Core and .WinForms parts), which is not
 * served: a terminal control and a pseudo-console session, with only the members AI_BUDDY calls.
 * TODO(issue 5): the session does not run its command line yet; StartAsync raises Failed.
 */
using System;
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
        public TerminalErrorEventArgs(string message) { Message = message; }
        public string Message { get; }
    }

    public sealed class ConPtySession
    {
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

        public ValueTask WriteAsync(string text) => default;

        internal Task StartAsync()
        {
            Failed?.Invoke(this, new TerminalErrorEventArgs("The terminal stand-in cannot run commands yet."));
            throw new NotSupportedException("The terminal stand-in cannot run commands yet.");
        }
    }
}

namespace WindowsTerminalControl.WinForms
{
    using WindowsTerminalControl.Core;

    public class TerminalControl : Control
    {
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

        public Task StartAsync() => _session.StartAsync();

        public void Dispose()
        {
        }
    }
}
