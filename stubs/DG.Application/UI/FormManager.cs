// Stand-in for the maker's DG.Utils.UI.FormManager: tells whether a dialog was left without
// OK, and closes and disposes a form (null is allowed).
using System.Windows.Forms;

namespace DG.Utils.UI
{
	public static class FormManager
	{
		public static bool FormIsCanceled(Form frm)
		{
			return frm == null || frm.DialogResult != DialogResult.OK;
		}

		public static void FormUnload(Form frm)
		{
			if (frm == null)
				return;
			frm.Close();
			frm.Dispose();
		}
	}
}
