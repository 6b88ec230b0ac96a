/*
 * Supplies the names that agent settings are stored and looked up under. Each name is written as
 * nameof of its own field, so every value is the field's identifier text; for example,
 * AgentModeOffline holds "AgentModeOffline". The nested static classes only group the names:
 * nameof gives the simple identifier, so no class name enters the value, and the same field name
 * in two groups would give two equal strings. Renaming a field, even through a refactoring tool,
 * changes the stored name that is read and written.
 */
namespace Dravenor.Agents.Configuration
{
    /// <summary>
    /// The names the agent settings are stored and read under (setting records, registry values
    /// and the agent tool switches), each its own name.
    /// </summary>
    public static class VuemConstants
    {
        /// <summary>
        /// The value is "AgentConnectorAssgndKeyName" letter for letter, so any respelling of the
        /// identifier changes the string.
        /// </summary>
        public const string AgentConnectorAssgndKeyName = nameof(AgentConnectorAssgndKeyName);
        /// <summary>
        /// The three AgentTool ...ArgName values are the full identifiers, with no leading dash or
        /// slash.
        /// </summary>
        public const string AgentToolGetAssignedServerArgName = nameof(AgentToolGetAssignedServerArgName);
        public const string AgentToolSwitchToHostArgName = nameof(AgentToolSwitchToHostArgName);
        public const string AgentToolUserInputArgName = nameof(AgentToolUserInputArgName);
        /// <summary>
        /// Both Prop names carry their Prop prefix into the value, so the stored names are
        /// "PropAgentConnectorsPriority" and "PropAgentUseServerAssignedConnectors".
        /// </summary>
        public const string PropAgentConnectorsPriority = nameof(PropAgentConnectorsPriority);
        public const string PropAgentUseServerAssignedConnectors = nameof(PropAgentUseServerAssignedConnectors);

