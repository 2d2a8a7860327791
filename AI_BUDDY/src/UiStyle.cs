/*
 * The large, readable look shared by every AI_BUDDY screen: one text font, given to the controls
 * and to the buttons of pages built later.
 */
namespace AI_BUDDY;

internal static class UiStyle
{
    public static readonly Font Text = new("Segoe UI", 14F, FontStyle.Regular, GraphicsUnit.Point);

    /// <summary>
    /// Gives every button under the control the text font; other controls keep the font they were
    /// built with, so console and log fonts stay as they are.
    /// </summary>
    public static void ApplyTo(Control control)
    {
        if (control is Button) control.Font = Text;
        foreach (Control child in control.Controls) ApplyTo(child);
    }
}

internal static class RevisionHistory
{
    public static string TitleBar => "AI_BUDDY";
}

internal static class AppLog
{
    public static string Folder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AI_BUDDY", "logs");

    /// <summary>
    /// Appends one time-stamped line; a log that cannot be written is skipped.
    /// </summary>
    public static void Write(string logFile, string line)
    {
        try
        {
            Directory.CreateDirectory(Folder);
            File.AppendAllText(Path.Combine(Folder, logFile), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + line + Environment.NewLine);
        }
        catch (Exception)
        {
        }
    }
}
