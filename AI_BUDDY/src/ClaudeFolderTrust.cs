/*
 * Marks a folder as trusted in Claude Code's user config by setting hasTrustDialogAccepted on its
 * projects entry; every other setting in the file is kept. Ensure reads the whole JSON and finds
 * or adds the entry. It writes the result through a temporary file and retries when any step
 * throws.
 */
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace AI_BUDDY;

// Edits ~/.claude.json to check off the one-time "do you trust this folder?"
// prompt for a folder handed to Claude Code, so no person has to answer it.
internal static class ClaudeFolderTrust
{
    private static string ConfigPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".claude.json");

    /// <summary>
    /// Full path with trailing slashes removed and forward slashes; letter case is kept. Example:
    /// C:\Work\Proj\ becomes C:/Work/Proj.
    /// </summary>
    private static string KeyFor(string folder)
        => Path.GetFullPath(folder).TrimEnd('\\', '/').Replace('\\', '/');

    // Returns null once the folder is trusted, or a short reason when the
    // file could not be written.
    public static string? Ensure(string folder)
    {
        string key = KeyFor(folder);
        // Four tries 150 ms apart. The first three failures sleep and retry; the fourth returns
        // its message.
        const int Attempts = 4;
        for (int attempt = 0; attempt < Attempts; attempt++)
        {
            try
            {
                string path = ConfigPath;
                JsonObject root = File.Exists(path)
                    ? (JsonNode.Parse(File.ReadAllText(path)) as JsonObject ?? new JsonObject())
                    : new JsonObject();
                if (root["projects"] is not JsonObject projects)
                    root["projects"] = projects = new JsonObject();

                JsonObject? entry = null;
                // Existing keys match ignoring case and a trailing slash, so an entry written in
                // another form is reused rather than duplicated.
                foreach (KeyValuePair<string, JsonNode?> pair in projects)
                {
                    if (string.Equals(pair.Key.TrimEnd('/'), key, StringComparison.OrdinalIgnoreCase))
                    {
                        entry = pair.Value as JsonObject;
                        break;
                    }
                }
                // Already trusted: returns without rewriting the file.
                if (entry?["hasTrustDialogAccepted"]?.GetValue<bool>() == true)
                    return null;

                if (entry is null)
                    projects[key] = entry = new JsonObject();
                entry["hasTrustDialogAccepted"] = true;
                string text = root.ToJsonString(new JsonSerializerOptions
                {
                    WriteIndented = true,
                    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                });

                // The new text goes to a side file that is then moved over the config, so the
                // config is replaced in one move rather than rewritten in place.
                string tempPath = path + ".sbtrust.tmp";
                File.WriteAllText(tempPath, text);
                File.Move(tempPath, path, overwrite: true);
                return null;
            }
            catch (Exception) when (attempt < Attempts - 1)
            {
                Thread.Sleep(150);
            }
            catch (Exception e)
            {
                return "Could not mark " + key + " trusted for Claude: " + e.Message;
            }
        }
        return null;
    }
}
