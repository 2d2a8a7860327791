/*
 * Hosts the launcher UI and drives every AI console tab: the constructor loads settings and
 * providers, builds the Setup and key-word tabs and the per-provider launch buttons, and creates
 * the message server, while StartUi, run once on load or on first hosted use, sizes the layout and
 * starts the server. Launches from the Launcher pane, from a master project's settings or from
 * buddy commands all end in OpenSessionTab, which records the tab in _openSessions; lookups,
 * focus, key forwarding and closing all read that list. Group tabs for master projects are tracked
 * in _groups by master folder, and session notes follow whichever folder _notesFolder names.
 * Sizing code works around SplitContainer limits by lowering minimum sizes inside try blocks,
 * because that control throws when its minimums do not fit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace AI_BUDDY;

public partial class AiBuddyControl : UserControl
{
    /// <summary>
    /// Index of the "Last changed" column in lstRecent. The hover popup, DateCellBounds and
    /// ColumnIndexAtX depend on it matching the column order built in InitializeComponent: Project,
    /// Last changed, Folder.
    /// </summary>
    private const int LastChangedColumnIndex = 1;

    /// <summary>
    /// Loaded once in the constructor; every method that changes a setting calls Save right after,
    /// so the file on disk follows each user action.
    /// </summary>
    private readonly AppSettings _settings;
    /// <summary>
    /// Its order sets the order of the launch-button rows, and DefaultProvider falls back to its
    /// first entry.
    /// </summary>
    private readonly List<IAiProvider> _providers;
    private readonly SetupTab _setupTab;
    private readonly KeyWordsTab _keyWordsTab;
    private readonly MessageServer _messageServer;
    /// <summary>
    /// Pre-incremented before each launch, so the first tab gets id 1. Launcher, EnsureTarget and
    /// OpenMasterProject all draw from it, which keeps ids unique across nested group tabs;
    /// SenderOf and FindMessageTarget parse those ids back from message text.
    /// </summary>
    private int _nextSessionId;
    /// <summary>
    /// Root folder picked with New project; ResolveTargetFolder joins it with txtProjectName to
    /// form the folder to create.
    /// </summary>
    private string? _newProjectRoot;
    /// <summary>
    /// Folder whose notes rtfNotes is showing, or null while the template is shown.
    /// SaveCurrentNotes writes only here, so it has to change whenever the editor's content is
    /// swapped.
    /// </summary>
    private string? _notesFolder;
    /// <summary>
    /// True once New project is chosen or a name is typed under a root; cleared by selecting a
    /// recent row, opening an existing folder or launching.
    /// </summary>
    private bool _launchNewProject;
    /// <summary>
    /// Set while notes are loaded by code so that rtfNotes_TextChanged does not mark them dirty.
    /// </summary>
    private bool _loadingNotes;
    private bool _notesDirty;
    /// <summary>
    /// Re-entry guards: setting column widths or panel bounds raises SizeChanged or Resize, whose
    /// handlers would otherwise call back into the same method.
    /// </summary>
    private bool _sizingRecentColumns;
    private bool _placingRecent;
    /// <summary>
    /// Set by StartUi. Handlers that size, save or refresh return early before it, because
    /// InitializeComponent and the constructor fire events before the layout is final.
    /// </summary>
    private bool _uiReady;
    /// <summary>
    /// _datePopupRow is the row whose popup is on screen; _dateHoverRow is the row under the
    /// pointer whose popup waits for the hover timer.
    /// </summary>
    private ListViewItem? _datePopupRow;
    private ListViewItem? _dateHoverRow;
    /// <summary>
    /// Smallest height in pixels for launch rows and for the recent-list header.
    /// </summary>
    private const int LaunchRowHeight = 56;
    private const int DateHoverDelayMs = 400;

    /// <summary>
    /// State of the single SOP editor tab. All of these are null while that tab is closed;
    /// CloseSopTab resets them together.
    /// </summary>
    private TabPage? _sopTab;
    private RichTextBox? _sopEditor;
    private TextBox? _txtSopFind;
    private Button? _btnSaveSop;
    private bool _loadingSop;
    private bool _sopDirty;

    /// <summary>
    /// _fittingHost stops FitToHostPane from re-entering through the Resize events it causes;
    /// _rightPaneStarted makes FitLaunchSplit set the right pane width only once.
    /// </summary>
    private bool _fittingHost;
    private bool _rightPaneStarted;

    // Set by the host program when the control lives inside another window's tab.
    public bool HostedInTab;

    /// <summary>
    /// Caps on the folder walk behind the Last changed column: at most 12 levels below the project
    /// folder and 8000 files, because PopulateRecentList walks every recent folder on the UI
    /// thread.
    /// </summary>
    private const int LastChangedMaxDepth = 12;
    private const int LastChangedMaxFiles = 8000;

    /// <summary>
    /// Standard Windows key-down and system key-down message ids; ProcessCmdKey forwards only these
    /// two kinds of message to a console.
    /// </summary>
    private const int WmKeyDown = 0x0100;
    private const int WmSysKeyDown = 0x0104;

    /// <summary>
    /// Folders skipped by name, ignoring case, at any depth of the last-changed walk; their own
    /// write times are not counted either.
    /// </summary>
    private static readonly HashSet<string> LastChangedSkipFolders =
        new(StringComparer.OrdinalIgnoreCase) { ".git", "node_modules", ".vs", "__pycache__", ".idea" };

    /// <summary>
    /// Order matters here: settings and providers are loaded before the launch buttons are built
    /// from them, and the Setup and key-word tabs are inserted at indexes 1 and 2 so they follow
    /// Launcher. The message server is only created here; StartUi starts it.
    /// </summary>
    public AiBuddyControl()
    {
        _settings = AppSettings.Load();
        _providers = ProviderRegistry.LoadAll();
        InitializeComponent();
        splitMain.Panel1.Resize += splitMainPanel1_Resize;
        splitWork.SplitterMoved += splitWork_SplitterMoved;
        splitWork.SplitterMoving += splitWork_SplitterMoving;
        splitWork.Panel1.Resize += splitWorkPanel1_Resize;
        _setupTab = new SetupTab(_providers, CurrentProjectFolder);
        // Static hooks so that setup checks open files in this control's editor tabs and read the
        // trusted folders from these settings.
        ToolChecks.EditFile = (path, title) => OpenEditor(path, title, null);
        ToolChecks.TrustedFolders = () => _settings.TrustedFolders;
        tabsMain.TabPages.Insert(1, _setupTab);
        _keyWordsTab = new KeyWordsTab();
        tabsMain.TabPages.Insert(2, _keyWordsTab);
        BuildLaunchButtons();
        MessageTools.Install();
        _messageServer = new MessageServer(this, HandleMessage);
        UiStyle.ApplyTo(this);
        LoadConsoleFontChoice();
        InitDateHoverPopup();
        StartHeartbeat();
        ShowTemplateNotes();
        PopulateRecentList(null);
        RestoreLastRoot();
        // Selecting the first row raises SelectedIndexChanged, which loads that folder's notes
        // over the template shown a few lines up.
        if (lstRecent.Items.Count > 0) lstRecent.Items[0].Selected = true;
        UpdateTargetPreview();
        // Reading Handle creates the window handle if it does not exist yet; the hooks are given
        // it so their forwarded messages reach WndProc.
        ConsoleKeyHook.Install(Handle);
        GuestMouseHook.Install(Handle);
    }

    /// <summary>
    /// Null until the control sits on a form, so every caller checks for null.
    /// </summary>
    private Form? HostWindow => FindForm();

    /// <summary>
    /// Restores a minimized window before showing and activating it, so a buddy command or captured
    /// job brings the app to the front.
    /// </summary>
    private void ShowHostWindow()
    {
        Form? form = HostWindow;
        if (form == null) return;
        if (form.WindowState == FormWindowState.Minimized) form.WindowState = FormWindowState.Normal;
        form.Show();
        form.Activate();
        form.BringToFront();
    }

    private bool HostWindowIsMinimized
    {
        get
        {
            Form? form = HostWindow;
            return form != null && form.WindowState == FormWindowState.Minimized;
        }
    }

    /// <summary>
    /// The FormClosing handler is attached only when the control has its own window; when hosted,
    /// teardown runs only through the public Shutdown.
    /// </summary>
    protected override void OnLoad(EventArgs eventArgs)
    {
        // Mono raises Load while the constructor reads Handle, before the control sits on a form
        // or HostedInTab is set; the load then waits until the control is shown on a form.
        if (HostWindow == null)
        {
            _loadWaitsForForm = true;
            return;
        }
        base.OnLoad(eventArgs);
        Form? form = HostWindow;
        if (form != null)
        {
            form.Activated += MainForm_Activated;
            if (!HostedInTab) form.FormClosing += MainForm_FormClosing;
        }
        // StartUi may already have run through RefreshHosted, OpenProjectWith or AskCaptured,
        // which call it before load when needed.
        if (_uiReady) return;
        StartUi();
    }

    private bool _loadWaitsForForm;

    protected override void OnVisibleChanged(EventArgs eventArgs)
    {
        base.OnVisibleChanged(eventArgs);
        if (!_loadWaitsForForm || !Visible || HostWindow == null) return;
        _loadWaitsForForm = false;
        OnLoad(eventArgs);
    }

    /// <summary>
    /// Two private message ids are consumed here and never passed to the base handler. Each is
    /// matched against every open session's GuestHandle, so a message for a guest window that no
    /// session owns is dropped.
    /// </summary>
    protected override void WndProc(ref Message message)
    {
        // Keys forwarded by the console key hook: WParam is the key, LParam the guest window.
        if (message.Msg == ConsoleKeyHook.ForwardMessage)
        {
            nint guest = message.LParam;
            Keys key = (Keys)message.WParam.ToInt32();
            foreach (ConsoleSessionHost session in _openSessions)
            {
                if (session.GuestHandle == guest) session.ForwardKey(key);
            }
            return;
        }
        // A click in a guest window, reported by the mouse hook.
        if (message.Msg == GuestMouseHook.ClickMessage)
        {
            nint guest = message.WParam;
            foreach (ConsoleSessionHost session in _openSessions)
            {
                if (session.GuestHandle == guest) session.RegainFocusFromPointer();
            }
            return;
        }
        base.WndProc(ref message);
    }

    /// <summary>
    /// Every start resets the font to 16 pt. Setting SelectedIndex raises the change handler, but
    /// it returns before _uiReady is set, so this 16 is not saved by that handler.
    /// </summary>
    private void LoadConsoleFontChoice()
    {
        cmbConsoleFont.Items.Clear();
        cmbConsoleFont.Items.Add("16 pt");
        cmbConsoleFont.Items.Add("18 pt");
        cmbConsoleFont.Items.Add("20 pt");
        cmbConsoleFont.Items.Add("28 pt");
        _settings.CapturedConsoleFontPoints = 16;
        cmbConsoleFont.SelectedIndex = 0;
        WindowsTerminalFont.TryEnsureProfile(16);
    }

    /// <summary>
    /// Maps the combo index to points; any other index, including -1 for no selection, gives 28.
    /// </summary>
    private int SelectedFontPoints()
    {
        if (cmbConsoleFont.SelectedIndex == 0) return 16;
        if (cmbConsoleFont.SelectedIndex == 1) return 18;
        if (cmbConsoleFont.SelectedIndex == 2) return 20;
        return 28;
    }

    /// <summary>
    /// Saves the new size and updates the terminal profile; tabs opened later take it from
    /// SelectedFontPoints.
    /// </summary>
    private void cmbConsoleFont_SelectedIndexChanged(object? sender, EventArgs eventArgs)
    {
        if (!_uiReady) return;
        _settings.CapturedConsoleFontPoints = SelectedFontPoints();
        _settings.Save();
        WindowsTerminalFont.TryEnsureProfile(_settings.CapturedConsoleFontPoints);
    }

    /// <summary>
    /// The popup label is a child of this control rather than of the list, so it can extend past
    /// the list edges; BringToFront keeps it above siblings. Adding the timer to components
    /// disposes it with the control, and leaving the label runs the list's leave handler so the
    /// popup closes once the pointer is on neither.
    /// </summary>
    private void InitDateHoverPopup()
    {
        if (components == null) components = new System.ComponentModel.Container();
        components.Add(_dateHoverTimer);
        _datePopupLabel.AutoSize = true;
        _datePopupLabel.BackColor = SystemColors.Info;
        _datePopupLabel.BorderStyle = BorderStyle.FixedSingle;
        _datePopupLabel.Font = UiStyle.Text;
        _datePopupLabel.ForeColor = SystemColors.InfoText;
        _datePopupLabel.Name = "lblDatePopup";
        _datePopupLabel.Padding = new Padding(12, 8, 12, 8);
        _datePopupLabel.Visible = false;
        _datePopupLabel.MouseLeave += lstRecent_MouseLeave;
        Controls.Add(_datePopupLabel);
        _datePopupLabel.BringToFront();
        _dateHoverTimer.Interval = DateHoverDelayMs;
        _dateHoverTimer.Tick += dateHoverTimer_Tick;
    }

    /// <summary>
    /// Every second writes the current UTC time in round-trip "o" format to AI_BUDDY.heartbeat in
    /// the temp folder; write failures are ignored so a locked file never stops the timer.
    /// </summary>
    private void StartHeartbeat()
    {
        if (components == null) components = new System.ComponentModel.Container();
        components.Add(_heartbeatTimer);
        _heartbeatTimer.Interval = 1000;
        _heartbeatTimer.Tick += (_, _) =>
        {
            try
            {
                File.WriteAllText(Path.Combine(Path.GetTempPath(), "AI_BUDDY.heartbeat"), DateTime.UtcNow.ToString("o"));
            }
            catch (Exception)
            {
            }
        };
        _heartbeatTimer.Start();
    }

    /// <summary>
    /// A remembered root that no longer exists is ignored, leaving the "No root folder selected"
    /// label.
    /// </summary>
    private void RestoreLastRoot()
    {
        string? root = _settings.LastNewProjectRoot;
        if (string.IsNullOrWhiteSpace(root) || !Directory.Exists(root)) return;
        _newProjectRoot = root;
        lblRoot.Text = root;
    }

    /// <summary>
    /// Rebuilds the list from the settings order. Each row's Tag holds the folder path that
    /// selection, launch and removal read back, and the date cell's Tag holds the DateTime? the
    /// popup shows. A folder path such as C:\Work\Game\ is shown as Game; a folder that no longer
    /// exists stays listed but greyed.
    /// </summary>
    private void PopulateRecentList(string? selectFolder = null)
    {
        CancelDateHover();
        lstRecent.BeginUpdate();
        lstRecent.Items.Clear();
        foreach (string folder in _settings.RecentFolders)
        {
            string name = Path.GetFileName(folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            if (string.IsNullOrEmpty(name)) name = folder;
            // Walks the folder tree synchronously, bounded by LastChangedMaxDepth and
            // LastChangedMaxFiles; null leaves the date cell empty.
            DateTime? lastChanged = TryGetLastChanged(folder);
            string lastChangedText = lastChanged.HasValue ? lastChanged.Value.ToString("yyyy-MM-dd") : string.Empty;
            ListViewItem row = new(name) { Tag = folder };
            row.SubItems.Add(lastChangedText).Tag = lastChanged;
            row.SubItems.Add(folder);
            if (!Directory.Exists(folder)) row.ForeColor = SystemColors.GrayText;
            lstRecent.Items.Add(row);
            // Matches ignore case; when selectFolder is null or not listed, nothing ends up
            // selected.
            if (selectFolder != null && string.Equals(folder, selectFolder, StringComparison.OrdinalIgnoreCase))
                row.Selected = true;
        }
        lstRecent.EndUpdate();
        // Column sizing waits for StartUi, which calls SizeRecentColumns itself once fonts and
        // sizes are final.
        if (_uiReady) SizeRecentColumns();
        if (lstRecent.SelectedItems.Count > 0) lstRecent.EnsureVisible(lstRecent.SelectedItems[0].Index);
    }

    private void lstRecent_SizeChanged(object? sender, EventArgs eventArgs)
    {
        if (!_uiReady) return;
        CancelDateHover();
        SizeRecentColumns();
    }

    private void splitMainPanel1_Resize(object? sender, EventArgs eventArgs)
    {
        DockRecentList();
    }

    /// <summary>
    /// Places the recent panel by hand: 20 pixels of margin at each side and 12 at the bottom. With
    /// Panel1 at 960 by 400 the bounds become (20, 0, 920, 388). Areas under 40 pixels either way
    /// are left alone.
    /// </summary>
    private void DockRecentList()
    {
        if (_placingRecent) return;
        if (panelRecent == null || panelRecentHeader == null || lstRecent == null) return;
        Size area = splitMain.Panel1.ClientSize;
        int width = area.Width - 20 - 20;
        int height = area.Height - 12;
        if (width < 40 || height < 40) return;
        _placingRecent = true;
        try
        {
            splitMain.Panel1.SuspendLayout();
            panelRecent.Dock = DockStyle.None;
            panelRecent.Anchor = AnchorStyles.None;
            panelRecent.SetBounds(20, 0, width, height);
            splitMain.Panel1.ResumeLayout(false);
            panelRecentHeader.Dock = DockStyle.Top;
            lstRecent.Dock = DockStyle.Fill;
            // WinForms docks children in reverse z-order, so the header must have the highest
            // child index to take the top strip before the list fills the rest.
            if (panelRecent.Controls.GetChildIndex(panelRecentHeader) != panelRecent.Controls.Count - 1)
                panelRecent.Controls.SetChildIndex(panelRecentHeader, panelRecent.Controls.Count - 1);
            int textHeight = TextRenderer.MeasureText("Ag", UiStyle.Text).Height;
            // The header is at least LaunchRowHeight tall, or one text line plus 16 pixels when
            // the font is larger.
            int headerHeight = Math.Max(LaunchRowHeight, textHeight + 16);
            if (panelRecentHeader.Height != headerHeight) panelRecentHeader.Height = headerHeight;
            panelRecent.PerformLayout();
        }
        finally
        {
            _placingRecent = false;
        }
    }

    /// <summary>
    /// Project and date columns fit their widest text; the folder column gets whatever width is
    /// left, but never less than its own widest text or 40 pixels. With a 900-pixel client, Project
    /// 200 and date 180, the folder column gets 900 - 200 - 180 - 8 = 512 if that beats its text
    /// width.
    /// </summary>
    private void SizeRecentColumns()
    {
        if (!_uiReady) return;
        if (lstRecent.Font == null) return;
        if (lstRecent.Columns.Count < 3) return;
        if (_sizingRecentColumns) return;
        _sizingRecentColumns = true;
        try
        {
            int projectWidth = MeasureRecentColumn(0, "Project");
            int changedWidth = MeasureRecentColumn(LastChangedColumnIndex, "Last changed");
            int folderWidth = MeasureRecentColumn(2, "Folder");
            lstRecent.Columns[0].Width = projectWidth;
            lstRecent.Columns[LastChangedColumnIndex].Width = changedWidth;
            int room = lstRecent.ClientSize.Width - projectWidth - changedWidth - 8;
            if (room > folderWidth) folderWidth = room;
            if (folderWidth < 40) folderWidth = 40;
            lstRecent.Columns[2].Width = folderWidth;
        }
        finally
        {
            _sizingRecentColumns = false;
        }
    }

    /// <summary>
    /// Starts from the header text width and widens for each cell; 28 pixels are added for padding.
    /// </summary>
    private int MeasureRecentColumn(int columnIndex, string headerText)
    {
        Font font = lstRecent.Font ?? UiStyle.Text;
        int width = TextRenderer.MeasureText(headerText, font).Width + 28;
        foreach (ListViewItem item in lstRecent.Items)
        {
            if (columnIndex >= item.SubItems.Count) continue;
            int cellWidth = TextRenderer.MeasureText(item.SubItems[columnIndex].Text ?? string.Empty, font).Width + 28;
            if (cellWidth > width) width = cellWidth;
        }
        return width;
    }

    /// <summary>
    /// Starts from the folder's own write time and lets the walk raise it. Any failure, including a
    /// folder deleted meanwhile, gives null.
    /// </summary>
    private static DateTime? TryGetLastChanged(string folder)
    {
        try
        {
            DirectoryInfo directory = new(folder);
            if (!directory.Exists) return null;
            DateTime newest = directory.LastWriteTime;
            int filesSeen = 0;
            WalkForNewestWrite(directory, ref newest, ref filesSeen, 0);
            return newest;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Depth-first walk sharing newestWrite and filesSeen across the recursion. Files in a folder
    /// are checked before its subfolders, and a subfolder's own write time counts before it is
    /// entered. Levels 0 through 12 are walked; folders that cannot be listed are skipped quietly.
    /// </summary>
    private static void WalkForNewestWrite(DirectoryInfo directory, ref DateTime newestWrite, ref int filesSeen, int depth)
    {
        if (depth > LastChangedMaxDepth) return;
        if (filesSeen >= LastChangedMaxFiles) return;
        IEnumerable<FileInfo> files;
        try
        {
            files = directory.EnumerateFiles();
        }
        catch (Exception)
        {
            return;
        }
        foreach (FileInfo file in files)
        {
            filesSeen++;
            // The counter rises before the check, so the walk stops at the 8001st file without
            // reading its time.
            if (filesSeen > LastChangedMaxFiles) return;
            try
            {
                DateTime written = file.LastWriteTime;
                if (written > newestWrite) newestWrite = written;
            }
            catch (Exception)
            {
            }
        }
        IEnumerable<DirectoryInfo> subdirectories;
        try
        {
            subdirectories = directory.EnumerateDirectories();
        }
        catch (Exception)
        {
            return;
        }
        foreach (DirectoryInfo subdirectory in subdirectories)
        {
            if (LastChangedSkipFolders.Contains(subdirectory.Name)) continue;
            try
            {
                // Reparse points such as junctions and symbolic links are not followed, which
                // keeps a link back into the tree from being walked again.
                if ((subdirectory.Attributes & FileAttributes.ReparsePoint) != 0) continue;
                DateTime written = subdirectory.LastWriteTime;
                if (written > newestWrite) newestWrite = written;
            }
            catch (Exception)
            {
                continue;
            }
            WalkForNewestWrite(subdirectory, ref newestWrite, ref filesSeen, depth + 1);
            // Stops the remaining sibling folders as soon as the shared file budget runs out
            // deeper down.
            if (filesSeen >= LastChangedMaxFiles) return;
        }
    }

    /// <summary>
    /// Only the date column starts a hover. Staying on the same row does nothing, so the timer is
    /// not restarted and the popup does not flicker; moving to another row hides the old popup and
    /// restarts the 400 ms delay.
    /// </summary>
    private void lstRecent_MouseMove(object? sender, MouseEventArgs eventArgs)
    {
        ListViewHitTestInfo hit = lstRecent.HitTest(eventArgs.Location);
        if (hit == null || hit.Item == null || ColumnIndexAtX(eventArgs.X) != LastChangedColumnIndex)
        {
            CancelDateHover();
            return;
        }
        if (_datePopupRow == hit.Item) return;
        if (_dateHoverRow == hit.Item) return;
        _dateHoverTimer.Stop();
        HideDatePopup();
        _dateHoverRow = hit.Item;
        _dateHoverTimer.Start();
    }

    /// <summary>
    /// Also wired to the list's Leave event and to the popup label. Leaving the list onto the
    /// popup, or a leave event while the pointer is still over the list, keeps the popup.
    /// </summary>
    private void lstRecent_MouseLeave(object? sender, EventArgs eventArgs)
    {
        if (_datePopupLabel.Visible)
        {
            Point onPopup = _datePopupLabel.PointToClient(Cursor.Position);
            if (_datePopupLabel.ClientRectangle.Contains(onPopup)) return;
        }
        Point onList = lstRecent.PointToClient(Cursor.Position);
        if (lstRecent.ClientRectangle.Contains(onList)) return;
        CancelDateHover();
    }

    private void dateHoverTimer_Tick(object? sender, EventArgs eventArgs)
    {
        _dateHoverTimer.Stop();
        if (_dateHoverRow == null) return;
        ShowDatePopup(_dateHoverRow);
    }

    /// <summary>
    /// Shows the date in the full "F" pattern 4 pixels below the cell, flips it above the cell when
    /// it would pass the bottom of this control, then clamps it inside the right, left and top
    /// edges. Points go list to screen to control because the label belongs to this control, not to
    /// the list.
    /// </summary>
    private void ShowDatePopup(ListViewItem row)
    {
        if (row.SubItems.Count <= LastChangedColumnIndex)
        {
            HideDatePopup();
            return;
        }
        if (row.SubItems[LastChangedColumnIndex].Tag is not DateTime changed)
        {
            HideDatePopup();
            return;
        }
        Rectangle cell = DateCellBounds(row);
        _datePopupLabel.Text = changed.ToString("F");
        _datePopupLabel.Visible = true;
        _datePopupLabel.BringToFront();
        Point screen = lstRecent.PointToScreen(new Point(cell.Left, cell.Bottom + 4));
        Point location = PointToClient(screen);
        if (location.Y + _datePopupLabel.Height > ClientSize.Height)
            location = PointToClient(lstRecent.PointToScreen(new Point(cell.Left, cell.Top - _datePopupLabel.Height - 4)));
        if (location.X + _datePopupLabel.Width > ClientSize.Width)
            location.X = ClientSize.Width - _datePopupLabel.Width;
        if (location.X < 0) location.X = 0;
        if (location.Y < 0) location.Y = 0;
        _datePopupLabel.Location = location;
        _datePopupRow = row;
    }

    /// <summary>
    /// Falls back to summing the widths of earlier columns when the sub-item reports empty bounds;
    /// horizontal scrolling is not taken into account.
    /// </summary>
    private Rectangle DateCellBounds(ListViewItem row)
    {
        Rectangle bounds = row.SubItems[LastChangedColumnIndex].Bounds;
        if (bounds.Width > 0 && bounds.Height > 0) return bounds;
        int left = 0;
        for (int column = 0; column < LastChangedColumnIndex; column++)
            left += lstRecent.Columns[column].Width;
        return new Rectangle(left, row.Bounds.Top, lstRecent.Columns[LastChangedColumnIndex].Width, row.Bounds.Height);
    }

    /// <summary>
    /// With widths 200, 180 and 540, x = 250 lies in [200, 380) and returns 1; x past the last
    /// column returns -1. Scroll offset is not taken into account.
    /// </summary>
    private int ColumnIndexAtX(int clientX)
    {
        int left = 0;
        for (int column = 0; column < lstRecent.Columns.Count; column++)
        {
            int width = lstRecent.Columns[column].Width;
            if (clientX >= left && clientX < left + width) return column;
            left += width;
        }
        return -1;
    }

    private void HideDatePopup()
    {
        _datePopupRow = null;
        _datePopupLabel.Visible = false;
    }

    private void CancelDateHover()
    {
        _dateHoverTimer.Stop();
        _dateHoverRow = null;
        HideDatePopup();
    }

    /// <summary>
    /// The dialog opens at the current root, else at the remembered one. The new root is saved at
    /// once, and the old folder's notes are saved before the selection is cleared and the template
    /// shown, so edits are not lost.
    /// </summary>
    private void btnNewProject_Click(object? sender, EventArgs eventArgs)
    {
        using FolderBrowserDialog dialog = new()
        {
            Description = "Select the root folder for the new project",
            UseDescriptionForTitle = true,
            ShowNewFolderButton = true
        };
        if (!string.IsNullOrWhiteSpace(_newProjectRoot) && Directory.Exists(_newProjectRoot))
            dialog.SelectedPath = _newProjectRoot;
        else if (!string.IsNullOrWhiteSpace(_settings.LastNewProjectRoot) && Directory.Exists(_settings.LastNewProjectRoot))
            dialog.SelectedPath = _settings.LastNewProjectRoot;
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        _newProjectRoot = dialog.SelectedPath;
        _settings.LastNewProjectRoot = _newProjectRoot;
        _settings.Save();
        lblRoot.Text = _newProjectRoot;
        if (!SaveCurrentNotes()) return;
        _launchNewProject = true;
        foreach (ListViewItem item in lstRecent.SelectedItems) item.Selected = false;
        ShowTemplateNotes();
        txtProjectName.Focus();
        UpdateTargetPreview();
    }

    /// <summary>
    /// The dialog starts at the selected recent folder if it exists. PopulateRecentList then
    /// selects the chosen folder, which raises SelectedIndexChanged and loads its notes.
    /// </summary>
    private void btnExistingProject_Click(object? sender, EventArgs eventArgs)
    {
        using FolderBrowserDialog dialog = new()
        {
            Description = "Select an existing project folder",
            UseDescriptionForTitle = true,
            ShowNewFolderButton = false
        };
        if (lstRecent.SelectedItems.Count > 0)
        {
            string selected = (string)lstRecent.SelectedItems[0].Tag;
            if (Directory.Exists(selected)) dialog.SelectedPath = selected;
        }
        else if (!string.IsNullOrWhiteSpace(_settings.LastNewProjectRoot) && Directory.Exists(_settings.LastNewProjectRoot))
        {
            dialog.SelectedPath = _settings.LastNewProjectRoot;
        }
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        string folder = Path.GetFullPath(dialog.SelectedPath);
        if (!SaveCurrentNotes()) return;
        _launchNewProject = false;
        txtProjectName.Clear();
        _settings.RememberFolder(folder);
        _settings.Save();
        PopulateRecentList(folder);
        UpdateTargetPreview();
    }

    /// <summary>
    /// Saving first matters: LoadNotesFor replaces the editor text, and the save writes to the
    /// folder held in _notesFolder before it changes.
    /// </summary>
    private void lstRecent_SelectedIndexChanged(object? sender, EventArgs eventArgs)
    {
        CancelDateHover();
        if (lstRecent.SelectedItems.Count == 0) return;
        if (!SaveCurrentNotes()) return;
        _launchNewProject = false;
        string folder = (string)lstRecent.SelectedItems[0].Tag;
        LoadNotesFor(folder);
        UpdateTargetPreview();
    }

    /// <summary>
    /// Launches with DefaultProvider, the last used AI when set.
    /// </summary>
    private void lstRecent_DoubleClick(object? sender, EventArgs eventArgs)
    {
        if (lstRecent.SelectedItems.Count == 0) return;
        _launchNewProject = false;
        LaunchOrInstall(DefaultProvider(), false);
    }

    private void lstRecent_KeyDown(object? sender, KeyEventArgs eventArgs)
    {
        if (eventArgs.KeyCode != Keys.Delete) return;
        if (lstRecent.SelectedItems.Count == 0) return;
        RemoveSelectedRecent();
        eventArgs.Handled = true;
    }

    private void btnRemoveRecent_Click(object? sender, EventArgs eventArgs)
    {
        RemoveSelectedRecent();
    }

    /// <summary>
    /// Saves notes, forgets the folder, and falls back to the template because no row stays
    /// selected.
    /// </summary>
    private void RemoveSelectedRecent()
    {
        if (lstRecent.SelectedItems.Count == 0)
        {
            BigDialog.Show(this, "Select a recent project to remove from the list.", RevisionHistory.TitleBar);
            return;
        }
        string folder = (string)lstRecent.SelectedItems[0].Tag;
        if (!SaveCurrentNotes()) return;
        _settings.RemoveFolder(folder);
        _settings.Save();
        PopulateRecentList(null);
        ShowTemplateNotes();
        UpdateTargetPreview();
    }

    /// <summary>
    /// A typed name with a root switches to new-project mode; clearing the name does not switch
    /// back.
    /// </summary>
    private void txtProjectName_TextChanged(object? sender, EventArgs eventArgs)
    {
        if (!string.IsNullOrWhiteSpace(txtProjectName.Text) && !string.IsNullOrWhiteSpace(_newProjectRoot))
            _launchNewProject = true;
        UpdateTargetPreview();
    }

    /// <summary>
    /// Row 0 holds the open-project button across both columns; rows 1 to n hold each provider's
    /// launch button and its SPEC button. The provider is kept in each button's Tag, which
    /// UpdateLaunchButtons reads, and each lambda captures the loop-local provider, so every button
    /// launches its own AI.
    /// </summary>
    private void BuildLaunchButtons()
    {
        tableLaunch.SuspendLayout();
        tableLaunch.Controls.Clear();
        tableLaunch.RowStyles.Clear();
        tableLaunch.ColumnStyles.Clear();
        tableLaunch.ColumnCount = 2;
        tableLaunch.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 62f));
        tableLaunch.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 38f));
        tableLaunch.GrowStyle = TableLayoutPanelGrowStyle.FixedSize;
        tableLaunch.RowCount = _providers.Count + 1;
        _btnOpenProject = new Button { Name = "btnOpenProject", Dock = DockStyle.Fill, Margin = new Padding(0, 4, 0, 4) };
        _btnOpenProject.Click += btnOpenProject_Click;
        tableLaunch.RowStyles.Add(new RowStyle(SizeType.Absolute, LaunchRowHeight));
        tableLaunch.Controls.Add(_btnOpenProject, 0, 0);
        tableLaunch.SetColumnSpan(_btnOpenProject, 2);
        for (int row = 1; row <= _providers.Count; row++)
        {
            IAiProvider provider = _providers[row - 1];
            tableLaunch.RowStyles.Add(new RowStyle(SizeType.Absolute, LaunchRowHeight));
            Button launchButton = new()
            {
                Name = "btnLaunch_" + provider.Id,
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 4, 6, 4),
                Tag = provider
            };
            launchButton.Click += (_, _) => LaunchOrInstall(provider, false);
            Button specButton = new()
            {
                Name = "btnLaunchSpec_" + provider.Id,
                Dock = DockStyle.Fill,
                Margin = new Padding(6, 4, 0, 4),
                Tag = provider
            };
            specButton.Click += (_, _) => LaunchOrInstall(provider, true);
            tableLaunch.Controls.Add(launchButton, 0, row);
            tableLaunch.Controls.Add(specButton, 1, row);
        }
        tableLaunch.ResumeLayout(true);
        FitLaunchRows();
        UpdateLaunchButtons();
    }

    /// <summary>
    /// Row height is max(56, text height + 28) * 1.5, with one more text line on row 0. With a
    /// 36-pixel text height that is 96 for provider rows and 132 for row 0.
    /// </summary>
    private void FitLaunchRows()
    {
        int textHeight = TextRenderer.MeasureText("Ag", Font).Height;
        int rowHeight = (int)Math.Round(Math.Max(LaunchRowHeight, textHeight + 28) * 1.5);
        int rowCount = tableLaunch.RowStyles.Count;
        if (rowCount == 0) return;
        tableLaunch.SuspendLayout();
        for (int row = 0; row < rowCount; row++)
        {
            tableLaunch.RowStyles[row].SizeType = SizeType.Absolute;
            int height = row == 0 ? rowHeight + textHeight : rowHeight;
            tableLaunch.RowStyles[row].Height = height;
        }
        tableLaunch.ResumeLayout(true);
        FitLaunchSplit();
        PlaceLaunchTable();
        // Estimates the lower launcher table: padding 16, fixed rows 64 + 44 + 40, and text height
        // + 12 for each of the two auto rows, ignoring the percent row. At text height 36 that is
        // 16 + 148 + 96 = 260.
        int lowerHeight = tableLower.Padding.Vertical;
        for (int row = 0; row < tableLower.RowStyles.Count; row++)
        {
            RowStyle style = tableLower.RowStyles[row];
            if (style.SizeType == SizeType.Absolute)
                lowerHeight += (int)Math.Ceiling(style.Height);
            else if (style.SizeType == SizeType.AutoSize)
                lowerHeight += textHeight + 12;
        }
        // Asks for 80 pixels more than that estimate, but never more than splitMain can give once
        // the upper pane's minimum is kept; the setter is in a try because SplitContainer throws
        // on minimums that do not fit.
        int wanted = Math.Max(25, lowerHeight + 80);
        int room = splitMain.Height - splitMain.SplitterWidth - Math.Max(25, splitMain.Panel1MinSize);
        int panel2Min = room >= 25 ? Math.Min(wanted, room) : 25;
        try
        {
            splitMain.Panel2MinSize = panel2Min;
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Runs only until it succeeds once. It gives the right pane exactly its minimum width: at 960
    /// pixels wide, usable = 946, the right pane gets 260 and the splitter lands at 686.
    /// </summary>
    private void FitLaunchSplit()
    {
        int width = splitWork.ClientSize.Width;
        if (width < 160) return;
        if (_rightPaneStarted) return;
        int usable = width - splitWork.SplitterWidth;
        if (usable < 160) return;
        ShrinkSplitMins(splitWork, usable, 80);
        int panel1Min = splitWork.Panel1MinSize;
        int panel2Min = splitWork.Panel2MinSize;
        int rightWidth = panel2Min;
        int maxRight = usable - panel1Min;
        if (maxRight < panel2Min) maxRight = panel2Min;
        if (rightWidth > maxRight) rightWidth = maxRight;
        int distance = usable - rightWidth;
        int maxDistance = usable - panel2Min;
        if (distance < panel1Min) distance = panel1Min;
        if (distance > maxDistance) distance = maxDistance;
        if (distance < panel1Min) return;
        try
        {
            splitWork.SplitterDistance = distance;
        }
        catch (Exception)
        {
            return;
        }
        _rightPaneStarted = true;
    }

    /// <summary>
    /// Lowers minimums only when both no longer fit in limit: the second pane gets a quarter of
    /// limit but at least paneFloor, the first gets the rest. For limit 400 and floor 80 that is
    /// 100 and 300. Minimums are only ever lowered here, never raised.
    /// </summary>
    private static void ShrinkSplitMins(SplitContainer split, int limit, int paneFloor)
    {
        int panel1Min = split.Panel1MinSize;
        int panel2Min = split.Panel2MinSize;
        if (panel1Min + panel2Min <= limit) return;
        int newPanel2 = Math.Max(paneFloor, limit / 4);
        if (newPanel2 > limit - paneFloor) newPanel2 = limit - paneFloor;
        int newPanel1 = limit - newPanel2;
        try
        {
            if (newPanel1 < panel1Min) split.Panel1MinSize = newPanel1;
            if (newPanel2 < panel2Min) split.Panel2MinSize = newPanel2;
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Consoles are refitted while the splitter is dragged and whenever the tab area resizes, so
    /// guest windows follow the pane.
    /// </summary>
    private void splitWork_SplitterMoving(object? sender, SplitterCancelEventArgs eventArgs)
    {
        FitOpenSessions();
    }

    private void splitWorkPanel1_Resize(object? sender, EventArgs eventArgs)
    {
        FitOpenSessions();
    }

    private void splitWork_SplitterMoved(object? sender, SplitterEventArgs eventArgs)
    {
        PlaceLaunchTable();
        FitOpenSessions();
        if (HostedInTab) Invalidate(true);
    }

    private void panelLaunch_Resize(object? sender, EventArgs eventArgs)
    {
        PlaceLaunchTable();
    }

    /// <summary>
    /// The launch table is not docked; it sits under the font panel with the height of its rows
    /// summed, capped to the room left in the pane.
    /// </summary>
    private void PlaceLaunchTable()
    {
        int left = panelLaunch.Padding.Left;
        int top = panelConsoleFont.Bottom;
        int width = panelLaunch.ClientSize.Width - panelLaunch.Padding.Horizontal;
        int room = panelLaunch.ClientSize.Height - top - panelLaunch.Padding.Bottom;
        if (width < 40 || room < 40) return;
        int height = tableLaunch.Padding.Vertical;
        foreach (RowStyle style in tableLaunch.RowStyles)
            height += (int)Math.Ceiling(style.Height);
        if (height > room) height = room;
        tableLaunch.Bounds = new Rectangle(left, top, width, height);
    }

    /// <summary>
    /// The close bar must dock before splitWork: a higher child index docks first, so the bar is
    /// moved to the end when it sits below splitWork.
    /// </summary>
    private void DockTabsToForm()
    {
        if (panelCloseBar == null || splitWork == null) return;
        if (!Controls.Contains(panelCloseBar) || !Controls.Contains(splitWork)) return;
        panelCloseBar.Dock = DockStyle.Top;
        splitWork.Dock = DockStyle.Fill;
        tabsMain.Dock = DockStyle.Fill;
        panelLaunch.Dock = DockStyle.Fill;
        splitMain.Dock = DockStyle.Fill;
        int barIndex = Controls.GetChildIndex(panelCloseBar);
        int workIndex = Controls.GetChildIndex(splitWork);
        if (barIndex < workIndex) Controls.SetChildIndex(panelCloseBar, Controls.Count - 1);
    }

    /// <summary>
    /// The provider comes from the button Tag. The launch button stays enabled and reads Install
    /// when the program is missing, while SPEC is simply disabled.
    /// </summary>
    private void UpdateLaunchButtons()
    {
        foreach (Control control in tableLaunch.Controls)
        {
            if (control is not Button button) continue;
            if (button.Tag is not IAiProvider provider) continue;
            bool installed = provider.FindExecutable() != null;
            bool isSpec = button.Name.StartsWith("btnLaunchSpec_", StringComparison.Ordinal);
            if (!installed)
                button.Text = isSpec ? "SPEC" : "Install " + provider.ShortName;
            else
                button.Text = isSpec ? "SPEC" : provider.ShortName;
            if (isSpec) button.Enabled = installed;
        }
    }

    /// <summary>
    /// With the program installed, a required key that is still missing is asked for first, and
    /// cancelling that dialog stops the launch. Otherwise it offers an install in a PowerShell
    /// window; Exited fires on another thread, so the setup recheck is marshalled back with
    /// BeginInvoke.
    /// </summary>
    private void LaunchOrInstall(IAiProvider provider, bool startWithSpec)
    {
        if (provider.FindExecutable() != null)
        {
            if (provider.ApiKeyRequired && !ProviderKeys.Has(provider.Id) && !KeyDialog.Ask(this, provider)) return;
            LaunchSelectedTarget(provider, startWithSpec);
            return;
        }
        if (!BigDialog.AskYesNo(this, provider.DisplayName + " is not installed.\nDownload and install it now?", RevisionHistory.TitleBar)) return;
        try
        {
            Process? installer = ProcessRunner.RunInPowerShellWindow(provider.BuildInstallScript(false), null);
            if (installer == null) return;
            installer.EnableRaisingEvents = true;
            installer.Exited += (_, _) =>
            {
                if (IsDisposed) return;
                BeginInvoke(new Action(() => _setupTab.RefreshChecks()));
            };
        }
        catch (Exception ex)
        {
            BigDialog.Show(this, ex.Message, RevisionHistory.TitleBar);
        }
    }

    /// <summary>
    /// Last used provider first, then the first installed one, then the first in the list.
    /// </summary>
    private IAiProvider DefaultProvider()
    {
        foreach (IAiProvider provider in _providers)
        {
            if (string.Equals(provider.Id, _settings.LastProviderId, StringComparison.OrdinalIgnoreCase)) return provider;
        }
        foreach (IAiProvider provider in _providers)
        {
            if (provider.FindExecutable() != null) return provider;
        }
        return _providers[0];
    }

    /// <summary>
    /// Resolves the folder (showing a message and stopping when that fails), creates it, and saves
    /// the current editor notes into it before launching. An open tab for the same provider and
    /// folder is brought forward instead of starting a second one; a new one starts with the SPEC
    /// prompt built from the notes or the plain start prompt.
    /// </summary>
    private void LaunchSelectedTarget(IAiProvider provider, bool startWithSpec)
    {
        string? folder = ResolveTargetFolder();
        if (folder == null) return;
        try
        {
            Directory.CreateDirectory(folder);
        }
        catch (Exception ex)
        {
            BigDialog.Show(this, "Could not create the project folder:\n" + ex.Message, RevisionHistory.TitleBar);
            return;
        }
        try
        {
            SessionNotes.SaveFrom(rtfNotes, folder);
            _notesFolder = folder;
            _notesDirty = false;
        }
        catch (Exception ex)
        {
            BigDialog.Show(this, "Could not save session notes:\n" + ex.Message, RevisionHistory.TitleBar);
        }
        ConsoleSessionHost? existing = FindOpenSession(folder, provider);
        if (existing != null)
        {
            tabsMain.SelectedTab = existing.TabPage;
            existing.SetGuestVisible(true);
        }
        else
        {
            try
            {
                string prompt = startWithSpec ? provider.BuildSpecPrompt(rtfNotes.Text) : provider.BuildStartPrompt();
                int id = ++_nextSessionId;
                string tabLabel = TabLabelFor(provider, folder);
                ConsoleLaunch launch = ConsoleLaunch.Start(provider, folder, prompt, SelectedFontPoints(), id, tabLabel, _settings.IsTrusted(folder), _settings.TrustedFolders);
                OpenSessionTab(launch, true, null);
            }
            catch (Exception ex)
            {
                BigDialog.Show(this, ex.Message, RevisionHistory.TitleBar);
                return;
            }
        }
        // Only after a tab is shown or opened is the provider and folder remembered, and
        // new-project mode ends with the name box cleared.
        _settings.LastProviderId = provider.Id;
        _settings.RememberFolder(folder);
        _settings.Save();
        PopulateRecentList(folder);
        _launchNewProject = false;
        txtProjectName.Clear();
        UpdateTargetPreview();
    }

    /// <summary>
    /// Only live sessions count. Paths are compared as strings ignoring case, so the same folder
    /// written two ways does not match.
    /// </summary>
    private ConsoleSessionHost? FindOpenSession(string folderPath, IAiProvider provider)
    {
        foreach (ConsoleSessionHost session in _openSessions)
        {
            if (session.IsAlive && session.Provider.Id == provider.Id
                && string.Equals(session.FolderPath, folderPath, StringComparison.OrdinalIgnoreCase))
                return session;
        }
        return null;
    }

    /// <summary>
    /// The page is added to the given group's inner tabs or to tabsMain. A tab opened without
    /// selecting it has its page and host handles created here so capture can start while hidden.
    /// The chat watcher for the tab's chat file is set up so posts and waits reach it.
    /// </summary>
    private ConsoleSessionHost OpenSessionTab(ConsoleLaunch launch, bool select = true, TabControl? container = null)
    {
        TabPage page = new(launch.TabLabel)
        {
            Name = "tabSession",
            Padding = new Padding(0),
            UseVisualStyleBackColor = false,
            BackColor = Color.Black
        };
        ConsoleSessionHost host = new(launch, page);
        host.SessionClosed += Host_SessionClosed;
        page.Controls.Add(host);
        host.IsShownCheck = () => IsSessionShown(host);
        TabControl tabs = container ?? tabsMain;
        tabs.TabPages.Add(page);
        if (select) tabs.SelectedTab = page;
        _openSessions.Add(host);
        UiStyle.ApplyTo(page);
        if (!select)
        {
            _ = page.Handle;
            _ = host.Handle;
        }
        host.BeginCapture();
        EnsureChatWatcher(ChatPathFor(host), null);
        return host;
    }

    /// <summary>
    /// Provider short name, a middle dot, and at most the first 20 characters of the folder name.
    /// </summary>
    private static string TabLabelFor(IAiProvider provider, string folderPath)
    {
        string name = Path.GetFileName(folderPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        if (string.IsNullOrEmpty(name)) name = folderPath;
        if (name.Length > 20) name = name.Substring(0, 20);
        return provider.ShortName + " · " + name;
    }

    /// <summary>
    /// Raised when a console ends by itself. Unsubscribing first keeps a second event from running
    /// this again; the page is removed from whichever TabControl holds it, and a group left with
    /// only its chat tab is closed.
    /// </summary>
    private void Host_SessionClosed(ConsoleSessionHost host)
    {
        if (IsDisposed) return;
        host.SessionClosed -= Host_SessionClosed;
        _openSessions.Remove(host);
        TabPage page = host.TabPage;
        TabControl? parentTabs = page.Parent as TabControl;
        parentTabs?.TabPages.Remove(page);
        if (!host.IsDisposed) host.Dispose();
        page.Dispose();
        RemoveEmptyGroup(parentTabs);
        UpdateCloseTabButton();
    }

    private ConsoleSessionHost? ShownConsole()
    {
        foreach (ConsoleSessionHost session in _openSessions)
        {
            if (IsSessionShown(session)) return session;
        }
        return null;
    }

    /// <summary>
    /// Guests of tabs not on screen are hidden so only the selected console shows its window;
    /// opening Setup reruns its checks.
    /// </summary>
    private void tabsMain_SelectedIndexChanged(object? sender, EventArgs eventArgs)
    {
        RefreshGuestVisibility();
        if (_uiReady && tabsMain.SelectedTab == _setupTab) _setupTab.RefreshChecks();
        UpdateCloseTabButton();
    }

    /// <summary>
    /// The three built-in tabs, which are never closed.
    /// </summary>
    private bool IsFixedTab(TabPage page)
    {
        return page == tabLauncher || page == _setupTab || page == _keyWordsTab;
    }

    private void UpdateCloseTabButton()
    {
        TabPage? leaf = SelectedLeafPage();
        btnCloseTab.Enabled = leaf != null && !IsFixedTab(leaf);
    }

    /// <summary>
    /// Used by Setup and notes: a shown console's folder first, then the selected recent row
    /// whatever tab is shown, then the notes folder.
    /// </summary>
    private string? CurrentProjectFolder()
    {
        foreach (ConsoleSessionHost session in _openSessions)
        {
            if (IsSessionShown(session)) return session.FolderPath;
        }
        if (lstRecent.SelectedItems.Count > 0) return (string)lstRecent.SelectedItems[0].Tag;
        return _notesFolder;
    }

    /// <summary>
    /// Only what is on screen counts: the shown console, an editor's file folder, a group's master
    /// folder, or the selected recent row while Launcher is the visible tab.
    /// </summary>
    private string? VisibleProjectFolder()
    {
        ConsoleSessionHost? shown = ShownConsole();
        if (shown != null) return shown.FolderPath;
        TabPage? leaf = SelectedLeafPage();
        if (leaf is FileEditorTab editor)
        {
            string? editorFolder = Path.GetDirectoryName(editor.FilePath);
            if (!string.IsNullOrWhiteSpace(editorFolder)) return editorFolder;
        }
        if (leaf != null)
        {
            string? groupFolder = GroupFolderOf(leaf);
            if (!string.IsNullOrWhiteSpace(groupFolder)) return groupFolder;
        }
        if (tabsMain.SelectedTab == tabLauncher && lstRecent.SelectedItems.Count > 0)
            return (string)lstRecent.SelectedItems[0].Tag;
        return null;
    }

    private void btnOpenFolder_Click(object? sender, EventArgs eventArgs)
    {
        string? folder = VisibleProjectFolder();
        if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
        {
            BigDialog.Show(this, "No project folder for the tab that is on screen. Open a project tab, or select a project on the Launcher tab.", RevisionHistory.TitleBar);
            return;
        }
        Process.Start(ProcessRunner.ShellOpen(folder));
    }

    private void btnOpenRepo_Click(object? sender, EventArgs eventArgs)
    {
        string? folder = VisibleProjectFolder();
        if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
        {
            BigDialog.Show(this, "No project folder for the tab that is on screen. Open a project tab, or select a project on the Launcher tab.", RevisionHistory.TitleBar);
            return;
        }
        string? page = GitHubPageForFolder(folder, out string problem);
        if (page == null)
        {
            BigDialog.Show(this, problem, RevisionHistory.TitleBar);
            return;
        }
        try
        {
            Process.Start(ProcessRunner.ShellOpen(page));
        }
        catch (Exception ex)
        {
            BigDialog.Show(this, "Could not open the browser:\n" + ex.Message, RevisionHistory.TitleBar);
        }
    }

    /// <summary>
    /// Requires git, then "true" from rev-parse --is-inside-work-tree, then a non-empty origin URL
    /// that maps to a github.com page; each git call has a 10-second limit. On failure problem
    /// holds the message for the user; on success it is empty.
    /// </summary>
    private static string? GitHubPageForFolder(string folder, out string problem)
    {
        string? git = ToolChecks.FindGit();
        if (git == null)
        {
            problem = "Git is not installed. Use the Setup tab to install Git, then try OPEN REPO again.";
            return null;
        }
        ProcessResult insideCheck = ProcessRunner.Run(git, "rev-parse --is-inside-work-tree", folder, 10000);
        if (!insideCheck.Succeeded || insideCheck.StdOut.Trim() != "true")
        {
            problem = "This folder is not a git repo:\n" + folder + "\nUse the Setup tab to make one and put it on GitHub.";
            return null;
        }
        ProcessResult originResult = ProcessRunner.Run(git, "remote get-url origin", folder, 10000);
        string origin = originResult.Succeeded ? originResult.StdOut.Trim() : string.Empty;
        if (origin.Length == 0)
        {
            problem = "No GitHub remote on this project. Use Setup > Create GitHub repo, then try OPEN REPO again.";
            return null;
        }
        string? page = GitHubWebUrl(origin);
        if (page == null)
        {
            problem = "Origin is not a github.com repo:\n" + origin;
            return null;
        }
        problem = string.Empty;
        return page;
    }

    private static string? GitHubWebUrl(string remote)
    {
        string url = remote.Trim();
        int lineEnd = url.IndexOfAny(new[] { '\r', '\n' });
        if (lineEnd >= 0) url = url.Substring(0, lineEnd).Trim();
        int host = url.IndexOf("github.com", StringComparison.OrdinalIgnoreCase);
        if (host < 0) return null;
        if (!GitHubRemotePrefix(url.Substring(0, host))) return null;
        string rest = url.Substring(host + "github.com".Length);
        int slash = rest.IndexOf('/');
        // A port after the host (github.com:22/owner/repo) is skipped.
        if (rest.Length > 2 && rest[0] == ':' && slash > 1 && rest.Substring(1, slash - 1).All(char.IsDigit))
            rest = rest.Substring(slash);
        if (rest.Length == 0 || rest[0] != '/' && rest[0] != ':') return null;
        string path = rest.Substring(1).Trim().Trim('/');
        if (path.IndexOfAny(new[] { '?', '#', ' ', '\\' }) >= 0) return null;
        if (path.EndsWith(".git", StringComparison.OrdinalIgnoreCase))
            path = path.Substring(0, path.Length - 4).Trim('/');
        string[] parts = path.Split('/');
        if (parts.Length != 2) return null;
        if (!GitHubSlug(parts[0]) || !GitHubSlug(parts[1])) return null;
        return "https://github.com/" + parts[0] + "/" + parts[1];
    }

    private static bool GitHubRemotePrefix(string before)
    {
        if (before.Length == 0) return false;
        string rest = before;
        if (rest.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            rest = rest.Substring("https://".Length);
        else if (rest.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            rest = rest.Substring("http://".Length);
        else if (rest.StartsWith("ssh://", StringComparison.OrdinalIgnoreCase))
            rest = rest.Substring("ssh://".Length);
        else if (rest.StartsWith("git://", StringComparison.OrdinalIgnoreCase))
            rest = rest.Substring("git://".Length);
        if (rest.Length == 0) return true;
        if (!rest.EndsWith('@')) return false;
        string user = rest.Substring(0, rest.Length - 1);
        if (user.Length == 0 || user.IndexOfAny(new[] { '/', ' ', ':' }) >= 0) return false;
        return true;
    }

    /// <summary>
    /// Owner and repo names must be 1 to 100 ASCII letters, digits, '-', '.' or '_', and not "." or
    /// "..".
    /// </summary>
    private static bool GitHubSlug(string name)
    {
        if (name.Length == 0 || name.Length > 100) return false;
        if (name == "." || name == "..") return false;
        foreach (char character in name)
        {
            if (!(char.IsAsciiLetterOrDigit(character) || character == '-' || character == '.' || character == '_'))
                return false;
        }
        return true;
    }

    /// <summary>
    /// When the folder is the one the editor shows, the notes are saved first so the mail matches
    /// the screen; for another folder its saved notes are read from disk.
    /// </summary>
    private void btnEmailNotes_Click(object? sender, EventArgs eventArgs)
    {
        string? folder = CurrentProjectFolder();
        if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
        {
            BigDialog.Show(this, "Select a project on the Launcher tab, or open a session tab, then click Email notes.", RevisionHistory.TitleBar);
            return;
        }
        string notes;
        try
        {
            if (string.Equals(folder, _notesFolder, StringComparison.OrdinalIgnoreCase))
            {
                SessionNotes.SaveFrom(rtfNotes, folder);
                _notesDirty = false;
                notes = rtfNotes.Text;
            }
            else
            {
                notes = SessionNotes.ReadCurrent(folder);
            }
        }
        catch (Exception ex)
        {
            BigDialog.Show(this, "Could not save session notes:\n" + ex.Message, RevisionHistory.TitleBar);
            return;
        }
        using EmailNotesDialog dialog = new(_settings, folder, notes);
        dialog.ShowDialog(this);
        FocusSelectedSessionGuest();
    }

    /// <summary>
    /// Offers every live tab, preselecting the one on screen; the notes callback reads the editor
    /// text when the dialog asks for it.
    /// </summary>
    private void btnSendToAi_Click(object? sender, EventArgs eventArgs)
    {
        List<ConsoleSessionHost> alive = _openSessions.Where(session => session.IsAlive).ToList();
        if (alive.Count == 0)
        {
            BigDialog.Show(this, "Launch an AI first. Send to AI types into an open AI tab.", RevisionHistory.TitleBar);
            return;
        }
        ConsoleSessionHost? shown = alive.FirstOrDefault(IsSessionShown);
        using SendDialog dialog = new(alive, shown, () => rtfNotes.Text);
        dialog.ShowDialog(this);
        FocusSelectedSessionGuest();
    }

    /// <summary>
    /// Handles the commands HandleMessage does not route elsewhere. "list" returns one
    /// tab-separated line per live tab: id, label, provider id, folder. "send" and "read" need
    /// exactly one target from FindMessageTarget; sent text is prefixed with "[from X] ", X being
    /// "outside AI_BUDDY" when no sender is named.
    /// </summary>
    private MessageReply HandleMessageNow(MessageRequest request)
    {
        List<ConsoleSessionHost> alive = _openSessions.Where(session => session.IsAlive).ToList();
        string command = (request.Cmd ?? string.Empty).Trim().ToLowerInvariant();
        if (command == "show")
        {
            ShowHostWindow();
            return new MessageReply { Ok = true, Text = "AI_BUDDY is open." };
        }
        if (command == "list")
        {
            if (alive.Count == 0) return new MessageReply { Ok = true, Text = "No AI tabs are open." };
            IEnumerable<string> lines = alive.Select(session =>
                session.SessionId + "\t" + session.TabLabel + "\t" + session.Provider.Id + "\t" + session.FolderPath);
            return new MessageReply { Ok = true, Text = string.Join("\n", lines) };
        }
        if (command == "upload")
            return ClaudeDesktopUpload.Upload(ClaudeDesktopUpload.PathsFrom(request));
        if (command != "send" && command != "read")
            return new MessageReply
            {
                Ok = false,
                Text = "Unknown command '" + request.Cmd + "'. Use list, send, read, open, ask, post, reply, wait, show or upload."
            };
        ConsoleSessionHost? target = FindMessageTarget(alive, request, out string problem);
        if (target == null) return new MessageReply { Ok = false, Text = problem };
        if (command == "read")
        {
            string? screen = target.ReadScreen();
            if (screen == null) return new MessageReply { Ok = false, Text = "Could not read " + target.TabLabel + "." };
            return new MessageReply { Ok = true, Text = screen };
        }
        string text = (request.Text ?? string.Empty).Trim();
        if (text.Length == 0) return new MessageReply { Ok = false, Text = "Nothing to send." };
        string from = string.IsNullOrWhiteSpace(request.From) ? "outside AI_BUDDY" : request.From;
        if (!target.SendText("[from " + from + "] " + text, request.Enter))
            return new MessageReply { Ok = false, Text = "Could not type into " + target.TabLabel + "." };
        return new MessageReply { Ok = true, Text = "Sent to " + target.SessionId + " " + target.TabLabel + "." };
    }

    /// <summary>
    /// A number is matched against ids and other text against tab labels; with no hit, provider id
    /// or short name is tried. Several hits are narrowed to request.Folder when that leaves any,
    /// and the sending tab is always dropped so a tab never targets itself. For "claude" with two
    /// matching tabs of which one sent the command, the other is chosen.
    /// </summary>
    private static ConsoleSessionHost? FindMessageTarget(List<ConsoleSessionHost> sessions, MessageRequest request, out string problem)
    {
        problem = string.Empty;
        string wanted = (request.To ?? string.Empty).Trim();
        if (wanted.Length == 0)
        {
            problem = "Say which tab: an id from 'buddy list', a tab label, or a provider name.";
            return null;
        }
        List<ConsoleSessionHost> matches;
        if (int.TryParse(wanted, out int wantedId))
            matches = sessions.Where(session => session.SessionId == wantedId).ToList();
        else
            matches = sessions.Where(session => string.Equals(session.TabLabel, wanted, StringComparison.OrdinalIgnoreCase)).ToList();
        if (matches.Count == 0)
            matches = sessions.Where(session =>
                string.Equals(session.Provider.Id, wanted, StringComparison.OrdinalIgnoreCase)
                || string.Equals(session.Provider.ShortName, wanted, StringComparison.OrdinalIgnoreCase)).ToList();
        if (matches.Count > 1 && !string.IsNullOrWhiteSpace(request.Folder))
        {
            List<ConsoleSessionHost> inFolder = matches.Where(session =>
                string.Equals(session.FolderPath, request.Folder, StringComparison.OrdinalIgnoreCase)).ToList();
            if (inFolder.Count > 0) matches = inFolder;
        }
        if (int.TryParse(request.Session, out int senderId))
            matches.RemoveAll(session => session.SessionId == senderId);
        if (matches.Count == 1) return matches[0];
        if (matches.Count == 0)
            problem = "No open tab matches '" + wanted + "'. Run 'buddy list'.";
        else
            problem = "'" + wanted + "' matches several tabs: "
                + string.Join(", ", matches.Select(session => session.SessionId + " " + session.TabLabel)) + ". Use the id.";
        return null;
    }

    private void btnCloseTab_Click(object? sender, EventArgs eventArgs)
    {
        TabPage? leaf = SelectedLeafPage();
        if (leaf == null) return;
        if (IsFixedTab(leaf)) return;
        CloseSessionTab(leaf);
    }

    private void btnViewSop_Click(object? sender, EventArgs eventArgs)
    {
        ShowSopMenu();
    }

    /// <summary>
    /// Opens the global SOP at RulesSync.SopPath in one reusable tab. An open tab is reloaded from
    /// disk only when it has no unsaved edits, so typed changes are never overwritten.
    /// </summary>
    private void ShowGrokGlobalSop()
    {
        string sopPath = RulesSync.SopPath;
        if (!File.Exists(sopPath))
        {
            BigDialog.Show(this, "Global SOP file was not found:\n" + sopPath, RevisionHistory.TitleBar);
            return;
        }
        if (_sopTab != null && tabsMain.TabPages.Contains(_sopTab) && _sopEditor != null)
        {
            if (!_sopDirty)
            {
                if (!TryReadSopFile(sopPath, out string freshText)) return;
                LoadSopEditorText(freshText);
            }
            tabsMain.SelectedTab = _sopTab;
            _sopEditor.Focus();
            UpdateCloseTabButton();
            return;
        }
        if (!TryReadSopFile(sopPath, out string sopText)) return;
        ShowSopTab(sopPath, sopText);
    }

    private bool TryReadSopFile(string sopPath, out string sopText)
    {
        try
        {
            sopText = File.ReadAllText(sopPath);
            return true;
        }
        catch (Exception ex)
        {
            sopText = string.Empty;
            BigDialog.Show(this, "Could not read the global SOP:\n" + ex.Message, RevisionHistory.TitleBar);
            return false;
        }
    }

    /// <summary>
    /// The top chrome is added after the editor so it docks first and the editor fills the rest.
    /// The tab, editor, find box and save button are kept in fields for the find, save and shortcut
    /// code.
    /// </summary>
    private void ShowSopTab(string sopPath, string sopText)
    {
        TabPage page = new("SOP") { Name = "tabSop", Padding = new Padding(12), UseVisualStyleBackColor = true };
        Label pathLabel = new()
        {
            Name = "lblSopPath",
            Text = sopPath,
            Dock = DockStyle.Fill,
            AutoEllipsis = true,
            TextAlign = ContentAlignment.MiddleLeft
        };
        TextBox findBox = new() { Name = "txtSopFind", Dock = DockStyle.Fill, PlaceholderText = "Find" };
        findBox.KeyDown += txtSopFind_KeyDown;
        Button findButton = MakeSopCommandButton("btnFindSop", "Find");
        findButton.Click += (_, _) => FindNextSop();
        Button selectButton = MakeSopCommandButton("btnSelectSop", "Select All");
        selectButton.Click += (_, _) => SelectAllSop();
        Button deleteButton = MakeSopCommandButton("btnDeleteSop", "Delete selected");
        deleteButton.Click += (_, _) => DeleteSelectedSop();
        Button saveButton = MakeSopCommandButton("btnSaveSop", "Save SOP");
        saveButton.Enabled = false;
        saveButton.Click += (_, _) => SaveSopFromEditor();
        TableLayoutPanel chrome = new()
        {
            Name = "tableSopChrome",
            Dock = DockStyle.Top,
            ColumnCount = 5,
            RowCount = 2,
            Height = 120,
            Padding = new Padding(0, 0, 0, 8)
        };
        chrome.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        chrome.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        chrome.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        chrome.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        chrome.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        chrome.RowStyles.Add(new RowStyle(SizeType.Absolute, 44f));
        chrome.RowStyles.Add(new RowStyle(SizeType.Absolute, 60f));
        chrome.SetColumnSpan(pathLabel, 5);
        chrome.Controls.Add(pathLabel, 0, 0);
        chrome.Controls.Add(findBox, 0, 1);
        chrome.Controls.Add(findButton, 1, 1);
        chrome.Controls.Add(selectButton, 2, 1);
        chrome.Controls.Add(deleteButton, 3, 1);
        chrome.Controls.Add(saveButton, 4, 1);
        RichTextBox editor = new()
        {
            Name = "rtfSop",
            Dock = DockStyle.Fill,
            AcceptsTab = true,
            DetectUrls = true,
            HideSelection = false,
            WordWrap = true,
            ScrollBars = RichTextBoxScrollBars.Both,
            Font = UiStyle.Text
        };
        editor.TextChanged += rtfSop_TextChanged;
        page.Controls.Add(editor);
        page.Controls.Add(chrome);
        tabsMain.TabPages.Add(page);
        tabsMain.SelectedTab = page;
        _sopTab = page;
        _sopEditor = editor;
        _txtSopFind = findBox;
        _btnSaveSop = saveButton;
        UiStyle.ApplyTo(page);
        LoadSopEditorText(sopText);
        editor.Focus();
        UpdateCloseTabButton();
    }

    private static Button MakeSopCommandButton(string name, string text)
    {
        return new Button
        {
            Name = name,
            Text = text,
            AutoSize = true,
            Dock = DockStyle.Fill,
            Margin = new Padding(8, 0, 0, 0),
            Padding = new Padding(16, 4, 16, 4)
        };
    }

    private void txtSopFind_KeyDown(object? sender, KeyEventArgs eventArgs)
    {
        if (eventArgs.KeyCode != Keys.Enter) return;
        FindNextSop();
        eventArgs.Handled = true;
        eventArgs.SuppressKeyPress = true;
    }

    /// <summary>
    /// Searches from the end of the current selection ignoring case and wraps once to the start. In
    /// "abcabc" with the first "abc" selected, the search starts at 3 and finds the second.
    /// </summary>
    private void FindNextSop()
    {
        if (_sopEditor == null) return;
        if (_txtSopFind == null) return;
        string wanted = _txtSopFind.Text;
        if (string.IsNullOrEmpty(wanted))
        {
            BigDialog.Show(this, "Enter text to find.", RevisionHistory.TitleBar);
            _txtSopFind.Focus();
            return;
        }
        string text = _sopEditor.Text;
        int start = _sopEditor.SelectionStart + _sopEditor.SelectionLength;
        if (start > text.Length) start = text.Length;
        int found = text.IndexOf(wanted, start, StringComparison.OrdinalIgnoreCase);
        if (found < 0 && start > 0) found = text.IndexOf(wanted, 0, StringComparison.OrdinalIgnoreCase);
        if (found < 0)
        {
            BigDialog.Show(this, "Not found.", RevisionHistory.TitleBar);
            _txtSopFind.Focus();
            return;
        }
        _sopEditor.Select(found, wanted.Length);
        _sopEditor.ScrollToCaret();
        _sopEditor.Focus();
        _sopEditor.HideSelection = false;
    }

    private void SelectAllSop()
    {
        if (_sopEditor == null) return;
        _sopEditor.SelectAll();
        _sopEditor.Focus();
    }

    private void DeleteSelectedSop()
    {
        if (_sopEditor == null) return;
        if (_sopEditor.SelectionLength <= 0) return;
        _sopEditor.SelectedText = string.Empty;
        _sopEditor.Focus();
    }

    /// <summary>
    /// _loadingSop keeps the text change from marking the tab dirty; the font is applied after the
    /// text because setting Text resets formatting.
    /// </summary>
    private void LoadSopEditorText(string sopText)
    {
        if (_sopEditor == null) return;
        _loadingSop = true;
        _sopEditor.Text = sopText;
        SessionNotes.ApplyReadableFont(_sopEditor);
        _loadingSop = false;
        _sopDirty = false;
        UpdateSopEditorChrome();
    }

    private void rtfSop_TextChanged(object? sender, EventArgs eventArgs)
    {
        if (_loadingSop) return;
        _sopDirty = true;
        UpdateSopEditorChrome();
    }

    private void UpdateSopEditorChrome()
    {
        if (_sopTab != null) _sopTab.Text = _sopDirty ? "SOP *" : "SOP";
        if (_btnSaveSop != null) _btnSaveSop.Enabled = _sopDirty;
    }

    /// <summary>
    /// Turns the editor's "\n" line breaks into Environment.NewLine before writing. A failed write
    /// returns false and leaves the tab dirty.
    /// </summary>
    private bool SaveSopFromEditor()
    {
        if (_sopEditor == null) return false;
        try
        {
            File.WriteAllText(RulesSync.SopPath, _sopEditor.Text.Replace("\n", Environment.NewLine));
        }
        catch (Exception ex)
        {
            BigDialog.Show(this, "Could not save the global SOP:\n" + ex.Message, RevisionHistory.TitleBar);
            return false;
        }
        _sopDirty = false;
        UpdateSopEditorChrome();
        return true;
    }

    /// <summary>
    /// Answering No discards the edits and allows the close; only a failed save blocks it.
    /// </summary>
    private bool PromptSaveDirtySop()
    {
        if (!_sopDirty) return true;
        if (!BigDialog.AskYesNo(this, "Save changes to the global SOP?", RevisionHistory.TitleBar)) return true;
        return SaveSopFromEditor();
    }

    private void CloseSopTab()
    {
        if (_sopTab == null) return;
        if (!PromptSaveDirtySop()) return;
        if (tabsMain.TabPages.Contains(_sopTab)) tabsMain.TabPages.Remove(_sopTab);
        _sopTab.Dispose();
        _sopTab = null;
        _sopEditor = null;
        _txtSopFind = null;
        _btnSaveSop = null;
        _sopDirty = false;
        UpdateCloseTabButton();
    }

    /// <summary>
    /// Deferred with BeginInvoke so focus is moved after activation has finished.
    /// </summary>
    private void MainForm_Activated(object? sender, EventArgs eventArgs)
    {
        BeginInvoke(new Action(FocusSelectedSessionGuest));
    }

    /// <summary>
    /// Does nothing while the window is minimized; otherwise the console on screen becomes the
    /// active control and its guest window gets focus.
    /// </summary>
    private void FocusSelectedSessionGuest()
    {
        if (HostWindowIsMinimized) return;
        foreach (ConsoleSessionHost session in _openSessions)
        {
            if (!IsSessionShown(session)) continue;
            ActiveControl = session;
            session.FocusGuest();
            return;
        }
    }

    /// <summary>
    /// Middle-click on a top-level tab header closes that tab; built-in tabs are ignored.
    /// </summary>
    private void tabsMain_MouseDown(object? sender, MouseEventArgs eventArgs)
    {
        if (eventArgs.Button != MouseButtons.Middle) return;
        for (int index = 0; index < tabsMain.TabCount; index++)
        {
            if (!tabsMain.GetTabRect(index).Contains(eventArgs.Location)) continue;
            if (IsFixedTab(tabsMain.TabPages[index])) return;
            CloseSessionTab(tabsMain.TabPages[index]);
            return;
        }
    }

    /// <summary>
    /// Dispatches by kind: the SOP tab, a whole group, an editor after it confirms, a chat tab
    /// (never closed by itself), a page inside a group, or a top-level console. The console is
    /// unsubscribed from SessionClosed before it is closed so Host_SessionClosed does not remove it
    /// a second time.
    /// </summary>
    private void CloseSessionTab(TabPage page)
    {
        if (page == _sopTab || page.Name == "tabSop")
        {
            CloseSopTab();
            return;
        }
        if (page.Name == GroupPageName)
        {
            CloseGroup(page);
            return;
        }
        if (page is FileEditorTab editor)
        {
            if (!editor.ConfirmClose()) return;
            RemoveLeafPage(editor);
            UpdateCloseTabButton();
            return;
        }
        if (page is ChatTab) return;
        if (page.Parent is TabControl parentTabs && parentTabs != tabsMain)
        {
            RemoveLeafPage(page);
            UpdateCloseTabButton();
            return;
        }
        ConsoleSessionHost? session = _openSessions.FirstOrDefault(candidate => candidate.TabPage == page);
        if (session == null) return;
        session.SessionClosed -= Host_SessionClosed;
        session.CloseCapturedSession();
        _openSessions.Remove(session);
        if (tabsMain.TabPages.Contains(page)) tabsMain.TabPages.Remove(page);
        if (!session.IsDisposed) session.Dispose();
        page.Dispose();
        UpdateCloseTabButton();
    }

    /// <summary>
    /// New-project mode needs a root and a name without characters Windows forbids; root
    /// D:\Projects and name MyGame give D:\Projects\MyGame. Otherwise the selected recent folder is
    /// used, and with neither a message is shown and null returned.
    /// </summary>
    private string? ResolveTargetFolder()
    {
        if (_launchNewProject || ShouldCreateNewProject())
        {
            if (string.IsNullOrWhiteSpace(_newProjectRoot))
            {
                BigDialog.Show(this, "Click New project and choose the root folder first.", RevisionHistory.TitleBar);
                return null;
            }
            string name = txtProjectName.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                BigDialog.Show(this, "Enter a name for the new project folder.", RevisionHistory.TitleBar);
                return null;
            }
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                BigDialog.Show(this, "The project folder name contains characters that Windows does not allow.", RevisionHistory.TitleBar);
                return null;
            }
            return Path.GetFullPath(Path.Combine(_newProjectRoot, name));
        }
        if (lstRecent.SelectedItems.Count > 0) return (string)lstRecent.SelectedItems[0].Tag;
        BigDialog.Show(this, "Select a recent project, click Existing project, or click New project, enter a folder name, and Launch.", RevisionHistory.TitleBar);
        return null;
    }

    /// <summary>
    /// New-project mode also applies without the flag when a root and a name are set and no recent
    /// row is selected.
    /// </summary>
    private bool ShouldCreateNewProject()
    {
        return !string.IsNullOrWhiteSpace(_newProjectRoot)
            && !string.IsNullOrWhiteSpace(txtProjectName.Text)
            && lstRecent.SelectedItems.Count == 0;
    }

    private void UpdateTargetPreview()
    {
        UpdateTargetPreviewText();
        UpdateOpenProjectButton();
    }

    /// <summary>
    /// Mirrors ResolveTargetFolder's choices so the label always shows the folder a launch would
    /// use.
    /// </summary>
    private void UpdateTargetPreviewText()
    {
        if (_launchNewProject || ShouldCreateNewProject())
        {
            string name = txtProjectName.Text.Trim();
            if (string.IsNullOrWhiteSpace(_newProjectRoot))
            {
                lblTarget.Text = "Click New project to choose the root folder.";
                return;
            }
            if (string.IsNullOrEmpty(name))
            {
                lblTarget.Text = "New project will be created under " + _newProjectRoot;
                return;
            }
            lblTarget.Text = "Will launch in: " + Path.Combine(_newProjectRoot, name);
            return;
        }
        if (lstRecent.SelectedItems.Count > 0)
        {
            string folder = (string)lstRecent.SelectedItems[0].Tag;
            lblTarget.Text = "Will launch in: " + folder;
            return;
        }
        if (lstRecent.Items.Count == 0)
        {
            lblTarget.Text = "No recent projects yet. Click New project or Existing project to get started.";
            return;
        }
        lblTarget.Text = "Select a recent project, open an existing one, or create a new one.";
    }

    private void rtfNotes_TextChanged(object? sender, EventArgs eventArgs)
    {
        if (_loadingNotes) return;
        _notesDirty = true;
    }

    /// <summary>
    /// _uiReady is set first so the sizing calls below and the events they raise do their work. A
    /// hosted control drops its minimum sizes to 25 pixels so it can shrink in a pane; a standalone
    /// one restores and clamps its window. The second DockRecentList runs after pending layout. The
    /// message server starts unless the control is hosted while a process named AI_BUDDY is
    /// running.
    /// </summary>
    private void StartUi()
    {
        _uiReady = true;
        if (HostedInTab)
        {
            AutoScroll = false;
            AutoScrollMinSize = Size.Empty;
            MinimumSize = Size.Empty;
            MaximumSize = Size.Empty;
            try
            {
                splitWork.Panel1MinSize = 25;
                splitMain.Panel1MinSize = 25;
                splitMain.Panel2MinSize = 25;
            }
            catch (Exception)
            {
            }
            SetStyle(ControlStyles.ResizeRedraw, true);
            UpdateStyles();
        }
        else
        {
            CapMinimumSizeToScreen();
            RestoreWindowBounds();
            ClampWindowToWorkingArea();
        }
        FitLaunchRows();
        FitSplitterToHeight();
        DockTabsToForm();
        RestoreRecentSplitter();
        DockRecentList();
        SizeRecentColumns();
        if (IsHandleCreated) BeginInvoke(new Action(DockRecentList));
        UpdateLaunchButtons();
        _setupTab.ChecksFinished += SetupTab_ChecksFinished;
        _setupTab.RefreshChecks();
        RulesSync.StartOnLaunch(_providers);
        if (!HostedInTab || Process.GetProcessesByName("AI_BUDDY").Length == 0) _messageServer.Start();
    }

    /// <summary>
    /// The offer to install missing tools is made only once ever: SetupOffered is saved before
    /// asking. Declining switches to the Setup tab instead.
    /// </summary>
    private void SetupTab_ChecksFinished(List<SetupCheck> checks)
    {
        UpdateLaunchButtons();
        if (_settings.SetupOffered) return;
        _settings.SetupOffered = true;
        _settings.Save();
        List<SetupCheck> missing = checks.Where(check => check.CountsAsMissingTool && check.ActionScript != null).ToList();
        if (missing.Count == 0) return;
        string list = string.Join("\n", missing.Select(check => "  " + check.Label));
        if (BigDialog.AskYesNo(this, "These tools are not installed yet:\n" + list + "\n\nInstall them now?\nOne PowerShell window will run the installs in order.", RevisionHistory.TitleBar))
        {
            _setupTab.RunScriptsInOneWindow(missing);
            return;
        }
        tabsMain.SelectedTab = _setupTab;
    }

    /// <summary>
    /// A hosted control does the fuller FitToHostPane; a standalone one refits only the launcher
    /// and docking.
    /// </summary>
    protected override void OnResize(EventArgs eventArgs)
    {
        base.OnResize(eventArgs);
        if (!_uiReady) return;
        if (HostedInTab)
        {
            FitToHostPane();
            return;
        }
        FitLaunchRows();
        FitSplitterToHeight();
        DockTabsToForm();
    }

    /// <summary>
    /// Lowers splitMain's minimums when the height no longer fits them, then refits every part and
    /// each console, and repaints at once.
    /// </summary>
    public void FitToHostPane()
    {
        if (_fittingHost) return;
        if (!_uiReady) return;
        _fittingHost = true;
        try
        {
            int usable = ClientSize.Height - splitMain.SplitterWidth;
            if (usable > 160) ShrinkSplitMins(splitMain, usable, 80);
            FitLaunchRows();
            FitSplitterToHeight();
            DockTabsToForm();
            DockRecentList();
            FitOpenSessions();
            Invalidate(true);
            Update();
        }
        finally
        {
            _fittingHost = false;
        }
    }

    private void FitOpenSessions()
    {
        foreach (ConsoleSessionHost session in _openSessions) session.FitToHost();
    }

    protected override void OnDpiChangedAfterParent(EventArgs eventArgs)
    {
        base.OnDpiChangedAfterParent(eventArgs);
        FitLaunchRows();
        DockTabsToForm();
        DockRecentList();
    }

    /// <summary>
    /// Keeps MinimumSize within the screen's working area; working areas under 320 by 240 are left
    /// alone.
    /// </summary>
    private void CapMinimumSizeToScreen()
    {
        Rectangle area = Screen.FromControl(this).WorkingArea;
        if (area.Width < 320 || area.Height < 240) return;
        int width = Math.Min(MinimumSize.Width, area.Width);
        int height = Math.Min(MinimumSize.Height, area.Height);
        MinimumSize = new Size(width, height);
    }

    /// <summary>
    /// Shrinks the window to the working area, then slides it inside. On a 1920-wide area, a window
    /// at left 1500 and 800 wide moves to left 1120.
    /// </summary>
    private void ClampWindowToWorkingArea()
    {
        Form? form = HostWindow;
        if (form == null || form.WindowState != FormWindowState.Normal) return;
        Rectangle area = Screen.FromControl(this).WorkingArea;
        if (area.Width < 320 || area.Height < 240) return;
        int width = Math.Min(form.Width, area.Width);
        int height = Math.Min(form.Height, area.Height);
        int left = form.Left;
        int top = form.Top;
        if (left < area.Left) left = area.Left;
        if (top < area.Top) top = area.Top;
        if (left + width > area.Right) left = area.Right - width;
        if (top + height > area.Bottom) top = area.Bottom - height;
        form.Bounds = new Rectangle(left, top, width, height);
    }

    /// <summary>
    /// When both minimums fit, it only lifts a lower minimum under 25 up to 25. When they do not,
    /// the lower pane gets two thirds: usable 300 gives lower 200 and upper 100, so minimums of 180
    /// and 340 drop to 100 and 200.
    /// </summary>
    private void FitSplitterToHeight()
    {
        int usable = splitMain.Height - splitMain.SplitterWidth;
        if (usable < 50) return;
        int panel1Min = splitMain.Panel1MinSize;
        int panel2Min = splitMain.Panel2MinSize;
        int lowerFloor = 25;
        if (panel1Min + panel2Min <= usable)
        {
            if (panel2Min >= lowerFloor) return;
            if (panel1Min + lowerFloor > usable) return;
            try
            {
                splitMain.Panel2MinSize = lowerFloor;
            }
            catch (Exception)
            {
            }
            return;
        }
        int lower = Math.Max(lowerFloor, usable * 2 / 3);
        if (lower > usable - 25) lower = Math.Max(25, usable - 25);
        int upper = Math.Max(25, usable - lower);
        if (upper + lower > usable) upper = 25;
        try
        {
            if (upper < panel1Min) splitMain.Panel1MinSize = upper;
            if (lower < panel2Min) splitMain.Panel2MinSize = lower;
        }
        catch (Exception)
        {
        }
    }

    private void splitMain_SplitterMoved(object? sender, SplitterEventArgs eventArgs)
    {
        CancelDateHover();
        DockRecentList();
        SizeRecentColumns();
        if (HostedInTab) Invalidate(true);
    }

    /// <summary>
    /// The saved distance is clamped to what the current height allows: at 1008 high, a 14-pixel
    /// splitter and a lower minimum of 340, the largest distance is 654.
    /// </summary>
    private void RestoreRecentSplitter()
    {
        int distance = _settings.RecentSplitterDistance;
        if (distance < splitMain.Panel1MinSize) return;
        if (splitMain.Height <= 0) return;
        int maxDistance = splitMain.Height - splitMain.SplitterWidth - splitMain.Panel2MinSize;
        if (maxDistance < splitMain.Panel1MinSize) return;
        if (distance > maxDistance) distance = maxDistance;
        try
        {
            splitMain.SplitterDistance = distance;
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// SOP shortcuts come first while that tab is shown. Alt+F4 and the Ctrl+Tab pair always go to
    /// normal handling, as do keys with no shown console, with a terminal-based console, or with
    /// focus in a text box or combo box. Only key-down messages are forwarded, and a key the
    /// console does not take gets normal handling.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message message, Keys keyData)
    {
        if (tabsMain.SelectedTab == _sopTab)
        {
            if (keyData == (Keys.Control | Keys.S))
            {
                SaveSopFromEditor();
                return true;
            }
            if (keyData == (Keys.Control | Keys.F))
            {
                _txtSopFind?.Focus();
                _txtSopFind?.SelectAll();
                return true;
            }
            if (keyData == Keys.F3)
            {
                FindNextSop();
                return true;
            }
        }
        if (keyData == (Keys.Alt | Keys.F4)) return base.ProcessCmdKey(ref message, keyData);
        if (keyData == (Keys.Control | Keys.Tab)) return base.ProcessCmdKey(ref message, keyData);
        if (keyData == (Keys.Control | Keys.Shift | Keys.Tab)) return base.ProcessCmdKey(ref message, keyData);
        ConsoleSessionHost? shown = ShownConsole();
        if (shown == null) return base.ProcessCmdKey(ref message, keyData);
        if (shown.UsesTerminal) return base.ProcessCmdKey(ref message, keyData);
        Control? active = ActiveControl;
        if (active is TextBoxBase || active is ComboBox) return base.ProcessCmdKey(ref message, keyData);
        if (message.Msg != WmKeyDown && message.Msg != WmSysKeyDown) return base.ProcessCmdKey(ref message, keyData);
        return shown.ForwardKey(keyData) || base.ProcessCmdKey(ref message, keyData);
    }

    /// <summary>
    /// Teardown for a hosted control: hooks go first so no more keys or clicks arrive, then the
    /// message server, chat watchers and consoles, and notes are saved last. Settings and window
    /// bounds are not saved here.
    /// </summary>
    public void Shutdown()
    {
        ConsoleKeyHook.Remove();
        GuestMouseHook.Remove();
        _messageServer.Dispose();
        foreach (ChatWatcher watcher in _chatWatchers.Values) watcher.Dispose();
        foreach (ConsoleSessionHost session in _openSessions.ToArray()) session.CloseCapturedSession();
        SaveCurrentNotes();
    }

    /// <summary>
    /// Each check can cancel the close before anything is torn down: unsaved SOP, empty Next
    /// Session goals, then each unsaved editor. Only after all pass does teardown run, followed by
    /// saving the window bounds and splitter position.
    /// </summary>
    private void MainForm_FormClosing(object? sender, FormClosingEventArgs eventArgs)
    {
        CancelDateHover();
        if (HostedInTab)
        {
            Shutdown();
            return;
        }
        if (!PromptSaveDirtySop())
        {
            eventArgs.Cancel = true;
            return;
        }
        if (!ConfirmNextSessionGoals())
        {
            eventArgs.Cancel = true;
            return;
        }
        foreach (FileEditorTab editor in _editors.ToArray())
        {
            if (!editor.ConfirmClose())
            {
                eventArgs.Cancel = true;
                return;
            }
        }
        ConsoleKeyHook.Remove();
        GuestMouseHook.Remove();
        _messageServer.Dispose();
        foreach (ChatWatcher watcher in _chatWatchers.Values) watcher.Dispose();
        foreach (ConsoleSessionHost session in _openSessions.ToArray()) session.CloseCapturedSession();
        SaveCurrentNotes();
        RememberWindowBounds();
        _settings.RecentSplitterDistance = splitMain.SplitterDistance;
        _settings.Save();
    }

    /// <summary>
    /// Asks only when the notes of a real folder were edited or saved this run and their Next
    /// Session part is empty. Yes cancels the close and puts the caret just after "Next Session:".
    /// </summary>
    private bool ConfirmNextSessionGoals()
    {
        if (string.IsNullOrWhiteSpace(_notesFolder)) return true;
        if (!_notesDirty && !SessionNotes.SavedThisRun(_notesFolder)) return true;
        if (!SessionNotes.NextSessionIsEmpty(rtfNotes.Text)) return true;
        string projectName = Path.GetFileName(_notesFolder.TrimEnd('\\', '/'));
        if (!BigDialog.AskYesNo(this, "Next Session goals are empty for " + projectName + ".\nWrite them before closing?", RevisionHistory.TitleBar))
            return true;
        tabsMain.SelectedTab = tabLauncher;
        int goals = rtfNotes.Text.IndexOf("Next Session:", StringComparison.OrdinalIgnoreCase);
        rtfNotes.Focus();
        if (goals >= 0) rtfNotes.Select(goals + "Next Session:".Length, 0);
        return false;
    }

    /// <summary>
    /// RestoreBounds is used when maximized or minimized so the normal size is kept; a minimized
    /// window is remembered as normal.
    /// </summary>
    private void RememberWindowBounds()
    {
        Form? form = HostWindow;
        if (form == null) return;
        Rectangle bounds = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
        _settings.WindowLeft = bounds.Left;
        _settings.WindowTop = bounds.Top;
        _settings.WindowWidth = bounds.Width;
        _settings.WindowHeight = bounds.Height;
        if (form.WindowState == FormWindowState.Minimized)
        {
            _settings.WindowState = (int)FormWindowState.Normal;
            return;
        }
        _settings.WindowState = (int)form.WindowState;
    }

    /// <summary>
    /// Saved bounds smaller than MinimumSize or touching no screen's working area are ignored,
    /// leaving the default placement.
    /// </summary>
    private void RestoreWindowBounds()
    {
        if (_settings.WindowWidth < MinimumSize.Width) return;
        if (_settings.WindowHeight < MinimumSize.Height) return;
        Rectangle bounds = new(_settings.WindowLeft, _settings.WindowTop, _settings.WindowWidth, _settings.WindowHeight);
        if (!WindowBoundsAreOnAScreen(bounds)) return;
        Form? form = HostWindow;
        if (form == null) return;
        try
        {
            form.StartPosition = FormStartPosition.Manual;
            form.Bounds = bounds;
            if (_settings.WindowState == (int)FormWindowState.Maximized) form.WindowState = FormWindowState.Maximized;
        }
        catch (Exception)
        {
        }
    }

    private static bool WindowBoundsAreOnAScreen(Rectangle bounds)
    {
        foreach (Screen screen in Screen.AllScreens)
        {
            if (screen.WorkingArea.IntersectsWith(bounds)) return true;
        }
        return false;
    }

    /// <summary>
    /// Shows the template and detaches from any folder, so a later save has nowhere to write until
    /// a folder is chosen.
    /// </summary>
    private void ShowTemplateNotes()
    {
        _loadingNotes = true;
        SessionNotes.LoadTemplate(rtfNotes);
        _loadingNotes = false;
        _notesFolder = null;
        _notesDirty = false;
    }

    private void LoadNotesFor(string projectFolder)
    {
        _loadingNotes = true;
        SessionNotes.LoadInto(rtfNotes, projectFolder);
        _loadingNotes = false;
        _notesFolder = projectFolder;
        _notesDirty = false;
    }

    /// <summary>
    /// Writes only edited notes to an existing folder. A failed save is shown and gives false, so
    /// the caller keeps the editor's text; the dirty flag stays set, so a later save tries again.
    /// </summary>
    private bool SaveCurrentNotes()
    {
        if (!_notesDirty) return true;
        if (string.IsNullOrWhiteSpace(_notesFolder) || !Directory.Exists(_notesFolder)) return true;
        try
        {
            SessionNotes.SaveFrom(rtfNotes, _notesFolder);
            _notesDirty = false;
            return true;
        }
        catch (Exception ex)
        {
            BigDialog.Show(this, "Could not save session notes:\n" + ex.Message, RevisionHistory.TitleBar);
            return false;
        }
    }

    /// <summary>
    /// A console is on screen when its tab is selected in tabsMain, or selected inside a group
    /// whose page is selected in tabsMain.
    /// </summary>
    private bool IsSessionShown(ConsoleSessionHost session)
    {
        TabPage page = session.TabPage;
        if (page.Parent is not TabControl tabs || tabs.SelectedTab != page) return false;
        if (tabs == tabsMain) return true;
        return tabs.Parent is TabPage groupPage && tabsMain.SelectedTab == groupPage;
    }

    private void RefreshGuestVisibility()
    {
        foreach (ConsoleSessionHost session in _openSessions) session.SetGuestVisible(IsSessionShown(session));
    }

    /// <summary>
    /// For a group page, the page selected inside it; the group page itself when nothing inside is
    /// selected.
    /// </summary>
    private TabPage? SelectedLeafPage()
    {
        TabPage? selected = tabsMain.SelectedTab;
        if (selected != null && selected.Name == GroupPageName)
        {
            TabControl? inner = InnerTabs(selected);
            if (inner != null) return inner.SelectedTab ?? selected;
        }
        return selected;
    }

    private static TabControl? InnerTabs(TabPage groupPage)
    {
        return groupPage.Controls.OfType<TabControl>().FirstOrDefault();
    }

    /// <summary>
    /// Returns the master folder key for a group page or for any page directly inside its inner
    /// tabs; null elsewhere.
    /// </summary>
    private string? GroupFolderOf(TabPage page)
    {
        foreach (KeyValuePair<string, TabPage> group in _groups)
        {
            if (group.Value == page) return group.Key;
            TabControl? inner = InnerTabs(group.Value);
            if (inner != null && inner.TabPages.Contains(page)) return group.Key;
        }
        return null;
    }

    private string? LauncherFolderForSettings()
    {
        if (_launchNewProject || ShouldCreateNewProject()) return null;
        if (lstRecent.SelectedItems.Count <= 0) return null;
        return (string)lstRecent.SelectedItems[0].Tag;
    }

    /// <summary>
    /// The button names the manager by short name, else the raw settings value, else "?". A master
    /// shows how many child projects open with it in one tab.
    /// </summary>
    private void UpdateOpenProjectButton()
    {
        if (_btnOpenProject == null) return;
        ProjectSettings? settings = ProjectSettings.Load(LauncherFolderForSettings());
        if (settings == null)
        {
            _btnOpenProject.Text = "No Project_AI_Settings.md here: use the AI buttons below";
            _btnOpenProject.Enabled = false;
            return;
        }
        string managerName = ProviderById(settings.Manager)?.ShortName ?? settings.Manager ?? "?";
        _btnOpenProject.Enabled = true;
        _btnOpenProject.Text = settings.IsMaster
            ? "Open " + settings.Name + ": " + managerName + " + " + settings.Children.Count + " projects in one tab"
            : "Open " + settings.Name + " with " + managerName + " (engineering manager)";
    }

    /// <summary>
    /// A plain project launches its manager AI like a launch button; a master opens the whole
    /// group.
    /// </summary>
    private void btnOpenProject_Click(object? sender, EventArgs eventArgs)
    {
        string? folder = LauncherFolderForSettings();
        ProjectSettings? settings = ProjectSettings.Load(folder);
        if (folder == null || settings == null) return;
        if (!settings.IsMaster)
        {
            IAiProvider? manager = ProviderById(settings.Manager);
            if (manager == null)
            {
                BigDialog.Show(this, "Engineering manager '" + settings.Manager + "' in Project_AI_Settings.md is not an AI AI_BUDDY knows.", RevisionHistory.TitleBar);
                return;
            }
            LaunchOrInstall(manager, false);
            return;
        }
        OpenMasterProject(settings);
    }

    /// <summary>
    /// A child uses its own settings' manager, then its fallback provider, then the last used
    /// provider.
    /// </summary>
    private IAiProvider? SoloProviderFor(string folder, string fallback)
    {
        return ProviderById(ProjectSettings.Load(folder)?.Manager)
            ?? ProviderById(fallback)
            ?? ProviderById(_settings.LastProviderId);
    }

    /// <summary>
    /// An open group is only brought forward. Otherwise the plan is the manager in the master
    /// folder plus one AI per existing child folder; entries missing a program or key are dropped
    /// and listed, and the user decides whether to open the rest. Folders already open for the same
    /// provider are skipped and stay in their current tab.
    /// </summary>
    private void OpenMasterProject(ProjectSettings master)
    {
        if (_groups.TryGetValue(master.Folder, out TabPage? openGroup) && tabsMain.TabPages.Contains(openGroup))
        {
            tabsMain.SelectedTab = openGroup;
            return;
        }
        List<(IAiProvider Provider, string Folder)> planned = new();
        List<string> problems = new();
        IAiProvider? manager = ProviderById(master.Manager);
        if (manager == null)
            problems.Add(master.Name + ": engineering manager '" + master.Manager + "' is unknown");
        else
            planned.Add((manager, master.Folder));
        foreach (ProjectChild child in master.Children)
        {
            if (!Directory.Exists(child.Folder))
            {
                problems.Add(ProjectSettings.NameOf(child.Folder) + ": folder not found");
                continue;
            }
            IAiProvider? childProvider = SoloProviderFor(child.Folder, child.FallbackProvider);
            if (childProvider == null)
                problems.Add(ProjectSettings.NameOf(child.Folder) + ": no AI set");
            else
                planned.Add((childProvider, child.Folder));
        }
        // Iterates a copy because failing entries are removed from planned inside the loop.
        foreach ((IAiProvider provider, string folder) in planned.ToArray())
        {
            if (provider.FindExecutable() == null)
                problems.Add(ProjectSettings.NameOf(folder) + ": " + provider.DisplayName + " is not installed");
            else if (provider.ApiKeyRequired && !ProviderKeys.Has(provider.Id))
                problems.Add(ProjectSettings.NameOf(folder) + ": " + provider.ApiKeyName + " not set");
            else
                continue;
            planned.Remove((provider, folder));
        }
        if (problems.Count > 0 && !BigDialog.AskYesNo(this, "Some tabs cannot open:\n" + string.Join("\n", problems) + "\n\nOpen the rest?", RevisionHistory.TitleBar))
            return;
        SaveNotesBeforeLaunch(master.Folder);
        _settings.RememberFolder(master.Folder);
        _settings.Save();
        TabPage groupPage = new(master.Name) { Name = GroupPageName, Padding = new Padding(0), UseVisualStyleBackColor = true };
        TabControl inner = new() { Name = "tabsGroup", Dock = DockStyle.Fill, Font = tabsMain.Font };
        inner.SelectedIndexChanged += (_, _) =>
        {
            RefreshGuestVisibility();
            UpdateCloseTabButton();
        };
        inner.MouseDown += innerTabs_MouseDown;
        groupPage.Controls.Add(inner);
        tabsMain.TabPages.Add(groupPage);
        _groups[master.Folder] = groupPage;
        tabsMain.SelectedTab = groupPage;
        UiStyle.ApplyTo(groupPage);
        // Only the first tab opened is selected; the others open in the background with their
        // handles forced by OpenSessionTab.
        bool selectFirst = true;
        foreach ((IAiProvider provider, string folder) in planned)
        {
            if (FindOpenSession(folder, provider) != null) continue;
            try
            {
                int id = ++_nextSessionId;
                string tabLabel = ProjectSettings.NameOf(folder) + " · " + provider.ShortName;
                ConsoleLaunch launch = ConsoleLaunch.Start(provider, folder, null, SelectedFontPoints(), id, tabLabel, _settings.IsTrusted(folder), _settings.TrustedFolders);
                OpenSessionTab(launch, selectFirst, inner);
                selectFirst = false;
            }
            catch (Exception ex)
            {
                AppLog.Write("messages-log.txt", "open " + folder + " fail " + ex.Message);
            }
        }
        // The chat tab is added after the consoles and lists the chat names of the group's live
        // sessions each time it asks.
        ChatTab chat = new(master.ChatPath, () => SessionsIn(inner).Select(session => TeamChat.ChatNameFor(session, master.Folder)));
        inner.TabPages.Add(chat);
        EnsureChatWatcher(master.ChatPath, chat);
        PopulateRecentList(master.Folder);
        string managerName = manager?.Id ?? "the engineering manager";
        // One kickoff message is posted to the chat as AI_BUDDY to "all" 20 seconds after the
        // group opens; the timer stops and disposes itself on the first tick.
        System.Windows.Forms.Timer kickoffTimer = new() { Interval = 20000 };
        kickoffTimer.Tick += (_, _) =>
        {
            kickoffTimer.Stop();
            kickoffTimer.Dispose();
            try
            {
                TeamChat.Append(master.ChatPath, "AI_BUDDY", "all", TeamChat.KickoffText(master, managerName));
            }
            catch (Exception ex)
            {
                AppLog.Write("messages-log.txt", "kickoff fail " + ex.Message);
            }
        };
        kickoffTimer.Start();
    }

    /// <summary>
    /// Saves the editor notes into the folder only when they already belong to it or no folder is
    /// loaded, so the template becomes that folder's notes; other folders' notes are left
    /// untouched.
    /// </summary>
    private void SaveNotesBeforeLaunch(string folder)
    {
        try
        {
            if (string.Equals(_notesFolder, folder, StringComparison.OrdinalIgnoreCase) || _notesFolder == null)
            {
                SessionNotes.SaveFrom(rtfNotes, folder);
                _notesFolder = folder;
                _notesDirty = false;
            }
        }
        catch (Exception ex)
        {
            BigDialog.Show(this, "Could not save session notes:\n" + ex.Message, RevisionHistory.TitleBar);
        }
    }

    private IEnumerable<ConsoleSessionHost> SessionsIn(TabControl inner)
    {
        return _openSessions.Where(session => session.IsAlive && inner.TabPages.Contains(session.TabPage)).ToList();
    }

    /// <summary>
    /// Middle-click on a tab inside a group; chat tabs are ignored by CloseSessionTab.
    /// </summary>
    private void innerTabs_MouseDown(object? sender, MouseEventArgs eventArgs)
    {
        if (eventArgs.Button != MouseButtons.Middle || sender is not TabControl tabs) return;
        for (int index = 0; index < tabs.TabCount; index++)
        {
            if (!tabs.GetTabRect(index).Contains(eventArgs.Location)) continue;
            CloseSessionTab(tabs.TabPages[index]);
            return;
        }
    }

    /// <summary>
    /// Asks only when live AI tabs remain. _closingGroup stops RemoveEmptyGroup from closing this
    /// group again as its pages go. The master folder is read before the group leaves _groups, and
    /// the chat watcher is removed under the same full path ChatPathFor builds.
    /// </summary>
    private void CloseGroup(TabPage groupPage)
    {
        TabControl? inner = InnerTabs(groupPage);
        int sessionCount = inner == null ? 0 : SessionsIn(inner).Count();
        if (sessionCount > 0 && !BigDialog.AskYesNo(this, "Close " + groupPage.Text + " and its " + sessionCount + " AI tabs?", RevisionHistory.TitleBar))
            return;
        _closingGroup = true;
        try
        {
            if (inner != null)
            {
                foreach (TabPage page in inner.TabPages.Cast<TabPage>().ToArray()) RemoveLeafPage(page);
            }
        }
        finally
        {
            _closingGroup = false;
        }
        string? folder = GroupFolderOf(groupPage);
        if (folder != null)
        {
            _groups.Remove(folder);
            string chatPath = Path.GetFullPath(Path.Combine(folder, ProjectSettings.Load(folder)?.ChatFile ?? "AI_CHAT.md"));
            if (_chatWatchers.Remove(chatPath, out ChatWatcher? watcher)) watcher.Dispose();
        }
        if (tabsMain.TabPages.Contains(groupPage)) tabsMain.TabPages.Remove(groupPage);
        groupPage.Dispose();
        UpdateCloseTabButton();
    }

    /// <summary>
    /// Closes and forgets the page's console, if any, with SessionClosed unhooked first, removes an
    /// editor from _editors, then disposes the page and closes a group left with only chat tabs.
    /// </summary>
    private void RemoveLeafPage(TabPage page)
    {
        ConsoleSessionHost? session = _openSessions.FirstOrDefault(candidate => candidate.TabPage == page);
        if (session != null)
        {
            session.SessionClosed -= Host_SessionClosed;
            session.CloseCapturedSession();
            _openSessions.Remove(session);
            if (!session.IsDisposed) session.Dispose();
        }
        if (page is FileEditorTab editor) _editors.Remove(editor);
        TabControl? parentTabs = page.Parent as TabControl;
        parentTabs?.TabPages.Remove(page);
        page.Dispose();
        RemoveEmptyGroup(parentTabs);
    }

    /// <summary>
    /// A group closes once nothing but chat tabs is left; with no live sessions, CloseGroup does
    /// not ask first.
    /// </summary>
    private void RemoveEmptyGroup(TabControl? parent)
    {
        if (_closingGroup || parent == null || parent == tabsMain) return;
        if (parent.Parent is not TabPage groupPage) return;
        if (parent.TabPages.Cast<TabPage>().Any(page => page is not ChatTab)) return;
        CloseGroup(groupPage);
    }

    /// <summary>
    /// One tab per full path; an editor is reused only while its tab is still in tabsMain. A
    /// missing file is opened with an empty template so the editor treats it as new.
    /// </summary>
    private void OpenEditor(string path, string title, string? template)
    {
        string fullPath = Path.GetFullPath(path);
        FileEditorTab? existing = _editors.FirstOrDefault(editor =>
            string.Equals(editor.FilePath, fullPath, StringComparison.OrdinalIgnoreCase));
        if (existing != null && tabsMain.TabPages.Contains(existing))
        {
            tabsMain.SelectedTab = existing;
            existing.FocusEditor();
            return;
        }
        FileEditorTab tab = new(fullPath, title, template ?? (File.Exists(fullPath) ? null : string.Empty));
        _editors.Add(tab);
        tabsMain.TabPages.Add(tab);
        tabsMain.SelectedTab = tab;
        tab.FocusEditor();
        UpdateCloseTabButton();
    }

    /// <summary>
    /// Builds the SOP menu in sections: the master project's files when the leaf is in a group or
    /// the project names a master, the shown provider's home rules, the project's own files unless
    /// the project is that master, then every distinct home rules path with all providers sharing
    /// it. It opens under the button.
    /// </summary>
    private void ShowSopMenu()
    {
        ContextMenuStrip menu = new() { Font = UiStyle.Text };
        TabPage? leaf = SelectedLeafPage();
        ConsoleSessionHost? session = _openSessions.FirstOrDefault(candidate => candidate.TabPage == leaf);
        string? projectFolder = session?.FolderPath ?? CurrentProjectFolder();
        string? masterFolder = leaf == null ? null : GroupFolderOf(leaf);
        ProjectSettings? settings = ProjectSettings.Load(projectFolder);
        if (masterFolder == null) masterFolder = settings?.MasterFolder;
        if (settings != null && settings.IsMaster) masterFolder = settings.Folder;
        if (masterFolder != null && Directory.Exists(masterFolder))
        {
            string masterName = ProjectSettings.NameOf(masterFolder);
            AddEditorItem(menu, "Master SOP - " + masterName, Path.Combine(masterFolder, "docs", "SOP.txt"), "SOP " + masterName);
            AddEditorItem(menu, "Master AGENTS.md - " + masterName, Path.Combine(masterFolder, "AGENTS.md"), "AGENTS " + masterName);
            AddEditorItem(menu, "Master Project_AI_Settings.md", ProjectSettings.FilePath(masterFolder), "Settings " + masterName);
            menu.Items.Add(new ToolStripSeparator());
        }
        if (session != null)
        {
            string? homeRules = session.Provider.HomeRulesPath;
            if (homeRules != null)
            {
                AddEditorItem(menu, session.Provider.ShortName + " global SOP", homeRules, session.Provider.ShortName + " global SOP");
                menu.Items.Add(new ToolStripSeparator());
            }
        }
        if (projectFolder != null && Directory.Exists(projectFolder)
            && !string.Equals(projectFolder, masterFolder, StringComparison.OrdinalIgnoreCase))
        {
            string projectName = ProjectSettings.NameOf(projectFolder);
            AddEditorItem(menu, "Project SOP - " + projectName, Path.Combine(projectFolder, "docs", "SOP.txt"), "SOP " + projectName);
            AddEditorItem(menu, "Project AGENTS.md - " + projectName, Path.Combine(projectFolder, "AGENTS.md"), "AGENTS " + projectName);
            AddEditorItem(menu, "Project_AI_Settings.md - " + projectName, ProjectSettings.FilePath(projectFolder), "Settings " + projectName);
            menu.Items.Add(new ToolStripSeparator());
        }
        ToolStripMenuItem allSops = new("All AI global SOPs");
        IEnumerable<string> rulesPaths = _providers
            .Select(provider => provider.HomeRulesPath)
            .Where(rulesPath => rulesPath != null)
            .Distinct(StringComparer.OrdinalIgnoreCase);
        foreach (string path in rulesPaths)
        {
            string owners = string.Join(", ", _providers
                .Where(provider => string.Equals(provider.HomeRulesPath, path, StringComparison.OrdinalIgnoreCase))
                .Select(provider => provider.ShortName));
            ToolStripMenuItem item = new(owners + " - " + path);
            item.Click += (_, _) => OpenEditor(path, owners + " global SOP", null);
            allSops.DropDownItems.Add(item);
        }
        menu.Items.Add(allSops);
        // Disposed once closed, after a clicked item's handler has run.
        menu.Closed += (_, _) => BeginInvoke(new Action(menu.Dispose));
        menu.Show(btnViewSop, new Point(0, btnViewSop.Height));
    }

    /// <summary>
    /// Marks files that do not exist yet with "(new)"; opening one creates an empty editor for it.
    /// </summary>
    private void AddEditorItem(ContextMenuStrip menu, string text, string path, string title)
    {
        ToolStripMenuItem item = new(text + (File.Exists(path) ? string.Empty : "  (new)"));
        item.Click += (_, _) => OpenEditor(path, title, null);
        menu.Items.Add(item);
    }

    /// <summary>
    /// One pending wait from WaitForAnswer. DeliverToWaiter removes it and completes Done;
    /// RunContinuationsAsynchronously keeps the awaiting code from running inline inside that
    /// TrySetResult call.
    /// </summary>
    private sealed class ChatWaiter
    {
        /// <summary>
        /// Full chat file path and the waiting tab's chat name; DeliverToWaiter compares both
        /// ignoring case.
        /// </summary>
        public required string ChatPath { get; init; }
        public required string ChatName { get; init; }
        /// <summary>
        /// Sender to wait for, or null to accept a message from anyone.
        /// </summary>
        public string? From { get; init; }
        public TaskCompletionSource<ChatMessage> Done { get; } =
            new(TaskCreationOptions.RunContinuationsAsynchronously);
    }
}
