/*
 * Draws a busy spinner. A UI-thread timer advances step every 100 ms while the control is visible,
 * and each repaint lights the dot whose index equals step, so the bright dot travels around the
 * ring.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace SurferBuddy.Controls
{
    /// <summary>
    /// A small busy sign: eight dots on a circle, one bright, turning while the control is shown.
    /// ThreeDViewer shows it, 51 x 51, in its middle while a file loads.
    /// </summary>
    public class WaitControl : Control
    {
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
        /// <summary>
        /// Index of the bright dot, always 0 to 7 because the Tick handler wraps it modulo 8.
        /// </summary>
        private int step;

        public WaitControl()
        {
            // Double buffering, with all painting done in WM_PAINT, keeps the ten redraws per
            // second from flickering.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Size = new Size(51, 51);
            timer.Tick += delegate { step = (step + 1) % 8; Invalidate(); };
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            // Hiding the control stops the timer, so no ticks or repaints happen while it is
            // unseen.
            timer.Enabled = Visible;
            base.OnVisibleChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // At 51 x 51 the radius is 25.5 - 8 = 17.5, so the outer edge of a dot sits at 25.5 +
            // 17.5 + 4 = 47, inside the control.
            float radius = Math.Min(Width, Height) / 2f - 8f;
            for (int i = 0; i < 8; i++)
            {
                // Dots are 45 degrees apart. Because y grows downward, a rising step moves the
                // bright dot clockwise.
                double angle = Math.PI * i / 4.0;
                float x = Width / 2f + radius * (float)Math.Cos(angle);
                float y = Height / 2f + radius * (float)Math.Sin(angle);
                using SolidBrush brush = new SolidBrush(i == step ? Color.White : Color.FromArgb(110, Color.White));
                e.Graphics.FillEllipse(brush, x - 4f, y - 4f, 8f, 8f);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                timer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
