// Stand-in for the maker's DG.Utils.UI.frmPleaseWait: a modeless wait window over its parent,
// with an optional step bar. As the IProgressIndicator it is advanced from worker threads.
using System.Drawing;
using System.Windows.Forms;

namespace DG.Utils.UI
{
	public class frmPleaseWait : Form, IProgressIndicator
	{
		private Label lblMessage;
		private Label lblStep;
		private ProgressBar pbSteps;

		public frmPleaseWait()
		{
			lblMessage = new Label { Location = new Point(12, 12), Size = new Size(360, 20) };
			lblStep = new Label { Location = new Point(12, 36), Size = new Size(360, 20) };
			pbSteps = new ProgressBar { Location = new Point(12, 60), Size = new Size(360, 18), Visible = false };
			Controls.AddRange(new Control[] { lblMessage, lblStep, pbSteps });
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ControlBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(384, 90);
			Text = "Please wait";
		}

		public void Show(Form parent, string message)
		{
			Show(parent, message, 0);
		}

		public void Show(Form parent, string message, int steps)
		{
			lblMessage.Text = message;
			if (steps > 0)
			{
				pbSteps.Maximum = steps;
				pbSteps.Visible = true;
			}
			Owner = parent;
			Show();
			Refresh();
		}

		public void ShutDown()
		{
			Close();
			Dispose();
		}

		public void InitStage(int stageIndex, string stageLabel)
		{
			if (InvokeRequired) { BeginInvoke((MethodInvoker)delegate { InitStage(stageIndex, stageLabel); }); return; }
			lblMessage.Text = stageLabel;
			pbSteps.Value = 0;
		}

		public void AdvanceStep(string stepText, int step)
		{
			if (InvokeRequired) { BeginInvoke((MethodInvoker)delegate { AdvanceStep(stepText, step); }); return; }
			lblStep.Text = stepText;
			if (pbSteps.Visible)
				pbSteps.Value = System.Math.Min(step, pbSteps.Maximum);
		}
	}
}
