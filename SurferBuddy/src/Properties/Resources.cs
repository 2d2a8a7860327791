/*
 * Serves the program's images by name: each property loads the embedded PNG whose resource name is
 * built from the string it passes to the one private Load helper. Nothing is cached, so every read
 * of a property decodes the stream again and returns a new Bitmap that the caller owns and should
 * dispose, as the splash screen does with its using blocks. Adding an image needs an embedded file
 * with the matching name and a property that passes exactly that name.
 */
using System.Drawing;

namespace SurferBuddy.Properties
{
    /// <summary>The program's images, embedded as files under Resources/.</summary>
    internal class Resources
    {
        /// <summary>
        /// These are expression-bodied properties, not stored fields: reading the same property
        /// twice yields two separate Bitmap objects. The string passed must match the embedded
        /// file's name letter for letter, since manifest resource lookup is case-sensitive.
        /// </summary>
        internal static Bitmap Alibre => Load("Alibre");
        internal static Bitmap Diptrace => Load("Diptrace");
        internal static Bitmap GeLogo => Load("GeLogo");
        internal static Bitmap OpenCSVFiles => Load("OpenCSVFiles");
        internal static Bitmap PickFolder => Load("PickFolder");
        internal static Bitmap SolidWorks_24x24 => Load("SolidWorks_24x24");
        internal static Bitmap _3d_back => Load("_3d_back");
        internal static Bitmap _3d_bottom => Load("_3d_bottom");
        internal static Bitmap _3d_front => Load("_3d_front");
        internal static Bitmap _3d_leftside => Load("_3d_leftside");
        internal static Bitmap _3d_top => Load("_3d_top");
        internal static Bitmap _3d_view => Load("_3d_view");
        internal static Bitmap add_part_32x32 => Load("add_part_32x32");
        internal static Bitmap addfoloder_32x32 => Load("addfoloder_32x32");
        internal static Bitmap back_32 => Load("back_32");
        internal static Bitmap border_32x32 => Load("border_32x32");
        internal static Bitmap btn_close_32x32 => Load("btn_close_32x32");
        internal static Bitmap cars => Load("cars");
        internal static Bitmap center_32x32 => Load("center_32x32");
        internal static Bitmap close_16 => Load("close_16");
        internal static Bitmap close_32 => Load("close_32");
        internal static Bitmap decrease_24x24 => Load("decrease_24x24");
        internal static Bitmap digitkey => Load("digitkey");
        internal static Bitmap directory => Load("directory");
        internal static Bitmap down => Load("down");
        internal static Bitmap download_32x32 => Load("download_32x32");
        internal static Bitmap ebay => Load("ebay");
        internal static Bitmap excel_20x20 => Load("excel_20x20");
        internal static Bitmap file_dxf_20x20 => Load("file_dxf_20x20");
        internal static Bitmap file_gbr_20x20 => Load("file_gbr_20x20");
        internal static Bitmap file_gcode_20x20 => Load("file_gcode_20x20");
        internal static Bitmap file_pcd_20x20 => Load("file_pcd_20x20");
        internal static Bitmap file_stl_20x20 => Load("file_stl_20x20");
        internal static Bitmap file_svg_20x20 => Load("file_svg_20x20");
        internal static Bitmap file_txt_20x20 => Load("file_txt_20x20");
        internal static Bitmap follow => Load("follow");
        internal static Bitmap forward_32 => Load("forward_32");
        internal static Bitmap google => Load("google");
        internal static Bitmap increase_24x24 => Load("increase_24x24");
        internal static Bitmap load_32x32 => Load("load_32x32");
        internal static Bitmap mcmaster => Load("mcmaster");
        internal static Bitmap mouser => Load("mouser");
        internal static Bitmap move_32x32 => Load("move_32x32");
        internal static Bitmap open_32x32 => Load("open_32x32");
        internal static Bitmap pdf_20x20 => Load("pdf_20x20");
        internal static Bitmap photo_20x20 => Load("photo_20x20");
        internal static Bitmap photo_32x32 => Load("photo_32x32");
        internal static Bitmap plus_32 => Load("plus_32");
        internal static Bitmap powerpoint_20x20 => Load("powerpoint_20x20");
        internal static Bitmap recyclingbin_24x24 => Load("recyclingbin_24x24");
        internal static Bitmap refresh_32x32 => Load("refresh_32x32");
        internal static Bitmap rotate_32x32 => Load("rotate_32x32");
        internal static Bitmap save_32x32 => Load("save_32x32");
        internal static Bitmap solid3d => Load("solid3d");
        internal static Bitmap splash => Load("splash");
        internal static Bitmap tracepart_32 => Load("tracepart_32");
        internal static Bitmap unfollow => Load("unfollow");
        internal static Bitmap usb_32x32 => Load("usb_32x32");
        internal static Bitmap warning_32x32 => Load("warning_32x32");
        internal static Bitmap web => Load("web");
        internal static Bitmap word_20x20 => Load("word_20x20");

        /// <summary>
        /// Builds the manifest name from the fixed prefix and the .png suffix: Load("splash") asks
        /// the assembly for "SurferBuddy.Resources.splash.png". The prefix has to agree with the
        /// name the build gives the embedded files, or no image is found.
        /// </summary>
        private static Bitmap Load(string name)
        {
            // GetManifestResourceStream returns null when no resource has that name, and the
            // Bitmap constructor then throws, so a misspelled or unembedded image fails when its
            // property is first read rather than at startup.
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("SurferBuddy.Resources." + name + ".png"));
        }
    }
}
