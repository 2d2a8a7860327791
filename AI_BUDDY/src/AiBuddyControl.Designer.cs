using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace AI_BUDDY;

partial class AiBuddyControl
{
    private System.ComponentModel.IContainer components = null!;

    private System.Windows.Forms.Panel panelCloseBar = null!;
    private System.Windows.Forms.Button btnCloseTab = null!;
    private System.Windows.Forms.Button btnViewSop = null!;
    private System.Windows.Forms.TabControl tabsMain = null!;
    private System.Windows.Forms.TabPage tabLauncher = null!;
    private System.Windows.Forms.SplitContainer splitMain = null!;
    private System.Windows.Forms.SplitContainer splitWork = null!;
    private System.Windows.Forms.Panel panelRecent = null!;
    private System.Windows.Forms.Panel panelRecentHeader = null!;
    private System.Windows.Forms.Label lblRecent = null!;
    private System.Windows.Forms.ListView lstRecent = null!;
    private System.Windows.Forms.Button btnRemoveRecent = null!;
    private System.Windows.Forms.TableLayoutPanel tableLower = null!;
    private System.Windows.Forms.Panel panelProjectButtons = null!;
    private System.Windows.Forms.Button btnNewProject = null!;
    private System.Windows.Forms.Button btnExistingProject = null!;
    private System.Windows.Forms.Label lblRoot = null!;
    private System.Windows.Forms.Label lblProjectName = null!;
    private System.Windows.Forms.TextBox txtProjectName = null!;
    private System.Windows.Forms.Label lblNotes = null!;
    private System.Windows.Forms.RichTextBox rtfNotes = null!;
    private System.Windows.Forms.Label lblTarget = null!;
    private System.Windows.Forms.Panel panelConsoleFont = null!;
    private System.Windows.Forms.Label lblConsoleFont = null!;
    private System.Windows.Forms.ComboBox cmbConsoleFont = null!;
    private System.Windows.Forms.Panel panelLaunch = null!;
    private System.Windows.Forms.TableLayoutPanel tableLaunch = null!;
    private System.Windows.Forms.Button btnEmailNotes = null!;
    private System.Windows.Forms.Button btnSendToAi = null!;
    private System.Windows.Forms.Button btnOpenFolder = null!;
    private System.Windows.Forms.Button btnOpenRepo = null!;

    // Project_AI_Settings master section: one tab of several AIs over one folder.
    private System.Windows.Forms.Button _btnOpenProject = null!;
    private bool _closingGroup;
    private const string GroupPageName = "tabGroup";

    private System.Threading.Tasks.Task<MessageReply> HandleMessage(MessageRequest request)
    {
        string command = (request.Cmd ?? string.Empty).Trim().ToLowerInvariant();
        try
        {
            return command switch
            {
                "ask" => AskAsync(request),
                "open" => Task.FromResult(OpenForMessage(request)),
                "post" or "reply" => Task.FromResult(Post(request)),
                "wait" => WaitAsync(request),
                _ => Task.FromResult(HandleMessageNow(request)),
            };
        }
        catch (Exception ex)
        {
            return Task.FromResult(new MessageReply { Ok = false, Text = ex.Message });
        }
    }

    // The tab a buddy command came from; null when sent by hand.
    private ConsoleSessionHost? SenderOf(MessageRequest request)
    {
        if (!int.TryParse(request.Session, out int senderId)) return null;
        return _openSessions.FirstOrDefault(session => session.SessionId == senderId && session.IsAlive);
    }

    // The project chat file for a tab: the tab's folder section.
    private string ChatPathFor(ConsoleSessionHost session)
    {
        string folder = GroupFolderOf(session.TabPage) ?? session.FolderPath;
        string chatFile = ProjectSettings.Load(folder)?.ChatFile ?? "AI_CHAT.md";
        return Path.GetFullPath(Path.Combine(folder, chatFile));
    }

    private readonly Dictionary<string, ChatWatcher> _chatWatchers =
        new(StringComparer.OrdinalIgnoreCase);

    // One watcher per chat file, pushing to the tabs already open.
    private void EnsureChatWatcher(string chatPath, ChatTab? view)
    {
        string key = Path.GetFullPath(chatPath);
        if (!_chatWatchers.TryGetValue(key, out ChatWatcher? watcher))
        {
            try
            {
                watcher = new ChatWatcher(key,
                    () => _openSessions.Where(session => session.IsAlive
                        && string.Equals(ChatPathFor(session), key, StringComparison.OrdinalIgnoreCase))
                        .ToList())
                {
                    UiThread = this,
                    TryDeliver = DeliverToWaiter
                };
                _chatWatchers[key] = watcher;
            }
            catch (Exception ex)
            {
                AppLog.Write("messages-log.txt", "chat watch fail " + ex.Message);
                return;
            }
        }
        if (view != null) watcher.ChatChanged += view.RefreshView;
    }

