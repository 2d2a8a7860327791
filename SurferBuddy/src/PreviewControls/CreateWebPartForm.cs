/*
 * Turns files downloaded for a web page into a new part. It lists the TempDownloads folder under
 * the app data path with thumbnails and offers a category whose next part number comes from
 * frmMain.main. The user can also pick a default picture, delete files, and hide files below a kB
 * size threshold. Creating the part gathers the folder's files, filtered or not, and hands the
 * number, description, URL, default picture and file list to frmMain.main.AddPartFromWebSite, then
 * beeps and closes. The constructor fills the categories before selecting one, and loads the
 * folder before reading filterSize.
 */
using System.Media;
using System.Text.RegularExpressions;
using SurferBuddy.Controls;

namespace SurferBuddy.PreviewControls;

public class CreateWebPartForm : Form
{
    /// <summary>
    /// Full paths, refilled from the folder by both LoadDirectory and createPartFolder.
    /// </summary>
    public string[] imageFiles;
    private System.ComponentModel.IContainer components;
    private RichTextBox richTextBox1;
    private Label label1;
    private Label label2;
    private Label label3;
    private ComboBox cmbCategory;
    private TextBox txtNextNumber;
    private ListView listView1;
    private Button btnCreate;
    private Button btnCancel;
    private Label label5;
    private ImageList imageList;
    private ImagePane imagePane1;
    private Button btnDelete;
    private Button btnReload;
    private CheckBox chkFilter;
    private ContextMenuStrip contextMenuStrip1;
    private ToolStripMenuItem uploadImageToolStripMenuItem;
    private ToolStripMenuItem uploadAllImagesToolStripMenuItem;
    public string URL { get; set; }
    /// <summary>
    /// Evaluated when the form is constructed, so frmMain.main must already be set by then.
    /// </summary>
    public string folder = Path.Combine(frmMain.main.appDataPath, "TempDownloads");
    public string defaultImagePath = "";
    /// <summary>
    /// This 10 stays in effect only until the constructor reads the stored setting.
    /// </summary>
    private int filterSize = 10;

    public CreateWebPartForm(string title, string url)
    {
        InitializeComponent();
        // Kept for createPartFolder, which passes it on with the new part.
        URL = url;
        // Load available part numbers
        var partNumbers = new string[]
        {
            "000000 Reference Drawings",
            "100000 Custom Fabricated Parts",
            "200000 Hardware (purchased)",
            "300000 Electrical and Electronic components(Purchased)",
            "400000 Subassemblies",
            "500000 PCAs (Printed Circuit Assemblies)",
            "600000 ?",
            "700000 ?",
            "800000 Miscellaneous",
            "900000 Top Level Assemblies"
        };

        // The entries must be in the list before SelectedIndex is set, because index 0 on an empty
        // ComboBox throws.
        cmbCategory.Items.AddRange(partNumbers);
        // Setting the index fires SelectedIndexChanged, which fills txtNextNumber with the first
        // category's next part number.
        cmbCategory.SelectedIndex = 0;
        richTextBox1.Text = title;
        LoadDirectory(folder);
        // int.Parse throws if the stored setting is not numeric. The first load above runs with
        // the filter unchecked, so it does not use filterSize.
        filterSize = int.Parse(RegSettings.SurferBuddy["NUDDownloadFilterSize"]);
        // Replaces the designer's placeholder text so the checkbox shows the size actually in use.
        chkFilter.Text = $"Do you want to apply filter size({filterSize}kB)?";
    }

    private void cmbCategory_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Extract the central number from the selected category
        var value = cmbCategory.Items[cmbCategory.SelectedIndex].ToString();
        // Takes the first run of digits, e.g. "300000 Electrical..." gives "300000".
        var match = Regex.Match(value, @"\d+");
        var selectedCentralNumber = match.Value;

        // Find the next available part number within this range
        var nextPartNumber = frmMain.main.GetNextAvailablePartNumber(selectedCentralNumber);

