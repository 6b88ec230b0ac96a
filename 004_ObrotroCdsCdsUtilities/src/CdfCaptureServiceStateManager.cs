/*
 * Keeps the Windows service named CdfCaptureService running whenever a non-blank
 * LoggerServiceToken value exists under a machine registry key. Start launches a background thread
 * that opens the key, checks once, then waits for registry change notifications and checks again
 * after each one. Dispose sets the stop flag, aborts the thread and waits up to two seconds, and
 * the watcher's finally block releases the key. The single shared instance means Start and Dispose
 * act on one process-wide watcher.
 */
using System;
using System.Threading;
using System.ServiceProcess;

namespace Obrotro.Cds.CdsUtilities
{
    public class CdfCaptureServiceStateManager : IDisposable
    {
        /// <summary>
        /// Created when the type is first used; the constructor only builds the controller and
        /// touches neither the service nor the registry.
        /// </summary>
        private static readonly CdfCaptureServiceStateManager instance = new CdfCaptureServiceStateManager();
        private Thread _registryWatcher;
        private IRegistryKey _cdfCaptureServiceRootKey;
        private readonly ServiceController _cdfCaptureServiceController;
        private const string LoggerServiceToken = "LoggerServiceToken";
        private const string CdfCaptureServiceRegistryPath =
            @"Software\Obrotro\CdfCaptureService\Vda";
        private bool _disposed = false;
        /// <summary>
        /// Volatile because Dispose writes it on one thread while the watcher loop reads it on
        /// another.
        /// </summary>
        private volatile bool _shouldStopWatcher = false;

        private CdfCaptureServiceStateManager()
        {
            _cdfCaptureServiceController = new ServiceController("CdfCaptureService");
        }

        public static CdfCaptureServiceStateManager Instance
        {
            get
            {
                return instance;
            }
        }
        public void Start()
        {
            _registryWatcher = new Thread(RegistryWatcher) { Name = "CdfCaptureServiceStateManager Registry Watcher", IsBackground = true };
            _registryWatcher.Start();
        }

        private void RegistryWatcher()
        {
            Log.TraceMsg("CdfCaptureServiceStateManager:RegistryWatcher - Thread starting.");
            try
            {
                IRegistry registry = new Win32Registry();
                _cdfCaptureServiceRootKey = registry.LocalMachine.OpenSubkey(CdfCaptureServiceRegistryPath);

                // This first check runs before any wait, so a token already present at startup
                // starts the service without needing a registry change.
                StartCdfCaptureService();

                do
                {
                    // The stop flag is only tested after WaitForKeyValuesChange returns, so
                    // setting it alone does not end a thread blocked here; Dispose also aborts the
                    // thread.
                    if (_cdfCaptureServiceRootKey.WaitForKeyValuesChange(true, RegistryNotifyFilters.NameChange | RegistryNotifyFilters.ValueChange))
                    {
                        StartCdfCaptureService();
                    }
                }
                while (!_shouldStopWatcher);
            }
            catch (ThreadAbortException threadAbortException)
            {
                Log.TraceMsg("CdfCaptureServiceStateManager:RegistryWatcher - ThreadAbortException: {0}", threadAbortException);
            }
            catch (Exception e)
            {
                Log.TraceErr("CdfCaptureServiceStateManager:RegistryWatcher - Failed with exception: {0}", e);
            }
            finally
            {
                // The null-conditional covers a failure that happened before the key was assigned.
                _cdfCaptureServiceRootKey?.Dispose();
            }
        }

        private void StartCdfCaptureService()
        {
            // The controller's Status is cached, so it is refreshed before each check.
            _cdfCaptureServiceController.Refresh();
            // Returns early if the service already runs or no token exists; a token of only spaces
            // counts as missing under IsNullOrWhiteSpace.
            if (_cdfCaptureServiceController.Status == ServiceControllerStatus.Running ||
                !AuthorizationTokenExists())
            {
                return;
            }

            Log.TraceMsg("CdfCaptureServiceStateManager:ChangeCdfCaptureServiceStateIfRequired - Start Cdf Capture Service");
            // An exception from Start leaves the loop through RegistryWatcher's outer catch, which
            // ends the watcher thread.
            _cdfCaptureServiceController.Start();
        }

        private bool AuthorizationTokenExists()
        {
            // The cast throws if the stored value is not a string; a null key gives null through
            // ?., which counts as no token.
            var token = (string)_cdfCaptureServiceRootKey?.GetValue(LoggerServiceToken);
            return !string.IsNullOrWhiteSpace(token);
        }

        #region IDisposable members

        /// <summary>
        /// Implements the dispose pattern. When disposing is true it stops the registry watcher thread.
        /// </summary>
        /// <param name="isDisposing">Indicates whether the method was called explicitly.</param>
        protected virtual void Dispose(bool isDisposing)
        {
            // Set before the _disposed check, so every Dispose(true) call raises the stop flag,
            // even after an earlier dispose.
            _shouldStopWatcher = isDisposing;
            if (_disposed)
            {
                return;
            }
            if (isDisposing)
            {
                if (_registryWatcher != null)
                {
                    // Abort raises ThreadAbortException on the watcher, which logs it and disposes
                    // the key in its finally block.
                    _registryWatcher.Abort();
                    _registryWatcher.Join(TimeSpan.FromSeconds(2)); //If the thread we are waiting didn't came back we just continue.
                    _registryWatcher = null;
                }
            }
            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