    // A waiting tab for a message that just landed? Hands the message over.
    private bool DeliverToWaiter(ConsoleSessionHost tab, ChatMessage message, string chatPath)
    {
        string folder = Path.GetDirectoryName(chatPath);
        string tabName = TeamChat.ChatNameFor(tab, folder);
        ChatWaiter? waiter = _waiters.FirstOrDefault(candidate =>
            string.Equals(candidate.ChatPath, chatPath, StringComparison.OrdinalIgnoreCase)
            && string.Equals(candidate.ChatName, tabName, StringComparison.OrdinalIgnoreCase)
            && (candidate.From == null || SenderMatches(message.Sender, candidate.From)));
        if (waiter == null) return false;
        _waiters.Remove(waiter);
        waiter.Done.TrySetResult(message);
        return true;
    }

    // Accepts the chat name attached to the PC or the provider id.
    private static bool SenderMatches(string sender, string wanted)
    {
        if (string.Equals(sender, wanted, StringComparison.OrdinalIgnoreCase)) return true;
        string provider = sender.Split('@')[0];
        return !wanted.Contains('@')
            && string.Equals(provider, wanted, StringComparison.OrdinalIgnoreCase);
    }

    private readonly List<ChatWaiter> _waiters = new();

    // Waits until a recipient posts to this tab's chat file.
    private async Task<MessageReply> WaitForAnswer(string chatPath, string chatName,
        string? from, int seconds)
    {
        ChatWaiter waiter = new() { ChatPath = chatPath, ChatName = chatName, From = from };
        _waiters.Add(waiter);
        Task finished = await Task.WhenAny(waiter.Done.Task,
            Task.Delay(TimeSpan.FromSeconds(Math.Clamp(seconds, 1, 7200))));
        if (finished != waiter.Done.Task)
        {
            BeginInvoke(new Action(() => _waiters.Remove(waiter)));
            string who = from ?? "anyone";
            return new MessageReply
            {
                Ok = false,
                Text = "No answer from " + who + " within " + seconds + " s. It may still "
                    + "be working: run 'buddy wait " + who + "' to keep waiting, or 'buddy "
                    + "read " + who + "' to see its screen."
            };
        }
        ChatMessage message = waiter.Done.Task.Result;
        return new MessageReply
        {
            Ok = true,
            Text = "[" + message.Time + "] " + message.Sender + " -> " + message.Receiver
                + "\n" + message.Text
        };
    }

    // post/reply: writes a message into this tab's chat file.
    private MessageReply Post(MessageRequest request)
    {
        ConsoleSessionHost? sender = SenderOf(request);
        if (sender == null)
            return new MessageReply
            {
                Ok = false,
                Text = "post/reply works from an AI tab in AI_BUDDY."
            };
        string to = (request.To ?? string.Empty).Trim();
        string text = (request.Text ?? string.Empty).Trim();
        if (to.Length == 0 || text.Length == 0)
            return new MessageReply { Ok = false, Text = "Usage: buddy reply <to> <text>" };
        string chatPath = ChatPathFor(sender);
        string from = TeamChat.ChatNameFor(sender, Path.GetDirectoryName(chatPath));
        EnsureChatWatcher(chatPath, null);
        TeamChat.Append(chatPath, from, to, text);
        return new MessageReply
        {
            Ok = true,
            Text = "Posted to " + chatPath + " as " + from + "."
        };
    }

    // wait: blocks a tab until a message is posted to its chat file.
    private Task<MessageReply> WaitAsync(MessageRequest request)
    {
        ConsoleSessionHost? sender = SenderOf(request);
        if (sender == null)
            return Task.FromResult(new MessageReply
            {
                Ok = false,
                Text = "wait works from an AI tab in AI_BUDDY."
            });
        string chatPath = ChatPathFor(sender);
        EnsureChatWatcher(chatPath, null);
        string chatName = TeamChat.ChatNameFor(sender, Path.GetDirectoryName(chatPath));
        string? from = string.IsNullOrWhiteSpace(request.To) ? null : request.To.Trim();
        int seconds = request.Wait > 0 ? request.Wait : 600;
        return WaitForAnswer(chatPath, chatName, from, seconds);
    }

    // open: opens the target tab (and nothing else) so the buddy can read it.
    private MessageReply OpenForMessage(MessageRequest request)
    {
        ConsoleSessionHost? session = EnsureTarget(request, request.Text, out string note);
        return session != null
            ? new MessageReply { Ok = true, Text = note }
            : new MessageReply { Ok = false, Text = note };
    }

