using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using AlibreX;

/// <summary>
/// How tools/AiCreateBom turns a closed Alibre Design into one that is
/// connectable: launch it, wait for the running-object-table entry, attach,
/// and scan Root.Sessions itself. Used by AiCreateBomHost.cs.
/// </summary>
internal static class AlibreLaunch
{
    // Whether this host started Alibre itself, so it waits longer for it
    // to answer.
    private static bool _startedHere = false;

    /// <summary>
    /// Make sure Alibre is running, starting it if it is not. Returns the
    /// reason when Alibre cannot be started, null otherwise.
    /// </summary>
    public static string EnsureRunning(string jobName, string assemblyPath)
    {
        if (string.IsNullOrEmpty(assemblyPath) || !File.Exists(assemblyPath))
            return "The assembly file was not found. Alibre was not started.";
        // Any Alibre-named process counts as running, so no launch happens and the shorter wait is
        // used.
        if (IsRunning()) return null;

        string exe = FindExe();
        if (exe == null) return "Alibre Design was not found. Install it, then try " + jobName + " again.";

        var start = new ProcessStartInfo();
        start.FileName = exe;
        start.UseShellExecute = true;
        // Process.Start returns before Alibre can be reached; the callers poll until it registers.
        Process.Start(start);
        // This stays true for the life of the process and selects the longer wait.
        _startedHere = true;
        return null;
    }

    /// <summary>
    /// Attach to Alibre, retrying until the ROT entry is registered. Returns
    /// the root session, or null when Alibre does not answer in time.
    /// </summary>
    public static IADRoot ConnectRoot()
    {
        // 180 × 500 ms is about 90 s after a launch; 40 × 500 ms is about 20 s otherwise.
        int attempts = _startedHere ? 180 : 40;
        for (int i = 0; i < attempts; i++)
        {
            IADRoot root = TryRoot();
            if (root != null) return root;
            Thread.Sleep(500);
        }
        return null;
    }

    /// <summary>
    /// Attach to Alibre, launching it when it is closed, and wait for the
    /// assembly's design session.
    /// </summary>
    /// <returns>
    /// The open session on success. On failure the session is closed again
    /// when this host opened it, openedHere is false, and problem explains
    /// why in language that is safe to show in Ai.
    /// </returns>
    public static IADAssemblySession OpenAssembly(string assemblyPath, out bool openedHere, out string problem)
    {
        openedHere = false;
        problem = null;

        if (string.IsNullOrEmpty(assemblyPath) || !File.Exists(assemblyPath))
        {
            problem = "The assembly file was not found. Alibre was not started.";
            return null;
        }

        string startProblem = EnsureRunning("Alibre", assemblyPath);
        if (startProblem != null)
        {
            problem = startProblem;
            return null;
        }

        IADAssemblySession opened = null;
        bool openRequested = false;
        int attempts = _startedHere ? 180 : 40;

        for (int attempt = 0; attempt < attempts; attempt++)
        {
            IADRoot root = TryRoot();
            IADSessions sessions = SessionsOf(root);
            // Alibre may be running but not yet registered or not yet able to list sessions; wait
            // and retry.
            if (root == null || sessions == null)
            {
                Thread.Sleep(500);
                continue;
            }

            IADAssemblySession open = FindOpen(sessions, assemblyPath);
            // openRequested makes sure OpenFileEx runs at most once; later attempts rely on
            // FindOpen to see the session.
            if (open == null && !openRequested)
            {
                // Checked again because the file can disappear while Alibre is starting.
                if (!File.Exists(assemblyPath))
                {
                    problem = "The assembly file was not found. Alibre was not started.";
                    return null;
                }
                try
                {
                    // The `as` cast gives null for a non-assembly session; the loop then keeps
                    // waiting.
                    open = root.OpenFileEx(assemblyPath, false) as IADAssemblySession;
                    openRequested = true;
                    // Kept so the session can be closed if it never becomes ready.
                    if (open != null) opened = open;
                }
                catch (Exception e)
                {
                    problem = "Alibre could not open the assembly. " + e.Message;
                    return null;
                }
            }

            if (OccurrenceReady(open))
            {
                // openedHere is true only when this call asked for the open, so a session the user
                // already had stays open.
                openedHere = openRequested;
                return open;
            }
            Thread.Sleep(500);
        }

        // Only reached after a timeout; closes just the session this call opened.
        if (opened != null)
        {
            try { opened.Close(false); }
            catch (Exception) { }
        }
        problem = "Alibre did not open the assembly.";
        return null;
    }

