/*
 * Applies or removes one registry value for the user. The constructor marks the action as
 * policy-based when its raw target path starts with the user or system policies path. Policy-based
 * work is passed to an agent proxy as a clone of the action carrying the resolved path and name.
 * Other values are written directly under HKEY_CURRENT_USER: the key is created if missing and the
 * value is converted by its declared type. Removal deletes the value and then the key if it is
 * left empty. Every apply or revert also flags a refresh: policies for policy values, and Explorer
 * or Explorer-with-environment refresh for standard values under the shell folders or environment
 * paths.
 */
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.DynamicTokens.Controller;
using Dravenor.Vuem.Common.Libraries;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using static Dravenor.Common.Globalization.LocalizationManager;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Executors

{
    public class VuemRegistryValueExecutor : VuemTaskExecutor<VUEMUserAssignedRegValue>
    {
        /* This flag will be set to true when target path begins with
        the user or the system policies registry path (case insensitive)
        */
        private readonly bool _isPolicyBased;
        /// <summary>
        /// Only the policy apply and revert paths use this proxy.
        /// </summary>
        private readonly AgentProxyClient _agentProxy;

        public VuemRegistryValueExecutor(ILogger logger, IAgentSettings agentSettings, VUEMUserAssignedRegValue action, AgentProxyClient agentProxy, bool previouslyProcessed = false)
                                    : base(logger, agentSettings, action, previouslyProcessed)
        {
            _agentProxy = agentProxy;

            // Define the associated management entity
            Entity = VuemEntityType.RegValue;

            // The raw TargetPath is tested before any expansion, case-insensitively with the
            // invariant culture. A path that only becomes a policy path after tokens are replaced
            // is handled as a standard value.
            _isPolicyBased = CurrentAction.TargetPath.StartsWith(Globals.vuemUserPolicyPath, true, CultureInfo.InvariantCulture) ||
                             CurrentAction.TargetPath.StartsWith(Globals.vuemSystemPolicyPath, true, CultureInfo.InvariantCulture);
        }

        #region Action Methods

        /// <summary>
        /// Add creates the value and Remove deletes it. Any other action type falls through to
        /// creation after the switch.
        /// </summary>
        protected override bool ExecuteAssociatedTaskMethod()
        {
            switch (CurrentAction.ActionType)
            {
                case RegValueActionTypes.Add:

                    return ExecuteCreateRegistryEntry();

                case RegValueActionTypes.Remove:

                    return RemoveExistingRegistryValueIfAny();
            }

            return ExecuteCreateRegistryEntry();
        }

        protected bool ExecuteCreateRegistryEntry()
        {
            // detect if we are processing a policy based setting in which case the agent service will do the job instead of the user agent in the User space
            if (_isPolicyBased)
                return ProcessPolicyRegistryValue();
            else
                return ProcessStandardRegistryValue();
        }

        /// <summary>
        /// Reverting an Add removes the value. Reverting a Remove has nothing to restore and
        /// succeeds without touching the registry. Any other action type also removes the value.
        /// </summary>
        protected override bool ProcessAssociatedRevertTaskMethod()
        {
            Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Instance.GetLocalizedString("AGT_RegValuesExecutor_DebugExecuteVuemRegValue_Revert_InProgress"), CurrentAction.Name, CurrentAction.IdRegValue, (CurrentAction.ActionType == RegValueActionTypes.Add ? Instance.GetLocalizedString("AGT_RegValuesExecutor_DebugExecuteVuemRegValue_Revert_OpType_Remove") : Instance.GetLocalizedString("AGT_RegValuesExecutor_DebugExecuteVuemRegValue_Revert_OpType_Skip"))));

            switch (CurrentAction.ActionType)
            {
                case RegValueActionTypes.Add:

                    return RemoveExistingRegistryValueIfAny();

                case RegValueActionTypes.Remove:

                    return true;
            }
            return RemoveExistingRegistryValueIfAny();
        }
        #endregion

        protected bool RemoveExistingRegistryValueIfAny()
        {
            if (_isPolicyBased)
                return RevertPolicyRegistryValue();
            else
                return RevertStandardRegistryValue();
        }

        /// <summary>
        /// The path is resolved with environment variables and then tokens, while the name gets
        /// token replacement only. A missing key is created before the value is written. The
        /// finally block sets refresh flags whether the write succeeded, failed or threw, and it
        /// tests the raw TargetPath and TargetName. If both conditions match, the environment check
        /// runs second, so ExplorerWithEnvChanges wins.
        /// </summary>
        protected bool ProcessStandardRegistryValue()
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Instance.GetLocalizedString("AGT_RegValuesExecutor_DebugExecuteVuemRegValue_InProgress"), CurrentAction.Name, CurrentAction.IdRegValue, CurrentAction.ActionType));

            string regValTarget = DynamicTokensController.ReplaceDynamicTokens(DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.TargetPath));
            string regValName = DynamicTokensController.ReplaceDynamicTokens(CurrentAction.TargetName);

            try
            {
                using (RegistryKey localUser = Registry.CurrentUser)
                {
                    CreateRegistryRootIfNeeded(localUser, regValTarget);
                    // Returns false when the key cannot be opened for writing. Conversion errors
                    // from the value type throw and are caught below.
                    return SetRegistryValue(localUser, regValTarget, regValName, false);
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }
            finally
            {
                //Detecting actions targeting any of Explorer locations and then toggling RefreshRequired boolean and setting Explorer refresh type
                if (CurrentAction.TargetPath.StartsWith(Globals.VuemUserShellFolders, true, CultureInfo.InvariantCulture))
                {
                    RefreshRequired = true;
                    RefreshType = RefreshType.Explorer;
                }

                if (CurrentAction.TargetPath.StartsWith(Globals.VuemUserHKCUEnvironmentPathKey, true, CultureInfo.InvariantCulture) &&
                    CurrentAction.TargetName.StartsWith(Globals.USER_ENVIRONEMNT_VARIABLE_PATH, true, CultureInfo.InvariantCulture))
                {

                    RefreshRequired = true;
                    RefreshType = RefreshType.ExplorerWithEnvChanges;
                }
            }
        }

        protected bool ProcessPolicyRegistryValue()
        {
            //This is a kind of proxy to get around Windows lack of support for policies impersonation by the user context!!... 
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Instance.GetLocalizedString("AGT_RegValuesExecutor_DebugExecuteVuemPolicyRegValue_InProgress"), CurrentAction.Name, CurrentAction.IdRegValue, CurrentAction.ActionType));

            // dynamic token translation
            string regValTarget = DynamicTokensController.ReplaceDynamicTokens(DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.TargetPath));
            string regValName = DynamicTokensController.ReplaceDynamicTokens(CurrentAction.TargetName);

            try
            {
                // The resolved path and name are assigned to the clone, and CurrentAction's own
                // fields are not assigned here, so the refresh and revert logic still read the raw
                // values.
                VUEMUserAssignedRegValue actionToProcess = (VUEMUserAssignedRegValue)CurrentAction.Clone();

                actionToProcess.TargetPath = regValTarget;
                actionToProcess.TargetName = regValName;

                // The proxy receives the associated item's key name and the Apply operation. Its
                // boolean result becomes the task result.
                return _agentProxy.ProcessPolicyRegistryValue(actionToProcess, AssociatedItem.Key.Name, PrivilegedRegistryAction.Apply);
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }
            finally
            {
                //setting Policies refresh type
                RefreshRequired = true;
                // Set in finally, so the Policies refresh is requested even when the proxy call
                // fails or throws.
                RefreshType = RefreshType.Policies;
            }
        }

        /// <summary>
        /// Opens the target key writable and returns false if that fails. The value is then written
        /// according to TargetType. A TargetType matching none of the cases writes nothing but
        /// still returns true. isPolicy only suppresses debug logging here.
        /// </summary>
        protected bool SetRegistryValue(RegistryKey myKey, string regValTarget, string regValName, bool isPolicy = false)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode && !isPolicy)
                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Instance.GetLocalizedString("AGT_RegValuesExecutor_SetRegistryValue_InProgress"), CurrentAction.Name, CurrentAction.IdRegValue));

            using (RegistryKey key = myKey.OpenSubKey(regValTarget, true))
            {
                if (key == null) return false;

                if (AgentSettings.AgentLogs.AgentDebugMode && !isPolicy)
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Instance.GetLocalizedString("AGT_RegValuesExecutor_SetRegistryValue_RegPath"), CurrentAction.Name, CurrentAction.IdRegValue));

                RegistryValueKind targetType;
                switch (CurrentAction.TargetType)
                {
                    case Globals.RegTypeDword:

                        // TargetValue is parsed as an unsigned 32-bit number and its bytes are
                        // reinterpreted as Int32, so values above Int32.MaxValue keep their bit
                        // pattern. For example, "4294967295" becomes -1 and is stored as
                        // 0xFFFFFFFF. Unlike the other types, no token replacement is applied.
                        // Text that is not numeric or is out of range throws.
                        targetType = RegistryValueKind.DWord;

                        // Convert a suited string value to INT32
                        var valueAsInt =
                            BitConverter.ToInt32(
                                BitConverter.GetBytes(
                                    UInt32.Parse(CurrentAction.TargetValue)),
                                0);

                        key.SetValue(regValName, valueAsInt, targetType);

                        break;

                    case Globals.RegTypeString:

                        targetType = RegistryValueKind.String;

                        string myString = DynamicTokensController.ReplaceDynamicTokens(CurrentAction.TargetValue);

                        key.SetValue(regValName, myString, targetType);

                        break;

                    case Globals.RegTypeExpandString:

                        targetType = RegistryValueKind.ExpandString;

                        string myExpandstring = DynamicTokensController.ReplaceDynamicTokens(CurrentAction.TargetValue);

                        key.SetValue(regValName, myExpandstring, targetType);

                        break;

                    case Globals.RegTypeMultiString:

                        targetType = RegistryValueKind.MultiString;

                        string myMultistring = DynamicTokensController.ReplaceDynamicTokens(CurrentAction.TargetValue);

                        // Splits on ';', so "a;b" becomes two strings. Empty segments are kept, so
                        // "a;;b" yields three entries with an empty middle one.
                        key.SetValue(regValName, myMultistring.Split(';'), targetType);

                        break;

                    case Globals.RegTypeBinary:

                        targetType = RegistryValueKind.Binary;
                        // Tokens are replaced first, and MiscUtils.StrToByteArray then produces
                        // the bytes that are written.
                        byte[] value = MiscUtils.StrToByteArray(DynamicTokensController.ReplaceDynamicTokens(CurrentAction.TargetValue));

                        key.SetValue(regValName, value, targetType);

                        break;
                }

                return true;
            }
        }

        /// <summary>
        /// A key that opens read-only already exists and needs nothing more. For a standard value,
        /// the whole path is created at once. For a policy value, creation is handed to
        /// CreatePolicySubKey, which only creates keys beneath a recognized policies root.
        /// </summary>
        protected void CreateRegistryRootIfNeeded(RegistryKey myKey, string regValTarget, bool isPolicy = false)
        {
            if (myKey.OpenSubKey(regValTarget) != null)
                return;

            if (AgentSettings.AgentLogs.AgentDebugMode && !isPolicy)
                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Instance.GetLocalizedString("AGT_RegValuesExecutor_CreateRegistryRootIfNeeded_RootDoesNotExist"), CurrentAction.Name, CurrentAction.IdRegValue));

            if (!isPolicy)
                myKey.CreateSubKey(regValTarget);
            else
                CreatePolicySubKey(myKey);
        }
        /// <summary>
        /// Uses the raw CurrentAction.TargetPath, not the resolved path the caller received. The
        /// user-root check runs after the system-root check, so when both prefixes match, the user
        /// root is kept. When the policies root cannot be opened writable, the null-conditional
        /// call skips creation.
        /// </summary>
        protected void CreatePolicySubKey(RegistryKey myKey)
        {
            string policiesRoot = null;

            // This one should ALWAYS be the detected policy root path, otherwise there is a bug. But we will never create a policy branch out of
            // the root path
            if (CurrentAction.TargetPath.StartsWith(Globals.vuemSystemPolicyPath, true, CultureInfo.InvariantCulture))
                policiesRoot = Globals.vuemSystemPolicyPath;

            if (CurrentAction.TargetPath.StartsWith(Globals.vuemUserPolicyPath, true, CultureInfo.InvariantCulture))
                policiesRoot = Globals.vuemUserPolicyPath;

            // return right away in case we would try to generate a policy outside the specification which would raise an exception
            if (policiesRoot == null) return;

            string policySubkey = null;

            // if this is only the base root then no need to do all thie parsing and just leave null as will be no create in policySubkey is null below
            if (!CurrentAction.TargetPath.Equals(policiesRoot, StringComparison.CurrentCultureIgnoreCase))
            {
                // Removes the root plus one separator character. For example, with root R and
                // target path R\A\B, policySubkey becomes A\B, which is created under R.
                policySubkey = CurrentAction.TargetPath.Remove(0, policiesRoot.Length + 1);
            }

            if (policySubkey == null) return;

            using (RegistryKey policiesPath = myKey.OpenSubKey(policiesRoot, true))
            {
                // create the last subkey if any
                policiesPath?.CreateSubKey(policySubkey);
            }
        }

        /// <summary>
        /// Mirrors ProcessStandardRegistryValue: the same path resolution and the same refresh
        /// flags set in finally, even when the deletion fails.
        /// </summary>
        protected bool RevertStandardRegistryValue()
        {
            string regValTarget = DynamicTokensController.ReplaceDynamicTokens(DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.TargetPath));
            string regValName = DynamicTokensController.ReplaceDynamicTokens(CurrentAction.TargetName);

            try
            {
                using (RegistryKey localUser = Registry.CurrentUser)
                {
                    return DeleteRegistryValueAndParentKeyIfEmpty(localUser, regValTarget, regValName);
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }
            finally
            {
                //Detecting actions targetting any of Explorer locations and then toggling RefreshRequired boolean and setting Explorer refresh type
                if (CurrentAction.TargetPath.StartsWith(Globals.VuemUserShellFolders, true, CultureInfo.InvariantCulture))
                {
                    RefreshRequired = true;
                    RefreshType = RefreshType.Explorer;
                }

                if (CurrentAction.TargetPath.StartsWith(Globals.VuemUserHKCUEnvironmentPathKey, true, CultureInfo.InvariantCulture) &&
                    CurrentAction.TargetName.StartsWith(Globals.USER_ENVIRONEMNT_VARIABLE_PATH, true, CultureInfo.InvariantCulture))
                {

                    RefreshRequired = true;
                    RefreshType = RefreshType.ExplorerWithEnvChanges;
                }
            }
        }

        /*    Returns True if the value has been deleted with or without parent key deleting
                Returns False if the target key does not exist or cannot be opened
        */
        protected bool DeleteRegistryValueAndParentKeyIfEmpty(RegistryKey myKey, string regValTarget, string regValName, bool isPolicy = false)
        {
            bool IsEmpty = false;
            // if target path doe not exist: ignore!
            if (myKey.OpenSubKey(regValTarget) == null)
            {
                if (AgentSettings.AgentLogs.AgentDebugMode && !isPolicy)
                    Logger.AddException(MiscUtils.GetCodePath(), string.Format(Instance.GetLocalizedString("AGT_RegValuesExecutor_DeleteRegistryValueAndParentKeyIfEmpty_IgnoreTaskTarget"), CurrentAction.Name, CurrentAction.IdRegValue));

                return false;
            }

            if (AgentSettings.AgentLogs.AgentDebugMode && !isPolicy)
                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Instance.GetLocalizedString("AGT_RegValuesExecutor_DeleteRegistryValueAndParentKeyIfEmpty_Revert_RegKey"), CurrentAction.Name, CurrentAction.IdRegValue));

            // The key is reopened writable. If it opened read-only but cannot be opened for
            // writing, false is returned.
            using (RegistryKey key = myKey.OpenSubKey(regValTarget, true))
            {
                if (key == null) return false;

                if (AgentSettings.AgentLogs.AgentDebugMode && !isPolicy)
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Instance.GetLocalizedString("AGT_RegValuesExecutor_DeleteRegistryValueAndParentKeyIfEmpty_Revert_DeletingRegVal"), CurrentAction.Name, CurrentAction.IdRegValue));

                // With throwOnMissingValue set to true, DeleteValue throws ArgumentException when
                // the value is absent. Reverting a value that is already gone therefore ends in
                // the caller's catch and returns false. Only the target key itself may be deleted
                // afterwards, never its parents.
                key.DeleteValue(regValName, true);

                // delete the key right away if it is empty
                if (key.ValueCount == 0 && key.SubKeyCount == 0) IsEmpty = true;
            }

            // needs to be done out of the using construct due to permission issues
            if (IsEmpty) myKey.DeleteSubKey(regValTarget, true);

            //We have interacted enough with registry = sucess!
            return true;
        }

        /// <summary>
        /// Same cloning and token resolution as ProcessPolicyRegistryValue, but it sends the Revert
        /// operation to the proxy. The Policies refresh is again set whatever the outcome.
        /// </summary>
        protected bool RevertPolicyRegistryValue()
        {
            string regValTarget = DynamicTokensController.ReplaceDynamicTokens(DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.TargetPath));
            string regValName = DynamicTokensController.ReplaceDynamicTokens(CurrentAction.TargetName);

            try
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Instance.GetLocalizedString("AGT_RegValuesExecutor_PolicyBasedExecution_InProgressRemoval"), CurrentAction.Name, CurrentAction.IdRegValue));

                VUEMUserAssignedRegValue actionToProcess = (VUEMUserAssignedRegValue)CurrentAction.Clone();

                actionToProcess.TargetPath = regValTarget;
                actionToProcess.TargetName = regValName;

                return _agentProxy.ProcessPolicyRegistryValue(actionToProcess, AssociatedItem.Key.Name, PrivilegedRegistryAction.Revert);
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }
            finally
            {
                //setting Policies refresh type
                RefreshRequired = true;
                RefreshType = RefreshType.Policies;
            }
        }
    }
}
