using System.Collections.Concurrent;
using System.Threading;

using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Agents.Configuration.Kiosk;
using Dravenor.Agents.Configuration.Settings;
using System.Diagnostics;

namespace Dravenor.Agents.Configuration
{
    /// <summary>
    ///     Agent service settings.
    /// </summary>
    public interface IAgentServiceSettings
    {
        /// <summary>
        ///     Gets the Configuration Loaded event.
        /// </summary>
        ManualResetEventSlim ConfigurationLoadedEvent { get; }
        /// <summary>
        ///     Gets the Configuration Initialized event.
        /// </summary>
        ManualResetEventSlim ConfigurationInitializedEvent { get; }
        /// <summary>
        ///     Gets the SENS registration completed event.
        /// </summary>
        ManualResetEventSlim SensRegistrationCompletedEvt { get; }
        /// <summary>
        ///     Gets the Agent Proxy started event obj.
        /// </summary>
        EventWaitHandle AgentProxyStartedEvent { get; }

        /// <summary>
        ///     Gets the Agent cache sync interface started event obj.
        /// </summary>
        EventWaitHandle AgentCacheSyncInterfaceStartedEvent { get; }

        /// <summary>
        ///     Gets the Agent VUEM group policy enabled event obj.
        /// </summary>
        EventWaitHandle GroupPolicyEnabledEvent { get; }

        /// <summary>
        ///     Marks cache syncing as in progress to avoid updating the cache
        ///     in the middle of cache syncing from the database.
        /// </summary>
        object CacheSyncInProgress { get; }

        /// <summary>
        /// Gets/sets the broker web service name
        /// </summary>
        string BrokerSvcName { get; set; }

        /// <summary>
        /// Gets/sets the broker web service port
        /// </summary>
        string BrokerSvcPort { get; set; }

        /// <summary>
        /// Gets/sets the broker host web service Sync interface port
        /// </summary>
        string BrokerSvcSyncPort { get; set; }

        /// <summary>
        /// Gets/sets the agent & websvc interface synchronization port
        /// This is not used as broker web service itself doesn't make use of this port
        /// for client communication. This port is used for cache data synchronization
        /// between web service and agent.
        /// </summary>
        string CachedDataSyncPort { get; set; }

        /// <summary>
        /// Gets cached data file Location
        /// </summary>
        string CacheLocation { get; }

        /// <summary>
        ///     Gets or sets a value indicating whether Use Non-Persistent Compliant History is enaled.
        /// </summary>
        bool UseNonPersistentCompliantHistory { get; set; }

        /// <summary>
        /// Agent Service actions Settings - Local
        /// </summary>
        AgentServiceActions AgentServiceActions { get; }

        /// <summary>
        /// Service Advanced Featuresn
        /// </summary>
        ServiceAdvancedOptions ServiceAdvancedOptions { get; }

        /// <summary>
        ///     Gets Fast Logoff settings.
        /// </summary>
        FastLogoff FastLogoff { get; }

        /// <summary>
        /// Gets Cpu Management process optimization settings.
        /// </summary>
        CpuManagement CpuManagement { get; }

        /// <summary>
        /// Gets Clamping Management process optimization settings.
        /// </summary>
        Clamping Clamping { get; }

        /// <summary>
        /// Gets Cpu Affinity settings.
        /// </summary>
        Affinity Affinity { get; }

        /// <summary>
        /// Gets Cpu Priority Management process optimization settings.
        /// </summary>
        CpuPriority CpuPriority { get; }

        /// <summary>
        /// Gets Io Priority Management process optimization settings.
        /// </summary>
        IoPriority IoPriority { get; }

        /// <summary>
        /// Gets Memory Management process optimization settings.
        /// </summary>
        MemoryManagement MemoryManagement { get; }

        /// <summary>
        /// Gets Multi session optimization settings.
        /// </summary>
        MultiSessionOptimization MultiSessionOptimization { get; }

        /// <summary>
        /// Gets User centric intelligent process optimization settings.
        /// </summary>
        ProcessManagement ProcessManagement { get; }

        /// <summary>
        /// Gets System Monitoring settings.
        /// </summary>
        SystemMonitoring SystemMonitoring { get; }

        /// <summary>
        /// Environmental settings
        /// </summary>
        EnvironmentalSettings EnvironmentalSettings { get;}

        /// <summary>
        ///     Gets Global group policy feature settings pertaining to User's Group.
        /// </summary>
        GroupPolicy GroupPolicyGlobalSettings { get; }

        /// <summary>
        ///     Gets Microsoft User State Virtualization settings.
        /// </summary>
        MicrosoftUsv MicrosoftUsv { get; }

