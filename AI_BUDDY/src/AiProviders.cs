/*
 * The AI command-line tools AI_BUDDY can start. ProviderRegistry.LoadAll lists them in button
 * order, the first being the default. Each provider knows its executable, the arguments that open
 * it in a project folder, its API key, its home rules file and the install script the Setup tab
 * and the Install button run.
 */
namespace AI_BUDDY;

internal interface IAiProvider
{
    string Id { get; }
    string ShortName { get; }
    string DisplayName { get; }
    bool ApiKeyRequired { get; }
    string ApiKeyName { get; }
    /// <summary>Put in front of the arguments in a trusted folder; empty when the tool has none.</summary>
    string AutoApproveArguments { get; }
    string? AddDirectoryFlag { get; }
    /// <summary>True when the first prompt goes on the command line rather than being typed.</summary>
    bool PromptAsArgument { get; }
    string? HomeRulesPath { get; }
    string? FindExecutable();
    string BuildArguments(string folder, string? prompt);
    IEnumerable<KeyValuePair<string, string>> BuildEnvironment();
    string BuildInstallScript(bool update);
    string BuildSpecPrompt(string notes);
    string BuildStartPrompt();
}

internal sealed class AiProvider : IAiProvider
{
    public required string Id { get; init; }
    public required string ShortName { get; init; }
    public required string DisplayName { get; init; }
    /// <summary>The executable's file name without extension, looked up on PATH.</summary>
    public required string ExecutableName { get; init; }
    /// <summary>The npm package the install script installs.</summary>
    public required string NpmPackage { get; init; }
    public bool ApiKeyRequired { get; init; }
    public string ApiKeyName { get; init; } = "";
    public string AutoApproveArguments { get; init; } = "";
    public string? AddDirectoryFlag { get; init; }
    public bool PromptAsArgument { get; init; }
    public string? HomeRulesPath { get; init; }

    /// <summary>
    /// The first PATH folder holding the executable as it is or as .cmd or .exe; null when none.
    /// </summary>
    public string? FindExecutable()
    {
        foreach (string folder in ProcessRunner.CurrentPath().Split(Path.PathSeparator))
        {
            if (folder.Trim().Length == 0) continue;
            foreach (string extension in new[] { "", ".cmd", ".exe" })
            {
                string candidate = Path.Combine(folder.Trim(), ExecutableName + extension);
                if (File.Exists(candidate)) return candidate;
            }
        }
        return null;
    }

    public string BuildArguments(string folder, string? prompt)
    {
        return string.IsNullOrWhiteSpace(prompt) ? string.Empty : ProviderText.QuoteArgument(prompt);
    }

    public IEnumerable<KeyValuePair<string, string>> BuildEnvironment()
    {
        string? key = ProviderKeys.Get(Id);
        if (ApiKeyRequired && key != null) yield return new KeyValuePair<string, string>(ApiKeyName, key);
    }

    public string BuildInstallScript(bool update)
    {
        return "npm " + (update ? "update" : "install") + " -g " + NpmPackage;
    }

    public string BuildSpecPrompt(string notes)
    {
        return "Read the session notes below. Write or update docs/SPEC.md for this project from them, "
            + "then list the open questions. Notes: " + notes.Replace("\r", " ").Replace("\n", " ").Trim();
    }

    public string BuildStartPrompt()
    {
        return "Read docs/session_notes.md and docs/SOP.txt if they exist, then say what you will do next.";
    }
}

internal static class ProviderRegistry
{
    private static string Home => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

    public static List<IAiProvider> LoadAll()
    {
        return new List<IAiProvider>
        {
            new AiProvider
            {
                Id = "claude", ShortName = "Claude", DisplayName = "Claude Code", ExecutableName = "claude",
                NpmPackage = "@anthropic-ai/claude-code", AutoApproveArguments = "--dangerously-skip-permissions",
                AddDirectoryFlag = "--add-dir", PromptAsArgument = true,
                HomeRulesPath = Path.Combine(Home, ".claude", "CLAUDE.md")
            },
            new AiProvider
            {
                Id = "grok", ShortName = "Grok", DisplayName = "Grok CLI", ExecutableName = "grok",
                NpmPackage = "@vibe-kit/grok-cli", ApiKeyRequired = true, ApiKeyName = "GROK_API_KEY",
                HomeRulesPath = RulesSync.SopPath
            },
            new AiProvider
            {
                Id = "codex", ShortName = "Codex", DisplayName = "OpenAI Codex CLI", ExecutableName = "codex",
                NpmPackage = "@openai/codex", AutoApproveArguments = "--full-auto", AddDirectoryFlag = "--add-dir",
                PromptAsArgument = true, HomeRulesPath = Path.Combine(Home, ".codex", "AGENTS.md")
            }
        };
    }
}

internal static class ProviderText
{
    /// <summary>
    /// Quotes an argument the way Windows programs split their command line: text without spaces,
    /// tabs or quotes stays as it is; otherwise it is put in quotes, inner quotes get a backslash,
    /// and backslashes before a quote or the closing quote are doubled.
    /// </summary>
    public static string QuoteArgument(string argument)
    {
        if (argument.Length > 0 && argument.IndexOfAny(new[] { ' ', '\t', '"' }) < 0) return argument;
        System.Text.StringBuilder quoted = new("\"");
        int backslashes = 0;
        foreach (char character in argument)
        {
            if (character == '\\') { backslashes++; continue; }
            if (character == '"') quoted.Append('\\', backslashes * 2 + 1);
            else quoted.Append('\\', backslashes);
            backslashes = 0;
            quoted.Append(character);
        }
        quoted.Append('\\', backslashes * 2);
        return quoted.Append('"').ToString();
    }
}
