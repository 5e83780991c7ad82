// Stand-in for the maker's DG.Utils.UI.Logon.frmAbout as da_Configure uses it: the splash
// window with the product logo and the row of module markers.
using System.Drawing;
using System.Windows.Forms;

namespace DG.Utils.UI.Logon
{
	public class frmAbout : Form
	{
		private PictureBox pbxLogo;
		private FlowLayoutPanel pnlModules;

		public frmAbout()
		{
			pbxLogo = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.White };
			pnlModules = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 20, BackColor = Color.White };
			Controls.Add(pbxLogo);
			Controls.Add(pnlModules);
			ClientSize = new Size(400, 240);
			StartPosition = FormStartPosition.CenterScreen;
			Text = Application.ProductName;
		}

		public void InitProductLogo(Bitmap logo)
		{
			pbxLogo.Image = logo;
			if (logo != null)
				ClientSize = new Size(System.Math.Max(logo.Width, 200), System.Math.Max(logo.Height, 100) + pnlModules.Height);
		}

		public void SetModuleIcons(params bool[] modules)
		{
			pnlModules.Controls.Clear();
			foreach (bool on in modules)
				pnlModules.Controls.Add(new Panel { Size = new Size(12, 12), BackColor = on ? Color.SteelBlue : Color.Gainsboro });
		}

		public void SetSplashMode()
		{
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;
			TopMost = true;
			CenterToScreen();
		}
	}
}
