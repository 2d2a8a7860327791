/*
 * Message and yes/no boxes in the large UI font, sized to their text.
 */
namespace AI_BUDDY;

/// <summary>
/// Show and AskYesNo both go through Run, which builds a fixed-border dialog, shows it modally over
/// the owner and returns the button's result; Show ignores that result.
/// </summary>
internal static class BigDialog
{
    public static void Show(IWin32Window owner, string text, string title)
    {
        Run(owner, text, title, false);
    }

    public static bool AskYesNo(IWin32Window owner, string text, string title)
    {
        return Run(owner, text, title, true) == DialogResult.Yes;
    }

    private static DialogResult Run(IWin32Window owner, string text, string title, bool yesNo)
    {
        using Form dialog = new()
        {
            Text = title,
            Font = UiStyle.Text,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            StartPosition = FormStartPosition.CenterParent,
            MinimizeBox = false,
            MaximizeBox = false,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Padding = new Padding(0, 0, 16, 16)
        };
        // A maximum width of 1000 with height 0 wraps long text at 1000 px while the height grows
        // freely.
        Label message = new() { Name = "lblMessage", Text = text, AutoSize = true, MaximumSize = new Size(1000, 0), Location = new Point(16, 16) };
        FlowLayoutPanel buttons = new() { AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
        // The panel fills right to left, so No is added first to sit rightmost, with Yes to its
        // left.
        foreach ((string name, string caption, DialogResult result) in yesNo
            ? new[] { ("btnNo", "No", DialogResult.No), ("btnYes", "Yes", DialogResult.Yes) }
            : new[] { ("btnOk", "OK", DialogResult.OK) })
        {
            Button button = new() { Name = name, Text = caption, DialogResult = result, Size = new Size(140, 52) };
            buttons.Controls.Add(button);
            // Enter picks Yes and Escape picks No; a lone OK button serves as both.
            if (result != DialogResult.No) dialog.AcceptButton = button;
            if (result != DialogResult.Yes) dialog.CancelButton = button;
        }
        dialog.Controls.Add(message);
        dialog.Controls.Add(buttons);
        Size textSize = message.PreferredSize;
        // Buttons sit 24 px below the text, right-aligned with it but never left of 16: text 500
        // px wide and buttons 290 px wide give x = 226.
        buttons.Location = new Point(Math.Max(16, 16 + textSize.Width - buttons.PreferredSize.Width), 16 + textSize.Height + 24);
        return dialog.ShowDialog(owner);
    }
}
