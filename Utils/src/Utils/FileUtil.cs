/*
 * Writes text files into folders that may not exist yet, and copies a folder tree recursively.
 * CopyDirectory clears the destination, then copies files before subfolders. It can skip names
 * listed in copyIgnoreFiles and asks the user through a message box about files over a size limit.
 * When a writer is given, it logs each step with a timestamp.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Utils
{
   public class FileUtil
   {

      /// <summary>
      /// Entries are compared by exact equality with lower-cased file and folder names, so they
      /// must themselves be lower case to match.
      /// </summary>
      public static string[] copyIgnoreFiles = new[] { "archive.zip", "archive", "backup" };

      public static void FileWriteAllLines(string path, string[] lines)
      {
         string directoryName = Path.GetDirectoryName(path);
         // A bare file name has no folder to make: it is written in the current one.
         if (directoryName != "" && !Directory.Exists(directoryName))
         {
            Directory.CreateDirectory(directoryName);
         }
         File.WriteAllLines(path, lines);
      }

      public static void FileWriteAllText(string path, string text)
      {
         string directoryName = Path.GetDirectoryName(path);
         // A bare file name has no folder to make: it is written in the current one.
         if (directoryName != "" && !Directory.Exists(directoryName))
         {
            Directory.CreateDirectory(directoryName);
         }
         File.WriteAllText(path, text);
      }


      /// <summary>
      /// Returns 1 when the source folder does not exist, 2 when the user declines a large file
      /// here or in any subfolder, and 0 otherwise. A maxFileSize of zero or less turns the size
      /// check off.
      /// </summary>
      public static int CopyDirectory(string sourceDir, string destDir, bool ignore = false, int maxFileSize = -1, StreamWriter swlog = null)
      {
         if (!Directory.Exists(sourceDir))
            return 1;

         if (Directory.Exists(destDir))
         {
            // Anything already in the destination is deleted first, so its contents are lost even
            // if the copy later stops with 2.
            Directory.Delete(destDir, true);
         }

         // Integer division by 1048576 bytes: a limit of 5,000,000 shows "4 MB", and any limit
         // under one MiB shows "0 MB".
         string formattedMaxFileSize = $"{maxFileSize / 1048576} MB";

         Directory.CreateDirectory(destDir);

         // copy files
         foreach (string file in Directory.GetFiles(sourceDir))
         {
            string filename = Path.GetFileName(file);
            if (ignore && copyIgnoreFiles.Where(x => filename.ToLower() == x).ToArray().Length > 0)
            {
               if (swlog != null)
                  swlog.WriteLine($"{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")} Ignore {file}");
               continue;
            }

            string destFile = Path.Combine(destDir, filename);
            FileInfo fi = new FileInfo(file);
            if (maxFileSize > 0 && fi.Length > maxFileSize)
            {
               // Yes skips this file and goes on; No stops the copy and returns 2, leaving the
               // files copied so far in place.
               if (MessageBox.Show($"{file} is greater than {formattedMaxFileSize}. continue without large files?   Y/N",
                   "Question",
                   MessageBoxButtons.YesNo) != DialogResult.Yes)
               {
                  if (swlog != null)
                     swlog.WriteLine($"{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")} Aborted copy files because {file} is greater than {formattedMaxFileSize}.");
                  return 2;
               }
               else
               {
                  if (swlog != null)
                     swlog.WriteLine($"{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")} Skip copy files because {file} is greater than {formattedMaxFileSize}.");
                  continue;
               }
            }
            File.Copy(file, destFile, true);

            if (swlog != null)
               swlog.WriteLine($"{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")} copy file {file} to {destFile}");
         }

         // copy folders
         foreach (string folder in Directory.GetDirectories(sourceDir))
         {
            string foldername = Path.GetFileName(folder);
            if (ignore && copyIgnoreFiles.Where(x => foldername.ToLower() == x).ToArray().Length > 0)
            {
               if (swlog != null)
                  swlog.WriteLine($"{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")} ingore {folder} ");
               continue;
            }

            string destFolder = Path.Combine(destDir, Path.GetFileName(folder));
            // A declined file in a subfolder stops the whole copy.
            if (CopyDirectory(folder, destFolder, ignore, maxFileSize, swlog) == 2)
               return 2;

            if (swlog != null)
               swlog.WriteLine($"{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")} move folder {folder} to {destFolder} ");
         }

         return 0;
      }
   }
}
