using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SurferBuddy
{
    public class Global
    {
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

                    // Create the image from the memory stream
                    return System.Drawing.Image.FromStream(memStream);
                }
            }
            catch (Exception) { }
            
            return null;
        }
    }
}
