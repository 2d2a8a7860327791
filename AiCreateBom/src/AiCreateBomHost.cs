using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using AlibreX;

/// <summary>
/// AiCreateBom.exe &lt;assembly.AD_ASM&gt; &lt;partFolder&gt; [componentFolder].
///
/// Writes BOM.csv into the part's folder, one row per top-level component of
/// the assembly, in this layout:
///
///     "RefDesignator","VelroNix#","Description","Qty",
///     "supplier1","supplier1Part","supplier1PartUrl",
///     "supplier2","supplier2Part","supplier2PartUrl",
///     "Mfg1","Mfg1Part","Mfg1PartUrl",
///     "Mfg2","Mfg2Part","Mfg2PartUrl"
///
/// The part number is the name of the folder that holds the component's
/// design file, or else taken from the occurrence name. The description comes
/// from the occurrence name, then from componentFolder/PartsList.csv, then
/// falls back to the part number. Designators are numbered in order. Supplier
/// columns come from PartsList.csv. Suppressed occurrences are left out of
/// the BOM.
/// </summary>
internal static class AiCreateBomHost
{
    // The BOM's own header, kept verbatim for every part.
    private const string Header =
        "\"RefDesignator\",\"VelroNix#\",\"Description\",\"Qty\"," +
        "\"supplier1\",\"supplier1Part\",\"supplier1PartUrl\"," +
        "\"supplier2\",\"supplier2Part\",\"supplier2PartUrl\"," +
        "\"Mfg1\",\"Mfg1Part\",\"Mfg1PartUrl\"," +
        "\"Mfg2\",\"Mfg2Part\",\"Mfg2PartUrl\"";

