/*
 * Keeps the shared rules repository under the user profile in step with its remote, and seeds each
 * assistant's rule files from its sop.md. StartOnLaunch queues one background work item. It first
 * clones or fast-forwards the repository, then sets up Claude's global memory file, then copies
 * sop.md to providers that lack their own rules file. Each of the two stages catches and logs its
 * own failure, so a git problem never stops the file setup. Claude's memory gets an inline copy of
 * sop.md under OwnSopMarker plus an import line for the tools file, and the line-scan helpers
 * decide whether that is already in place.
 */
namespace AI_BUDDY;

internal static class RulesSync
{
    public const string RemoteUrl = "https://git.example/shared/GrokRules.git";
    /// <summary>
    /// The import form of the memory file. AddClaudeImport swaps a line equal to this for the
    /// inline SOP block, and while the line remains ClaudeHasOwnSop reports false.
    /// </summary>
    public const string ClaudeImportLine = "@~/.grok/rules/sop.md";
    private const string LogName = "rules-sync.txt";
    /// <summary>
    /// CreateClaudeMemoryIfMissing rewrites an existing memory file only when it contains this
    /// exact line, so files without it are left alone.
    /// </summary>
    private const string ManagedMarker = "# Shared SOP (added by AI_BUDDY)";
    /// <summary>
    /// Heads the inline sop.md copy. Once the copy is there together with the tools line,
    /// CreateClaudeMemoryIfMissing stops touching the file, so later sop.md changes do not reach it
    /// from here.
    /// </summary>
    public const string OwnSopMarker = "# Claude global SOP (own copy: edit it here, it no longer follows Grok's sop.md)";
    private const string ToolsImportLine = "@~/AppData/Roaming/AI_BUDDY/bin/BUDDY_TOOLS.md";

