// .NET 5+ members that the code calls and net48 lacks, supplied as C# 14 extension members so
// that the call sites stay as they are.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace System
{
    internal static class NetCompat
    {
        extension(string text)
        {
            public string[] Split(char separator, StringSplitOptions options) => text.Split(new[] { separator }, options);
            public bool EndsWith(char character) => text.Length > 0 && text[text.Length - 1] == character;
            public bool Contains(string value, StringComparison comparison) => text.IndexOf(value, comparison) >= 0;
        }

        extension(char)
        {
            public static bool IsAsciiLetterOrDigit(char character) => character < 128 && char.IsLetterOrDigit(character);
        }

        extension(Math)
        {
            public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        }

        extension(nint)
        {
            public static nint Zero => 0;
        }

        extension(nint value)
        {
            public int ToInt32() => (int)value;
        }

        extension(File)
        {
            public static void Move(string source, string destination, bool overwrite)
            {
                // As on Windows, a read-only file is not replaced.
                if (overwrite && File.Exists(destination) && (File.GetAttributes(destination) & FileAttributes.ReadOnly) != 0)
                    throw new UnauthorizedAccessException("Access to the path '" + destination + "' is denied.");
                if (overwrite && File.Exists(destination)) File.Delete(destination);
                File.Move(source, destination);
            }
        }

        extension(Path)
        {
            // Through Uri: both are taken as folders, so a folder relative to itself is ".".
            public static string GetRelativePath(string relativeTo, string path)
            {
                char separator = Path.DirectorySeparatorChar;
                Uri from = new Uri(Path.GetFullPath(relativeTo).TrimEnd(separator) + separator);
                Uri to = new Uri(Path.GetFullPath(path).TrimEnd(separator) + separator);
                string relative = Uri.UnescapeDataString(from.MakeRelativeUri(to).ToString()).Replace('/', separator).TrimEnd(separator);
                return relative.Length == 0 ? "." : relative;
            }
        }

        extension(Encoding)
        {
            public static Encoding Latin1 => Encoding.GetEncoding(28591);
        }

        extension(ProcessStartInfo start)
        {
            // net48 has only the one Arguments string: each argument added is appended to it, quoted.
            public Collection<string> ArgumentList => new ArgumentAppender(start);
        }

        extension(Process process)
        {
            public bool WaitForExit(TimeSpan timeout) => process.WaitForExit((int)timeout.TotalMilliseconds);
            // net48 cannot end the child processes too; only the process itself is ended.
            public void Kill(bool entireProcessTree) => process.Kill();
        }

        extension(Windows.Forms.Control control)
        {
            public object Invoke(Action method) => control.Invoke((Delegate)method);
        }

        extension<TKey, TValue>(Dictionary<TKey, TValue> dictionary)
        {
            public bool Remove(TKey key, out TValue value) => dictionary.TryGetValue(key, out value) && dictionary.Remove(key);
        }

        extension(Windows.Forms.TextBox box)
        {
            // net48's TextBox shows no placeholder; the hint text is dropped.
            public string PlaceholderText { get => string.Empty; set { } }
        }

        extension(Windows.Forms.FolderBrowserDialog dialog)
        {
            // net48's folder dialog has no title of its own; the description shows inside it.
            public bool UseDescriptionForTitle { get => false; set { } }
        }
    }

    internal sealed class ArgumentAppender : Collection<string>
    {
        private readonly Diagnostics.ProcessStartInfo start;

        public ArgumentAppender(Diagnostics.ProcessStartInfo start)
        {
            this.start = start;
        }

        protected override void InsertItem(int index, string item)
        {
            start.Arguments = (start.Arguments + " \"" + item.Replace("\"", "\\\"") + "\"").TrimStart();
            base.InsertItem(index, item);
        }
    }
}
