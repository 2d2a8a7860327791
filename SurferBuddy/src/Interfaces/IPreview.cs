namespace SurferBuddy.Interfaces
{
    /// <summary>
    /// A control that shows a file: the old preview classes beside RenderSettings.
    /// </summary>
    public interface IPreview
    {
        void Preview(string path);
    }
}
