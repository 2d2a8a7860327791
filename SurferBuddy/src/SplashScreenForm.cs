using System;
using System.Drawing;
using System.Windows.Forms;

namespace SurferBuddy
{
    public class SplashScreenForm : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer timer;
        private Font revisionFont = new Font("Arial", 20);
        private Font copyrightFont = new Font("Arial", 10);
        private Font loadFont = new Font("Arial", 10);

        public SplashScreenForm()
        {
            // UserPaint with double buffering makes OnPaint draw the whole form into an off-screen
            // buffer, so the repaint on every tick does not flicker.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
            InitializeComponent();
            Icon = AppIcon.Value;
            ClientSize = new Size(1280, 720);
            // Centering comes after the client size is final, so it places the 1280×720 area.
            CenterToScreen();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            // A 32-bit copy: Mono's libgdiplus draws a 24-bit image at its own size into the double
            // buffer as nothing, and then nothing of this paint reaches the screen.
            using (Bitmap splash = Properties.Resources.splash)
            using (Bitmap copy = new Bitmap(splash))
            {
                e.Graphics.DrawImage(copy, 0, 0, ClientSize.Width, ClientSize.Height);
            }
            e.Graphics.DrawString(RevisionHistory.GetCurrentFullVersion(), revisionFont, Brushes.White, new Point(73, 150));
            // Guards against a main window that was never constructed; Program builds frmMain
            // before showing the splash, so the status line is normally drawn.
            if (frmMain.main != null)
            {
                e.Graphics.DrawString(frmMain.main.LoadingStatusString, loadFont, Brushes.White, new Point(73, 676));
            }
            String copyright = "Copyright © " + System.DateTime.Now.Year.ToString() + " Dravavia Engineering. All rights reserved.";
            SizeF size = e.Graphics.MeasureString(copyright, loadFont);
            float x = this.ClientSize.Width - size.Width - 48;
            e.Graphics.DrawString(copyright, loadFont, Brushes.White, new PointF(x, 676));

        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Repaints on every tick so a changed LoadingStatusString appears; the designer leaves
            // the timer at its default interval.
            Invalidate();
            if (frmMain.main != null && frmMain.main.IsLoadCompleted)
            {
                Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SplashScreenForm));
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // timer
            // 
            this.timer.Enabled = true;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // SplashScreenForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(1280, 720);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SplashScreenForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SplashScreenForm";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
