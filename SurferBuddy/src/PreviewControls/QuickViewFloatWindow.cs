/*
 * QuickViewFloatWindow gives one preview page its own top-level window and passes its drawing,
 * clicks, keys and menu requests on to the QuickViewPanel that created it. QuickViewTabDrag
 * installs an application-wide message filter when a tab drag starts. It watches mouse moves and
 * the left-button release, tears the page into a float window once the cursor leaves a 10-pixel
 * dead zone and the source strip, and then moves that window with the cursor. On release over the
 * home strip it asks the panel to dock the window back. A float window that closes without
 * ReleasePage having been called asks the panel to remove its page, so a redock must release the
 * page before the window closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SurferBuddy.PreviewControls
{
    // Floating preview window holding a torn-off preview tab. Drop its tab onto the
    // main window's tab strip to dock it back next to QUICK VIEW.
    public class QuickViewFloatWindow : Form
    {
        /// <summary>
        /// Every tab operation (drawing, tearing, removing, docking, the redock menu) is delegated
        /// to this panel.
        /// </summary>
        private readonly QuickViewPanel home;
        private readonly TabControl tabs;
        private Form ownerForm;
        private CustomTools.PreviewTabPage page;
        /// <summary>
        /// Once ReleasePage sets this, closing the window no longer removes the page, and the
        /// owner's closing no longer closes this window.
        /// </summary>
        private bool released;

        public CustomTools.PreviewTabPage Page
        {
            get { return page; }
        }

        /// <summary>
        /// Set at the start of OnFormClosing and never cleared.
        /// </summary>
        public bool IsClosing { get; private set; }

        public QuickViewFloatWindow(QuickViewPanel homePanel, CustomTools.PreviewTabPage previewPage)
        {
            home = homePanel;
            Text = TitleFor(previewPage);
            ShowInTaskbar = true;
            StartPosition = FormStartPosition.Manual;
            MinimumSize = new Size(360, 280);
            Font = homePanel.Font;

            tabs = new TabControl();
            tabs.Name = "floatTabs";
            tabs.Dock = DockStyle.Fill;
            tabs.DrawMode = TabDrawMode.OwnerDrawFixed;
            tabs.Font = homePanel.Font;
            tabs.DrawItem += FloatTabs_DrawItem;
            tabs.MouseDown += FloatTabs_MouseDown;
            tabs.MouseClick += FloatTabs_MouseClick;
            tabs.MouseUp += FloatTabs_MouseUp;
            tabs.KeyUp += FloatTabs_KeyUp;
            Controls.Add(tabs);
            // Mono moves a page's window only into a strip whose own window exists already, so
            // the window and its strip are made before the page comes.
            CreateHandle();
            // Reading Handle makes the strip create its own window now, before TakePage moves the
            // page in.
            IntPtr stripWindow = tabs.Handle;
            TakePage(previewPage);
        }

        /// <summary>
        /// The source file's name wins; otherwise the trimmed tab text is used; otherwise "Quick
        /// View" is used. A path such as "C:\docs\a.txt" gives "a.txt". A path ending in a
        /// separator has no file name, so the tab text is tried next. Text that is only spaces
        /// gives "Quick View".
        /// </summary>
        public static string TitleFor(CustomTools.PreviewTabPage previewPage)
        {
            if (previewPage != null && !string.IsNullOrEmpty(previewPage.SOURCEFILEPATH))
            {
                string file = Path.GetFileName(previewPage.SOURCEFILEPATH);
                if (!string.IsNullOrEmpty(file))
                {
                    return file;
                }
            }
            if (previewPage == null || previewPage.Text == null)
            {
                return "Quick View";
            }
            string label = previewPage.Text.Trim();
            return label.Length == 0 ? "Quick View" : label;
        }

        /// <summary>
        /// The page is first taken out of whatever TabControl holds it, so it never sits in two
        /// strips. The window title then follows the new page.
        /// </summary>
        public void TakePage(CustomTools.PreviewTabPage previewPage)
        {
            page = previewPage;
            TabControl from = previewPage.Parent as TabControl;
            if (from != null)
            {
                from.TabPages.Remove(previewPage);
            }

            tabs.TabPages.Add(previewPage);
            tabs.SelectedTab = previewPage;
            Text = TitleFor(previewPage);
        }

        /// <summary>
        /// The flag is set before the page is removed, so a close that comes afterwards skips
        /// OnFormClosing's removal of the page.
        /// </summary>
        public void ReleasePage()
        {
            released = true;
            if (page != null && tabs.TabPages.Contains(page))
            {
                tabs.TabPages.Remove(page);
            }
            page = null;
        }

        /// <summary>
        /// The window subscribes to the owner's FormClosing so that it closes along with the owner;
        /// OnFormClosed undoes this subscription.
        /// </summary>
        public void AttachTo(Form owner)
        {
            ownerForm = owner;
            if (owner != null)
            {
                if (owner.Icon != null)
                {
                    Icon = owner.Icon;
                }
                owner.FormClosing += Owner_FormClosing;
            }

            Show();
        }

        /// <summary>
        /// The window moves so that the grabbed point of tab 0 lies under the cursor. For example,
        /// with the cursor at (500,300), the tab on screen at (220,110) and an offset of (15,8), dx
        /// is 500-235=265 and dy is 300-118=182. Nothing is done when there is no handle or no tab,
        /// because GetTabRect needs both.
        /// </summary>
        public void PlaceTabUnderCursor(Point cursor, Point offsetInTab)
        {
            if (!tabs.IsHandleCreated || tabs.TabCount == 0)
            {
                return;
            }

            Rectangle tabScreen = tabs.RectangleToScreen(tabs.GetTabRect(0));
            int dx = cursor.X - (tabScreen.Left + offsetInTab.X);
            int dy = cursor.Y - (tabScreen.Top + offsetInTab.Y);
            Location = new Point(Location.X + dx, Location.Y + dy);
        }

        private void Owner_FormClosing(object sender, FormClosingEventArgs closingArgs)
        {
            if (released || IsDisposed)
            {
                return;
            }
            Close();
        }

        protected override void OnFormClosed(FormClosedEventArgs closedArgs)
        {
            // The handler is removed so the owner's event no longer points at this closed window.
            if (ownerForm != null)
            {
                ownerForm.FormClosing -= Owner_FormClosing;
            }
            base.OnFormClosed(closedArgs);
        }

        protected override void OnFormClosing(FormClosingEventArgs closingArgs)
        {
            IsClosing = true;
            // The page is kept in carried because ReleasePage sets page to null. The panel forgets
            // this window before the page is removed, and ReleasePage runs first so the removal
            // cannot reach this path again.
            if (!released && page != null)
            {
                CustomTools.PreviewTabPage carried = page;
                home.ForgetFloat(this);
                ReleasePage();
                home.RemoveTabPage(carried);
            }
            base.OnFormClosing(closingArgs);
        }

        protected override bool ProcessCmdKey(ref Message message, Keys keyData)
        {
            // Ctrl+Shift+D docks every floating tab; returning true consumes the keystroke.
            if (keyData == (Keys.Control | Keys.Shift | Keys.D))
            {
                home.DockAllFloatingTabs();
                return true;
            }
            return base.ProcessCmdKey(ref message, keyData);
        }

        private void FloatTabs_DrawItem(object sender, DrawItemEventArgs draw)
        {
            home.DrawQuickViewTab((TabControl)sender, draw);
        }

        private void FloatTabs_MouseDown(object sender, MouseEventArgs mouse)
        {
            if (mouse.Button != MouseButtons.Left)
            {
                return;
            }
            home.BeginTabTear(tabs, mouse.Location);
        }

        private void FloatTabs_MouseClick(object sender, MouseEventArgs mouse)
        {
            if (mouse.Button != MouseButtons.Left || page == null)
            {
                return;
            }
            // Only a click on the selected tab's close glyph removes the page.
            if (!home.CloseGlyphContains(tabs, tabs.SelectedIndex, mouse.Location))
            {
                return;
            }

            home.RemoveTabPage(page);
        }

        private void FloatTabs_MouseUp(object sender, MouseEventArgs mouse)
        {
            if (mouse.Button != MouseButtons.Right)
            {
                return;
            }
            home.ShowRedockMenu(tabs, mouse.Location);
        }

        private void FloatTabs_KeyUp(object sender, KeyEventArgs key)
        {
            if (page == null)
            {
                return;
            }

            // Ctrl+W or Ctrl+F4 removes the page; the same key without Ctrl does nothing.
            if (key.KeyCode == Keys.W || key.KeyCode == Keys.F4)
            {
                if ((key.Modifiers & Keys.Control) != Keys.None)
                {
                    home.RemoveTabPage(page);
                }
            }
        }
    }

    // Drag-to-tear for preview tabs — the same feel as tearing a main-form tab off.
    // Dragging a preview tab past the click distance detaches it (its window follows
    // the cursor); dropping it on the main tab strip docks it back next to QUICK VIEW.
    internal sealed class QuickViewTabDrag : IMessageFilter
    {
        /// <summary>
        /// These are the Win32 WM_MOUSEMOVE and WM_LBUTTONUP message codes.
        /// </summary>
        private const int MouseMoveMessage = 0x0200;
        private const int LeftButtonUpMessage = 0x0202;

        private readonly QuickViewPanel home;
        private readonly TabControl source;
        private readonly CustomTools.PreviewTabPage page;
        /// <summary>
        /// This point is compared against Control.MousePosition, so it is in screen coordinates.
        /// </summary>
        private readonly Point startScreen;
        private QuickViewFloatWindow window;
        /// <summary>
        /// The cursor's position relative to the window's top-left corner at the moment of the
        /// tear, kept so that the window does not jump while it is dragged.
        /// </summary>
        private Point grabOffset;
        private bool tore;
        /// <summary>
        /// Set once the cursor passes 4 pixels. On release it arms the panel to ignore the next tab
        /// click, so the end of a drag does not count as a click.
        /// </summary>
        private bool moved;
        private bool cancelled;
        /// <summary>
        /// Prevents re-entry while Move or Finish is running.
        /// </summary>
        private bool busy;

        public QuickViewTabDrag(QuickViewPanel homePanel, TabControl sourceTabs,
                                CustomTools.PreviewTabPage previewPage, Point start)
        {
            home = homePanel;
            source = sourceTabs;
            page = previewPage;
            startScreen = start;
            Application.AddMessageFilter(this);
        }

        public void Cancel()
        {
            // A second call does nothing, so the filter is removed and EndTear is called only
            // once.
            if (cancelled)
            {
                return;
            }
            cancelled = true;
            Application.RemoveMessageFilter(this);
            home.EndTear(this);
        }

        public bool PreFilterMessage(ref Message message)
        {
            // Only mouse moves and left-button releases are handled. The method returns false in
            // every case, so messages still reach their windows.
            if (message.Msg != MouseMoveMessage && message.Msg != LeftButtonUpMessage)
            {
                return false;
            }
            if (busy || cancelled)
            {
                return false;
            }

            busy = true;
            try
            {
                Point cursor = Control.MousePosition;
                if (message.Msg == MouseMoveMessage)
                {
                    Move(cursor);
                }
                else
                {
                    Finish(cursor);
                }
            }
            catch (Exception)
            {
                // Any exception ends the drag through Cancel, which also removes the filter.
                Cancel();
            }
            finally
            {
                busy = false;
            }

            return false;
        }

        /// <summary>
        /// For example, dx=6 and dy=3 set moved but do not tear. dx=12 tears, unless the cursor is
        /// still over the source strip. If TearOff returns null, tore stays false and the next move
        /// tries again.
        /// </summary>
        private void Move(Point cursor)
        {
            int dx = Math.Abs(cursor.X - startScreen.X);
            int dy = Math.Abs(cursor.Y - startScreen.Y);
            if (dx > 4 || dy > 4)
            {
                moved = true;
            }

            if (!tore)
            {
                if (dx < 10 && dy < 10)
                {
                    return;
                }
                if (home.ScreenPointIsOnTabStrip(source, cursor))
                {
                    return;
                }
                window = home.TearOff(page, source, cursor);
                if (window == null)
                {
                    return;
                }
                tore = true;
                grabOffset = new Point(cursor.X - window.Left, cursor.Y - window.Top);
            }
            else
            {
                if (window.IsDisposed)
                {
                    return;
                }
                // The window's top-left corner is placed at the cursor minus grabOffset.
                window.Location = new Point(cursor.X - grabOffset.X, cursor.Y - grabOffset.Y);
            }
        }

        private void Finish(Point cursor)
        {
            // The filter is removed and the panel is told first, so no later message reaches this
            // drag even when the method returns early below.
            Application.RemoveMessageFilter(this);
            home.EndTear(this);

            if (moved)
            {
                home.ArmIgnoreNextTabClick();
            }

            // Only a real tear with a live window can be docked.
            if (cancelled || !tore || window == null || window.IsDisposed)
            {
                return;
            }

            // A drop anywhere else leaves the window floating where it is.
            if (home.ScreenPointIsOnHomeStrip(cursor))
            {
                home.DockFloatingPage(window);
            }
        }
    }
}
