using System;
using System.Drawing;
using System.Windows.Forms;

namespace SurferBuddy
{
    /// <summary>
    /// A small date window: OK (or Enter) hands the date to DateSelected as MM/dd/yyyy and closes
    /// the window. The date is typed or stepped, as Mono draws no days in a MonthCalendar.
    /// </summary>
    public class DatePicker : Form
    {
        public delegate void stringDelegate(string date);
        public stringDelegate DateSelected;

        public DateTimePicker date;

        public DatePicker()
        {
            date = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "MM/dd/yyyy", ShowUpDown = true, Dock = DockStyle.Top };
            Button ok = new Button { Text = "OK", Dock = DockStyle.Bottom };
            ok.Click += (s, e) => Choose(date.Value);
            Controls.Add(date);
            Controls.Add(ok);
            AcceptButton = ok;
            ClientSize = new Size(160, 56);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            TopMost = true;
            Text = "Date";
        }

        public void Choose(DateTime day)
        {
            DateSelected?.Invoke(day.ToString("MM/dd/yyyy"));
            Close();
        }
    }
}
