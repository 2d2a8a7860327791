namespace AI_BUDDY;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.Run(new Form { Text = RevisionHistory.TitleBar, Size = new Size(1500, 1050), Controls = { new AiBuddyControl { Dock = DockStyle.Fill } } });
    }
}
