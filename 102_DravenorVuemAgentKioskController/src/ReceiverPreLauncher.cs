/*
 * Launch works in a fixed order: close Receiver and SelfService in this session, build the install
 * path, start SelfService with /NSK, then start HdxRtcEngine. An executable that is not found is
 * logged and skipped, and the rest continues. Exceptions from killing or starting a process
 * propagate to the caller.
 */
using System.Diagnostics;
using System.IO;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs;
using Dravenor.Utilities.Utils;

namespace Dravenor.Vuem.Agent.Kiosk.Controller
{
    /// <summary>
    /// Prepares the Obrotro client. It closes any Receiver and SelfService processes in this
    /// session, then starts SelfService and the HDX engine from the install folder.
    /// </summary>
    public class ReceiverPreLauncher
    {
        private readonly ILogger _logger;

        public ReceiverPreLauncher(ILogger logger)
        {
            _logger = logger;
        }

        public void Launch()
        {
            CloseOpenedReceivers();
            var progressInstallationPath = GetObrotroInstallationPath();
            LaunchConfigC(progressInstallationPath);
            LaunchHereConnectC(progressInstallationPath);
        }

        private static void CloseOpenedReceivers()
        {
            // Only processes in the agent's own session are closed; those of other sessions on the
            // machine are left running.
            var currentSessionId = Process.GetCurrentProcess().SessionId;
            CloseOpenedReceivers("Receiver", currentSessionId);
            CloseOpenedReceivers("SelfService", currentSessionId);
        }

        private static void CloseOpenedReceivers(string processName, int sessionId)
        {
            var receivers = Process.GetProcessesByName(processName);
            foreach (var receiver in receivers)
            {
                if (receiver.SessionId != sessionId)
                {
                    continue;
                }

                // WaitForExit has no timeout, so Launch blocks until each killed process has
                // exited.
                receiver.Kill();
                receiver.WaitForExit();
            }
        }

        /// <summary>
        /// The path is chosen by platform. On W32 there is no "(x86)" folder suffix.
        /// </summary>
        private static string GetObrotroInstallationPath()
        {
            // For example, a non-W32 platform gives C:\Program Files (x86)\Obrotro\ICA Client\;
            // the trailing backslash lets callers append folder names directly.
            var win32 = GetSysInfos.GetPlatform() == GetSysInfos.Platform.W32;
            var folder = string.Empty;

            if (!win32)
            {
                folder = " (x86)";
            }

            return $@"C:\Program Files{folder}\Obrotro\ICA Client\";
        }

        private void LaunchHereConnectC(string obrotroInstallationPath)
        {
            const string folder = "Receiver";
            // For example: ...\ICA Client\Receiver\HDXPlugin\HdxRtcEngine.exe.
            var process = obrotroInstallationPath + folder + @"\HDXPlugin\HdxRtcEngine.exe";

            if (File.Exists(process))
            {
                Process.Start(process);
                return;
            }

            _logger.AddEvent(MiscUtils.GetCodePath(), $"File not found in {process}.");
        }

        private void LaunchConfigC(string progressInstallationPath)
        {
            const string fileName = "SelfService.exe";
            var folder = progressInstallationPath + "SelfService";
            var process = folder + @"\" + fileName;

            if (File.Exists(process))
            {
                // Started with the "/NSK" argument.
                Process.Start(process, "/NSK");
                return;
            }

            _logger.AddEvent(MiscUtils.GetCodePath(), $"File not found in {process}.");
        }

    }
}
