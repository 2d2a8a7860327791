/*
 * Builds a modal dialog with a question icon, the prompt, a text box and OK and Cancel, shows it,
 * and leaves the typed text in ResultValue for the caller to read after ShowDialog returns.
 */
namespace SurferBuddy.Controls
{
    /// <summary>Asks the user for one line of text; ResultValue holds what was typed.</summary>
    public static class InputBox
    {
        public enum Icon { QUESTION }
        public enum Buttons { OKCancel }
        /// <summary>
        /// Static, so one value is shared by every caller; each ShowDialog overwrites it.
        /// </summary>
        public static string ResultValue = "";

        public static DialogResult ShowDialog(string prompt, string title, Icon icon, Buttons buttons)
        {
            // The using block disposes the form and its controls, so the text is read before it
            // ends.
            using (Form box = new Form { Text = title, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(420, 120) })
            {
                TextBox textValue = new TextBox { Location = new Point(56, 48), Width = 352 };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(252, 84) };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(333, 84) };
                box.Controls.AddRange(new Control[] {
                    new PictureBox { Image = SystemIcons.Question.ToBitmap(), Location = new Point(12, 12), Size = new Size(32, 32) },
                    new Label { Text = prompt, Location = new Point(56, 12), Size = new Size(352, 32) },
                    textValue, ok, cancel });
                box.AcceptButton = ok;
                box.CancelButton = cancel;
                DialogResult result = box.ShowDialog();
                // Any close but OK, including the title bar's close, leaves ResultValue empty.
                ResultValue = result == DialogResult.OK ? textValue.Text : "";
                return result;
            }
        }
    }
}