    public static string RulesFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".grok", "rules");

    public static string SopPath => Path.Combine(RulesFolder, "sop.md");

    public static string ClaudeMemoryPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".claude", "CLAUDE.md");

    /// <summary>
    /// Returns at once and gives callers no result; failures only reach the log. The pull runs
    /// first so that a freshly cloned sop.md is already there for the copy steps.
    /// </summary>
    public static void StartOnLaunch(IReadOnlyList<IAiProvider> providers)
    {
        ThreadPool.QueueUserWorkItem(_ =>
        {
            try { PullIfOriginNewer(); }
            catch (Exception e) { AppLog.Write(LogName, "fail " + e.Message); }
            try
            {
                CreateClaudeMemoryIfMissing();
                CopySopToProvidersIfMissing(providers);
            }
            catch (Exception e) { AppLog.Write(LogName, "provider rules fail " + e.Message); }
        });
    }

    /// <summary>
    /// Each line is trimmed and compared whole, ignoring case. A missing or unreadable file counts
    /// as not having the line.
    /// </summary>
    private static bool ClaudeHasLine(string wantedLine)
    {
        try
        {
            if (!File.Exists(ClaudeMemoryPath))
                return false;
            foreach (string line in File.ReadAllLines(ClaudeMemoryPath))
            {
                if (string.Equals(line.Trim(), wantedLine, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }
        catch (Exception) { return false; }
    }

    /// <summary>
    /// True only when the memory file holds its own SOP content and also the tools import line;
    /// CreateClaudeMemoryIfMissing skips all setup in that case.
    /// </summary>
    public static bool ClaudeImportsSop()
        => ClaudeHasOwnSop() && ClaudeHasLine(ToolsImportLine);

    /// <summary>
    /// Any non-blank line other than ManagedMarker and the tools import counts as own content, but
    /// a remaining old import line forces false so the file still gets converted. Example: a file
    /// holding only ManagedMarker and the tools line gives false.
    /// </summary>
    private static bool ClaudeHasOwnSop()
    {
        try
        {
            if (!File.Exists(ClaudeMemoryPath) || ClaudeHasLine(ClaudeImportLine))
                return false;
            foreach (string line in File.ReadAllLines(ClaudeMemoryPath))
            {
                string trimmed = line.Trim();
                if (trimmed.Length != 0 && trimmed != ManagedMarker
                    && !trimmed.Equals(ToolsImportLine, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }
        catch (Exception) { return false; }
    }

    /// <summary>
    /// Works on LF text and writes platform newlines to disk. An old import line is replaced in
    /// place; otherwise the SOP block is appended only when no own content exists. The tools import
    /// is then appended if absent. A second run adds no second block.
    /// </summary>
    public static void AddClaudeImport()
    {
        string memoryFolder = Path.GetDirectoryName(ClaudeMemoryPath);
        if (!string.IsNullOrEmpty(memoryFolder))
            Directory.CreateDirectory(memoryFolder);
        string text = File.Exists(ClaudeMemoryPath)
            ? File.ReadAllText(ClaudeMemoryPath).Replace("\r\n", "\n")
            : string.Empty;
        // Without sop.md the block is just the OwnSopMarker line, and that line alone already
        // counts as own content for ClaudeHasOwnSop.
        string sopBlock = File.Exists(SopPath)
            ? OwnSopMarker + "\n\n" + File.ReadAllText(SopPath).Replace("\r\n", "\n").Trim() + "\n"
            : OwnSopMarker + "\n";
        List<string> lines = text.Split('\n').ToList();
        int importIndex = lines.FindIndex(line => line.Trim().Equals(ClaudeImportLine, StringComparison.OrdinalIgnoreCase));
        if (importIndex >= 0)
        {
            // The block takes the import line's position, so the user's text before and after it
            // keeps its order.
            lines[importIndex] = sopBlock.TrimEnd('\n');
            text = string.Join("\n", lines);
        }
        else if (!ClaudeHasOwnSop())
        {
            // Example: an empty file becomes just the block; a file with text becomes that text,
            // one blank line, then the block.
            text = text.TrimEnd() + (text.Trim().Length > 0 ? "\n\n" : string.Empty) + sopBlock;
        }
        // A substring test, so the tools path appearing anywhere in the file, even inside other
        // text, counts as present.
        if (!text.Contains(ToolsImportLine, StringComparison.OrdinalIgnoreCase))
            text = text.TrimEnd() + "\n\n# AI_BUDDY tools (added by AI_BUDDY)\n" + ToolsImportLine + "\n";
        File.WriteAllText(ClaudeMemoryPath, text.Replace("\n", Environment.NewLine));
        AppLog.Write(LogName, "Claude global SOP set up in " + ClaudeMemoryPath);
    }

    /// <summary>
    /// A missing file is created. An existing file is rewritten only if it carries ManagedMarker
    /// and lacks either part.
    /// </summary>
    private static void CreateClaudeMemoryIfMissing()
    {
        if (ClaudeImportsSop())
            return;
        if (File.Exists(ClaudeMemoryPath) && !ClaudeHasLine(ManagedMarker))
            return;
        AddClaudeImport();
    }

    /// <summary>
    /// Never overwrites: only providers whose rules file does not exist yet get a copy. Blank
    /// paths, sop.md itself and Claude's memory file are skipped by plain case-insensitive string
    /// comparison; the memory file is handled by AddClaudeImport.
    /// </summary>
    private static void CopySopToProvidersIfMissing(IReadOnlyList<IAiProvider> providers)
    {
        if (!File.Exists(SopPath))
            return;
        foreach (IAiProvider provider in providers)
        {
            string home = provider.HomeRulesPath;
            if (string.IsNullOrWhiteSpace(home))
                continue;
            if (string.Equals(home, SopPath, StringComparison.OrdinalIgnoreCase))
                continue;
            if (string.Equals(home, ClaudeMemoryPath, StringComparison.OrdinalIgnoreCase))
                continue;
            if (File.Exists(home))
                continue;
            string dir = Path.GetDirectoryName(home);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            File.Copy(SopPath, home);
            AppLog.Write(LogName, "copied SOP to " + home);
        }
    }

    /// <summary>
    /// Updates only by fast-forward. Each of these logs a reason and stops: no git found, a folder
    /// that is not a repository, a failed fetch, local changes, no upstream, or local commits that
    /// the upstream lacks. A missing folder is cloned instead.
    /// </summary>
    private static void PullIfOriginNewer()
    {
        string folder = RulesFolder;
        string gitExe = ToolChecks.FindGit();
        if (gitExe is null)
        {
            AppLog.Write(LogName, "skip no git");
            return;
        }
        if (!Directory.Exists(folder))
        {
            CloneRules(gitExe, folder);
            return;
        }
        if (!Directory.Exists(Path.Combine(folder, ".git")))
        {
            AppLog.Write(LogName, "skip not a git repo");
            return;
        }

        ProcessResult fetch = ProcessRunner.Run(gitExe, "fetch origin", folder, 60000);
        if (!fetch.Succeeded)
        {
            AppLog.Write(LogName, "fetch fail " + fetch.StdErr);
            return;
        }
        ProcessResult localStatus = ProcessRunner.Run(gitExe, "status --porcelain", folder, 15000);
        if (!localStatus.Succeeded)
        {
            AppLog.Write(LogName, "status fail " + localStatus.StdErr);
            return;
        }
        // Porcelain output is empty only for a clean tree; any line means local edits that a pull
        // could clash with.
        if (!string.IsNullOrWhiteSpace(localStatus.StdOut))
        {
            AppLog.Write(LogName, "skip dirty working tree");
            return;
        }
        ProcessResult head = ProcessRunner.Run(gitExe, "rev-parse HEAD", folder, 15000);
        ProcessResult upstream = ProcessRunner.Run(gitExe, "rev-parse @{u}", folder, 15000);
        // rev-parse @{u} fails when the current branch tracks no upstream branch.
        if (!head.Succeeded || !upstream.Succeeded)
        {
            AppLog.Write(LogName, "skip no upstream");
            return;
        }
        string headSha = head.StdOut.Trim();
        string upSha = upstream.StdOut.Trim();
        if (string.Equals(headSha, upSha, StringComparison.OrdinalIgnoreCase))
        {
            AppLog.Write(LogName, "up to date " + headSha);
            return;
        }
        // Succeeds only when HEAD is an ancestor of the upstream, which is exactly when pull
        // --ff-only can move forward. Diverged history is left as it is.
        ProcessResult ancestor = ProcessRunner.Run(gitExe, "merge-base --is-ancestor HEAD @{u}", folder, 15000);
        if (!ancestor.Succeeded)
        {
            AppLog.Write(LogName, "skip local not ancestor of origin");
            return;
        }
        ProcessResult pull = ProcessRunner.Run(gitExe, "pull --ff-only", folder, 60000);
        if (!pull.Succeeded)
            AppLog.Write(LogName, "pull fail " + pull.StdErr);
        else
            AppLog.Write(LogName, "updated " + upSha);
    }

    private static void CloneRules(string gitExe, string folder)
    {
        // rules needed for clone target on fresh machine (no .grok folder yet)
        string parent = Path.GetDirectoryName(folder) ?? folder;
        Directory.CreateDirectory(parent);
        // Runs in the parent folder with the target path quoted, so a profile path containing
        // spaces stays one argument.
        ProcessResult clone = ProcessRunner.Run(gitExe, $"clone {RemoteUrl} \"{folder}\"", parent, 60000);
        if (!clone.Succeeded)
            AppLog.Write(LogName, "clone fail " + clone.StdErr);
        else
            AppLog.Write(LogName, "cloned " + RemoteUrl);
    }
}
