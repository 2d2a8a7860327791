[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SurferBuddy.Tests")]

namespace AI_BUDDY;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.Run(MainWindow());
    }

    /// <summary>
    /// AI_BUDDY's own window: the control fills it and, not being hosted in a tab, handles the
    /// window's closing itself.
    /// </summary>
    internal static Form MainWindow() => new() { Text = RevisionHistory.TitleBar, Size = new Size(1500, 1050), Controls = { new AiBuddyControl { Dock = DockStyle.Fill } } };
}
