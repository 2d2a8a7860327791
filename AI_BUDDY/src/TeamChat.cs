/*
 * The project chat: a markdown file in the master project folder (AI_CHAT.md unless
 * Project_AI_Settings.md names another) where the AIs of a group post to each other. Each message
 * is a "## [time] sender -> receiver" heading followed by its text.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace AI_BUDDY;

internal sealed class ChatMessage
{
    public string Sender { get; init; } = "";
    public string Receiver { get; init; } = "";
    public string Text { get; init; } = "";
    public string Time { get; init; } = "";
}

internal static class TeamChat
{
    /// <summary>
    /// A tab's name in a chat: its provider id in the chat's own folder, else provider@FolderName.
    /// </summary>
    public static string ChatNameFor(ConsoleSessionHost session, string? folder)
    {
        string? own = session.FolderPath;
        if (own == null || folder == null
            || string.Equals(Path.GetFullPath(own).TrimEnd('\\', '/'), Path.GetFullPath(folder).TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase))
            return session.Provider.Id;
        return session.Provider.Id + "@" + ProjectSettings.NameOf(own);
    }

    public static void Append(string chatPath, string from, string to, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(chatPath)!);
        File.AppendAllText(chatPath, "## [" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "] " + from + " -> " + to
            + Environment.NewLine + text.Trim() + Environment.NewLine + Environment.NewLine);
    }

    /// <summary>
    /// The messages in the chat file, oldest first; none when it does not exist yet. Text before the
    /// first heading is no message.
    /// </summary>
    public static List<ChatMessage> Read(string chatPath)
    {
        List<ChatMessage> messages = new();
        if (!File.Exists(chatPath)) return messages;
        using StreamReader reader = new(new FileStream(chatPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));
        Match? heading = null;
        StringBuilder text = new();
        void Add()
        {
            if (heading != null)
                messages.Add(new ChatMessage { Time = heading.Groups[1].Value, Sender = heading.Groups[2].Value, Receiver = heading.Groups[3].Value, Text = text.ToString().Trim() });
            text.Clear();
        }
        for (string? line = reader.ReadLine(); line != null; line = reader.ReadLine())
        {
            Match match = Regex.Match(line, @"^## \[(.*?)\] (.+?) -> (.+?)\s*$");
            if (!match.Success)
            {
                text.AppendLine(line);
                continue;
            }
            Add();
            heading = match;
        }
        Add();
        return messages;
    }

    public static string KickoffText(ProjectSettings master, string managerName)
    {
        return "Team for " + master.Name + ": " + managerName + " is the engineering manager. Each AI works in its own "
            + "project folder. Talk with 'buddy post <to> <text>', wait for answers with 'buddy wait', and see who is "
            + "here with 'buddy list'. " + managerName + ": read the SOPs, then hand out the first tasks.";
    }
}

/// <summary>
/// Watches one chat file. Each message added since the last look goes to the open tabs it names
/// ("all" names every tab but the sender's): a tab waiting for it gets it through TryDeliver, the
/// others get NudgeLine typed in (once a tab just opened takes input). Then ChatChanged tells the
/// chat views.
/// </summary>
internal sealed class ChatWatcher : IDisposable
{
    private readonly FileSystemWatcher _watcher;
    private readonly string _chatPath;
    private readonly Func<List<ConsoleSessionHost>> _openTabs;
    private int _seen;

    public Control? UiThread { get; init; }
    public Func<ConsoleSessionHost, ChatMessage, string, bool>? TryDeliver { get; init; }
    public event Action? ChatChanged;

    public ChatWatcher(string chatPath, Func<List<ConsoleSessionHost>> openTabs)
    {
        _chatPath = chatPath;
        _openTabs = openTabs;
        Directory.CreateDirectory(Path.GetDirectoryName(chatPath)!);
        _seen = TeamChat.Read(chatPath).Count;
        _watcher = new FileSystemWatcher(Path.GetDirectoryName(chatPath)!, Path.GetFileName(chatPath));
        _watcher.Changed += (_, _) => RaiseChanged();
        _watcher.Created += (_, _) => RaiseChanged();
        _watcher.EnableRaisingEvents = true;
    }

    private void RaiseChanged()
    {
        Control? ui = UiThread;
        if (ui != null && ui.IsHandleCreated && !ui.IsDisposed) ui.BeginInvoke(new Action(() =>
        {
            Deliver();
            ChatChanged?.Invoke();
        }));
    }

    private void Deliver()
    {
        List<ChatMessage> messages = TeamChat.Read(_chatPath);
        string folder = Path.GetDirectoryName(_chatPath)!;
        foreach (ChatMessage message in messages.Skip(_seen))
        {
            foreach (ConsoleSessionHost tab in _openTabs())
            {
                string name = TeamChat.ChatNameFor(tab, folder);
                if (string.Equals(name, message.Sender, StringComparison.OrdinalIgnoreCase)) continue;
                if (!string.Equals(name, message.Receiver, StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(message.Receiver, "all", StringComparison.OrdinalIgnoreCase)) continue;
                if (TryDeliver?.Invoke(tab, message, _chatPath) != true)
                    tab.QueuePrompt(NudgeLine(message.Sender, _chatPath, message.Receiver));
            }
        }
        _seen = messages.Count;
    }

    /// <summary>
    /// The line typed into a tab to tell it a message waits in the chat file.
    /// </summary>
    public static string NudgeLine(string from, string chatPath, string to)
    {
        return "[chat] " + from + " wrote to " + to + " in " + chatPath + ". Read the newest message there and answer with 'buddy reply " + from + " <text>'.";
    }

    public void Dispose() => _watcher.Dispose();
}

/// <summary>
/// Shows a group's chat file, newest at the bottom.
/// </summary>
internal sealed class ChatTab : TabPage
{
    private readonly string _chatPath;
    private readonly Func<IEnumerable<string>> _chatNames;
    private readonly TextBox _view;

    public ChatTab(string chatPath, Func<IEnumerable<string>> chatNames)
    {
        _chatPath = chatPath;
        _chatNames = chatNames;
        Name = "tabChat";
        Text = "Chat";
        _view = new TextBox { Name = "txtChat", Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Font = UiStyle.Text };
        Controls.Add(_view);
        RefreshView();
    }

    public void RefreshView()
    {
        string text = File.Exists(_chatPath) ? File.ReadAllText(_chatPath) : string.Empty;
        _view.Text = "In this chat: " + string.Join(", ", _chatNames()) + Environment.NewLine + Environment.NewLine + text;
        _view.SelectionStart = _view.TextLength;
        _view.ScrollToCaret();
    }
}
