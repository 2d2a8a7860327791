/*
 * Runs the two command-line programs from the bin folder as child processes and checks what they
 * print, their exit code and the files they write. WriteAssembly builds a fresh folder tree of
 * part files, assembly descriptions and a parts list. WithAlibre starts the AlibreDesign process,
 * waits for its first output line, runs the job, then sends it a kill signal and waits for it to
 * end. Run passes quoted arguments to a program, reads all of its output and reports its exit
 * code. The missing-file test runs both programs without AlibreDesign.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace SurferBuddy.Tests
{
    /// <summary>
    /// AiCreateBom.exe and AiExplosion3D.exe run from bin/ as processes on an assembly description
    /// for the AlibreX stand-in, while the stand-in Alibre Design (bin/AlibreDesign) runs.
    /// </summary>
    [Collection("Alibre")]
    public class AlibreTests
    {
        /// <summary>
        /// Two folders up from the test host's base directory; the programs, AlibreDesign and the
        /// page template must all sit in that bin folder.
        /// </summary>
        private static readonly string Bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));

        private static string Run(string exe, out int exitCode, params string[] args)
        {
            // Each argument is wrapped in double quotes so that a path with spaces stays one
            // argument.
            var start = new ProcessStartInfo(Path.Combine(Bin, exe), string.Join(" ", args.Select(arg => "\"" + arg + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (Process process = Process.Start(start))
            {
                // Output is read to the end before WaitForExit, so the child never blocks on a
                // full output pipe while the test waits; Trim drops the final newline so tests
                // compare one bare line.
                string output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                exitCode = process.ExitCode;
                return output;
            }
        }

        /// <summary>Runs the job while the stand-in Alibre Design runs; it has registered once it prints its line.</summary>
        internal static string WithAlibre(Func<string> job)
        {
            var start = new ProcessStartInfo(Path.Combine(Bin, "AlibreDesign")) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process alibre = Process.Start(start))
            {
                try
                {
                    // Blocks until the first line arrives, so the job never starts before
                    // registration; the line's text is not checked.
                    alibre.StandardOutput.ReadLine();
                    return job();
                }
                finally
                {
                    // SIGTERM, as Ctrl+C, so that it revokes its entry.
                    Process.Start("kill", alibre.Id.ToString()).WaitForExit();
                    // The next WithAlibre call can start only once this process has fully ended.
                    alibre.WaitForExit();
                }
            }
        }

        /// <summary>
        /// A part folder T1000 under a folder with PartsList.csv. T1000.AD_ASM: P100 twice, P200
        /// suppressed, and sub-assembly S400 (its occurrence named with its file's extension)
        /// holding P300 turned 90 degrees about Z. Each part is one triangle (0,0,0) (s,0,0) (0,s,0).
        /// </summary>
        internal static string WriteAssembly()
        {
            string parts = LibraryTests.NewFolder();
            foreach (string part in new[] { "P100", "P200", "P300", "S400", "T1000" })
                Directory.CreateDirectory(Path.Combine(parts, part));
            // Sizes set each triangle's legs: P100 gives (0,0,0) (20,0,0) (0,20,0).
            foreach (var (part, size) in new[] { ("P100", 20), ("P200", 30), ("P300", 10) })
                File.WriteAllText(Path.Combine(parts, part, part + ".AD_PRT"),
                    $"solid {part}\nfacet normal 0 0 1\nouter loop\nvertex 0 0 0\nvertex {size} 0 0\nvertex 0 {size} 0\nendloop\nendfacet\nendsolid {part}\n");
            // Read as three rows of rotation and offset, these give x' = -y and y' = x. P300's
            // (10,0,0) becomes (0,10,0), and S400's offset 50 50 40 then moves it to (50,60,40),
            // as the page test expects.
            File.WriteAllText(Path.Combine(parts, "S400", "S400.AD_ASM"), "P300<1> | ../P300/P300.AD_PRT | 0 -1 0 0  1 0 0 0  0 0 1 0\n");
            // Each line reads: occurrence name | relative path | offset or matrix | optional
            // suppressed flag. The line starting with # is a comment line.
            File.WriteAllText(Path.Combine(parts, "T1000", "T1000.AD_ASM"),
                "# T1000\nP100<1> | ../P100/P100.AD_PRT | 0 0 0\nP100<2> | ../P100/P100.AD_PRT | 100 0 0\n" +
                "P200<1> | ../P200/P200.AD_PRT | 0 60 0 | suppressed\nS400.AD_ASM <1> | ../S400/S400.AD_ASM | 50 50 40\n");
            // S400 has no supplier columns, so its BOM row gets placeholders where P100's has
            // supplier data.
            File.WriteAllText(Path.Combine(parts, "PartsList.csv"),
                "Part,Description,supplier1,supplier1Part,supplier1PartUrl\nP100,Bracket,Acme,A-100,http://acme.example/a100\nS400,Motor Mount\n");
            return Path.Combine(parts, "T1000");
        }

        [Fact]
        public void AiCreateBom_WritesTopLevelPartsWithQuantitiesAndPartsList()
        {
            string folder = WriteAssembly();
            string asm = Path.Combine(folder, "T1000.AD_ASM");
            int exitCode = -1;

            string output = WithAlibre(() => Run("AiCreateBom.exe", out exitCode, asm, folder));

            // Two parts are P100, with quantity 2, and S400. P200 is counted as skipped, and P300
            // sits inside S400, so it is not a top-level row.
            Assert.Equal("Wrote BOM.csv with 2 parts in " + folder + ". Skipped 1 suppressed parts.", output);
            Assert.Equal(0, exitCode);
            string[] lines = File.ReadAllLines(Path.Combine(folder, "BOM.csv"));
            // The four lines are the header, one line this test does not check, and one line per
            // top-level part.
            Assert.Equal(4, lines.Length);
            Assert.StartsWith("\"RefDesignator\",\"VelroNix#\",\"Description\",\"Qty\",", lines[0]);
            // P100's three supplier fields plus 9 placeholders, and S400's 12 placeholders, give
            // both rows 16 fields.
            Assert.Equal("\"1\",\"P100\",\"Bracket\",\"2\",\"Acme\",\"A-100\",\"http://acme.example/a100\"" + string.Concat(Enumerable.Repeat(",\"-\"", 9)), lines[2]);
            Assert.Equal("\"2\",\"S400\",\"Motor Mount\",\"1\"" + string.Concat(Enumerable.Repeat(",\"-\"", 12)), lines[3]);
        }

        [Fact]
        public void AiExplosion3D_WritesPageWithEveryPlacedTriangle()
        {
            string folder = WriteAssembly();
            int exitCode = -1;

            string output = WithAlibre(() => Run("AiExplosion3D.exe", out exitCode, Path.Combine(folder, "T1000.AD_ASM"), folder, Path.Combine(Bin, "AiExplosion3DPage.html")));

            Assert.Equal("Wrote AI_Explosion3D.Html with 3 solids in " + folder + ".", output);
            Assert.Equal(0, exitCode);
            string page = File.ReadAllText(Path.Combine(folder, "AI_Explosion3D.Html"));
            Assert.Contains("<title>T1000 3D</title>", page);
            Assert.DoesNotContain("@@", page);
            // Captures each solid's part name and the numbers in its positions array, in page
            // order.
            var parts = Regex.Matches(page, "\\{\"part\":\"(\\w+)\",[^{]*\"positions\":\\[([^\\]]*)\\]\\}").Cast<Match>()
                .Select(match => match.Groups[1].Value + ": " + match.Groups[2].Value);
            // There are three solids and P200 is absent. P100<2> is shifted by 100 in x: 100,0,0 /
            // 120,0,0 / 100,20,0.
            Assert.Equal(new[] { "P100: 0,0,0,20,0,0,0,20,0", "P100: 100,0,0,120,0,0,100,20,0", "P300: 50,50,40,50,60,40,40,50,40" }, parts);
        }

        [Fact]
        public void BothPrograms_MissingAssemblyFile_PrintReasonAndExit1()
        {
            // The folder is empty, so the assembly path does not exist.
            string folder = LibraryTests.NewFolder();
            foreach (string exe in new[] { "AiCreateBom.exe", "AiExplosion3D.exe" })
            {
                // Both programs get the same three arguments.
                string output = Run(exe, out int exitCode, Path.Combine(folder, "missing.AD_ASM"), folder, Path.Combine(Bin, "AiExplosion3DPage.html"));
                Assert.Equal("The assembly file was not found. Alibre was not started.", output);
                Assert.Equal(1, exitCode);
            }
        }
    }
}
