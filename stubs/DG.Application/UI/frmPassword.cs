// Stand-in for the maker's DG.Utils.UI.frmPassword: asks for a company's administrator
// password. OK closes with DialogResult.OK; Cancel is seen through FormManager.FormIsCanceled.
using System.Drawing;
using System.Windows.Forms;

namespace DG.Utils.UI
{
	public class frmPassword : Form
	{
		public TextBox txtPassword;
		private Label lblPrompt;

		public frmPassword()
		{
			lblPrompt = new Label { Location = new Point(12, 12), Size = new Size(300, 20) };
			txtPassword = new TextBox { Location = new Point(12, 36), Size = new Size(300, 20), UseSystemPasswordChar = true };
			Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(156, 68) };
			Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(237, 68) };
			Controls.AddRange(new Control[] { lblPrompt, txtPassword, btnOK, btnCancel });
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(324, 102);
			Text = "Password";
		}

		public void Init(string companyID, bool admin)
		{
			lblPrompt.Text = (admin ? "Administrator password" : "Password") + " for company " + companyID + ":";
		}
	}
}
