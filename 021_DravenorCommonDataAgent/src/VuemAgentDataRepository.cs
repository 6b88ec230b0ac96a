/*
 * Holds the session agent's settings as in-memory lists, each guarded by its own reader-writer
 * lock, and forwards every other query to the base class's data proxy. A Refresh method pulls one
 * list from the proxy and hands it, with the list's lock, to the base RefreshList or
 * RefreshClassList helper; a getter then takes the read lock and returns the list. Refreshing the
 * items list also rebuilds the SID-to-name dictionary, so it has to run before name lookups that
 * should see the new items. Per-user, full-list and identity queries keep no state in this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dravenor.Utilities.Extensions.Threading;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings;
using Dravenor.Vuem.Common.Libraries.GroupPolicy;

namespace Dravenor.Common.Data.Agent
{
    /// <summary>
    /// Session agent settings cache, filled through the agent host service proxy. Each list has its
    /// own lock and is replaced as a whole by its Refresh method; the per-user lookups and the
    /// broker state are read from the proxy on every call.
    /// </summary>
    public sealed class VuemAgentDataRepository : BaseAgentDataRepository, IVuemAgentDataRepository
    {
        #region Private Fields

        /// <summary>
        /// The fields come in pairs: a list followed by its lock. Every getter reads a list under
        /// its own lock, and every Refresh hands its helper that same lock, so different lists can
        /// be read and refreshed independently. Every list field is readonly, so a refresh can only
        /// change the contents of the same list object, never swap it for another.
        /// </summary>
        private readonly IList<VUEMAgentConfigurationSetting> _vuemAgentConfigurationSettings = new List<VUEMAgentConfigurationSetting>();
        private readonly ReaderWriterLockSlim _vuemAgentConfigurationSettingsLocker = new ReaderWriterLockSlim();

        private readonly IList<VUEMConfigurationSetting> _vuemConfigurationSettings = new List<VUEMConfigurationSetting>();
        private readonly ReaderWriterLockSlim _vuemConfigurationSettingsLocker = new ReaderWriterLockSlim();

        private readonly IList<VUEMEnvironmentalSetting> _vuemEnvironmentalSettings = new List<VUEMEnvironmentalSetting>();
        private readonly ReaderWriterLockSlim _vuemEnvironmentalSettingsLocker = new ReaderWriterLockSlim();

        private readonly IList<VUEMSystemMonitoringSetting> _vuemSystemMonitoringSettings = new List<VUEMSystemMonitoringSetting>();
        private readonly ReaderWriterLockSlim _vuemSystemMonitoringSettingsLocker = new ReaderWriterLockSlim();

        private readonly IList<VUEMFilterCondition> _vuemFiltersConditions = new List<VUEMFilterCondition>();
        private readonly ReaderWriterLockSlim _vuemFiltersConditionsLocker = new ReaderWriterLockSlim();

        private readonly IList<VUEMFilterRule> _vuemFiltersRules = new List<VUEMFilterRule>();
        private readonly ReaderWriterLockSlim _vuemFiltersRulesLocker = new ReaderWriterLockSlim();

        /// <summary>
        /// A refresh of the items passes two locks to the dictionary update: this one and the
        /// dictionary lock below.
        /// </summary>
        private readonly IList<VUEMItem> _vuemItems = new List<VUEMItem>();
        private readonly ReaderWriterLockSlim _vuemItemsLocker = new ReaderWriterLockSlim();
        /// <summary>
        /// SID of each configured item mapped to its account name, rebuilt with the items list.
        /// </summary>
        private readonly Dictionary<string, string> _vuemItemsSidsDictionary = new Dictionary<string, string>();
        /// <summary>
        /// Guards only the dictionary; name lookups take this lock and not the items lock.
        /// </summary>
        private readonly ReaderWriterLockSlim _vuemItemsSidsDictionaryLocker = new ReaderWriterLockSlim();

        private readonly IList<VUEMKioskSettings> _vuemKioskSettings = new List<VUEMKioskSettings>();
        private readonly ReaderWriterLockSlim _vuemKioskSettingsLocker = new ReaderWriterLockSlim();

        private readonly IList<VUEMSystemUtilitiesSetting> _vuemSystemUtilitiesSettings = new List<VUEMSystemUtilitiesSetting>();
        private readonly ReaderWriterLockSlim _vuemSystemUtilitiesSettingsLocker = new ReaderWriterLockSlim();

        private readonly IList<VUEMUSVConfigurationSetting> _vuemUsvConfigurationSettings = new List<VUEMUSVConfigurationSetting>();
        private readonly ReaderWriterLockSlim _vuemUsvConfigurationSettingsLocker = new ReaderWriterLockSlim();

        private readonly IList<WemAppLockerSetting> _vuemAppLockerSettings = new List<WemAppLockerSetting>();
        private readonly ReaderWriterLockSlim _vuemAppLockerSettingsLocker = new ReaderWriterLockSlim();

        private readonly IList<GroupPolicyGlobalSetting> _vuemGroupPolicyGlobalSettings = new List<GroupPolicyGlobalSetting>();
        private readonly ReaderWriterLockSlim _vuemGroupPolicyGlobalSettingsLocker = new ReaderWriterLockSlim();

        /// <summary>
        /// Reached by name through GetSessionAgentEncryptedData rather than exposed as a list.
        /// </summary>
        private readonly IList<EncryptedDataItem> _vuemEncryptedData = new List<EncryptedDataItem>();
        private readonly ReaderWriterLockSlim _encryptedDataLocker = new ReaderWriterLockSlim();

        /// <summary>
        /// Declared as List rather than IList, matching getters that hand back a ToList copy.
        /// </summary>
        private readonly List<EventTrigger> _eventTriggers = new List<EventTrigger>();
        private readonly ReaderWriterLockSlim _eventTriggersLocker = new ReaderWriterLockSlim();
        private readonly List<EventTriggerAssociation> _eventTriggerAssociations = new List<EventTriggerAssociation>();
        private readonly ReaderWriterLockSlim _eventTriggerAssociationsLocker = new ReaderWriterLockSlim();

        #endregion

        #region Broker state

        /// <summary>
        /// Each broker-state property is evaluated anew on every access, so two reads of Site are
        /// two proxy requests whose results can differ. Copy the value to a local when one
        /// consistent value is needed.
        /// </summary>
        public VUEMSite Site => GetItem(() => _dataProxy.GetVuemSite());

        public ConnectivityState ConnectivityState => GetItem(() => _dataProxy.BrokerConnectivityState());

        /// <summary>
        /// Asks the proxy, unlike the static AgentCacheHelper.IsAgentCacheReady, which asks a
        /// helper instance held in this process.
        /// </summary>
        public bool IsCacheReady => GetItem(() => _dataProxy.IsCacheReady());

        public string BrokerSvcName => GetItem(() => _dataProxy.BrokerSvcName());

        public string BrokerSvcPort => GetItem(() => _dataProxy.BrokerSvcPort());

        public BrokerChannelCredentialsType BrokerConnectionCredentialsType => GetItem(() => _dataProxy.BrokerConnectionCredentialsType());

        #endregion

        #region Cached lists

        /// <summary>
        /// Names are compared with ==, so matching is ordinal and case-sensitive. With duplicate
        /// names the first entry in list order wins, and an unknown name returns null. Before the
        /// first refresh the list is empty, so every name returns null.
        /// </summary>
        public string GetSessionAgentEncryptedData(string name)
        {
            using (_encryptedDataLocker.GetReadLock())
            {
                return _vuemEncryptedData.Where(x => x.Name == name).Select(y => y.Value).FirstOrDefault();
            }
        }

        /// <summary>
        /// Fetches with GetClassItems and writes with RefreshClassList, the same pair the AppLocker
        /// settings use.
        /// </summary>
        public void RefreshSessionAgentEncryptedData()
        {
            RefreshClassList(_vuemEncryptedData, _encryptedDataLocker, GetClassItems(() => _dataProxy.GetEncryptedData()));
        }

        /// <summary>
        /// The read lock covers only the handoff of the reference and is released when the getter
        /// returns. The caller gets the live list object, not a snapshot, so its contents are
        /// whatever the latest refresh left there; EventTriggers copies instead.
        /// </summary>
        public IList<VUEMAgentConfigurationSetting> AgentConfigurationSettings { get { using (_vuemAgentConfigurationSettingsLocker.GetReadLock()) return _vuemAgentConfigurationSettings; } }

        /// <summary>
        /// Every list starts empty, so a getter called before its first refresh returns an empty
        /// list, not null.
        /// </summary>
        public void RefreshAgentConfigurationSettings()
        {
            RefreshList(_vuemAgentConfigurationSettings, _vuemAgentConfigurationSettingsLocker, GetItems(() => _dataProxy.GetVuemAgentConfigurationSettings()));
        }

        public IList<VUEMConfigurationSetting> ConfigurationSettings { get { using (_vuemConfigurationSettingsLocker.GetReadLock()) return _vuemConfigurationSettings; } }

        /// <summary>
        /// The GetItems argument is evaluated before RefreshList is entered, so the proxy call has
        /// already finished when RefreshList receives the lock.
        /// </summary>
        public void RefreshConfigurationSettings()
        {
            RefreshList(_vuemConfigurationSettings, _vuemConfigurationSettingsLocker, GetItems(() => _dataProxy.GetVuemConfigurationSettings()));
        }

        public IList<VUEMEnvironmentalSetting> EnvironmentalSettings { get { using (_vuemEnvironmentalSettingsLocker.GetReadLock()) return _vuemEnvironmentalSettings; } }

        public void RefreshEnvironmentalSettings()
        {
            RefreshList(_vuemEnvironmentalSettings, _vuemEnvironmentalSettingsLocker, GetItems(() => _dataProxy.GetVuemEnvironmentalSettings()));
        }

        public IList<VUEMSystemMonitoringSetting> SystemMonitoringSettings { get { using (_vuemSystemMonitoringSettingsLocker.GetReadLock()) return _vuemSystemMonitoringSettings; } }

        public void RefreshSystemMonitoringSettings()
        {
            RefreshList(_vuemSystemMonitoringSettings, _vuemSystemMonitoringSettingsLocker, GetItems(() => _dataProxy.GetVuemSystemMonitoringSettings()));
        }

        /// <summary>
        /// Conditions and rules are separate lists with separate locks, and refreshing one leaves
        /// the other as it was. A caller that needs both to match must refresh both.
        /// </summary>
        public IList<VUEMFilterCondition> FiltersConditionsList { get { using (_vuemFiltersConditionsLocker.GetReadLock()) return _vuemFiltersConditions; } }

        public void RefreshFiltersConditionsList()
        {
            RefreshList(_vuemFiltersConditions, _vuemFiltersConditionsLocker, GetItems(() => _dataProxy.GetVuemFiltersConditionsList()));
        }

        public IList<VUEMFilterRule> FiltersRulesList { get { using (_vuemFiltersRulesLocker.GetReadLock()) return _vuemFiltersRules; } }

        public void RefreshFiltersRulesList()
        {
            RefreshList(_vuemFiltersRules, _vuemFiltersRulesLocker, GetItems(() => _dataProxy.GetVuemFiltersRulesList()));
        }

        /// <summary>
        /// A SID missing from the dictionary is translated on the spot and added.
        /// </summary>
        public string GetNameFromItemsSidsDictionary(string sid)
        {
            // Takes only the dictionary lock, so it is not blocked by the items lock. Before the
            // first RefreshItemsList the dictionary is empty, so every SID takes the translation
            // path.
            return SafeGetValueFromSidDictionnary(sid, _vuemItemsSidsDictionaryLocker, _vuemItemsSidsDictionary);
        }

        /// <summary>
        /// Holds the items themselves; the names of their SIDs are kept apart in the dictionary
        /// above.
        /// </summary>
        public IList<VUEMItem> ItemsList { get { using (_vuemItemsLocker.GetReadLock()) return _vuemItems; } }

        /// <summary>
        /// The SID dictionary is rebuilt from the new items; a cloud agent keeps the names the items
        /// carry instead of translating the SIDs.
        /// </summary>
        public void RefreshItemsList()
        {
            // The items must be replaced first, because both dictionary updates read _vuemItems;
            // swapping the order would build the dictionary from the old items.
            RefreshList(_vuemItems, _vuemItemsLocker, GetItems(() => _dataProxy.GetVuemItemsList()));
            // The branch is chosen again on every refresh from VuemValues.IsCloudAgent.
            if (VuemValues.IsCloudAgent)
                UpdateSidsDictionnaryOnCloud(_vuemItemsLocker, _vuemItemsSidsDictionaryLocker, _vuemItems, _vuemItemsSidsDictionary);
            else
                UpdateSidsDictionnary(_vuemItemsLocker, _vuemItemsSidsDictionaryLocker, _vuemItems, _vuemItemsSidsDictionary);
        }

        public IList<VUEMKioskSettings> KioskSettings { get { using (_vuemKioskSettingsLocker.GetReadLock()) return _vuemKioskSettings; } }

        public void RefreshKioskSettings()
        {
            RefreshList(_vuemKioskSettings, _vuemKioskSettingsLocker, GetItems(() => _dataProxy.GetVuemKioskSettings()));
        }

        public IList<VUEMSystemUtilitiesSetting> SystemUtilitiesSettings { get { using (_vuemSystemUtilitiesSettingsLocker.GetReadLock()) return _vuemSystemUtilitiesSettings; } }

        public void RefreshSystemUtilitiesSettings()
        {
            RefreshList(_vuemSystemUtilitiesSettings, _vuemSystemUtilitiesSettingsLocker, GetItems(() => _dataProxy.GetVuemSystemUtilitiesSettings()));
        }

        public IList<VUEMUSVConfigurationSetting> UsvConfigurationSettings { get { using (_vuemUsvConfigurationSettingsLocker.GetReadLock()) return _vuemUsvConfigurationSettings; } }

        public void RefreshUsvConfigurationSettings()
        {
            RefreshList(_vuemUsvConfigurationSettings, _vuemUsvConfigurationSettingsLocker, GetItems(() => _dataProxy.GetVuemUsvConfigurationSettings()));
        }

        /// <summary>
        /// The rules are applied by the agent host service, which holds the rights to do so.
        /// </summary>
        public void ProcessAppLockerRules(bool overrideMode)
        {
            // Runs through LockedInvoke and none of this class's list locks; overrideMode is
            // passed on unchanged.
            LockedInvoke(() => _dataProxy.ProcessAppLockerPolicy(overrideMode));
        }

        public IList<WemAppLockerSetting> AppLockerSettings { get { using (_vuemAppLockerSettingsLocker.GetReadLock()) return _vuemAppLockerSettings; } }

        public void RefreshAppLockerSettings()
        {
            // Uses the class-item pair of helpers, like the encrypted data.
            RefreshClassList(_vuemAppLockerSettings, _vuemAppLockerSettingsLocker, GetClassItems(() => _dataProxy.GetAppLockerSettings()));
        }

        public IList<GroupPolicyGlobalSetting> GroupPolicyGlobalSettings { get { using (_vuemGroupPolicyGlobalSettingsLocker.GetReadLock()) return _vuemGroupPolicyGlobalSettings; } }

        public void RefreshGroupPolicyGlobalSettings()
        {
            RefreshList(_vuemGroupPolicyGlobalSettings, _vuemGroupPolicyGlobalSettingsLocker, GetItems(() => _dataProxy.GetGroupPolicyGlobalSettings()));
        }

        /// <summary>
        /// Unlike most list getters, this one copies under the read lock. The caller gets a
        /// snapshot it can enumerate while a refresh runs, and changes to the copy never reach the
        /// cache.
        /// </summary>
        public IList<EventTrigger> EventTriggers { get { using (_eventTriggersLocker.GetReadLock()) return _eventTriggers.ToList(); } }

        public void RefreshEventTriggers()
        {
            // Here GetClassItems feeds the plain RefreshList, a mix none of the other lists use.
            RefreshList(_eventTriggers, _eventTriggersLocker, GetClassItems(() => _dataProxy.GetEventTriggers()));
        }

        /// <summary>
        /// Associations are kept apart from the triggers, with their own lock and their own
        /// refresh, and are also returned as a copy.
        /// </summary>
        public IList<EventTriggerAssociation> EventTriggerAssociations { get { using (_eventTriggerAssociationsLocker.GetReadLock()) return _eventTriggerAssociations.ToList(); } }

        public void RefreshEventTriggerAssociations()
        {
            RefreshList(_eventTriggerAssociations, _eventTriggerAssociationsLocker, GetClassItems(() => _dataProxy.GetEventTriggerAssociations()));
        }

        /// <summary>
        /// Set by the external task controller and read by the controllers that run the tasks.
        /// </summary>
        public IList<Tuple<VUEMUserAssignedExtTask, VUEMItem>> AssignedExternalTaskList { get; set; } = new List<Tuple<VUEMUserAssignedExtTask, VUEMItem>>();

        #endregion

        #region Per-user assignments

        /// <summary>
        /// Each per-user lookup passes the user id to the base GetItems overload, which hands it to
        /// the lambda. Nothing is stored here, so every call is a fresh proxy request.
        /// </summary>
        public IList<VUEMUserAssignedApplication> GetVuemUserAssignedAppsList(string assignedUserId) =>
            GetItems(assignedUserId, id => _dataProxy.GetVuemUserAssignedAppsList(id));

        public IList<VUEMUserAssignedEnvVariable> GetVuemUserAssignedEnvVariablesList(string assignedUserId) =>
            GetItems(assignedUserId, id => _dataProxy.GetVuemUserAssignedEnvVariablesList(id));

        public IList<VUEMUserAssignedExtTask> GetVuemUserAssignedExtTasksList(string assignedUserId) =>
            GetItems(assignedUserId, id => _dataProxy.GetVuemUserAssignedExtTasksList(id));

        public IList<VUEMUserAssignedFileAssoc> GetVuemUserAssignedFileAssocsList(string assignedUserId) =>
            GetItems(assignedUserId, id => _dataProxy.GetVuemUserAssignedFileAssocsList(id));

        public IList<VUEMUserAssignedFileSystemOp> GetVuemUserAssignedFileSystemOpsList(string assignedUserId) =>
            GetItems(assignedUserId, id => _dataProxy.GetVuemUserAssignedFileSystemOpsList(id));

        public IList<VUEMUserAssignedIniFileOp> GetVuemUserAssignedIniFilesOpsList(string assignedUserId) =>
            GetItems(assignedUserId, id => _dataProxy.GetVuemUserAssignedIniFilesOpsList(id));

        public IList<VUEMUserAssignedNetDrive> GetVuemUserAssignedNetDrivesList(string assignedUserId) =>
            GetItems(assignedUserId, id => _dataProxy.GetVuemUserAssignedNetDrivesList(id));

        public IList<VUEMUserAssignedPort> GetVuemUserAssignedPortsList(string assignedUserId) =>
            GetItems(assignedUserId, id => _dataProxy.GetVuemUserAssignedPortsList(id));

        public IList<VUEMUserAssignedPrinter> GetVuemUserAssignedPrintersList(string assignedUserId) =>
            GetItems(assignedUserId, id => _dataProxy.GetVuemUserAssignedPrintersList(id));

        public IList<VUEMUserAssignedRegValue> GetVuemUserAssignedRegValuesList(string assignedUserId) =>
            GetItems(assignedUserId, id => _dataProxy.GetVuemUserAssignedRegValuesList(id));

        public IList<VUEMUserAssignedUserDSN> GetVuemUserAssignedUserDsnsList(string assignedUserId) =>
            GetItems(assignedUserId, id => _dataProxy.GetVuemUserAssignedUserDsnsList(id));

        public IList<VUEMUserAssignedVirtualDrive> GetVuemUserAssignedVirtualDrivesList(string assignedUserId) =>
            GetItems(assignedUserId, id => _dataProxy.GetVuemUserAssignedVirtualDrivesList(id));

        public IList<VUEMAssignedActionGroup> GetVuemUserAssignedActionGroupsList(string assignedUserId) =>
            GetItems(assignedUserId, id => _dataProxy.GetVuemUserAssignedActionGroupsList(id));

        public IList<VUEMAssignedActionGroupProperty> GetVuemUserAssignedActionGroupsPropertiesList(string assignedUserId) =>
            GetItems(assignedUserId, id => _dataProxy.GetVuemUserAssignedActionGroupsPropertiesList(id));

        /// <summary>
        /// The GPO list is the exception: the id is captured by the closure, and the call goes
        /// through GetClassItems instead.
        /// </summary>
        public IList<AssignedGroupPolicyObject> GetVuemUserAssignedGpoList(string assignedUserId) =>
            GetClassItems(() => _dataProxy.GetVuemUserAssignedGpoList(assignedUserId));

        #endregion

        #region Full lists

        /// <summary>
        /// These lists are not filtered by user and are fetched on each call; none of them is kept
        /// in this class.
        /// </summary>
        public IList<VUEMApplication> GetVuemAppsList() => GetItems(() => _dataProxy.GetVuemAppsList());

        public IList<VUEMEnvVariable> GetVuemEnvVariablesList() => GetItems(() => _dataProxy.GetVuemEnvVariablesList());

        public IList<VUEMExtTask> GetVuemExtTasksList() => GetItems(() => _dataProxy.GetVuemExtTasksList());

        public IList<VUEMFileAssoc> GetVuemFileAssocsList() => GetItems(() => _dataProxy.GetVuemFileAssocsList());

        public IList<VUEMFileSystemOp> GetVuemFileSystemOpsList() => GetItems(() => _dataProxy.GetVuemFileSystemOpsList());

        public IList<VUEMIniFileOp> GetVuemIniFilesOpsList() => GetItems(() => _dataProxy.GetVuemIniFilesOpsList());

        public IList<VUEMNetDrive> GetVuemNetDrivesList() => GetItems(() => _dataProxy.GetVuemNetDrivesList());

        public IList<VUEMPort> GetVuemPortsList() => GetItems(() => _dataProxy.GetVuemPortsList());

        public IList<VUEMPrinter> GetVuemPrintersList() => GetItems(() => _dataProxy.GetVuemPrintersList());

        public IList<VUEMRegValue> GetVuemRegValuesList() => GetItems(() => _dataProxy.GetVuemRegValuesList());

        public IList<VUEMUserDSN> GetVuemUserDsNsList() => GetItems(() => _dataProxy.GetVuemUserDsNsList());

        public IList<VUEMVirtualDrive> GetVuemVirtualDrivesList() => GetItems(() => _dataProxy.GetVuemVirtualDrivesList());

        #endregion

        #region Identities

        /// <summary>
        /// Identity queries also go straight to the proxy on every call.
        /// </summary>
        public DomainType RetrieveDomainType() => GetItem(() => _dataProxy.RetrieveDomainType());

        /// <summary>
        /// GetItem hands back the proxy's task itself; the group list is available only once the
        /// caller awaits it.
        /// </summary>
        public Task<IList<string>> RetrieveUserDirectoryServiceGroups() => GetItem(() => _dataProxy.RetrieveUserDirectoryServiceGroups());

        public (IList<string> sids, string machine) GetAssociatedIdentities() => GetItem(() => _dataProxy.GetAssociatedIdentities());

        #endregion
    }
}
