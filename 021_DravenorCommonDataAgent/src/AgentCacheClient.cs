/*
 * Serves one site's agent configuration (apps, drives, printers, registry values, settings,
 * filters, AppLocker and Group Policy data) from a local cached data client, for use as an
 * IAgentBrokerHostDataProvider. Most getters pass the fixed site id, and for per-user data the
 * user id too, to the base class's GetItems or GetClassItems helpers together with a delegate. The
 * delegate casts CachedDataClient to AgentCachedDataClient and calls the matching cached read.
 * Three methods (items, Group Policy global settings and assigned Group Policy objects) lock
 * SyncRoot themselves and, on a cloud agent, append the main site's rows to the current site's
 * rows. Every member that records, registers or reports data, and several other getters, throws
 * instead of reading the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obrotro.Wem.Common.Data.Shared;
using Dravenor.Common.Data.SqlServerCe;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings;
using Dravenor.Vuem.Common.Libraries.GroupPolicy;
using Dravenor.Vuem.Common.Libraries.Report;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Settings;

namespace Dravenor.Common.Data.Agent
{
    /// <summary>
    /// Passing true as the second argument makes any use of this type a compile-time error rather
    /// than a warning.
    /// </summary>
    [Obsolete("SQL CE functions are obsolete", true)]
    public class AgentCacheClient : BaseAgentCachedDataClient, IAgentBrokerHostDataProvider
    {
        /// <summary>
        /// Set once in the constructor and never changed, so one instance always answers for the
        /// same site; every site-scoped read below passes this value.
        /// </summary>
        private readonly long _siteId;

        #region Constructors

        /// <summary>
        /// The site id is stored without validation; zero or negative ids are accepted, and the
        /// three merging methods treat such ids as a reason to skip the main-site lookup.
        /// </summary>
        public AgentCacheClient(ILogger logger, long siteId) : base(logger)
        {
            _siteId = siteId;
        }

        #endregion

        /// <summary>
        /// Per-user pattern: GetItems receives the user id, the stored site id and a delegate
        /// taking both. The cast inside the delegate is a direct cast, so if CachedDataClient holds
        /// any other client type the call fails with InvalidCastException, not a null result.
        /// </summary>
        public IList<VUEMAssignedActionGroup> GetVuemUserAssignedActionGroupsList(string assignedUserId)
        {
            return GetItems<VUEMAssignedActionGroup>(assignedUserId, _siteId,
                (userId, siteId) =>
                    ((AgentCachedDataClient) CachedDataClient).GetCachedVuemUserAssignedActionGroupsList(userId,
                        siteId));
        }

        /// <summary>
        /// Unlike the previous method, the element type is not given explicitly here; C# infers it
        /// from the list the delegate returns.
        /// </summary>
        public IList<VUEMAssignedActionGroupProperty> GetVuemUserAssignedActionGroupsPropertiesList(
            string assignedUserId)
        {
            return GetItems(assignedUserId, _siteId,
                (userId, siteId) =>
                    ((AgentCachedDataClient) CachedDataClient).GetCachedVuemUserAssignedActionGroupsPropertiesList(
                        userId,
                        siteId));
        }

        /// <summary>
        /// Site-scoped pattern: the single-key GetItems overload gets only the site id, and the
        /// delegate ignores any user.
        /// </summary>
        public IList<VUEMApplication> GetVuemAppsList()
        {
            return GetItems(_siteId, siteId => ((AgentCachedDataClient) CachedDataClient).GetCachedVuemAppsList(siteId));
        }

        /// <summary>
        /// Environment variables are read for the whole site; the per-user assignments come from
        /// GetVuemUserAssignedEnvVariablesList further down.
        /// </summary>
        public IList<VUEMEnvVariable> GetVuemEnvVariablesList()
        {
            return GetItems(_siteId,
                siteId => ((AgentCachedDataClient) CachedDataClient).GetCachedVuemEnvVariablesList(siteId));
        }

        public IList<VUEMExtTask> GetVuemExtTasksList()
        {
            return GetItems(_siteId,
                siteId => ((AgentCachedDataClient) CachedDataClient).GetCachedVuemExtTasksList(siteId));
        }

        public IList<VUEMFileAssoc> GetVuemFileAssocsList()
        {
            return GetItems(_siteId,
                siteId => ((AgentCachedDataClient) CachedDataClient).GetCachedVuemFileAssocsList(siteId));
        }

        /// <summary>
        /// File system operations for the site; per-user assignments are read separately by
        /// GetVuemUserAssignedFileSystemOpsList.
        /// </summary>
        public IList<VUEMFileSystemOp> GetVuemFileSystemOpsList()
        {
            return GetItems(_siteId,
                siteId => ((AgentCachedDataClient) CachedDataClient).GetCachedVuemFileSystemOpsList(siteId));
        }

        public IList<VUEMIniFileOp> GetVuemIniFilesOpsList()
        {
            return GetItems(_siteId,
                siteId => ((AgentCachedDataClient) CachedDataClient).GetCachedVuemIniFilesOpsList(siteId));
        }

        public IList<VUEMNetDrive> GetVuemNetDrivesList()
        {
            return GetItems(_siteId,
                siteId => ((AgentCachedDataClient) CachedDataClient).GetCachedVuemNetDrivesList(siteId));
        }

        public IList<VUEMPort> GetVuemPortsList()
        {
            return GetItems(_siteId,
                siteId => ((AgentCachedDataClient) CachedDataClient).GetCachedVuemPortsList(siteId));
        }

        public IList<VUEMPrinter> GetVuemPrintersList()
        {
            return GetItems(_siteId,
                siteId => ((AgentCachedDataClient) CachedDataClient).GetCachedVuemPrintersList(siteId));
        }

        public IList<VUEMRegValue> GetVuemRegValuesList()
        {
            return GetItems(_siteId,
                siteId => ((AgentCachedDataClient) CachedDataClient).GetCachedVuemRegValuesList(siteId));
        }

        /// <summary>
        /// The cached method name keeps the casing GetCachedVuemUserDsNsList, which differs from
        /// this method's own name.
        /// </summary>
        public IList<VUEMUserDSN> GetVuemUserDsNsList()
        {
            return GetItems(_siteId, siteId => ((AgentCachedDataClient) CachedDataClient).GetCachedVuemUserDsNsList(siteId));
        }

        public IList<VUEMVirtualDrive> GetVuemVirtualDrivesList()
        {
            return GetItems(_siteId,
                siteId => ((AgentCachedDataClient) CachedDataClient).GetCachedVuemVirtualDrivesList(siteId));
        }

        /// <summary>
        /// Agent configuration settings and the general configuration settings below are separate
        /// cached reads, each scoped to the stored site.
        /// </summary>
        public IList<VUEMAgentConfigurationSetting> GetVuemAgentConfigurationSettings()
        {
            return GetItems(_siteId,
                siteId => ((AgentCachedDataClient) CachedDataClient).GetCachedVuemAgentConfigurationSettings(siteId));
        }

        public IList<VUEMConfigurationSetting> GetVuemConfigurationSettings()
        {
            return GetItems(_siteId,
                siteId => ((AgentCachedDataClient) CachedDataClient).GetCachedVuemConfigurationSettings(siteId));
        }

        public IList<VUEMEnvironmentalSetting> GetVuemEnvironmentalSettings()
        {
            return GetItems(_siteId,
                siteId => ((AgentCachedDataClient) CachedDataClient).GetCachedVuemEnvironmentalSettings(siteId));
        }

        /// <summary>
        /// Throws NotImplementedException on every call; no cached storefront data is read.
        /// </summary>
        public IList<VUEMStorefrontItem> GetVuemStorefrontSettings()
        {
            throw new NotImplementedException();
        }

        public IList<VUEMSystemMonitoringSetting> GetVuemSystemMonitoringSettings()
        {
            return GetItems(_siteId,
                siteId => ((AgentCachedDataClient) CachedDataClient).GetCachedVuemSystemMonitoringSettings(siteId));
        }

        /// <summary>
        /// The List variant reads cached filter conditions for the site; the Ex variant below
        /// throws instead.
        /// </summary>
        public IList<VUEMFilterCondition> GetVuemFiltersConditionsList()
        {
            return GetItems(_siteId,
                siteId => ((AgentCachedDataClient) CachedDataClient).GetCachedVuemFiltersConditionsList(siteId));
        }

        /// <summary>
        /// Throws NotImplementedException; callers that need filter conditions get them only
        /// through GetVuemFiltersConditionsList.
        /// </summary>
        public IList<VUEMFilterCondition> GetVuemFiltersConditionsEx()
        {
            throw new NotImplementedException();
        }

        public IList<VUEMFilterRule> GetVuemFiltersRulesList()
        {
            return GetItems(_siteId,
                siteId => ((AgentCachedDataClient) CachedDataClient).GetCachedVuemFiltersRulesList(siteId));
        }

        /// <summary>
        /// Throws NotImplementedException, like the conditions Ex variant; only the List form
        /// returns cached rules.
        /// </summary>
        public IList<VUEMFilterRule> GetVuemFiltersRulesEx()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns only the current site's items, with no main-site merge; GetVuemItemsEx below
        /// adds that merge.
        /// </summary>
        public IList<VUEMItem> GetVuemItemsList()
        {
            return GetItems(_siteId, siteId => ((AgentCachedDataClient) CachedDataClient).GetCachedVuemItemsList(siteId));
        }

        /// <summary>
        /// Reads the current site's items and, on a cloud agent attached to a site other than the
        /// main one, appends the main site's items. It does its own locking instead of going
        /// through GetItems, because it makes up to three cache reads that must run under one lock.
        /// </summary>
        public IList<VUEMItem> GetVuemItemsEx()
        {
            // The lock covers the site list lookup and both item reads, so no other holder of
            // SyncRoot can change the client between them.
            lock (SyncRoot)
            {
                // Runs before the first use of CachedDataClient, so a client in a bad state fails
                // here rather than inside a cached read.
                CheckDataClientState();

                var wemVUEMItems = ((AgentCachedDataClient)CachedDataClient).GetCachedVuemItemsList(_siteId);

                // On a non-cloud agent, or when the stored site id is zero or negative, only the
                // current site's items are returned and the site list is never read.
                if (!VuemValues.IsCloudAgent || _siteId <= 0)
                    return wemVUEMItems;

                // when we are cloud, we may also need to load the VUEMItems from the main site
                var mainVuemSite = ((AgentCachedDataClient) CachedDataClient).GetCachedVuemSitesList()
                    .FirstOrDefault(s => s.IsMainSite == true);

                // Skips the merge when the main site's id is not positive or is the current site,
                // which would otherwise add the same items twice. Example: current site 5 with
                // main site 1 goes on to merge; current site 1 with main site 1 returns here.
                if (mainVuemSite.IdSite <= 0 || _siteId == mainVuemSite.IdSite)
                    return wemVUEMItems;

                // Reads the main site's items by its own id, not by the stored site id.
                var mainSiteVUEMItems =
                    ((AgentCachedDataClient) CachedDataClient).GetCachedVuemItemsList(mainVuemSite.IdSite);
                // Concat keeps order and duplicates: current-site items come first, then main-site
                // items, and an item present in both lists appears twice. Example: 3 items for
                // site 5 plus 2 for site 1 gives a new list of 5.
                return wemVUEMItems.Concat(mainSiteVUEMItems).ToList();
            }
        }

        /// <summary>
        /// Kiosk settings come from the stored site only; no main-site merge is applied.
        /// </summary>
        public IList<VUEMKioskSettings> GetVuemKioskSettings()
        {
            return GetItems(_siteId,
                siteId => ((AgentCachedDataClient) CachedDataClient).GetCachedVuemKioskSettings(siteId));
        }

        /// <summary>
        /// Reads the full cached site list, then picks the stored site. Single throws
        /// InvalidOperationException if no site or more than one site has that id.
        /// </summary>
        public VUEMSite GetVuemSite()
        {
            return GetItems(() => ((AgentCachedDataClient) CachedDataClient).GetCachedVuemSitesList())
                .Single(site => site.IdSite == _siteId);
        }

        /// <summary>
        /// System utilities settings for the stored site, read through the same single-key GetItems
        /// pattern.
        /// </summary>
        public IList<VUEMSystemUtilitiesSetting> GetVuemSystemUtilitiesSettings()
        {
            return GetItems(_siteId,
                siteId => ((AgentCachedDataClient) CachedDataClient).GetCachedVuemSystemUtilitiesSettings(siteId));
        }

        /// <summary>
        /// The cached method name spells the abbreviation as Vuemupm; the data is still filtered by
        /// the stored site id.
        /// </summary>
        public IList<VUEMUPMConfigurationSetting> GetVuemUpmConfigurationSettings()
        {
            return GetItems(_siteId,
                siteId => ((AgentCachedDataClient) CachedDataClient).GetCachedVuemupmConfigurationSettings(siteId));
        }

        /// <summary>
        /// The optimizer members here throw NotSupportedException, so no optimizer configuration,
        /// hash or template content comes from this client.
        /// </summary>
        public IList<VUEMObrotroOptimizerConfiguration> GetVuemObrotroOptimizerConfigurationSettings()
        {
            throw new NotSupportedException();
        }

        public IList<VUEMObrotroOptimizerTemplateHash> GetVuemObrotroOptimizerTemplateHash()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws NotSupportedException whatever idContent is passed.
        /// </summary>
        public string GetVuemObrotroOptimizerTemplateHashById(long idContent)
        {
            throw new NotSupportedException();
        }

        public string GetVuemObrotroOptimizerTemplateContentById(long idContent)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Persona configuration settings for the stored site, read through the single-key GetItems
        /// pattern.
        /// </summary>
        public IList<VUEMPersonaConfigurationSetting> GetVuemPersonaConfigurationSettings()
        {
            return GetItems(_siteId,
                siteId =>
                    ((AgentCachedDataClient) CachedDataClient).GetCachedVuemPersonaConfigurationSettings(siteId));
        }

        /// <summary>
        /// The cached method name spells the abbreviation as Vuemusv; the data is still scoped to
        /// the stored site id.
        /// </summary>
        public IList<VUEMUSVConfigurationSetting> GetVuemUsvConfigurationSettings()
        {
            return GetItems(_siteId,
                siteId => ((AgentCachedDataClient) CachedDataClient).GetCachedVuemusvConfigurationSettings(siteId));
        }

        /// <summary>
        /// Per-user assigned applications: the caller's assignedUserId and the stored site id both
        /// go to GetItems, and the delegate forwards them unchanged.
        /// </summary>
        public IList<VUEMUserAssignedApplication> GetVuemUserAssignedAppsList(string assignedUserId)
        {
            return GetItems(assignedUserId, _siteId,
                (userId, siteId) =>
                    ((AgentCachedDataClient) CachedDataClient).GetCachedVuemUserAssignedAppsList(userId, siteId));
        }

        /// <summary>
        /// Same two-key read as the other assignment lists; only the site is fixed by this
        /// instance, the user comes from each call.
        /// </summary>
        public IList<VUEMUserAssignedEnvVariable> GetVuemUserAssignedEnvVariablesList(string assignedUserId)
        {
            return GetItems(assignedUserId, _siteId,
                (userId, siteId) =>
                    ((AgentCachedDataClient) CachedDataClient).GetCachedVuemUserAssignedEnvVariablesList(userId,
                        siteId));
        }

        public IList<VUEMUserAssignedExtTask> GetVuemUserAssignedExtTasksList(string assignedUserId)
        {
            return GetItems(assignedUserId, _siteId,
                (userId, siteId) =>
                    ((AgentCachedDataClient) CachedDataClient).GetCachedVuemUserAssignedExtTasksList(userId, siteId));
        }

        public IList<VUEMUserAssignedFileAssoc> GetVuemUserAssignedFileAssocsList(string assignedUserId)
        {
            return GetItems(assignedUserId, _siteId,
                (userId, siteId) =>
                    ((AgentCachedDataClient) CachedDataClient).GetCachedVuemUserAssignedFileAssocsList(userId, siteId));
        }

        /// <summary>
        /// Per-user file system operation assignments, passed through the two-key GetItems overload
        /// with the caller's user id.
        /// </summary>
        public IList<VUEMUserAssignedFileSystemOp> GetVuemUserAssignedFileSystemOpsList(string assignedUserId)
        {
            return GetItems(assignedUserId, _siteId,
                (userId, siteId) =>
                    ((AgentCachedDataClient) CachedDataClient).GetCachedVuemUserAssignedFileSystemOpsList(userId,
                        siteId));
        }

        public IList<VUEMUserAssignedIniFileOp> GetVuemUserAssignedIniFilesOpsList(string assignedUserId)
        {
            return GetItems(assignedUserId, _siteId,
                (userId, siteId) =>
                    ((AgentCachedDataClient) CachedDataClient).GetCachedVuemUserAssignedIniFilesOpsList(userId, siteId));
        }

        /// <summary>
        /// Per-user network drive assignments; the delegate forwards the user and site ids
        /// unchanged to the cached read.
        /// </summary>
        public IList<VUEMUserAssignedNetDrive> GetVuemUserAssignedNetDrivesList(string assignedUserId)
        {
            return GetItems(assignedUserId, _siteId,
                (userId, siteId) =>
                    ((AgentCachedDataClient) CachedDataClient).GetCachedVuemUserAssignedNetDrivesList(userId, siteId));
        }

        public IList<VUEMUserAssignedPort> GetVuemUserAssignedPortsList(string assignedUserId)
        {
            return GetItems(assignedUserId, _siteId,
                (userId, siteId) =>
                    ((AgentCachedDataClient) CachedDataClient).GetCachedVuemUserAssignedPortsList(userId, siteId));
        }

        public IList<VUEMUserAssignedPrinter> GetVuemUserAssignedPrintersList(string assignedUserId)
        {
            return GetItems(assignedUserId, _siteId,
                (userId, siteId) =>
                    ((AgentCachedDataClient) CachedDataClient).GetCachedVuemUserAssignedPrintersList(userId, siteId));
        }

        public IList<VUEMUserAssignedRegValue> GetVuemUserAssignedRegValuesList(string assignedUserId)
        {
            return GetItems(assignedUserId, _siteId,
                (userId, siteId) =>
                    ((AgentCachedDataClient) CachedDataClient).GetCachedVuemUserAssignedRegValuesList(userId, siteId));
        }

        /// <summary>
        /// The cached method name GetCachedVuemUserAssignedUserDsNsList differs in casing from this
        /// method's name.
        /// </summary>
        public IList<VUEMUserAssignedUserDSN> GetVuemUserAssignedUserDsnsList(string assignedUserId)
        {
            return GetItems(assignedUserId, _siteId,
                (userId, siteId) =>
                    ((AgentCachedDataClient) CachedDataClient).GetCachedVuemUserAssignedUserDsNsList(userId, siteId));
        }

        public IList<VUEMUserAssignedVirtualDrive> GetVuemUserAssignedVirtualDrivesList(string assignedUserId)
        {
            return GetItems(assignedUserId, _siteId,
                (userId, siteId) =>
                    ((AgentCachedDataClient) CachedDataClient).GetCachedVuemUserAssignedVirtualDrivesList(userId,
                        siteId));
        }

        /// <summary>
        /// The record and registration methods below all throw NotSupportedException, so this
        /// client never writes agent, user or statistic data.
        /// </summary>
        public bool RecordOrUpdateAgentInformation(AgentInformation agentInformation)
        {
            throw new NotSupportedException();
        }

        public bool RecordOrUpdateAgentStatistic(AgentStatistic agentStatistic, String agentHardwareId)
        {
            throw new NotSupportedException();
        }

        public bool RecordOrUpdateUserInformation(UserInformation userInformation, String agentHardwareId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// User registration is not checked against the cache; the call throws
        /// NotSupportedException for any name.
        /// </summary>
        public bool IsUserRegistered(string userName)
        {
            throw new NotSupportedException();
        }

        public bool RecordOrUpdateUserStatistic(UserStatistic userStatistic, String agentHardwareId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Task retrieval and status updates throw NotSupportedException, so applied tasks cannot
        /// be fetched or updated through this client.
        /// </summary>
        public Dravenor.Common.Data.Tasks.AppliedTask GetUpdatedTask(String agentHardwareId)
        {
            throw new NotSupportedException();
        }

        public IList<Dravenor.Common.Data.Tasks.AppliedTask> GetPendingAppliedTasks(String agentHardwareId)
        {
            throw new NotSupportedException();
        }

        public Dravenor.Common.Data.Tasks.AppliedTask GetAppliedTask(String agentHardwareId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws NotSupportedException before any argument is looked at, including null ones.
        /// </summary>
        public bool SetTaskStatus(String agentHardwareId, Dravenor.Common.Data.Tasks.AppliedTask appliedTask,
            ApplyStatus applyStatus, Dravenor.Common.Data.Tasks.TaskResult taskResult)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The process and monitoring registration methods through RegisterResourceOptimizationData
        /// throw NotSupportedException; none of their entries are stored.
        /// </summary>
        public bool RegisterUserProcesses(IList<LocalProcessEntry> entries)
        {
            throw new NotSupportedException();
        }

        public bool RegisterSystemMonitoringData(String agentHardwareId, IList<LocalSystemMonitoringEntry> entries)
        {
            throw new NotSupportedException();
        }

        public bool RegisterActivityMonitoringData(String agentHardwareId, IList<LocalProcessMonitoringEntry> entries)
        {
            throw new NotSupportedException();
        }

        public bool RegisterUserExperienceMonitoringData(String agentHardwareId, IList<LocalUxMonitoringEntry> entries)
        {
            throw new NotSupportedException();
        }

        public bool RegisterResourceOptimizationData(String agentHardwareId,
            IList<LocalProcessOptimizationEntry> entries)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Uses GetClassItems instead of GetItems, with the caller's userName as the user key and
        /// the stored site id.
        /// </summary>
        public IList<WemAppLockerRule> GetAppLockerRules(string userName)
        {
            return GetClassItems(userName, _siteId,
                (userId, siteId) =>
                    ((AgentCachedDataClient) CachedDataClient).GetAppLockerRules(userId, siteId));
        }

        /// <summary>
        /// Single-key GetClassItems call: AppLocker settings depend only on the stored site.
        /// </summary>
        public IList<WemAppLockerSetting> GetAppLockerSettings()
        {
            return GetClassItems(_siteId,
                siteId => ((AgentCachedDataClient) CachedDataClient).GetAppLockerSettings(siteId));
        }

        /// <summary>
        /// Throws NotSupportedException; callback relay points are not recorded.
        /// </summary>
        public bool RecordOrUpdateAgentCallback(CallbackRelayPoint relay, String agentHardwareId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Follows the same cloud merge as GetVuemItemsEx, under the same lock and state check, but
        /// for Group Policy global settings.
        /// </summary>
        public IList<GroupPolicyGlobalSetting> GetGroupPolicyGlobalSettings()
        {
            lock (SyncRoot)
            {
                CheckDataClientState();

                var wemGroupPolicyGlobalSettings = ((AgentCachedDataClient)CachedDataClient).GetCachedGroupPolicyGlobalSettings(_siteId);

                // Non-cloud agents, and stored site ids of zero or less, get only the current
                // site's settings.
                if (!VuemValues.IsCloudAgent || _siteId <= 0)
                    return wemGroupPolicyGlobalSettings;

                var mainVuemSite = ((AgentCachedDataClient) CachedDataClient).GetCachedVuemSitesList()
                    .FirstOrDefault(s => s.IsMainSite == true);

                // No merge when the main site's id is not positive or equals the current site.
                // Example: site 3 under main site 1 continues; site 1 returns its own settings.
                if (mainVuemSite.IdSite <= 0 || _siteId == mainVuemSite.IdSite)
                    return wemGroupPolicyGlobalSettings;

                var mainSiteGpSettings =
                    ((AgentCachedDataClient) CachedDataClient).GetCachedGroupPolicyGlobalSettings(mainVuemSite.IdSite);
                // Current-site settings come first, then the main site's; Concat removes no
                // duplicates.
                return wemGroupPolicyGlobalSettings.Concat(mainSiteGpSettings).ToList();
            }
        }

        /// <summary>
        /// Assigned Group Policy objects are read per user SID and site, then merged with the main
        /// site's objects for the same SID on a cloud agent.
        /// </summary>
        public IList<AssignedGroupPolicyObject> GetGroupPolicyObjects(string userSid)
        {
            lock (SyncRoot)
            {
                CheckDataClientState();

                var assignedGroupPolicyObjects =
                    ((AgentCachedDataClient) CachedDataClient).GetCachedAssignedGroupPolicyObjects(userSid, _siteId);

                // Non-cloud agents, and stored site ids of zero or less, get only this site's
                // objects.
                if (!VuemValues.IsCloudAgent || _siteId <= 0)
                    return assignedGroupPolicyObjects;

                var mainVuemSite = ((AgentCachedDataClient) CachedDataClient).GetCachedVuemSitesList()
                    .FirstOrDefault(s => s.IsMainSite == true);

                // Without a positive main site id, or when this is the main site, only this site's
                // objects are returned.
                if (mainVuemSite.IdSite <= 0 || _siteId == mainVuemSite.IdSite)
                    return assignedGroupPolicyObjects;
                // The same userSid is used for the main-site read, so only that user's main-site
                // objects are added.
                var mainSiteGpoObjs =
                    ((AgentCachedDataClient) CachedDataClient).GetCachedAssignedGroupPolicyObjects(userSid,
                        mainVuemSite.IdSite);
                // Order is current site first, then main site; the result is a new list.
                return assignedGroupPolicyObjects.Concat(mainSiteGpoObjs).ToList();
            }
        }

        /// <summary>
        /// Throws NotSupportedException; Group Policy results are not reported through this client.
        /// </summary>
        public bool ReportGroupPolicyResult(string agentHardwareId, GroupPolicyReport report)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws NotSupportedException for any version string or manual flag.
        /// </summary>
        public AgentUpgradeInformation GetAgentUpgradeInformation(string initialVersion, bool isManual)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The getters from here to the end throw NotImplementedException, so global parameters,
        /// encrypted data, elevation, process hierarchy, event trigger and executable task data are
        /// not served from the cache.
        /// </summary>
        public IList<GlobalParameter> GetGlobalParameters()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Throws NotImplementedException; the public key passed in is not stored.
        /// </summary>
        public bool SetAgentPublicKey(string agentPublicKey)
        {
            throw new NotImplementedException();
        }

        public IList<EncryptedDataItem> GetEncryptedData(AgentDataScope scope)
        {
            throw new NotImplementedException();
        }

        public IList<WemPrivilegeMgmtSetting> GetElevationSettings()
        {
            throw new NotImplementedException();
        }

        public IList<WemPrivilegeMgmtRule> GetElevationRules()
        {
            throw new NotImplementedException();
        }

        public IList<ProcessHierarchyControlSetting> GetProcessHierarchyControlSettings()
        {
            throw new NotImplementedException();
        }

        public IList<ProcessHierarchyControlRule> GetProcessHierarchyControlRules()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Throws NotImplementedException instead of returning one result per report.
        /// </summary>
        public IList<bool> RecordOrUpdateAgentReports(IList<AgentReportData> reports, string agentHardwareId)
        {
            throw new NotImplementedException();
        }

        public IList<EventTrigger> GetEventTriggers()
        {
            throw new NotImplementedException();
        }

        public IList<EventTriggerAssociation> GetEventTriggerAssociations()
        {
            throw new NotImplementedException();
        }

        public ExecutableTask GetExecutableTaskDefinitionById(long id)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Throws NotImplementedException before building either list of the tuple.
        /// </summary>
        public Tuple<IList<ExecutableTaskSetting>, IList<ExecutableTask>> GetExecutableTaskSettings()
        {
            throw new NotImplementedException();
        }
    }
}
