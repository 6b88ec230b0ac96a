/*
 * Starts or stops a named Windows service through ServiceController and waits until the service
 * reports the target state, checking once per second and logging each check. A service already in
 * the target state is left alone. Any command other than Start or Stop is logged and rejected with
 * ArgumentException.
 */
namespace Obrotro.VirtApp.Studio.PowerShellManager
{
    using System;
    using System.Globalization;
    using System.ServiceProcess;
    using System.Threading;

    /// <summary>
    /// Service functions is static class. Has wrapper methods for service
    /// controller APIs
    /// </summary>
    public static class ServiceFunctions
    {
        /// <summary>
        /// Controls the specific service - maybe one of 
        /// Start and  Stop.
        /// </summary>
        /// <param name="serviceName">
        /// Name of the service.
        /// </param>
        /// <param name="command">
        /// Command to be sent to control the service.
        /// </param>
        public static void ControlService(string serviceName, ServiceCommands command)
        {
            // Blocks the calling thread until the service reaches the requested state. There is no
            // timeout, so a service that never gets there keeps this loop polling; a service that
            // falls back to Stopped while starting ends the wait with an exception.
            Logger.LogEntry("ControlService");
            try
            {
                Logger.LogMessage(
                    string.Format(
                    CultureInfo.InvariantCulture,
                    "The service name passed is {0}",
                    serviceName),
                    "ControlService");

                // The controller is disposed on every exit. The constructor does not check that
                // the service exists, so an unknown name only fails once Status is first read.
                using (var scControlServ = new ServiceController(serviceName))
                {
                    switch (command)
                    {
                        case ServiceCommands.Start:
                            // Only Running counts as started; any other state, including a pending
                            // one, leads to a Start call.
                            if (scControlServ.Status == ServiceControllerStatus.Running)
                            {
                                Logger.LogMessage("The service is already Running.", "ControlService");
                            }
                            else
                            {
                                scControlServ.Start();
                                // ServiceController caches Status until Refresh is called, so the
                                // Refresh inside the loop is what lets it observe progress;
                                // without it the loop would never end.
                                while (scControlServ.Status != ServiceControllerStatus.Running)
                                {
                                    // Each pass sleeps before refreshing, so the wait grows in
                                    // one-second steps; a start taking 2.5 seconds is seen after
                                    // the third sleep.
                                    Thread.Sleep(1000);
                                    Logger.LogMessage(
                                        "Slept for 1 second waiting for service to Start",
                                        "ControlService");
                                    scControlServ.Refresh();
                                    Logger.LogMessage(
                                        string.Format(
                                        CultureInfo.InvariantCulture,
                                        "Current SC status is {0}",
                                        scControlServ.Status.ToString()),
                                        "ControlService");
                                    if (scControlServ.Status == ServiceControllerStatus.Stopped)
                                    {
                                        string failMsg = "The service stopped before reaching the Running state.";
                                        Logger.LogError(failMsg, null, "ControlService", null);
                                        // The exception is thrown inside the using and the try, so
                                        // the controller is still disposed and the exit is still
                                        // logged.
                                        throw new InvalidOperationException(failMsg);
                                    }
                                }
                            }

                            break;
                        case ServiceCommands.Stop:
                            // Only Stopped counts as stopped; a service in StopPending still gets
                            // a Stop call.
                            if (scControlServ.Status == ServiceControllerStatus.Stopped)
                            {
                                Logger.LogMessage("The service is already Stopped.", "ControlService");
                            }
                            else
                            {
                                scControlServ.Stop();
                                // This loop has no counterpart to the Stopped check in the start
                                // branch: it ends only when Stopped is reported or Refresh throws.
                                while (scControlServ.Status != ServiceControllerStatus.Stopped)
                                {
                                    Thread.Sleep(1000);
                                    Logger.LogMessage(
                                        "Slept for 1 second waiting for service to Stop",
                                        "ControlService");
                                    scControlServ.Refresh();
                                    Logger.LogMessage(
                                        string.Format(
                                        CultureInfo.InvariantCulture,
                                        "Current SC status is {0}",
                                        scControlServ.Status.ToString()),
                                        "ControlService");
                                }
                            }

                            break;
                        // Reached for any other ServiceCommands member or any integer cast to the
                        // enum.
                        default:
                            string msg = "Invalid command passed to service. Only Start and Stop are supported";
                            Logger.LogError(msg, null, "ControlService", null);
                            throw new ArgumentException(msg);
                    }
                }
            }
            finally
            {
                // Runs after the using block has disposed the controller, on success and on every
                // throw.
                Logger.LogExit("ControlService");
            }
        }
    }
}
