/*
 * Connects a WebView2 editor page to the file system for one _diagram.json. The page posts JSON
 * messages, HandleMessage routes them to loading, saving, building or splitting off a sheet, and
 * each answer goes back through Reply as a JSON string. A build fills a harness page with the
 * diagram engine and the data, renders it in a hidden second WebView2, and collects the static
 * HTML and the wire list. It then prints a PDF and writes the outputs beside the drawing and to
 * any copyTo folders. A new drawing takes the next free document number, registers a part folder
 * and a PartsList.csv row, and is built through a second host instance; BuildRunning is shared by
 * builds and new drawings, and PageDirty is cleared after the host's own writes.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Management;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System.Windows.Forms;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Encodings.Web;
using System.IO;
using System.Text;
using System.Net;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SurferBuddy.PreviewControls
{
    // Hosts the diagram editor page in a WebView2 and does its file work for it.
    //
    // The page never touches files. It sends messages, named after the keys they carry:
    //   {sb,"ready"}                             the page asks for the diagram
    //   {sb,"dirty",value}           bool        unsaved changes
    //   {sb,"save",json}                         save as NNNNNN_diagram.json
    //   {sb,"build",rev}                         build the HTML, PDF and wire list
    //   {sb,"newDoc",sheet,title,remove}         a new drawing from one sheet
    public class DiagramEditorHost : IQuickViewEditor
    {
        // The printed page's margin.
        private const double PageMarginMm = 10.0;
        /// <summary>
        /// Page sizes are kept in millimetres and divided by this for the WebView2 print settings,
        /// which take inches; A3 landscape is 420 / 25.4 ≈ 16.54 inches wide.
        /// </summary>
        private const double MmPerInch = 25.4;

        // Used when the drawing has no harness page of its own. The engine's code
        // goes in place of the slot comment.
        private const string PlainPage =
            "<!DOCTYPE html>\n" +
            "<html lang=\"en\"><head><meta charset=\"utf-8\"><title>{title}</title>\n" +
            "<style>\n:root{--ink:#1d2330;--mut:#5b6474;--line:#d9dde4}\n" +
            "body{margin:0;font:14px \"Segoe UI\",system-ui,sans-serif;color:var(--ink);background:#fbfaf7}\n" +
            "main{padding:18px 24px 40px;max-width:1600px;margin:auto}\n" +
            "h1{font-size:24px;margin:0 0 6px} h2{font-size:17px;margin:20px 0 8px}\n" +
            ".sheet{background:#fff;border:1px solid var(--line);border-radius:10px;padding:8px}\n" +
            "svg{display:block;width:100%;height:auto} svg text{font-family:\"Segoe UI\",system-ui,sans-serif}\n" +
            "table{border-collapse:collapse;width:100%;background:#fff;border:1px solid var(--line);font-size:13px}\n" +
            "th,td{border-bottom:1px solid #e3e6eb;padding:4px 8px;text-align:left} th{background:#f4f6f8}\n" +
            "td.m{font-family:Consolas,monospace} tr.nf td{color:#9aa1ad}\n" +
            "@media print{main{padding:0;max-width:none}.sheet{border:0;padding:0}table{font-size:9px}}\n" +
            "</style></head><body><main>\n" +
            "<div style=\"display:flex;flex-wrap:wrap;justify-content:space-between;align-items:baseline;gap:8px 24px\">\n" +
            "<h1 id=\"sb-title\"></h1><div id=\"sb-stamp\" style=\"font:600 14px Consolas,monospace;border:1.5px solid #1d2330;border-radius:6px;padding:4px 10px\"></div></div>\n" +
            "{holders}\n</main><script>\n/*SB_DIAGRAM*/\n</script></body></html>\n";

        // Run in the rendered page: the check errors if any, else the wire list, the
        // number of drawings and the page without its scripts.
        private const string HarvestScript =
            "(() => {\n" +
            "  const errors = document.getElementById('sb-errors');\n" +
            "  if (errors) return JSON.stringify({ errors: errors.textContent });\n" +
            "  const csv = SBDiagram.wireListCsv(SB_DIAGRAM_DATA);\n" +
            "  document.querySelectorAll('script').forEach(s => s.remove());\n" +
            "  return JSON.stringify({ csv: csv, svg: document.querySelectorAll('svg').length, html: document.documentElement.outerHTML });\n" +
            "})()";

        /// <summary>
        /// The editor page's view: replies are posted to it, and its Environment creates the hidden
        /// view that renders and prints builds.
        /// </summary>
        private readonly CoreWebView2 editorView;
        private readonly string diagramPath;
        /// <summary>
        /// The folder holding the diagram file. The harness template, the outputs and the wire list
        /// go here, and relative copyTo folders are resolved from it.
        /// </summary>
        private readonly string documentFolder;
        /// <summary>
        /// The six-digit number the host was opened for; saves and builds refuse a diagram whose
        /// doc.number differs from it.
        /// </summary>
        private readonly string documentNumber;
        /// <summary>
        /// Its window Handle is the parent of the hidden print view.
        /// </summary>
        private readonly Control uiOwner;

        /// <summary>
        /// Set from the page's "dirty" message and cleared after each write the host makes itself,
        /// so it follows unsaved edits in the page.
        /// </summary>
        public bool PageDirty { get; private set; }
        /// <summary>
        /// Set before the first await in RunBuild and NewDrawingFromSheet and cleared in their
        /// finally blocks. Either method returns at once while it is true, so at most one build or
        /// new drawing runs through this instance.
        /// </summary>
        public bool BuildRunning { get; private set; }

        // The Add Part step that writes a part's Properties, and the folder of the
        // components (null when none). A new drawing needs both.
        public static Action<string[], string> WritePartProperties;
        public static Func<string> ComponentFolderSource = () => null;

        /// <summary>
        /// Bounds for NextDocumentNumber; written as six digits, the block is 001000 to 001999.
        /// </summary>
        private const int DocumentBlockLow = 1000;
        private const int DocumentBlockHigh = 1999;

        /// <summary>
        /// Only stores its arguments. NewDrawingFromSheet also makes a second instance, on the same
        /// view and owner, for the file it has just created.
        /// </summary>
        public DiagramEditorHost(CoreWebView2 view, string diagramFilePath, string docNumber, Control owner)
        {
            editorView = view;
            diagramPath = diagramFilePath;
            documentFolder = Path.GetDirectoryName(diagramFilePath);
            documentNumber = docNumber;
            uiOwner = owner;
        }

        // Where the diagram engine lives: Diagram/ beside the program.
        public static string EditorFolder => Path.Combine(AppContext.BaseDirectory, "Diagram");

        // A _diagram_template.html may be passed instead. When its _diagram.json sits
        // beside it and names an output page that exists, that page is opened instead.
        public static string PageForTemplate(string htmlPath)
        {
            // Any failure, such as unreadable or malformed JSON, falls back to opening the path
            // that was passed in.
            try
            {
                // Example: 001234_diagram_template.html captures 001234, so 001234_diagram.json is
                // looked for in the same folder; .htm also matches and case is ignored.
                var match = Regex.Match(Path.GetFileName(htmlPath), @"^(\d{6})_diagram_template\.html?$",
                                        RegexOptions.IgnoreCase);
                if (!match.Success) return htmlPath;

                string folder = Path.GetDirectoryName(htmlPath);
                string diagram = Path.Combine(folder, match.Groups[1].Value + "_diagram.json");
                if (!File.Exists(diagram)) return htmlPath;

                using JsonDocument parsed = JsonDocument.Parse(File.ReadAllText(diagram));
                if (parsed.RootElement.TryGetProperty("doc", out JsonElement doc) &&
                    doc.TryGetProperty("output", out JsonElement output))
                {
                    // With doc.output "001234_Panel", the page sought is 001234_Panel.html beside
                    // the template. A non-string output throws and lands in the catch.
                    string page = Path.Combine(folder, output.GetString() + ".html");
                    if (File.Exists(page)) return page;
                }
                return htmlPath;
            }
            catch (Exception) { return htmlPath; }
        }

        // A diagram's number is in its file name, or in the DOC stamp of the drawing that
        // names it. The _diagram.json is looked for beside the drawing, then in the
        // folder named for the number next to the drawing's folder.
        private static readonly Regex DocStampPattern = new Regex(@"DOC (\d{6})");
        public static string FindDiagram(string drawingPath, out string docNumber)
        {
            // Null is returned on every path that finds nothing, but docNumber can still be set
            // when a number was found and no _diagram.json was.
            docNumber = null;
            try
            {
                string name = Path.GetFileName(drawingPath);
                // The editor's own page is never treated as a drawing.
                if (name.EndsWith("_editor.html", StringComparison.OrdinalIgnoreCase)) return null;

                var fromName = Regex.Match(name, @"^(\d{6})_");
                if (fromName.Success) docNumber = fromName.Groups[1].Value;
                else
                {
                    var info = new FileInfo(drawingPath);
                    // Files over 8 MiB are not read in search of a stamp; null is returned
                    // instead.
                    if (info.Length > 8 * 1024 * 1024) return null;
                    Match stamp = DocStampPattern.Match(File.ReadAllText(drawingPath));
                    if (!stamp.Success) return null;
                    docNumber = stamp.Groups[1].Value;
                }

                var folders = new List<string> { Path.GetDirectoryName(drawingPath) };
                // This is the grandparent directory. For C:\parts\001500\sheet.html stamped DOC
                // 001234, the search tries C:\parts\001500\001234_diagram.json, then
                // C:\parts\001234\001234_diagram.json. A drawing at a root has no grandparent, so
                // only its own folder is searched.
                string parent = Path.GetDirectoryName(Path.GetDirectoryName(drawingPath));
                if (parent != null) folders.Add(Path.Combine(parent, docNumber));
                foreach (string folder in folders)
                {
                    string candidate = Path.Combine(folder, docNumber + "_diagram.json");
                    if (File.Exists(candidate)) return candidate;
                }
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Returns true only for the five subjects this host knows. A message that is not a JSON
        /// object with an sb property, or that has another subject, returns false. The async
        /// handlers are started without being awaited and report back through Reply.
        /// </summary>
        public bool HandleMessage(string json)
        {
            // A cheap test that skips parsing for messages that cannot be a JSON object.
            if (json == null || !json.StartsWith("{")) return false;

            JsonElement message;
            // Clone makes the element independent of the JsonDocument it came from, which is
            // then disposed.
            try { using (JsonDocument parsed = JsonDocument.Parse(json)) message = parsed.RootElement.Clone(); }
            catch (JsonException) { return false; }

            if (message.ValueKind != JsonValueKind.Object ||
                !message.TryGetProperty("sb", out JsonElement subject)) return false;

            switch (subject.GetString())
            {
                case "ready":
                    SendDiagram();
                    return true;

                case "dirty":
                    // Any value other than JSON true, including a missing value, counts as clean.
                    PageDirty = message.TryGetProperty("value", out JsonElement dirty) &&
                                dirty.ValueKind == JsonValueKind.True;
                    return true;

                case "save":
                    SaveDiagram(message.TryGetProperty("json", out JsonElement text) ? text.GetString() : null);
                    return true;

                case "build":
                    // A missing or null rev becomes empty, which RunBuild treats as rebuilding at
                    // the current revision.
                    RunBuild((message.TryGetProperty("rev", out JsonElement rev) ? rev.GetString() : "") ?? "");
                    return true;

                case "newDoc":
                    NewDrawingFromSheet(message);
                    return true;
            }
            return false;
        }

        // Make a new drawing from one sheet of the open diagram: the next document
        // number, a new part folder with its Properties and a PartsList.csv row, and a
        // _diagram.json holding a copy of that sheet, which is then built. With remove,
        // the sheet leaves this diagram once the new drawing has built.
        private async void NewDrawingFromSheet(JsonElement message)
        {
            // Checked and set before the first await, so a second request during a build is
            // dropped without a reply.
            if (BuildRunning) return;
            string sheetId = message.TryGetProperty("sheet", out JsonElement sheetIdJson) ? sheetIdJson.GetString() : null;
            string title = (message.TryGetProperty("title", out JsonElement titleJson) ? (titleJson.GetString() ?? "") : "").Trim();
            bool removeSheet = message.TryGetProperty("remove", out JsonElement removeJson) && removeJson.ValueKind == JsonValueKind.True;
            BuildRunning = true;
            // A fresh folder for each run, deleted in finally whatever the outcome.
            string temporaryFolder = Path.Combine(Path.GetTempPath(), "sbdiagram_" + Guid.NewGuid().ToString("N"));
            string created = null;
            try
            {
                string componentFolder = ComponentFolderSource();
                if (string.IsNullOrEmpty(componentFolder) || !Directory.Exists(componentFolder))
                    throw new InvalidOperationException("the component folder is not set or not reachable");
                if (WritePartProperties == null) throw new InvalidOperationException("no Properties writer");
                if (title.Length == 0) throw new InvalidDataException("the new drawing needs a title");

                // The sheet is taken from the file on disk, not from the page, so unsaved edits in
                // the page are not carried over; hence the "Save first" hint below.
                JsonNode source = JsonNode.Parse(File.ReadAllText(diagramPath, Encoding.UTF8));
                JsonArray sheets = source["sheets"]?.AsArray() ?? new JsonArray();
                int sheetIndex = -1;
                for (int index = 0; index < sheets.Count; index++)
                    if (sheets[index]?["id"]?.GetValue<string>() == sheetId) sheetIndex = index;
                if (sheetIndex < 0)
                    throw new InvalidDataException("sheet " + sheetId + " is not in the saved diagram (Save first)");
                // Removing the only sheet would leave this drawing empty, so it is refused before
                // anything is created.
                if (removeSheet && sheets.Count < 2)
                    throw new InvalidDataException("the last sheet of a drawing cannot be removed");

                string number = NextDocumentNumber(componentFolder);
                string newFolder = Path.Combine(componentFolder, number);
                CreateDocumentPart(componentFolder, number, title);
                // Set only once the part folder and the PartsList.csv row exist, so the failure
                // message can say whether something was already created.
                created = number;

                JsonNode sourceDoc = source["doc"];
                string newBase = number + "_" + FileSlug(title);
                var copyTo = new JsonArray();
                foreach (JsonNode target in sourceDoc?["copyTo"]?.AsArray() ?? new JsonArray())
                {
                    // copyTo folders are relative to the old drawing's folder, so each is made
                    // absolute and then relative to the new folder. Example: old folder
                    // C:\parts\001200 with "..\out" gives C:\parts\out, which from C:\parts\001234
                    // is again "..\out". Every copy takes the new base name.
                    string target_folder = Path.GetFullPath(Path.Combine(documentFolder, target?["folder"]?.GetValue<string>() ?? ""));
                    copyTo.Add(new JsonObject { ["folder"] = Path.GetRelativePath(newFolder, target_folder), ["base"] = newBase });
                }

                // DeepClone is needed because a JsonNode can have only one parent. The copy also
                // leaves the original in sheets when removal is not asked for or the build fails.
                JsonNode carried = sheets[sheetIndex].DeepClone();
                // The single carried sheet has pageBreak forced to false.
                carried["pageBreak"] = false;
                var newDoc = new JsonObject
                {
                    ["number"] = number,
                    ["title"] = title,
                    ["rev"] = "A",
                    ["date"] = DateTime.Today.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture),
                    ["part"] = sourceDoc?["part"]?.DeepClone(),
                    ["page"] = sourceDoc?["page"]?.DeepClone(),
                    ["output"] = newBase,
                    ["copyTo"] = copyTo
                };
                var newDiagram = new JsonObject
                {
                    ["format"] = "sb-diagram 1",
                    ["doc"] = newDoc,
                    ["netClasses"] = source["netClasses"]?.DeepClone() ?? new JsonObject()
                };
                if (source["wireColours"] != null) newDiagram["wireColours"] = source["wireColours"].DeepClone();
                newDiagram["sheets"] = new JsonArray(carried);
                string newPath = Path.Combine(newFolder, number + "_diagram.json");
                // Written without a BOM, through JsonText, before the build reads it back from
                // disk.
                File.WriteAllText(newPath, JsonText(newDiagram), new UTF8Encoding(false));

                // A second host on the same view builds the new file. With an empty revision it
                // keeps Rev A and returns no updated JSON, so its third value is discarded.
                var builder = new DiagramEditorHost(editorView, newPath, number, uiOwner);
                var (built, buildReport, _) = await builder.Build("", temporaryFolder);
                if (!built)
                {
                    // Returns without removing the sheet; the created part folder and row stay,
                    // and the message says so.
                    Reply(new { sb = "newDoc", ok = false,
                        text = "DOC " + number + " was created in " + newFolder + " but its build failed:\n" + buildReport });
                    return;
                }

                // Removal last, and only after the new drawing built: if the build
                // fails, the sheet is still here to be tried again.
                string updatedJson = null;
                if (removeSheet)
                {
                    sheets.RemoveAt(sheetIndex);
                    // The modified source node now lacks the sheet. The same text goes to disk and
                    // back to the page, so the file and the page agree.
                    updatedJson = JsonText(source);
                    WriteDiagramFile(updatedJson);
                    PageDirty = false;   // own write
                }

                string text = "New drawing DOC " + number + " Rev A from sheet " + sheetId + ": " + newFolder + "\n" +
                              buildReport + (removeSheet
                                  ? "\nSheet " + sheetId + " was removed from DOC " + documentNumber +
                                    " (Build this drawing to update its PDF)."
                                  : "");
                if (updatedJson != null) Reply(new { sb = "newDoc", ok = true, text, json = updatedJson });
                else Reply(new { sb = "newDoc", ok = true, text });
            }
            catch (Exception failure)
            {
                // Errors from any step end up here, both from the checks before creation and from
                // the build's own exceptions.
                Reply(new { sb = "newDoc", ok = false,
                    text = (created != null ? "DOC " + created + " was created, then: " : "Nothing created: ") + failure.Message });
            }
            finally
            {
                BuildRunning = false;
                // Delete failures are ignored, since the folder may not exist if the build never
                // got that far.
                try { Directory.Delete(temporaryFolder, true); } catch (Exception) { }
            }
        }

        private static string JsonText(JsonNode node)
        {
            return node.ToJsonString(new JsonSerializerOptions
            {
                WriteIndented = true, IndentSize = 1, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            }).Replace("\r\n", "\n") + "\n";
        }

        // The drawing name minus the number prefix, in the form the hand-made
        // drawings use: a filename slug (underscores, no dots or spaces).
        private static string FileSlug(string title)
        {
            // Example: "Main Panel, Rev.2" becomes Main_Panel_Rev_2. Each run of other characters
            // turns into one underscore, and leading or trailing underscores are trimmed.
            string slug = Regex.Replace(title, @"[^A-Za-z0-9\-]+", "_").Trim('_');
            if (slug.Length > 40)
            {
                // Searches backwards from index 40 for an underscore. A cut after index 10 keeps
                // whole words; otherwise the slug is cut hard at 40 characters.
                int cut = slug.LastIndexOf('_', 40);
                slug = cut > 10 ? slug.Substring(0, cut) : slug.Substring(0, 40).TrimEnd('_');
            }
            // A title with no letters, digits or hyphens yields "diagram".
            return slug.Length > 0 ? slug : "diagram";
        }

        // The next free number: after the highest in DOC 1000-1999, and not used by a
        // part folder or any item in PartsList.csv.
        public static string NextDocumentNumber(string componentFolder)
        {
            // Numbers come from six-digit folder names and from six-digit first fields of
            // PartsList.csv; NumberStyles.None rejects signs and spaces.
            var used = new HashSet<int>();
            foreach (string folder in Directory.GetDirectories(componentFolder))
            {
                string name = Path.GetFileName(folder);
                if (name.Length == 6 && int.TryParse(name, NumberStyles.None, CultureInfo.InvariantCulture, out int number))
                    used.Add(number);
            }
            foreach (string numberText in PartsListNumbers(componentFolder))
                if (numberText.Length == 6 && int.TryParse(numberText, NumberStyles.None, CultureInfo.InvariantCulture, out int number))
                    used.Add(number);
            // 999 stands for "none found" and gives 001000 when the block is empty. Example: used
            // {1000, 1001, 1003, 2500} gives best 1003 and the result 001004; gaps below the
            // highest number are not reused.
            int best = 999;
            foreach (int number in used) if (number >= DocumentBlockLow && number <= DocumentBlockHigh && number > best) best = number;
            int next = best + 1;
            while (used.Contains(next)) next++;
            // The search can run past 1999, and the result is then refused.
            if (next > DocumentBlockHigh) throw new InvalidOperationException("document block 001000-001999 is full");
            return next.ToString("D6", CultureInfo.InvariantCulture);
        }

        private static HashSet<string> PartsListNumbers(string componentFolder)
        {
            var numbers = new HashSet<string>();
            string table = Path.Combine(componentFolder, "PartsList.csv");
            if (!File.Exists(table)) return numbers;
            foreach (string line in File.ReadLines(table))
            {
                // Captures the first CSV field up to the next quote or comma, skipping an optional
                // BOM and opening quote; "001234","Panel" gives 001234. Every non-empty first
                // field is kept, a header row included.
                var match = Regex.Match(line, @"^\uFEFF?""?([^"",]*)");
                if (match.Success && match.Groups[1].Value.Trim().Length > 0) numbers.Add(match.Groups[1].Value.Trim());
            }
            return numbers;
        }

        // Register the new drawing: a part folder with its Properties through the
        // Add Part step, then a PartsList.csv row. The table is backed up first, and
        // the folder is removed again if its Properties cannot be written.
        private static void CreateDocumentPart(string componentFolder, string number, string title)
        {
            // Tabs, line breaks, quotes and commas become spaces and whitespace runs collapse, so
            // the title fits inside one quoted CSV field without escaping.
            string partTitle = Regex.Replace(Regex.Replace(title, @"[\r\n\t\"",]+", " "), @"\s+", " ").Trim();
            string folder = Path.Combine(componentFolder, number);
            string table = Path.Combine(componentFolder, "PartsList.csv");
            // Both checks run before anything is written, so an existing folder or row stops the
            // step with nothing changed.
            if (Directory.Exists(folder)) throw new InvalidOperationException("the part folder " + folder + " already exists");
            if (PartsListNumbers(componentFolder).Contains(number))
                throw new InvalidOperationException(number + " is already in PartsList.csv");

            // All 22 fields go to the Properties writer, while the CSV row below takes only the
            // first 20.
            var fields = new string[22];
            fields[0] = number;
            fields[1] = partTitle;
            for (int field = 2; field <= 16; field++) fields[field] = "-";
            fields[17] = "0"; fields[18] = "1"; fields[19] = "1"; fields[20] = ""; fields[21] = "";

            // A copy timestamped to the millisecond is made in the temp folder before the table is
            // touched.
            string backupFolder = Path.Combine(Path.GetTempPath(), "SurferBuddyPro");
            Directory.CreateDirectory(backupFolder);
            if (File.Exists(table))
                File.Copy(table, Path.Combine(backupFolder,
                    "PartsList_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff", CultureInfo.InvariantCulture) + ".csv"));

            Directory.CreateDirectory(folder);
            // The Properties write comes before the CSV row. If it throws, the new folder is
            // deleted and the exception rethrown, so no row is appended for a folder that is gone.
            try { WritePartProperties(fields, Path.Combine(folder, "Properties")); }
            catch (Exception) { try { Directory.Delete(folder, true); } catch (Exception) { } throw; }

            // Append the row, after a break if the file does not end with one.
            bool endsWithBreak = true;
            if (File.Exists(table))
            {
                using var stream = File.OpenRead(table);
                if (stream.Length > 0)
                {
                    // Only the last byte is read; an empty or missing file counts as ending with a
                    // break.
                    stream.Seek(-1, SeekOrigin.End);
                    int last = stream.ReadByte();
                    endsWithBreak = last == '\n' || last == '\r';
                }
            }
            var row = new StringBuilder();
            // Each field is quoted and comma-separated, CRLF ends the row, and the text is
            // appended without a BOM.
            for (int column = 0; column < 20; column++)
                row.Append(column == 0 ? "" : ",").Append('"').Append(fields[column]).Append('"');
            File.AppendAllText(table, (endsWithBreak ? "" : "\r\n") + row + "\r\n", new UTF8Encoding(false));
        }

        private void Reply(object answer)
        {
            // Every answer is serialized to JSON and posted as a string, which the page must
            // parse; posting errors are swallowed.
            try { editorView.PostWebMessageAsString(JsonSerializer.Serialize(answer)); }
            catch (Exception) { }
        }

        private void SendDiagram()
        {
            // Sends the raw file text, not a parsed object; a read error is reported under the
            // "built" subject.
            try { Reply(new { sb = "load", json = File.ReadAllText(diagramPath, Encoding.UTF8), file = Path.GetFileName(diagramPath) }); }
            catch (Exception failure) { Reply(new { sb = "built", ok = false, text = "Could not read " + diagramPath + ": " + failure.Message }); }
        }

        private void SaveDiagram(string text)
        {
            try
            {
                if (string.IsNullOrEmpty(text)) throw new InvalidDataException("the page sent no diagram");
                // doc.number must be a JSON string equal to documentNumber. A numeric value or
                // malformed JSON throws and becomes a save failure.
                string claimed = JsonNode.Parse(text)?["doc"]?["number"]?.GetValue<string>();
                if (claimed != documentNumber) throw new InvalidDataException(
                    "doc.number is " + (claimed ?? "missing") + " but the file is " + documentNumber + "_diagram.json");
                WriteDiagramFile(text);
                PageDirty = false;
                Reply(new { sb = "saved", ok = true, text = "Saved " + Path.GetFileName(diagramPath) });
            }
            catch (Exception failure) { Reply(new { sb = "saved", ok = false, text = "Save failed: " + failure.Message }); }
        }

        // Save the diagram with one backup beside it, never half-writing the original.
        private void WriteDiagramFile(string text)
        {
            // The .bak is overwritten each time, so it holds the version from before the latest
            // write.
            if (File.Exists(diagramPath)) File.Copy(diagramPath, diagramPath + ".bak", true);
            string temporary = diagramPath + ".sbtmp";
            File.WriteAllText(temporary, text.Replace("\r\n", "\n"), new UTF8Encoding(false));
            // The text goes to .sbtmp first and is then moved over the file with overwrite, so the
            // original is replaced only by a complete file.
            File.Move(temporary, diagramPath, true);
        }

        private async void RunBuild(string revision)
        {
            if (BuildRunning) return;
            // Empty rebuilds at the current revision; anything else must be exactly one ASCII
            // letter, uppercased below, so "f" becomes F.
            if (revision.Length > 0 && !Regex.IsMatch(revision, @"^[A-Za-z]$"))
            { Reply(new { sb = "built", ok = false, text = "The revision is one letter, for example F." }); return; }

            BuildRunning = true;
            string temporaryFolder = Path.Combine(Path.GetTempPath(), "sbdiagram_" + Guid.NewGuid().ToString("N"));
            try
            {
                // Build returns ordinary failures as ok false with a message. Exceptions, such as
                // an output name refused by CheckOutputName, come to the catch below.
                var (ok, text, updatedJson) = await Build(revision.ToUpperInvariant(), temporaryFolder);
                if (updatedJson != null) Reply(new { sb = "built", ok, text, json = updatedJson });
                else Reply(new { sb = "built", ok, text });
            }
            catch (Exception failure) { Reply(new { sb = "built", ok = false, text = "Build failed: " + failure.Message }); }
            finally
            {
                BuildRunning = false;
                try { Directory.Delete(temporaryFolder, true); } catch (Exception) { }
            }
        }

        /// <summary>
        /// Returns success, a report for the page, and the updated diagram text when a revision was
        /// set (null otherwise). Nothing leaves the temporary folder until rendering, the checks
        /// and the PDF have all succeeded.
        /// </summary>
        private async Task<(bool Ok, string Text, string Json)> Build(string revision, string temporaryFolder)
        {
            JsonNode diagram = JsonNode.Parse(File.ReadAllText(diagramPath, Encoding.UTF8));
            JsonNode doc = diagram["doc"];
            // doc is a reference into diagram, so the rev and date set below are also part of the
            // text written back at the end.
            if (doc == null || doc["number"]?.GetValue<string>() != documentNumber)
                return (false, "doc.number does not match " + Path.GetFileName(diagramPath) + ". Nothing built.", null);

            if (revision.Length > 0)
            {
                doc["rev"] = revision;
                doc["date"] = DateTime.Today.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
            }

            string enginePath = Path.Combine(EditorFolder, "sb_diagram.js");
            if (!File.Exists(enginePath)) return (false, "The diagram engine is missing: " + enginePath, null);

            // The document's harness page is the template; a drawing that has none
            // gets a plain one.
            string harnessPath = Path.Combine(documentFolder, documentNumber + "_diagram_template.html");
            string page;
            if (File.Exists(harnessPath)) page = File.ReadAllText(harnessPath, Encoding.UTF8);
            else
            {
                var holders = new StringBuilder();
                // The plain page gets one empty placeholder div per sheet, sb-sheet-<id>, with
                // HTML-encoded ids, for the engine to draw into.
                foreach (JsonNode sheet in diagram["sheets"]?.AsArray() ?? new JsonArray())
                    holders.Append("<div id=\"sb-sheet-" + WebUtility.HtmlEncode(sheet?["id"]?.GetValue<string>() ?? "") + "\"></div>\n");
                string plainName = doc["title"]?.GetValue<string>() ?? documentNumber;
                // The page title falls back to the document number when doc.title is missing.
                page = PlainPage.Replace("{title}", WebUtility.HtmlEncode(plainName)).Replace("{holders}", holders.ToString());
            }
            if (!page.Contains("/*SB_DIAGRAM*/"))
                return (false, Path.GetFileName(harnessPath) + " has no /*SB_DIAGRAM*/ slot. Nothing built.", null);

            // Escaping "</" keeps the data from closing the script element.
            string data = diagram.ToJsonString(null).Replace("</", "<\\/");
            // The data script follows the engine text in the same script element, so SBDiagram
            // already exists when renderPage is called.
            string dataScript = "var SB_DIAGRAM_DATA = " + data + ";\n" +
                                "SBDiagram.renderPage(document, SB_DIAGRAM_DATA);\n";

            const string slot = "/*SB_DIAGRAM*/";
            // Only the first slot is replaced; the check above makes sure at is never -1.
            int at = page.IndexOf(slot, StringComparison.Ordinal);
            page = page.Substring(0, at) + File.ReadAllText(enginePath, Encoding.UTF8) + "\n" + dataScript +
                   page.Substring(at + slot.Length);

            // The filled page goes to the temporary folder; the template is never
            // changed. The PDF prints that copy.
            Directory.CreateDirectory(temporaryFolder);
            File.WriteAllText(Path.Combine(temporaryFolder, "source.html"), page, new UTF8Encoding(false));

            var (pageWidthMm, pageHeightMm) = PageOf(doc["page"]);

            // A hidden second view renders and prints the page.
            CoreWebView2Controller printer = await editorView.Environment.CreateCoreWebView2ControllerAsync(uiOwner.Handle);
            try
            {
                printer.IsVisible = false;
                CoreWebView2 printView = printer.CoreWebView2;
                // A fresh random host name for each build maps only this build's temporary folder.
                string host = "sbbuild" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".local";
                printView.SetVirtualHostNameToFolderMapping(host, temporaryFolder, CoreWebView2HostResourceAccessKind.Allow);

                var loaded = new TaskCompletionSource<bool>();
                // The handler is attached before Navigate so completion cannot be missed;
                // TrySetResult tolerates a second event.
                printView.NavigationCompleted += (sender, args) => loaded.TrySetResult(args.IsSuccess);
                printView.Navigate("https://" + host + "/source.html");
                // Waits at most 60 seconds; a timeout or a failed navigation returns before
                // anything is written.
                if (await Task.WhenAny(loaded.Task, Task.Delay(60000)) != loaded.Task || !loaded.Task.Result)
                    return (false, "The page did not load for printing. Nothing written.", null);

                using JsonDocument harvested = JsonDocument.Parse(
                    JsonSerializer.Deserialize<string>(await printView.ExecuteScriptAsync(HarvestScript)));
                // ExecuteScriptAsync returns the script's result as JSON. Because HarvestScript
                // returns a string, that result is a JSON string literal, so it is deserialized
                // once to unwrap it and then parsed into the harvest object.
                JsonElement harvest = harvested.RootElement;
                // An sb-errors element in the page means the engine's checks failed, and its text
                // goes back to the page.
                if (harvest.TryGetProperty("errors", out JsonElement errors))
                    return (false, "Diagram checks failed, nothing built:\n" + errors.GetString(), null);
                // Zero svg elements means nothing was drawn.
                if (harvest.GetProperty("svg").GetInt32() == 0)
                    return (false, "The page drew no diagram. Nothing written.", null);

                // outerHTML lacks the doctype, so it is added back. The harvest already removed
                // the scripts, so the output page is static.
                string pageHtml = "<!DOCTYPE html>\n" + harvest.GetProperty("html").GetString();
                string csv = harvest.GetProperty("csv").GetString() ?? "";

                string pdfPath = Path.Combine(temporaryFolder, "out.pdf");
                CoreWebView2PrintSettings settings = printView.Environment.CreatePrintSettings();
                settings.Orientation = CoreWebView2PrintOrientation.Portrait;
                // PageOf gives the size in millimetres, converted here to inches; Letter portrait
                // is 215.9 × 279.4 mm, or 8.5 × 11 inches.
                settings.PageWidth = pageWidthMm / MmPerInch;
                settings.PageHeight = pageHeightMm / MmPerInch;
                // 0.3937... inches is 10 mm, PageMarginMm divided by MmPerInch, applied on all
                // four sides.
                settings.MarginTop = settings.MarginBottom = settings.MarginLeft = settings.MarginRight = 0.3937007874015748;
                settings.ShouldPrintBackgrounds = true;
                settings.ShouldPrintHeaderAndFooter = false;

                if (!await printView.PrintToPdfAsync(pdfPath, settings))
                    return (false, "The PDF was not written. Nothing copied.", null);
                // A PDF that is missing or smaller than 10000 bytes is treated as not written.
                if (!File.Exists(pdfPath) || new FileInfo(pdfPath).Length < 10000)
                    return (false, "The PDF was not written. Nothing copied.", null);

                // What it copies to, relative to this drawing's folder. Validated fully
                // before the first copy, so no drawing goes out while another fails.
                string output = doc["output"]?.GetValue<string>();
                // Without doc.output the outputs are named after the document number.
                if (string.IsNullOrEmpty(output)) output = documentNumber;
                // The drawing's own folder is always the first target. copyTo entries follow, each
                // with its own base or the output name.
                var targets = new List<(string Folder, string Base)> { (documentFolder, output) };
                foreach (JsonNode target in doc["copyTo"]?.AsArray() ?? new JsonArray())
                {
                    string folder = target?["folder"]?.GetValue<string>() ?? "";
                    string targetFolder = Path.GetFullPath(Path.Combine(documentFolder, folder));
                    if (!Directory.Exists(targetFolder))
                        return (false, "copyTo folder " + targetFolder + " does not exist. Nothing copied.", null);
                    string targetBase = target?["base"]?.GetValue<string>();
                    targets.Add((targetFolder, string.IsNullOrEmpty(targetBase) ? output : targetBase));
                }
                // Every name is checked before any write, so a refused name throws before a single
                // file is written.
                foreach (var target in targets) CheckOutputName(target.Item2);
                foreach (var (Folder, Base) in targets)
                {
                    // Each target gets both the HTML and the PDF, each written through
                    // WriteThrough.
                    WriteThrough(Path.Combine(Folder, Base + ".html"), path => File.WriteAllText(path, pageHtml, new UTF8Encoding(false)));
                    WriteThrough(Path.Combine(Folder, Base + ".pdf"), path => File.Copy(pdfPath, path, true));
                }

                // The wire list, UTF-8 with BOM (Excel reads it as UTF-8), CRLF lines. It
                // goes only beside this drawing, under its document number.
                var csvLines = new List<string>();
                // CR becomes LF and empty lines are dropped, so "a\r\nb\r\n" yields a and b,
                // rejoined with CRLF. A leading BOM from the engine is removed because the
                // encoding adds its own.
                foreach (string line in csv.TrimStart('\uFEFF').Replace("\r", "\n").Split('\n'))
                    if (line.Length > 0) csvLines.Add(line);
                WriteThrough(Path.Combine(documentFolder, documentNumber + "_wirelist.csv"),
                             path => File.WriteAllText(path, string.Join("\r\n", csvLines) + "\r\n", new UTF8Encoding(true)));

                // A new revision is written back into the diagram with its date.
                string updatedJson = null;
                if (revision.Length > 0)
                {
                    // The same options as JsonText, but CRLF is not replaced here;
                    // WriteDiagramFile converts any CRLF to LF on disk.
                    updatedJson = diagram.ToJsonString(new JsonSerializerOptions
                    { WriteIndented = true, IndentSize = 1, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }) + "\n";
                    // The revision goes back into the diagram only after every output has been
                    // written.
                    WriteDiagramFile(updatedJson);
                    PageDirty = false;   // own write
                }

                int sheetCount = diagram["sheets"]?.AsArray().Count ?? 0;
                int wireCount = 0;
                // Wires are counted across all sheets for the report.
                foreach (JsonNode sheet in diagram["sheets"]?.AsArray() ?? new JsonArray()) wireCount += sheet?["wires"]?.AsArray().Count ?? 0;
                var wrote = new List<string>();
                foreach (var (Folder, Base) in targets) wrote.Add(Path.Combine(Folder, Base) + ".pdf");
                // The report lists every target's PDF and the wire list, indented to line up under
                // "Written: ".
                string report = "DOC " + documentNumber + " Rev " + (doc["rev"]?.GetValue<string>() ?? "?") + ": " +
                                sheetCount + " sheet(s), " + wireCount + " wires, " + PageName(doc["page"]) + ".\n" +
                                "Written: " + string.Join("\n         ", wrote) + "\n         " +
                                documentNumber + "_wirelist.csv";
                return (true, report, updatedJson);
            }
            finally { printer.Close(); }
        }

        // Output base names become file names; only simple ones get past here.
        private static void CheckOutputName(string name)
        {
            // Only letters, digits, underscore, dot and hyphen are allowed, with no "..", so a
            // base cannot reach another folder. "001234_Panel" passes, while "..\x" and "a b" are
            // refused.
            if (!Regex.IsMatch(name, @"^[A-Za-z0-9_.\-]+$") || name.Contains(".."))
                throw new InvalidDataException("refused output name " + name);
        }

        // Write the file whole at one side name, then move it over its target, so a
        // failed write cannot leave a half-written file where the old one used to be.
        private static void WriteThrough(string target, Action<string> write)
        {
            // The .sbtmp side file sits beside the target and is moved over it with overwrite.
            string temporary = target + ".sbtmp";
            write(temporary);
            File.Move(temporary, target, true);
        }

        /// <summary>
        /// Sizes are in millimetres with the long side first, so each entry is the landscape form;
        /// keys match case-sensitively.
        /// </summary>
        private static readonly Dictionary<string, double[]> PageSizesMm = new Dictionary<string, double[]>
        {
            { "A3", new double[] { 420, 297 } },
            { "A4", new double[] { 297, 210 } },
            { "Letter", new double[] { 279.4, 215.9 } },
            { "Tabloid", new double[] { 431.8, 279.4 } },
            { "Tablet", new double[] { 256, 160 } }
        };

        private static (double Width, double Height) PageOf(JsonNode page)
        {
            string size = page?["size"]?.GetValue<string>() ?? "A3";
            // An unknown or missing size falls back to A3. Example:
            // {"size":"A4","orientation":"portrait"} gives (210, 297), and no page at all gives A3
            // landscape (420, 297).
            double[] dimensions = PageSizesMm.TryGetValue(size, out var known) ? known : PageSizesMm["A3"];
            bool portrait = page?["orientation"]?.GetValue<string>() == "portrait";
            return portrait ? (dimensions[1], dimensions[0]) : (dimensions[0], dimensions[1]);
        }

        private static string PageName(JsonNode page)
        {
            string size = page?["size"]?.GetValue<string>() ?? "A3";
            // Uses the same fallback as PageOf, so the report names the size that was actually
            // printed.
            if (!PageSizesMm.ContainsKey(size)) size = "A3";
            bool portrait = page?["orientation"]?.GetValue<string>() == "portrait";
            return size + " " + (portrait ? "portrait" : "landscape");
        }
    }
}
