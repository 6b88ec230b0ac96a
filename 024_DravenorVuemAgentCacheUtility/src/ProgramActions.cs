/*
 * Applies the switches parsed from the command line to the local agent host service: an optional
 * settings refresh, then an optional cache synchronization. Both steps are guarded by a one-time
 * readiness check of the service and its cache sync event. Failures are OR-ed into a bit-flag exit
 * code, which is copied to Environment.ExitCode when Main ends: 1 means not ready, 2 sync failed,
 * 4 settings refresh failed and 8 unexpected error. CmdLine must be set before Main is called.
 */
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils.CmdLineHelper;
using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Security.AccessControl;
using System.Threading;

namespace Dravenor.Vuem.AgentCacheUtility
{
    class ProgramActions
    {
        /// <summary>
        /// Passed to each CacheSyncInterfaceClient, so the client's log messages are printed to the
        /// console.
        /// </summary>
        private static readonly ILogger Logger = new StaticLogger();
        private const string AgentHostServiceName = "WemAgentSvc";
        /// <summary>
        /// Seconds a StartPending service is given to reach Running before the readiness check
        /// fails.
        /// </summary>
        private const int AgentHostServiceWaitTimeout = 15;

        /// <summary>
        /// Named in the Global namespace so it can be opened across sessions. The service counts as
        /// ready only once this event is signaled, waiting up to 30 seconds.
        /// </summary>
        private const string AgentCacheSyncInterfaceEventName = @"Global\WEMCacheSyncInterfaceEvent";
        private const int AgentCacheSyncInterfaceWaitTimeout = 30;

        public Arguments CmdLine { get; set; }
        private static bool ReinitializeCache { get; set; } = false;
        /// <summary>
        /// Bit flags OR-ed together so several failures combine: a failed settings refresh (4) plus
        /// a failed sync (2) gives 6.
        /// </summary>
        private static int ExitCode { get; set; }
        private static bool IsDebug { get; set; }

        public void Main()
        {
            try
            {
                // Help takes precedence over every other switch.
                if (!string.IsNullOrEmpty(CmdLine["Help"]))
                {
                    ShowHelp();
                    return;
                }

                bool success = false;

                // A switch counts as given when its long or one-letter name yields a non-empty
                // value. Reinitialize only changes how RefreshCache synchronizes, so given alone
                // it ends in the help text.
                IsDebug = !string.IsNullOrEmpty(CmdLine["Debug"]) || !string.IsNullOrEmpty(CmdLine["D"]);
                ReinitializeCache = !string.IsNullOrEmpty(CmdLine["Reinitialize"]) || !string.IsNullOrEmpty(CmdLine["I"]);

                // Settings are always refreshed before the cache is synchronized, whatever order
                // the switches were typed in, and both can run in one invocation.
                if (!string.IsNullOrEmpty(CmdLine["RefreshSettings"]) || !string.IsNullOrEmpty(CmdLine["S"]))
                {
                    success = true;
                    RefreshAgentHostSettings();
                }

                if (!string.IsNullOrEmpty(CmdLine["RefreshCache"]) || !string.IsNullOrEmpty(CmdLine["R"]))
                {
                    success = true;
                    PopulateAgentCache();
                }

                // success only records that an action was requested; whether it worked is read
                // from ExitCode.
                if (success)
                {
                    if (ExitCode == 0)
                        Console.WriteLine("Operations completed successfully.");
                    else
                        Console.WriteLine("Operations completed with errors.");

                    return;
                }

                // Reached when none of the action switches was given.
                ShowHelp();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Cannot complete requested operations. Error: " + ex.Message + ".");
                // Bit 8 marks an exception that escaped the individual operations.
                ExitCode |= 8;
            }
            finally
            {
                // Runs on every path, including the Help return, so the exit code is 0 when
                // nothing failed.
                Environment.ExitCode = ExitCode;
            }
        }

        public static void ShowHelp()
        {
            Console.WriteLine("AgentCacheUtility.exe [ Switch ]");
            Console.WriteLine("");
            // {0} becomes a newline, putting -Help on its own line and the other switches on the
            // next.
            Console.WriteLine("Available Switches :{0}{0}-Help{0}-RefreshSettings -RefreshCache -Reinitialize -Debug", Environment.NewLine);
        }

        private static void PopulateAgentCache()
        {
            if (!CheckAgentHostService())
                return;

            Console.WriteLine("");
            Console.WriteLine(ReinitializeCache ? "Reinitializing agent local cache..." : "Synchronizing agent local cache...");

            SyncDataAndGetReport();
        }

        private static void RefreshAgentHostSettings()
        {
            if (!CheckAgentHostService())
                return;

            Console.WriteLine("");
            Console.WriteLine("Refreshing agent host settings...");

            RefreshServiceSettings();
        }

