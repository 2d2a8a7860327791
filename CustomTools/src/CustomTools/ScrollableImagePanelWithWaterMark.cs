/*
 * Extends the scrollable image panel with a text label painted after the base image: one copy at
 * the top-left, or, with WaterMarkWallpaper set, copies tiled across the control row by row. Each
 * watermark setter repaints, and GetVisibleBitmap here captures the control as it appears on
 * screen.
 */
using System.Drawing;
using System.Windows.Forms;
using Utils;
using System.Drawing.Drawing2D;

namespace CustomTools
{
    public class ScrollableImagePanelWithWaterMark : ScrollableImagePanel
    {
        
        string waterMarkText = "";
        Color waterMarkBackColor = Color.White;
        Color waterMarkForeColor = Color.Black;
        Font waterMarkFont = new Font("Arial", 16);

        bool waterMarkWallpaper = false;

        #region --------------- Public Methods ---------------
          public ScrollableImagePanelWithWaterMark()
        {

        }




        public string WaterMarkText
        {
            get { return this.waterMarkText; }
            set
            {
                this.waterMarkText = value;
                Invalidate();
            }
        }

        public Color WaterMarkBackColor
        {
            get { return this.waterMarkBackColor; }
            set
            {
                this.waterMarkBackColor = value;
                Invalidate();
            }
        }


        public Color WaterMarkForeColor
        {
            get { return this.waterMarkForeColor; }
            set
            {
                this.waterMarkForeColor = value;
                Invalidate();
            }
        }


        public Font WaterMarkFont
        {
            get { return this.waterMarkFont; }
            set
            {
                this.waterMarkFont = value;
                Invalidate();
            }
        }

        public bool WaterMarkWallpaper
        {
            get { return this.waterMarkWallpaper; }
            set
            {
                this.waterMarkWallpaper = value;
                Invalidate();
            }
        }
        #endregion
        #region --------------- Event Handlers ---------------
        
        protected override void OnPaint(PaintEventArgs e)
        {
            
            base.OnPaint(e);

            // An empty text leaves the base painting as it is.
            if (this.waterMarkText == "")
                return;



            // Clears any transform so the text is placed in control pixels.
            e.Graphics.ResetTransform();

            string text = this.waterMarkText;

            Font drawFont = this.WaterMarkFont;
            float x = 0;
            float y = 0;
            using StringFormat drawFormat = new StringFormat();
            using SolidBrush backBrush = new SolidBrush(this.waterMarkBackColor);
            using SolidBrush foreBrush = new SolidBrush(this.waterMarkForeColor);

            // The do-while draws one copy even without wallpaper. Rows wrap once x passes the
            // width: control 300 wide and text 120 wide give copies at 0, 120 and 240, then x =
            // 360 moves to the next row; the last copy in a row may be clipped.
            do
            {
                SizeF areaSize = e.Graphics.MeasureString(text, drawFont);
                RectangleF drawArea = new RectangleF(x, y, areaSize.Width, areaSize.Height);
                e.Graphics.FillRectangle(backBrush, drawArea);

                e.Graphics.DrawString(text, drawFont, foreBrush, x, y, drawFormat);
                x += areaSize.Width;
                if (x > this.Width)
                {
                    x = 0;
                    y += areaSize.Height;
                }
            } while (waterMarkWallpaper && y < this.Height);
            
        }

        /// <summary>
        /// Captures the whole control at its own size, scroll bars and watermark included. The base
        /// method is not virtual, so a call through a ScrollableImagePanel reference runs the base
        /// version instead.
        /// </summary>
        public Bitmap GetVisibleBitmap()
        {
            Bitmap output = new Bitmap(this.Width, this.Height);
            this.DrawToBitmap(output, new Rectangle(0, 0, output.Width, output.Height));
            return output;
        }

        #endregion



    }
}
