using System.ServiceProcess;

namespace Obrotro.Service
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the Service.
        /// </summary>
        static void Main()
        {
            // Blocks until the service stops; MiteTo is the ServiceBase the service control
            // manager drives.
            ServiceBase.Run(new MiteTo());
        }
    }
}
