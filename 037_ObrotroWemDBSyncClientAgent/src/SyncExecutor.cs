/*
 * Runs one sync attempt from start to end. It checks that the process runs as LocalSystem, reads
 * settings from standard input into Options, applies the cloud-mode TLS settings, and takes a
 * machine-wide named mutex unless -nolock was given. It then runs a SyncTask and releases the
 * mutex. Each failing stage returns its own SyncError before later stages run.
 * ReadSettingsFromConsole must finish before anything reads Options, because the mode, addresses,
 * cache path and key all come from it.
 */
namespace Obrotro.Wem.DBSync.Client.Agent
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;
    using Obrotro.Wem.DBSync.Common;
    using Obrotro.Wem.DBSync.Common.Logging;
    using Dravenor.Common.Data;
    using Dravenor.Vuem.Common.Libraries;

    internal class SyncExecutor
    {
        /// <summary>
        /// The Global prefix places the mutex in the machine-wide namespace, so runs in different
        /// sessions exclude each other.
        /// </summary>
        private const string AgentSyncLockName = "Global\\WEMAGENTSYNC-9DD254B9-66C7-4F91-BEC6-D4B5BE3ECBDA";

        public SyncError Run()
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                bool isLocalSystem = false;

                // Only the LocalSystem account may run the sync; any other identity gets
                // AccessDenied before any input is read.
                if (identity.User.IsWellKnown(WellKnownSidType.LocalSystemSid))
                {
                    isLocalSystem = true;
                }

                if (!isLocalSystem)
                {
                    ConsoleLogger.Log(LogLevel.Error, "Access denied.", nameof(this.Run));
                    return SyncError.AccessDenied;
                }
            }

            ConsoleLogger.Log(LogLevel.Progress, "Obrotro WEM Agent Cache Synchronization Client", nameof(this.Run));
            ConsoleLogger.Log(LogLevel.Progress, "Version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString(), nameof(this.Run));

            try
            {
                // Any exception while reading or checking input, including a required key that is
                // absent, ends the run with InvalidInputOption.
                this.ReadSettingsFromConsole();
            }
            catch (Exception e)
            {
                ConsoleLogger.Log(LogLevel.Error, e, nameof(this.Run));

                return SyncError.InvalidInputOption;
            }

            if (Options.Cloud)
            {
                if (VuemValues.IsSSLDisabled)
                {
                    this.DisableSSLCertCheck();
                }

                // Setting SecurityProtocol replaces the process-wide protocol set with TLS 1.2
                // alone.
                if (!VuemValues.AllowOldProtocols)
                {
                    this.AllowTLS12Only();
                }
                else
                {
                    ConsoleLogger.Log(LogLevel.Warning, "Allow old TLS/SSL protocols.", nameof(this.Run));
                }
            }

#pragma warning disable SA1312
            // Created without initial ownership; this thread owns it only once WaitOne succeeds
            // below.
            var @lock = new Mutex(false, AgentSyncLockName);
#pragma warning restore SA1312
            bool lockTaken = false;

            if (Options.NoGlobalLock)
            {
                ConsoleLogger.Log(LogLevel.Warning, "Global lock is disabled.", nameof(this.Run));
            }
            else
            {
                bool acquired;

                try
                {
                    // A zero timeout makes this a non-blocking attempt, so while another run holds
                    // the mutex this one returns at once instead of waiting.
                    acquired = @lock.WaitOne(0);
                }
                catch (AbandonedMutexException)
                {
                    // AbandonedMutexException still gives this thread ownership of the mutex, so
                    // it counts as acquired.
                    acquired = true;
                }

                if (!acquired)
                {
                    ConsoleLogger.Log(LogLevel.Warning, "Cannot sync agent cache. Another sync task is in progress.", nameof(this.Run));
                    return SyncError.AnotherTaskInProgress;
                }

                lockTaken = true;
            }

            try
            {
                using (var worker = new SyncTask())
                {
                    return worker.Run();
                }
            }
            finally
            {
                // Released only when this thread took it, because ReleaseMutex throws on a mutex
                // it does not own; the finally also runs if SyncTask throws.
                if (lockTaken)
                {
                    @lock.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Reads key=value lines until a blank line or the end of input, and every value is Base64
        /// of UTF-8 text. For example, the line Cloud=MQ== stores Cloud as 1.
        /// </summary>
        private void ReadSettingsFromConsole()
        {
            while (true)
            {
                var input = Console.ReadLine();

                // Console.ReadLine returns null at the end of input, and that also ends the loop
                // here.
                if (string.IsNullOrWhiteSpace(input))
                {
                    break;
                }

                input = input.Trim();

                var i = input.IndexOf('=');

                // The check i >= 1 needs at least one character before '=', so lines with no '='
                // or a leading '=' are skipped.
                if (i >= 1)
                {
                    var key = input.Substring(0, i).Trim();
                    var value = input.Substring(i + 1).Trim();

                    if (!string.IsNullOrWhiteSpace(key))
                    {
                        try
                        {
                            // A value that is not valid Base64 is dropped without notice, and any
                            // earlier value for that key stays in place.
                            var decodedValue = Encoding.UTF8.GetString(Convert.FromBase64String(value));

                            Options.InputOptions[key] = decodedValue;
                        }
                        catch
                        {
                        }
                    }
                }

            }

            // Alias mapping runs after every line has been read and before the indexer lookups
            // below, which throw for keys that are absent.
            Options.ReadHostOptionNames();

            // Cloud is required, and any value other than 0 selects cloud mode.
            Options.Cloud = Options.InputOptions["Cloud"] != "0";

            if (Options.Cloud)
            {
                if (Options.InputOptions.TryGetValue("ServiceKeyAuth", out string serviceKeyAuth))
                {
                    // Non-numeric text throws and fails the input, but a number outside the
                    // handled modes is accepted here and only rejected when the cloud connection
                    // is opened.
                    Options.ServiceKeyAuth = (ServiceKeyAuthMode)Convert.ToInt32(serviceKeyAuth);
                }

                if (Options.ServiceKeyAuth == ServiceKeyAuthMode.ConnectorSTSAuth)
                {
                    // For example, Connectors of host1, ,host2 yields host1 and host2, because the
                    // blank entry fails IsValidAddress.
                    Options.AvailableConnectors = Options.InputOptions["Connectors"].Split(',').Select(c => (c ?? string.Empty).Trim()).Where(a => Options.IsValidAddress(a)).ToArray();

                    if (!Options.AvailableConnectors.Any())
                    {
                        throw new ArgumentException("No available cloud connector.");
                    }

                    if (Options.Verbose)
                    {
                        ConsoleLogger.Log(LogLevel.Info, "Using cloud connector(s):", nameof(this.ReadSettingsFromConsole));

                        foreach (var c in Options.AvailableConnectors)
                        {
                            ConsoleLogger.Log(LogLevel.Info, c, nameof(this.ReadSettingsFromConsole));
                        }
                    }
                }

                // The proxy is read only in cloud mode, and a blank value leaves
                // Options.ProxyAddress null.
                if (Options.InputOptions.TryGetValue("ProxyAddress", out string proxyAddress) && !string.IsNullOrWhiteSpace(proxyAddress))
                {
                    Options.ProxyAddress = proxyAddress;
                }
            }
            else
            {
                // On-premises, Server and SyncPort are both required and checked, and the port is
                // stored as the parsed number.
                var server = Options.InputOptions["Server"];

                if (!Options.IsValidAddress(server))
                {
                    throw new ArgumentException("Invalid infrastructure service address: " + server);
                }

                var syncPort = Options.InputOptions["SyncPort"];

                if (!Options.IsValidPort(syncPort, out int parsedPort))
                {
                    throw new ArgumentException("Invalid agent cache sync service port: " + syncPort);
                }

                if (Options.Verbose)
                {
                    ConsoleLogger.Log(LogLevel.Info, "Infrastructure service address: " + server, nameof(this.ReadSettingsFromConsole));

                    ConsoleLogger.Log(LogLevel.Info, $"Agent cache sync service port: {parsedPort}", nameof(this.ReadSettingsFromConsole));
                }

                Options.Server = server;
                Options.SyncPort = parsedPort;
            }

            var cachePath = Options.InputOptions["CachePath"];

            if (string.IsNullOrWhiteSpace(cachePath))
            {
                throw new ArgumentException("Invalid cache file path.");
            }

            try
            {
                // Stored as an absolute path, with relative input resolved against the current
                // directory; anything Path.GetFullPath or FileInfo rejects becomes an
                // ArgumentException.
                Options.CachePath = new FileInfo(Path.GetFullPath(cachePath.Trim())).FullName;
            }
            catch
            {
                throw new ArgumentException("Invalid cache file path: " + cachePath);
            }

            var cacheKey = Options.InputOptions["CacheKey"];

            // The key is required and is stored exactly as sent, without trimming.
            if (string.IsNullOrWhiteSpace(cacheKey))
            {
                throw new ArgumentException("Invalid agent cache database key.");
            }

            Options.CacheKey = cacheKey;

            if (Options.InputOptions.TryGetValue("AgentHardwareId", out string hardwareId) && !string.IsNullOrEmpty(hardwareId))
            {
                Options.AgentHardwareId = hardwareId;
            }

            // A SyncTimeout that is absent, non-numeric or not positive keeps the default of 300.
            if (Options.InputOptions.TryGetValue("SyncTimeout", out string timeoutStr) && int.TryParse(timeoutStr, out int timeout) && timeout > 0)
            {
                Options.SyncTimeout = timeout;
            }
        }

        private void DisableSSLCertCheck()
        {
            ServicePointManager.ServerCertificateValidationCallback +=
                (sender, certificate, chain, sslPolicyErrors) =>
                {
                    ConsoleLogger.Log(LogLevel.Warning, "SSL certificate check disabled.", nameof(this.DisableSSLCertCheck));
                    return true;
                };
        }

        private void AllowTLS12Only()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }
    }
}
