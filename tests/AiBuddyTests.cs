using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AI_BUDDY;
using WindowsTerminalControl.WinForms;
using Xunit;
using static SurferBuddy.Tests.TestHelpers;

namespace SurferBuddy.Tests
{
    // AI_BUDDY keeps its settings under XDG_CONFIG_HOME, which each test points at a folder of its
    // own; the collection runs alone so no other test sees that change.
    [CollectionDefinition("AiBuddy", DisableParallelization = true)]
    public class AiBuddyCollection { }

    /// <summary>
    /// xUnit builds a new instance for each test, so these fields, the constructor and Dispose set
    /// up and tear down once per test.
    /// </summary>
    [Collection("AiBuddy")]
    public class AiBuddyTests : IDisposable
    {
        /// <summary>
        /// A new folder per test; the constructor makes it XDG_CONFIG_HOME, so WriteSettings,
        /// SavedSettings and the window all use the same settings file and no test sees another's.
        /// </summary>
        private readonly string _config = LibraryTests.NewFolder();
        /// <summary>
        /// PATH as it was before the test; UseStandInClis and the fake tools put folders in front
        /// of it, and Dispose writes this value back.
        /// </summary>
        private readonly string _path = Environment.GetEnvironmentVariable("PATH")!;
        private Form? _window;
        /// <summary>
        /// Captured at construction, before any window exists, and handed to GiveContextBack in
        /// Dispose, so the runner gets its own context back whatever the test installed on the
        /// thread.
        /// </summary>
        private readonly SynchronizationContext? _runnerContext = SynchronizationContext.Current;
        /// <summary>
        /// Every timer that Answer registers; a dialog that never opens leaves its timer alive, so
        /// Dispose disposes them all.
        /// </summary>
        private readonly List<System.Windows.Forms.Timer> _answers = new();

