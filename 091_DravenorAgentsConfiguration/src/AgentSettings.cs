/*
 * Holds one agent's shared configuration: settings sections built lazily on first access, a few
 * values swapped under one reader-writer lock, two wait handles, and polling intervals read from
 * machine registry values each time they are asked for. A section object is created on the first
 * read of its property and cached in its field, so later reads get that same instance. The Kiosk
 * section and the localization helper receive the logger, and the localization helper also
 * receives this object. The data and local data repositories are static singletons: each
 * Initialize method hands a provider to the same static class whose Instance the matching
 * repository property returns. The refresh-delay setter remembers the previous value so that it
 * writes to the registry only when the value actually changed.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Dravenor.Agents.Configuration.Kiosk;
using Dravenor.Agents.Configuration.Settings;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Extensions.Threading;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration
{
    /// <summary>
    /// Besides the lazily built sections, the class exposes a set of fixed timer values. It also
    /// exposes two polling intervals computed from registry values, each with its own fallback.
    /// </summary>
    public class AgentSettings : IAgentSettings
    {
        #region Fields
        private readonly ILogger _logger;

        /// <summary>
        /// Guards only the swapping of the WorkingSet, UserGroups, BrokerSvcName and BrokerSvcPort
        /// references and the read of CompleteApplicationList. The lock is released as soon as a
        /// getter returns, so any work a caller does on a returned collection happens outside it.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
        /// <summary>
        /// Created once and never replaced; CompleteApplicationList hands out this same list, so
        /// callers fill and clear it through that reference.
        /// </summary>
        private readonly IList<VUEMUserAssignedApplication> _completeApplicationList = new List<VUEMUserAssignedApplication>();
        /// <summary>
        /// Starts signaled, so anything waiting on VuemPrintersProcessingCompleted passes straight
        /// through until some caller resets it.
        /// </summary>
        private readonly ManualResetEventSlim _versVuemPrintersProcessingCompleted = new ManualResetEventSlim(true);
        /// <summary>
        /// Starts unsignaled, so waiters on DesktopVisible block until some caller sets it.
        /// </summary>
        private readonly ManualResetEventSlim _desktopVisible = new ManualResetEventSlim(false);

        /// <summary>
        /// Used both to read polling intervals from machine registry values and to save the refresh
        /// delay as an agent registry value.
        /// </summary>
        private readonly SettingsHelper _settingsHelper;
        /// <summary>
        /// Replaced as a whole through WorkingSet; the dictionary type is itself concurrent, so its
        /// entries can be changed without taking _lock.
        /// </summary>
        private ConcurrentDictionary<VUEMItem, string> _workingSet;
        private List<string> _userGroups;

        private Global _global;
        private KioskModeSettings _kioskModeSettings;
        private AgentActions _agentActions;
        private AgentLogs _agentLogs;
        private ASyncProcessing _aSyncProcessing;
        private AutomaticRefresh _automaticRefresh;
        private Branding _branding;
        private CleanupActions _cleanupActions;
        private EnforceExecution _enforceExecution;
        private EnvironmentalSettings _environmentalSettings;
        private ExtraFeatures _extraFeatures;
        private ConnectionStateChangeNotification _connectionStateChangeNotification;
        private FiltersProcessing _filtersProcessing;
        private Helpdesk _helpdesk;
        private OfflineMode _offlineMode;
        private UiAgentOptions _uiAgentOptions;
        private PublishedResourcesBehavior _publishedResourcesBehavior;
        private ReconnectionActions _reconnectionActions;
        private Refresh _refresh;
        private RevertProcessing _revertProcessing;
        private ScreenCapture _screenCapture;
        private ProcessManagement _processManagement;
        private AppLockerSettings _appLockerSettings;
        private GroupPolicy _groupPolicy;
        private SystemMonitoring _systemMonitoring;
        private MicrosoftUsv _microsoftUsv;
        private AgentUpgrade _agentUpgrade;
        private AgentRuntimeValues _runtimeValues;
        private LocalizationHelper _localizationHelper;

        /// <summary>
        /// Start as empty strings, so the broker getters return a non-null value until a setter
        /// stores something else.
        /// </summary>
        private string _brokerSvcName = string.Empty;
        private string _brokerSvcPort = string.Empty;

        /// <summary>
        /// The second field holds the delay as it was before the latest set, which lets
        /// UiAgentAutomaticRefreshDelayChanged compare the two.
        /// </summary>
        private int _uiAgentAutomaticRefreshDelay;
        private int _uiAgentInitialRefreshDelay;
        private AgentValues _agentValues;
        private RegistryRoots _registryRoots;
        private SessionsMonitoringValues _sessionsMonitoringValues;
        private SystemMonitoringValues _systemMonitoringValues;
        private AgentLocalDatabaseValues _agentLocalDatabaseValues;
        private AgentPowerSettings _agentPowerSettings;
        /// <summary>
        /// Read and written without _lock; volatile makes a reference stored by one thread visible
        /// to reads on other threads.
        /// </summary>
        private volatile IAgentMessagesListener _agentMessagesListener;
        #endregion Fields

        #region Constructor
        /// <summary>
        /// Only stores the logger and creates the registry helper; every settings section is built
        /// later, on first access.
        /// </summary>
        public AgentSettings(ILogger logger)
        {
            _logger = logger;
            _settingsHelper = new SettingsHelper();
        }
        #endregion Constructor

        #region Properties and members defined by interface
        /// <summary>
        /// The getter and setter hold _lock only while the field is read or replaced. A caller
        /// holding the returned dictionary keeps using it even after another thread swaps in a new
        /// one.
        /// </summary>
        public ConcurrentDictionary<VUEMItem, string> WorkingSet
        {
            get
            {
                using (_lock.GetReadLock())
                {
                    return _workingSet;
                }
            }
            set
            {
                using (_lock.GetWriteLock())
                {
                    _workingSet = value;
                }
            }
        }

        public List<string> UserGroups
        {
            get
            {
                using (_lock.GetReadLock())
                {
                    return _userGroups;
                }
            }
            set
            {
                using (_lock.GetWriteLock())
                {
                    _userGroups = value;
                }
            }
        }

        /// <summary>
        /// There is no setter, so the list reference stays fixed for the lifetime of the object.
        /// </summary>
        public IList<VUEMUserAssignedApplication> CompleteApplicationList
        {
            get
            {
                using (_lock.GetReadLock())
                {
                    return _completeApplicationList;
                }
            }
        }

        /// <summary>
        /// Returns the same event object every time; callers wait on it, set it or reset it
        /// directly, without _lock.
        /// </summary>
        public ManualResetEventSlim VuemPrintersProcessingCompleted
        {
            get
            {
                return _versVuemPrintersProcessingCompleted;
            }
        }

        public ManualResetEventSlim DesktopVisible
        {
            get
            {
                return _desktopVisible;
            }
        }

        /// <summary>
        /// Broker name and port are kept as strings and guarded by _lock, in the same way as
        /// WorkingSet.
        /// </summary>
        public string BrokerSvcName
        {
            get
            {
                using (_lock.GetReadLock())
                {
                    return _brokerSvcName;
                }
            }
            set
            {
                using (_lock.GetWriteLock())
                {
                    _brokerSvcName = value;
                }
            }
        }

        public string BrokerSvcPort
        {
            get
            {
                using (_lock.GetReadLock())
                {
                    return _brokerSvcPort;
                }
            }
            set
            {
                using (_lock.GetWriteLock())
                {
                    _brokerSvcPort = value;
                }
            }
        }

        /// <summary>
        /// Like every other section property, builds its object on the first read and returns the
        /// cached one afterwards; these accessors do not take _lock.
        /// </summary>
        public Global Global
        {
            get
            {
                return _global ?? (_global = new Global());
            }
        }

        /// <summary>
        /// Unlike most sections here, the Kiosk section is handed the logger when it is created.
        /// </summary>
        public KioskModeSettings Kiosk
        {
            get
            {
                return _kioskModeSettings ?? (_kioskModeSettings = new KioskModeSettings(_logger));
            }
        }

        public AgentActions AgentActions
        {
            get
            {
                return _agentActions ?? (_agentActions = new AgentActions());
            }
        }

        public AgentLogs AgentLogs
        {
            get
            {
                return _agentLogs ?? (_agentLogs = new AgentLogs());
            }
        }

        public ASyncProcessing ASyncProcessing
        {
            get
            {
                return _aSyncProcessing ?? (_aSyncProcessing = new ASyncProcessing());
            }
        }

        public AutomaticRefresh AutomaticRefresh
        {
            get
            {
                return _automaticRefresh ?? (_automaticRefresh = new AutomaticRefresh());
            }
        }

        public Branding Branding
        {
            get
            {
                return _branding ?? (_branding = new Branding());
            }
        }

        public CleanupActions CleanupActions
        {
            get
            {
                return _cleanupActions ?? (_cleanupActions = new CleanupActions());
            }
        }

        public EnforceExecution EnforceExecution
        {
            get
            {
                return _enforceExecution ?? (_enforceExecution = new EnforceExecution());
            }
        }

        public EnvironmentalSettings EnvironmentalSettings
        {
            get
            {
                return _environmentalSettings ?? (_environmentalSettings = new EnvironmentalSettings());
            }
        }

        public ExtraFeatures ExtraFeatures
        {
            get
            {
                return _extraFeatures ?? (_extraFeatures = new ExtraFeatures());
            }
        }

        public ConnectionStateChangeNotification ConnectionStateChangeNotification
        {
            get
            {
                return _connectionStateChangeNotification ?? (_connectionStateChangeNotification = new ConnectionStateChangeNotification());
            }
        }

        public FiltersProcessing FiltersProcessing
        {
            get
            {
                return _filtersProcessing ?? (_filtersProcessing= new FiltersProcessing());
            }
        }

        public Helpdesk Helpdesk
        {
            get
            {
                return _helpdesk ?? (_helpdesk = new Helpdesk());
            }
        }

        public OfflineMode OfflineMode
        {
            get
            {
                return _offlineMode ?? (_offlineMode = new OfflineMode());
            }
        }

        public UiAgentOptions UiAgentOptions
        {
            get
            {
                return _uiAgentOptions ?? (_uiAgentOptions = new UiAgentOptions());
            }
        }

        public PublishedResourcesBehavior PublishedResourcesBehavior
        {
            get
            {
                return _publishedResourcesBehavior ?? (_publishedResourcesBehavior = new PublishedResourcesBehavior());
            }
        }

        public ReconnectionActions ReconnectionActions
        {
            get
            {
                return _reconnectionActions ?? (_reconnectionActions = new ReconnectionActions());
            }
        }

        public Refresh Refresh
        {
            get
            {
                return _refresh ?? (_refresh = new Refresh());
            }
        }

        public RevertProcessing RevertProcessing
        {
            get 
            {
                return _revertProcessing ?? (_revertProcessing = new RevertProcessing());
            }
        }

        public ScreenCapture ScreenCapture
        {
            get
            {
                return _screenCapture ?? (_screenCapture = new ScreenCapture());
            }
        }

        public ProcessManagement ProcessManagement
        {
            get
            {
                return _processManagement ?? (_processManagement = new ProcessManagement());
            }
        }

        public AppLockerSettings AppLockerSettings
        {
            get
            {
                return _appLockerSettings ?? (_appLockerSettings = new AppLockerSettings());
            }
        }

        public GroupPolicy GroupPolicyGlobalSettings
        {
            get
            {
                return _groupPolicy ?? (_groupPolicy = new GroupPolicy());
            }
        }

        public SystemMonitoring SystemMonitoring
        {
            get 
            { 
                return _systemMonitoring ?? (_systemMonitoring = new SystemMonitoring()); 
            }
        }

        public MicrosoftUsv MicrosoftUsv
        {
            get
            {
                return _microsoftUsv ?? (_microsoftUsv = new MicrosoftUsv());
            }
        }

        public AgentUpgrade AgentUpgrade
        {
            get
            {
                return _agentUpgrade ?? (_agentUpgrade = new AgentUpgrade());
            }
        }

        /// <summary>
        /// Returns the static singleton that InitializeDataRepository configures, not an object
        /// owned by this instance.
        /// </summary>
        public IVuemAgentDataRepository DataRepository
        {
            get
            {
                return BaseAgentDataRepository.Instance;
            }
        }

        /// <summary>
        /// Follows the same pattern as DataRepository, backed by the static class that
        /// InitializeLocalDatabaseRepository configures.
        /// </summary>
        public IVuemLocalDataRepository LocalDataRepository
        {
            get
            {
                return BaseLocalDataRepository.Instance;
            }
        }

        public AgentRuntimeValues RuntimeValues
        {
            get 
            {
                return _runtimeValues ?? (_runtimeValues = new AgentRuntimeValues());
            }
        }

        public LocalizationHelper LocalizationHelper
        {
            get
            {
                return _localizationHelper ?? (_localizationHelper = new LocalizationHelper(_logger, this));
            }
        }

        public int UiAgentAutomaticRefreshDelay
        {
            get
            {
                return _uiAgentAutomaticRefreshDelay;
            }
            set
            {
                // Snapshots the value being replaced before storing the new one. When no delay has
                // been set yet (the field is 0), the default from
                // AutomaticRefresh.UiAgentAutomaticRefreshDelayDefaultValue is used instead, and
                // int.Parse throws if that default is not numeric. Example: with a default of
                // 30000, a first set to 60000 gives initial 30000 and current 60000, so the delay
                // counts as changed. Setting 60000 again makes both values 60000, and it no longer
                // counts as changed.
                _uiAgentInitialRefreshDelay = _uiAgentAutomaticRefreshDelay != 0 ? _uiAgentAutomaticRefreshDelay : int.Parse(AutomaticRefresh.UiAgentAutomaticRefreshDelayDefaultValue);
                _uiAgentAutomaticRefreshDelay = value;

                #region Support for UI Agent AutomaticRefreshDelayMS 3rd party app help - IS-8722
                // Writes to the registry only when the new value differs from the previous one.
                // The value written is read from AutomaticRefresh.UiAgentAutomaticRefreshDelay,
                // not taken from the incoming value.
                if (UiAgentAutomaticRefreshDelayChanged)
                {
                    _settingsHelper.SetAgentSavedStringRegistryValue(RegistryValuesGlobalConstants.AgentRegistryUiAgentAutomaticRefreshDelayValueName, AutomaticRefresh.UiAgentAutomaticRefreshDelay);
                }
                #endregion Support for UI Agent AutomaticRefreshDelayMS 3rd party app help - IS-8722
            }
        }

        /// <summary>
        /// Keep track of changes to the refresh timer that are not from the Monkey or the WEM Service
        /// </summary>
        public bool UiAgentAutomaticRefreshDelayChanged
        {
            // Compares only the last two values set, so setting the same value twice in a row
            // always reports false.
            get { return _uiAgentInitialRefreshDelay != _uiAgentAutomaticRefreshDelay; }
        }

        public AgentValues AgentValues
        {
            get
            {
                return _agentValues ?? (_agentValues = new AgentValues());
            }
        }

        public RegistryRoots RegistryRoots
        {
            get { return _registryRoots ?? (_registryRoots = new RegistryRoots()); }
        }

        public SessionsMonitoringValues SessionsMonitoringValues
        {
            get
            {
                return _sessionsMonitoringValues ?? (_sessionsMonitoringValues = new SessionsMonitoringValues());
            }
        }

        public SystemMonitoringValues SystemMonitoringValues
        {
            get
            {
                return _systemMonitoringValues ?? (_systemMonitoringValues = new SystemMonitoringValues());
            }
        }

        public AgentLocalDatabaseValues AgentLocalDatabaseValues
        {
            get
            {
                return _agentLocalDatabaseValues ?? (_agentLocalDatabaseValues = new AgentLocalDatabaseValues());
            }
        }

        public AgentPowerSettings AgentPowerSettings
        {
            get
            {
                return _agentPowerSettings ?? (_agentPowerSettings = new AgentPowerSettings());
            }
        }

        /// <summary>
        /// This and the next four periods are constants; none of them is read from the registry or
        /// from server settings.
        /// </summary>
        public int StatisticsUpdaterTimerPeriod
        {
            get { return 15; }
        }

        public int UxMonitorTimerPeriod
        {
            get { return 60; }
        }

        public int MessagesListenerStateWatcherTimerDueTime
        {
            get { return 15; }
        }

        public int MessagesListenerStateWatcherTimerPeriod
        {
            get { return 15; }
        }

        public int DesktopVisibleMaximumWaitDelay
        {
            get { return 3000; }
        }

        public int ObrotroProcessWatcherTimerPeriod
        {
            get
            {
                // Read from the machine registry on every access, so a changed registry value
                // takes effect the next time the period is read.
                int obrotroWatcherPeriod = (int)_settingsHelper.GetMachineSavedDwordRegistryValue(RegistryValuesGlobalConstants.AgentRegistryProcessWatcherPollingIntervalValueName);

                // A stored value of 0 falls back to 500; any other value is returned as stored,
                // with no range check. Example: 250 returns 250, 0 returns 500.
                if (obrotroWatcherPeriod != 0)
                {
                    return obrotroWatcherPeriod;
                }
                return 500;
            }
        }

        /// <summary>
        /// Hands the provider to the static repository class whose Instance the DataRepository
        /// property returns.
        /// </summary>
        public void InitializeDataRepository(IAgentDataProvider provider)
        {
            BaseAgentDataRepository.InitializeDataRepository(provider);
        }

        public void InitializeLocalDatabaseRepository(IAgentLocalDataProvider provider)
        {
            BaseLocalDataRepository.InitializeDataRepository(provider);
        }
       
        public int ProcessMonitorPollingInterval
        {
            get
            {
                int interval;

                // Reads the string registry value on each access; text that is missing or not an
                // integer fails TryParse and falls through to the minimum.
                if (int.TryParse(_settingsHelper.GetMachineSavedStringRegistryValue(RegistryValuesGlobalConstants.AgentRegistryProcessMonitorRawPollingValueName), out interval))
                {
                    // Values below 100 are raised to 100. Example: "250" returns 250, "50" returns
                    // 100, and "abc" returns 100.
                    if (interval >= 100)
                    {
                        return interval;
                    }
                }
                // Minimum value
                return 100;
            }
        }

        /// <summary>
        /// Plain get and set on the volatile field, without taking _lock.
        /// </summary>
        public IAgentMessagesListener AgentMessagesListener
        {
            get
            {
                return _agentMessagesListener;
            }

            set
            {
                _agentMessagesListener = value;
            }
        }
        #endregion
    }
}
