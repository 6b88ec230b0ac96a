/*
 * Connects one network printer queue for the user. The constructor expands environment variables
 * and then dynamic tokens in the action's target path once, and every later step uses that
 * resolved address. Execution runs a fixed chain: remove any existing connection, probe the print
 * server over SMB, optionally register external credentials, add the printer connection, then make
 * it the default printer. The chain stops with false at the first step that fails. Revert only
 * removes the connection. Self-healing re-runs a fresh executor for the same action when the queue
 * is missing from the installed network printers.
 */
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.DynamicTokens.Controller;
using Dravenor.Vuem.Common.Libraries;
using System;
using System.Collections.Generic;
using System.Linq;
using Dravenor.Common.Data;
using static Dravenor.Common.Globalization.LocalizationManager;
using Dravenor.Common.Data.Agent;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Executors
{
    public class VuemPrinterExecutor : VuemTaskExecutor<VUEMUserAssignedPrinter>
    {
        #region Private Fields

        /// <summary>
        /// Set only by PopulateAdvancedSettings. It stays false when no EnforceExecution advanced
        /// setting exists, and in that case self-healing never runs.
        /// </summary>
        private bool _enforceExecution;
        private string _fullPrinterAddress;

        #endregion

        #region Constructors

        public VuemPrinterExecutor(ILogger logger, IAgentSettings agentSettings, VUEMUserAssignedPrinter action, bool previouslyProcessed = false)
                                    : base(logger, agentSettings, action, previouslyProcessed)
        {
            // Define the associated management entity
            Entity = VuemEntityType.Printer;
            // Environment variables are expanded before dynamic tokens are replaced. Each helper,
            // including the list lookups that compare it case-insensitively with installed printer
            // names, reads this resolved value and never re-reads TargetPath.
            FullPrinterAddress = DynamicTokensController.ReplaceDynamicTokens(DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.TargetPath));
        }

        private string FullPrinterAddress
        {
            get { return _fullPrinterAddress; }
            set { _fullPrinterAddress = value; }
        }

        #endregion

        #region Execution Methods

        /// <summary>
        /// The base class calls this to run the task. Apart from optional debug logging, it returns
        /// the result of the connection chain unchanged.
        /// </summary>
        protected override bool ExecuteAssociatedTaskMethod()
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Instance.GetLocalizedString("AGT_PrintersExecutor_DebugExecuteVuemPrinter_InProgress"), CurrentAction.Name, CurrentAction.IdPrinter, CurrentAction.ActionType));

            return ExecuteConnectNetworkPrinter();
        }

        /// <summary>
        /// Order matters. Removing first lets a deleted or stale queue be connected again. The
        /// server probe runs before any connect attempt. Credentials are registered before the
        /// connection that needs them. The default printer can only be set once the printer is
        /// connected. Because removal comes first, an unreachable print server leaves the old
        /// connection already removed, and the method returns false.
        /// </summary>
        public bool ExecuteConnectNetworkPrinter()
        {
            // first remove existing printer if connected already => self healing... printer queue could have been deleted for instance
            if (!RemoveExistingNetworkPrinterIfAny())
                return false;

            // second verify if the target print server is available => islands + computer protections
            if (!CheckPrintServerConnection())
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddException(MiscUtils.GetCodePath(), string.Format(Instance.GetLocalizedString("AGT_PrintersExecutor_DebugExecuteVuemPrinter_CheckPrinServerConnectionFailure"), CurrentAction.Name, CurrentAction.IdPrinter));

                return false;
            }

            // third StoreCredentials if this is selected and we got a password for this printer...
            if (CurrentAction.UseExtCredentials.IntToBool() && !ProcessNetworkConnectionWithExternalCredentials())
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddException(MiscUtils.GetCodePath(), string.Format(Instance.GetLocalizedString("AGT_PrintersExecutor_DebugExecuteVuemPrinter_ProcessingExtCredsFailure"), CurrentAction.Name, CurrentAction.IdPrinter));

                return false;
            }

            // fourth connect the printer queue...            
            if (!ProcessNetworkPrinterConnection())
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddException(MiscUtils.GetCodePath(), string.Format(Instance.GetLocalizedString("AGT_PrintersExecutor_DebugExecuteVuemPrinter_AddPrinterConnectionFailure"), CurrentAction.Name, CurrentAction.IdPrinter));

                return false;
            }

            // fifth set printer as default if set
            if (!SetPrinterAsDefaultIfNeeded())
            {
                // Unlike the earlier failures in the chain, this failure is logged even when debug
                // mode is off.
                Logger.AddException(MiscUtils.GetCodePath(), string.Format(Instance.GetLocalizedString("AGT_PrintersExecutor_DebugExecuteVuemPrinter_DefaultPrinterSetFailure"), CurrentAction.Name, CurrentAction.IdPrinter));

                return false;
            }

            return true;
        }

        /// <summary>
        /// For printers that use external credentials, this returns false without consulting the
        /// base class. Every other printer gets the base class's decision.
        /// </summary>
        protected override bool SetPreviouslyProcessedStatusIfNecessary(bool previouslyProcessed)
        {
            if (CurrentAction.UseExtCredentials.IntToBool())
                return false;
            else
                return base.SetPreviouslyProcessedStatusIfNecessary(previouslyProcessed);
        }

        /// <summary>
        /// Only the connection is removed. A default-printer change or stored credentials are left
        /// as they are. The start of the revert is logged even outside debug mode.
        /// </summary>
        protected override bool ProcessAssociatedRevertTaskMethod()
        {
            Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Instance.GetLocalizedString("AGT_PrintersExecutor_DebugExecuteVuemPrinter_Revert_InProgress"), CurrentAction.Name, CurrentAction.IdPrinter));

            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Instance.GetLocalizedString("AGT_PrintersExecutor_DebugExecuteVuemPrinter_Revert_OperationType"), CurrentAction.Name, CurrentAction.IdPrinter, CurrentAction.ActionType));

            return RemoveExistingNetworkPrinterIfAny();
        }
        #endregion

        #region Advanced Features

        protected override void ProcessAdvancedFeatures()
        {
            // All three conditions must hold for self-healing: the per-item EnforceExecution flag
            // is on, the task was processed before, and the agent-wide printer enforcement setting
            // is off.
            if (_enforceExecution && PreviouslyProcessed && !AgentSettings.EnforceExecution.EnforceProcessVuemPrinters)
                ProcessSelfHealing();
        }

        protected override void PopulateAdvancedSettings()
        {
            // The first setting whose FilterName equals EnforceExecution exactly (case-sensitive)
            // is used. Its Value must parse as an int, otherwise int.Parse throws, and IntToBool
            // then turns the number into the flag.
            if (AdvancedSettings.FindAll(a => a.FilterName.Equals("EnforceExecution")).Count > 0)
                _enforceExecution = int.Parse(AdvancedSettings.Find(a => a.FilterName.Equals("EnforceExecution")).Value).IntToBool();
        }
        #endregion

        #region Helpers

        /// <summary>
        /// A printer not marked as default succeeds without any call. A default printer returns the
        /// result of SetDftPrinter. Any exception is logged and turned into false.
        /// </summary>
        protected bool SetPrinterAsDefaultIfNeeded()
        {
            try
            {
                if (CurrentAction.isDefault.IntToBool())
                {
                    if (AgentSettings.AgentLogs.AgentDebugMode)
                        Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Instance.GetLocalizedString("AGT_PrintersExecutor_DebugExecuteVuemPrinter_SetAsDefaultPrinter_InProgress"), CurrentAction.Name, CurrentAction.IdPrinter));

                    return NetworkPrinterUtils.SetDftPrinter(FullPrinterAddress, true);
                }
                else
                {
                    if (AgentSettings.AgentLogs.AgentDebugMode)
                        Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Instance.GetLocalizedString("AGT_PrintersExecutor_DebugExecuteVuemPrinter_SetAsDefaultPrinter_NotNeeded"), CurrentAction.Name, CurrentAction.IdPrinter));

                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The result of AddPrinterConn is returned as-is. An exception is logged and becomes
        /// false, which stops the chain before the default-printer step.
        /// </summary>
        protected bool ProcessNetworkPrinterConnection()
        {
            try
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Instance.GetLocalizedString("AGT_PrintersExecutor_DebugExecuteVuemPrinter_AddPrinterConn_InProgress"), CurrentAction.Name, CurrentAction.IdPrinter));

                return NetworkPrinterUtils.AddPrinterConn(FullPrinterAddress);
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The server name comes from the resolved UNC address and is formatted into a localized
        /// task ID. That ID, the external login and the decrypted password are passed to
        /// ConnectDrive, with an empty string as the first argument. Any failure, including a
        /// missing password, is logged and gives false.
        /// </summary>
        protected bool ProcessNetworkConnectionWithExternalCredentials()
        {
            string serverName = Dravenor.Utilities.Microsoft.Windows.Win32APIs.NetworkDriveUtils.GetServerNameFromUNCPath(FullPrinterAddress);

            string sTaskID = string.Format(Instance.GetLocalizedString("AGT_UtilsStoreCredentials_TaskName"), serverName);

            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Instance.GetLocalizedString("AGT_PrintersExecutor_DebugExecuteVuemPrinter_ExtCreds_InProgress"), CurrentAction.Name, CurrentAction.IdPrinter, sTaskID));

            try
            {
                // The lookup key is built from a localized format string and IdPrinter, so it has
                // to match the key under which the encrypted password was stored for the session.
                string printerPwd = GetDecryptedPassword(AgentSettings.DataRepository.GetSessionAgentEncryptedData(string.Format(Instance.GetLocalizedString("AGT_PrintersExecutor_SessionAgentSource_DisplayName"), CurrentAction.IdPrinter)));

                // A null password is turned into an exception so that it shares the catch path:
                // logged, then false.
                if (printerPwd == null)
                    throw new ArgumentException(Instance.GetLocalizedString("AGT_PrintersExecutor_DebugExecuteVuemPrinter_ExtCreds_NoPassword"));

                Dravenor.Utilities.Microsoft.Windows.Win32APIs.NetworkDriveUtils.ConnectDrive(string.Empty, sTaskID, false, CurrentAction.ExtLogin, printerPwd, false);

                return true;
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }

            return false;
        }

        protected bool CheckPrintServerConnection()
        {
            try
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Instance.GetLocalizedString("AGT_PrintersExecutor_DebugExecuteVuemPrinter_CheckPrinServerConnection_InProgress"), CurrentAction.Name, CurrentAction.IdPrinter));

                // just check SMB availability although it does not mean that printing works...
                return NetworkDriveUtils.IsSMBAvailable(FullPrinterAddress, AgentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue);
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }
        }

        /// <summary>
        /// If the installed printer list cannot be read, IsPrinterMapped returns false. This method
        /// then reports success without trying any removal.
        /// </summary>
        protected bool RemoveExistingNetworkPrinterIfAny()
        {
            if (IsPrinterMapped())
            {
                // delete matching network printer queue if needed
                return DisconnectNetworkPrinter();
            }
            else
                return true;
        }

        public bool DisconnectNetworkPrinter()
        {
            int errorCode = 0;

            // RemovePrinterConn fills errorCode when it fails. The failure is logged before the
            // code is examined, so the tolerated codes still show up in the log.
            if (!NetworkPrinterUtils.RemovePrinterConn(FullPrinterAddress, ref errorCode))
            {
                Logger.AddException(MiscUtils.GetCodePath(), string.Format(Instance.GetLocalizedString("AGT_PrintersExecutor_DisconnectNetworkPrinter_Failure"), CurrentAction.Name, CurrentAction.IdPrinter, errorCode));

                // ignore error code for deleting non existing printer conn -> maybe already deleted
                if (errorCode == 2 || errorCode == 1801)
                    return true;
                else
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The installed network printers are compared case-insensitively with the resolved
        /// address. Only when the address is absent is a new executor built and its full
        /// ExecuteVuemTask run. If the list cannot be read, the failure is logged and nothing is
        /// reconnected.
        /// </summary>
        public void ProcessSelfHealing()
        {
            bool needsToBeConnected = false;
            var originalAction = CurrentAction;

            if (!NetworkPrinterUtils.GetWin32NetworkPrintersList(out List<string> printers))
            {
                Logger.AddException(MiscUtils.GetCodePath(), string.Format(Instance.GetLocalizedString("AGT_PrintersExecutor_DebugExecuteVuemPrinter_Selfhealing_GetPrinters_Failure"), CurrentAction.Name, CurrentAction.IdPrinter));
                return;
            }

            if (!printers.Contains(FullPrinterAddress, StringComparer.OrdinalIgnoreCase))
            {
                needsToBeConnected = true;
            }

            if (!needsToBeConnected)
                return;

            // re execute the printer printer task if needed            
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Instance.GetLocalizedString("AGT_PrintersExecutor_DebugExecuteVuemPrinter_SelfhealingRequired_Executing"), CurrentAction.Name, CurrentAction.IdPrinter));

            // previouslyProcessed is left at its default of false here, and the new instance
            // resolves the target path again in its own constructor.
            IVuemTaskExecutor exc = new VuemPrinterExecutor(Logger, AgentSettings, originalAction);

            if (!exc.ExecuteVuemTask())
                Logger.AddException(MiscUtils.GetCodePath(), string.Format(Instance.GetLocalizedString("AGT_PrintersExecutor_DebugExecuteVuemPrinter_SelfhealingRequired_Failure"), CurrentAction.Name, CurrentAction.IdPrinter));
        }
        /// <summary>
        /// False means either that the printer is absent or that the list could not be read.
        /// Callers cannot tell these two cases apart.
        /// </summary>
        public bool IsPrinterMapped()
        {
            if (!NetworkPrinterUtils.GetWin32NetworkPrintersList(out List<string> printers))
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddException(MiscUtils.GetCodePath(), string.Format(Instance.GetLocalizedString("AGT_PrintersExecutor_IsPrinterMapped_GetPrinters_Failure"), CurrentAction.Name, CurrentAction.IdPrinter));

                return false;
            }

            return printers.Contains(FullPrinterAddress, StringComparer.OrdinalIgnoreCase);
        }
        #endregion
    }
}