        /// <summary>
        ///     Gets Obrotro User Profile Management settings.
        /// </summary>
        ObrotroUpm ObrotroUpm { get; }

        /// <summary>
        ///     Gets Obrotro Optimizer settings.
        /// </summary>
        ObrotroOptimizer ObrotroOptimizer { get; }
        /// <summary>
        ///     Gets WakeOnLAN information.
        /// </summary>
        WakeOnLAN WakeOnLAN { get;  }

        /// <summary>
        ///     Gets Vmware Persona Management settings.
        /// </summary>
        VmwarePersona VmwarePersona { get; }

        /// <summary>
        /// Gets Kiosk mode settings.
        /// </summary>
        KioskModeSettings KioskSettings { get; }

        /// <summary>
        /// Gets SbcHvd tuning settings.
        /// </summary>
        SbcHvdTuning SbcHvdTuning { get; }

        /// <summary>
        ///     Gets Extra Features settings.
        /// </summary>
        ExtraFeatures ExtraFeatures { get; }

        /// <summary>
        ///     Gets Offline Mode feature settings.
        /// </summary>
        OfflineMode OfflineMode { get; }

        /// <summary>
        /// Gets agent privilege configuration.
        /// </summary>
        PrivilegeData PrivilegeData { get; }

        /// <summary>
        ///     Gets Agent process hierarchy control settings in GPO.
        /// </summary>
        ProcessHierarchyControlData ProcHierData { get; }
        /// <summary>
        ///     Gets Agent Process hierarchy control group policy enabled event wait handle.
        /// </summary>
        EventWaitHandle ProcHierEnabledEvent { get; }

        /// <summary>
        ///     Gets the data repository.
        /// </summary>
        IVuemAgentHostDataRepository DataRepository { get; }
        /// <summary>
        /// Local data repository, paired with InitializeLocalDatabaseRepository below; until that
        /// call it may not be ready for use.
        /// </summary>
        IVuemLocalDataRepository LocalDataRepository { get; }
        /// <summary>
        /// Initializes the data repository.
        /// </summary>
        /// <param name="provider">The provider.</param>
        void InitializeDataRepository(IAgentBrokerHostDataProvider provider);

        /// <summary>
        /// User centric Intelligent process optimization native db settings.
        /// </summary>
        /// <param name="provider">The provider.</param>
        void InitializeLocalDatabaseRepository(IAgentLocalDataProvider provider);

        #region Dynamic settings holders
        /// <summary>
        /// Gets Agent runtime values. Delegate accessor to singleton AgentAPI instance.
        /// </summary>
        AgentServiceRuntimeValues RuntimeValues { get; }

        /// <summary>
        /// Gets Agent service settings. Delegate accessor to singleton AgentAPI instance.
        /// </summary>
        AgentServiceValues AgentServiceValues { get; }

        /// <summary>
        /// Gets Agent settings. Delegate accessor to singleton AgentAPI instance.
        /// </summary>
        AgentValues AgentValues { get; }

        /// <summary>
        /// Gets Optimization service settings. Delegate accessor to singleton AgentAPI instance.
        /// </summary>
        CpuOptimizationValues CpuOptimizationValues { get; }

        /// <summary>
        /// Gets System monitoring settings. Delegate accessor to singleton AgentAPI instance.
        /// </summary>
        SystemMonitoringValues SystemMonitoringValues { get; }

        /// <summary>
        /// Gets Sessions Monitoring settings. Delegate accessor to singleton AgentAPI instance.
        /// </summary>
        SessionsMonitoringValues SessionsMonitoringValues { get; }

        /// <summary>
        /// Gets Agent LocalDatabase service settings. Returns null if User centric intelligent optimization is disabled.
        /// </summary>
        AgentLocalDatabaseValues AgentLocalDatabaseValues { get; }
        #endregion

        /// <summary>
        /// List of all workspace agents (ui, cli, srv, etc) registered with 
        /// workspace agent service. Used for relaying service requests
        /// to remote workspace agents.
        /// </summary>
        WorkspaceAgents WorkspaceAgents { get; }

        /// <summary>
        /// Event Trigger Settings.
        /// </summary>
        EventTriggerSettings EventTriggerSettings { get; }

        /// <summary>
        /// Agent Upgrade Settings.
        /// </summary>
        AgentUpgrade AgentUpgrade { get; }

        /// <summary>
        /// Gets the executable task global configuration.
        /// </summary>
        ExecutableTaskGlobalConfiguration ExecutableTaskGlobalConfiguration { get; }
        #region VuemAgent Timer settings

