/*
 * Starts the update agent process. It first routes tracing to a CSV file when application settings
 * ask for it, then runs UpdateAgentService. Under the Service Control Manager it runs as a normal
 * service; for interactive or /console runs it becomes a console process that calls the service's
 * start and stop handlers directly.
 */
using System;
using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.ServiceProcess;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.UpdateServices.UpdateAgent
{
    /// <summary>
    /// Program class
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal static class Program
    {
        /// <summary>
        /// Entry point
        /// </summary>
        static void Main(string[] args)
        {
            DebugLogger();
            RunService();
        }

        /// <summary>
        /// Logs to a file if enabled in the configuration
        /// </summary>
        private static void DebugLogger()
        {
            try
            {
                string srtLogLevel = ConfigurationManager.AppSettings["LogToFile"];
                // Only the exact text "1" turns file logging on; an absent setting makes this
                // Equals call throw, and the catch below lets the service start with default
                // tracing.
                if (srtLogLevel.Equals("1"))
                {
                    // Builds Obrotro\Update Services\Logs under the common application data
                    // folder; CreateDirectory does nothing if the folder already exists.
                    string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                                    "Obrotro", "Update Services", "Logs");
                    Directory.CreateDirectory(directory);
                    string filePath = Path.Combine(directory, "VdaUpdateServiceLogs.csv");

                    ITraceProvider logProvider;
                    // The provider is picked by extension, ignoring case; the fixed name above
                    // ends in .csv, so the CSV provider is chosen.
                    if (!".csv".Equals(Path.GetExtension(filePath), StringComparison.OrdinalIgnoreCase))
                    {
                        logProvider = LogFileProvider.Create(Path.GetFileNameWithoutExtension(filePath), filePath, true);
                    }
                    else
                    {
                        logProvider = CsvProvider.Create(Path.GetFileNameWithoutExtension(filePath), filePath, true);
                    }

                    // The loader ignores its type and module arguments and hands back this one
                    // provider for every request.
                    TraceProviderFactory.ExternalProviderLoader = (providerTypeString, moduleName) => logProvider;
                    TraceProviderFactory.ProviderType = ",";
                }
            }
            catch
            {

            }
        }
        
        /// <summary>
        /// Runs the service
        /// </summary>
        private static void RunService()
        {
            ServiceBase[] services = new ServiceBase[]
            {
                new UpdateAgentService()
            };

            // Index 0 of GetCommandLineArgs is the program path, so "> 0" only matches /console
            // given as an argument; either that or an interactive session selects console mode.
            if (Environment.UserInteractive || Array.IndexOf(Environment.GetCommandLineArgs(), "/console") > 0)
            {
                RunInteractive(services);
            }
            else
            {
                ServiceBase.Run(services);
            }
        }

        /// <summary>
        /// Debug run as console application
        /// </summary>
        /// <param name="services"></param>
        private static void RunInteractive(ServiceBase[] services)
        {
            CustomLogger.TraceInfo("Services running in interactive mode.");

            // OnStart and OnStop are protected on ServiceBase, so they are reached through
            // reflection with NonPublic binding; each service gets an empty argument array.
            System.Reflection.MethodInfo onStartMethod = typeof(ServiceBase).GetMethod("OnStart",
                System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.NonPublic);

            foreach (ServiceBase service in services)
            {
                CustomLogger.TraceInfo($"Starting service: {service.ServiceName} ...");
                onStartMethod.Invoke(service, new object[] { new string[] { } });
            }

            Console.WriteLine();
            Console.WriteLine("Press any key to stop the process.");
            // Blocks until a key is pressed, keeping the services running until then.
            Console.ReadKey();
            Console.WriteLine();

            System.Reflection.MethodInfo onStopMethod = typeof(ServiceBase).GetMethod("OnStop",
                System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.NonPublic);

            foreach (ServiceBase service in services)
            {
                CustomLogger.TraceInfo($"Stopping service: {service.ServiceName} ...");
                // OnStop takes no parameters, hence the null argument list.
                onStopMethod.Invoke(service, null);
            }

            CustomLogger.TraceInfo("All services stopped.");
        }
    }
}
