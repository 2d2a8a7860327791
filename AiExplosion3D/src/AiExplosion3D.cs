/*
 * Starts Alibre Design if needed, finds or opens one assembly, and writes a browser page that
 * shows that assembly's parts as triangle meshes placed in world coordinates. Main calls Create,
 * which checks its inputs and then asks AlibreLaunch.OpenAssembly for a session; OpenAssembly
 * launches the host through EnsureRunning and polls until the occurrence tree can be read. Walk
 * then goes down that tree, multiplying each local transform into its parent's. For each part it
 * reads a mesh through the API, or from a temporary STL export if the API gives none, and caches
 * it by design file. The collected solids are rescaled, turned into JSON by BuildScene and put
 * into an HTML template. The static _startedHere flag set by EnsureRunning decides how long the
 * later polling loops wait, so EnsureRunning has to run before them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

internal static class AlibreLaunch
{
    /// <summary>
    /// Set only when EnsureRunning launches the executable and never cleared. It raises the polling
    /// budget from 40 to 180 tries of 500 ms, which is about 20 s against about 90 s.
    /// </summary>
    private static bool _startedHere;

    /// <summary>
    /// Starts Alibre only when it is not already running. Never "activates" the host.
    /// </summary>
    public static string EnsureRunning(string jobName, string assemblyPath)
    {
        // Checked before anything else, so a missing file never causes the host to be launched.
        if (string.IsNullOrEmpty(assemblyPath) || !File.Exists(assemblyPath))
            return "The assembly file was not found. Alibre was not started.";

        // Any process whose name contains "Alibre" counts as running. In that case nothing is
        // launched and _startedHere stays false.
        if (IsRunning())
            return null;

        string exe = FindExe();
        if (exe == null)
            return "Alibre Design was not found. Install it, then try " + jobName + " again.";

        ProcessStartInfo startInfo = new ProcessStartInfo();
        startInfo.FileName = exe;
        // The process is started through the shell and its handle is not kept. This call does not
        // wait for the host to load; the polling in ConnectRoot and OpenAssembly does that.
        startInfo.UseShellExecute = true;
        Process.Start(startInfo);
        _startedHere = true;
        return null;
    }

    /// <summary>
    /// Connects to Alibre, waiting for a just-started host to finish loading.
    /// </summary>
    public static AlibreX.IADRoot ConnectRoot()
    {
        // Each try sleeps 500 ms after a miss, so null comes back after roughly 90 s for a host
        // started here, or 20 s otherwise.
        int attempts = _startedHere ? 180 : 40;
        for (int attempt = 0; attempt < attempts; attempt++)
        {
            AlibreX.IADRoot root = TryRoot();
            if (root != null)
                return root;

            Thread.Sleep(500);
        }
        return null;
    }

    /// <summary>
    /// Returns the open assembly, opening it only when the host has not done so.
    /// A host that reports no open session still gets one attempt to open it.
    /// </summary>
    public static AlibreX.IADAssemblySession OpenAssembly(string assemblyPath, out bool openedHere, out string problem)
    {
        openedHere = false;
        problem = null;

        // The same check as in EnsureRunning, so a direct call gets the same message without
        // starting anything.
        if (string.IsNullOrEmpty(assemblyPath) || !File.Exists(assemblyPath))
        {
            problem = "The assembly file was not found. Alibre was not started.";
            return null;
        }

        // A null result means the host was already running or was just launched.
        string launchProblem = EnsureRunning("Alibre", assemblyPath);
        if (launchProblem != null)
        {
            problem = launchProblem;
            return null;
        }

        int attempts = _startedHere ? 180 : 40;
        AlibreX.IADAssemblySession opened = null;
        bool openRequested = false;

        for (int attempt = 0; attempt < attempts; attempt++)
        {
            AlibreX.IADRoot root = TryRoot();
            AlibreX.IADSessions sessions = SessionsOf(root);
            // The host has not yet published its automation hook or session list. The pass still
            // uses up one attempt.
            if (root == null || sessions == null)
            {
                Thread.Sleep(500);
                continue;
            }

            AlibreX.IADAssemblySession assembly = FindOpen(sessions, assemblyPath);
            if (assembly == null && !openRequested)
            {
                // Checked again because the file may have been removed while the loop was waiting.
                if (!File.Exists(assemblyPath))
                {
                    problem = "The assembly file was not found. Alibre was not started.";
                    return null;
                }
                try
                {
                    // Reached at most once because openRequested is set; later passes only poll until
                    // the occurrence tree is ready.
                    assembly = root.OpenFileEx(assemblyPath, false) as AlibreX.IADAssemblySession;
                    openRequested = true;
                    // Remembers the session this call opened, so a timeout can close it again. If
                    // OpenFileEx returns something that is not an assembly session, later passes
                    // look for it through FindOpen instead.
                    if (assembly != null)
                        opened = assembly;
                }
                catch (Exception ex)
                {
                    problem = "Alibre could not open the assembly. " + ex.Message;
                    return null;
                }
            }

            // Ready means the root occurrence and its child collection are both non-null; any COM
            // error counts as not ready and the loop polls again.
            if (OccurrenceReady(assembly))
            {
                // True whenever this call asked for the open, even if a later pass found the
                // session through FindOpen. The caller uses this to decide whether to close it.
                openedHere = openRequested;
                return assembly;
            }

            Thread.Sleep(500);
        }

        // On timeout, closes only a session this call opened and ignores any error, so an assembly
        // the user already had open stays open.
        if (opened != null)
        {
            try
            {
                opened.Close(false);
            }
            catch (Exception)
            {
            }
        }

        problem = "Alibre did not open the assembly.";
        return null;
    }

    private static AlibreX.IADRoot TryRoot()
    {
        try
        {
            // Looks up the running host by ProgID. The call throws when no instance is registered,
            // and that is turned into null so callers can keep polling.
            object hook = Marshal.GetActiveObject("AlibreX.AutomationHook");
            AlibreX.IAutomationHook automationHook = hook as AlibreX.IAutomationHook;
            if (automationHook == null)
                return null;
            return automationHook.Root as AlibreX.IADRoot;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static AlibreX.IADSessions SessionsOf(AlibreX.IADRoot root)
    {
        if (root == null)
            return null;
        try
        {
            return root.Sessions;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static bool OccurrenceReady(AlibreX.IADAssemblySession assembly)
    {
        if (assembly == null)
            return false;
        try
        {
            // Reading these properties can throw while the host is still loading; that is treated
            // the same as null.
            AlibreX.IADOccurrence occurrence = assembly.RootOccurrence;
            if (occurrence == null)
                return false;
            return occurrence.Occurrences != null;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private static AlibreX.IADAssemblySession FindOpen(AlibreX.IADSessions sessions, string assemblyPath)
    {
        try
        {
            // An error anywhere in the enumeration ends the search with null. A session whose
            // FilePath cannot be read gets an empty path, which SameFile never matches.
            foreach (AlibreX.IADSession session in sessions)
            {
                if (session == null)
                    continue;

                string sessionPath = "";
                try
                {
                    sessionPath = session.FilePath;
                }
                catch (Exception)
                {
                    sessionPath = "";
                }

                if (!SameFile(sessionPath, assemblyPath))
                    continue;

                AlibreX.IADAssemblySession assembly = session as AlibreX.IADAssemblySession;
                if (assembly != null)
                    return assembly;
            }
        }
        catch (Exception)
        {
        }
        return null;
    }

    /// <summary>
    /// An exact case-insensitive match wins; otherwise the file name and its immediate folder name
    /// must both match. For example, C:\a\Box\Box.AD_ASM and D:\b\Box\box.ad_asm count as the same
    /// file. Empty paths never match.
    /// </summary>
    private static bool SameFile(string leftPath, string rightPath)
    {
        if (string.IsNullOrEmpty(leftPath) || string.IsNullOrEmpty(rightPath))
            return false;

        if (string.Equals(leftPath, rightPath, StringComparison.OrdinalIgnoreCase))
            return true;

        string leftName = Path.GetFileName(leftPath);
        string rightName = Path.GetFileName(rightPath);
        string leftFolder = Path.GetFileName(Path.GetDirectoryName(leftPath));
        string rightFolder = Path.GetFileName(Path.GetDirectoryName(rightPath));
        return string.Equals(leftName, rightName, StringComparison.OrdinalIgnoreCase) &&
               string.Equals(leftFolder, rightFolder, StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsRunning()
    {
        // The finally block disposes every Process object, including on the early return.
        // ProcessName can throw for a process that has just exited, and such entries are skipped.
        Process[] processes = Process.GetProcesses();
        try
        {
            foreach (Process process in processes)
            {
                try
                {
                    if (process.ProcessName.IndexOf("Alibre", StringComparison.OrdinalIgnoreCase) >= 0)
                        return true;
                }
                catch (Exception)
                {
                }
            }
        }
        finally
        {
            foreach (Process process in processes)
                process.Dispose();
        }
        return false;
    }

    private static string FindExe()
    {
        string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        string programFilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
        // Candidates are tried in order and the first existing file wins; the fixed path only
        // matters when the special-folder lookups point elsewhere.
        string[] candidates = new string[3];
        candidates[0] = Path.Combine(programFiles, "Alibre Design", "Program", "Alibre Design.exe");
        candidates[1] = Path.Combine(programFilesX86, "Alibre Design", "Program", "Alibre Design.exe");
        candidates[2] = @"C:\Program Files\Alibre Design\Program\Alibre Design.exe";
        foreach (string candidate in candidates)
        {
            if (File.Exists(candidate))
                return candidate;
        }
        return null;
    }
}

internal class AiExplosion3DHost
{
    /// <summary>
    /// The triangle cap used by stride sampling. The stride comes from integer division, so the cap
    /// is approximate: 12000 triangles give step 1 and keep all 12000, while 20000 give step 2 and
    /// keep 10000.
    /// </summary>
    private const int MaxTriangles = 8000;

    private static int Main(string[] args)
    {
        // Expects an assembly path, a part folder and a template path, in that order.
        if (args.Length < 3)
        {
            Console.WriteLine("Usage: AiExplosion3D.exe assembly.AD_ASM partFolder template.html");
            return 1;
        }

        try
        {
            string message = Create(args[0], args[1], args[2]);
            Console.WriteLine(message);
            // Exit code 0 only for a message that starts with "Wrote ". The "assembly file was
            // saved" message gives 1 even though the page was written.
            return message.StartsWith("Wrote ") ? 0 : 1;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.GetType().Name + ": " + ex.Message);
            return 1;
        }
    }

    private static string Create(string assemblyPath, string partFolder, string templatePath)
    {
        try
        {
            // An absolute path makes SameFile's exact comparison against the host's session paths
            // possible. An unusable path throws and is reported as not found.
            assemblyPath = Path.GetFullPath(assemblyPath);
        }
        catch (Exception)
        {
            return "The assembly file was not found. Alibre was not started.";
        }

        if (string.IsNullOrEmpty(assemblyPath) || !File.Exists(assemblyPath))
            return "The assembly file was not found. Alibre was not started.";
        if (!assemblyPath.EndsWith(".AD_ASM", StringComparison.OrdinalIgnoreCase))
            return "The 3D page runs on an Alibre assembly (.AD_ASM).";
        if (string.IsNullOrEmpty(partFolder) || !Directory.Exists(partFolder))
            return "The part folder was not found.";
        if (string.IsNullOrEmpty(templatePath) || !File.Exists(templatePath))
            return "The 3D page template was not found.";

        // Taken before the open and compared after the close, to report whether the host wrote to
        // the assembly in between.
        DateTime assemblyTimeBefore = File.GetLastWriteTimeUtc(assemblyPath);
        bool openedHere;
        string problem;
        AlibreX.IADAssemblySession assemblySession = AlibreLaunch.OpenAssembly(assemblyPath, out openedHere, out problem);
        if (assemblySession == null)
            return problem ?? "Alibre did not open the assembly.";

        string result;
        try
        {
            try
            {
                Dictionary<string, string> titles = LoadBomTitles(Path.Combine(partFolder, "BOM.csv"));
                List<SolidPart> solids = new List<SolidPart>();
                // Keyed case-insensitively by design path, so repeated instances of one part read
                // their mesh once. Null results are cached too, so a failed read is not retried.
                Dictionary<string, SourceMesh> meshCache = new Dictionary<string, SourceMesh>(StringComparer.OrdinalIgnoreCase);
                double[] identity = Identity();
                // OpenAssembly only returns a session after seeing a non-null root occurrence and
                // child collection.
                AlibreX.IADOccurrences children = assemblySession.RootOccurrence.Occurrences;
                if (children == null)
                    return "Alibre did not open the assembly.";

                foreach (AlibreX.IADOccurrence occurrence in children)
                    Walk(occurrence, identity, titles, meshCache, solids);

                if (solids.Count == 0)
                    return "The assembly has no visible part meshes.";

                // The scale is chosen only after every solid has been collected, because it
                // depends on their spans in world space.
                double scale = ScaleToMillimeters(solids);
                ApplyScale(solids, scale);

                string folderName = new DirectoryInfo(partFolder).Name;
                string scene = BuildScene(folderName, solids);
                string template = File.ReadAllText(templatePath);
                // The template must contain the @@TITLE@@ and @@SCENE@@ markers. The scene JSON is
                // inserted as is.
                string html = template.Replace("@@TITLE@@", folderName + " 3D");
                html = html.Replace("@@SCENE@@", scene);
                string output = Path.Combine(partFolder, "AI_Explosion3D.Html");
                // Written as UTF-8 without a byte order mark.
                File.WriteAllText(output, html, new UTF8Encoding(false));
                result = "Wrote AI_Explosion3D.Html with " + solids.Count + " solids in " + partFolder + ".";
            }
            catch (Exception ex)
            {
                // Returning from inside the outer try still runs the finally block, so a session
                // opened here is closed on every path, including the earlier returns.
                return "Alibre could not read the assembly. " + ex.Message;
            }
        }
        finally
        {
            // Only a session this run opened is closed; an assembly that was already open in the
            // host is left as it was.
            if (openedHere)
            {
                try
                {
                    assemblySession.Close(false);
                }
                catch (Exception)
                {
                }
            }
        }

        DateTime assemblyTimeAfter = File.GetLastWriteTimeUtc(assemblyPath);
        if (assemblyTimeAfter != assemblyTimeBefore)
            return "The assembly file was saved. AI_Explosion3D.Html was still written.";

        return result;
    }

    /// <summary>
    /// Depth-first. A suppressed occurrence, or one whose state or transform cannot be read, is
    /// dropped together with its whole subtree. A part occurrence yields at most one solid and is
    /// not recursed into; any other occurrence passes its world matrix down to its children.
    /// </summary>
    private static void Walk(AlibreX.IADOccurrence occurrence, double[] parentWorld, Dictionary<string, string> titles, Dictionary<string, SourceMesh> meshCache, List<SolidPart> solids)
    {
        if (occurrence == null)
            return;

        try
        {
            if (occurrence.IsSuppressed)
                return;
        }
        catch (Exception)
        {
            return;
        }

        double[] local = null;
        try
        {
            local = MatrixFrom(occurrence.LocalTransform);
        }
        catch (Exception)
        {
            return;
        }

        if (local == null)
            return;

        // Row-major product parent × local, so a point is placed by its local transform first and
        // then by each ancestor's.
        double[] world = Multiply(parentWorld, local);
        AlibreX.IADPartSession partSession = null;
        try
        {
            partSession = occurrence.DesignSession as AlibreX.IADPartSession;
        }
        catch (Exception)
        {
            partSession = null;
        }

        if (partSession != null)
        {
            string designPath = "";
            try
            {
                designPath = partSession.FilePath;
            }
            catch (Exception)
            {
                designPath = "";
            }

            // Occurrences without a usable part number are skipped entirely.
            string partNumber = PartNumberFrom(designPath, occurrence.Name);
            if (string.IsNullOrEmpty(partNumber))
                return;

            // Parts with no readable design path share cache entries by part number instead.
            string cacheKey = designPath.Length == 0 ? partNumber : designPath;
            SourceMesh mesh;
            if (!meshCache.TryGetValue(cacheKey, out mesh))
            {
                mesh = ReadMesh(partSession);
                meshCache[cacheKey] = mesh;
            }

            // Fewer than 9 values is less than one triangle.
            if (mesh == null || mesh.Positions.Count < 9)
                return;

            SolidPart part = new SolidPart();
            part.PartNumber = partNumber;
            part.Title = titles.ContainsKey(partNumber) ? titles[partNumber] : partNumber;
            part.Positions = TransformPositions(mesh.Positions, world);
            // Colors are numbered by collection order: 0, 1, 2 and so on.
            part.ColorIndex = solids.Count;
            solids.Add(part);
            return;
        }

        try
        {
            foreach (AlibreX.IADOccurrence child in occurrence.Occurrences)
                Walk(child, world, titles, meshCache, solids);
        }
        catch (Exception)
        {
        }
    }

    private static SourceMesh ReadMesh(AlibreX.IADPartSession partSession)
    {
        SourceMesh fromApi = ReadMeshApi(partSession);
        // The STL export runs only when the API result is null or holds less than one triangle.
        if (fromApi != null && fromApi.Positions.Count >= 9)
            return fromApi;

        return ReadMeshStl(partSession);
    }

    private static SourceMesh ReadMeshApi(AlibreX.IADPartSession partSession)
    {
        try
        {
            AlibreX.IADConfiguration configuration = partSession == null ? null : partSession.ActiveConfiguration;
            int numData = 0;
            int vNum = 0;
            int fNum = 0;
            // The first call only reports array sizes: face index count, vertex value count and
            // normal count. The arrays are allocated to those sizes and filled by the second call.
            // A null session ends up in the catch and gives null.
            partSession.GetMeshDefinitionEx(configuration, 16, ref numData, ref vNum, ref fNum);
            if (numData < 3 || vNum < 9)
                return null;

            Array faceData = Array.CreateInstance(typeof(int), numData);
            Array vertexData = Array.CreateInstance(typeof(double), vNum);
            // At least one element, so the normal array is never zero-length even when no normals
            // are reported.
            Array normalData = Array.CreateInstance(typeof(double), Math.Max(fNum, 1));
            partSession.GetMeshDataEx(configuration, ref faceData, ref vertexData, ref normalData);

            return MeshFromArrays(faceData, vertexData);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// faceData holds index triples into vertexData, which holds x, y, z triples. The result is
    /// unindexed: every triangle copies its three corners as 9 doubles. Leftover face values beyond
    /// a multiple of 3 are ignored.
    /// </summary>
    private static SourceMesh MeshFromArrays(Array faceData, Array vertexData)
    {
        int numData = faceData.Length;
        int vNum = vertexData.Length;
        if (numData < 3 || vNum < 9)
            return null;

        int valuesPerVertex = vNum % 3 == 0 ? 3 : 0;
        if (valuesPerVertex == 0)
            return null;

        int vertexCount = vNum / valuesPerVertex;
        SourceMesh mesh = new SourceMesh();
        // numData is at least 3 here, so the divisor is at least 1.
        int step = Math.Max(1, (numData / 3) / Math.Min(numData / 3, MaxTriangles));
        for (int tri = 0; tri < numData / 3; tri += step)
        {
            int offset = tri * 3;
            for (int i = 0; i < 3; i++)
            {
                int index = Convert.ToInt32(faceData.GetValue(offset + i));
                // A single out-of-range index rejects the whole mesh, which makes ReadMesh fall
                // back to STL.
                if (index < 0 || index >= vertexCount)
                    return null;
                int vertexOffset = index * valuesPerVertex;
                mesh.Positions.Add(Convert.ToDouble(vertexData.GetValue(vertexOffset)));
                mesh.Positions.Add(Convert.ToDouble(vertexData.GetValue(vertexOffset + 1)));
                mesh.Positions.Add(Convert.ToDouble(vertexData.GetValue(vertexOffset + 2)));
            }
        }
        return mesh;
    }

    private static SourceMesh ReadMeshStl(AlibreX.IADPartSession partSession)
    {
        // A GUID in the name keeps temporary files from colliding. The finally block deletes the
        // file whatever the outcome.
        string stlPath = Path.Combine(Path.GetTempPath(), "sb3d-" + Guid.NewGuid().ToString("N") + ".stl");
        try
        {
            if (partSession == null)
                return null;
            partSession.ExportSTL(stlPath, 0.08, 15, 0.02);
            if (!File.Exists(stlPath))
                return null;

            // Parse errors such as a malformed number in ASCII STL land in the catch and give
            // null.
            return ParseStl(stlPath);
        }
        catch (Exception)
        {
            return null;
        }
        finally
        {
            try
            {
                if (File.Exists(stlPath))
                    File.Delete(stlPath);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// A flat list of coordinates: every 3 values are a point and every 9 values a triangle, with
    /// no shared vertices.
    /// </summary>
    private class SourceMesh
    {
        public List<double> Positions = new List<double>();
    }

    private static SourceMesh ParseStl(string stlPath)
    {
        byte[] bytes = File.ReadAllBytes(stlPath);
        // 84 bytes is the 80-byte header plus the 4-byte triangle count, the smallest valid binary
        // file.
        if (bytes.Length < 84)
            return null;

        // Files beginning with "solid" are read as ASCII STL; everything else as binary. A binary
        // header may begin with "solid" too, so a file whose size matches its triangle count is binary.
        bool ascii = bytes.Length > 5 && bytes[0] == 's' && bytes[1] == 'o' && bytes[2] == 'l' && bytes[3] == 'i' && bytes[4] == 'd'
            && 84 + 50L * BitConverter.ToUInt32(bytes, 80) != bytes.Length;
        SourceMesh mesh = new SourceMesh();

        if (ascii)
        {
            string text = Encoding.ASCII.GetString(bytes);
            string[] lines = text.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            List<double> corners = new List<double>();
            foreach (string rawLine in lines)
            {
                string line = rawLine.Trim();
                if (!line.StartsWith("vertex", StringComparison.OrdinalIgnoreCase))
                    continue;
                string[] parts = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 4)
                    continue;
                corners.Add(double.Parse(parts[1], CultureInfo.InvariantCulture));
                corners.Add(double.Parse(parts[2], CultureInfo.InvariantCulture));
                corners.Add(double.Parse(parts[3], CultureInfo.InvariantCulture));
            }

            KeepStride(mesh, corners);
            return mesh;
        }

        // Read as signed, so a count above Int32.MaxValue becomes negative and no triangles are
        // kept. Walk later drops such an empty mesh.
        int triangleCount = BitConverter.ToInt32(bytes, 80);
        // Each binary triangle takes 50 bytes: a 12-byte normal, three corners of 12 bytes each,
        // and 2 attribute bytes. For example, a 2084-byte file claiming 100 triangles is clamped
        // to (2084 - 84) / 50 = 40.
        int maxPossible = (bytes.Length - 84) / 50;
        if (triangleCount > maxPossible)
            triangleCount = maxPossible;

        int step = Math.Max(1, triangleCount / MaxTriangles);
        for (int tri = 0; tri < triangleCount; tri += step)
        {
            // The extra 12 bytes skip the facet normal, so only the corners are read.
            int offset = 84 + tri * 50 + 12;
            for (int i = 0; i < 3; i++)
            {
                mesh.Positions.Add(BitConverter.ToSingle(bytes, offset));
                mesh.Positions.Add(BitConverter.ToSingle(bytes, offset + 4));
                mesh.Positions.Add(BitConverter.ToSingle(bytes, offset + 8));
                offset += 12;
            }
        }
        return mesh;
    }

    private static void KeepStride(SourceMesh mesh, List<double> corners)
    {
        // A trailing group of fewer than 9 values is dropped.
        int triangleCount = corners.Count / 9;
        int step = Math.Max(1, triangleCount / MaxTriangles);
        for (int tri = 0; tri < triangleCount; tri += step)
        {
            int offset = tri * 9;
            for (int i = 0; i < 9; i++)
                mesh.Positions.Add(corners[offset + i]);
        }
    }

    /// <summary>
    /// Applies the top three rows of a row-major 4×4 matrix with w = 1; the bottom row is not used.
    /// </summary>
    private static List<double> TransformPositions(List<double> source, double[] world)
    {
        List<double> output = new List<double>(source.Count);
        for (int index = 0; index < source.Count; index += 3)
        {
            double x = source[index];
            double y = source[index + 1];
            double z = source[index + 2];
            output.Add(world[0] * x + world[1] * y + world[2] * z + world[3]);
            output.Add(world[4] * x + world[5] * y + world[6] * z + world[7]);
            output.Add(world[8] * x + world[9] * y + world[10] * z + world[11]);
        }
        return output;
    }

    /// <summary>
    /// Returns 10 when the mesh spans look like centimetres, so the viewer works in millimetres.
    /// The span of part 44133 decides when that part is present.
    /// </summary>
    private static double ScaleToMillimeters(List<SolidPart> solids)
    {
        // The first part numbered 44133 settles the result: a span above 1 and below 8 gives 10,
        // anything else gives 1.
        foreach (SolidPart part in solids)
        {
            if (!part.PartNumber.Equals("44133", StringComparison.OrdinalIgnoreCase))
                continue;
            double caseSpan = SpanOf(part.Positions);
            if (caseSpan > 1 && caseSpan < 8)
                return 10;
            return 1;
        }
        // Without that part, the overall span decides. For example, a span of 25 gives 10 and the
        // model becomes 250 across.
        double bigSpan = SpanOfAll(solids);
        if (bigSpan > 0.5 && bigSpan < 40)
            return 10;
        return 1;
    }

    private static void ApplyScale(List<SolidPart> solids, double scale)
    {
        // Positions are changed in place, so the centers computed later in BuildScene are in the
        // scaled units.
        if (Math.Abs(scale - 1) < 0.0001)
            return;
        foreach (SolidPart part in solids)
        {
            for (int index = 0; index < part.Positions.Count; index++)
                part.Positions[index] = part.Positions[index] * scale;
        }
    }

    /// <summary>
    /// The span is the largest side of the axis-aligned bounding box; fewer than 3 values give 0.
    /// </summary>
    private static double SpanOf(List<double> positions)
    {
        if (positions.Count < 3)
            return 0;
        double minX = positions[0];
        double minY = positions[1];
        double minZ = positions[2];
        double maxX = minX;
        double maxY = minY;
        double maxZ = minZ;
        for (int index = 0; index < positions.Count; index += 3)
        {
            double x = positions[index];
            double y = positions[index + 1];
            double z = positions[index + 2];
            if (x < minX) minX = x;
            if (y < minY) minY = y;
            if (z < minZ) minZ = z;
            if (x > maxX) maxX = x;
            if (y > maxY) maxY = y;
            if (z > maxZ) maxZ = z;
        }
        double dx = maxX - minX;
        double dy = maxY - minY;
        double dz = maxZ - minZ;
        return Math.Max(dx, Math.Max(dy, dz));
    }

    private static double SpanOfAll(List<SolidPart> solids)
    {
        // Becomes true once the first point has set up the box. While it stays false, no points
        // were seen and the span is 0.
        bool first = false;
        double minX = 0, minY = 0, minZ = 0, maxX = 0, maxY = 0, maxZ = 0;
        foreach (SolidPart part in solids)
        {
            for (int index = 0; index < part.Positions.Count; index += 3)
            {
                double x = part.Positions[index];
                double y = part.Positions[index + 1];
                double z = part.Positions[index + 2];
                if (!first)
                {
                    minX = maxX = x;
                    minY = maxY = y;
                    minZ = maxZ = z;
                    first = true;
                }
                if (x < minX) minX = x;
                if (y < minY) minY = y;
                if (z < minZ) minZ = z;
                if (x > maxX) maxX = x;
                if (y > maxY) maxY = y;
                if (z > maxZ) maxZ = z;
            }
        }
        if (!first)
            return 0;
        return Math.Max(maxX - minX, Math.Max(maxY - minY, maxZ - minZ));
    }

    /// <summary>
    /// Builds {"folder":…,"parts":[{"part","title","color","center":[x,y,z],"positions":[…]}]},
    /// with positions kept as the flat list of corners.
    /// </summary>
    private static string BuildScene(string folderName, List<SolidPart> solids)
    {
        StringBuilder json = new StringBuilder();
        json.Append("{\"folder\":");
        json.Append(Quote(folderName));
        json.Append(",\"parts\":[");
        for (int index = 0; index < solids.Count; index++)
        {
            SolidPart part = solids[index];
            if (index > 0)
                json.Append(',');
            double centerX;
            double centerY;
            double centerZ;
            Centroid(part.Positions, out centerX, out centerY, out centerZ);
            json.Append("{\"part\":");
            json.Append(Quote(part.PartNumber));
            json.Append(",\"title\":");
            json.Append(Quote(part.Title));
            json.Append(",\"color\":");
            json.Append(part.ColorIndex);
            json.Append(",\"center\":[");
            json.Append(Num(centerX));
            json.Append(',');
            json.Append(Num(centerY));
            json.Append(',');
            json.Append(Num(centerZ));
            json.Append("],\"positions\":[");
            for (int posIndex = 0; posIndex < part.Positions.Count; posIndex++)
            {
                if (posIndex > 0)
                    json.Append(',');
                json.Append(Num(part.Positions[posIndex]));
            }
            json.Append("]}");
        }
        json.Append("]}");
        return json.ToString();
    }

    private class SolidPart
    {
        public string PartNumber;
        public string Title;
        public int ColorIndex;
        public List<double> Positions;
    }

    /// <summary>
    /// Averages every stored corner, so a point shared by several triangles counts once for each;
    /// this is not area-weighted. An empty list gives (0, 0, 0).
    /// </summary>
    private static void Centroid(List<double> positions, out double centerX, out double centerY, out double centerZ)
    {
        centerX = 0;
        centerY = 0;
        centerZ = 0;
        int count = positions.Count / 3;
        if (count == 0)
            return;
        for (int index = 0; index < positions.Count; index += 3)
        {
            centerX += positions[index];
            centerY += positions[index + 1];
            centerZ += positions[index + 2];
        }
        centerX /= count;
        centerY /= count;
        centerZ /= count;
    }

    private static string Num(double value)
    {
        // At most three decimals, with a '.' decimal point in any culture. For example, 12.34567
        // becomes "12.346" and 2.0 becomes "2".
        return value.ToString("0.###", CultureInfo.InvariantCulture);
    }

    private static string Quote(string value)
    {
        if (value == null)
            value = "";
        // Only backslashes and double quotes are escaped; null is written as an empty string.
        return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }

    /// <summary>
    /// The design file's folder name wins, so C:\Parts\A100\case.AD_PRT gives "A100". Otherwise the
    /// occurrence name is cut at '&lt;', then at the first space, then at the first '.': "Bolt
    /// M4&lt;2&gt;" gives "Bolt" and "Plate.AD_PRT&lt;1&gt;" gives "Plate". A marker at position 0
    /// is not cut.
    /// </summary>
    private static string PartNumberFrom(string designPath, string occurrenceName)
    {
        if (!string.IsNullOrEmpty(designPath))
        {
            string folder = Path.GetFileName(Path.GetDirectoryName(designPath));
            if (!string.IsNullOrEmpty(folder))
                return folder;
        }
        string name = occurrenceName ?? "";
        int bracket = name.IndexOf('<');
        if (bracket > 0)
            name = name.Substring(0, bracket);
        name = name.Trim();
        int space = name.IndexOf(' ');
        if (space > 0)
            name = name.Substring(0, space);
        int dot = name.IndexOf('.');
        if (dot > 0)
            name = name.Substring(0, dot);
        return name.Trim();
    }

    /// <summary>
    /// The first line is skipped as a header. Column 1 is the part number and column 0 the title,
    /// stored as "title partNumber", or as the part number alone when the title is empty. The first
    /// row wins for a repeated part number. A missing file gives an empty table, so titles fall
    /// back to part numbers.
    /// </summary>
    private static Dictionary<string, string> LoadBomTitles(string bomPath)
    {
        Dictionary<string, string> titles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (!File.Exists(bomPath))
            return titles;

        string[] lines = File.ReadAllLines(bomPath);
        bool headerRead = false;
        foreach (string rawLine in lines)
        {
            if (!headerRead)
            {
                headerRead = true;
                continue;
            }
            List<string> fields = ParseCsvLine(rawLine);
            if (fields.Count < 2)
                continue;
            string partNumber = fields[1].Trim();
            string title = fields[0].Trim();
            if (partNumber.Length == 0)
                continue;
            if (!titles.ContainsKey(partNumber))
                titles.Add(partNumber, title.Length == 0 ? partNumber : title + " " + partNumber);
        }
        return titles;
    }

    /// <summary>
    /// Inside quotes, a doubled quote becomes one literal quote. A quote outside quotes starts
    /// quoted mode even in the middle of a cell. Cells are not trimmed, and an empty line gives one
    /// empty cell.
    /// </summary>
    private static List<string> ParseCsvLine(string line)
    {
        List<string> cells = new List<string>();
        StringBuilder cell = new StringBuilder();
        bool quoted = false;
        for (int index = 0; index < line.Length; index++)
        {
            char ch = line[index];
            if (quoted)
            {
                if (ch == '"')
                {
                    bool doubled = index + 1 < line.Length && line[index + 1] == '"';
                    if (doubled)
                    {
                        cell.Append('"');
                        index++;
                    }
                    else
                        quoted = false;
                }
                else
                    cell.Append(ch);
            }
            else if (ch == '"')
                quoted = true;
            else if (ch == ',')
            {
                cells.Add(cell.ToString());
                cell.Length = 0;
            }
            else
                cell.Append(ch);
        }
        cells.Add(cell.ToString());
        return cells;
    }

    /// <summary>
    /// Returns a row-major matrix with the translation in slots 3, 7 and 11. Fewer than 16 values
    /// give the identity.
    /// </summary>
    private static double[] MatrixFrom(AlibreX.IADTransformation transform)
    {
        Array data = transform.Array();
        double[] values = new double[16];
        int count = Math.Min(16, data.Length);
        for (int index = 0; index < count; index++)
            values[index] = Convert.ToDouble(data.GetValue(index));
        if (count < 16)
            return Identity();

        AlibreX.IDecomposedTransformData decomposed = transform.Decompose();
        double tx = decomposed.TranslateX;
        double ty = decomposed.TranslateY;
        double tz = decomposed.TranslateZ;
        // The layout is found by comparing the decomposed translation with both possible slots.
        // For a shift of (5, 0, 0) with 5 stored in slot 12, the column error is 0 and the row
        // error 5, so the matrix is transposed. Ties count as column-major.
        double columnMajorError = Math.Abs(values[12] - tx) + Math.Abs(values[13] - ty) + Math.Abs(values[14] - tz);
        double rowMajorError = Math.Abs(values[3] - tx) + Math.Abs(values[7] - ty) + Math.Abs(values[11] - tz);

        if (columnMajorError <= rowMajorError)
            return ColumnMajorToRow(values);
        return values;
    }

    /// <summary>
    /// A plain transpose of the 4×4 matrix.
    /// </summary>
    private static double[] ColumnMajorToRow(double[] columnMajor)
    {
        double[] matrix = new double[16];
        matrix[0] = columnMajor[0];
        matrix[1] = columnMajor[4];
        matrix[2] = columnMajor[8];
        matrix[3] = columnMajor[12];
        matrix[4] = columnMajor[1];
        matrix[5] = columnMajor[5];
        matrix[6] = columnMajor[9];
        matrix[7] = columnMajor[13];
        matrix[8] = columnMajor[2];
        matrix[9] = columnMajor[6];
        matrix[10] = columnMajor[10];
        matrix[11] = columnMajor[14];
        matrix[12] = columnMajor[3];
        matrix[13] = columnMajor[7];
        matrix[14] = columnMajor[11];
        matrix[15] = columnMajor[15];
        return matrix;
    }

    private static double[] Identity()
    {
        // A new array on each call.
        return new double[] {
            1, 0, 0, 0,
            0, 1, 0, 0,
            0, 0, 1, 0,
            0, 0, 0, 1
        };
    }

    /// <summary>
    /// Standard row-major 4×4 product left × right; neither input is changed.
    /// </summary>
    private static double[] Multiply(double[] left, double[] right)
    {
        double[] output = new double[16];
        for (int row = 0; row < 4; row++)
        {
            for (int column = 0; column < 4; column++)
            {
                double sum = 0;
                for (int index = 0; index < 4; index++)
                    sum += left[row * 4 + index] * right[index * 4 + column];
                output[row * 4 + column] = sum;
            }
        }
        return output;
    }

    /// <summary>
    /// Uses the same matching as FindOpen, but an error while enumerating root.Sessions is not
    /// caught and reaches the caller. A null entry fails on FilePath, is given an empty path and is
    /// skipped.
    /// </summary>
    private static AlibreX.IADAssemblySession FindOpenAssembly(AlibreX.IADRoot root, string assemblyPath)
    {
        foreach (AlibreX.IADSession session in root.Sessions)
        {
            string sessionPath = "";
            try
            {
                sessionPath = session.FilePath;
            }
            catch (Exception)
            {
                sessionPath = "";
            }

            if (!SameFile(sessionPath, assemblyPath))
                continue;

            AlibreX.IADAssemblySession assembly = session as AlibreX.IADAssemblySession;
            if (assembly != null)
                return assembly;
        }
        return null;
    }

    /// <summary>
    /// The same matching rule as AlibreLaunch.SameFile: an exact case-insensitive path, or else an
    /// equal file name and immediate folder name.
    /// </summary>
    private static bool SameFile(string leftPath, string rightPath)
    {
        if (string.IsNullOrEmpty(leftPath) || string.IsNullOrEmpty(rightPath))
            return false;

        if (string.Equals(leftPath, rightPath, StringComparison.OrdinalIgnoreCase))
            return true;

        string leftName = Path.GetFileName(leftPath);
        string rightName = Path.GetFileName(rightPath);
        string leftFolder = Path.GetFileName(Path.GetDirectoryName(leftPath));
        string rightFolder = Path.GetFileName(Path.GetDirectoryName(rightPath));
        return string.Equals(leftName, rightName, StringComparison.OrdinalIgnoreCase) &&
               string.Equals(leftFolder, rightFolder, StringComparison.OrdinalIgnoreCase);
    }
}
