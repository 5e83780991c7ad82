// Stand-in for the maker's DG.Utils.UI.PopupMenu: a context menu built from (caption, key)
// items, shown over a control, that returns the key picked or "" when closed without a pick.
using System.Windows.Forms;

namespace DG.Utils.UI
{
	public class PopupMenu
	{
		private Control _owner;
		private readonly ContextMenuStrip _menu = new ContextMenuStrip();

		public void Init(Control owner)
		{
			_owner = owner;
		}

		public void AddPopUpItem(string caption, string key)
		{
			ToolStripItem item = _menu.Items.Add(caption);
			item.Tag = key;
		}

		public int Count
		{
			get { return _menu.Items.Count; }
		}

		public string ShowPopupMenuAndReturnKey(int x, int y)
		{
			string key = "";
			bool closed = false;
			_menu.ItemClicked += (s, e) => key = (string)e.ClickedItem.Tag;
			_menu.Closed += (s, e) => closed = true;
			_menu.Show(_owner, x, y);
			while (!closed)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
			Application.DoEvents();
			return key;
		}
	}
}
