/*
 * Shows one localized maintenance warning and then ends the process. The only instance is built by
 * a static field initializer, and its private constructor does all the work: it applies the theme,
 * loads the message text, title and OK label through agent settings, and shows them in a modal
 * dialog. Once the dialog closes, the process exits.
 */
namespace Dravenor.Vuem.MaintenanceMessenger
{
    using System;
    using System.IO;
    using System.Reflection;
    using Dravenor.Agents.Configuration;
    using Dravenor.Ui.Elements;
    using Dravenor.Utilities.Common;
    using Dravenor.Vuem.Agent.Logging;
    using DevExpressHelper = Dravenor.Vuem.Common.Ui.DevExpressHelper;

    public sealed class MaintenanceMsgApplicationManager : IDisposable
    {
        private bool IsDisposing;

        /// <summary>Gets the agent assembly directory.</summary>
        public static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a file URI, so its path is percent-escaped; unescaping turns
                // sequences such as %20 back into spaces before the directory is taken.
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        /// <summary>
        /// The constructor ends the process, so the first use of this type shows the message, and
        /// the process exits before any caller receives the instance.
        /// </summary>
        private static readonly MaintenanceMsgApplicationManager MaintenanceMsgStarter = new MaintenanceMsgApplicationManager();

        /// <summary>Gets the maintenance message manager instance</summary>
        /// <returns>Maintenance message manager instance Object</returns>
        public static MaintenanceMsgApplicationManager GetDesktopInitMsgApplicationManagerObject()
        {
            return MaintenanceMsgStarter;
        }

        /// <summary>Initializes a new instance of the <see cref="MaintenanceMsgApplicationManager"/> class.</summary>
        private MaintenanceMsgApplicationManager()
        {
            DevExpressHelper.ApplyThemeFromRegistry();

            //-------MaintenanceMessengerItem settings------------
            var agentSettings = new AgentSettings(new Logger())
            {
                RuntimeValues = {ComponentsPath = AssemblyDirectory}
            };

            // The message text and caption are resolved from settings whose components path is
            // this assembly's directory.
            var strMaintenanceMessage = agentSettings.LocalizationHelper.GetstrMaintenanceMessengerItem(MaintenanceMessengerItem.MaintenanceMessengerText);
            var strMaintenanceMessageTitle = agentSettings.LocalizationHelper.GetstrMaintenanceMessengerItem(MaintenanceMessengerItem.MaintenanceMessengerCaption);
            var ok = agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.DlgConfirmOk);

            var maintenanceMessage = new flexMsgBox(
                strMaintenanceMessage,
                strMaintenanceMessageTitle,
                System.Windows.Forms.MessageBoxIcon.Warning,
                DevExpressHelper.GetSkinOrDefault())
            {
                StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen
            };

            // The dialog gets a single button, labelled with the localized OK text and mapped to
            // DialogResult.OK.
            maintenanceMessage.SetButtons(
                new[] {ok},
                new[] {System.Windows.Forms.DialogResult.OK},
                1);

            maintenanceMessage.SetMinSize(200, 100);

            // ShowDialog blocks until the user closes the box.
            maintenanceMessage.ShowDialog();

            // Exit code 0 is returned however the dialog was closed.
            Environment.Exit(0);
        }

        /// <summary>The dispose.</summary>
        public void Dispose()
        {
            // Dispose only records that it was called, and a repeat call changes nothing.
            if (!IsDisposing)
            {
                this.IsDisposing = true;
            }
        }
    }
}
