/*
 * Holds the agent service's shared configuration state in one object: named cross-process events,
 * in-process signals, and a large set of settings sections. Most sections are created on the first
 * read of their property, and that same instance is returned afterwards, so callers change shared
 * state in place. A few scalar values are read and written under one reader-writer lock. The
 * clamping flag and list and the three refresh delays keep their previous value, so the matching
 * Changed properties report whether the last assignment altered them. Timer periods are fixed
 * constants, and the data repositories are static singletons reached through this object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Dravenor.Agents.Configuration.Kiosk;
using Dravenor.Agents.Configuration.Settings;
using Dravenor.Utilities;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Extensions.Threading;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;

namespace Dravenor.Agents.Configuration
{
    // Ce fichier sert à exposer les paramètres fraichement récupérés et envoyés en provenance des différentes sources de configurations.

    public class AgentServiceSettings : IAgentServiceSettings
    {

        #region EventWaitHandles / ProcessCommunication

        /// <summary>
        /// Logger received from the constructor; it is handed to the data-sources helper and to
        /// KioskModeSettings when that section is first created.
        /// </summary>
        private readonly ILogger logger;
        /// <summary>
        /// Built once in the constructor; CacheLocation asks it to derive the cache root from the
        /// components path.
        /// </summary>
        private readonly ConfigurationDataSourcesHelper dataSources;

        /// <summary>
        /// The agent proxy started event
        /// </summary>
        private readonly EventWaitHandle agentProxyStartedEvent;

        /// <summary>
        /// The group policy enabled event
        /// </summary>
        private readonly EventWaitHandle groupPolicyEnabledEvent;

        /// <summary>
        /// The agent cache synchronize interface started event
        /// </summary>
        private readonly EventWaitHandle agentCacheSyncInterfaceStartedEvent;

        /// <summary>
        /// Guards the broker connection strings, UseNonPersistentCompliantHistory, the two
        /// optimization flags and the CacheLocation computation. Gets take a read lock and sets
        /// take a write lock, so readers may run together while a writer runs alone. The lazily
        /// created sections and the previous/current pairs further down are not read or written
        /// under it.
        /// </summary>
        private readonly ReaderWriterLockSlim rwlockAgentSettings = new ReaderWriterLockSlim();
        /// <summary>
        /// These three in-process signals start unset, and nothing in this class sets or resets
        /// them; other components use them to signal one stage and wait for it elsewhere. Being
        /// manual-reset, once set they stay set and release every current and later waiter until
        /// someone resets them.
        /// </summary>
        private readonly ManualResetEventSlim configurationLoadedEvent = new ManualResetEventSlim(false);
        private readonly ManualResetEventSlim configurationInitializedEvent = new ManualResetEventSlim(false);
        private readonly ManualResetEventSlim sensRegistrationCompletedEvt = new ManualResetEventSlim(false);
        /// <summary>
        /// Like the section fields below, these start null and are filled by the first read of
        /// their property.
        /// </summary>
        private PrivilegeData privilegeData;
        private ProcessHierarchyControlData procHierData;

        /// <summary>
        /// Unlike the three handles above, this named event is created with an explicit access
        /// rule, set up in the constructor.
        /// </summary>
        private readonly EventWaitHandle procHierEnabledEvent;

        /// <summary>
        /// Plain lock object exposed through CacheSyncInProgress; this class never locks on it
        /// itself, so it only serializes cache synchronization among callers that all lock on it.
        /// </summary>
        private readonly object cacheSyncInProgress = new object();

        private bool useNonPersistentCompliantHistory;
        /// <summary>
        /// Broker connection values start as empty strings rather than null and are only touched
        /// under rwlockAgentSettings.
        /// </summary>
        private string brokerSvcName = string.Empty;
        private string brokerSvcPort = string.Empty;
        private string brokerSvcSyncPort = string.Empty;
        private string cachedDataSyncPort = string.Empty;

        /// <summary>
        /// Each section field below stays null until its property is first read. The property then
        /// creates the section, passing no arguments except the logger for KioskModeSettings, and
        /// returns that same instance on later reads, so edits made through one caller are seen by
        /// all others.
        /// </summary>
        private AgentServiceActions agentServiceActions;
        private ServiceAdvancedOptions serviceAdvancedOptions;
        private FastLogoff fastLogoff;
        private CpuManagement cpuManagement;
        private Clamping clampingSettings;
        private Affinity affinitySettings;
        private CpuPriority cpuPrioritySettings;
        private IoPriority ioPrioritySettings;
        private MemoryManagement MemorySettings;
        private MultiSessionOptimization multiSessionOptimization;
        private ProcessManagement processManagement;
        private SystemMonitoring systemMonitoring;
        private EnvironmentalSettings environmentalSettings;
        private GroupPolicy groupPolicySettings;
        private MicrosoftUsv microsoftUsvSettings;
        private ObrotroUpm obrotroUpmSettings;
        private ObrotroOptimizer obrotroOptimizerSettings;
        private WakeOnLAN wakeOnLANSettings;
        private VmwarePersona vmwarePersona;
        private KioskModeSettings kioskSettings;
        private SbcHvdTuning sbcHvdSettings;
        private ExtraFeatures extraFeatures;
        private OfflineMode offlineModeSettings;
        private AgentServiceRuntimeValues runtimeValues;
        private AgentServiceValues agentServiceValues;
        private AgentValues agentValues;
        private CpuOptimizationValues cpuOptimizationValues;
        private SystemMonitoringValues systemMonitoringValues;
        private SessionsMonitoringValues sessionsMonitoringValues;
        private AgentLocalDatabaseValues agentLocalDatabaseValues;
        private EventTriggerSettings eventTriggerSettings;
        private ExecutableTaskGlobalConfiguration executableTaskGlobalConfiguration;

        /// <summary>
        /// Builds the logger-bound helper first, then opens or creates the four named events that
        /// other processes share with this one.
        /// </summary>
        public AgentServiceSettings(ILogger logger)
        {
            this.logger = logger;
            dataSources = new ConfigurationDataSourcesHelper(this.logger);

            // Any exception in this block is swallowed, so every event after the step that failed
            // stays null and its property returns null; callers of those properties cannot assume
            // a usable handle.
            try
            {
                // Constructing a named EventWaitHandle opens the existing kernel event when
                // another process already created it, and the initialState argument is then
                // ignored. The Reset call after each one forces the event to the unsignaled state
                // no matter which process made it.
                agentProxyStartedEvent = new EventWaitHandle(false, EventResetMode.ManualReset, Constants.AgentProxyStartedEvent);
                AgentProxyStartedEvent.Reset();
                groupPolicyEnabledEvent = new EventWaitHandle(false, EventResetMode.ManualReset, Constants.GroupPolicyActiveEvent);
                GroupPolicyEnabledEvent.Reset();
                agentCacheSyncInterfaceStartedEvent = new EventWaitHandle(false, EventResetMode.ManualReset, Constants.AgentCacheSyncItfStartedEvent);
                AgentCacheSyncInterfaceStartedEvent.Reset();
                // The rule grants the World (Everyone) SID the Synchronize right, so processes
                // under any account can wait on the process-hierarchy event. The security object
                // is only applied when the call below actually creates the event, not when it
                // opens an existing one.
                EventWaitHandleSecurity ews = new EventWaitHandleSecurity();
                ews.AddAccessRule(new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), EventWaitHandleRights.Synchronize, AccessControlType.Allow));
                bool created;
                procHierEnabledEvent = new EventWaitHandle(false, EventResetMode.ManualReset, Constants.ProcHierarchyEnabledEvent, out created, ews);
                ProcHierEnabledEvent.Reset();
            }
            catch
            {
                // Leave it empty to help cautious debug
            }
        }
        #endregion EventWaitHandles / ProcessCommunication

        /// <summary>
        /// The slim events and the lock object are handed out as the same references every time, so
        /// Set, Reset, Wait and lock calls made through these properties all act on one shared
        /// instance.
        /// </summary>
        public ManualResetEventSlim ConfigurationLoadedEvent
        {
            get
            {
                return configurationLoadedEvent;
            }
        }

        public ManualResetEventSlim ConfigurationInitializedEvent
        {
            get
            {
                return configurationInitializedEvent;
            }
        }

        public ManualResetEventSlim SensRegistrationCompletedEvt
        {
            get
            {
                return sensRegistrationCompletedEvt;
            }
        }

        public object CacheSyncInProgress
        {
            get
            {
                return cacheSyncInProgress;
            }
        }

        /// <summary>
        /// May return null if the constructor's try block failed at or before this event's
        /// creation.
        /// </summary>
        public EventWaitHandle AgentProxyStartedEvent
        {
            get { return agentProxyStartedEvent; }
        }

        public EventWaitHandle GroupPolicyEnabledEvent
        {
            get { return groupPolicyEnabledEvent; }
        }

        public EventWaitHandle AgentCacheSyncInterfaceStartedEvent
        {
            get { return agentCacheSyncInterfaceStartedEvent; }
        }

        public PrivilegeData PrivilegeData
        {
            get
            {
                // The null check and the assignment happen together in one expression, so the
                // first reader creates the object and later readers receive that stored instance.
                return privilegeData ?? (privilegeData = new PrivilegeData());
            }
        }

        public ProcessHierarchyControlData ProcHierData
        {
            get { return procHierData ?? (procHierData = new ProcessHierarchyControlData()); }
        }

        public EventWaitHandle ProcHierEnabledEvent
        {
            get { return procHierEnabledEvent; }
        }


        public bool UseNonPersistentCompliantHistory
        {
            get
            {
                // The lock is held only for the duration of the using block, so the field is read
                // while no writer holds the lock, and it is released when the getter returns.
                using (rwlockAgentSettings.GetReadLock())
                {
                    return useNonPersistentCompliantHistory;
                }
            }
            set
            {
                // A write lock waits for current readers to leave, so a new value is never stored
                // while another thread is halfway through reading this group of settings.
                using (rwlockAgentSettings.GetWriteLock())
                {
                    useNonPersistentCompliantHistory = value;
                }
            }
        }

        /// <summary>
        /// Service name to connect to the broker
        /// </summary>
        public string BrokerSvcName
        {
            get
            {
                using (rwlockAgentSettings.GetReadLock())
                {
                    return brokerSvcName;
                }
            }
            set
            {
                using (rwlockAgentSettings.GetWriteLock())
                {
                    brokerSvcName = value;
                }
            }
        }

        /// <summary>
        /// Service port to connect to the broker
        /// </summary>
        public string BrokerSvcPort
        {
            get
            {
                using (rwlockAgentSettings.GetReadLock())
                {
                    return brokerSvcPort;
                }
            }
            set
            {
                using (rwlockAgentSettings.GetWriteLock())
                {
                    brokerSvcPort = value;
                }
            }
        }

        /// <summary>
        /// Broker service synchronization port
        /// </summary>
        public string BrokerSvcSyncPort
        {
            get
            {
                using (rwlockAgentSettings.GetReadLock())
                {
                    return brokerSvcSyncPort;
                }
            }
            set
            {
                using (rwlockAgentSettings.GetWriteLock())
                {
                    brokerSvcSyncPort = value;
                }
            }
        }

        /// <summary>
        /// Cache synchronization service port
        /// </summary>
        public string CachedDataSyncPort
        {
            get
            {
                using (rwlockAgentSettings.GetReadLock())
                {
                    return cachedDataSyncPort;
                }
            }
            set
            {
                using (rwlockAgentSettings.GetWriteLock())
                {
                    cachedDataSyncPort = value;
                }
            }
        }

        /// <summary>
        /// Path to the settings cache
        /// </summary>
        public string CacheLocation
        {
            get
            {
                using (rwlockAgentSettings.GetReadLock())
                {
                    // Nothing is cached: each read asks dataSources for the root derived from the
                    // current RuntimeValues.ComponentsPath, first creating RuntimeValues if it has
                    // never been read.
                    return dataSources.AgentCacheRoot(RuntimeValues.ComponentsPath);
                }
            }
        }

        public AgentServiceActions AgentServiceActions
        {
            get { return agentServiceActions ?? (agentServiceActions = new AgentServiceActions()); }
        }

        public ServiceAdvancedOptions ServiceAdvancedOptions
        {
            get { return serviceAdvancedOptions ?? (serviceAdvancedOptions = new ServiceAdvancedOptions()); }
        }

        public FastLogoff FastLogoff
        {
            get { return fastLogoff ?? (fastLogoff = new FastLogoff()); }
        }

        /// <summary>
        /// CPU Management settings
        /// </summary>
        public CpuManagement CpuManagement
        {
            get { return cpuManagement ?? (cpuManagement = new CpuManagement()); }
        }

        public Clamping Clamping
        {
            get { return clampingSettings ?? (clampingSettings = new Clamping()); }
        }

        public Affinity Affinity
        {
            get { return affinitySettings ?? (affinitySettings = new Affinity()); }
        }

        public CpuPriority CpuPriority
        {
            get { return cpuPrioritySettings ?? (cpuPrioritySettings = new CpuPriority()); }
        }

        public IoPriority IoPriority
        {
            get { return ioPrioritySettings ?? (ioPrioritySettings = new IoPriority()); }
        }

        public MemoryManagement MemoryManagement
        {
            get { return MemorySettings ?? (MemorySettings = new MemoryManagement()); }
        }

        public MultiSessionOptimization MultiSessionOptimization
        {
            get { return multiSessionOptimization ?? (multiSessionOptimization = new MultiSessionOptimization()); }
        }

        public ProcessManagement ProcessManagement
        {
            get { return processManagement ?? (processManagement = new ProcessManagement()); }
        }

        /// <summary>
        /// How to monitor system environment
        /// </summary>
        public SystemMonitoring SystemMonitoring
        {
            get { return systemMonitoring ?? (systemMonitoring = new SystemMonitoring()); }
        }

        public EnvironmentalSettings EnvironmentalSettings
        {
            get { return environmentalSettings ?? (environmentalSettings = new EnvironmentalSettings()); }
        }

        public GroupPolicy GroupPolicyGlobalSettings
        {
            get { return groupPolicySettings ?? (groupPolicySettings = new GroupPolicy()); }
        }

        public MicrosoftUsv MicrosoftUsv
        {
            get { return microsoftUsvSettings ?? (microsoftUsvSettings = new MicrosoftUsv()); }
        }

        public ObrotroUpm ObrotroUpm
        {
            get { return obrotroUpmSettings ?? (obrotroUpmSettings = new ObrotroUpm()); }
        }

        public ObrotroOptimizer ObrotroOptimizer
        {
            get { return obrotroOptimizerSettings ?? (obrotroOptimizerSettings = new ObrotroOptimizer()); }
        }

        public WakeOnLAN WakeOnLAN
        {
            get { return wakeOnLANSettings ?? (wakeOnLANSettings = new WakeOnLAN()); }
        }

        public VmwarePersona VmwarePersona
        {
            get { return vmwarePersona ?? (vmwarePersona = new VmwarePersona()); }
        }

        public KioskModeSettings KioskSettings
        {
            // KioskModeSettings is the only section built with an argument; it receives the logger
            // passed to this object's constructor.
            get { return kioskSettings ?? (kioskSettings = new KioskModeSettings(logger)); }
        }

        public SbcHvdTuning SbcHvdTuning
        {
            get { return sbcHvdSettings ?? (sbcHvdSettings = new SbcHvdTuning()); }
        }

        public ExtraFeatures ExtraFeatures
        {
            get { return extraFeatures ?? (extraFeatures = new ExtraFeatures()); }
        }

        public OfflineMode OfflineMode
        {
            get { return offlineModeSettings ?? (offlineModeSettings = new OfflineMode()); }
        }

        public IVuemAgentHostDataRepository DataRepository
        {
            get
            {
                // Both repository properties return static singletons, so every
                // AgentServiceSettings instance shares the same repositories and this class keeps
                // no reference of its own.
                return BaseAgentHostDataRepository.Instance;
            }
        }

        public IVuemLocalDataRepository LocalDataRepository
        {
            get
            {
                return BaseLocalDataRepository.Instance;
            }
        }

        public void InitializeDataRepository(IAgentBrokerHostDataProvider provider)
        {
            // Forwards the provider to the static repository type; this changes static state, not
            // anything held by this settings object.
            BaseAgentHostDataRepository.InitializeDataRepository(provider);
        }

        public void InitializeLocalDatabaseRepository(IAgentLocalDataProvider provider)
        {
            BaseLocalDataRepository.InitializeDataRepository(provider);
        }

        public AgentServiceRuntimeValues RuntimeValues
        {
            get { return runtimeValues ?? (runtimeValues = new AgentServiceRuntimeValues()); }
        }

        public AgentServiceValues AgentServiceValues
        {
            get { return agentServiceValues ?? (agentServiceValues = new AgentServiceValues()); }
        }

        public AgentValues AgentValues
        {
            get { return agentValues ?? (agentValues = new AgentValues()); }
        }

        public CpuOptimizationValues CpuOptimizationValues
        {
            get { return cpuOptimizationValues ?? (cpuOptimizationValues = new CpuOptimizationValues()); }
        }

        public SystemMonitoringValues SystemMonitoringValues
        {
            get { return systemMonitoringValues ?? (systemMonitoringValues = new SystemMonitoringValues()); }
        }

        public SessionsMonitoringValues SessionsMonitoringValues
        {
            get { return sessionsMonitoringValues ?? (sessionsMonitoringValues = new SessionsMonitoringValues()); }
        }

        public AgentLocalDatabaseValues AgentLocalDatabaseValues
        {
            get { return agentLocalDatabaseValues ?? (agentLocalDatabaseValues = new AgentLocalDatabaseValues()); }
        }

        /// <summary>
        /// Unlike the other sections, this one is created with the object and the field is
        /// readonly, so its property never returns null and the instance is never replaced.
        /// </summary>
        readonly WorkspaceAgents workspaceAgents = new WorkspaceAgents();
        public WorkspaceAgents WorkspaceAgents
        {
            get { return this.workspaceAgents; }
        }
        public EventTriggerSettings EventTriggerSettings
        {
            get { return eventTriggerSettings ?? (eventTriggerSettings = new EventTriggerSettings()); }
        }

        public ExecutableTaskGlobalConfiguration ExecutableTaskGlobalConfiguration
        {
            get
            {
                return executableTaskGlobalConfiguration ?? (executableTaskGlobalConfiguration = new ExecutableTaskGlobalConfiguration());
            }
        }


        /// <summary>
        /// True if process clamping is enabled
        /// </summary>
        private bool previousProcessClampingEnabled = false;
        /// <summary>
        /// Each setter in this group first copies the current value into its previous field and
        /// then stores the new one, so a pair always holds the last two assignments.
        /// </summary>
        private bool processClampingEnabled = false;
        public bool ProcessClampingEnabled
        {
            get { return processClampingEnabled; }
            // Example: starting from false, setting true leaves previous false and current true,
            // so ProcessClampingChanged is true. Setting true again makes both true and it turns
            // false, so assigning the same value twice in a row clears the change. These pairs
            // take no lock.
            set { previousProcessClampingEnabled = processClampingEnabled; processClampingEnabled = value; }
        }

        /// <summary>
        /// Separated String List of processes to clamp
        /// </summary>
        private string previousProcessClampingListStringValue = string.Empty;
        private string processClampingListStringValue = string.Empty;
        public string ProcessClampingListStringValue
        {
            get { return processClampingListStringValue; }
            set { previousProcessClampingListStringValue = processClampingListStringValue; processClampingListStringValue = value; }
        }

        /// <summary>
        /// ProcessClamping Value Change
        /// </summary>
        public bool ProcessClampingChanged
        {
            get
            {
                // A change in either the flag or the list text counts. The list comparison uses
                // string.Equals, which is ordinal and case-sensitive, so "a;b" against "A;B"
                // counts as changed. Equals is called on the previous string, which starts as
                // empty.
                return previousProcessClampingEnabled != ProcessClampingEnabled ||
                       !previousProcessClampingListStringValue.Equals(ProcessClampingListStringValue);
            }
        }


        /// <summary>
        /// Previous starts at 0, so a first assignment of 30 gives previous 0 and current 30 and
        /// makes AgentSqlSettingsRefreshDelayChanged true, while a first assignment of 0 reports no
        /// change.
        /// </summary>
        private int previousAgentSqlSettingsRefreshDelay;
        private int agentSqlSettingsRefreshDelay;
        public int AgentSqlSettingsRefreshDelay
        {
            get { return agentSqlSettingsRefreshDelay; }
            set { previousAgentSqlSettingsRefreshDelay = agentSqlSettingsRefreshDelay; agentSqlSettingsRefreshDelay = value; }
        }

        public bool AgentSqlSettingsRefreshDelayChanged
        {
            // Compares only the last two assigned values; reading it resets nothing, so it keeps
            // giving the same answer until the next assignment.
            get { return previousAgentSqlSettingsRefreshDelay != AgentSqlSettingsRefreshDelay; }
        }


        /// <summary>
        /// Same previous/current scheme as the SQL refresh delay, applied to the cache refresh
        /// delay.
        /// </summary>
        private int previousAgentCacheRefreshDelay;
        private int agentCacheRefreshDelay;
        public int AgentCacheRefreshDelay
        {
            get { return agentCacheRefreshDelay; }
            set { previousAgentCacheRefreshDelay = agentCacheRefreshDelay; agentCacheRefreshDelay = value; }
        }

        public bool AgentCacheRefreshDelayChanged
        {
            get { return previousAgentCacheRefreshDelay != AgentCacheRefreshDelay; }
        }

        /// <summary>
        /// Same scheme again for the monitoring sampling delay; none of the three delays is range
        /// checked, so zero or negative values are stored as given.
        /// </summary>
        private int previousSystemMonitoringSamplingDelay;
        private int systemMonitoringSamplingDelay;
        public int SystemMonitoringSamplingDelay
        {
            get { return systemMonitoringSamplingDelay; }
            set { previousSystemMonitoringSamplingDelay = systemMonitoringSamplingDelay; systemMonitoringSamplingDelay = value; }
        }
        public bool SystemMonitoringSamplingDelayChanged
        {
            get { return previousSystemMonitoringSamplingDelay != SystemMonitoringSamplingDelay; }
        }


        /// <summary>
        /// Optimization flags that, unlike the clamping flag above, are read and written under
        /// rwlockAgentSettings and keep no previous value.
        /// </summary>
        private bool enableUserCentricIntelligentOptimization = false;

        public bool EnableUserCentricIntelligentOptimization
        {
            get
            {
                using (rwlockAgentSettings.GetReadLock())
                {
                    return enableUserCentricIntelligentOptimization;
                }
            }
            set
            {
                using (rwlockAgentSettings.GetWriteLock())
                {
                    this.enableUserCentricIntelligentOptimization = value;
                }
            }
        }


        private bool enableOptimizationProcesslistDebug = false;
        public bool EnableOptimizationProcessListDebug
        {
            get
            {
                using (rwlockAgentSettings.GetReadLock())
                {
                    return enableOptimizationProcesslistDebug;
                }
            }
            set
            {
                using (rwlockAgentSettings.GetWriteLock())
                {
                    this.enableOptimizationProcesslistDebug = value;
                }
            }
        }


        /// <summary>
        /// Agent upgrade is a complex structure with all settings about automatic upgrading agent from server. 
        /// </summary>
        private AgentUpgrade agentUpgrade;
        public AgentUpgrade AgentUpgrade
        {
            get
            {
                return this.agentUpgrade ?? (this.agentUpgrade = new AgentUpgrade());
            }
        }


        #region Timer periods
        /// <summary>
        /// Active User Monitoring Timer Period
        /// Default value : 5
        /// </summary>
        public int ActivityMonitoringTimerPeriod
        {
            // Every period in this region is a compile-time constant with no setter, so the
            // default named in each summary is also the only value; changing a period means
            // editing its constant.
            get
            {
                const int value = 5;
                return value;
            }
        }

        /// <summary>
        /// Desktop statistics update Timer Period
        /// Default value : 15
        /// </summary>
        public int DesktopStatisticsUpdaterTimerPeriod
        {
            get
            {
                const int value = 15;
                return value;
            }
        }

        /// <summary>
        /// Rds Server statistics update Timer Period
        /// Default value : 60
        /// </summary>
        public int RdsStatisticsUpdaterTimerPeriod
        {
            get
            {
                const int value = 60;
                return value;
            }
        }

        /// <summary>
        /// Processes behavior update Timer Period for single session (desktops)
        /// Default value : 1800
        /// </summary>
        public int DesktopCpuBehaviorUpdaterTimerPeriod
        {
            get
            {
                // Single-session desktops use 1800 and multi-session hosts use 3600 below, so the
                // multi-session behavior update runs half as often.
                const int value = 1800;
                return value;
            }
        }

        /// <summary>
        /// Processes behavior update Timer Period for multi session (terminal services)
        /// Default value : 3600
        /// </summary>
        public int RdsCpuBehaviorUpdaterTimerPeriod
        {
            get
            {
                const int value = 3600;
                return value;
            }
        }

        /// <summary>
        /// Agent SensorMonitoring task thread Timer Period for single session (desktops)
        /// Default value : 5
        /// </summary>
        public int SystemMonitoringTimerPeriod
        {
            get
            {
                const int value = 5;
                return value;
            }
        }

        /// <summary>
        /// Agent LocalDatabaseCleanser task thread TimerDelay
        /// Default Value ; 30
        /// </summary>
        public int LocalDatabaseCleanserTimerDueTime
        {
            get
            {
                // A due time of 30 before the first cleanser run, followed by the period below, 3,
                // between later runs.
                const int value = 30;
                return value;

            }
        }

        /// <summary>
        /// Default Value : 3 sec
        /// Execution time of LocalDatabaseCleanser timer
        /// </summary>
        public int LocalDatabaseCleanserTimerPeriod
        {
            get
            {
                const int value = 3;
                return value;
            }
        }


        /// <summary>
        /// Agent LocalDataUpload task thread Timer Period
        /// Default value : 60 sec
        /// </summary>
        public int LocalDataUploadTimerPeriod
        {
            get
            {
                const int value = 60;
                return value;
            }
        }

        /// <summary>
        /// Due time of the host offline workers timer
        /// Default Value : 2 (min) 
        /// </summary>
        public int HostOfflineWorkersTimerDueTime
        {
            get
            {
                // 120 matches the summary's 2 minutes when counted in seconds (2 × 60), unlike the
                // other summaries, which quote the raw number.
                const int value = 120;
                return value;
            }
        }

        #endregion

        #region SYSVOL SMB connections to the NETLOGON or SYSVOL shares
        
        private SmbConnections smbConnections;
        /// <summary>
        /// Gets the SMB connections used to currently connect to shares to prevent closing the access to their resources.
        /// </summary>
        public SmbConnections SmbConnections
        {
            get
            {
                // Created on first read and then reused, so the connections held here stay
                // referenced for as long as this settings object lives.
                return this.smbConnections ?? (this.smbConnections = new SmbConnections());
            }
        }

        #endregion

    }
}
