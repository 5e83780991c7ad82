/*
 * Shows a tree-based open dialog rooted at one directory, so the user can only browse and pick
 * entries beneath it. The constructor creates the form. SetExtensionOptions then fills the
 * file-type combo from Filter and rebuilds the tree through CreateFileTreeCollection and LoadRoot.
 * The root's first level is loaded eagerly, and every subfolder gets a "stub" child that
 * LoadChildNodes swaps for real content when asked. Each node's Tag holds its full path, which
 * FileName and FileNames read back after ShowDialog has cleared the previous selection.
 */
using privilix.mivonex.common.featureflags;
using privilix.mivonex.ui.SecureFileDialogs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.UI.WebControls;
using System.Windows.Forms;
using TreeNode = System.Windows.Forms.TreeNode;

namespace privilix.mivonex.ui.SecureFileDialogs
{
    public class SecuredOpenFileDialog : IOpenFileDialog
    {
        private readonly frmSecureOpenFileDialog _OpenFileDialog;
        private string _Filter;
        private int _filterIndex;
        private string _DefaultExtension;
        private bool _Multiselect;
        private string _UserSetFileName;
        /// <summary>
        /// The constructor replaces this with its argument; every path in the tree starts from this
        /// value.
        /// </summary>
        internal readonly string _ReadFromDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        public SecuredOpenFileDialog(string readFromDirectory)
        {
            // The folder must exist when the dialog is created, because the tree is built from it
            // at once.
            if (!Directory.Exists(readFromDirectory))
            {
                throw new ArgumentException(readFromDirectory + "Does not exist");
            }

            _ReadFromDirectory = readFromDirectory;
            // The form is created before SetExtensionOptions runs, because that method needs the
            // form's combo box and tree.
            _OpenFileDialog = new frmSecureOpenFileDialog(this);
            // Multiselect is still false here, so the tree starts in single-select mode.
            _OpenFileDialog.fileTree.Multiselect = Multiselect;
            SetExtensionOptions();
        }

        #region Properties

        public string Filter
        {
            get
            {
                if (_Filter != null)
                {
                    return _Filter;
                }
                return "";
            }
            set
            {
                // Only a changed value rebuilds the combo and the tree.
                if (value != _Filter)
                {
                    if ((value != null) && (value.Length > 0))
                    {
                        // A filter is made of description|pattern pairs, so the piece count must
                        // be even: "Text|*.txt|All|*.*" splits into 4 and is kept, while
                        // "Text|*.txt|All" splits into 3 and throws.
                        string[] formats = value.Split('|');
                        if ((formats == null) || ((formats.Length % 2) != 0))
                        {
                            throw new ArgumentException("Invalid Filter");
                        }
                    }
                    else
                    {
                        // Null and empty are both stored as null, and the getter reports either as
                        // an empty string.
                        value = null;
                    }

                    _Filter = value;
                    SetExtensionOptions();
                }
            }
        }

        public bool CheckFileExists { get; set; }

        public bool CheckPathExists { get; set; }

        public bool Multiselect
        {
            get => _Multiselect;
            set
            {
                _Multiselect = value;
                // The tree control keeps its own copy of the flag, so every set is pushed to it.
                _OpenFileDialog.fileTree.Multiselect = _Multiselect;
            }
        }

        public string Title
        {
            get => _OpenFileDialog.Text;
            set => _OpenFileDialog.Text = value;
        }

        public bool RestoreDirectory { get; set; }

        /// <summary>
        /// One-based, like the standard dialog. SetExtensionOptions writes the combo's index plus
        /// one here, and setting it does not move the combo.
        /// </summary>
        public int FilterIndex
        {
            get => _filterIndex;
            set => _filterIndex = value;
        }

        public string InitialDirectory { get; set; }

        public string FileName
        {
            get
            {
                // With several nodes selected, the first one whose path is not a folder wins.
                // File.GetAttributes throws if that path no longer exists.
                if (Multiselect)
                {
                    var files = _OpenFileDialog.fileTree.SelectedNodes.Cast<TreeNode>().ToList();
                    foreach (var file in files)
                    {
                        FileAttributes attr = File.GetAttributes(file.Tag.ToString());
                        if (!attr.HasFlag(FileAttributes.Directory))
                        {
                            return file.Tag.ToString();
                        }
                    }
                }
                // Otherwise the single selected node is used, which may be a folder, since no
                // attribute check is made on this path.
                if (_OpenFileDialog.fileTree.SelectedNode != null)
                {
                    return _OpenFileDialog.fileTree.SelectedNode.Tag.ToString();
                }
                return string.Empty;
            }
            set => _UserSetFileName = value;
        }

