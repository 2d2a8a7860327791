/*
 * A tab that edits one text file, such as an SOP, AGENTS.md or Project_AI_Settings.md. A file that
 * does not exist yet starts from the template and is created on the first save. The tab title
 * shows * while there are unsaved edits; Ctrl+S or the Save button writes them.
 */
namespace AI_BUDDY;

internal sealed class FileEditorTab : TabPage
{
    private readonly string _title;
    private readonly RichTextBox _editor;
    private readonly Button _save;
    private bool _loading;
    private bool _dirty;

    public string FilePath { get; }

    /// <summary>
    /// template null loads the file; otherwise the template text is shown for a new file.
    /// </summary>
    public FileEditorTab(string fullPath, string title, string? template)
    {
        FilePath = fullPath;
        _title = title;
        Name = "tabEditor";
        Padding = new Padding(12);
        UseVisualStyleBackColor = true;
        Label pathLabel = new() { Name = "lblEditorPath", Text = fullPath, Dock = DockStyle.Fill, AutoEllipsis = true, TextAlign = ContentAlignment.MiddleLeft, Font = UiStyle.Text };
        _save = new Button { Name = "btnSaveEditor", Text = "Save", Dock = DockStyle.Right, Width = 180, Enabled = false, Font = UiStyle.Text };
        _save.Click += (_, _) => Save();
        Panel bar = new() { Dock = DockStyle.Top, Height = 60, Padding = new Padding(0, 0, 0, 8) };
        bar.Controls.Add(pathLabel);
        bar.Controls.Add(_save);
        _editor = new RichTextBox
        {
            Name = "rtfEditor",
            Dock = DockStyle.Fill,
            AcceptsTab = true,
            DetectUrls = false,
            HideSelection = false,
            WordWrap = true,
            Font = UiStyle.Text
        };
        _editor.TextChanged += (_, _) =>
        {
            if (_loading) return;
            _dirty = true;
            UpdateChrome();
        };
        _editor.KeyDown += (_, keyArgs) =>
        {
            if (keyArgs.KeyData != (Keys.Control | Keys.S)) return;
            Save();
            keyArgs.SuppressKeyPress = true;
        };
        Controls.Add(_editor);
        Controls.Add(bar);
        _loading = true;
        _editor.Text = template ?? File.ReadAllText(fullPath).Replace("\r\n", "\n");
        _loading = false;
        UpdateChrome();
    }

    public void FocusEditor() => _editor.Focus();

    /// <summary>
    /// Writes the text with Windows line breaks, creating the folder; a failed write is shown and
    /// keeps the edits unsaved.
    /// </summary>
    public bool Save()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.WriteAllText(FilePath, _editor.Text.Replace("\n", Environment.NewLine));
        }
        catch (Exception ex)
        {
            BigDialog.Show(this, "Could not save " + FilePath + ":\n" + ex.Message, RevisionHistory.TitleBar);
            return false;
        }
        _dirty = false;
        UpdateChrome();
        return true;
    }

    /// <summary>
    /// True when the tab may close: no edits, edits discarded with No, or saved with Yes.
    /// </summary>
    public bool ConfirmClose()
    {
        if (!_dirty) return true;
        if (!BigDialog.AskYesNo(this, "Save changes to " + FilePath + "?", RevisionHistory.TitleBar)) return true;
        return Save();
    }

    private void UpdateChrome()
    {
        Text = _dirty ? _title + " *" : _title;
        _save.Enabled = _dirty;
    }
}
