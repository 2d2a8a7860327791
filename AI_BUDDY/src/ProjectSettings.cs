/*
 * Reads Project_AI_Settings.md in a project folder: lines of "Key: value" naming the project, its
 * engineering manager AI and chat file, and, for a master project, a "Children:" list of child
 * project folders, one "- [provider:] folder" line each, relative to the master folder. A child
 * project names its master with "Master: folder". Lines starting with # are headings and ignored.
 *
 *   Name: Rover
 *   Manager: claude
 *   Chat: AI_CHAT.md
 *   Children:
 *   - grok: ../RoverArm
 *   - ../RoverBase
 */
namespace AI_BUDDY;

internal sealed class ProjectSettings
{
    public const string FileName = "Project_AI_Settings.md";

    public string Folder { get; private set; } = "";
    public string Name { get; private set; } = "";
    /// <summary>The provider id of the engineering manager AI.</summary>
    public string? Manager { get; private set; }
    public string? ChatFile { get; private set; } = "AI_CHAT.md";
    public string? MasterFolder { get; private set; }
    public List<ProjectChild> Children { get; } = new();
    public bool IsMaster => Children.Count > 0;
    public string ChatPath => Path.GetFullPath(Path.Combine(Folder, ChatFile ?? "AI_CHAT.md"));

    public static string FilePath(string folder) => Path.Combine(folder, FileName);

    public static string NameOf(string folder)
    {
        string name = Path.GetFileName(folder.TrimEnd('\\', '/'));
        return string.IsNullOrEmpty(name) ? folder : name;
    }

    /// <summary>
    /// Null when no folder is given or it holds no settings file.
    /// </summary>
    public static ProjectSettings? Load(string? folder)
    {
        if (string.IsNullOrWhiteSpace(folder) || !File.Exists(FilePath(folder))) return null;
        string fullFolder = Path.GetFullPath(folder);
        ProjectSettings settings = new() { Folder = fullFolder, Name = NameOf(fullFolder) };
        bool inChildren = false;
        foreach (string rawLine in File.ReadAllLines(FilePath(folder)))
        {
            string line = rawLine.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            if (inChildren && (line.StartsWith("-") || line.StartsWith("*")))
            {
                settings.Children.Add(ProjectChild.Parse(line.Substring(1).Trim(), fullFolder));
                continue;
            }
            inChildren = false;
            int colon = line.IndexOf(':');
            if (colon < 0) continue;
            string key = line.Substring(0, colon).Trim().ToLowerInvariant();
            string value = line.Substring(colon + 1).Trim();
            switch (key)
            {
                case "name": if (value.Length > 0) settings.Name = value; break;
                case "manager": settings.Manager = value.Length > 0 ? value : null; break;
                case "chat": if (value.Length > 0) settings.ChatFile = value; break;
                case "master": settings.MasterFolder = value.Length > 0 ? Path.GetFullPath(Path.Combine(fullFolder, value)) : null; break;
                case "children": inChildren = true; break;
            }
        }
        return settings;
    }
}

internal sealed class ProjectChild
{
    public string Folder { get; private set; } = "";
    /// <summary>The provider id used when the child's own settings name no manager; may be empty.</summary>
    public string FallbackProvider { get; private set; } = "";

    /// <summary>
    /// "grok: ../Arm" or "../Arm". A one-letter word before the colon is a drive letter, not a
    /// provider.
    /// </summary>
    public static ProjectChild Parse(string entry, string masterFolder)
    {
        string provider = "";
        int colon = entry.IndexOf(':');
        if (colon > 1 && entry.Substring(0, colon).All(char.IsLetterOrDigit))
        {
            provider = entry.Substring(0, colon);
            entry = entry.Substring(colon + 1).Trim();
        }
        return new ProjectChild { Folder = Path.GetFullPath(Path.Combine(masterFolder, entry)), FallbackProvider = provider };
    }
}
