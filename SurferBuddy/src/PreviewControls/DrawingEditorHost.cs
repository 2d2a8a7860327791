using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

/// Code behind the per-document editor pages.

/// The html editors that belong to a drawing number sit next to the drawing,
/// or in a folder named after the number beside the drawing's folder. Any
/// html and csv is optional and a drawing without editors is plain
/// SurferBuddy behaviour.

/// An editor page never writes any file. The save message carries the
/// contents of every changed file and this host writes them, only inside the
/// editor's own document. The build message asks this host to run the
/// document's build_<number>.py.

/// This class knows nothing about the page's own script, it only exchanges
/// typed messages with it.
namespace SurferBuddy.PreviewControls
{
    /// <summary>
    /// One host per open editor page. The document folder is the editor file's directory, and every
    /// write and build stays in it.
    /// </summary>
    public class DrawingEditorHost : IQuickViewEditor
    {
        /// A "DOC 068753" stamp in the drawing script, when the
        /// drawing itself carries the number.
        static readonly Regex DocStampPattern = new Regex(@"DOC (\d{6})");

        /// File names only, so a page can never ask for another path.
        static readonly Regex SafeFileName = new Regex(@"^[A-Za-z0-9_.\-]+$");

        private readonly CoreWebView2 editorView;
        private readonly string documentFolder;
        private readonly string documentNumber;
        private readonly Control uiOwner;

        public bool PageDirty { get; private set; }

        public bool BuildRunning { get; private set; }

        public bool BuiltSinceOpen { get; private set; }

        public DrawingEditorHost(
            CoreWebView2 view,
            string editorFilePath,
            string docNumber,
            Control owner)
        {
            editorView = view;
            documentFolder = Path.GetDirectoryName(editorFilePath);
            documentNumber = docNumber;
            uiOwner = owner;
        }

        /// Editors for a drawing file. The drawing may already be an editor,
        /// in which case nothing is offered.
        public static List<string> FindEditors(
            string drawingPath, out string docNumber)
        {
            List<string> found = new List<string>();
            docNumber = null;
            try
            {
                string fileName = Path.GetFileName(drawingPath);
                // An editor page is itself a drawing file, but it is offered no editors.
                if (fileName.EndsWith("_editor.html", StringComparison.OrdinalIgnoreCase))
                {
                    return found;
                }

                // 068753_MAIN_PRODUCTION_DRAWING_F.html, 068753_ means the
                // drawing named itself.
                Match byFilename = Regex.Match(fileName, @"^(\d{6})_");
                if (byFilename.Success)
                {
                    docNumber = byFilename.Groups[1].Value;
                }
                else
                {
                    // The number comes from the file name prefix first. Only then is the file read
                    // for a stamp, and a file over 8 MB is skipped unread.
                    FileInfo info = new FileInfo(drawingPath);
                    if (info.Length > 8388608L)  // a drawing script, never 8 MB
                        return found;
                    string head = File.ReadAllText(drawingPath);
                    Match byStamp = DocStampPattern.Match(head);
                    if (!byStamp.Success)
                        return found;
                    docNumber = byStamp.Groups[1].Value;
                }

                // The drawing's own folder is searched first, then a sibling folder named after
                // the number. The first folder that yields any editor wins. At a drive root the
                // parent is null and only the own folder is searched.
                string folder = Path.GetDirectoryName(drawingPath);
                var folders = new List<string>{folder};
                string parent = Path.GetDirectoryName(folder);
                if (parent != null)
                    folders.Add(Path.Combine(parent, docNumber));
                foreach (string candidate in folders)
                {
                    if (!Directory.Exists(candidate)) continue;
                    found.AddRange(
                        Directory.GetFiles(candidate, docNumber + "_*_editor.html"));
                    if (found.Count > 0) break;
                }
            }
            catch (Exception)
            {
                // Any failure, such as an unreadable file, returns an empty list.
                found.Clear();
            }
            return found;
        }