        public string[] FileNames
        {
            get
            {
                // In multi-select mode folders are filtered out, so a selection of only folders
                // yields an empty array.
                if (Multiselect)
                {
                    var files = _OpenFileDialog.fileTree.SelectedNodes.Cast<TreeNode>().ToList();
                    var returnFileNames = new List<string>();
                    foreach (var file in files)
                    {
                        FileAttributes attr = File.GetAttributes(file.Tag.ToString());
                        if (!attr.HasFlag(FileAttributes.Directory))
                        {
                            returnFileNames.Add(file.Tag.ToString());
                        }
                    }
                    return returnFileNames.ToArray();
                }
                else if (_OpenFileDialog.fileTree.SelectedNode != null)
                {
                    // Single-select returns the selected node's path even when it is a folder.
                    return new string[] { _OpenFileDialog.fileTree.SelectedNode.Tag.ToString() };
                }

                // Nothing selected gives an empty array rather than null.
                return new string[] { };
            }
        }

        public bool ShowReadOnly { get; set; }

        #endregion Properties

        #region Public Methods

        public DialogResult ShowDialog(IWin32Window owner)
        {
            // Clears the previous run's picks so FileName and FileNames reflect only this showing.
            ResetSelections();
            return _OpenFileDialog.ShowDialog(owner);
        }

        public DialogResult ShowDialog()
        {
            ResetSelections();
            return _OpenFileDialog.ShowDialog();
        }

        #endregion Public Methods

        #region IDisposable Support

        // To detect redundant calls
        private bool _DisposedValue = false;

