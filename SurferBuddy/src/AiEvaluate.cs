using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using CustomTools;

namespace SurferBuddy
{
    public static class AiEvaluate
    {
        private const string NotesFileName = "Assembly replacements.txt";
        public static Func<string, string, string> CapturedBuddyAsk;

        private const string FallbackExplosionSop = "SOP EXPLOSION. This is the standing spec for one explosion job. Follow it every time. Grok is the manager. Claude renders the video, the still, and the html. Do this job now. Do not wait for another goal. Do not edit the assembly. Do not save the assembly. Do not change exploded-view steps. Do not import a STEP file over an Alibre file. Units stay millimeters. Read BOM.csv in the part folder when it is there. The GE part number is the GEPart# column. The balloon number is the RefDes column. Write only these three files in the part folder named at the end of this message. Do not overwrite any other file. AI_Explosion.mp4 AI_Explosion.png AI_Explosion.Html The video matches the finished Tambora example: 404048-ALUM TAMBORA ASSEMBLY 160MM GIB v2 - Assembly Video.mp4. 1920 by 1080, H.264, about 30 frames per second. Open on the real assembled view and hold it. Then play that assembly's own exploded view from assembled to fully exploded. End the motion on the fully exploded view. Put a numbered balloon and a leader on every BOM item. A part that is in the model but not in BOM.csv gets a letter balloon and a footnote. Small balloons mark other instances of the same item. Hold that exploded picture long enough to read every balloon. Then show the BOM table. Do not end on a blurred frame. Place each balloon about half as far from its part as the balloons in that Tambora example, measured along the leader. If there are too many parts and half distance makes balloons overlap or cover a part, move them only far enough to stay readable. Do not pile balloons on top of each other. The assembly part number is drawn in the upper left of the picture. Put one extra balloon beside that number. That balloon's GEPart# is the assembly part number, which is the part folder name. It is on the video during the balloon hold, on the png, and on the html. AI_Explosion.png is one frame from that balloon hold, after the parts have stopped and before the BOM table. 1920 by 1080. Every balloon and part number is readable, including the assembly balloon in the upper left. It is not the BOM table. It is not a new Alibre export. AI_Explosion.Html is one SVG page. The viewBox is 0 0 1920 1080. The image is AI_Explosion.png in the same folder. Each balloon is its own link. The link is http://127.0.0.1:47647/select?part=GEPART&k=FOLDER. GEPART is that item's GEPart#. FOLDER is the part folder name given below. A duplicate instance uses the same GEPart#. The hit area covers the part-number text beside the balloon and the balloon circle. Use a transparent rect on the text and a transparent circle on the balloon. The assembly balloon in the upper left uses the same kind of hit area, and its part value is the part folder name. Put target=sbstatus on every link so the page does not navigate. Put an iframe named sbstatus under the picture. The page does not start Surfer Buddy. A title on each hit area is the balloon number and the GEPart#, for example 1 200303-6. The assembly balloon title is the part folder name. Pass. The three files are in the part folder. The video starts assembled and ends exploded with a balloon on each item. Part balloons sit about half as far out as the Tambora example, unless the part count forces them farther apart to stay readable. The upper left has a balloon for the assembly part number. The png is the balloon hold. Each html link part value is that balloon's GEPart#, and the assembly balloon's part value is the part folder name. The assembly file timestamp is unchanged. Fail. The assembly file is saved. A balloon links to the assembly folder. The png is the BOM table. Any file other than the three AI_Explosion files is overwritten. Out of scope. Do not publish. Do not bump a revision. Do not edit Surfer Buddy.";

        private const string FallbackSop = "SOP HEADJOB. Open the Alibre assembly named below and detect any missing parts. Make a list of the missing parts, then try to find a replacement in the part source folder. If you find a replacement file, use the most recent version and replace it in the assembly. After Alibre is fully open and rendered, write notes in the SB folder. Name that notes file Assembly replacements.txt. Have Claude create an assembly video. Start the video with the assembled view. End the video with the exploded view. Add bullets to each item in the explosion. Show the BOM clearly at the end of the video.";

        public static string ResolveAssembly(TreeNode node, out string problem)
        {
            problem = null;

            if (node == null)
            {
                problem = "Select an Alibre assembly (.AD_ASM).";
                return null;
            }

            FileNode fileNode = node as FileNode;
            if (fileNode != null)
            {
                if (fileNode.FullName.EndsWith(".AD_ASM", StringComparison.OrdinalIgnoreCase))
                {
                    return fileNode.FullName;
                }

                problem = "AI Evaluate runs on an Alibre assembly (.AD_ASM).";
                return null;
            }

            DirectoryNode directoryNode = node as DirectoryNode;
            if (directoryNode == null)
            {
                problem = "Select an Alibre assembly (.AD_ASM).";
                return null;
            }

            string[] assemblies;
            try
            {
                assemblies = Directory.GetFiles(directoryNode.FullName, "*.AD_ASM", SearchOption.AllDirectories);
            }
            catch (Exception exception)
            {
                problem = exception.Message;
                return null;
            }

            if (assemblies.Length == 1)
            {
                return assemblies[0];
            }

            if (assemblies.Length == 0)
            {
                problem = "No .AD_ASM file is in this folder.";
                return null;
            }

            problem = "This folder has " + assemblies.Length + " assemblies. Select the one .AD_ASM file, then AI Evaluate.";
            return null;
        }

