/*
 * Hosts a tabbed browser view with a collapsible bookmark pane beside it. Each tab is a KTabPage
 * that pairs a KTabButton in buttonBar with a ChromePreview docked in container. ktabPages keeps
 * the tabs in button order, and SelectedTabIndex marks the one on show. Page events come back
 * through the ChromePreview's Tag, which points to its own KTabPage. Bookmarks are held in
 * BookMarks, shown as BookmarkItem controls in bookMarkContainer in the same order, and rewritten
 * in full to a CSV file after each add or delete. Url, HTML, SnapShot and the zoom methods forward
 * to the selected tab's ChromePreview.
 */
using AI_BUDDY;
using CustomTools;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using SurferBuddy.Controls;

namespace SurferBuddy.PreviewControls
{
    public partial class ChromeViewPanel : UserControl
    {

        public delegate void stringDelegate(string path);
        public delegate void galleryDelegate(GalleryImage image);
        public stringDelegate SendFileToUsb;
        public galleryDelegate SendToGallery;
        private string bookmarkcsvfile = frmMain.main.appDataPath + "bookmark.csv";
        public List<BookMark> BookMarks = new List<BookMark>();
        public List<KTabPage> ktabPages = new List<KTabPage>();
        Bitmap MemoryImage;
        Image CloseImage;
        CustomTools.FileTool FileTool;
        public int SelectedTabIndex = 0;
        /// <summary>
        /// The null-conditional guards only against a null entry. An index outside ktabPages still
        /// throws, because List indexing checks the range.
        /// </summary>
        public string Url
        {
            get
            {
                return ktabPages[SelectedTabIndex]?.chrome.Url;
            }
            set
            {
                ktabPages[SelectedTabIndex]?.chrome.LoadUrl(value);
            }
        }
        Point _imageLocation = new Point(13, 5);

