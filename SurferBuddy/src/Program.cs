using System;
using System.Windows.Forms;

namespace SurferBuddy
{
    internal static class Program
    {
        /// <summary>
        /// frmMain is built first so that the splash can read its loading status; it loads its
        /// parts when it is first shown, and the splash closes itself once that is done.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            frmMain form = new frmMain();
            new SplashScreenForm().Show();
            Application.Run(form);
        }
    }
}
