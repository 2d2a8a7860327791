using System.IO;
using System.IO.Compression;

namespace CustomTools
{
    /// <summary>Copies and zips files for the gallery and QuickView's USB menus.</summary>
    public class FileTool
    {
        /// <summary>
        /// Writes the files into one zip at zipPath, each under its own name, replacing an older
        /// zip. A later file with the same name replaces the earlier entry.
        /// </summary>
        public void ZipFiles(FileInfo[] files, string zipPath)
        {
            if (File.Exists(zipPath))
            {
                File.Delete(zipPath);
            }

            using (ZipArchive archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                foreach (FileInfo file in files)
                {
                    if (file.Exists)
                    {
                        archive.CreateEntryFromFile(file.FullName, file.Name);
                    }
                }
            }
        }

        /// <summary>Copies a file, or a folder with all it holds, to destination, overwriting.</summary>
        public void ShellCopyAll(string source, string destination)
        {
            if (Directory.Exists(source))
            {
                Utils.FileUtil.CopyDirectory(source, destination);
                return;
            }

            File.Copy(source, destination, true);
        }
    }
}
