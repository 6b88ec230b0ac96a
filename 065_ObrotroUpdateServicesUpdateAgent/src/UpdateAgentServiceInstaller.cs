using System.CodeDom.Compiler;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Obrotro.UpdateServices.UpdateAgent
{
    /// <summary>
    /// Service Installer class that installs the Custom service on initial install, so it can be
    /// later started/stopped via the Service Control Manager
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class UpdateAgentServiceInstaller : Installer
    {
        /// <summary>
        /// public constructor.
        /// </summary>
        public UpdateAgentServiceInstaller()
        {
            // LocalSystem is needed to write HKLM and to restart the machine.
            var serviceProcessInstaller = new ServiceProcessInstaller()
            {
                Account = ServiceAccount.LocalSystem,
            };

            Installers.Add(serviceProcessInstaller);

            var serviceInstaller = new ServiceInstaller()
            {
                ServiceName = "ObrotroUpgradeAgent",
                StartType = ServiceStartMode.Automatic,
                Description = "Obrotro Update Services Update Agent",
            };

            Installers.Add(serviceInstaller);
        }
    }
}
