/*
 * Keeps Windows Terminal's default profile font at the size chosen for AI windows, so consoles that
 * open in Windows Terminal match the captured ones. Without Windows Terminal's settings file it
 * does nothing.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace AI_BUDDY;

internal static class WindowsTerminalFont
{
    private static string SettingsPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "Packages", "Microsoft.WindowsTerminal_8wekyb3d8bbwe", "LocalState", "settings.json");

    /// <summary>
    /// Sets profiles.defaults.font.size; false when there is no settings file or it cannot be
    /// changed.
    /// </summary>
    public static bool TryEnsureProfile(int points)
    {
        try
        {
            if (!File.Exists(SettingsPath)) return false;
            if (JsonNode.Parse(File.ReadAllText(SettingsPath), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }) is not JsonObject root) return false;
            if (root["profiles"] is not JsonObject profiles) root["profiles"] = profiles = new JsonObject();
            if (profiles["defaults"] is not JsonObject defaults) profiles["defaults"] = defaults = new JsonObject();
            if (defaults["font"] is not JsonObject font) defaults["font"] = font = new JsonObject();
            if (font["size"]?.GetValue<int>() == points) return true;
            font["size"] = points;
            File.WriteAllText(SettingsPath, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            return true;
        }
        catch (Exception ex)
        {
            AppLog.Write("settings-log.txt", "terminal font fail " + ex.Message);
            return false;
        }
    }
}
