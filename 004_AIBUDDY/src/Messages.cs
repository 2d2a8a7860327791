/*
 * The buddy message shapes and the pieces that carry them. AiBuddyControl.HandleMessage answers
 * each MessageRequest with a MessageReply; MessageServer is meant to receive the requests that the
 * buddy tool in MessageTools.BinFolder sends from AI tabs and command prompts.
 */
namespace AI_BUDDY;

internal sealed class MessageRequest
{
    public string? Cmd { get; set; }
    /// <summary>The sending tab's session id, from AI_BUDDY_SESSION; null from outside.</summary>
    public string? Session { get; set; }
    public string? To { get; set; }
    public string? Text { get; set; }
    public string? From { get; set; }
    public string? Folder { get; set; }
    public bool Enter { get; set; }
    public int Wait { get; set; }
}

internal sealed class MessageReply
{
    public bool Ok { get; set; }
    public string Text { get; set; } = "";
}

// TODO(issue 6, buddy messages): no transport is named anywhere in the code; Start receives
// nothing yet, so buddy commands do not reach HandleMessage.
internal sealed class MessageServer : IDisposable
{
    private readonly Control _uiOwner;
    private readonly Func<MessageRequest, Task<MessageReply>> _handler;

    public MessageServer(Control uiOwner, Func<MessageRequest, Task<MessageReply>> handler)
    {
        _uiOwner = uiOwner;
        _handler = handler;
    }

    public void Start()
    {
    }

    public void Dispose()
    {
    }
}

internal static class MessageTools
{
    /// <summary>
    /// Put first on each AI tab's PATH, so the buddy tool is found there.
    /// </summary>
    public static string BinFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AI_BUDDY", "bin");

    // TODO(issue 6, buddy messages): write the buddy tool and BUDDY_TOOLS.md into BinFolder.
    public static void Install()
    {
        Directory.CreateDirectory(BinFolder);
    }
}

// TODO(issue 6, buddy messages): handing files to the Claude desktop app is not written yet.
internal static class ClaudeDesktopUpload
{
    public static List<string> PathsFrom(MessageRequest request)
    {
        return (request.Text ?? string.Empty).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(path => path.Trim()).ToList();
    }

    public static MessageReply Upload(List<string> paths)
    {
        return new MessageReply { Ok = false, Text = "upload is not available in this build." };
    }
}
