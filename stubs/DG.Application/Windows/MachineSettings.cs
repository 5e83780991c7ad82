// Stand-in for the maker's DG.Utils.Windows.MachineSettings: saves and restores a window's
// state and bounds under a key, in a small file per key under the user's application-data
// folder (DG/WindowState/<key>.txt).
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace DG.Utils.Windows
{
	public static class MachineSettings
	{
		private static string StatePath(string key)
		{
			return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "DG", "WindowState", key + ".txt");
		}

		public static void SaveWindowState(string key, Form form)
		{
			Rectangle r = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
			string path = StatePath(key);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, string.Join(" ", form.WindowState.ToString(),
				r.X.ToString(CultureInfo.InvariantCulture), r.Y.ToString(CultureInfo.InvariantCulture),
				r.Width.ToString(CultureInfo.InvariantCulture), r.Height.ToString(CultureInfo.InvariantCulture)));
		}

		public static void RestoreWindowState(string key, Form form)
		{
			string path = StatePath(key);
			if (!File.Exists(path))
				return;
			string[] f = File.ReadAllText(path).Split(' ');
			form.StartPosition = FormStartPosition.Manual;
			form.Bounds = new Rectangle(int.Parse(f[1], CultureInfo.InvariantCulture), int.Parse(f[2], CultureInfo.InvariantCulture),
				int.Parse(f[3], CultureInfo.InvariantCulture), int.Parse(f[4], CultureInfo.InvariantCulture));
			form.WindowState = (FormWindowState)Enum.Parse(typeof(FormWindowState), f[0]);
		}
	}
}
