using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Obrotro.Service
{
    /// <summary>
    /// Basic installer for the service class.
    /// </summary>
    [RunInstaller(true)]
    public class AppVServiceInstaller : Installer
    {
        /// <summary>
        /// Holds designer components; stays null here, so Dispose only forwards to the base
        /// installer.
        /// </summary>
        private IContainer components;

        private ServiceProcessInstaller serviceProcessInstaller;

        private ServiceInstaller serviceInstaller;

        /// <summary>
        /// Overriden method to dispose the cleanup our resources.
        /// </summary>
        /// <param name="disposing">Determines whether the service manager should disposes all resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the various components of this class.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller = new ServiceProcessInstaller();
            this.serviceInstaller = new ServiceInstaller();
            
            // serviceProcessInstaller
            this.serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;

            // serviceInstaller
            this.serviceInstaller.ServiceName = "MiteTo";
            this.serviceInstaller.StartType = ServiceStartMode.Automatic;
            this.Installers.AddRange(new Installer[] { this.serviceProcessInstaller, this.serviceInstaller });
        }

        /// <summary>
        /// Default constructor for AppVServiceInstaller
        /// </summary>
        public AppVServiceInstaller()
        {
            // Must run before installation so both installers are registered in Installers.
            InitializeComponent();
        }
    }
}
