/*
 * Loads the agent's configuration from the data repository held by the shared agent settings
 * object, turns its raw values into typed settings groups, and writes their states to the log.
 * Most Read methods ask the repository to refresh one block of settings, then, only if that
 * refresh did not throw, pass the repository's raw values to the matching settings group and, when
 * debug mode is on, call a Log method that writes one "label: value" line per option.
 * ReadAgentStartupConfiguration copies broker and site values into the settings and restores saved
 * values, and ProcessAgentSettings later updates those saved values from fresh configuration. The
 * Retrieve methods refresh lists such as filter rules and event triggers, and the last two methods
 * send a user statistic or a report through a newly opened agent proxy client. All state lives in
 * the injected settings object; the helper itself holds only its logger and that object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.Report;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;

namespace Dravenor.Agents.Configuration
{
    /// <summary>
    /// Holds no state beyond its two injected references, so several helpers built over the same
    /// settings object read and change the same values.
    /// </summary>
    public class VuemAgentConfigurationHelper
    {
        /// <summary>
        /// Receives every event, warning and exception written here, and is also passed to each
        /// AgentProxyClient created in TryUpdateUserStatistic and AddNewAgentReport.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Shared settings object: its DataRepository supplies refresh calls and raw values, and
        /// its settings groups receive the processed results, so every method here reads or changes
        /// state that other code holding the same object also sees.
        /// </summary>
        private readonly IAgentSettings _agentSettings;
        /// <summary>
        /// Stores both references as given without null checks, so a null argument only shows up as
        /// a NullReferenceException when a method first uses it.
        /// </summary>
        public VuemAgentConfigurationHelper(ILogger logger, IAgentSettings agentSettings)
        {
            _logger = logger;
            _agentSettings = agentSettings;
        }

        /// <summary>
        /// Copies values the repository already holds and never refreshes it, so whatever the
        /// repository holds at call time is used. No exception is caught here, so a null Site or a
        /// failing property throws to the caller. TryUpdateUserStatistic later reads the
        /// RuntimeValues.SiteId set here.
        /// </summary>
        public void ReadAgentStartupConfiguration(bool isSilentRefresh = false)
        {
            // main values
            _agentSettings.BrokerSvcName = _agentSettings.DataRepository.BrokerSvcName;
            _agentSettings.BrokerSvcPort = _agentSettings.DataRepository.BrokerSvcPort;

            // runtime information
            _agentSettings.RuntimeValues.SiteName = _agentSettings.DataRepository.Site.Name;
            _agentSettings.RuntimeValues.SiteId = _agentSettings.DataRepository.Site.IdSite;
            _agentSettings.RuntimeValues.ConnectivityState = _agentSettings.DataRepository.ConnectivityState;

            // Silent refreshes skip the three log lines and the localization call; everything else
            // in this method runs in both cases.
            if (!isSilentRefresh)
            {
                _logger.AddEvent(MiscUtils.GetCodePath(), "BrokerSvcName [" + _agentSettings.BrokerSvcName);
                _logger.AddEvent(MiscUtils.GetCodePath(), "BrokerSvcPort [" + _agentSettings.BrokerSvcPort);
                _logger.AddEvent(MiscUtils.GetCodePath(), "Agent Site Name [" + _agentSettings.RuntimeValues.SiteName);

                // translations handling 
                var localizationFilesInfo =
                    _agentSettings.LocalizationHelper.LoadTranslationFileIfNotLoaded();
                // The result is joined by string concatenation, so whatever its ToString yields is
                // what appears after the bracket.
                _logger.AddEvent(MiscUtils.GetCodePath(), "Localization File Info Result status: [" + localizationFilesInfo);
            }

            // Restores saved values for the three groups whose values ProcessAgentSettings stores
            // with UpdateSavedValues; AgentLogs also stores saved values there but is not restored
            // here. This runs after the broker and site values are copied, on silent and
            // non-silent calls alike.
            _agentSettings.OfflineMode.ProcessSavedValues();
            _agentSettings.Branding.ProcessSavedValues();
            _agentSettings.PublishedResourcesBehavior.ProcessSavedValues();
        }

        /// <summary>
        /// Returns false instead of throwing when the repository refresh fails, and logs only the
        /// exception message, so the stack trace is not kept. No settings group is processed
        /// afterwards.
        /// </summary>
        public bool ReadEncryptedData()
        {
            var success = true;
            try
            {
                _agentSettings.DataRepository.RefreshSessionAgentEncryptedData();
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Both refreshes run in order inside one try, so if the agent configuration refresh
        /// throws, the global configuration is not refreshed either. A failure is neither logged
        /// nor rethrown; the caller only sees false, and no settings group is touched, so earlier
        /// processed values stay in place.
        /// </summary>
        public bool ReadAgentConfiguration(bool isSilentRefresh = false)
        {
            // agent configuration
            var success = true;

            try
            {
                // retrieve agent configuration
                _agentSettings.DataRepository.RefreshAgentConfigurationSettings();

                // retrieve global configuration
                _agentSettings.DataRepository.RefreshConfigurationSettings();
            }
            catch (Exception)
            {
                success = false;
            }

            // ProcessAgentSettings runs outside the try block, so an exception it raises, for
            // example from its final int.Parse, reaches the caller instead of turning into false.
            if (success)
            {
                // processing values
                ProcessAgentSettings(isSilentRefresh);

                // Debug mode is read after ProcessAgentSettings, so the decision to log uses the
                // AgentLogs values just processed, including any local override, not the value
                // from before this call.
                if (_agentSettings.AgentLogs.AgentDebugMode)
                    LogAgentSettings(isSilentRefresh);
            }

            return success;
        }

        /// <summary>
        /// Feeds the repository's current raw values into each settings group, using the agent
        /// configuration for all groups except Global, which takes the global configuration. It
        /// does not refresh the repository, so the caller must have refreshed both collections
        /// first for the values to be current.
        /// </summary>
        public void ProcessAgentSettings(bool isSilentRefresh)
        {
            var agentSettings = _agentSettings.DataRepository.AgentConfigurationSettings;
            var settings = _agentSettings.DataRepository.ConfigurationSettings;

            _agentSettings.AgentActions.ProcessFromRawValues(agentSettings);
            _agentSettings.CleanupActions.ProcessFromRawValues(agentSettings);


            // Order matters: the local debug-mode override runs after the raw values are applied,
            // so whatever it sets is not overwritten by them, and UpdateSavedValues then stores
            // the combined result.
            _agentSettings.AgentLogs.ProcessFromRawValues(agentSettings);
            _agentSettings.AgentLogs.RefreshAgentDebugModeLocalOverride();
            _agentSettings.AgentLogs.UpdateSavedValues();

            _agentSettings.Refresh.ProcessFromRawValues(agentSettings);

            // OfflineMode, Branding and PublishedResourcesBehavior each store their new values
            // right after processing; these are the groups whose saved values
            // ReadAgentStartupConfiguration restores.
            _agentSettings.OfflineMode.ProcessFromRawValues(agentSettings);
            _agentSettings.OfflineMode.UpdateSavedValues();

            _agentSettings.ASyncProcessing.ProcessFromRawValues(agentSettings);
            _agentSettings.ExtraFeatures.ProcessFromRawValues(agentSettings);
            _agentSettings.ConnectionStateChangeNotification.ProcessFromRawValues(agentSettings);
            // EnforceExecution is the only group that receives isSilentRefresh; LogAdvancedOptions
            // likewise replaces its values with fixed notes on silent refreshes.
            _agentSettings.EnforceExecution.ProcessFromRawValues(agentSettings, isSilentRefresh);
            _agentSettings.RevertProcessing.ProcessFromRawValues(agentSettings);
            _agentSettings.AutomaticRefresh.ProcessFromRawValues(agentSettings);
            _agentSettings.ReconnectionActions.ProcessFromRawValues(agentSettings);
            _agentSettings.FiltersProcessing.ProcessFromRawValues(agentSettings);
            _agentSettings.UiAgentOptions.ProcessFromRawValues(agentSettings);

            _agentSettings.Branding.ProcessFromRawValues(agentSettings);
            _agentSettings.Branding.UpdateSavedValues();
            _agentSettings.PublishedResourcesBehavior.ProcessFromRawValues(agentSettings);
            _agentSettings.PublishedResourcesBehavior.UpdateSavedValues();

            _agentSettings.AgentPowerSettings.ProcessFromRawValues(agentSettings);
            _agentSettings.Helpdesk.ProcessFromRawValues(agentSettings);

            _agentSettings.ScreenCapture.ProcessFromRawValues(agentSettings);

            // Global reads the separate global configuration collection rather than the agent
            // configuration used by every other group here.
            _agentSettings.Global.ProcessFromRawValues(settings);
            _agentSettings.AgentUpgrade.ProcessFromRawValues(agentSettings);

            // Must stay after AutomaticRefresh is processed, since it parses the string that group
            // just produced. int.Parse turns an integer string such as "30" into 30; a null,
            // empty, decimal or out-of-range string throws, leaving every group above already
            // updated.
            _agentSettings.UiAgentAutomaticRefreshDelay =
                int.Parse(_agentSettings.AutomaticRefresh.UiAgentAutomaticRefreshDelay);
        }

        /// <summary>
        /// Writes each processed agent-configuration group to the log, reading only the settings
        /// groups, so it reflects whatever ProcessAgentSettings last produced. Groups go in a fixed
        /// order: main actions, cleanup, agent options, advanced options, then the remaining groups
        /// below.
        /// </summary>
        public void LogAgentSettings(bool isSilentRefresh)
        {
            LogMainConfigurationOptions();
            LogCleanupActions();
            LogAgentOptions();
            LogAdvancedOptions(isSilentRefresh);

            // Each line is written as "label: value" with the property name left out, so the
            // twelve OnReconnect entries are told apart only by position; the per-resource groups
            // in this class all list apps, printers, net drives, virtual drives, registry values,
            // environment variables, ports, ini files, external tasks, file system ops, user DSNs
            // and file associations in that order.
            LogOptionState("OnReconnect", _agentSettings.ReconnectionActions.ProcessVuemAppsOnReconnect);
            LogOptionState("OnReconnect", _agentSettings.ReconnectionActions.ProcessVuemPrintersOnReconnect);
            LogOptionState("OnReconnect", _agentSettings.ReconnectionActions.ProcessVuemNetDrivesOnReconnect);
            LogOptionState("OnReconnect", _agentSettings.ReconnectionActions.ProcessVuemVirtualDrivesOnReconnect);
            LogOptionState("OnReconnect", _agentSettings.ReconnectionActions.ProcessVuemRegValuesOnReconnect);
            LogOptionState("OnReconnect", _agentSettings.ReconnectionActions.ProcessVuemEnvVariablesOnReconnect);
            LogOptionState("OnReconnect", _agentSettings.ReconnectionActions.ProcessVuemPortsOnReconnect);
            LogOptionState("OnReconnect", _agentSettings.ReconnectionActions.ProcessVuemIniFilesOpsOnReconnect);
            LogOptionState("OnReconnect", _agentSettings.ReconnectionActions.ProcessVuemExtTasksOnReconnect);
            LogOptionState("OnReconnect", _agentSettings.ReconnectionActions.ProcessVuemFileSystemOpsOnReconnect);
            LogOptionState("OnReconnect", _agentSettings.ReconnectionActions.ProcessVuemUserDsNsOnReconnect);
            LogOptionState("OnReconnect", _agentSettings.ReconnectionActions.ProcessVuemFileAssocsOnReconnect);

            // Same twelve resource types in the same order as the reconnect lines above.
            LogOptionState("Filter Processing", _agentSettings.FiltersProcessing.EnforceAppsFiltersProcessing);
            LogOptionState("Filter Processing", _agentSettings.FiltersProcessing.EnforcePrintersFiltersProcessing);
            LogOptionState("Filter Processing", _agentSettings.FiltersProcessing.EnforceNetDrivesFiltersProcessing);
            LogOptionState("Filter Processing", _agentSettings.FiltersProcessing.EnforceVirtualDrivesFiltersProcessing);
            LogOptionState("Filter Processing", _agentSettings.FiltersProcessing.EnforceRegValuesFiltersProcessing);
            LogOptionState("Filter Processing", _agentSettings.FiltersProcessing.EnforceEnvVariablesFiltersProcessing);
            LogOptionState("Filter Processing", _agentSettings.FiltersProcessing.EnforcePortsFiltersProcessing);
            LogOptionState("Filter Processing", _agentSettings.FiltersProcessing.EnforceIniFilesOpsFiltersProcessing);
            LogOptionState("Filter Processing", _agentSettings.FiltersProcessing.EnforceExtTasksFiltersProcessing);
            LogOptionState("Filter Processing", _agentSettings.FiltersProcessing.EnforceFileSystemOpsFiltersProcessing);
            LogOptionState("Filter Processing", _agentSettings.FiltersProcessing.EnforceUserDsNsFiltersProcessing);
            LogOptionState("Filter Processing", _agentSettings.FiltersProcessing.EnforceFileAssocsFiltersProcessing);

            // UI Agent Appearance
            LogOptionState("UI Agent Appearance (General)", _agentSettings.Branding.UiAgentSplashScreenBackGround);
            LogOptionState("UI Agent Appearance (General)", _agentSettings.Branding.UiAgentLoadingCircleColor);
            LogOptionState("UI Agent Appearance (General)", _agentSettings.Branding.UiAgentLbl1TextColor);
            LogOptionState("UI Agent Appearance (General)", _agentSettings.Branding.HideUiAgentSplashScreen);
            LogOptionState("UI Agent Appearance (General)", _agentSettings.Branding.HideUiAgentSplashScreenOnReconnect);
            LogOptionState("UI Agent Appearance (General)", _agentSettings.Branding.UiAgentSkinName);

            // Published Resources Behavior
            LogOptionState("Published Resources Behavior",
                _agentSettings.PublishedResourcesBehavior.HideUiAgentIconInPublishedApplications);
            LogOptionState("Published Resources Behavior",
                _agentSettings.PublishedResourcesBehavior.HideUiAgentSplashScreenInPublishedApplications);

            //  User Front end settings
            LogOptionState("User Front-End Settings", _agentSettings.UiAgentOptions.AgentExitForAdminsOnly);
            LogOptionState("User Front-End Settings", _agentSettings.UiAgentOptions.AgentAllowUsersToManagePrinters);
            LogOptionState("User Front-End Settings", _agentSettings.UiAgentOptions.AgentAllowUsersToManageApplications);
            LogOptionState("User Front-End Settings", _agentSettings.UiAgentOptions.AgentAllowUsersToResetCachedActions);
            LogOptionState("User Front-End Settings", _agentSettings.UiAgentOptions.AgentEnableApplicationsShortcuts);
            LogOptionState("User Front-End Settings", _agentSettings.UiAgentOptions.AgentPreventExitForAdmins);
            LogOptionState("User Front-End Settings", _agentSettings.UiAgentOptions.DisableAdministrativeRefreshFeedback);

            //  links and links settings
            LogOptionState("Admin Links", _agentSettings.Helpdesk.UiAgentHelpLink);
            LogOptionState("Admin Links", _agentSettings.Helpdesk.UiAgentCustomLink);

            //  screen capture settings
            LogOptionState("Screen Capture Settings", _agentSettings.ScreenCapture.AgentAllowScreenCapture);
            LogOptionState("Screen Capture Settings", _agentSettings.ScreenCapture.AgentScreenCaptureEnableSendSupportEmail);
            LogOptionState("Screen Capture Settings", _agentSettings.ScreenCapture.AgentScreenCaptureSupportEmailAddress);
            LogOptionState("Screen Capture Settings", _agentSettings.ScreenCapture.AgentScreenCaptureSupportEmailTemplate);

            // Shutdown/Suspend Host if Idle Settings
            LogOptionState("Power Actions (General)", _agentSettings.AgentPowerSettings.ShutdownAfterIdleEnabled);
            LogOptionState("Power Actions (General)", _agentSettings.AgentPowerSettings.ShutdownAfterIdleTime);
            LogOptionState("Power Actions (General)", _agentSettings.AgentPowerSettings.ShutdownAfterEnabled);
            LogOptionState("Power Actions (General)", _agentSettings.AgentPowerSettings.ShutdownAfter);
            LogOptionState("Power Actions (General)", _agentSettings.AgentPowerSettings.SuspendInsteadOfShutdown );

            // This entry reads Global, which ProcessAgentSettings fills from the global
            // configuration instead of the agent configuration.
            LogOptionState("Environment reset", _agentSettings.Global.ExcludedDriveletters);
        }

        /// <summary>
        /// On a silent refresh the twelve enforce-execution values are not logged; a fixed note per
        /// resource type is written instead, matching ProcessAgentSettings passing isSilentRefresh
        /// to EnforceExecution. Revert and periodic-refresh values are logged in both cases.
        /// </summary>
        public void LogAdvancedOptions(bool isSilentRefresh)
        {
            if (!isSilentRefresh)
            {
                LogOptionState("Enforce Execution", _agentSettings.EnforceExecution.EnforceProcessVuemApps);
                LogOptionState("Enforce Execution", _agentSettings.EnforceExecution.EnforceProcessVuemPrinters);
                LogOptionState("Enforce Execution", _agentSettings.EnforceExecution.EnforceProcessVuemNetDrives);
                LogOptionState("Enforce Execution", _agentSettings.EnforceExecution.EnforceProcessVuemVirtualDrives);
                LogOptionState("Enforce Execution", _agentSettings.EnforceExecution.EnforceProcessVuemRegValues);
                LogOptionState("Enforce Execution", _agentSettings.EnforceExecution.EnforceProcessVuemEnvVariables);
                LogOptionState("Enforce Execution", _agentSettings.EnforceExecution.EnforceProcessVuemPorts);
                LogOptionState("Enforce Execution", _agentSettings.EnforceExecution.EnforceProcessVuemIniFilesOps);
                LogOptionState("Enforce Execution", _agentSettings.EnforceExecution.EnforceProcessVuemExtTasks);
                LogOptionState("Enforce Execution", _agentSettings.EnforceExecution.EnforceProcessVuemFileSystemOps);
                LogOptionState("Enforce Execution", _agentSettings.EnforceExecution.EnforceProcessVuemUserDsns);
                LogOptionState("Enforce Execution", _agentSettings.EnforceExecution.EnforceProcessVuemFileAssocs);
            }
            else
            {
                // The notes follow the same resource order as the value lines above, so silent and
                // non-silent logs line up entry for entry.
                _logger.AddEvent(MiscUtils.GetCodePath(), $"Enforce Execution: Apps >>> Ignored when agent is just run silently");
                _logger.AddEvent(MiscUtils.GetCodePath(), $"Enforce Execution: Printers >>> Ignored when agent is just run silently");
                _logger.AddEvent(MiscUtils.GetCodePath(), $"Enforce Execution: NetDrives >>> Ignored when agent is just run silently");
                _logger.AddEvent(MiscUtils.GetCodePath(), $"Enforce Execution: VirtualDrives >>> Ignored when agent is just run silently");
                _logger.AddEvent(MiscUtils.GetCodePath(), $"Enforce Execution: RegValues >>> Ignored when agent is just run silently");
                _logger.AddEvent(MiscUtils.GetCodePath(), $"Enforce Execution: EnvVariables >>> Ignored when agent is just run silently");
                _logger.AddEvent(MiscUtils.GetCodePath(), $"Enforce Execution: Ports >>> Ignored when agent is just run silently");
                _logger.AddEvent(MiscUtils.GetCodePath(), $"Enforce Execution: IniFilesOps >>> Ignored when agent is just run silently");
                _logger.AddEvent(MiscUtils.GetCodePath(), $"Enforce Execution: ExtTasks >>> Ignored when agent is just run silently");
                _logger.AddEvent(MiscUtils.GetCodePath(), $"Enforce Execution: FileSystemOps >>> Ignored when agent is just run silently");
                _logger.AddEvent(MiscUtils.GetCodePath(), $"Enforce Execution: UserDsns >>> Ignored when agent is just run silently");
                _logger.AddEvent(MiscUtils.GetCodePath(), $"Enforce Execution: FileAssocs>>> Ignored when agent is just run silently");
            }

            LogOptionState("Revert Actions",
                _agentSettings.RevertProcessing.RevertUnassignedVuemApps);
            LogOptionState("Revert Actions",
                _agentSettings.RevertProcessing.RevertUnassignedVuemPrinters);
            LogOptionState("Revert Actions",
                _agentSettings.RevertProcessing.RevertUnassignedVuemNetDrives);
            LogOptionState("Revert Actions",
                _agentSettings.RevertProcessing.RevertUnassignedVuemVirtualDrives);
            LogOptionState("Revert Actions",
                _agentSettings.RevertProcessing.RevertUnassignedVuemRegValues);
            LogOptionState("Revert Actions",
                _agentSettings.RevertProcessing.RevertUnassignedVuemEnvVariables);
            LogOptionState("Revert Actions",
                _agentSettings.RevertProcessing.RevertUnassignedVuemPorts);
            LogOptionState("Revert Actions",
                _agentSettings.RevertProcessing.RevertUnassignedVuemIniFilesOps);
            LogOptionState("Revert Actions",
                _agentSettings.RevertProcessing.RevertUnassignedVuemExtTasks);
            LogOptionState("Revert Actions",
                _agentSettings.RevertProcessing.RevertUnassignedVuemFileSystemOps);
            LogOptionState("Revert Actions",
                _agentSettings.RevertProcessing.RevertUnassignedVuemUserDsNs);
            LogOptionState("Revert Actions",
                _agentSettings.RevertProcessing.RevertUnassignedVuemFileAssocs);


            LogOptionState("UI Agent Periodic Refresh (for Obrotro Enxtra Client only)",
                _agentSettings.AutomaticRefresh.EnableUiAgentAutomaticRefresh);

            // Logs the delay as the raw string; ProcessAgentSettings parses that same string into
            // UiAgentAutomaticRefreshDelay on the settings object.
            LogOptionState("UI Agent Periodic Refresh (for Obrotro Enxtra Client only)",
                _agentSettings.AutomaticRefresh.UiAgentAutomaticRefreshDelay);
        }

        /// <summary>
        /// Logs logging, caching, refresh, asynchronous processing, extra features and
        /// connection-state options. The AgentDebugMode written here already includes any local
        /// override applied in ProcessAgentSettings.
        /// </summary>
        public void LogAgentOptions()
        {
            LogOptionState("Logging", _agentSettings.AgentLogs.EnableAgentLogging);
            LogOptionState("Logging", _agentSettings.AgentLogs.AgentLogFile);
            LogOptionState("Logging", _agentSettings.AgentLogs.AgentDebugMode);

            LogOptionState("Caching", _agentSettings.OfflineMode.OfflineModeEnabled);
            LogOptionState("Caching", _agentSettings.OfflineMode.UseCacheEvenIfOnline);

            LogOptionState("Refresh Actions", _agentSettings.Refresh.RefreshEnvironmentSettings);
            LogOptionState("Refresh Actions", _agentSettings.Refresh.RefreshSystemSettings);
            LogOptionState("Refresh Actions", _agentSettings.Refresh.RefreshDesktop);
            LogOptionState("Refresh Actions", _agentSettings.Refresh.RefreshAppearance);
            LogOptionState("Refresh Actions", _agentSettings.Refresh.RefreshOnEnvironmentalSettingChange);


            // Twelve resource types, in the same order as the reconnect and filter groups.
            LogOptionState("ASync Processing", _agentSettings.ASyncProcessing.ASyncVuemAppsProcessing);
            LogOptionState("ASync Processing", _agentSettings.ASyncProcessing.ASyncVuemPrintersProcessing);
            LogOptionState("ASync Processing", _agentSettings.ASyncProcessing.ASyncVuemNetDrivesProcessing);
            LogOptionState("ASync Processing", _agentSettings.ASyncProcessing.ASyncVuemVirtualDrivesProcessing);
            LogOptionState("ASync Processing", _agentSettings.ASyncProcessing.ASyncVuemRegValuesProcessing);
            LogOptionState("ASync Processing", _agentSettings.ASyncProcessing.ASyncVuemEnvVariablesProcessing);
            LogOptionState("ASync Processing", _agentSettings.ASyncProcessing.ASyncVuemPortsProcessing);
            LogOptionState("ASync Processing", _agentSettings.ASyncProcessing.ASyncVuemIniFilesOpsProcessing);
            LogOptionState("ASync Processing", _agentSettings.ASyncProcessing.ASyncVuemExtTasksProcessing);
            LogOptionState("ASync Processing", _agentSettings.ASyncProcessing.ASyncVuemFileSystemOpsProcessing);
            LogOptionState("ASync Processing", _agentSettings.ASyncProcessing.ASyncVuemUserDsNsProcessing);
            LogOptionState("ASync Processing", _agentSettings.ASyncProcessing.ASyncVuemFileAssocsProcessing);

            LogOptionState("Extra Features", _agentSettings.ExtraFeatures.InitialEnvironmentCleanUp);
            LogOptionState("Extra Features", _agentSettings.ExtraFeatures.InitialDesktopUiCleaning);
            LogOptionState("Extra Features", _agentSettings.ExtraFeatures.CheckAppShortcutExistence);
            LogOptionState("Extra Features", _agentSettings.ExtraFeatures.AppShortcutExpandEnvironmentVariables);
            LogOptionState("Extra Features", _agentSettings.ExtraFeatures.AgentEnableCrossDomainsUserGroupsSearch);
            LogOptionState("Extra Features", _agentSettings.ExtraFeatures.AgentDirectoryServiceTimeoutValue);
            LogOptionState("Extra Features", _agentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue);
            LogOptionState("Extra Features", _agentSettings.ExtraFeatures.AgentMaxDegreeOfParallelism);

            LogOptionState("Connection State Observer",
                _agentSettings.ConnectionStateChangeNotification.ConnectionStateChangeNotificationEnabled);
        }

        /// <summary>
        /// Logs the shortcut deletions first, then network drive and printer cleanup together with
        /// the two printer-preservation options.
        /// </summary>
        public void LogCleanupActions()
        {
            LogOptionState("Cleanup Actions", _agentSettings.CleanupActions.DeleteDesktopShortcuts);
            LogOptionState("Cleanup Actions", _agentSettings.CleanupActions.DeleteStartMenuShortcuts);
            LogOptionState("Cleanup Actions", _agentSettings.CleanupActions.DeleteQuickLaunchShortcuts);
            LogOptionState("Cleanup Actions", _agentSettings.CleanupActions.DeleteTaskBarPinnedShortcuts);
            LogOptionState("Cleanup Actions", _agentSettings.CleanupActions.DeleteStartMenuPinnedShortcuts);

            LogOptionState("Cleanup Actions", _agentSettings.CleanupActions.DeleteNetworkDrives);
            LogOptionState("Cleanup Actions", _agentSettings.CleanupActions.DeleteNetworkPrinters);
            LogOptionState("Cleanup Actions", _agentSettings.CleanupActions.PreserveAutocreatedPrinters);
            LogOptionState("Cleanup Actions", _agentSettings.CleanupActions.PreserveSpecificPrinters);
        }

        /// <summary>
        /// Logs the twelve per-resource processing switches in the order every other per-resource
        /// group in this class uses.
        /// </summary>
        public void LogMainConfigurationOptions()
        {
            LogOptionState("Agent Actions", _agentSettings.AgentActions.ProcessVuemApps);
            LogOptionState("Agent Actions", _agentSettings.AgentActions.ProcessVuemPrinters);
            LogOptionState("Agent Actions", _agentSettings.AgentActions.ProcessVuemNetDrives);
            LogOptionState("Agent Actions", _agentSettings.AgentActions.ProcessVuemVirtualDrives);
            LogOptionState("Agent Actions", _agentSettings.AgentActions.ProcessVuemRegValues);
            LogOptionState("Agent Actions", _agentSettings.AgentActions.ProcessVuemEnvVariables);
            LogOptionState("Agent Actions", _agentSettings.AgentActions.ProcessVuemPorts);
            LogOptionState("Agent Actions", _agentSettings.AgentActions.ProcessVuemIniFilesOps);
            LogOptionState("Agent Actions", _agentSettings.AgentActions.ProcessVuemExtTasks);
            LogOptionState("Agent Actions", _agentSettings.AgentActions.ProcessVuemFileSystemOps);
            LogOptionState("Agent Actions", _agentSettings.AgentActions.ProcessVuemUserDsns);
            LogOptionState("Agent Actions", _agentSettings.AgentActions.ProcessVuemFileAssocs);
        }

        /// <summary>
        /// Same pattern as the other Read methods: refresh, then process only if the refresh did
        /// not throw. A refresh failure is swallowed without logging and reported only as false,
        /// and EnvironmentalSettings then keeps its earlier values.
        /// </summary>
        public bool ReadAgentEnvironmentalSettings(bool isSilentRefresh = false)
        {
            // agent environmental settings
            var success = true;

            try
            {
                _agentSettings.DataRepository.RefreshEnvironmentalSettings();
            }
            catch (Exception)
                {success = false;}

            if (success)
            {
                _agentSettings.EnvironmentalSettings.ProcessFromRawValues(
                    _agentSettings.DataRepository.EnvironmentalSettings);

                // Debug mode comes from AgentLogs, which ReadAgentConfiguration processes; if that
                // has not run, the flag holds whatever value AgentLogs had before.
                if (_agentSettings.AgentLogs.AgentDebugMode)
                    LogEnvironmentalSettings();
            }

            return success;
        }

        /// <summary>
        /// Writes one line per environment option, all under the same label, so entries are
        /// identified by order; the colour and the two Cpl list values are written through string
        /// interpolation like every other value.
        /// </summary>
        public void LogEnvironmentalSettings()
        {
            LogOptionState("Environmental Settings",
                _agentSettings.EnvironmentalSettings.ProcessEnvironmentalSettings);
            LogOptionState("Environmental Settings",
                _agentSettings.EnvironmentalSettings.ProcessEnvironmentalSettingsForAdmins);
            LogOptionState("Environmental Settings",
                _agentSettings.EnvironmentalSettings.HideCommonPrograms);
            LogOptionState("Environmental Settings", _agentSettings.EnvironmentalSettings.HideControlPanel);
            LogOptionState("Environmental Settings", _agentSettings.EnvironmentalSettings.RemoveRunFromStartMenu);
            LogOptionState("Environmental Settings", _agentSettings.EnvironmentalSettings.HideNetworkIcon);
            LogOptionState("Environmental Settings",
                _agentSettings.EnvironmentalSettings.HideAdministrativeTools);
            LogOptionState("Environmental Settings",
                _agentSettings.EnvironmentalSettings.HideNetworkConnections);
            LogOptionState("Environmental Settings", _agentSettings.EnvironmentalSettings.HideHelp);
            LogOptionState("Environmental Settings",
                _agentSettings.EnvironmentalSettings.HideWindowsUpdate);
            LogOptionState("Environmental Settings", _agentSettings.EnvironmentalSettings.HideTurnOff);
            LogOptionState("Environmental Settings", _agentSettings.EnvironmentalSettings.ForceLogoff);
            LogOptionState("Environmental Settings", _agentSettings.EnvironmentalSettings.HideFind);
            LogOptionState("Environmental Settings", _agentSettings.EnvironmentalSettings.DisableCmd);
            LogOptionState("Environmental Settings",
                _agentSettings.EnvironmentalSettings.DisableCmdScripts);
            LogOptionState("Environmental Settings",
                _agentSettings.EnvironmentalSettings.DisableRegistryEditing);
            LogOptionState("Environmental Settings",
                _agentSettings.EnvironmentalSettings.DisableSilentRegedit);
            LogOptionState("Environmental Settings",
                _agentSettings.EnvironmentalSettings.RemoveContextMenuManageItem);
            LogOptionState("Environmental Settings",
                _agentSettings.EnvironmentalSettings.NoNetConnectDisconnect);

            LogOptionState("Environmental Settings",
                _agentSettings.EnvironmentalSettings.NoProgramsCpl);
            LogOptionState("Environmental Settings",
                _agentSettings.EnvironmentalSettings.NoPropertiesMyComputer);
            LogOptionState("Environmental Settings", _agentSettings.EnvironmentalSettings.HideSystemClock);
            LogOptionState("Environmental Settings",
                _agentSettings.EnvironmentalSettings.SetDesktopBackGroundColor);
            LogOptionState("Environmental Settings",
                _agentSettings.EnvironmentalSettings.DesktopBackGroundColor);
            LogOptionState("Environmental Settings",
                _agentSettings.EnvironmentalSettings.NoPropertiesRecycleBin);
            LogOptionState("Environmental Settings",
                _agentSettings.EnvironmentalSettings.NoPropertiesMyDocuments);
            LogOptionState("Environmental Settings",
                _agentSettings.EnvironmentalSettings.BootToDesktopInsteadOfStart);
            LogOptionState("Environmental Settings",
                _agentSettings.EnvironmentalSettings.DisableTLcorner);
            LogOptionState("Environmental Settings",
                _agentSettings.EnvironmentalSettings.DisableCharmsHint);
            LogOptionState("Environmental Settings", _agentSettings.EnvironmentalSettings.NoNtSecurity);
            LogOptionState("Environmental Settings", _agentSettings.EnvironmentalSettings.DisableTaskMgr);
            LogOptionState("Environmental Settings", _agentSettings.EnvironmentalSettings.RestrictCpl);
            LogOptionState("Environmental Settings",
                _agentSettings.EnvironmentalSettings.RestrictCplList);
            LogOptionState("Environmental Settings",
                _agentSettings.EnvironmentalSettings.DisallowCpl);
            LogOptionState("Environmental Settings",
                _agentSettings.EnvironmentalSettings.DisallowCplList);
            LogOptionState("Environmental Settings",
                _agentSettings.EnvironmentalSettings.NoTrayContextMenu);
            LogOptionState("Environmental Settings",
                _agentSettings.EnvironmentalSettings.NoViewContextMenu);
        }

        /// <summary>
        /// Refreshes system utilities settings and, on success, processes them into
        /// ProcessManagement; refresh errors are swallowed and reported only as false.
        /// </summary>
        public bool ReadAgentSystemUtilitiesSettings(bool isSilentRefresh = false)
        {
            // agent system utilities settings
            var success = true;

            try
            {
                _agentSettings.DataRepository.RefreshSystemUtilitiesSettings();
            }
            catch (Exception)
            {
                success = false;
            }

            if (success)
            {
                _agentSettings.ProcessManagement.ProcessFromRawValues(_agentSettings.DataRepository
                    .SystemUtilitiesSettings);

                if (_agentSettings.AgentLogs.AgentDebugMode)
                    LogSystemUtilitiesSettings();
            }

            return success;
        }

        /// <summary>
        /// The excluded-group lists are logged only when non-empty, and then as resolved names
        /// rather than the stored SID string.
        /// </summary>
        public void LogSystemUtilitiesSettings()
        {
            // ----------------------------------------------------------------------------
            // Process Management
            // ----------------------------------------------------------------------------
            LogOptionState("Process Management",
                _agentSettings.ProcessManagement.EnableProcessesManagement);
            LogOptionState("Process Management",
                _agentSettings.ProcessManagement.EnableProcessesBlackListing);
            LogOptionState("Process Management",
                _agentSettings.ProcessManagement.ProcessesManagementBlackListedProcesses);
            LogOptionState("Process Management",
                _agentSettings.ProcessManagement.ProcessesManagementBlackListExcludeLocalAdministrators);
            LogOptionState("Process Management",
                _agentSettings.ProcessManagement.ProcessesManagementBlackListExcludeSpecifiedGroups);
            // IsNullOrEmpty lets a whitespace-only list through; ResolveSidListToUserNames then
            // returns an empty string, so the log shows the label with nothing after the colon.
            if (!string.IsNullOrEmpty(_agentSettings.ProcessManagement
                .ProcessesManagementBlackListExcludedSpecifiedGroupsList))
            {
                var userNames = ResolveSidListToUserNames(_agentSettings.ProcessManagement
                    .ProcessesManagementBlackListExcludedSpecifiedGroupsList);
                LogOptionState("Process Management (Black List)", userNames);
            }

            LogOptionState("Process Management",
                _agentSettings.ProcessManagement.EnableProcessesWhiteListing);
            LogOptionState("Process Management",
                _agentSettings.ProcessManagement.ProcessesManagementWhiteListedProcesses);
            LogOptionState("Process Management",
                _agentSettings.ProcessManagement.ProcessesManagementWhiteListExcludeLocalAdministrators);
            LogOptionState("Process Management",
                _agentSettings.ProcessManagement.ProcessesManagementWhiteListExcludeSpecifiedGroups);
            // Same handling as the black list above, applied to the white list's excluded groups.
            if (!string.IsNullOrEmpty(_agentSettings.ProcessManagement
                .ProcessesManagementWhiteListExcludedSpecifiedGroupsList))
            {
                var userNames = ResolveSidListToUserNames(_agentSettings.ProcessManagement
                    .ProcessesManagementWhiteListExcludedSpecifiedGroupsList);
                LogOptionState("Process Management (White List)", userNames);
            }

            LogOptionState("Process Management",
                _agentSettings.ProcessManagement.EnableAppLockerController);
        }

        /// <summary>
        /// Same refresh-then-process pattern; a refresh failure is swallowed and AppLockerSettings
        /// is left unchanged.
        /// </summary>
        public bool ReadAppLockerSettings(bool isSilentRefresh = false)
        {
            // agent AppLocker settings
            var success = true;
            try
            {
                _agentSettings.DataRepository.RefreshAppLockerSettings();
            }
            catch (Exception)
            {
                success = false;
            }

            if (success)
            {
                _agentSettings.AppLockerSettings.ProcessFromRawValues(_agentSettings.DataRepository
                    .AppLockerSettings);

                if (_agentSettings.AgentLogs.AgentDebugMode)
                    LogAppLockerSettings();
            }

            return success;
        }

        public void LogAppLockerSettings()
        {
            LogOptionState("App Locker Settings",
                _agentSettings.AppLockerSettings.EnableProcessesAppLocker);
        }

        /// <summary>
        /// Unlike most Read methods, logs the full exception through ToString, so the stack trace
        /// and any inner exceptions reach the log before false is returned.
        /// </summary>
        public bool ReadGroupPolicyGlobalSettings(bool isSilentRefresh = false)
        {
            // agent group policy global settings
            var success = true;
            try
            {
                _agentSettings.DataRepository.RefreshGroupPolicyGlobalSettings();
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), ex.ToString());
                success = false;
            }

            if (success)
            {
                _agentSettings.GroupPolicyGlobalSettings.ProcessFromRawValues(_agentSettings.DataRepository
                    .GroupPolicyGlobalSettings);

                if (_agentSettings.AgentLogs.AgentDebugMode)
                    LogGroupPolicyGlobalSettings();
            }

            return success;
        }

        public void LogGroupPolicyGlobalSettings()
        {
            LogOptionState("Group Policy Global Settings",
                _agentSettings.GroupPolicyGlobalSettings.EnableGroupPolicyEnforcement);
        }

        /// <summary>
        /// Refreshes monitoring settings; SystemMonitoring is updated only when the refresh did not
        /// throw, and a failure yields false with nothing logged.
        /// </summary>
        public bool ReadAgentSystemMonitoringSettings(bool isSilentRefresh = false)
        {
            // agent settings
            var success = true;
            try
            {
                _agentSettings.DataRepository.RefreshSystemMonitoringSettings();
            }
            catch (Exception)
            {
                success = false;
            }

            if (success)
            {
                _agentSettings.SystemMonitoring.ProcessFromRawValues(_agentSettings.DataRepository
                    .SystemMonitoringSettings);

                if (_agentSettings.AgentLogs.AgentDebugMode)
                    LogSystemMonitoringSettings();
            }

            return success;
        }

        public void LogSystemMonitoringSettings()
        {
            // System Monitoring
            LogOptionState("System Monitoring",
                _agentSettings.SystemMonitoring.SystemMonitoringEnabled);

            // User Experience Monitoring
            LogOptionState("User Experience Monitoring",
                _agentSettings.SystemMonitoring.UserExperienceMonitoringEnabled);
        }

        /// <summary>
        /// Loads the USV configuration into MicrosoftUsv when the refresh succeeds; otherwise
        /// returns false without logging.
        /// </summary>
        public bool ReadAgentUsvConfigurationSettings(bool isSilentRefresh = false)
        {
            // USV configuration
            var success = true;
            try
            {
                _agentSettings.DataRepository.RefreshUsvConfigurationSettings();
            }
            catch (Exception)
            {
                success = false;
            }

            if (success)
            {
                _agentSettings.MicrosoftUsv.ProcessFromRawValues(_agentSettings.DataRepository
                    .UsvConfigurationSettings);

                if (_agentSettings.AgentLogs.AgentDebugMode)
                    LogUsvSettings();
            }

            return success;
        }

        /// <summary>
        /// For each redirected folder, logs whether redirection is on and its target path;
        /// Pictures, Music and Videos also log whether they follow the Documents redirection.
        /// </summary>
        public void LogUsvSettings()
        {
            LogOptionState("USV Configuration",
                _agentSettings.MicrosoftUsv.ProcessUsvConfiguration);
            LogOptionState("USV Configuration", _agentSettings.MicrosoftUsv.ProcessUsvConfigurationForAdmins);
            LogOptionState("USV Configuration", _agentSettings.MicrosoftUsv.ProcessFoldersRedirectionConfiguration);
            LogOptionState("USV Configuration", _agentSettings.MicrosoftUsv.DeleteLocalRedirectedFolders);

            LogOptionState("Desktop Redirection", _agentSettings.MicrosoftUsv.ProcessDesktopRedirection);
            LogOptionState("Desktop Redirection", _agentSettings.MicrosoftUsv.DesktopRedirectedPath);

            LogOptionState("Start Menu Programs Redirection", _agentSettings.MicrosoftUsv.ProcessStartMenuRedirection);
            LogOptionState("Start Menu Programs Redirection", _agentSettings.MicrosoftUsv.StartMenuRedirectedPath);

            LogOptionState("Documents Redirection", _agentSettings.MicrosoftUsv.ProcessPersonalRedirection);
            LogOptionState("Documents Redirection", _agentSettings.MicrosoftUsv.PersonalRedirectedPath);

            LogOptionState("Pictures Redirection", _agentSettings.MicrosoftUsv.ProcessPicturesRedirection);
            LogOptionState("Pictures Redirection", _agentSettings.MicrosoftUsv.PicturesRedirectedPath);
            LogOptionState("Pictures Redirection", _agentSettings.MicrosoftUsv.MyPicturesFollowsDocuments);

            LogOptionState("Music Redirection", _agentSettings.MicrosoftUsv.ProcessMusicRedirection);
            LogOptionState("Music Redirection", _agentSettings.MicrosoftUsv.MusicRedirectedPath);
            LogOptionState("Music Redirection", _agentSettings.MicrosoftUsv.MyMusicFollowsDocuments);

            LogOptionState("Videos Redirection", _agentSettings.MicrosoftUsv.ProcessVideoRedirection);
            LogOptionState("Videos Redirection", _agentSettings.MicrosoftUsv.VideoRedirectedPath);
            LogOptionState("Videos Redirection", _agentSettings.MicrosoftUsv.MyVideoFollowsDocuments);

            LogOptionState("Favorites Redirection", _agentSettings.MicrosoftUsv.ProcessFavoritesRedirection);
            LogOptionState("Favorites Redirection", _agentSettings.MicrosoftUsv.FavoritesRedirectedPath);

            LogOptionState("AppData(Roaming) Redirection", _agentSettings.MicrosoftUsv.ProcessAppDataRedirection);
            LogOptionState("AppData(Roaming) Redirection", _agentSettings.MicrosoftUsv.AppDataRedirectedPath);

            LogOptionState("Contacts Redirection", _agentSettings.MicrosoftUsv.ProcessContactsRedirection);
            LogOptionState("Contacts Redirection", _agentSettings.MicrosoftUsv.ContactsRedirectedPath);

            LogOptionState("Downloads Redirection", _agentSettings.MicrosoftUsv.ProcessDownloadsRedirection);
            LogOptionState("Downloads Redirection", _agentSettings.MicrosoftUsv.DownloadsRedirectedPath);

            LogOptionState("Links Redirection", _agentSettings.MicrosoftUsv.ProcessLinksRedirection);
            LogOptionState("Links Redirection", _agentSettings.MicrosoftUsv.LinksRedirectedPath);

            LogOptionState("Searches Redirection", _agentSettings.MicrosoftUsv.ProcessSearchesRedirection);
            LogOptionState("Searches Redirection", _agentSettings.MicrosoftUsv.SearchesRedirectedPath);
        }
        /// <summary>
        /// Unlike the other Read methods, copies the repository's kiosk values into Kiosk.RawValues
        /// inside the same try as the refresh, so a failed refresh leaves RawValues as it was.
        /// Processing has its own try: an exception there is logged by message and turns the result
        /// false.
        /// </summary>
        public bool  ReadAgentKioskModeSettings(bool isSilentRefresh = false)
        {
            var success = true;

            try
            {
                _agentSettings.DataRepository.RefreshKioskSettings();
                _agentSettings.Kiosk.RawValues = _agentSettings.DataRepository.KioskSettings;
            }
            catch (Exception)
            {
                success = false;
            }

            if (success)
            {
                try
                {
                    // Processes the copy held in Kiosk.RawValues rather than reading the
                    // repository again.
                    _agentSettings.Kiosk.ProcessFromRawValues(_agentSettings.Kiosk.RawValues);
                }
                catch (Exception ex)
                {
                    _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                    success = false;
                }

                // This log line still runs after a processing failure, so Enabled may show the
                // value from before this call.
                if (_agentSettings.AgentLogs.AgentDebugMode)
                    _logger.AddEvent(MiscUtils.GetCodePath(), "Kiosk Mode activation: " + _agentSettings.Kiosk.Enabled);
            }

            return success;
        }
        /// <summary>
        /// Logs its start on every call, not only in debug mode. On a refresh error it logs the
        /// message and returns false at once; on success it returns true without reading or logging
        /// the refreshed list.
        /// </summary>
        public bool RetrieveConfiguredUsers()
        {
            _logger.AddEvent(MiscUtils.GetCodePath(), "Retrieving configured users");

            try
            {
                _agentSettings.DataRepository.RefreshItemsList();
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A refresh failure is logged below with a fixed message that does not include the
        /// exception itself.
        /// </summary>
        public bool RetrieveVuemFiltersRules()
        {
            var success = true;
            if (_agentSettings.AgentLogs.AgentDebugMode)
                _logger.AddEvent(MiscUtils.GetCodePath(), "Retrieving Filters Rules");

            try
            {
                _agentSettings.DataRepository.RefreshFiltersRulesList();
            }
            catch (Exception)
            {
                success = false;
            }

            if (success)
            {
                // The Where predicate ignores each rule and tests only debug mode, so with debug
                // off the loop body never runs and with debug on every rule is logged; the list is
                // still enumerated in both cases.
                foreach (var filterRule in _agentSettings.DataRepository.FiltersRulesList.Where(f =>_agentSettings.AgentLogs.AgentDebugMode))
                    _logger.AddEvent(MiscUtils.GetCodePath(), $"Vuem Filter Rule [{filterRule.Name}] retrieved from DB with Id => [{filterRule.IdFilterRule}]");
            }
            else
                _logger.AddException(MiscUtils.GetCodePath(), "Error retrieving VUEM Filters Rules from DB");

            return success;
        }

        /// <summary>
        /// Mirrors RetrieveVuemFiltersRules for filter conditions, with the same debug-only
        /// per-item logging and the same fixed error message.
        /// </summary>
        public bool RetrieveVuemFiltersConditions()
        {
            var success = true;
            if (_agentSettings.AgentLogs.AgentDebugMode)
                _logger.AddEvent(MiscUtils.GetCodePath(), "Retrieving Filters Conditions");

            try
            {
                _agentSettings.DataRepository.RefreshFiltersConditionsList();
            }
            catch (Exception)
            {
                success = false;
            }

            if (success)
            {
                foreach (var filterCondition in _agentSettings.DataRepository.FiltersConditionsList.Where(f => _agentSettings.AgentLogs.AgentDebugMode))
                {
                    _logger.AddEvent(MiscUtils.GetCodePath(),
                        $"Vuem Filter Condition [{filterCondition.Name}]  retrieved from DB with Id => [{filterCondition.IdFilterCondition}]");
                    
                }
            }
            else
            {
                _logger.AddException(MiscUtils.GetCodePath(), "Error retrieving VUEM Filters Conditions from DB");
            }

            return success;
        }


        /// <summary>
        /// Includes the exception message in the error log, unlike the filter methods, and checks
        /// debug mode once before the loop rather than inside a predicate.
        /// </summary>
        public bool RetrieveEventTriggers()
        {
            var success = true;

            if (_agentSettings.AgentLogs.AgentDebugMode)
                _logger.AddEvent(MiscUtils.GetCodePath(), "Retrieving Event Triggers");

            try
            {
                _agentSettings.DataRepository.RefreshEventTriggers();
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), $"Error retrieving Event Triggers. {ex.Message}");
                success = false;
            }

            if (success)
            {
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    foreach (
                        var eventTrigger in
                        _agentSettings.DataRepository.EventTriggers)
                    {
                        // State and TriggerData go through string interpolation, so their ToString
                        // output is what appears in the log.
                        _logger.AddEvent(MiscUtils.GetCodePath(), $"Trigger retrieved from DB. TriggerId [{eventTrigger.TriggerId}] Name [{eventTrigger.Name}] State [{eventTrigger.State}] TriggerData [{eventTrigger.TriggerData}]");
                    }
                }
                    
            }

            return success;
        }

        /// <summary>
        /// Same pattern as RetrieveEventTriggers for the links between triggers and actions; each
        /// logged association shows its own id, its trigger id, and the action type and action id.
        /// </summary>
        public bool RetrieveEventTriggerAssociations()
        {
            var success = true;
            if (_agentSettings.AgentLogs.AgentDebugMode)
                _logger.AddEvent(MiscUtils.GetCodePath(), "Retrieving Event Trigger Associations");

            try
            {
                _agentSettings.DataRepository.RefreshEventTriggerAssociations();
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), $"Error retrieving Event Trigger Associations. {ex.Message}");
                success = false;
            }

            if (success)
            {
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    foreach (var eventTrigger in _agentSettings.DataRepository.EventTriggerAssociations)
                    {
                        _logger.AddEvent(MiscUtils.GetCodePath(), $"Trigger association retrieved from DB. AssociationId [{eventTrigger.AssociationId}] TriggerId [{eventTrigger.TriggerId}] ActionType [{eventTrigger.ActionType}] ActionId [{eventTrigger.ActionId}]");
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Every option line in this class goes through here. The value is formatted by
        /// interpolation: a bool prints as True or False, null leaves nothing after the colon, and
        /// a string is written as is, so label "Caching" with true gives "Caching: True".
        /// </summary>
        public void LogOptionState(string sName, object sValue)
        {
            _logger.AddEvent(MiscUtils.GetCodePath(), $"{sName}: {sValue}");
        }

        /// <summary>
        /// Turns a ';'-separated SID string into a '; '-separated name string. A null, empty or
        /// whitespace-only input returns an empty string without calling UserSidHelper.
        /// </summary>
        private static string ResolveSidListToUserNames(string currentGroupList)
        {
            if ( string.IsNullOrWhiteSpace(currentGroupList))
                return string.Empty;

            // Split keeps empty entries, so a list with two ';' in a row or a trailing ';' passes
            // empty strings on to the helper; which names come back, and how many, is decided by
            // UserSidHelper.
            var result = UserSidHelper.GetUserNamesFromStringSids(currentGroupList.Split(';').ToList());
            // Joins whatever names the helper returned, so two names come out as "first; second"
            // and no names give an empty string.
            return string.Join("; ", result);
        }

        /// <summary>
        /// Requires a session GUID: without one it logs a warning and returns true, so callers
        /// treat a missing session as nothing to do rather than a failure. Otherwise it stamps the
        /// site id and sends the statistic through a new proxy client opened for this single call.
        /// </summary>
        public bool TryUpdateUserStatistic(UserStatistic userStatistic)
        {
            if (!userStatistic.SessionGuid.HasValue)
            {
                _logger.AddWarning(MiscUtils.GetCodePath(), "No ActiveSessionGUID");
                return true;
            }

            try
            {
                // Overwrites any IdSite the caller set with RuntimeValues.SiteId, which
                // ReadAgentStartupConfiguration copies from the repository's site; before that
                // runs, the field holds its earlier value.
                userStatistic.IdSite = _agentSettings.RuntimeValues.SiteId;
                var agentProxyClient = new AgentProxyClient(_logger);
                agentProxyClient.Open();
                // The proxy's own result is returned, so true or false reflects the remote call;
                // any exception from opening, sending or closing is logged by message and becomes
                // false.
                var result = agentProxyClient.RecordOrUpdateUserStatistic(userStatistic);
                agentProxyClient.Close();
                return result;
            }
            catch (Exception e)
            {
                _logger.AddException(MiscUtils.GetCodePath(), e.Message);
                return false;
            }
        }

        /// <summary>
        /// Sends one report through a new proxy client, scheduled for the next refresh unless
        /// another schedule is given. A null report returns silently, and any failure is logged
        /// with the full exception and swallowed, so the caller cannot tell whether the report was
        /// sent.
        /// </summary>
        public void AddNewAgentReport(AgentReportData report, AgentReportUploadSchedule schedule = AgentReportUploadSchedule.NextRefresh)
        {
            try
            {
                if (report == null)
                    return;

                var agentProxyClient = new AgentProxyClient(_logger);
                agentProxyClient.Open();
                agentProxyClient.AddNewAgentReport(report,schedule);
                agentProxyClient.Close();
            }
            catch (Exception e)
            {
                _logger.AddException(MiscUtils.GetCodePath(), $"Error sending report to DataCollector. {e}");
            }
        }
    }
}
