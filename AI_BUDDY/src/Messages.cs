/*
 * The buddy message shapes and the pieces that carry them. AiBuddyControl.HandleMessage answers
 * each MessageRequest with a MessageReply. The buddy tool in MessageTools.BinFolder, run from AI
 * tabs and command prompts, posts each command with curl to MessageServer on this machine only
 * (http://localhost:<AppSettings.MessagePort>/) as form fields named like MessageRequest's
 * properties; the reply text comes back as the body, with status 200 when Ok and 400 when not.
 */
using System.Diagnostics;
using System.Net;
using System.Text;

namespace AI_BUDDY;

internal sealed class MessageRequest
{
    public string? Cmd { get; set; }
    /// <summary>The sending tab's session id, from AI_BUDDY_SESSION; none from outside.</summary>
    public string? Session { get; set; }
    public string? To { get; set; }
    public string? Text { get; set; }
    public string? From { get; set; }
    public string? Folder { get; set; }
    public bool Enter { get; set; }
    public int Wait { get; set; }
}

internal sealed class MessageReply
{
    public bool Ok { get; set; }
    public string Text { get; set; } = "";
}

/// <summary>
/// One per machine: a second start finds the port taken, logs it and receives nothing. Each request
/// is handled on the UI thread; its reply is awaited off it, so a long wait holds no one else up.
/// </summary>
internal sealed class MessageServer : IDisposable
{
    private readonly Control _uiOwner;
    private readonly Func<MessageRequest, Task<MessageReply>> _handler;
    private readonly HttpListener _listener = new();

    public MessageServer(Control uiOwner, Func<MessageRequest, Task<MessageReply>> handler)
    {
        _uiOwner = uiOwner;
        _handler = handler;
    }

    public void Start()
    {
        try
        {
            _listener.Prefixes.Add(MessageTools.Address);
            _listener.Start();
        }
        catch (Exception ex)
        {
            AppLog.Write("messages-log.txt", "server not started " + ex.Message);
            return;
        }
        Task.Run(ListenAsync);
    }

    private async Task ListenAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => AnswerAsync(context));
        }
    }

    private async Task AnswerAsync(HttpListenerContext context)
    {
        MessageReply reply;
        try
        {
            using StreamReader reader = new(context.Request.InputStream, Encoding.UTF8);
            MessageRequest request = Parse(reader.ReadToEnd());
            reply = await (Task<MessageReply>)_uiOwner.Invoke(_handler, request);
        }
        catch (Exception ex)
        {
            reply = new MessageReply { Ok = false, Text = ex.Message };
        }
        try
        {
            byte[] body = Encoding.UTF8.GetBytes(reply.Text.TrimEnd() + "\n");
            context.Response.StatusCode = reply.Ok ? 200 : 400;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
        catch (Exception ex)
        {
            AppLog.Write("messages-log.txt", "reply fail " + ex.Message);
        }
    }

    /// <summary>
    /// Form fields named like MessageRequest's properties; a repeated Text adds a line (upload's files).
    /// </summary>
    internal static MessageRequest Parse(string form)
    {
        MessageRequest request = new();
        foreach (string pair in form.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
        {
            int equals = pair.IndexOf('=');
            string key = WebUtility.UrlDecode(equals < 0 ? pair : pair.Substring(0, equals));
            string value = equals < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(equals + 1));
            switch (key)
            {
                case "Cmd": request.Cmd = value; break;
                case "Session": request.Session = value; break;
                case "To": request.To = value; break;
                case "Text": request.Text = request.Text == null ? value : request.Text + "\n" + value; break;
                case "From": request.From = value; break;
                case "Folder": request.Folder = value; break;
                case "Enter": request.Enter = value == "true"; break;
                case "Wait": request.Wait = int.TryParse(value, out int seconds) ? seconds : 0; break;
            }
        }
        return request;
    }

    public void Dispose()
    {
        try { _listener.Close(); }
        catch (Exception) { }
    }
}

internal static class MessageTools
{
    /// <summary>
    /// Put first on each AI tab's PATH, so the buddy tool is found there.
    /// </summary>
    public static string BinFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AI_BUDDY", "bin");

    /// <summary>Where MessageServer listens and the tool sends: this machine only.</summary>
    public static string Address => "http://localhost:" + AppSettings.Load().MessagePort + "/";

    /// <summary>
    /// Writes BUDDY_TOOLS.md (the commands, also the tool's usage text) and the tool: buddy.cmd,
    /// and where that cannot run the same tool as the shell script buddy.
    /// </summary>
    public static void Install()
    {
        try
        {
            Directory.CreateDirectory(BinFolder);
            File.WriteAllText(Path.Combine(BinFolder, "BUDDY_TOOLS.md"), "# buddy: the AI_BUDDY tabs' tool\n\n"
                + "Run these in a shell to work with the other AI tabs in AI_BUDDY.\n\n```\n" + KeyWordsTab.KeyWords.Replace("\r\n", "\n") + "```\n");
            File.WriteAllText(Path.Combine(BinFolder, "buddy.cmd"), CmdTool.Replace("\n", "\r\n").Replace("{address}", Address));
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) return;
            string script = Path.Combine(BinFolder, "buddy");
            File.WriteAllText(script, ShellTool.Replace("{address}", Address));
            ProcessRunner.Run("chmod", "+x " + ProviderText.QuoteArgument(script), BinFolder, 10000);
        }
        catch (Exception ex)
        {
            AppLog.Write("messages-log.txt", "tool install fail " + ex.Message);
        }
    }

    private const string CmdTool = @"@echo off
