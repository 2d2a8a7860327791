namespace SurferBuddy
{
    /// <summary>
    /// Until the browser panel (issue 8) joins frmMain as its ChromBrowser: no browser is shown, so
    /// its address is empty. frmMain's own ChromBrowser, once there, is used instead of this
    /// extension; then this file goes.
    /// </summary>
    public static class ChromBrowserUntilIssue8
    {
        public class NoBrowser
        {
            public string Url { get { return ""; } }
        }

        extension(frmMain form)
        {
            public NoBrowser ChromBrowser => new NoBrowser();
        }
    }
}