        // IDisposable
        protected virtual void Dispose(bool disposing)
        {
            // Disposes the form only on the first explicit call; later calls do nothing.
            if (!_DisposedValue)
            {
                if (disposing)
                {
                    _OpenFileDialog.Dispose();
                }
            }
            _DisposedValue = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Support

        #region Methods

        private void ResetSelections()
        {
            _OpenFileDialog.fileTree.SelectedNode = null;
            _OpenFileDialog.fileTree.SelectedNodes = new ArrayList();
            // Nodes[0] is the root added by LoadRoot, so the tree must already be built, which the
            // constructor has done.
            _OpenFileDialog.fileTree.Nodes[0].Expand();
        }

        /// <summary>
        /// Rebuilds the file-type combo from Filter, keeps a selection, updates FilterIndex and
        /// reloads the tree, since the files shown depend on the chosen pattern.
        /// </summary>
        private void SetExtensionOptions()
        {
            _OpenFileDialog.cbFileType.Items.Clear();

            if (!string.IsNullOrWhiteSpace(_Filter))
            {
                var formats = _Filter.Split('|');

                // Steps by two over description/pattern pairs, and the bound stops before an
                // unpaired last piece. Example: "Images|*.png;*.jpg|All|*.*" adds "Images" with
                // value "*.png;*.jpg" and "All" with value "*.*".
                for (int index = 0; index < (formats.Length) - 1; index += 2)
                {
                    var item = new ListItem
                    {
                        Text = formats[index],
                        Value = formats[index + 1]
                    };

                    _OpenFileDialog.cbFileType.Items.Add(item);
                }
            }

            // With no usable filter, a catch-all entry keeps the combo non-empty, which
            // GetExtensionsFromChosenFilter relies on.
            if (_OpenFileDialog.cbFileType.Items.Count < 1)
            {
                var all = new ListItem
                {
                    Text = "All files (*.*)",
                    Value = "*.*"
                };
                _OpenFileDialog.cbFileType.Items.Add(all);
            }

            // Falls back to the first entry so that a pattern is always chosen before the tree is
            // loaded.
            if (_OpenFileDialog.cbFileType.SelectedItem == null)
            {
                _OpenFileDialog.cbFileType.SelectedItem = _OpenFileDialog.cbFileType.Items[0];
            }

            // SelectedIndex is zero-based, so the first entry gives FilterIndex 1.
            FilterIndex = _OpenFileDialog.cbFileType.SelectedIndex + 1;

            // The tree is rebuilt last, after the pattern it filters by has been set.
            CreateFileTreeCollection();
        }

        internal void CreateFileTreeCollection()
        {
            // Clearing first keeps a filter change from adding a second root.
            _OpenFileDialog.fileTree.Nodes.Clear();
            LoadRoot();
        }

        public void LoadRoot()
        {
            // The root is labelled with the folder's name and tagged with its full path, like
            // every other node.
            DirectoryInfo dirInfo = new DirectoryInfo(_ReadFromDirectory);
            TreeNode rootNode = new TreeNode(dirInfo.Name, 0, 0);
            rootNode.Tag = dirInfo.FullName;
            rootNode.StateImageIndex = 0;
            // A forced load fills the root's files and subfolders before the root is attached,
            // since there is no stub to replace yet.
            this.LoadChildNodes(_ReadFromDirectory, rootNode, true);
            _OpenFileDialog.fileTree.Nodes.Add(rootNode);
            rootNode.Expand();
        }

        private void LoadFiles(string dir, TreeNode parentNode)
        {
            try
            {
                // Errors while listing the folder or reading one file are swallowed, so that
                // folder or that entry is simply left out of the tree.
                var files = GetFilesForDirectory(dir);

                foreach (string file in files)
                {
                    try
                    {
                        FileInfo fi = new FileInfo(file);
                        TreeNode childNode = parentNode.Nodes.Add(fi.Name);
                        childNode.Tag = fi.FullName;
                        // Image index 1 marks files; folder nodes use 0.
                        childNode.ImageIndex = 1;
                        childNode.SelectedImageIndex = 1;
                    }
                    catch (Exception)
                    { }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Adds a "stub" child when the folder has matching files or subfolders, so the tree shows
        /// an expand mark.
        /// </summary>
        private void LoadFileStub(string dir, TreeNode parentNode)
        {
            try
            {
                var files = GetFilesForDirectory(dir);
                // Files count only if they match the chosen pattern, but any subfolder at all is
                // enough to add a stub.
                if (files.Count() > 0 || Directory.EnumerateDirectories(dir).Any())
                {
                    parentNode.Nodes.Add("stub");
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Adds one level of folder nodes, each with a stub instead of its contents, so deeper
        /// levels are read only as folders are opened.
        /// </summary>
        private void LoadSubDirectories(string dir, TreeNode parentNode)
        {
            try
            {
                string[] subdirectoryEntries = Directory.GetDirectories(dir);

                foreach (string subDir in subdirectoryEntries)
                {
                    try
                    {
                        DirectoryInfo di = new DirectoryInfo(subDir);
                        TreeNode childNode = parentNode.Nodes.Add(di.Name);
                        childNode.Tag = di.FullName;
                        childNode.ImageIndex = 0;
                        childNode.SelectedImageIndex = 0;
                        LoadFileStub(subDir, childNode);
                    }
                    catch (Exception)
                    { }
                }
            }
            catch (Exception)
            { }
        }

        internal void LoadChildNodes(string dir, TreeNode parentNode, bool forceLoad = false)
        {
            // Loads only when forced or when the node's sole child is the stub, so a folder that
            // is already filled is not reloaded or duplicated.
            if (forceLoad || (parentNode.Nodes.Count == 1 && parentNode.Nodes[0].Text == "stub"))
            {
                parentNode.Nodes.Clear();
                // Files are added before subfolders, so they appear above them under the node.
                LoadFiles(dir, parentNode);
                LoadSubDirectories(dir, parentNode);
            }
        }

        /// <summary>
        /// Runs one enumeration per pattern and sorts the combined paths with the default string
        /// comparer. Example: patterns "*.png" and "*.jpg" give all PNGs plus all JPGs in one
        /// sorted list.
        /// </summary>
        private List<string> GetFilesForDirectory(string dir)
        {
            var extensions = GetExtensionsFromChosenFilter();

            var retVal = new List<string>();

            foreach (var extension in extensions)
            {
                retVal.AddRange(Directory.EnumerateFiles(dir, extension));
            }
            retVal.Sort();

            return retVal;
        }

        /// <summary>
        /// Splits the chosen combo item's value on ';' and trims each piece, so "*.png; *.jpg"
        /// becomes "*.png" and "*.jpg". The items are the ListItem objects added in
        /// SetExtensionOptions.
        /// </summary>
        private List<string> GetExtensionsFromChosenFilter() => 
            ((ListItem)_OpenFileDialog.cbFileType.SelectedItem)
            .Value
            .Split(';')
            .Select(x => x.Trim())
            .ToList();

        #endregion Methods
    }
}
