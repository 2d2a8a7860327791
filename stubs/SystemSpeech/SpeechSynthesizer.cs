// Stand-in for System.Speech's SpeechSynthesizer (Windows only, not in Mono): the members
// SurferBuddy calls. The text is spoken by Debian's espeak-ng, one prompt after another.
using System.Diagnostics;
using System.Threading.Tasks;

namespace System.Speech.Synthesis
{
    public sealed class SpeechSynthesizer
    {
        private Task queue = Task.FromResult(0);

        /// <summary>Queues the text and returns at once; a prompt starts when the one before it has ended.</summary>
        public void SpeakAsync(string textToSpeak)
        {
            lock (this)
            {
                queue = queue.ContinueWith(previous => Speak(textToSpeak));
            }
        }

        private static void Speak(string text)
        {
            try
            {
                ProcessStartInfo start = new ProcessStartInfo("espeak-ng", "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };
                using (Process process = Process.Start(start))
                {
                    process.StandardError.ReadToEnd();
                    process.WaitForExit();
                }
            }
            catch (Exception)
            {
                // No espeak-ng, or no sound device: the prompt is dropped, as with no audio output.
            }
        }
    }
}
