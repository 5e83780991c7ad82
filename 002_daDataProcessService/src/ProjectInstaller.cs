/*
 * Installer found by InstallHelper through RunInstaller(true). The designer part registers the
 * service to run as LocalSystem with automatic start, and AfterInstallHandler starts it right
 * after install.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace da_DataProcessService
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : System.Configuration.Install.Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
            AfterInstall += AfterInstallHandler;
        }//ProjectInstaller

        private void AfterInstallHandler(object sender, InstallEventArgs e)
        {
            var sc = new ServiceController("da_DataProcessService");
            sc.Start();
        }//AfterInstallHandler
    }
}