rem The buddy tool: sends one command to AI_BUDDY on this machine. BUDDY_TOOLS.md beside it lists them.
setlocal
set ""here=%~dp0""
set ""cmd=%~1""
set ""to=""
set ""text=""
set ""wait=0""
set ""enter=false""
set ""files=""
shift
if /i ""%cmd%""==""list"" goto send
if /i ""%cmd%""==""show"" goto send
if /i ""%cmd%""==""wait"" goto wait
if /i ""%cmd%""==""upload"" goto files
for %%c in (read open ask send post reply) do if /i ""%cmd%""==""%%c"" goto target
goto usage
:target
if /i ""%cmd%""==""ask"" if /i ""%~1""==""-w"" (set ""wait=%~2"" & shift & shift)
set ""to=%~1""
if not defined to goto usage
shift
if /i ""%cmd%""==""send"" set ""enter=true""
:text
if ""%~1""=="""" goto texted
set ""text=%text% %~1""
shift
goto text
:texted
if defined text set ""text=%text:~1%""
if /i ""%cmd%""==""read"" goto send
if /i ""%cmd%""==""open"" goto send
if not defined text goto usage
goto send
:wait
echo %~1| findstr /r ""^[0-9][0-9]*$"" >nul && set ""wait=%~1"" && goto send
set ""to=%~1""
if not ""%~2""=="""" set ""wait=%~2""
goto send
:files
if ""%~1""=="""" goto usage
:file
if ""%~1""=="""" goto send
set files=%files% --data-urlencode ""Text=%~1""
shift
goto file
:usage
type ""%here%BUDDY_TOOLS.md"" 1>&2
exit /b 2
:send
curl -s --fail-with-body {address} --data-urlencode ""Cmd=%cmd%"" --data-urlencode ""To=%to%"" --data-urlencode ""Text=%text%"" --data-urlencode ""Session=%AI_BUDDY_SESSION%"" --data-urlencode ""Folder=%CD%"" --data-urlencode ""Wait=%wait%"" --data-urlencode ""Enter=%enter%"" %files%
set ""rc=%errorlevel%""
if ""%rc%""==""7"" echo AI_BUDDY is not running. 1>&2
exit /b %rc%
";

    private const string ShellTool = @"#!/bin/sh
# The buddy tool where buddy.cmd does not run: the same commands, sent to AI_BUDDY on this
# machine. BUDDY_TOOLS.md beside it lists them.
usage() { cat ""$(dirname ""$0"")/BUDDY_TOOLS.md"" >&2; exit 2; }
cmd=$1 to= text= wait=0 enter=false
[ $# -gt 0 ] && shift
case $cmd in
  list|show) ;;
  wait) case $1 in ''|*[!0-9]*) to=$1; wait=${2:-0} ;; *) wait=$1 ;; esac ;;
  upload) [ $# -gt 0 ] || usage ;;
  read|open|ask|send|post|reply)
    if [ ""$cmd $1"" = ""ask -w"" ]; then [ $# -gt 2 ] || usage; wait=$2; shift 2; fi
    to=$1; [ -n ""$to"" ] || usage; shift; text=$*
    case $cmd in read|open) ;; *) [ -n ""$text"" ] || usage ;; esac
    [ ""$cmd"" = send ] && enter=true ;;
  *) usage ;;
esac
[ ""$cmd"" = upload ] || set -- ""$text""
for item; do set -- ""$@"" --data-urlencode ""Text=$item""; shift; done
curl -s --fail-with-body {address} --data-urlencode ""Cmd=$cmd"" --data-urlencode ""To=$to"" \
  --data-urlencode ""Session=$AI_BUDDY_SESSION"" --data-urlencode ""Folder=$PWD"" --data-urlencode ""Wait=$wait"" \
  --data-urlencode ""Enter=$enter"" ""$@""
rc=$?
[ $rc = 7 ] && echo ""AI_BUDDY is not running."" >&2
exit $rc
";
}

/// <summary>
/// Hands files to the Claude desktop app by starting it with their paths.
/// </summary>
internal static class ClaudeDesktopUpload
{
    public static string AppPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AnthropicClaude", "claude.exe");

    /// <summary>
    /// One path per line of Text; a relative one is taken from the folder the tool ran in.
    /// </summary>
    public static List<string> PathsFrom(MessageRequest request)
    {
        return (request.Text ?? string.Empty).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(path => Path.GetFullPath(Path.Combine(request.Folder ?? string.Empty, path.Trim()))).ToList();
    }

    public static MessageReply Upload(List<string> paths)
    {
        if (paths.Count == 0) return new MessageReply { Ok = false, Text = "Usage: buddy upload <files>" };
        string? missing = paths.FirstOrDefault(path => !File.Exists(path));
        if (missing != null) return new MessageReply { Ok = false, Text = "File not found: " + missing };
        if (!File.Exists(AppPath)) return new MessageReply { Ok = false, Text = "The Claude desktop app is not installed: " + AppPath };
        Process.Start(new ProcessStartInfo(AppPath, string.Join(" ", paths.Select(ProviderText.QuoteArgument))) { UseShellExecute = false })?.Dispose();
        return new MessageReply { Ok = true, Text = "Handed " + paths.Count + " file(s) to the Claude desktop app." };
    }
}
