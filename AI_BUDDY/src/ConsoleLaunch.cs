/*
 * Builds the launch description for one provider tab. Building it locates the executable, prepares
 * folder trust and console font settings, and assembles a cmd.exe /K command line that titles the
 * window with a unique token before running the provider. It also collects the environment the
 * provider should see. Start is the only way to create an instance. RunInEnvironment is then
 * wrapped around the actual process start, so the child inherits the variables and the host's
 * environment is restored afterwards.
 */
using System.IO;

namespace AI_BUDDY;

/// <summary>
/// Prepares an AI provider's CLI to run in a real console window.
/// The provider is started through cmd.exe /K, which first sets a unique
/// console title so the hosted window can be found, then runs the
/// provider's executable with its arguments. The launch also carries the
/// environment variables the provider process should see, and the
/// initial prompt to type when the provider does not take it on its
/// command line.
/// </summary>
internal sealed class ConsoleLaunch
{
    public required IAiProvider Provider { get; init; }
    public required string FolderPath { get; init; }
    public required string TitleToken { get; init; }
    public required int FontPoints { get; init; }

    /// <summary>Identifies this tab to the provider process.</summary>
    public required int SessionId { get; init; }

    /// <summary>The visible tab text, e.g. "Codex 3".</summary>
    public required string TabLabel { get; init; }

    /// <summary>The full command line, starting with cmd.exe /K.</summary>
    public required string CommandLine { get; init; }

    /// <summary>Variables to set for the provider process.</summary>
    public required IReadOnlyDictionary<string, string> Environment { get; init; }

    /// <summary>The initial prompt, typed once the prompt is up. Null when the provider takes it on its command line.</summary>
    public string? PendingPrompt { get; init; }

    /// <summary>
    /// Throws FileNotFoundException when the provider's executable cannot be found; every other
    /// value is derived from the arguments.
    /// </summary>
    public static ConsoleLaunch Start(
        IAiProvider provider,
        string folderPath,
        string? initialPrompt,
        int fontPoints,
        int sessionId,
        string tabLabel,
        bool trustedFolder,
        IReadOnlyList<string> extraFolders)
    {
        string? executable = provider.FindExecutable();
        if (executable is null)
            throw new FileNotFoundException(provider.DisplayName + " was not found. Install it from the Setup tab, then try again.");

        // The folder is made absolute once, and that form is what the trust step, the arguments
        // and AI_BUDDY_FOLDER all receive.
        string fullFolder = Path.GetFullPath(folderPath);

        // Mark the folder as trusted for Claude Code.
        if (provider.Id == "claude")
            ClaudeFolderTrust.Ensure(fullFolder);

        // The token is "AB" followed by the first 8 hex digits of a new GUID, so every launch gets
        // a different window title to search for.
        string token = "AB" + Guid.NewGuid().ToString("N")[..8];
        // The point size is normalized before both font steps, so they agree with the stored
        // FontPoints.
        fontPoints = AppSettings.NormalizeFontPoints(fontPoints);
        WindowsTerminalFont.TryEnsureProfile(fontPoints);
        // Point the console font defaults at this launch's title before
        // the window starts.
        GuestWindow.WriteConsoleFontProperties(token, executable, fontPoints);

        // PromptAsArgument decides where the prompt goes: on the command line or into
        // PendingPrompt, never both.
        string? onCommandLine = provider.PromptAsArgument ? initialPrompt : null;
        string providerArguments = provider.BuildArguments(fullFolder, onCommandLine);
        // Auto-approve arguments are put in front only for a trusted folder. Trim drops the stray
        // space when the provider built no arguments.
        if (trustedFolder && provider.AutoApproveArguments.Length > 0)
            providerArguments = (provider.AutoApproveArguments + " " + providerArguments).Trim();


        // Each extra folder that exists is passed with the provider's
        // add-directory flag, quoted.
        if (provider.AddDirectoryFlag is { } addDir)
        {
            foreach (string extra in extraFolders)
            {
                // Extra folders that do not exist are skipped without any error.
                if (!Directory.Exists(extra))
                    continue;

                if (provider.Id == "claude")
                    ClaudeFolderTrust.Ensure(extra);
                providerArguments = (providerArguments + " " + addDir + " " + ProviderText.QuoteArgument(extra)).Trim();
            }
        }

        // /K runs the command and keeps the console open when the program ends.
        // The executable is quoted so a path containing spaces is not split.
        string commandLine = "title " + token
            + " && " + ProviderText.QuoteArgument(executable);
        // The result looks like title ABxxxxxxxx && "exe" args, and the "cmd.exe /K " prefix is
        // added when the instance is built.
        if (providerArguments.Length > 0)
            commandLine += " " + providerArguments;

        // Keys compare case-insensitively, as Windows environment names do. The assignments below
        // therefore replace any provider value of the same name, whatever its case.
        Dictionary<string, string> environment = new(StringComparer.OrdinalIgnoreCase);
        foreach (var pair in provider.BuildEnvironment())
            environment[pair.Key] = pair.Value;
        environment["AI_BUDDY_SESSION"] = sessionId.ToString();
        environment["AI_BUDDY_TAB"] = tabLabel;
        environment["AI_BUDDY_FOLDER"] = fullFolder;

        // MessageTools.BinFolder goes first on PATH, so programs there take precedence over
        // same-named ones later on the current PATH.
        environment["PATH"] = MessageTools.BinFolder + Path.PathSeparator
            + ProcessRunner.CurrentPath();

        return new ConsoleLaunch
        {
            Provider = provider,
            FolderPath = fullFolder,
            TitleToken = token,
            FontPoints = fontPoints,
            SessionId = sessionId,
            TabLabel = tabLabel,
            CommandLine = "cmd.exe /K " + commandLine,
            Environment = environment,
            PendingPrompt = provider.PromptAsArgument ? null : initialPrompt
        };
    }

    /// <summary>
    /// Runs start() with this launch's environment variables set on the
    /// current process, so a child started inside it inherits them, then
    /// restores the previous values. Empty values remove the variable.
    /// </summary>
    public void RunInEnvironment(Action start)
    {
        // Previous values are captured before anything changes, and a variable that was unset
        // records null.
        Dictionary<string, string?> previous = new(StringComparer.OrdinalIgnoreCase);
        foreach (string key in Environment.Keys)
            previous[key] = System.Environment.GetEnvironmentVariable(key);

        try
        {
            // An empty value is mapped to null, which removes the variable for the duration of
            // start.
            foreach (var pair in Environment)
                System.Environment.SetEnvironmentVariable(pair.Key, pair.Value.Length == 0 ? null : pair.Value);
            start();
        }
        finally
        {
            // Restoring null removes a variable that was unset before. The environment is put back
            // even if start throws.
            foreach (var entry in previous)
                System.Environment.SetEnvironmentVariable(entry.Key, entry.Value);
        }
    }
}
