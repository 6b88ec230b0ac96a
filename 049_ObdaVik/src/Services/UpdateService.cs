/*
 * Checks for, downloads and launches client updates with NetSparkle, reporting progress and
 * completion through two events. Construction reads registry overrides, routes NetSparkle's log
 * messages into Serilog and starts a daily cleanup of installer packages and update logs.
 * StartUpdate rejects a second update through the updateInProgress flag, rebuilds the NetSparkle
 * instance for the chosen canary version and, if an update exists, starts the download. The
 * download-completed handler launches the installer in the client's session, raises
 * InstallCompleteEvent and clears the flag. Dispose cancels the cleanup loop and disposes the
 * current NetSparkle instance.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Net;
using System.Text;
using ObdaVik.Enums;
using ObdaVik.Helpers;
using ObdaVik.Logger;
using ShareFile.Client.Core.Extensions;
using ShareFile.Client.Core.Services.Analytics;
using ShareFile.Client.Windows.Cbfs.Helpers;
using ShareFile.Client.Windows.NetSparkle;
using Threads = System.Threading.Tasks;
using Serilog;
using System.Threading;

namespace ObdaVik.Services
{
    public class UpdateService : IUpdateService, IDisposable
    {
        private const string LogPrefix = "[UpdateService]";

        private readonly ILogger logger;
        private readonly ILoggerSettings loggerSettings;
        private readonly IUpdateServiceRegistryWrapper registryHelper;
        private readonly IVersionHelper versionHelper;
        private readonly IFileSystem fileSystem;
        private readonly IProcessService processService;
        private readonly ICleanUpService cleanUpService;
        private readonly INetSparkleFactory netSparkleFactory;
        /// <summary>
        /// Cancelled only in Dispose, where it stops the background cleanup loop.
        /// </summary>
        private readonly CancellationTokenSource cts = new CancellationTokenSource();

        private INetSparkle netSparkle;
        /// <summary>
        /// Set from the registry when a value is present, and then used in place of the version
        /// each request passes in.
        /// </summary>
        private Version canaryVersionOverride;
        private bool disableDsaCheck;
        /// <summary>
        /// The update check in StartUpdate fills this and InstallUpdate reads it, so InstallUpdate
        /// may only run after a successful check.
        /// </summary>
        private NetSparkleAppCastItem appCastItem;
        private bool disposedValue;
        /// <summary>
        /// True from the start of StartUpdate until the update finishes or fails, or until the
        /// check finds nothing. A second StartUpdate call during that time is refused.
        /// </summary>
        private bool updateInProgress;
        /// <summary>
        /// Stored for each update so the download-completed handler knows which session to launch
        /// the installer in.
        /// </summary>
        private uint clientSessionId;

        private string appCastUrl = "http://downloads.example/client/updates.xml";

        public event EventHandler<int> DownloadProgressChangedEvent;
        public event EventHandler<InstallCompleteEventArgs> InstallCompleteEvent;

        public UpdateService(
            ILogger logger,
            ILoggerSettings loggerSettings,
            IUpdateServiceRegistryWrapper registryHelper,
            IVersionHelper versionHelper,
            IFileSystem fileSystem,
            IProcessService processService,
            ICleanUpService cleanUpService,
            INetSparkleFactory netSparkleFactory)
        {
            this.logger = logger;
            this.loggerSettings = loggerSettings;
            this.registryHelper = registryHelper;
            this.versionHelper = versionHelper;
            this.fileSystem = fileSystem;
            this.processService = processService;
            this.cleanUpService = cleanUpService;
            this.netSparkleFactory = netSparkleFactory;

            // Registry overrides are read here, before anything uses appCastUrl, the DSA flag or
            // the canary override.
            InitRegistryOverrideSettings();
            NetSparkleLogging.LogEvent += NetSparkleLogging_LogEvent;
            StartBackgroundCleanUp(cts.Token).Forget();
        }

        public StartUpdateResult StartUpdate(Version canaryVersion, uint clientSessionId)
        {
            if (updateInProgress)
            {
                logger.Warning($"{LogPrefix} Update already in progress, not starting new update.");
                return StartUpdateResult.UpdateInProgress;
            }

            updateInProgress = true;

            try
            {
                // The registry override wins over the caller's version when it is set. Example: a
                // request for canary 3.2 while the registry holds 3.0 configures NetSparkle with
                // 3.0.
                InitNetSparkle(canaryVersionOverride ?? canaryVersion);

                if (!netSparkle.IsUpdateRequired(out appCastItem))
                {
                    logger.Warning($"{LogPrefix} No update found");
                    updateInProgress = false;
                    return StartUpdateResult.NoUpdateAvailable;
                }
            }
            catch
            {
                // Any exception from building NetSparkle or checking for updates clears the flag
                // before it is rethrown, so a later request can try again.
                updateInProgress = false;
                throw;
            }

            this.clientSessionId = clientSessionId;

            // Started is returned even when the download throws at once. In that case
            // InstallCompleteEvent has already been raised with the error.
            InstallUpdate();

            return StartUpdateResult.Started;
        }

        /// <summary>
        /// Runs on the thread pool once at construction and then once a day until Dispose cancels
        /// the token. Cancellation surfaces from Delay as OperationCanceledException and ends the
        /// task quietly. Any other exception is logged and also ends the loop for the rest of the
        /// service's life.
        /// </summary>
        private Threads.Task StartBackgroundCleanUp(CancellationToken ct)
        {
            return Threads.Task.Run(async () =>
            {
                try
                {
                    while (!ct.IsCancellationRequested)
                    {
                        // The log file path is built only to get its folder, the UpdateLogs
                        // folder, possibly in short form.
                        var logFolderPath = Path.GetDirectoryName(BuildLogFilePath());
                        var logFolder = fileSystem.DirectoryInfo.FromDirectoryName(logFolderPath);
                        cleanUpService.CleanInstallerPackages(GetInstallerDirectory());
                        cleanUpService.CleanInstallerLogs(logFolder);
                        await Threads.Task.Delay(TimeSpan.FromDays(1), ct);
                    }
                }
                catch (OperationCanceledException)
                {
                    // Design as if Dispose is being called
                    // Ignore and allow to clean itself up
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Caught exception during cleanup task");
                }
            });
        }

        /// <summary>
        /// Disposes any previous instance, then configures a new one with the current feed URL,
        /// canary limit, installer folder and system proxy. The DSA signature check is required
        /// unless the registry turned it off, and the app is not restarted after the update.
        /// </summary>
        private void InitNetSparkle(Version canaryVersion)
        {
            netSparkle?.Dispose();

            var dotNetVersion = versionHelper.DotNetVersion;

            var config = new NetSparkleConfiguration(appCastUrl, null, null)
            {
                CanaryMaxVersion = canaryVersion,
                RestartAppAfterUpdate = false,
                RequireDsaSignatureCheck = !disableDsaCheck,
                DsaPublicKeyPath =
                    "ShareFile.Client.Windows.Ui.Resources.NetSparkle_DSA.pub",
                InstallerDirectory = GetInstallerDirectory().FullName,
                EnableSilentMode = false,
                WebProxy = WebRequest.GetSystemWebProxy(),
                DotNetVersion = NameAttribute.ReadName(dotNetVersion, dotNetVersion.ToString())
            };

            netSparkle = netSparkleFactory.CreatInstance(config);
        }

        /// <summary>
        /// Resolves the Updates folder under the temp path and creates it if it does not exist.
        /// Both the NetSparkle configuration and the cleanup loop use this folder.
        /// </summary>
        private IDirectoryInfo GetInstallerDirectory()
        {
            var path = Path.Combine(fileSystem.Path.GetTempPath(), "Obrotro", "Obrotro Files", @"Updates");
            var updateFolder = fileSystem.DirectoryInfo.FromDirectoryName(path);

            if (updateFolder.Exists) return updateFolder;

            updateFolder.Create();

            return updateFolder;
        }

        /// <summary>
        /// Translates NetSparkle's log levels one to one onto Serilog levels, with Trace becoming
        /// Verbose. Null arguments and unknown levels are dropped.
        /// </summary>
        private void NetSparkleLogging_LogEvent(object sender, NetSparkleLoggingEventArgs e)
        {
            if (e == null) return;

            switch (e.Level)
            {
                case NetSparkleLogging.LogLevel.Fatal:
                    logger.Fatal(e.Exception, $"{LogPrefix} {e.Message}");
                    break;
                case NetSparkleLogging.LogLevel.Error:
                    logger.Error(e.Exception, $"{LogPrefix} {e.Message}");
                    break;
                case NetSparkleLogging.LogLevel.Warn:
                    logger.Warning(e.Exception, $"{LogPrefix} {e.Message}");
                    break;
                case NetSparkleLogging.LogLevel.Info:
                    logger.Information(e.Exception, $"{LogPrefix} {e.Message}");
                    break;
                case NetSparkleLogging.LogLevel.Debug:
                    logger.Debug(e.Exception, $"{LogPrefix} {e.Message}");
                    break;
                case NetSparkleLogging.LogLevel.Trace:
                    logger.Verbose(e.Exception, $"{LogPrefix} {e.Message}");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Names the file from the local time to the second, in the form yyyy-MM-dd_HH-mm-ss.
        /// GetShortPathName converts the folder to its short form, and that form is used only when
        /// the call returns a nonzero length; a zero return, as on failure, keeps the long path.
        /// </summary>
        private string BuildLogFilePath()
        {
            var logFileName = $"CFWindowsUpdated_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.log";
            var logFolderPath = Path.Combine(loggerSettings.LogFolder, @"UpdateLogs");

            StringBuilder sb = new StringBuilder(500);
            int shortPathLength = NativeMethods.GetShortPathName(logFolderPath, sb, 500);
            if (shortPathLength > 500)
            {
                sb.EnsureCapacity(shortPathLength);
                shortPathLength = NativeMethods.GetShortPathName(logFolderPath, sb, 500);
            }
            if (shortPathLength > 0)
            {
                logFolderPath = sb.ToString();
            }
            return Path.Combine(logFolderPath, logFileName);
        }

        /// <summary>
        /// Each override is optional: a false DSA flag, an empty URL or a null version leaves the
        /// default in place. An exception while reading is logged, and any setting not yet read at
        /// that point keeps its default.
        /// </summary>
        private void InitRegistryOverrideSettings()
        {
            try
            {
                disableDsaCheck = registryHelper.IsDsaSignatureCheckDisabled();
                if (disableDsaCheck)
                {
                    logger.Debug($"{LogPrefix} DSA signature check is disabled via registry setting.");
                }

                var registryAppCastUrl = registryHelper.GetAppCastUrl();
                if (!string.IsNullOrEmpty(registryAppCastUrl))
                {
                    appCastUrl = registryAppCastUrl;
                    logger.Debug($"{LogPrefix} Using override AppCast URL from registry: {appCastUrl}");
                }

                var registryCanaryMaxVersion = registryHelper.GetMaxCanaryVersion();
                if (registryCanaryMaxVersion != null)
                {
                    canaryVersionOverride = registryCanaryMaxVersion;
                    logger.Debug($"{LogPrefix} Using override canary version from registry: {canaryVersionOverride}");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"{LogPrefix} exception trying to read registry configuration");
            }
        }

        /// <summary>
        /// Subscribes to the new NetSparkle instance's progress and completion events, forwarding
        /// progress as a plain percentage, and then starts the download. A failure thrown by
        /// DownloadInstaller clears the flag and raises InstallCompleteEvent with the exception.
        /// </summary>
        private void InstallUpdate()
        {
            logger.Information($"{LogPrefix} Downloading update installation package");
            netSparkle.AddDownloadProgressChangedEventHandler((sender, args) => { DownloadProgressChangedEvent?.Invoke(sender, args.ProgressPercentage); });
            netSparkle.AddDownloadCompletedEventHandler(Sparkle_DownloadCompletedEvent);

            try
            {
                netSparkle.DownloadInstaller(appCastItem);
            }
            catch (Exception ex)
            {
                logger.Warning(ex, $"{LogPrefix} Error downloading update installation package");
                updateInProgress = false;
                InstallCompleteEvent?.Invoke(this, new InstallCompleteEventArgs(false, ex));
            }
        }

        /// <summary>
        /// On success the installer is launched in the stored client session, and success is
        /// reported once CreateProcessInSession returns without throwing. Launch failures and
        /// download failures are both reported as unsuccessful, with their exception. The flag is
        /// cleared on every path through this handler.
        /// </summary>
        private void Sparkle_DownloadCompletedEvent(object sender, DownloadCompletedEventArgs e)
        {
            if (e.Success)
            {
                logger.Information($"{LogPrefix} Successfully downloaded installer: {e.InstallerTempPath}");
                try
                {
                    logger.Information($"{LogPrefix} Installing update, path to installer: {e.InstallerTempPath}");

                    string commandLine = GetCommandLine(e.InstallerTempPath);
                    logger.Debug($"{LogPrefix} Launching process in session {clientSessionId}: {commandLine}");

                    processService.CreateProcessInSession(clientSessionId, commandLine);

                    InstallCompleteEvent?.Invoke(this, InstallCompleteEventArgs.Successful);
                }
                catch (Exception installError)
                {
                    logger.Error(installError, $"{LogPrefix} Exception thrown during installation");
                    InstallCompleteEventArgs installCompleteEventArgs = new InstallCompleteEventArgs(false, installError);
                    InstallCompleteEvent?.Invoke(this, installCompleteEventArgs);
                }
            }
            else
            {
                logger.Warning(e.Exception, $"{LogPrefix} Error downloading auto-update installer");
                InstallCompleteEventArgs installCompleteEventArgs = new InstallCompleteEventArgs(false, e.Exception);
                InstallCompleteEvent?.Invoke(this, installCompleteEventArgs);
            }

            updateInProgress = false;
        }

        /// <summary>
        /// Chooses installer switches by extension, ignoring case. An .exe gets /norestart and /log
        /// with a new log path, an .msi gets /l*v to write a verbose log to that path, and any
        /// other file is only quoted. Example: C:\T\a.MSI yields the quoted path, then /l*v, then
        /// the quoted log path.
        /// </summary>
        private string GetCommandLine(string installerPath)
        {
            if (installerPath.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                return $"\"{installerPath}\" /norestart /log \"{BuildLogFilePath()}\"";
            }

            if (installerPath.EndsWith(".msi", StringComparison.OrdinalIgnoreCase))
            {
                return $"\"{installerPath}\" /l*v \"{BuildLogFilePath()}\"";
            }

            return $"\"{installerPath}\"";
        }

        /// <summary>
        /// Guarded by disposedValue, so a second call does nothing. Cancelling cts stops the
        /// cleanup loop at its next delay.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    netSparkle?.Dispose();
                    cts.Cancel();
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Implemented explicitly, so callers must hold the object as IDisposable to dispose it.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Carries the outcome of one update attempt. Exception holds the error for failures where one
    /// was supplied.
    /// </summary>
    public class InstallCompleteEventArgs : EventArgs
    {
        /// <summary>
        /// Shared instance raised for every successful install.
        /// </summary>
        public static readonly InstallCompleteEventArgs Successful = new InstallCompleteEventArgs(true);

        public readonly bool Success;
        public readonly Exception Exception;

        public InstallCompleteEventArgs(bool success, Exception exception = null)
        {
            Success = success;
            Exception = exception;
        }
    }
}
