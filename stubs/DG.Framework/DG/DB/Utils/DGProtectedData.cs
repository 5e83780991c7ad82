// Stand-in for the maker's DG.DB.Utils.DGProtectedData / DGProtectedDataValue: values (passwords,
// password hashes) kept in the current database's ProtectedData table (Category, Name, Value), read
// through DG.DB.Connection. The maker's protection of the values is not reproduced (like
// Legacy.SimpleCrypt): a value is compared with what is stored as it is.
using System;
using System.Data.SqlClient;

namespace DG.DB.Utils
{
	public class DGProtectedDataValue
	{
		public enum enmCategory
		{
			Password,
			PasswordHash
		}

		public enmCategory Category { get; private set; }
		public string Name { get; private set; }
		internal string Value { get; private set; }

		internal DGProtectedDataValue(enmCategory category, string name, string value)
		{
			Category = category;
			Name = name;
			Value = value;
		}
	}

	public class DGProtectedData
	{
		public enum RequestContext
		{
			Local,
			Server
		}

		public static DGProtectedData Instance { get; } = new DGProtectedData();

		/// <summary>The context named by text (e.g. an application name); Local when it names none.</summary>
		public static RequestContext ParseContext(string text)
		{
			RequestContext context;
			return Enum.TryParse(text, true, out context) ? context : RequestContext.Local;
		}

		/// <summary>The stored value of category/name in the current database; null when there is none.</summary>
		public DGProtectedDataValue Get(DGProtectedDataValue.enmCategory category, string name)
		{
			Results rs = null;
			try
			{
				if (Connection.GetResults("SELECT Value FROM ProtectedData WHERE Category = @Category AND Name = @Name", out rs,
					new SqlParameter("@Category", category.ToString()), new SqlParameter("@Name", name)))
					return new DGProtectedDataValue(category, name, rs.FieldValueString("Value"));
				return null;
			}
			finally
			{
				Connection.CloseResults(rs);
			}
		}

		/// <summary>True when value matches the stored value.</summary>
		public bool TestValue(RequestContext context, string name, DGProtectedDataValue stored, string value)
		{
			return stored != null && stored.Value != null && stored.Value == value;
		}

		/// <summary>True when value matches what is stored for category/name. owner names whose value
		/// it is (the maker's protection used it; the stand-in stores values as they are).</summary>
		public bool TestValue(RequestContext context, string name, DGProtectedDataValue.enmCategory category, string owner, string value)
		{
			return TestValue(context, name, Get(category, name), value);
		}
	}
}