        public static string PartFolderFor(string assemblyPath, string currentPartDirectory)
        {
            if (!string.IsNullOrEmpty(currentPartDirectory) && Directory.Exists(currentPartDirectory))
            {
                string part = Path.GetFullPath(currentPartDirectory);
                string assembly = Path.GetFullPath(assemblyPath);
                // With the separator, so that a sibling folder 4001000 does not count as inside 400100.
                if (assembly.StartsWith(part.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    return part;
                }
            }

            return Path.GetDirectoryName(assemblyPath);
        }

        public static string BuildPrompt(string assemblyPath, string partFolder, string partSourceFolder, string serverFolder, string secondServerFolder)
        {
            StringBuilder prompt = new StringBuilder();
            prompt.Append(LoadSop());
            prompt.Append(" Assembly file: ");
            prompt.Append(assemblyPath);
            prompt.Append(". SB folder: ");
            prompt.Append(partFolder);
            prompt.Append(". Write ");
            prompt.Append(NotesFileName);
            prompt.Append(" in the SB folder.");
            prompt.Append(" Part source folder: ");
            prompt.Append(string.IsNullOrWhiteSpace(partSourceFolder) ? partFolder : partSourceFolder);

            if (!string.IsNullOrWhiteSpace(serverFolder))
            {
                prompt.Append(". Also search this server copy for a newer file: ");
                prompt.Append(serverFolder);
            }

            if (!string.IsNullOrWhiteSpace(secondServerFolder))
            {
                prompt.Append(". And this second server copy: ");
                prompt.Append(secondServerFolder);
            }

            prompt.Append(" Do this job now. Do not wait for another goal.");

            string text = prompt.ToString().Replace("\r", " ").Replace("\n", " ");
            while (text.Contains("  "))
            {
                text = text.Replace("  ", " ");
            }

            return text.Trim();
        }

        public static string StartGrok(string assemblyPath, string partFolder, string partSourceFolder, string serverFolder, string secondServerFolder)
        {
            if (string.IsNullOrEmpty(partFolder) || !Directory.Exists(partFolder))
            {
                return "The part folder was not found.";
            }

            string prompt = BuildPrompt(assemblyPath, partFolder, partSourceFolder, serverFolder, secondServerFolder);
            return AskGrok(partFolder, prompt, "AI Evaluate");
        }

        public static string StartExplosion(string assemblyPath, string partFolder)
        {
            if (string.IsNullOrEmpty(partFolder) || !Directory.Exists(partFolder))
            {
                return "The part folder was not found.";
            }

            string prompt = BuildExplosionPrompt(assemblyPath, partFolder);
            return AskGrok(partFolder, prompt, "Animate");
        }

        private static string AskGrok(string partFolder, string prompt, string commandName)
        {
            if (CapturedBuddyAsk == null)
            {
                return "AI_BUDDY is not open in Surfer Buddy. Open the AI_BUDDY tab, then try " + commandName + " again.";
            }

            try
            {
                return CapturedBuddyAsk(partFolder, prompt);
            }
            catch (Exception exception)
            {
                return commandName + " could not use the AI_BUDDY tab. " + exception.Message;
            }
        }

        private static string BuildExplosionPrompt(string assemblyPath, string partFolder)
        {
            string partFolderName = Path.GetFileName(partFolder.TrimEnd('\\'));

            StringBuilder prompt = new StringBuilder();
            prompt.Append(LoadExplosionSop());
            prompt.Append(" Assembly file: ");
            prompt.Append(assemblyPath);
            prompt.Append(". Part folder: ");
            prompt.Append(partFolder);
            prompt.Append(". Part folder name for k=: ");
            prompt.Append(partFolderName);

            string text = prompt.ToString().Replace("\r", " ").Replace("\n", " ");
            while (text.Contains("  "))
            {
                text = text.Replace("  ", " ");
            }

            return text.Trim();
        }

        private static string LoadExplosionSop()
        {
            string sopPath = Path.Combine(Application.StartupPath, "SOP_EXPLOSION.txt");
            if (!File.Exists(sopPath))
            {
                return FallbackExplosionSop;
            }

            string text = File.ReadAllText(sopPath).Trim();
            return text.Length == 0 ? FallbackExplosionSop : text;
        }

        private static string LoadSop()
        {
            string sopPath = Path.Combine(Application.StartupPath, "SOP_HEADJOB.txt");
            if (!File.Exists(sopPath))
            {
                return FallbackSop;
            }

            string text = File.ReadAllText(sopPath).Trim();
            return text.Length == 0 ? FallbackSop : text;
        }
    }
}