        /// <summary>
        /// Groups setting names whose values are the bare field names; because each is a const
        /// string, it can serve as a case label in a switch over a setting's name.
        /// </summary>
        public static class AgentConfigurationSettings
        {
            /// <summary>
            /// The Lauch pair here and the Launch pair below are four distinct strings:
            /// "AgentLauchExcludeGroups" does not equal "AgentLaunchExcludedGroups", so a record
            /// written under one spelling is not found under the other.
            /// </summary>
            public const string AgentLauchExcludeGroups = nameof(AgentLauchExcludeGroups);
            public const string AgentLauchIncludeGroups = nameof(AgentLauchIncludeGroups);
            public const string AgentLaunchExcludedGroups = nameof(AgentLaunchExcludedGroups);
            public const string AgentLaunchIncludedGroups = nameof(AgentLaunchIncludedGroups);
            public const string AgentModeCacheForActions = nameof(AgentModeCacheForActions);
            public const string AgentModeCacheIfOnline = nameof(AgentModeCacheIfOnline);
            /// <summary>
            /// The value ends in "Key" like the identifier, unlike its neighbours, so the stored
            /// name must include that ending.
            /// </summary>
            public const string AgentModeCacheManualRefreshDelayKey = nameof(AgentModeCacheManualRefreshDelayKey);
            /// <summary>
            /// The value is spelled "Desktiops" as well, so a lookup typed as "Desktops" finds
            /// nothing.
            /// </summary>
            public const string AgentModeDesktiopsLaunchExtraDelay = nameof(AgentModeDesktiopsLaunchExtraDelay);
            public const string AgentModeOffline = nameof(AgentModeOffline);
            /// <summary>
            /// The thirteen AgentScreenCapture names share one prefix, and
            /// "AgentScreenCaptureEnable" also begins "AgentScreenCaptureEnableSsl" and
            /// "AgentScreenCaptureEnableSupportEmail"; a starts-with test on it would match three
            /// names, so these must be matched by whole name.
            /// </summary>
            public const string AgentScreenCaptureCustomSubject = nameof(AgentScreenCaptureCustomSubject);
            public const string AgentScreenCaptureEnable = nameof(AgentScreenCaptureEnable);
            public const string AgentScreenCaptureEnableSsl = nameof(AgentScreenCaptureEnableSsl);
            public const string AgentScreenCaptureEnableSupportEmail = nameof(AgentScreenCaptureEnableSupportEmail);
            public const string AgentScreenCaptureFromAddress = nameof(AgentScreenCaptureFromAddress);
            public const string AgentScreenCaptureFromClient = nameof(AgentScreenCaptureFromClient);
            public const string AgentScreenCaptureHostServer = nameof(AgentScreenCaptureHostServer);
            public const string AgentScreenCapturePassword = nameof(AgentScreenCapturePassword);
            public const string AgentScreenCapturePort = nameof(AgentScreenCapturePort);
            public const string AgentScreenCaptureSupportEmailAddress = nameof(AgentScreenCaptureSupportEmailAddress);
            public const string AgentScreenCaptureSupportEmailTemplate = nameof(AgentScreenCaptureSupportEmailTemplate);
            public const string AgentScreenCaptureUseCustomCreds = nameof(AgentScreenCaptureUseCustomCreds);
            public const string AgentScreenCaptureUsername = nameof(AgentScreenCaptureUsername);
            /// <summary>
            /// AgentServiceDebugMode is a prefix of AgentServiceDebugModeLocalOverride, so only a
            /// whole-name comparison tells the two apart.
            /// </summary>
            public const string AgentServiceDebugMode = nameof(AgentServiceDebugMode);
            public const string AgentServiceDebugModeLocalOverride = nameof(AgentServiceDebugModeLocalOverride);
            public const string ByPassIE4UinitCheck = nameof(ByPassIE4UinitCheck);
            public const string HideIconsInPublishedAppsSessions = nameof(HideIconsInPublishedAppsSessions);
            public const string HideSplashScreenInPublishedAppsSessions = nameof(HideSplashScreenInPublishedAppsSessions);
            /// <summary>
            /// Each of the twelve ProcessConfigured...OnRecon names ends in "OnRecon", and their
            /// middle parts keep the identifiers' spellings, such as "FileSytemOps" and "UserDsNs".
            /// </summary>
            public const string ProcessConfiguredVuemAppsOnRecon = nameof(ProcessConfiguredVuemAppsOnRecon);
            public const string ProcessConfiguredVuemDrivesOnRecon = nameof(ProcessConfiguredVuemDrivesOnRecon);
            public const string ProcessConfiguredVuemEnvVariablesOnRecon = nameof(ProcessConfiguredVuemEnvVariablesOnRecon);
            public const string ProcessConfiguredVuemExtTasksOnRecon = nameof(ProcessConfiguredVuemExtTasksOnRecon);
            public const string ProcessConfiguredVuemFileAssocsOnRecon = nameof(ProcessConfiguredVuemFileAssocsOnRecon);
            public const string ProcessConfiguredVuemFileSytemOpsOnRecon = nameof(ProcessConfiguredVuemFileSytemOpsOnRecon);
            public const string ProcessConfiguredVuemIniFilesOpsOnRecon = nameof(ProcessConfiguredVuemIniFilesOpsOnRecon);
            public const string ProcessConfiguredVuemPortsOnRecon = nameof(ProcessConfiguredVuemPortsOnRecon);
            public const string ProcessConfiguredVuemPrintersOnRecon = nameof(ProcessConfiguredVuemPrintersOnRecon);
            public const string ProcessConfiguredVuemRegValuesOnRecon = nameof(ProcessConfiguredVuemRegValuesOnRecon);
            public const string ProcessConfiguredVuemUserDsNsOnRecon = nameof(ProcessConfiguredVuemUserDsNsOnRecon);
            public const string ProcessConfiguredVuemVirtualDrivesOnRecon = nameof(ProcessConfiguredVuemVirtualDrivesOnRecon);
            /// <summary>
            /// Only four names here end in "OnTrigger"; RefreshOnVuemMonitorDetection has a
            /// different shape despite the shared Refresh start.
            /// </summary>
            public const string RefreshAppearanceOnTrigger = nameof(RefreshAppearanceOnTrigger);
            public const string RefreshDesktopOnTrigger = nameof(RefreshDesktopOnTrigger);
            public const string RefreshEnvironmentSettingsOnTrigger = nameof(RefreshEnvironmentSettingsOnTrigger);
            public const string RefreshOnVuemMonitorDetection = nameof(RefreshOnVuemMonitorDetection);
            public const string RefreshSystemSettingsOnTrigger = nameof(RefreshSystemSettingsOnTrigger);
            public const string SqlSettingRefreshDelay = nameof(SqlSettingRefreshDelay);
            /// <summary>
            /// The twelve Unassign...OnSessionEnd names use two stems: "Unassign" plus a short form
            /// such as Drvs or Prns for four of them, and "UnassignVue" for the other eight. A name
            /// built by pattern must use the exact stem of each field.
            /// </summary>
            public const string UnassignAppsOnSessionEnd = nameof(UnassignAppsOnSessionEnd);
            public const string UnassignDrvsOnSessionEnd = nameof(UnassignDrvsOnSessionEnd);
            public const string UnassignPrnsOnSessionEnd = nameof(UnassignPrnsOnSessionEnd);
            public const string UnassignVrtlDrvsOnSessionEnd = nameof(UnassignVrtlDrvsOnSessionEnd);
            public const string UnassignVueEnvVarsValuesOnSessionEnd = nameof(UnassignVueEnvVarsValuesOnSessionEnd);
            public const string UnassignVueExtTskOnSessionEnd = nameof(UnassignVueExtTskOnSessionEnd);
            public const string UnassignVueFileAssocsOnSessionEnd = nameof(UnassignVueFileAssocsOnSessionEnd);
            public const string UnassignVueFileSystemOpsOnSessionEnd = nameof(UnassignVueFileSystemOpsOnSessionEnd);
            public const string UnassignVueIniFilesOpsOnSessionEnd = nameof(UnassignVueIniFilesOpsOnSessionEnd);
            public const string UnassignVuePortsOnSessionEnd = nameof(UnassignVuePortsOnSessionEnd);
            public const string UnassignVueRegValuesOnSessionEnd = nameof(UnassignVueRegValuesOnSessionEnd);
            public const string UnassignVueUserDsNsOnSessionEnd = nameof(UnassignVueUserDsNsOnSessionEnd);
        }

