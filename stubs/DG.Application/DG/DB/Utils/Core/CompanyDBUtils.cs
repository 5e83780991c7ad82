// Stand-in for the maker's DG.DB.Utils.Core.CompanyDBUtils (and DatabaseType): work on a whole
// database — who is connected, ending those connections, backup, restore, the program's SQL users,
// where update scripts are kept. T-SQL run through DG.DB.Connection, values as parameters.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace DG.DB.Utils.Core
{
	using Common = DG.Environment.Common;

	public enum DatabaseType
	{
		System,
		Company
	}

	public static class CompanyDBUtils
	{
		public class SQLConnectionInfo
		{
			public int SessionID { get; internal set; }
			public string HostName { get; internal set; }
		}

		public static SQLConnectionInfo[] GetCurrentConnections(string database)
		{
			return GetCurrentConnections(database, true);
		}

		/// <summary>The other sessions using database; without includeThisMachine only those of other machines.</summary>
		public static SQLConnectionInfo[] GetCurrentConnections(string database, bool includeThisMachine)
		{
			var connections = new List<SQLConnectionInfo>();
			Results rs;
			if (Connection.GetResults(
				"SELECT session_id, host_name FROM sys.dm_exec_sessions " +
				"WHERE database_id = DB_ID(@Database) AND is_user_process = 1 AND session_id <> @@SPID" +
				(includeThisMachine ? "" : " AND ISNULL(host_name, '') <> HOST_NAME()"),
				out rs, new SqlParameter("@Database", database)))
			{
				while (rs.HasMoreRecords())
				{
					connections.Add(new SQLConnectionInfo
					{
						SessionID = rs.FieldValueInt("session_id"),
						HostName = rs.NZFieldValueString("host_name").Trim()
					});
					rs.MoveNext();
				}
			}
			Connection.CloseResults(rs);
			return connections.ToArray();
		}

		/// <summary>Ends every other session using database.</summary>
		public static void KillAllConnectionsToDatabase(string database)
		{
			foreach (var info in GetCurrentConnections(database, true))
				Connection.Execute("KILL " + info.SessionID.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		/// <summary>Backs database up to the file path (on the SQL server); overwrite replaces the
		/// backups the file holds, otherwise this one is added to them.</summary>
		public static void Backup(string database, string path, bool overwrite)
		{
			Connection.Execute("BACKUP DATABASE @Database TO DISK = @Path WITH " + (overwrite ? "INIT" : "NOINIT"),
				new SqlParameter("@Database", database), new SqlParameter("@Path", path));
		}

		/// <summary>Restores database from the backup file path (on the SQL server), replacing it.</summary>
		public static void Restore(string path, string database)
		{
			string previous = Connection.ChangeDatabase(Common.MasterDatabaseName);
			try
			{
				Connection.Execute("RESTORE DATABASE @Database FROM DISK = @Path WITH REPLACE",
					new SqlParameter("@Database", database), new SqlParameter("@Path", path));
			}
			finally
			{
				if (!string.Equals(previous, database, StringComparison.OrdinalIgnoreCase))
					Connection.ChangeDatabase(previous);
			}
		}

		/// <summary>True when the file path exists on the SQL server.</summary>
		public static bool BackupExists(string path)
		{
			Results rs;
			bool exists = false;
			if (Connection.GetResults("EXEC master.dbo.xp_fileexist @Path", out rs, new SqlParameter("@Path", path)))
				exists = rs.FieldValueInt(0) == 1;
			Connection.CloseResults(rs);
			return exists;
		}

		/// <summary>Drops and adds again the program's SQL users in database (as after a restore from another
		/// server): the execution user as db_owner, the read user as db_datareader.</summary>
		public static void DropAndAddSQLUsers(string database)
		{
			string previous = Connection.ChangeDatabase(database);
			try
			{
				foreach (var user in new[] { new[] { Common.DEFAULTSQLEXECUSERNAME, "db_owner" }, new[] { Common.DEFAULTSQLREADUSERNAME, "db_datareader" } })
				{
					var name = new SqlParameter("@User", user[0]);
					Connection.Execute("IF USER_ID(@User) IS NOT NULL EXEC sp_dropuser @User", name);
					Connection.Execute("EXEC sp_adduser @User", new SqlParameter("@User", user[0]));
					Connection.Execute("EXEC sp_addrolemember @Role, @User", new SqlParameter("@Role", user[1]), new SqlParameter("@User", user[0]));
				}
			}
			finally
			{
				Connection.ChangeDatabase(previous);
			}
		}

		/// <summary>The folder of the update scripts for a database type: UpdateScripts\System or
		/// UpdateScripts\Company beside the program.</summary>
		public static string GetUpdateScriptPath(DatabaseType type)
		{
			return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateScripts", type.ToString());
		}
	}
}
