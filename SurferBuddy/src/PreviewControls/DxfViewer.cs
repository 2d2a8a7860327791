/*
 * Shows a DXF drawing in a WinForms control, driven by flags that two timers poll. LoadFile only
 * records the path and sets RequestLoadFile. On a later tick, timerRequest disposes the current
 * drawing and starts the background worker. The worker's ProcessLoadFile reads and prepares a new
 * DxfActionObject, works out a zoom that fits the drawing, and lays out the scrollbars through
 * Control.Invoke because it runs off the UI thread. The other timer invalidates whenever
 * RequestRedraw is set, and Paint draws every segment around the view centre, shifted by the
 * scrollbar positions. The mouse wheel zooms, and a left drag moves the scrollbars.
 */
using SurferBuddy.ActionObjects;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SurferBuddy.PreviewControls
{
    public class DxfViewer : UserControl
    {
        #region Member Variables
		/// <summary>
		/// timer_Tick consumes this flag, so however many places set it, the control repaints at
		/// most once per tick.
		/// </summary>
		public bool RequestRedraw = false;
        /// <summary>
        /// timerRequest_Tick clears this flag only when it can start the worker. Several LoadFile
        /// calls before that tick load just the last path, because SourceFilePath is overwritten
        /// each time.
        /// </summary>
        public bool RequestLoadFile = false;
		public bool IsLoaded = false;
        /// <summary>
        /// Null before the first load and while a load runs; the paint, grid and scrollbar methods
        /// return early on null.
        /// </summary>
        public DxfActionObject actionObject = null;

        /// <summary>
        /// The area left after any visible scrollbars, set by displayScrollbar; Paint puts the
        /// drawing origin at its centre.
        /// </summary>
        private int viewRectWidth = 0;
        private int viewRectHeight = 0;
        /// <summary>
        /// Drawing extent times zoom, in pixels.
        /// </summary>
        private SizeF canvasSize = new SizeF();
        /// <summary>
        /// Mouse positions for dragging; each move uses the change since the previous move.
        /// </summary>
        private PointF ptDown = new PointF();
        private PointF ptPrevMove = new PointF();

        /// <summary>
        /// Reads and writes the same SourceFilePath field.
        /// </summary>
        public string SOURCEFILEPATH { get { return SourceFilePath; } set { SourceFilePath = value; } }
        public string SourceFilePath = "";
        public string SourcePartNumber = "";
        public Color BackGroundColor { get; set; } = Color.White;
        public Color ForegroundColor { get; set; } = Color.Black;

        /// <summary>
        /// Pixels per drawing unit.
        /// </summary>
        float zoom = 1.0f;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private BackgroundWorker backgroundWorker;
        private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.Timer timerRequest;
        private VScrollBar vScrollBar;
        private HScrollBar hScrollBar;
        #endregion

        #region Constructor
        public DxfViewer()
        {
            // With UserPaint and AllPaintingInWmPaint, all drawing happens in the Paint handler
            // without a separate background erase; DoubleBuffer draws it off screen first.
            SetStyle(
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.UserPaint |
                ControlStyles.ResizeRedraw |
                ControlStyles.DoubleBuffer, true);

            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            this.MouseWheel += new MouseEventHandler(DxfViewer_MouseWheel);

            // Both timers run for the control's whole life and only poll the request flags.
            timer.Start();
            timerRequest.Start();
        }
        #endregion Constructor

        private void DxfViewer_MouseWheel(object sender, MouseEventArgs e)
        {
            // Up multiplies by 1.1 and down by 0.9, so one step each way does not cancel out: 2.0
            // goes to 2.2 and then to 1.98. A delta of 0 counts as zooming out.
            if(e.Delta > 0)
            {
                zoom *= 1.1f;
            }
            else
            {
                zoom -= zoom * 0.1f;
            }

            // The scrollbars are resized to the new canvas size before the repaint is requested.
            displayScrollbar();
            setScrollbarValues();

            RequestRedraw = true;
        }

        #region Methods
        /// <summary>
        /// Load file, and re-process their entities
        /// </summary>
        /// <param name="szfilename"></param>
        /// <returns></returns>
        public bool LoadFile(string szfilename)
        {
            // Always returns true; a read error shows up later through RunWorkerCompleted.
            SourceFilePath = szfilename;

            RequestLoadFile = true;
            return true;
        }

        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread, and an exception thrown here reaches the completed
            // handler as e.Error.
            ProcessLoadFile();
        }

        /// <summary>
        /// A file that could not be read is reported here, on the UI thread; the view stays empty.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                MessageBox.Show(e.Error.Message, "This file can't open!");
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            if (RequestRedraw == true)
            {
                this.Invalidate();
                RequestRedraw = false;
            }
        }

        private void timerRequest_Tick(object sender, EventArgs e)
        {
            if (RequestLoadFile == true)
            {
                // While a load is still running, the flag stays set and the next tick tries again.
                if (backgroundWorker.IsBusy == true)
                    return;

                
                // The flag is cleared before the worker starts, so a LoadFile made during this
                // load queues one more.
                RequestLoadFile = false;
                // The drawing shown so far is released here, on the UI thread that paints it, so
                // the view stays empty until the worker hands over the next one.
                if (actionObject != null)
                    actionObject.Dispose();
                actionObject = null;
                backgroundWorker.RunWorkerAsync();
            }
            else
            {
                // With nothing to load and the worker idle, every tick asks for a repaint, so the
                // view refreshes continually.
                if (!backgroundWorker.IsBusy)
                    RequestRedraw = true;
            }
        }

        /// <summary>
        /// Processing on loading a file or re-calculation of entities
        /// </summary>
        /// <returns></returns>
        public bool ProcessLoadFile()
        {
            string ext = Path.GetExtension(SourceFilePath).ToUpper();

			// The drawing is read apart and handed over whole, so the paint never finds it half
			// filled, and a file that cannot be read leaves the view empty.
			DxfActionObject loaded = new DxfActionObject();

			loaded.LoadFile(SourceFilePath);
			loaded.PrepareDrawObjectForGdiplus();

            // Find fit zoom
            float w = loaded.XMax - loaded.XMin;
            // The longer side is fitted to the matching control dimension less a 100 px margin.
            // For example, 500 by 200 units in a 622 px wide control gives 522 / 500 = 1.044. When
            // the sides are equal, the height is used.
            float h = loaded.YMax - loaded.YMin;
            float maxSide = (w > h) ? w : h;
            zoom = ((w > h) ? this.Width - 100 : this.Height - 100) / maxSide;
            actionObject = loaded;

            // Called on the worker thread, which is why the scrollbar methods go through Invoke.
            displayScrollbar();
            setScrollbarValues();

            return true;
        }

		private void DxfViewer_Paint(object sender, PaintEventArgs e)
		{
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

			Matrix mtrx = new Matrix();

            // The fill covers the whole client area before the transform is set, so it is not
            // shifted.
            e.Graphics.FillRectangle(new SolidBrush(BackGroundColor), new RectangleF(0, 0, this.Width, this.Height));

            // Moves the origin to the centre of the view rectangle, so draw_context places points
            // relative to that centre.
            mtrx.Translate(viewRectWidth / 2, viewRectHeight / 2, MatrixOrder.Append);
			e.Graphics.Transform = mtrx;

			draw_context(e.Graphics);
		}

        public void drawGrid(Graphics g)
        {
			if (actionObject == null)
				return;

			PointF center = new PointF(viewRectWidth / 2, viewRectHeight / 2);
			// ptStart minus center is minus half the canvas size, so the rectangle is centred on
			// the origin.
			PointF ptStart = new PointF((viewRectWidth - canvasSize.Width)/ 2, (viewRectHeight - canvasSize.Height) / 2);

			g.FillRectangle(Brushes.DarkBlue, ptStart.X - center.X, ptStart.Y - center.Y, canvasSize.Width, canvasSize.Height);

			PointF pt0 = new PointF(ptStart.X - center.X - actionObject.XMax * zoom, ptStart.Y - center.Y - actionObject.YMax * zoom);
			g.FillEllipse(Brushes.Red, pt0.X - 2, pt0.Y - 2, 4, 4);
        }

        /// <summary>
        /// Draw Layer Objects in a view
        /// </summary>
        /// <param name="g"></param>
		public void draw_context(Graphics g)
        {
			if (actionObject == null)
				return;
			
			Pen pen = new Pen(Brushes.White);
			PointF pts = new PointF();

			// A thumb within LargeChange of the end counts as the very end, since that is as far
			// as a user can drag it. With Maximum 200 and LargeChange 20, a value of 180 is
			// treated as 200.
			int H_val = hScrollBar.Value;
			if (hScrollBar.Value >= hScrollBar.Maximum - hScrollBar.LargeChange)
				H_val = hScrollBar.Maximum;

			int V_val = vScrollBar.Value;
			if (vScrollBar.Value >= vScrollBar.Maximum - vScrollBar.LargeChange)
				V_val = vScrollBar.Maximum;

			// Subtracting the scaled drawing centre puts that centre at the view origin. A visible
			// bar shifts it by half its Maximum minus its value: with Maximum 200 and value 50,
			// the drawing moves 50 px right.
			pts.X = (actionObject.XMax + actionObject.XMin) / 2 * zoom - ((hScrollBar.Visible == false) ? 0 : (hScrollBar.Maximum / 2 - H_val));
			pts.Y = (actionObject.YMax + actionObject.YMin) / 2 * zoom - ((vScrollBar.Visible == false) ? 0 : (vScrollBar.Maximum / 2 - V_val));

			foreach (Segment seg in actionObject.segments)
			{
				pen.Color = seg.color;
				// A segment coloured like the background, ignoring alpha, is drawn in the
				// foreground colour so it stays visible.
				if (seg.color.R == BackGroundColor.R && seg.color.B == BackGroundColor.B && seg.color.G == BackGroundColor.G)
					pen.Color = ForegroundColor;

				pen.Width = seg.lineWidth;
				
				if (seg.IsFill == false)
				{
					// Y is mirrored as YMax - y + YMin, so YMax lands where YMin would, because
					// screen Y grows downward.
					foreach (GLLine line in seg.lines)
						g.DrawLine(pen, line.p1.X * zoom - pts.X, (actionObject.YMax - line.p1.Y + actionObject.YMin) * zoom - pts.Y,
							line.p2.X * zoom - pts.X, (actionObject.YMax - line.p2.Y + actionObject.YMin) * zoom - pts.Y);
				}
				else    //For Fill
				{
					// Point type 0 starts a new figure and 1 draws a line to the point. Lines A-B,
					// B-C, D-E give A,B,C,D,E with types 0,1,1,0,1.
					PointF previousEnd = new PointF();
					PointF pt1, pt2;

					List<PointF> lstPoints = new List<PointF>();
					List<Byte> lstByteTypes = new List<Byte>();

					bool firstLine = true;
					foreach (GLLine line in seg.lines)
					{
						pt1 = new PointF(line.p1.X * zoom - pts.X, (actionObject.YMax - line.p1.Y + actionObject.YMin) * zoom - pts.Y);
						pt2 = new PointF(line.p2.X * zoom - pts.X, (actionObject.YMax - line.p2.Y + actionObject.YMin) * zoom - pts.Y);

						if (firstLine == true)
						{
							lstPoints.Add(pt1);
							lstByteTypes.Add(0);
							lstPoints.Add(pt2);
							lstByteTypes.Add(1);

							firstLine = false;
						}
						else
						{
							// Exact float equality on the transformed points decides whether a
							// line continues the current figure.
							if (previousEnd == pt1)
							{
								lstPoints.Add(pt2);
								lstByteTypes.Add(1);
							}
							else
							{
								lstPoints.Add(pt1);
								lstByteTypes.Add(0);
								lstPoints.Add(pt2);
								lstByteTypes.Add(1);
							}
						}

						previousEnd = pt2;
					}

					if (lstPoints.Count() > 0)
					{
						// The path uses the default alternate fill mode, so overlapping figures
						// leave holes.
						GraphicsPath gp = new GraphicsPath(lstPoints.ToArray(), lstByteTypes.ToArray());
						g.FillPath(new SolidBrush(pen.Color), gp);
					}
				}
			}
        }

		#endregion Methods

		/// <summary>
		/// Static setters so that displayScrollbar and setScrollbarValues can wrap them in
		/// delegates for Control.Invoke.
		/// </summary>
		public static void ChangeCtrlVisible(Control ctrl, Boolean visible)
		{
			ctrl.Visible = visible;
		}
		public static void ChangeCtrlLocation(Control ctrl, Point pt)
		{
			ctrl.Location = pt;
		}
		public static void ChangeCtrlWidth(Control ctrl, int val)
		{
			ctrl.Width = val;
		}
		public static void ChangeCtrlHeight(Control ctrl, int val)
		{
			ctrl.Height = val;
		}
		public static void ChangeCtrlLargeChange(ScrollBar ctrl, int val)
		{
			ctrl.LargeChange = val;
		}
		public static void ChangeCtrlSmallChange(ScrollBar ctrl, int val)
		{
			ctrl.SmallChange = val;
		}
		public static void ChangeCtrlMaximum(ScrollBar ctrl, int val)
		{
			ctrl.Maximum = val;
		}
		private delegate void ChangeCtrlVisibleDelegate(Control ctrl, Boolean visible);
		private delegate void ChangeCtrlLocationDelegate(Control ctrl, Point pt);
		private delegate void ChangeCtrlWidthDelegate(Control ctrl, int val);
		private delegate void ChangeCtrlHeightDelegate(Control ctrl, int val);
		private delegate void ChangeCtrlLargeChangeDelegate(ScrollBar ctrl, int val);
		private delegate void ChangeCtrlSmallChangeDelegate(ScrollBar ctrl, int val);
		private delegate void ChangeCtrlMaximumDelegate(ScrollBar ctrl, int val);

		private void displayScrollbar()
		{
			// Called from the worker thread after a load and from the UI thread on a wheel zoom.
			ChangeCtrlVisibleDelegate showInvoker = new ChangeCtrlVisibleDelegate(ChangeCtrlVisible);
			ChangeCtrlLocationDelegate locateInvoker = new ChangeCtrlLocationDelegate(ChangeCtrlLocation);
			ChangeCtrlWidthDelegate widthInvoker = new ChangeCtrlWidthDelegate(ChangeCtrlWidth);
			ChangeCtrlHeightDelegate heightInvoker = new ChangeCtrlHeightDelegate(ChangeCtrlHeight);

			viewRectWidth = this.Width;
			viewRectHeight = this.Height;

			if (actionObject == null)
			{
				hScrollBar.Invoke(showInvoker, hScrollBar, false);
				vScrollBar.Invoke(showInvoker, vScrollBar, false);

				return;
			}

			if (actionObject != null)
				canvasSize = new SizeF(actionObject.XMax * zoom - actionObject.XMin * zoom, actionObject.YMax * zoom - actionObject.YMin * zoom);

			// Display HorizontalScrollbar
			if (viewRectWidth > canvasSize.Width)
			{
				hScrollBar.Invoke(showInvoker, hScrollBar, false);
				viewRectHeight = this.Height;
			}
			else
			{
				hScrollBar.Invoke(showInvoker, hScrollBar, true);
				viewRectHeight = this.Height - hScrollBar.Height;
			}

			// Display VerticalScrollbar
			if (viewRectHeight > canvasSize.Height)
			{
				vScrollBar.Invoke(showInvoker, vScrollBar, false);
				viewRectWidth = this.Width;
			}
			else
			{
				vScrollBar.Invoke(showInvoker, vScrollBar, true);
				viewRectWidth = this.Width - vScrollBar.Width;
			}

			// The bars sit along the bottom and right edges, sized to the view rectangle.
			hScrollBar.Invoke(locateInvoker, hScrollBar, new Point(0, this.Height - hScrollBar.Height));
			hScrollBar.Invoke(widthInvoker, hScrollBar, viewRectWidth);

			vScrollBar.Invoke(locateInvoker, vScrollBar, new Point(this.Width - vScrollBar.Width, 0));
			vScrollBar.Invoke(heightInvoker, vScrollBar, viewRectHeight);
		}

		private void setScrollbarValues()
		{
			ChangeCtrlLargeChangeDelegate Large = new ChangeCtrlLargeChangeDelegate(ChangeCtrlLargeChange);
			ChangeCtrlSmallChangeDelegate Small = new ChangeCtrlSmallChangeDelegate(ChangeCtrlSmallChange);
			ChangeCtrlMaximumDelegate Max = new ChangeCtrlMaximumDelegate(ChangeCtrlMaximum); 

			vScrollBar.Minimum = 0;
			hScrollBar.Minimum = 0;

			if (actionObject == null)
				return;

			// Maximum is the overflow in pixels: a 1000 px canvas in a 600 px view gives 400, with
			// LargeChange 40 and SmallChange 20. If the canvas fits, Maximum keeps its earlier
			// value.
			if(canvasSize.Width - viewRectWidth > 0)
				hScrollBar.Invoke(Max, hScrollBar, ((int)canvasSize.Width - viewRectWidth));

            // When the other bar is showing, its thickness is added to the range.
            if (vScrollBar.Visible)
                hScrollBar.Invoke(Max, hScrollBar, hScrollBar.Maximum + vScrollBar.Width);

			hScrollBar.Invoke(Large, hScrollBar, hScrollBar.Maximum / 10);
			hScrollBar.Invoke(Small, hScrollBar, hScrollBar.Maximum / 20);

			if(canvasSize.Height - viewRectHeight > 0)
				vScrollBar.Invoke(Max, vScrollBar, ((int)canvasSize.Height - viewRectHeight));

            if (hScrollBar.Visible)
                vScrollBar.Invoke(Max, vScrollBar, vScrollBar.Maximum + hScrollBar.Height);

			vScrollBar.Invoke(Large, vScrollBar, vScrollBar.Maximum / 10);
			vScrollBar.Invoke(Small, vScrollBar, vScrollBar.Maximum / 20);
		}

        #region Events
		/// <summary>
		/// Scrolling repaints at once instead of waiting for the timer.
		/// </summary>
		private void vScrollBar_Scroll(object sender, ScrollEventArgs e)
		{
			this.Invalidate();
		}

		private void hScrollBar_Scroll(object sender, ScrollEventArgs e)
		{
			this.Invalidate();
		}

		private void DxfViewer_MouseDown(object sender, MouseEventArgs e)
		{
			ptDown.X = e.X;
			ptDown.Y = e.Y;

			ptPrevMove = ptDown;
		}

		private void DxfViewer_MouseMove(object sender, MouseEventArgs e)
		{
            if (e.Button != MouseButtons.Left)
                return;

			// Dragging right by 10 px lowers the horizontal value by 10, so the drawing follows
			// the mouse. Setting Value this way raises no Scroll event, so the repaint comes from
			// the timer.
			float xOffset = e.X - ptPrevMove.X;
			float yOffset = e.Y - ptPrevMove.Y;
			
			if(hScrollBar.Visible == true)
			{
				float pos = hScrollBar.Value - xOffset;
				// A position outside 0 to Maximum is ignored, so a drag past either end stops the
				// bar rather than clamping it.
				if (pos >= 0 && pos <= hScrollBar.Maximum)
					hScrollBar.Value = (int)pos;
			}

			if(vScrollBar.Visible == true)
			{
				float pos = vScrollBar.Value - yOffset;
				if (pos >= 0 && pos <= vScrollBar.Maximum)
					vScrollBar.Value = (int)pos;
			}

			ptPrevMove.X = e.X;
			ptPrevMove.Y = e.Y;
		}

		private void DxfViewer_MouseUp(object sender, MouseEventArgs e)
		{

		}
		#endregion

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			// The loaded drawing is disposed along with the control.
			if(actionObject != null)
			{
				actionObject.Dispose();
			}

			base.Dispose(disposing);
		}

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.timerRequest = new System.Windows.Forms.Timer(this.components);
            this.vScrollBar = new System.Windows.Forms.VScrollBar();
            this.hScrollBar = new System.Windows.Forms.HScrollBar();
            this.SuspendLayout();
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
            this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
            // 
            // timer
            // 
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // timerRequest
            // 
            this.timerRequest.Tick += new System.EventHandler(this.timerRequest_Tick);
            // 
            // vScrollBar
            // 
            this.vScrollBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vScrollBar.Location = new System.Drawing.Point(605, 0);
            this.vScrollBar.Name = "vScrollBar";
            this.vScrollBar.Size = new System.Drawing.Size(17, 418);
            this.vScrollBar.TabIndex = 4;
            this.vScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.vScrollBar_Scroll);
            // 
            // hScrollBar
            // 
            this.hScrollBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.hScrollBar.Location = new System.Drawing.Point(0, 418);
            this.hScrollBar.Name = "hScrollBar";
            this.hScrollBar.Size = new System.Drawing.Size(605, 17);
            this.hScrollBar.TabIndex = 5;
            this.hScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.hScrollBar_Scroll);
            // 
            // DxfViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.Controls.Add(this.hScrollBar);
            this.Controls.Add(this.vScrollBar);
            this.Name = "DxfViewer";
            this.Size = new System.Drawing.Size(622, 435);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.DxfViewer_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DxfViewer_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.DxfViewer_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.DxfViewer_MouseUp);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
