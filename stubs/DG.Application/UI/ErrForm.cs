// Stand-in for the maker's DG.Utils.UI.ErrForm: the handlers that Startup hooks to ErrMod's
// Error, MessageRelay and QuestionRelay events and to DGControlErrors.Errors. They show the
// error, message or question in a WinForms message box.
using System;
using System.Windows.Forms;

namespace DG.Utils.UI
{
	public static class ErrForm
	{
		public static void ErrMod_Error(Exception ex)
		{
			MessageBox.Show(ex.Message + System.Environment.NewLine + System.Environment.NewLine + ex.ToString(),
				Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public static void ErrMod_MessageRelay(string message)
		{
			MessageBox.Show(message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		public static ErrMod.DGDialogButton ErrMod_QuestionRelay(string question)
		{
			return MessageBox.Show(question, Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes
				? ErrMod.DGDialogButton.DGDialogButtonYes : ErrMod.DGDialogButton.DGDialogButtonNo;
		}

		public static void DGControlErrors_Errors(object sender, Exception ex)
		{
			ErrMod_Error(ex);
		}
	}
}
