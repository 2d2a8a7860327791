/*
 * Runs AiExplosion3D.exe from the program's folder, passing it an assembly path, a part folder and
 * the AiExplosion3DPage.html template that sits beside it. It turns the tool's text into a result:
 * null means success, and any other string is a message for the user.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace SurferBuddy
{
    public static class AiExplosion3D
    {
        /// <summary>
        /// The tool and the template are both checked before the process starts, so a missing file
        /// gives a message naming that file rather than a process error.
        /// </summary>
        public static string Create(string assemblyPath, string partFolder)
        {
            string exePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AiExplosion3D.exe");
            if (!File.Exists(exePath))
            {
                return "AiExplosion3D.exe was not found next to Surfer Buddy.";
            }

            string template = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AiExplosion3DPage.html");
            if (!File.Exists(template))
            {
                return "AiExplosion3DPage.html was not found next to Surfer Buddy.";
            }

            ProcessStartInfo start = new ProcessStartInfo();
            start.FileName = exePath;
            start.Arguments = Quote(assemblyPath) + " " + Quote(partFolder) + " " + Quote(template);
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
                        message = "AI_Explosion3D.Html was not written.";
                    }

                    // The chosen message, whether it came from standard output or the error
                    // stream, counts as success only when it starts with "Wrote ". The check is
                    // case-sensitive and made after trimming. Anything else, including the fixed
                    // fallback text, is returned as the failure message.
                    if (message.StartsWith("Wrote "))
                    {
                        return null;
                    }

                    return message;
                }
            }
            catch (Exception exception)
            {
                return exception.Message;
            }
        }

        /// <summary>
        /// Quotes arguments the same way as the BOM tool does. Embedded quotes are
        /// backslash-escaped and trailing backslashes are doubled, so a folder path ending in \
        /// does not swallow the closing quote.
        /// </summary>
        private static string Quote(string value)
        {
            if (value == null)
            {
                value = "";
            }

            string escaped = value.Replace("\"", "\\\"");
            int trailingBackslashes = escaped.Length - escaped.TrimEnd('\\').Length;
            return "\"" + escaped + new string('\\', trailingBackslashes) + "\"";
        }
    }
}
