/*
 * Builds and runs the main window: the component-folder tree with two job toolbars on the left,
 * and a tab control on the right. OnLoad loads step by step, publishing LoadingStatusString and
 * then IsLoadCompleted for the splash through the static main reference. Tree selections feed the
 * assembly jobs, which resolve an assembly and its part folder, then either hand off to AiEvaluate
 * or run through RunJob on a pool thread, reporting back on the window thread. Launchers persist
 * in AppList.csv under appDataPath.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Soap;
using System.Speech.Synthesis;
using System.Threading.Tasks;
using System.Windows.Forms;
using AI_BUDDY;
using CustomTools;
using SurferBuddy.Controls;
using SurferBuddy.Panels;
using SurferBuddy.PreviewControls;

namespace SurferBuddy
{
    /// <summary>
    /// The main window: the component folder as a tree with the AI assembly jobs above it, and
    /// tabs for the gallery, the assembly list, the launcher and AI_BUDDY. Parts are the folders under
    /// RegSettings' ComponentFolder, named by part number.
    /// </summary>
    public class frmMain : Form
    {
        /// <summary>
        /// The last frmMain constructed; the splash screen polls its loading fields through it.
        /// </summary>
        public static frmMain main;
        public string appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SurferBuddy");
        /// <summary>
        /// Written only by OnLoad and ShowLoading on the window thread and read by the splash timer
        /// on that same thread, so these two need no locking.
        /// </summary>
        public string LoadingStatusString = "";
        public bool IsLoadCompleted = false;

        public FileSystemTreeView treeViewParts;
        public CarouselControl carousel;
        public DataGridView gridAssemblies;
        public FlowLayoutPanel panelLaunchers;
        public TabControl tabControlMain;
        public AiBuddyControl aiBuddy;
        public ToolStripStatusLabel labelStatus;
        public ToolStripProgressBar progressJob;
        public ChromeViewPanel ChromBrowser;
        public QuickViewPanel quickView;
        private TabPage tabQuickView;
        public ToolStripButton btnAiEvaluate, btnAnimate, btnCreateBom, btnExplosion3D, btnScan, btnMakeFiles, btnStop;
        private TabPage tabGallery, tabAssemblies, tabLauncher, tabAiBuddy, tabBrowser;
        public PrintQuePanel printQuePanel;
        public NumericUpDown NUDMaxColumnWidth;
        private TabPage tabPrintQue;
        private SpeechSynthesizer speaker = new SpeechSynthesizer();
        /// <summary>
        /// Set by the Stop button on the window thread and read by running jobs on pool threads;
        /// volatile makes each read see the latest write.
        /// </summary>
        private volatile bool stopRequested;

        public frmMain()
        {
            // Set first: the panels read frmMain.main in their field initializers.
            main = this;
            // Made before anything reads or writes LauncherFile; it does nothing when the folder
            // already exists.
            Directory.CreateDirectory(appDataPath);
            InitializeComponent();
            Icon = AppIcon.Value;
        }

        public string ComponentFolder
        {
            // Read from RegSettings on every access, so a changed setting applies at the next tree
            // load or job.
            get { return RegSettings.SurferBuddy["ComponentFolder"]; }
        }

        private string LauncherFile
        {
            get { return Path.Combine(appDataPath, "AppList.csv"); }
        }

        /// <summary>
        /// Runs before the window is first shown; each ShowLoading step lets the splash repaint,
        /// and the flag at the end is what closes it.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ShowLoading("Loading the print queue");
            printQuePanel.LoadData();
            ShowLoading("Loading the component folder");
            LoadFolderTree();
            ShowLoading("Loading the launcher");
            LoadLaunchers();
            ShowLoading("Opening AI_BUDDY");
            // AI_BUDDY is created only here, so until OnLoad finishes aiBuddy is null; the resize,
            // closing and tab handlers use ?. because OnResize can fire earlier, while
            // InitializeComponent sizes the form.
            aiBuddy = new AiBuddyControl { HostedInTab = true, Dock = DockStyle.Fill };
            tabAiBuddy.Controls.Add(aiBuddy);
            AiEvaluate.CapturedBuddyAsk = aiBuddy.AskCapturedGrok;
            // Status first, then the flag, so the splash's last paint can show "Ready" before its
            // next tick closes it.
            LoadingStatusString = "Ready";
            IsLoadCompleted = true;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Launchers are written on every close, so edits made in the panel persist without an
            // explicit save.
            SaveLaunchers();
            aiBuddy?.Shutdown();
            base.OnFormClosing(e);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            aiBuddy?.FitToHostPane();
        }

        private void tabControlMain_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabControlMain.SelectedTab == tabAiBuddy)
            {
                aiBuddy?.RefreshHosted();
            }
        }

        private void ShowLoading(string text)
        {
            LoadingStatusString = text;
            // OnLoad blocks the window thread, so DoEvents is what lets the splash timer tick and
            // repaint with the new text between loading steps.
            Application.DoEvents();
        }

        public void ShowMessage(string text)
        {
            labelStatus.Text = text;
        }

        #region Parts

        /// <summary>
        /// The component folder is the tree's one root node, opened one level.
        /// </summary>
        public void LoadFolderTree()
        {
            // Cleared first, so a missing folder leaves an empty tree; SelectPartFromDataBase then
            // finds no root and returns quietly.
            treeViewParts.Nodes.Clear();
            string folder = ComponentFolder;
            if (!Directory.Exists(folder))
            {
                ShowMessage("The component folder " + folder + " was not found.");
                return;
            }
            // The folder becomes the tree's root, and SelectPartFromDataBase and PartDirectoryOf
            // both rely on it being Nodes[0] at level 0.
            new DirectoryNode(treeViewParts, new DirectoryInfo(folder), SortBy.Name, false).Expand();
        }

        public void SelectPartFromDataBase(string part)
        {
            if (treeViewParts.Nodes.Count == 0)
            {
                return;
            }
            // Only the root's direct children, the part folders, are compared, ignoring case; the
            // first match wins.
            foreach (TreeNode node in treeViewParts.Nodes[0].Nodes)
            {
                if (string.Equals(node.Text, part, StringComparison.OrdinalIgnoreCase))
                {
                    treeViewParts.SelectedNode = node;
                    node.EnsureVisible();
                    treeViewParts.Focus();
                    return;
                }
            }
            ShowMessage("Part " + part + " was not found in the component folder.");
        }

        /// <summary>
        /// The highest part folder in the series' block of 100000, plus one: "300000" gives
        /// "300001" for an empty block, and "300043" when 300042 is the highest.
        /// </summary>
        public string GetNextAvailablePartNumber(string series)
        {
            // int.Parse throws when the series is not a number, and the loop checks only the first
            // six characters of each folder name.
            int low = int.Parse(series);
            int best = low;
            if (Directory.Exists(ComponentFolder))
            {
                foreach (string folder in Directory.GetDirectories(ComponentFolder))
                {
                    string name = Path.GetFileName(folder);
                    int number;
                    // A folder "300042-old" counts as 300042; names shorter than six characters or
                    // without a numeric prefix are skipped, and the block's upper end, series +
                    // 100000, is excluded.
                    if (name.Length >= 6 && int.TryParse(name.Substring(0, 6), out number) && number > best && number < low + 100000)
                    {
                        best = number;
                    }
                }
            }
            // D6 pads with zeros, so series "000000" in an empty folder gives "000001".
            return (best + 1).ToString("D6");
        }

        /// <summary>
        /// Makes the part folder with its Properties (part number, description, web address), the
        /// downloaded files, and the chosen picture as DefaultLabelImage.jpg, then selects it.
        /// </summary>
        public void AddPartFromWebSite(string partNumber, string description, string url, string defaultImage, string[] files)
        {
            // CreateDirectory accepts an existing folder, and the Properties file and copied files
            // overwrite what is there, so adding an existing number replaces its contents.
            string folder = Path.Combine(ComponentFolder, partNumber);
            Directory.CreateDirectory(folder);
            SerializeArray(new[] { partNumber, description, url }, Path.Combine(folder, "Properties"));
            foreach (string file in files)
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
            }
            if (File.Exists(defaultImage))
            {
                // Image.FromFile keeps the source locked until disposal; Save re-encodes any
                // source format as JPEG.
                using (Image image = Image.FromFile(defaultImage))
                {
                    image.Save(Path.Combine(folder, "DefaultLabelImage.jpg"), ImageFormat.Jpeg);
                }
            }
            // The tree is rebuilt first, since the new folder has no node until then.
            LoadFolderTree();
            SelectPartFromDataBase(partNumber);
        }

        /// <summary>
        /// A part's Properties file: a SOAP string array, [0] the part number, [1] the description.
        /// </summary>
        public static void SerializeArray(string[] values, string path)
        {
            // FileMode.Create truncates an existing Properties file.
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                new SoapFormatter().Serialize(stream, values);
            }
        }

        public static string[] DeSerializeArray(string path)
        {
            // FileShare.ReadWrite lets the file be read while another handle has it open for
            // writing; the cast throws when the stream holds anything but a string array.
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return (string[])new SoapFormatter().Deserialize(stream);
            }
        }

        /// <summary>
        /// QuickView shows the file in a tab of its own.
        /// </summary>
        public void OpenFile(string path)
        {
            // The Quick View tab is selected before loading, so a failed load still leaves that
            // tab showing beside the status message.
            tabControlMain.SelectedTab = tabQuickView;
            if (!quickView.LoadFile(path))
            {
                ShowMessage(path + " could not be shown.");
            }
        }

        private void treeViewParts_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Only file nodes open; a folder's double-click keeps the tree's usual expand and
            // collapse.
            FileNode fileNode = e.Node as FileNode;
            if (fileNode != null)
            {
                OpenFile(fileNode.FullName);
            }
        }

        #endregion

        #region AI assembly jobs

        /// <summary>
        /// The part folder that holds the node: the node's ancestor just under the component folder.
        /// </summary>
        private static string PartDirectoryOf(TreeNode node)
        {
            // Walks up to the level-1 ancestor: a file two folders inside a part climbs from level
            // 3 to the part's node. The root itself, level 0, and no selection both give null.
            while (node != null && node.Level > 1)
            {
                node = node.Parent;
            }
            DirectoryNode directoryNode = node as DirectoryNode;
            return directoryNode != null && node.Level == 1 ? directoryNode.FullName : null;
        }

        /// <summary>
        /// The selected assembly and its part folder, or null after showing why there is none.
        /// </summary>
        private string SelectedAssembly(out string partFolder)
        {
            string problem;
            // ResolveAssembly supplies the reason text when it finds none, and that text becomes
            // the status.
            string assembly = AiEvaluate.ResolveAssembly(treeViewParts.SelectedNode, out problem);
            partFolder = null;
            if (assembly == null)
            {
                ShowMessage(problem);
                return null;
            }
            partFolder = AiEvaluate.PartFolderFor(assembly, PartDirectoryOf(treeViewParts.SelectedNode));
            return assembly;
        }

        public void AiEvaluateSelected()
        {
            string partFolder;
            string assembly = SelectedAssembly(out partFolder);
            if (assembly != null)
            {
                RegSettings settings = RegSettings.SurferBuddy;
                // A non-null return from StartGrok is shown as the status; null gives the sent
                // message.
                ShowMessage(AiEvaluate.StartGrok(assembly, partFolder, settings["ComponentFolder"], settings["ServerComponentFolderPath"], settings["SecondServerComponentFolderPath"]) ?? "AI Evaluate was sent to AI_BUDDY.");
            }
        }

        public void AnimateSelected()
        {
            string partFolder;
            string assembly = SelectedAssembly(out partFolder);
            if (assembly != null)
            {
                ShowMessage(AiEvaluate.StartExplosion(assembly, partFolder) ?? "Animate was sent to AI_BUDDY.");
            }
        }

        public Task CreateBomSelected()
        {
            string partFolder;
            string assembly = SelectedAssembly(out partFolder);
            // Read here on the window thread, so the job uses the folder as it was when the job
            // started.
            string componentFolder = ComponentFolder;
            // Returns null without starting a job when nothing is selected; the button handlers
            // ignore the Task.
            return assembly == null ? null : RunJob("Create BOM", () => AiCreateBom.Create(assembly, partFolder, componentFolder));
        }

        public Task Explosion3DSelected()
        {
            string partFolder;
            string assembly = SelectedAssembly(out partFolder);
            return assembly == null ? null : RunJob("Explosion 3D", () => AiExplosion3D.Create(assembly, partFolder) ?? "Wrote AI_Explosion3D.Html in " + partFolder + ".");
        }

        /// <summary>
        /// Scans the component folder into assemblyList.csv and shows the list.
        /// </summary>
        public Task ScanAssemblies()
        {
            string componentFolder = ComponentFolder;
            // Shared by the job and the after action; after runs only when the job did not fault,
            // and ShowAssemblies accepts a null table when the scan reported a problem.
            AssemblyStatusScan scan = null;
            return RunJob("Scan", () =>
            {
                // ReportProgress marshals to the window, and the stop test reads the volatile flag
                // on each call.
                scan = AiScanAssemblies.Scan(componentFolder, ReportProgress, null, () => stopRequested);
                if (scan.Problem != null)
                {
                    return scan.Problem;
                }
                return (scan.Stopped ? "Scan stopped. " : "") + "Wrote " + scan.ListPath + " with " + scan.PartCount + " assemblies."
                    + (scan.SkippedFolderCount > 0 ? " " + scan.SkippedFolderCount + " folders could not be read." : "");
            }, () => ShowAssemblies(scan.Table));
        }

        /// <summary>
        /// For each assembly in assemblyList.csv, makes what it lacks: BOM.csv, the 3D page, and
        /// the explosion video through AI_BUDDY. Then the list is written again.
        /// </summary>
        public Task MakeAssemblyFiles()
        {
            string componentFolder = ComponentFolder;
            DataTable table;
            List<AssemblyMakeItem> work;
            // Loading happens on the window thread; on a problem the status shows it and no job
            // starts, so the buttons stay enabled.
            string problem = AiMakeAssemblyFiles.Load(componentFolder, out table, out work);
            if (problem != null)
            {
                ShowMessage(problem);
                return null;
            }
            // Filled only by the job thread and read only after the job's loop ends.
            List<string> problems = new List<string>();
            return RunJob("Make files", () =>
            {
                int done = 0;
                foreach (AssemblyMakeItem item in work)
                {
                    // Stop is checked between assemblies, so the one in progress finishes, and the
                    // partial table is still written below.
                    if (stopRequested)
                    {
                        break;
                    }
                    // Counts items attempted, including skipped ones: the third of ten items
                    // reports 3 of 10.
                    ReportProgress(++done, work.Count);
                    if (item.AssemblyPath == null)
                    {
                        problems.Add(item.PartNumber + ": no .AD_ASM file");
                        continue;
                    }
                    DataRow row = table.Rows[item.RowIndex];
                    if (item.NeedBom)
                    {
                        string message = AiCreateBom.Create(item.AssemblyPath, item.PartFolder, componentFolder);
                        // Success is judged by whether the file exists, not by the message, so a
                        // message with a BOM present records no problem.
                        if (!AiMakeAssemblyFiles.HasBom(item.PartFolder))
                        {
                            problems.Add(item.PartNumber + ": " + message);
                        }
                        // The table must have columns named "bom.csv" and "html"; the row is
                        // updated on the pool thread before the table is shown.
                        row["bom.csv"] = AiMakeAssemblyFiles.HasBom(item.PartFolder) ? "Yes" : "No";
                    }
                    if (item.NeedHtml)
                    {
                        string message = AiExplosion3D.Create(item.AssemblyPath, item.PartFolder);
                        if (message != null)
                        {
                            problems.Add(item.PartNumber + ": " + message);
                        }
                        row["html"] = AiMakeAssemblyFiles.HasHtml(item.PartFolder) ? "Yes" : "No";
                    }
                    if (item.NeedMp4)
                    {
                        // No column changes for the video; only a non-null message is recorded.
                        string message = AiEvaluate.StartExplosion(item.AssemblyPath, item.PartFolder);
                        if (message != null)
                        {
                            problems.Add(item.PartNumber + ": " + message);
                        }
                    }
                }
                // Written even after a stop, so finished rows keep their new Yes values.
                AiMakeAssemblyFiles.Write(Path.Combine(componentFolder, AiScanAssemblies.ListFileName), table);
                return "Make files went through " + done + " assemblies." + (problems.Count > 0 ? " " + string.Join(" ", problems) : "");
            }, () => ShowAssemblies(table));
        }

        private void ShowAssemblies(DataTable table)
        {
            if (table != null)
            {
                gridAssemblies.DataSource = table;
                tabControlMain.SelectedTab = tabAssemblies;
            }
        }

        private void ReportProgress(int done, int total)
        {
            // BeginInvoke so the worker does not wait for the window; Max(total, 1) keeps the
            // bar's maximum above zero, so a total of 0 shows an empty bar.
            BeginInvoke(new Action(() =>
            {
                progressJob.Maximum = Math.Max(total, 1);
                progressJob.Value = Math.Min(done, progressJob.Maximum);
            }));
        }

        /// <summary>
        /// Runs a job off the window's thread, then shows its message and runs after on the
        /// window's thread; the task ends when that is done. One job runs at a time; Stop asks Scan and Make files to stop.
        /// </summary>
        private Task RunJob(string name, Func<string> job, Action after = null)
        {
            ShowMessage(name + " is running...");
            // Reset before every job, so a Stop pressed during an earlier job does not end this
            // one.
            stopRequested = false;
            progressJob.Value = 0;
            btnStop.Enabled = true;
            // Disabled buttons raise no clicks, which is how only one job runs at a time; Stop is
            // the only job button left on.
            foreach (ToolStripButton button in new[] { btnAiEvaluate, btnAnimate, btnCreateBom, btnExplosion3D, btnScan, btnMakeFiles })
            {
                button.Enabled = false;
            }
            // ContinueWith runs on a pool thread, so Invoke marshals to the window and waits, and
            // the returned task completes only after the buttons are re-enabled. A fault shows the
            // first inner exception from the AggregateException and skips after.
            return Task.Run(job).ContinueWith(task => Invoke(new Action(() =>
            {
                ShowMessage(task.IsFaulted ? name + " failed. " + task.Exception.InnerException.Message : task.Result);
                if (!task.IsFaulted && after != null)
                {
                    after();
                }
                btnStop.Enabled = false;
                foreach (ToolStripButton button in new[] { btnAiEvaluate, btnAnimate, btnCreateBom, btnExplosion3D, btnScan, btnMakeFiles })
                {
                    button.Enabled = true;
                }
            })));
        }

        #endregion

        #region Print queue

        /// <summary>
        /// The grid shows the file as a DataTable: the first line names the columns, each other
        /// line is a row. A missing file gives an empty table, and the status line says so.
        /// </summary>
        public void LoadCsvFile(DataGridView grid, string path)
        {
            DataTable table = new DataTable();
            if (File.Exists(path))
            {
                string[] lines = File.ReadAllLines(path);
                // The header is parsed like any row; an empty file gives no columns and no rows,
                // and a header-only file gives columns and no rows.
                foreach (string name in lines.Take(1).SelectMany(AiScanAssemblies.ParseCsvLine))
                {
                    table.Columns.Add(name);
                }
                foreach (string line in lines.Skip(1).Where(line => line.Length > 0))
                {
                    // Blank lines are skipped and extra fields beyond the header's count are
                    // dropped; a short line leaves its remaining cells at their default.
                    table.Rows.Add(AiScanAssemblies.ParseCsvLine(line).Take(table.Columns.Count).ToArray<object>());
                }
            }
            else
            {
                ShowMessage(path + " was not found.");
            }
            grid.DataSource = table;
            // The grid remembers its source path, which GetParts2OrderFileName returns for the
            // print queue.
            SuferbuffdyDataGrid csvGrid = grid as SuferbuffdyDataGrid;
            if (csvGrid != null)
            {
                csvGrid.DataSourceCSVFile = path;
            }
        }

        /// <summary>
        /// Writes the column headers, then the rows in the order the grid shows them.
        /// </summary>
        public void SaveCsvFile(DataGridView grid, string path)
        {
            // Commits the cell being edited, so its value is included in the save.
            grid.EndEdit();
            List<string> lines = new List<string>();
            // Uses the header text, not the column name, and each value goes through the same Csv
            // escaping as the rows.
            lines.Add(string.Join(",", grid.Columns.Cast<DataGridViewColumn>().Select(column => AiScanAssemblies.Csv(column.HeaderText))));
            foreach (DataGridViewRow row in grid.Rows)
            {
                // Skips the empty placeholder row that a grid allowing additions always shows
                // last.
                if (!row.IsNewRow)
                {
                    lines.Add(string.Join(",", row.Cells.Cast<DataGridViewCell>().Select(cell => AiScanAssemblies.Csv(Convert.ToString(cell.Value)))));
                }
            }
            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// The file the print queue's parts-to-order grid was loaded from.
        /// </summary>
        public string GetParts2OrderFileName()
        {
            return printQuePanel.DGVParts2Order.DataSourceCSVFile;
        }

        public void TALK(string text)
        {
            // SpeakAsync queues the text and returns at once, so the window keeps responding while
            // it speaks.
            speaker.SpeakAsync(text);
        }

        #endregion

        #region Launcher

        /// <summary>
        /// AppList.csv in appDataPath holds one item a line, as AppItemObject writes it.
        /// </summary>
        private void LoadLaunchers()
        {
            if (!File.Exists(LauncherFile))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(LauncherFile))
            {
                // A plain comma split with no quoting: a field holding a comma gives more than
                // four parts, and the line is skipped.
                string[] fields = line.Split(',');
                if (fields.Length == 4)
                {
                    AddLauncher(new AppItemObject(fields[0], fields[1], fields[2], fields[3]));
                }
            }
        }

        public AppItem AddLauncher(AppItemObject setting)
        {
            AppItem item = new AppItem();
            item.SetSetting(setting);
            // The item calls back into this form to open its address in the Browser tab and to be
            // removed.
            item.OpenWebBrowserWithURL = OpenUrl;
            item.OnDeleteItem = DeleteLauncher;
            panelLaunchers.Controls.Add(item);
            return item;
        }

        private void DeleteLauncher(string key)
        {
            // ToList copies the items, since removing from Controls during its own enumeration
            // would break the loop; every item with the key is removed, duplicates included.
            foreach (AppItem item in panelLaunchers.Controls.OfType<AppItem>().ToList())
            {
                if (item.setting.key == key)
                {
                    panelLaunchers.Controls.Remove(item);
                }
            }
            SaveLaunchers();
        }

        private void SaveLaunchers()
        {
            // Rewrites the whole file in the panel's current order, one line per item from its
            // setting's ToString.
            File.WriteAllLines(LauncherFile, panelLaunchers.Controls.OfType<AppItem>().Select(item => item.setting.ToString()));
        }

        /// <summary>
        /// The browser tab takes the address.
        /// </summary>
        public void OpenUrl(string url)
        {
            tabControlMain.SelectedTab = tabBrowser;
            ChromBrowser.Url = url;
        }

        #endregion

        /// <summary>
        /// Later-added docked controls take their edge first: the jobs toolbar lands above the list
        /// toolbar, the Add button above the launchers, and the status strip below the split.
        /// NUDMaxColumnWidth sets Minimum and Maximum before Value, since a stored value outside 10
        /// to 5000, or a non-numeric one, throws. The carousel is built before QuickView, whose
        /// SendToGallery points at it.
        /// </summary>
        private void InitializeComponent()
        {
            treeViewParts = new FileSystemTreeView { Dock = DockStyle.Fill, ShowFiles = true, HideSelection = false };
            treeViewParts.NodeMouseDoubleClick += treeViewParts_NodeMouseDoubleClick;
            btnAiEvaluate = new ToolStripButton("AI Evaluate", null, (s, e) => AiEvaluateSelected());
            btnAnimate = new ToolStripButton("Animate", null, (s, e) => AnimateSelected());
            btnCreateBom = new ToolStripButton("Create BOM", null, (s, e) => CreateBomSelected());
            btnExplosion3D = new ToolStripButton("Explosion 3D", null, (s, e) => Explosion3DSelected());
            btnScan = new ToolStripButton("Scan", null, (s, e) => ScanAssemblies());
            btnMakeFiles = new ToolStripButton("Make files", null, (s, e) => MakeAssemblyFiles());
            btnStop = new ToolStripButton("Stop", null, (s, e) => stopRequested = true) { Enabled = false };
            ToolStrip toolStripJobs = new ToolStrip();
            toolStripJobs.Items.AddRange(new ToolStripItem[] { btnAiEvaluate, btnAnimate, btnCreateBom, btnExplosion3D });
            ToolStrip toolStripList = new ToolStrip();
            toolStripList.Items.AddRange(new ToolStripItem[] { btnScan, btnMakeFiles, btnStop });
            SplitContainer split = new SplitContainer { Dock = DockStyle.Fill };
            split.Panel1.Controls.Add(treeViewParts);
            split.Panel1.Controls.Add(toolStripList);
            split.Panel1.Controls.Add(toolStripJobs);

            carousel = new CarouselControl();
            carousel.SelectPart = SelectPartFromDataBase;
            carousel.OpenFile = OpenFile;
            tabGallery = new TabPage("Gallery");
            tabGallery.Controls.Add(carousel);

            gridAssemblies = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells };
            tabAssemblies = new TabPage("Assemblies");
            tabAssemblies.Controls.Add(gridAssemblies);

            panelLaunchers = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            Button btnAddLauncher = new Button { Text = "Add", Dock = DockStyle.Top, Height = 32 };
            btnAddLauncher.Click += (s, e) => { AddLauncher(new AppItemObject()); SaveLaunchers(); };
            tabLauncher = new TabPage("Launcher");
            tabLauncher.Controls.Add(panelLaunchers);
            tabLauncher.Controls.Add(btnAddLauncher);

            ChromBrowser = new ChromeViewPanel { Dock = DockStyle.Fill };
            tabBrowser = new TabPage("Browser");
            tabBrowser.Controls.Add(ChromBrowser);

            tabAiBuddy = new TabPage("AI_BUDDY");
            tabControlMain = new TabControl { Dock = DockStyle.Fill };
            tabControlMain.TabPages.AddRange(new[] { tabGallery, tabAssemblies, tabLauncher, tabAiBuddy, tabBrowser });
            tabControlMain.SelectedIndexChanged += tabControlMain_SelectedIndexChanged;
            quickView = new QuickViewPanel { Dock = DockStyle.Fill };
            quickView.SendToGallery = carousel.AddImage;
            tabQuickView = new TabPage("Quick View");
            tabQuickView.Controls.Add(quickView);
            tabControlMain.TabPages.Add(tabQuickView);

            printQuePanel = new PrintQuePanel { Dock = DockStyle.Fill };
            NUDMaxColumnWidth = new NumericUpDown { Minimum = 10, Maximum = 5000, Value = decimal.Parse(RegSettings.SurferBuddy["NUDMaxColumnWidth"]) };
            NUDMaxColumnWidth.ValueChanged += (s, e) => RegSettings.SurferBuddy["NUDMaxColumnWidth"] = NUDMaxColumnWidth.Value.ToString();
            FlowLayoutPanel panelPrintQue = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            panelPrintQue.Controls.Add(new Label { Text = "Max column width", AutoSize = true, Anchor = AnchorStyles.Left });
            panelPrintQue.Controls.Add(NUDMaxColumnWidth);
            tabPrintQue = new TabPage("Print Queue");
            tabPrintQue.Controls.Add(printQuePanel);
            tabPrintQue.Controls.Add(panelPrintQue);
            tabControlMain.TabPages.Add(tabPrintQue);
            split.Panel2.Controls.Add(tabControlMain);

            labelStatus = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
            progressJob = new ToolStripProgressBar();
            StatusStrip statusStrip = new StatusStrip();
            statusStrip.Items.AddRange(new ToolStripItem[] { labelStatus, progressJob });

            ClientSize = new Size(1400, 860);
            Controls.Add(split);
            Controls.Add(statusStrip);
            split.SplitterDistance = 480;
            Name = "frmMain";
            Text = RevisionHistory.RevisionHeader + RevisionHistory.GetCurrentFullVersion();
            StartPosition = FormStartPosition.CenterScreen;
        }
    }
}
