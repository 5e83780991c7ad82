/*
 * Builds the save dialog in code and decides when it may close with OK. Unlike btnCancel, btnSave
 * carries no DialogResult, so Enter or a click only reaches btnSave_Click. That handler returns OK
 * once the name is non-blank, the owner's FileName getter raises no ArgumentException and no
 * FileOk handler cancels. Typing in the name box is limited by the owner's PathAtMaxLength.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DG.Utils;

namespace privilix.mivonex.ui.SecureFileDialogs
{
    /// <summary>
    /// The window of SecuredSaveFileDialog: where the file goes, a name box, a file-type box and
    /// Save/Cancel. Save closes it only for a name inside the folder that no FileOk handler cancels.
    /// </summary>
    internal class frmSecureSaveFileDialog : Form
    {
        private readonly SecuredSaveFileDialog _owner;
        internal Label lblSaveToMessage;
        internal Label lblFileName;
        internal TextBox FileName;
        internal Label lblExtensions;
        internal ComboBox cbExtensions;
        internal Button btnSave;
        internal Button btnCancel;

        public event CancelEventHandler FileOk;

        internal frmSecureSaveFileDialog(SecuredSaveFileDialog owner)
        {
            _owner = owner;
            InitializeComponent();
        }

        internal string MeName => Name;

        private void InitializeComponent()
        {
            lblSaveToMessage = new Label { Name = "lblSaveToMessage", Location = new Point(12, 12), Size = new Size(420, 34) };
            lblFileName = new Label { Name = "lblFileName", Text = "File name:", Location = new Point(12, 58), Size = new Size(80, 20) };
            FileName = new TextBox { Name = "FileName", Location = new Point(96, 55), Size = new Size(336, 20) };
            lblExtensions = new Label { Name = "lblExtensions", Text = "Save as type:", Location = new Point(12, 88), Size = new Size(80, 20) };
            cbExtensions = new ComboBox { Name = "cbExtensions", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(96, 85), Size = new Size(336, 21) };
            btnSave = new Button { Name = "btnSave", Text = "Save", Location = new Point(276, 120), Size = new Size(75, 23) };
            btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(357, 120), Size = new Size(75, 23) };

            FileName.KeyPress += FileName_KeyPress;
            btnSave.Click += btnSave_Click;

            Name = "frmSecureSaveFileDialog";
            Text = "Save As";
            ClientSize = new Size(444, 155);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AcceptButton = btnSave;
            CancelButton = btnCancel;
            Controls.AddRange(new Control[] { lblSaveToMessage, lblFileName, FileName, lblExtensions, cbExtensions, btnSave, btnCancel });
        }

        private void FileName_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Control characters such as Backspace always pass, so a name at the limit can still
            // be shortened.
            if (!char.IsControl(e.KeyChar) && _owner.PathAtMaxLength())
            {
                e.Handled = true;
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            if (FileName.Text.Trim().Length == 0)
            {
                return;
            }

            try
            {
                // Reading the owner's FileName is the check itself; if it throws an
                // ArgumentException, its message is shown and the dialog stays open.
                string path = _owner.FileName;
            }
            catch (ArgumentException ex)
            {
                ErrMod.DisplayInfo(ex.Message);
                return;
            }

            var args = new CancelEventArgs();
            // Handlers get the owner, not this form, as sender; any handler that sets Cancel keeps
            // the dialog open.
            FileOk?.Invoke(_owner, args);
            if (!args.Cancel)
            {
                // Setting DialogResult on a modal form closes it, and ShowDialog returns OK.
                DialogResult = DialogResult.OK;
            }
        }
    }
}
