/*
 * Wraps Windows Installer for two tasks. The first lists the product codes installed under an
 * upgrade code through msi.dll. The second uninstalls a product by running msiexec with /x. The
 * uninstall is returned as a task that completes with msiexec's exit code when the process exits,
 * while each line the process writes to standard error is forwarded to the error log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Serilog;

namespace ObdaVik.Services
{
    /// <summary>
    /// Implements the IInstallerService interface for enumerating and uninstalling product instances.
    /// </summary>
    public class InstallerService : IInstallerService
    {
        private readonly ILogger logger;

        private const string MsiExec = "msiexec.exe";
        /// <summary>
        /// {0} takes the product code; /quiet and /norestart run the removal with no UI and no
        /// reboot.
        /// </summary>
        private const string QuietUninstallCommandString = "/x {0} /quiet /norestart";
        private const string UninstallCommandString = "/x {0}";

        [DllImport("msi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern uint MsiEnumRelatedProducts(string strUpgradeCode, int reserved, int iIndex, StringBuilder sbProductCode);

        public InstallerService(ILogger logger)
        {
            this.logger = logger;
        }

        public IList<string> GetProductCodes(string upgradeCode)
        {
            List<string> productIdentifer = new List<string>();

            // Capacity 39 fits a braced 38-character product-code GUID plus the terminating null.
            var sbProductCode = new StringBuilder(39);

            int index = 0;
            // Each index that returns 0 (ERROR_SUCCESS) adds one product code; the first other
            // result, such as no more items, ends the loop, so an unknown upgrade code yields an
            // empty list.
            while (MsiEnumRelatedProducts(upgradeCode, 0, index, sbProductCode) == 0)
            {
                productIdentifer.Add(sbProductCode.ToString());
                index++;
            }

            return productIdentifer;
        }

        public Task<int> Uninstall(string productCode, bool silent)
        {
            this.logger.Information("Uninstalling " + productCode + (silent ? " silently" : ""));
            // The request is logged before this check, so an empty code is still logged and then
            // rejected with ArgumentException.
            if (string.IsNullOrWhiteSpace(productCode))
            {
                throw new ArgumentException("productCode");
            }

            var uninstallCommand = string.Format(silent ? QuietUninstallCommandString : UninstallCommandString, productCode);
            return this.RunInstaller(uninstallCommand);
        }

        private Task<int> RunInstaller(string arguments)
        {
            var tcs = new TaskCompletionSource<int>();

            var process = new Process
            {
                EnableRaisingEvents = true,
                StartInfo =
                {
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    FileName = MsiExec,
                    Arguments = arguments
                }
            };
            process.ErrorDataReceived += (sender, args) =>
            {
                if (args.Data != null)
                {
                    this.logger.Error("[MSI] " + args.Data);
                }
            };
            // EnableRaisingEvents must be true for this to fire; it completes the returned task
            // with the exit code, so callers awaiting Uninstall resume when msiexec exits.
            process.Exited += (sender, args) =>
            {
                tcs.SetResult(process.ExitCode);
                process.Dispose();
            };

            // A failed start throws synchronously to the caller instead of returning a faulted
            // task.
            if (!process.Start())
            {
                var command = process.StartInfo.FileName + " " + process.StartInfo.Arguments;
                this.logger.Error("Failed to start process '" + command + "'");
                throw new InvalidOperationException("Process failed to start: '" + command + "'");
            }
            // Starts asynchronous reading of stderr so ErrorDataReceived fires; this needs
            // RedirectStandardError, set above.
            process.BeginErrorReadLine();

            return tcs.Task;
        }
    }
}
