/*
 * Checks library code the main program builds on: a SOAP formatter's round trip of string arrays,
 * file helpers, a lazily filled folder tree, a VT100 terminal, a two-mark track bar, an image
 * pane's rotation and a text label's painting. Private fields and handlers are reached through
 * Field and Call from the statically imported TestHelpers. Tests that touch disk each work in a
 * fresh folder from NewFolder, which PrintQueueTests also uses.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Soap;
using System.Windows.Forms;
using CustomControl.OrientAbleTextControls;
using CustomTools;
using SurferBuddy.Controls;
using Xunit;
using static SurferBuddy.Tests.TestHelpers;

namespace SurferBuddy.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Makes an empty folder under the system temp path, named with a GUID in its "N" form (32
        /// hex digits, no hyphens), so tests running side by side do not share files.
        /// </summary>
        internal static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "sbtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static object RoundTrip(object graph)
        {
            // The stream is rewound after writing; without that, Deserialize would start reading
            // at the end of the data. A new formatter is used for each direction.
            var stream = new MemoryStream();
            new SoapFormatter().Serialize(stream, graph);
            stream.Position = 0;
            return new SoapFormatter().Deserialize(stream);
        }

        [Fact]
        public void SoapFormatter_RoundTripsStringArrays()
        {
            // Leading zeros and XML markup characters survive the trip, and a null element comes
            // back as an empty string.
            Assert.Equal(new[] { "000123", "Bracket <a&b>", "" }, (string[])RoundTrip(new[] { "000123", "Bracket <a&b>", null }));

            // Rank and element order of a two-dimensional array are kept: 2 rows by 3 columns,
            // with back[1,2] being the last value written, "f".
            var table = new string[,] { { "a", "b", "c" }, { "d", "e", "f" } };
            var back = (string[,])RoundTrip(table);
            Assert.Equal(2, back.GetLength(0));
            Assert.Equal(3, back.GetLength(1));
            Assert.Equal("f", back[1, 2]);
            Assert.Equal("c", back[0, 2]);
        }

        [Fact]
        public void SoapFormatter_RefusesOtherTypes()
        {
            // Only string arrays are accepted: a generic list and a null graph are both expected
            // to raise NotSupportedException.
            Assert.Throws<NotSupportedException>(() => new SoapFormatter().Serialize(new MemoryStream(), new System.Collections.Generic.List<string>()));
            Assert.Throws<NotSupportedException>(() => new SoapFormatter().Serialize(new MemoryStream(), null));
        }

        [Fact]
        public void FileUtil_WritesABareNameInTheCurrentFolder_AndADeclinedFileStopsTheWholeCopy()
        {
            string folder = NewFolder();
            // Bare file names resolve against the current directory, so it is pointed at the test
            // folder. The finally block puts it back even if a write throws, so later tests don't
            // write here.
            string current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                Utils.FileUtil.FileWriteAllLines("lines.txt", new[] { "a" });
                Utils.FileUtil.FileWriteAllText("text.txt", "b");
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }
            Assert.Equal("b", File.ReadAllText(Path.Combine(folder, "text.txt")));
            Assert.True(File.Exists(Path.Combine(folder, "lines.txt")));

            // No to an oversized file in a subfolder stops the whole copy.
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "sub", "big.bin"), new string('x', 2000));
            // The answer is set up before the copy starts. The message box raised for big.bin, at
            // 2000 bytes against the 1000 limit passed below, is closed with No.
            TestHelpers.OnDialog<System.Windows.Forms.Form>(box => box.DialogResult = System.Windows.Forms.DialogResult.No, box => box.GetType().Name.Contains("MessageBox"));
            // The expected 2 matches the two files at the top of the folder, lines.txt and
            // text.txt; the declined file in sub ends the copy there.
            Assert.Equal(2, Utils.FileUtil.CopyDirectory(folder, Path.Combine(NewFolder(), "copy"), false, 1000));
        }

        [Fact]
        public void DirectoryNode_LoadsFoldersWhenExpanded()
        {
            string root = NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "000200"));
            Directory.CreateDirectory(Path.Combine(root, "000100"));
            File.WriteAllText(Path.Combine(root, "notes.txt"), "x");

            // With ShowFiles off, notes.txt must not appear. The folders are made in reverse
            // order, so only the sort by name can put 000100 first.
            var tree = new FileSystemTreeView { ShowFiles = false };
            var node = new DirectoryNode(tree, new DirectoryInfo(root), SortBy.Name, false);
            // Children are read only on expanding, so the node starts unloaded.
            Assert.False(node.Loaded);

            node.Expand();

            Assert.Equal(new[] { "000100", "000200" }, node.Nodes.Cast<System.Windows.Forms.TreeNode>().Select(n => n.Text));
        }

        [Fact]
        public void Vt100Emulator_ShowsWhatItIsSent()
        {
            var terminal = new global::Vt100Emulator.Vt100Emulator();
            // The screen is the emulator's private rich text box, read through reflection.
            RichTextBox screen = Field<RichTextBox>(terminal, "richTextBox1");

            // One echoed key is shown at the cursor.
            terminal.processInputString("a");
            Assert.Equal('a', screen.Text[0]);

            // Row and column 0 count as 1, and a plain ESC[m resets the colours as ESC[0m does.
            terminal.processInputString("\u001B[31m\u001B[0;0Hb\u001B[mc");
            // ESC[31m turns the text red and ESC[0;0H sends the cursor to the top-left corner, so
            // b overwrites the earlier a and c follows it.
            Assert.Equal("bc", screen.Text.Substring(0, 2));
            // After the bare reset the foreground is back at its default, Cyan, not the red set
            // first.
            Assert.Equal(Color.Cyan, terminal.CurrentForeColor);
        }

        [Fact]
        public void DualHorTrackBar_PlusAndMinusOnTheRightMarkKeepToItsOwnRange()
        {
            using (var form = new Form())
            {
                // The right mark's own range is 300 to 1000, starting at 500.
                var bar = new DualHorTrackBar { Max_2 = 1000, Min_2 = 300, VALUE_2 = 500 };
                form.Controls.Add(bar);
                // The form is shown and the bar refreshed before MarkPnt2 is read, so the click
                // below lands on the mark as drawn.
                form.Show();
                bar.Refresh();
                bar.CboxEnabled.Checked = true;
                // The user clicks the right mark, which hangs below the bar, then presses the keys.
                Point tip = Field<Point[]>(bar, "MarkPnt2")[3];
                // Point 3 of MarkPnt2 is used as the tip; press and release land 5 pixels below
                // it.
                Call(bar, "OnMouseDown", bar, new MouseEventArgs(MouseButtons.Left, 1, tip.X, tip.Y + 5, 0));
                Call(bar, "OnMouseUp", bar, new MouseEventArgs(MouseButtons.Left, 1, tip.X, tip.Y + 5, 0));

                Call(bar, "OnKeyPress", bar, new KeyPressEventArgs('+'));
                // Plus steps the value by one: 500 becomes 501.
                Assert.Equal(501, bar.VALUE_2);
                bar.VALUE_2 = 300;
                Call(bar, "OnKeyPress", bar, new KeyPressEventArgs('-'));
                // At the minimum of 300, minus leaves the value at 300 rather than 299.
                Assert.Equal(300, bar.VALUE_2);
            }
        }

        [Fact]
        public void ImagePane_ShowsATurnedImageInItsTurnedShape()
        {
            // A solid red 200 x 100 picture goes on a 400 x 400 pane, at zoom 1 and turned 90
            // degrees.
            var source = new Bitmap(200, 100);
            using (Graphics g = Graphics.FromImage(source)) g.Clear(Color.Red);
            var pane = new ImagePane { Size = new Size(400, 400), Image = source };
            pane.Zoom = 1;
            pane.Rotate = 90;

            var shown = new Bitmap(400, 400);
            // OnPaint is called directly with a Graphics over a bitmap, so the pane draws into
            // shown without a window.
            using (Graphics g = Graphics.FromImage(shown)) Call(pane, "OnPaint", new PaintEventArgs(g, pane.ClientRectangle));
            // A quarter turn stands the 200 x 100 picture 100 wide and 200 high.
            Assert.Equal(Color.Red.ToArgb(), shown.GetPixel(50, 150).ToArgb());
            // The probes assume drawing from the top-left. (50,150) lies inside a 100 x 200 shape
            // but outside an unturned 200 x 100 one, and (150,50) the other way round.
            Assert.NotEqual(Color.Red.ToArgb(), shown.GetPixel(150, 50).ToArgb());
        }

        [Fact]
        public void OrientedTextLabel0_PaintsAnArcOrCircleBeforeItsTextIsSet()
        {
            // No text is ever set; the test passes if painting in both Arc and Circle orientation
            // throws nothing. The small bitmap only supplies a Graphics.
            var label = new OrientedTextLabel0();
            using (var picture = new Bitmap(105, 12))
            using (Graphics g = Graphics.FromImage(picture))
            {
                foreach (var orientation in new[] { CustomControl.OrientAbleTextControls.Orientation.Arc, CustomControl.OrientAbleTextControls.Orientation.Circle })
                {
                    label.TextOrientation = orientation;
                    Call(label, "OnPaint", new PaintEventArgs(g, label.ClientRectangle));
                }
            }
        }
    }
}
