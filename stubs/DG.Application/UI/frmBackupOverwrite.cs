// Stand-in for the maker's DG.Utils.UI.frmBackupOverwrite: asked when the backup file exists;
// Overwrite or Append close with OK and set OverWrite, Cancel leaves it canceled.
using System.Drawing;
using System.Windows.Forms;

namespace DG.Utils.UI
{
	public class frmBackupOverwrite : Form
	{
		public Label lbln;
		private bool _overWrite;

		public frmBackupOverwrite()
		{
			Label lbl = new Label { Text = "The backup file already exists. Backup sets in the file:", Location = new Point(12, 12), Size = new Size(300, 20) };
			lbln = new Label { Location = new Point(316, 12), Size = new Size(60, 20) };
			Button btnOverwrite = new Button { Text = "Overwrite", DialogResult = DialogResult.OK, Location = new Point(139, 44) };
			btnOverwrite.Click += (s, e) => _overWrite = true;
			Button btnAppend = new Button { Text = "Append", DialogResult = DialogResult.OK, Location = new Point(220, 44) };
			btnAppend.Click += (s, e) => _overWrite = false;
			Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(301, 44) };
			Controls.AddRange(new Control[] { lbl, lbln, btnOverwrite, btnAppend, btnCancel });
			CancelButton = btnCancel;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(388, 78);
			Text = "Backup";
		}

		public bool OverWrite
		{
			get { return _overWrite; }
		}
	}
}
