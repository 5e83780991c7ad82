// Stand-in for the maker's DG.DB.SQLString and DG.DB.SQLStatement: SQL text with [@Name] placeholders.
// addString puts a quoted SQL string literal in place of [@Name], addPreparedString puts the value as it is.
using System.Collections.Generic;
using System.Text;

namespace DG.DB
{
	public class SQLString
	{
		private readonly StringBuilder _text = new StringBuilder();
		private readonly List<KeyValuePair<string, string>> _params = new List<KeyValuePair<string, string>>();

		public SQLString()
		{
		}

		public SQLString(string sql)
		{
			_text.Append(sql);
		}

		public void Append(string sql)
		{
			_text.Append(sql);
		}

		/// <summary>Clears the text and the placeholder values.</summary>
		public void Reset()
		{
			_text.Length = 0;
			ResetParams();
		}

		public void ResetParams()
		{
			_params.Clear();
		}

		public void addString(string name, string value)
		{
			_params.Add(new KeyValuePair<string, string>(name, DG.DB.Utils.Basic.SQLQuotedString(value)));
		}

		public void addPreparedString(string name, string value)
		{
			_params.Add(new KeyValuePair<string, string>(name, value));
		}

		public void addInt(string name, int value)
		{
			_params.Add(new KeyValuePair<string, string>(name, value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
		}

		/// <summary>The SQL with every [@Name] replaced by its value.</summary>
		public override string ToString()
		{
			var sql = new StringBuilder(_text.ToString());
			foreach (var param in _params)
				sql.Replace("[" + param.Key + "]", param.Value);
			return sql.ToString();
		}
	}

	/// <summary>An INSERT, UPDATE or DELETE on one table: column values and a WHERE part.
	/// Connection.ExecuteStatement runs it.</summary>
	public class SQLStatement
	{
		public enum StatementType
		{
			Insert,
			Update,
			Delete
		}

		internal string Table { get; private set; }
		internal List<KeyValuePair<string, object>> Columns { get; } = new List<KeyValuePair<string, object>>();
		public SQLString Where { get; } = new SQLString();

		public void Reset(string table)
		{
			Table = table;
			Columns.Clear();
			Where.Reset();
		}

		public void addString(string column, string value)
		{
			Columns.Add(new KeyValuePair<string, object>(column, value));
		}

		public void addInt(string column, int value)
		{
			Columns.Add(new KeyValuePair<string, object>(column, value));
		}
	}
}
