/*
 * Installation tooling picks up this installer through RunInstaller(true) and registers the
 * PelritorPM service to run as LocalSystem and start automatically.
 */
using System.ServiceProcess;
using System.ComponentModel;
using System.Configuration.Install;

namespace PelritorPM
{
    [RunInstaller(true)]
    public class WindowsServiceInstaller : Installer
    {
        public WindowsServiceInstaller()
        {
            ServiceProcessInstaller serviceProcessInstaller =
                               new ServiceProcessInstaller();
            ServiceInstaller serviceInstaller = new ServiceInstaller();

            //# Service Account Information

            serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            // LocalSystem needs no credentials, so both are left null.
            serviceProcessInstaller.Username = null;
            serviceProcessInstaller.Password = null;

            //# Service Information
            serviceInstaller.DisplayName = 
		   "PrilaBex process manager service";
            serviceInstaller.StartType = ServiceStartMode.Automatic;
            // This must match the ServiceName set in InitializeComponent, or the installed entry
            // will not refer to this service.
            serviceInstaller.ServiceName = "PelritorPM";
 
            // Both installers are added so that the account settings and the service entry are
            // installed together.
            Installers.Add(serviceProcessInstaller);
            Installers.Add(serviceInstaller);
        }
    }
 
}
