// .NET 5+ members that the code calls and net48 lacks, supplied as C# 14 extension members so
// that the call sites stay as they are.
namespace System
{
    internal static class NetCompat
    {
        extension(string text)
        {
            public string[] Split(char separator, StringSplitOptions options) => text.Split(new[] { separator }, options);
        }
    }
}