        /// <summary>
        /// Names for environment values; they nest under VuemConstants, but the values carry no
        /// group part, so "KillTasksOnLogOff" is stored as just that.
        /// </summary>
        public static class EnvironmentalSettings
        {
            public const string CursorBlinkRateValue = nameof(CursorBlinkRateValue);
            public const string DisableCaretBlinking = nameof(DisableCaretBlinking);
            public const string DisableFullWindowDrag = nameof(DisableFullWindowDrag);
            public const string DisableListboxSmoothScroll = nameof(DisableListboxSmoothScroll);
            public const string DisableMinimizeAnimate = nameof(DisableMinimizeAnimate);
            public const string InteractiveDelayValue = nameof(InteractiveDelayValue);
            public const string KillTasksOnLogOff = nameof(KillTasksOnLogOff);
            public const string LogOffKillTimeout = nameof(LogOffKillTimeout);
            public const string MenuShowDelayValue = nameof(MenuShowDelayValue);
            /// <summary>
            /// The three Set names pair by wording with the three ...Value names above
            /// (SetCursorBlinkRate with CursorBlinkRateValue, SetInteractiveDelay with
            /// InteractiveDelayValue, SetMenuShowDelay with MenuShowDelayValue), and each is still
            /// a separate string.
            /// </summary>
            public const string SetCursorBlinkRate = nameof(SetCursorBlinkRate);
            public const string SetInteractiveDelay = nameof(SetInteractiveDelay);
            public const string SetMenuShowDelay = nameof(SetMenuShowDelay);
        }

