using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Agents.Configuration.Settings;

namespace Dravenor.Agents.Configuration
{
    /// <summary>
    /// Vuem Agent settings interface.
    /// </summary>
    public interface IAgentSettings
    {
        /// <summary>
        ///     Thread safe collection.
        /// </summary>
        ConcurrentDictionary<VUEMItem, string> WorkingSet { get; set; }

        /// <summary>
        ///     List of user groups.
        /// </summary>
        List<string> UserGroups { get; set; }

        /// <summary>
        ///     Gets the complete application list.
        /// </summary>
        IList<VUEMUserAssignedApplication> CompleteApplicationList { get; }

        /// <summary>
        ///     Printers from the addand scope have been processed.
        /// </summary>
        ManualResetEventSlim VuemPrintersProcessingCompleted { get; }

        /// <summary>
        /// Describes the status of the desktop in terms of visibility.
        /// When True, the desktop is completely visible. Otherwise, the desktop
        /// must not completely visible.
        /// </summary>
        ManualResetEventSlim DesktopVisible { get; }

        /// <summary>
        /// Gets/sets the broker web service name
        /// </summary>
        string BrokerSvcName { get; set; }

        /// <summary>
        /// Gets/sets the broker web service port
        /// </summary>
        string BrokerSvcPort { get; set; }

        /// <summary>
        /// Processing Type Settings.
        /// </summary>
        Global Global { get; }

        /// <summary>
        /// Kiosk Mode Settings.
        /// </summary>
        Kiosk.KioskModeSettings Kiosk { get; }

        /// <summary>
        /// Actions Settings.
        /// </summary>
        AgentActions AgentActions { get; }

        /// <summary>
        /// Logs Settings.
        /// </summary>
        AgentLogs AgentLogs { get; }

        /// <summary>
        /// Asynchronous  Processing Settings.
        /// </summary>
        ASyncProcessing ASyncProcessing { get; }

        /// <summary>
        /// Automatic Refresh Settings.
        /// </summary>
        AutomaticRefresh AutomaticRefresh { get; }

        /// <summary>
        /// Branding Settings.
        /// </summary>
        Branding Branding { get; }

        /// <summary>
        /// Cleanup Settings.
        /// </summary>
        CleanupActions CleanupActions { get; }

        /// <summary>
        /// Enforce Execution Settings.
        /// </summary>
        EnforceExecution EnforceExecution { get; }

        /// <summary>
        /// Environmental Settings.
        /// </summary>
        EnvironmentalSettings EnvironmentalSettings { get; }

        /// <summary>
        /// ExtraFeatures Settings.
        /// </summary>
        ExtraFeatures ExtraFeatures { get; }

        /// <summary>
        /// Gets Connection State Change Notification settings.
        /// </summary>
        ConnectionStateChangeNotification ConnectionStateChangeNotification { get; }

        /// <summary>
        /// Filters Processing Settings.
        /// </summary>
        FiltersProcessing FiltersProcessing { get; }

        /// <summary>
        /// Helpdesk Settings.
        /// </summary>
        Helpdesk Helpdesk { get; }

        /// <summary>
        /// OfflineMode Settings.
        /// </summary>
        OfflineMode OfflineMode { get; }

        /// <summary>
        /// UI Agent Options.
        /// </summary>
        UiAgentOptions UiAgentOptions { get; }

        /// <summary>
        /// Published Resources Behavior Settings.
        /// </summary>
        PublishedResourcesBehavior PublishedResourcesBehavior { get; }

        /// <summary>
        /// Reconnection Actions Settings.
        /// </summary>
        ReconnectionActions ReconnectionActions { get; }

        /// <summary>
        /// Refresh Settings.
        /// </summary>
        Refresh Refresh { get; }

        /// <summary>
        /// Revert Processing Settings.
        /// </summary>
        RevertProcessing RevertProcessing { get; }

        /// <summary>
        /// Screen Capture Settings.
        /// </summary>
        ScreenCapture ScreenCapture { get; }

        /// <summary>
        ///     Gets ProcessManagement process optimization settings.
        /// </summary>
        ProcessManagement ProcessManagement { get; }

        /// <summary>
        /// AppLocker Settings.
        /// </summary>
        AppLockerSettings AppLockerSettings { get; }

        /// <summary>
        ///     Gets Global group policy feature settings pertaining to User's Group.
        /// </summary>
        GroupPolicy GroupPolicyGlobalSettings { get; }

        /// <summary>
        ///     Gets System Monitoring settings.
        /// </summary>
        SystemMonitoring SystemMonitoring { get; }

        /// <summary>
        ///     Gets Microsoft User State Virtualization settings.
        /// </summary>
        MicrosoftUsv MicrosoftUsv { get; }

