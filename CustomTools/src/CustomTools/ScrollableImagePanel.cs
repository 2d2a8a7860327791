/*
 * Shows a bitmap in a user control that can be zoomed and panned, with its own horizontal and
 * vertical scroll bars. Setting Image, Zoom or CanvasSize calls displayScrollbar, which picks the
 * visible bars and stores the view size, and then setScrollbarValues, which sizes the bar ranges
 * from that view size; the order matters because the second reads what the first stores. OnPaint
 * draws the working image (the image itself, or a rotated copy made through ROTATION) offset by
 * the scroll values and scaled by zoom. The mouse wheel and the +, - and = keys change Zoom, and a
 * left-button drag moves the scroll values relative to where the button went down.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Utils;
using System.Drawing.Drawing2D;

namespace CustomTools
{
    public partial class ScrollableImagePanel : UserControl
    {
        

        enum ZoomMode
        {
            ImageLocation,
            CenterCanvas,
            CenterMouse,
            MouseOffset,
        };

        
        
        /// <summary>
        /// Scale used by the centering and offset helpers below; no code in this class assigns it,
        /// so they scale by 1.
        /// </summary>
        private float zoomFactor = 1.0f;
        
        private float zoomStep = 0.05f;

       

        #region ----------- Declarations-----------------

        RectangleF imageRect = RectangleF.Empty;
        PointF imageLocation = PointF.Empty;
        PointF mouseLocation = PointF.Empty;
        ZoomMode zoomMode;


        private float rotationAngle;
        private Bitmap drawingImage;
        /// <summary>
        /// Size of the area the image is shown in, set by displayScrollbar as the control size less
        /// any room taken by a scroll bar; setScrollbarValues and GetVisibleBitmap read it.
        /// </summary>
        int viewRectWidth, viewRectHeight;
        /// <summary>
        /// Scroll values captured at mouse down, so a drag is measured from where it started
        /// instead of adding up per move.
        /// </summary>
        int vscrollbarStartPoint, hscrollbarStartPoint;
        float Rotation;
        /// <summary>
        /// The original image; rotation always starts from it, so repeated ROTATION sets do not
        /// compound.
        /// </summary>
        Bitmap image;
        /// <summary>
        /// What OnPaint draws: either the same object as image or a rotated copy of it.
        /// </summary>
        Bitmap workingImage;
        Point MouseStartPoint = new Point(0, 0);
        /// <summary>
        /// Scale applied when drawing; the Zoom setter keeps it at 0.001 or above.
        /// </summary>
        float zoom = 1.0f;
        /// <summary>
        /// When false the bars stay hidden, but the view size still leaves room for them and
        /// dragging still changes their values.
        /// </summary>
        bool EnableScrollBars = true;
        public String SourceFilePath = "";

        public String SourcePartNumber = "";
        /// <summary>
        /// Replaced by the image size whenever displayScrollbar runs with an image loaded.
        /// </summary>
        Size canvasSize = new Size(60,40);

        /// <summary>
        /// Used only by GetVisibleBitmap; on-screen painting uses bicubic interpolation.
        /// </summary>
        InterpolationMode interMode = InterpolationMode.HighQualityBilinear;
        #endregion
        #region --------------- Public Methods ---------------
        /// <summary>
        /// AllPaintingInWmPaint with UserPaint and DoubleBuffer makes OnPaint draw into an
        /// off-screen buffer, so dragging does not flicker; ResizeRedraw repaints on every size
        /// change. The grey BackColor replaces the one the designer set.
        /// </summary>
        public ScrollableImagePanel()
        {
            InitializeComponent();
            BackColor = Color.FromArgb(100, 100, 100);

            // Set the ControlStyles for double buffering.
            SetStyle(ControlStyles.AllPaintingInWmPaint |
            ControlStyles.ResizeRedraw |
            ControlStyles.UserPaint |
            ControlStyles.DoubleBuffer, true);

            
        }

        public string SOURCEFILEPATH
        {
            get
            {
                return SourceFilePath;
            }
            set
            {
                this.SourceFilePath = value;
            }
        }




        
        public float ROTATION
        {
            set
            {
                this.Rotation = value;
                // Any angle but zero makes a rotated copy; zero shows the original image.
                if (Rotation != 0)
                {
                    workingImage = this.RotateBitmap(this.image, value);
                }
                else
                {
                    workingImage = this.image;
                }
                this.Invalidate();
            }
            get
            {
                return this.Rotation;
            }
        }

        

        public bool SHOWSCROLLBARS
        {
            get
            {
                return this.EnableScrollBars;
            }
            set
            {
                this.EnableScrollBars = value;
            }
        }

        /// <summary>
        /// Values below 0.001 are raised to 0.001, so a zero or negative zoom cannot collapse the
        /// image or keep later multiplications at zero; each set rebuilds the bars before
        /// repainting.
        /// </summary>
        public float Zoom
        {
            get { return this.zoom; }
            set
            {
                if (value < 0.001f)
                    value = 0.001f;

                this.zoom = value;
                displayScrollbar();
                setScrollbarValues();

                this.Invalidate();
                
            }
        }

        public Size CanvasSize
        {
            get { return this.canvasSize; }
            set
            {
                this.canvasSize = value;
                displayScrollbar();
                setScrollbarValues();

                this.Invalidate();

            }
        }

        /// <summary>
        /// Resets workingImage to the new image, so an earlier rotation is dropped although
        /// Rotation keeps its value.
        /// </summary>
        public Bitmap Image
        {
            get { return this.image; }
            set
            {
                this.image = value;

                this.workingImage = this.image;
                displayScrollbar();
                setScrollbarValues();

                this.Invalidate();
                
            }
        }

        public InterpolationMode InterpolationMode
        {
            get { return this.interMode; }
            set
            {
                this.interMode = value;
            }
        }

        #endregion
        #region --------------- Event Handlers ---------------

        protected override void OnLoad(EventArgs e)
        {
            displayScrollbar();
            setScrollbarValues();
            base.OnLoad(e);

        }

        /// <summary>
        /// Every resize refits the zoom to 80% of the control through Zoom, which also rebuilds the
        /// bars; a zoom chosen by the user is replaced.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            AutoFitImageSize();
        }

        /// <summary>
        /// Axis-aligned bounds of the points; the first point is read before the loop, so the array
        /// must not be empty.
        /// </summary>
        private void GetPointBounds(PointF[] points,out float xmin, out float xmax, out float ymin, out float ymax)
        {
            xmin = points[0].X;
            xmax = xmin;
            ymin = points[0].Y;
            ymax = ymin;

            foreach(var pt in points)
            {
                if (xmin > pt.X)
                    xmin = pt.X;
                if (xmax < pt.X)
                    xmax = pt.X;

                if (ymin > pt.Y)
                    ymin = pt.Y;
                if (ymax < pt.Y)
                    ymax = pt.Y;

            }



        }

        /// <summary>
        /// Returns null for no image so ROTATION can run before one is loaded. Example at 90
        /// degrees with a 100x50 image: the rotated corners give a 50x100 bitmap, RotateAt turns
        /// about (25,50), and midX = -25, midY = 25 place the unrotated image centred on that
        /// point, so after rotation it fills the new bitmap. The background is cleared to the
        /// top-left pixel colour so the uncovered corners match the image edge.
        /// </summary>
        private Bitmap RotateBitmap(Bitmap bm, float angle)
        {
            if (bm == null)
                return null;
            Matrix rotateMatrix = new Matrix();
            rotateMatrix.Rotate(angle);
            PointF[] points =
            {
                new PointF(0,0),
                new PointF(bm.Width,0),
                new PointF(bm.Width,bm.Height),
                new PointF(0,bm.Height)

            };
            rotateMatrix.TransformPoints(points);

            float xmin, xmax, ymin, ymax;
            GetPointBounds(points, out xmin, out xmax, out ymin, out ymax);

            int wid = (int)Math.Round(xmax-xmin);
            int hgt = (int)Math.Round(ymax-ymin);
            Bitmap back_bm = new Bitmap(wid,hgt);
            Matrix mat = new Matrix();
            mat.RotateAt(angle, new PointF(wid / 2f, hgt / 2f));
            using (Graphics gdi = Graphics.FromImage(back_bm))
            {
                gdi.InterpolationMode = InterpolationMode.High;
                gdi.Clear(bm.GetPixel(0, 0));
                gdi.Transform = mat;

                int midX= (wid - bm.Width) / 2;
                int midY = (hgt - bm.Height )/ 2;
                gdi.DrawImage(bm, midX,midY);
            }
            return back_bm;
        }

        public void RecalculateImage()
        {
        }



        /// <summary>
        /// Paints only the image; scroll bars are child controls and draw themselves.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (image == null)
                return;
            
            // Scroll values are in zoomed pixels, so the location is not scaled; only the width
            // and height of the shown (possibly rotated) image are multiplied by zoom.
            var destRect = this.GetDrawingImageRect(new RectangleF(-this.hScrollBar1.Value, -this.vScrollBar1.Value, workingImage.Width, workingImage.Height));
            

            using var transformMatrix = new Matrix();
            using var clone = new Matrix();

            e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            e.Graphics.PixelOffsetMode = PixelOffsetMode.Half;
            e.Graphics.DrawImage(workingImage, destRect);

        }

        /// <summary>
        /// Scales only the size and keeps the location: (10,10,100,50) at 2 becomes
        /// (10,10,200,100).
        /// </summary>
        public RectangleF GetScaledRect(RectangleF rect, float scaleFactor)
        {
            return new RectangleF(rect.Location, new SizeF(rect.Width * scaleFactor, rect.Height * scaleFactor));

        }
        

        public RectangleF GetDrawingImageRect(RectangleF rect)
        {
            return GetScaledRect(rect, this.zoom);
        }

        /// <summary>
        /// Centre of a rectangle of the given size placed at the current scroll offset.
        /// </summary>
        public PointF GetDrawingImageCenterPoint(RectangleF rect)
        {
            return new PointF(this.hScrollBar1.Value + rect.Width / 2, this.vScrollBar1.Value + rect.Height / 2);
        }


        /// <summary>
        /// Only the location changes; the returned size is unscaled. Example: canvas 200 wide, rect
        /// 100 wide at factor 1 gives x = 50.
        /// </summary>
        public RectangleF CenterScaledRectangleOnCanvas(RectangleF rect, RectangleF canvas)
        {
            RectangleF scaledImageRect = GetScaledRect(rect, zoomFactor);

            rect.Location = new PointF((canvas.Width - scaledImageRect.Width) / 2, (canvas.Height - scaledImageRect.Height) / 2);

            return rect;

        }

        /// <summary>
        /// Puts the centre of the scaled rectangle on the mouse point; the returned size is
        /// unscaled.
        /// </summary>
        public RectangleF CenterScaledRectangleOnMousePosition(RectangleF rect, PointF mousePosition)
        {
            RectangleF scaledImageRect = GetScaledRect(rect, zoomFactor);
            rect.Location = new PointF(mousePosition.X - scaledImageRect.Width / 2, mousePosition.Y - scaledImageRect.Height / 2);
            return rect;
        }



        /// <summary>
        /// Returns rect unchanged when the mouse is outside imageRect scaled by currentZoom.
        /// Otherwise it shifts rect by the change in the mouse's distance from its corner: rect x
        /// 0, mouse x 100, relZoom 2 gives locFromImage 100, scaled 50, new x 0 - (50 - 100) = 50.
        /// </summary>
        public RectangleF OffsetScaledRectangleOnMousePosition(RectangleF rect,float currentZoom ,PointF mousePosition)
        {
            RectangleF scaledImageRect = GetScaledRect(imageRect, currentZoom);
            if (!scaledImageRect.Contains(mousePosition))
                return rect;


            float relZoom = scaledImageRect.Width / GetScaledRect(rect, zoomFactor).Width;

            PointF locFromImage = new PointF(mousePosition.X - rect.X, mousePosition.Y - rect.Y);

            PointF scaledLocFromImage = new PointF(locFromImage.X / relZoom, locFromImage.Y / relZoom);

            PointF newImageLoc = new PointF(rect.X - (scaledLocFromImage.X - locFromImage.X), rect.Y - (scaledLocFromImage.Y - locFromImage.Y));

            
            rect.Location = newImageLoc;

            return rect;
        }


        /// <summary>
        /// Renders the part of the original image seen in the view into a canvas-sized bitmap.
        /// Scroll values are in zoomed pixels, so dividing by zoom gives image pixels: zoom 2,
        /// scroll 400 and a 500-wide view give a source starting at x 200, 250 wide.
        /// </summary>
        public Bitmap GetVisibleBitmap()
        {

            Point viewLocation = new Point( (int)(this.hScrollBar1.Value / zoom), (int)(this.vScrollBar1.Value / zoom));
            Rectangle drawingRectangle;
            // When the whole zoomed canvas fits in the view both ways, the source is the whole
            // canvas instead of the scrolled window.
            if (canvasSize.Width * zoom < viewRectWidth && canvasSize.Height * zoom < viewRectHeight )
            {
                 drawingRectangle = new Rectangle(0, 0, canvasSize.Width, canvasSize.Height);

                
            }
            else
            {
                
                 drawingRectangle = new Rectangle(viewLocation, new Size((int)(viewRectWidth / zoom), (int)(viewRectHeight / zoom)));
                
            }

            // The target is centred on the origin so the matrix can scale it, move it to the view
            // centre, and then rotate the result about the bitmap's origin, in that order.
            Rectangle targetRect = new Rectangle(-drawingRectangle.Width / 2, -drawingRectangle.Height / 2, drawingRectangle.Width, drawingRectangle.Height);
            Matrix transformWorldMatrix = new Matrix();

            transformWorldMatrix.Scale(zoom, zoom);

            transformWorldMatrix.Translate(viewRectWidth / 2f, viewRectHeight / 2f, MatrixOrder.Append);
            transformWorldMatrix.Rotate(Rotation, MatrixOrder.Append);

            Bitmap drawing = new Bitmap(canvasSize.Width, canvasSize.Height);
            Graphics gdi = Graphics.FromImage(drawing);


            gdi.InterpolationMode = interMode;

            gdi.Transform = transformWorldMatrix;
            gdi.DrawImage(image, targetRect, drawingRectangle, GraphicsUnit.Pixel);


            gdi.Dispose();
            return drawing;
        }

        /// <summary>
        /// The horizontal bar is decided against the full width, the vertical against the height
        /// left after it, so a horizontal bar can bring in the vertical one. Example: control
        /// 300x300, canvas 400x290, zoom 1: 300 &lt; 400 shows the horizontal bar and leaves 283
        /// high; 283 &lt; 290 shows the vertical bar and leaves 283 wide.
        /// </summary>
        private void displayScrollbar()
        {
            viewRectWidth = this.Width;
            viewRectHeight = this.Height;
            if (this.image != null)
                canvasSize = this.image.Size;
            if (viewRectWidth > canvasSize.Width * zoom) // image is small enough; no horizontal scrollbar
            {
                this.hScrollBar1.Visible = false;
                // A hidden bar's value is zeroed so OnPaint draws the image from the top or left
                // edge.
                this.hScrollBar1.Value = 0;
                viewRectHeight = this.Height; //maximize output height position
            }
            else                 //display horizontal scrollbar and position vertical scrollbar appropriately.
            {
                this.hScrollBar1.Visible = this.EnableScrollBars;
                viewRectHeight = this.Height - this.hScrollBar1.Height; //maximize output height position so no vert scrollbar


              
                
            }
            if (viewRectHeight > canvasSize.Height * zoom) // image is small enough; no vertical scrollbar
            {
                this.vScrollBar1.Visible = false;
                this.vScrollBar1.Value = 0;
                viewRectWidth = this.Width; //maximize output width position
            }
            else //show vertical scrollbar and position horizontal scrollbar appropriately.
            {
                this.vScrollBar1.Visible = this.EnableScrollBars;
                viewRectWidth = this.Width - this.vScrollBar1.Width;
            }

            this.hScrollBar1.Location = new Point(0, this.Height - this.hScrollBar1.Height); //hscrollbar is always at the bottom
            this.hScrollBar1.Width = viewRectWidth;      //hscrollbar is always same width as output image.
            this.vScrollBar1.Location = new Point(this.Width - vScrollBar1.Width, 0); //vscrollbar is always on the right-hand right side
            this.vScrollBar1.Height = viewRectHeight;   //vscrollbar is always same height as output image.
        }


        /// <summary>
        /// Reads the view size stored by displayScrollbar. Minimum is pinned to 0 so each bar's
        /// Value is the pixel offset into the zoomed image.
        /// </summary>
        private void setScrollbarValues()
        {
            this.vScrollBar1.Minimum = 0;
            this.hScrollBar1.Minimum = 0;
            // Maximum is set only when the zoomed canvas exceeds the view; otherwise it keeps the
            // value from the previous call.
            // viewRectWidth and viewRectHeight already leave out a shown bar of the other axis.
            if (canvasSize.Width * zoom - viewRectWidth > 0)
                this.hScrollBar1.Maximum = (int)(canvasSize.Width * zoom) - viewRectWidth;

            this.hScrollBar1.LargeChange = this.hScrollBar1.Maximum / 10;  // ten percent of range
            this.hScrollBar1.SmallChange = this.hScrollBar1.Maximum / 20;  // 5 percent of range
            // WinForms scroll bars only let Value reach Maximum - LargeChange + 1, so LargeChange
            // is added back to make the computed range reachable. Example: canvas 2000 wide at
            // zoom 1 in a 500 view gives 1500; LargeChange 150, SmallChange 75, final Maximum
            // 1650.
            this.hScrollBar1.Maximum += this.hScrollBar1.LargeChange;

            if (canvasSize.Height * zoom - viewRectHeight > 0)
                this.vScrollBar1.Maximum = (int)(canvasSize.Height * zoom) - viewRectHeight;

            this.vScrollBar1.LargeChange = this.vScrollBar1.Maximum / 10;  // ten percent of range
            this.vScrollBar1.SmallChange = this.vScrollBar1.Maximum / 20;  // 5 percent of range
            this.vScrollBar1.Maximum += this.vScrollBar1.LargeChange;
        }

        
        /// <summary>
        /// One notch forward (Delta 120) multiplies zoom by 1.12, one back by 0.88; a Delta of
        /// -1000 or less gives zero or below, which the Zoom setter raises to 0.001.
        /// </summary>
        private void ScrollableImagePanel_MouseWheel(object? sender, MouseEventArgs e)
        {
            if (e.Delta == 0)
                return;

            
           
            float zoomAmount = 1000 + e.Delta;

            zoomAmount *= 0.001f;

            this.Zoom *= zoomAmount;
            this.Invalidate();

            
        }

        public void AutoFitImageSize()
        {
            
            if (this.image == null)
                return;
            
            // Fits the whole image and leaves 20% margin: control 400x300, image 800x400 gives
            // min(0.5, 0.75) * 0.8 = 0.4.
            this.Zoom = Math.Min(this.Width * 1.0f / this.image.Width, this.Height * 1.0f / this.image.Height) * .8f;
        }


        
         /// <summary>
         /// Records the start of a possible drag for any button and refreshes the bar ranges.
         /// </summary>
         private void ScrollableImagePanel_MouseDown(object? sender, System.Windows.Forms.MouseEventArgs e)
        {

            this.MouseStartPoint = new Point(e.X, e.Y);
            this.vscrollbarStartPoint = this.vScrollBar1.Value;
            this.hscrollbarStartPoint = this.hScrollBar1.Value;
            this.setScrollbarValues();

            this.Invalidate();
        }



        /// <summary>
        /// Dragging moves the content with the pointer: start (100,100) with horizontal value 50,
        /// pointer moved to (60,100) gives hWant 40 + 50 = 90. Wanted values are clamped to 0 and
        /// each bar's Maximum, and are written only when the zoomed canvas is larger than the whole
        /// control on that axis.
        /// </summary>
        private void ScrollableImagePanel_MouseMove(object? sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;

            int hDelta = this.MouseStartPoint.X - e.X;
            int vWant = this.MouseStartPoint.Y - e.Y + vscrollbarStartPoint;

            int hWant = hDelta + this.hscrollbarStartPoint;
            if (vWant < 0)
                vWant = 0;
            if (hWant < 0)
                hWant = 0;

            if (this.Width < canvasSize.Width * zoom && hWant > this.hScrollBar1.Maximum)
                hWant = this.hScrollBar1.Maximum;


            if (this.Height < canvasSize.Height * zoom && vWant > this.vScrollBar1.Maximum)
                vWant = this.vScrollBar1.Maximum;




            if (this.Width < canvasSize.Width * zoom && this.hScrollBar1.Maximum >= hWant)
                this.hScrollBar1.Value = hWant;

            if (this.Height < canvasSize.Height * zoom && this.vScrollBar1.Maximum >= vWant)
                this.vScrollBar1.Value = vWant;

            this.setScrollbarValues();
            this.Invalidate();
        }

        /// <summary>
        /// Each key steps zoom by 10% and '=' resets it to 1; any other key only repaints.
        /// </summary>
        private void ScrollableImagePanel_KeyPress(object? sender, System.Windows.Forms.KeyPressEventArgs e)
        {

            //use + and - on keyboard for zoom control

            if (e.KeyChar == '-')
            {
                this.Zoom *= 0.9f;
            }
            else if (e.KeyChar == '+')
            {
                this.Zoom *= 1.1f;
            }
            else if (e.KeyChar == '=')
            {

                this.Zoom = 1.0f;
            }


            this.Invalidate();

        }

        /// <summary>
        /// Both bars are wired to this handler, and OnPaint reads their values, so a repaint is all
        /// a scroll needs.
        /// </summary>
        private void vScrollBar1_Scroll(object? sender, ScrollEventArgs e)
        {
            this.Invalidate();
        }


        #endregion







    }
}
