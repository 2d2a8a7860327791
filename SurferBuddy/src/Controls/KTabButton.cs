/*
 * Paints a tab itself: white when Selected and light grey otherwise, the 16-pixel icon at the
 * left, the title cut with an ellipsis, and an X in a 12-pixel box near the right edge. Each
 * property setter invalidates, so the tab repaints when it changes. A click is sorted into close
 * or select by its horizontal position alone.
 */
namespace SurferBuddy.Controls
{
    /// <summary>
    /// A browser tab's button: the page's icon and title, and a close box. A click on the close
    /// box raises OnClose, anywhere else OnSelected.
    /// </summary>
    public class KTabButton : Control
    {
        private bool selected;
        private Image icon;
        private bool visibleCloseButton = true;
        public string Url { get; set; }
        public event EventHandler OnClose;
        public event EventHandler OnSelected;

        public KTabButton()
        {
            // OnPaint draws the whole control, and ResizeRedraw repaints it at each resize.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
            Top = 1;
            Height = 30;
        }

        public bool Selected
        {
            get { return selected; }
            set { selected = value; Invalidate(); }
        }

        public Image Icon
        {
            get { return icon; }
            set { icon = value; Invalidate(); }
        }

        public bool VisibleCloseButton
        {
            get { return visibleCloseButton; }
            set { visibleCloseButton = value; Invalidate(); }
        }

        private Rectangle CloseBox
        {
            // Width 120 and Height 30 give a box from x 100 to 112 and y 9 to 21.
            get { return new Rectangle(Width - 20, (Height - 12) / 2, 12, 12); }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(selected ? Color.White : SystemColors.ControlLight);
            if (icon != null)
            {
                e.Graphics.DrawImage(icon, 4, (Height - 16) / 2, 16, 16);
            }
            int right = visibleCloseButton ? CloseBox.Left : Width;
            // The title runs from x 24, past the icon, up to the close box or the full width;
            // NoPrefix shows & as written.
            TextRenderer.DrawText(e.Graphics, Text, Font, new Rectangle(24, 0, right - 24, Height), ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            if (visibleCloseButton)
            {
                Rectangle box = CloseBox;
                e.Graphics.DrawLine(Pens.DimGray, box.Left, box.Top, box.Right, box.Bottom);
                e.Graphics.DrawLine(Pens.DimGray, box.Left, box.Bottom, box.Right, box.Top);
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            // Only X is tested, with a 4-pixel margin: at Width 120, any click at x 96 or more
            // closes, at any height, even right of the box.
            if (visibleCloseButton && e.X >= CloseBox.Left - 4)
            {
                OnClose?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                OnSelected?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
