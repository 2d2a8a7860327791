using System;
using System.IO;
using System.Text;
using System.Text.Json;
using Microsoft.Web.WebView2.Core;

namespace SurferBuddy.PreviewControls
{
    // Hosts the DXF text editor page. The file is written only when the page sends the
    // buffer back with Save; a UTF-8 file goes back out as UTF-8 with its original byte
    // order mark, any other file as Latin-1.
    public class DxfEditorHost : IQuickViewEditor
    {
        const int BackupDepth = 20;
        const string BinaryDxfSignature = "AutoCAD Binary DXF";

        readonly CoreWebView2 editorView;
        readonly string dxfPath;
        bool fileIsUtf8;
        bool fileHasBom;
        DateTime loadedWriteTime;

        public bool PageDirty { get; private set; }
        public bool BuildRunning => false;
        public Action<string> LoadFailed;

        public DxfEditorHost(CoreWebView2 view, string filePath)
        {
            editorView = view;
            dxfPath = filePath;
        }

        public static string EditorPage => Path.Combine(DiagramEditorHost.EditorFolder, "sb_dxf_editor.html");

        // Only a text DXF is offered for editing; a binary DXF would not survive a round
        // trip through the page.
        public static bool CanEdit(string filePath)
        {
            try
            {
                if (!File.Exists(EditorPage))
                    return false;
                var head = new byte[BinaryDxfSignature.Length];
                using (var file = File.OpenRead(filePath))
                    if (file.Read(head, 0, head.Length) < head.Length)
                        return true;    // too short to be a binary DXF
                return Encoding.ASCII.GetString(head) != BinaryDxfSignature;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool HandleMessage(string json)
        {
            if (json == null || !json.StartsWith("{"))
                return false;
            try
            {
                using var document = JsonDocument.Parse(json);
                var msg = document.RootElement;
                if (msg.ValueKind != JsonValueKind.Object || !msg.TryGetProperty("sb", out var kind))
                    return false;
                switch (kind.GetString())
                {
                    case "ready":
                        SendFile();
                        return true;
                    case "dirty":
                        // Only a literal true marks the page dirty; anything else clears it.
                        PageDirty = msg.TryGetProperty("value", out var dirty) && dirty.ValueKind == JsonValueKind.True;
                        return true;
                    case "save":
                        SaveFile(msg.TryGetProperty("text", out var text) ? text.GetString() : null);
                        return true;
                    case "failed":      // the page reports that it could not load the file
                        LoadFailed?.Invoke(msg.TryGetProperty("text", out var reason) ? reason.GetString() : "");
                        return true;
                }
            }
            catch (JsonException)
            {
            }
            return false;
        }

        void Reply(object answer)
        {
            try
            {
                editorView.PostWebMessageAsString(JsonSerializer.Serialize(answer));
            }
            catch (Exception)
            {
            }
        }

        void SendFile()
        {
            try
            {
                byte[] raw = File.ReadAllBytes(dxfPath);
                loadedWriteTime = File.GetLastWriteTimeUtc(dxfPath);
                fileHasBom = raw.Length >= 3 && raw[0] == 0xEF && raw[1] == 0xBB && raw[2] == 0xBF;
                string content;
                try
                {
                    // The strict decoder throws on invalid bytes, which is what picks the Latin-1
                    // path, and the byte order mark is skipped so it never shows up in the page
                    // text.
                    content = new UTF8Encoding(false, true).GetString(raw, fileHasBom ? 3 : 0, raw.Length - (fileHasBom ? 3 : 0));
                    fileIsUtf8 = true;
                }
                catch (DecoderFallbackException)    // not valid UTF-8: read as Latin-1
                {
                    content = Encoding.Latin1.GetString(raw);
                    fileIsUtf8 = false;
                    // A Latin-1 file is saved with no preamble.
                    fileHasBom = false;
                }
                bool nonAscii = false;
                foreach (byte b in raw)
                    if (b > 0x7F) { nonAscii = true; break; }
                // The flag is true only when some byte is above 0x7F. A byte order mark counts, so
                // an all-ASCII file with one still reports true.
                Reply(new { sb = "load", text = content, file = Path.GetFileName(dxfPath), utf8 = fileIsUtf8 && nonAscii });
            }
            catch (Exception ex)
            {
                // A read failure reaches the page as a failed save message.
                Reply(new { sb = "saved", ok = false, text = "Could not read " + dxfPath + ": " + ex.Message });
            }
        }

        void SaveFile(string text)
        {
            try
            {
                // The text must begin with group code 0, ignoring leading whitespace. A missing
                // text property arrives as null and is refused here.
                if (string.IsNullOrEmpty(text) || !text.TrimStart().StartsWith("0"))
                    throw new InvalidDataException("the page sent no DXF text");
                if (!text.Contains("EOF"))
                    throw new InvalidDataException("the DXF text has no EOF");
                // Any change to the write time since loading blocks the save. A file that no
                // longer exists skips this check.
                if (File.Exists(dxfPath) && File.GetLastWriteTimeUtc(dxfPath) != loadedWriteTime)
                    throw new IOException(Path.GetFileName(dxfPath) + " was changed on disk after it was opened. Close the tab and open it again; nothing was written.");
                byte[] preamble = fileIsUtf8
                    ? new UTF8Encoding(fileHasBom).GetPreamble()        // the original byte order mark back on, or none added
                    : new byte[0];
                byte[] payload = fileIsUtf8
                    ? new UTF8Encoding(false).GetBytes(text)
                    : Encoding.Latin1.GetBytes(text);                    // a Latin-1 file comes back a Latin-1 file
                var output = new byte[preamble.Length + payload.Length];
                Buffer.BlockCopy(preamble, 0, output, 0, preamble.Length);
                Buffer.BlockCopy(payload, 0, output, preamble.Length, payload.Length);
                // The backup is taken before anything is written, so it holds the previous
                // content, and if it throws the original stays untouched. A file no longer on
                // disk has nothing to back up.
                string backup = File.Exists(dxfPath) ? BackupFile() : null;
                string tempPath = dxfPath + ".sbtmp";
                // The file is written to a temporary file and then moved over the original, so a
                // failed write leaves the original intact.
                File.WriteAllBytes(tempPath, output);
                File.Move(tempPath, dxfPath, true);
                // The stored write time is refreshed so the next save's change check compares
                // against this write.
                loadedWriteTime = File.GetLastWriteTimeUtc(dxfPath);
                PageDirty = false;
                Reply(new { sb = "saved", ok = true, text = "Saved " + Path.GetFileName(dxfPath) + (backup == null ? ""
                    : " (backup " + Path.GetFileName(Path.GetDirectoryName(backup)) + "\\" + Path.GetFileName(backup) + ")") });
            }
            catch (Exception ex)
            {
                Reply(new { sb = "saved", ok = false, text = "Save failed: " + ex.Message });
            }
        }

        string BackupFile()    // up to BackupDepth numbered copies in a Backup folder next to the file
        {
            string folder = Path.Combine(Path.GetDirectoryName(dxfPath), "Backup");
            Directory.CreateDirectory(folder);
            string name = Path.GetFileName(dxfPath);
            Func<int, string> slot = k => Path.Combine(folder, name + "_" + k.ToString("D3"));
            int free = 1;
            // The backup goes into the lowest missing slot, so a gap left by a deleted copy is
            // filled before any later number.
            while (free <= BackupDepth && File.Exists(slot(free)))
                free++;
            // When all slots are taken, 001 is dropped, 002 to 020 each move down one, and the new
            // copy becomes 020.
            if (free > BackupDepth)
            {
                File.Delete(slot(1));
                for (int k = 2; k <= BackupDepth; k++)
                    File.Move(slot(k), slot(k - 1));
                free = BackupDepth;
            }
            File.Copy(dxfPath, slot(free));
            // Only the size is compared.
            if (new FileInfo(slot(free)).Length != new FileInfo(dxfPath).Length)
                throw new IOException("the backup copy is incomplete; nothing was written");
            return slot(free);
        }
    }
}
