/*
 * Builds the main form the way the program does and checks its startup, the component folder tree,
 * the assembly scan and list, the external AI and BOM tools, the carousel, the data layer and the
 * launcher tab. Each test makes a component folder, then calls Start, which stores it in the
 * registry settings before the form exists, and drives the form through its public methods,
 * private handlers via Call and the status line. Task-returning methods are awaited through Wait,
 * and AiEvaluate.CapturedBuddyAsk is swapped for a capturing delegate where a test needs to see
 * what was asked.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CustomTools;
using SurferBuddy;
using SurferBuddy.Panels;
using Xunit;
using static SurferBuddy.Tests.TestHelpers;

namespace SurferBuddy.Tests
{
    /// <summary>
    /// Each test builds frmMain as Main does and shows it, on a component folder of its own.
    /// The registry and appDataPath live under the test host's own HOME (test.runsettings).
    /// </summary>
    [Collection("Alibre")] // with AlibreTests: one Alibre Design stand-in at a time
    public class SurferBuddyTests
    {
        /// <summary>A component folder with a part of one assembly, one of two, and one of none.</summary>
        private static string NewComponentFolder()
        {
            string root = LibraryTests.NewFolder();
            // The 400100 part keeps its one assembly one folder down, in sub, so the search for
            // assemblies must look below the part folder.
            Directory.CreateDirectory(Path.Combine(root, "400100", "sub"));
            File.WriteAllText(Path.Combine(root, "400100", "sub", "Top.AD_ASM"), "asm");
            Directory.CreateDirectory(Path.Combine(root, "400200"));
            File.WriteAllText(Path.Combine(root, "400200", "A.AD_ASM"), "asm");
            File.WriteAllText(Path.Combine(root, "400200", "B.AD_ASM"), "asm");
            // 000100 holds no assembly, only a text file.
            Directory.CreateDirectory(Path.Combine(root, "000100"));
            File.WriteAllText(Path.Combine(root, "000100", "notes.txt"), "notes");
            return root;
        }

        internal static frmMain Start(string componentFolder)
        {
            // Stored before the form is built, so the form sees this test's component folder.
            RegSettings.SurferBuddy["ComponentFolder"] = componentFolder;
            // AI_BUDDY's tab offers once to install the AI tools it misses, in a dialog.
            string aiBuddySettings = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AI_BUDDY", "settings.json");
            Directory.CreateDirectory(Path.GetDirectoryName(aiBuddySettings));
            // Marks the tools offer as already made, so no dialog stops the test.
            File.WriteAllText(aiBuddySettings, "{\"SetupOffered\": true}");
            frmMain form = new frmMain();
            new SplashScreenForm().Show();
            form.Show();
            // DoEvents runs the messages that showing the splash and the form queued, so the
            // form's load has run when Start returns.
            Application.DoEvents();
            return form;
        }

        private static TreeNode Part(frmMain form, string part)
        {
            // First throws if the root node has no child with that name.
            return form.treeViewParts.Nodes[0].Nodes.Cast<TreeNode>().First(node => node.Text == part);
        }

        [Fact]
        public void Start_ListsTheComponentFolderAndLoads()
        {
            string root = NewComponentFolder();
            using (frmMain form = Start(root))
            {
                Assert.Same(form, frmMain.main);
                Assert.True(form.IsLoadCompleted);
                Until(() => !Application.OpenForms.OfType<SplashScreenForm>().Any());
                TreeNode rootNode = form.treeViewParts.Nodes.Cast<TreeNode>().Single();
                // The folders were made as 400100, 400200, 000100, yet the tree lists them in
                // sorted order.
                Assert.Equal(new[] { "000100", "400100", "400200" }, rootNode.Nodes.Cast<TreeNode>().Select(node => node.Text));

                TreeNode part = Part(form, "000100");
                part.Expand();
                // A part's files appear only once the node is expanded, each as a FileNode.
                Assert.Equal("notes.txt", Assert.IsType<FileNode>(part.Nodes.Cast<TreeNode>().Single()).Text);
            }
        }

        [Fact]
        public void Start_WithoutTheComponentFolder_SaysSo()
        {
            string missing = Path.Combine(LibraryTests.NewFolder(), "gone");
            using (frmMain form = Start(missing))
            {
                Assert.True(form.IsLoadCompleted);
                Assert.Empty(form.treeViewParts.Nodes);
                Assert.Equal("The component folder " + missing + " was not found.", form.labelStatus.Text);
                // The scan reports the missing folder with its own message, replacing the one
                // shown at startup.
                Wait(form.ScanAssemblies());
                Assert.Equal("The master component folder was not found.", form.labelStatus.Text);
            }
        }

        [Fact]
        public void AiEvaluateAndAnimate_AskAiBuddyWithThePartFolder()
        {
            string root = NewComponentFolder();
            using (frmMain form = Start(root))
            {
                // At startup the delegate points at the form's aiBuddy object; the replacement
                // below catches the folder and prompt and returns null instead.
                Assert.Same(form.aiBuddy, AiEvaluate.CapturedBuddyAsk.Target);
                string askedFolder = null, askedPrompt = null;
                AiEvaluate.CapturedBuddyAsk = (folder, prompt) => { askedFolder = folder; askedPrompt = prompt; return null; };

                form.treeViewParts.SelectedNode = Part(form, "400100");
                form.AiEvaluateSelected();
                Assert.Equal(Path.Combine(root, "400100"), askedFolder);
                // The prompt names the assembly found under sub and the component root as the part
                // source folder, while the folder asked about is the part folder 400100.
                Assert.Contains("Assembly file: " + Path.Combine(root, "400100", "sub", "Top.AD_ASM"), askedPrompt);
                Assert.Contains("Part source folder: " + root, askedPrompt);
                Assert.Equal("AI Evaluate was sent to AI_BUDDY.", form.labelStatus.Text);

                form.AnimateSelected();
                Assert.StartsWith("SOP EXPLOSION.", askedPrompt);
                // Animate sends a prompt of its own whose last line gives the part folder's name
                // for k=.
                Assert.EndsWith("Part folder name for k=: 400100", askedPrompt);

                askedPrompt = null;
                form.treeViewParts.SelectedNode = Part(form, "400200");
                form.AiEvaluateSelected();
                Assert.Equal("This folder has 2 assemblies. Select the one .AD_ASM file, then AI Evaluate.", form.labelStatus.Text);
                form.treeViewParts.SelectedNode = Part(form, "000100");
                form.AnimateSelected();
                Assert.Equal("No .AD_ASM file is in this folder.", form.labelStatus.Text);
                // Neither the two-assembly part nor the part without one sent a prompt; each only
                // set the status line.
                Assert.Null(askedPrompt);
                // An assembly in a sibling folder whose name starts with the part folder's is not in that part folder.
                Assert.Equal(Path.Combine(root, "4001000"), AiEvaluate.PartFolderFor(Path.Combine(root, "4001000", "A.AD_ASM"), Path.Combine(root, "400100")));
            }
        }

        [Fact]
        public void Scan_WritesTheAssemblyListWithDescriptionsFromProperties()
        {
            string root = NewComponentFolder();
            // The Properties file gives 400100 its description; 400200 has none and is listed with
            // "-".
            frmMain.SerializeArray(new[] { "400100", "Gear box" }, Path.Combine(root, "400100", "Properties"));
            File.WriteAllText(Path.Combine(root, "400100", "BOM.csv"), "bom");
            using (frmMain form = Start(root))
            {
                Wait(form.ScanAssemblies());
                // 000100 has no assembly and is left out. The columns say whether each folder has
                // an mp4, an html, a BOM.csv and a label; only 400100 has BOM.csv.
                Assert.Equal(new[] { "Part Number,Description,mp4,html,bom.csv,Label", "400100,Gear box,No,No,Yes,No", "400200,-,No,No,No,No" },
                    File.ReadAllLines(Path.Combine(root, "assemblyList.csv")));
                Assert.Equal(2, form.gridAssemblies.Rows.Count);
                Assert.Equal("Wrote " + Path.Combine(root, "assemblyList.csv") + " with 2 assemblies.", form.labelStatus.Text);
            }
        }

        [Fact]
        public void CreateBomAndExplosion3D_WriteTheirFilesForTheSelectedAssembly()
        {
            string partFolder = AlibreTests.WriteAssembly();
            using (frmMain form = Start(Path.GetDirectoryName(partFolder)))
            {
                form.treeViewParts.SelectedNode = Part(form, "T1000");
                AlibreTests.WithAlibre(() =>
                {
                    // Wait blocks on each task while the block is run through
                    // AlibreTests.WithAlibre.
                    Wait(form.CreateBomSelected());
                    // One of the assembly's three parts is suppressed, so two are written and one
                    // skipped.
                    Assert.Equal("Wrote BOM.csv with 2 parts in " + partFolder + ". Skipped 1 suppressed parts.", form.labelStatus.Text);
                    Wait(form.Explosion3DSelected());
                    Assert.Equal("Wrote AI_Explosion3D.Html in " + partFolder + ".", form.labelStatus.Text);
                    return null;
                });
                Assert.Contains("Motor Mount", File.ReadAllText(Path.Combine(partFolder, "BOM.csv")));
                Assert.Contains("\"part\":\"P300\"", File.ReadAllText(Path.Combine(partFolder, "AI_Explosion3D.Html")));

                // Tools that fill their error pipe before they end their output still finish.
                string[] tools = { "AiCreateBom.exe", "AiExplosion3D.exe" };
                try
                {
                    foreach (string tool in tools)
                    {
                        string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, tool);
                        File.Move(path, path + ".real");
                        // Each fake tool writes 200000 bytes to its error output before the single
                        // line on its standard output, so a caller that read only standard output
                        // until the tool ended would hang once the error pipe filled.
                        File.WriteAllText(path, "#!/bin/sh\nhead -c 200000 /dev/zero | tr '\\0' e >&2\necho Wrote " + tool + "\n");
                        // The script needs the execute bit to run under the tool's file name.
                        System.Diagnostics.Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
                    }
                    Wait(form.CreateBomSelected());
                    // The BOM status shows the fake tool's output line as it came.
                    Assert.Equal("Wrote AiCreateBom.exe", form.labelStatus.Text);
                    Wait(form.Explosion3DSelected());
                    // The Explosion3D status names the file in the part folder, which the earlier
                    // run already wrote.
                    Assert.Equal("Wrote AI_Explosion3D.Html in " + partFolder + ".", form.labelStatus.Text);
                }
                finally
                {
                    foreach (string tool in tools)
                    {
                        string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, tool);
                        File.Delete(path);
                        // The scripts are deleted and the real tools moved back even if an
                        // assertion fails, so later tests run the real tools.
                        File.Move(path + ".real", path);
                    }
                }
            }
        }

        [Fact]
        public void MakeFiles_MakesWhatEachListedAssemblyLacks()
        {
            string partFolder = AlibreTests.WriteAssembly();
            string root = Path.GetDirectoryName(partFolder);
            using (frmMain form = Start(root))
            {
                var askedFolders = new System.Collections.Generic.List<string>();
                AiEvaluate.CapturedBuddyAsk = (folder, prompt) => { askedFolders.Add(folder); return null; };
                // The scan writes assemblyList.csv, which MakeAssemblyFiles needs.
                Wait(form.ScanAssemblies());
                AlibreTests.WithAlibre(() =>
                {
                    Wait(form.MakeAssemblyFiles());
                    return null;
                });
                Assert.Equal("Make files went through 2 assemblies.", form.labelStatus.Text);
                // The AI was asked about both listed assemblies, S400 and the written assembly's
                // folder; sorting makes the order of the asks not matter.
                Assert.Equal(new[] { Path.Combine(root, "S400"), partFolder }, askedFolders.OrderBy(folder => folder));
                Assert.True(File.Exists(Path.Combine(root, "S400", "BOM.csv")));
                Assert.True(File.Exists(Path.Combine(partFolder, "AI_Explosion3D.Html")));
                // After the run, the T1000 row shows an html and a BOM.csv.
                Assert.Contains("T1000,-,No,Yes,Yes,No", File.ReadAllLines(Path.Combine(root, "assemblyList.csv")));
            }
        }

        [Fact]
        public void MakeFiles_WithoutAnAssemblyList_SaysSo()
        {
            using (frmMain form = Start(NewComponentFolder()))
            {
                // Without the list no task is started at all, so the method returns null.
                Assert.Null(form.MakeAssemblyFiles());
                Assert.Equal("assemblyList.csv was not found in the master component folder.", form.labelStatus.Text);
            }
        }

        [Fact]
        public void Carousel_ImageAddedFromQuickView_DoubleClickSelectsItsPart()
        {
            string root = NewComponentFolder();
            string image = Path.Combine(root, "400100", "sub", "view.png");
            // The image sits one folder below the part folder 400100.
            new System.Drawing.Bitmap(8, 8).Save(image);
            using (frmMain form = Start(root))
            {
                // Added as the screen shows it, xvfb-run's 640 x 480 here.
                form.Bounds = new System.Drawing.Rectangle(0, 0, 620, 460);
                QuickViewTests.OpenTab(form, image).ContextMenuStrip.Items.Cast<ToolStripItem>().Single(item => item.Text == "Add to Gallery View").PerformClick();
                // The private double-click handler is called at the carousel's centre, where the
                // newly added image is shown.
                Call(form.carousel, "CarouselControl_MouseDoubleClick", form.carousel, new MouseEventArgs(MouseButtons.Left, 2, form.carousel.Width / 2, form.carousel.Height / 2, 0));
                // The part selected is 400100, the part folder holding the image, not its sub
                // folder.
                Assert.Equal("400100", form.treeViewParts.SelectedNode.Text);
            }
        }

        [Fact]
        public void Carousel_FileDraggedOn_IsTakenOnlyWhenItIsAnImageTheLoaderReads()
        {
            string folder = LibraryTests.NewFolder();
            string png = Path.Combine(folder, "a.png"), svg = Path.Combine(folder, "b.svg");
            new System.Drawing.Bitmap(8, 8).Save(png);
            File.WriteAllText(svg, "<svg xmlns=\"http://www.w3.org/2000/svg\"/>");
            using (CarouselControl carousel = new CarouselControl())
            {
                Func<DataObject, DragDropEffects> enter = data =>
                {
                    DragEventArgs drag = new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
                    // The private DragEnter handler sets Effect on the event arguments, which the
                    // function returns.
                    Call(carousel, "CarouselControl_DragEnter", carousel, drag);
                    return drag.Effect;
                };
                Assert.NotEqual(DragDropEffects.None, enter(new DataObject(DataFormats.FileDrop, new[] { png })));
                // Then text, or a file the loader cannot read, is refused instead of the earlier image taken again.
                Assert.Equal(DragDropEffects.None, enter(new DataObject(DataFormats.Text, "text")));
                Assert.Equal(DragDropEffects.None, enter(new DataObject(DataFormats.FileDrop, new[] { svg })));
            }
        }

        [Fact]
        public void DataLayer_DamagedFile_IsNotReadAsAnEmptyList()
        {
            // The data layer class is not public, so it is reached through reflection;
            // loadUriLinkedList is static and takes no arguments.
            Type layer = typeof(frmMain).Assembly.GetType("SurferBuddy.DataLayer.StaticAccessorMethods");
            Func<object> load = () => layer.GetMethod("loadUriLinkedList").Invoke(null, null);
            string current = Environment.CurrentDirectory;
            // uri.xml is read from the current folder, so a new empty folder gives a known start
            // and keeps the test's file out of other folders.
            Environment.CurrentDirectory = LibraryTests.NewFolder();
            try
            {
                // With no uri.xml at all the list is empty.
                Assert.Empty((System.Collections.IEnumerable)load());
                File.WriteAllText("uri.xml", "damaged");
                // Reflection wraps the exception that the damaged file raises in a
                // TargetInvocationException.
                Assert.Throws<System.Reflection.TargetInvocationException>(() => load());
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }
        }

        [Fact]
        public void Launcher_DoubleClickStartsTheProgramAndDeleteDropsTheItem()
        {
            string program = Path.Combine(FakeTools("launch-test.sh"), "launch-test.sh");
            // Removing the saved launcher list leaves only the two launchers added here in the
            // file checked at the end.
            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SurferBuddy", "AppList.csv"));
            using (frmMain form = Start(NewComponentFolder()))
            {
                AppItem item = form.AddLauncher(new AppItemObject("launch-test", "Launch test", program, "http://localhost/"));
                AppItem other = form.AddLauncher(new AppItemObject("other", "Other", "/bin/true", ""));
                // The launcher's button sits two levels below its tab page, which is selected so
                // the button can act.
                form.tabControlMain.SelectedTab = (TabPage)item.Parent.Parent;
                item.buttonExecute.PerformClick();
                // Two clicks stand in for the double-click that starts the program.
                item.buttonExecute.PerformClick();
                // The fake program writes a .txt beside itself when it runs.
                Until(() => File.Exists(program + ".txt"));

                // The link button shows the stored link; a double-click on the box and a right-click on the button open it.
                string opened = null;
                // Opening the browser is replaced by a delegate that records the link.
                item.OpenWebBrowserWithURL = url => opened = url;
                item.buttonGOTOURL.PerformClick();
                Assert.Equal("http://localhost/", item.textBoxEXELocation.Text);
                Call(item.textBoxEXELocation, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 1, 1, 0));
                Assert.Equal("http://localhost/", opened);
                opened = null;
                Call(item.buttonGOTOURL, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 1, 1, 0));
                Assert.Equal("http://localhost/", opened);

                other.btnDelete.PerformClick();
                // Deleting the other launcher rewrites AppList.csv with only this one, as id,
                // name, program path and link.
                Assert.Equal(new[] { "launch-test,Launch test," + program + ",http://localhost/" }, File.ReadAllLines(Path.Combine(form.appDataPath, "AppList.csv")));
                // The launcher's setting formats to the same comma-separated line that AppList.csv
                // stores.
                Assert.Equal("launch-test,Launch test," + program + ",http://localhost/", $"{item.setting}");
            }
        }
    }
}
