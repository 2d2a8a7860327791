/*
 * Detects an expired Claude Code sign-in from its stored credentials and can launch the CLI's own
 * sign-in in a visible window. StartLogin starts the process and returns at once. A background
 * task waits for the process, then asks Problem whether the credentials now look valid and calls
 * one of the two callbacks. A shared flag allows only one sign-in at a time.
 */
using System.Diagnostics;
using System.Text.Json.Nodes;

namespace AI_BUDDY;

// Signing Claude's terminal in again when Claude Code's own stored login has
// expired, without waiting for someone to come fix it by hand.
internal static class ClaudeLogin
{
    public const string FixText = "Claude's terminal login has expired (it is separate from the Claude desktop app).\n\nOpen PowerShell, run  claude  then type  /login  and finish the sign-in in the browser.\nThen run this again.";

    /// <summary>
    /// 1 while a sign-in is in progress. It is set by Interlocked.Exchange and cleared when the
    /// task ends or the start fails.
    /// </summary>
    private static int _loginRunning;

    // The caller does not wait for the browser: onSignedIn runs on a
    // background thread once the claude window has closed with a working
    // login, onFailed once it has given up. Returns false when the login
    // could not even be started.
    public static bool StartLogin(string claudeExe, Action onSignedIn, Action<string> onFailed)
    {
        // A call made while a sign-in is running starts nothing and returns true, and its
        // callbacks are never invoked.
        if (Interlocked.Exchange(ref _loginRunning, 1) == 1)
            return true;
        try
        {
            // UseShellExecute must be false for the environment edits below to take effect.
            // CreateNoWindow false gives the user a console to follow the sign-in.
            ProcessStartInfo info = new ProcessStartInfo(claudeExe, "auth login --claudeai")
            {
                UseShellExecute = false,
                CreateNoWindow = false,
                WorkingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            };
            // The child must not believe it is inside a Claude session.
            foreach (string blocked in new[] { "CLAUDECODE", "CLAUDE_CODE_ENTRYPOINT", "CLAUDE_CODE_SESSION_ID" })
                info.Environment.Remove(blocked);

            Process? login = Process.Start(info);
            // The flag is cleared on every early exit so that a later call can try again.
            if (login is null) { _loginRunning = 0; return false; }

            Task.Run(() =>
            {
                try
                {
                    // After ten minutes the process is killed, but the credentials are still
                    // checked, so a sign-in that completed anyway counts as success.
                    bool exited = login.WaitForExit(TimeSpan.FromMinutes(10));
                    if (!exited) { try { login.Kill(); } catch (Exception) { } }
                    // The stored credentials tell whether the login worked.
                    if (Problem() is null)
                    {
                        onSignedIn();
                    }
                    else
                    {
                        // The reason depends on whether the window closed by itself or was stopped
                        // at the time limit.
                        onFailed(exited
                            ? "Claude's sign-in did not finish (the login window closed without signing in)."
                            : "Claude's sign-in waited 10 minutes for the browser and stopped.");
                    }
                }
                finally { _loginRunning = 0; login.Dispose(); }
            });
            return true;
        }
        catch (Exception) { _loginRunning = 0; return false; }
    }

    // The file is shared with other tools, so it is only read here, never
    // written. Returns FixText when signing in again is the answer, null
    // when no expiry can be shown.
    private static string CredentialsPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".claude", ".credentials.json");

    /// <summary>
    /// Reports expiry only for an explicit loginEnded value, both tokens empty, or a past refresh
    /// expiry with no access token. A set API key environment variable, a missing file, no
    /// claudeAiOauth object, or any parse error gives null. Example: a past refreshTokenExpiresAt
    /// with an accessToken present gives null.
    /// </summary>
    public static string? Problem(string? credentialsFile = null)
    {
        // A machine with an API key never depends on this session file.
        if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ANTHROPIC_API_KEY")))
            return null;
        try
        {
            string path = credentialsFile ?? CredentialsPath;
            if (!File.Exists(path))
                return null;
            JsonObject? oauth = JsonNode.Parse(File.ReadAllText(path))?["claudeAiOauth"] as JsonObject;
            if (oauth is null)
                return null;

            string access = oauth["accessToken"]?.ToString() ?? "";
            string refresh = oauth["refreshToken"]?.ToString() ?? "";
            string ended = oauth["loginEnded"]?.ToString() ?? "";
            // The expiry is read as Unix milliseconds. A missing or non-numeric value becomes 0,
            // which turns the timestamp test off.
            long refreshExpiresMs = oauth["refreshTokenExpiresAt"] is JsonValue expiryValue
                && expiryValue.TryGetValue<long>(out long it) ? it : 0L;

            bool codeClaimsDead = ended.Length > 0 || (access.Length == 0 && refresh.Length == 0);
            bool expiredByTimestamp = refreshExpiresMs > 0
                && DateTimeOffset.FromUnixTimeMilliseconds(refreshExpiresMs) < DateTimeOffset.Now
                && access.Length == 0;
            return codeClaimsDead || expiredByTimestamp ? FixText : null;
        }
        catch (Exception) { return null; }
    }
}
