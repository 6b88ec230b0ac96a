using System;

namespace Dravenor.Common.Data
{
    /// <summary>
    /// Defines Agent Data scope to be requested
    /// </summary>
    public enum AgentDataScope
    {
        /// <summary>
        /// Request all Agent platform data version
        /// </summary>
        All,

        /// <summary>
        /// Request User Service agent platform data version
        /// </summary>
        Service,

        /// <summary>
        /// Request User Session based agent platform data version
        /// </summary>
        Session,

        // Names other parts use for these values.
        HostAgentData = Service
    }

    /// <summary>
    /// Defines Agent Execution Context
    /// </summary>
    public enum AgentExecutionContext
    {
        /// <summary>
        /// Agent execution context is undefined
        /// </summary>
        Unknown,

        /// <summary>
        /// Agent is executed within login context
        /// </summary>
        Login,

        /// <summary>
        /// Agent execution is within reconnection context
        /// </summary>
        Reconnection,

        /// <summary>
        /// Agent execution is within refresh context (manual)
        /// </summary>
        Refresh,

        /// <summary>
        /// Agent is executed withdin logoff context
        /// </summary>
        Logoff,

        /// <summary>
        /// Agent is executes withdin Event Triggered context (refresh)
        /// </summary>
        EventTriggered,

        /// <summary>
        /// Agent is executes withdin (session) Disconnect context (refresh)
        /// </summary>
        Disconnect,

        /// <summary>
        /// Agent is executes withdin (session) Lock context (refresh)
        /// </summary>
        Lock,

        /// <summary>
        /// Agent is executes withdin (session) Unlock context (refresh)
        /// </summary>
        Unlock,

        SessionEstablished,
        ExecuteTask,
        SystemUtilitiesOnly,
        AdhocRefresh,
        AgentService,
        AgentSession,
        User,
        ContextUser,
        UserLogon,
        SessionReconnect,

        // Names other parts use for these values.
        None = Unknown,
        LogOn = Login,
        Startup = Login,
        Reconnect = Reconnection,
        AgentRefreshMode = Refresh,
        Service = Refresh,
        LogOff = Logoff,
        Triggered = EventTriggered
    }

    /// <summary>
    /// Defines command to be sent to the Dravenor Agent,
    /// </summary>
    public enum AgentCommand
    {
        /// <summary>
        /// Instructs the agent to perfom user configuration refresh
        /// </summary>
        Refresh,

        /// <summary>
        /// Instructs the agent to perfom silent user configuration refresh
        /// </summary>
        SilentRefresh,

        /// <summary>
        /// Instructs the agent to close/exit
        /// </summary>
        Close,

        /// <summary>
        /// Instructus the agent that it is up-to-date
        /// </summary>
        UpToDate,

        /// <summary>
        /// Instructs the agent to perform upgrade
        /// </summary>
        UpgradeStart,

        /// <summary>
        /// Instructs the agent to perform upgrade and restart
        /// </summary>
        UpgradeRestart,

        /// <summary>
        /// Instructs the agent that upgrade context may be enabled
        /// </summary>
        UpgradeContextEnable,

        UpgradeNotRequired,
        AGENTCOMMAND_PING,
        CollectNow,

        // Names other parts use for these values.
        CloseRefresh = Close,
        Sync = Close,
        UpgradeUpToDate = UpToDate,
        CheckForUpdate = UpToDate,
        RestartAgents = UpgradeRestart,
        UpdateDownloadFailed = UpgradeNotRequired
    }

    /// <summary>
    /// Enumerates Dravenor Agent commands avaialble 
    /// for execution by Dravenor Host.
    /// </summary>
    public enum AgentHostCommand
    {
        /// <summary>
        /// Dravenor Host will initiate Advanced Experience Settings
        /// replay using ETW event
        /// </summary>
        TaskApplied
    }


    /// <summary>
    /// Indicates the connectivity states for a 
    /// user session.
    /// </summary>
    public enum ConnectivityState
    {
        /// <summary>
        /// The user session is connected.
        /// </summary>
        Online,

