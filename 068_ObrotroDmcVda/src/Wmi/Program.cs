using System.ServiceProcess;

namespace Obrotro.Dmc.Vda.Wmi
{
    /// <summary>
    /// Service entry host; ServiceBase.Run blocks until the service control manager stops every
    /// listed service.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new Service1()
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
