// Stand-in for the maker's DG.Utils.UI.Logon.frmServerLogon: the logon dialog. OK raises Login
// with the profile typed (SQL server, DG server and port, company, user, password) and closes
// with DialogResult.OK when the handler returns true; otherwise the dialog stays open.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DG.Utils.UI.Logon
{
	public class frmServerLogon : frmLogonNew
	{
		private PictureBox pbxLogo;
		private TextBox txtSQLServer;
		private TextBox txtDGServer;
		private TextBox txtDGServerPort;
		private TextBox txtCompany;
		private TextBox txtUser;
		private TextBox txtPassword;

		public frmServerLogon()
		{
			pbxLogo = new PictureBox { Location = new Point(0, 0), Size = new Size(340, 0), SizeMode = PictureBoxSizeMode.Zoom };
			Controls.Add(pbxLogo);
			txtSQLServer = AddField("SQL Server:", 0, "");
			txtDGServer = AddField("DG Server:", 1, "");
			txtDGServerPort = AddField("DG Server port:", 2, "1331");
			txtCompany = AddField("Company:", 3, "");
			txtUser = AddField("User:", 4, "");
			txtPassword = AddField("Password:", 5, "");
			txtPassword.UseSystemPasswordChar = true;
			Button btnOK = new Button { Name = "btnOK", Text = "OK", Location = new Point(172, 172) };
			btnOK.Click += btnOK_Click;
			Button btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(253, 172) };
			Controls.AddRange(new Control[] { btnOK, btnCancel });
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(340, 206);
		}

		private TextBox AddField(string label, int row, string value)
		{
			Label lbl = new Label { Text = label, Location = new Point(12, 15 + row * 26), Size = new Size(110, 20) };
			TextBox txt = new TextBox { Text = value, Location = new Point(128, 12 + row * 26), Size = new Size(200, 20) };
			Controls.Add(lbl);
			Controls.Add(txt);
			return txt;
		}

		public void Init(string title)
		{
			Init(title, null);
		}

		public void Init(string title, Bitmap logo)
		{
			Text = title;
			if (logo != null)
			{
				int height = logo.Height * pbxLogo.Width / Math.Max(logo.Width, 1);
				pbxLogo.Image = logo;
				pbxLogo.Height = height;
				foreach (Control c in Controls)
					if (c != pbxLogo)
						c.Top += height;
				ClientSize = new Size(ClientSize.Width, ClientSize.Height + height);
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			int port;
			if (!int.TryParse(txtDGServerPort.Text.Trim(), out port))
			{
				MessageBox.Show(this, "The DG server port must be a number.", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			clsLogonProfile profile = new clsLogonProfile
			{
				SQLServer = txtSQLServer.Text.Trim(),
				DGServer = txtDGServer.Text.Trim(),
				DGServerPort = port,
				Company = txtCompany.Text.Trim(),
				ProfileName = txtUser.Text.Trim(),
				CurrentUser = txtUser.Text.Trim(),
				Password = txtPassword.Text
			};
			if (OnLogin(profile))
			{
				DialogResult = DialogResult.OK;
				Close();
			}
		}
	}
}
