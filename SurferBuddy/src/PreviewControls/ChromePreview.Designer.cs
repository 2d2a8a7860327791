namespace SurferBuddy.PreviewControls
{
    partial class ChromePreview
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolStripMain = new System.Windows.Forms.ToolStrip();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.authenticationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panel1 = new System.Windows.Forms.Panel();
            this.textUrl = new System.Windows.Forms.TextBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.webView2 = new Microsoft.Web.WebView2.WinForms.WebView2();
            this.toolStripButtonPrev = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonNext = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonGoogle = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonDigitKey = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonMcmaster = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonMouser = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonCars = new System.Windows.Forms.ToolStripButton();
            this.toolStripDropDownButton1 = new System.Windows.Forms.ToolStripDropDownButton();
            this.toolStripMenuItemSolidWorks01 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemSolidWorks02 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemSolidWorks04 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemSolidWorks03 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemSolidWorks05 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemSolidWorks06 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemSolidWorks07 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemSolidWorks08 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemSolidWorks09 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemSolidWorks10 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemSolidWorks11 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripDropDownButtonEbay = new System.Windows.Forms.ToolStripDropDownButton();
            this.craigsListCarSearchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.craigsListHomeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripDropDownButtonTracePart = new System.Windows.Forms.ToolStripDropDownButton();
            this.toolStripMenuItemTraceParts01 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemTraceParts02 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemTraceParts03 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemTraceParts04 = new System.Windows.Forms.ToolStripMenuItem();
            this.btnAddPart = new SurferBuddy.Controls.KButton();
            this.btnBookMark = new SurferBuddy.Controls.KButton();
            this.btnOpenBookMark = new SurferBuddy.Controls.KButton();
            this.toolStripMain.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.webView2)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStripMain
            // 
            this.toolStripMain.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toolStripMain.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.toolStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonPrev,
            this.toolStripButtonNext,
            this.toolStripButtonGoogle,
            this.toolStripButtonDigitKey,
            this.toolStripButtonMcmaster,
            this.toolStripButtonMouser,
            this.toolStripButtonCars,
            this.toolStripDropDownButton1,
            this.toolStripDropDownButtonEbay,
            this.toolStripDropDownButtonTracePart});
            this.toolStripMain.Location = new System.Drawing.Point(0, 0);
            this.toolStripMain.Name = "toolStripMain";
            this.toolStripMain.Size = new System.Drawing.Size(1218, 41);
            this.toolStripMain.TabIndex = 0;
            this.toolStripMain.Text = "toolStrip1";
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(28, 28);
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.authenticationToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(200, 36);
            // 
            // authenticationToolStripMenuItem
            // 
            this.authenticationToolStripMenuItem.Name = "authenticationToolStripMenuItem";
            this.authenticationToolStripMenuItem.Size = new System.Drawing.Size(199, 32);
            this.authenticationToolStripMenuItem.Text = "Authentication";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.btnAddPart);
            this.panel1.Controls.Add(this.btnBookMark);
            this.panel1.Controls.Add(this.textUrl);
            this.panel1.Controls.Add(this.btnOpenBookMark);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 41);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1218, 40);
            this.panel1.TabIndex = 6;
            // 
            // textUrl
            // 
            this.textUrl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textUrl.Font = new System.Drawing.Font("Segoe UI", 11.14286F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textUrl.Location = new System.Drawing.Point(32, 0);
            this.textUrl.Name = "textUrl";
            this.textUrl.Size = new System.Drawing.Size(975, 37);
            this.textUrl.TabIndex = 6;
            this.textUrl.TabStop = false;
            this.textUrl.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBoxAddress_KeyUp);
            this.textUrl.MouseDown += new System.Windows.Forms.MouseEventHandler(this.textUrl_MouseDown);
            // 
            // webView2
            // 
            this.webView2.AllowExternalDrop = true;
            this.webView2.CreationProperties = null;
            this.webView2.DefaultBackgroundColor = System.Drawing.Color.White;
            this.webView2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webView2.Location = new System.Drawing.Point(0, 81);
            this.webView2.Name = "webView2";
            this.webView2.Size = new System.Drawing.Size(1218, 575);
            this.webView2.TabIndex = 7;
            this.webView2.ZoomFactor = 1D;
            // 
            // toolStripButtonPrev
            // 
            this.toolStripButtonPrev.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonPrev.Image = global::SurferBuddy.Properties.Resources.back_32;
            this.toolStripButtonPrev.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonPrev.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonPrev.Name = "toolStripButtonPrev";
            this.toolStripButtonPrev.Size = new System.Drawing.Size(36, 36);
            this.toolStripButtonPrev.ToolTipText = "Backward";
            this.toolStripButtonPrev.Click += new System.EventHandler(this.toolStripButtonPrev_Click);
            // 
            // toolStripButtonNext
            // 
            this.toolStripButtonNext.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonNext.Image = global::SurferBuddy.Properties.Resources.forward_32;
            this.toolStripButtonNext.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonNext.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonNext.Name = "toolStripButtonNext";
            this.toolStripButtonNext.Size = new System.Drawing.Size(36, 36);
            this.toolStripButtonNext.ToolTipText = "Foreward";
            this.toolStripButtonNext.Click += new System.EventHandler(this.toolStripButtonNext_Click);
            // 
            // toolStripButtonGoogle
            // 
            this.toolStripButtonGoogle.Image = global::SurferBuddy.Properties.Resources.google;
            this.toolStripButtonGoogle.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonGoogle.Name = "toolStripButtonGoogle";
            this.toolStripButtonGoogle.Size = new System.Drawing.Size(128, 36);
            this.toolStripButtonGoogle.Text = "Google";
            this.toolStripButtonGoogle.Click += new System.EventHandler(this.toolStripButtonGoogle_Click);
            // 
            // toolStripButtonDigitKey
            // 
            this.toolStripButtonDigitKey.Image = global::SurferBuddy.Properties.Resources.digitkey;
            this.toolStripButtonDigitKey.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonDigitKey.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonDigitKey.Name = "toolStripButtonDigitKey";
            this.toolStripButtonDigitKey.Size = new System.Drawing.Size(141, 36);
            this.toolStripButtonDigitKey.Text = "DigitKey";
            this.toolStripButtonDigitKey.Click += new System.EventHandler(this.toolStripButtonDigitKey_Click);
            // 
            // toolStripButtonMcmaster
            // 
            this.toolStripButtonMcmaster.Image = global::SurferBuddy.Properties.Resources.mcmaster;
            this.toolStripButtonMcmaster.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonMcmaster.Name = "toolStripButtonMcmaster";
            this.toolStripButtonMcmaster.Size = new System.Drawing.Size(156, 36);
            this.toolStripButtonMcmaster.Text = "Mcmaster";
            this.toolStripButtonMcmaster.Click += new System.EventHandler(this.toolStripButtonMcmaster_Click);
            // 
            // toolStripButtonMouser
            // 
            this.toolStripButtonMouser.Image = global::SurferBuddy.Properties.Resources.mouser;
            this.toolStripButtonMouser.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonMouser.Name = "toolStripButtonMouser";
            this.toolStripButtonMouser.Size = new System.Drawing.Size(132, 36);
            this.toolStripButtonMouser.Text = "Mouser";
            this.toolStripButtonMouser.Click += new System.EventHandler(this.toolStripButtonMouser_Click);
            // 
            // toolStripButtonCars
            // 
            this.toolStripButtonCars.Image = global::SurferBuddy.Properties.Resources.cars;
            this.toolStripButtonCars.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonCars.Name = "toolStripButtonCars";
            this.toolStripButtonCars.Size = new System.Drawing.Size(105, 36);
            this.toolStripButtonCars.Text = "CARs";
            this.toolStripButtonCars.Click += new System.EventHandler(this.toolStripButtonCars_Click);
            // 
            // toolStripDropDownButton1
            // 
            this.toolStripDropDownButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemSolidWorks01,
            this.toolStripMenuItemSolidWorks02,
            this.toolStripMenuItemSolidWorks04,
            this.toolStripMenuItemSolidWorks03,
            this.toolStripMenuItemSolidWorks05,
            this.toolStripMenuItemSolidWorks06,
            this.toolStripMenuItemSolidWorks07,
            this.toolStripMenuItemSolidWorks08,
            this.toolStripMenuItemSolidWorks09,
            this.toolStripMenuItemSolidWorks10,
            this.toolStripMenuItemSolidWorks11});
            this.toolStripDropDownButton1.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.toolStripDropDownButton1.Image = global::SurferBuddy.Properties.Resources.solid3d;
            this.toolStripDropDownButton1.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripDropDownButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";
            this.toolStripDropDownButton1.Size = new System.Drawing.Size(210, 36);
            this.toolStripDropDownButton1.Text = "SOLIDWORKS";
            // 
            // toolStripMenuItemSolidWorks01
            // 
            this.toolStripMenuItemSolidWorks01.Name = "toolStripMenuItemSolidWorks01";
            this.toolStripMenuItemSolidWorks01.Size = new System.Drawing.Size(423, 40);
            this.toolStripMenuItemSolidWorks01.Text = "Capacitors";
            this.toolStripMenuItemSolidWorks01.Click += new System.EventHandler(this.toolStripMenuItemSolidWorks01_Click);
            // 
            // toolStripMenuItemSolidWorks02
            // 
            this.toolStripMenuItemSolidWorks02.Name = "toolStripMenuItemSolidWorks02";
            this.toolStripMenuItemSolidWorks02.Size = new System.Drawing.Size(423, 40);
            this.toolStripMenuItemSolidWorks02.Text = "Soic";
            this.toolStripMenuItemSolidWorks02.Click += new System.EventHandler(this.toolStripMenuItemSolidWorks02_Click);
            // 
            // toolStripMenuItemSolidWorks04
            // 
            this.toolStripMenuItemSolidWorks04.Name = "toolStripMenuItemSolidWorks04";
            this.toolStripMenuItemSolidWorks04.Size = new System.Drawing.Size(423, 40);
            this.toolStripMenuItemSolidWorks04.Text = "Leds";
            this.toolStripMenuItemSolidWorks04.Click += new System.EventHandler(this.toolStripMenuItemSolidWorks04_Click);
            // 
            // toolStripMenuItemSolidWorks03
            // 
            this.toolStripMenuItemSolidWorks03.Name = "toolStripMenuItemSolidWorks03";
            this.toolStripMenuItemSolidWorks03.Size = new System.Drawing.Size(423, 40);
            this.toolStripMenuItemSolidWorks03.Text = "DS Central 3D Design Home";
            this.toolStripMenuItemSolidWorks03.Click += new System.EventHandler(this.toolStripMenuItemSolidWorks03_Click);
            // 
            // toolStripMenuItemSolidWorks05
            // 
            this.toolStripMenuItemSolidWorks05.Name = "toolStripMenuItemSolidWorks05";
            this.toolStripMenuItemSolidWorks05.Size = new System.Drawing.Size(423, 40);
            this.toolStripMenuItemSolidWorks05.Text = "Quad Flat Pack";
            this.toolStripMenuItemSolidWorks05.Click += new System.EventHandler(this.toolStripMenuItemSolidWorks05_Click);
            // 
            // toolStripMenuItemSolidWorks06
            // 
            this.toolStripMenuItemSolidWorks06.Name = "toolStripMenuItemSolidWorks06";
            this.toolStripMenuItemSolidWorks06.Size = new System.Drawing.Size(423, 40);
            this.toolStripMenuItemSolidWorks06.Text = "Resistors";
            this.toolStripMenuItemSolidWorks06.Click += new System.EventHandler(this.toolStripMenuItemSolidWorks06_Click);
            // 
            // toolStripMenuItemSolidWorks07
            // 
            this.toolStripMenuItemSolidWorks07.Name = "toolStripMenuItemSolidWorks07";
            this.toolStripMenuItemSolidWorks07.Size = new System.Drawing.Size(423, 40);
            this.toolStripMenuItemSolidWorks07.Text = "D-Sub";
            this.toolStripMenuItemSolidWorks07.Click += new System.EventHandler(this.toolStripMenuItemSolidWorks07_Click);
            // 
            // toolStripMenuItemSolidWorks08
            // 
            this.toolStripMenuItemSolidWorks08.Name = "toolStripMenuItemSolidWorks08";
            this.toolStripMenuItemSolidWorks08.Size = new System.Drawing.Size(423, 40);
            this.toolStripMenuItemSolidWorks08.Text = "Usb Connectors";
            this.toolStripMenuItemSolidWorks08.Click += new System.EventHandler(this.toolStripMenuItemSolidWorks08_Click);
            // 
            // toolStripMenuItemSolidWorks09
            // 
            this.toolStripMenuItemSolidWorks09.Name = "toolStripMenuItemSolidWorks09";
            this.toolStripMenuItemSolidWorks09.Size = new System.Drawing.Size(423, 40);
            this.toolStripMenuItemSolidWorks09.Text = "TO-XXX / D-PAK";
            this.toolStripMenuItemSolidWorks09.Click += new System.EventHandler(this.toolStripMenuItemSolidWorks09_Click);
            // 
            // toolStripMenuItemSolidWorks10
            // 
            this.toolStripMenuItemSolidWorks10.Name = "toolStripMenuItemSolidWorks10";
            this.toolStripMenuItemSolidWorks10.Size = new System.Drawing.Size(423, 40);
            this.toolStripMenuItemSolidWorks10.Text = "SOT-XXX";
            this.toolStripMenuItemSolidWorks10.Click += new System.EventHandler(this.toolStripMenuItemSolidWorks10_Click);
            // 
            // toolStripMenuItemSolidWorks11
            // 
            this.toolStripMenuItemSolidWorks11.Name = "toolStripMenuItemSolidWorks11";
            this.toolStripMenuItemSolidWorks11.Size = new System.Drawing.Size(423, 40);
            this.toolStripMenuItemSolidWorks11.Text = "Headers";
            this.toolStripMenuItemSolidWorks11.Click += new System.EventHandler(this.toolStripMenuItemSolidWorks11_Click);
            // 
            // toolStripDropDownButtonEbay
            // 
            this.toolStripDropDownButtonEbay.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.craigsListCarSearchToolStripMenuItem,
            this.craigsListHomeToolStripMenuItem});
            this.toolStripDropDownButtonEbay.Image = global::SurferBuddy.Properties.Resources.ebay;
            this.toolStripDropDownButtonEbay.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripDropDownButtonEbay.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripDropDownButtonEbay.Name = "toolStripDropDownButtonEbay";
            this.toolStripDropDownButtonEbay.Size = new System.Drawing.Size(155, 36);
            this.toolStripDropDownButtonEbay.Text = "Ebay";
            this.toolStripDropDownButtonEbay.Click += new System.EventHandler(this.toolStripDropDownButtonEbay_Click);
            // 
            // craigsListCarSearchToolStripMenuItem
            // 
            this.craigsListCarSearchToolStripMenuItem.Font = new System.Drawing.Font("Segoe UI", 15.85714F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.craigsListCarSearchToolStripMenuItem.Name = "craigsListCarSearchToolStripMenuItem";
            this.craigsListCarSearchToolStripMenuItem.Size = new System.Drawing.Size(429, 54);
            this.craigsListCarSearchToolStripMenuItem.Text = "Craigs List Car Search";
            // 
            // craigsListHomeToolStripMenuItem
            // 
            this.craigsListHomeToolStripMenuItem.Font = new System.Drawing.Font("Segoe UI", 15.85714F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.craigsListHomeToolStripMenuItem.Name = "craigsListHomeToolStripMenuItem";
            this.craigsListHomeToolStripMenuItem.Size = new System.Drawing.Size(429, 54);
            this.craigsListHomeToolStripMenuItem.Text = "Craigs List Home";
            // 
            // toolStripDropDownButtonTracePart
            // 
            this.toolStripDropDownButtonTracePart.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemTraceParts01,
            this.toolStripMenuItemTraceParts02,
            this.toolStripMenuItemTraceParts03,
            this.toolStripMenuItemTraceParts04});
            this.toolStripDropDownButtonTracePart.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.toolStripDropDownButtonTracePart.Image = global::SurferBuddy.Properties.Resources.tracepart_32;
            this.toolStripDropDownButtonTracePart.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripDropDownButtonTracePart.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            this.toolStripDropDownButtonTracePart.Name = "toolStripDropDownButtonTracePart";
            this.toolStripDropDownButtonTracePart.Size = new System.Drawing.Size(170, 36);
            this.toolStripDropDownButtonTracePart.Text = "TraceParts";
            // 
            // toolStripMenuItemTraceParts01
            // 
            this.toolStripMenuItemTraceParts01.Font = new System.Drawing.Font("Segoe UI", 15.85714F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toolStripMenuItemTraceParts01.Name = "toolStripMenuItemTraceParts01";
            this.toolStripMenuItemTraceParts01.Size = new System.Drawing.Size(524, 54);
            this.toolStripMenuItemTraceParts01.Text = "Trace Parts 3D Library Home";
            this.toolStripMenuItemTraceParts01.Click += new System.EventHandler(this.toolStripMenuItemTraceParts01_Click);
            // 
            // toolStripMenuItemTraceParts02
            // 
            this.toolStripMenuItemTraceParts02.Font = new System.Drawing.Font("Segoe UI", 15.85714F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toolStripMenuItemTraceParts02.Name = "toolStripMenuItemTraceParts02";
            this.toolStripMenuItemTraceParts02.Size = new System.Drawing.Size(524, 54);
            this.toolStripMenuItemTraceParts02.Text = "Assmann Home";
            this.toolStripMenuItemTraceParts02.Click += new System.EventHandler(this.toolStripMenuItemTraceParts02_Click);
            // 
            // toolStripMenuItemTraceParts03
            // 
            this.toolStripMenuItemTraceParts03.Font = new System.Drawing.Font("Segoe UI", 15.85714F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toolStripMenuItemTraceParts03.Name = "toolStripMenuItemTraceParts03";
            this.toolStripMenuItemTraceParts03.Size = new System.Drawing.Size(524, 54);
            this.toolStripMenuItemTraceParts03.Text = "Assmann Headers";
            this.toolStripMenuItemTraceParts03.Click += new System.EventHandler(this.toolStripMenuItemTraceParts03_Click);
            // 
            // toolStripMenuItemTraceParts04
            // 
            this.toolStripMenuItemTraceParts04.Font = new System.Drawing.Font("Segoe UI", 15.85714F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toolStripMenuItemTraceParts04.Name = "toolStripMenuItemTraceParts04";
            this.toolStripMenuItemTraceParts04.Size = new System.Drawing.Size(524, 54);
            this.toolStripMenuItemTraceParts04.Text = "TracePart Headers";
            this.toolStripMenuItemTraceParts04.Click += new System.EventHandler(this.toolStripMenuItemTraceParts04_Click);
            // 
            // btnAddPart
            // 
            this.btnAddPart.BackColor = System.Drawing.Color.White;
            this.btnAddPart.FlatAppearance.BorderSize = 0;
            this.btnAddPart.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnAddPart.Image = global::SurferBuddy.Properties.Resources.add_part_32x32;
            this.btnAddPart.Location = new System.Drawing.Point(0, 0);
            this.btnAddPart.Margin = new System.Windows.Forms.Padding(0);
            this.btnAddPart.Name = "btnAddPart";
            this.btnAddPart.Size = new System.Drawing.Size(29, 29);
            this.btnAddPart.TabIndex = 5;
            this.toolTip1.SetToolTip(this.btnAddPart, "Add part from website");
            this.btnAddPart.UseVisualStyleBackColor = false;
            this.btnAddPart.Click += new System.EventHandler(this.btnAddPart_Click);
            // 
            // btnBookMark
            // 
            this.btnBookMark.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBookMark.BackColor = System.Drawing.Color.White;
            this.btnBookMark.FlatAppearance.BorderSize = 0;
            this.btnBookMark.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnBookMark.Image = global::SurferBuddy.Properties.Resources.follow;
            this.btnBookMark.Location = new System.Drawing.Point(1002, 0);
            this.btnBookMark.Margin = new System.Windows.Forms.Padding(0);
            this.btnBookMark.Name = "btnBookMark";
            this.btnBookMark.Size = new System.Drawing.Size(39, 29);
            this.btnBookMark.TabIndex = 5;
            this.toolTip1.SetToolTip(this.btnBookMark, "Set/Unset bookmark");
            this.btnBookMark.UseVisualStyleBackColor = false;
            this.btnBookMark.Click += new System.EventHandler(this.btnBookMark_Click);
            // 
            // btnOpenBookMark
            // 
            this.btnOpenBookMark.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOpenBookMark.BackColor = System.Drawing.Color.White;
            this.btnOpenBookMark.FlatAppearance.BorderSize = 0;
            this.btnOpenBookMark.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnOpenBookMark.Image = global::SurferBuddy.Properties.Resources.directory;
            this.btnOpenBookMark.Location = new System.Drawing.Point(1047, 0);
            this.btnOpenBookMark.Margin = new System.Windows.Forms.Padding(0);
            this.btnOpenBookMark.Name = "btnOpenBookMark";
            this.btnOpenBookMark.Size = new System.Drawing.Size(171, 29);
            this.btnOpenBookMark.TabIndex = 5;
            this.btnOpenBookMark.Text = "All Bookmarks";
            this.btnOpenBookMark.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.toolTip1.SetToolTip(this.btnOpenBookMark, "Open bookmark list");
            this.btnOpenBookMark.UseVisualStyleBackColor = false;
            this.btnOpenBookMark.Click += new System.EventHandler(this.btnOpenBookMark_Click);
            // 
            // ChromePreview
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.webView2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStripMain);
            this.Name = "ChromePreview";
            this.Size = new System.Drawing.Size(1218, 656);
            this.toolStripMain.ResumeLayout(false);
            this.toolStripMain.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.webView2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ToolStrip toolStripMain;
        private System.Windows.Forms.ToolStripButton toolStripButtonGoogle;
        private System.Windows.Forms.ToolStripButton toolStripButtonPrev;
        private System.Windows.Forms.ToolStripButton toolStripButtonNext;
        private System.Windows.Forms.ToolStripButton toolStripButtonDigitKey;
        private System.Windows.Forms.ToolStripButton toolStripButtonMcmaster;
        private System.Windows.Forms.ToolStripButton toolStripButtonMouser;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButtonTracePart;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem authenticationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemTraceParts01;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemTraceParts02;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemTraceParts03;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemTraceParts04;
        private System.Windows.Forms.ToolStripMenuItem craigsListCarSearchToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem craigsListHomeToolStripMenuItem;
        public System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButtonEbay;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButton1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSolidWorks01;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSolidWorks02;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSolidWorks03;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSolidWorks04;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSolidWorks05;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSolidWorks06;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSolidWorks07;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSolidWorks08;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSolidWorks09;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSolidWorks10;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSolidWorks11;
        private SurferBuddy.Controls.KButton btnBookMark;
        private SurferBuddy.Controls.KButton btnOpenBookMark;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox textUrl;
        private SurferBuddy.Controls.KButton btnAddPart;
        private System.Windows.Forms.ToolTip toolTip1;
        private Microsoft.Web.WebView2.WinForms.WebView2 webView2;
        private System.Windows.Forms.ToolStripButton toolStripButtonCars;
    }
}
