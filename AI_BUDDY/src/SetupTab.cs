/*
 * The Setup tab: checks the tools AI_BUDDY needs (Git and each AI command-line tool), each AI's key
 * and rules file, and the current project's git repo, and shows one row per check with its state.
 * A row with an action runs it: install scripts run in one window, and the tab checks again when
 * that window closes.
 */
using System.Diagnostics;

namespace AI_BUDDY;

/// <summary>
/// One row of the Setup tab; when a row has both an ActionScript and an Action, RunSelected runs
/// only the script.
/// </summary>
internal sealed class SetupCheck
{
    public required string Label { get; init; }
    public bool Ok { get; init; }
    public string State { get; init; } = "";
    /// <summary>A missing program that the one-time install offer lists.</summary>
    public bool CountsAsMissingTool { get; init; }
    /// <summary>The script that fixes the check, or null.</summary>
    public string? ActionScript { get; init; }
    /// <summary>A fix that runs inside AI_BUDDY, such as opening a file or asking for a key.</summary>
    public Action<IWin32Window>? Action { get; init; }
}

internal static class ToolChecks
{
    /// <summary>Opens a file in an editor tab: path, tab title.</summary>
    public static Action<string, string>? EditFile { get; set; }
    /// <summary>
    /// Supplies the folders compared against the project for the auto-approve row; when it is
    /// unset, the null result fails the "== true" test and the row reads no.
    /// </summary>
    public static Func<IReadOnlyList<string>>? TrustedFolders { get; set; }

    /// <summary>
    /// git on PATH, else Git for Windows' usual place; null when neither exists.
    /// </summary>
    public static string? FindGit()
    {
        // PATH folders are searched in order and the first "git" or "git.exe" found wins; blank
        // entries, such as the one between doubled separators in "C:\Tools;;C:\Git\cmd", are
        // skipped.
        foreach (string folder in ProcessRunner.CurrentPath().Split(Path.PathSeparator))
        {
            if (folder.Trim().Length == 0) continue;
            foreach (string name in new[] { "git", "git.exe" })
            {
                string candidate = Path.Combine(folder.Trim(), name);
                if (File.Exists(candidate)) return candidate;
            }
        }
        // An empty ProgramFiles would make Path.Combine return the relative "Git\cmd\git.exe", so
        // the length test keeps the fallback from matching a file under the working folder.
        string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        string installed = Path.Combine(programFiles, "Git", "cmd", "git.exe");
        return programFiles.Length > 0 && File.Exists(installed) ? installed : null;
    }

    /// <summary>
    /// Rows come in a fixed order: Git, then each provider's tool, key and rules rows, then the
    /// project rows. The project rows need an existing folder and a found git, because they run
    /// git.
    /// </summary>
    public static List<SetupCheck> Run(List<IAiProvider> providers, string? folder)
    {
        List<SetupCheck> checks = new();
        string? git = FindGit();
        checks.Add(new SetupCheck
        {
            Label = "Git",
            Ok = git != null,
            State = git ?? "not installed",
            CountsAsMissingTool = true,
            ActionScript = git == null ? "winget install --id Git.Git -e" : null
        });
        foreach (IAiProvider provider in providers)
        {
            string? exe = provider.FindExecutable();
            checks.Add(new SetupCheck
            {
                Label = provider.DisplayName,
                Ok = exe != null,
                State = exe ?? "not installed",
                CountsAsMissingTool = true,
                ActionScript = exe == null ? provider.BuildInstallScript(false) : null
            });
            // The key row has no script; its fix opens the key dialog, and RunSelected then checks
            // everything again.
            if (provider.ApiKeyRequired)
            {
                bool hasKey = ProviderKeys.Has(provider.Id);
                checks.Add(new SetupCheck
                {
                    Label = provider.ShortName + " " + provider.ApiKeyName,
                    Ok = hasKey,
                    State = hasKey ? "set" : "not set",
                    Action = owner => KeyDialog.Ask(owner, provider)
                });
            }
            string? rules = provider.HomeRulesPath;
            // The rules row's only fix opens the file through EditFile, so without EditFile the
            // row is left out.
            if (rules != null && EditFile != null)
                checks.Add(new SetupCheck
                {
                    Label = provider.ShortName + " global SOP",
                    Ok = File.Exists(rules),
                    State = File.Exists(rules) ? rules : "not written yet: " + rules,
                    Action = _ => EditFile(rules, provider.ShortName + " global SOP")
                });
        }
        if (folder != null && Directory.Exists(folder) && git != null)
        {
            string name = ProjectSettings.NameOf(folder);
            // The "cd" prefix makes each repo script run in the project folder, because the
            // scripts are joined into one command line.
            string cd = "cd " + ProviderText.QuoteArgument(folder) + "; ";
            // Outside a work tree git writes nothing "true" to standard output, so the comparison
            // fails and the row offers git init.
            bool repo = ProcessRunner.Run(git, "rev-parse --is-inside-work-tree", folder, 10000).StdOut.Trim() == "true";
            checks.Add(new SetupCheck
            {
                Label = "Git repo for " + name,
                Ok = repo,
                State = repo ? "yes" : "no: run to make one",
                ActionScript = repo ? null : cd + "git init"
            });
            // No remote is read outside a repo; the empty origin then fails this row without
            // giving it a script, so git init has to run first.
            string origin = repo ? ProcessRunner.Run(git, "remote get-url origin", folder, 10000).StdOut.Trim() : "";
            checks.Add(new SetupCheck
            {
                Label = "Create GitHub repo for " + name,
                Ok = origin.Length > 0,
                State = origin.Length > 0 ? origin : "no remote: run to create one with gh",
                ActionScript = repo && origin.Length == 0 ? cd + "gh repo create " + name + " --private --source . --push" : null
            });
            // Both paths are made full and stripped of trailing slashes before a case-insensitive
            // compare, so "C:\Proj\" and "c:\proj" count as the same folder.
            bool trusted = TrustedFolders?.Invoke().Any(trustedFolder =>
                string.Equals(Path.GetFullPath(trustedFolder).TrimEnd('\\', '/'), Path.GetFullPath(folder).TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase)) == true;
            checks.Add(new SetupCheck
            {
                Label = "AIs auto-approve in " + name,
                Ok = trusted,
                State = trusted ? "yes (trusted folder)" : "no: each AI asks before it acts"
            });
        }
        return checks;
    }
}