        Point _imageHitArea = new Point(13, 2);
        public ChromePreview SelectedPage { get { return ktabPages[SelectedTabIndex].chrome;  } }
        public string HTML{
            get
            {
                return ktabPages[SelectedTabIndex]?.chrome.HTML;
            }
        }
        /// <summary>
        /// InitializeComponent has to run first, because AddTab and the bookmark methods use
        /// buttonBar, container and bookMarkContainer. The bookmark pane starts collapsed and opens
        /// only through Chrome_OnClickOpenBookmark.
        /// </summary>
        public ChromeViewPanel()
        {
            InitializeComponent();
            bookmarkcsvfile = frmMain.main.appDataPath + "/bookmark.csv";
            LoadBookmarks();
            RefreshBookmarks();
            this.bookMarkContainer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            AddTab();
            this.splitContainer.Panel2Collapsed = true;
        }
        /// <summary>
        /// Rebuilds BookMarks from the CSV and leaves it empty when the file is missing. The first
        /// line is skipped as the header that SaveBookmarks writes. Any line with fewer than three
        /// comma-separated fields is dropped. Fields past the third are ignored.
        /// </summary>
        public void LoadBookmarks()
        {
            BookMarks.Clear();
            if (!File.Exists(bookmarkcsvfile))
            {
                return;
            }
            var datas = File.ReadAllLines(bookmarkcsvfile);
            int lineIndex = 0;
            foreach (var d in datas)
            {
                if (lineIndex > 0)
                {
                    var s = d.Split(',');
                    if (s.Length < 3)
                        continue;
                    BookMark bm = new BookMark();
                    bm.text = s[0];
                    bm.url = s[1];
                    bm.favicon_url = s[2];
                    BookMarks.Add(bm);
                }
                lineIndex++;
            }
        }
        /// <summary>
        /// Returns at once, with no prompt, if the page's URL is already bookmarked. If the user
        /// cancels the prompt or leaves it empty, the page title is used instead. Commas in the
        /// text become spaces so the saved CSV line still splits into the right fields.
        /// </summary>
        public void AddBookmark(ChromePreview chromePreview)
        {
            int index = BookMarks.FindIndex(e => e.url == chromePreview.Url);
            if (index >= 0)
            {
                return;
            }
            string text = "";
            if (InputBox.ShowDialog("Please input the ToolTip for this bookmark.", "ToolTip", InputBox.Icon.QUESTION, InputBox.Buttons.OKCancel) == DialogResult.OK)
            {
                text = InputBox.ResultValue;
            }
            if (text.Length == 0)
            {
                text = chromePreview.title;
            }

            BookMark bm = new BookMark();

            bm.text = text.Replace(',', ' ');
            bm.url = chromePreview.Url;
            bm.favicon_url = chromePreview.favicon_url;

            this.BookMarks.Add(bm);
            BookmarkItem bitem = new BookmarkItem(bm);

            bitem.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            bitem.Width = this.bookMarkContainer.Width - 2;
            bitem.onClickHandler += Bmi_onClickHandler;
            bitem.onDeleteHandler += Bmi_onDeleteHandler;

            this.bookMarkContainer.Controls.Add(bitem);
            // Calls RelocateBookMarkItems rather than placing the item directly, so the current
            // search filter applies. A new bookmark that does not match the filter stays hidden.
            RelocateBookMarkItems();
            SaveBookmarks();
        }
        /// <summary>
        /// Clears bookMarkContainer and adds one item per bookmark in list order. DeleteBookmark
        /// relies on this order, because it removes the control at the same index as the list
        /// entry. Items are stacked with no gap and no filter, unlike RelocateBookMarkItems.
        /// </summary>
        void RefreshBookmarks()
        {
            bookMarkContainer.Controls.Clear();
            int y = 0;
            foreach (var bk in BookMarks)
            {
                var bitem = new BookmarkItem(bk);
                bitem.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                bitem.Width = this.bookMarkContainer.Width - 2;
                this.bookMarkContainer.Controls.Add(bitem);
                bitem.onClickHandler += Bmi_onClickHandler;
                bitem.onDeleteHandler += Bmi_onDeleteHandler;
                bitem.Location = new Point(1, y);
                y += bitem.Height;
            }
            y = 0;
            foreach (BookmarkItem bitem in this.bookMarkContainer.Controls)
            {
                int height = bitem.Top;
                bitem.Top = y;
                y += bitem.Height;
            }
        }
        /// <summary>
        /// Only matching items take up space. For example, with the key "news", items matching at
        /// positions 0 and 2 get Top 0 and Height+1, and the item at position 1 is hidden. An empty
        /// key matches every item, since IndexOf of an empty string returns 0.
        /// </summary>
        void RelocateBookMarkItems()
        {
            int top = 0;

            //filter by search keyword
            string key = this.textBoxBookmarkSearch.Text;
            foreach (BookmarkItem bitem in this.bookMarkContainer.Controls)
            {
                if (bitem.bookMark.url.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0 ||
                bitem.bookMark.text.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    bitem.Visible = true;
                }
                else
                {
                    bitem.Visible = false;
                }
                //place everything from the top
                if (bitem.Visible)
                {
                    bitem.Top = top;
                    top += bitem.Height + 1;
                }
            }
        }
        private void Bmi_onDeleteHandler(object sender)
        {
            BookmarkItem bitem = (BookmarkItem)sender;
            this.DeleteBookmark(bitem.bookMark.url);
        }
        private void Bmi_onClickHandler(object sender)
        {
            BookmarkItem bitem = (BookmarkItem)sender;
            this.SelectedPage.LoadUrl(bitem.bookMark.url);
        }
        /// <summary>
        /// An unknown or empty URL does nothing. The same index is removed from BookMarks and from
        /// the container controls, so the two must stay in the same order.
        /// </summary>
        public void DeleteBookmark(string url="")
        {
            int index = BookMarks.FindIndex(e => e.url == url);
            if (index > -1)
            {
                this.BookMarks.RemoveAt(index);
                this.bookMarkContainer.Controls.RemoveAt(index);
                SaveBookmarks();
                //relocate bookmarks
                this.RelocateBookMarkItems();

                //bookmark reset: the page shown stays bookmarked while its own bookmark is kept
                foreach (var bm in this.BookMarks)
                {
                    if (bm.url == this.SelectedPage.Url)
                    {

                        return;
                    }
                }
                this.SelectedPage.Bookmarked = false;
            }
        }
        public void SaveBookmarks()
        {
            string strPath = Path.GetDirectoryName(bookmarkcsvfile);
            if (!Directory.Exists(strPath))
            {
                Directory.CreateDirectory(strPath);
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Title,URL,ICON");
            foreach (var bm in BookMarks)
            {
                sb.AppendLine(bm.ToString());
            }
            File.WriteAllText(bookmarkcsvfile, sb.ToString());
        }
		/// <summary>
		/// Toggles the bookmark for the selected tab's URL. It adds the bookmark when the URL is
		/// absent and removes it otherwise, then sets the star state on the sending page.
		/// </summary>
		private void Chrome_OnClickBookmark(ChromePreview sender)
		{
			var page = ktabPages[SelectedTabIndex];
			string url = page.chrome.Url;

			int index = BookMarks.FindIndex(site => site.url == url);
			if (index < 0)
			{
				AddBookmark(page.chrome); 
				sender.Bookmarked = true; 
			}
			else
			{
				DeleteBookmark(url);
				sender.Bookmarked = false;
			}
		}

        /// <summary>
        /// Opens the bookmark pane so it is about 300 pixels wide at the right edge, then
        /// re-applies the search filter to its items.
        /// </summary>
        private void Chrome_OnClickOpenBookmark(ChromePreview sender)
        {
            this.splitContainer.Panel2Collapsed = false;
            this.splitContainer.SplitterDistance = this.Width - 300;
            this.RelocateBookMarkItems();
        }
        private void Chrome_OnFaviconChanged(ChromePreview sender)
        {
            KTabPage parent = (KTabPage)sender.Tag;
            parent.btn.Icon = sender.favicon;
        }
        private void Chrome_OnTitleChanged(ChromePreview sender)
        {
            KTabPage parent = (KTabPage)sender.Tag;
            parent.btn.Text = sender.title;
        }

        /// <summary>
        /// Recomputes Bookmarked on every navigation, so a tab's star follows whether its new URL
        /// is in BookMarks.
        /// </summary>
        private void Chrome_OnUrlChanged(ChromePreview sender)
        {
            KTabPage parent = (KTabPage)sender.Tag;
            parent.btn.Icon = sender.favicon;
            parent.btn.Url = sender.Url;
            parent.chrome.Bookmarked = BookMarks.FindIndex(e => e.url == sender.Url) > -1;
        }
        public void RunScript(string script)
        {
            var chrome = ktabPages.ElementAt(SelectedTabIndex).chrome;
        }
        public string getSelectedText()
        {
            return ktabPages.ElementAt(SelectedTabIndex).chrome.SelectedText;
        }
        /// <summary>
        /// 图片
        /// </summary>
        public Bitmap SnapShot
        {
            get
            {
                return ktabPages.ElementAt(SelectedTabIndex).chrome?.SnapShot;
            }
        }
        public async Task<Bitmap> GetSnapShotAsync()
        {
            return await ktabPages.ElementAt(SelectedTabIndex).chrome.GetSnapshotAsync();
        }
        /// <summary>
        /// Hides the old tab and its button, shows the new one, then sets Bookmarked from the new
        /// tab's URL.
        /// </summary>
        public void SelectTab(int index)
        {
            // The count check is needed because RemoveTab can leave SelectedTabIndex one past the
            // end of the list.
            if (SelectedTabIndex == index)
                return;
            if (SelectedTabIndex< ktabPages.Count)
            {
                KTabPage old = ktabPages[SelectedTabIndex];
                old.btn.Selected = false;
                old.chrome.Visible = false;
            }
            KTabPage parent = ktabPages[index];
            parent.chrome.Visible = true;
            parent.btn.Selected = true;
            SelectedTabIndex = index;
            string url = parent.chrome.Url;
            int bookmarkIndex = BookMarks.FindIndex(site => site.url == url); 
            parent.chrome.Bookmarked = BookMarks.FindIndex(site => site.url == url) > -1;
        }
        /// <summary>
        /// The tab is taken out of both panels and the list before its ChromePreview is disposed.
        /// Selection is then moved. For example, with tabs 0, 1 and 2 and tab 1 selected, closing
        /// tab 1 selects tab 0. If tab 0 is selected and closed, SelectedTabIndex is first set to
        /// Count. That makes SelectTab(0) skip its early return and skip hiding the old page, whose
        /// index no longer exists.
        /// </summary>
        public void RemoveTab(int index)
        {
            var page = ktabPages[index];
            this.buttonBar.Controls.Remove(page.btn);
            this.container.Controls.Remove(page.chrome);
            ktabPages.RemoveAt(index);
            page.chrome.Dispose();
            int left = page.btn.Left;
            this.RelocateTabButton();

            if (SelectedTabIndex >= index)
            {
                if (SelectedTabIndex > 0)
                {
                    SelectTab(SelectedTabIndex - 1);
                }
                else
                {
                    SelectedTabIndex = ktabPages.Count;
                    SelectTab(0);
                }
            }
        }
        /// <summary>
        /// New tabs go at the end and become selected. SelectTab then clears the previous tab's
        /// selection. AddNewTab lets a page open a URL in a fresh tab through this same method.
        /// </summary>
        public void AddTab(string url = "https://www.google.com")
        {
            Controls.KTabButton tabButton = new Controls.KTabButton();
            tabButton.Text = "New Tab";
            tabButton.Selected = true;
            tabButton.Url = url;
            tabButton.Icon = Properties.Resources.web;
            this.buttonBar.Controls.Add(tabButton);
            tabButton.OnClose += Tab_OnClose;
            tabButton.OnSelected += Tab_OnSelected;
            KTabPage parent = new KTabPage();
            parent.btn = tabButton;

            ChromePreview chrome = new ChromePreview(url);
            chrome.Parent = container;
            chrome.Tag = parent;
            chrome.AddNewTab = (value) => { AddTab(value); };
            chrome.onUrlChanged += Chrome_OnUrlChanged;
            chrome.onTitleChanged += Chrome_OnTitleChanged;
            chrome.onFaviconChanged += Chrome_OnFaviconChanged;
            chrome.onClickBookMark += Chrome_OnClickBookmark;
            chrome.onClickOpenBookMark += Chrome_OnClickOpenBookmark;
            chrome.onPageLoaded += Chrome_OnPageLoaded;
            chrome.Dock = DockStyle.Fill;
            this.container.Controls.Add(chrome);
            parent.chrome = chrome;

            ktabPages.Add(parent);

            this.RelocateTabButton();
            this.SelectTab(ktabPages.Count - 1);
        }

        private void Chrome_OnPageLoaded(ChromePreview sender)
        {
            KTabPage page = (KTabPage)sender.Tag;
            string url = page.chrome.Url;
            page.btn.Text = sender.title;
            page.btn.Icon = sender.favicon;
        }

        /// <summary>
        /// Shares the bar width evenly, clamped to 40 to 150 pixels. With the designer's sizes
        /// (container 650, both buttons 28), the width is 592/count. One tab gets 150, five tabs
        /// get 118, and twenty tabs get 40. Buttons start after btnOpenTab with 1-pixel gaps, and
        /// btnAdd follows the last one. The first tab's close button shows only when more than one
        /// tab is open.
        /// </summary>
        public void RelocateTabButton()
        {
            int tabChromeCount = ktabPages.Count;
            int tabChromeWidth = (this.container.Width - btnAdd.Width-this.btnOpenTab.Width - 2) / tabChromeCount;
            if (tabChromeWidth < 40)
                tabChromeWidth = 40;
            else if (tabChromeWidth > 150)
                tabChromeWidth = 150;
            int left = this.btnOpenTab.Width+1;
            foreach (KTabPage c in ktabPages)
            {
                c.btn.Width = tabChromeWidth;
                c.btn.Left = left;
                left = left + c.btn.Width + 1;
            }

            btnAdd.Left = left + 1;
            ktabPages[0].btn.VisibleCloseButton = tabChromeCount > 1;
        }
        /// <summary>
        /// Looks up the tab by its button reference rather than by a stored index, because indexes
        /// shift after each removal.
        /// </summary>
        private void Tab_OnClose(object sender, EventArgs e)
        {
            Controls.KTabButton btn = (Controls.KTabButton)sender;
            int index = ktabPages.FindIndex(page => page.btn == btn);
            this.RemoveTab(index);
        }

        private void Tab_OnSelected(object sender, EventArgs e)
        {
            Controls.KTabButton btn = (Controls.KTabButton)sender;
            int index = ktabPages.FindIndex(page => page.btn == btn);
            this.SelectTab(index);
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            this.AddTab("https://www.google.com");
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.splitContainer.Panel2Collapsed = true;
        }
        public void ZoomOut()
        {
            ktabPages[SelectedTabIndex].chrome.ZoomOut();
        }
        public void ZoomIn()
        {
            ktabPages[SelectedTabIndex].chrome.ZoomIn();
        }

        /// <summary>
        /// Each time the panel becomes visible, the bookmarks are reloaded from disk and their
        /// items rebuilt.
        /// </summary>
        private void ChromeViewPanel_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                this.LoadBookmarks();
                this.RefreshBookmarks();
            }
        }

        private void textBoxBookMarkSearch_TextChanged(object sender, EventArgs e)
        {
            string text = this.textBoxBookmarkSearch.Text;
            this.RelocateBookMarkItems();
        }

        /// <summary>
        /// Rebuilds the menu on every click, with one item per tab. Each item's Tag holds that
        /// tab's index at the time the menu was built. SubMenu_Click reads this Tag back as an int.
        /// </summary>
        private void btnOpenTab_Click(object sender, EventArgs e)
        {
            int index = 0;
            
            this.contextMenuStripOpenTabs.Items.Clear();
            foreach (KTabPage page in ktabPages)
            {
                var sub = this.contextMenuStripOpenTabs.Items.Add(page.chrome.title, page.chrome.favicon);
                sub.Tag = index;
                sub.Click += SubMenu_Click;
                index++;
            }

            this.contextMenuStripOpenTabs.Show(this, this.btnOpenTab.Left,this.btnOpenTab.Bottom);
        }

        private void SubMenu_Click(object sender, EventArgs e)
        {
            ToolStripItem ts = (ToolStripItem)sender;
            this.SelectTab((int)ts.Tag);
        }
    }
}
