namespace SurferBuddy.Controls
{
    /// <summary>The browser's flat image buttons.</summary>
    public class KButton : Button
    {
    }
}