internal sealed class SetupTab : TabPage
{
    private readonly List<IAiProvider> _providers;
    private readonly Func<string?> _currentFolder;
    private readonly ListView _list;
    /// <summary>
    /// The rows of the last run; each list item's Tag points at its SetupCheck, which RunSelected
    /// reads back.
    /// </summary>
    private List<SetupCheck> _checks = new();

    public event Action<List<SetupCheck>>? ChecksFinished;

    public SetupTab(List<IAiProvider> providers, Func<string?> currentFolder)
    {
        _providers = providers;
        _currentFolder = currentFolder;
        Name = "tabSetup";
        Text = "Setup";
        Padding = new Padding(12);
        UseVisualStyleBackColor = true;
        _list = new ListView
        {
            Name = "lstSetup",
            Dock = DockStyle.Fill,
            View = View.Details,
            FullRowSelect = true,
            MultiSelect = false,
            HideSelection = false,
            Font = UiStyle.Text
        };
        _list.Columns.Add("Check", 420);
        _list.Columns.Add("State", 700);
        _list.DoubleClick += (_, _) => RunSelected();
        Button recheck = new() { Name = "btnSetupRecheck", Text = "Check again", Dock = DockStyle.Left, Width = 240 };
        recheck.Click += (_, _) => RefreshChecks();
        Button run = new() { Name = "btnSetupRun", Text = "Fix selected", Dock = DockStyle.Left, Width = 240 };
        run.Click += (_, _) => RunSelected();
        Panel bar = new() { Dock = DockStyle.Top, Height = 64, Padding = new Padding(0, 0, 0, 8) };
        bar.Controls.Add(run);
        bar.Controls.Add(recheck);
        // The list is added first, so it is docked last and fills the space left under the bar,
        // which docks to the top before it.
        Controls.Add(_list);
        Controls.Add(bar);
    }

    public void RefreshChecks()
    {
        // Runs on the UI thread and waits for the git calls; the current folder is read again on
        // each refresh, so the project rows follow the open project.
        _checks = ToolChecks.Run(_providers, _currentFolder());
        _list.BeginUpdate();
        _list.Items.Clear();
        foreach (SetupCheck check in _checks)
        {
            // Passing rows start with "OK" and failing ones with "--" and are drawn dark red, so
            // the state shows without reading the second column.
            ListViewItem row = new(new[] { (check.Ok ? "OK  " : "--  ") + check.Label, check.State }) { Tag = check };
            if (!check.Ok) row.ForeColor = Color.DarkRed;
            _list.Items.Add(row);
        }
        _list.EndUpdate();
        ChecksFinished?.Invoke(_checks);
    }

    private void RunSelected()
    {
        // Rows with neither fix do nothing, such as passing rows and the auto-approve row.
        if (_list.SelectedItems.Count == 0 || _list.SelectedItems[0].Tag is not SetupCheck check) return;
        if (check.ActionScript != null) RunScriptsInOneWindow(new List<SetupCheck> { check });
        else if (check.Action != null)
        {
            check.Action(this);
            RefreshChecks();
        }
    }

    /// <summary>
    /// Runs the checks' scripts one after another in one window and checks again once it closes.
    /// </summary>
    public void RunScriptsInOneWindow(List<SetupCheck> checks)
    {
        // Rows without a script are dropped before joining. For example, missing Git and one
        // missing AI tool give "winget install --id Git.Git -e; " followed by that tool's install
        // script, and rows with no script at all give an empty string, so no window opens.
        string script = string.Join("; ", checks.Where(check => check.ActionScript != null).Select(check => check.ActionScript));
        if (script.Length == 0) return;
        try
        {
            Process? window = ProcessRunner.RunInPowerShellWindow(script, null);
            if (window == null) return;
            // Without EnableRaisingEvents the Exited handler never fires, and the tab would not
            // check again.
            window.EnableRaisingEvents = true;
            window.Exited += (_, _) =>
            {
                // Exited arrives off the UI thread, so the refresh is posted to it. A disposed tab
                // or one without a handle skips the refresh, because BeginInvoke cannot run there.
                if (!IsDisposed && IsHandleCreated) BeginInvoke(new Action(RefreshChecks));
            };
        }
        catch (Exception ex)
        {
            // A window that fails to start is reported in a dialog and the rows stay as they were.
            BigDialog.Show(this, ex.Message, RevisionHistory.TitleBar);
        }
    }
}
