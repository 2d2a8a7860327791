namespace SurferBuddy
{
    /// <summary>
    /// A progress dialog for a job on a worker thread: the worker sets Value and Description and
    /// closes it; the dialog shows them on its own thread.
    /// </summary>
    public class Progressor : Form
    {
        public ProgressBar progressBar;
        public Label labelDescription;

        public Progressor()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(520, 90);
            labelDescription = new Label { Location = new Point(12, 12), Size = new Size(496, 28), AutoEllipsis = true };
            progressBar = new ProgressBar { Location = new Point(12, 48), Size = new Size(496, 24) };
            Controls.Add(labelDescription);
            Controls.Add(progressBar);
        }

        public void Initialize(string title, int max)
        {
            // The title brings a caption, which takes its height from the client area.
            Text = title;
            ClientSize = new Size(520, 90);
            progressBar.Maximum = max;
        }

        public int Value
        {
            set { OnOwnThread(() => progressBar.Value = Math.Min(value, progressBar.Maximum)); }
        }

        public string Description
        {
            set { OnOwnThread(() => labelDescription.Text = value); }
        }

        private void OnOwnThread(Action action)
        {
            if (InvokeRequired)
            {
                BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
