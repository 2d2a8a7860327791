/*
 * Runs the AiCreateBom.exe tool from the program's own folder with an assembly path, a part folder
 * and a component folder, and hands back what the tool reports as text. Success and failure both
 * come back as a string, so there is no separate result code to test.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace SurferBuddy
{
    public static class AiCreateBom
    {
        /// <summary>
        /// Returns the tool's trimmed standard output. If that is blank it returns the trimmed
        /// error output, and if both are blank it returns a fixed failure text. An exception while
        /// starting or reading the process returns its message instead.
        /// </summary>
        public static string Create(string assemblyPath, string partFolder, string componentFolder)
        {
            string exePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AiCreateBom.exe");
            if (!File.Exists(exePath))
            {
                return "AiCreateBom.exe was not found next to Surfer Buddy.";
            }

            ProcessStartInfo start = new ProcessStartInfo();
            start.FileName = exePath;
            // A null component folder still goes out as an empty quoted argument, so the tool
            // always receives three arguments.
            start.Arguments = Quote(assemblyPath) + " " + Quote(partFolder) + " " + Quote(componentFolder ?? "");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            start.CreateNoWindow = true;
            start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;

            try
            {
                using (Process process = Process.Start(start))
                {
                    // The error stream is read alongside, so a tool that fills it before it ends
                    // its output is not left waiting.
                    Task<string> errorText = process.StandardError.ReadToEndAsync();
                    string output = process.StandardOutput.ReadToEnd();
                    string error = errorText.Result;
                    process.WaitForExit();

                    if (output == null)
                    {
                        output = "";
                    }

                    string message = output.Trim();
                    if (message.Length == 0)
                    {
                        message = (error ?? "").Trim();
                    }

                    if (message.Length == 0)
                    {
                        message = "Create Bom.csv failed.";
                    }

                    return message;
                }
            }
            catch (Exception exception)
            {
                return exception.Message;
            }
        }

        private static string Quote(string value)
        {
            if (value == null)
            {
                value = "";
            }

            // Embedded quotes get a backslash, and trailing backslashes are doubled so the closing
            // quote is not read as escaped. For example, C:\Parts\ becomes "C:\Parts\\".
            string escaped = value.Replace("\"", "\\\"");
            int trailingBackslashes = escaped.Length - escaped.TrimEnd('\\').Length;
            return "\"" + escaped + new string('\\', trailingBackslashes) + "\"";
        }
    }
}
