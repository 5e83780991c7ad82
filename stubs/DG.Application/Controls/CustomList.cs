// Stand-in for the maker's DG.Controls.CustomLists.CustomList: a details list over a WinForms
// ListView. Rows are built field by field (RowAdd, FieldAdd..., RowCommit) and read back through
// Rows and SelectedRows as ListRow objects whose Fields edit the shown cells.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

namespace DG.Controls.CustomLists
{
	public enum enmSortDirection
	{
		SortNone,
		SortAsc,
		SortDesc
	}

	public class ListField
	{
		private readonly ListViewItem.ListViewSubItem _cell;

		internal ListField(ListViewItem.ListViewSubItem cell)
		{
			_cell = cell;
		}

		public string Text
		{
			get { return _cell.Text; }
			set { _cell.Text = value; }
		}
	}

	public class ListRow
	{
		internal readonly ListViewItem Item;

		internal ListRow(ListViewItem item)
		{
			Item = item;
			item.Tag = this;
		}

		public string Key
		{
			get { return Item.Name; }
		}

		public object Tag { get; set; }

		public IList<ListField> Fields
		{
			get
			{
				List<ListField> fields = new List<ListField>();
				foreach (ListViewItem.ListViewSubItem cell in Item.SubItems)
					fields.Add(new ListField(cell));
				return fields;
			}
		}
	}

	public class ListRows
	{
		private readonly IList _items;

		internal ListRows(IList items)
		{
			_items = items;
		}

		public int Count
		{
			get { return _items.Count; }
		}

		public ListRow this[int index]
		{
			get { return (ListRow)((ListViewItem)_items[index]).Tag; }
		}

		public void Clear()
		{
			_items.Clear();
		}
	}

	public class CustomList : ListView
	{
		private ListViewItem _pending;
		private int _pendingFields;
		private enmSortDirection _sorting = enmSortDirection.SortNone;

		public CustomList()
		{
			View = View.Details;
			FullRowSelect = true;
			HideSelection = false;
			ColumnClick += CustomList_ColumnClick;
		}

		public bool AllowSorting { get; set; }
		public string CheckColumnText { get; set; }
		public int LinePad { get; set; }
		public bool ReadOnly { get; set; }
		public int SortKey { get; set; }

		public bool HideColumnHeaders
		{
			get { return HeaderStyle == ColumnHeaderStyle.None; }
			set { HeaderStyle = value ? ColumnHeaderStyle.None : ColumnHeaderStyle.Clickable; }
		}

		public new enmSortDirection Sorting
		{
			get { return _sorting; }
			set { _sorting = value; Sort(); }
		}

		public ListRows Rows
		{
			get { return new ListRows(Items); }
		}

		public ListRows SelectedRows
		{
			get { return new ListRows(SelectedItems); }
		}

		public void ColumnAdd(string caption, int width)
		{
			Columns.Add(caption, width);
		}

		public void RowAdd(string key)
		{
			_pending = new ListViewItem { Name = key };
			_pendingFields = 0;
		}

		public void FieldAdd(string text)
		{
			if (_pendingFields++ == 0)
				_pending.Text = text;
			else
				_pending.SubItems.Add(text);
		}

		public void FieldAdd(DateTime value, bool showTime)
		{
			FieldAdd(showTime ? value.ToString("g", CultureInfo.CurrentCulture) : value.ToString("d", CultureInfo.CurrentCulture));
		}

		public void FieldAdd(int value)
		{
			FieldAdd(value.ToString(CultureInfo.CurrentCulture));
		}

		public void FieldAddBlanks(int count)
		{
			for (int i = 0; i < count; i++)
				FieldAdd("");
		}

		public ListRow RowCommit()
		{
			ListRow row = new ListRow(_pending);
			Items.Add(_pending);
			_pending = null;
			Sort();
			return row;
		}

		public ListRow GetRowAt(int y)
		{
			ListViewItem item = GetItemAt(1, y);
			return item == null ? null : (ListRow)item.Tag;
		}

		private void CustomList_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			if (!AllowSorting)
				return;
			_sorting = (e.Column == SortKey && _sorting == enmSortDirection.SortAsc) ? enmSortDirection.SortDesc : enmSortDirection.SortAsc;
			SortKey = e.Column;
			Sort();
		}

		public new void Sort()
		{
			if (_sorting == enmSortDirection.SortNone)
			{
				ListViewItemSorter = null;
				return;
			}
			ListViewItemSorter = new RowComparer(SortKey, _sorting == enmSortDirection.SortDesc);
		}

		private class RowComparer : IComparer
		{
			private readonly int _column;
			private readonly bool _descending;

			public RowComparer(int column, bool descending)
			{
				_column = column;
				_descending = descending;
			}

			public int Compare(object x, object y)
			{
				ListViewItem a = (ListViewItem)x;
				ListViewItem b = (ListViewItem)y;
				string sa = _column < a.SubItems.Count ? a.SubItems[_column].Text : "";
				string sb = _column < b.SubItems.Count ? b.SubItems[_column].Text : "";
				int result = string.Compare(sa, sb, StringComparison.CurrentCultureIgnoreCase);
				return _descending ? -result : result;
			}
		}
	}
}
