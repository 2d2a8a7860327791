/*
 * Gets a file's small or large icon from the Windows shell through SHGetFileInfo and returns an
 * Icon the caller owns. Each path copies the shell's native icon into a new Icon, then frees the
 * native handle with DestroyIcon. When the shell gives no handle, an embedded unknown-file bitmap
 * becomes a 16×16 icon the same way.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;

namespace SurferBuddy
{
    public class ShellIcon
    {
        public ShellIcon()
        {
        }

        /// <summary>
        /// Field order and the fixed string sizes 260 and 80 must match the native structure, since
        /// Marshal.SizeOf(info) is passed as its size.
        /// </summary>
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public IntPtr iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        private class Win32
        {
            /// <summary>
            /// Flags are combined with OR: 0x100 | 0x1 = 0x101 asks for the small icon. The large
            /// flag is 0, so 0x100 alone gives the large one.
            /// </summary>
            public const uint SHGFI_ICON = 0x100;
            public const uint SHGFI_LARGEICON = 0x0;    // 'Large icon
            public const uint SHGFI_SMALLICON = 0x1;    // 'Small icon

            [DllImport("shell32.dll")]
            public static extern IntPtr SHGetFileInfo(string pszPath,
                                                  uint dwFileAttributes,
                                                  ref SHFILEINFO psfi,
                                                  uint cbSizeFileInfo,
                                                  uint uFlags);

            [DllImport("user32.dll", SetLastError = true)]
            public static extern bool DestroyIcon(IntPtr hIcon);
        }


        public static System.Drawing.Icon GetSmallIcon(string fileName)
        {
            ShellIcon.SHFILEINFO info = new ShellIcon.SHFILEINFO();

            // The return value is ignored; success is judged only by hIcon, which stays zero in
            // the freshly zeroed struct if the call fills nothing in.
            ShellIcon.Win32.SHGetFileInfo(fileName, 0, ref info,
                (uint)System.Runtime.InteropServices.Marshal.SizeOf(info),
                ShellIcon.Win32.SHGFI_ICON | ShellIcon.Win32.SHGFI_SMALLICON);

            if (info.hIcon == IntPtr.Zero)
            {
                return OwnedIconFromBitmap(CustomTools.Properties.Resources.file_unknown_icon);
            }

            try
            {
                // Icon.FromHandle does not take ownership, so the handle is copied into a new
                // 16×16 Icon before finally destroys it.
                using (Icon icon = Icon.FromHandle(info.hIcon))
                {
                    return new Icon(icon, 16, 16);
                }
            }
            catch
            {
                return OwnedIconFromBitmap(CustomTools.Properties.Resources.file_unknown_icon);
            }
            finally
            {
                ShellIcon.Win32.DestroyIcon(info.hIcon);
            }
        }

        private static System.Drawing.Icon OwnedIconFromBitmap(System.Drawing.Bitmap source)
        {
            using (System.Drawing.Bitmap sized = new System.Drawing.Bitmap(source, new System.Drawing.Size(16, 16)))
            {
                // GetHicon makes a native icon that must be freed with DestroyIcon; the copy taken
                // first stays valid. Large-icon fallbacks are also 16×16.
                IntPtr hIcon = sized.GetHicon();
                try
                {
                    using (Icon icon = Icon.FromHandle(hIcon))
                    {
                        return new Icon(icon, 16, 16);
                    }
                }
                finally
                {
                    ShellIcon.Win32.DestroyIcon(hIcon);
                }
            }
        }

        public static System.Drawing.Icon GetLargeIcon(string fileName)
        {
            ShellIcon.SHFILEINFO info = new ShellIcon.SHFILEINFO();

            ShellIcon.Win32.SHGetFileInfo(fileName, 0, ref info,
                (uint)System.Runtime.InteropServices.Marshal.SizeOf(info),
                ShellIcon.Win32.SHGFI_ICON | ShellIcon.Win32.SHGFI_LARGEICON);

            if (info.hIcon == IntPtr.Zero)
            {
                return OwnedIconFromBitmap(CustomTools.Properties.Resources.file_unknown_icon);
            }

            // As for the small icon, an owned copy is returned and the shell's handle destroyed.
            try
            {
                using (Icon icon = Icon.FromHandle(info.hIcon))
                {
                    // Keeps the shell's own size; with no catch here, a failed copy throws after
                    // finally frees the handle.
                    return new Icon(icon, icon.Size);
                }
            }
            finally
            {
                ShellIcon.Win32.DestroyIcon(info.hIcon);
            }
        }
    }
}
