/*
 * Entry point that sets logging and locking flags from command-line switches, runs one
 * SyncExecutor pass and returns its SyncError as the exit code. A watchdog task on its own
 * long-running thread ends the process with exit code 1 if the run does not finish within
 * MaxSyncTimeInMinutes.
 */
namespace Obrotro.Wem.DBSync.Client.Agent
{
    using System;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Principal;
    using System.Threading.Tasks;
    using Obrotro.Wem.DBSync.Common;
    using Obrotro.Wem.DBSync.Common.Logging;
    using Dravenor.Common.Data;
    using Dravenor.Vuem.Common.Libraries;

    /// <summary>Main program.</summary>
    internal class Program
    {
        private const int MaxSyncTimeInMinutes = 15;

        /// <summary>Command-Line interface.</summary>
        /// <param name="args">Command-line switches.</param>
        /// <returns>Exit value.</returns>
        private static int Main(string[] args)
        {
            // Stays UnknownError if SyncExecutor throws, since the catch below only logs.
            var ret = SyncError.UnknownError;

            if (args.Any(arg => string.Equals(arg, "-verbose", StringComparison.InvariantCultureIgnoreCase)))
            {
                Options.Verbose = true;
            }

            if (args.Any(arg => string.Equals(arg, "-nolock", StringComparison.InvariantCultureIgnoreCase)))
            {
                Options.NoGlobalLock = true;
            }

            if (args.Any(arg => string.Equals(arg, "-noencodedlog", StringComparison.InvariantCultureIgnoreCase)))
            {
                ConsoleLogger.EncodeOutput = false;
            }

            // startEvent makes Main wait until the watchdog is running, so the timeout window
            // starts before the sync does; stopEvent releases the watchdog when the run ends.
            using (var startEvent = new System.Threading.ManualResetEventSlim(false))
            using (var stopEvent = new System.Threading.ManualResetEventSlim(false))
            {
                var guardTask = Task.Factory.StartNew(
                    () =>
                    {
                        startEvent.Set();

                        if (!stopEvent.Wait(TimeSpan.FromMinutes(MaxSyncTimeInMinutes)))
                        {
                            // Ends the whole process from the watchdog thread without Main ever
                            // returning its code.
                            Environment.Exit(1);
                        }

                        return;
                    },
                    TaskCreationOptions.LongRunning);

                startEvent.Wait();

                try
                {
                    var executor = new SyncExecutor();

                    ret = executor.Run();
                }
                catch (Exception e)
                {
                    ConsoleLogger.Log(LogLevel.Error, e, nameof(Main));
                }

                // Set after the try/catch so the watchdog is released whether the run returned or
                // threw. It is then awaited so it finishes before the events are disposed.
                stopEvent.Set();

                guardTask.Wait();
            }

            return (int)ret;
        }
    }
}
