/*
 * Registers the executable with installation tools such as InstallUtil as a Windows service that
 * runs under LocalSystem, and declares its display and service names.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace TELTANOR.ExchangeConnector.Service
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private Container components;
        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller serviceInstaller;

        public ProjectInstaller()
        {
            // This call is required by the Designer.
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            serviceProcessInstaller = new ServiceProcessInstaller();
            serviceInstaller = new ServiceInstaller();

            // ServiceProcessInstaller
            serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            serviceProcessInstaller.Password = null;
            serviceProcessInstaller.Username = null;
            
            // ServiceInstaller
            serviceInstaller.DisplayName = "TELTANOR Exchange Connector Service";
            serviceInstaller.ServiceName = "TELTANOR Exchange Connector Service";
            serviceInstaller.ServicesDependedOn = new string[] { "winmgmt" };

            Installers.AddRange(new Installer[] { serviceProcessInstaller, serviceInstaller });
        }
    }
}
