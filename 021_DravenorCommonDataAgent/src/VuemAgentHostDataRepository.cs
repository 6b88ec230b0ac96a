/*
 * Caches an agent host's configuration data in memory. Most categories are a list with its own
 * ReaderWriterLockSlim, filled by a Refresh method that fetches items through the inherited
 * _dataProxy and passes them, with the list and its lock, to inherited refresh helpers. Getters
 * take the category's read lock; some return a ToList copy and others return the stored list
 * itself. Privilege-management and process-hierarchy data each keep settings and rules under one
 * recursive lock, and the rules are fetched only when the settings call for them. Encrypted items
 * back name lookups and credential entries, so RefreshAgentHostEncryptedData must run before those
 * reads can find anything.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Dravenor.Vuem.Common.Libraries;
using System.Linq;
using System.Text;
using System.Threading;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
using Dravenor.Vuem.Common.Libraries.GroupPolicy;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Settings;
using System.Runtime.InteropServices;
using Dravenor.Utilities.Extensions.Threading;
using Dravenor.Utilities.Utils;

namespace Dravenor.Common.Data.Agent
{
    public sealed class VuemAgentHostDataRepository : BaseAgentHostDataRepository, IVuemAgentHostDataRepository
    {
        /// <summary>
        /// IsOS is the Windows shell query imported here by ordinal; it returns true when the
        /// running system matches the query value passed in, and it is used only by
        /// RefreshPrivilegeData.
        /// </summary>
        [DllImport("shlwapi.dll", EntryPoint = "#437", SetLastError = true)]
        private static extern bool IsOS(int os);
        #region Private Fields

        /// <summary>
        /// Each category below pairs a readonly list with the lock that guards it, so the list
        /// object is never replaced and only its contents change through the refresh helpers.
        /// </summary>
        private readonly IList<VUEMAgentConfigurationSetting> _vuemAgentConfigurationSettings = new List<VUEMAgentConfigurationSetting>();
        private readonly ReaderWriterLockSlim _vuemAgentConfigurationSettingsLocker = new ReaderWriterLockSlim();

        private readonly IList<VUEMConfigurationSetting> _vuemConfigurationSettings = new List<VUEMConfigurationSetting>();
        private readonly ReaderWriterLockSlim _vuemConfigurationSettingsLocker = new ReaderWriterLockSlim();

        private readonly IList<VUEMEnvironmentalSetting> _vuemEnvironmentalSettings = new List<VUEMEnvironmentalSetting>();
        private readonly ReaderWriterLockSlim _vuemEnvironmentalSettingsLocker = new ReaderWriterLockSlim();

        private readonly IList<VUEMSystemMonitoringSetting> _vuemSystemMonitoringSettings = new List<VUEMSystemMonitoringSetting>();
        private readonly ReaderWriterLockSlim _vuemSystemMonitoringSettingsLocker = new ReaderWriterLockSlim();

        private readonly IList<VUEMKioskSettings> _vuemKioskSettings = new List<VUEMKioskSettings>();
        private readonly ReaderWriterLockSlim _vuemKioskSettingsLocker = new ReaderWriterLockSlim();

        private readonly IList<VUEMStorefrontItem> _vuemStorefrontSettings = new List<VUEMStorefrontItem>();
        private readonly ReaderWriterLockSlim _vuemStorefrontSettingsLocker = new ReaderWriterLockSlim();

        private readonly IList<VUEMSystemUtilitiesSetting> _vuemSystemUtilitiesSettings = new List<VUEMSystemUtilitiesSetting>();
        private readonly ReaderWriterLockSlim _vuemSystemUtilitiesSettingsLocker = new ReaderWriterLockSlim();

        private readonly IList<VUEMUPMConfigurationSetting> _vuemUpmConfigurationSettings = new List<VUEMUPMConfigurationSetting>();
        private readonly ReaderWriterLockSlim _vuemUpmConfigurationSettingsLocker = new ReaderWriterLockSlim();

        private readonly IList<VUEMObrotroOptimizerConfiguration> _vuemCopConfigurationSettings = new List<VUEMObrotroOptimizerConfiguration>();
        private readonly ReaderWriterLockSlim _vuemCopConfigurationSettingsLocker = new ReaderWriterLockSlim();

        private readonly IList<VUEMObrotroOptimizerTemplateHash> _vuemCopTemplateHash = new List<VUEMObrotroOptimizerTemplateHash>();
        private readonly ReaderWriterLockSlim _vuemCopTemplateHashLocker = new ReaderWriterLockSlim();

        private readonly IList<VUEMPersonaConfigurationSetting> _vuemPersonaConfigurationSettings = new List<VUEMPersonaConfigurationSetting>();
        private readonly ReaderWriterLockSlim _vuemPersonaConfigurationSettingsLocker = new ReaderWriterLockSlim();

        private readonly IList<VUEMUSVConfigurationSetting> _vuemUsvConfigurationSettings = new List<VUEMUSVConfigurationSetting>();
        private readonly ReaderWriterLockSlim _vuemUsvConfigurationSettingsLocker = new ReaderWriterLockSlim();

        private readonly IList<WemAppLockerRule> _vuemAppLockerRules = new List<WemAppLockerRule>();
        private readonly ReaderWriterLockSlim _vuemAppLockerRulesLocker = new ReaderWriterLockSlim();

        private readonly IList<GroupPolicyGlobalSetting> _vuemGroupPolicyGlobalSettings = new List<GroupPolicyGlobalSetting>();
        private readonly ReaderWriterLockSlim _vuemGroupPolicyGlobalSettingsLocker = new ReaderWriterLockSlim();

        private readonly IList<GlobalParameter> _vuemGlobalParameters = new List<GlobalParameter>();
        private readonly ReaderWriterLockSlim _vuemGlobalParametersLocker = new ReaderWriterLockSlim();

        private readonly IList<EncryptedDataItem> _vuemEncryptedData = new List<EncryptedDataItem>();
        private readonly ReaderWriterLockSlim _encryptedDataLocker = new ReaderWriterLockSlim();

        /// <summary>
        /// One recursive lock guards both _privilegeSettings and _elevationRules, because
        /// RefreshPrivilegeData holds its write lock while handing the same lock to RefreshList for
        /// each list.
        /// </summary>
        private readonly ReaderWriterLockSlim _privilegeLocker = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        private readonly IList<WemPrivilegeMgmtSetting> _privilegeSettings = new List<WemPrivilegeMgmtSetting>();
        private readonly IList<WemPrivilegeMgmtRule> _elevationRules = new List<WemPrivilegeMgmtRule>();


        /// <summary>
        /// Guards both process-hierarchy lists; it allows recursion for the same nested use as
        /// _privilegeLocker in RefreshProcessHierarchyControlData.
        /// </summary>
        private readonly ReaderWriterLockSlim _processHierarchyControlLocker = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        private readonly IList<ProcessHierarchyControlSetting> _processHierarchyControlSettings = new List<ProcessHierarchyControlSetting>();
        private readonly IList<ProcessHierarchyControlRule> _processHierarchyControlRules = new List<ProcessHierarchyControlRule>();
        private readonly ReaderWriterLockSlim _executableTaskDefinitionLocker = new ReaderWriterLockSlim();
        private readonly ReaderWriterLockSlim _executableTaskSettingLocker = new ReaderWriterLockSlim();
        /// <summary>
        /// The tuple is readonly and holds two fixed lists: Item1 for settings, guarded by
        /// _executableTaskSettingLocker, and Item2 for definitions, guarded by
        /// _executableTaskDefinitionLocker.
        /// </summary>
        private readonly Tuple<IList<ExecutableTaskSetting>, IList<ExecutableTask>> _executableTaskSettingsAndDefinitions = new Tuple<IList<ExecutableTaskSetting>, IList<ExecutableTask>>(new List<ExecutableTaskSetting>(), new List<ExecutableTask>());
        private readonly List<EventTrigger> _eventTriggers = new List<EventTrigger>();
        private readonly ReaderWriterLockSlim _eventTriggersLocker = new ReaderWriterLockSlim();
        private readonly List<EventTriggerAssociation> _eventTriggerAssociations = new List<EventTriggerAssociation>();
        private readonly ReaderWriterLockSlim _eventTriggerAssociationsLocker = new ReaderWriterLockSlim();
        #endregion

        #region Public Fields (exposed through properties)


        /// <summary>
        /// The write lock keeps every other holder of _dataProxyLocker out while the proxy is shut
        /// down. A proxy that is an AgentBrokerClient is closed first, and if it is also
        /// IDisposable it is then disposed as well.
        /// </summary>
        public override void CloseDataRepositoryConnection()
        {
            using (_dataProxyLocker.GetWriteLock())
            {
                var client = _dataProxy as AgentBrokerClient;
                if (client != null)
                {
                    client.Close();
                }
                var dispose = _dataProxy as IDisposable;
                if (dispose != null)
                {
                    dispose.Dispose();
                }
            }
        }


        /// <summary>
        /// Returns a copy made under the read lock, so callers may enumerate it while a refresh
        /// runs.
        /// </summary>
        public IList<VUEMAgentConfigurationSetting> AgentConfigurationSettings { get { using (_vuemAgentConfigurationSettingsLocker.GetReadLock()) return _vuemAgentConfigurationSettings.ToList(); } }

        public void RefreshAgentConfigurationSettings()
        {
            RefreshList(_vuemAgentConfigurationSettings, _vuemAgentConfigurationSettingsLocker, GetItems(() => _dataProxy.GetVuemAgentConfigurationSettings()));
        }


        /// <summary>
        /// Returns the stored list itself rather than a copy, so the read lock covers only fetching
        /// the reference and callers see later refreshes in that same object.
        /// </summary>
        public IList<VUEMConfigurationSetting> ConfigurationSettings { get { using (_vuemConfigurationSettingsLocker.GetReadLock()) return _vuemConfigurationSettings; } }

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


        public IList<VUEMStorefrontItem> StorefrontSettings { get { using (_vuemStorefrontSettingsLocker.GetReadLock()) return _vuemStorefrontSettings; } }
       
        public IList<VUEMKioskSettings> KioskSettings { get { using (_vuemKioskSettingsLocker.GetReadLock()) return _vuemKioskSettings; } }

        public void RefreshKioskSettings()
        {
            RefreshList(_vuemKioskSettings, _vuemKioskSettingsLocker, GetItems(() => _dataProxy.GetVuemKioskSettings()));
        }
        
        public void RefreshStorefrontSettings()
        {
            RefreshList(_vuemStorefrontSettings, _vuemStorefrontSettingsLocker, GetItems(() => _dataProxy.GetVuemStorefrontSettings()));
        }


        public IList<VUEMSystemUtilitiesSetting> SystemUtilitiesSettings { get { using (_vuemSystemUtilitiesSettingsLocker.GetReadLock()) return _vuemSystemUtilitiesSettings; } }

        public void RefreshSystemUtilitiesSettings()
        {
            RefreshList(_vuemSystemUtilitiesSettings, _vuemSystemUtilitiesSettingsLocker, GetItems(() => _dataProxy.GetVuemSystemUtilitiesSettings()));
        }


        public IList<VUEMUPMConfigurationSetting> UpmConfigurationSettings { get { using (_vuemUpmConfigurationSettingsLocker.GetReadLock()) return _vuemUpmConfigurationSettings; } }

        public void RefreshUpmConfigurationSettings()
        {
            RefreshList(_vuemUpmConfigurationSettings, _vuemUpmConfigurationSettingsLocker, GetItems(() => _dataProxy.GetVuemUpmConfigurationSettings()));
        }

        /// <summary>
        /// Builds a new list on each call from the cached encrypted items, so it is empty until
        /// RefreshAgentHostEncryptedData has loaded data. The read lock is held for the whole loop.
        /// </summary>
        public IList<UPMCredentialEntry> GetAllUpmCredentialsFromEncryptedData()
        {
            IList<UPMCredentialEntry> upmCredentialList = new List<UPMCredentialEntry>();
            using (_encryptedDataLocker.GetReadLock())
            {
                foreach (EncryptedDataItem encryptedDataItem in _vuemEncryptedData)
                {
                    // A matching name is expected to have at least three dot-separated parts. For
                    // example, "UPM_CREDS.<a>.<b>" gives the Path from Base32-decoding <a> as
                    // UTF-8 and the Username from <b>. A name with fewer parts throws
                    // IndexOutOfRangeException when it is split.
                    if (encryptedDataItem.Name.StartsWith("UPM_CREDS"))
                    {
                        // The item's Value is carried over unchanged as Key, together with its
                        // site and item ids.
                        UPMCredentialEntry upmCredentialEntry = new UPMCredentialEntry
                        {
                            Path = Encoding.UTF8.GetString(Base32Helper.Base32Decode(encryptedDataItem.Name.Split('.')[1])),
                            Username = Encoding.UTF8.GetString(Base32Helper.Base32Decode(encryptedDataItem.Name.Split('.')[2])),
                            Key = encryptedDataItem.Value,
                            IdSite = encryptedDataItem.IdSite,
                            IdItem = encryptedDataItem.IdItem
                        };
                        upmCredentialList.Add(upmCredentialEntry);
                    }
                }

                return upmCredentialList;
            }
            
        }


        /// <summary>
        /// This getter and the template-hash getter below return copies, unlike most of the other
        /// configuration getters.
        /// </summary>
        public IList<VUEMObrotroOptimizerConfiguration> ObrotroOptimizerConfigurationSettings { get { using (_vuemCopConfigurationSettingsLocker.GetReadLock()) return _vuemCopConfigurationSettings.ToList(); } }

        public void RefreshObrotroOptimizerConfigurationSettings()
        {
            RefreshList(_vuemCopConfigurationSettings, _vuemCopConfigurationSettingsLocker, GetItems(() => _dataProxy.GetVuemObrotroOptimizerConfigurationSettings()));
        }


        public IList<VUEMObrotroOptimizerTemplateHash> ObrotroOptimizerTemplateHash { get { using (_vuemCopTemplateHashLocker.GetReadLock()) return _vuemCopTemplateHash.ToList(); } }

        public void RefreshObrotroOptimizerTemplateHash()
        {
            RefreshList(_vuemCopTemplateHash, _vuemCopTemplateHashLocker, GetItems(() => _dataProxy.GetVuemObrotroOptimizerTemplateHash()));
        }


        public IList<VUEMPersonaConfigurationSetting> PersonaConfigurationSettings { get { using (_vuemPersonaConfigurationSettingsLocker.GetReadLock()) return _vuemPersonaConfigurationSettings; } }

        public void RefreshPersonaConfigurationSettings()
        {
            RefreshList(_vuemPersonaConfigurationSettings, _vuemPersonaConfigurationSettingsLocker, GetItems(() => _dataProxy.GetVuemPersonaConfigurationSettings()));
        }

        public IList<VUEMUSVConfigurationSetting> UsvConfigurationSettings { get { using (_vuemUsvConfigurationSettingsLocker.GetReadLock()) return _vuemUsvConfigurationSettings; } }

        public void RefreshUsvConfigurationSettings()
        {
            RefreshList(_vuemUsvConfigurationSettings, _vuemUsvConfigurationSettingsLocker, GetItems(() => _dataProxy.GetVuemUsvConfigurationSettings()));
        }

        public IList<WemAppLockerRule> AppLockerRules { get { using (_vuemAppLockerRulesLocker.GetReadLock()) return _vuemAppLockerRules; } }

        /// <summary>
        /// The proxy is queried for the given sid, so the cached rules belong to whichever sid was
        /// refreshed last.
        /// </summary>
        public void RefreshAppLockerRules(string sid)
        {
            RefreshClassList(_vuemAppLockerRules, _vuemAppLockerRulesLocker, GetClassItems(() => _dataProxy.GetAppLockerRules(sid)));
        }

        public IList<GroupPolicyGlobalSetting> GroupPolicyGlobalSettings { get{ using (_vuemGroupPolicyGlobalSettingsLocker.GetReadLock()) return _vuemGroupPolicyGlobalSettings; } }

        public void RefreshGroupPolicyGlobalSettings()
        {
            RefreshList(_vuemGroupPolicyGlobalSettings, _vuemGroupPolicyGlobalSettingsLocker, GetItems(() => _dataProxy.GetGroupPolicyGlobalSettings()));
        }

        /// <summary>
        /// Returns a copy taken under the read lock.
        /// </summary>
        public IList<GlobalParameter> GlobalParameters { get { using (_vuemGlobalParametersLocker.GetReadLock()) return _vuemGlobalParameters.ToList(); } }

        public void RefreshGlobalParameters()
        {
            RefreshClassList(_vuemGlobalParameters, _vuemGlobalParametersLocker, GetClassItems(() => _dataProxy.GetGlobalParameters()));
        }


        /// <summary>
        /// Matches the name with ordinal string equality and returns the first match's Value in
        /// list order, or null when nothing matches or the cache has not been loaded.
        /// </summary>
        public string GetAgentHostEncryptedData(string name)
        {
            using (_encryptedDataLocker.GetReadLock())
            {
                return _vuemEncryptedData.Where(x => x.Name == name).Select(y => y.Value).FirstOrDefault();
            }
        }

        public void RefreshAgentHostEncryptedData()
        {
            // Only host-agent-scoped encrypted data is loaded here; this feeds both
            // GetAgentHostEncryptedData and GetAllUpmCredentialsFromEncryptedData.
            RefreshClassList(_vuemEncryptedData, _encryptedDataLocker, GetClassItems(() => _dataProxy.GetEncryptedData(AgentDataScope.HostAgentData)));
        }


        /// <summary>
        /// Both privilege getters return copies made under the shared recursive lock.
        /// </summary>
        public IList<WemPrivilegeMgmtSetting> PrivilegeSettings
        {
            get
            {
                using (_privilegeLocker.GetReadLock())
                {
                    return _privilegeSettings.ToList();
                }
            }
        }

        public IList<WemPrivilegeMgmtRule> GetElevationRules()
        {
            using (_privilegeLocker.GetReadLock())
            {
                return _elevationRules.ToList();
            }
        }

        /// <summary>
        /// Settings are reloaded first and possibly adjusted, and the rules are then reloaded only
        /// if some setting allows it. All of this happens under one write lock, so readers never
        /// see the settings between these steps.
        /// </summary>
        public void RefreshPrivilegeData()
        {
            using (_privilegeLocker.GetWriteLock())
            {
                // RefreshList takes _privilegeLocker again while this thread already holds it; the
                // SupportsRecursion policy is what keeps that from throwing
                // LockRecursionException.
                RefreshList(_privilegeSettings, _privilegeLocker, GetClassItems(() => _dataProxy.GetElevationSettings()));
                foreach (var setting in _privilegeSettings)
                {
                    // The setting name is compared case-insensitively, but the value must be
                    // exactly "allow" in lower case. With settings {precisionmode=allow,
                    // backupmode=x} on a system where IsOS(29) is true, precisionmode's Value
                    // becomes "operation".
                    if (String.Equals(setting.Setting, "precisionmode", StringComparison.OrdinalIgnoreCase) &&
                        setting.Value == "allow" && IsOS(29))
                        {
                        // The "backupmode" name check is case-sensitive. The change is made to the
                        // cached setting object, so every later reader of PrivilegeSettings sees
                        // "operation".
                        if (_privilegeSettings.Any(s => s.Setting == "backupmode"))
                        {
                            setting.Value = "operation";
                        }
                    }
                }

                // If every setting is "disallow" in any casing, or if no settings came back, the
                // rules are not fetched and _elevationRules keeps whatever it held before. For
                // example, {precisionmode=Disallow} skips the fetch, while
                // {precisionmode=operation} triggers it.
                if (_privilegeSettings.Any(s => !String.Equals(s.Value, "disallow", StringComparison.OrdinalIgnoreCase)))
                {
                    RefreshList(_elevationRules, _privilegeLocker, GetClassItems(() => _dataProxy.GetElevationRules()));
                }
            }
        }

        public IList<ProcessHierarchyControlSetting> ProcessHierarchyControlSettings
        {
            get
            {
                using (_processHierarchyControlLocker.GetReadLock())
                {
                    return _processHierarchyControlSettings.ToList();
                }
            }
        }

        /// <summary>
        /// Returns a copy; the rules may be stale if no enabled setting existed at the last
        /// refresh.
        /// </summary>
        public IList<ProcessHierarchyControlRule> GetProcessHierarchyControlRules()
        {
            using (_processHierarchyControlLocker.GetReadLock())
            {
                return _processHierarchyControlRules.ToList();
            }
        }

        /// <summary>
        /// Follows the same pattern as RefreshPrivilegeData: settings are reloaded under the write
        /// lock, and rules are reloaded through the same recursive lock only when at least one
        /// setting has IsEnabled set.
        /// </summary>
        public void RefreshProcessHierarchyControlData()
        {
            using (_processHierarchyControlLocker.GetWriteLock())
            {
                RefreshList(_processHierarchyControlSettings, _processHierarchyControlLocker, GetClassItems(() => _dataProxy.GetProcessHierarchyControlSettings()));

                if (_processHierarchyControlSettings.Any(Setting => Setting.IsEnabled))
                {
                    RefreshList(_processHierarchyControlRules, _processHierarchyControlLocker, GetClassItems(() => _dataProxy.GetProcessHierarchyControlRules()));
                }
            }
        }

        /// <summary>
        /// Both executable-task getters return the stored lists from the tuple, not copies.
        /// </summary>
        public IList<ExecutableTask> ExecutableTaskDefinition { get { using (_executableTaskDefinitionLocker.GetReadLock()) return _executableTaskSettingsAndDefinitions.Item2; } }

        public IList<ExecutableTaskSetting> ExecutableTaskSetting { get { using (_executableTaskSettingLocker.GetReadLock()) return _executableTaskSettingsAndDefinitions.Item1; } }

        /// <summary>
        /// Does nothing unless the proxy is an AgentBrokerClient; with any other proxy, both lists
        /// keep their previous contents.
        /// </summary>
        public void RefreshExecutableTaskSettingsAndDefinitions()
        {

            if (_dataProxy is AgentBrokerClient)
            {
                // One proxy call returns settings and definitions together as Item1 and Item2.
                var settingsAndDefintions = GetItem(() => _dataProxy.GetExecutableTaskSettings());
                // Settings are refreshed first, then definitions, each under its own lock, so a
                // reader can see new settings paired with old definitions between the two calls.
                RefreshList(_executableTaskSettingsAndDefinitions.Item1, _executableTaskSettingLocker, settingsAndDefintions.Item1);
                RefreshList(_executableTaskSettingsAndDefinitions.Item2, _executableTaskDefinitionLocker, settingsAndDefintions.Item2);
            }
        }

        /// <summary>
        /// Returns a copy made under the read lock.
        /// </summary>
        public IList<EventTrigger> EventTriggers
        {
            get
            {
                using (_eventTriggersLocker.GetReadLock())
                {
                    return _eventTriggers.ToList();
                }
            }
        }

        /// <summary>
        /// The trigger list is a concrete List but is refreshed through the same helpers as the
        /// IList categories.
        /// </summary>
        public void RefreshEventTriggers()
        {
            RefreshList(_eventTriggers, _eventTriggersLocker, GetClassItems(() => _dataProxy.GetEventTriggers()));
        }

        /// <summary>
        /// Returns a copy made under the read lock; associations are refreshed independently of the
        /// triggers, by RefreshEventTriggerAssociations.
        /// </summary>
        public IList<EventTriggerAssociation> EventTriggerAssociations
        {
            get
            {
                using (_eventTriggerAssociationsLocker.GetReadLock())
                {
                    return _eventTriggerAssociations.ToList();
                }
            }
        }

        public void RefreshEventTriggerAssociations()
        {
            RefreshList(_eventTriggerAssociations, _eventTriggerAssociationsLocker, GetClassItems(() => _dataProxy.GetEventTriggerAssociations()));
        }
        #endregion
    }
}
