// Stand-in for COM's running object table, as far as Marshal.GetActiveObject reaches it (Mono does
// not implement that call). It sits in the global namespace, so the programs' own unqualified
// Marshal.GetActiveObject binds here instead of System.Runtime.InteropServices.Marshal. The
// stand-in Alibre Design (AlibreDesign.c beside this file) registers itself by writing
// its process id to <temp>/AlibreX.AutomationHook.rot while it runs; the hook is handed out
// only while that process runs.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

public static class Marshal
{
    private static readonly AlibreX.AutomationHook hook = new AlibreX.AutomationHook();

    public static object GetActiveObject(string progID)
    {
        try
        {
            int processId = int.Parse(File.ReadAllText(Path.Combine(Path.GetTempPath(), progID + ".rot")).Trim());
            using (Process process = Process.GetProcessById(processId))
            {
                if (process.ProcessName.IndexOf("Alibre", StringComparison.OrdinalIgnoreCase) >= 0)
                    return hook;
            }
        }
        catch (Exception e) when (e is IOException || e is FormatException || e is ArgumentException)
        {
        }
        // MK_E_UNAVAILABLE, as COM answers for a name that is not registered.
        throw new COMException("Operation unavailable", unchecked((int)0x800401E3));
    }
}
