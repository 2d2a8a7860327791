/*
 * Loads an image from disk without keeping the file open, returning null when the file cannot be
 * read or decoded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SurferBuddy
{
    public class Global
    {
        /// <summary>
        /// The memory stream is left undisposed because GDI+ needs it for as long as the image
        /// lives. The caller owns the returned image and should dispose it.
        /// </summary>
        public static System.Drawing.Image LoadImageWithoutLock(string filePath)
        {
            try
            {
                // Open the file with a locking mechanism that will release the file
                using (System.IO.FileStream fs = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    // Copy the image to memory stream
                    System.IO.MemoryStream memStream = new System.IO.MemoryStream();
                    fs.CopyTo(memStream);
                    // CopyTo leaves the position at the end of the stream, so it is rewound before
                    // decoding.
                    memStream.Position = 0;

                    // Create the image from the memory stream
                    System.Drawing.Image image = System.Drawing.Image.FromStream(memStream);
                    // Mono's libgdiplus reads a JPEG's EXIF tags (the orientation among them) only
                    // from a file name, so they are copied over from the file.
                    if (image.PropertyIdList.Length == 0)
                    {
                        // FromFile opens the file a second time only to read the tags, and the
                        // using block releases it before the method returns.
                        using (System.Drawing.Image tagged = System.Drawing.Image.FromFile(filePath))
                        {
                            foreach (System.Drawing.Imaging.PropertyItem item in tagged.PropertyItems)
                            {
                                image.SetPropertyItem(item);
                            }
                        }
                    }
                    return image;
                }
            }
            catch (Exception) { }
            
            return null;
        }
    }
}
