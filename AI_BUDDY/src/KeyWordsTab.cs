/*
 * The Key words tab: the words an AI tab, or a person at a command prompt, types after "buddy" to
 * work with the other AI tabs, and the names that address a tab.
 */
namespace AI_BUDDY;

internal sealed class KeyWordsTab : TabPage
{
    public const string KeyWords =
        "buddy list                 One line per open AI tab: id, label, AI, folder.\r\n" +
        "buddy ask <to> <text>      Opens the AI's tab if needed and asks it; the answer comes back in the chat file.\r\n" +
        "buddy ask -w <secs> ...    Asks the same way, then waits up to secs for the answer and shows it.\r\n" +
        "buddy open <to> [folder]   Opens the AI's tab and nothing else.\r\n" +
        "buddy send <to> <text>     Types the text into an open tab.\r\n" +
        "buddy read <to>            Shows what is on the tab's screen.\r\n" +
        "buddy post <to> <text>     Writes a message into the project chat file (reply does the same).\r\n" +
        "buddy wait [from] [secs]   Waits for a chat message to this tab (600 s unless given, 1 to 7200).\r\n" +
        "buddy show                 Brings AI_BUDDY to the front.\r\n" +
        "buddy upload <files>       Hands files to the Claude desktop app.\r\n" +
        "\r\n" +
        "<to> is a tab id from 'buddy list', a tab label, or an AI name: claude, grok, codex.\r\n" +
        "AI@FolderName names the AI of a child project or of a sibling folder, for example grok@RoverArm.\r\n" +
        "In the chat file each AI is named by its AI name, or AI@FolderName outside the master folder.\r\n";

    public KeyWordsTab()
    {
        Name = "tabKeyWords";
        Text = "Key words";
        Padding = new Padding(12);
        UseVisualStyleBackColor = true;
        Controls.Add(new TextBox
        {
            Name = "txtKeyWords",
            Dock = DockStyle.Fill,
            Multiline = true,
            ReadOnly = true,
            ScrollBars = ScrollBars.Both,
            WordWrap = false,
            Font = new Font(FontFamily.GenericMonospace, 13F),
            Text = KeyWords
        });
    }
}
