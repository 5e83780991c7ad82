// Stand-in for the maker's DG.Utils.UI.Logon.clsLogonProfile: what a logon gives the program
// (servers, port, company, user), filled by frmServerLogon or by da_Configure's command line.
namespace DG.Utils.UI.Logon
{
	public class clsLogonProfile
	{
		public string ProfileName { get; set; }
		public string SQLServer { get; set; }
		public string DGServer { get; set; }
		public int DGServerPort { get; set; }
		public string Company { get; set; }
		public string CurrentUser { get; set; }
		public string Password { get; set; }
		public int CurrentApplicationID { get; set; }
	}
}
