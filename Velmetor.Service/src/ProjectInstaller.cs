/*
 * Registers the service with Windows at install time: InitializeComponent builds an installer that
 * runs the process as LocalSystem and a service installer with automatic start. The constructor
 * then overwrites the designer's name, display name and description with Branding constants.
 */
namespace Velmetor.Service
{
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.ServiceProcess;

    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();

            // These assignments must follow InitializeComponent, which creates OOVelmetorAgent and
            // sets its designer strings; run earlier, they would hit a null field.
            OOVelmetorAgent.Description = Branding.Properties.Constants.ServiceDescription;
            OOVelmetorAgent.DisplayName = Branding.Properties.Constants.ServiceDisplayName;
            OOVelmetorAgent.ServiceName = Branding.Properties.Constants.ServiceName;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            serviceProcessInstaller1 = new ServiceProcessInstaller();
            OOVelmetorAgent = new ServiceInstaller();

            serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            serviceProcessInstaller1.Password = null;
            serviceProcessInstaller1.Username = null;

            OOVelmetorAgent.Description = "Client service for ALRITRA Velmetor";
            OOVelmetorAgent.DisplayName = "OOVelmetorAgent";
            OOVelmetorAgent.ServiceName = "OOVelmetorAgent";
            OOVelmetorAgent.StartType = ServiceStartMode.Automatic;

            Installers.AddRange(new System.Configuration.Install.Installer[] { serviceProcessInstaller1, OOVelmetorAgent });
        }

        #endregion

        private IContainer components;

        private ServiceProcessInstaller serviceProcessInstaller1;
        public ServiceInstaller OOVelmetorAgent;
    }
}
