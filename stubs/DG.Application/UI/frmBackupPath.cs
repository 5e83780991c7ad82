// Stand-in for the maker's DG.Utils.UI.frmBackupPath: asks for a backup file path (a file to
// write, or with restore set, a file to read). BackupPath is what was chosen on OK.
using System.Drawing;
using System.Windows.Forms;

namespace DG.Utils.UI
{
	public class frmBackupPath : Form
	{
		private TextBox txtPath;
		private readonly bool _restore;

		public frmBackupPath(bool restore)
		{
			_restore = restore;
			Label lbl = new Label { Text = restore ? "Backup file to restore:" : "Backup file to write:", Location = new Point(12, 12), Size = new Size(360, 20) };
			txtPath = new TextBox { Location = new Point(12, 36), Size = new Size(330, 20) };
			Button btnBrowse = new Button { Text = "...", Location = new Point(348, 35), Size = new Size(28, 22) };
			btnBrowse.Click += btnBrowse_Click;
			Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(220, 68) };
			Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(301, 68) };
			Controls.AddRange(new Control[] { lbl, txtPath, btnBrowse, btnOK, btnCancel });
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(388, 102);
			Text = "Backup";
		}

		public string BackupPath
		{
			get { return txtPath.Text.Trim(); }
		}

		private void btnBrowse_Click(object sender, System.EventArgs e)
		{
			FileDialog dlg = _restore ? (FileDialog)new OpenFileDialog() : new SaveFileDialog();
			dlg.Filter = "Backup files (*.bak)|*.bak|All files (*.*)|*.*";
			dlg.FileName = txtPath.Text;
			if (dlg.ShowDialog(this) == DialogResult.OK)
				txtPath.Text = dlg.FileName;
			dlg.Dispose();
		}
	}
}
