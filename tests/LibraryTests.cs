using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Soap;
using CustomTools;
using Xunit;

namespace SurferBuddy.Tests
{
    public class LibraryTests
    {
        internal static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "sbtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static object RoundTrip(object graph)
        {
            var stream = new MemoryStream();
            new SoapFormatter().Serialize(stream, graph);
            stream.Position = 0;
            return new SoapFormatter().Deserialize(stream);
        }

        [Fact]
        public void SoapFormatter_RoundTripsStringArrays()
        {
            Assert.Equal(new[] { "000123", "Bracket <a&b>", "" }, (string[])RoundTrip(new[] { "000123", "Bracket <a&b>", null }));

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
            Assert.Throws<NotSupportedException>(() => new SoapFormatter().Serialize(new MemoryStream(), new System.Collections.Generic.List<string>()));
            Assert.Throws<NotSupportedException>(() => new SoapFormatter().Serialize(new MemoryStream(), null));
        }

        [Fact]
        public void FileUtil_WritesABareNameInTheCurrentFolder_AndADeclinedFileStopsTheWholeCopy()
        {
            string folder = NewFolder();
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
            TestHelpers.OnDialog<System.Windows.Forms.Form>(box => box.DialogResult = System.Windows.Forms.DialogResult.No, box => box.GetType().Name.Contains("MessageBox"));
            Assert.Equal(2, Utils.FileUtil.CopyDirectory(folder, Path.Combine(NewFolder(), "copy"), false, 1000));
        }

        [Fact]
        public void DirectoryNode_LoadsFoldersWhenExpanded()
        {
            string root = NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "000200"));
            Directory.CreateDirectory(Path.Combine(root, "000100"));
            File.WriteAllText(Path.Combine(root, "notes.txt"), "x");

            var tree = new FileSystemTreeView { ShowFiles = false };
            var node = new DirectoryNode(tree, new DirectoryInfo(root), SortBy.Name, false);
            Assert.False(node.Loaded);

            node.Expand();

            Assert.Equal(new[] { "000100", "000200" }, node.Nodes.Cast<System.Windows.Forms.TreeNode>().Select(n => n.Text));
        }
    }
}
