namespace SurferBuddy.Controls
{
    /// <summary>
    /// QuickView's and the web part form's image view: CustomTools' scrollable image panel with its
    /// watermark, whose rotation these callers name Rotate.
    /// </summary>
    public class ImagePane : CustomTools.ScrollableImagePanelWithWaterMark
    {
        public ImagePane()
        {
            // Scaled with the form it sits on, not again by the font the form hands down.
            AutoScaleMode = AutoScaleMode.Inherit;
        }

        public float Rotate
        {
            get { return ROTATION; }
            set { ROTATION = value; }
        }
    }
}
