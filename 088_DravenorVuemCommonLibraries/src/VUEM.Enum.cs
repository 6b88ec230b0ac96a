using System;
using System.ComponentModel;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// Flags: several counts can be requested together, e.g. AgentAllSite | AgentLast24Hour is 5.
    /// </summary>
    [Flags]
    public enum QueryCountProperties : int
    {
        AgentAllSite = 1,
        AgentCurrentSite = 2,
        AgentLast24Hour = 4,
        AgentLastMonth = 8,
        AgentExpired = 16,
        AgentRecentConnected = 32
    }

    /// <summary>
    /// Flags, combined the same way as QueryCountProperties.
    /// </summary>
    [Flags]
    public enum QueryUserCountProperties : int
    {
        UserAllSite = 1,
        UserCurrentSite = 2,
        UserLast24Hour = 4,
        UserLastMonth = 8,
        UserExpired = 16
    }

    public enum UserInfoSortColumn : int
    {
        LastConnection = 0
    }

    public enum SortOrderExplicit : int
    {
        Asc = 0,
        Desc = 1
    }

    /// <summary>
    /// RunAs permission level
    /// </summary>
    public enum RunAsPermissionLevel
    {
        Highest,

        NormalNoNetwork,

        Normal,

        // Names other parts use for these values.
        LocalSystem = 3,
        LocalService = 4,
        NetworkService = 5,
    }

    /// <summary>
    /// Refresh type
    /// </summary>
    public enum RefreshType
    {
        WallpaperChange,

        SettingChange,

        ShellChange,

        FileAssociationChange,

        SystemChange,

        // Names other parts use for these values.
        AllExplorer = 5,
        ContextRefreshRequired = 6,
        Explorer = 7,
        ExplorerWithEnvChanges = 8,
        HideShortcuts = 9,
        Policies = 10,
        Shell = 11,
    }

    /// <summary>
    /// Sort Columns
    /// </summary>
    public enum SortColumn : int
    {
        DeviceName = 0,
        DeviceModel = 1,
        LastIpAddress = 2,
        IdSite = 3,
        LastConnection = 4,
        SynchronizationState = 5,
        UPMHealthStatus = 6,
        AgentVersion = 7
    }

    /// <summary>
    /// AppLocker Cpolicy Rules
    /// </summary>
    public enum PolicyType
    {
        BlockListMode = 0,

        AllowListMode = 1,

        // Names other parts use for these values.
        Block = BlockListMode,
    }

    /// <summary>
    /// Flags: ResourceUsage | Optimization (3) asks for both; Unspecific is 0.
    /// </summary>
    [Flags]
    public enum UsageReportProperty
    {
        [Description("Unspecific")]
        Unspecific = 0,

        [Description("Resource usage")]
        ResourceUsage = 0x1,

        [Description("Optimization")]
        Optimization = 0x2,

        // Names other parts use for these values.
        CpuMemoryAppCombined = 0x4,
    }

    public enum OptimizationType
    {
        Cpu = 0x1,
        Memory = 0x2,

        // Names other parts use for these values.
        HighCpuUsage = Cpu,
        MemoryWorkingSeTrim = Memory,
    }

    /// <summary>
    /// Implicit values from 0; append new entries only at the end.
    /// </summary>
    public enum LocalDataEntityType
    {
        UserStatisticEntry,

        AgentStatisticEntry,

        SystemMonitoringEntry,

        ProcessEntry,

        UserEntry,

        ProcessMonitoringEntry,

        ProcessOptimizationEntry,

        UxMonitoringEntry,

        // Names other parts use for these values.
        UserStatistics = UserStatisticEntry,
        AgentStatistics = AgentStatisticEntry,
        SystemMonitoring = SystemMonitoringEntry,
        Processes = ProcessEntry,
        Users = UserEntry,
        ProcessMonitoring = ProcessMonitoringEntry,
        AppResourceOptimization = ProcessOptimizationEntry,
        UserExperience = UxMonitoringEntry,
    }

    [Serializable]
    public enum ApplyStatus : int
    {
        /// <summary>
        /// Original task, apply action is pending.
        /// </summary>
        Pending = 0,

        /// <summary>
        /// Can't apply the task due to connection issue.   Such as when network drive needed
        /// to be applied.  The network drive is not available at the time of the login, the
        /// apply action will fail with connection problem status.  The task will be kept active,
        /// so that when a refresh/timer event occured, it will try to apply it again, until successed.
        /// If this status is set, the corresponding removal action or some other depending actions
        /// will be blocked.
        /// </summary>
        ConnectionIssue = 1,

        /// <summary>
        /// A apply/remove is planned, and notification is sent to the client side.
        /// </summary>
        NotificationSent = 2,

        /// <summary>
        /// The task is successfully applied.  No further action needed.
        /// </summary>
        Successful = 3,

        /// <summary>
        /// The task is failed to apply, due to non-connection issue.  Such as the
        /// ticket is time out, or user doesn't have the rights to create the file
        /// needed.
        /// </summary>
        Failed = 4,

        /// <summary>
        /// VUEM agent is still busy with applying, don't tell agent any WmiNotification message
        /// </summary>
        Busy = 5
    }

    /// <summary>
    /// Numbers are explicit so they stay fixed across serialisation; keep them unchanged when
    /// adding tasks.
    /// </summary>
    [Serializable]
    public enum SpecialTaskType
    {
        None = 0,

        RefreshCache = 1,

        RefreshSettings = 2,

        UploadData = 3,

        WorkspaceAgentsSilentRefresh = 4,

        ObrotroUpmSettingsReset = 5,

        MicrosoftUsvSettingsReset = 6,

        VmwarePersonaSettingsReset = 7,

        RefreshUPMConfigurationStatus = 8,

        CachedActionsReset = 9,

        ObrotroOptimizerProcess = 10,

        SendWoLMessage = 11,

        ProfileContainerMonitoringStatus = 12,

        RunAgentExecutableTask = 13,

        // Names other parts use for these values.
        SPECIALTASK_REFRESHCACHE = RefreshCache,
        SPECIALTASK_REFRESHSETTINGS = RefreshSettings,
        SPECIALTASK_UPLOADDATA = UploadData,
        SPECIALTASK_SILENTREFRESH = WorkspaceAgentsSilentRefresh,
        SPECIALTASK_CITRIXSETTINGSRESET = ObrotroUpmSettingsReset,
        SPECIALTASK_MICROSOFTSETTINGSRESET = MicrosoftUsvSettingsReset,
        SPECIALTASK_VMWARESETTINGSRESET = VmwarePersonaSettingsReset,
        SPECIALTASK_HIDDENRESOURCESUPLOAD = RefreshUPMConfigurationStatus,
        SPECIALTASK_CACHEDACTIONSRESET = CachedActionsReset,
        SPECIALTASK_CITRIXOPTIMIZER = ObrotroOptimizerProcess,
        SPECIALTASK_EXECUTETASK = RunAgentExecutableTask,
        SPECIALTASK_APPLICATIONACTIVITYREPORTING = ProfileContainerMonitoringStatus,
        SPECIALTASK_WakeOnLAN = SendWoLMessage,
    }

    /// <summary>
    /// Invalid is -1 so it stays distinct from Error, which is the zero default.
    /// </summary>
    public enum AgentUPMConfigurationStatus : int
    {
        Invalid = -1,

        Error = 0,

        Good = 1,

        Warning = 2
    }

    /// <summary>
    /// The Description text is what is shown; the enum names differ from it, e.g. SiteBinding shows
    /// as "Registration".
    /// </summary>
    public enum AgentLogAction : int
    {
        [Description("Undefined")]
        None = 0,

        [Description("Registration")]
        SiteBinding = 1,

        [Description("EXE elevation control")]
        ElevationControl = 2,

        [Description("Process hierarchy control")]
        ProcessHierarchyControl = 3,

        [Description("MSI elevation control")]
        MSIElevationControl = 4,

        [Description("Self elevation control")]
        SelfElevationControl = 5,

        // Names other parts use for these values.
        HierarchyTarget = 6,
    }

    public enum DataProviderType
    {
        Unknown = 0,
        Online = 1,
        Cached = 2
    }

    public enum BrokerChannelCredentialsType
    {
        Unknown = 0,
        Negociated = 1,
        Fallback = 2,
        ServiceKey = 3,

        // Names other parts use for these values.
        NtlmInteractive = 4,
        SelfManagedAuth = 5,
        SpnAuth = 6,
    }

    /// <summary>
    /// Unknown is -1 so the default 0 means Fail, not unknown.
    /// </summary>
    public enum SynchronizationStatus
    {
        Unknown = -1,
        Fail = 0,
        Successful = 1
    }

    /// <summary>
    /// Values are keyed by name; Set and Get are generic, so the caller must ask for the same type
    /// it stored.
    /// </summary>
    interface ISettings
    {
        bool Exists(string name);

        void Remove(string name);

        void Set<T>(string name, T value);

        T Get<T>(string name);
    }

    /// <summary>
    /// Implicit values from 0 in logon order; append only.
    /// </summary>
    public enum UserStatisticInfoType
    {
        SessionInitTime,

        LogonStartTime,

        ShellStartTime,

        ExplorerStartTime,

        RunStartTime,

        AgentLaunchTime,

        AgentStartTime,

        AgentSyncTasksEndTime,

        AgentASyncTasksEndTime,

        // Names other parts use for these values.
        SessionInitStartTime = SessionInitTime,
        ProfileLoadStartTime = LogonStartTime,
        RunEventStartTime = RunStartTime,
        AgentLaunchEventStartTime = AgentLaunchTime,
        ShellInitializationStartTime = ShellStartTime,
        MicrosoftExplorerShellStartTime = ExplorerStartTime,
        VuemAgentStartTime = AgentStartTime,
        DesktopInitMessengerInitializationStartTime = 9,
    }

    /// <summary>
    /// Same numbering as both FileHashType enums (0 SHA256, 1 SHA256Flat, 2 SHA1); keep them in
    /// step.
    /// </summary>
    public enum GeneralFileHashType : int
    {
        SHA256 = 0,

        SHA256Flat = 1,

        SHA1 = 2
    }

    public enum GeneralConditionType : int
    {
        File = 0,

        Publisher = 1,

        Hash = 2,

        // Names other parts use for these values.
        Path = File,
    }
}