    // ask: opens the target tab if it is not already open and hands it the prompt.
    private async Task<MessageReply> AskAsync(MessageRequest request)
    {
        string text = (request.Text ?? string.Empty).Trim();
        if (text.Length == 0) return new MessageReply { Ok = false, Text = "Nothing to ask." };
        ConsoleSessionHost? sender = SenderOf(request);
        if (sender == null) return AskFromOutside(request, text);
        ConsoleSessionHost? session = EnsureTarget(request, null, out string note);
        if (session == null) return new MessageReply { Ok = false, Text = note };
        // AI to AI: the answer comes back into the sender's tab as a chat message,
        // with a pointer into the chat file. Only the chat file counts as the answer.
        string chatPath = ChatPathFor(sender);
        string folder = Path.GetDirectoryName(chatPath);
        string from = TeamChat.ChatNameFor(sender, folder);
        string to = TeamChat.ChatNameFor(session, folder);
        EnsureChatWatcher(chatPath, null);
        Task<MessageReply>? waiting = request.Wait > 0
            ? WaitForAnswer(chatPath, from, to, request.Wait) : null;
        TeamChat.Append(chatPath, from, to, text);
        if (!string.Equals(ChatPathFor(session), chatPath, StringComparison.OrdinalIgnoreCase))
            session.SendText(ChatWatcher.NudgeLine(from, chatPath, to), true);
        if (waiting == null)
            return new MessageReply
            {
                Ok = true,
                Text = note + " Posted to " + chatPath + " for " + to + "."
            };
        return await waiting;
    }

    public void RefreshHosted()
    {
        if (this.InvokeRequired)
        {
            this.Invoke(new Action(RefreshHosted));
            return;
        }
        if (!_uiReady) StartUi();
        FitToHostPane();
        Refresh();
        Update();
    }

    public string? AskCapturedGrok(string folder, string prompt)
    {
        return AskCaptured("grok", folder, prompt);
    }

    public string? AskCapturedClaude(string folder, string prompt, string? filePath = null)
    {
        return AskCaptured("claude", folder, prompt, filePath);
    }

    // A spawned AI's job: open the project the ai-run protocol selected.
    public string? OpenProjectWith(string provider, string folder, string filePath)
    {
        if (this.InvokeRequired)
            return (string?)this.Invoke(new Func<string?>(() => OpenProjectWith(provider, folder, filePath)));
        if (!_uiReady) StartUi();
        if (!Directory.Exists(folder)) return "The folder was not found: " + folder;
        string fullFolder = Path.GetFullPath(folder);
        if (!SaveCurrentNotes()) return "The session notes could not be saved.";
        _launchNewProject = false;
        txtProjectName.Clear();
        _settings.RememberFolder(fullFolder);
        _settings.Save();
        PopulateRecentList(fullFolder);
        UpdateTargetPreview();
        string openMessage = string.IsNullOrEmpty(filePath) ? "" : "\"" + filePath + "\"";
        return AskCaptured(provider, fullFolder, openMessage, filePath);
    }

    // Runs one prompt in the captured tab for the provider in the folder (opens
    // it if needed). null means it worked; otherwise the problem is returned.
    private string? AskCaptured(string provider, string folder, string prompt, string? filePath = null)
    {
        if (this.InvokeRequired)
            return (string?)this.Invoke(new Func<string?>(() => AskCaptured(provider, folder, prompt, filePath)));
        if (!_uiReady) StartUi();
        if (provider == "claude")
        {
            string? loginProblem = ClaudeLogin.Problem(null);
            if (loginProblem != null)
            {
                string? claude = ProviderById("claude")?.FindExecutable();
                if (claude == null) return loginProblem;
                bool started = ClaudeLogin.StartLogin(claude,
                    () => BeginInvoke(new Action(() =>
                    {
                        string? problem = AskCaptured(provider, folder, prompt, filePath);
                        if (problem != null) System.Windows.Forms.MessageBox.Show(problem, "Claude");
                    })),
                    reason => BeginInvoke(new Action(() =>
                        System.Windows.Forms.MessageBox.Show(
                            reason + "\n\nRun the job again to retry.", "Claude sign-in"))));
                return started ? null : loginProblem;
            }
        }
        string task = (prompt ?? string.Empty).Trim();
        MessageRequest request = new()
        {
            Cmd = "ask",
            To = provider,
            Text = task,
            Enter = true,
            Wait = 0,
            From = "Surfer Buddy",
            Folder = folder
        };
        // For Claude, pre-accept the trust dialog for the folder of the file the job works on.
        string? fileFolder = provider == "claude" && !string.IsNullOrEmpty(filePath)
            ? Path.GetDirectoryName(Path.GetFullPath(filePath)) : null;
        if (fileFolder != null && Directory.Exists(fileFolder)) ClaudeFolderTrust.Ensure(fileFolder);
        MessageReply reply = AskFromOutside(request, task, sbJob: provider == "claude", fileFolder: fileFolder);
        if (reply.Ok) return null;
        return string.IsNullOrEmpty(reply.Text) ? "AI_BUDDY did not start the " + provider + " tab." : reply.Text;
    }