    /// <summary>Exit code: 0 = wrote BOM.csv, 1 = stopped with a reason.</summary>
    private static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("Usage: AiCreateBom.exe assembly.AD_ASM partFolder [componentFolder]");
            return 1;
        }
        try
        {
            string result = Create(args[0], args[1], args.Length > 2 ? args[2] : "");
            Console.WriteLine(result);
            // Success is recognised only by the "Wrote " prefix of the message from Create, so
            // every success message must start with it and no failure message may.
            return result.StartsWith("Wrote ") ? 0 : 1;
        }
        catch (Exception e)
        {
            Console.WriteLine(e.GetType().Name + ": " + e.Message);
            return 1;
        }
    }

    private static string Create(string assemblyPath, string partFolder, string componentFolder)
    {
        // Normalise the path once: it is compared against the files Alibre
        // keeps open, so it has to be an absolute path.
        try { assemblyPath = Path.GetFullPath(assemblyPath); }
        catch (Exception) { return "The assembly file was not found. Alibre was not started."; }

        // GetFullPath has already made the path absolute, so this only rejects a path that does
        // not exist.
        if (string.IsNullOrEmpty(assemblyPath) || !File.Exists(assemblyPath))
            return "The assembly file was not found. Alibre was not started.";
        if (!assemblyPath.EndsWith(".AD_ASM", StringComparison.OrdinalIgnoreCase))
            return "Create Bom.csv runs on an Alibre assembly (.AD_ASM).";
        if (string.IsNullOrEmpty(partFolder) || !Directory.Exists(partFolder))
            return "The part folder was not found.";

        // Attach, launching Alibre when it is closed. The session found open
        // already is left open; one opened here is closed again.
        bool openedHere;
        string problem;
        IADAssemblySession assembly = AlibreLaunch.OpenAssembly(assemblyPath, out openedHere, out problem);
        // When OpenAssembly gives no reason, a generic one is used so the printed line and exit
        // code 1 still make sense.
        if (assembly == null) return problem ?? "Alibre did not open the assembly.";
        try
        {
            // PartsList.csv is read once, before the occurrences are walked; a missing list gives
            // an empty dictionary, and every row then falls back to "-" suppliers.
            Dictionary<string, string[]> partsList = LoadPartsList(componentFolder, partFolder);

            var lines = new List<BomLine>();
            var index = new Dictionary<string, BomLine>(StringComparer.OrdinalIgnoreCase);
            int suppressed = 0;

            // Only the top level of the tree: each part number gets one row,
            // and further uses of it raise its quantity.
            IADOccurrences occurrences = assembly.RootOccurrence.Occurrences;
            if (occurrences == null) return "Alibre did not open the assembly.";
            foreach (IADOccurrence occurrence in occurrences)
            {
                if (occurrence == null) continue;
                bool isSuppressed = false;
                // An occurrence whose suppressed state cannot be read is left out of the BOM and
                // is not counted as suppressed.
                try { isSuppressed = occurrence.IsSuppressed; }
                catch (Exception) { continue; }
                if (isSuppressed) { suppressed++; continue; }

                string name = occurrence.Name ?? "";
                string designPath = "";
                try
                {
                    // An empty designPath makes PartNumberFrom take the part number from the
                    // occurrence name.
                    if (occurrence.DesignSession != null)
                        designPath = occurrence.DesignSession.FilePath;
                }
                catch (Exception) { designPath = ""; }

                string partNumber = PartNumberFrom(designPath, name);
                // Occurrences with no usable part number are dropped without being reported.
                if (string.IsNullOrEmpty(partNumber)) continue;

                BomLine existing;
                // The index ignores case, so "T1407" and "t1407" share one row; description and
                // suppliers come from the first occurrence seen.
                if (index.TryGetValue(partNumber, out existing))
                {
                    existing.Quantity += 1;
                    continue;
                }

                string[] catalogRow = null;
                partsList.TryGetValue(partNumber, out catalogRow);

                var line = new BomLine();
                line.PartNumber = partNumber;
                line.Quantity = 1;
                line.Description = DescriptionFor(catalogRow, partNumber, name);
                line.Suppliers = SuppliersFor(catalogRow);
                // Designators are 1-based and follow the order of first appearance; repeat uses
                // raise Quantity and take no new number.
                line.RefDesignator = (lines.Count + 1).ToString();
                lines.Add(line);
                index.Add(partNumber, line);
            }

            string bomPath = Path.Combine(partFolder, "BOM.csv");
            WriteBom(bomPath, lines);

            // The part count is the number of distinct part numbers, not the sum of quantities.
            string report = "Wrote BOM.csv with " + lines.Count + " parts in " + partFolder + ".";
            if (suppressed > 0)
                report += " Skipped " + suppressed + " suppressed parts.";
            return report;
        }
        catch (Exception e)
        {
            // Any failure here, writing BOM.csv included, returns a message without the "Wrote "
            // prefix, so Main exits with 1.
            return "Alibre could not read the assembly. " + e.Message;
        }
        finally
        {
            // A session that was open before this run is never closed here.
            if (openedHere)
            {
                try { assembly.Close(false); }
                catch (Exception) { }
            }
        }
    }

    /// <summary>
    /// The assembly session already open on assemblyPath, or null. Compared
    /// case-insensitively.
    /// </summary>
    private static IADAssemblySession FindOpenAssembly(IADRoot root, string assemblyPath)
    {
        foreach (IADSession session in root.Sessions)
        {
            string path = "";
            try { path = session.FilePath; }
            catch (Exception) { path = ""; }
            if (!SameFile(path, assemblyPath)) continue;

            IADAssemblySession asm = session as IADAssemblySession;
            if (asm != null) return asm;
        }
        return null;
    }

    private static bool SameFile(string leftPath, string rightPath)
    {
        if (string.IsNullOrEmpty(leftPath) || string.IsNullOrEmpty(rightPath)) return false;
        if (string.Equals(leftPath, rightPath, StringComparison.OrdinalIgnoreCase)) return true;
        // Equal file and part-folder names are enough: two different parts
        // never share one.
        string leftName = Path.GetFileName(leftPath);
        string rightName = Path.GetFileName(rightPath);
        string leftFolder = Path.GetFileName(Path.GetDirectoryName(leftPath));
        string rightFolder = Path.GetFileName(Path.GetDirectoryName(rightPath));
        return string.Equals(leftName, rightName, StringComparison.OrdinalIgnoreCase)
            && string.Equals(leftFolder, rightFolder, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The component's part number: the folder that encloses its design file.
    /// The occurrence name is the fallback for designs without a saved path.
    /// </summary>
    private static string PartNumberFrom(string designPath, string occurrenceName)
    {
        if (!string.IsNullOrEmpty(designPath))
        {
            // For example "C:\Parts\T1407\T1407.AD_PRT" gives "T1407".
            string folder = Path.GetFileName(Path.GetDirectoryName(designPath));
            // A file at a drive root has no enclosing folder name, so the occurrence name is used
            // instead.
            if (!string.IsNullOrEmpty(folder)) return folder;
        }

        // "T1407-R306.PRT <1>" → strip the instance suffix, then the extension.
        string name = StripInstance(occurrenceName);
        // For example "T1407-R306.PRT <1>" becomes "T1407-R306.PRT", then "T1407-R306". A space or
        // dot at index 0 is not cut.
        int space = name.IndexOf(' ');
        if (space > 0) name = name.Substring(0, space);
        int dot = name.IndexOf('.');
        if (dot > 0) name = name.Substring(0, dot);
        return name.Trim();
    }

    /// <summary>The occurrence name without its instance suffix ("<2>").</summary>
    private static string StripInstance(string occurrenceName)
    {
        string name = occurrenceName ?? "";
        int open = name.IndexOf('<');
        // A name that starts with '<' is kept whole.
        if (open > 0) name = name.Substring(0, open);
        return name.Trim();
    }

    /// <summary>
    /// Description from the occurrence: the leftover of the occurrence name
    /// after the part number and a design file's extension, with "." turned into spaces. When
    /// nothing is left, the PartsList.csv description is used, then the part number.
    /// </summary>
    private static string DescriptionFor(string[] catalogRow, string partNumber, string occurrenceName)
    {
        string name = StripInstance(occurrenceName);
        // "T1407-R306.PRT <1>" or "T1407.AD_PRT <1>": the extension is no description.
        int dot = name.LastIndexOf('.');
        string extension = dot < 0 ? "" : name.Substring(dot);
        if (extension.Equals(".PRT", StringComparison.OrdinalIgnoreCase) || extension.StartsWith(".AD_", StringComparison.OrdinalIgnoreCase))
            name = name.Substring(0, dot);
        // For example "T1407-R306.Motor.Mount <1>" with part number "T1407-R306" leaves
        // ".Motor.Mount", then "Motor.Mount", and finally "Motor Mount". When the name does not
        // start with the part number, the whole name is kept.
        if (name.StartsWith(partNumber, StringComparison.OrdinalIgnoreCase))
            name = name.Substring(partNumber.Length).Trim().TrimStart('.').Trim();
        name = name.Replace('.', ' ');
        while (name.Contains("  ")) name = name.Replace("  ", " ");
        if (name.Length > 0) return name;

        // A catalog description of "-" counts as empty.
        if (catalogRow != null && catalogRow.Length > 1 && !string.IsNullOrWhiteSpace(catalogRow[1]) && catalogRow[1].Trim() != "-")
            return catalogRow[1].Trim();
        return partNumber;
    }

    /// <summary>Supplier columns rebuilt from a PartsList.csv row, padded to 12.</summary>
    private static string[] SuppliersFor(string[] catalogRow)
    {
        // Twelve cells, one for each of the four supplier and manufacturer groups of three in
        // Header; "-" marks an empty one.
        var cells = new string[12];
        for (int i = 0; i < cells.Length; i++) cells[i] = "-";
        // A row with fewer than three cells has no supplier data.
        if (catalogRow == null || catalogRow.Length < 3) return cells;

        // A misaligned row (digits in the first supplier cell) is not
        // something BOM.csv should be built from.
        if (catalogRow[2].Trim().IndexOfAny("0123456789".ToCharArray()) >= 0) return cells;

        for (int i = 0; i < cells.Length; i++)
        {
            // PartsList columns 2 to 13 map to BOM columns 4 to 15; columns 0 and 1 hold the part
            // number and description.
            int source = i + 2;
            if (source >= catalogRow.Length) break;
            string value = catalogRow[source].Trim();
            // Blank cells are written as "-", matching the padding.
            if (value.Length == 0) value = "-";
            cells[i] = value;
        }
        return cells;
    }

    /// <summary>
    /// PartsList.csv keyed by part number, case-insensitively. Looked for in
    /// the component folder, then in the parent of the part folder.
    /// </summary>
    private static Dictionary<string, string[]> LoadPartsList(string componentFolder, string partFolder)
    {
        var rows = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

        string listPath = "";
        // With no component folder, listPath stays empty, File.Exists fails on it, and the parent
        // folder is tried.
        if (!string.IsNullOrEmpty(componentFolder))
            listPath = Path.Combine(componentFolder, "PartsList.csv");
        if (!File.Exists(listPath))
        {
            // For example "C:\Parts\T1407" gives "C:\Parts\PartsList.csv". With a trailing
            // separator, GetParent returns the part folder itself.
            var parent = Directory.GetParent(partFolder);
            if (parent != null) listPath = Path.Combine(parent.FullName, "PartsList.csv");
        }
        if (!File.Exists(listPath)) return rows;

        bool header = false;
        foreach (string line in File.ReadAllLines(listPath))
        {
            // The first line is always skipped as the header, whatever it holds.
            if (!header) { header = true; continue; }
            List<string> cells = ParseCsvLine(line);
            if (cells.Count == 0) continue;

            string partNumber = cells[0].Trim();
            if (partNumber.Length == 0 || partNumber == "-") continue;
            // On duplicate part numbers the first row wins.
            if (!rows.ContainsKey(partNumber)) rows.Add(partNumber, cells.ToArray());
        }
        return rows;
    }

    /// <summary>
    /// One CSV line with RFC 4180 quoting — fields may hold commas and
    /// quotation marks (doubled).
    /// </summary>
    private static List<string> ParseCsvLine(string line)
    {
        var cells = new List<string>();
        var cell = new StringBuilder();
        bool inQuotes = false;

        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];
            if (inQuotes)
            {
                if (c == '"')
                {
                    // Inside quotes a doubled quote is one literal quote, so "a""b" gives a"b.
                    if (i + 1 < line.Length && line[i + 1] == '"') { cell.Append('"'); i++; }
                    else inQuotes = false;
                }
                else cell.Append(c);
            }
            else
            {
                // A quote opens quoting anywhere in a field, and its text joins the same cell.
                if (c == '"') inQuotes = true;
                else if (c == ',') { cells.Add(cell.ToString()); cell.Length = 0; }
                else cell.Append(c);
            }
        }
        // The last cell is always added: an empty line gives one empty cell and a trailing comma
        // gives a trailing empty cell.
        cells.Add(cell.ToString());
        return cells;
    }

    /// <summary>Write BOM.csv, CRLF, fields quoted.</summary>
    private static void WriteBom(string bomPath, List<BomLine> lines)
    {
        var text = new StringBuilder();
        text.AppendLine(Header);
        // A blank row follows the header.
        text.AppendLine("\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\"");

        foreach (BomLine line in lines)
        {
            // 16 = 4 leading columns + 12 supplier cells, the column count of Header.
            string[] cells = new string[16];
            cells[0] = line.RefDesignator;
            cells[1] = line.PartNumber;
            cells[2] = line.Description;
            cells[3] = line.Quantity.ToString();
            // Relies on SuppliersFor always returning exactly 12 cells.
            for (int i = 0; i < 12; i++) cells[4 + i] = line.Suppliers[i];

            for (int i = 0; i < cells.Length; i++)
                cells[i] = "\"" + (cells[i] ?? "").Replace("\"", "\"\"") + "\"";
            text.AppendLine(string.Join(",", cells));
        }

        // UTF8Encoding(false) writes no byte-order mark.
        File.WriteAllText(bomPath, text.ToString(), new UTF8Encoding(false));
    }

    private class BomLine
    {
        public string RefDesignator, PartNumber, Description;
        public int Quantity;
        public string[] Suppliers;
    }
}
