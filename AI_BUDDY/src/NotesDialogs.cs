/*
 * Dialogs of the close bar: Email notes mails a project's session notes over SMTP with the mail
 * settings kept in AppSettings; Send to AI types text into the chosen AI tabs.
 */
using System.Net.Mail;

namespace AI_BUDDY;

internal sealed class EmailNotesDialog : Form
{
    private readonly AppSettings _settings;
    private readonly string _folder;
    private readonly string _notes;
    private readonly TextBox _to = new() { Name = "txtEmailTo" };
    private readonly TextBox _from = new() { Name = "txtEmailFrom" };
    private readonly TextBox _host = new() { Name = "txtSmtpHost" };
    private readonly NumericUpDown _port = new() { Name = "nudSmtpPort", Minimum = 1, Maximum = 65535 };

    public EmailNotesDialog(AppSettings settings, string folder, string notes)
    {
        _settings = settings;
        _folder = folder;
        _notes = notes;
        Text = "Email notes - " + ProjectSettings.NameOf(folder);
        Font = UiStyle.Text;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = false;
        MaximizeBox = false;
        ClientSize = new Size(900, 700);
        _to.Text = settings.EmailTo ?? "";
        _from.Text = settings.EmailFrom ?? "";
        _host.Text = settings.SmtpHost ?? "";
        _port.Value = settings.SmtpPort;
        TableLayoutPanel fields = new() { Dock = DockStyle.Top, ColumnCount = 2, RowCount = 4, Height = 220, Padding = new Padding(12) };
        fields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 200f));
        fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        for (int row = 0; row < 4; row++) fields.RowStyles.Add(new RowStyle(SizeType.Percent, 25f));
        foreach ((string label, Control box) in new (string, Control)[] { ("To", _to), ("From", _from), ("SMTP server", _host), ("Port", _port) })
        {
            box.Dock = DockStyle.Fill;
            fields.Controls.Add(new Label { Text = label, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft });
            fields.Controls.Add(box);
        }
        TextBox preview = new() { Name = "txtEmailNotes", Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Text = notes.Replace("\n", Environment.NewLine) };
        Button send = new() { Name = "btnSendEmail", Text = "Send", Dock = DockStyle.Right, Width = 180 };
        send.Click += (_, _) => Send();
        Button cancel = new() { Name = "btnCancelEmail", Text = "Cancel", Dock = DockStyle.Right, Width = 180, DialogResult = DialogResult.Cancel };
        Panel buttons = new() { Dock = DockStyle.Bottom, Height = 68, Padding = new Padding(12) };
        buttons.Controls.Add(send);
        buttons.Controls.Add(cancel);
        Controls.Add(preview);
        Controls.Add(fields);
        Controls.Add(buttons);
        CancelButton = cancel;
    }

    /// <summary>
    /// Keeps the mail settings for next time, then sends; a failure is shown and the dialog stays.
    /// </summary>
    private void Send()
    {
        _settings.EmailTo = _to.Text.Trim();
        _settings.EmailFrom = _from.Text.Trim();
        _settings.SmtpHost = _host.Text.Trim();
        _settings.SmtpPort = (int)_port.Value;
        _settings.Save();
        try
        {
            using MailMessage message = new(_settings.EmailFrom, _settings.EmailTo,
                "Session notes - " + ProjectSettings.NameOf(_folder), _folder + Environment.NewLine + Environment.NewLine + _notes);
            using SmtpClient client = new(_settings.SmtpHost, _settings.SmtpPort);
            client.Send(message);
        }
        catch (Exception ex)
        {
            BigDialog.Show(this, "Could not send the notes:\n" + ex.Message, RevisionHistory.TitleBar);
            return;
        }
        DialogResult = DialogResult.OK;
    }
}

internal sealed class SendDialog : Form
{
    private readonly List<ConsoleSessionHost> _alive;
    private readonly CheckedListBox _tabs = new() { Name = "lstSendTabs", Dock = DockStyle.Top, Height = 160, CheckOnClick = true };
    private readonly TextBox _text = new() { Name = "txtSendText", Dock = DockStyle.Fill, Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical };

    public SendDialog(List<ConsoleSessionHost> alive, ConsoleSessionHost? shown, Func<string> notes)
    {
        _alive = alive;
        Text = "Send to AI";
        Font = UiStyle.Text;
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new Size(900, 600);
        foreach (ConsoleSessionHost session in alive) _tabs.Items.Add(session.SessionId + " " + session.TabLabel, session == shown);
        Button addNotes = new() { Name = "btnSendNotes", Text = "Add session notes", Dock = DockStyle.Left, Width = 260 };
        addNotes.Click += (_, _) => _text.AppendText(notes().Replace("\n", Environment.NewLine));
        Button send = new() { Name = "btnSend", Text = "Send", Dock = DockStyle.Right, Width = 180 };
        send.Click += (_, _) => Send();
        Panel buttons = new() { Dock = DockStyle.Bottom, Height = 68, Padding = new Padding(12) };
        buttons.Controls.Add(addNotes);
        buttons.Controls.Add(send);
        Controls.Add(_text);
        Controls.Add(_tabs);
        Controls.Add(buttons);
    }

    /// <summary>
    /// Types the text, with Enter, into every checked tab; a tab that cannot take it is named.
    /// </summary>
    private void Send()
    {
        string text = _text.Text.Trim();
        if (text.Length == 0 || _tabs.CheckedIndices.Count == 0)
        {
            BigDialog.Show(this, "Choose at least one tab and write the text to send.", RevisionHistory.TitleBar);
            return;
        }
        List<string> failed = _tabs.CheckedIndices.Cast<int>().Select(index => _alive[index])
            .Where(session => !session.SendText(text, true)).Select(session => session.TabLabel).ToList();
        if (failed.Count > 0) BigDialog.Show(this, "Could not type into " + string.Join(", ", failed) + ".", RevisionHistory.TitleBar);
        DialogResult = DialogResult.OK;
    }
}
