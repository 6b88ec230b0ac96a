using System.ServiceProcess;
using Obrotro.Dmc.Vda.Common;
using Obrotro.Dmc.Vda.Plugin;

namespace Obrotro.Dmc.Vda.Wmi
{
    /// <summary>
    /// Hosts the decoupled WMI providers of Obrotro.Dmc.Vda.Wmi.Provider: registers them with WMI
    /// when the service starts and withdraws them when it stops. WMI calls into them for as long as
    /// this process runs; a failed registration fails the start.
    /// </summary>
    public class Service1 : ServiceBase
    {
        public Service1()
        {
            ServiceName = "Service1";
        }

        protected override void OnStart(string[] args)
        {
            Log.TraceMsg("Registering the decoupled WMI providers");
            DecoupledRegistration.Register();
        }

        protected override void OnStop()
        {
            Log.TraceMsg("Unregistering the decoupled WMI providers");
            DecoupledRegistration.Unregister();
        }
    }
}