        /// <summary>
        /// Names for the process management and multi-session optimization settings; as in the
        /// other groups, each value is its field name alone.
        /// </summary>
        public static class SystemUtilitiesSettings
        {
            public const string AppLockerIncludeList = nameof(AppLockerIncludeList);
            public const string IncludeAppLockerProcesses = nameof(IncludeAppLockerProcesses);
            public const string MultiSessionOptimizationEnableMemory = nameof(MultiSessionOptimizationEnableMemory);
            public const string MultiSessionOptimizationEnabled = nameof(MultiSessionOptimizationEnabled);
            /// <summary>
            /// MultiSessionOptimizationExcludeGroups and MultiSessionOptimizationGroupsToExclude
            /// are separate names, as are ExcludeProcesses and ExcludedProcesses below, so all four
            /// values are distinct.
            /// </summary>
            public const string MultiSessionOptimizationExcludeGroups = nameof(MultiSessionOptimizationExcludeGroups);
            public const string MultiSessionOptimizationExcludeProcesses = nameof(MultiSessionOptimizationExcludeProcesses);
            public const string MultiSessionOptimizationExcludedProcesses = nameof(MultiSessionOptimizationExcludedProcesses);
            public const string MultiSessionOptimizationGroupsToExclude = nameof(MultiSessionOptimizationGroupsToExclude);
            public const string MultiSessionOptimizationStartDelay = nameof(MultiSessionOptimizationStartDelay);
            /// <summary>
            /// "ProcessManagementBlackListedProcesses" begins all three BlackListedProcesses names,
            /// including the ExLocalAdmins and ExSpecifiedGroups variants, so a starts-with match
            /// on it would also catch the longer ones.
            /// </summary>
            public const string ProcessManagementBlackListedProcesses = nameof(ProcessManagementBlackListedProcesses);
            public const string ProcessManagementBlackListedProcessesExLocalAdmins = nameof(ProcessManagementBlackListedProcessesExLocalAdmins);
            public const string ProcessManagementBlackListedProcessesExSpecifiedGroups = nameof(ProcessManagementBlackListedProcessesExSpecifiedGroups);
            public const string ProcessManagementBlackListedProcessesSpecifiedGroupsList = nameof(ProcessManagementBlackListedProcessesSpecifiedGroupsList);
            public const string ProcessManagementBlackListingEnabled = nameof(ProcessManagementBlackListingEnabled);
            /// <summary>
            /// ProcessManagementEnabled is not a prefix of the BlackListingEnabled or
            /// WhiteListingEnabled names, because those continue with BlackListing or WhiteListing
            /// after ProcessManagement.
            /// </summary>
            public const string ProcessManagementEnabled = nameof(ProcessManagementEnabled);
            /// <summary>
            /// The five WhiteListed names mirror the five BlackListed ones above word for word,
            /// with White in place of Black.
            /// </summary>
            public const string ProcessManagementWhiteListedProcesses = nameof(ProcessManagementWhiteListedProcesses);
            public const string ProcessManagementWhiteListedProcessesExLocalAdmins = nameof(ProcessManagementWhiteListedProcessesExLocalAdmins);
            public const string ProcessManagementWhiteListedProcessesExSpecifiedGroups = nameof(ProcessManagementWhiteListedProcessesExSpecifiedGroups);
            public const string ProcessManagementWhiteListedProcessesSpecifiedGroupsList = nameof(ProcessManagementWhiteListedProcessesSpecifiedGroupsList);
            public const string ProcessManagementWhiteListingEnabled = nameof(ProcessManagementWhiteListingEnabled);
        }
    }
}