    private MessageReply AskFromOutside(MessageRequest request, string text, bool sbJob = false, string? fileFolder = null)
    {
        ConsoleSessionHost? target = EnsureTarget(request, null, out string note, text, true, sbJob, fileFolder);
        if (target == null) return new MessageReply { Ok = false, Text = note };
        ShowHostWindow();
        SelectSession(target);
        FocusWhenReady(target);
        if (!note.StartsWith("Using open tab")) return new MessageReply { Ok = true, Text = note };
        if (text.Length == 0) return new MessageReply { Ok = true, Text = note };
        string body = "[from " + (request.From ?? "Surfer Buddy") + "] " + text;
        bool typed = target.SendText(body, true);
        if (!typed) target.QueuePrompt(body);
        return new MessageReply
        {
            Ok = true,
            Text = note + (typed ? " Typed into its tab." : " Queued until the tab is ready.")
        };
    }

    // The guest window may not be up yet, so focusing is retried every half second
    // until the tab holds the focus or the tries run out.
    private void FocusWhenReady(ConsoleSessionHost target)
    {
        target.FocusGuest();
        System.Windows.Forms.Timer focusTimer = new() { Interval = 500 };
        int triesLeft = 12;
        focusTimer.Tick += (_, _) =>
        {
            triesLeft--;
            if (target.IsDisposed == false && target.ContainsFocus == false
                && target.Visible) target.FocusGuest();
            if (triesLeft <= 0 || target.IsDisposed || target.ContainsFocus)
            {
                focusTimer.Stop();
                focusTimer.Dispose();
            }
        };
        focusTimer.Start();
    }

    private void SelectSession(ConsoleSessionHost target)
    {
        TabPage page = target.TabPage;
        while (page.Parent is TabControl tabs)
        {
            tabs.SelectedTab = page;
            if (tabs.Parent is TabPage outerPage) { page = outerPage; continue; }
            break;
        }
    }

