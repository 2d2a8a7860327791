/*
 * A Windows Forms user control that draws one horizontal line with two sliders: a pentagon above
 * the line for the first value and one below it for the second. Each value has its own minimum and
 * maximum. Value setters clamp their input and call Range2Pos to turn values into pixel positions.
 * OnPaint recomputes those positions from the values, draws the ticks, sliders and labels, and
 * stores the slider vertices. The mouse handlers hit-test against those stored vertices, so hits
 * follow the last paint. Dragging moves a pixel position that Pos2Range turns back into both
 * values, raising RangeChanging on each move and RangeChanged on mouse up; the '+' and '-' keys
 * step the slider last clicked.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace CustomTools
{
    /// <summary>
    /// Holds two values, each with its own range, and shares one set of pixel margins between both
    /// sliders so they stay aligned on the same track.
    /// </summary>
    public class DualHorTrackBar : UserControl
    {
        /// <summary>
        /// Range2Pos measures the track along Width for horizontal and along Height otherwise;
        /// orientationBar is only set by its initializer to horizontal.
        /// </summary>
        public enum RangeBarOrientation
        {
            horizontal,
            vertical
        }

        /// <summary>
        /// InitializeComponent never assigns this, so it stays null and Dispose skips it.
        /// </summary>
        private Container components = null;

        /// <summary>
        /// Label hides CboxEnabled and has OnPaint draw LabelText centered at the top; CheckBox and
        /// checkButton show CboxEnabled as a normal box or a toggle button.
        /// </summary>
        public enum CheckStyle
        {
            Label, CheckBox, checkButton
        }
        /// <summary>
        /// Defaults to Label, the enum's zero value; set it through Appearance so the checkbox
        /// visibility and style follow.
        /// </summary>
        public CheckStyle CheckBoxFunction;
        /// <summary>
        /// Drawn by OnPaint in Label mode and copied into the checkbox text by the Appearance and
        /// TEXT setters.
        /// </summary>
        public string LabelText = "Function";
        public string ValuePrefix1 = "Pre1=";
        public string ValuePrefix2 = "Pre2=";
        public Font ValueFont = new Font("Times New Roman", 10.0f, FontStyle.Regular);
        /// <summary>
        /// OnPaint draws the values with ValueFontBrush, not this color, so change it through
        /// Value_Color, which rebuilds the brush.
        /// </summary>
        public Color ValueColor = Color.White;
        public bool DisplayValue1=true;
        public bool DisplayValue2=true;
        public SolidBrush ValueFontBrush = new SolidBrush(Color.White);
        /// <summary>
        /// Reused for every DrawString in OnPaint; with Alignment set to Center, the x passed to
        /// DrawString is the text's horizontal center.
        /// </summary>
        private StringFormat Valuestrformat = new StringFormat();
        /// <summary>
        /// Recolored to ForeColor just before the label text is drawn, so later ForeColor changes
        /// show on the next paint.
        /// </summary>
        public SolidBrush ForeBrush = new SolidBrush(DefaultForeColor);

        /// <summary>
        /// Static, so one value is shared by every instance; each instance keeps its own TickPen
        /// until one of its setters rebuilds it.
        /// </summary>
        public static Color TickColor = Color.Silver;

        /// <summary>
        /// Scratch result of the latest MeasureString call in OnPaint.
        /// </summary>
        private SizeF stringSize;


        //Function variable
        public enum TopBottomOrientation { top, bottom, both }
        private TopBottomOrientation orientationScale = TopBottomOrientation.bottom;

        /// <summary>
        /// Upper limit for TickLength; the HeightOfBar and HeightOfMark setters keep it at most
        /// MarkHeight - 2.
        /// </summary>
        private int BarHeight = 8;
        /// <summary>
        /// Sets the horizontal margins: XPosMin = MarkWidth + 1 and track length = Width - 2 *
        /// MarkWidth - 2. For example, width 344 gives XPosMin 9, XPosMax 335 and length 326.
        /// </summary>
        private int MarkWidth = 8;
        private int MarkHeight = 20;

        // operation
        public int TickMarkLength = 6;
        /// <summary>
        /// Number of intervals between ticks; OnPaint draws numAxisDivision + 1 ticks only when
        /// this is above 1.
        /// </summary>
        private int numAxisDivision = 10;

        //DataRange
        private double Maximum1 = 255;
        /// <summary>
        /// Values are stored as doubles, but Pos2Range only adds whole-number offsets and the
        /// public properties read and write ints.
        /// </summary>
        private double Minimum1 = 0;
        private double Maximum2 = 255;
        private double Minimum2 = 0;
        private double Value1 = 100;
        private double Value2 = 100;

        /// <summary>
        /// When true, the '+' and '-' keys keep Value2 at or above Value1 by pushing the other
        /// value; dragging does not check this.
        /// </summary>
        public bool EnableValue2 = true;

        //Optional Properties
        public Color colorInner = Color.LightGreen;
        public Color colorRange = Color.Lime;
        public Color colorShadowLight = Color.Lime;
        public Color colorShadowDark = Color.FromKnownColor(KnownColor.ControlDarkDark);
        /// <summary>
        /// Built from the static tickmarkWidth, which is initialized before any instance field. The
        /// TickLength, TickMarkWidth and TickCOLOR setters rebuild it.
        /// </summary>
        public Pen TickPen = new Pen(TickColor, tickmarkWidth);
        //Variables
        private int sizeShadow = 1;

        /// <summary>
        /// Five vertices of each slider's pentagon, rewritten on every paint and read by
        /// OnMouseDown and OnMouseMove for hit tests.
        /// </summary>
        private Point[] MarkPnt1 = new Point[5];
        private Point[] MarkPnt2 = new Point[5];

        public bool CheckBoxEnabled;

        /// <summary>
        /// Static and shared by all instances, like TickColor.
        /// </summary>
        public static int tickmarkWidth = 2;

        public enum ActiveMarkType { none = 0, left = 1, right = 2 }
        /// <summary>
        /// Chooses which value the '+' and '-' keys change; set by clicking or dragging a slider
        /// and cleared when focus leaves.
        /// </summary>
        private ActiveMarkType ActiveMark;
        private RangeBarOrientation orientationBar = 0;

        /// <summary>
        /// Pixel x of each slider's tip, PosL for value 1 and PosR for value 2.
        /// </summary>
        private int PosL;
        private int PosR;

        /// <summary>
        /// Only OnPaint assigns these, so both are 0 until the first paint, and Range2Pos offsets
        /// from 0 before then.
        /// </summary>
        private int XPosMin;
        private int XPosMax;

        /// <summary>
        /// Drag flags: set by mouse down over a slider, cleared by any mouse up.
        /// </summary>
        private bool MoveLMark = false;
        /// <summary>
        /// Its Checked state gates keyboard edits; in the non-Label styles, an unchecked box paints
        /// the sliders gray.
        /// </summary>
        public CheckBox CboxEnabled;
        private bool MoveRMark = false;

        public DualHorTrackBar()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Standard dispose pattern: managed components only when disposing, then the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Creates the checkbox as a toggle button at (3, -4), makes the background transparent,
        /// sets the default size to 344 by 64 and wires every event handler this control uses.
        /// </summary>
        private void InitializeComponent()
        {
            this.CboxEnabled = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();

            this.CboxEnabled.Appearance = System.Windows.Forms.Appearance.Button;
            this.CboxEnabled.AutoSize = true;
            this.CboxEnabled.Location = new System.Drawing.Point(3, -4);
            this.CboxEnabled.Margin = new System.Windows.Forms.Padding(0);
            this.CboxEnabled.Name = "CboxEnabled";
            this.CboxEnabled.Size = new System.Drawing.Size(89, 23);
            this.CboxEnabled.TabIndex = 0;
            this.CboxEnabled.Text = "Dual Track Bar";
            this.CboxEnabled.UseVisualStyleBackColor = true;
            this.CboxEnabled.CheckedChanged += new System.EventHandler(this.Enabled_CheckedChanged);

            this.BackColor = Color.Transparent;
            this.Controls.Add(this.CboxEnabled);
            this.Name = "DualHorTrackBar";
            this.Size = new System.Drawing.Size(344, 64);
            this.Load += new System.EventHandler(this.OnLoad);
            this.SizeChanged += new System.EventHandler(OnSizeChanged);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaint);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.Leave += new System.EventHandler(this.OnLeave);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
            this.Resize += new System.EventHandler(this.OnResize);

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        //Properties

        //Value
        public Font Value_Font
        {
            get { return ValueFont; }
            // OnPaint measures ValueFont on each paint, so a new font also moves the line down or
            // up.
            set { ValueFont = value; Invalidate(); }
        }



        public Color Value_Color
        {
            get { return ValueColor; }
            set
            {
                ValueColor = value;
                // A new brush is needed because OnPaint draws values with ValueFontBrush.
                ValueFontBrush = new SolidBrush(ValueColor);
                this.Invalidate();
            }
        }

        /// <summary>
        /// The getter reads the checkbox, while the setter writes both the checkbox and LabelText
        /// so the two stay equal.
        /// </summary>
        public string TEXT
        {
            get { return CboxEnabled.Text; }
            set
            {
                this.CboxEnabled.Text = value;
                this.LabelText = value;
                Invalidate();
            }
        }

        public string Prefix_1
        {
            get
            {
                return ValuePrefix1;
            }
            set
            {
                ValuePrefix1 = value;
                Invalidate();
            }
        }
        public string Prefix_2
        {
            get
            {
                return ValuePrefix2;
            }
            set
            {
                ValuePrefix2 = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Copies LabelText into the checkbox first, so a visible checkbox shows the current label.
        /// </summary>
        public CheckStyle Appearance
        {
            get
            {
                return CheckBoxFunction;

            }
            set
            {
                CheckBoxFunction = value;
                CboxEnabled.Text = LabelText;
                switch (value)
                {
                    case CheckStyle.Label:
                        CboxEnabled.Visible = false;
                        break;
                    case CheckStyle.CheckBox:
                        CboxEnabled.Visible = true;
                        CboxEnabled.Appearance = System.Windows.Forms.Appearance.Normal;
                        break;
                    case CheckStyle.checkButton:
                        CboxEnabled.Visible = true;
                        CboxEnabled.Appearance = System.Windows.Forms.Appearance.Button;
                        break;
                }
                Invalidate();
            }
        }
        public bool Display_Value1
        {
            get
            {
                return DisplayValue1;
            }
            set
            {
                DisplayValue1 = value;
                Invalidate();
            }
        }
        public bool Display_Value2
        {
            get
            {
                return DisplayValue2;
            }
            set
            {
                DisplayValue2 = value;
                Invalidate();
            }
        }
        //Axis
        public int TickLength
        {
            get
            {
                return (TickMarkLength);
            }
            set
            {
                // Clamped to 1..BarHeight; with BarHeight 8, 20 becomes 8 and 0 becomes 1.
                TickMarkLength = Math.Min(Math.Max(1, value), BarHeight);
                TickPen = new Pen(TickColor, tickmarkWidth);
                Invalidate();
                // Update paints at once instead of waiting for the next paint message.
                Update();
            }
        }

        public int TickMarkWidth
        {
            get
            {
                return (tickmarkWidth);
            }
            set
            {
                // Writes the shared static, so other instances pick it up the next time they
                // rebuild their pens.
                tickmarkWidth = value;
                TickPen = new Pen(TickColor, tickmarkWidth);
                Invalidate();
                Update();
            }
        }

        //Track Bar

        //(y-Pos) of marks half above and half below the bar

        public int HeightOfMark
        {
            get
            {
                return (MarkHeight);
            }
            set
            {
                // Keeps the mark at least 2 pixels taller than the bar; with BarHeight 8, any
                // value below 10 becomes 10.
                MarkHeight = Math.Max(BarHeight + 2, value);
                Invalidate();
                Update();
            }
        }

        public int HeightOfBar
        {
            get
            {
                return (BarHeight);
            }
            set
            {
                // Only an upper bound is applied; with MarkHeight 20, 30 becomes 18.
                BarHeight = Math.Min(value, MarkHeight - 2);
                Invalidate();
                Update();
            }
        }

        public int VALUE_2
        {
            // Truncates the stored double toward zero.
            get { return ((int)Value2); }
            set
            {
                // Clamped into Minimum2..Maximum2; with the default range, 300 becomes 255 and -5
                // becomes 0.
                Value2 = value;
                if (Value2 < Minimum2)
                {
                    Value2 = Minimum2;
                }
                else
                {
                    if (Value2 > Maximum2)
                    {
                        Value2 = Maximum2;
                    }
                }
                // Range2Pos recomputes both PosL and PosR, not just the slider for this value.
                Range2Pos();
                Invalidate(true);
            }
        }
        public int VALUE_1
        {
            get { return ((int)Value1); }
            set
            {
                // Same clamping as VALUE_2 but against the first range.
                Value1 = value;
                if (Value1 < Minimum1)
                {
                    Value1 = Minimum1;
                }
                else
                {
                    if (Value1 > Maximum1)
                    {
                        Value1 = Maximum1;
                    }
                }
                Range2Pos();
                Invalidate(true);
            }
        }
        public int Max_1
        {
            get { return ((int)Maximum1); }
            set
            {
                // Lowering the maximum pulls Value1 down with it; the minimum is left as it is.
                Maximum1 = value;
                if (Value1 > Maximum1)
                {
                    Value1 = Maximum1;
                }
                Range2Pos();
                Invalidate(true);
            }
        }

        public int Min_1
        {
            get { return ((int)Minimum1); }
            set
            {
                // Raising the minimum pulls Value1 up with it.
                Minimum1 = value;
                if (Value1 < Minimum1)
                {
                    Value1 = Minimum1;
                }
                Range2Pos();
                Invalidate(true);
            }
        }
        public int Max_2
        {
            get { return ((int)Maximum2); }
            set
            {
                // Lowering the maximum pulls Value2 down with it.
                Maximum2 = value;
                if (Value2 > Maximum2)
                {
                    Value2 = Maximum2;
                }
                Range2Pos();
                Invalidate(true);
            }
        }

        public int Min_2
        {
            get { return ((int)Minimum2); }
            set
            {
                // Raising the minimum pulls Value2 up with it.
                Minimum2 = value;
                if (Value2 < Minimum2)
                {
                    Value2 = Minimum2;
                }
                Range2Pos();
                Invalidate(true);
            }
        }

        //Other properties
        public int DivisionNum
        {
            get { return numAxisDivision; }
            set
            {
                numAxisDivision = value;
                // Refresh invalidates and repaints at once.
                this.Refresh();
            }
        }

        public Color InnerColor
        {
            get { return colorInner; }
            set
            {
                colorInner = value;
                this.Refresh();
            }
        }

        public Color TickCOLOR
        {
            get { return TickColor; }
            set
            {
                // Writes the shared static color, then rebuilds only this instance's pen.
                TickColor = value;
                TickPen = new Pen(TickColor, tickmarkWidth);
                this.Refresh();
            }
        }


        public Color RangeColor
        {
            get { return colorRange; }
            set
            {
                colorRange = value;
                this.Refresh();
            }
        }
        public Color ShadowLightColor
        {
            get { return colorShadowLight; }
            set
            {
                colorShadowLight = value;
                this.Refresh();
            }
        }
        public Color ShadowDarkColor
        {
            get { return colorShadowDark; }
            set
            {
                colorShadowDark = value;
                this.Refresh();
            }
        }


        //Events
        public delegate void RangeChangedEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Raised on every mouse up, whether or not a slider moved, and after each '+' or '-' key
        /// that changes a value.
        /// </summary>
        public event RangeChangedEventHandler RangeChanged;
        public delegate void RangeChangingEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Raised on each drag step and when the checkbox is toggled.
        /// </summary>
        public event RangeChangedEventHandler RangeChanging;


        //Methods

        //Painting
        private void OnPaint(object sender, PaintEventArgs e)
        {
            // numlen becomes half the label width plus a 7 pixel gap, the distance from the slider
            // to the label's center.
            string NumberString = "";
            int numlen = 5;
            int Height = base.Height;
            int Width = base.Width;

            // Both tick positions are reassigned below from TotalHeightOfFont.
            int TopYTick = Height / 2 + 4;
            int BottomYTick = TopYTick + 8;

            //Pens and brushes
            using Pen rangePen = new Pen(colorRange);
            using Pen lightPen = new Pen(colorShadowLight);
            using Pen darkPen = new Pen(colorShadowDark, 1);
            using SolidBrush lightBrush = new SolidBrush(colorShadowLight);
            using SolidBrush darkBrush = new SolidBrush(colorShadowDark);
            using SolidBrush rangeBrush = new SolidBrush(colorRange);


            //Font size
            SizeF size = e.Graphics.MeasureString("12", ValueFont);
            // Height of one line of ValueFont, measured on the text "12".
            int ValueHeight = (int)size.Height;

            //Tune the height of valueFont;
            int TotalHeightOfFont = ValueHeight;
            // Height of the header above the value labels: the label text height in Label mode (0
            // when the text is empty), or the checkbox height otherwise.
            int ybase = 0;

            if (CheckBoxFunction == CheckStyle.Label)
            {
                using SolidBrush innerBrush = new SolidBrush(colorInner);
                if (LabelText.Length > 0)
                {
                    size = e.Graphics.MeasureString(LabelText, Font);
                    ybase += (int)size.Height;
                }
            }
            else
            {
                ybase += CboxEnabled.Height;

                if (CboxEnabled.Checked == false)
                {
                    using SolidBrush uInnerBrush = new SolidBrush(System.Drawing.Color.FromKnownColor(KnownColor.InactiveCaption));
                    // An unchecked box dims the slider fill; rangeBrush is created anew on each
                    // paint, so the color returns once the box is checked.
                    rangeBrush.Color = System.Drawing.Color.DimGray;
                }
            }

            // Y of the main line: header plus one value-font line. For example, a checkbox 23 high
            // and a font 16 high put the line at y = 39.
            TotalHeightOfFont += ybase;


            XPosMin = MarkWidth + 1;
            XPosMax = Width - MarkWidth - 1;

            // Check PosL PosR
            if (PosL < XPosMin)
            {
                PosL = XPosMin;
            }
            if (PosL > XPosMax)
            {
                PosL = XPosMax;
            }
            if (PosR > XPosMax)
            {
                PosR = XPosMax;
            }
            if (PosR < XPosMin)
            {
                PosR = XPosMin;
            }

            // Recomputes both positions from the values, so the sliders drawn always follow Value1
            // and Value2 rather than the clamps above.
            Range2Pos();

            //Y-Position of marks
            TopYTick = TotalHeightOfFont - 3;
            BottomYTick = TotalHeightOfFont + 3;

            //Draw the big line

            e.Graphics.DrawLine(darkPen, 2, TotalHeightOfFont, Width - 2, TotalHeightOfFont);

            if (this.PosL < 0) { this.PosL = 0; }
            if (PosR > XPosMax) { PosR = XPosMax; }

            int XPOS = MarkWidth + 1;

            if (this.numAxisDivision > 1)
            {
                // With width 344 and 10 divisions, the span is 326 and Xstep is 32.6, so tick 3
                // lands at round(97.8) + 9 = 107.
                double Xstep = (double)(this.XPosMax - this.XPosMin) / this.numAxisDivision;
                for (int i = 0; i < this.numAxisDivision + 1; i++)
                {
                    int xtick = (int)Math.Round(i * Xstep) + XPOS;
                    e.Graphics.DrawLine(TickPen, xtick, TopYTick, xtick, BottomYTick);
                }
            }

            //DrawColored left slider
            MarkPnt1[0].X = PosL - 5;
            MarkPnt1[0].Y = TotalHeightOfFont - 17;

            MarkPnt1[1].X = PosL + 5;
            MarkPnt1[1].Y = TotalHeightOfFont - 17;

            MarkPnt1[2].X = PosL + 5;
            MarkPnt1[2].Y = TotalHeightOfFont - 7;

            MarkPnt1[3].X = PosL;
            MarkPnt1[3].Y = TotalHeightOfFont - 2;

            MarkPnt1[4].X = PosL - 5;
            MarkPnt1[4].Y = TotalHeightOfFont - 7;

            e.Graphics.FillPolygon(rangeBrush, MarkPnt1);

            e.Graphics.DrawLine(darkPen, MarkPnt1[0], MarkPnt1[1]);
            e.Graphics.DrawLine(darkPen, MarkPnt1[1], MarkPnt1[2]);
            e.Graphics.DrawLine(darkPen, MarkPnt1[2], MarkPnt1[3]);
            e.Graphics.DrawLine(darkPen, MarkPnt1[3], MarkPnt1[4]);
            e.Graphics.DrawLine(darkPen, MarkPnt1[4], MarkPnt1[0]);

            //Draw right slider
            MarkPnt2[0].X = PosR - 5;
            MarkPnt2[0].Y = TotalHeightOfFont + 17;

            MarkPnt2[1].X = PosR + 5;
            MarkPnt2[1].Y = TotalHeightOfFont + 17;

            MarkPnt2[2].X = PosR + 5;
            MarkPnt2[2].Y = TotalHeightOfFont + 7;

            MarkPnt2[3].X = PosR;
            MarkPnt2[3].Y = TotalHeightOfFont + 2;

            MarkPnt2[4].X = PosR - 5;
            MarkPnt2[4].Y = TotalHeightOfFont + 7;

            e.Graphics.FillPolygon(rangeBrush, MarkPnt2);

            e.Graphics.DrawLine(darkPen, MarkPnt2[0], MarkPnt2[1]);
            e.Graphics.DrawLine(darkPen, MarkPnt2[1], MarkPnt2[2]);
            e.Graphics.DrawLine(darkPen, MarkPnt2[2], MarkPnt2[3]);
            e.Graphics.DrawLine(darkPen, MarkPnt2[3], MarkPnt2[4]);
            e.Graphics.DrawLine(darkPen, MarkPnt2[4], MarkPnt2[0]);

            //Draw Lable
            if (DisplayValue2)
            {
                // Value 2 goes under the line. It sits left of the slider when the value is above
                // Maximum2 / 2.0 and right of it otherwise; for example, with maximum 255, a value
                // of 200 goes left.
                NumberString = Prefix_2 + Value2.ToString();
                stringSize = e.Graphics.MeasureString(NumberString, ValueFont);
                numlen = (int)(stringSize.Width / 2f) + 7;



                if (Value2 > Maximum2 / 2.0)
                {
                    Valuestrformat.Alignment = StringAlignment.Center;
                    Valuestrformat.LineAlignment = StringAlignment.Near;
                    // With LineAlignment Near, the text's top sits 2 pixels under the line.
                    e.Graphics.DrawString(NumberString, ValueFont, ValueFontBrush, PosR - numlen, TotalHeightOfFont + 2, Valuestrformat);
                }
                else
                {
                    Valuestrformat.Alignment = StringAlignment.Center;
                    Valuestrformat.LineAlignment = StringAlignment.Near;
                    e.Graphics.DrawString(NumberString, ValueFont, ValueFontBrush, PosR + numlen, TotalHeightOfFont + 2, Valuestrformat);
                }
            }
            if (DisplayValue1)
            {
                // Value 1 goes above the line, using the same left or right choice against
                // Maximum1 / 2.0.
                NumberString = Prefix_1 + Value1.ToString();
                stringSize = e.Graphics.MeasureString(NumberString, ValueFont);
                numlen = (int)(stringSize.Width / 2f) + 7;



                if (Value1 > Maximum1 / 2.0)
                {
                    Valuestrformat.Alignment = StringAlignment.Center;
                    Valuestrformat.LineAlignment = StringAlignment.Near;
                    // Its top is ValueHeight + 2 above the line, so the text ends just over the
                    // line.
                    e.Graphics.DrawString(NumberString, ValueFont, ValueFontBrush, PosL - numlen, TotalHeightOfFont - (ValueHeight + 2), Valuestrformat);
                }
                else
                {
                    Valuestrformat.Alignment = StringAlignment.Center;
                    Valuestrformat.LineAlignment = StringAlignment.Near;
                    e.Graphics.DrawString(NumberString, ValueFont, ValueFontBrush, PosL + numlen, TotalHeightOfFont - (ValueHeight + 2), Valuestrformat);
                }
            }
            // Only the Label style draws the header text, centered on the control's width at y =
            // -3.
            if (CheckBoxFunction == CheckStyle.Label && LabelText.Length > 0)
            {
                Valuestrformat.Alignment = StringAlignment.Center;
                stringSize = e.Graphics.MeasureString(LabelText, Font);

                int centerX = base.Width / 2;
                ForeBrush.Color = ForeColor;

                e.Graphics.DrawString(LabelText, Font, ForeBrush, centerX, -3, Valuestrformat);
            }
        }

        //Mouse Actions
        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            //Left and Right sliders
            Rectangle leftSlider = new Rectangle(MarkPnt1[0].X, MarkPnt1[0].Y, 10, 16);
            // Hit boxes are 10 by 16 from the first vertex: the left box spans from 17 to 1 pixel
            // above the line, the right box from 2 to 18 pixels below it.
            Rectangle rightSlider = new Rectangle(MarkPnt2[0].X, MarkPnt2[3].Y, 10, 16);


            //Left slider
            if (leftSlider.Contains(e.X, e.Y))
            {
                // Capturing the mouse keeps move and up events coming while the pointer drags
                // outside the control.
                Capture = true;
                MoveLMark = true;
                ActiveMark = ActiveMarkType.left;
                Invalidate(true);
            }

            //Right slider
            if (rightSlider.Contains(e.X, e.Y))
            {
                // Checked after the left slider, so if both boxes contained the point, the right
                // slider would end up active.
                Capture = true;
                MoveRMark = true;
                ActiveMark = ActiveMarkType.right;
                Invalidate(true);
            }
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            // Every mouse up ends any drag and reports RangeChanged.
            Capture = false;
            MoveLMark = false;
            MoveRMark = false;

            Invalidate();
            this.OnRangeChanged(EventArgs.Empty);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            //Left and right mark control rectangles
            Rectangle leftSlider = new Rectangle(MarkPnt1[0].X, MarkPnt1[0].Y, 10, 16);
            Rectangle rightSlider = new Rectangle(MarkPnt2[0].X, MarkPnt2[3].Y, 10, 16);

            //Change cursors
            if (leftSlider.Contains(e.X, e.Y) || rightSlider.Contains(e.X, e.Y))
            {
                Cursor = Cursors.SizeWE;
            }
            else
            {
                Cursor = Cursors.Arrow;
            }

            //Left slider control
            if (MoveLMark == true)
            {
                Cursor = Cursors.SizeWE;

                // The mouse x is clamped to the track before the conversion, so dragging past an
                // end holds the slider at that end's value.
                PosL = e.X;
                if (PosL < XPosMin) { PosL = XPosMin; }
                if (PosL > XPosMax) { PosL = XPosMax; }

                Pos2Range();
                ActiveMark = ActiveMarkType.left;
                Invalidate(true);

                this.OnRangeChanging(EventArgs.Empty);
                // Returning here means only one slider moves per event.
                return;
            }

            //Right slider control
            if (MoveRMark == true)
            {
                Cursor = Cursors.SizeWE;

                PosR = e.X;
                if (PosR > XPosMax) { PosR = XPosMax; }
                if (PosR < XPosMin) { PosR = XPosMin; }

                Pos2Range();
                ActiveMark = ActiveMarkType.right;
                Invalidate(true);

                this.OnRangeChanging(EventArgs.Empty);
            }
        }

        //Convert from x-position to data value
        private void Pos2Range()
        {
            // Converts both positions at once. For example, width 344 gives Length 326; PosL 172
            // gives 163 / 326 = 0.5, so with range 0..255, round(127.5) = 128 under the default
            // to-even rounding, and the int cast keeps the value whole.
            int Length = base.Width - 2 * MarkWidth - 2;

            this.Value1 = this.Minimum1 + (int)Math.Round((this.Maximum1 - Minimum1) * ((PosL - XPosMin) / (double)Length));
            // PosR is also measured from XPosMin, since both sliders share one track.
            this.Value2 = this.Minimum2 + (int)Math.Round((this.Maximum2 - Minimum2) * ((PosR - XPosMin) / (double)Length));
        }

        //Convert from data value to x-position
        private void Range2Pos()
        {
            // Inverse of Pos2Range. For example, Value1 128 in 0..255 on a 326 pixel track gives 9
            // + round(163.6) = 173.
            int Length;

            if (orientationBar == RangeBarOrientation.horizontal)
            {
                Length = base.Width;
            }
            else
            {
                Length = base.Height;
            }

            Length = Length - 2 * MarkWidth - 2;
            PosL = XPosMin + (int)Math.Round(Length * (this.Value1 - Minimum1) / (this.Maximum1 - Minimum1));
            PosR = XPosMin + (int)Math.Round(Length * (this.Value2 - Minimum2) / (this.Maximum2 - this.Minimum2));
        }

        //Invalidate on resize
        private void OnResize(object sender, EventArgs e)
        {
            Invalidate(true);
        }

        //Modify value with keypress
        private void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            // Keys work only while CboxEnabled is checked; this holds in the Label style too,
            // where the checkbox is hidden.
            if (CboxEnabled.Checked == true)
            {
                if (ActiveMark == ActiveMarkType.left)
                {
                    if (e.KeyChar == '+')
                    {
                        // Steps by 1 and clamps to Maximum1; then, with EnableValue2 set, drags
                        // Value2 up so it is not below Value1.
                        this.Value1 = this.Value1 + 1;
                        if (this.Value1 > Maximum1)
                        {
                            Value1 = Maximum1;
                        }
                        if ((this.EnableValue2 == true) && (this.Value2 < this.Value1))
                        {
                            Value2 = Value1;
                        }
                        this.OnRangeChanged(EventArgs.Empty);
                    }
                    else if (e.KeyChar == '-')
                    {
                        Value1 = Value1 - 1;
                        if (Value1 < Minimum1)
                        {
                            Value1 = Minimum1;
                        }
                        this.OnRangeChanged(EventArgs.Empty);
                    }
                }
                else if (ActiveMark == ActiveMarkType.right)
                {
                    if (e.KeyChar == '+')
                    {
                        Value2 = Value2 + 1;
                        if (Value2 > Maximum2)
                        {
                            Value2 = Maximum2;
                        }
                        this.OnRangeChanged(EventArgs.Empty);
                    }
                    else if (e.KeyChar == '-')
                    {
                        // Steps down, clamps to Minimum2, and with EnableValue2 set pulls Value1
                        // down so it does not exceed Value2.
                        Value2 = Value2 - 1;
                        if (Value2 < Minimum2)
                        {
                            Value2 = Minimum2;
                        }
                        if ((this.EnableValue2 == true) && (this.Value2 < this.Value1))
                        {
                            Value1 = Value2;
                        }
                        this.OnRangeChanged(EventArgs.Empty);
                    }
                }
                // Only the values changed here; the repaint's call to Range2Pos moves the sliders
                // to match.
                Invalidate(true);
            }
        }


        //Initialization on startup
        private void OnLoad(object sender, EventArgs e)
        {
            //Settings for smoother painting (ResizeRedraw=True not needed)
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.UserPaint, true);
        }

        //Invalidate on size change
        private void OnSizeChanged(object sender, EventArgs e)
        {
            Invalidate(true);
            Update();
        }


        //Clear active mark on leave
        private void OnLeave(object sender, EventArgs e)
        {
            // After focus leaves, keys edit nothing until a slider is clicked again.
            ActiveMark = ActiveMarkType.none;
        }


        //Raise OnRangeChanged event
        public virtual void OnRangeChanged(EventArgs e)
        {
            // Raises the event only when a handler is attached.
            if (RangeChanged != null)
            {
                RangeChanged(this, e);
            }
        }

        public virtual void OnRangeChanging(EventArgs e)
        {
            if (RangeChanging != null)
            {
                RangeChanging(this, e);
            }
        }

        //Redraw when box is enabled
        private void Enabled_CheckedChanged(object sender, EventArgs e)
        {
            // The checkbox's event args are passed on, with this control as the sender, and the
            // repaint picks up the grayed or colored slider fill.
            if (RangeChanging != null)
            {
                RangeChanging(this, e);
            }
            Invalidate(true);
        }
    }
}
