/*
 * Maps a user's network drive for one assigned action and removes it again on revert. Execution
 * expands environment variables and then dynamic tokens in the target path and display name,
 * clears whatever holds the requested letter, checks that the file server answers, writes the
 * display label and then connects, with stored credentials if the action asks for them. Two
 * special DriveLetter constants change that path: the HomeDriver value connects with an empty
 * letter and skips removal and labelling, and the LogonDriver value has no fixed letter, so one is
 * picked from a static reservation list shared by all instances. Shared static state also records
 * when each drive letter was last disconnected, so a new connection on that letter can be delayed
 * until a 3000 ms window has passed. The SelfHealing and SetAsHomeDriveEnabled flags read by
 * ProcessAdvancedFeatures and RemoveExistingNetworkDriveIfAny are set only by
 * PopulateAdvancedSettings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.DynamicTokens.Controller;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Executors
{


    /// <summary>
    /// HomeDriveAssigned caches the letter picked for a logon-drive request, so all calls to
    /// GetRequestedDriveLetter on one instance see the same letter rather than reserving several.
    /// </summary>
    public class VuemNetworkDriveExecutor : VuemTaskExecutor<VUEMUserAssignedNetDrive>
    {
        /// <summary>
        /// Stays false unless an agent-enforced self-heal advanced option is present and its
        /// integer value converts to true.
        /// </summary>
        private bool SelfHealing;
        /// <summary>
        /// Stays false unless an agent-enforced home-drive-assignment advanced option is present
        /// and its integer value converts to true; it enables both SetAsHomeDrive and the
        /// environment reset during revert.
        /// </summary>
        private bool SetAsHomeDriveEnabled;
        /// <summary>
        /// Letter with colon reserved for a logon-drive request; empty until first requested, and
        /// still empty if no letter was free.
        /// </summary>
        private string HomeDriveAssigned;


        /// <summary>
        /// Entity is fixed to NetDrivMapping; for the home-drive constant the caller's
        /// previouslyProcessed value is overridden to false.
        /// </summary>
        public VuemNetworkDriveExecutor(ILogger logger, IAgentSettings agentSettings, VUEMUserAssignedNetDrive action, bool previouslyProcessed = false) :
            base(logger, agentSettings, action, previouslyProcessed)
        {
            Entity = VuemEntityType.NetDrivMapping;
            if (IsHomeDriveMappingRequest())
            {
                // do not claim already assigned home drives and drives that have pending home drives as they are easily runs in wait loops
                PreviouslyProcessed = false;
            }

            HomeDriveAssigned = string.Empty;
        }
        #region logic


        /// <summary>
        /// True when DriveLetter holds the HomeDriver constant instead of a real letter.
        /// </summary>
        private bool IsHomeDriveMappingRequest()
        {
            return CurrentAction.DriveLetter == VuemDriveConstants.HomeDriver;
        }


        /// <summary>
        /// True when DriveLetter holds the LogonDriver constant, which has no fixed letter and is
        /// given one at connect time.
        /// </summary>
        private bool IsLogonHomeDriveMappingRequest()
        {
            return CurrentAction.DriveLetter == VuemDriveConstants.LogonDriver;
        }


        /// <summary>
        /// Returns an empty string for home-drive requests, the lazily reserved letter for
        /// logon-drive requests, and otherwise the configured letter with a colon, e.g. "G" gives
        /// "G:".
        /// </summary>
        private string GetRequestedDriveLetter()
        {
            if (IsHomeDriveMappingRequest())
            {
                return string.Empty;
            }

            if (IsLogonHomeDriveMappingRequest())
            {
                if (string.IsNullOrEmpty(HomeDriveAssigned))
                {
                    // An empty result is not cached, so every later call tries to reserve a letter
                    // again until one is found.
                    HomeDriveAssigned = GetNextAvaialbleDriver();
                }

                return HomeDriveAssigned;
            }

            return CurrentAction.DriveLetter + ":";
        }


        #endregion logic


        /// <summary>
        /// Both strings are expanded for environment variables first and then for dynamic tokens;
        /// every ActionType value goes to ExecuteMapNetworkDrive.
        /// </summary>
        protected override bool ExecuteAssociatedTaskMethod()
        {
            var netDrvTargetUnc = DynamicTokensController.ReplaceDynamicTokens(DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.TargetPath));
            var netDrvTargetDisplayName = DynamicTokensController.ReplaceDynamicTokens(DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.DisplayName));

            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    $"Entered ExecuteAssociatedTaskMethod Name:{CurrentAction.Name} ID:{CurrentAction.IdNetDrive} ActionType:{CurrentAction.ActionType}");
            }

            switch (CurrentAction.ActionType)
            {
                case NetDrvActionType.Map:
                    return ExecuteMapNetworkDrive(netDrvTargetUnc, netDrvTargetDisplayName);
                default:
                    return ExecuteMapNetworkDrive(netDrvTargetUnc, netDrvTargetDisplayName);
            }
        }


        /// <summary>
        /// The steps run in order and stop at the first one that fails: free the letter, confirm
        /// the target is reachable, write the label, connect. Freeing comes first so the connect
        /// starts from a letter that no stale or other mapping holds.
        /// </summary>
        public bool ExecuteMapNetworkDrive(string netDrvTarget, string netDrvTargetDisplayName)
        {
            if (!RemoveExistingNetworkDrive(netDrvTarget))
            {
                return false;
            }

            if (!CheckFileServerConnection(netDrvTarget))
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddException(MiscUtils.GetCodePath(),
                        $"Failed to map {CurrentAction.Name} ID:{CurrentAction.IdNetDrive} as File Server connection could not be validated");
                }

                return false;
            }

            if (!SetNetworkDriveName(netDrvTarget, netDrvTargetDisplayName))
            {
                Logger.AddException(MiscUtils.GetCodePath(),
                    $"Failed to map {CurrentAction.Name} ID:{CurrentAction.IdNetDrive} as File Server connection could not be validated");
                return false;
            }

            if (!ProcessNetworkDriveConnection(netDrvTarget))
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddException(MiscUtils.GetCodePath(),
                        $"Failed to map {CurrentAction.Name} ID:{CurrentAction.IdNetDrive}");
                }

                return false;
            }
            return true;
        }


        /// <summary>
        /// The entry line is always logged and the detailed one only in debug mode; every
        /// ActionType value goes to RemoveExistingNetworkDriveIfAny with the expanded target.
        /// </summary>
        protected override bool ProcessAssociatedRevertTaskMethod()
        {
            Logger.AddEvent(MiscUtils.GetCodePath(),
                $"Entered ProcessAssociatedRevertTaskMethod Name:{CurrentAction.Name} ID:{CurrentAction.IdNetDrive}");
            var netDrvTargetUnc = DynamicTokensController.ReplaceDynamicTokens(DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.TargetPath));
            DynamicTokensController.ReplaceDynamicTokens(DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.DisplayName));
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    $"Entered ProcessAssociatedRevertTaskMethod Name:{CurrentAction.Name} ID:{CurrentAction.IdNetDrive} ActionType:{CurrentAction.ActionType}");
            }

            switch (CurrentAction.ActionType)
            {
                case NetDrvActionType.Map:
                    return RemoveExistingNetworkDriveIfAny(netDrvTargetUnc);
                default:
                    return RemoveExistingNetworkDriveIfAny(netDrvTargetUnc);
            }

        }


        /// <summary>
        /// Home-drive requests skip both features. Self-healing runs only for an action that was
        /// already processed and only when the agent is not set to enforce network drive
        /// processing; home-drive registration runs whenever its option is on.
        /// </summary>
        protected override void ProcessAdvancedFeatures()
        {
            if (IsHomeDriveMappingRequest())
            {
                return; // do nothing if the request is to set the H: drive as the default or use %homedrive%
            }

            if (SelfHealing && PreviouslyProcessed && !AgentSettings.EnforceExecution.EnforceProcessVuemNetDrives)
            {
                ProcessSelfHealing();
            }


            if (SetAsHomeDriveEnabled)
            {
                SetAsHomeDrive();
            }
        }


        /// <summary>
        /// Each flag is set only when an agent-enforced option with that name exists; its Value is
        /// parsed with int.Parse, which throws on non-numeric text, and converted with IntToBool.
        /// </summary>
        protected override void PopulateAdvancedSettings()
        {
            if (AdvancedSettings.Any(a => a.EnforcementType == VUEMActionAvanceOptEnforceType.Agent && a.Name == KeyWords.NETWORK_DRIVE_SELF_HEAL))
            {
                SelfHealing = MiscUtils.IntToBool(int.Parse(AdvancedSettings.Find(s => s.Name == KeyWords.NETWORK_DRIVE_SELF_HEAL).Value));
            }

            if (AdvancedSettings.Any(p => p.EnforcementType == VUEMActionAvanceOptEnforceType.Agent && p.Name == KeyWords.HOME_DRIVE_ASSIGNMENT))
            {
                SetAsHomeDriveEnabled = MiscUtils.IntToBool(int.Parse(AdvancedSettings.Find(s => s.Name == KeyWords.HOME_DRIVE_ASSIGNMENT).Value));
            }
        }


        /// <summary>
        /// Returns false only when disconnecting the configured letter fails; every other branch
        /// returns true.
        /// </summary>
        protected bool RemoveExistingNetworkDrive(string targetNetworkPath)
        {
            if (IsHomeDriveMappingRequest())
            {
                return true; // nothing to do as we do not want to remove G: as it will not cause conflict with H: so simply map to G: as the assigned new H:
            }

            if (IsLogonHomeDriveMappingRequest())
            {
                // Logon-drive requests have no fixed letter to clear, so every drive already
                // mapped to the same UNC target is disconnected instead, and the result of that is
                // not passed on.
                DisconnectNetworkDriveTarget(targetNetworkPath);
                return true; // nothing to do as we do not want to remove G: as it will not cause conflict with H: so simply map to G: as the assigned new H:
            }

            if (IsDriveInUse())
            {
                // IsReady separates a live mapping from one that is still listed but can no longer
                // be reached.
                var drive = new DriveInfo(CurrentAction.DriveLetter + ":");

                if (drive.IsReady) // Pre-existant drive case
                {
                    if (!DisconnectNetworkDrive()) // remove expired drive first
                    {
                        return false;
                    }
                }
                // Drive is expired or missing so remove connection

                else
                {
                    if (AgentSettings.AgentLogs.AgentDebugMode)
                    {
                        Logger.AddEvent(MiscUtils.GetCodePath(),
                            $"Trying to restore existing drive for Name:{CurrentAction.Name} ID:{CurrentAction.IdNetDrive}");
                    }

                    // For an unreachable drive a reconnect is tried first and only logged on
                    // failure; the drive is disconnected afterwards in both cases.
                    if (!RestoreNetworkDriveConnection())
                    {
                        Logger.AddException(MiscUtils.GetCodePath(),
                            $"Failed to restore network connection from dead drive:{CurrentAction.Name} ID:{CurrentAction.IdNetDrive} removing it");
                    }

                    if (!DisconnectNetworkDrive())
                    {
                        return false;
                    }
                }

            }
            else
            {
                // A letter that is not in use may still be held by a remembered mapping; that is
                // cleared without changing the return value.
                TryDisconnectNetworkDriveIfRemembered();
            }
            return true;
        }


        /// <summary>
        /// Exceptions from the remembered-drive lookup or the disconnect are logged and not
        /// rethrown.
        /// </summary>
        protected void TryDisconnectNetworkDriveIfRemembered()
        {
            try
            {

                // Trying to remove the drive connection using normal manner failed so dropping it as a last resort
                // Possibly an invalid remembered drive connection due to a file lock
                if (NetworkResourcesUtils.GetRememberedNetworkDrivesLetters().Contains(CurrentAction.DriveLetter + ":"))
                {
                    if (AgentSettings.AgentLogs.AgentDebugMode)
                    {
                        Logger.AddEvent(MiscUtils.GetCodePath(),
                            $"Trying to remove an invalid recenet drive connection for Name:{CurrentAction.Name} ID:{CurrentAction.IdNetDrive}");
                    }

                    DisconnectNetworkDrive();
                }
            }
            catch (Exception exc)
            {
                Logger.AddException(MiscUtils.GetCodePath(), exc.Message);
            }
        }


        /// <summary>
        /// Deletes the per-user Network subkey named after the UNC path with every backslash
        /// replaced by '#', e.g. \\srv\share becomes ##srv#share. A missing Network key returns
        /// early and a missing subkey is ignored because throwOnMissingSubKey is false.
        /// </summary>
        public static void RemoveNetworkDriveKey(string uncPath)
        {
            using (var networkKey = Registry.CurrentUser.OpenSubKey(@"Network", true))
            {
                if (networkKey == null)
                {
                    return;
                }

                uncPath = uncPath.Replace('\\', '#');

                networkKey.DeleteSubKey(uncPath, false);
            }
        }


        /// <summary>
        /// Every exception, including the one thrown below when the password cannot be decrypted,
        /// is logged and turned into a false return.
        /// </summary>
        protected bool ProcessNetworkDriveConnection(string netDrvTarget)
        {
            try
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        $"Trying to connect Name:{CurrentAction.Name} ID:{CurrentAction.IdNetDrive} at Drive Letter:{GetRequestedDriveLetter()}");
                }

                // A logon-drive request for which no free letter could be reserved fails here,
                // before any delay or connect is attempted.
                if (IsLogonHomeDriveMappingRequest() && string.IsNullOrEmpty(GetRequestedDriveLetter()))
                {
                    if (AgentSettings.AgentLogs.AgentDebugMode)
                    {
                        Logger.AddException(MiscUtils.GetCodePath(),
                            $"Failed to map network drive{CurrentAction.Name} ID:{CurrentAction.IdNetDrive} due to drive mapping are busy or unavailable");
                    }
                    return false;
                }

                // Waits out the remainder of the 3000 ms window if this letter was disconnected
                // recently; for example, a disconnect 1200 ms ago gives an 1800 ms sleep on the
                // current thread.
                var delayInMilliseconds = CheckSameHostMappingDelay(GetRequestedDriveLetter());
                if (delayInMilliseconds > 0)
                {
                    Thread.Sleep(delayInMilliseconds);
                }

                // UseExtCredentials is an integer flag; zero connects as the current user. The
                // boolean arguments are false only for home-drive requests.
                if (!MiscUtils.IntToBool(CurrentAction.UseExtCredentials))
                {
                    NetworkDriveUtils.ConnectDrive(GetRequestedDriveLetter(), netDrvTarget, !IsHomeDriveMappingRequest()); //Third input Persist as TRUE or FALSE is identical as there is no default
                }
                else
                {

                    // The encrypted credential is read from the session data under a key formatted
                    // with this drive's ID.
                    var encryptedCredential = AgentSettings.DataRepository.GetSessionAgentEncryptedData(string.Format(DataRepositoryKeyWords.SESSION_AGENT_VUEM_LOGON_CRED_KEY, CurrentAction.IdNetDrive));
                    var password = GetDecryptedPassword(encryptedCredential);
                    if (password == null)
                    {
                        throw new ArgumentException("Unable to decrypt password so unable to attempt to connect drive");
                    }
                    NetworkDriveUtils.ConnectDrive(GetRequestedDriveLetter(), netDrvTarget, !IsHomeDriveMappingRequest(), CurrentAction.ExtLogin, password, !IsHomeDriveMappingRequest()); // Third input Persist as TRUE or FALSE is identical as there is no default
                }
            }
            catch (Exception exc)
            {
                Logger.AddException(MiscUtils.GetCodePath(), exc.Message);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Labels are set only when HKCU\Network exists. If that key is missing, a warning is
        /// logged in debug mode and true is still returned, so the mapping goes ahead without a
        /// label; a false result or an exception from SetNetworkDriveLabel stops the mapping.
        /// </summary>
        protected bool SetNetworkDriveName(string netDrvTarget, string netDrvTargetDisplayName)
        {
            if (IsHomeDriveMappingRequest())
            {
                return true; // no name required for home drives
            }

            using (var networkKey = Registry.CurrentUser.OpenSubKey(@"Network"))
            {
                if (networkKey != null)
                {
                    try
                    {
                        if (AgentSettings.AgentLogs.AgentDebugMode)
                        {
                            Logger.AddEvent(MiscUtils.GetCodePath(),
                                $"Setting drive {CurrentAction.Name} ID:{CurrentAction.IdNetDrive} label to specified name");
                        }
                        return NetworkDriveUtils.SetNetworkDriveLabel(netDrvTarget, netDrvTargetDisplayName);
                    }
                    catch (Exception exc)
                    {
                        Logger.AddException(MiscUtils.GetCodePath(), exc.Message);
                        return false;
                    }
                }

                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddWarning(MiscUtils.GetCodePath(),
                        $"Failed to set drive {CurrentAction.Name} ID:{CurrentAction.IdNetDrive} label to specified name as the drive mapping registry key does not exists");
                }

            }
            return true;
        }


        /// <summary>
        /// Passes if the SMB check succeeds or, when it does not, if the target directory is found;
        /// both use the configured timeout. Exceptions count as unreachable.
        /// </summary>
        protected bool CheckFileServerConnection(string netDrvTarget)
        {
            try
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        $"Trying to connect name{CurrentAction.Name} ID:{CurrentAction.IdNetDrive}");
                }

                return NetworkDriveUtils.IsSMBAvailable(netDrvTarget, AgentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue) || IOHelper.DirectoryExistsAsync(netDrvTarget, AgentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue);
            }
            catch (Exception exc)
            {
                Logger.AddException(MiscUtils.GetCodePath(), exc.Message);
                return false;
            }
        }


        /// <summary>
        /// Asks for the remembered connection on the configured letter to be re-established; false
        /// only if that call throws.
        /// </summary>
        protected bool RestoreNetworkDriveConnection()
        {
            try
            {
                NetworkDriveUtils.RestoreConnection(CurrentAction.DriveLetter + ":");
            }
            catch (Exception exc)
            {
                Logger.AddException(MiscUtils.GetCodePath(), exc.Message);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Deletes HKCU\Network\&lt;letter&gt; with all its subkeys when present; the letter is
        /// used without a colon, e.g. "G". Errors are logged and not rethrown.
        /// </summary>
        protected void CleanNetworkDrivesRegistryIfNeeded()
        {
            try
            {
                var keyToRemove = $@"Network\{CurrentAction.DriveLetter}";
                if (Registry.CurrentUser.OpenSubKey(keyToRemove) != null)
                {
                    Registry.CurrentUser.OpenSubKey(@"Network", true).DeleteSubKeyTree(CurrentAction.DriveLetter);
                }
            }
            catch (Exception exc)
            {
                Logger.AddException(MiscUtils.GetCodePath(), exc.Message);
            }
        }


        /// <summary>
        /// Same cleanup as the overload above, but for a letter string passed in by the caller,
        /// used when drives are found by target.
        /// </summary>
        protected void CleanNetworkDrivesRegistryIfNeeded(string driverLetter)
        {
            try
            {
                var keyToRemove = $@"Network\{driverLetter}";
                if (Registry.CurrentUser.OpenSubKey(keyToRemove) != null)
                {
                    Registry.CurrentUser.OpenSubKey(@"Network", true).DeleteSubKeyTree(driverLetter);
                }
            }
            catch (Exception exc)
            {
                Logger.AddException(MiscUtils.GetCodePath(), exc.Message);
            }
        }


        /// <summary>
        /// The delay timestamp is recorded only when the disconnect call returns normally, while
        /// the registry entry for the letter is removed in finally, so it is removed even when the
        /// disconnect throws.
        /// </summary>
        protected bool DisconnectNetworkDrive()
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $"Trying to remove network drive for {CurrentAction.Name} ID:{CurrentAction.IdNetDrive}");
            }

            try
            {
                NetworkDriveUtils.DisconnectDrive(CurrentAction.DriveLetter + ":", true);
                UpdateGPPHostDriveConnectionTimestamp(CurrentAction.DriveLetter + ":");
            }
            catch (Exception exc)
            {
                Logger.AddException(MiscUtils.GetCodePath(), exc.Message);
                return false;
            }
            finally
            {
                CleanNetworkDrivesRegistryIfNeeded();
            }

            return true;
        }


        /// <summary>
        /// Disconnects every drive mapped to the given UNC target and records the delay timestamp
        /// for each. It returns false at the first disconnect that throws, and true when the lookup
        /// fails or finds no drives.
        /// </summary>
        protected bool DisconnectNetworkDriveTarget(string target)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    $"Trying to disconnect target network drive (if any) for Name:{CurrentAction.Name} ID:{CurrentAction.IdNetDrive} for UNC:{target}");
            }


            List<string> drivesAssociatedWithTarget;
            if (NetworkResourcesUtils.FindExistingNetworkDrivesTargets(target, out drivesAssociatedWithTarget))
            {
                if (drivesAssociatedWithTarget.Count > 0)
                {
                    for (var i = 0; i < drivesAssociatedWithTarget.Count; i++)
                    {
                        var drive = drivesAssociatedWithTarget[i];

                        try
                        {
                            NetworkDriveUtils.DisconnectDrive(drive, true);
                            UpdateGPPHostDriveConnectionTimestamp(drive);
                            if (AgentSettings.AgentLogs.AgentDebugMode)
                            {
                                Logger.AddEvent(MiscUtils.GetCodePath(), $"Removed drive connection for {drive} against targer {target}");
                            }
                            continue; // Continue on with for next index
                        }
                        catch (Exception e)
                        {
                            Logger.AddException(MiscUtils.GetCodePath(), e.Message);
                            return false; //Anti-tampering revert will reattempt to reconnect the target connection
                        }
                        finally
                        {
                            CleanNetworkDrivesRegistryIfNeeded(drive);
                            // Runs once for each drive found; repeated deletes are harmless
                            // because a missing key is ignored.
                            RemoveNetworkDriveKey(target);
                        }
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Checks whether the mapping is gone and, if so, runs a new executor for the same action.
        /// If either lookup of drives in use fails, it logs and returns without reconnecting.
        /// </summary>
        protected void ProcessSelfHealing()
        {
            var attemptReconnect = false;
            var originalAction = CurrentAction; //Caching for latter user when resolving conflict

            if (IsLogonHomeDriveMappingRequest())
            {
                List<string> networkDriveTargetsInUse;
                if (NetworkDriveUtils.GetUsedNetworkDrivesTargets(out networkDriveTargetsInUse))
                {
                    // Logon-drive requests have no fixed letter, so the expanded target, with
                    // trailing separators trimmed and upper-cased, is compared with the targets in
                    // use.
                    var targetToCheck = DynamicTokensController.ReplaceDynamicTokens(DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.TargetPath)).TrimEnd(Path.DirectorySeparatorChar).ToUpper();

                    if (!networkDriveTargetsInUse.Contains(targetToCheck))
                    {
                        attemptReconnect = true;
                    }
                }
                else
                {
                    Logger.AddException(MiscUtils.GetCodePath(), $"Failed to call function GetUsedNetworkDrivesTargets() when checking {CurrentAction.Name} ID:{CurrentAction.IdNetDrive}");
                    return;
                }
            }
            else
            {
                List<string> networkDriveLetters;
                if (!NetworkDriveUtils.GetUsedDrivesLetters(out networkDriveLetters))
                {
                    Logger.AddException(MiscUtils.GetCodePath(), $"Failed to call function GetUsedDrivesLetters() when checking {CurrentAction.Name} ID:{CurrentAction.IdNetDrive}");
                    return;
                }

                // Other requests are treated as broken when their letter with colon is no longer
                // among the used letters.
                if (!networkDriveLetters.Contains(CurrentAction.DriveLetter + ":"))
                {
                    attemptReconnect = true;
                }
            }

            if (!attemptReconnect)
            {
                return; // No need to reconnect as the drive is still connected
            }

            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $"A broken drive connection has been identified and {CurrentAction.Name} ID:{CurrentAction.IdNetDrive} is attempting to re-establish" +
                                                         " the connection with its prvious set of parameters");
            }

            // The new instance starts with its own empty HomeDriveAssigned and flags, so a
            // logon-drive request reserves a letter again; a failed run is only logged.
            var executor = new VuemNetworkDriveExecutor(Logger, AgentSettings, originalAction);
            if (!((IVuemTaskExecutor)executor).ExecuteVuemTask()) //Cloned instance executor to prevent property value reinitialization
            {
                Logger.AddException(MiscUtils.GetCodePath(), $"Failed to attemp reconenct {CurrentAction.Name} ID:{CurrentAction.IdNetDrive}");
            }
        }


        /// <summary>
        /// True when the letter with colon is among the used network drive letters or its root
        /// directory is found within the timeout. If the list cannot be read, only the directory
        /// check decides.
        /// </summary>
        protected bool IsDriveInUse()
        {
            //We need to use NetworkDriveUtils.GetUsedNetworkDrivesLetters because Directory.Exists() and other basic operator calls will do a network check crawl which will be time consuming
            List<string> networkDriveLetters;
            if (!NetworkDriveUtils.GetUsedNetworkDrivesLetters(out networkDriveLetters))
            {
                Logger.AddException(MiscUtils.GetCodePath(), $"Failed to call function GetUsedNetworkDrivesLetters() when checking {CurrentAction.Name} ID:{CurrentAction.IdNetDrive}");
                return IOHelper.DirectoryExistsAsync(CurrentAction.DriveLetter + ":", AgentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue); //example: G:\
            }

            return networkDriveLetters.Contains(CurrentAction.DriveLetter + ":") ||
                   IOHelper.DirectoryExistsAsync(CurrentAction.DriveLetter + ":", AgentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue); //example: G:\
        }


        /// <summary>
        /// When the home-drive option is on, the environment home-drive values are reset before the
        /// mapping is removed.
        /// </summary>
        protected bool RemoveExistingNetworkDriveIfAny(string netDrvTarget)
        {
            if (SetAsHomeDriveEnabled)
            {
                ProcessSetAsHomeDriveRevert(); //Set assigned drive letter in the HomeDrive* keys back to H: before continuing in case the HomeDrive* keys was changed
            }

            return RemoveExistingNetworkDrive(netDrvTarget);
        }


        /// <summary>
        /// Writes the requested letter as the home drive and the FORWARD_SLASH keyword value as the
        /// home path under HKCU\Environment, then requests a shell refresh. For a logon-drive
        /// request this reuses the cached letter, or reserves one if none is cached yet.
        /// </summary>
        protected void SetAsHomeDrive()
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Attempting to register logon drive as HomeDrive");
            }


            if (IsLogonHomeDriveMappingRequest() && string.IsNullOrEmpty(GetRequestedDriveLetter()))
            {
                Logger.AddException(MiscUtils.GetCodePath(), $"Failed to set {CurrentAction.Name} ID:{CurrentAction.IdNetDrive} as a Home Drive due to drive mapping are busy or unavailable");
                return;
            }

            Registry.CurrentUser.OpenSubKey(@"Environment", true).SetValue(KeyWords.HOME_DRIVER, GetRequestedDriveLetter(), RegistryValueKind.String);
            Registry.CurrentUser.OpenSubKey(@"Environment", true).SetValue(KeyWords.HOME_PATH, KeyWords.FORWARD_SLASH, RegistryValueKind.String);
            RefreshRequired = true;
            RefreshType = RefreshType.Shell;
        }


        /// <summary>
        /// Expands the ORIGINAL_HOME_DRIVE keyword and splits the result: the first two characters
        /// become the home drive and the rest becomes the home path. For example, "H:\Home\Docs"
        /// gives "H:" and "\Home\Docs". Substring(2) throws if the expansion is shorter than two
        /// characters.
        /// </summary>
        protected void ProcessSetAsHomeDriveRevert()
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Attempting to revert to default H: drive assignment");
            }

            Registry.CurrentUser.OpenSubKey(@"Environment", true).SetValue(KeyWords.HOME_DRIVER, $"{MiscUtils.Left(Environment.ExpandEnvironmentVariables(KeyWords.ORIGINAL_HOME_DRIVE), 2)}", RegistryValueKind.String);
            Registry.CurrentUser.OpenSubKey(@"Environment", true).SetValue(KeyWords.HOME_PATH, Environment.ExpandEnvironmentVariables(KeyWords.ORIGINAL_HOME_DRIVE).Substring(2), RegistryValueKind.String);
            RefreshRequired = true;
            RefreshType = RefreshType.Shell;
        }

        #region support for multi-mapping to same target host necessitating unique much have mapping conneciton per UNC host

        /// <summary>
        /// Length of the window, in Environment.TickCount milliseconds, during which a new
        /// connection on a recently disconnected letter is delayed.
        /// </summary>
        private static int driveConnectionRegistrationExpireInMilliseconds = 3000;
        /// <summary>
        /// Shared by all instances: letters with colon handed out by GetNextAvaialbleDriver or
        /// added by ReserveDrive. Entries are only removed by ClearReservation.
        /// </summary>
        private static List<string> _driveReservation = new List<string>(); //concurrency support

        // Register the current Host and the last attempted connection time in milliseconds to a dictioanry.
        // This is not to prevent settings drive conenction but rather ideal or destroying the conenction on the
        // same host to avoid user session conflicts as windows behaves rather 'stupid' by nature
        private static Dictionary<string, int> _GPPDrivesRegistrations = new Dictionary<string, int>();
        private static object LockGetNextAvaiableDriveLetter = new object();// concurrency support for GetNextAvaialbleDriver()
        private static object hostRegistrationLock = new object(); // concurrency support for hosts in Dictionary _GPPDrivesRegistrations


        /// <summary>
        /// Records the host where the latest drive was registered so it can be delayed in the future
        /// </summary>
        /// <param name="drive"></param>
        private void UpdateGPPHostDriveConnectionTimestamp(string drive)
        {
            // The key is the first two upper-cased characters, i.e. the letter and colon of a
            // drive string, so "g:" and "G:\" both give "G:"; a stored key is overwritten with the
            // latest time.
            var host = drive.ToUpper().Substring(0, 2);
            // TickCount counts milliseconds since system start and can wrap, but only differences
            // between two readings are used.
            var timestamp = Environment.TickCount;

            lock (hostRegistrationLock)
            {
                if (_GPPDrivesRegistrations.ContainsKey(host))
                {
                    _GPPDrivesRegistrations[host] = timestamp;
                }
                else
                {
                    _GPPDrivesRegistrations.Add(host, timestamp);
                }
            }
        }


        /// <summary>
        /// Look up the last connection to the same host as the provided drive conenction with respect to the preset GPP timeout(driveConnectionRegistrationExpireinMilliseconds)
        /// to determine how much delay is needed for teh thread (block)
        /// </summary>
        /// <param name="drive">Drive that we are going to attempt the next conenction against</param>
        /// <returns>Remaining delay (ms) to wait before attempting the drive connection</returns>
        private int CheckSameHostMappingDelay(string drive)
        {
            var delayInMilliseconds = 0;
            // Null, empty or one-character strings, such as the empty letter of a home-drive
            // request, need no delay.
            if (string.IsNullOrEmpty(drive) || drive.Length < 2)
            {
                return delayInMilliseconds;
            }

            var host = drive.ToUpper().Substring(0, 2);

            lock (hostRegistrationLock)
            {
                var currentTimestamp = Environment.TickCount;

                if (_GPPDrivesRegistrations.ContainsKey(host))
                {
                    // Worked case: a stored value of 10000 and a current value of 11200 give an
                    // elapsed time of 1200, which is within 3000, so the delay is 1800. An elapsed
                    // time of exactly 3000 also goes to the else branch and gives 0.
                    if (currentTimestamp - _GPPDrivesRegistrations[host] > driveConnectionRegistrationExpireInMilliseconds)
                    {
                        //Expired timeframe
                        delayInMilliseconds = 0;
                    }
                    else
                    {
                        // Still within registration window so calc off delay needed
                        delayInMilliseconds = driveConnectionRegistrationExpireInMilliseconds - (currentTimestamp - _GPPDrivesRegistrations[host]);
                    }
                }
            }

            return delayInMilliseconds;
        }
        #endregion support for multi-mapping to same target host necessitating unique much have mapping conneciton per UNC host


        #region support for reserving drives so drives are not assigned to multiple target host causing conflicts as GPP shell call are inherently run in the background undercover from Vuem
        /// <summary>
        /// Candidate letters in search order: D through Z except G, then A and B; C: and G: are
        /// never offered.
        /// </summary>
        protected static List<string> GetAllDrivers()
        {
            return new List<string>
                    {
                        "D:", "E:", "F:", "H:", "I:", "J:", "K:", "L:", "M:","N:", "O:","P:","Q:","R:","S:",
                        "T:","U:","V:","W:","X:","Y:","Z:","A:","B:"
                    };
        }

        /// <summary>
        /// Marks a configured letter as taken so GetNextAvaialbleDriver skips it; the two special
        /// constants are not reserved. The letter is upper-cased and given a colon, e.g. "k"
        /// becomes "K:", and duplicates are added again without harm to the Contains checks.
        /// </summary>
        public static void ReserveDrive(string drive)
        {
            if (drive == VuemDriveConstants.HomeDriver)
            {
                return; // Server not checking 'HomePath' but Agent needs to do this. So if the HomePath is weird'ish it does not matter as there is no typical change it to clash with an pre-existing drive connection
            }
            if (drive == VuemDriveConstants.LogonDriver)
            {
                return; //non effective should not be needed for the G: drive
            }

            var key = drive.ToUpper() + ":";

            _driveReservation.Add(key);
        }
        /// <summary>
        /// Empties the shared list, so every letter that is not in use can be handed out again.
        /// </summary>
        public static void ClearReservation()
        {
            _driveReservation.Clear();
        }


        /// <summary>
        /// Returns the first candidate that is neither in the used drive list nor reserved, and
        /// reserves it before returning. For example, with D: and E: in use and F: reserved, H: is
        /// returned. It returns empty if the used list cannot be read or every candidate is taken.
        /// </summary>
        protected static string GetNextAvaialbleDriver()
        {
            //Thread safe
            lock (LockGetNextAvaiableDriveLetter)
            {
                List<string> disableNetworkDrives;
                if (!NetworkDriveUtils.GetUsedDrivesLetters(out disableNetworkDrives))
                {
                    return string.Empty;
                }

                var drivesToSort = GetAllDrivers();

                for (var i = 0; i < drivesToSort.Count; i++)
                {
                    if (!disableNetworkDrives.Contains(drivesToSort[i]))
                    {
                        if (!_driveReservation.Contains(drivesToSort[i]))
                        {
                            _driveReservation.Add(drivesToSort[i]);
                            var driveLetterToReturn = drivesToSort[i];
                            return driveLetterToReturn; ;
                        }
                    }
                }
            }
            return string.Empty;
        }

        #endregion support for reserving drives so drives are not assigned to multiple target host causing conflicts as GPP shell call are inherently run in the background undercover from Vuem
    }
}
