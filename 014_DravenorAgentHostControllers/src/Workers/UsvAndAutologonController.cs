/*
 * On each timer tick, applies machine USV settings when ProcessUsvConfiguration is on. It then
 * always sets or removes autologon and the receiver FSO mode to match the kiosk settings.
 * Autologon and FSO each run in their own try block, so a failure in one is logged and does not
 * stop the other, while a false result from the USV controller is only logged. The public reset
 * clears the USV task history and reapplies USV settings only: it skips the switch check and does
 * not touch autologon or FSO.
 */
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Agent.Libraries.Policies.Controllers.AgentHost;
using System;

using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Agent.History.Controllers;

namespace Dravenor.Agent.Host.Controllers.Workers
{
    public interface IUsvAndAutologonController : IBaseWorker
    {
        bool ResetUsvSettings(out string message);
    }

    public class UsvAndAutologonController : BaseScheduledWorker, IUsvAndAutologonController
    {
        #region Fields

        private readonly IAgentServiceSettings agentServiceSettings;

        /// <summary>
        /// Locks only the USV controller call; the autologon and FSO helpers run outside it.
        /// </summary>
        private readonly object usvAndAutologonControllerLock = new object();
        #endregion

        #region Constructors

        public UsvAndAutologonController(ILogger logger, IAgentServiceSettings agentServiceSettings) : base(logger)
        {
            this.agentServiceSettings = agentServiceSettings;
        }

        #endregion

        #region Override method

        protected override void InternalRun()
        {
            try
            {

                if (agentServiceSettings.MicrosoftUsv.ProcessUsvConfiguration)
                {
                    if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) Logger.AddWarning(MiscUtils.GetCodePath(), "The Usv settings controller runtime has started...");
                    ProcessUsvSettings();
                    if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) Logger.AddWarning(MiscUtils.GetCodePath(), "The Usv settings controller runtime has ended succesfully.");
                }

                // Runs regardless of the USV switch, so turning kiosk autologon off leads to
                // RemoveIfWasSetBefore on the next tick.
                ConfigureAutologon();

                ConfigureFsoMode();

            }
            catch (System.Threading.ThreadAbortException) { }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                // Reached only by exceptions from the USV branch, since autologon and FSO catch
                // their own.
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        protected override int TimerPeriod()
        {
            // Minutes to milliseconds: a delay of 2 gives 120000.
            return agentServiceSettings.ServiceAdvancedOptions.AgentSqlSettingsRefreshDelay * 60 * 1000;
        }
        #endregion

        #region Public method

        public bool ResetUsvSettings(out string message)
        {
            try
            {
                new VuemAgentServiceHistoryController(Logger, agentServiceSettings).ClearTaskHistory(VuemAgentTaskType.UsvSettings);
                ProcessUsvSettings();
            }
            catch (Exception ex)
            {
                message = ex.Message;
                // Returns false only on an exception; a false controller result is logged and the
                // reset still reports "Update done.".
                return false;
            }
            message = "Update done.";
            return true;
        }

        #endregion

        #region Processing method

        private void ProcessUsvSettings()
        {
            bool result;
            lock (usvAndAutologonControllerLock)
            {
                result = new VuemMachineUsvSettingsController(Logger, agentServiceSettings).ProcessEntitySettings();
            }

            if (!result) Logger.AddException(MiscUtils.GetCodePath(), "An exception has occurred while processing Usv settings.");
        }

        private void ConfigureAutologon()
        {
            try
            {
                ConfigureAutologonProcess();
            }
            catch (Exception ex)
            {
                // Logs the whole exception text, including its stack trace, not just the message.
                Logger.AddException(MiscUtils.GetCodePath(), "An exception has occurred while setting the autologon configurations: " + ex);
            }
        }

        private void ConfigureAutologonProcess()
        {
            // Both the kiosk switch and its autologon switch must be on; otherwise any earlier
            // autologon setting is removed.
            if (agentServiceSettings.KioskSettings.Enabled && agentServiceSettings.KioskSettings.Autologon.Enabled)
            {
                string password = null;

                using (var rsa = new RSAEncryptionHelper())
                {
                    // The password is read from encrypted host data and decrypted with
                    // RSAEncryptionHelper, which is disposed straight after.
                    password = rsa.GetDecryptedString(agentServiceSettings.DataRepository.GetAgentHostEncryptedData(GlobalParameter.DEFAULT_HOST_SETTING_KIOSK__AUTOLOGON_ENCRYPTED_PASSWORD));
                }

                // A null password throws, and the caller logs it; on this tick autologon is then
                // neither set nor removed.
                if (password == null) throw new ArgumentException("No password");

                AutologonHelper.Set(agentServiceSettings.KioskSettings.Autologon.Username, password, agentServiceSettings.KioskSettings.Autologon.Domain, agentServiceSettings.KioskSettings.Autologon.ForceAutoLogon, agentServiceSettings.KioskSettings.Autologon.IgnoreShiftOverride);
            }
            else
            {
                AutologonHelper.RemoveIfWasSetBefore();
            }
        }

        private void ConfigureFsoMode()
        {
            try
            {
                ConfigureFsoProcess();
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), "An exception has occurred while trying to set the reciever fso mode configuration: " + ex);
            }
        }

        private void ConfigureFsoProcess()
        {
            // FSO mode needs all three switches (kiosk, autologon and SetObrotroReceiverFsoMode);
            // with any one of them off, it is removed.
            if (agentServiceSettings.KioskSettings.Enabled && agentServiceSettings.KioskSettings.Autologon.Enabled && agentServiceSettings.KioskSettings.Advanced.SetObrotroReceiverFsoMode)
            {
                FsoModeHelper.Set();
            }
            else
            {
                FsoModeHelper.Remove();
            }
        }
        #endregion
    }
}