        /// <summary>
        /// Gets or sets enabled.
        /// </summary>
        bool ProcessClampingEnabled { get; set; }

        /// <summary>
        /// Gets or sets a full path of the list string seperated by `;` char.
        /// </summary>
        string ProcessClampingListStringValue { get; set; }

        /// <summary>
        /// Gets a value indicating whether the ProcessClampingEnabled has changed since the value has been retrieved.
        /// </summary>
        bool ProcessClampingChanged { get; }

        /// <summary>
        /// Gets or sets time in miliseconds to wait after Agent (Client) settings are refreshed from DB.
        /// Should be refreshed dynamically from Broker db.
        /// </summary>
        int AgentSqlSettingsRefreshDelay { get; set; }

        /// <summary>
        /// Gets a value indicating whether the AgentSqlSettingsRefreshDelay has changed since the value
        /// has been retrieved.
        /// </summary>
        bool AgentSqlSettingsRefreshDelayChanged { get; }

        /// <summary>
        /// Gets or sets time in miliseconds to skip DataRepository loading, if agent cache still exists.
        /// Should be refreshed dynamically from Broker db.
        /// </summary>
        int AgentCacheRefreshDelay { get; set; }

        /// <summary>
        /// Gets a value indicating whether the AgentCacheRefreshDelay has changed since the value
        /// has been retrieved.
        /// </summary>
        bool AgentCacheRefreshDelayChanged { get; }

        /// <summary>
        /// Gets a value indicating whether the user's SystemMonitoringSampling delay has changed since the value
        /// has been retrieved.
        /// </summary>
        bool SystemMonitoringSamplingDelayChanged { get; }

        /// <summary>
        ///     Gets or sets value indicating whether to enable user centric intelligent optimization.
        /// Should be refreshed dynamically from Broker db.
        /// </summary>
        bool EnableUserCentricIntelligentOptimization { get; set; }

        /// <summary>
        /// Gets or sets EnableOptimizationProcessListDebug, used to enable with not last selected process list to override agent behavior.
        /// </summary>
        bool EnableOptimizationProcessListDebug { get; set; }

        /// <summary>
        /// Gets ActivityMonitoringTimerPeriod time in miliseconds between two activity monitoring as refreshed from DB.
        /// </summary>
        int ActivityMonitoringTimerPeriod { get;}

        /// <summary>
        /// Gets DesktopStatisticsUpdaterTimerPeriod time in miliseconds between two updates as refreshed from DB.
        /// </summary>
        int DesktopStatisticsUpdaterTimerPeriod { get; }

        /// <summary>
        /// Gets RdsStatisticsUpdaterTimerPeriod time in miliseconds between two updates as refreshed from DB.
        /// </summary>
        int RdsStatisticsUpdaterTimerPeriod { get; }

        /// <summary>
        /// Gets DesktopCpuBehaviorUpdaterTimerPeriod time in miliseconds between two updates as refreshed from DB.
        /// </summary>
        int DesktopCpuBehaviorUpdaterTimerPeriod { get;}

        /// <summary>
        /// Gets RdsCpuBehaviorUpdaterTimerPeriod time in miliseconds between two updates as refreshed from DB.
        /// </summary>
        int RdsCpuBehaviorUpdaterTimerPeriod { get;}

        /// <summary>
        /// Gets SystemMonitoringTimerPeriod time in miliseconds between two system monitoring updater as refreshed from DB.
        /// </summary>
        int SystemMonitoringTimerPeriod { get; }

        /// <summary>
        /// Gets LocalDatabaseCleanserTimerDueTime time in miliseconds before local database cleaner is called first time.
        /// </summary>
        int LocalDatabaseCleanserTimerDueTime { get; }

        /// <summary>
        /// Gets LocalDatabaseCleanserTimerPeriod time in miliseconds between two local database cleaners as refreshed from DB.
        /// </summary>
        int LocalDatabaseCleanserTimerPeriod { get; }

        /// <summary>
        /// Gets LocalDataUploadTimerPeriod time in miliseconds between two local database upload.
        /// </summary>
        int LocalDataUploadTimerPeriod { get; }

        /// <summary>
        /// Gets HostOfflineWorkersTimerDueTime time in miliseconds between Agent (Client) settings are refreshed from DB.
        /// </summary>
        int HostOfflineWorkersTimerDueTime { get; }
        #endregion
        /// <summary>
        /// SMB connection settings exposed by the agent service alongside the other feature
        /// settings.
        /// </summary>
        SmbConnections SmbConnections { get; }
    }
}
