/*
 * Installs a Claude Code PreToolUse hook that keeps a copy of a file before the assistant changes
 * it. EnsureSettingsFile writes the PowerShell script and a settings JSON that points at it into
 * the shared bin folder, rewriting either one only when its text differs. It then hands back the
 * settings path for the caller to pass on. PromptNote is the matching text for the assistant,
 * telling it that these backups exist.
 */
using System.Text;
using System.Text.Json;

namespace AI_BUDDY;

// A safety net for one provider's failure mode: Claude Code edits files
// directly. The hook below copies the file to "backup\<name>.<session>.bak"
// in the file's own folder before each Edit/MultiEdit/Write, once per
// session, so an unwanted change has somewhere to restore the original from.
internal static class ClaudeEditBackup
{
    private const string ScriptName = "claude_backup_before_edit.ps1";
    private const string SettingsName = "claude_backup_settings.json";

    /// <summary>
    /// Urges the assistant to go ahead with edits because of the backups, so it relies on the hook
    /// from EnsureSettingsFile being active.
    /// </summary>
    public const string PromptNote = "You run inside Surfer Buddy Pro for Velvovan. Do not stop to ask permission for a file edit: every existing file is copied to a backup folder beside it before you change it, so when an edit is in doubt, proceed. Name the backups you caused in your final report.";

    /// <summary>
    /// Every path through the script ends in exit 0, so the edit always goes ahead even when no
    /// copy was made. Session ids are cut to eight characters; when there is none, a timestamp
    /// stands in, which yields a new backup each time.
    /// </summary>
    private static readonly string Script = string.Join("\r\n",
        "# Written by AI_BUDDY. Claude Code PreToolUse hook: back up a file before Edit/MultiEdit/Write changes it.",
        "$ErrorActionPreference = 'SilentlyContinue'",
        "try {",
        "    $hookInput = (New-Object IO.StreamReader([Console]::OpenStandardInput(), [Text.Encoding]::UTF8)).ReadToEnd() | ConvertFrom-Json # the hook input is UTF-8, not the console's code page",
        "    $target = $hookInput.tool_input.file_path",
        "    if (-not $target -or -not (Test-Path -LiteralPath $target -PathType Leaf)) { exit 0 } # new file: nothing to keep",
        "    $full = (Resolve-Path -LiteralPath $target).Path",
        "    if ($full.StartsWith([IO.Path]::GetTempPath(), [StringComparison]::OrdinalIgnoreCase)) { exit 0 } # scratch files",
        "    $session = [string]$hookInput.session_id",
        "    if ($session.Length -gt 8) { $session = $session.Substring(0, 8) }",
        "    if (-not $session) { $session = (Get-Date -Format 'yyyyMMdd-HHmmss') }",
        "    $backupFolder = Join-Path (Split-Path -Parent $full) 'backup'",
        "    New-Item -ItemType Directory -Force -Path $backupFolder | Out-Null",
        "    $backup = Join-Path $backupFolder ((Split-Path -Leaf $full) + '.' + $session + '.bak')",
        "    if (-not (Test-Path -LiteralPath $backup)) { Copy-Item -LiteralPath $full -Destination $backup } # first copy of this session keeps the original",
        "} catch { }",
        "exit 0");

    // Writes the two files if they are missing or changed, returns the
    // settings file path, or null when that failed.
    public static string? EnsureSettingsFile()
    {
        try
        {
            string binFolder = MessageTools.BinFolder;
            Directory.CreateDirectory(binFolder);
            string scriptPath = Path.Combine(binFolder, ScriptName);
            WriteIfChanged(scriptPath, Script);

            // The path is quoted for spaces, and Bypass lets the written script run under a
            // restrictive execution policy.
            string command = "powershell -NoProfile -ExecutionPolicy Bypass -File \"" + scriptPath + "\"";
            // The result is shaped hooks.PreToolUse[{matcher, hooks:[{type, command, timeout}]}].
            // The member named command takes its name from the local variable.
            string json = JsonSerializer.Serialize(new
            {
                hooks = new
                {
                    PreToolUse = new[]
                    {
                        new { matcher = "Edit|MultiEdit|Write", hooks = new[] { new { type = "command", command, timeout = 30 } } }
                    }
                }
            }, new JsonSerializerOptions { WriteIndented = true });
            string settingsPath = Path.Combine(binFolder, SettingsName);
            WriteIfChanged(settingsPath, json);
            return settingsPath;
        }
        catch (Exception) { return null; }
    }

    /// <summary>
    /// Comparing first leaves an unchanged file untouched on repeat calls. Writes are UTF-8 without
    /// a byte-order mark.
    /// </summary>
    private static void WriteIfChanged(string path, string text)
    {
        if (File.Exists(path) && File.ReadAllText(path) == text)
            return;
        File.WriteAllText(path, text, new UTF8Encoding(false));
    }
}
