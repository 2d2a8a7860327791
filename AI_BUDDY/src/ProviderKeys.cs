/*
 * API keys of the providers that need one, kept per user in AI_BUDDY\keys.json under the
 * application data folder. KeyDialog asks for a missing key before a launch and from the Setup tab.
 */
using System.Text.Json;

namespace AI_BUDDY;

internal static class ProviderKeys
{
    private static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AI_BUDDY", "keys.json");

    private static Dictionary<string, string> ReadAll()
    {
        try
        {
            if (File.Exists(FilePath))
                return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new();
        }
        catch (Exception ex)
        {
            AppLog.Write("settings-log.txt", "keys load fail " + ex.Message);
        }
        return new();
    }

    public static bool Has(string providerId) => Get(providerId) != null;

    public static string? Get(string providerId)
    {
        return ReadAll().TryGetValue(providerId, out string? key) && key.Trim().Length > 0 ? key.Trim() : null;
    }

    public static void Set(string providerId, string key)
    {
        Dictionary<string, string> keys = ReadAll();
        keys[providerId] = key.Trim();
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(keys));
    }
}

internal static class KeyDialog
{
    /// <summary>
    /// Asks for the provider's key and saves it; false when cancelled or left empty.
    /// </summary>
    public static bool Ask(IWin32Window owner, IAiProvider provider)
    {
        using Form dialog = new()
        {
            Text = provider.DisplayName + " key",
            Font = UiStyle.Text,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            StartPosition = FormStartPosition.CenterParent,
            MinimizeBox = false,
            MaximizeBox = false,
            ClientSize = new Size(760, 200)
        };
        Label prompt = new() { Text = provider.DisplayName + " needs its " + provider.ApiKeyName + ":", Location = new Point(16, 16), Size = new Size(728, 40) };
        TextBox keyBox = new() { Name = "txtKey", UseSystemPasswordChar = true, Location = new Point(16, 64), Width = 728 };
        Button ok = new() { Name = "btnOk", Text = "Save", DialogResult = DialogResult.OK, Location = new Point(444, 130), Size = new Size(140, 52) };
        Button cancel = new() { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(604, 130), Size = new Size(140, 52) };
        dialog.Controls.AddRange(new Control[] { prompt, keyBox, ok, cancel });
        dialog.AcceptButton = ok;
        dialog.CancelButton = cancel;
        if (dialog.ShowDialog(owner) != DialogResult.OK || keyBox.Text.Trim().Length == 0) return false;
        ProviderKeys.Set(provider.Id, keyBox.Text);
        return true;
    }
}
