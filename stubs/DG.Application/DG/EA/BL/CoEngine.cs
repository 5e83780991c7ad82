// Stand-in for the maker's DG.EA.BL.CoEngine (the e-automate engine) and CoDBUtilities: opening a
// company, the SQL server's version and state, dropping a company. It works through DG.DB.Connection
// and SqlClient. CoDBUtilities.DoScramble is the maker's hidden scrambling: not reproduced, the value
// is handed back unchanged.
using System;
using System.Data.SqlClient;
using System.Globalization;
using DG.DB;

namespace DG.EA.BL
{
	using Common = DG.Environment.Common;

	public class CoEngine
	{
		/// <summary>The product version of SQL server (its master database), split into major, minor and build.</summary>
		public string GetSQLVersion(string server, ref int major, ref int minor, ref int build)
		{
			var builder = new SqlConnectionStringBuilder();
			builder.DataSource = server;
			builder.InitialCatalog = Common.MasterDatabaseName;
			if (string.Equals(Common.SqlUserName, Connection.WindowsAuthUser, StringComparison.OrdinalIgnoreCase))
			{
				builder.IntegratedSecurity = true;
			}
			else
			{
				builder.UserID = Common.SqlUserName;
				builder.Password = Common.SqlPassword;
			}

			string version;
			using (var connection = new SqlConnection(builder.ConnectionString))
			using (var command = new SqlCommand("SELECT CAST(SERVERPROPERTY('ProductVersion') AS nvarchar(128))", connection))
			{
				connection.Open();
				version = Convert.ToString(command.ExecuteScalar());
			}
			string[] parts = version.Split('.');
			major = parts.Length > 0 ? int.Parse(parts[0], CultureInfo.InvariantCulture) : 0;
			minor = parts.Length > 1 ? int.Parse(parts[1], CultureInfo.InvariantCulture) : 0;
			build = parts.Length > 2 ? int.Parse(parts[2], CultureInfo.InvariantCulture) : 0;
			return version;
		}

		/// <summary>True when the connected SQL server has the system database.</summary>
		public bool SQLServerIsInitialized()
		{
			Results rs;
			bool found = Connection.GetResults("SELECT name FROM master..sysdatabases WHERE name = @Name", out rs,
				new SqlParameter("@Name", Common.SystemDatabaseName));
			Connection.CloseResults(rs);
			return found;
		}

		/// <summary>The database of companyID, from the system database's company list; null when it is not listed.</summary>
		private static string CompanyDatabaseName(string companyID)
		{
			Results rs;
			string database = null;
			if (Connection.GetResults("SELECT DBName FROM CoSystem..CoCompanies WHERE CompanyID = @CompanyID", out rs,
				new SqlParameter("@CompanyID", companyID)))
			{
				database = rs.FieldValueString("DBName");
			}
			Connection.CloseResults(rs);
			return database;
		}

		/// <summary>Opens company companyID for user: its database (from the system database's company list)
		/// becomes the connection's database on sqlServer, and Common's company, company database and
		/// application user are set. False when the company is not listed or its database can't be opened.</summary>
		public bool OpenConnection(string sqlServer, string companyID, string user, string password, int branchID, int locationID,
			string dgServer, int dgServerPort, int sessionID, string workstation)
		{
			string database = CompanyDatabaseName(companyID);
			if (string.IsNullOrEmpty(database))
				return false;
			if (!Connection.OpenConnection(sqlServer, database, Common.SqlUserName, Common.SqlPassword, Common.ExecutingAppName))
				return false;
			Common.Company = companyID;
			Common.CompanyDatabase = database;
			Common.AppUserName = user;
			Common.AppPassword = password;
			return true;
		}

		/// <summary>Drops company companyID: its database and its entry in the system database's company list.</summary>
		public void DropCompany(string companyID)
		{
			string database = CompanyDatabaseName(companyID);
			string previous = Connection.ChangeDatabase(Common.MasterDatabaseName);
			try
			{
				if (!string.IsNullOrEmpty(database))
					Connection.Execute("IF DB_ID(@Name) IS NOT NULL EXEC('DROP DATABASE [' + REPLACE(@Name, ']', ']]') + ']')",
						new SqlParameter("@Name", database));
				Connection.Execute("DELETE FROM CoSystem..CoCompanies WHERE CompanyID = @CompanyID", new SqlParameter("@CompanyID", companyID));
			}
			finally
			{
				Connection.ChangeDatabase(previous);
			}
		}
	}

	public static class CoDBUtilities
	{
		public static string DoScramble(string value)
		{
			return value;
		}
	}
}
