// Stand-in for the maker's DG.Controls: the WinForms controls the 004 designers use, with the
// properties they set. The rights are right numbers (0 = none needed); nothing here checks them.
using System.Windows.Forms;

namespace DG.Controls
{
	public class DGLabel : Label
	{
		public bool Required { get; set; }
		public bool ReserveSpace { get; set; }
		public long RightToModify { get; set; }
		public long RightToView { get; set; }
		public int WordWrapWidth { get; set; }
	}

	public class DGTextbox : TextBox
	{
		public long RightToModify { get; set; }
		public long RightToView { get; set; }
	}

	public class DGButton : Button
	{
		public long RightToView { get; set; }
	}

	public class DGCheckBox : CheckBox
	{
		public long RightToModify { get; set; }
		public long RightToView { get; set; }
	}

	public class DGPanel : Panel
	{
		public bool MaintainSpace { get; set; }
	}

	public class DGEtchedSplitContainer : SplitContainer
	{
	}

	public static class DGControlErrors
	{
		public delegate void ExceptionEventHandler(object sender, System.Exception ex);

		public static event ExceptionEventHandler Errors;
	}
}
