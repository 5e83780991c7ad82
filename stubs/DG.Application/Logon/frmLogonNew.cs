// Stand-in for the maker's DG.Utils.UI.Logon.frmLogonNew: the logon form base, with the Login
// event whose handler gets the typed profile and answers whether the logon succeeded.
using System.Windows.Forms;

namespace DG.Utils.UI.Logon
{
	public class frmLogonNew : Form
	{
		public delegate bool DGLoginEventHandler(DGLoginEventArgs args);

		public class DGLoginEventArgs
		{
			public clsLogonProfile profile;

			public DGLoginEventArgs(clsLogonProfile profile)
			{
				this.profile = profile;
			}
		}

		public event DGLoginEventHandler Login;

		protected bool OnLogin(clsLogonProfile profile)
		{
			DGLoginEventHandler handler = Login;
			return handler == null || handler(new DGLoginEventArgs(profile));
		}
	}
}