        public AiBuddyTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _config);
        }

        public void Dispose()
        {
            // Timers go first so no late answer can click into a window being torn down; the
            // environment is restored last, after the window and its CLIs have stopped.
            foreach (System.Windows.Forms.Timer answer in _answers) answer.Dispose();
            // Shutdown as the closing window runs it: the message server stops and the tabs' CLIs end.
            if (_window != null && !_window.IsDisposed) ((AiBuddyControl)_window.Controls[0]).Shutdown();
            // Form.Close on a shown, non-modal form disposes it, so a window that the test already
            // closed skips both steps.
            if (_window != null && !_window.IsDisposed) _window.Dispose();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Environment.SetEnvironmentVariable("PATH", _path);
            GiveContextBack(_runnerContext);
        }

        /// <summary>
        /// Writes the file the program reads as its settings, under XDG_CONFIG_HOME/AI_BUDDY; the
        /// folder is created first because a new config folder is empty. RunProgram writes the same
        /// layout under a home's .config.
        /// </summary>
        private void WriteSettings(string json)
        {
            Directory.CreateDirectory(Path.Combine(_config, "AI_BUDDY"));
            File.WriteAllText(Path.Combine(_config, "AI_BUDDY", "settings.json"), json);
        }

        /// <summary>
        /// Doubles backslashes so a path can sit inside a hand-written JSON string, e.g. C:\p
        /// becomes C:\\p; Linux paths come through unchanged.
        /// </summary>
        private static string Json(string path) => path.Replace("\\", "\\\\");

        // The program's own window, shown as Main shows it.
        private Form Start(string settingsJson = "{\"SetupOffered\":true}")
        {
            // The settings are on disk before MainWindow runs, so the window loads them as it
            // starts; the default skips the first-run install offer, which would open a modal
            // dialog while the window starts (the setup test passes "{}" and answers it). Pump
            // then lets the startup messages and timers run.
            WriteSettings(settingsJson);
            _window = Program.MainWindow();
            _window.Show();
            Pump(300);
            return _window;
        }

        /// <summary>
        /// Searches every nested control by Name; Single throws on none or several, so a renamed or
        /// duplicated control fails the test here rather than later.
        /// </summary>
        private T Find<T>(string name) where T : Control => (T)_window!.Controls.Find(name, true).Single();

        // Clicks the named button (or the button with that text) of the next modal window.
        private void Answer(string button, Action<Form>? fill = null)
        {
            // Answer must be called before the click that opens the dialog: that click blocks in
            // the modal loop, and only the timer from OnDialog runs there to find the form, fill
            // it and click. A button matches by Name or by Text, the first in AllControls order.
            Button? Target(Form open) => AllControls(open).OfType<Button>().FirstOrDefault(candidate => candidate.Name == button || candidate.Text == button);
            // The predicate accepts only a modal form that holds the button, so the shown main
            // window, which is not modal, is never answered; fill runs before the click so its
            // values are in the dialog when it closes.
            _answers.Add(OnDialog<Form>(open =>
            {
                fill?.Invoke(open);
                Target(open)!.PerformClick();
            }, open => open.Modal && Target(open) != null));
        }

        /// <summary>
        /// Depth-first, each control before its children; the parent itself is not yielded.
        /// </summary>
        private static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control inner in AllControls(child)) yield return inner;
            }
        }

        /// <summary>
        /// Loads from disk each time, so assertions see what the window saved, not what it holds in
        /// memory.
        /// </summary>
        private AppSettings SavedSettings() => AppSettings.Load();

        // The shown context menu (Mono keeps every tool strip in ToolStripManager).
        private static ContextMenuStrip ShownMenu()
        {
            // The private static field and its List<WeakReference> type are Mono internals; a
            // collected strip has a null Target, which OfType drops, and the last visible context
            // menu is the one just opened. Last throws when none is visible.
            var strips = (List<WeakReference>)typeof(ToolStripManager).GetField("toolstrips", BindingFlags.Static | BindingFlags.NonPublic)!.GetValue(null)!;
            return strips.Select(strip => strip.Target).OfType<ContextMenuStrip>().Last(menu => menu.Visible);
        }

        // The stand-in AI command-line tools (stubs/ai-cli), first on PATH.
        private static void UseStandInClis()
        {
            // From the assembly's folder two levels up into stubs/ai-cli, made absolute.
            // Prepending puts these scripts ahead of any real CLI; the session stub also looks
            // beside the application before it searches PATH.
            string stubs = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(AiBuddyControl).Assembly.Location)!, "..", "..", "stubs", "ai-cli"));
            Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        /// <summary>
        /// Each AI tab holds one TerminalControl named terminalControl; Single fails if the tab has
        /// none or more than one.
        /// </summary>
        private TerminalControl Terminal(TabPage page) => (TerminalControl)page.Controls.Find("terminalControl", true).Single();

        private void Type(TabPage page, string text)
        {
            // OnKeyPress is protected, so Call invokes it by reflection, one character at a time
            // as a keyboard would; the control raises Typed for each, and the binding writes it to
            // the session, so \r acts as Enter.
            foreach (char character in text) Call(Terminal(page), "OnKeyPress", new KeyPressEventArgs(character));
        }

        /// <summary>
        /// ScreenText holds all output so far with escape sequences removed and \r\n turned into
        /// \n, so a match can span chunks that arrived separately.
        /// </summary>
        private static bool Shows(TerminalControl terminal, string text) => terminal.ScreenText.Contains(text);

        private static string WaitForText(string path, string wanted)
        {
            WaitFor(() => File.Exists(path) && File.ReadAllText(path).Contains(wanted));
            // If the file never shows the text, the empty string or the partial content is
            // returned, so the caller's Assert.Contains fails with it in the message.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        private static void Git(string folder, string arguments, string? home = null)
        {
            // Output is redirected so git prints nothing into the test log, and the stderr text
            // goes into the assertion message. A given home replaces HOME so that a --global
            // setting lands in the test's home, not the user's.
            ProcessStartInfo info = new("git", arguments) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            if (home != null) info.EnvironmentVariables["HOME"] = home;
            using Process git = Process.Start(info)!;
            git.StandardOutput.ReadToEnd();
            string error = git.StandardError.ReadToEnd();
            git.WaitForExit();
            Assert.True(git.ExitCode == 0, "git " + arguments + ": " + error);
        }

        [Fact]
        public void Start_ShowsTheWindowAndWritesTheHeartbeat()
        {
            // Started one second back as a margin, so a heartbeat stamped at nearly the same
            // instant still passes the >= check below.
            DateTime started = DateTime.UtcNow.AddSeconds(-1);
            Form window = Start();
            Assert.True(window.Visible);
            Assert.Equal(new[] { "Launcher", "Setup", "Key words" }, Find<TabControl>("tabsMain").TabPages.Cast<TabPage>().Select(page => page.Text));
            // Pump keeps the window's messages and timers running long enough for the heartbeat to
            // be written; it is parsed as a round-trip timestamp and compared in UTC.
            Pump(1500);
            string beat = File.ReadAllText(Path.Combine(Path.GetTempPath(), "AI_BUDDY.heartbeat"));
            Assert.True(DateTime.Parse(beat, null, System.Globalization.DateTimeStyles.RoundtripKind).ToUniversalTime() >= started);
        }

        [Fact]
        public void RecentProjects_AddShowsLastChangedAndRemoveByButtonOrDeleteKey()
        {
            string root = LibraryTests.NewFolder();
            string alpha = Directory.CreateDirectory(Path.Combine(root, "Alpha")).FullName;
            string beta = Directory.CreateDirectory(Path.Combine(root, "Beta")).FullName;
            File.WriteAllText(Path.Combine(alpha, "part.txt"), "x");
            File.SetLastWriteTime(Path.Combine(alpha, "part.txt"), new DateTime(2031, 5, 6, 7, 8, 9));
            Start("{\"SetupOffered\":true,\"RecentFolders\":[\"" + Json(beta) + "\"],\"LastNewProjectRoot\":\"" + Json(alpha) + "\"}");
            ListView recent = Find<ListView>("lstRecent");

            // Existing project opens at the selected folder; OK adds it to the top.
            recent.Items[0].Selected = false;
            // With no row selected, the folder dialog starts at LastNewProjectRoot, so OK accepts
            // alpha; the row then shows the folder name, the write time of part.txt set above as a
            // date, and the full path.
            Answer("OK");
            Find<Button>("btnExistingProject").PerformClick();
            Assert.Equal(new[] { "Alpha", "2031-05-06", alpha }, recent.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(cell => cell.Text));
            Assert.Equal(new[] { alpha, beta }, SavedSettings().RecentFolders);

            // The new top row is the selected one, since Delete removes alpha and leaves beta; the
            // remove button then takes beta once it is selected.
            Call(recent, "OnKeyDown", new KeyEventArgs(Keys.Delete));
            Assert.Equal(new[] { beta }, SavedSettings().RecentFolders);
            recent.Items[0].Selected = true;
            Find<Button>("btnRemoveRecent").PerformClick();
            Assert.Empty(recent.Items);
            Assert.Empty(SavedSettings().RecentFolders);
        }

        [Fact]
        public void NewProject_ShowsTheTargetFolderBeforeLaunch()
        {
            string root = LibraryTests.NewFolder();
            Start("{\"SetupOffered\":true,\"LastNewProjectRoot\":\"" + Json(root) + "\"}");
            Answer("OK");
            Find<Button>("btnNewProject").PerformClick();
            Assert.Equal(root, Find<Label>("lblRoot").Text);
            Assert.Equal("New project will be created under " + root, Find<Label>("lblTarget").Text);
            Find<TextBox>("txtProjectName").Text = "Rover";
            Assert.Equal("Will launch in: " + Path.Combine(root, "Rover"), Find<Label>("lblTarget").Text);
            Assert.Equal(root, SavedSettings().LastNewProjectRoot);
        }

        [Fact]
        public void Notes_AreSavedPerProjectReloadedAndClosingAsksForNextSessionGoals()
        {
            string alpha = LibraryTests.NewFolder();
            string beta = LibraryTests.NewFolder();
            // RecentFolders lists alpha first, so row 0 is alpha and row 1 is beta.
            Form window = Start("{\"SetupOffered\":true,\"RecentFolders\":[\"" + Json(alpha) + "\",\"" + Json(beta) + "\"]}");
            ListView recent = Find<ListView>("lstRecent");
            RichTextBox notes = Find<RichTextBox>("rtfNotes");
            // Selecting beta first makes the selection of alpha a change whatever row was selected
            // at start, so alpha's notes load into the editor.
            recent.Items[1].Selected = true;
            recent.Items[0].Selected = true;
            notes.Text = "Goal: arm bracket\nNext Session:\n";
            // Switching rows saves the edited notes to alpha's docs/session_notes.md and loads
            // beta's, which has none, so the editor shows the template.
            recent.Items[1].Selected = true;
            Assert.Contains("Goal: arm bracket", File.ReadAllText(Path.Combine(alpha, "docs", "session_notes.md")));
            Assert.Equal(SessionNotes.Template, notes.Text);
            recent.Items[0].Selected = true;
            Assert.Equal("Goal: arm bracket\nNext Session:\n", notes.Text);
            // A save that fails (the file is locked) is shown, and no other notes are loaded over the edit.
            string saved = Path.Combine(alpha, "docs", "session_notes.md");
            notes.Text = "Goal: arm bracket, M6\nNext Session:\n";
            string shown = "";
            Answer("btnOk", dialog => shown = dialog.Controls.Find("lblMessage", true).Single().Text);
            // FileShare.None keeps the file locked while beta is selected, so the save fails; the
            // dialog's message is caught through Answer, and the edit stays in the editor instead
            // of beta's notes.
            using (new FileStream(saved, FileMode.Open, FileAccess.Read, FileShare.None)) recent.Items[1].Selected = true;
            Assert.StartsWith("Could not save session notes", shown);
            Assert.Equal("Goal: arm bracket, M6\nNext Session:\n", notes.Text);
            // Selecting alpha again saves the kept edit now that the lock is gone.
            recent.Items[0].Selected = true;
            Assert.Contains("M6", File.ReadAllText(saved));

            // The appended space changes the notes while the Next Session section stays blank, so
            // closing asks; the yes answer keeps the window open with the caret just after the
            // Next Session: heading.
            notes.AppendText(" ");
            Answer("btnYes");
            window.Close();
            Assert.True(window.Visible);
            Assert.Equal(notes.Text.IndexOf("Next Session:") + "Next Session:".Length, notes.SelectionStart);
            notes.AppendText("drill the holes");
            // With goals written, the second Close goes through and saves the notes as the window
            // closes.
            window.Close();
            Assert.False(window.Visible);
            Assert.EndsWith("drill the holes", File.ReadAllText(Path.Combine(alpha, "docs", "session_notes.md")));
        }

        [Fact]
        public void ConsoleFont_ChoiceIsSaved()
        {
            Start();
            // The third choice is saved as 20 points at once, with no other action.
            Find<ComboBox>("cmbConsoleFont").SelectedIndex = 2;
            Assert.Equal(20, SavedSettings().CapturedConsoleFontPoints);
        }

        [Fact]
        public void SopMenu_OpensAnEditorOnEachFileAndSavesEdits_CloseTabClosesIt()
        {
            string project = LibraryTests.NewFolder();
            Directory.CreateDirectory(Path.Combine(project, "docs"));
            File.WriteAllText(Path.Combine(project, "docs", "SOP.txt"), "1. Measure");
            Start("{\"SetupOffered\":true,\"RecentFolders\":[\"" + Json(project) + "\"]}");
            Find<Button>("btnViewSop").PerformClick();
            // The button opens a context menu; its first three items name the project's files, and
            // a file that does not exist yet carries (new) after two spaces.
            ContextMenuStrip menu = ShownMenu();
            string name = Path.GetFileName(project);
            Assert.Equal(new[] { "Project SOP - " + name, "Project AGENTS.md - " + name + "  (new)", "Project_AI_Settings.md - " + name + "  (new)" },
                menu.Items.Cast<ToolStripItem>().Take(3).Select(item => item.Text));
            menu.Items[0].PerformClick();
            // Clicking the first item opens the SOP in a new editor tab that becomes selected; the
            // menu is closed so it does not stay shown.
            menu.Close();

            TabControl tabs = Find<TabControl>("tabsMain");
            FileEditorTab editor = Assert.IsType<FileEditorTab>(tabs.SelectedTab);
            RichTextBox text = (RichTextBox)editor.Controls.Find("rtfEditor", true).Single();
            Assert.Equal("1. Measure", text.Text);
            // Editing marks the tab title with * until saved; the saved file joins lines with
            // Environment.NewLine, though the editor text uses \n.
            text.AppendText("\n2. Cut");
            Assert.Equal("SOP " + name + " *", editor.Text);
            ((Button)editor.Controls.Find("btnSaveEditor", true).Single()).PerformClick();
            Assert.Equal("1. Measure" + Environment.NewLine + "2. Cut", File.ReadAllText(Path.Combine(project, "docs", "SOP.txt")));

            // The close button acts on the selected tab, which is still the editor.
            Find<Button>("btnCloseTab").PerformClick();
            Assert.DoesNotContain(editor, tabs.TabPages.Cast<TabPage>());
        }

        [Fact]
        public void OpenFolderAndOpenRepo_OpenTheFolderAndTheGitHubPage()
        {
            string project = LibraryTests.NewFolder();
            // FakeTools gives the folder of a fake xdg-open whose arguments end up in
            // xdg-open.txt; WaitForText polls because the open runs in another process.
            string opened = Path.Combine(FakeTools("xdg-open"), "xdg-open.txt");
            Git(project, "init -q");
            // An SSH-style GitHub remote; the repo button is expected to open its https page on
            // github.com.
            Git(project, "remote add origin git@github.com:velronix/rover-arm.git");
            Start("{\"SetupOffered\":true,\"RecentFolders\":[\"" + Json(project) + "\"]}");
            Find<Button>("btnOpenFolder").PerformClick();
            Assert.Contains(project, WaitForText(opened, project));
            Find<Button>("btnOpenRepo").PerformClick();
            Assert.Contains("https://github.com/velronix/rover-arm", WaitForText(opened, "github"));
        }

        [Fact]
        public void SetupTab_ShowsEachToolsStateAndMakesTheInstallOfferOnce()
        {
            // npm stands in for the real one, so no answer here can install anything.
            string bin = FakeTools("npm");
            // A claude file in the fake tools folder, found on PATH, is what the Setup tab reports
            // as installed, with its path.
            File.WriteAllText(Path.Combine(bin, "claude"), "#!/bin/sh\n");
            // Answered before Start because, with "{}" settings, the install offer opens while the
            // window starts; SetupOffered is saved true even after No, so the offer is made once,
            // and a missing npm.txt means the fake npm never ran.
            Answer("btnNo");
            Start("{}");
            TabControl tabs = Find<TabControl>("tabsMain");
            Assert.True(SavedSettings().SetupOffered);
            Pump(1000);
            Assert.False(File.Exists(Path.Combine(bin, "npm.txt")));
            Assert.Equal("Setup", tabs.SelectedTab.Text);
            ListView checks = Find<ListView>("lstSetup");
            // Each row's text is the status prefix (OK or --, then two spaces) and the item name;
            // the second column is the found path or the reason.
            Dictionary<string, string> state = checks.Items.Cast<ListViewItem>().ToDictionary(row => row.Text, row => row.SubItems[1].Text);
            Assert.Equal(Path.Combine(bin, "claude"), state["OK  Claude Code"]);
            Assert.Equal("not installed", state["--  Grok CLI"]);
            Assert.Equal("not set", state["--  Grok GROK_API_KEY"]);
            Assert.True(state.ContainsKey("OK  Git"));
            // A launch button carries the provider name when its CLI is found and offers the
            // install when it is not.
            Assert.Equal("Claude", Find<Button>("btnLaunch_claude").Text);
            Assert.Equal("Install Grok", Find<Button>("btnLaunch_grok").Text);
        }

        // Runs AI_BUDDY.exe as a user starts it, with a home of its own whose git config points the
        // rules remote at a local bare repository.
        [Fact]
        public void RulesSync_ClonesThenPullsTheRulesAndWritesClaudesRulesFile()
        {
            string home = LibraryTests.NewFolder();
            string bare = Path.Combine(LibraryTests.NewFolder(), "GrokRules.git");
            string work = LibraryTests.NewFolder();
            // A bare repository stands in for the rules remote; a clone pushes one commit of
            // sop.md to it.
            Git(work, "init -q --bare " + bare);
            Git(work, "clone -q " + bare + " rules");
            string rules = Path.Combine(work, "rules");
            Git(rules, "config user.email t@t");
            Git(rules, "config user.name t");
            File.WriteAllText(Path.Combine(rules, "sop.md"), "Measure twice.");
            Git(rules, "add sop.md");
            Git(rules, "commit -qm one");
            Git(rules, "push -q origin HEAD");
            // url.<bare>.insteadOf in the test home's global git config rewrites
            // RulesSync.RemoteUrl to the local bare repository for the program's own git, which
            // runs with that HOME.
            Git(home, "config --global url." + bare + ".insteadOf " + RulesSync.RemoteUrl, home);

            string log = Path.Combine(home, ".config", "AI_BUDDY", "logs", "rules-sync.txt");
            // The first run clones into ~/.grok/rules and builds ~/.claude/CLAUDE.md from the
            // rules; completion is read from the rules-sync log.
            RunProgram(home, log, "Claude global SOP set up");
            Assert.Equal("Measure twice.", File.ReadAllText(Path.Combine(home, ".grok", "rules", "sop.md")));
            Assert.Contains("Measure twice.", File.ReadAllText(Path.Combine(home, ".claude", "CLAUDE.md")));

            File.WriteAllText(Path.Combine(rules, "sop.md"), "Measure three times.");
            Git(rules, "commit -qam two");
            Git(rules, "push -q origin HEAD");
            // A second commit and a fresh run pull the change, and the log says updated.
            RunProgram(home, log, "updated");
            Assert.Equal("Measure three times.", File.ReadAllText(Path.Combine(home, ".grok", "rules", "sop.md")));
        }

        /// <summary>
        /// Starts the built AI_BUDDY.exe under mono with HOME and XDG_CONFIG_HOME in that home and
        /// SetupOffered already set, so no dialog blocks it; it polls the log for the wanted text
        /// and kills the program in finally, pass or fail, so it never outlives the test.
        /// </summary>
        private static void RunProgram(string home, string log, string wanted)
        {
            string exe = Path.Combine(Path.GetDirectoryName(typeof(AiBuddyControl).Assembly.Location)!, "AI_BUDDY.exe");
            ProcessStartInfo info = new("mono", "\"" + exe + "\"") { UseShellExecute = false };
            info.EnvironmentVariables["HOME"] = home;
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
            Directory.CreateDirectory(Path.Combine(home, ".config", "AI_BUDDY"));
            File.WriteAllText(Path.Combine(home, ".config", "AI_BUDDY", "settings.json"), "{\"SetupOffered\":true}");
            using Process program = Process.Start(info)!;
            try
            {
                Assert.Contains(wanted, WaitForText(log, wanted));
            }
            finally
            {
                program.Kill();
                program.WaitForExit();
            }
        }

        [Fact]
        public void ProviderButton_RunsTheCliInATabThatTakesTypedLinesKeepsTheTranscriptAndShowsTheLog()
        {
            UseStandInClis();
            string project = LibraryTests.NewFolder();
            Start("{\"SetupOffered\":true,\"RecentFolders\":[\"" + Json(project) + "\"]}");
            Find<Button>("btnLaunch_codex").PerformClick();
            TabPage tab = Find<TabControl>("tabsMain").SelectedTab;
            Assert.StartsWith("Codex · sbtest-", tab.Text);
            TerminalControl terminal = Terminal(tab);
            WaitFor(() => Shows(terminal, "Stand-in AI started as codex with arguments: Read docs/session_notes.md"));
            Type(tab, "fit the arm bracket\r");
            WaitFor(() => Shows(terminal, "received this message: fit the arm bracket"));
            Assert.Contains("received this message: fit the arm bracket", terminal.ScreenText);
            // Two exits end the session; the conversation log then says session finished, and the
            // single transcript file in docs/conversations holds what the CLI printed.
            Type(tab, "exit\rexit\r");
            TextBox log = (TextBox)tab.Controls.Find("txtConversationLog", true).Single();
            WaitFor(() => log.Text.Contains("session finished"));
            Assert.Contains("Stand-in AI received this message: fit the arm bracket", log.Text);
            string transcript = File.ReadAllText(Directory.GetFiles(Path.Combine(project, "docs", "conversations")).Single());
            Assert.Contains("Stand-in AI received this message: fit the arm bracket", transcript);
            // Launching records the provider as the last one used.
            Assert.Equal("codex", SavedSettings().LastProviderId);
        }

        [Fact]
        public void SpecStartsWithTheNotesAndDoubleClickStartsTheLastProvider()
        {
            UseStandInClis();
            string alpha = LibraryTests.NewFolder();
            string beta = LibraryTests.NewFolder();
            // LastProviderId starts as claude, but launching the spec with codex replaces it, so
            // the double-click below starts codex.
            Start("{\"SetupOffered\":true,\"LastProviderId\":\"claude\",\"RecentFolders\":[\"" + Json(alpha) + "\",\"" + Json(beta) + "\"]}");
            ListView recent = Find<ListView>("lstRecent");
            recent.Items[1].Selected = true;
            recent.Items[0].Selected = true;
            Find<RichTextBox>("rtfNotes").Text = "Goal: weld the frame";
            // The spec launch passes a prompt that asks for docs/SPEC.md and carries the current
            // notes.
            Find<Button>("btnLaunchSpec_codex").PerformClick();
            TabControl tabs = Find<TabControl>("tabsMain");
            TerminalControl spec = Terminal(tabs.SelectedTab);
            WaitFor(() => Shows(spec, "Goal: weld the frame"));
            Assert.Contains("Write or update docs/SPEC.md", spec.ScreenText);
            Assert.Contains("Goal: weld the frame", spec.ScreenText);

            recent.Items[1].Selected = true;
            // OnDoubleClick is protected, so Call raises it; the new tab's host belongs to beta,
            // the selected row.
            Call(recent, "OnDoubleClick", EventArgs.Empty);
            Assert.Equal(beta, tabs.SelectedTab.Controls.OfType<ConsoleSessionHost>().Single().FolderPath);
            WaitFor(() => Shows(Terminal(tabs.SelectedTab), "started as codex"));
            Assert.Contains("started as codex", Terminal(tabs.SelectedTab).ScreenText);
        }

        [Fact]
        public void MissingCliGetsTheInstallOfferAndMissingKeyGetsTheKeyDialog()
        {
            string project = LibraryTests.NewFolder();
            // Only a fake npm is on PATH here, so the grok CLI is missing and its button offers
            // the install; Yes runs npm install -g with the CLI's package, which the fake records.
            string bin = FakeTools("npm");
            Start("{\"SetupOffered\":true,\"RecentFolders\":[\"" + Json(project) + "\"]}");
            Assert.Equal("Install Grok", Find<Button>("btnLaunch_grok").Text);
            Answer("btnYes");
            Find<Button>("btnLaunch_grok").PerformClick();
            Assert.Contains("install -g @vibe-kit/grok-cli", WaitForText(Path.Combine(bin, "npm.txt"), "grok-cli"));

            UseStandInClis();
            Answer("btnCancel");
            Find<Button>("btnLaunch_grok").PerformClick();
            Assert.Equal(3, Find<TabControl>("tabsMain").TabCount);
            // OK with a key stores it under grok through ProviderKeys and opens the tab.
            Answer("btnOk", dialog => dialog.Controls.Find("txtKey", true).Single().Text = "xai-123");
            Find<Button>("btnLaunch_grok").PerformClick();
            Assert.StartsWith("Grok · sbtest-", Find<TabControl>("tabsMain").SelectedTab.Text);
            Assert.Equal("xai-123", ProviderKeys.Get("grok"));
        }

        [Fact]
        public void CapturedAsksOpenOrReuseTheTabAndReturnTheProblemWhenTheyCannot()
        {
            string project = LibraryTests.NewFolder();
            AiBuddyControl buddy = (AiBuddyControl)Start().Controls[0];
            // These calls return the problem as text instead of showing a dialog, and null on
            // success.
            Assert.Equal("Claude Code is not installed. Install it on the Setup tab.", buddy.AskCapturedClaude(project, "check the drawing"));
            Assert.Equal("The folder was not found: " + project + "-gone", buddy.OpenProjectWith("codex", project + "-gone", "a.txt"));

            UseStandInClis();
            // The file path reaches the CLI quoted as its argument, and the folder moves to the
            // top of the recent list.
            Assert.Null(buddy.OpenProjectWith("codex", project, Path.Combine(project, "arm.dxf")));
            TabControl tabs = Find<TabControl>("tabsMain");
            TerminalControl codex = Terminal(tabs.SelectedTab);
            WaitFor(() => Shows(codex, "arm.dxf"));
            Assert.Contains("with arguments: \"" + Path.Combine(project, "arm.dxf") + "\"", codex.ScreenText);
            Assert.Equal(project, SavedSettings().RecentFolders[0]);

            ProviderKeys.Set("grok", "xai-1");
            // With a key stored, the first ask opens a tab titled after the folder; the second
            // finds the same tab, keeps it selected, and types the text with a prefix.
            Assert.Null(buddy.AskCapturedGrok(project, "make the BOM"));
            TabPage grok = tabs.SelectedTab;
            Assert.Equal(Path.GetFileName(project) + " · Grok", grok.Text);
            WaitFor(() => Shows(Terminal(grok), "started as grok"));
            Assert.Null(buddy.AskCapturedGrok(project, "and the 3D page"));
            Assert.Same(grok, tabs.SelectedTab);
            WaitFor(() => Shows(Terminal(grok), "message: [from Surfer Buddy] and the 3D page"));
            Assert.Contains("message: [from Surfer Buddy] and the 3D page", Terminal(grok).ScreenText);
        }

        [Fact]
        public void SendToAiTypesTheTextIntoTheChosenTabs()
        {
            UseStandInClis();
            string project = LibraryTests.NewFolder();
            Start("{\"SetupOffered\":true,\"RecentFolders\":[\"" + Json(project) + "\"]}");
            Find<Button>("btnLaunch_codex").PerformClick();
            TerminalControl terminal = Terminal(Find<TabControl>("tabsMain").SelectedTab);
            WaitFor(() => Shows(terminal, "started as codex"));
            // The dialog's text box is filled and Send types it into the chosen tab, here the only
            // one.
            Answer("btnSend", dialog => dialog.Controls.Find("txtSendText", true).Single().Text = "use M6 bolts");
            Find<Button>("btnSendToAi").PerformClick();
            WaitFor(() => Shows(terminal, "message: use M6 bolts"));
            Assert.Contains("message: use M6 bolts", terminal.ScreenText);
        }

        [Fact]
        public void EmailNotesDeliversTheNotesToTheSmtpServer()
        {
            string project = LibraryTests.NewFolder();
            // A random port for an SMTP sink whose Debugging handler prints each message it gets
            // to stdout; the sleep gives it time to listen before the window sends.
            int port = new Random().Next(20000, 40000);
            ProcessStartInfo info = new("/usr/bin/aiosmtpd", "-n -l 127.0.0.1:" + port + " -c aiosmtpd.handlers.Debugging") { UseShellExecute = false, RedirectStandardOutput = true };
            using Process sink = Process.Start(info)!;
            System.Text.StringBuilder received = new();
            sink.OutputDataReceived += (_, line) => { lock (received) received.AppendLine(line.Data); };
            sink.BeginOutputReadLine();
            Thread.Sleep(1500);
            try
            {
                // The settings point the window's mail at that sink; the notes go out on the send
                // button of the email dialog.
                Start("{\"SetupOffered\":true,\"SmtpHost\":\"127.0.0.1\",\"SmtpPort\":" + port + ",\"EmailTo\":\"lead@example.com\",\"EmailFrom\":\"buddy@example.com\",\"RecentFolders\":[\"" + Json(project) + "\"]}");
                Find<RichTextBox>("rtfNotes").Text = "Next Session:\nweld the frame";
                Answer("btnSendEmail");
                Find<Button>("btnEmailNotes").PerformClick();
                // Output lines arrive on another thread, so reads and writes of received are
                // locked.
                WaitFor(() => { lock (received) return received.ToString().Contains("weld the frame"); });
                lock (received)
                {
                    Assert.Contains("Subject: Session notes - " + Path.GetFileName(project), received.ToString());
                    Assert.Contains("weld the frame", received.ToString());
                }
            }
            finally
            {
                // The sink is killed whether or not the asserts pass.
                sink.Kill();
            }
        }

        [Fact]
        public void CloseTabEndsTheCli()
        {
            UseStandInClis();
            string project = LibraryTests.NewFolder();
            AiBuddyControl buddy = (AiBuddyControl)Start().Controls[0];
            // A unique file name makes pgrep -f match only the CLI started for this test, whose
            // command line holds that path.
            string file = Path.Combine(project, "close-" + Guid.NewGuid().ToString("N") + ".txt");
            Assert.Null(buddy.OpenProjectWith("codex", project, file));
            WaitFor(() => Shows(Terminal(Find<TabControl>("tabsMain").SelectedTab), "started as codex"));
            Func<bool> running = () =>
            {
                using Process pgrep = Process.Start(new ProcessStartInfo("pgrep", "-f " + file) { UseShellExecute = false, RedirectStandardOutput = true })!;
                pgrep.WaitForExit();
                return pgrep.StandardOutput.ReadToEnd().Trim().Length > 0;
            };
            Assert.True(running());
            // Closing the tab leaves the three fixed tabs and must end the CLI; running is polled
            // because the process takes time to go.
            Find<Button>("btnCloseTab").PerformClick();
            Assert.Equal(3, Find<TabControl>("tabsMain").TabCount);
            WaitFor(() => !running(), 10);
            Assert.False(running());
        }

        [Fact]
        public void Settings_RoundTripAndKeepTheRecentListRules()
        {
            AppSettings settings = AppSettings.Load();
            // With no settings file, Load gives defaults, with 16 points for the console font.
            Assert.Equal(16, settings.CapturedConsoleFontPoints);
            // Twenty-two folders and then /P/5 exceed the limit, so only 20 stay, newest first,
            // and /p/1, among the oldest, is gone.
            for (int index = 0; index < 22; index++) settings.RememberFolder("/p/" + index);
            settings.RememberFolder("/P/5");
            settings.TrustedFolders.Add("/work/trusted");
            settings.Save();

            AppSettings back = AppSettings.Load();
            Assert.Equal(20, back.RecentFolders.Count);
            Assert.Equal(new[] { "/P/5", "/p/21", "/p/20" }, back.RecentFolders.Take(3));
            Assert.DoesNotContain("/p/1", back.RecentFolders);
            // Trust covers subfolders of a trusted folder but not a sibling that only shares its
            // name as a prefix.
            Assert.True(back.IsTrusted("/work/trusted/arm"));
            Assert.False(back.IsTrusted("/work/trusted2"));
            // Worked values: 8 rises to 16, 17 to 18, 21 to 28, and 40 falls to 28, while 16 and
            // 20 stay.
            Assert.Equal(new[] { 16, 16, 18, 20, 28, 28 }, new[] { 8, 16, 17, 20, 21, 40 }.Select(AppSettings.NormalizeFontPoints));

            // A file that is not JSON loads as defaults rather than throwing.
            File.WriteAllText(AppSettings.FilePath, "{ not json");
            Assert.Empty(AppSettings.Load().RecentFolders);
        }

        [Fact]
        public void ProjectSettings_ReadsManagerChatChildrenAndMaster()
        {
            string master = LibraryTests.NewFolder();
            // With no settings file in the folder, Load gives null.
            Assert.Null(ProjectSettings.Load(master));
            File.WriteAllText(ProjectSettings.FilePath(master),
                "# Project AI settings\nName: Rover\nManager: claude\nChat: docs/TEAM.md\nChildren:\n- grok: ../RoverArm\n* ../RoverBase\nMaster: ../Fleet\n");
            // Paths in the file are relative to the project folder, so ../RoverArm becomes a
            // sibling of it; a child line with a provider and colon gives that provider, and a
            // bare * line gives an empty one.
            ProjectSettings settings = ProjectSettings.Load(master)!;
            string parent = Path.GetDirectoryName(master)!;
            Assert.Equal("Rover", settings.Name);
            Assert.Equal("claude", settings.Manager);
            Assert.True(settings.IsMaster);
            Assert.Equal(Path.Combine(master, "docs", "TEAM.md"), settings.ChatPath);
            Assert.Equal(Path.Combine(parent, "Fleet"), settings.MasterFolder);
            Assert.Equal(new[] { (Path.Combine(parent, "RoverArm"), "grok"), (Path.Combine(parent, "RoverBase"), "") },
                settings.Children.Select(child => (child.Folder, child.FallbackProvider)));

            // An empty Manager value reads as null; without Name or Chat lines, the name falls
            // back to the folder name and the chat to AI_CHAT.md in the folder.
            File.WriteAllText(ProjectSettings.FilePath(master), "Manager:\n");
            ProjectSettings plain = ProjectSettings.Load(master)!;
            Assert.Null(plain.Manager);
            Assert.False(plain.IsMaster);
            Assert.Equal(Path.GetFileName(master), plain.Name);
            Assert.Equal(Path.Combine(master, "AI_CHAT.md"), plain.ChatPath);
        }

        // AI_BUDDY with its message server on a free port of its own, the stand-in CLIs and a fake
        // npm first on PATH, and the project first in the recent list.
        private AiBuddyControl StartWithServer(string project)
        {
            FakeTools("npm");
            UseStandInClis();
            // The port goes into the settings as MessagePort, so the buddy tool talks to this
            // window's message server.
            int port = FreePort();
            UseThisThread();
            return (AiBuddyControl)Start("{\"SetupOffered\":true,\"MessagePort\":" + port + ",\"RecentFolders\":[\"" + Json(project) + "\"]}").Controls[0];
        }

        // Runs the buddy tool that AI_BUDDY wrote, in the folder, as the tab with that session id
        // would (none: from outside).
        private static Process BuddyStart(string arguments, string folder, int? session = null)
        {
            ProcessStartInfo info = new(Path.Combine(MessageTools.BinFolder, "buddy"), arguments)
            {
                WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            // An empty value marks a call from outside any tab; the tests pass 1 and 2 for the
            // first and second AI tabs opened, e.g. 1 for the codex tab from Launch and 2 for the
            // claude tab opened after it.
            info.EnvironmentVariables["AI_BUDDY_SESSION"] = session?.ToString() ?? "";
            return Process.Start(info)!;
        }

        private static (int Code, string Output, string Error) Finish(Process tool)
        {
            // Both pipes are read from the start so a tool that writes a lot cannot block on a
            // full pipe while this waits.
            System.Threading.Tasks.Task<string> output = tool.StandardOutput.ReadToEndAsync();
            System.Threading.Tasks.Task<string> error = tool.StandardError.ReadToEndAsync();
            WaitFor(() => tool.HasExited, 90);
            // A tool still running after the wait has its child processes killed with pkill -P,
            // then itself, so none outlive the test.
            if (!tool.HasExited)
            {
                Process.Start("pkill", "-P " + tool.Id)!.WaitForExit();
                tool.Kill();
            }
            tool.WaitForExit();
            // Output is trimmed, error is kept as written.
            return (tool.ExitCode, output.Result.Trim(), error.Result);
        }

        private static (int Code, string Output, string Error) Buddy(string arguments, string folder, int? session = null)
            => Finish(BuddyStart(arguments, folder, session));

        // Opens an AI tab from its launch button and waits until its stand-in CLI runs.
        private TabPage Launch(string provider)
        {
            Find<Button>("btnLaunch_" + provider).PerformClick();
            TabPage tab = Find<TabControl>("tabsMain").SelectedTab;
            WaitFor(() => Shows(Terminal(tab), "started as " + provider));
            return tab;
        }

        [Fact]
        public void BuddyOpen_OpensATabAndNothingElse_ListShowsIt()
        {
            string project = LibraryTests.NewFolder();
            StartWithServer(project);
            // With no AI tab open, list still exits with 0 and says so.
            Assert.Equal((0, "No AI tabs are open.", ""), Buddy("list", project));
            (int code, string output, _) = Buddy("open codex", project);
            Assert.Equal(0, code);
            Assert.StartsWith("Opened 1 " + Path.GetFileName(project) + " · Codex", output);
            TabControl tabs = Find<TabControl>("tabsMain");
            // open adds a fourth tab but leaves Launcher selected; list prints id, title, provider
            // id and folder separated by tabs.
            Assert.Equal(4, tabs.TabCount);
            Assert.Equal("Launcher", tabs.SelectedTab.Text);
            Assert.Equal("1\t" + Path.GetFileName(project) + " · Codex\tcodex\t" + project, Buddy("list", project).Output);
        }

        [Fact]
        public void BuddySend_TypesIntoTheTab_ReadReturnsItsScreen()
        {
            string project = LibraryTests.NewFolder();
            StartWithServer(project);
            TabPage tab = Launch("codex");
            TerminalControl codex = Terminal(tab);
            // Without a session id the typed text is prefixed as coming from outside AI_BUDDY;
            // read 1 returns tab 1's screen text.
            Assert.Equal((0, "Sent to 1 " + tab.Text + ".", ""), Buddy("send codex use M6 bolts", project));
            WaitFor(() => Shows(codex, "message: [from outside AI_BUDDY] use M6 bolts"));
            Assert.Contains("Stand-in AI received this message: [from outside AI_BUDDY] use M6 bolts", Buddy("read 1", project).Output);
        }

        [Fact]
        public void BuddyShow_BringsTheWindowBack()
        {
            string project = LibraryTests.NewFolder();
            StartWithServer(project);
            _window!.WindowState = FormWindowState.Minimized;
            // show brings the minimized window back to Normal.
            Assert.Equal((0, "AI_BUDDY is open.", ""), Buddy("show", project));
            Assert.Equal(FormWindowState.Normal, _window.WindowState);
        }

        [Fact]
        public void BuddyAskFromOutside_OpensOrReusesTheTabAndTypesTheText()
        {
            string project = LibraryTests.NewFolder();
            StartWithServer(project);
            // The first ask opens a tab with the text as the CLI's start argument; the second
            // finds that tab and types the text into it with a prefix instead.
            Assert.Equal(0, Buddy("ask codex fit the arm bracket", project).Code);
            TabPage tab = Find<TabControl>("tabsMain").SelectedTab;
            WaitFor(() => Shows(Terminal(tab), "fit the arm bracket"));
            Assert.Contains("started as codex with arguments: fit the arm bracket", Terminal(tab).ScreenText);
            Assert.Equal((0, "Using open tab 1 " + tab.Text + ". Typed into its tab.", ""), Buddy("ask codex weld the frame", project));
            WaitFor(() => Shows(Terminal(tab), "message: [from Surfer Buddy] weld the frame"));
            Assert.Contains("message: [from Surfer Buddy] weld the frame", Terminal(tab).ScreenText);
        }

        [Fact]
        public void BuddyAskFromATab_PostsToTheChatNudgesTheTargetAndWithAWaitReturnsTheReply()
        {
            string project = LibraryTests.NewFolder();
            StartWithServer(project);
            Launch("codex");
            // Session 1 is the codex tab, so this ask goes from codex to claude; -w 60 makes the
            // tool wait for the answer, so it is left running while the claude tab opens as the
            // fifth tab and gets a chat nudge.
            Process asking = BuddyStart("ask -w 60 claude check the bracket", project, 1);
            string chat = Path.Combine(project, "AI_CHAT.md");
            WaitFor(() => Find<TabControl>("tabsMain").TabCount == 5 && Shows(Terminal(Find<TabControl>("tabsMain").TabPages[4]), "[chat] codex wrote to claude"));
            Assert.Contains("message: [chat] codex wrote to claude in " + chat, Terminal(Find<TabControl>("tabsMain").TabPages[4]).ScreenText);
            // Session 2 is that new claude tab; its reply posts to AI_CHAT.md as claude and ends
            // the waiting ask, which prints a header with the time, sender and receiver and then
            // the text.
            Assert.Equal((0, "Posted to " + chat + " as claude.", ""), Buddy("reply codex the bracket is fine", project, 2));
            (int code, string answer, _) = Finish(asking);
            Assert.Equal(0, code);
            Assert.Matches(@"^\[.+\] claude -> codex\nthe bracket is fine$", answer);
            Assert.Equal(new[] { "codex -> claude: check the bracket", "claude -> codex: the bracket is fine" },
                TeamChat.Read(chat).Select(message => message.Sender + " -> " + message.Receiver + ": " + message.Text));
        }

        [Fact]
        public void BuddyPostAndWait_WaitReturnsTheMessageForThisTab()
        {
            string project = LibraryTests.NewFolder();
            StartWithServer(project);
            Launch("codex");
            Launch("claude");
            // Tab 1 waits for a message from claude; the pump gives it time to start waiting
            // before session 2, the claude tab, posts to codex.
            Process waiting = BuddyStart("wait claude 60", project, 1);
            Pump(1000);
            Assert.Equal(0, Buddy("post codex the frame is welded", project, 2).Code);
            (int code, string message, _) = Finish(waiting);
            Assert.Equal(0, code);
            Assert.EndsWith("claude -> codex\nthe frame is welded", message);
            // Each message in AI_CHAT.md starts with a ## [ heading.
            Assert.Contains("## [", File.ReadAllText(Path.Combine(project, "AI_CHAT.md")));
        }

        [Fact]
        public void BuddyWait_SaysSoWhenItRunsOut()
        {
            string project = LibraryTests.NewFolder();
            StartWithServer(project);
            Launch("codex");
            Stopwatch watch = Stopwatch.StartNew();
            (int code, string output, _) = Buddy("wait 1", project, 1);
            Assert.NotEqual(0, code);
            Assert.StartsWith("No answer from anyone within 1 s.", output);
            Assert.InRange(watch.Elapsed.TotalSeconds, 1, 10);
        }

        [Fact]
        public void BuddyUpload_HandsTheFilesToTheDesktopApp()
        {
            string project = LibraryTests.NewFolder();
            string data = LibraryTests.NewFolder();
            // The desktop app is looked up under XDG_DATA_HOME, which Dispose does not reset, so
            // finally clears it.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            try
            {
                StartWithServer(project);
                File.WriteAllText(Path.Combine(project, "arm.step"), "ISO-10303-21;");
                // First without the app, then with the stub app copied to the place the tool looks
                // for it and made executable.
                Assert.StartsWith("The Claude desktop app is not installed", Buddy("upload arm.step", project).Output);
                string app = Path.Combine(data, "AnthropicClaude", "claude.exe");
                Directory.CreateDirectory(Path.GetDirectoryName(app)!);
                File.Copy(Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(AiBuddyControl).Assembly.Location)!, "..", "..", "stubs", "ClaudeDesktop", "claude.exe")), app);
                Process.Start("chmod", "+x " + app)!.WaitForExit();
                Assert.Equal((0, "Handed 1 file(s) to the Claude desktop app.", ""), Buddy("upload arm.step", project));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            }
        }

        [Fact]
        public void Buddy_WrongCommandOrMissingArgumentGetsTheUsage()
        {
            string project = LibraryTests.NewFolder();
            StartWithServer(project);
            // An unknown command, missing text or file, and no command at all each exit with 2,
            // print nothing on stdout and put the usage on stderr.
            foreach (string wrong in new[] { "frob", "send codex", "ask -w 5 codex", "upload", "" })
            {
                (int code, string output, string error) = Buddy(wrong, project);
                Assert.Equal((2, ""), (code, output));
                Assert.Contains("buddy send <to> <text>", error);
            }
        }

        [Fact]
        public void OpenProject_PlainLaunchesItsManager()
        {
            string project = LibraryTests.NewFolder();
            // The project's own settings name codex as manager, so the open button offers it and a
            // plain click launches it.
            File.WriteAllText(ProjectSettings.FilePath(project), "Manager: codex\n");
            StartWithServer(project);
            Button open = Find<Button>("btnOpenProject");
            Assert.Equal("Open " + Path.GetFileName(project) + " with Codex (engineering manager)", open.Text);
            open.PerformClick();
            TabPage tab = Find<TabControl>("tabsMain").SelectedTab;
            WaitFor(() => Shows(Terminal(tab), "started as codex"));
            Assert.Contains("started as codex", Terminal(tab).ScreenText);
        }

        [Fact]
        public void OpenProject_MasterOpensTheGroupWithItsChatAndPostsTheKickoff()
        {
            string root = LibraryTests.NewFolder();
            string master = Directory.CreateDirectory(Path.Combine(root, "Master")).FullName;
            Directory.CreateDirectory(Path.Combine(root, "Arm"));
            string baseFolder = Directory.CreateDirectory(Path.Combine(root, "Base")).FullName;
            // Arm names its provider in the child line; Base has none there, so its own settings
            // file supplies claude. The group tabs follow the order master, children, then Chat.
            File.WriteAllText(ProjectSettings.FilePath(master), "Name: Rover\nManager: claude\nChildren:\n- codex: ../Arm\n- ../Base\n");
            File.WriteAllText(ProjectSettings.FilePath(baseFolder), "Manager: claude\n");
            StartWithServer(master);
            Find<Button>("btnOpenProject").PerformClick();
            TabControl tabs = Find<TabControl>("tabsMain");
            Assert.Equal("Rover", tabs.SelectedTab.Text);
            TabControl group = Find<TabControl>("tabsGroup");
            Assert.Equal(new[] { "Master · Claude", "Arm · Codex", "Base · Claude", "Chat" }, group.TabPages.Cast<TabPage>().Select(page => page.Text));
            string chat = Path.Combine(master, "AI_CHAT.md");
            // The kickoff is not posted during the long pump; the wait after gives it time to
            // come, after which each of the three AI tabs gets a nudge.
            Pump(15000);
            Assert.False(File.Exists(chat));
            WaitFor(() => File.Exists(chat) && group.TabPages.Cast<TabPage>().Take(3).All(page => Shows(Terminal(page), "[chat] AI_BUDDY wrote to all")), 20);
            Assert.Equal("AI_BUDDY -> all", TeamChat.Read(chat).Select(message => message.Sender + " -> " + message.Receiver).Single());
            Assert.All(group.TabPages.Cast<TabPage>().Take(3), page => Assert.Contains("[chat] AI_BUDDY wrote to all in " + chat, Terminal(page).ScreenText));
            string shown = group.TabPages[3].Controls.Find("txtChat", true).Single().Text;
            // Child members are named provider@folder, as in codex@Arm, while the master's manager
            // appears plain.
            Assert.StartsWith("In this chat: claude, codex@Arm, claude@Base", shown);
            Assert.Contains("Team for Rover: claude is the engineering manager.", shown);
        }

        [Fact]
        public void ChatFile_AppendedMessagesReadBackInOrder()
        {
            string chat = Path.Combine(LibraryTests.NewFolder(), "docs", "TEAM.md");
            // A missing chat file reads as no messages.
            Assert.Empty(TeamChat.Read(chat));
            Directory.CreateDirectory(Path.GetDirectoryName(chat)!);
            File.WriteAllText(chat, "# Rover team chat\nnotes before any message\n\n");
            // Text before the first message is not a message; each message's text is trimmed, and
            // newlines are compared as \n since the file may hold \r\n. Time reads back in
            // yyyy-MM-dd HH:mm:ss form.
            TeamChat.Append(chat, "claude", "grok@Arm", "  cut the bracket\nfrom 3 mm plate  ");
            TeamChat.Append(chat, "grok@Arm", "claude", "done");
            List<ChatMessage> messages = TeamChat.Read(chat);
            Assert.Equal(new[] { ("claude", "grok@Arm", "cut the bracket\nfrom 3 mm plate"), ("grok@Arm", "claude", "done") },
                messages.Select(message => (message.Sender, message.Receiver, message.Text.Replace("\r\n", "\n"))));
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$", messages[0].Time);
        }

        [Fact]
        public void SessionNotes_NextSessionGoalsAreEmptyOnlyWithoutText()
        {
            // Goals count as empty when the heading is missing or followed only by blank lines;
            // the heading matches in any letter case.
            Assert.True(SessionNotes.NextSessionIsEmpty(SessionNotes.Template));
            Assert.True(SessionNotes.NextSessionIsEmpty("Goal: x\nnext session:  \n\n"));
            Assert.True(SessionNotes.NextSessionIsEmpty("Goal: x"));
            Assert.False(SessionNotes.NextSessionIsEmpty("Next Session:\n- fit the arm"));
        }
    }
}
