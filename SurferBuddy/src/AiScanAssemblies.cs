/*
 * Builds a status list of the assemblies under a master component folder. Scan walks each
 * top-level subfolder and asks ContainsAssembly whether an .AD_ASM file lies anywhere below it.
 * For each folder that has one, it makes an AssemblyStatusRow with a description and Yes/No flags
 * for an mp4, an html file, BOM.csv and DefaultLabelImage.jpg. Descriptions come first from a SOAP
 * Properties file in the part folder and then from PartsList.csv in the root. The rows are written
 * to assemblyList.csv in the root and returned as a DataTable, while callbacks report progress,
 * receive each row as it is found and can stop the scan.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using System.IO;
using System.Text;

namespace SurferBuddy
{
    /// <summary>
    /// Result of one scan. ListPath, PartCount and Table are filled only when the list file was
    /// written; otherwise Problem holds the reason.
    /// </summary>
    public class AssemblyStatusScan
    {
        public string ListPath;
        public int PartCount;
        /// <summary>
        /// Counts top-level folders where no assembly was found and at least one folder below them
        /// could not be read.
        /// </summary>
        public int SkippedFolderCount;
        public string Problem;
        public DataTable Table;
        /// <summary>
        /// Set when stopRequested returned true; the rows found up to that point are still written
        /// to the list.
        /// </summary>
        public bool Stopped;
    }

    /// <summary>
    /// One output row. The four status fields hold "Yes" or "No", and Description is "-" when no
    /// description is found.
    /// </summary>
    public class AssemblyStatusRow
    {
        public string PartNumber;
        public string Description;
        public string Mp4;
        public string Html;
        public string BomCsv;
        public string DefaultLabelImage;
    }

    public static class AiScanAssemblies
    {
        public const string ListFileName = "assemblyList.csv";

        /// <summary>
        /// Only the immediate subfolders of the root are candidates, and each one's folder name
        /// becomes the part number. reportProgress gets (done, total) before that folder is
        /// checked, so with 40 folders it runs from 1/40 to 40/40 unless the scan is stopped.
        /// </summary>
        public static AssemblyStatusScan Scan(string componentFolder, Action<int, int> reportProgress, Action<AssemblyStatusRow> onAssembly, Func<bool> stopRequested)
        {
            AssemblyStatusScan result = new AssemblyStatusScan();

            if (string.IsNullOrWhiteSpace(componentFolder) || !Directory.Exists(componentFolder))
            {
                result.Problem = "The master component folder was not found.";
                return result;
            }

            string root = Path.GetFullPath(componentFolder);

            string[] directories;
            try
            {
                directories = Directory.GetDirectories(root);
            }
            catch (Exception exception)
            {
                result.Problem = exception.Message;
                return result;
            }

            // Loaded once for the whole scan. A missing or unreadable PartsList.csv just gives an
            // empty lookup.
            Dictionary<string, string> descriptions = LoadDescriptions(Path.Combine(root, "PartsList.csv"));
            List<AssemblyStatusRow> rows = new List<AssemblyStatusRow>();

            int total = directories.Length;
            int done = 0;

            foreach (string directory in directories)
            {
                if (stopRequested != null && stopRequested())
                {
                    result.Stopped = true;
                    break;
                }

                done++;
                if (reportProgress != null)
                {
                    reportProgress(done, total);
                }

                // Checked again after the progress callback, since a stop can be requested while
                // that callback runs.
                if (stopRequested != null && stopRequested())
                {
                    result.Stopped = true;
                    break;
                }

                int unreadableCount = 0;
                if (!ContainsAssembly(directory, ref unreadableCount, stopRequested))
                {
                    // ContainsAssembly also returns false when stopped, so this check tells a stop
                    // apart from a folder that has no assembly.
                    if (stopRequested != null && stopRequested())
                    {
                        result.Stopped = true;
                        break;
                    }

                    // A folder is counted as skipped only when no assembly was found and something
                    // below it could not be read. A folder whose assembly was found despite
                    // unreadable siblings is not counted.
                    if (unreadableCount > 0)
                    {
                        result.SkippedFolderCount++;
                    }
                    continue;
                }

                string partNumber = Path.GetFileName(directory);
                string description = DescriptionFor(directory, partNumber, descriptions);

                AssemblyStatusRow row = new AssemblyStatusRow();
                row.PartNumber = partNumber;
                row.Description = description;
                row.Mp4 = YesNo(HasMatchingFile(directory, "*.mp4", ".mp4"));
                // Html uses the * pattern; the EndsWith test in HasMatchingFile then keeps only
                // names ending exactly in .mp4 or .html, in any letter case.
                row.Html = YesNo(HasMatchingFile(directory, "*", ".html"));
                row.BomCsv = YesNo(File.Exists(Path.Combine(directory, "BOM.csv")));
                row.DefaultLabelImage = YesNo(File.Exists(Path.Combine(directory, "DefaultLabelImage.jpg")));
                rows.Add(row);

                if (onAssembly != null)
                {
                    onAssembly(row);
                }
            }

            // The list is written even after a stop, using the rows gathered so far, and it
            // replaces any earlier file.
            string listPath = Path.Combine(root, ListFileName);
            try
            {
                WriteList(listPath, rows);
            }
            catch (Exception exception)
            {
                result.Problem = exception.Message;
                return result;
            }

            result.ListPath = listPath;
            result.PartCount = rows.Count;
            result.Table = BuildTable(rows);
            return result;
        }

        /// <summary>
        /// Returns true at the first file in this folder itself (not in subfolders) whose name ends
        /// with the extension. An enumeration error returns false, the same as no match.
        /// </summary>
        private static bool HasMatchingFile(string partFolder, string searchPattern, string extension)
        {
            try
            {
                foreach (string path in Directory.EnumerateFiles(partFolder, searchPattern))
                {
                    if (path.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Searches depth-first: the folder's own files are checked before its subfolders, and the
        /// first .AD_ASM found ends the search. Each failure to list or walk files or folders adds
        /// one to unreadableCount, and a failed file listing still goes on to the subfolders.
        /// Reparse points are skipped, so links and junctions are not followed and a link back up
        /// the tree cannot loop.
        /// </summary>
        private static bool ContainsAssembly(string directory, ref int unreadableCount, Func<bool> stopRequested)
        {
            if (stopRequested != null && stopRequested())
            {
                return false;
            }

            IEnumerable<string> files;
            try
            {
                files = Directory.EnumerateFiles(directory, "*.AD_ASM");
            }
            catch (Exception)
            {
                unreadableCount++;
                return false;
            }

            try
            {
                foreach (string path in files)
                {
                    if (path.EndsWith(".AD_ASM", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                unreadableCount++;
            }

            IEnumerable<string> children;
            try
            {
                children = Directory.EnumerateDirectories(directory);
            }
            catch (Exception)
            {
                unreadableCount++;
                return false;
            }

            try
            {
                foreach (string child in children)
                {
                    DirectoryInfo info = new DirectoryInfo(child);
                    if ((info.Attributes & FileAttributes.ReparsePoint) != 0)
                    {
                        continue;
                    }
                    if (ContainsAssembly(child, ref unreadableCount, stopRequested))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                unreadableCount++;
            }

            return false;
        }

        /// <summary>
        /// Tries the Properties file first, then the PartsList.csv entry for the folder name, and
        /// finally falls back to "-". An empty value or "-" from either source is treated as
        /// missing, and the chosen text is flattened to one line.
        /// </summary>
        private static string DescriptionFor(string partFolder, string partNumber, Dictionary<string, string> descriptions)
        {
            string fromProperties = DescriptionFromProperties(partFolder);
            if (fromProperties.Length > 0 && fromProperties != "-")
            {
                return OneLine(fromProperties);
            }

            string fromParts;
            if (descriptions.TryGetValue(partNumber, out fromParts) && fromParts.Length > 0 && fromParts != "-")
            {
                return OneLine(fromParts);
            }

            return "-";
        }

        /// <summary>
        /// Reads the file named Properties (with no extension) as a SOAP-serialized string array
        /// and returns its second element, trimmed. A missing file, a result that is not an array,
        /// fewer than two elements, a null element or any read error gives an empty string.
        /// </summary>
        private static string DescriptionFromProperties(string partFolder)
        {
            string path = Path.Combine(partFolder, "Properties");
            if (!File.Exists(path))
            {
                return "";
            }

            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    SoapFormatter formatter = new SoapFormatter();
                    formatter.Binder = new StringArrayBinder();
                    string[] values = formatter.Deserialize(stream) as string[];
                    if (values == null || values.Length < 2 || values[1] == null)
                    {
                        return "";
                    }

                    return values[1].Trim();
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Binds only string and string[]. Any other type name in the stream throws, which makes
        /// Deserialize fail and DescriptionFromProperties return an empty string.
        /// </summary>
        private sealed class StringArrayBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(string).FullName || typeName == typeof(string[]).FullName)
                {
                    return Type.GetType(typeName);
                }

                throw new SerializationException("Unexpected type in properties file: " + typeName);
            }
        }

        /// <summary>
        /// Turns CR and LF into spaces, trims, and repeats the double-space replacement until none
        /// remain. So A, CR, LF, two spaces, B first becomes A with four spaces then B, then two
        /// spaces, then A B.
        /// </summary>
        private static string OneLine(string description)
        {
            string text = description.Replace("\r", " ").Replace("\n", " ").Trim();
            while (text.Contains("  "))
            {
                text = text.Replace("  ", " ");
            }
            return text;
        }

        /// <summary>
        /// Skips the first line as a header, then maps column 0 (part number) to column 1
        /// (description). Keys compare without regard to case, and the first row for a part wins.
        /// Rows with fewer than two columns, a blank part number or "-" are ignored.
        /// </summary>
        private static Dictionary<string, string> LoadDescriptions(string partsListPath)
        {
            Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (!File.Exists(partsListPath))
            {
                return result;
            }

            string[] lines;
            try
            {
                lines = File.ReadAllLines(partsListPath);
            }
            catch (Exception)
            {
                return result;
            }

            bool first = true;
            foreach (string line in lines)
            {
                if (first)
                {
                    first = false;
                    continue;
                }

                List<string> columns = ParseCsvLine(line);
                if (columns.Count < 2)
                {
                    continue;
                }

                string partNumber = columns[0].Trim();
                if (partNumber.Length == 0 || partNumber == "-" || result.ContainsKey(partNumber))
                {
                    continue;
                }

                result.Add(partNumber, columns[1].Trim());
            }

            return result;
        }

        private static void WriteList(string listPath, List<AssemblyStatusRow> rows)
        {
            // Overwrites the file as UTF-8 without a byte-order mark. The header uses the same
            // names as the DataTable columns.
            using (StreamWriter writer = new StreamWriter(listPath, false, new UTF8Encoding(false)))
            {
                writer.WriteLine("Part Number,Description,mp4,html,bom.csv,Label");
                foreach (AssemblyStatusRow row in rows)
                {
                    writer.Write(Csv(row.PartNumber));
                    writer.Write(",");
                    writer.Write(Csv(row.Description));
                    writer.Write(",");
                    writer.Write(Csv(row.Mp4));
                    writer.Write(",");
                    writer.Write(Csv(row.Html));
                    writer.Write(",");
                    writer.Write(Csv(row.BomCsv));
                    writer.Write(",");
                    writer.WriteLine(Csv(row.DefaultLabelImage));
                }
            }
        }

        /// <summary>
        /// Columns added by name only are string-typed, and values go in the same order as the
        /// header in WriteList.
        /// </summary>
        private static DataTable BuildTable(List<AssemblyStatusRow> rows)
        {
            DataTable table = new DataTable();
            table.Columns.Add("Part Number");
            table.Columns.Add("Description");
            table.Columns.Add("mp4");
            table.Columns.Add("html");
            table.Columns.Add("bom.csv");
            table.Columns.Add("Label");

            foreach (AssemblyStatusRow row in rows)
            {
                table.Rows.Add(row.PartNumber, row.Description, row.Mp4, row.Html, row.BomCsv, row.DefaultLabelImage);
            }

            return table;
        }

        /// <summary>
        /// Quotes a field only when it holds a comma, quote, CR or LF, and doubles any inner
        /// quotes. For example, 5" pipe, red becomes "5"" pipe, red". A null value is written as an
        /// empty field.
        /// </summary>
        internal static string Csv(string value)
        {
            if (value == null)
            {
                value = "";
            }

            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
            {
                return value;
            }

            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        private static string YesNo(bool present)
        {
            return present ? "Yes" : "No";
        }

        /// <summary>
        /// Splits one line with quote handling. A quote starts or ends a quoted run anywhere in the
        /// line, and two quotes inside a quoted run make one literal quote. Fields are not trimmed,
        /// and a line always yields at least one field. For example, a,"b,""c""" gives a and b,"c".
        /// </summary>
        internal static List<string> ParseCsvLine(string line)
        {
            List<string> columns = new List<string>();
            StringBuilder currentValue = new StringBuilder();
            bool inQuotes = false;

            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];

                if (inQuotes)
                {
                    if (c == '"')
                    {
                        if (i + 1 < line.Length && line[i + 1] == '"')
                        {
                            currentValue.Append('"');
                            i++;
                        }
                        else
                        {
                            inQuotes = false;
                        }
                    }
                    else
                    {
                        currentValue.Append(c);
                    }
                }
                else if (c == '"')
                {
                    inQuotes = true;
                }
                else if (c == ',')
                {
                    columns.Add(currentValue.ToString());
                    currentValue.Clear();
                }
                else
                {
                    currentValue.Append(c);
                }
            }

            columns.Add(currentValue.ToString());
            return columns;
        }
    }
}
