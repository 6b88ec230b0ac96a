/*
 * Maps a drive letter to a target path for the user, can make that drive the home drive, and
 * undoes both on revert. The target path has environment variables expanded and dynamic tokens
 * replaced before mapping. Mapping first unmaps the letter if it is currently in use, then maps it
 * through VolumeUtils. The isHomeDrive flag, filled from the action's advanced settings, decides
 * whether HomeDrive and HomePath under HKCU Volatile Environment are rewritten and a refresh of
 * type HideShortcuts is requested.
 */
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs;
using Dravenor.Utilities.Utils;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using System;
using System.Collections.Generic;
using System.Security;

using Dravenor.Vuem.Agent.DynamicTokens.Controller;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Executors
{

    /// <summary>
    /// Executor for VUEMUserAssignedVirtualDrive actions; CurrentAction, AdvancedSettings, the
    /// refresh properties and the overridden hook methods come from the inherited base class.
    /// </summary>
    public class VuemVirtualDriveExecutor :
                VuemTaskExecutor<VUEMUserAssignedVirtualDrive>
    {
        #region Constructors

        /// <summary>
        /// Instantiates a new instance of the VuemVirtualDriveExecutor class
        /// </summary>
        /// <param name="logger">logger of the current application</param>
        /// <param name="agentSettings">the agent settings object that holds all the metadata about the agent</param>
        /// <param name="action">The collection of settings to be set in the assigned action</param>
        public VuemVirtualDriveExecutor(ILogger logger, IAgentSettings agentSettings,
            VUEMUserAssignedVirtualDrive action, bool previouslyProcessed = false)
            : base(logger, agentSettings, action, previouslyProcessed)
        {
            Entity = VuemEntityType.VirtualDrive;
        }

        #endregion

        #region VuemActionExecutable Methods

        /// <summary>
        /// Environment variables are expanded before dynamic tokens are replaced, so tokens
        /// appearing in a variable's value are replaced too. Every action type then maps the drive.
        /// </summary>
        protected override bool ExecuteAssociatedTaskMethod()
        {
            var replacedTargetPath = DynamicTokensController.ReplaceDynamicTokens(
            DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.TargetPath));
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), String.Format(LogMessages.EXECUTING_VIRTUAL_DRIVE_ACTION,
                    CurrentAction.Name, CurrentAction.IdVirtualDrive, CurrentAction.ActionType));

            switch (CurrentAction.ActionType)
            {
                default: return ExecuteMapVirtualDrive(replacedTargetPath);
            }
        }

        /// <summary>
        /// The letter is freed first; if an existing mapping cannot be removed, the new mapping is
        /// not attempted.
        /// </summary>
        protected bool ExecuteMapVirtualDrive(string virtDrvTarget)
        {
            if (!RemoveExistingVirtualDriveIfAny())
                return false;

            return MapVirtualDrive(virtDrvTarget);
        }


        #region Revert




        /// <summary>
        /// Stays false unless PopulateAdvancedSettings finds the SET_AS_HOMEDRIVE setting; both
        /// ProcessAdvancedFeatures and the revert path read it.
        /// </summary>
        private bool isHomeDrive = false;


        /// <summary>
        /// Process Revert operation depending on the application action id.
        /// </summary>
        /// <returns></returns>
        protected override bool ProcessAssociatedRevertTaskMethod()
        {
            Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(LogMessages.REVERTING_VIRTUAL_DRIVE_ACTION_DETAILS,
                CurrentAction.Name, CurrentAction.IdVirtualDrive));
            // The home drive values are restored before the drive itself is unmapped.
            if (isHomeDrive)
            {
                ProcessSetAsHomeDriveRevert();
            }
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), String.Format(LogMessages.REVERTING_VIRTUAL_DRIVE_ACTION,
                    CurrentAction.Name, CurrentAction.IdVirtualDrive, CurrentAction.ActionType));

            switch (CurrentAction.ActionType)
            {
                default: return RemoveExistingVirtualDriveIfAny();
            }
        }

        #endregion

        #region Set as home drive

        protected override void ProcessAdvancedFeatures()
        {
            //Call the advanced settings for this VirtualAction
            if (isHomeDrive)
            {
                SetAsHomeDrive();
            }
        }

        /// <summary>
        /// If any advanced setting has the SET_AS_HOMEDRIVE id, the first match's Value is parsed
        /// as an integer and passed to MiscUtils.IntToBool; a Value of 1 becomes IntToBool(1). With
        /// no such setting the flag keeps its current value.
        /// </summary>
        protected override void PopulateAdvancedSettings()
        {
            //Read the advanced settings for this VirtualAction
            if (AdvancedSettings.FindAll(advOpt => advOpt.SettingId == (int)ActionSettings.SET_AS_HOMEDRIVE).Count > 0)
                isHomeDrive = MiscUtils.IntToBool((int.Parse(AdvancedSettings.Find(advOpt => advOpt.SettingId == (int)ActionSettings.SET_AS_HOMEDRIVE).Value)));
        }

        #endregion

        /// <summary>
        /// Mapping Processing.
        /// </summary>
        /// <returns></returns>
        protected bool MapVirtualDrive(string virtDrvTarget)
        {
            try
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), String.Format(LogMessages.MAPPING_VIRTUAL_DRIVE,
                        CurrentAction.Name, CurrentAction.IdVirtualDrive));

                // The colon is appended here, so a DriveLetter of H is mapped as H:. Both a false
                // result and an exception are logged and turned into false.
                if (!VolumeUtils.MapVirtualDrive(virtDrvTarget, CurrentAction.DriveLetter + ":"))
                {
                    Logger.AddException(MiscUtils.GetCodePath(), String.Format(LogMessages.VIRTUAL_DRIVE_MAPPING_ERROR,
                        CurrentAction.Name, CurrentAction.IdVirtualDrive));
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }

            return true;
        }

        protected bool RemoveExistingVirtualDriveIfAny()
        {
            // Short-circuits: a letter not in use returns true without unmapping; otherwise the
            // result of UnmapVirtualDrive is returned. IsDriveInUse also returns false when the
            // letter list cannot be read, so that failure skips unmapping and reports success.
            return !IsDriveInUse() || UnmapVirtualDrive();
        }

        #region Helpers

        /// <summary>
        /// Unmap a drive.
        /// </summary>
        /// <returns></returns>
        protected bool UnmapVirtualDrive()
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), String.Format(LogMessages.DELETING_PREVIOUS_VIRTUAL_DRIVE,
                    CurrentAction.Name, CurrentAction.IdVirtualDrive));
            try
            {
                return VolumeUtils.UnMapVirtualDrive(CurrentAction.DriveLetter + ":");
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Is the drive being used?
        /// </summary>
        /// <returns></returns>
        protected bool IsDriveInUse()
        {
            List<string> currentUsedLetters;
            // Membership is tested against strings such as H:, the same form that mapping builds.
            if (!NetworkDriveUtils.GetUsedDrivesLetters(out currentUsedLetters))
            {
                Logger.AddException(MiscUtils.GetCodePath(), String.Format(LogMessages.ERROR_GETTING_USED_DRVIE_LETTERS,
                    CurrentAction.Name, CurrentAction.IdVirtualDrive));
                return false;
            }
            return currentUsedLetters.Contains(CurrentAction.DriveLetter + ":");
        }

        protected void SetAsHomeDrive()
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    LogMessages.SETTING_VIRTUAL_DRIVE_AS_HOME_DRIVE);
            // HomeDrive becomes the mapped letter with a colon and HomePath a single backslash, so
            // the home location is the drive's root. The two refresh properties exposed by
            // IVuemTaskExecutor are then set to request a HideShortcuts refresh.
            Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Volatile Environment", true).
                SetValue("HomeDrive", CurrentAction.DriveLetter + ":", Microsoft.Win32.RegistryValueKind.String);
            Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Volatile Environment", true).
                SetValue("HomePath", @"\", Microsoft.Win32.RegistryValueKind.String);
            RefreshRequired = true;
            RefreshType = RefreshType.HideShortcuts;
        }

        protected void ProcessSetAsHomeDriveRevert()
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    LogMessages.REVERTING_SET_VIRTUAL_DRIVE_AS_HOME_DRIVE);
            // The restored values come from the current process environment through
            // Environment.ExpandEnvironmentVariables, not from the registry. An undefined variable
            // is left as its literal percent-wrapped name, and HomeDrive is passed through
            // MiscUtils.Left with length 2.
            Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Volatile Environment", true).
                                    SetValue("HomeDrive",
                                             (MiscUtils.Left(Environment.ExpandEnvironmentVariables(@"%homedrive%"), 2)),
                                             Microsoft.Win32.RegistryValueKind.String);

            Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Volatile Environment", true).
                                    SetValue("HomePath",
                                             (Environment.ExpandEnvironmentVariables(@"%homepath%")),
                                             Microsoft.Win32.RegistryValueKind.String);


            RefreshRequired = true;
            RefreshType = RefreshType.HideShortcuts;
        }



        #endregion

        #endregion
    }



}
