// Stand-in for the maker's ApplicationCompliance: checks that a database is of a version the program
// can work with. The version recorded in the database is read through SqlClient: the system database
// (CoSystem) records it in SysRegValues (ServerVersion), a company database in CoRegValues under the
// CoRegKeys key "System" (Version). A database older than the oldest version the programs handle (7.6,
// the version da_Configure's RetrofitSystemTable brings up to date), or one with no version, is refused.
using System;
using System.Data.SqlClient;

namespace ApplicationCompliance
{
	public enum AppName
	{
		e_Configure,
		da_DataProcess
	}

	public class VersionCompatibilityException : ApplicationException
	{
		public VersionCompatibilityException(string message)
			: base(message)
		{
		}
	}

	public class VersionCompatibility
	{
		private static readonly Version MinimumDatabaseVersion = new Version(7, 6);

		private readonly AppName _appName;
		private readonly string _connectionString;

		public VersionCompatibility(AppName appName, string connectionString)
		{
			_appName = appName;
			_connectionString = connectionString;
		}

		public VersionCompatibility(AppName appName, string server, string database, string user, string password)
		{
			_appName = appName;
			var builder = new SqlConnectionStringBuilder();
			builder.DataSource = server;
			builder.InitialCatalog = database;
			if (string.Equals(user, DG.DB.Connection.WindowsAuthUser, StringComparison.OrdinalIgnoreCase))
			{
				builder.IntegratedSecurity = true;
			}
			else
			{
				builder.UserID = user;
				builder.Password = password;
			}
			_connectionString = builder.ConnectionString;
		}

		public void EnsureSystemCompatibility(Version appVersion)
		{
			Ensure(appVersion, "SELECT Value FROM SysRegValues WHERE Name = 'ServerVersion' AND Type = 's'");
		}

		public void EnsureCompanyCompatibility(Version appVersion)
		{
			Ensure(appVersion, "SELECT rv.Value FROM CoRegValues rv INNER JOIN CoRegKeys rk ON rk.KeyID = rv.KeyID " +
			                   "WHERE rk.Name = 'System' AND rv.Name = 'Version'");
		}

		private void Ensure(Version appVersion, string versionQuery)
		{
			string database;
			object recorded;
			using (var connection = new SqlConnection(_connectionString))
			using (var command = new SqlCommand(versionQuery, connection))
			{
				connection.Open();
				database = connection.Database;
				recorded = command.ExecuteScalar();
			}

			Version dbVersion;
			string text = recorded == null || recorded is DBNull ? "" : Convert.ToString(recorded).Trim();
			if (!Version.TryParse(text, out dbVersion))
			{
				int major;
				dbVersion = int.TryParse(text, out major) ? new Version(major, 0) : null;
			}
			if (dbVersion == null || dbVersion < MinimumDatabaseVersion)
			{
				throw new VersionCompatibilityException(
					_appName + " " + appVersion + " cannot work with database [" + database + "]: its version is " +
					(text.Length == 0 ? "not recorded" : text) + "; version " + MinimumDatabaseVersion + " or later is needed.");
			}
		}
	}
}
