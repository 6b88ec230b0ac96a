using System;
using ObdaVik.Enums;
using ShareFile.Client.Windows.NetSparkle;

namespace ObdaVik.Services
{
    /// <summary>
    /// Service that provides canary auto-update capabilities.
    /// </summary>
    public interface IUpdateService : IDisposable
    {
        /// <summary>
        /// Event to receive notifications when Installer is being downloaded.
        /// </summary>
        event EventHandler<int> DownloadProgressChangedEvent;
        /// <summary>
        /// Event to receive notifications when install is complete.
        /// </summary>
        event EventHandler<InstallCompleteEventArgs> InstallCompleteEvent;

        /// <summary>
        /// Starts the upgrade to the canary version.
        /// </summary>
        /// <param name="canaryVersion">Canary version to install.</param>
        /// <param name="clientSessionId">Current client session.</param>
        StartUpdateResult StartUpdate(Version canaryVersion, uint clientSessionId);
    }
}
