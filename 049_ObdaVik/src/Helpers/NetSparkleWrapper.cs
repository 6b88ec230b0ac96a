/*
 * Forwards event subscriptions, the update check and the installer download to one NetSparkle
 * instance built from the given configuration. The wrapper disposes that instance when it is
 * itself disposed.
 */
using System;
using System.Net;
using ShareFile.Client.Windows.NetSparkle;

namespace ObdaVik.Helpers
{
    /// <summary>
    /// Wraps NetSparkle behind the INetSparkle interface, since the original doesn't have an interface.
    /// </summary>
    public class NetSparkleWrapper : INetSparkle
    {
        private readonly ShareFile.Client.Windows.NetSparkle.NetSparkle netSparkle;
        private bool disposedValue;

        public NetSparkleWrapper(NetSparkleConfiguration config)
        {
            netSparkle = new ShareFile.Client.Windows.NetSparkle.NetSparkle(config);
        }

        public void AddDownloadProgressChangedEventHandler(EventHandler<DownloadProgressChangedEventArgs> eventHandler)
        {
            netSparkle.DownloadProgressChangedEvent += eventHandler;
        }

        public void AddDownloadCompletedEventHandler(EventHandler<DownloadCompletedEventArgs> eventHandler)
        {
            netSparkle.DownloadCompletedEvent += eventHandler;
        }

        /// <summary>
        /// Passes the caller's out parameter straight through, so latestVersion holds whatever
        /// NetSparkle sets.
        /// </summary>
        public bool IsUpdateRequired(out NetSparkleAppCastItem latestVersion)
        {
            return netSparkle.IsUpdateRequired(out latestVersion);
        }

        public void DownloadInstaller(NetSparkleAppCastItem latestVersion)
        {
            netSparkle.DownloadInstaller(latestVersion);
        }

        /// <summary>
        /// The disposedValue flag turns repeated Dispose calls into no-ops. The inner instance is
        /// disposed only when disposing is true, which in this class happens only through the
        /// public Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    netSparkle.Dispose();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
