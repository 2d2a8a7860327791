using System;
using System.Drawing;
using System.Windows.Forms;

namespace SurferBuddy
{
    /// <summary>
    /// A small calendar window: the day clicked goes to DateSelected as MM/dd/yyyy, and
    /// the window closes.
    /// </summary>
    public class DatePicker : Form
    {
        public delegate void stringDelegate(string date);
        public stringDelegate DateSelected;

        public MonthCalendar calendar;

        public DatePicker()
        {
            calendar = new MonthCalendar { MaxSelectionCount = 1, Location = new Point(0, 0) };
            calendar.DateSelected += (s, e) => Choose(e.Start);
            Controls.Add(calendar);
            ClientSize = calendar.Size;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            TopMost = true;
            Text = "Date";
        }

        public void Choose(DateTime date)
        {
            DateSelected?.Invoke(date.ToString("MM/dd/yyyy"));
            Close();
        }
    }
}
