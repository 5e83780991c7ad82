// Stand-in for the maker's DG.Exceptions: an exception that informs (not a fault), and rethrowing an
// exception with the context it passed through.
using System;

namespace DG.Exceptions
{
	public class InformationalException : ApplicationException
	{
		public InformationalException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}

	public static class Utils
	{
		/// <summary>An exception to throw in place of ex: ex's message, after context when given, with
		/// ex as the inner exception. An InformationalException stays one.</summary>
		public static Exception ReissuedException(Exception ex, string context = null)
		{
			string message = ex.Message;
			if (!string.IsNullOrWhiteSpace(context))
			{
				string lead = context.TrimEnd();
				message = lead + (lead.EndsWith(":") ? " " : ": ") + message;
			}
			if (ex is InformationalException)
				return new InformationalException(message, ex);
			return new ApplicationException(message, ex);
		}
	}
}
