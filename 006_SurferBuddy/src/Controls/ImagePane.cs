using CustomTools;

namespace SurferBuddy.Controls
{
    /// <summary>A scrollable, zoomable picture with a watermark; Rotate turns it.</summary>
    public class ImagePane : ScrollableImagePanelWithWaterMark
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
