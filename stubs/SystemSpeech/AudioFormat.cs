// Stand-in for System.Speech.AudioFormat: RALMEBEX___TALRANIA_CNC_CONTROLPREVIEWS.cs imports the
// namespace and calls nothing in it; this one type lets the import resolve.
namespace System.Speech.AudioFormat
{
    public class SpeechAudioFormatInfo
    {
    }
}