        private static bool _agentHostServiceChecked = false;
        private static bool _agentHostServiceReady = false;
        /// <summary>
        /// The check runs once per process, and its answer is cached in the two fields above. When
        /// both operations run, the second reuses the result without waiting again, and a failed
        /// check also skips it. A StartPending service gets up to 15 seconds to reach Running,
        /// while any other non-Running state fails at once.
        /// </summary>
        private static bool CheckAgentHostService()
        {
            try
            {
                if (_agentHostServiceChecked)
                    return _agentHostServiceReady;

                using (var agentService = new ServiceController(AgentHostServiceName))
                {
                    if (agentService.Status == ServiceControllerStatus.StartPending)
                        agentService.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(AgentHostServiceWaitTimeout));

                    if (agentService.Status != ServiceControllerStatus.Running)
                        throw new InvalidOperationException("Obrotro WEM Agent Host Service not started.");
                }

                EventWaitHandle syncReadyEvent = null;
                try
                {
                    // OpenExisting throws if the service has not created the event, and the catch
                    // counts that as not ready. Only Synchronize rights are requested because the
                    // handle is used just for waiting.
                    syncReadyEvent = EventWaitHandle.OpenExisting(AgentCacheSyncInterfaceEventName, EventWaitHandleRights.Synchronize);

                    if (!syncReadyEvent.WaitOne(TimeSpan.FromSeconds(AgentCacheSyncInterfaceWaitTimeout)))
                        throw new System.TimeoutException("A timeout occurred while waiting for Obrotro WEM Agent Host Service to become ready.");
                }
                finally
                {
                    if (syncReadyEvent != null)
                    {
                        // The handle is closed whether the wait succeeded, timed out or threw.
                        syncReadyEvent.Close();
                        syncReadyEvent = null;
                    }
                }

                _agentHostServiceReady = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Obrotro WEM Agent Host Service is not ready. Error: " + ex.Message);
                Console.WriteLine();
                // Bit 1 marks an unready service. The failure is cached too, so later calls return
                // false without printing again.
                ExitCode |= 1;
                _agentHostServiceReady = false;
            }
            _agentHostServiceChecked = true;
            return _agentHostServiceReady;
        }

        /// <summary>
        /// Asks the service through CacheSyncInterfaceClient to reload its settings and builds an
        /// outcome line, adding the service's summary on a new line when one came back. The finally
        /// block always shows the report and sets bit 4 on a false result or an exception.
        /// </summary>
        private static void RefreshServiceSettings()
        {
            string report = "";
            var result = false;
            try
            {
                var agentCacheSyncClient = new CacheSyncInterfaceClient(Logger);
                agentCacheSyncClient.Open();
                result = agentCacheSyncClient.RefreshAgentServiceSettings(out var partialReport);
                agentCacheSyncClient.Close();

                report = result ? "Agent host settings refreshed successfully." : "Failed to refresh agent host settings.";
                if (!string.IsNullOrWhiteSpace(partialReport))
                    report += Environment.NewLine + "Summary: " + partialReport;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                result = false;
                report = "An error occurred while refreshing agent host settings. Please check agent host service log for more details.";
            }
            finally
            {
                DisplayReport(report);
                if (!result) ExitCode |= 4;
            }
        }

        /// <summary>
        /// A failed sync sets bit 2, and the report is always shown because SyncData assigns it on
        /// every path.
        /// </summary>
        private static void SyncDataAndGetReport()
        {
            if (!SyncData(out var report))
                ExitCode |= 2;

            DisplayReport(report);
        }

        private static void DisplayReport(string report)
        {
            Console.WriteLine("");
            Console.WriteLine(report);
            Console.WriteLine("");
        }

        /// <summary>
        /// Synchronizes through a new client, with full reinitialization when -Reinitialize was
        /// given, and returns the service's result. The summary gets a fixed success or failure
        /// line plus the service's report. Exceptions are printed and turned into false with a
        /// generic message instead of propagating.
        /// </summary>
        private static bool SyncData(out string syncSummary)
        {
            try
            {
                var agentCacheSyncClient = new CacheSyncInterfaceClient(Logger);
                agentCacheSyncClient.Open();
                var result = agentCacheSyncClient.SynchronizeAndGetReport(out var report, ReinitializeCache);
                agentCacheSyncClient.Close();

                syncSummary = result ? "Agent local cache synchronized successfully." : "Failed to synchronize agent local cache. Please check agent host service log for more details.";
                if (!string.IsNullOrWhiteSpace(report))
                    syncSummary += Environment.NewLine + "Summary: " + report;

                return result;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                syncSummary = "An error occurred while synchronizing agent local cache. Please check agent host service log for more details.";
                return false;
            }
        }

        /// <summary>
        /// Directory of the running assembly, taken from its CodeBase URI. The path is unescaped
        /// first so encoded characters such as %20 become spaces.
        /// </summary>
        internal static string AssemblyDirectory
        {
            get
            {
                var codeBase = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(codeBase.Path));
            }
        }
    }
}
