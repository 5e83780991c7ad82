// Stand-in for the maker's DG.DB.Results: the rows a query returned, read one row at a time.
// The rows are loaded into a DataTable, so the connection is free for other commands meanwhile.
using System;
using System.Data;

namespace DG.DB
{
	public class Results
	{
		private DataTable _table;
		private int _row;

		internal Results(DataTable table)
		{
			_table = table;
		}

		internal void Close()
		{
			if (_table != null)
				_table.Dispose();
			_table = null;
		}

		public bool HasMoreRecords()
		{
			return _table != null && _row < _table.Rows.Count;
		}

		public bool MoveNext()
		{
			_row++;
			return HasMoreRecords();
		}

		private object Value(string name)
		{
			return _table.Rows[_row][name];
		}

		private object Value(int index)
		{
			return _table.Rows[_row][index];
		}

		public bool FieldValueIsNull(string name) { return Value(name) is DBNull; }
		public bool FieldValueIsNull(int index) { return Value(index) is DBNull; }

		/// <summary>The field as text; null when the field is NULL.</summary>
		public string FieldValueString(string name) { return AsString(Value(name)); }
		public string FieldValueString(int index) { return AsString(Value(index)); }

		/// <summary>The field as text; "" when the field is NULL.</summary>
		public string NZFieldValueString(string name) { return AsString(Value(name)) ?? ""; }
		public string NZFieldValueString(int index) { return AsString(Value(index)) ?? ""; }

		public int FieldValueInt(string name) { return Convert.ToInt32(Value(name)); }
		public int FieldValueInt(int index) { return Convert.ToInt32(Value(index)); }

		/// <summary>The field converted to int whatever its type; 0 when the field is NULL.</summary>
		public int FieldValueForceInt(string name) { return ForceInt(Value(name)); }
		public int FieldValueForceInt(int index) { return ForceInt(Value(index)); }

		public DateTime FieldValueDateTime(string name) { return Convert.ToDateTime(Value(name)); }
		public DateTime FieldValueDateTime(int index) { return Convert.ToDateTime(Value(index)); }

		public decimal FieldValueDecimal(string name) { return Convert.ToDecimal(Value(name)); }
		public decimal FieldValueDecimal(int index) { return Convert.ToDecimal(Value(index)); }

		/// <summary>The field as decimal; 0 when the field is NULL.</summary>
		public decimal NZFieldValueDecimal(string name) { object v = Value(name); return v is DBNull ? 0m : Convert.ToDecimal(v); }
		public decimal NZFieldValueDecimal(int index) { object v = Value(index); return v is DBNull ? 0m : Convert.ToDecimal(v); }

		public bool FieldValueBool(string name) { return Convert.ToBoolean(Value(name)); }
		public bool FieldValueBool(int index) { return Convert.ToBoolean(Value(index)); }

		private static string AsString(object value)
		{
			return value is DBNull ? null : Convert.ToString(value);
		}

		private static int ForceInt(object value)
		{
			if (value is DBNull)
				return 0;
			if (value is string)
				return (int)decimal.Parse((string)value, System.Globalization.CultureInfo.InvariantCulture);
			return Convert.ToInt32(value);
		}
	}
}
