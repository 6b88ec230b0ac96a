/*
 * Wraps update checking and installer downloading, with handlers registered for download progress
 * and completion; IsUpdateRequired hands out through its out parameter the appcast item that
 * DownloadInstaller takes, and instances are disposable.
 */
using System;
using System.Net;
using ShareFile.Client.Windows.NetSparkle;

namespace ObdaVik.Helpers
{
    public interface INetSparkle : IDisposable
    {
        void AddDownloadCompletedEventHandler(EventHandler<ShareFile.Client.Windows.NetSparkle.DownloadCompletedEventArgs> eventHandler);
        void AddDownloadProgressChangedEventHandler(EventHandler<System.Net.DownloadProgressChangedEventArgs> eventHandler);
        void DownloadInstaller(NetSparkleAppCastItem latestVersion);
        bool IsUpdateRequired(out NetSparkleAppCastItem latestVersion);
    }
}
