// Stand-in for the maker's DG.Utils.Windows.Shell32: ShellExecute handed on to Process.Start
// with the shell. Returns a value above 32 on success, as the Win32 call does.
using System;
using System.Diagnostics;

namespace DG.Utils.Windows
{
	public static class Shell32
	{
		public enum ShowCommands
		{
			SW_HIDE = 0,
			SW_SHOWNORMAL = 1
		}

		public static IntPtr ShellExecute(IntPtr hwnd, string operation, string file, string parameters, string directory, ShowCommands show)
		{
			try
			{
				ProcessStartInfo psi = new ProcessStartInfo(file) { UseShellExecute = true, Verb = operation };
				Process.Start(psi);
				return new IntPtr(33);
			}
			catch (Exception)
			{
				return new IntPtr(2);
			}
		}
	}
}
