using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CustomTools
{
    /// <summary>
    /// Tree node for one directory that creates its child nodes lazily, holding a placeholder child
    /// until LoadDirectory or LoadFiles fills in the real ones.
    /// </summary>
    public class DirectoryNode : TreeNode
    {
        private DirectoryInfo _directoryInfo;
        /// <summary>
        /// Sort key and direction are passed on unchanged to every child DirectoryNode, so one
        /// subtree shares one ordering.
        /// </summary>
        private SortBy _sortBy;
        private bool _orderDsc;

        public string FullName
        {
            get
            {
                return _directoryInfo.FullName;
            }
        }

        public DirectoryNode(DirectoryNode parent, DirectoryInfo directoryInfo, SortBy sortBy, bool descending) : base(directoryInfo.Name)
        {
            _directoryInfo = directoryInfo;
            _orderDsc = descending;
            _sortBy = sortBy;
            this.ImageIndex = FileSystemTreeView.Folder;
            this.SelectedImageIndex = this.ImageIndex;

            // The node must be attached before Virtualize runs, because Virtualize reads
            // TreeView.ShowFiles and TreeView is null until the node is in a tree.
            parent.Nodes.Add(this);
            Virtualize();
        }

        public DirectoryNode(FileSystemTreeView treeView, DirectoryInfo directoryInfo, SortBy sortBy, bool descending) : base(directoryInfo.Name)
        {
            _directoryInfo = directoryInfo;
            _orderDsc = descending;
            _sortBy = sortBy;
            this.ImageIndex = FileSystemTreeView.Folder;
            this.SelectedImageIndex = this.ImageIndex;

            treeView.Nodes.Add(this);
            Virtualize();
        }

        /// <summary>
        /// Adds one FakeChildNode when the directory has at least one subdirectory, or at least one
        /// file if ShowFiles is on, so the node shows an expand glyph without loading its contents.
        /// </summary>
        private void Virtualize()
        {
            int fileCount = 0;
            // Any failure, such as a denied or missing directory, is swallowed, which leaves the
            // node with no placeholder and so no expand glyph.
            try
            {
                if (TreeView.ShowFiles)
                {
                    fileCount = _directoryInfo.GetFiles().Length;
                }

                if (fileCount + _directoryInfo.GetDirectories().Length > 0)
                {
                    new FakeChildNode(this);
                }
            }
            catch
            {
                
            }
        }

        public void LoadDirectory()
        {
            List<DirectoryInfo> list = new List<DirectoryInfo>();

            // Builds the list in ascending order; descending is applied afterwards by reversing
            // it.
            switch (_sortBy)
            {
                case SortBy.Name:
                    list = _directoryInfo.EnumerateDirectories().OrderBy(d => d.Name).ToList();
                    break;
                case SortBy.Date:
                    list = _directoryInfo.EnumerateDirectories().OrderBy(d => d.LastWriteTime).ToList();
                    break;

                // Size and Type have no meaning for directories here, so they fall through to the
                // file system's own enumeration order.
                default:
                case SortBy.Type:
                    list = _directoryInfo.GetDirectories().ToList();
                    break;
            }

            // Reversing after an ascending sort gives descending order, e.g. names a, b, c become
            // c, b, a.
            if (_orderDsc)
            {
                list.Reverse();
            }

            foreach (DirectoryInfo child in list)
            {
                new DirectoryNode(this, child, _sortBy, _orderDsc);
            }
        }

        /// <summary>
        /// Appends one FileNode per file, sorted like LoadDirectory but with Size and Type also
        /// supported.
        /// </summary>
        public void LoadFiles()
        {
            List<FileInfo> list = new List<FileInfo>();

            switch (_sortBy)
            {
                case SortBy.Name:
                    list = _directoryInfo.EnumerateFiles().OrderBy(d => d.Name).ToList();
                    break;
                case SortBy.Date:
                    list = _directoryInfo.EnumerateFiles().OrderBy(d => d.LastWriteTime).ToList();
                    break;
                case SortBy.Size:
                    list = _directoryInfo.EnumerateFiles().OrderBy(d => d.Length).ToList();
                    break;
                case SortBy.Type:
                    list = _directoryInfo.EnumerateFiles().OrderBy(d => d.Extension).ToList();
                    break;

                default:
                    list = _directoryInfo.GetFiles().ToList();
                    break;
            }

            if (_orderDsc)
            {
                list.Reverse();
            }

            foreach (FileInfo child in list)
            {
                new FileNode(this, child);
            }
        }

        /// <summary>
        /// False only while the first child is the placeholder; a node with no children at all
        /// counts as loaded.
        /// </summary>
        public bool Loaded
        {
            get
            {
                if (this.Nodes.Count > 0)
                    if(Nodes[0] is FakeChildNode)
                        return false;

                return true;
            }
        }

        /// <summary>
        /// Hides the base property and casts, so it throws if the node sits in a tree that is not a
        /// FileSystemTreeView, and returns null when detached.
        /// </summary>
        public new FileSystemTreeView TreeView
        {
            get { return (FileSystemTreeView)base.TreeView; }
        }
    }

    /// <summary>
    /// Node with empty text used only as a marker that real children are not loaded yet.
    /// </summary>
    public class FakeChildNode : TreeNode
    {
        public FakeChildNode(TreeNode parent)
        {
            parent.Nodes.Add(this);
        }
    }
}
