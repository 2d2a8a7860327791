/*
 * Holds one bookmark record and the row control that shows it. The row raises onClickHandler when
 * its label is clicked and onDeleteHandler when its button is pressed, passing itself so the
 * listener can reach bookMark.
 */
namespace SurferBuddy.PreviewControls
{
    /// <summary>A bookmark, one row of bookmark.csv: Title,URL,ICON.</summary>
    public class BookMark
    {
        public string text;
        public string url;
        public string favicon_url;

        public override string ToString()
        {
            // Fields are joined with bare commas: text A, url B and favicon C give A,B,C.
            return text + "," + url + "," + favicon_url;
        }
    }

    /// <summary>A bookmark in the bookmark pane: its name opens it, the button deletes it.</summary>
    public class BookmarkItem : UserControl
    {
        public delegate void BookmarkHandler(object sender);
        public event BookmarkHandler onClickHandler;
        public event BookmarkHandler onDeleteHandler;
        public BookMark bookMark;
        public Label labelText;
        public Button btnDelete;

        public BookmarkItem(BookMark bookMark)
        {
            this.bookMark = bookMark;
            Height = 32;
            labelText = new Label { Dock = DockStyle.Fill, Text = bookMark.text, TextAlign = ContentAlignment.MiddleLeft, Cursor = Cursors.Hand, AutoEllipsis = true };
            // The sender passed is the BookmarkItem, not the label, so handlers can read its
            // bookMark.
            labelText.Click += (s, e) => onClickHandler?.Invoke(this);
            // Each row creates its own ToolTip, which shows the URL on hover.
            new ToolTip().SetToolTip(labelText, bookMark.url);
            btnDelete = new Button { Dock = DockStyle.Right, Width = 32, Text = "X", FlatStyle = FlatStyle.Flat };
            btnDelete.FlatAppearance.BorderSize = 0;
            btnDelete.Click += (s, e) => onDeleteHandler?.Invoke(this);
            Controls.Add(labelText);
            // btnDelete is added last, so it docks first and takes its 32 px on the right;
            // labelText then fills what is left.
            Controls.Add(btnDelete);
        }
    }
}
