/*
 * Loads the library's embedded PNG images as bitmaps; file_unknown_icon creates a new Bitmap on
 * every read.
 */
using System.Drawing;

namespace CustomTools.Properties
{
    /// <summary>The library's images, embedded as files under Resources/.</summary>
    internal class Resources
    {
        internal static Bitmap file_unknown_icon
        {
            get { return Load("file_unknown_icon"); }
        }

        private static Bitmap Load(string name)
        {
            // "file_unknown_icon" is looked up as the resource
            // "CustomTools.Resources.file_unknown_icon.png".
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("CustomTools.Resources." + name + ".png"));
        }
    }
}
