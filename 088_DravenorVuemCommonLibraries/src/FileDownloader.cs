/*
 * Downloads one file from Url to PathToSave with WebClient and blocks the caller until the
 * transfer completes or Timeout seconds pass. StartDownload prepares the target folder, removes
 * any older copy, starts an asynchronous download and then waits on a semaphore that only the
 * completion handler releases. The handler records success in a shared flag that StartDownload
 * reads once the wait ends. Url and PathToSave must be set before the call.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// Download package.
    /// </summary>
    public class FileDownloader
    {
        /// <summary>
        /// Default timeout in seconds; StartDownload turns 600 into a wait of 600000 milliseconds.
        /// </summary>
        private static readonly int DefaultTimeout = 600;
        private string _url = null;
        private string _pathToSave = null;
        private int _timeout;
        private string _userName = null;
        private string _password = null;
        private bool _isSuccessful = false;
        protected readonly ILogger Logger;

        /// <summary>
        /// Starts with a count of zero, so the wait in StartDownload blocks until the completion
        /// handler releases it. It is disposed when StartDownload ends, so an instance serves a
        /// single download.
        /// </summary>
        private readonly SemaphoreSlim _flag =
               new SemaphoreSlim(0);

        /// <summary>
        /// Contstructor.
        /// </summary>
        /// <param name="logger"></param>
        public FileDownloader(ILogger logger)
        {
            _timeout = DefaultTimeout;
            Logger = logger;
        }

        /// <summary>
        /// Url.
        /// </summary>
        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                _url = value;
            }
        }

        /// <summary>
        /// PathToSave.
        /// </summary>
        public string PathToSave
        {
            get
            {
                return _pathToSave;
            }
            set
            {
                _pathToSave = value;
            }
        }

        /// <summary>
        /// Timeout.
        /// </summary>
        public int Timeout
        {
            get
            {
                return _timeout;
            }
            set
            {
                _timeout = value;
            }
        }

        /// <summary>
        /// UserName.
        /// </summary>
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
            }
        }

        /// <summary>
        /// Password.
        /// </summary>
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
            }
        }

        /// <summary>
        /// Star download.
        /// </summary>
        /// <param name="onProcessChange"></param>
        /// <param name="onFinish"></param>
        /// <returns></returns>
        public bool StartDownload(DownloadProgressChangedEventHandler onProcessChange = null, AsyncCompletedEventHandler onFinish = null)
        {
            try
            {
                //Generate the path.
                Directory.CreateDirectory(Path.GetDirectoryName(PathToSave));

                // Deleting an existing file first means the File.Exists check on the result can
                // only succeed for a file written by this download.
                if (File.Exists(PathToSave))
                {
                    File.Delete(PathToSave);
                }

                using (var wc = new WebClient())
                {
                    var uri = new Uri(_url);
                    // Credentials are attached only when both UserName and Password are non-empty;
                    // otherwise the request goes without them.
                    if (!string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password))
                    {
                        wc.Credentials = new NetworkCredential(UserName, Password);
                    }

                    if (onProcessChange != null)
                    {
                        wc.DownloadProgressChanged += onProcessChange;
                    }

                    if (onFinish != null)
                    {
                        wc.DownloadFileCompleted += onFinish;
                    }

                    // Added after any caller handler, so a supplied onFinish runs before the
                    // success flag is set and the wait is released.
                    wc.DownloadFileCompleted += _onWCDownloadFinished;
                    wc.DownloadFileAsync(uri, PathToSave);

                    // Blocks for at most Timeout * 1000 milliseconds, for example 600 × 1000 with
                    // the default. When the wait times out before the handler has run, the flag is
                    // still false and the call returns false.
                    _flag.Wait(Timeout * 1000);

                    return (_isSuccessful && File.Exists(PathToSave));
                }
            }
            catch(Exception e)
            {
                // Any failure, including a null or unparsable Url or a PathToSave without a folder
                // part, is logged and reported as false.
                Logger.AddEvent(MiscUtils.GetCodePath(), "Uncatched exception when download " + Url + ", Exception: " + e.Message);
                return false;
            }
            finally
            {
                _flag.Dispose();
            }
        }

        private void _onWCDownloadFinished(object sender, AsyncCompletedEventArgs e)
        {
            // A download counts as successful whenever the completed event carries no error.
            if (e.Error != null)
            {
                _isSuccessful = false;
            }
            else
            {
                _isSuccessful = true;
            }

            try
            {
                _flag.Release();
            }
            catch (ObjectDisposedException)
            {
                // StartDownload has already returned after its wait timed out.
            }
        }
    }
}