        /// 068753_SIDE_PLATE_DATA_editor.html -> Edit drawing 068753 SIDE PLATE DATA
        public static string EditorLabel(string editorPath, string docNumber)
        {
            // The editor name must start with the number and one separator. The file search
            // guarantees this for paths it returns.
            string stem = Path.GetFileNameWithoutExtension(editorPath)
                .Substring(docNumber.Length + 1);     // strip "068753_"
            if (stem.EndsWith("_editor"))
                stem = stem.Substring(0, stem.Length - "_editor".Length);
            return "Edit drawing " + docNumber + " " + stem.Replace('_', ' ');
        }

        /// A web message from an editor page. Messages this host does not
        /// know are left to the caller.
        public bool HandleMessage(string json)
        {
            return HandleMessage(json, null);
        }

        /// A clean build also calls back, so the viewer tab can repaint
        /// from the files that build just wrote.
        public bool HandleMessage(string json, Action afterGoodBuild)
        {
            // Only JSON objects can be messages for this host. Anything else returns false and
            // stays with the caller.
            if (json == null || !json.StartsWith("{")) return false;

            JsonElement message;
            // Clone gives an element that does not depend on the parsed document.
            try { message = JsonDocument.Parse(json).RootElement.Clone(); }
            catch (JsonException) { return false; }
            if (message.ValueKind != JsonValueKind.Object
                || !message.TryGetProperty("sb", out JsonElement kind))
                return false;

            switch (kind.GetString())
            {
                case "dirty":
                    // Only a literal true marks the page dirty. A missing value or the string
                    // "true" counts as clean.
                    PageDirty = message.TryGetProperty("value", out JsonElement dirty)
                        && dirty.ValueKind == JsonValueKind.True;
                    return true;
                case "save":
                    SaveFiles(message);
                    return true;
                case "build":
                    // A missing rev becomes empty, and the build script then picks its own
                    // revision.
                    string revision = message.TryGetProperty("rev", out JsonElement rev)
                        ? rev.GetString() : "";
                    RunBuild(revision ?? "", afterGoodBuild);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Posting failures are swallowed, for example after the view is closed. The page then gets
        /// no answer.
        /// </summary>
        void Reply(object answer)
        {
            try
            {
                editorView.PostWebMessageAsString(
                    JsonSerializer.Serialize(answer));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Every name is checked before anything is written. A write failing midway leaves the
        /// earlier files in place, and the reply lists them.
        /// </summary>
        void SaveFiles(JsonElement message)
        {
            // Files are written one by one, keep what happened.
            var written = new List<string>();
            try
            {
                if (!message.TryGetProperty("files", out JsonElement files)
                    || files.ValueKind != JsonValueKind.Object)
                    throw new InvalidDataException("no files in the save message");
                    // Check every name before writing anything, a rejected
                    // name must not leave the other ones written.
                    foreach (JsonProperty entry in files.EnumerateObject())
                        CheckFileName(entry.Name);
                    foreach (JsonProperty entry in files.EnumerateObject())
                    {
                        string path = Path.Combine(documentFolder, entry.Name);
                        string temp = path + ".sbtmp";
                        // A JSON null writes an empty file. Any other non-string value throws and
                        // stops the save at that file. The file is UTF-8 without a BOM.
                        File.WriteAllText(temp, entry.Value.GetString() ?? "",
                            new UTF8Encoding(false));
                        // The temp file sits beside the target, so the overwriting move stays in
                        // the same folder.
                        File.Move(temp, path, true);   // never a half written file
                        written.Add(entry.Name);
                    }
                PageDirty = false;
                Reply(new { sb = "saved", ok = true,
                    text = "Saved " + String.Join(", ", written) });
            }
            catch (Exception exc)
            {
                Reply(new { sb = "saved", ok = false,
                    text = "Save failed: " + exc.Message
                        + (written.Count > 0
                            ? " (written: " + String.Join(", ", written) + ")" : "") });
            }
        }

        /// <summary>
        /// A name is accepted only if it uses letters, digits, '_', '.' and '-', has no "..",
        /// starts with the number and '_', and ends in .csv, .json or .js in any case. For example,
        /// "parts.csv" is refused.
        /// </summary>
        void CheckFileName(string name)
        {
            string ext = Path.GetExtension(name).ToLowerInvariant();
            bool okExtension = ext == ".csv" || ext == ".json" || ext == ".js";
            if (!SafeFileName.IsMatch(name) || name.Contains("..")
                || !name.StartsWith(documentNumber + "_") || !okExtension)
                throw new InvalidDataException("refused file name " + name);
        }

        async void RunBuild(string revision, Action afterGoodBuild)
        {
            // Only one build runs per host. A second request while one runs gets no reply.
            if (BuildRunning) return;

            string script = Path.Combine(
                documentFolder, "build_" + documentNumber + ".py");
            if (!File.Exists(script))
            {
                Reply(new { sb = "built", ok = false,
                    text = "No build_" + documentNumber + ".py in "
                        + documentFolder });
                return;
            }
            // The document's own script decides the revision, this command
            // line is how a build from the quick look panel names one.
            if (revision.Length > 0 && !Regex.IsMatch(revision, @"^[A-Za-z]$"))
            {
                Reply(new { sb = "built", ok = false,
                    text = "The revision is one letter, for example F." });
                return;
            }

            // The flag is cleared in finally, so a failed launch does not block later builds.
            BuildRunning = true;
            bool ok;
            string log;
            try
            {
                (ok, log) = await Task.Run(() => RunPython(script, revision));
            }
            finally
            {
                BuildRunning = false;
            }
            Reply(new { sb = "built", ok, text = log });
            if (!ok) return;
            BuiltSinceOpen = true;
            // The build just wrote the editor's data file, the viewer tab
            // repaints from it now.
            if (afterGoodBuild != null && !uiOwner.IsDisposed)
                afterGoodBuild();
        }

        (bool, string) RunPython(string script, string revision)
        {
            string launchError = "";
            // "python" is tried first, then "py -3". Only a launch failure moves on to the next
            // name. A script that starts and fails returns its own result.
            foreach (string exe in new[] { "python", "py" })
            {
                var start = new ProcessStartInfo(exe);
                if (exe == "py") start.ArgumentList.Add("-3");
                start.ArgumentList.Add(script);
                if (revision.Length > 0)
                {
                    start.ArgumentList.Add("--rev");
                    start.ArgumentList.Add(revision.ToUpperInvariant());
                }
                start.WorkingDirectory = documentFolder;
                start.UseShellExecute = false;
                start.CreateNoWindow = true;
                start.RedirectStandardOutput = true;
                start.RedirectStandardError = true;
                start.StandardOutputEncoding = Encoding.UTF8;
                start.StandardErrorEncoding = Encoding.UTF8;
                // This makes Python's output encoding match the UTF-8 decoding set above.
                start.Environment["PYTHONIOENCODING"] = "utf-8";
                try
                {
                    using (Process process = Process.Start(start))
                    {
                        // Both streams are drained asynchronously before waiting, so a full pipe
                        // cannot stall the child and the wait together.
                        Task<string> errorText = process.StandardError.ReadToEndAsync();
                        Task<string> outputText = process.StandardOutput.ReadToEndAsync();
                        // 180000 ms is the 3 minute limit. A timeout kills the whole process tree.
                        if (!process.WaitForExit(180000))
                        {
                            try { process.Kill(true); } catch (Exception) { }
                            return (false, "The build took more than 3 minutes and was stopped.");
                        }
                        // The log is stdout followed by stderr, not interleaved. An empty log is
                        // replaced by the exit code.
                        string log = (outputText.Result + errorText.Result).Trim();
                        return (process.ExitCode == 0,
                            log.Length > 0 ? log : "exit code " + process.ExitCode);
                    }
                }
                catch (System.ComponentModel.Win32Exception exc)
                {
                    launchError = exc.Message;   // not on PATH, try the next name
                }
            }
            return (false, "Python was not found (python or py): " + launchError);
        }
    }
}
