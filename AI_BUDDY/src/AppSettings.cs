/*
 * The per-user settings of AI_BUDDY, kept as JSON in AI_BUDDY\settings.json under the user's
 * application data folder. Load reads it once at start; every change is followed by Save, so the
 * file follows each user action. A missing or unreadable file gives the defaults.
 */
using System.Text.Json;

namespace AI_BUDDY;

internal sealed class AppSettings
{
    /// <summary>
    /// The recent list keeps at most this many folders, most recent first.
    /// </summary>
    private const int MaxRecentFolders = 20;

    public static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AI_BUDDY", "settings.json");

    public List<string> RecentFolders { get; set; } = new();
    public List<string> TrustedFolders { get; set; } = new();
    public string? LastNewProjectRoot { get; set; }
    public string? LastProviderId { get; set; }
    public int CapturedConsoleFontPoints { get; set; } = 16;
    public int RecentSplitterDistance { get; set; }
    public bool SetupOffered { get; set; }
    public int WindowLeft { get; set; }
    public int WindowTop { get; set; }
    public int WindowWidth { get; set; }
    public int WindowHeight { get; set; }
    public int WindowState { get; set; }
    /// <summary>Mail settings of Email notes.</summary>
    public string? EmailTo { get; set; }
    public string? EmailFrom { get; set; }
    public string? SmtpHost { get; set; }
    public int SmtpPort { get; set; } = 25;
    /// <summary>The loopback port the buddy tool sends its commands to (MessageServer).</summary>
    public int MessagePort { get; set; } = 47620;

    public static AppSettings Load()
    {
        try
        {
            if (File.Exists(FilePath))
                return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(FilePath)) ?? new AppSettings();
        }
        catch (Exception ex)
        {
            AppLog.Write("settings-log.txt", "load fail " + ex.Message);
        }
        return new AppSettings();
    }

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
    }

    /// <summary>
    /// The console font comes in 16, 18, 20 and 28 points; any other size goes up to the next of
    /// these, and anything above 20 becomes 28.
    /// </summary>
    public static int NormalizeFontPoints(int points)
    {
        if (points <= 16) return 16;
        if (points <= 18) return 18;
        if (points <= 20) return 20;
        return 28;
    }

    /// <summary>
    /// Moves the folder to the top of the recent list, ignoring case, and drops the oldest past 20.
    /// </summary>
    public void RememberFolder(string folder)
    {
        RemoveFolder(folder);
        RecentFolders.Insert(0, folder);
        if (RecentFolders.Count > MaxRecentFolders) RecentFolders.RemoveRange(MaxRecentFolders, RecentFolders.Count - MaxRecentFolders);
    }

    public void RemoveFolder(string folder)
    {
        RecentFolders.RemoveAll(existing => string.Equals(existing, folder, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// A folder is trusted when it is a trusted folder or lies below one.
    /// </summary>
    public bool IsTrusted(string folder)
    {
        string full = Path.GetFullPath(folder).TrimEnd('\\', '/');
        return TrustedFolders.Any(trusted =>
        {
            string root = Path.GetFullPath(trusted).TrimEnd('\\', '/');
            return string.Equals(full, root, StringComparison.OrdinalIgnoreCase)
                || full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        });
    }
}
