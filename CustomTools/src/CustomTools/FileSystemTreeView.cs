using System.IO;
using System.Windows.Forms;

namespace CustomTools
{
    public enum SortBy
    {
        Name,
        Date,
        Size,
        Type
    }

    /// <summary>
    /// A folder tree built of DirectoryNode and FileNode. A folder's children are loaded when it is
    /// first expanded, in place of its placeholder.
    /// </summary>
    public class FileSystemTreeView : TreeView
    {
        /// <summary>Image index of a folder node.</summary>
        public static int Folder = 0;

        public bool ShowFiles { get; set; }

        protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
        {
            if (e.Node is DirectoryNode directoryNode && !directoryNode.Loaded)
            {
                BeginUpdate();
                directoryNode.Nodes.Clear();
                try
                {
                    directoryNode.LoadDirectory();
                    if (ShowFiles)
                    {
                        directoryNode.LoadFiles();
                    }
                }
                catch (IOException)
                {
                }
                catch (System.UnauthorizedAccessException)
                {
                }
                EndUpdate();
            }

            base.OnBeforeExpand(e);
        }
    }

    public class FileNode : TreeNode
    {
        private FileInfo _fileInfo;

        public string FullName
        {
            get
            {
                return _fileInfo.FullName;
            }
        }

        public FileNode(DirectoryNode parent, FileInfo fileInfo) : base(fileInfo.Name)
        {
            _fileInfo = fileInfo;
            parent.Nodes.Add(this);
        }
    }
}
