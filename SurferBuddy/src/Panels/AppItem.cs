/*
 * Shows one launcher entry as a row with a label, a run button, a text box, a link button and a
 * delete button, backed by an AppItemObject. SetSetting copies the entry into the controls. After
 * that, every change to the box is written back into setting.path or setting.url, chosen by
 * WebURLIsBeingShown, so handlers set that flag before they change Text. A quick second click on
 * run starts the program at the path. Double-clicking the box opens the link or picks a new
 * program, and delete passes the entry's key to OnDeleteItem.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using SurferBuddy.Properties;
using System.IO;


namespace SurferBuddy.Panels
{
    /// <summary>
    /// One launcher row. The text box shows either the program path or the web link, and
    /// WebURLIsBeingShown says which. Every write to the box goes back into that field of setting.
    /// </summary>
    public class AppItem : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Callback type for the two hooks below: it receives the link for OpenWebBrowserWithURL
        /// and the entry key for OnDeleteItem.
        /// </summary>
        public delegate void stringDelegate(string command);

        private System.ComponentModel.IContainer components;
        public System.Windows.Forms.Button buttonExecute;
        public System.Windows.Forms.Button btnDelete;
        public System.Windows.Forms.Button buttonGOTOURL;
        public System.Windows.Forms.Label LabelApplicationName;
        public System.Windows.Forms.TextBox textBoxEXELocation;
        string URL = "";
        public AppItemObject setting { get; set; }
        public string ApplicationPath = "";
        public bool WebURLIsBeingShown = false;
        bool chooseFolder = false;
        public stringDelegate OpenWebBrowserWithURL;
        public stringDelegate OnDeleteItem;
        /// <summary>
        /// Start time of the previous run-button click. It begins at construction time, so a first
        /// click within 700 ms of creating the row already counts as a double click.
        /// </summary>
        DateTime lastEXEClick = DateTime.Now;
        DateTime lastWEBClick = DateTime.Now;

        public AppItem()
        {
            InitializeComponent();
        }

        public void SetSetting(AppItemObject itemSetting)
        {
            // setting has to be assigned before the Text write below, because that write can raise
            // TextChanged, which stores the text into setting.
            setting = itemSetting;
            LabelApplicationName.Text = itemSetting.label;
            textBoxEXELocation.Text = itemSetting.path;
            buttonExecute.Image = GetIconWithPath(itemSetting.path);
        }

        /// <summary>
        /// A file gets its own associated icon, a folder gets the open icon, and a path that exists
        /// as neither gets the warning icon.
        /// </summary>
        public Image GetIconWithPath(string path)
        {
            if (File.Exists(path))
            {
                // Gets the icon Windows associates with the file, such as the program's own icon
                // for an .exe.
                Icon icon = Icon.ExtractAssociatedIcon(path);
                return icon.ToBitmap();
            }
            else if (Directory.Exists(path))
            {
                //needs to be a folder
                return Resources.open_32x32;
            }
            else
            {
                //IS NEITHER A FILE OR FOLDER
                return Resources.warning_32x32;
            }
        }

        public string GetFileDecription(string path)
        {
            // Only called after the file dialog returns a chosen file. GetVersionInfo throws
            // FileNotFoundException for a path that does not exist.
            FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(path);
            // Falls back to the bare file name when the description is empty: "C:\x\cam.exe" gives
            // "cam".
            if (myFileVersionInfo.FileDescription != System.String.Empty)
                return myFileVersionInfo.FileDescription;
            else
                return System.IO.Path.GetFileNameWithoutExtension(path);
        }

        private void buttonGOTOURL_Click(object sender, EventArgs e)
        {
            WebURLIsBeingShown = true;
            // The flag is set first, so the TextChanged raised here stores the link back into
            // setting.url and leaves the path alone.
            textBoxEXELocation.Text = setting.url;

            lastWEBClick = DateTime.Now;
        }

        private void buttonExecute_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                WebURLIsBeingShown = false;
                textBoxEXELocation.Text = ApplicationPath;
                return;
            }

            WebURLIsBeingShown = true;
            textBoxEXELocation.Text = URL;
        }

        private void buttonGOTOURL_MouseDown(object sender, MouseEventArgs e)
        {
            // Only the right button opens the link, and nothing happens when no handler is
            // attached.
            if (e.Button == MouseButtons.Right)
            {
                if (OpenWebBrowserWithURL == null)
                    return;
                OpenWebBrowserWithURL(setting.url);
                return;
            }
        }

        private void textBoxEXELocation_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // The flag picks the action: the link view opens the link in the browser callback, and
            // the path view lets the user choose a new program.
            if (WebURLIsBeingShown)
            {
                if (OpenWebBrowserWithURL == null)
                    return;
                OpenWebBrowserWithURL(setting.url);
                return;
            }
            OpenFileDialog openFileDialog = new OpenFileDialog();
            if (!string.IsNullOrEmpty(textBoxEXELocation.Text))
            {
                // GetDirectoryName throws on characters that are not allowed in a path. The error
                // is ignored, and the dialog then opens in its default folder.
                try
                {
                    string directory = Path.GetDirectoryName(textBoxEXELocation.Text);
                    openFileDialog.InitialDirectory = directory;
                }
                catch (Exception) { }
            }
            if (DialogResult.OK == openFileDialog.ShowDialog())
            {
                // The chosen file replaces path, key and label together. The Text write below then
                // raises TextChanged, which stores the same path again and refreshes the icon.
                setting.path = openFileDialog.FileName;
                // key is the file name without extension and identifies the row to OnDeleteItem.
                setting.key = Path.GetFileNameWithoutExtension(setting.path);
                setting.label = GetFileDecription(setting.path);
                textBoxEXELocation.Text = setting.path;
                LabelApplicationName.Text = setting.label;
                buttonExecute.Image = GetIconWithPath(setting.path);
            }
            return;
        }

        private void ValidateExeLocation()
        {
            //if not shown on online button
            if (!WebURLIsBeingShown)
            {
                //validated so draw black
                textBoxEXELocation.ForeColor = Color.Black;
                // Runs on every path edit, so while a path is typed the icon stays the warning one
                // until the text names an existing file or folder.
                buttonExecute.Image = GetIconWithPath(setting.path);
            }
        }

        /// <summary>
        /// Also wired to the box's Click, so a click stores the current text again. The flag must
        /// be set before Text is changed, or the text lands in the wrong field.
        /// </summary>
        private void textBoxEXELocation_TextChanged(object sender, EventArgs e)
        {
            if (WebURLIsBeingShown)
            {
                setting.url = textBoxEXELocation.Text;
                return;
            }

            setting.path = textBoxEXELocation.Text;
            ValidateExeLocation();
        }

        private void buttonExecute_Click(object sender, EventArgs e)
        {
            WebURLIsBeingShown = false;
            // Switching back to the path view makes the launch below use setting.path, even if the
            // link was showing before the click.
            textBoxEXELocation.Text = setting.path;

            //can only run one instance, so we want to double click here
            TimeSpan timeClick = DateTime.Now.Subtract(lastEXEClick);
            // Two clicks within 700 ms count as a double click. lastEXEClick is updated on every
            // click, so a third quick click counts too.
            if (timeClick.TotalMilliseconds < 700)
            {
                try
                {
                    //click is a double so run it
                    if (File.Exists(textBoxEXELocation.Text))
                    {
                        //THIS EXE should only have 1 running instance
                        Process[] running = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(textBoxEXELocation.Text));
                        if (running.Length != 0)
                        {
                            MessageBox.Show("An instance of the selected application is already running/starting up.  Please use that instance.");
                        }
                        else
                        {
                            Process.Start(textBoxEXELocation.Text);
                        }
                    }
                    else
                    {
                        MessageBox.Show("Invalid EXE path.  Please try again.");
                    }
                }
                catch (Exception ex)
                {
                    // Start failures are only written to the trace, and the user sees nothing.
                    Trace.WriteLine(ex);
                }
            }
            lastEXEClick = DateTime.Now;
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (OnDeleteItem == null)
                return;

            // key comes from the file name when a program was picked by double-clicking the box,
            // otherwise from the entry given to SetSetting.
            OnDeleteItem(this.setting.key);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the row at 761 by 55. The text box is anchored left and right so it stretches
        /// with the row, while the link and delete buttons are anchored to the right edge.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonExecute = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.buttonGOTOURL = new System.Windows.Forms.Button();
            this.LabelApplicationName = new System.Windows.Forms.Label();
            this.textBoxEXELocation = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // buttonExecute
            // 
            this.buttonExecute.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonExecute.Location = new System.Drawing.Point(224, 3);
            this.buttonExecute.MaximumSize = new System.Drawing.Size(55, 48);
            this.buttonExecute.MinimumSize = new System.Drawing.Size(55, 48);
            this.buttonExecute.Name = "buttonExecute";
            this.buttonExecute.Size = new System.Drawing.Size(55, 48);
            this.buttonExecute.TabIndex = 60;
            this.buttonExecute.UseCompatibleTextRendering = true;
            this.buttonExecute.UseVisualStyleBackColor = true;
            this.buttonExecute.Click += new System.EventHandler(this.buttonExecute_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDelete.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnDelete.Image = Resources.recyclingbin_24x24;
            this.btnDelete.Location = new System.Drawing.Point(699, 3);
            this.btnDelete.MaximumSize = new System.Drawing.Size(55, 48);
            this.btnDelete.MinimumSize = new System.Drawing.Size(55, 48);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(55, 48);
            this.btnDelete.TabIndex = 58;
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // buttonGOTOURL
            // 
            this.buttonGOTOURL.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonGOTOURL.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonGOTOURL.Image = Resources.download_32x32;
            this.buttonGOTOURL.Location = new System.Drawing.Point(642, 3);
            this.buttonGOTOURL.MaximumSize = new System.Drawing.Size(55, 48);
            this.buttonGOTOURL.MinimumSize = new System.Drawing.Size(55, 48);
            this.buttonGOTOURL.Name = "buttonGOTOURL";
            this.buttonGOTOURL.Size = new System.Drawing.Size(55, 48);
            this.buttonGOTOURL.TabIndex = 59;
            this.buttonGOTOURL.UseVisualStyleBackColor = true;
            this.buttonGOTOURL.Click += new System.EventHandler(this.buttonGOTOURL_Click);
            this.buttonGOTOURL.MouseDown += new System.Windows.Forms.MouseEventHandler(this.buttonGOTOURL_MouseDown);
            // 
            // LabelApplicationName
            // 
            this.LabelApplicationName.Font = new System.Drawing.Font("Segoe UI", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelApplicationName.Location = new System.Drawing.Point(3, 5);
            this.LabelApplicationName.Margin = new System.Windows.Forms.Padding(0);
            this.LabelApplicationName.MaximumSize = new System.Drawing.Size(240, 70);
            this.LabelApplicationName.MinimumSize = new System.Drawing.Size(143, 31);
            this.LabelApplicationName.Name = "LabelApplicationName";
            this.LabelApplicationName.Size = new System.Drawing.Size(218, 46);
            this.LabelApplicationName.TabIndex = 57;
            this.LabelApplicationName.Text = "Open SCAD";
            this.LabelApplicationName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.LabelApplicationName.UseCompatibleTextRendering = true;
            // 
            // textBoxEXELocation
            // 
            this.textBoxEXELocation.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxEXELocation.BackColor = System.Drawing.SystemColors.Control;
            this.textBoxEXELocation.Font = new System.Drawing.Font("Segoe UI", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxEXELocation.Location = new System.Drawing.Point(285, 11);
            this.textBoxEXELocation.MinimumSize = new System.Drawing.Size(4, 36);
            this.textBoxEXELocation.Name = "textBoxEXELocation";
            this.textBoxEXELocation.Size = new System.Drawing.Size(354, 39);
            this.textBoxEXELocation.TabIndex = 56;
            this.textBoxEXELocation.Click += new System.EventHandler(this.textBoxEXELocation_TextChanged);
            this.textBoxEXELocation.TextChanged += new System.EventHandler(this.textBoxEXELocation_TextChanged);
            this.textBoxEXELocation.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.textBoxEXELocation_MouseDoubleClick);
            // 
            // AppItem
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.buttonExecute);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.buttonGOTOURL);
            this.Controls.Add(this.LabelApplicationName);
            this.Controls.Add(this.textBoxEXELocation);
            this.Name = "AppItem";
            this.Size = new System.Drawing.Size(761, 55);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
