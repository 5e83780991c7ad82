// Stand-in for the maker's DG.DB.Utils.Basic: helpers that put values into SQL text.
using System;
using System.Globalization;

namespace DG.DB.Utils
{
	public static class Basic
	{
		/// <summary>The ID that stands for "no ID".</summary>
		public const int IDNull = -1;

		/// <summary>value as a SQL string literal ('it''s'); NULL for null.</summary>
		public static string SQLQuotedString(string value)
		{
			return value == null ? "NULL" : "'" + PrepareStringSQL(value) + "'";
		}

		/// <summary>value with its single quotes doubled, for use inside a SQL literal.</summary>
		public static string PrepareStringSQL(string value)
		{
			return (value ?? "").Replace("'", "''");
		}

		/// <summary>The date and time in a form SQL Server reads whatever its language (no quotes).</summary>
		public static string GetSQLDateString(DateTime value)
		{
			return value.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture);
		}
	}
}
