/*
 * Installer found by InstallHelper through RunInstaller(true); it registers the service to run as
 * LocalSystem with automatic start.
 */
using System.ServiceProcess;
using System.ComponentModel;
using System.Configuration.Install;


namespace CamsFpHandler
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            Logger.fileLog("Initiating project Installer");
            InitializeComponent();
            Logger.fileLog("Installation of project is completed");
        }
    }
}
