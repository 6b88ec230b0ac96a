/*
 * Starts a user's assigned application in one of three ways, chosen by Run. An application in
 * maintenance state opens the agent's messenger program instead. A XenApp-type application goes
 * through an external executor that writes an ICA file, which is then opened. Any other
 * application is started through the shell after environment variables and dynamic tokens in its
 * path and parameters are expanded. TryRun wraps Run so that failures reach the user as a message
 * box. One dynamic token controller, built in the constructor from the same logger and settings,
 * serves every launch.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Dravenor.Agents.Configuration;
using Dravenor.Ui.Elements;
using Dravenor.Utilities.Obrotro;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.DynamicTokens.Controller;
using Dravenor.Vuem.Common.Libraries;
using Application = System.Windows.Forms.Application;

namespace Dravenor.Vuem.SelfServices
{
    /// <summary>
    /// Launches user assigned applications
    /// </summary>
    public class ApplicationLauncher
    {
        private readonly ILogger _logger;
        private readonly DynamicTokensController _idTokenController;
        private readonly IAgentSettings _agentSettings;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public ApplicationLauncher(ILogger logger, IAgentSettings agentSettings)
        {
            _logger = logger;
            _agentSettings = agentSettings;
            _idTokenController = new DynamicTokensController(_logger, _agentSettings);
        }

        /// <summary>
        /// Any exception thrown by Run, including one from Process.Start, is logged with the
        /// calling code path and then shown in a modal box that names the target path; nothing is
        /// rethrown to the caller.
        /// </summary>
        public void TryRun(VUEMUserAssignedApplication app)
        {
            try
            {
                Run(app);
            }
            catch (Exception e)
            {
                _logger.AddException(MiscUtils.GetCodePath(), e.Message);
                using (var mBox = new flexMsgBox("Could not start application: " + app.TargetPath, Application.ProductName, MessageBoxIcon.Exclamation))
                {
                    mBox.ShowDialog();
                }
               
            }
            
        }

        public void Run(VUEMUserAssignedApplication usrApp)
        {
            // The checks run in this order, so maintenance state wins over type: a XenApp
            // application under maintenance still opens the messenger.
            if (usrApp.State == (int)UserAssignedApplicationsState.Maintenance)
            {
                // The maintenance messenger program beside the agent shows the notice.
                Process.Start(Path.Combine(_agentSettings.RuntimeValues.ComponentsPath, new AgentServiceValues().AgentMessengerFileName));
                return;
            }
            if (usrApp.AppType == (int)UserAssignedApplicationsType.XenApp)
            {
                launchXenApp(usrApp);
                return;
            }
            using (var process = new Process())
            {
                // Environment variables are expanded first and dynamic tokens replaced second, for
                // both the path and the parameters; Arguments is left at its default when
                // Parameters is null or empty.
                process.StartInfo.FileName = _idTokenController.ReplaceDynamicTokens(_idTokenController.ExpandEnvironmentVariables(usrApp.TargetPath ));

                if (!string.IsNullOrEmpty(usrApp.Parameters))
                {
                    process.StartInfo.Arguments = _idTokenController.ReplaceDynamicTokens(_idTokenController.ExpandEnvironmentVariables(usrApp.Parameters));
                }

                process.StartInfo.WindowStyle = GetWindowStyle(usrApp); ;
                process.StartInfo.CreateNoWindow = false;
                // With shell execution the target can be a file opened by its associated program;
                // Close releases the handle without waiting for or ending the started program.
                process.StartInfo.UseShellExecute = true;
                process.Start();
                process.Close();
            }
        }

        public void launchXenApp(VUEMUserAssignedApplication usrApp)
        {

            Process p;
            string args = usrApp.Parameters;
            string tempDir;
            string sFile;
            string target = usrApp.TargetPath;

            tempDir = ObrotroHelper.SelfServiceTempPath();

            var agentDir = _agentSettings.RuntimeValues.ComponentsPath;
            p = new Process();
            p.StartInfo.FileName = Path.Combine(agentDir, "ssExecutor.exe");
            // Each value is escaped and then wrapped in quotes, so the executor gets exactly three
            // arguments even when they hold spaces or quotes. Example: a temp path C:\Temp\
            // becomes "C:\Temp\\", so its trailing backslash does not swallow the closing quote.
            p.StartInfo.Arguments = string.Format("\"{0}\" \"{1}\" \"{2}\"", EscapeArgument(tempDir), EscapeArgument(args), EscapeArgument(target));
            p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            p.Start();
            // The wait is needed because the ICA file is checked right after the executor exits.
            p.WaitForExit();
            p.Close();
            // The executor's output is looked for as s0001.ica in the temp folder; if it is
            // absent, the failure is logged and shown with a localized message followed by the raw
            // parameters, under one button captioned with the report-administrator label.
            sFile = tempDir + @"\" + "s0001.ica";
            if (File.Exists(sFile) == false)
            {
                _logger.AddException(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), "Failed to create ica file");
                using (var mBox = new flexMsgBox(_agentSettings.LocalizationHelper.GetItemByName("Tray_SelfService_FailedIcaFileCreateMessage") + args, "Failed to create ICA file", MessageBoxIcon.Exclamation))
                {
                    var buttonCaption = _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.SelfServiceReportAdministrator);
            mBox.SetButtons(new[] { buttonCaption }, new[] { DialogResult.OK }, 2);
                    mBox.ShowDialog();
                }
                
                return;
            }
            // The same Process object is reused after Close to open the ICA file, keeping the
            // hidden window style set earlier.
            p.StartInfo.FileName = sFile;
            p.Start();
        }
        
        /// <summary>
        /// Extracts application window startup style
        /// </summary>
        private static ProcessWindowStyle GetWindowStyle(VUEMUserAssignedApplication e)
        {
            // The setting is parsed as an enum name or number, case-sensitively; null, empty or
            // unknown text falls back to Normal.
            ProcessWindowStyle pws;
            return Enum.TryParse(e.WindowStyle, out pws)
                ? pws
                : ProcessWindowStyle.Normal;
        }

        /// <summary>
        /// Escapes a value so that it is read back as a single quoted command line argument
        /// </summary>
        private static string EscapeArgument(string value)
        {
            // Null or empty comes back unchanged, and the caller's quotes then turn it into an
            // empty argument.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // Backslashes are counted, not copied. Before a quote they are doubled plus one more
            // to escape the quote; before any other character they stay as they are; at the end
            // they are doubled. Example: a\"b gives one backslash before the quote, so three are
            // written, producing a\\\"b.
            var builder = new StringBuilder();
            var backslashes = 0;
            foreach (var ch in value)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (ch == '"')
                {
                    builder.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    builder.Append('\\', backslashes);
                }
                builder.Append(ch);
                backslashes = 0;
            }
            builder.Append('\\', backslashes * 2);
            return builder.ToString();
        }
    }
}
