/*
 * Tests for the file viewers and the file loaders behind them: STL, G-code, DXF, SVG and PCD.
 * Viewer tests build a form with a tab page on a separate STA thread, call LoadFile, then wait for
 * the viewer's load by reading its private timer flag and background worker through reflection.
 * Rendering is checked by calling the GL control's paint handler directly and reading pixels back,
 * or with DrawToBitmap for the DXF viewer. Loader tests write small files into fresh folders, load
 * them without any UI, and check vertices, normals, segments, colours and extents, plus the
 * exceptions for malformed input. The pipe test runs mkfifo and sh, so it needs a Unix-like
 * system.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using SurferBuddy.ActionObjects;
using SurferBuddy.PreviewControls;
using Xunit;
using static SurferBuddy.Tests.TestHelpers;

namespace SurferBuddy.Tests
{
    public class ThreeDTests
    {
        /// <summary>
        /// Three facets: two at z 10 make a 20 by 10 top, and one at z 5 sets the minimum. The
        /// second facet's normal is all zeros, and its corners (0,0,10), (20,10,10), (0,10,10) give
        /// a cross product of (0,0,200), so the loader must work out (0,0,1). "vertex 0 0 5" occurs
        /// only in the third facet, so replacing it leaves the first two facets valid.
        /// </summary>
        private const string AsciiCube = "solid cube\n facet normal 0 0 1\n  outer loop\n   vertex 0 0 10\n   vertex 20 0 10\n   vertex 20 10 10\n  endloop\n endfacet\n facet normal 0 0 0\n  outer loop\n   vertex 0 0 10\n   vertex 20 10 10\n   vertex 0 10 10\n  endloop\n endfacet\n facet normal 0 0 -1\n  outer loop\n   vertex 0 0 5\n   vertex 0 10 5\n   vertex 20 10 5\n  endloop\n endfacet\nendsolid cube\n";

        private static string Write(string name, string text)
        {
            // Each call makes its own new folder, so tests can reuse names such as "cube.stl"
            // without clashing.
            string path = Path.Combine(LibraryTests.NewFolder(), name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Layout: an 80-byte header padded with spaces, a uint32 triangle count, then 50 bytes per
        /// triangle: a 12-byte normal written as zeros, three float32 corners, and a uint16
        /// attribute. For one triangle the file is 80 + 4 + 50 = 134 bytes. Because the normals are
        /// zero, the loader has to compute them from the winding.
        /// </summary>
        private static string BinaryStl(string header, params Vector3[] corners)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(Encoding.ASCII.GetBytes(header.PadRight(80)));
            writer.Write((uint)(corners.Length / 3));
            for (int i = 0; i < corners.Length; i += 3)
            {
                writer.Write(new byte[12]);
                foreach (Vector3 v in corners.Skip(i).Take(3))
                {
                    writer.Write(v.X); writer.Write(v.Y); writer.Write(v.Z);
                }
                writer.Write((ushort)0);
            }
            string path = Path.Combine(LibraryTests.NewFolder(), "part.stl");
            File.WriteAllBytes(path, stream.ToArray());
            return path;
        }

        /// <summary>
        /// Runs a loader alone, with its parameterless constructor and its own LoadFile, so no
        /// viewer, thread or message pumping is involved.
        /// </summary>
        private static T Load<T>(string path) where T : ActionObject, new()
        {
            var loaded = new T();
            loaded.LoadFile(path);
            return loaded;
        }

        // ---- The viewers as QuickView creates them: a tab page in a shown form ----

        /// <summary>
        /// Runs the body on its own STA thread with a form whose messages it pumps, as the
        /// program's UI thread does.
        /// </summary>
        private static void OnUiThread(Action<TabPage> body)
        {
            // Set on the form's thread and read only after Join, so an assertion failing inside
            // the body reaches the test runner's thread.
            Exception failure = null;
            var thread = new Thread(() =>
            {
                var form = new Form { Width = 700, Height = 520 };
                var tabs = new TabControl { Dock = DockStyle.Fill };
                var page = new TabPage("preview");
                tabs.TabPages.Add(page);
                form.Controls.Add(tabs);
                // Shown, not modal, so the body keeps control and pumps the messages itself
                // through the helpers.
                form.Show();
                try { body(page); }
                catch (Exception e) { failure = e; }
                finally { form.Close(); form.Dispose(); }
            });
            // The apartment must be set before Start, because Windows Forms controls and OpenGL
            // windows need an STA thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null)
            {
                // Wraps the exception with the same message and keeps the original as its inner
                // exception.
                throw new Exception(failure.Message, failure);
            }
        }

        /// <summary>
        /// Pumps messages until the viewer's timer has started the load and its worker is done
        /// (its completion has run).
        /// </summary>
        private static void WaitForLoad(Control viewer)
        {
            // Set last, as creating controls puts Mono's own context back.
            SynchronizationContext.SetSynchronizationContext(new ThisThread());
            // The wait needs both conditions. RequestLoadFile is cleared once the timer has taken
            // the request, and IsBusy stays true until the worker's completion has run on this
            // thread. Until fails the test after 60 seconds. The last DoEvents handles whatever
            // that completion queued.
            BackgroundWorker worker = Field<BackgroundWorker>(viewer, "backgroundWorker");
            Until(() => !Field<bool>(viewer, "RequestLoadFile") && !worker.IsBusy);
            Application.DoEvents();
        }

        private static ThreeDViewer OpenIn3D(TabPage page, string path)
        {
            // LoadFile runs before the viewer has a parent and must return true. Docking after
            // adding gives the viewer the page's size before the load is waited for.
            var viewer = new ThreeDViewer();
            Assert.True(viewer.LoadFile(path));
            page.Controls.Add(viewer);
            viewer.Dock = DockStyle.Fill;
            WaitForLoad(viewer);
            return viewer;
        }

        /// <summary>
        /// Paints the view as the control's Paint does and reads the window back from GL.
        /// </summary>
        private static int[] Render(ThreeDViewer viewer)
        {
            // Paints through the handler with null event args instead of waiting for a paint
            // message. The int array holds one packed BGRA pixel per element, which matches the 4
            // bytes ReadPixels writes per pixel.
            GLControl gl = Field<GLControl>(viewer, "glControl");
            Call(viewer, "GlControl_Paint", gl, null);
            int[] pixels = new int[gl.Width * gl.Height];
            GL.ReadBuffer(ReadBufferMode.Back);
            GL.ReadPixels(0, 0, gl.Width, gl.Height, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, pixels);
            return pixels;
        }

        /// <summary>
        /// How many pixels the loaded object changes against the empty bed.
        /// </summary>
        private static int ObjectPixels(ThreeDViewer viewer)
        {
            // Renders twice, once with the object and once with actionObject set to null, then
            // puts the object back. The count is the number of positions whose packed value
            // differs, so any colour change at a pixel counts once.
            int[] with = Render(viewer);
            ActionObject shown = viewer.actionObject;
            viewer.actionObject = null;
            int[] without = Render(viewer);
            viewer.actionObject = shown;
            return with.Zip(without, (a, b) => a != b ? 1 : 0).Sum();
        }

        private static void Mouse(ThreeDViewer viewer, string what, MouseButtons button, int x, int y, int delta = 0)
        {
            // Calls the GL control's protected On… method by name, such as OnMouseDown, so its
            // events fire and the viewer's handlers run as they would for real input. Clicks is 1,
            // and delta matters only for the wheel.
            Call(Field<GLControl>(viewer, "glControl"), "On" + what, new MouseEventArgs(button, 1, x, y, delta));
        }

        [Fact]
        public void ThreeDViewer_ShowsStlCentredAndTheMouseTurnsZoomsAndMovesIt()
        {
            OnUiThread(page =>
            {
                // The cube spans (0,0,5) to (20,10,10). Centring it at (200,160) with its bottom
                // on z 0 needs an offset of (190,155,-5), which gives low (190,155,0) and high
                // (210,165,5).
                ThreeDViewer viewer = OpenIn3D(page, Write("cube.stl", AsciiCube));
                var stl = Assert.IsType<StlActionObject>(viewer.actionObject);
                Vector3 low = stl.min + stl.offset;
                Vector3 high = stl.max + stl.offset;
                Assert.Equal(new Vector3(200f, 160f, 0f), new Vector3((low.X + high.X) / 2, (low.Y + high.Y) / 2, low.Z));
                Assert.True(ObjectPixels(viewer) > 50);

                // A 60 px drag with the left button must change the turn about Z, and a single
                // wheel notch of 120 must leave the zoom at 0.88 to three decimals.
                float rotZ = viewer.rotZ;
                Mouse(viewer, "MouseDown", MouseButtons.Left, 300, 200);
                Mouse(viewer, "MouseMove", MouseButtons.Left, 360, 200);
                Mouse(viewer, "MouseUp", MouseButtons.Left, 360, 200);
                Assert.NotEqual(rotZ, viewer.rotZ);
                Mouse(viewer, "MouseWheel", MouseButtons.None, 300, 200, 120);
                Assert.Equal(0.88f, viewer.zoom, 3);

                // A fresh paint comes before the right-button drag. The drag's 40 px move must
                // shift the offset in X but keep Z, the height that puts the cube on the bed.
                Render(viewer);
                Vector3 before = stl.offset;
                Mouse(viewer, "MouseDown", MouseButtons.Right, 300, 250);
                Mouse(viewer, "MouseMove", MouseButtons.Right, 340, 250);
                Assert.NotEqual(before.X, stl.offset.X);
                Assert.Equal(before.Z, stl.offset.Z);

                // Closing the viewer releases its GL control too.
                viewer.Dispose();
                Assert.True(Field<GLControl>(viewer, "glControl").IsDisposed);
            });
        }

        /// <summary>
        /// Each format only has to change more than 3 pixels, a lower bar than the cube's 50, since
        /// these draw only lines or points.
        /// </summary>
        [Theory]
        [InlineData("path.gcode", "G21\nG0 X10 Y10 Z0.2\nG1 X300 Y10\nG1 Y300\nG1 X10\n")]
        [InlineData("outline.svg", "<svg xmlns=\"http://www.w3.org/2000/svg\"><rect x=\"100\" y=\"50\" width=\"200\" height=\"150\"/><circle cx=\"200\" cy=\"125\" r=\"50\"/></svg>")]
        [InlineData("scan.pcd", "VERSION 0.7\nFIELDS x y z\nSIZE 4 4 4\nTYPE F F F\nCOUNT 1 1 1\nWIDTH 4\nHEIGHT 1\nPOINTS 4\nDATA ascii\n150 150 10\n250 150 10\n250 200 40\n150 200 40\n")]
        public void ThreeDViewer_ShowsToolPathOutlineAndPoints(string name, string text)
        {
            OnUiThread(page =>
            {
                ThreeDViewer viewer = OpenIn3D(page, Write(name, text));
                Assert.NotNull(viewer.actionObject);
                Assert.True(ObjectPixels(viewer) > 3);
            });
        }

        [Fact]
        public void ThreeDViewer_ShowsAnEmptyBedForCnc()
        {
            OnUiThread(page =>
            {
                // A .cnc file yields no object. The render must still contain some pixel that is
                // not black, as the empty bed is drawn anyway.
                ThreeDViewer viewer = OpenIn3D(page, Write("job.cnc", "N10 G1 X10\n"));
                Assert.Null(viewer.actionObject);
                // The mask drops the top byte, which holds alpha in a packed BGRA int, so only the
                // colour is tested.
                Assert.Contains(Render(viewer), pixel => (pixel & 0xFFFFFF) != 0);
            });
        }

        [Fact]
        public void DxfViewer_DrawsLinesArcsAndCirclesToFit()
        {
            // A red line from (0,0) to (400,0), a green half arc around (200,0) with radius 100,
            // and a blue circle of radius 20 around (200,40). The drawing is 400 wide, and each
            // shape is centred on x 200.
            string path = Write("plate.dxf", "0\nSECTION\n2\nENTITIES\n0\nLINE\n62\n1\n10\n0\n20\n0\n11\n400\n21\n0\n0\nARC\n62\n3\n10\n200\n20\n0\n40\n100\n50\n0\n51\n180\n0\nCIRCLE\n62\n5\n10\n200\n20\n40\n40\n20\n0\nENDSEC\n0\nEOF\n");
            OnUiThread(page =>
            {
                var viewer = new DxfViewer();
                Assert.True(viewer.LoadFile(path));
                page.Controls.Add(viewer);
                viewer.Dock = DockStyle.Fill;
                WaitForLoad(viewer);

                // DrawToBitmap captures the viewer's own painting. Pixel i is at column i % width
                // and row i / width.
                var bitmap = new Bitmap(viewer.Width, viewer.Height);
                viewer.DrawToBitmap(bitmap, new Rectangle(0, 0, viewer.Width, viewer.Height));
                Color[] pixels = Enumerable.Range(0, bitmap.Width * bitmap.Height).Select(i => bitmap.GetPixel(i % bitmap.Width, i / bitmap.Width)).ToArray();
                // A pixel counts for a colour only when that channel beats both of the others by
                // more than 80, so grey or blended pixels match none of them.
                foreach (Func<Color, bool> pen in new Func<Color, bool>[] { c => c.R > c.G + 80 && c.R > c.B + 80, c => c.G > c.R + 80 && c.G > c.B + 80, c => c.B > c.R + 80 && c.B > c.G + 80 })
                {
                    var hits = Enumerable.Range(0, pixels.Length).Where(i => pen(pixels[i])).ToList();
                    Assert.NotEmpty(hits);
                    // Fitted: the 400-wide drawing takes the view's width less 100 px, in the middle.
                    Assert.InRange(hits.Min(i => i % bitmap.Width), 40, viewer.Width / 2);
                    // With each shape centred at x 200, each colour's hits must straddle the
                    // view's middle column and stay 40 px from either edge.
                    Assert.InRange(hits.Max(i => i % bitmap.Width), viewer.Width / 2, viewer.Width - 40);
                }
            });
        }

        [Fact]
        public void MalformedFilesLeaveTheViewersEmptyAreReportedAndTheyGoOn()
        {
            OnUiThread(page =>
            {
                var viewer = new ThreeDViewer();
                page.Controls.Add(viewer);
                // Two good facets, then a bad number: nothing of the file is shown, and the user is told.
                Func<string> report = Answer(DialogResult.OK);
                viewer.LoadFile(Write("bad.stl", AsciiCube.Replace("vertex 0 0 5", "vertex 0 0 zero")));
                WaitForLoad(viewer);
                Until(() => report() != null);
                Assert.Equal("This file can't open!", report());
                Assert.Null(viewer.actionObject);
                // After the failed load the viewer still paints the empty bed. It is then removed
                // so the DXF viewer is the only control on the page.
                Assert.Contains(Render(viewer), pixel => (pixel & 0xFFFFFF) != 0);
                page.Controls.Remove(viewer);

                var dxf = new DxfViewer();
                page.Controls.Add(dxf);
                report = Answer(DialogResult.OK);
                // The first LINE is complete, but the second begins with the group code "abc",
                // which is not a number. The whole file must be dropped, not just its second part.
                dxf.LoadFile(Write("bad.dxf", "0\nSECTION\n2\nENTITIES\n0\nLINE\n10\n0\n20\n0\n11\n400\n21\n0\n0\nLINE\nabc\n0\n"));
                WaitForLoad(dxf);
                Until(() => report() != null);
                Assert.Equal("This file can't open!", report());
                Assert.Null(dxf.actionObject);
                // Refresh paints at once, so the test fails if painting with no object throws.
                dxf.Refresh();
            });
        }

        /// <summary>
        /// The file comes through a pipe in two parts: until the last has been read, the viewer
        /// holds nothing that its paint could find half filled.
        /// </summary>
        [Theory]
        [InlineData("slow.gcode", "G1 X10 Y10\nG1 X300\n", "G1 Y300\n", 3)]
        [InlineData("slow.dxf", "0\nSECTION\n2\nENTITIES\n0\nLINE\n10\n0\n20\n0\n11\n400\n21\n0\n", "0\nENDSEC\n0\nEOF\n", 1)]
        public void TheViewersTakeAFileOnlyWhenItIsWhollyRead(string name, string first, string rest, int lines)
        {
            // mkfifo makes a named pipe. cat, fed from stdin, writes into it and blocks until the
            // viewer opens it for reading. Only the first part is written before the viewer
            // starts, so its read cannot finish.
            string pipe = Path.Combine(LibraryTests.NewFolder(), name);
            System.Diagnostics.Process.Start("mkfifo", "\"" + pipe + "\"").WaitForExit();
            var writer = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("sh", "-c \"cat > '" + pipe + "'\"") { RedirectStandardInput = true, UseShellExecute = false });
            writer.StandardInput.Write(first);
            writer.StandardInput.Flush();
            OnUiThread(page =>
            {
                // The static type is Control, so LoadFile and actionObject are reached by
                // reflection for both viewer types.
                Control viewer = name.EndsWith(".dxf") ? new DxfViewer() : new ThreeDViewer();
                page.Controls.Add(viewer);
                Call(viewer, "LoadFile", pipe);
                SynchronizationContext.SetSynchronizationContext(new ThisThread());
                // A second of pumping while the rest is still held back. Any half-read content put
                // in actionObject would show here.
                Pump(1000);
                Assert.Null(Field<ActionObject>(viewer, "actionObject"));
                writer.StandardInput.Write(rest);
                // Closing stdin ends cat, which gives the reader end-of-file. In G-code the moves
                // (0,0)→(10,10)→(300,10)→(300,300) make 3 lines, and in DXF the single LINE makes
                // 1.
                writer.StandardInput.Close();
                WaitForLoad(viewer);
                Assert.Equal(lines, Field<ActionObject>(viewer, "actionObject").segments.Sum(s => s.lines.Count));
            });
            // Lets cat exit for up to 5 seconds. The result is not checked.
            writer.WaitForExit(5000);
        }

        // ---- The loaders' rules ----

        [Fact]
        public void Stl_ReadsFacetsAsciiAndBinary()
        {
            var ascii = Load<StlActionObject>(Write("cube.stl", AsciiCube));
            // 3 facets × 3 corners give 9 vertices, and the minimum Z of 5 comes from the third
            // facet.
            Assert.Equal(9, ascii.vertices.Count);
            Assert.Equal(new Vector3(0, 0, 1), ascii.normals[0]);
            // A zero normal is taken from the corners' winding.
            Assert.Equal(new Vector3(0, 0, 1), ascii.normals[1]);
            Assert.Equal(new Vector3(0, 0, 5), ascii.min);
            Assert.Equal(new Vector3(20, 10, 10), ascii.max);

            // The size decides binary even when the header begins with "solid".
            var binary = Load<StlActionObject>(BinaryStl("solid header", new Vector3(1, 2, 3), new Vector3(4, 2, 3), new Vector3(1, 6, 3)));
            Assert.Equal(new[] { new Vector3(1, 2, 3), new Vector3(4, 2, 3), new Vector3(1, 6, 3) }, binary.vertices);
            Assert.Equal(new Vector3(0, 0, 1), binary.normals[0]);
        }

        [Theory]
        [InlineData("solid x\n facet normal 0 0 1\n  outer loop\n   vertex 0 0 0\n   vertex 1 0 0\n  endloop\n endfacet\n")]
        [InlineData("solid x\n facet normal 0 0\n")]
        [InlineData("not an stl at all")]
        public void Stl_RefusesMalformedFiles(string text)
        {
            // Rejected inputs: a facet with only two vertices, a normal with two numbers, and text
            // that is not STL at all.
            Assert.ThrowsAny<Exception>(() => Load<StlActionObject>(Write("bad.stl", text)));
        }

        [Fact]
        public void GCode_ReadsG0AndG1Moves()
        {
            // Trace: X5 Y5 has no G word and only moves the position. G0 draws travel to
            // (10,10,1), and the unspaced G1 cuts to (20,10,1). The bare Y20 keeps G1 and cuts to
            // (20,20,1), and M104 is skipped. Under G91, X-5 cuts to (15,20,1). G92 resets the
            // position to (0,0,1) without a line, and G0 X1 adds travel to (1,0,1). E, F and the
            // parenthesised comment change nothing.
            var path = Load<GCodeActionObject>(Write("part.gcode",
                "; start\nX5 Y5\nG0 X10 Y10 Z1 (to start)\nG1X20Y10 E1.5 F1200\nY20 ; still G1\nM104 S200\nG91\nG1 X-5\nG90\nG92 X0 Y0\nG0 X1\n"));
            Assert.Equal(new[] { (new Vector3(5, 5, 0), new Vector3(10, 10, 1)), (new Vector3(0, 0, 1), new Vector3(1, 0, 1)) },
                path.travel.lines.Select(l => (l.p1, l.p2)));
            Assert.Equal(new[] { (new Vector3(10, 10, 1), new Vector3(20, 10, 1)), (new Vector3(20, 10, 1), new Vector3(20, 20, 1)), (new Vector3(20, 20, 1), new Vector3(15, 20, 1)) },
                path.cut.lines.Select(l => (l.p1, l.p2)));

            // A number with two decimal points must raise FormatException, even after a valid
            // line.
            Assert.Throws<FormatException>(() => Load<GCodeActionObject>(Write("bad.gcode", "G1 X10\nG1 X1.2.3\n")));
        }

        /// <summary>
        /// Declares the layer "Cut" with ACI -1, an off layer whose magnitude 1 gives red to
        /// entities that name no colour of their own.
        /// </summary>
        private const string DxfHeader = "0\nSECTION\n2\nTABLES\n0\nTABLE\n2\nLAYER\n0\nLAYER\n2\nCut\n62\n-1\n0\nENDTAB\n0\nENDSEC\n0\nSECTION\n2\nENTITIES\n";

        [Fact]
        public void Dxf_ReadsLinesArcsCirclesAndPolylines()
        {
            // Six entities but five segments, as HATCH is skipped. The LWPOLYLINE is closed (flag
            // 1) and bulges from (0,0) to (20,0), then runs to (20,20) and back to (0,0). The
            // old-style POLYLINE has three VERTEX records, so it makes two lines.
            var dxf = Load<DxfActionObject>(Write("plate.dxf", DxfHeader +
                "0\nLINE\n8\nCut\n10\n0\n20\n0\n11\n100\n21\n50\n" +
                "0\nARC\n8\n0\n62\n3\n10\n0\n20\n0\n40\n10\n50\n270\n51\n90\n" +
                "0\nCIRCLE\n8\n0\n62\n5\n10\n50\n20\n50\n40\n5\n" +
                "0\nLWPOLYLINE\n8\n0\n90\n3\n70\n1\n10\n0\n20\n0\n42\n1\n10\n20\n20\n0\n10\n20\n20\n20\n" +
                "0\nPOLYLINE\n8\n0\n70\n0\n0\nVERTEX\n10\n0\n20\n100\n0\nVERTEX\n10\n30\n20\n100\n0\nVERTEX\n10\n30\n20\n130\n0\nSEQEND\n" +
                "0\nHATCH\n8\n0\n10\n999\n0\nENDSEC\n0\nEOF\n"));
            Assert.Equal(5, dxf.segments.Count);
            // BYLAYER takes the layer's colour (off layers have it negative); ACI 3 is green.
            Assert.Equal(Color.Red, dxf.segments[0].color);
            Assert.Equal(Color.Lime, dxf.segments[1].color);
            Assert.Equal(Color.White, dxf.segments[3].color);
            // The arc runs counter-clockwise from 270° through 0° to 90°, on the +X side.
            Assert.Equal(new Vector3(0, -10, 0), dxf.segments[1].lines.First().p1, new VectorComparer());
            Assert.Equal(new Vector3(0, 10, 0), dxf.segments[1].lines.Last().p2, new VectorComparer());
            Assert.Equal(10f, dxf.segments[1].lines.Max(l => l.p2.X), 3);
            // The circle closes on itself.
            Assert.Equal(dxf.segments[2].lines.First().p1, dxf.segments[2].lines.Last().p2, new VectorComparer());
            // Bulge 1 is a counter-clockwise half circle from (0,0) to (20,0), dipping to y = -10; the closed
            // polyline ends back at its start.
            Assert.Equal(-10f, dxf.segments[3].lines.Min(l => l.p2.Y), 3);
            Assert.Equal(new Vector3(0, 0, 0), dxf.segments[3].lines.Last().p2, new VectorComparer());
            Assert.Equal(2, dxf.segments[4].lines.Count);

            // The extents are filled only by this call. XMax 100 is the line's end, YMin -10 comes
            // from the arc's bottom and the bulge's dip, and YMax 130 is the last POLYLINE vertex.
            dxf.PrepareDrawObjectForGdiplus();
            Assert.Equal(new[] { 0f, 100f, -10f, 130f }, new[] { dxf.XMin, dxf.XMax, dxf.YMin, dxf.YMax }.Select(v => (float)Math.Round(v, 3)));
        }

        [Fact]
        public void Svg_ReadsPathsShapesAndTransforms()
        {
            // translate(10,20) scale(2) maps the path's rectangle (0,0)-(10,5) to (10,20)-(30,30),
            // which with the closing z gives 4 lines. The line is the fifth, and "30mm" comes out
            // as 30 like a plain number. The rect inside defs is not drawn, or the extents would
            // reach 500.
            var svg = Load<SvgActionObject>(Write("a.svg",
                "<svg xmlns=\"http://www.w3.org/2000/svg\"><g transform=\"translate(10,20) scale(2)\"><path d=\"M0 0 h10 v5 l-10 0 z\"/></g><line x1=\"0\" y1=\"0\" x2=\"30mm\" y2=\"0\"/><defs><rect width=\"500\" height=\"500\"/></defs></svg>"));
            Assert.Equal(5, svg.outline.lines.Count);
            Assert.Equal(new Vector3(0, 0, 0), svg.min);
            Assert.Equal(new Vector3(30, 30, 0), svg.max);
            // Y is mirrored within the extents: the path's top edge (y 20) lands at y 10.
            Assert.Equal((new Vector3(10, 10, 0), new Vector3(30, 10, 0)), (svg.outline.lines[0].p1, svg.outline.lines[0].p2));

            var arc = Load<SvgActionObject>(Write("b.svg", "<svg xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M0 0 A 10 10 0 0 1 20 0\"/></svg>"));
            // Sweep 1 runs over the top (SVG's -y); mirrored, the arch rises from y -10 to 0.
            Assert.Equal(new Vector3(20, -10, 0), arc.outline.lines.Last().p2, new VectorComparer());
            Assert.Equal(10f, arc.max.Y - arc.min.Y, 2);

            // Rejected inputs: an L with only an x coordinate, and a path element that is never
            // closed.
            Assert.ThrowsAny<Exception>(() => Load<SvgActionObject>(Write("c.svg", "<svg>\n<path d=\"M 0 0 L 5\"/></svg>")));
            Assert.ThrowsAny<Exception>(() => Load<SvgActionObject>(Write("d.svg", "<svg><path></svg>")));
        }

        [Fact]
        public void Pcd_ReadsAsciiAndBinaryPoints()
        {
            // The packed rgb 16711680 is 0xFF0000, which is red, and 255 is blue. The nan row is
            // dropped, so 2 of the 3 declared points remain, each keeping its own colour.
            var ascii = Load<PointCloudActionObject>(Write("a.pcd",
                "# comment\nVERSION 0.7\nFIELDS x y z rgb\nSIZE 4 4 4 4\nTYPE F F F U\nCOUNT 1 1 1 1\nPOINTS 3\nDATA ascii\n1 2 3 16711680\nnan nan nan 0\n4.5 5 6 255\n"));
            Assert.Equal(new[] { new Vector3(1, 2, 3), new Vector3(4.5f, 5, 6) }, ascii.points);
            Assert.Equal(new[] { Color.FromArgb(255, 0, 0).ToArgb(), Color.FromArgb(0, 0, 255).ToArgb() }, ascii.colors.Select(c => c.ToArgb()));

            string path = Path.Combine(LibraryTests.NewFolder(), "b.pcd");
            var data = new MemoryStream();
            var writer = new BinaryWriter(data);
            // No VERSION or COUNT lines. Each record is 3 floats plus a 2-byte intensity, 14 bytes
            // in all. With no rgb field, every point comes out white.
            writer.Write(Encoding.ASCII.GetBytes("FIELDS x y z intensity\nSIZE 4 4 4 2\nTYPE F F F U\nPOINTS 2\nDATA binary\n"));
            foreach (float[] p in new[] { new float[] { 1, 2, 3 }, new float[] { -1, -2, -3 } })
            {
                writer.Write(p[0]); writer.Write(p[1]); writer.Write(p[2]); writer.Write((ushort)7);
            }
            File.WriteAllBytes(path, data.ToArray());
            var binary = Load<PointCloudActionObject>(path);
            Assert.Equal(new[] { new Vector3(1, 2, 3), new Vector3(-1, -2, -3) }, binary.points);
            Assert.All(binary.colors, c => Assert.Equal(Color.White.ToArgb(), c.ToArgb()));

            // Rejected inputs: fields lacking z, and binary_compressed data, which must raise
            // InvalidDataException in particular.
            Assert.ThrowsAny<Exception>(() => Load<PointCloudActionObject>(Write("c.pcd", "FIELDS x y\nSIZE 4 4\nTYPE F F\nPOINTS 1\nDATA ascii\n1 2\n")));
            Assert.Throws<InvalidDataException>(() => Load<PointCloudActionObject>(Write("d.pcd", "FIELDS x y z\nSIZE 4 4 4\nTYPE F F F\nPOINTS 1\nDATA binary_compressed\n")));
        }

        /// <summary>
        /// Counts vectors as equal when they lie less than 0.001 apart. The hash is always 0 so
        /// that vectors which are close but not identical never land in different buckets, which
        /// leaves the decision to Equals.
        /// </summary>
        private class VectorComparer : System.Collections.Generic.IEqualityComparer<Vector3>
        {
            public bool Equals(Vector3 a, Vector3 b) => (a - b).Length < 0.001f;

            public int GetHashCode(Vector3 v) => 0;
        }
    }
}
