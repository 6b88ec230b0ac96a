/*
 * Builds the IoC container, resolves the logger, IPC server and update service from it, and
 * constructs the service with them. It then passes the service to ServiceBase.Run, which blocks
 * until the service stops.
 */
using System.ServiceProcess;
using ObdaVik.Services;

namespace ObdaVik
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {

            var container = new ServiceRegister().RegisterServices();

            var logger = container.GetInstance<Serilog.ILogger>();

            ServiceBase[] servicesToRun = new ServiceBase[]
            {
                new ObdaVik(logger, container.GetInstance<IServiceIpcServer>(), container.GetInstance<IUpdateService>()),
            };

            logger.Information("Service starting...");
            ServiceBase.Run(servicesToRun);
            logger.Information("Service exiting...");
        }
    }
}