        /// <summary>
        /// The user session is disconnected.
        /// </summary>
        Offline,

        /// <summary>
        /// The connectivity state cannot be determined.
        /// </summary>
        Unknown,

        // Names other parts use for these values.
        Connected = Online,
        ConnectedToNetwork = Online,
        Disconnected = Offline,
        UsingLocalHostCache = Offline
    }

    /// <summary>
    /// Defines Dravenor Main Controller lockdown
    /// states.
    /// </summary>
    [Flags]
    public enum AgentMainControllerState
    {
        /// <summary>
        /// State has not been determined.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Main controller has succeeded.
        /// </summary>
        Success = 1,

        /// <summary>
        /// General failure within main agent
        /// controller.
        /// </summary>
        Failure = 2,

        /// <summary>
        /// Agent failed during data context 
        /// provisioning.
        /// </summary>
        DataConnectionFailure = 4,

        /// <summary>
        /// Agent failed during site binding context
        /// retrieval.
        /// </summary>
        SiteBindingFailure = 8,

        /// <summary>
        /// Agent failed during end-user settings
        /// retrieval.
        /// </summary>
        ConfigurationRetrievalFailure = 16,

        /// <summary>
        /// Agent failed while executing end-user
        /// offline usage checks.
        /// </summary>
        OfflineAllowanceFailure = 32,

        /// <summary>
        /// Agent failed while determining the 
        /// directory type of the end-user.
        /// </summary>
        DomainTypeCheckFailure = 64,

        /// <summary>
        /// Agent failed retrieving configured user
        /// entities.
        /// </summary>
        ConfiguredUsersRetrievalFailure = 128,

        /// <summary>
        /// Agent did not find any groups on the local
        /// computer.
        /// </summary>
        NoGroupFoundFailure = 256,

        /// <summary>
        /// Agent failed while attempting to retrieve
        /// user filters.
        /// </summary>
        FilterRetrievalFailure = 512,

        /// <summary>
        /// Agent failed while attempting to retrieve
        /// specified event triggers.
        /// </summary>
        EventTriggerRetrievalFailure = 1024,

        // Names other parts use for these values.
        Ok = Success,
        Completed = Success,
        UnHandledError = Failure,
        DataBaseConnectionFailed = DataConnectionFailure,
        AgentNotAssignedToSite = SiteBindingFailure,
        CanNotReadConfiguration = ConfigurationRetrievalFailure,
        OfflineAndOfflineModeDisabled = OfflineAllowanceFailure,
        AdQueryingFailed = DomainTypeCheckFailure,
        UnableToDetermineConfiguredUser = ConfiguredUsersRetrievalFailure,
        AdUserGroupRetrievalFailed = NoGroupFoundFailure,
        UnableToLoadFilterRulesAndConditions = FilterRetrievalFailure,
        UnableToLoadTriggers = EventTriggerRetrievalFailure
    }

    /// <summary>
    /// Defines a user session refresh types.
    /// </summary>
    public enum AgentRefreshType
    {
        /// <summary>
        /// Defines undefined type.
        /// </summary>
        Unknown,

        /// <summary>
        /// Defines manual (end-user notification) 
        /// session refresh mechanism.
        /// </summary>
        Manual,

        /// <summary>
        /// Defines silent session refresh mechanism.
        /// </summary>
        Silent,

        AgentStartup,
        Logon,
        Continuous,
        OnSchedule,
        EnvironmentRefresh,
        Desktop,
        Split,

        // Names other parts use for these values.
        None = Unknown,
        Administrative = Manual
    }

    /// <summary>
    /// Defines directory service domain type.
    /// </summary>
    public enum DomainType
    {
        /// <summary>
        /// Defines Active Directory domain type.
        /// </summary>
        ActiveDirectory,

        /// <summary>
        /// Defines Windows NT domain type.
        /// </summary>
        Nt,

        /// <summary>
        /// Defines fallback to unkown.
        /// </summary>
        Unknown,

        WorkGroup,

        // Names other parts use for these values.
        Domain = ActiveDirectory
    }
}