        // Update the TextBox with the next available part number
        txtNextNumber.Text = nextPartNumber.PadLeft(6, '0');
    }


    private void LoadDirectory(string path)
    {
        // Both lists are emptied so that Reload and filter toggles rebuild everything from
        // scratch.
        listView1.Items.Clear();
        imageList.Images.Clear();

        // A missing folder or any other error goes to a message box. Items added before the
        // failure stay listed, and the first-file selection below still runs.
        try
        {
            
            // Only the folder's top level is read; subfolders are not listed.
            imageFiles = Directory.GetFiles(path);
            foreach (var file in imageFiles)
            {
                var name = Path.GetFileName(file);

                // Sizes use integer division by 1000, so with filterSize 10 a 10,999-byte file
                // counts as 10 and is kept, while a 9,999-byte file counts as 9 and is skipped.
                if (chkFilter.Checked && new FileInfo(file).Length / 1000 < filterSize) continue;
                // Each image file is opened and decoded here, so load time grows with the number
                // and size of files.
                var thumbnailImage = GetThumbnail(file);
                if (thumbnailImage != null)
                {
                    
                    // Keyed by file name so the list item below finds its thumbnail by the same
                    // key.
                    imageList.Images.Add(name, thumbnailImage);
                    
                }
                // Files without a thumbnail (other types or unreadable images) are still listed,
                // just without a picture.
                listView1.Items.Add(new ListViewItem(name, name));
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error loading directory: " + ex.Message);
        }

        if (listView1.Items.Count > 0)
        {
            ListViewItem item = listView1.Items[0];
           
            // The first file becomes the default picture, although it is not highlighted in the
            // list.
            SelectImage(item.Text);
        }

    }

    /// <summary>
    /// Only .jpg, .png, .bmp and .gif, in any letter case, are decoded. Other extensions such as
    /// .jpeg get null, as does any file whose read or decode throws, because the catch swallows
    /// everything.
    /// </summary>
    private Image? GetThumbnail(
    string filePath)
    {
        try
        {
            // image 
            if (Path.GetExtension(filePath).ToLower() == ".jpg" ||
                Path.GetExtension(filePath).ToLower() == ".png" ||
                Path.GetExtension(filePath).ToLower() == ".bmp" ||
                Path.GetExtension(filePath).ToLower() == ".gif")
            {
                // The thumbnail is a separate 64 x 64 image that survives the disposal of the
                // stream and bitmap. It is stretched to match imageList.ImageSize, whatever the
                // source's aspect ratio.
                using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                using (var bitmap = new Bitmap(fs))
                {
                    int width = 64;
                    int height = 64;
                    return bitmap.GetThumbnailImage(width, height, null, nint.Zero);
                }

            }
        }catch { }
        return null;
    }




    /// <summary>
    /// Shows the file in imagePane1 and makes it the default picture. If the file is gone, the
    /// current picture and defaultImagePath are left unchanged.
    /// </summary>
    private void SelectImage(string fileName)
    {
        
        // defaultImagePath holds only the file name; the folder is joined again when the part is
        // created.
        var file = folder+"\\"+ fileName;
        
       if (!File.Exists(file)) return;
        // It's a file, show image preview
        try
        {


            // Handle normal image previews   

            using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                // Set before decoding, so a file that fails to load still becomes the default.
                // The pane gets a copy that does not need the stream, which closes here.
                defaultImagePath = fileName;
                using (var bitmap = new Bitmap(fs))
                    imagePane1.Image = new Bitmap(bitmap);

            }
        }
        catch (Exception ex)
        {
        }
    }

    private void listView1_SelectedIndexChanged(object sender, EventArgs e)
    {
        // The event also fires when the selection empties, for example between two clicks. This
        // return keeps the current picture in that case.
        if (listView1.SelectedItems.Count == 0) return;

        var item = listView1.SelectedItems[0];
        SelectImage(item.Text);

    }

    /// <summary>
    /// Shared by the Delete button and the Delete key, so both behave the same.
    /// </summary>
    public void DeleteItem()
    {
        if (listView1.SelectedItems.Count == 0) return;

        foreach (ListViewItem item in listView1.SelectedItems)
        {
            var file = folder + "\\" + item.Text;
            listView1.Items.Remove(item);
            // File.Delete removes the file permanently.
            File.Delete(file);
        }
        // A deleted default picture gives way to the first file still listed, as on loading.
        if (listView1.Items.Count > 0 && !File.Exists(folder + "\\" + defaultImagePath))
            SelectImage(listView1.Items[0].Text);
    }

    private void btnDelete_Click(object sender, EventArgs e)
    {
        DeleteItem();
    }

    /// <summary>
    /// Picks up files added to or removed from the folder since the last load, and makes the first
    /// file the default picture again.
    /// </summary>
    private void btnReload_Click(object sender, EventArgs e)
    {
        LoadDirectory(folder);
    }

    private void listView1_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Delete)
        {
            DeleteItem();
        }
    }

    /// <summary>
    /// The default picture is passed separately from the file list and is not checked against the
    /// filter.
    /// </summary>
    public void createPartFolder(bool filterEnabled)
    {
        var files = new List<string>();
        // Re-reads the folder instead of the list, so the size filter here depends only on
        // filterEnabled, not on chkFilter.
        imageFiles = Directory.GetFiles(folder);
        foreach (var file in imageFiles)
        {
            // Same threshold as LoadDirectory, so a filtered upload matches the filtered list.
            if(!filterEnabled || new FileInfo(file).Length / 1000 >= filterSize) files.Add(file);
        }
        frmMain.main.AddPartFromWebSite(txtNextNumber.Text, richTextBox1.Text, URL, Path.Combine(folder, defaultImagePath), files.ToArray());
        // Beeps once the part has been handed over, just before the form closes.
        SystemSounds.Beep.Play();
        
        this.Close();
    }

    private void btnCreate_Click(object sender, EventArgs e)
    {
        // The button always filters; only the context menu's "Upload All Images" skips the filter.
        createPartFolder(true);
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Each toggle reloads the list, which also resets the default picture to the first listed
    /// file.
    /// </summary>
    private void chkFilter_CheckedChanged(object sender, EventArgs e)
    {
        LoadDirectory(folder);
    }

    /// <summary>
    /// Right-clicking btnCreate opens this menu, because btnCreate's ContextMenuStrip is set. This
    /// item does the same as a left click on the button.
    /// </summary>
    private void uploadImageToolStripMenuItem_Click(object sender, EventArgs e)
    {
        createPartFolder(true);
    }

    private void uploadAllImagesToolStripMenuItem_Click(object sender, EventArgs e)
    {
        createPartFolder(false);
    }

    /// <summary>
    /// imageList and contextMenuStrip1 were created with components as their container, so
    /// disposing it frees both.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// listView1 uses imageList for both its large and state images, so each item finds its
    /// thumbnail by the file-name key set in LoadDirectory.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        richTextBox1 = new RichTextBox();
        label1 = new Label();
        label2 = new Label();
        label3 = new Label();
        cmbCategory = new ComboBox();
        txtNextNumber = new TextBox();
        listView1 = new ListView();
        imageList = new ImageList(components);
        btnCreate = new Button();
        contextMenuStrip1 = new ContextMenuStrip(components);
        uploadImageToolStripMenuItem = new ToolStripMenuItem();
        uploadAllImagesToolStripMenuItem = new ToolStripMenuItem();
        btnCancel = new Button();
        label5 = new Label();
        btnDelete = new Button();
        btnReload = new Button();
        chkFilter = new CheckBox();
        imagePane1 = new ImagePane();
        contextMenuStrip1.SuspendLayout();
        SuspendLayout();
        // 
        // richTextBox1
        // 
        richTextBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        richTextBox1.Font = new Font("Segoe UI", 18F, FontStyle.Regular, GraphicsUnit.Point, 0);
        richTextBox1.Location = new Point(23, 48);
        richTextBox1.Name = "richTextBox1";
        richTextBox1.Size = new Size(693, 233);
        richTextBox1.TabIndex = 0;
        richTextBox1.Text = "";
        // 
        // label1
        // 
        label1.AutoSize = true;
        label1.Location = new Point(17, 6);
        label1.Name = "label1";
        label1.Size = new Size(136, 32);
        label1.TabIndex = 1;
        label1.Text = "Description";
        // 
        // label2
        // 
        label2.AutoSize = true;
        label2.Location = new Point(17, 295);
        label2.Name = "label2";
        label2.Size = new Size(173, 32);
        label2.TabIndex = 1;
        label2.Text = "Default Picture";
        // 
        // label3
        // 
        label3.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        label3.AutoSize = true;
        label3.Location = new Point(739, 22);
        label3.Name = "label3";
        label3.Size = new Size(111, 32);
        label3.TabIndex = 1;
        label3.Text = "Category";
        // 
        // cmbCategory
        // 
        cmbCategory.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        cmbCategory.FormattingEnabled = true;
        cmbCategory.Location = new Point(735, 57);
        cmbCategory.Name = "cmbCategory";
        cmbCategory.Size = new Size(663, 40);
        cmbCategory.TabIndex = 3;
        cmbCategory.SelectedIndexChanged += cmbCategory_SelectedIndexChanged;
        // 
        // txtNextNumber
        // 
        txtNextNumber.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        txtNextNumber.Location = new Point(993, 111);
        txtNextNumber.Name = "txtNextNumber";
        txtNextNumber.Size = new Size(405, 39);
        txtNextNumber.TabIndex = 4;
        // 
        // listView1
        // 
        listView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
        listView1.HideSelection = false;
        listView1.LargeImageList = imageList;
        listView1.Location = new Point(735, 233);
        listView1.Name = "listView1";
        listView1.Size = new Size(663, 638);
        listView1.StateImageList = imageList;
        listView1.TabIndex = 5;
        listView1.UseCompatibleStateImageBehavior = false;
        listView1.SelectedIndexChanged += listView1_SelectedIndexChanged;
        listView1.KeyDown += listView1_KeyDown;
        // 
        // imageList
        // 
        imageList.ColorDepth = ColorDepth.Depth32Bit;
        imageList.ImageSize = new Size(64, 64);
        imageList.TransparentColor = Color.Transparent;
        // 
        // btnCreate
        // 
        btnCreate.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnCreate.ContextMenuStrip = contextMenuStrip1;
        btnCreate.Image = Properties.Resources.add_part_32x32;
        btnCreate.Location = new Point(756, 877);
        btnCreate.Name = "btnCreate";
        btnCreate.Size = new Size(266, 67);
        btnCreate.TabIndex = 6;
        btnCreate.Text = "Create Part Folder";
        btnCreate.TextImageRelation = TextImageRelation.ImageBeforeText;
        btnCreate.UseVisualStyleBackColor = true;
        btnCreate.Click += btnCreate_Click;
        // 
        // contextMenuStrip1
        // 
        contextMenuStrip1.Font = new Font("Segoe UI", 14F, FontStyle.Regular, GraphicsUnit.Point, 0);
        contextMenuStrip1.ImageScalingSize = new Size(24, 24);
        contextMenuStrip1.Items.AddRange(new ToolStripItem[] { uploadImageToolStripMenuItem, uploadAllImagesToolStripMenuItem });
        contextMenuStrip1.Name = "contextMenuStrip1";
        contextMenuStrip1.Size = new Size(464, 92);
        // 
        // uploadImageToolStripMenuItem
        // 
        uploadImageToolStripMenuItem.Name = "uploadImageToolStripMenuItem";
        uploadImageToolStripMenuItem.Size = new Size(463, 44);
        uploadImageToolStripMenuItem.Text = "Upload Images with Filter size";
        uploadImageToolStripMenuItem.Click += uploadImageToolStripMenuItem_Click;
        // 
        // uploadAllImagesToolStripMenuItem
        // 
        uploadAllImagesToolStripMenuItem.Name = "uploadAllImagesToolStripMenuItem";
        uploadAllImagesToolStripMenuItem.Size = new Size(463, 44);
        uploadAllImagesToolStripMenuItem.Text = "Upload All Images";
        uploadAllImagesToolStripMenuItem.Click += uploadAllImagesToolStripMenuItem_Click;
        // 
        // btnCancel
        // 
        btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnCancel.Image = Properties.Resources.close_32;
        btnCancel.Location = new Point(1242, 877);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(161, 67);
        btnCancel.TabIndex = 6;
        btnCancel.Text = "Cancel";
        btnCancel.TextImageRelation = TextImageRelation.ImageBeforeText;
        btnCancel.UseVisualStyleBackColor = true;
        btnCancel.Click += btnCancel_Click;
        // 
        // label5
        // 
        label5.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        label5.AutoSize = true;
        label5.Location = new Point(739, 111);
        label5.Name = "label5";
        label5.Size = new Size(126, 32);
        label5.TabIndex = 1;
        label5.Text = "Next Part#";
        // 
        // btnDelete
        // 
        btnDelete.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnDelete.Image = Properties.Resources.decrease_24x24;
        btnDelete.Location = new Point(1028, 877);
        btnDelete.Name = "btnDelete";
        btnDelete.Size = new Size(208, 67);
        btnDelete.TabIndex = 8;
        btnDelete.Text = "Delete";
        btnDelete.TextImageRelation = TextImageRelation.ImageBeforeText;
        btnDelete.UseVisualStyleBackColor = true;
        btnDelete.Click += btnDelete_Click;
        // 
        // btnReload
        // 
        btnReload.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnReload.Image = Properties.Resources.refresh_32x32;
        btnReload.Location = new Point(1250, 176);
        btnReload.Name = "btnReload";
        btnReload.Size = new Size(148, 51);
        btnReload.TabIndex = 8;
        btnReload.Text = "Reload";
        btnReload.TextImageRelation = TextImageRelation.ImageBeforeText;
        btnReload.UseVisualStyleBackColor = true;
        btnReload.Click += btnReload_Click;
        // 
        // chkFilter
        // 
        chkFilter.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        chkFilter.Location = new Point(735, 176);
        chkFilter.Name = "chkFilter";
        chkFilter.Size = new Size(456, 36);
        chkFilter.TabIndex = 9;
        chkFilter.Text = "Do want to apply Filter Size(10kB)?";
        chkFilter.UseVisualStyleBackColor = true;
        chkFilter.CheckedChanged += chkFilter_CheckedChanged;
        // 
        // imagePane1
        // 
        imagePane1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        imagePane1.BackColor = SystemColors.Highlight;
        imagePane1.Image = null;
        imagePane1.Location = new Point(23, 348);
        imagePane1.Name = "imagePane1";
        imagePane1.Rotate = 0F;
        imagePane1.Size = new Size(693, 596);
        imagePane1.TabIndex = 7;
        imagePane1.WaterMarkBackColor = Color.White;
        imagePane1.WaterMarkFont = new Font("Arial", 16F);
        imagePane1.WaterMarkForeColor = Color.Black;
        imagePane1.WaterMarkText = "";
        imagePane1.WaterMarkWallpaper = false;
        // 
        // CreateWebPartForm
        // 
        AutoScaleDimensions = new SizeF(144F, 144F);
        AutoScaleMode = AutoScaleMode.Dpi;
        ClientSize = new Size(1419, 956);
        Controls.Add(chkFilter);
        Controls.Add(btnReload);
        Controls.Add(btnDelete);
        Controls.Add(imagePane1);
        Controls.Add(btnCancel);
        Controls.Add(btnCreate);
        Controls.Add(listView1);
        Controls.Add(txtNextNumber);
        Controls.Add(cmbCategory);
        Controls.Add(label2);
        Controls.Add(label5);
        Controls.Add(label3);
        Controls.Add(label1);
        Controls.Add(richTextBox1);
        Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "CreateWebPartForm";
        StartPosition = FormStartPosition.CenterParent;
        Text = "Create a WebPartForm";
        contextMenuStrip1.ResumeLayout(false);
        ResumeLayout(false);
        PerformLayout();
    }
}
