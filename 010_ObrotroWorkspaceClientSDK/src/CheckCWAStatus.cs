using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace Obrotro.Workspace.Client.SDK
{
    internal static class CheckCWAStatus
    {
        #region Registry Path

        /// <summary>
        /// Path of CWA.
        /// </summary>
        private const string CWARegistryLocation_X64 = @"Software\Wow6432Node\Obrotro\Install\ICA Client";
        private const string CWARegistryLocation_X86 = @"Software\Obrotro\Install\ICA Client";

        /// <summary>
        /// Path within CWA that has the credential store.
        /// </summary>
        private const string CWAStoreLocation = @"Software\Obrotro\Receiver\SR";

        /// <summary>
        /// Path within CWA that has the CWA Launcher.
        /// </summary>
        private const string SSPLocation = @"SelfServicePlugin\SelfService.exe";

        /// <summary>
        /// Registry key name for CWA Launcher
        /// </summary>
        private const string CWALaunchLocation = @"InstallFolder";

        /// <summary>
        /// Gets the SSPInstallPath.
        /// </summary>
        private static string SSPInstallPath { get; set; }

        #endregion

        #region Const Values

        /// <summary>
        /// Command line parameter to start CWA
        /// </summary>
        private const string CommandLineParameter = "-startedbycf";

        /// <summary>
        /// Time to wait for a process to initialize
        /// </summary>
        private const int InputIdleTimeout = 5000;

        #endregion

        #region Public Methods

        /// <summary>
        /// To find the SSP install path.
        /// </summary>
        /// <returns>true / false</returns>
        private static bool GetInstallPath()
        {
            // The path is cached after the first successful lookup. A later uninstall or move is
            // not noticed while this process runs.
            var retVal = false;
            if (!string.IsNullOrEmpty(SSPInstallPath))
            {
                return true;
            }

            try
            {
                // On a 64-bit OS the machine-wide value is read from the 32-bit registry view
                // under Wow6432Node.
                var regPath = Environment.Is64BitOperatingSystem ? CWARegistryLocation_X64 : CWARegistryLocation_X86;
                using (var key = Registry.LocalMachine.OpenSubKey(regPath))
                {
                    retVal = CWAInstallPath(key);
                }

                if (!retVal)    // check the current user's x86 registry path in case the above lookup was not found.
                {               
                    using(var key = Registry.CurrentUser.OpenSubKey(CWARegistryLocation_X86))
                    {
                        retVal = CWAInstallPath(key);
                    }
                }
            }
            catch
            {
                //Eat the exception
            }

            return retVal;
        }

        private static bool CWAInstallPath(RegistryKey key)
        {
            var retVal = false;
            if (key != null)
            {
                var value = key.GetValue(CWALaunchLocation);
                if (value != null)
                {
                    SSPInstallPath = value.ToString();
                    // For example, an InstallFolder of C:\X gives
                    // C:\X\SelfServicePlugin\SelfService.exe.
                    SSPInstallPath = Path.Combine(SSPInstallPath, SSPLocation);
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Starts the CWA.
        /// </summary>
        /// <returns>true / false</returns>
        public static bool StartObrotroWorkspaceApp()
        {
            var isSuccess = false;
            if (GetInstallPath())
            {
                if (IsSSPRunning())
                {
                    isSuccess = true;
                }
                else if(File.Exists(SSPInstallPath))
                {
                    // The client is started only when the current user has the credential store
                    // key, that is, when an account has been configured.
                    using(var key = Registry.CurrentUser.OpenSubKey(CWAStoreLocation))
                    {
                        if (key != null)
                        {
                            // A false result here makes GetToken return null rather than throw.
                            isSuccess = StartCWAProcess();
                        }
                    }
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// CheckCWAStatus if CWA running
        /// </summary>
        /// <returns>true / false </returns>
        public static bool ISCWARunning()
        {
            var isCWARunning = false;
            if (GetInstallPath())
            {
                if (IsSSPRunning())
                {
                    isCWARunning = true;
                }
            }

            return isCWARunning;
        }

        /// <summary>
        /// Starts CWA Process
        /// </summary>
        /// <returns>true / false</returns>
        private static bool StartCWAProcess()
        {
            var isCWAStarted = false;
            try
            {
                // Process.Start returns null when it reuses an existing process instead of
                // starting a new one, so that case reports failure.
                var cwaProc = Process.Start(SSPInstallPath, CommandLineParameter);
                if (cwaProc == null)
                {
                    isCWAStarted = false;
                }
                else
                {
                    // This waits at most five seconds for the client's message loop. Returning
                    // before it is idle still counts as started.
                    cwaProc.WaitForInputIdle(InputIdleTimeout);
                    isCWAStarted = true;
                }
            }
            catch
            {
                //Eat the exception
            }
            return isCWAStarted;
        }

        /// <summary>
        /// To check CWA running.
        /// </summary>
        /// <returns>true /false</returns>
        private static bool IsSSPRunning()
        {
            var sspProcessName = SSPInstallPath;
            // This matches by process name only, so "SelfService" from any folder or user session
            // counts as running.
            sspProcessName = Path.GetFileNameWithoutExtension(sspProcessName);
            var isRunning = false;
            try
            {
                var procs = Process.GetProcessesByName(sspProcessName);
                if (procs.Length > 0)
                {
                    isRunning = true;
                }
            }
            catch
            {
                //Eat the exception
            }

            return isRunning;
        }
        #endregion
    }
}
