// Stand-in for the maker's DG.Utils.UI.DGFormBase: the base form of frmAdmin, frmSQLRunScript
// and frmVC. The callers use nothing beyond Form.
using System.Windows.Forms;

namespace DG.Utils.UI
{
	public class DGFormBase : Form
	{
	}
}
