/*
 * Dialogs of the close bar: Email notes mails a project's session notes; Send to AI types text into
 * chosen AI tabs.
 */
namespace AI_BUDDY;

// TODO(issue 5): the SMTP form is not written yet.
internal sealed class EmailNotesDialog : Form
{
    public EmailNotesDialog(AppSettings settings, string folder, string notes)
    {
        Text = "Email notes";
    }
}

// TODO(issue 5): the tab list and text box are not written yet.
internal sealed class SendDialog : Form
{
    public SendDialog(List<ConsoleSessionHost> alive, ConsoleSessionHost? shown, Func<string> notes)
    {
        Text = "Send to AI";
    }
}
