namespace SurferBuddy.PreviewControls
{
    /// <summary>
    /// The host of an editor page open in a QuickView web view: QuickViewPanel hands it the page's
    /// messages and asks it before the page is left or closed.
    /// </summary>
    public interface IQuickViewEditor
    {
        /// <summary>The page holds changes that are not saved.</summary>
        bool PageDirty { get; }

        /// <summary>A build started from the page is still running.</summary>
        bool BuildRunning { get; }

        /// <summary>Handles one message from the page; false leaves it to the caller.</summary>
        bool HandleMessage(string json);
    }
}
