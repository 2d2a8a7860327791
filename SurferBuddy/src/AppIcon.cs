/*
 * Supplies the application icon, loaded once from the embedded resource or, when that resource is
 * absent, from the executable's associated icon.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SurferBuddy
{
    internal static class AppIcon
    {
        private static Icon _value;

        public static Icon Value
        {
            get
            {
                if (_value == null)
                {
                    using (Stream stream = typeof(AppIcon).Assembly.GetManifestResourceStream("SurferBuddy.SurferBuddyPro.ico"))
                    {
                        _value = stream != null ? new Icon(stream) : Icon.ExtractAssociatedIcon(Application.ExecutablePath);
                    }
                }
                return _value;
            }
        }

        public static Icon Small
        {
            // Each call makes a new Icon at the system small-icon size, which the caller owns and
            // should dispose.
            get { return new Icon(Value, SystemInformation.SmallIconSize); }
        }
    }
}
