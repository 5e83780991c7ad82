// Stand-in for the maker's DG.Environment.Common (and DG.Environment.eAutomate): the settings the
// program shares: SQL server and logins, DG server, company, application user and the running program.
using System;
using System.Reflection;

namespace DG.Environment
{
	public static class Common
	{
		public const string DEFAULTSQLREADUSERNAME = "DGRead";
		public const string DEFAULTSQLEXECUSERNAME = "DGExec";

		public static int ApplicationID { get; set; }

		public static string SqlServerName { get; set; }
		public static string SqlUserName { get; set; }
		public static string SqlPassword { get; set; }
		public static string SqlReadUserName { get; set; }
		public static string SqlVersionString { get; set; }
		public static int CurrentEncType { get; set; } = 1;

		public static string DGServer { get; set; }
		public static int DGServerPort { get; set; }

		public static string SystemDatabaseName { get { return "CoSystem"; } }
		public static string MasterDatabaseName { get { return "master"; } }

		public static string Company { get; set; }
		public static string CompanyName { get; set; }
		public static string CompanyDatabase { get; set; }
		public static string CompanyDatabaseType { get; set; }
		public static int CompanyDatabaseTypeID { get; set; }

		public static string AppUserName { get; set; }
		public static string AppPassword { get; set; }

		private static AssemblyName ExecutingAssemblyName
		{
			get { return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName(); }
		}

		/// <summary>The name of the running program (its entry assembly).</summary>
		public static string ExecutingAppName { get { return ExecutingAssemblyName.Name; } }

		public static Version ExecutingAppVersion { get { return ExecutingAssemblyName.Version; } }

		/// <summary>The running program's version with fieldCount fields ("1.0.0" for 3).</summary>
		public static string ExecutingAppVersionString(int fieldCount)
		{
			return ExecutingAppVersion.ToString(fieldCount);
		}
	}

	public static class eAutomate
	{
		public static string WebUserName { get; set; }
		public static string WebAdminUserPassword { get; set; }
	}
}
