/*
 * Uninstalls every installed product registered under one fixed upgrade code, one product at a
 * time through the installer service. Failures are collected rather than stopping the loop. The
 * command answers with an empty success response or with a message listing each failure.
 * Exceptions are logged and returned as an error response instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ObdaVik.Services;
using Serilog;
using ShareFile.Client.Windows.Models.Types.ServiceCommands;
using Threads = System.Threading.Tasks;

namespace ObdaVik.Commands
{
    public class UninstallSyncCommand : ICommand
    {
        private const string ShareFileSyncUpgradeCode = "{C3E38691-CEDE-4A8F-B6FD-C166A4875B63}";
        /// <summary>
        /// Only a zero result counts as success; every other value is recorded as a failure
        /// together with its code.
        /// </summary>
        private const int Success = 0; // From msiexec result code
        private readonly string LogTag = "[UninstallSyncCommand]";

        private readonly ILogger logger;
        private readonly IInstallerService installerService;

        public UninstallSyncCommand(ILogger logger, IInstallerService installerService)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.installerService = installerService ?? throw new ArgumentNullException(nameof(installerService));
        }

        public async Threads.Task<CommandResponse> Execute(uint clientSessionId, System.IO.TextWriter writer)
        {
            List<(string ProductCode, int OperationResult)> failedOperations = new List<(string, int)>();

            try
            {
                logger.Information($"{LogTag} Executing >>>");
                var productCodes = installerService.GetProductCodes(ShareFileSyncUpgradeCode);
                logger.Information($"{LogTag} Found {productCodes.Count} installed versions of ShareFile Sync");

                foreach (string productCode in productCodes)
                {
                    logger.Information($"{LogTag} Uninstalling product code {productCode}");
                    // Uninstalls are awaited one after another, so products are removed in the
                    // order the installer service listed them.
                    var operationResult = await installerService.Uninstall(productCode, true);

                    if (operationResult == Success)
                    {
                        logger.Information($"{LogTag} Uninstall {productCode} succeeded");
                    }
                    else
                    {
                        logger.Error($"{LogTag} Uninstall {productCode} failed with result {operationResult}");
                        failedOperations.Add((productCode, operationResult));
                    }
                }

                // When no products are found the loop does nothing, and this branch still reports
                // success. Example: three codes where one returns a nonzero result log "1 of 3
                // operations failed" and return a one-line message.
                if (failedOperations.Count == 0)
                {
                    logger.Information($"{LogTag} Uninstall succeeded");
                    return new CommandResponse();
                }

                logger.Error($"{LogTag} {failedOperations.Count} of {productCodes.Count} operations failed");
                return new CommandResponse(GetErrorMessage(failedOperations));
            }
            catch (Exception ex)
            {
                // Any exception, including one from GetProductCodes, stops the remaining
                // uninstalls and is returned to the caller inside the response.
                logger.Error(ex, $"{LogTag} Caught exception");
                return new CommandResponse(ex);
            }
        }

        /// <summary>
        /// Builds one line per failure in the order the failures occurred, naming the product code
        /// and the result the installer returned.
        /// </summary>
        private string GetErrorMessage(List<(string ProductCode, int OperationResult)> failedOperations)
        {
            var sb = new StringBuilder();
            foreach ((string ProductCode, int OperationResult) operation in failedOperations)
            {
                sb.AppendLine($"Uninstall {operation.ProductCode} returned {operation.OperationResult}");
            }

            return sb.ToString();
        }
    }
}