    // Opens the parent of the project folder and the user's Claude skills folder
    // to a skill job, when they exist and are not listed yet.
    private static void AddSbJobFolders(List<string> extraFolders, string partFolder)
    {
        string? parentFolder = Directory.GetParent(Path.GetFullPath(partFolder).TrimEnd('\\'))?.FullName;
        string claudeSkills = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".claude", "skills");
        foreach (string candidate in new[] { parentFolder, claudeSkills })
        {
            if (candidate == null || !Directory.Exists(candidate)) continue;
            if (!extraFolders.Any(existing => string.Equals(existing.TrimEnd('\\'), candidate.TrimEnd('\\'),
                    StringComparison.OrdinalIgnoreCase)))
                extraFolders.Add(candidate);
        }
    }

    // Finds the open tab for the AI and folder a message names, or opens one.
    // selectNew brings a newly opened tab to the front.
    private ConsoleSessionHost? EnsureTarget(MessageRequest request, string? folderText, out string note, string? initialPrompt = null, bool selectNew = false, bool sbJob = false, string? fileFolder = null)
    {
        string to = (request.To ?? string.Empty).Trim();
        string providerKey = to.Split('@')[0];
        string? wantedFolder = to.Contains('@') ? to[(to.IndexOf('@') + 1)..] : null;
        IAiProvider? provider = ProviderById(providerKey);
        if (provider == null)
        {
            note = "Unknown AI '" + to + "'. Use one of: " + string.Join(", ", _providers.Select(candidate => candidate.Id)) + " (optionally @FolderName).";
            return null;
        }

        ConsoleSessionHost? sender = SenderOf(request);
        string? folder = ResolveTargetFolder(request, folderText, wantedFolder, sender);
        if (folder == null || !Directory.Exists(folder))
        {
            note = "Folder not found for '" + to + "'.";
            return null;
        }

        ConsoleSessionHost? existing = FindOpenSession(folder, provider);
        if (existing != null)
        {
            note = "Using open tab " + existing.SessionId + " " + existing.TabLabel + ".";
            return existing;
        }

        if (provider.FindExecutable() == null)
        {
            note = provider.DisplayName + " is not installed. Install it on the Setup tab.";
            return null;
        }
        if (provider.ApiKeyRequired && !ProviderKeys.Has(provider.Id))
        {
            note = provider.DisplayName + " needs its " + provider.ApiKeyName + ". Set it on the Setup tab.";
            return null;
        }

        int id = ++_nextSessionId;
        string tabLabel = ProjectSettings.NameOf(folder) + " · " + provider.ShortName;
        List<string> extraFolders = _settings.TrustedFolders.ToList();
        string folderPrefix = Path.GetFullPath(folder).TrimEnd('\\') + '\\';
        if (sbJob && fileFolder != null && !(Path.GetFullPath(fileFolder).TrimEnd('\\') + '\\').StartsWith(folderPrefix, StringComparison.OrdinalIgnoreCase))
            extraFolders.Add(fileFolder);
        // A skill job has to reach folders outside the project folder.
        if (sbJob) AddSbJobFolders(extraFolders, folder);
        ConsoleLaunch launch = ConsoleLaunch.Start(provider, folder, initialPrompt, SelectedFontPoints(), id, tabLabel, sbJob || _settings.IsTrusted(folder), extraFolders);
        TabControl? groupTabs = sender?.TabPage.Parent as TabControl;
        ConsoleSessionHost fresh = OpenSessionTab(launch, selectNew, groupTabs);
        note = "Opened " + id + " " + tabLabel + " (it needs a few seconds to start; the message waits for it).";
        return fresh;
    }

    private string? ResolveTargetFolder(MessageRequest request, string? folderText, string? folderName, ConsoleSessionHost? sender)
    {
        // 1. explicit path
        if (!string.IsNullOrWhiteSpace(folderText) && Directory.Exists(folderText))
            return Path.GetFullPath(folderText);

        // 2. the sender's group or own folder, else the folder the caller sent
        string? masterFolder = sender != null
            ? (GroupFolderOf(sender.TabPage) ?? sender.FolderPath)
            : request.Folder;

        // 3. plain send: the sender's own folder
        if (folderName == null)
            return sender?.FolderPath ?? request.Folder;

        // 4. @FolderName: a child project of the master settings if it exists, else a sibling folder
        ProjectSettings? master = ProjectSettings.Load(masterFolder);
        ProjectChild? child = master?.Children.FirstOrDefault(candidate =>
            string.Equals(ProjectSettings.NameOf(candidate.Folder), folderName, StringComparison.OrdinalIgnoreCase));
        if (child != null) return child.Folder;

        if (masterFolder == null) return null;
        string sibling = Path.Combine(Path.GetDirectoryName(masterFolder.TrimEnd('\\')) ?? masterFolder, folderName);
        return Directory.Exists(sibling) ? sibling : null;
    }

    private IAiProvider? ProviderById(string id)
    {
        if (string.IsNullOrWhiteSpace(id)) return null;
        return _providers.FirstOrDefault(provider =>
            provider.Id.Equals(id, StringComparison.OrdinalIgnoreCase)
            || provider.ShortName.Equals(id, StringComparison.OrdinalIgnoreCase));
    }

    private readonly List<ConsoleSessionHost> _openSessions = new();

    private readonly System.Windows.Forms.Timer _dateHoverTimer = new();
    private readonly System.Windows.Forms.Timer _heartbeatTimer = new();
    private readonly Label _datePopupLabel = new();
    private readonly Dictionary<string, TabPage> _groups =
        new(StringComparer.OrdinalIgnoreCase);

    private readonly List<FileEditorTab> _editors = new();

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        panelCloseBar = new Panel();
        btnCloseTab = new Button();
        btnViewSop = new Button();
        tabsMain = new TabControl();
        tabLauncher = new TabPage();
        splitMain = new SplitContainer();
        splitWork = new SplitContainer();
        panelRecent = new Panel();
        panelRecentHeader = new Panel();
        lblRecent = new Label();
        lstRecent = new ListView();
        btnRemoveRecent = new Button();
        tableLower = new TableLayoutPanel();
        panelProjectButtons = new Panel();
        btnNewProject = new Button();
        btnExistingProject = new Button();
        lblRoot = new Label();
        lblProjectName = new Label();
        txtProjectName = new TextBox();
        lblNotes = new Label();
        rtfNotes = new RichTextBox();
        lblTarget = new Label();
        panelConsoleFont = new Panel();
        lblConsoleFont = new Label();
        cmbConsoleFont = new ComboBox();
        panelLaunch = new Panel();
        tableLaunch = new TableLayoutPanel();
        btnEmailNotes = new Button();
        btnSendToAi = new Button();
        btnOpenFolder = new Button();
        btnOpenRepo = new Button();
        ((System.ComponentModel.ISupportInitialize)splitMain).BeginInit();
        splitMain.Panel1.SuspendLayout();
        splitMain.Panel2.SuspendLayout();
        splitMain.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)splitWork).BeginInit();
        splitWork.Panel1.SuspendLayout();
        splitWork.Panel2.SuspendLayout();
        splitWork.SuspendLayout();
        panelRecent.SuspendLayout();
        panelRecentHeader.SuspendLayout();
        tableLower.SuspendLayout();
        panelProjectButtons.SuspendLayout();
        panelConsoleFont.SuspendLayout();
        tabLauncher.SuspendLayout();
        tabsMain.SuspendLayout();
        panelCloseBar.SuspendLayout();
        SuspendLayout();
        Font = UiStyle.Text;

        btnRemoveRecent.Dock = DockStyle.Right;
        btnRemoveRecent.Font = UiStyle.Text;
        btnRemoveRecent.Name = "btnRemoveRecent";
        btnRemoveRecent.Size = new Size(260, 48);
        btnRemoveRecent.TabIndex = 1;
        btnRemoveRecent.Text = "Remove from list";
        btnRemoveRecent.UseVisualStyleBackColor = true;
        btnRemoveRecent.Click += btnRemoveRecent_Click;

        lblRecent.Dock = DockStyle.Fill;
        lblRecent.Font = UiStyle.Text;
        lblRecent.Name = "lblRecent";
        lblRecent.Padding = new Padding(0, 8, 12, 0);
        lblRecent.Text = "Recent projects (last 20, most recent first)";
        lblRecent.TextAlign = ContentAlignment.MiddleLeft;

        panelRecentHeader.Dock = DockStyle.Top;
        panelRecentHeader.Name = "panelRecentHeader";
        panelRecentHeader.Padding = new Padding(0, 4, 0, 4);
        panelRecentHeader.Size = new Size(960, 56);
        panelRecentHeader.Controls.Add(lblRecent);
        panelRecentHeader.Controls.Add(btnRemoveRecent);

        lstRecent.Dock = DockStyle.Fill;
        lstRecent.Font = UiStyle.Text;
        lstRecent.FullRowSelect = true;
        lstRecent.HeaderStyle = ColumnHeaderStyle.Nonclickable;
        lstRecent.HideSelection = false;
        lstRecent.MultiSelect = false;
        lstRecent.Name = "lstRecent";
        lstRecent.Scrollable = true;
        lstRecent.ShowItemToolTips = false;
        lstRecent.TabIndex = 0;
        lstRecent.UseCompatibleStateImageBehavior = false;
        lstRecent.View = View.Details;
        lstRecent.Columns.AddRange(new[]
        {
            new ColumnHeader { Text = "Project", Width = 200 },
            new ColumnHeader { Text = "Last changed", Width = 180 },
            new ColumnHeader { Text = "Folder", Width = 540 }
        });
        lstRecent.SelectedIndexChanged += lstRecent_SelectedIndexChanged;
        lstRecent.DoubleClick += lstRecent_DoubleClick;
        lstRecent.KeyDown += lstRecent_KeyDown;
        lstRecent.SizeChanged += lstRecent_SizeChanged;
        lstRecent.MouseMove += lstRecent_MouseMove;
        lstRecent.MouseLeave += lstRecent_MouseLeave;
        lstRecent.Leave += lstRecent_MouseLeave;

        panelRecent.Anchor = AnchorStyles.None;
        panelRecent.Dock = DockStyle.None;
        panelRecent.Name = "panelRecent";
        panelRecent.Controls.Add(lstRecent);
        panelRecent.Controls.Add(panelRecentHeader);

        splitMain.Panel1.Padding = new Padding(0);
        splitMain.Panel1.Controls.Add(panelRecent);

        btnNewProject.Font = UiStyle.Text;
        btnNewProject.Location = new Point(0, 4);
        btnNewProject.Name = "btnNewProject";
        btnNewProject.Size = new Size(240, 56);
        btnNewProject.TabIndex = 2;
        btnNewProject.Text = "New project";
        btnNewProject.UseVisualStyleBackColor = true;
        btnNewProject.Click += btnNewProject_Click;

        btnExistingProject.Font = UiStyle.Text;
        btnExistingProject.Location = new Point(256, 4);
        btnExistingProject.Name = "btnExistingProject";
        btnExistingProject.Size = new Size(240, 56);
        btnExistingProject.TabIndex = 3;
        btnExistingProject.Text = "Existing project";
        btnExistingProject.UseVisualStyleBackColor = true;
        btnExistingProject.Click += btnExistingProject_Click;

        lblRoot.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        lblRoot.AutoEllipsis = true;
        lblRoot.Font = UiStyle.Text;
        lblRoot.Location = new Point(512, 16);
        lblRoot.Name = "lblRoot";
        lblRoot.Size = new Size(400, 36);
        lblRoot.Text = "No root folder selected";

        panelProjectButtons.Dock = DockStyle.Fill;
        panelProjectButtons.Name = "panelProjectButtons";
        panelProjectButtons.Size = new Size(920, 64);
        panelProjectButtons.Controls.Add(lblRoot);
        panelProjectButtons.Controls.Add(btnExistingProject);
        panelProjectButtons.Controls.Add(btnNewProject);

        lblProjectName.AutoSize = true;
        lblProjectName.Dock = DockStyle.Fill;
        lblProjectName.Font = UiStyle.Text;
        lblProjectName.Name = "lblProjectName";
        lblProjectName.Text = "New project folder name";
        lblProjectName.TextAlign = ContentAlignment.MiddleLeft;

        txtProjectName.Dock = DockStyle.Fill;
        txtProjectName.Font = UiStyle.Text;
        txtProjectName.Name = "txtProjectName";
        txtProjectName.PlaceholderText = "for example MyGame";
        txtProjectName.TabIndex = 4;
        txtProjectName.TextChanged += txtProjectName_TextChanged;

        lblNotes.AutoSize = true;
        lblNotes.Dock = DockStyle.Fill;
        lblNotes.Font = UiStyle.Text;
        lblNotes.Name = "lblNotes";
        lblNotes.Text = "Session notes";
        lblNotes.TextAlign = ContentAlignment.MiddleLeft;

        rtfNotes.Dock = DockStyle.Fill;
        rtfNotes.DetectUrls = true;
        rtfNotes.Font = UiStyle.Text;
        rtfNotes.HideSelection = false;
        rtfNotes.Name = "rtfNotes";
        rtfNotes.TabIndex = 5;
        rtfNotes.TextChanged += rtfNotes_TextChanged;

        lblTarget.AutoEllipsis = true;
        lblTarget.Dock = DockStyle.Fill;
        lblTarget.Font = UiStyle.Text;
        lblTarget.Name = "lblTarget";
        lblTarget.Text = "Select a recent project, open an existing one, or create a new one.";
        lblTarget.TextAlign = ContentAlignment.MiddleLeft;

        cmbConsoleFont.DropDownStyle = ComboBoxStyle.DropDownList;
        cmbConsoleFont.Dock = DockStyle.Top;
        cmbConsoleFont.Font = UiStyle.Text;
        cmbConsoleFont.Name = "cmbConsoleFont";
        cmbConsoleFont.Size = new Size(180, 40);
        cmbConsoleFont.TabIndex = 6;
        cmbConsoleFont.SelectedIndexChanged += cmbConsoleFont_SelectedIndexChanged;

        lblConsoleFont.AutoSize = false;
        lblConsoleFont.Dock = DockStyle.Top;
        lblConsoleFont.Font = UiStyle.Text;
        lblConsoleFont.Height = 32;
        lblConsoleFont.Name = "lblConsoleFont";
        lblConsoleFont.Text = "AI window font";
        lblConsoleFont.TextAlign = ContentAlignment.MiddleLeft;

        panelConsoleFont.Dock = DockStyle.Top;
        panelConsoleFont.Height = 84;
        panelConsoleFont.Name = "panelConsoleFont";
        panelConsoleFont.Controls.Add(cmbConsoleFont);
        panelConsoleFont.Controls.Add(lblConsoleFont);

        tableLaunch.Dock = DockStyle.None;
        tableLaunch.Margin = new Padding(0);
        tableLaunch.Name = "tableLaunch";
        tableLaunch.TabIndex = 7;

        panelLaunch.Controls.Add(panelConsoleFont);
        panelLaunch.Controls.Add(tableLaunch);
        panelLaunch.Resize += panelLaunch_Resize;
        panelLaunch.Dock = DockStyle.Fill;
        panelLaunch.Name = "panelLaunch";
        panelLaunch.Padding = new Padding(12, 8, 16, 12);

        tableLower.ColumnCount = 1;
        tableLower.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        tableLower.Dock = DockStyle.Fill;
        tableLower.Name = "tableLower";
        tableLower.Padding = new Padding(20, 8, 20, 8);
        tableLower.RowCount = 6;
        tableLower.RowStyles.Add(new RowStyle(SizeType.Absolute, 64f));
        tableLower.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        tableLower.RowStyles.Add(new RowStyle(SizeType.Absolute, 44f));
        tableLower.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        tableLower.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        tableLower.RowStyles.Add(new RowStyle(SizeType.Absolute, 40f));
        tableLower.Controls.Add(panelProjectButtons, 0, 0);
        tableLower.Controls.Add(lblProjectName, 0, 1);
        tableLower.Controls.Add(txtProjectName, 0, 2);
        tableLower.Controls.Add(lblNotes, 0, 3);
        tableLower.Controls.Add(rtfNotes, 0, 4);
        tableLower.Controls.Add(lblTarget, 0, 5);

        splitMain.Panel2.Controls.Add(tableLower);
        splitMain.Dock = DockStyle.Fill;
        splitMain.FixedPanel = FixedPanel.None;
        splitMain.Name = "splitMain";
        splitMain.Orientation = Orientation.Horizontal;
        splitMain.Panel1MinSize = 180;
        splitMain.Panel2MinSize = 300;
        splitMain.Size = new Size(960, 1008);
        splitMain.SplitterDistance = 400;
        splitMain.SplitterWidth = 14;
        splitMain.TabStop = false;
        splitMain.SplitterMoved += splitMain_SplitterMoved;

        tabLauncher.Controls.Add(splitMain);
        tabLauncher.Name = "tabLauncher";
        tabLauncher.Padding = new Padding(0);
        tabLauncher.Text = "Launcher";
        tabLauncher.UseVisualStyleBackColor = true;

        tabsMain.Controls.Add(tabLauncher);
        tabsMain.Dock = DockStyle.Fill;
        tabsMain.Font = UiStyle.Text;
        tabsMain.Multiline = true;
        tabsMain.Name = "tabsMain";
        tabsMain.Padding = new Point(18, 8);
        tabsMain.SelectedIndex = 0;
        tabsMain.Size = new Size(960, 1008);
        tabsMain.TabIndex = 0;
        tabsMain.SelectedIndexChanged += tabsMain_SelectedIndexChanged;
        tabsMain.MouseDown += tabsMain_MouseDown;

        splitWork.Dock = DockStyle.Fill;
        splitWork.FixedPanel = FixedPanel.Panel2;
        splitWork.Name = "splitWork";
        splitWork.Orientation = Orientation.Vertical;
        splitWork.Panel1MinSize = 480;
        splitWork.Panel2MinSize = 260;
        splitWork.Size = new Size(960, 944);
        splitWork.SplitterDistance = 686;
        splitWork.SplitterWidth = 14;
        splitWork.TabStop = false;
        splitWork.Panel1.Controls.Add(tabsMain);
        splitWork.Panel2.Controls.Add(panelLaunch);

        btnViewSop.Dock = DockStyle.Left;
        btnViewSop.Font = UiStyle.Text;
        btnViewSop.Name = "btnViewSop";
        btnViewSop.Size = new Size(220, 56);
        btnViewSop.TabIndex = 2;
        btnViewSop.Text = "SOPs ▾";
        btnViewSop.UseVisualStyleBackColor = true;
        btnViewSop.Click += btnViewSop_Click;

        btnEmailNotes.Dock = DockStyle.Left;
        btnEmailNotes.Font = UiStyle.Text;
        btnEmailNotes.Name = "btnEmailNotes";
        btnEmailNotes.Size = new Size(240, 56);
        btnEmailNotes.TabIndex = 3;
        btnEmailNotes.Text = "Email notes";
        btnEmailNotes.UseVisualStyleBackColor = true;
        btnEmailNotes.Click += btnEmailNotes_Click;

        btnSendToAi.Dock = DockStyle.Left;
        btnSendToAi.Font = UiStyle.Text;
        btnSendToAi.Name = "btnSendToAi";
        btnSendToAi.Size = new Size(240, 56);
        btnSendToAi.TabIndex = 4;
        btnSendToAi.Text = "Send to AI";
        btnSendToAi.UseVisualStyleBackColor = true;
        btnSendToAi.Click += btnSendToAi_Click;

        btnOpenFolder.Dock = DockStyle.Left;
        btnOpenFolder.Font = UiStyle.Text;
        btnOpenFolder.Name = "btnOpenFolder";
        btnOpenFolder.Size = new Size(240, 56);
        btnOpenFolder.TabIndex = 5;
        btnOpenFolder.Text = "OPEN Folder";
        btnOpenFolder.UseVisualStyleBackColor = true;
        btnOpenFolder.Click += btnOpenFolder_Click;

        btnOpenRepo.Dock = DockStyle.Left;
        btnOpenRepo.Font = UiStyle.Text;
        btnOpenRepo.Name = "btnOpenRepo";
        btnOpenRepo.Size = new Size(220, 56);
        btnOpenRepo.TabIndex = 6;
        btnOpenRepo.Text = "OPEN REPO";
        btnOpenRepo.UseVisualStyleBackColor = true;
        btnOpenRepo.Click += btnOpenRepo_Click;

        btnCloseTab.Dock = DockStyle.Right;
        btnCloseTab.Enabled = false;
        btnCloseTab.Font = UiStyle.Text;
        btnCloseTab.Name = "btnCloseTab";
        btnCloseTab.Size = new Size(220, 56);
        btnCloseTab.TabIndex = 1;
        btnCloseTab.Text = "Close Tab";
        btnCloseTab.UseVisualStyleBackColor = true;
        btnCloseTab.Click += btnCloseTab_Click;

        panelCloseBar.Controls.Add(btnOpenRepo);
        panelCloseBar.Controls.Add(btnOpenFolder);
        panelCloseBar.Controls.Add(btnSendToAi);
        panelCloseBar.Controls.Add(btnEmailNotes);
        panelCloseBar.Controls.Add(btnViewSop);
        panelCloseBar.Controls.Add(btnCloseTab);
        panelCloseBar.Dock = DockStyle.Top;
        panelCloseBar.Name = "panelCloseBar";
        panelCloseBar.Padding = new Padding(12, 4, 12, 4);
        panelCloseBar.Size = new Size(960, 64);

        AutoScaleDimensions = new SizeF(15f, 36f);
        AutoScaleMode = AutoScaleMode.Font;
        AutoScroll = false;
        MinimumSize = Size.Empty;
        MaximumSize = Size.Empty;
        Name = "AiBuddyControl";
        Size = new Size(960, 1008);
        Controls.Add(splitWork);
        Controls.Add(panelCloseBar);
        panelProjectButtons.ResumeLayout(false);
        panelConsoleFont.ResumeLayout(false);
        tableLower.ResumeLayout(false);
        tableLower.PerformLayout();
        panelRecentHeader.ResumeLayout(false);
        panelRecent.ResumeLayout(false);
        splitMain.Panel1.ResumeLayout(false);
        splitMain.Panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)splitMain).EndInit();
        splitMain.ResumeLayout(false);
        splitWork.Panel1.ResumeLayout(false);
        splitWork.Panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)splitWork).EndInit();
        splitWork.ResumeLayout(false);
        tabLauncher.ResumeLayout(false);
        tabsMain.ResumeLayout(false);
        panelCloseBar.ResumeLayout(false);
        ResumeLayout(false);
    }
}
