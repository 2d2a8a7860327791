/*
 * Session notes per project folder, kept in docs\session_notes.md inside the project. A folder
 * without notes shows the template, whose last part, "Next Session:", holds the goals for the next
 * session; closing AI_BUDDY asks when that part is empty.
 */
namespace AI_BUDDY;

internal static class SessionNotes
{
    public const string NextSessionHeading = "Next Session:";

    public const string Template =
        "Goal:\n\n" +
        "Done this session:\n\n" +
        NextSessionHeading + "\n";

    /// <summary>
    /// Folders whose notes were saved by this process, by full path ignoring case.
    /// </summary>
    private static readonly HashSet<string> SavedFolders = new(StringComparer.OrdinalIgnoreCase);

    public static string NotesPath(string folder) => Path.Combine(folder, "docs", "session_notes.md");

    public static void LoadTemplate(RichTextBox editor)
    {
        editor.Text = Template;
        ApplyReadableFont(editor);
    }

    public static void LoadInto(RichTextBox editor, string folder)
    {
        editor.Text = ReadCurrent(folder);
        ApplyReadableFont(editor);
    }

    public static void SaveFrom(RichTextBox editor, string folder)
    {
        string path = NotesPath(folder);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, editor.Text.Replace("\n", Environment.NewLine));
        SavedFolders.Add(Path.GetFullPath(folder));
    }

    /// <summary>
    /// The saved notes, or the template when the folder has none yet.
    /// </summary>
    public static string ReadCurrent(string folder)
    {
        string path = NotesPath(folder);
        return File.Exists(path) ? File.ReadAllText(path).Replace("\r\n", "\n") : Template;
    }

    public static bool SavedThisRun(string folder) => SavedFolders.Contains(Path.GetFullPath(folder));

    /// <summary>
    /// True when nothing but white space follows "Next Session:", or the heading is gone.
    /// </summary>
    public static bool NextSessionIsEmpty(string notes)
    {
        int heading = notes.IndexOf(NextSessionHeading, StringComparison.OrdinalIgnoreCase);
        if (heading < 0) return true;
        return string.IsNullOrWhiteSpace(notes.Substring(heading + NextSessionHeading.Length));
    }

    /// <summary>
    /// Setting Text resets formatting, so the whole text gets the UI font again.
    /// </summary>
    public static void ApplyReadableFont(RichTextBox editor)
    {
        editor.SelectAll();
        editor.SelectionFont = UiStyle.Text;
        editor.Select(0, 0);
    }
}
