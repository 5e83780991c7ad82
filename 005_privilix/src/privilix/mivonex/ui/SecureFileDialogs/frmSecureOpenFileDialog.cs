/*
 * Builds the open dialog's controls in code and hands two user actions back to the owning
 * SecuredOpenFileDialog. Expanding a node makes it load that node's children, named by the string
 * in the node's Tag, and choosing another file type makes it rebuild the whole tree. OK and Cancel
 * close the form through their DialogResult values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace privilix.mivonex.ui.SecureFileDialogs
{
    /// <summary>
    /// The window of SecuredOpenFileDialog: the folder-and-file tree, the file-type box and
    /// OK/Cancel. Expanding a folder and changing the type call back into the owner.
    /// </summary>
    internal class frmSecureOpenFileDialog : Form
    {
        private readonly SecuredOpenFileDialog _owner;
        internal MultiSelectTreeView fileTree;
        internal ImageList imgList;
        internal Label lblFileType;
        internal ComboBox cbFileType;
        internal Button btnOK;
        internal Button btnCancel;

        internal frmSecureOpenFileDialog(SecuredOpenFileDialog owner)
        {
            _owner = owner;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            // Blank placeholders: 0 = folder, 1 = file.
            imgList = new ImageList { ImageSize = new Size(16, 16) };
            imgList.Images.Add(new Bitmap(16, 16));
            imgList.Images.Add(new Bitmap(16, 16));

            fileTree = new MultiSelectTreeView { Name = "fileTree", ImageList = imgList, HideSelection = false, Location = new Point(12, 12), Size = new Size(420, 300) };
            lblFileType = new Label { Name = "lblFileType", Text = "Files of type:", Location = new Point(12, 325), Size = new Size(80, 20) };
            cbFileType = new ComboBox { Name = "cbFileType", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(96, 322), Size = new Size(336, 21) };
            btnOK = new Button { Name = "btnOK", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(276, 355), Size = new Size(75, 23) };
            btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(357, 355), Size = new Size(75, 23) };

            fileTree.BeforeExpand += fileTree_BeforeExpand;
            cbFileType.SelectedIndexChanged += cbFileType_SelectedIndexChanged;

            Name = "frmSecureOpenFileDialog";
            Text = "Open";
            ClientSize = new Size(444, 390);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            Controls.AddRange(new Control[] { fileTree, lblFileType, cbFileType, btnOK, btnCancel });
        }

        private void fileTree_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // BeforeExpand fires before the node opens, so the children that LoadChildNodes adds
            // under e.Node show in this same expand.
            _owner.LoadChildNodes((string)e.Node.Tag, e.Node);
        }

        private void cbFileType_SelectedIndexChanged(object sender, EventArgs e)
        {
            _owner.CreateFileTreeCollection();
        }
    }
}
