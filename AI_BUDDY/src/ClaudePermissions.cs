/*
 * Adds always-allow entries to Claude Code's user settings. These are fixed shell command prefixes
 * plus a Read and an Edit rule for each trusted folder, and the folders themselves go under
 * additionalDirectories. IsApplied checks that every wanted rule is already in permissions.allow.
 * Apply merges in the missing ones without removing or reordering what is there.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace AI_BUDDY;

// "Always allow" rules in Claude Code's settings, so it stops asking for
// the listed shell commands and for reads/edits in trusted folders.
internal static class ClaudePermissions
{
    public static string SettingsPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".claude", "settings.json");

    /// <summary>
    /// Each entry allows the named command with any arguments. Matching against entries already in
    /// the file ignores case.
    /// </summary>
    private static readonly string[] CommandRules =
    {
        "Bash(openocd:*)", "Bash(openocd.exe:*)", "Bash(arm-none-eabi-gdb:*)",
        "Bash(arm-none-eabi-objcopy:*)", "Bash(arm-none-eabi-size:*)", "Bash(idf.py:*)",
        "Bash(esptool:*)", "Bash(esptool.py:*)", "Bash(dotnet:*)", "Bash(msbuild:*)",
        "Bash(MSBuild.exe:*)", "Bash(devenv.com:*)", "Bash(git:*)", "Bash(gh:*)",
        "Bash(pnputil:*)", "Bash(powershell.exe -NoProfile -Command Get-PnpDevice:*)",
        "Bash(buddy:*)", "Bash(buddy.cmd:*)"
    };

    // A Read and an Edit rule for each trusted folder, as //c/path/**.
    private static IEnumerable<string> FolderRules(IEnumerable<string> trustedFolders)
    {
        foreach (string raw in trustedFolders)
        {
            if (string.IsNullOrWhiteSpace(raw))
                continue;
            string full = Path.GetFullPath(raw).TrimEnd('\\');
            string unixStyle = "//" + char.ToLowerInvariant(full[0]) + full.Substring(2).Replace('\\', '/');
            yield return "Read(" + unixStyle + "/**)";
            yield return "Edit(" + unixStyle + "/**)";
        }
    }

    private static List<string> WantedRules(IEnumerable<string> trustedFolders)
        => CommandRules.Concat(FolderRules(trustedFolders)).ToList();

    /// <summary>
    /// Looks only at the allow rules, not at additionalDirectories. A missing file, a missing array
    /// or a parse error all count as not applied.
    /// </summary>
    public static bool IsApplied(IEnumerable<string> trustedFolders)
    {
        try
        {
            if (!File.Exists(SettingsPath))
                return false;
            JsonArray? allow = JsonNode.Parse(File.ReadAllText(SettingsPath))?["permissions"]?["allow"] as JsonArray;
            if (allow is null)
                return false;
            HashSet<string> existing = new HashSet<string>(allow.Select(item => item?.GetValue<string>() ?? ""), StringComparer.OrdinalIgnoreCase);
            return WantedRules(trustedFolders).All(existing.Contains);
        }
        catch (Exception) { return false; }
    }

    /// <summary>
    /// Rewrites the whole file and keeps all other keys. Rules go through a set that ignores case,
    /// so repeated calls add nothing new. Unlike IsApplied, invalid JSON in the file throws to the
    /// caller here.
    /// </summary>
    public static void Apply(IReadOnlyList<string> trustedFolders)
    {
        string settingsFolder = Path.GetDirectoryName(SettingsPath);
        if (!string.IsNullOrEmpty(settingsFolder))
            Directory.CreateDirectory(settingsFolder);

        JsonObject root;
        if (File.Exists(SettingsPath))
        {
            string backup = SettingsPath + ".bak-before-AI_BUDDY";
            if (!File.Exists(backup))
                File.Copy(SettingsPath, backup); // keep a copy as it was before we ever touched it
            root = JsonNode.Parse(File.ReadAllText(SettingsPath)) as JsonObject ?? new JsonObject();
        }
        else
        {
            root = new JsonObject();
        }

        if (root["permissions"] is not JsonObject permissions)
            root["permissions"] = permissions = new JsonObject();
        if (permissions["allow"] is not JsonArray allow)
            permissions["allow"] = allow = new JsonArray();
        HashSet<string> existingRules = new HashSet<string>(allow.Select(item => item?.GetValue<string>() ?? ""), StringComparer.OrdinalIgnoreCase);
        foreach (string rule in WantedRules(trustedFolders))
            if (existingRules.Add(rule))
                allow.Add(rule);

        // The trusted folders are also listed as additional directories.
        if (permissions["additionalDirectories"] is not JsonArray additional)
            permissions["additionalDirectories"] = additional = new JsonArray();
        HashSet<string> existingDirs = new HashSet<string>(additional.Select(item => item?.GetValue<string>() ?? ""), StringComparer.OrdinalIgnoreCase);
        // Folders are added exactly as passed, without normalizing, so C:\Work and C:\Work\ end up
        // as two entries.
        foreach (string raw in trustedFolders)
            if (existingDirs.Add(raw))
                additional.Add(raw);

        File.WriteAllText(SettingsPath, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        // Logs to the same log file that RulesSync uses.
        AppLog.Write("rules-sync.txt", "Claude always-allow rules written to " + SettingsPath);
    }
}
