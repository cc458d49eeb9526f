/*
 * Describes how the monitor is registered as a Windows service at install time. RunInstaller(true)
 * lets the installation tooling find the class, and the constructor adds a process installer and a
 * service installer with names taken from ProductBrandManager.
 */
using System.Configuration.Install;
using System.ComponentModel;
using System.ServiceProcess;
using System.Management;
using Wormhole.Common;

namespace OopsBackup.ServiceMonitor
{
    [RunInstaller(true)]
    public class OopsInstaller : Installer
    {
        private IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            // 
            // OopsInstaller
            // 
            components = new Container();
        }

        public OopsInstaller()
        {
            InitializeComponent();
            ServiceProcessInstaller OopsProcessService = new ServiceProcessInstaller();
            // The service runs under the LocalSystem account, so it needs no user credentials.
            OopsProcessService.Account = ServiceAccount.LocalSystem;

            ServiceInstaller OopInstallService = new ServiceInstaller();
            // A Manual start type means the service does not start at boot by itself.
            OopInstallService.StartType = System.ServiceProcess.ServiceStartMode.Manual;
            OopInstallService.ServiceName = ProductBrandManager.ServiceMonitorExecutableName;
            OopInstallService.DisplayName = ProductBrandManager.ServiceMonitorName;
            

            this.Installers.Add(OopsProcessService);
            this.Installers.Add(OopInstallService);            
        }

    }
}
