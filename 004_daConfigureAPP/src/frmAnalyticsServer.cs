/*
 * Shows a fixed-size dialog asking which SQL server gets the analytics database, prefilled with
 * eaServer. Initialize builds, shows and disposes the dialog and returns the trimmed entry.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace da_ConfigureAPP
{
	/// <summary>
	/// Asks on which SQL server the analytics database is to be created. The company's own server
	/// is offered first. Initialize returns the server chosen, or null when the user cancels.
	/// </summary>
	internal class frmAnalyticsServer : Form
	{
		private Label lblInfo;
		private Label lblServer;
		private TextBox txtServer;
		private Button btnOK;
		private Button btnCancel;

		public frmAnalyticsServer()
		{
			InitializeComponent();
		}

		public static string Initialize(Icon appIcon, string eaServer, string eaDatabase, string aiDatabase)
		{
			using (frmAnalyticsServer form = new frmAnalyticsServer())
			{
				if (appIcon != null) { form.Icon = appIcon; }
				form.lblInfo.Text = "The analytics database [" + aiDatabase + "] for the e-automate database [" + eaDatabase +
					"] on [" + eaServer + "] will be created on this SQL server:";
				form.txtServer.Text = eaServer;

				// OK with a blank or all-space entry returns null, the same as Cancel.
				if (form.ShowDialog() == DialogResult.OK && form.txtServer.Text.Trim().Length > 0)
				{
					return form.txtServer.Text.Trim();
				}
				return null;
			}
		}

		/// <summary>
		/// AcceptButton and CancelButton map Enter to OK and Escape to Cancel.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblInfo = new Label();
			this.lblServer = new Label();
			this.txtServer = new TextBox();
			this.btnOK = new Button();
			this.btnCancel = new Button();
			this.SuspendLayout();
			//
			//lblInfo
			//
			this.lblInfo.Location = new Point(12, 12);
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.Size = new Size(400, 44);
			//
			//lblServer
			//
			this.lblServer.Location = new Point(12, 65);
			this.lblServer.Name = "lblServer";
			this.lblServer.Size = new Size(100, 20);
			this.lblServer.Text = "Analytics server:";
			//
			//txtServer
			//
			this.txtServer.Location = new Point(118, 62);
			this.txtServer.Name = "txtServer";
			this.txtServer.Size = new Size(294, 20);
			//
			//btnOK
			//
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Location = new Point(256, 96);
			this.btnOK.Name = "btnOK";
			this.btnOK.Text = "OK";
			//
			//btnCancel
			//
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(337, 96);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Text = "Cancel";
			//
			//frmAnalyticsServer
			//
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(424, 131);
			this.Controls.Add(this.lblInfo);
			this.Controls.Add(this.lblServer);
			this.Controls.Add(this.txtServer);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmAnalyticsServer";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Digital Analytics Server";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