        /// <summary>
        ///     Gets Agent Upgrade settings.
        /// </summary>
        AgentUpgrade AgentUpgrade { get; }

        /// <summary>
        ///     Gets the data repository.
        /// </summary>
        IVuemAgentDataRepository DataRepository { get; }
        /// <summary>
        /// Local data repository, paired with InitializeLocalDatabaseRepository below; until that
        /// call it may not be ready for use.
        /// </summary>
        IVuemLocalDataRepository LocalDataRepository { get; }
        /// <summary>
        /// Initializes the data repository.
        /// </summary>
        /// <param name="provider">The provider.</param>
        void InitializeDataRepository(IAgentDataProvider provider);

        /// <summary>
        /// User centric Intelligent process optimization native db settings.
        /// </summary>
        /// <param name="provider">The provider.</param>
        void InitializeLocalDatabaseRepository(IAgentLocalDataProvider provider);

        /// <summary>
        /// Gets Agent runtime values. Delegate accessor to singleton AgentAPI instance.
        /// </summary>
        AgentRuntimeValues RuntimeValues { get; }

        /// <summary>
        ///     Provides interface to work with localized messages.
        /// </summary>
        LocalizationHelper LocalizationHelper { get; }
        #region VuemAgent Timer settings

        /// <summary>
        /// Gets or sets time in miliseconds to wait after Agent (Client) settings are refreshed from DB.
        /// Should be refreshed dynamically from Broker db.
        /// </summary>
        int UiAgentAutomaticRefreshDelay { get; set; }

        /// <summary>
        /// Gets a value indicating whether UiAgentAutomaticRefreshDelay has changed since the value
        /// has been retrieved. 
        /// Should be refreshed dynamically from Broker db.
        /// </summary>
        bool UiAgentAutomaticRefreshDelayChanged { get;  }

        /// <summary>
        /// Gets Agent service settings. Delegate accessor to singleton AgentAPI instance.
        /// </summary>
        AgentValues AgentValues { get; }

        /// <summary>
        /// Gets the current-user registry roots of the agent.
        /// </summary>
        RegistryRoots RegistryRoots { get; }

        /// <summary>
        /// Gets Sessions Monitoring settings. Delegate accessor to singleton AgentAPI instance.
        /// </summary>
        SessionsMonitoringValues SessionsMonitoringValues { get; }

        /// <summary>
        /// Gets System monitoring settings. Delegate accessor to singleton AgentAPI instance.
        /// </summary>
        SystemMonitoringValues SystemMonitoringValues { get; }

        /// <summary>
        /// Gets Agent LocalDatabase service settings. Returns null if User centric intelligent optimization is disabled.
        /// </summary>
        AgentLocalDatabaseValues AgentLocalDatabaseValues { get; }

        /// <summary>
        /// Gets Enforce agent power saving feature settings.
        /// </summary>
        AgentPowerSettings AgentPowerSettings { get; }

        /// <summary>
        ///     Gets StatisticsUpdaterTimerPeriod time in miliseconds between two statistics updates as refreshed from DB.
        ///     Should be refreshed dynamically from Broker db.
        /// </summary>
        int StatisticsUpdaterTimerPeriod { get; }

        /// <summary>
        /// Gets UxMonitorTimerPeriod time in miliseconds between two statistics updates as refreshed from DB.
        /// </summary>
        int UxMonitorTimerPeriod { get; }

        /// <summary>
        /// Gets MessagesListenerStateWatcherTimerDueTime time in miliseconds before Messages listener is checked for a first time.
        /// Policy/DB Setting.
        /// </summary>
        int MessagesListenerStateWatcherTimerDueTime { get; }

        /// <summary>
        /// Gets MessagesListenerStateWatcherTimerPeriod time in miliseconds before Messages listener is checked between two checks
        /// for a listening state update.
        /// </summary>
        int MessagesListenerStateWatcherTimerPeriod { get; }

        /// <summary>
        /// Gets DesktopVisibleMaximumWaitDelay time in miliseconds before desktop visibility wait expires.
        /// </summary>
        int DesktopVisibleMaximumWaitDelay { get; }

        /// <summary>
        /// Gets ObrotroProcessWatcherTimerPeriod time in miliseconds before checking if ncthslaunch process exists.
        /// </summary>
        int ObrotroProcessWatcherTimerPeriod { get; }

        /// <summary>
        /// Gets ProcessMonitorPollingInterval time in miliseconds between two process monitor polls.
        /// </summary>
        int ProcessMonitorPollingInterval { get; }
        #endregion
        
        /// <summary>
        ///     Gets or sets agent messages listener instance.
        /// </summary>
        IAgentMessagesListener AgentMessagesListener { get; set; }
    }
}
