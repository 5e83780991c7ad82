using System;
using System.Drawing;
using System.Windows.Forms;

namespace da_DataProcessAPP
{
	/// <summary>
	/// The progress window of an interactive data process: the action as its title line and the
	/// stage the process reports. The process runs on a worker thread, so its reports are passed
	/// to the window's thread.
	/// </summary>
	public class frmBasicProgress : Form, DG.Utils.IProgressIndicator
	{
		private Label lblAction;
		private Label lblStage;
		private Label lblStep;

		public frmBasicProgress( Icon appIcon )
		{
			lblAction = new Label();
			lblStage = new Label();
			lblStep = new Label();

			lblAction.Font = new Font( this.Font, FontStyle.Bold );
			lblAction.SetBounds( 12, 12, 416, 20 );
			lblStage.SetBounds( 12, 40, 416, 20 );
			lblStep.SetBounds( 12, 64, 416, 20 );

			this.Text = Application.ProductName;
			this.Icon = appIcon;
			this.ClientSize = new Size( 440, 96 );
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.ControlBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Controls.Add( lblAction );
			this.Controls.Add( lblStage );
			this.Controls.Add( lblStep );
		}

		public void InitAction( string actionLabel )
		{
			lblAction.Text = actionLabel;
		}

		public void InitStage( int stageIndex, string stageLabel )
		{
			ShowText( lblStage, stageLabel );
			ShowText( lblStep, "" );
		}

		public void AdvanceStep( string stepText, int step )
		{
			ShowText( lblStep, stepText );
		}

		private void ShowText( Label label, string text )
		{
			if( this.InvokeRequired )
			{
				this.BeginInvoke( new Action( () => label.Text = text ) );
			}
			else
			{
				label.Text = text;
			}
		}
	}
}
