using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AI_BUDDY;
using Xunit;

namespace SurferBuddy.Tests
{
    // AI_BUDDY keeps its settings under XDG_CONFIG_HOME, which each test points at a folder of its
    // own; the collection runs alone so no other test sees that change.
    [CollectionDefinition("AiBuddy", DisableParallelization = true)]
    public class AiBuddyCollection { }

    [Collection("AiBuddy")]
    public class AiBuddyTests : IDisposable
    {
        private readonly string _config = LibraryTests.NewFolder();
        private readonly string _path = Environment.GetEnvironmentVariable("PATH")!;
        private Form? _window;
        private readonly List<System.Windows.Forms.Timer> _answers = new();

        public AiBuddyTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _config);
        }

        public void Dispose()
        {
            foreach (System.Windows.Forms.Timer answer in _answers) answer.Dispose();
            if (_window != null && !_window.IsDisposed) _window.Dispose();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Environment.SetEnvironmentVariable("PATH", _path);
        }

        private void WriteSettings(string json)
        {
            Directory.CreateDirectory(Path.Combine(_config, "AI_BUDDY"));
            File.WriteAllText(Path.Combine(_config, "AI_BUDDY", "settings.json"), json);
        }

        private static string Json(string path) => path.Replace("\\", "\\\\");

        // The program's own window, shown as Main shows it.
        private Form Start(string settingsJson = "{\"SetupOffered\":true}")
        {
            WriteSettings(settingsJson);
            _window = Program.MainWindow();
            _window.Show();
            Pump(300);
            return _window;
        }

        private T Find<T>(string name) where T : Control => (T)_window!.Controls.Find(name, true).Single();

        private static void Pump(int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            do
            {
                Application.DoEvents();
                Thread.Sleep(20);
            } while (watch.ElapsedMilliseconds < milliseconds);
        }

        // Clicks the named button (or the button with that text) of the next modal window.
        private void Answer(string button)
        {
            System.Windows.Forms.Timer timer = new() { Interval = 200 };
            _answers.Add(timer);
            timer.Tick += (_, _) =>
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (!open.Modal) continue;
                    Button? target = AllControls(open).OfType<Button>().FirstOrDefault(candidate => candidate.Name == button || candidate.Text == button);
                    if (target == null) continue;
                    timer.Dispose();
                    target.PerformClick();
                    return;
                }
            };
            timer.Start();
        }

        private static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control inner in AllControls(child)) yield return inner;
            }
        }

        private AppSettings SavedSettings() => AppSettings.Load();

        private static void PressKey(Control control, Keys key)
        {
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(control, new object[] { new KeyEventArgs(key) });
        }

        // The shown context menu (Mono keeps every tool strip in ToolStripManager).
        private static ContextMenuStrip ShownMenu()
        {
            var strips = (List<WeakReference>)typeof(ToolStripManager).GetField("toolstrips", BindingFlags.Static | BindingFlags.NonPublic)!.GetValue(null)!;
            return strips.Select(strip => strip.Target).OfType<ContextMenuStrip>().Last(menu => menu.Visible);
        }

        // A stand-in for the desktop's opener that writes what it was asked to open into a file.
        private static string FakeOpener(string folder)
        {
            string bin = Path.Combine(folder, "bin");
            Directory.CreateDirectory(bin);
            string log = Path.Combine(folder, "opened.txt");
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" >> '" + log + "'\n");
            Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open"))!.WaitForExit();
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            return log;
        }

        private static string WaitForText(string path, string wanted, int seconds = 20)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < seconds)
            {
                if (File.Exists(path) && File.ReadAllText(path).Contains(wanted)) return File.ReadAllText(path);
                Pump(200);
            }
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        private static void Git(string folder, string arguments, string? home = null)
        {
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
            DateTime started = DateTime.UtcNow.AddSeconds(-1);
            Form window = Start();
            Assert.True(window.Visible);
            Assert.Equal(new[] { "Launcher", "Setup", "Key words" }, Find<TabControl>("tabsMain").TabPages.Cast<TabPage>().Select(page => page.Text));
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
            Answer("OK");
            Find<Button>("btnExistingProject").PerformClick();
            Assert.Equal(new[] { "Alpha", "2031-05-06", alpha }, recent.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(cell => cell.Text));
            Assert.Equal(new[] { alpha, beta }, SavedSettings().RecentFolders);

            PressKey(recent, Keys.Delete);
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
            Form window = Start("{\"SetupOffered\":true,\"RecentFolders\":[\"" + Json(alpha) + "\",\"" + Json(beta) + "\"]}");
            ListView recent = Find<ListView>("lstRecent");
            RichTextBox notes = Find<RichTextBox>("rtfNotes");
            recent.Items[1].Selected = true;
            recent.Items[0].Selected = true;
            notes.Text = "Goal: arm bracket\nNext Session:\n";
            recent.Items[1].Selected = true;
            Assert.Contains("Goal: arm bracket", File.ReadAllText(Path.Combine(alpha, "docs", "session_notes.md")));
            Assert.Equal(SessionNotes.Template, notes.Text);
            recent.Items[0].Selected = true;
            Assert.Equal("Goal: arm bracket\nNext Session:\n", notes.Text);

            notes.AppendText(" ");
            Answer("btnYes");
            window.Close();
            Assert.True(window.Visible);
            Assert.Equal(notes.Text.IndexOf("Next Session:") + "Next Session:".Length, notes.SelectionStart);
            notes.AppendText("drill the holes");
            window.Close();
            Assert.False(window.Visible);
            Assert.EndsWith("drill the holes", File.ReadAllText(Path.Combine(alpha, "docs", "session_notes.md")));
        }

        [Fact]
        public void ConsoleFont_ChoiceIsSaved()
        {
            Start();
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
            ContextMenuStrip menu = ShownMenu();
            string name = Path.GetFileName(project);
            Assert.Equal(new[] { "Project SOP - " + name, "Project AGENTS.md - " + name + "  (new)", "Project_AI_Settings.md - " + name + "  (new)" },
                menu.Items.Cast<ToolStripItem>().Take(3).Select(item => item.Text));
            menu.Items[0].PerformClick();
            menu.Close();

            TabControl tabs = Find<TabControl>("tabsMain");
            FileEditorTab editor = Assert.IsType<FileEditorTab>(tabs.SelectedTab);
            RichTextBox text = (RichTextBox)editor.Controls.Find("rtfEditor", true).Single();
            Assert.Equal("1. Measure", text.Text);
            text.AppendText("\n2. Cut");
            Assert.Equal("SOP " + name + " *", editor.Text);
            ((Button)editor.Controls.Find("btnSaveEditor", true).Single()).PerformClick();
            Assert.Equal("1. Measure" + Environment.NewLine + "2. Cut", File.ReadAllText(Path.Combine(project, "docs", "SOP.txt")));

            Find<Button>("btnCloseTab").PerformClick();
            Assert.DoesNotContain(editor, tabs.TabPages.Cast<TabPage>());
        }

        [Fact]
        public void OpenFolderAndOpenRepo_OpenTheFolderAndTheGitHubPage()
        {
            string project = LibraryTests.NewFolder();
            string opened = FakeOpener(LibraryTests.NewFolder());
            Git(project, "init -q");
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
            string bin = LibraryTests.NewFolder();
            File.WriteAllText(Path.Combine(bin, "claude"), "#!/bin/sh\n");
            // npm stands in for the real one, so no answer here can install anything.
            File.WriteAllText(Path.Combine(bin, "npm"), "#!/bin/sh\necho \"$@\" >> '" + bin + "/npm.txt'\n");
            Process.Start("chmod", "+x " + Path.Combine(bin, "npm"))!.WaitForExit();
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Answer("btnNo");
            Start("{}");
            TabControl tabs = Find<TabControl>("tabsMain");
            Assert.True(SavedSettings().SetupOffered);
            Pump(1000);
            Assert.False(File.Exists(Path.Combine(bin, "npm.txt")));
            Assert.Equal("Setup", tabs.SelectedTab.Text);
            ListView checks = Find<ListView>("lstSetup");
            Dictionary<string, string> state = checks.Items.Cast<ListViewItem>().ToDictionary(row => row.Text, row => row.SubItems[1].Text);
            Assert.Equal(Path.Combine(bin, "claude"), state["OK  Claude Code"]);
            Assert.Equal("not installed", state["--  Grok CLI"]);
            Assert.Equal("not set", state["--  Grok GROK_API_KEY"]);
            Assert.True(state.ContainsKey("OK  Git"));
            Assert.Equal("Claude", Find<Button>("btnLaunch_claude").Text);
            Assert.Equal("Install Grok", Find<Button>("btnLaunch_grok").Text);
        }

        [Fact]
        public void KeyWordsTab_ListsTheBuddyCommands()
        {
            Start();
            TabControl tabs = Find<TabControl>("tabsMain");
            tabs.SelectedIndex = 2;
            string text = Find<TextBox>("txtKeyWords").Text;
            foreach (string word in new[] { "list", "ask", "open", "send", "read", "post", "wait", "show", "upload" })
                Assert.Contains("buddy " + word, text);
        }

        // Runs AI_BUDDY.exe as a user starts it, with a home of its own whose git config points the
        // rules remote at a local bare repository.
        [Fact]
        public void RulesSync_ClonesThenPullsTheRulesAndWritesClaudesRulesFile()
        {
            string home = LibraryTests.NewFolder();
            string bare = Path.Combine(LibraryTests.NewFolder(), "GrokRules.git");
            string work = LibraryTests.NewFolder();
            Git(work, "init -q --bare " + bare);
            Git(work, "clone -q " + bare + " rules");
            string rules = Path.Combine(work, "rules");
            Git(rules, "config user.email t@t");
            Git(rules, "config user.name t");
            File.WriteAllText(Path.Combine(rules, "sop.md"), "Measure twice.");
            Git(rules, "add sop.md");
            Git(rules, "commit -qm one");
            Git(rules, "push -q origin HEAD");
            Git(home, "config --global url." + bare + ".insteadOf " + RulesSync.RemoteUrl, home);

            string log = Path.Combine(home, ".config", "AI_BUDDY", "logs", "rules-sync.txt");
            RunProgram(home, log, "Claude global SOP set up");
            Assert.Equal("Measure twice.", File.ReadAllText(Path.Combine(home, ".grok", "rules", "sop.md")));
            Assert.Contains("Measure twice.", File.ReadAllText(Path.Combine(home, ".claude", "CLAUDE.md")));

            File.WriteAllText(Path.Combine(rules, "sop.md"), "Measure three times.");
            Git(rules, "commit -qam two");
            Git(rules, "push -q origin HEAD");
            RunProgram(home, log, "updated");
            Assert.Equal("Measure three times.", File.ReadAllText(Path.Combine(home, ".grok", "rules", "sop.md")));
        }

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
                Assert.Contains(wanted, WaitForText(log, wanted, 60));
            }
            finally
            {
                program.Kill();
                program.WaitForExit();
            }
        }

        [Fact]
        public void Settings_RoundTripAndKeepTheRecentListRules()
        {
            AppSettings settings = AppSettings.Load();
            Assert.Equal(16, settings.CapturedConsoleFontPoints);
            for (int index = 0; index < 22; index++) settings.RememberFolder("/p/" + index);
            settings.RememberFolder("/P/5");
            settings.TrustedFolders.Add("/work/trusted");
            settings.LastProviderId = "grok";
            settings.WindowWidth = 1200;
            settings.Save();

            AppSettings back = AppSettings.Load();
            Assert.Equal(20, back.RecentFolders.Count);
            Assert.Equal(new[] { "/P/5", "/p/21", "/p/20" }, back.RecentFolders.Take(3));
            Assert.DoesNotContain("/p/1", back.RecentFolders);
            Assert.Equal("grok", back.LastProviderId);
            Assert.Equal(1200, back.WindowWidth);
            Assert.True(back.IsTrusted("/work/trusted/arm"));
            Assert.False(back.IsTrusted("/work/trusted2"));
            Assert.Equal(new[] { 16, 16, 18, 20, 28, 28 }, new[] { 8, 16, 17, 20, 21, 40 }.Select(AppSettings.NormalizeFontPoints));

            File.WriteAllText(AppSettings.FilePath, "{ not json");
            Assert.Empty(AppSettings.Load().RecentFolders);
        }

        [Fact]
        public void ProjectSettings_ReadsManagerChatChildrenAndMaster()
        {
            string master = LibraryTests.NewFolder();
            Assert.Null(ProjectSettings.Load(master));
            File.WriteAllText(ProjectSettings.FilePath(master),
                "# Project AI settings\nName: Rover\nManager: claude\nChat: docs/TEAM.md\nChildren:\n- grok: ../RoverArm\n* ../RoverBase\nMaster: ../Fleet\n");
            ProjectSettings settings = ProjectSettings.Load(master)!;
            string parent = Path.GetDirectoryName(master)!;
            Assert.Equal("Rover", settings.Name);
            Assert.Equal("claude", settings.Manager);
            Assert.True(settings.IsMaster);
            Assert.Equal(Path.Combine(master, "docs", "TEAM.md"), settings.ChatPath);
            Assert.Equal(Path.Combine(parent, "Fleet"), settings.MasterFolder);
            Assert.Equal(new[] { (Path.Combine(parent, "RoverArm"), "grok"), (Path.Combine(parent, "RoverBase"), "") },
                settings.Children.Select(child => (child.Folder, child.FallbackProvider)));

            File.WriteAllText(ProjectSettings.FilePath(master), "Manager:\n");
            ProjectSettings plain = ProjectSettings.Load(master)!;
            Assert.Null(plain.Manager);
            Assert.False(plain.IsMaster);
            Assert.Equal(Path.GetFileName(master), plain.Name);
            Assert.Equal(Path.Combine(master, "AI_CHAT.md"), plain.ChatPath);
        }

        [Fact]
        public void SessionNotes_NextSessionGoalsAreEmptyOnlyWithoutText()
        {
            Assert.True(SessionNotes.NextSessionIsEmpty(SessionNotes.Template));
            Assert.True(SessionNotes.NextSessionIsEmpty("Goal: x\nnext session:  \n\n"));
            Assert.True(SessionNotes.NextSessionIsEmpty("Goal: x"));
            Assert.False(SessionNotes.NextSessionIsEmpty("Next Session:\n- fit the arm"));
        }
    }
}
