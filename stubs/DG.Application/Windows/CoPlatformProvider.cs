// Stand-in for the maker's DG.Utils.Windows.CoPlatformProvider: frmAdmin only creates it
// (frmAdmin.cs Load and RefreshCaption) and uses no member.
namespace DG.Utils.Windows
{
	public class CoPlatformProvider
	{
	}
}
