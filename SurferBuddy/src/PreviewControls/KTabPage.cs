using SurferBuddy.Controls;

namespace SurferBuddy.PreviewControls;

/// <summary>
/// In every KtabPage, it has two controls, one is chrome browser, the other one is button that derive from a control called KtabButton
/// </summary>
public class KTabPage
{
    /// <summary>
    /// Plain holder with public fields; both stay null until assigned.
    /// </summary>
    public KTabButton btn;
    public ChromePreview chrome;
}
