/*
 * A gray user control, 545 by 434 pixels at its design size, whose LoadFile only stores the given
 * path in the public FilePath field; the code shown adds no child controls and draws nothing.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SurferBuddy.PreviewControls
{
    public class OfficeViewer : UserControl
    {
        private IContainer components;
        public string FilePath = "";

        public OfficeViewer()
        {
            InitializeComponent();
        }

        public void LoadFile(string filepath, string OfficeType)
        {
            FilePath = filepath;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(100, 100, 100);
            this.Name = "OfficeViewer";
            this.Size = new Size(545, 434);
            this.ResumeLayout(false);
        }
    }
}
