using System;

namespace ShareFile.Client.Windows.NetSparkle
{
    public class DownloadCompletedEventArgs : EventArgs
    {
        public bool Success { get; }

        /// <summary>
        /// Where the downloaded installer was saved; null when the download failed.
        /// </summary>
        public string InstallerTempPath { get; }

        public Exception Exception { get; }

        public DownloadCompletedEventArgs(bool success, string installerTempPath, Exception exception = null)
        {
            Success = success;
            InstallerTempPath = installerTempPath;
            Exception = exception;
        }
    }
}
