/*
 * Reads the component list CSV in the master component folder into two things built side by side:
 * a six-column DataTable for display and a list of AssemblyMakeItem work entries, one per kept
 * row. Each work entry says which of the BOM, mp4 and html outputs are still missing. Each item's
 * RowIndex is the table row it came from, so FromRow can later rebuild an item from an edited row.
 * Write saves the table back in the column order Load reads. ParseCsvLine and Csv are the matching
 * reader and writer for one line, and the Has* and FindAssembly helpers probe a part's folder on
 * disk.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

namespace SurferBuddy
{
    public static class AiMakeAssemblyFiles
    {
        /// <summary>
        /// Returns null on success, or a message saying why nothing was loaded. table and work are
        /// always assigned, so on failure the caller gets an empty table and list rather than
        /// nulls. Columns are added only after the file has been read, so a failed read leaves the
        /// table with no columns.
        /// </summary>
        public static string Load(string componentFolder, out DataTable table, out List<AssemblyMakeItem> work)
        {
            table = new DataTable();
            work = new List<AssemblyMakeItem>();
            if (string.IsNullOrWhiteSpace(componentFolder) || !Directory.Exists(componentFolder))
            {
                return "The master component folder was not found.";
            }
            string listPath = Path.Combine(componentFolder, "assemblyList.csv");
            if (!File.Exists(listPath))
            {
                return "assemblyList.csv was not found in the master component folder.";
            }
            string[] lines;
            // Any read error, such as the file being held open elsewhere, becomes the returned
            // message instead of an exception.
            try { lines = File.ReadAllLines(listPath); }
            catch (Exception ex) { return ex.Message; }
            table.Columns.Add("Part Number");
            table.Columns.Add("Description");
            table.Columns.Add("mp4");
            table.Columns.Add("html");
            table.Columns.Add("bom.csv");
            table.Columns.Add("Label");
            bool headerSkipped = false;
            foreach (string line in lines)
            {
                // The first line is always treated as the header and dropped, whatever it holds.
                if (!headerSkipped) { headerSkipped = true; continue; }
                if (line.Trim().Length == 0) continue;
                List<string> fields = ParseCsvLine(line);
                string part = Field(fields, 0);
                // Rows with an empty part number are dropped entirely, so neither a table row nor
                // a work item is made for them.
                if (part.Length == 0) continue;
                string desc = Field(fields, 1);
                // Example: fields P100, "Widget, small", yes, (empty), No, YES give mp4 Yes, html
                // No, bom.csv No and Label Yes; any text other than a case-insensitive yes becomes
                // No.
                string mp4 = YesNo(Field(fields, 2));
                string html = YesNo(Field(fields, 3));
                string bom = YesNo(Field(fields, 4));
                string label = YesNo(Field(fields, 5));
                // Read before Add, so it is the index the new row receives; every added row also
                // gets an item, which keeps RowIndex in step with the table.
                int row = table.Rows.Count;
                table.Rows.Add(part, desc, mp4, html, bom, label);
                string folder = Path.Combine(componentFolder, part);
                AssemblyMakeItem item = new AssemblyMakeItem();
                item.RowIndex = row;
                item.PartNumber = part;
                item.PartFolder = folder;
                item.AssemblyPath = FindAssembly(folder);
                // A Need flag is true when the list does not already mark that output Yes; in the
                // example above NeedMp4 is false while NeedHtml and NeedBom are true. The Label
                // column sets no flag.
                item.NeedBom = bom != "Yes";
                item.NeedMp4 = mp4 != "Yes";
                item.NeedHtml = html != "Yes";
                work.Add(item);
            }
            return null;
        }

        /// <summary>
        /// Rebuilds a work item from the current cell values of one row, so edits made in the table
        /// are honoured. The Yes test ignores case here because edited cells may hold text that
        /// never went through YesNo. A null componentFolder leaves the part folder as the bare part
        /// number. rowIndex must be a valid row, or the Rows indexer throws.
        /// </summary>
        public static AssemblyMakeItem FromRow(string componentFolder, DataTable table, int rowIndex)
        {
            DataRow dataRow = table.Rows[rowIndex];
            string part = Cell(dataRow, "Part Number");
            string folder = Path.Combine(componentFolder ?? "", part);
            return new AssemblyMakeItem
            {
                RowIndex = rowIndex,
                PartNumber = part,
                PartFolder = folder,
                AssemblyPath = FindAssembly(folder),
                NeedBom = !string.Equals(Cell(dataRow, "bom.csv"), "Yes", StringComparison.OrdinalIgnoreCase),
                NeedMp4 = !string.Equals(Cell(dataRow, "mp4"), "Yes", StringComparison.OrdinalIgnoreCase),
                NeedHtml = !string.Equals(Cell(dataRow, "html"), "Yes", StringComparison.OrdinalIgnoreCase)
            };
        }

        /// <summary>
        /// Overwrites listPath with UTF-8 text without a byte order mark, header first, so the next
        /// Load skips that header and reads the rows back in the same column order. Missing columns
        /// are written as empty fields.
        /// </summary>
        public static void Write(string listPath, DataTable table)
        {
            using (StreamWriter writer = new StreamWriter(listPath, false, new UTF8Encoding(false)))
            {
                writer.WriteLine("Part Number,Description,mp4,html,bom.csv,Label");
                foreach (DataRow dataRow in table.Rows)
                {
                    writer.Write(Csv(Cell(dataRow, "Part Number"))); writer.Write(",");
                    writer.Write(Csv(Cell(dataRow, "Description"))); writer.Write(",");
                    writer.Write(Csv(Cell(dataRow, "mp4"))); writer.Write(",");
                    writer.Write(Csv(Cell(dataRow, "html"))); writer.Write(",");
                    writer.Write(Csv(Cell(dataRow, "bom.csv"))); writer.Write(",");
                    writer.WriteLine(Csv(Cell(dataRow, "Label")));
                }
            }
        }

        /// <summary>
        /// Returns the full path of the first .AD_ASM file directly in partFolder, otherwise the
        /// first one in any subfolder, otherwise null. Among several files, which one wins depends
        /// on the enumeration order, which is not sorted.
        /// </summary>
        public static string FindAssembly(string partFolder)
        {
            if (string.IsNullOrEmpty(partFolder) || !Directory.Exists(partFolder))
            {
                return null;
            }
            try
            {
                foreach (string file in Directory.EnumerateFiles(partFolder, "*.AD_ASM"))
                {
                    // The EndsWith check keeps only names that truly end in .AD_ASM, ignoring
                    // case, whatever the pattern matcher lets through.
                    if (file.EndsWith(".AD_ASM", StringComparison.OrdinalIgnoreCase)) return file;
                }
            }
            catch (Exception) { return null; }
            // This search is reached only when the top level held no match. An error during the
            // first pass returns null before this deeper search runs.
            try
            {
                foreach (string file in Directory.EnumerateFiles(partFolder, "*.AD_ASM", SearchOption.AllDirectories))
                {
                    if (file.EndsWith(".AD_ASM", StringComparison.OrdinalIgnoreCase)) return file;
                }
            }
            catch (Exception) { return null; }
            return null;
        }

        public static bool HasMp4(string partFolder) { return HasMatchingFile(partFolder, "*.mp4", ".mp4"); }
        /// <summary>
        /// HasHtml lists every file and filters on the .html ending, so a .htm file does not count.
        /// </summary>
        public static bool HasHtml(string partFolder) { return HasMatchingFile(partFolder, "*", ".html"); }
        /// <summary>
        /// Looks only for a file named BOM.csv directly in the folder; a missing folder simply
        /// makes File.Exists return false.
        /// </summary>
        public static bool HasBom(string partFolder)
        {
            if (string.IsNullOrEmpty(partFolder)) return false;
            return File.Exists(Path.Combine(partFolder, "BOM.csv"));
        }

        /// <summary>
        /// Returns true as soon as one file in the top level of partFolder ends with extension,
        /// ignoring case. A missing folder or any error while listing returns false.
        /// </summary>
        private static bool HasMatchingFile(string partFolder, string searchPattern, string extension)
        {
            if (string.IsNullOrEmpty(partFolder) || !Directory.Exists(partFolder))
            {
                return false;
            }
            try
            {
                foreach (string file in Directory.EnumerateFiles(partFolder, searchPattern))
                {
                    if (file.EndsWith(extension, StringComparison.OrdinalIgnoreCase)) return true;
                }
            }
            catch (Exception) { return false; }
            return false;
        }

        /// <summary>
        /// An index past the end, as when a line has fewer commas than there are columns, yields an
        /// empty string; otherwise the field is trimmed of surrounding spaces.
        /// </summary>
        private static string Field(List<string> fields, int index)
        {
            if (index < 0 || index >= fields.Count || fields[index] == null) return "";
            return fields[index].Trim();
        }

        /// <summary>
        /// Normalises a flag to exactly Yes or No, so after Load the table only ever holds those
        /// two values.
        /// </summary>
        private static string YesNo(string value)
        {
            return string.Equals(value, "Yes", StringComparison.OrdinalIgnoreCase) ? "Yes" : "No";
        }

        /// <summary>
        /// Returns an empty string for a null row or a column the table lacks; a DBNull cell also
        /// prints as empty.
        /// </summary>
        private static string Cell(DataRow row, string column)
        {
            if (row == null || !row.Table.Columns.Contains(column) || row[column] == null) return "";
            return row[column].ToString();
        }

        /// <summary>
        /// Quotes a field only when it holds a comma, quote or line break, doubling any inner
        /// quotes, so the value a"b is written as "a""b".
        /// </summary>
        private static string Csv(string value)
        {
            if (value == null) value = "";
            if (value.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) < 0) return value;
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Splits one line on commas outside quotes. A quote opens or closes a quoted stretch, and
        /// a doubled quote inside one yields a single quote. Example: a,"b,c","""" gives a, then
        /// b,c, then a lone quote. Fields are not trimmed here; Field does that.
        /// </summary>
        private static List<string> ParseCsvLine(string line)
        {
            List<string> fields = new List<string>();
            StringBuilder sb = new StringBuilder();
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
                            sb.Append('"');
                            i++;
                        }
                        else { inQuotes = false; }
                    }
                    else { sb.Append(c); }
                }
                else if (c == '"') { inQuotes = true; }
                else if (c == ',') { fields.Add(sb.ToString()); sb.Clear(); }
                else { sb.Append(c); }
            }
            // The last field is added after the loop, so the result always has at least one entry,
            // and a trailing comma gives a final empty field.
            fields.Add(sb.ToString());
            return fields;
        }
    }
}