    private static IADRoot TryRoot()
    {
        // Through the running object table.
        try
        {
            // GetActiveObject throws while the hook is not yet in the running object table; that
            // counts as not ready.
            object hook = Marshal.GetActiveObject("AlibreX.AutomationHook");
            IAutomationHook host = hook as IAutomationHook;
            if (host == null) return null;
            return host.Root as IADRoot;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>Root.Sessions, or null when it cannot be read.</summary>
    private static IADSessions SessionsOf(IADRoot root)
    {
        if (root == null) return null;
        try { return root.Sessions; }
        catch (Exception) { return null; }
    }

    /// <summary>
    /// Whether the assembly's root occurrence and its occurrences can be read.
    /// </summary>
    private static bool OccurrenceReady(IADAssemblySession assembly)
    {
        if (assembly == null) return false;
        try
        {
            IADOccurrence root = assembly.RootOccurrence;
            if (root == null) return false;
            return root.Occurrences != null;
        }
        catch (Exception) { return false; }
    }

    /// <summary>
    /// The assembly session already open on assemblyPath, or null. Compared
    /// case-insensitively.
    /// </summary>
    private static IADAssemblySession FindOpen(IADSessions sessions, string assemblyPath)
    {
        // A failure while enumerating gives null, and the caller simply retries.
        try
        {
            foreach (IADSession session in sessions)
            {
                if (session == null) continue;
                string path = "";
                try { path = session.FilePath; }
                catch (Exception) { path = ""; }
                if (!SameFile(path, assemblyPath)) continue;

                IADAssemblySession asm = session as IADAssemblySession;
                if (asm != null) return asm;
            }
        }
        catch (Exception) { }
        return null;
    }

    private static bool SameFile(string leftPath, string rightPath)
    {
        // An empty path never matches, so a session without a saved file is never taken for the
        // assembly.
        if (string.IsNullOrEmpty(leftPath) || string.IsNullOrEmpty(rightPath)) return false;
        if (string.Equals(leftPath, rightPath, StringComparison.OrdinalIgnoreCase)) return true;
        // Equal file and part-folder names are enough: two different parts
        // never share one.
        string leftName = Path.GetFileName(leftPath);
        string rightName = Path.GetFileName(rightPath);
        // For example "C:\A\T1407\T1407.AD_ASM" and "D:\B\T1407\T1407.AD_ASM" match: same file
        // name and same folder name.
        if (!string.Equals(leftName, rightName, StringComparison.OrdinalIgnoreCase)) return false;
        string leftFolder = Path.GetFileName(Path.GetDirectoryName(leftPath));
        string rightFolder = Path.GetFileName(Path.GetDirectoryName(rightPath));
        return string.Equals(leftFolder, rightFolder, StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsRunning()
    {
        // Any process with Alibre in its name counts; every process object
        // is disposed afterwards.
        Process[] processes = Process.GetProcesses();
        try
        {
            foreach (Process p in processes)
            {
                try { if (p.ProcessName.IndexOf("Alibre", StringComparison.OrdinalIgnoreCase) >= 0) return true; }
                catch (Exception) { /* process exited between the two calls */ }
            }
        }
        finally
        {
            foreach (Process p in processes) p.Dispose();
        }
        return false;
    }

    private static string FindExe()
    {
        // In a 32-bit process both folders resolve to the x86 one, so the fixed path below is the
        // only way to reach a 64-bit install.
        string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        string programFilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
        string[] candidates = new string[]
        {
            Path.Combine(programFiles, "Alibre Design", "Program", "Alibre Design.exe"),
            Path.Combine(programFilesX86, "Alibre Design", "Program", "Alibre Design.exe"),
            @"C:\Program Files\Alibre Design\Program\Alibre Design.exe",
        };
        foreach (string candidate in candidates)
            if (File.Exists(candidate)) return candidate;
        // Null makes EnsureRunning report that Alibre Design is not installed.
        return null;
    }
}
