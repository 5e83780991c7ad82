// Stand-in for the maker's DG.DB.Connection: the one shared database connection of a program.
// It does its work through System.Data.SqlClient on the server and database it is given.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DG.Application")]

namespace DG.DB
{
	/// <summary>What Connection.GetInstance() hands out: the settings of the open connection.</summary>
	public class ConnectionInstance
	{
		public string Server { get { return Connection.CurrentServer; } }
		public string Database { get { return Connection.CurrentDatabase; } }

		public string GetConnectionString()
		{
			return Connection.BuildConnectionString(Connection.CurrentDatabase);
		}
	}

	public static class Connection
	{
		/// <summary>The user name that asks for Windows (integrated) authentication.</summary>
		public const string WindowsAuthUser = "UseWA";

		private static SqlConnection _connection;
		private static SqlTransaction _transaction;
		private static string _server, _database, _user, _password, _appName;
		private static string _lastError = "";
		private static readonly ConnectionInstance _instance = new ConnectionInstance();

		internal static string CurrentServer
		{
			get { return _server; }
		}

		internal static string CurrentDatabase
		{
			get { return IsOpen() ? _connection.Database : _database; }
		}

		internal static string BuildConnectionString(string database)
		{
			var builder = new SqlConnectionStringBuilder();
			builder.DataSource = _server ?? "";
			builder.InitialCatalog = database ?? "";
			if (string.Equals(_user, WindowsAuthUser, StringComparison.OrdinalIgnoreCase))
			{
				builder.IntegratedSecurity = true;
			}
			else
			{
				builder.UserID = _user ?? "";
				builder.Password = _password ?? "";
			}
			if (!string.IsNullOrEmpty(_appName))
				builder.ApplicationName = _appName;
			return builder.ConnectionString;
		}

		/// <summary>Opens (replacing any open connection) a connection to database db on server.
		/// Returns false when it can't be opened; GetLastError() then says why.</summary>
		public static bool OpenConnection(string server, string db, string user, string pwd, string appName)
		{
			CloseConnection();
			_server = server;
			_database = db;
			_user = user;
			_password = pwd;
			_appName = appName;
			var connection = new SqlConnection(BuildConnectionString(db));
			try
			{
				connection.Open();
			}
			catch (Exception ex)
			{
				connection.Dispose();
				_lastError = ex.Message;
				return false;
			}
			_connection = connection;
			_lastError = "";
			return true;
		}

		public static string GetLastError()
		{
			return _lastError;
		}

		public static ConnectionInstance GetInstance()
		{
			return _instance;
		}

		public static bool IsOpen()
		{
			return _connection != null && _connection.State == ConnectionState.Open;
		}

		public static void CloseConnection()
		{
			if (_transaction != null)
			{
				_transaction.Dispose();
				_transaction = null;
			}
			if (_connection != null)
			{
				_connection.Dispose();
				_connection = null;
			}
		}

		public static void CloseConnections()
		{
			CloseConnection();
		}

		private static SqlConnection Current
		{
			get
			{
				if (!IsOpen())
					throw new InvalidOperationException("There is no open database connection.");
				return _connection;
			}
		}

		/// <summary>Makes db the current database and returns the one that was current.
		/// With force the change is made even when db is current already.</summary>
		public static string ChangeDatabase(string db, bool force = false)
		{
			string previous = Current.Database;
			if (force || !string.Equals(previous, db, StringComparison.OrdinalIgnoreCase))
				_connection.ChangeDatabase(db);
			_database = db;
			return previous;
		}

		private static SqlCommand NewCommand(string sql)
		{
			var command = Current.CreateCommand();
			command.CommandText = sql;
			command.CommandTimeout = 0;
			command.Transaction = _transaction;
			return command;
		}

		/// <summary>Runs sql and keeps its first result set. True when it has at least one row;
		/// rs is then on the first row. False, with no rows, when the query fails; GetLastError()
		/// then says why.</summary>
		public static bool GetResults(string sql, out Results rs)
		{
			try
			{
				return GetResults(sql, out rs, new SqlParameter[0]);
			}
			catch (SqlException ex)
			{
				_lastError = ex.Message;
				rs = new Results(null);
				return false;
			}
		}

		/// <summary>GetResults with the values the SQL names (@Name) given as parameters.</summary>
		internal static bool GetResults(string sql, out Results rs, params SqlParameter[] parameters)
		{
			var table = new DataTable();
			using (var command = NewCommand(sql))
			using (var adapter = new SqlDataAdapter(command))
			{
				command.Parameters.AddRange(parameters);
				adapter.Fill(table);
				command.Parameters.Clear();
			}
			rs = new Results(table);
			return rs.HasMoreRecords();
		}

		/// <summary>Execute with the values the SQL names (@Name) given as parameters.</summary>
		internal static int Execute(string sql, params SqlParameter[] parameters)
		{
			using (var command = NewCommand(sql))
			{
				command.Parameters.AddRange(parameters);
				try
				{
					return command.ExecuteNonQuery();
				}
				finally
				{
					command.Parameters.Clear();
				}
			}
		}

		public static bool ExecuteSQLStringWithRs(SQLString sql, out Results rs)
		{
			return GetResults(sql.ToString(), out rs);
		}

		public static void CloseResults(Results rs)
		{
			if (rs != null)
				rs.Close();
		}

		public static int Execute(string sql)
		{
			return Execute(sql, new SqlParameter[0]);
		}

