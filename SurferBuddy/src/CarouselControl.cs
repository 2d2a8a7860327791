/*
 * Shows a gallery of images as a horizontal carousel: a large center image between smaller
 * neighbours, moved by horizontal drags or by clicks on the outer quarters, and animated by a
 * timer. listGallery holds the images and currentIndex marks the center one. refreshImages maps
 * them onto the bench, left, center and right slots, and Paint lays those slots out from status, a
 * progress value from 0 to 100 where 0 draws the center image large and 100 draws the left one
 * there. Stepping forward first raises currentIndex and then animates status from 100 down to 0;
 * stepping back animates from 0 up to 100 and lowers currentIndex when the timer finishes. Images
 * can be dragged vertically out to another carousel, reordered within one, or dropped in as single
 * files. A context menu offers copying to a removable drive, opening, navigation and removal.
 */
using CustomTools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SurferBuddy
{
    /// <summary>
    /// Docks to fill its parent; gestures, drops and drawing all work in quarters of the current
    /// Width and Height, so slot boundaries move with the control's size.
    /// </summary>
    public class CarouselControl : UserControl
    {
        /// <summary>
        /// Slots filled by refreshImages around currentIndex: bench is two back and shows only as
        /// status nears 100, left is one back, center is the current image, and right is one ahead;
        /// each is null when its index falls outside the list.
        /// </summary>
        private GalleryImage benchImage = null;
        private GalleryImage leftImage = null;
        private GalleryImage centerImage = null;
        private GalleryImage rightImage = null;
        /// <summary>
        /// Animation progress from 0 to 100 and the value the timer moves it toward; Paint divides
        /// status by 100 to interpolate slot positions and sizes.
        /// </summary>
        private float status, target;
        private List<GalleryImage> listGallery;
        /// <summary>
        /// Index of the center image; it stays at -1 after the last image is removed by
        /// RemoveCurrentImage, until AddImage resets it.
        /// </summary>
        private int currentIndex;
        /// <summary>
        /// Set by LeftToCenter so that timer1_Tick lowers currentIndex once the animation reaches
        /// its target, making the grown left image the real center.
        /// </summary>
        private bool stepBackWhenDone;
        /// <summary>
        /// Where the left button went down; an X of 0 means no gesture is in progress, so MouseUp
        /// and MouseMove ignore input until the next press.
        /// </summary>
        private Point pDown;
        public stringDelegate SelectPart;
        public stringDelegate OpenFile;
        private FileTool fileTool;
        /// <summary>
        /// Image picked up by a vertical drag from this control, or the one offered by a drop
        /// source in DragEnter; other carousels read it through GetDraggingImage.
        /// </summary>
        private GalleryImage dragImage;
        /// <summary>
        /// Pointer position during a drag in client coordinates, set on DragOver; it centres the
        /// preview and picks the target slot in DragDrop.
        /// </summary>
        private Point dragPos;
        /// <summary>
        /// Minimum horizontal inset for each drawn image; Paint uses the larger of this and (Width
        /// - Height) / 12.
        /// </summary>
        int margin = 15;
        bool isDraggingOver = false;
        /// <summary>
        /// True at rest or while dragging backward; false once a leftward drag has already raised
        /// currentIndex, so later moves, drag-out and RightToCenter know not to raise it again.
        /// </summary>
        bool isLeft = true;

        public CarouselControl()
        {
            InitializeComponent();

            this.Dock = DockStyle.Fill;
            this.BackColor = Color.Black;

            timer1.Interval = 1;
            this.ForeColor = Color.White;
            listGallery = new List<GalleryImage>();
            currentIndex = 0;
            // On the empty list this only clears the four slots.
            refreshImages();
            status = 0;
            target = 0;
            pDown = new Point(0, 0);

            fileTool = new FileTool();
        }

        /// <summary>
        /// Recomputes the four slots from currentIndex, clamping it first, so any change to the
        /// list or index is followed by this call (Paint also calls it). Example with 5 images and
        /// currentIndex 1: bench stays null, left is image 0, center is image 1 and right is image
        /// 2.
        /// </summary>
        private void refreshImages()
        {
            benchImage = leftImage = centerImage = rightImage = null;
            if (listGallery.Count == 0)
            {
                return;
            }
            currentIndex = clampedIndex(currentIndex);
            if (currentIndex >= 2)
            {
                benchImage = listGallery[clampedIndex(currentIndex - 2)];
            }
            if (currentIndex >= 1)
            {
                leftImage = listGallery[clampedIndex(currentIndex - 1)];
            }
            centerImage = listGallery[clampedIndex(currentIndex)];
            if (currentIndex + 1 < listGallery.Count)
            {
                rightImage = listGallery[clampedIndex(currentIndex + 1)];
            }
        }

        /// <summary>
        /// Forces an index into 0..Count-1; with Count 5, -1 gives 0 and 7 gives 4. An empty list
        /// gives -1, which is why callers check Count first.
        /// </summary>
        private int clampedIndex(int i)
        {
            if (i < 0)
            {
                return 0;
            }
            if (i >= listGallery.Count)
            {
                return listGallery.Count - 1;
            }
            return i;
        }
        /// <summary>
        /// Moves status 10 units per tick toward target, clamping at it, and repaints; a full step
        /// of 100 takes ten ticks. On the tick after the target is reached it stops, applies a
        /// pending step back and resets status to 0, which draws the same picture because the index
        /// change shifts every image by one slot.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            float stepPerTick = 10;
            if (status == target)
            {
                timer1.Stop();
                this.DoubleBuffered = false;
                if (stepBackWhenDone)
                {
                    currentIndex--;
                }
                refreshImages();
                status = 0;
                isLeft = true;
                return;
            }
            if (status < target)
            {
                status += stepPerTick;
                if (status > target)
                {
                    status = target;
                }
            }
            else
            {
                status -= stepPerTick;
                if (status < target)
                {
                    status = target;
                }
            }
            Invalidate();
        }
        /// <summary>
        /// Animates the left image into the center: status runs to 100 and the index drops when the
        /// timer finishes. Nothing happens at the first image. If an animation is still running, it
        /// is ended at once by lowering the index and resetting status, and the new step starts
        /// from 0.
        /// </summary>
        private void LeftToCenter()
        {
            if (currentIndex - 1 < 0)
            {
                return;
            }
            if (timer1.Enabled)
            {
                timer1.Stop();
                currentIndex--;
                refreshImages();
                status = 0;
            }
            stepBackWhenDone = true;
            target = 100;
            this.DoubleBuffered = true;
            timer1.Start();
        }

        /// <summary>
        /// Animates the right image into the center. The index is raised first so the old center
        /// moves to the left slot, then status (100 after a click, or wherever a leftward drag left
        /// it) runs down to 0. When a drag has already raised the index (isLeft false), it is not
        /// raised again; with isLeft true, nothing happens at the last image.
        /// </summary>
        private void RightToCenter()
        {
            if ((isLeft && currentIndex >= listGallery.Count) || (isLeft && (currentIndex + 1 >= listGallery.Count)))
            {
                return;
            }
            if (timer1.Enabled)
            {
                timer1.Stop();
            }
            if (isLeft)
            {
                currentIndex++;
                refreshImages();
            }
            stepBackWhenDone = false;
            target = 0;
            this.DoubleBuffered = true;
            timer1.Start();
        }

        private void CarouselControl_MouseDown(object sender, MouseEventArgs e)
        {
            // Right presses are left to MouseUp, which opens the context menu.
            if (e.Button == MouseButtons.Right)
            {
                return;
            }
            pDown = e.Location;
            isLeft = true;
        }

        private void CarouselControl_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // The menu opens only for a right release inside the middle half of both the width
                // and the height.
                if (e.X > Width / 4 && e.X < Width / 4 * 3 && e.Y > Height / 4 && e.Y < Height / 4 * 3)
                {
                    contextMenuStrip1.Show(this, e.Location);
                    return;
                }
            }
            else
            {
                if (pDown.X == 0)
                {
                    return;
                }
                // A release to the right of the press steps back and one to the left steps
                // forward; MouseMove has already set status, so the animation continues from where
                // the pointer stopped.
                if (pDown.X < e.X)
                {
                    LeftToCenter();
                }
                else if (pDown.X > e.X)
                {
                    RightToCenter();
                }
                else
                {
                    // A click without horizontal movement acts on the outer quarters: for Width
                    // 800, x below 200 steps back and x above 600 steps forward. Status is preset
                    // so the animation starts from the unchanged layout.
                    if (e.X < Width / 4)
                    {
                        status = 0;
                        LeftToCenter();
                    }
                    else if (e.X > Width / 4 * 3)
                    {
                        status = 100;
                        RightToCenter();
                    }
                }
                // Ends the gesture so later moves are ignored until the next press.
                pDown.X = 0;
            }
        }

        /// <summary>
        /// With the left button held, a vertical move of more than 100 pixels starts a drag-out;
        /// otherwise the horizontal distance becomes status so the images follow the pointer.
        /// </summary>
        private void CarouselControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            if (pDown.X == 0)
            {
                return;
            }

            if (Math.Abs(pDown.Y - e.Y) > 100)
            {
                // Undoes the step a leftward drag already made, so the slots again match the
                // layout under the press point.
                if (!isLeft)
                {
                    currentIndex--;
                    refreshImages();
                }
                // The image under the press point is chosen by quarter: left quarter, right
                // quarter, otherwise the center.
                if (pDown.X < Width / 4)
                {
                    dragImage = leftImage;
                }
                else if (pDown.X > Width / 4 * 3)
                {
                    dragImage = rightImage;
                }
                else
                {
                    dragImage = centerImage;
                }
                if(dragImage != null)
                {
                    // Passes this control as the drag data; the target reads the image back
                    // through GetDraggingImage.
                    DoDragDrop(this, DragDropEffects.Move);
                }
                pDown.X = 0;
                
                return;
            }
            if (e.X > pDown.X && currentIndex > 0)
            {
                if (!isLeft)
                {
                    currentIndex--;
                    refreshImages();
                }
                // Uses integer arithmetic: with Width 800, a 200-pixel move to the right gives
                // status 25, so the left image has grown a quarter of the way to the center.
                status = (e.X - pDown.X) * 100 / Width;
                isLeft = true;
            }
            else if (e.X < pDown.X)
            {
                // The first leftward move raises the index once, and only if there is a next
                // image, so the old center moves to the left slot. Status then counts down from
                // 100; for example, 200 pixels on Width 800 gives 75.
                if ((isLeft && currentIndex + 1 < listGallery.Count) || (!isLeft && currentIndex < listGallery.Count))
                {
                    if (isLeft)
                    {
                        currentIndex++;
                        refreshImages();
                    }
                    status = 100 - ((pDown.X - e.X) * 100 / Width);
                    isLeft = false;
                }
            }
            this.DoubleBuffered = true;
            Invalidate();
        }

        /// <summary>
        /// Returns the center image, or null when the list is empty.
        /// </summary>
        public GalleryImage GetCurrentImage()
        {
            if (listGallery.Count == 0)
            {
                return null;
            }
            return listGallery[currentIndex];
        }

        /// <summary>
        /// Removes the center image and shows the previous one. Removing index 0 of a longer list
        /// leaves currentIndex at -1, which refreshImages clamps back to 0, so the next image takes
        /// the center.
        /// </summary>
        public void RemoveCurrentImage()
        {
            if (listGallery.Count == 0)
            {
                return;
            }
            listGallery.RemoveAt(currentIndex);
            currentIndex--;
            refreshImages();
            status = 0;
            Invalidate();
        }

        public GalleryImage GetDraggingImage()
        {
            return dragImage;
        }

        /// <summary>
        /// Removes the image handed out for the last drag. When it sat in the left slot, every
        /// later image shifts down one place, so the index is lowered to keep the same center.
        /// </summary>
        public void RemoveDraggingImage()
        {
            if (dragImage == null)
            {
                return;
            }
            if (dragImage == leftImage)
            {
                currentIndex--;
            }
            listGallery.Remove(dragImage);
            refreshImages();
            Invalidate();
        }

        /// <summary>
        /// Inserts at the center position, so the new image becomes the center and the previous
        /// center moves to the right slot. The index is reset from -1 after the list has been
        /// emptied by removals.
        /// </summary>
        public void AddImage(GalleryImage galleryImage)
        {
            if (currentIndex < 0)
            {
                currentIndex = 0;
            }

            listGallery.Insert(currentIndex, galleryImage);
            refreshImages();
            status = 0;
            Invalidate();
        }

        /// <summary>
        /// Loads a picture from disk and skips a path already in the gallery by exact string match;
        /// any error while reading or decoding is swallowed, so the file is simply not added.
        /// </summary>
        public void AddImage(string path, string part = "", string desc = "")
        {
            try
            {
                foreach(var o in listGallery)
                {
                    if(o.FilePath == path)
                    {
                        return;
                    }
                }
                Image image = Image.FromFile(path);
                AddImage(new GalleryImage(image, path, part, desc));
            }
            catch { }
        }

        /// <summary>
        /// Layout for status 0 at 800 by 400 (w 200, h 100): bench at x -200, off screen; left at
        /// 0, 200 wide and 100 high; center at 200, 400 wide and 200 high; right at 600, 200 wide.
        /// At status 100, bench is at 0, left is 400 wide at 200, center shrinks to 200 wide at
        /// 600, and right is pushed to 800, past the edge.
        /// </summary>
        private void CarouselControl_Paint(object sender, PaintEventArgs e)
        {
            refreshImages();
            Graphics g = e.Graphics;
            int w = Width / 4;
            int h = Height / 4;
            int hh = Height / 2;
            float per = status / 100;

            float x1 = -w + w * per;
            float width1 = w;
            float height1 = h;
            float y1 = hh - height1 / 2;

            float x2 = x1 + width1;
            float width2 = w + w * per;
            float height2 = h + h * per;
            float y2 = hh - height2 / 2;

            float x3 = x2 + width2;
            float width3 = w + w + w - width2;
            float height3 = h + h + h - height2;
            float y3 = hh - height3 / 2;

            float x4 = x3 + width3;
            float width4 = w;
            float height4 = h;
            float y4 = hh - height4 / 2;

            // For 800 by 450 this gives (800 - 450) / 12 = 29 pixels; the margin never drops below
            // 15.
            int marginTrue = Math.Max((Width - Height) / 12, margin);

            if (benchImage != null)
            {
                drawImage(g, benchImage, x1, y1, width1, height1, marginTrue);
            }
            if (leftImage != null)
            {
                drawImage(g, leftImage, x2, y2, width2, height2, marginTrue);
            }
            if (centerImage != null)
            {
                drawImage(g, centerImage, x3, y3, width3, height3, marginTrue);
            }
            if (rightImage != null)
            {
                drawImage(g, rightImage, x4, y4, width4, height4, marginTrue);
            }

            if(dragImage != null && isDraggingOver)
            {
                // The faded copy is a new bitmap made on each paint and disposed right after
                // drawing; it is drawn 100 by 100, centred on the pointer.
                using (Image preview = SetImageOpacity(dragImage.Image, 0.7))
                {
                    g.DrawImage(preview, dragPos.X - 50, dragPos.Y - 50, 100, 100);
                }
            }
        }

        private void sendImageToUSBToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if(listGallery.Count == 0)
            {
                return;
            }
            copyFileToFirstUSBDrive(listGallery[currentIndex].FilePath);
        }

        private void openFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (listGallery.Count == 0)
            {
                return;
            }
            // Opened in the shell (xdg-open off Windows, where Mono's shell execute cannot open a folder)
            System.Diagnostics.Process.Start(AI_BUDDY.ProcessRunner.ShellOpen(System.IO.Path.GetDirectoryName(listGallery[currentIndex].FilePath)));
        }

        private void navigateToPartToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (listGallery.Count == 0)
            {
                return;
            }
            // Images without a part number are ignored; otherwise the SelectPart subscriber, if
            // any, receives it.
            if (listGallery[currentIndex].PartNumber == "")
            {
                return;
            }
            SelectPart?.Invoke(listGallery[currentIndex].PartNumber);
        }

        private void openInQuickViewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (listGallery.Count == 0)
            {
                return;
            }
            OpenFile?.Invoke(listGallery[currentIndex].FilePath);
        }

        /// <summary>
        /// Slot geometry is computed from the current size on every paint, so a resize needs only a
        /// repaint.
        /// </summary>
        private void CarouselControl_SizeChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        private void CarouselControl_DragEnter(object sender, DragEventArgs e)
        {
            this.DoubleBuffered = true;
            e.Effect = DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Scroll;
            // A drag started by a carousel carries the source control itself; a drag from the file
            // system carries a FileDrop array of paths instead.
            CarouselControl carouselControl = (CarouselControl)e.Data.GetData(typeof(CarouselControl));
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
            // The image of an earlier drag is not taken again; a drag from this control keeps its own.
            if (carouselControl != this)
            {
                dragImage = null;
            }
            if (carouselControl != null)
            {
                dragImage = carouselControl.GetDraggingImage();
            }
            else if(files != null && files.Length == 1)
            {
                // Only a single dropped file is taken, and its extension must equal one of these
                // exactly, so the comparison is case-sensitive.
                string[] extensions = { ".jpg", ".jpeg", ".png", ".gif", ".tiff", ".bmp", ".svg" };
                string fileName = files[0];
                if (extensions.Contains(System.IO.Path.GetExtension(fileName)))
                {
                    // A file the image loader cannot read (an .svg, a damaged picture) is not taken.
                    try
                    {
                        dragImage = new GalleryImage(Image.FromFile(fileName), fileName);
                    }
                    catch { }
                }
            }

            if (dragImage != null)
            {
                this.DoubleBuffered = true;
                // After a leftward drag turned into a drag-out, status still holds the partial
                // drag value; it is reset so the carousel is drawn at rest.
                if (!isLeft)
                {
                    refreshImages();
                    status = 0;
                }
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
            isDraggingOver = true;
        }

        /// <summary>
        /// A drop from another carousel or from a file inserts the image at the center. A drop back
        /// onto this control swaps the dragged image with the slot under the pointer: for example,
        /// with currentIndex 4, dragging the right image (index 5) onto the left quarter swaps
        /// indices 5 and 3.
        /// </summary>
        private void CarouselControl_DragDrop(object sender, DragEventArgs e)
        {
            if(dragImage == null)
            {
                return;
            }

            CarouselControl carouselControl = (CarouselControl)e.Data.GetData(typeof(CarouselControl));
            if (carouselControl != this)
            {
                AddImage(dragImage);
            }
            else
            {
                int oldIndex = listGallery.IndexOf(dragImage);
                int newIndex = currentIndex;
                if(leftImage != null && dragPos.X < Width / 4)
                {
                    newIndex = currentIndex - 1;
                }
                else if(rightImage != null && dragPos.X > Width / 4 * 3)
                {
                    newIndex = currentIndex + 1;
                }
                if(oldIndex != newIndex)
                {
                    GalleryImage tempImage = listGallery[oldIndex];
                    listGallery[oldIndex] = listGallery[newIndex];
                    listGallery[newIndex] = tempImage;
                }
            }
            isDraggingOver = false;
            Invalidate();
            // Holding Alt at drop time makes the source carousel remove its dragged image; a file
            // drop has no source control, so nothing is removed.
            if (ModifierKeys.HasFlag(Keys.Alt))
            {
                carouselControl?.RemoveDraggingImage();
            }
        }

        private void CarouselControl_DragOver(object sender, DragEventArgs e)
        {
            // Drag events report screen coordinates.
            dragPos = PointToClient(new Point(e.X, e.Y));
            Invalidate();
        }

        private void CarouselControl_DragLeave(object sender, EventArgs e)
        {
            isDraggingOver = false;
            Invalidate();
        }

        /// <summary>
        /// Copies the file to the first removable drive, or to a folder the user picks if none is found.
        /// </summary>
        /// <param name="FullFileNameToCopy">Fully qualified path</param>
        public void copyFileToFirstUSBDrive(string FullFileNameToCopy)
        {
            //Get just the file name out of the fully qualified path
            string fileNameOnly = System.IO.Path.GetFileName(FullFileNameToCopy);
            string pathUsb;

            //Create a LINQ expression to filter the list of drives to ready removable ones.
            var removableDrives = from drive in System.IO.DriveInfo.GetDrives()
                                  where drive.IsReady && drive.DriveType == System.IO.DriveType.Removable
                                  select drive;

            //Care about the first removable drive
            if (removableDrives.Count() == 0)
            {
                // When no ready removable drive exists, the user picks a folder instead;
                // cancelling that dialog gives an empty path, and nothing is copied.
                MessageBox.Show("No USB Jump Drive Found, please browse and select");
                pathUsb = GetSaveFolderPath();
            }
            else
            {
                pathUsb = removableDrives.ElementAt(0).RootDirectory.ToString();
            }

            if (pathUsb != "")
            {
                //Append the file name to the root of that drive
                fileTool.ShellCopyAll(FullFileNameToCopy, pathUsb + "/" + fileNameOnly);
            }
        }

        private void removeImageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RemoveCurrentImage();
        }

        private void removeAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            listGallery.Clear();
            currentIndex = 0;
            refreshImages();
            Invalidate();
        }

        /// <summary>
        /// A left double-click in the middle half of both axes navigates to the center image's
        /// part, like the menu item.
        /// </summary>
        private void CarouselControl_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            Point p = e.Location;
            if (p.X < Width / 4 || p.X > Width / 4 * 3 || p.Y < Height / 4 || p.Y > Height / 4 * 3)
            {
                return;
            }
            if (listGallery.Count == 0) 
            {
                return;
            }
            if (listGallery[currentIndex].PartNumber == "")
            {
                return;
            }
            SelectPart?.Invoke(listGallery[currentIndex].PartNumber);
        }

        /// <summary>
        /// Zips every gallery file into images.zip, a path relative to the current working
        /// directory, copies that archive, then deletes it; the archive is deleted whether or not a
        /// destination was chosen.
        /// </summary>
        private void sendAllToUSBToolStripMenuItem_Click(object sender, EventArgs e)
        {
            List<System.IO.FileInfo> fileLists = new List<System.IO.FileInfo>();
            foreach(var item in listGallery)
            {
                fileLists.Add(new System.IO.FileInfo(item.FilePath));
            }
            fileTool.ZipFiles(fileLists.ToArray(), "images.zip");
            copyFileToFirstUSBDrive("images.zip");
            System.IO.File.Delete("images.zip");
        }

        /// <summary>
        /// Draws the picture inset by margin on both sides, the file name centred 10 pixels above
        /// it and, when there is a part number, "part : description" in 12-point text 10 pixels
        /// below. Example: slot x 200, width 400 and margin 29 give a picture 342 wide starting at
        /// 229.
        /// </summary>
        private void drawImage(Graphics g, GalleryImage image, float x, float y, float width, float height, float margin)
        {
            //draw filename
            string s = System.IO.Path.GetFileName(image.FilePath);
            g.DrawImage(image.Image, x + margin, y, width - margin - margin, height);
            SizeF sz = g.MeasureString(s, Font);
            float rx = x + margin + (width - margin - margin - sz.Width) / 2;
            float ry = y - sz.Height - 10;
            g.DrawString(s, Font, Brushes.Gray, rx, ry);

            //draw part number and description
            if (image.PartNumber != "")
            {
                s = image.PartNumber;
                if(image.Description != "")
                {
                    s += " : " + image.Description;
                }
                using Font font = new Font(Font.FontFamily, 12);
                sz = g.MeasureString(s, font);
                rx = x + margin + (width - margin - margin - sz.Width) / 2;
                ry = y + height + 10;
                g.DrawString(s, font, Brushes.Gray, rx, ry);
            }
        }

        /// <summary>
        /// Returns the chosen folder, or an empty string when the dialog is cancelled.
        /// </summary>
        public string GetSaveFolderPath()
        {
            FolderBrowserDialog folderBrowserDialog1 = new FolderBrowserDialog();
            folderBrowserDialog1.Description = "Please select another path";
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                return folderBrowserDialog1.SelectedPath;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns a new bitmap of the same size whose alpha is scaled by opacity through the
        /// ColorMatrix entry Matrix33, leaving colours unchanged; the caller owns and disposes it.
        /// On failure the error is shown and null is returned.
        /// </summary>
        public Image SetImageOpacity(Image image, double opacity)
        {
            try
            {
                Bitmap bmp = new Bitmap(image.Width, image.Height);
                using (Graphics graphics = Graphics.FromImage(bmp))
                {
                    System.Drawing.Imaging.ColorMatrix colorMatrix = new System.Drawing.Imaging.ColorMatrix();
                    colorMatrix.Matrix33 = (float)opacity;

                    using System.Drawing.Imaging.ImageAttributes imageAttributes = new System.Drawing.Imaging.ImageAttributes();
                    imageAttributes.SetColorMatrix(colorMatrix, System.Drawing.Imaging.ColorMatrixFlag.Default, System.Drawing.Imaging.ColorAdjustType.Bitmap);

                    //now draw the image
                    graphics.DrawImage(image, new Rectangle(0, 0, bmp.Width, bmp.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, imageAttributes);
                }

                return bmp;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return null;
        }

        #region Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Timer timer1;
        /// <summary>
        /// Signature shared by SelectPart, which receives a part number, and OpenFile, which
        /// receives a file path.
        /// </summary>
        public delegate void stringDelegate(string part);

        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem sendImageToUSBToolStripMenuItem;
        private ToolStripMenuItem openFolderToolStripMenuItem;
        private ToolStripMenuItem navigateToPartToolStripMenuItem;
        private ToolStripMenuItem openInQuickViewToolStripMenuItem;
        private ToolStripMenuItem removeImageToolStripMenuItem;
        private ToolStripMenuItem removeAllToolStripMenuItem;
        private ToolStripMenuItem sendAllToUSBToolStripMenuItem;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.sendImageToUSBToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sendAllToUSBToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.navigateToPartToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openInQuickViewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Interval = 1;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold);
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sendImageToUSBToolStripMenuItem,
            this.sendAllToUSBToolStripMenuItem,
            this.openFolderToolStripMenuItem,
            this.navigateToPartToolStripMenuItem,
            this.openInQuickViewToolStripMenuItem,
            this.removeImageToolStripMenuItem,
            this.removeAllToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(359, 242);
            // 
            // sendImageToUSBToolStripMenuItem
            // 
            this.sendImageToUSBToolStripMenuItem.Name = "sendImageToUSBToolStripMenuItem";
            this.sendImageToUSBToolStripMenuItem.Size = new System.Drawing.Size(358, 34);
            this.sendImageToUSBToolStripMenuItem.Text = "Send Image to USB";
            this.sendImageToUSBToolStripMenuItem.Click += new System.EventHandler(this.sendImageToUSBToolStripMenuItem_Click);
            // 
            // sendAllToUSBToolStripMenuItem
            // 
            this.sendAllToUSBToolStripMenuItem.Name = "sendAllToUSBToolStripMenuItem";
            this.sendAllToUSBToolStripMenuItem.Size = new System.Drawing.Size(358, 34);
            this.sendAllToUSBToolStripMenuItem.Text = "Zip All and Ship to USB";
            this.sendAllToUSBToolStripMenuItem.Click += new System.EventHandler(this.sendAllToUSBToolStripMenuItem_Click);
            // 
            // openFolderToolStripMenuItem
            // 
            this.openFolderToolStripMenuItem.Name = "openFolderToolStripMenuItem";
            this.openFolderToolStripMenuItem.Size = new System.Drawing.Size(358, 34);
            this.openFolderToolStripMenuItem.Text = "Open Folder";
            this.openFolderToolStripMenuItem.Click += new System.EventHandler(this.openFolderToolStripMenuItem_Click);
            // 
            // navigateToPartToolStripMenuItem
            // 
            this.navigateToPartToolStripMenuItem.Name = "navigateToPartToolStripMenuItem";
            this.navigateToPartToolStripMenuItem.Size = new System.Drawing.Size(358, 34);
            this.navigateToPartToolStripMenuItem.Text = "Navigate to Part";
            this.navigateToPartToolStripMenuItem.Click += new System.EventHandler(this.navigateToPartToolStripMenuItem_Click);
            // 
            // openInQuickViewToolStripMenuItem
            // 
            this.openInQuickViewToolStripMenuItem.Name = "openInQuickViewToolStripMenuItem";
            this.openInQuickViewToolStripMenuItem.Size = new System.Drawing.Size(358, 34);
            this.openInQuickViewToolStripMenuItem.Text = "Open in QuickView";
            this.openInQuickViewToolStripMenuItem.Click += new System.EventHandler(this.openInQuickViewToolStripMenuItem_Click);
            // 
            // removeImageToolStripMenuItem
            // 
            this.removeImageToolStripMenuItem.Name = "removeImageToolStripMenuItem";
            this.removeImageToolStripMenuItem.Size = new System.Drawing.Size(358, 34);
            this.removeImageToolStripMenuItem.Text = "Remove Image";
            this.removeImageToolStripMenuItem.Click += new System.EventHandler(this.removeImageToolStripMenuItem_Click);
            // 
            // removeAllToolStripMenuItem
            // 
            this.removeAllToolStripMenuItem.Name = "removeAllToolStripMenuItem";
            this.removeAllToolStripMenuItem.Size = new System.Drawing.Size(358, 34);
            this.removeAllToolStripMenuItem.Text = "Remove All";
            this.removeAllToolStripMenuItem.Click += new System.EventHandler(this.removeAllToolStripMenuItem_Click);
            // 
            // CarouselControl
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "CarouselControl";
            this.Size = new System.Drawing.Size(800, 450);
            this.SizeChanged += new System.EventHandler(this.CarouselControl_SizeChanged);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.CarouselControl_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.CarouselControl_DragEnter);
            this.DragOver += new System.Windows.Forms.DragEventHandler(this.CarouselControl_DragOver);
            this.DragLeave += new System.EventHandler(this.CarouselControl_DragLeave);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.CarouselControl_Paint);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.CarouselControl_MouseDoubleClick);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CarouselControl_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.CarouselControl_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.CarouselControl_MouseUp);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
    /// <summary>
    /// Pairs a loaded image with its source path and an optional part number and description; the
    /// carousel compares paths to skip duplicates and draws the part and description under the
    /// picture.
    /// </summary>
    public class GalleryImage
    {
        public Image Image;
        public string FilePath;
        public string PartNumber;
        public string Description;
        public GalleryImage(Image image, string file, string part = "", string desc = "")
        {
            Image = image;
            FilePath = file;
            PartNumber = part;
            Description = desc;
        }

        /// <summary>
        /// Loads the image from disk itself, so a missing or unreadable file throws from here.
        /// </summary>
        public GalleryImage(string file, string part, string desc = "")
        {
            Image = Image.FromFile(file);
            FilePath = file;
            PartNumber = part;
            Description = desc;
        }
    }
}
