// Stand-in for the maker's ErrMod (DG.Utils.ErrMod, as 001, 004 and 005 call it):
// reports errors, messages and questions to the user. A program hooks the events to its own forms
// (DG.Utils.UI.ErrForm); without a handler a plain MessageBox is shown.
using System;
using System.Windows.Forms;

namespace DG.Utils
{
	public static class ErrMod
	{
		public delegate void DGErrorEventHandler(Exception ex);
		public delegate void BLMessageRelayEvent(string message);
		public delegate DGDialogButton BLQuestionRelayEvent(string question);

		public enum DGDialogButton
		{
			DGDialogButtonYes,
			DGDialogButtonNo,
			DGDialogButtonCancel,
			DGDialogButtonOK
		}

		public static event DGErrorEventHandler Error;
		public static event BLMessageRelayEvent MessageRelay;
		public static event BLQuestionRelayEvent QuestionRelay;

		/// <summary>What Init was given: who and where the program runs, and the server's clock at that time.</summary>
		public static object ClientInfo { get; private set; }
		public static TimeSpan ServerTimeOffset { get; private set; }

		public static void Init(object clientInfo, DateTime serverTime)
		{
			ClientInfo = clientInfo;
			ServerTimeOffset = serverTime - DateTime.Now;
		}

		/// <summary>Machine, user and program; with withConnection also the database connection in use.</summary>
		public static object GetClientInfo(bool withConnection)
		{
			string info = System.Environment.MachineName + "\\" + System.Environment.UserName + " - " + Application.ProductName;
			if (withConnection && DG.DB.Connection.IsOpen())
				info += " - " + DG.DB.Connection.GetInstance().Server + "/" + DG.DB.Connection.GetInstance().Database;
			return info;
		}

		public static void DisplayError(Exception ex)
		{
			var handler = Error;
			if (handler != null)
				handler(ex);
			else
				MessageBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public static void DisplayInfo(string message)
		{
			var handler = MessageRelay;
			if (handler != null)
				handler(message);
			else
				MessageBox.Show(message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		public static DGDialogButton DisplayQuestion(string question)
		{
			var handler = QuestionRelay;
			if (handler != null)
				return handler(question);
			return MessageBox.Show(question, Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes
				? DGDialogButton.DGDialogButtonYes
				: DGDialogButton.DGDialogButtonNo;
		}
	}
}