		public static int ExecuteSQLString(SQLString sql)
		{
			return Execute(sql.ToString());
		}

		/// <summary>Runs an INSERT, UPDATE or DELETE built from statement; the column values go
		/// as parameters.</summary>
		public static int ExecuteStatement(SQLStatement statement, SQLStatement.StatementType type)
		{
			using (var command = NewCommand(""))
			{
				var sql = new StringBuilder();
				int n = 0;
				switch (type)
				{
					case SQLStatement.StatementType.Insert:
						var names = new StringBuilder();
						var values = new StringBuilder();
						foreach (var column in statement.Columns)
						{
							string p = "@p" + n++;
							names.Append(names.Length == 0 ? "" : ", ").Append(column.Key);
							values.Append(values.Length == 0 ? "" : ", ").Append(p);
							command.Parameters.AddWithValue(p, column.Value ?? DBNull.Value);
						}
						sql.Append("INSERT INTO " + statement.Table + " (" + names + ") VALUES (" + values + ")");
						break;
					case SQLStatement.StatementType.Update:
						sql.Append("UPDATE " + statement.Table + " SET ");
						foreach (var column in statement.Columns)
						{
							string p = "@p" + n++;
							sql.Append(n == 1 ? "" : ", ").Append(column.Key + " = " + p);
							command.Parameters.AddWithValue(p, column.Value ?? DBNull.Value);
						}
						break;
					case SQLStatement.StatementType.Delete:
						sql.Append("DELETE FROM " + statement.Table);
						break;
				}
				string where = statement.Where.ToString();
				if (type != SQLStatement.StatementType.Insert && where.Trim().Length > 0)
					sql.Append(" WHERE " + where);
				command.CommandText = sql.ToString();
				return command.ExecuteNonQuery();
			}
		}

		/// <summary>Runs the stored procedure command names; output parameters are read back into it.</summary>
		public static int ExecuteCommand(Command command)
		{
			using (var sqlCommand = NewCommand(command.ProcedureName))
			{
				sqlCommand.CommandType = CommandType.StoredProcedure;
				foreach (var parameter in command.Parameters)
					sqlCommand.Parameters.Add(parameter);
				try
				{
					return sqlCommand.ExecuteNonQuery();
				}
				finally
				{
					sqlCommand.Parameters.Clear();
				}
			}
		}

		private static object Scalar(string sql)
		{
			using (var command = NewCommand(sql))
			{
				return command.ExecuteScalar();
			}
		}

		public static int GetSingleDBValueInt(string sql)
		{
			object value = Scalar(sql);
			return value == null || value is DBNull ? 0 : Convert.ToInt32(value);
		}

		public static DateTime GetSingleDBValueDateTime(string sql)
		{
			object value = Scalar(sql);
			return value == null || value is DBNull ? DateTime.MinValue : Convert.ToDateTime(value);
		}

		/// <summary>The binary value sql selects, as hex text ("" when there is none).</summary>
		public static string LoadBinaryToHex(string sql)
		{
			var bytes = Scalar(sql) as byte[];
			if (bytes == null)
				return "";
			var hex = new StringBuilder(bytes.Length * 2);
			foreach (byte b in bytes)
				hex.Append(b.ToString("X2"));
			return hex.ToString();
		}

		/// <summary>Runs script batch by batch (batches end at GO lines). On the first failing
		/// batch returns false with the server's message in error.</summary>
		public static bool RunScriptFromString(string script, out string error)
		{
			error = "";
			foreach (string batch in Regex.Split(script ?? "", @"^\s*GO\s*;?\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
			{
				if (batch.Trim().Length == 0)
					continue;
				try
				{
					Execute(batch);
				}
				catch (SqlException ex)
				{
					error = ex.Message;
					return false;
				}
			}
			return true;
		}

		public static bool RunScriptFromFile(string path, out string error)
		{
			string script;
			try
			{
				script = File.ReadAllText(path);
			}
			catch (Exception ex)
			{
				error = ex.Message;
				return false;
			}
			return RunScriptFromString(script, out error);
		}

		public static void BeginTrans(string name)
		{
			_transaction = Current.BeginTransaction(name);
		}

		public static void CommitTrans(string name)
		{
			_transaction.Commit();
			_transaction.Dispose();
			_transaction = null;
		}

		public static void RollbackTrans(string name)
		{
			_transaction.Rollback();
			_transaction.Dispose();
			_transaction = null;
		}

		/// <summary>True when the login is a member of the server's sysadmin role.</summary>
		public static bool CheckAdminSQLRights()
		{
			return GetSingleDBValueInt("SELECT IS_SRVROLEMEMBER('sysadmin')") == 1;
		}

		/// <summary>The server's product version ("15.0.2000.5"), split into major, minor and build.</summary>
		public static string GetSQLVersion(ref int major, ref int minor, ref int build)
		{
			string version = Convert.ToString(Scalar("SELECT CAST(SERVERPROPERTY('ProductVersion') AS nvarchar(128))"));
			string[] parts = version.Split('.');
			major = parts.Length > 0 ? int.Parse(parts[0], CultureInfo.InvariantCulture) : 0;
			minor = parts.Length > 1 ? int.Parse(parts[1], CultureInfo.InvariantCulture) : 0;
			build = parts.Length > 2 ? int.Parse(parts[2], CultureInfo.InvariantCulture) : 0;
			return version;
		}
	}
}
