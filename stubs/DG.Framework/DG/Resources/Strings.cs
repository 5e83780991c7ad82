// Stand-in for the maker's DG.Resources (Strings, Global, Ops): the texts of the forms and messages.
// The maker's resource files are not here: a small table holds the keys the callers use; an unknown
// key gives the key itself.
using System.Collections.Generic;
using System.Windows.Forms;

namespace DG.Resources
{
	public enum Ops
	{
		Default,
		NoConversion
	}

	public static class Strings
	{
		private static readonly Dictionary<string, string> _texts = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
		{
			{ "Hours", "Hours" },
			{ "minutes", "Minutes" },
			{ "Seconds", "Seconds" },
			{ "CompanyID", "Company ID" },
			{ "CompanyName", "Company Name" },
			{ "City", "City" },
			{ "CreatedOn", "Created On" },
			{ "Version", "Version" },
			{ "CompatibilityLevel", "Compatibility Level" },
			{ "Databasetype", "Database Type" },
			{ "Dayssincelastbackup", "Days Since Last Backup" },
			{ "RunSQLScript", "Run SQL Script" },
			{ "Close", "&Close" },
			{ "Execute", "&Execute" },
			{ "Restore", "&Restore" },
			{ "Browse", "&Browse..." },
			{ "FileName", "File Name" },
			{ "Filepath", "File Path" },
			{ "Errors", "Errors" },
			{ "Script", "Script" },
			{ "YourFileWillBeSavedToPath", "Your file will be saved to {0}" },
		};

		/// <summary>The text of key (form is the form or message group asking); key itself when the table
		/// has no text. The table holds texts ready to show, so no option changes them.</summary>
		public static string StringGet(string form, string key, Ops options = Ops.Default)
		{
			string text;
			if (_texts.TryGetValue(form + "." + key, out text) || _texts.TryGetValue(key, out text))
				return text;
			return key;
		}

		/// <summary>The text of key for control (a form or one of its controls).</summary>
		public static string ControlStringGet(string form, string key, Control control)
		{
			return StringGet(form, key);
		}

		/// <summary>The message text of key with args put in its {0}, {1}, ...</summary>
		public static string MessageStringGet(string form, string key, params object[] args)
		{
			string text = StringGet(form, key);
			return args == null || args.Length == 0 ? text : string.Format(text, args);
		}
	}

	public static class Global
	{
		/// <summary>Starts putting the texts of form name on form: its layout waits until LocalizeCommit.</summary>
		public static void LocalizeInit(string name, Form form)
		{
			form.SuspendLayout();
		}

		public static void LocalizeCommit(Form form)
		{
			form.ResumeLayout(true);
		}
	}
}
