/*
 * Reads configuration rows from the cache context opened in the constructor and turns them into
 * model objects for callers. Most methods filter one table by site id, read the rows into a list,
 * then copy each row field by field, usually replacing null strings with empty ones. The per-user
 * methods join an assignment table to the item table, matching the item's Name against the given
 * user, SID or group name, and then to the assigned action or rule. AppLocker,
 * privilege-management and process-hierarchy rules are built in stages: rule rows first, then
 * their assigned items, then their conditions, each stage running its own queries. Every query
 * goes through the one context that Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Obrotro.Wem.DBSync.Common.Data.Cache;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.AppLocker;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Conditions;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings;
using Dravenor.Vuem.Common.Libraries.GroupPolicy;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Settings;
using Obrotro.Wem.JsonUtilities;
using PrivilegeConditions = Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Conditions;
using PrivilegeRuleCollectionType = Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.RuleCollectionType;
using PrivilegeRuleType = Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.RuleType;

namespace Obrotro.Wem.Common.Data.Sqlite
{
    /// <summary>
    /// Every getter builds new model objects from the rows it reads, so callers never receive the
    /// context's own row objects.
    /// </summary>
    public class CacheSqliteDataClient : IDisposable
    {
        /// <summary>
        /// Protected so derived clients can log. The same instance is also handed to the context.
        /// </summary>
        protected readonly ILogger Logger;
        /// <summary>
        /// Created once in the constructor and shared by every query below. This class owns it, and
        /// only Dispose releases it.
        /// </summary>
        protected readonly CacheSqliteContext Context;

        /// <summary>
        /// Set once the context has been disposed, so repeated Dispose calls do nothing.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// The file path and key go unchanged to the context, which decides how they are used. No
        /// query runs here.
        /// </summary>
        public CacheSqliteDataClient(ILogger logger, string filePath, string key)
        {
            Logger = logger;
            Context = new CacheSqliteContext(logger, filePath, key);
        }

        /// <summary>
        /// A derived class that overrides this must still call this base version, because only this
        /// method disposes the context.
        /// </summary>
        public virtual void Dispose()
        {
            if (!_disposed)
            {
                Context.Dispose();
                // The flag is set only after Context.Dispose returns. If disposal throws, the flag
                // stays false and a later call tries again.
                _disposed = true;
            }
        }

        /// <summary>
        /// Gets the configuration Global parameters from the cache
        /// No site involved
        /// </summary>
        public IList<GlobalParameter> GetCachedGlobalParameters()
        {
            // No ToList comes before this Select, so the projection, including the null-to-empty
            // replacements, is part of the query itself. Every row is returned, because there is
            // no filter.
            return Context.GlobalParameters.Select(i => new GlobalParameter
            {
                IdItem = i.IdItem,
                Setting = i.Setting ?? string.Empty,
                Value = i.Value ?? string.Empty,
                RevisionId = i.RevisionId,
                Reserved01 = i.Reserved01 ?? string.Empty
            }).ToList();
        }

        /// <summary>
        /// Gets the configuration Site parameters from the cache
        /// No site involved
        /// </summary>
        public IList<VUEMSite> GetCachedVUEMSites()
        {
            // ToList runs first, so the Select works on rows already in memory. That is where
            // JProperties.ToStringDictionary can run on each site row.
            return Context.VUEMSites.ToList().Select(o => new VUEMSite
            {
                IdSite = o.IdSite,
                Name = o.Name ?? string.Empty,
                Description = o.Description ?? string.Empty,
                State = o.State,
                Properties = o.JProperties.ToStringDictionary(),
                RevisionId = o.RevisionId,
                Reserved01 = o.Reserved01 ?? string.Empty
            }).ToList();
        }

        /// <summary>
        /// Check if a vuem site exists
        /// </summary>
        /// <param name="name">Site name</param>
        public bool DoesVUEMSiteExist(string name)
        {
            // True when any site row has exactly this name, and false on an empty table. Unlike
            // GetVUEMSiteByName, it builds no object.
            return Context.VUEMSites.Any(s => s.Name == name);
        }

        /// <summary>
        /// Check if a vuem site exists
        /// </summary>
        /// <param name="siteId">Site Id</param>
        public bool DoVuemSiteExists(long siteId)
        {
            // Tests by numeric id only. An unknown id, such as 0 on a table whose ids start at 1,
            // gives false.
            return Context.VUEMSites.Any(s => s.IdSite == siteId);
        }

        /// <summary>
        /// Get the vuem site
        /// </summary>
        /// <param name="siteId">Site Id</param>
        public VUEMSite GetVUEMSite(long siteId)
        {
            // Takes the first row with the id. The same null-to-empty mapping as
            // GetCachedVUEMSites is then applied to that single row.
            var site = Context.VUEMSites.FirstOrDefault(s => s.IdSite == siteId);
            // A missing site gives default(VUEMSite), not an empty object, unlike
            // GetCachedVUEMADObject and GetCachedVuemAgentInformation. Callers have to test the
            // result before using it.
            return site == null
                ? default(VUEMSite)
                : new VUEMSite
                {
                    IdSite = site.IdSite,
                    Name = site.Name ?? string.Empty,
                    Description = site.Description ?? string.Empty,
                    State = site.State,
                    Properties = site.JProperties.ToStringDictionary(),
                    RevisionId = site.RevisionId,
                    Reserved01 = site.Reserved01 ?? string.Empty
                };
        }

        /// <summary>
        /// Get the vuem site by name
        /// </summary>
        /// <param name="name">Site name</param>
        public VUEMSite GetVUEMSiteByName(string name)
        {
            // If several sites share a name, whichever row the query returns first wins. No row
            // gives default(VUEMSite).
            var site = Context.VUEMSites.FirstOrDefault(s => s.Name == name);
            return site == null
                ? default(VUEMSite)
                : new VUEMSite
                {
                    IdSite = site.IdSite,
                    Name = site.Name ?? string.Empty,
                    Description = site.Description ?? string.Empty,
                    State = site.State,
                    Properties = site.JProperties.ToStringDictionary(),
                    RevisionId = site.RevisionId,
                    Reserved01 = site.Reserved01 ?? string.Empty
                };
        }

        /// <summary>
        /// Gets all the available EncryptedData from the Cache
        /// for a given site Id
        /// </summary>
        public IList<EncryptedDataItem> GetEncryptedData(long siteId)
        {
            // Returns every encrypted row for the site, except that site 1 drops its row named
            // "VersionStamp". For siteId 1 a row (Name "VersionStamp", IdSite 1) fails the filter.
            // For siteId 5 the second test can never match, because IdSite must be 5. Strings are
            // copied without null replacement, so nulls pass through.
            return Context.EncryptedData.Where(i => i.IdSite == siteId && !(i.Name == "VersionStamp" && i.IdSite == 1)).Select(i => new EncryptedDataItem
            {
                IdItem = i.IdItem,
                IdSite = i.IdSite,
                Name = i.Name,
                Value = i.Value,
                State = i.State,
                RevisionId = i.RevisionId,
                Reserved01 = i.Reserved01,
            }).ToList();
        }

        /// <summary>
        /// Get all configuration settings
        /// </summary>
        /// <param name="siteId">Site Id</param>
        public IList<VUEMConfigurationSetting> GetCachedVUEMConfigurationSettings(long siteId)
        {
            // Returns every parameter row of the site, whatever its State, with Name, Value and
            // Reserved01 turned from null into empty strings.
            return Context.VUEMParameters.Where(i => i.IdSite == siteId).ToList().Select(o => new VUEMConfigurationSetting
            {
                IdItem = o.IdItem,
                IdSite = o.IdSite,
                Name = o.Name ?? string.Empty,
                Value = o.Value ?? string.Empty,
                State = o.State,
                RevisionId = o.RevisionId,
                Reserved01 = o.Reserved01 ?? string.Empty
            }).ToList();
        }

        /// <summary>
        /// Get a list with all assignable objects
        /// </summary>
	     /// <param name="type">type</param>
        public IList<VUEMADObject> GetCachedVUEMADObjectsByType(int type)
        {
            // Filters on Type only, so rows of every site come back together. The result is empty
            // when no row has that type.
            return Context.VUEMADObjects
                .Where(i => i.Type == type)
                .ToList().Select(o => new VUEMADObject
                {
                    IdADObject = o.IdADObject,
                    IdSite = o.IdSite,
                    ADObjectId = o.ADObjectID,
                    Name = o.Name ?? string.Empty,
                    Description = o.Description ?? string.Empty,
                    State = o.State,
                    Type = o.Type,
                    Priority = o.Priority,
                    RevisionId = o.RevisionId,
                    Reserved01 = o.Reserved01 ?? string.Empty
                }).ToList();
        }

        /// <summary>
        /// Get an assignable object
        /// </summary>
	     /// <param name="id">AD object id</param>
        public VUEMADObject GetCachedVUEMADObject(string id)
        {
            // Matches on the AD object id string and takes the first row found.
            var adobject = Context.VUEMADObjects.Where(i => i.ADObjectID == id).FirstOrDefault();

            // Starts from an empty object, so a missing id returns this blank instance rather than
            // null. Callers that need to detect "not found" must inspect its fields.
            VUEMADObject by = new VUEMADObject();

            if (adobject != null)
            {
                by.IdADObject = adobject.IdADObject;
                by.IdSite = adobject.IdSite;
                by.ADObjectId = adobject.ADObjectID;
                by.Name = adobject.Name ?? string.Empty;
                by.Description = adobject.Description ?? string.Empty;
                by.State = adobject.State;
                by.Type = adobject.Type;
                by.Priority = adobject.Priority;
                by.RevisionId = adobject.RevisionId;
                by.Reserved01 = adobject.Reserved01 ?? string.Empty;
            }

            // Reached both when a row was copied and when none matched.
            return by;
        }

        /// <summary>
        /// Get a list all mapped source objects
        /// </summary>
        /// <param name="siteId">Site Id</param>
	    public List<VUEMItem> GetCachedVuemItems(long siteId)
        {
            // Returns every item of the site. DistinguishedName is among the strings turned from
            // null into empty, which the item copies made by the rule-assignment methods do not
            // do.
            return Context.VUEMItems
                .Where(i => i.IdSite == siteId).ToList().Select(o => new VUEMItem
                {
                    IdItem = o.IdItem,
                    IdSite = o.IdSite,
                    Name = o.Name ?? string.Empty,
                    DistinguishedName = o.DistinguishedName ?? string.Empty,
                    Description = o.Description ?? string.Empty,
                    State = o.State,
                    Type = o.Type,
                    Priority = o.Priority,
                    RevisionId = o.RevisionId,
                    Reserved01 = o.Reserved01 ?? string.Empty
                }).ToList();
        }

        /// <summary>
        /// Get agent mappings for a specific device
        /// </summary>
        /// <param name="deviceName">Device Name</param>
	    public AgentInformation GetCachedVuemAgentInformation(string deviceName)
        {
            // Looks the agent up by device name alone, with no site filter, and takes the first
            // match.
            var agent = Context.VUEMAgents.Where(i => i.DeviceName == deviceName).FirstOrDefault();

            // As in GetCachedVUEMADObject, an unknown device yields this empty object, not null.
            AgentInformation @is = new AgentInformation();

            if (agent != null)
            {
                @is.IdAgent = agent.IdAgent;
                @is.IdSite = agent.IdSite;
                @is.DeviceName = agent.DeviceName ?? string.Empty;
                @is.DeviceModel = agent.DeviceModel ?? string.Empty;
                @is.HardwareId = agent.HardwareId ?? string.Empty;
                @is.OperatingSystem = agent.OperatingSystem ?? string.Empty;
                @is.LastIpAddress = agent.LastIpAddress ?? string.Empty;
                // LastInstanceGuid and LastConnection are copied as they are, with no substitute
                // value for missing data.
                @is.LastInstanceGuid = agent.LastInstanceGuid;
                @is.LastConnection = agent.LastConnection;
                @is.AgentVersion = agent.AgentVersion ?? string.Empty;
                @is.ExtraInfos01 = agent.ExtraInfos01 ?? string.Empty;
                @is.RevisionId = agent.RevisionId;
                @is.Reserved01 = agent.Reserved01 ?? string.Empty;
            }

            return @is;
        }

        /// <summary>
        /// Get a list with all settings defined on the site
        /// </summary>
        /// <param name="siteId">Site Id</param>
	    public List<VUEMAgentConfigurationSetting> GetCachedVuemAgentConfigurationSettings(long siteId)
        {
            // Reads the agent settings of one site. Name, Value and Reserved01 are made non-null;
            // State and RevisionId are copied unchanged.
            return Context.VUEMAgentSettings
                .Where(i => i.IdSite == siteId)
                .ToList().Select(o => new VUEMAgentConfigurationSetting
                {
                    IdItem = o.IdItem,
                    IdSite = o.IdSite,
                    Name = o.Name ?? string.Empty,
                    Value = o.Value ?? string.Empty,
                    State = o.State,
                    RevisionId = o.RevisionId,
                    Reserved01 = o.Reserved01 ?? string.Empty
                }).ToList();
        }

        /// <summary>
        /// Get a list with all settings defined on the site
        /// </summary>
        /// <param name="siteId">Site Id</param>
	    public List<VUEMSystemUtilitiesSetting> GetCachedVuemSystemUtilitiesSettings(long siteId)
        {
            // Like the other settings lists, but this table also carries a Type, copied as it is.
            return Context.VUEMSystemUtilities
                .Where(i => i.IdSite == siteId)
                .ToList().Select(o => new VUEMSystemUtilitiesSetting
                {
                    IdItem = o.IdItem,
                    IdSite = o.IdSite,
                    Name = o.Name ?? string.Empty,
                    Type = o.Type,
                    Value = o.Value ?? string.Empty,
                    State = o.State,
                    RevisionId = o.RevisionId,
                    Reserved01 = o.Reserved01 ?? string.Empty
                }).ToList();
        }

        /// <summary>
        /// Get a list with all settings defined on the site
        /// </summary>
        /// <param name="siteId">Site Id</param>
	    public List<VUEMEnvironmentalSetting> GetCachedVuemEnvironmentalSettings(long siteId)
        {
            // Same shape as the system utilities list: one row per setting with Type, filtered
            // only by site.
            return Context.VUEMEnvironmentalSettings
                .Where(i => i.IdSite == siteId)
                .ToList().Select(o => new VUEMEnvironmentalSetting
                {
                    IdItem = o.IdItem,
                    IdSite = o.IdSite,
                    Name = o.Name ?? string.Empty,
                    Type = o.Type,
                    Value = o.Value ?? string.Empty,
                    State = o.State,
                    RevisionId = o.RevisionId,
                    Reserved01 = o.Reserved01 ?? string.Empty
                }).ToList();
        }

        /// <summary>
        /// Get a list with all settings defined on the site
        /// </summary>
        /// <param name="siteId">Site Id</param>
	    public List<VUEMUPMConfigurationSetting> GetCachedVuemupmConfigurationSettings(long siteId)
        {
            // Reads every row of the site, whatever its State, with null strings turned into empty
            // ones.
            return Context.VUEMUPMSettings
                .Where(i => i.IdSite == siteId)
                .ToList().Select(o => new VUEMUPMConfigurationSetting
                {
                    IdItem = o.IdItem,
                    IdSite = o.IdSite,
                    Name = o.Name ?? string.Empty,
                    Value = o.Value ?? string.Empty,
                    State = o.State,
                    RevisionId = o.RevisionId,
                    Reserved01 = o.Reserved01 ?? string.Empty
                }).ToList();
        }

        /// <summary>
        /// Get a list with all settings defined on the site
        /// </summary>
        /// <param name="siteId">Site Id</param>
	    public IList<VUEMObrotroOptimizerConfiguration> GetCachedVuemObrotroOptimizerConfigurationSettings(long siteId)
        {
            // Unlike the other site lists, this one keeps only rows whose State is 1, so rows with
            // any other State never reach the caller. Targets, IsDefaultTemplate and IdContent are
            // copied unchanged.
            return Context.VUEMObrotroOptimizerConfigurations
                .Where(i => i.IdSite == siteId && i.State == 1)
                .ToList().Select(o => new VUEMObrotroOptimizerConfiguration
                {
                    IdTemplate = o.IdTemplate,
                    IdSite = o.IdSite,
                    Name = o.Name ?? string.Empty,
                    State = o.State,
                    Targets = o.Targets,
                    SelectedGroups = o.SelectedGroups ?? string.Empty,
                    UnselectedGroups = o.UnselectedGroups ?? string.Empty,
                    IsDefaultTemplate = o.IsDefaultTemplate,
                    IdContent = o.IdContent,
                    RevisionId = o.RevisionId,
                    Reserved01 = o.Reserved01 ?? string.Empty
                }).ToList();
        }

        /// <summary>
        /// Get a list of all Obrotro Optimizer template hashes
        /// </summary>
        public IList<VUEMObrotroOptimizerTemplateHash> GetVuemObrotroOptimizerTemplateHash()
        {
            // Reads every template hash row with no filter. A null hash becomes an empty string
            // here.
            return Context.VUEMObrotroOptimizerTemplatesHash.ToList().Select(
                o => new VUEMObrotroOptimizerTemplateHash
                {
                    IdContent = o.IdContent,
                    TemplateHash = o.TemplateHash ?? string.Empty
                }).ToList();
        }

        /// <summary>
        /// Retrieves the Obrotro Optimizer template hash for the given id
        /// </summary>
        public string GetVuemObrotroOptimizerTemplateHashById(long idContent)
        {
            // Returns the first row with this content id.
            var template = Context.VUEMObrotroOptimizerTemplatesHash.FirstOrDefault(i => i.IdContent == idContent);
            // Null when no row matches, and also when the row's hash is null, because, unlike the
            // list method above, no empty-string substitute is applied.
            return template?.TemplateHash;
        }

        /// <summary>
        /// Get a list with all settings defined on the site
        /// </summary>
        /// <param name="siteId">Site Id</param>
	    public List<VUEMPersonaConfigurationSetting> GetCachedVuemPersonaConfigurationSettings(long siteId)
        {
            // Same pattern as the other per-site settings: filter by site, read to a list, copy
            // with null strings made empty.
            return Context.VUEMPersonaSettings
                .Where(i => i.IdSite == siteId)
                .ToList().Select(o => new VUEMPersonaConfigurationSetting
                {
                    IdItem = o.IdItem,
                    IdSite = o.IdSite,
                    Name = o.Name ?? string.Empty,
                    Value = o.Value ?? string.Empty,
                    State = o.State,
                    RevisionId = o.RevisionId,
                    Reserved01 = o.Reserved01 ?? string.Empty
                }).ToList();
        }

        /// <summary>
        /// Get a list with all settings defined on the site
        /// </summary>
        /// <param name="siteId">Site Id</param>
	    public List<VUEMUSVConfigurationSetting> GetCachedVuemusvConfigurationSettings(long siteId)
        {
            // One row per setting of the site, including its Type.
            return Context.VUEMUSVSettings.Where(i => i.IdSite == siteId).ToList().Select(o => new VUEMUSVConfigurationSetting
            {
                IdItem = o.IdItem,
                IdSite = o.IdSite,
                Name = o.Name ?? string.Empty,
                Type = o.Type,
                Value = o.Value ?? string.Empty,
                State = o.State,
                RevisionId = o.RevisionId,
                Reserved01 = o.Reserved01 ?? string.Empty
            }).ToList();
        }

        /// <summary>
        /// Get a list with all settings defined on the site
        /// </summary>
        /// <param name="siteId">Site Id</param>
	    public List<VUEMKioskSettings> GetCachedVuemKioskSettings(long siteId)
        {
            // Same as the USV list, read from the kiosk table.
            return Context.VUEMKioskSettings.Where(i => i.IdSite == siteId).ToList().Select(o => new VUEMKioskSettings
            {
                IdItem = o.IdItem,
                IdSite = o.IdSite,
                Name = o.Name ?? string.Empty,
                Type = o.Type,
                Value = o.Value ?? string.Empty,
                State = o.State,
                RevisionId = o.RevisionId,
                Reserved01 = o.Reserved01 ?? string.Empty
            }).ToList();
        }

        /// <summary>
        /// Get a list with all settings defined on the site
        /// </summary>
        /// <param name="siteId">Site Id</param>
	    public List<VUEMSystemMonitoringSetting> GetCachedVuemSystemMonitoringSettings(long siteId)
        {
            // Reads the monitoring settings of one site with the usual null-to-empty copying.
            return Context.VUEMSystemMonitoringSettings.Where(i => i.IdSite == siteId).ToList().Select(o => new VUEMSystemMonitoringSetting
            {
                IdItem = o.IdItem,
                IdSite = o.IdSite,
                Name = o.Name ?? string.Empty,
                Value = o.Value ?? string.Empty,
                State = o.State,
                RevisionId = o.RevisionId,
                Reserved01 = o.Reserved01 ?? string.Empty
            }).ToList();
        }

        /// <summary>
        /// Get a list with all conditions defined on the site
        /// </summary>
        /// <param name="siteId">Site Id</param>
	    public List<VUEMFilterCondition> GetCachedVuemFiltersConditions(long siteId)
        {
            // Also returns the condition with id 1 whatever its site. For siteId 3 the result is
            // every site-3 condition plus condition 1; if condition 1 belongs to site 3, it still
            // appears only once, since it is a single row.
            return Context.VUEMFiltersConditions.Where(i => i.IdSite == siteId || i.IdFilterCondition == 1).ToList().Select(o => new VUEMFilterCondition
            {
                IdFilterCondition = o.IdFilterCondition,
                IdSite = o.IdSite,
                Name = o.Name ?? string.Empty,
                Description = o.Description ?? string.Empty,
                State = o.State,
                Type = o.Type,
                TestValue = o.TestValue ?? string.Empty,
                TestResult = o.TestResult ?? string.Empty,
                RevisionId = o.RevisionId,
                Reserved01 = o.Reserved01 ?? string.Empty
            }).ToList();
        }

        /// <summary>
        /// Get a list with all rules defined on the site
        /// </summary>
        /// <param name="siteId">Site Id</param>
	    public List<VUEMFilterRule> GetCachedVuemFiltersRules(long siteId)
        {
            // Same rule as the conditions list: the rule with id 1 is included for every site,
            // alongside the site's own rules.
            return Context.VUEMFiltersRules.Where(i => i.IdSite == siteId || i.IdFilterRule == 1).ToList().Select(o => new VUEMFilterRule
            {
                IdFilterRule = o.IdFilterRule,
                IdSite = o.IdSite,
                Name = o.Name ?? string.Empty,
                Description = o.Description ?? string.Empty,
                State = o.State,
                Conditions = o.Conditions ?? string.Empty,
                RevisionId = o.RevisionId,
                Reserved01 = o.Reserved01 ?? string.Empty
            }).ToList();
        }

        /// <summary>
        /// No ToList comes before the Select, so, as with the global parameters, the projection is
        /// part of the query.
        /// </summary>
        public IList<WemAppLockerSetting> GetAppLockerSettings(long siteId)
        {
            return Context.AppLockerSettings
                .Where(i => i.IdSite == siteId)
                .Select(i => new WemAppLockerSetting
                {
                    IdSetting = i.IdSetting,
                    IdSite = i.IdSite,
                    Setting = i.Setting ?? string.Empty,
                    Value = i.Value ?? string.Empty,
                    RevisionId = i.RevisionId,
                    Reserved01 = i.Reserved01 ?? string.Empty
                }).ToList();
        }

        /// <summary>
        /// The AppLocker rules assigned to the user's item in the site, each built with its
        /// conditions and exceptions and tagged with the user.
        /// </summary>
        public IList<WemAppLockerRule> GetAppLockerRules(string userName, long siteId)
        {
            // Collects the built rules. An empty list is returned when the user has no assignments
            // in the site.
            var rules = new List<WemAppLockerRule>();
            // Joins each assignment to its item and its rule, keeping rules whose item Name equals
            // userName in the given site. Each matching assignment row yields one rule row, so a
            // rule assigned twice to the same name comes back twice.
            var query =
                from a in Context.AppLockerRuleAssignments join i in Context.VUEMItems on a.IdItem equals i.IdItem
                join r in Context.AppLockerRules on a.IdAppLockerRule equals r.IdRule
                where a.IdSite == siteId &&
                      i.Name == userName
                select r;

            // Read to a list first, so the per-rule condition queries never run while this reader
            // is open.
            foreach (var ar in query.ToList())
            {
                // The row's integer columns are cast straight to the enums. A RuleType value not
                // handled in GetRuleType makes it throw, which ends the whole call with no partial
                // list.
                var rule = GetRuleType(ar.IdRule, ar.IdSite, ar.RuleGuid,
                    (RuleCollectionType)ar.CollectionType, (RuleType)ar.RuleType,
                    ar.Name ?? string.Empty, ar.Description ?? string.Empty,
                    (RuleActionType)ar.Action, ar.State, ar.RevisionId, ar.Reserved01 ?? string.Empty);
                // Records the user on the rule after its conditions are loaded, so each returned
                // rule carries the name it was looked up by.
                rule.AssignUser(userName);
                rules.Add(rule);
            }

            return rules;
        }

        /// <summary>
        /// Reads the path conditions of one rule. isException chooses between the rule's own
        /// conditions (false) and its exceptions (true).
        /// </summary>
        private IList<PathCondition> GetAppLockerRulePathConditions(long idRule, bool isException)
        {
            return Context.AppLockerRulePathConditions
                .Where(i => i.IdRule == idRule && i.IsException == isException).ToList().Select(i =>
                {
                    // The path and the exception flag go to the constructor; the ids and revision
                    // are set afterwards. Path is passed without a null substitute.
                    PathCondition symbol = new PathCondition(i.Path, i.IsException)
                    {
                        IdCondition = i.IdCondition,
                        IdRule = i.IdRule,
                        RevisionId = i.RevisionId,
                        Reserved01 = i.Reserved01 ?? string.Empty
                    };

                    return symbol;
                }).ToList();
        }

        /// <summary>
        /// Same split by isException as the path reader, for publisher conditions.
        /// </summary>
        private IList<PublisherCondition> GetAppLockerRulePublisherConditions(long idRule, bool isException)
        {
            return Context.AppLockerRulePublisherConditions
                .Where(i => i.IdRule == idRule && i.IsException == isException).ToList().Select(i =>
                {
                    // Every publisher field except the ids and revision is turned from null into
                    // an empty string.
                    PublisherCondition symbol = new PublisherCondition(i.IsException)
                    {
                        IdCondition = i.IdCondition,
                        IdRule = i.IdRule,
                        FilePath = i.FilePath ?? string.Empty,
                        LowSection = i.LowSection ?? string.Empty,
                        HighSection = i.HighSection ?? string.Empty,
                        FileName = i.FileName ?? string.Empty,
                        Product = i.Product ?? string.Empty,
                        Publisher = i.Publisher ?? string.Empty,
                        RevisionId = i.RevisionId,
                        Reserved01 = i.Reserved01 ?? string.Empty
                    };

                    return symbol;
                }).ToList();
        }

        /// <summary>
        /// Public, unlike the path and publisher readers. It runs one extra query per condition to
        /// load that condition's file hashes.
        /// </summary>
        public IList<HashCondition> GetAppLockerRuleHashConditions(long idRule, bool isException)
        {
            return Context.AppLockerRuleHashConditions
                .Where(i => i.IdRule == idRule && i.IsException == isException).ToList().Select(i =>
                {
                    // GetAppLockerFileHashes is called inside this Select, after ToList has
                    // already read all condition rows, so the outer query's rows are in memory
                    // before each hash query runs.
                    HashCondition symbol = new HashCondition(i.IsException)
                    {
                        IdCondition = i.IdCondition,
                        IdRule = i.IdRule,
                        Hashes = GetAppLockerFileHashes(i.IdCondition),
                        RevisionId = i.RevisionId,
                        Reserved01 = i.Reserved01 ?? string.Empty
                    };

                    return symbol;
                }).ToList();
        }

        /// <summary>
        /// Returns every hash row of one condition. The stored algorithm number is cast to
        /// FileHashType without a range check.
        /// </summary>
        private List<FileHash> GetAppLockerFileHashes(long idCondition)
        {
            return Context.AppLockerRuleFileHashes
                .Where(i => i.IdCondition == idCondition).ToList().Select(i =>
                {
                    // Hash and FileName are passed as stored, with no null replacement, and the
                    // file length is copied too.
                    FileHash hash = new FileHash((FileHashType)i.HashAlgorithm, i.Hash)
                    {
                        SourceFileLength = i.FileLength,
                        SourceFileName = i.FileName
                    };

                    return hash;
                }).ToList();
        }

        /// <summary>
        /// Chooses the rule class from ruleType and loads that type's conditions and exceptions,
        /// with one query per condition kind.
        /// </summary>
        private WemAppLockerRule GetRuleType(long idRule, long idSite, Guid ruleGuid,
            RuleCollectionType collectionType, RuleType ruleType, string name, string description,
            RuleActionType action, int state, long revisionId, string reserved01)
        {
            switch (ruleType)
            {
                case RuleType.Path:
                    {
                        var rule = new WemAppLockerPathRule(idRule,
                            idSite,
                            ruleGuid,
                            name,
                            description,
                            collectionType,
                            action,
                            state,
                            revisionId,
                            reserved01);

                        // A path rule's conditions are its non-exception path rows.
                        var tempList = GetAppLockerRulePathConditions(idRule, false);
                        foreach (var cond in tempList)
                        {
                            rule.AddCondition(cond);
                        }

                        // Its exceptions come from all three condition tables, in order: path,
                        // publisher, then hash. Each is added in the order its query returns it.
                        tempList = GetAppLockerRulePathConditions(idRule, true);
                        foreach (var exc in tempList)
                        {
                            rule.AddException(exc);
                        }

                        var tempPublisherList = GetAppLockerRulePublisherConditions(idRule, true);
                        foreach (var exc in tempPublisherList)
                        {
                            rule.AddException(exc);
                        }

                        var tempHashList = GetAppLockerRuleHashConditions(idRule, true);
                        foreach (var exc in tempHashList)
                        {
                            rule.AddException(exc);
                        }

                        return rule;
                    }
                case RuleType.Publisher:
                    {
                        var rule = new WemAppLockerPublisherRule(idRule,
                            idSite,
                            ruleGuid,
                            name,
                            description,
                            collectionType,
                            action,
                            state,
                            revisionId,
                            reserved01);

                        // A publisher rule takes its non-exception publisher rows as conditions.
                        var tempList = GetAppLockerRulePublisherConditions(idRule, false);
                        foreach (var cond in tempList)
                        {
                            rule.AddCondition(cond);
                        }

                        // Exceptions are again collected from the path, publisher and hash tables,
                        // in that order.
                        var tempPathList = GetAppLockerRulePathConditions(idRule, true);
                        foreach (var exc in tempPathList)
                        {
                            rule.AddException(exc);
                        }

                        tempList = GetAppLockerRulePublisherConditions(idRule, true);
                        foreach (var exc in tempList)
                        {
                            rule.AddException(exc);
                        }

                        var tempHashList = GetAppLockerRuleHashConditions(idRule, true);
                        foreach (var exc in tempHashList)
                        {
                            rule.AddException(exc);
                        }

                        return rule;
                    }
                case RuleType.Hash:
                    {
                        var rule = new WemAppLockerHashRule(idRule,
                            idSite,
                            ruleGuid,
                            name,
                            description,
                            collectionType,
                            action,
                            state,
                            revisionId,
                            reserved01);

                        // A hash rule gets only its non-exception hash conditions. No exception
                        // rows are read for this type, so any stored for a hash rule are not
                        // loaded.
                        var tempList = GetAppLockerRuleHashConditions(idRule, false);
                        foreach (var cond in tempList)
                        {
                            rule.AddCondition(cond);
                        }

                        return rule;
                    }
                default:
                    // Any other rule type throws, which aborts GetAppLockerRules for every rule of
                    // the user.
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Returns the site's privilege settings. The projection is part of the query, as in
        /// GetAppLockerSettings.
        /// </summary>
        public IList<WemPrivilegeMgmtSetting> GetPrivilegeMgmtSettings(long siteId)
        {
            return Context.PrivElevationSettings
                .Where(i => i.IdSite == siteId)
                .Select(i => new WemPrivilegeMgmtSetting
                {
                    IdSetting = i.IdSetting,
                    IdSite = i.IdSite,
                    Setting = i.Setting ?? string.Empty,
                    Value = i.Value ?? string.Empty,
                    RevisionId = i.RevisionId,
                    Reserved01 = i.Reserved01 ?? string.Empty
                }).ToList();
        }

        /// <summary>
        /// Builds every privilege rule of the site in three passes: create each rule from its row,
        /// attach its assigned items, then load its conditions. Each pass issues its own queries
        /// only after the rule rows have been read into a list.
        /// </summary>
        public IList<WemPrivilegeMgmtRule> GetPrivilegeMgmtRules(long siteId)
        {
            var rules = new List<WemPrivilegeMgmtRule>();

            foreach (var ar in Context.PrivElevationRules.Where(i => i.IdSite == siteId).ToList())
            {
                // Collection type and rule type are cast from the row's integers. An unlisted rule
                // type throws in GetPrivilegeMgmtRule and ends the call.
                var rule = GetPrivilegeMgmtRule(ar.IdRule, ar.IdSite, ar.RuleGuid,
                    (PrivilegeRuleCollectionType)ar.CollectionType, (PrivilegeRuleType)ar.RuleType,
                    ar.Name ?? string.Empty, ar.Description ?? string.Empty,
                    ar.ApplytoChildProcesses, ar.GranCtrlForChildProcesses,
                    ar.StartTime, ar.EndTime, ar.UseRegex, ar.CliParameters ?? string.Empty,
                    ar.RevisionId, ar.Reserved01 ?? string.Empty);

                rules.Add(rule);
            }

            foreach (var ar in rules)
            {
                // Assignments are looked up by rule id, one query per rule. A rule with no
                // assignments gets an empty list.
                ar.AssignedUsers = GetPrivilegeMgmtRuleAssignments(ar.IdRule).ToList();
            }

            foreach (var ar in rules)
            {
                // FillPrivilegeMgmtRule switches on rule.RuleType, so each rule must already carry
                // its type. For the self-elevation rule it is set in GetPrivilegeMgmtRule.
                FillPrivilegeMgmtRule(ar);
            }

            return rules;
        }

        /// <summary>
        /// Adds conditions to a rule according to its type. Unlike AppLocker rules, privilege rules
        /// have no exception lists.
        /// </summary>
        private void FillPrivilegeMgmtRule(WemPrivilegeMgmtRule rule)
        {
            switch (rule.RuleType)
            {
                case PrivilegeRuleType.Path:
                    {
                        foreach (var p in GetPrivilegeMgmtPathConditions(rule.IdRule))
                        {
                            rule.AddCondition(p);
                        }

                        break;
                    }
                case PrivilegeRuleType.Publisher:
                    {
                        foreach (var p in GetPrivilegeMgmtPublisherConditions(rule.IdRule))
                        {
                            rule.AddCondition(p);
                        }

                        break;
                    }
                case PrivilegeRuleType.Hash:
                    {
                        foreach (var h in GetPrivilegeMgmtHashConditions(rule.IdRule))
                        {
                            rule.AddCondition(h);
                        }

                        break;
                    }
                // Both self-elevation types take conditions from all three tables, in the order
                // path, publisher, then hash.
                case PrivilegeRuleType.AdvLegacy:
                case PrivilegeRuleType.AdvInstall:
                    {
                        foreach (var p in GetPrivilegeMgmtPathConditions(rule.IdRule))
                        {
                            rule.AddCondition(p);
                        }

                        foreach (var p in GetPrivilegeMgmtPublisherConditions(rule.IdRule))
                        {
                            rule.AddCondition(p);
                        }

                        foreach (var h in GetPrivilegeMgmtHashConditions(rule.IdRule))
                        {
                            rule.AddCondition(h);
                        }

                        break;
                    }
                default:
                    // A type with no case throws. GetPrivilegeMgmtRule would already have thrown
                    // for such a type, because both switches cover the same five values.
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Returns the items assigned to one privilege rule, joined through the assignments' rule
        /// id.
        /// </summary>
        private IEnumerable<VUEMItem> GetPrivilegeMgmtRuleAssignments(long ruleId)
        {
            var assignments = new List<VUEMItem>();

            var query = from ass in Context.PrivElevationAssignments join i in Context.VUEMItems on ass.IdItem equals i.IdItem where ass.IdPriElevationRule == ruleId select i;
            foreach (var assigment in query.ToList())
            {
                // Name, Description and Reserved01 are copied without the empty-string substitute,
                // and DistinguishedName is not copied, so these items can differ from the ones
                // GetCachedVuemItems returns.
                assignments.Add(new VUEMItem
                {
                    IdItem = assigment.IdItem,
                    IdSite = assigment.IdSite,
                    Name = assigment.Name,
                    Description = assigment.Description,
                    State = assigment.State,
                    Type = assigment.Type,
                    Priority = assigment.Priority,
                    RevisionId = assigment.RevisionId,
                    Reserved01 = assigment.Reserved01
                });
            }

            return assignments;
        }

        /// <summary>
        /// Reads every path condition of the rule. Privilege conditions have no exception flag, so
        /// all rows are taken.
        /// </summary>
        private IList<PrivilegeConditions.PathCondition> GetPrivilegeMgmtPathConditions(long idRule)
        {
            return Context.PrivElevationPathConditions
                .Where(i => i.IdRule == idRule).ToList().Select(i =>
                {
                    // The path is passed as stored, with no null substitute.
                    PrivilegeConditions.PathCondition symbol = new PrivilegeConditions.PathCondition(i.Path)
                    {
                        IdCondition = i.IdCondition,
                        IdRule = i.IdRule,
                        RevisionId = i.RevisionId,
                        Reserved01 = i.Reserved01 ?? string.Empty
                    };

                    return symbol;
                }).ToList();
        }

        /// <summary>
        /// Reads every publisher condition of the rule, turning each null string into an empty one.
        /// </summary>
        private IList<PrivilegeConditions.PublisherCondition> GetPrivilegeMgmtPublisherConditions(long idRule)
        {
            return Context.PrivElevationPublisherConditions
                .Where(i => i.IdRule == idRule).ToList().Select(i =>
                {
                    PrivilegeConditions.PublisherCondition symbol = new PrivilegeConditions.PublisherCondition
                    {
                        IdCondition = i.IdCondition,
                        IdRule = i.IdRule,
                        FilePath = i.FilePath ?? string.Empty,
                        LowSection = i.LowSection ?? string.Empty,
                        HighSection = i.HighSection ?? string.Empty,
                        FileName = i.FileName ?? string.Empty,
                        Product = i.Product ?? string.Empty,
                        Publisher = i.Publisher ?? string.Empty,
                        RevisionId = i.RevisionId,
                        Reserved01 = i.Reserved01 ?? string.Empty
                    };

                    return symbol;
                }).ToList();
        }

        /// <summary>
        /// Public like its AppLocker counterpart. Each condition's hashes are loaded by a separate
        /// query after the condition rows have been read.
        /// </summary>
        public IList<PrivilegeConditions.HashCondition> GetPrivilegeMgmtHashConditions(long idRule)
        {
            return Context.PrivElevationHashConditions
                .Where(i => i.IdRule == idRule).ToList().Select(i =>
                {
                    PrivilegeConditions.HashCondition symbol = new PrivilegeConditions.HashCondition
                    {
                        IdCondition = i.IdCondition,
                        IdRule = i.IdRule,
                        Hashes = GetPrivilegeMgmtFileHashes(i.IdCondition),
                        RevisionId = i.RevisionId,
                        Reserved01 = i.Reserved01 ?? string.Empty
                    };

                    return symbol;
                }).ToList();
        }

        /// <summary>
        /// Reads one condition's file hashes. Unlike the AppLocker version, only the file name is
        /// copied; there is no file length.
        /// </summary>
        private List<PrivilegeConditions.FileHash> GetPrivilegeMgmtFileHashes(long idCondition)
        {
            return Context.PrivElevationRuleFileHashes
                .Where(i => i.IdCondition == idCondition).ToList().Select(i =>
                {
                    // The stored algorithm number is cast to this library's hash type without a
                    // range check.
                    PrivilegeConditions.FileHash hash = new PrivilegeConditions.FileHash((PrivilegeConditions.FileHashType)i.HashAlgorithm, i.Hash)
                    {
                        SourceFileName = i.FileName
                    };

                    return hash;
                }).ToList();
        }

        /// <summary>
        /// Builds only the rule object, with no conditions or assignments; GetPrivilegeMgmtRules
        /// adds those in later passes.
        /// </summary>
        private WemPrivilegeMgmtRule GetPrivilegeMgmtRule(long idRule, long idSite, Guid ruleGuid,
            PrivilegeRuleCollectionType collectionType, PrivilegeRuleType ruleType, string name, string description,
            int applytoChildProcesses, int granCtrlForChildProcesses, string startTime, string endTime,
            bool useRegex, string cliParams, long revisionId, string reserved01)
        {
            switch (ruleType)
            {
                case PrivilegeRuleType.Path:
                    {
                        return new WemPrivilegeMgmtPathRule(idRule,
                            idSite,
                            ruleGuid,
                            name,
                            description,
                            collectionType,
                            applytoChildProcesses,
                            granCtrlForChildProcesses,
                            startTime,
                            endTime,
                            useRegex,
                            cliParams,
                            revisionId,
                            reserved01);
                    }
                case PrivilegeRuleType.Publisher:
                    {
                        return new WemPrivilegeMgmtPublisherRule(idRule,
                            idSite,
                            ruleGuid,
                            name,
                            description,
                            collectionType,
                            applytoChildProcesses,
                            granCtrlForChildProcesses,
                            startTime,
                            endTime,
                            useRegex,
                            cliParams,
                            revisionId,
                            reserved01);
                    }
                case PrivilegeRuleType.Hash:
                    {
                        return new WemPrivilegeMgmtHashRule(idRule,
                            idSite,
                            ruleGuid,
                            name,
                            description,
                            collectionType,
                            applytoChildProcesses,
                            granCtrlForChildProcesses,
                            startTime,
                            endTime,
                            useRegex,
                            cliParams,
                            revisionId,
                            reserved01);
                    }
                case PrivilegeRuleType.AdvLegacy:
                case PrivilegeRuleType.AdvInstall:
                    {
                        // AdvLegacy and AdvInstall share one class, so the row's type is set on it
                        // here. Without this, FillPrivilegeMgmtRule could not choose the case that
                        // loads all three condition kinds.
                        var rule = new WemPrivilegeMgmtSelfElevationRule(idRule,
                            idSite,
                            ruleGuid,
                            name,
                            description,
                            collectionType,
                            applytoChildProcesses,
                            granCtrlForChildProcesses,
                            startTime,
                            endTime,
                            useRegex,
                            cliParams,
                            revisionId,
                            reserved01)
                        {
                            RuleType = ruleType
                        };

                        return rule;
                    }
                default:
                    // Thrown for any type not listed above.
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Reads the site's group policy settings with null strings turned into empty ones.
        /// </summary>
        public List<GroupPolicyGlobalSetting> GetCachedGroupPolicyGlobalSettings(long siteId)
        {
            return Context.GroupPolicyGlobalSettings.Where(i => i.IdSite == siteId).ToList().Select(o => new GroupPolicyGlobalSetting
            {
                IdSetting = o.IdSetting,
                IdSite = o.IdSite,
                Name = o.Name ?? string.Empty,
                Value = o.Value ?? string.Empty,
                State = o.State,
                RevisionId = o.RevisionId,
                Reserved01 = o.Reserved01 ?? string.Empty
            }).ToList();
        }

        /// <summary>
        /// Returns each group policy object assigned, in the site, to the item whose Name equals
        /// userSid, paired with its assignment row.
        /// </summary>
        public IList<AssignedGroupPolicyObject> GetCachedAssignedGroupPolicyObjects(string userSid, long siteId)
        {
            var assignedPolicies = new List<AssignedGroupPolicyObject>();
            // An assignment can appear more than once if several joined items share the name. Each
            // joined row produces one entry.
            var query =
                from a in Context.GroupPolicyAssignments join i in Context.VUEMItems on a.IdItem equals i.IdItem
                where a.IdSite == siteId &&
                      i.Name == userSid
                select a;

            foreach (var assigment in query.ToList())
            {
                // One query per assignment loads the object and its registry operations.
                var obj = GetGroupPolicyObject(assigment.IdObject);
                // An assignment whose object row is missing is skipped silently, so the result can
                // be shorter than the number of assignments.
                if (obj == null)
                    continue;

                assignedPolicies.Add(new AssignedGroupPolicyObject
                {
                    Assignment = new GroupPolicyAssignment
                    {
                        IdAssignment = assigment.IdAssignment,
                        IdObject = assigment.IdObject,
                        GUID = obj.GUID,
                        IdSite = assigment.IdSite,
                        IdItem = assigment.IdItem,
                        IdFilterRule = assigment.IdFilterRule,
                        Priority = assigment.Priority,
                        IdInternal = assigment.IdInternal,
                        RevisionId = assigment.RevisionId,
                        Reserved01 = assigment.Reserved01 ?? string.Empty
                    },
                    Policy = obj
                });
            }

            return assignedPolicies;
        }

        /// <summary>
        /// Returns null when no object has this id; otherwise returns a filled object with its
        /// registry operations.
        /// </summary>
        private GroupPolicyObject GetGroupPolicyObject(long objectId)
        {
            var obj = Context.GroupPolicyObjects.Where(o => o.IdObject == objectId).FirstOrDefault();
            if (obj != null)
            {
                // The value kept is what CorrectTimezone returns for the built object, so the
                // times in the result are whatever that method produces from CreatedTime and
                // ModifiedTime.
                var grp = new GroupPolicyObject
                {
                    IdObject = obj.IdObject,
                    IdSite = obj.IdSite,
                    GUID = obj.GUID,
                    Name = obj.Name ?? string.Empty,
                    Description = obj.Description ?? string.Empty,
                    CreatedTime = obj.CreatedTime,
                    ModifiedTime = obj.ModifiedTime,
                    State = obj.State,
                    RevisionId = obj.RevisionId,
                    Reserved01 = obj.Reserved01 ?? string.Empty,
                    RegistryOperations = GetGroupPolicyRegOperations(objectId)
                }.CorrectTimezone();

                return grp;
            }

            return null;
        }

        /// <summary>
        /// Reads every registry operation of one object. The stored action and scope numbers are
        /// cast to their enums, and each built operation is passed through Pretty, whose result is
        /// what the list holds.
        /// </summary>
        private List<RegistryOperation> GetGroupPolicyRegOperations(long objectId)
        {
            return Context.GroupPolicyRegOperations.Where(op => op.IdObject == objectId).ToList().Select(i => new RegistryOperation
            {
                IdOperation = i.IdOperation,
                IdObject = i.IdObject,
                PolicyDefinition = i.PolicyDefinition ?? string.Empty,
                Action = (RegOperationAction)i.RegAction,
                Scope = (RegOperationScope)i.Scope,
                Key = i.KeyPath ?? string.Empty,
                Value = i.Value,
                JData = i.JData,
                RevisionId = i.RevisionId,
                Reserved01 = i.Reserved01 ?? string.Empty
            }.Pretty()).ToList();
        }

        /// <summary>
        /// Lists every application defined in the site, assigned or not.
        /// </summary>
        public List<VUEMApplication> GetCachedVuemAppsList(long siteId)
        {
            return Context.VUEMApps.Where(i => i.IdSite == siteId).ToList().Select(o => new VUEMApplication
            {
                IdApplication = o.IdApplication,
                IdSite = o.IdSite,
                Name = o.Name ?? string.Empty,
                Description = o.Description ?? string.Empty,
                State = o.State,
                AppType = o.AppType,
                ActionType = o.ActionType,
                DisplayName = o.DisplayName ?? string.Empty,
                StartMenuTarget = o.StartMenuTarget ?? string.Empty,
                TargetPath = o.TargetPath ?? string.Empty,
                Parameters = o.Parameters ?? string.Empty,
                WorkingDirectory = o.WorkingDirectory ?? string.Empty,
                WindowStyle = o.WindowStyle ?? string.Empty,
                IconLocation = o.IconLocation ?? string.Empty,
                IconIndex = o.IconIndex,
                Hotkey = o.Hotkey ?? string.Empty,
                IconStream = o.IconStream ?? string.Empty,
                RevisionId = o.RevisionId,
                Reserved01 = o.Reserved01 ?? string.Empty,
                // Every row of this table is an application, the kind the 096 controller takes.
                Type = "application",
            }).ToList();
        }

		/// <summary>
		/// Lists the site's environment variable actions, with every string except the ids made
		/// non-null.
		/// </summary>
		public List<VUEMEnvVariable> GetCachedVuemEnvVariablesList(long siteId)
        {
            return Context.VUEMEnvVariables.Where(i => i.IdSite == siteId).ToList().Select(o => new VUEMEnvVariable
            {
                IdEnvVariable = o.IdEnvVariable,
                IdSite = o.IdSite,
                Name = o.Name ?? string.Empty,
                Description = o.Description ?? string.Empty,
				State = o.State,
                ActionType = o.ActionType,
                VariableName = o.VariableName ?? string.Empty,
                VariableValue = o.VariableValue ?? string.Empty,
                VariableType = o.VariableType ?? string.Empty,
				RevisionId = o.RevisionId,
                Reserved01 = o.Reserved01 ?? string.Empty
            }).ToList();
        }

		/// <summary>
		/// Lists the site's external tasks. The run flags, timeout and execution order are copied
		/// unchanged.
		/// </summary>
		public List<VUEMExtTask> GetCachedVuemExtTasksList(long siteId)
        {
            return Context.VUEMExtTasks.Where(i => i.IdSite == siteId).ToList().Select(o => new VUEMExtTask
            {
                IdExtTask = o.IdExtTask,
                IdSite = o.IdSite,
                Name = o.Name ?? string.Empty,
                Description = o.Description ?? string.Empty,
                State = o.State,
                ActionType = o.ActionType,
                TargetPath = o.TargetPath ?? string.Empty,
                TargetArgs = o.TargetArgs ?? string.Empty,
                RunHidden = o.RunHidden,
                WaitforFinish = o.WaitforFinish,
                TimeOut = o.TimeOut,
                ExecOrder = o.ExecOrder,
                RunOnce = o.RunOnce,
                RevisionId = o.RevisionId,
                Reserved01 = o.Reserved01 ?? string.Empty
            }).ToList();
        }

		/// <summary>
		/// Lists the site's file associations. isDefault, TargetOverWrite and RunOnce are copied as
		/// stored.
		/// </summary>
		public List<VUEMFileAssoc> GetCachedVuemFileAssocsList(long siteId)
        {
            return Context.VUEMFileAssocs.Where(i => i.IdSite == siteId).ToList().Select(o => new VUEMFileAssoc
            {
                IdFileAssoc = o.IdFileAssoc,
                IdSite = o.IdSite,
                Name = o.Name ?? string.Empty,
                Description = o.Description ?? string.Empty,
                State = o.State,
                ActionType = o.ActionType,
                FileExt = o.FileExt ?? string.Empty,
                ProgId = o.ProgId ?? string.Empty,
                Action = o.Action ?? string.Empty,
                isDefault = o.isDefault,
                TargetPath = o.TargetPath ?? string.Empty,
                TargetCommand = o.TargetCommand ?? string.Empty,
                TargetOverWrite = o.TargetOverWrite,
                RunOnce = o.RunOnce,
                RevisionId = o.RevisionId,
                Reserved01 = o.Reserved01 ?? string.Empty
            }).ToList();
        }

		/// <summary>
		/// Lists the site's file system operations with source and target paths made non-null.
		/// </summary>
		public List<VUEMFileSystemOp> GetCachedVuemFileSystemOpsList(long siteId)
        {
            return Context.VUEMFileSystemOps.Where(i => i.IdSite == siteId).ToList().Select(o => new VUEMFileSystemOp
            {
                IdFileSystemOp = o.IdFileSystemOp,
                IdSite = o.IdSite,
                Name = o.Name ?? string.Empty,
                Description = o.Description ?? string.Empty,
                State = o.State,
                ActionType = o.ActionType,
                SourcePath = o.SourcePath ?? string.Empty,
                TargetPath = o.TargetPath ?? string.Empty,
                TargetOverwrite = o.TargetOverwrite,
                RunOnce = o.RunOnce,
                RevisionId = o.RevisionId,
                Reserved01 = o.Reserved01 ?? string.Empty
            }).ToList();
        }

		/// <summary>
		/// Lists the site's INI file operations, each giving a target file, section, value name and
		/// value.
		/// </summary>
		public List<VUEMIniFileOp> GetCachedVuemIniFilesOpsList(long siteId)
        {
            return Context.VUEMIniFilesOps.Where(i => i.IdSite == siteId).ToList().Select(o => new VUEMIniFileOp
			{
                IdIniFileOp = o.IdIniFileOp,
				IdSite = o.IdSite,
				Name = o.Name ?? string.Empty,
				Description = o.Description ?? string.Empty,
				State = o.State,
                ActionType = o.ActionType,
                TargetPath = o.TargetPath ?? string.Empty,
                TargetSectionName = o.TargetSectionName ?? string.Empty,
                TargetValueName = o.TargetValueName ?? string.Empty,
				TargetValue = o.TargetValue ?? string.Empty,
                RunOnce = o.RunOnce,
                RevisionId = o.RevisionId,
                Reserved01 = o.Reserved01 ?? string.Empty
            }).ToList();
        }

		/// <summary>
		/// Lists the site's network drives. ExtLogin and ExtPassword are copied as stored, except
		/// that a null becomes empty.
		/// </summary>
		public List<VUEMNetDrive> GetCachedVuemNetDrivesList(long siteId)
        {
            return Context.VUEMNetDrives.Where(i => i.IdSite == siteId).ToList().Select(o => new VUEMNetDrive
            {
                IdNetDrive = o.IdNetDrive,
                IdSite = o.IdSite,
                Name = o.Name ?? string.Empty,
                Description = o.Description ?? string.Empty,
                DisplayName = o.DisplayName ?? string.Empty,
                State = o.State,
                ActionType = o.ActionType,
                TargetPath = (o.TargetPath ?? string.Empty).TrimEnd('\\'),
                UseExtCredentials = o.UseExtCredentials,
                ExtLogin = o.ExtLogin ?? string.Empty,
                ExtPassword = o.ExtPassword ?? string.Empty,
                RevisionId = o.RevisionId,
                Reserved01 = o.Reserved01 ?? string.Empty
            }).ToList();
        }

		/// <summary>
		/// Lists the site's port mappings, giving a port name and target path for each.
		/// </summary>
		public List<VUEMPort> GetCachedVuemPortsList(long siteId)
        {
            return Context.VUEMPorts.Where(i => i.IdSite == siteId).ToList().Select(o => new VUEMPort
            {
                IdPort = o.IdPort,
                IdSite = o.IdSite,
                Name = o.Name ?? string.Empty,
                Description = o.Description ?? string.Empty,
                State = o.State,
                ActionType = o.ActionType,
                PortName = o.PortName ?? string.Empty,
				TargetPath = o.TargetPath ?? string.Empty,
                RevisionId = o.RevisionId,
                Reserved01 = o.Reserved01 ?? string.Empty
            }).ToList();
        }

		/// <summary>
		/// Lists the site's printers. Unlike the network drives, their target paths keep any
		/// trailing backslash.
		/// </summary>
		public List<VUEMPrinter> GetCachedVuemPrintersList(long siteId)
        {
            return Context.VUEMPrinters.Where(i => i.IdSite == siteId).ToList().Select(o => new VUEMPrinter
            {
                IdPrinter = o.IdPrinter,
                IdSite = o.IdSite,
                Name = o.Name ?? string.Empty,
                Description = o.Description ?? string.Empty,
                DisplayName = o.DisplayName ?? string.Empty,
                State = o.State,
                ActionType = o.ActionType,
                TargetPath = o.TargetPath ?? string.Empty,
                UseExtCredentials = o.UseExtCredentials,
                ExtLogin = o.ExtLogin ?? string.Empty,
                ExtPassword = o.ExtPassword ?? string.Empty,
                RevisionId = o.RevisionId,
                Reserved01 = o.Reserved01 ?? string.Empty
            }).ToList();
        }

		/// <summary>
		/// Lists the site's registry value actions, with every target field made non-null.
		/// </summary>
		public List<VUEMRegValue> GetCachedVuemRegValuesList(long siteId)
        {
            return Context.VUEMRegValues.Where(i => i.IdSite == siteId).ToList().Select(o => new VUEMRegValue
            {
                IdRegValue = o.IdRegValue,
                IdSite = o.IdSite,
                Name = o.Name ?? string.Empty,
                Description = o.Description ?? string.Empty,
                State = o.State,
                ActionType = o.ActionType,
                TargetRoot = o.TargetRoot ?? string.Empty,
                TargetName = o.TargetName ?? string.Empty,
                TargetPath = o.TargetPath ?? string.Empty,
                TargetType = o.TargetType ?? string.Empty,
                TargetValue = o.TargetValue ?? string.Empty,
                RunOnce = o.RunOnce,
                RevisionId = o.RevisionId,
                Reserved01 = o.Reserved01 ?? string.Empty
            }).ToList();
        }

		/// <summary>
		/// Lists the site's user DSN actions, including their external credentials.
		/// </summary>
		public List<VUEMUserDSN> GetCachedVuemUserDsNsList(long siteId)
        {
            return Context.VUEMUserDSNs.Where(i => i.IdSite == siteId).ToList().Select(o => new VUEMUserDSN
            {
                IdUserDSN = o.IdUserDSN,
                IdSite = o.IdSite,
                Name = o.Name ?? string.Empty,
                Description = o.Description ?? string.Empty,
                State = o.State,
                ActionType = o.ActionType,
				TargetName = o.TargetName ?? string.Empty,
                TargetDriverName = o.TargetDriverName ?? string.Empty,
                TargetServerName = o.TargetServerName ?? string.Empty,
                TargetDatabaseName = o.TargetDatabaseName ?? string.Empty,
                UseExtCredentials = o.UseExtCredentials,
                ExtLogin = o.ExtLogin ?? string.Empty,
                ExtPassword = o.ExtPassword ?? string.Empty,
                RunOnce = o.RunOnce,
                RevisionId = o.RevisionId,
                Reserved01 = o.Reserved01 ?? string.Empty
            }).ToList();
        }

		/// <summary>
		/// Lists the site's virtual drives. Target paths have trailing backslashes removed, as for
		/// network drives.
		/// </summary>
		public List<VUEMVirtualDrive> GetCachedVuemVirtualDrivesList(long siteId)
        {
            return Context.VUEMVirtualDrives.Where(i => i.IdSite == siteId).ToList().Select(o => new VUEMVirtualDrive
            {
                IdVirtualDrive = o.IdVirtualDrive,
                IdSite = o.IdSite,
                Name = o.Name ?? string.Empty,
                Description = o.Description ?? string.Empty,
                State = o.State,
                ActionType = o.ActionType,
                TargetPath = (o.TargetPath ?? string.Empty).TrimEnd('\\'),
                RevisionId = o.RevisionId,
                Reserved01 = o.Reserved01 ?? string.Empty
            }).ToList();
        }

        public List<VUEMUserAssignedApplication> GetCachedVuemUserAssignedAppsList(string groupName, long siteId)
        {
            // The item's Name is the user or group name the actions are assigned to, as in
            // GetCachedAssignedGroupPolicyObjects; each row joins the assignment to its action.
            var query =
                from a in Context.VUEMAssignedApps join i in Context.VUEMItems on a.IdItem equals i.IdItem
                join o in Context.VUEMApps on a.IdApplication equals o.IdApplication
                where a.IdSite == siteId &&
                      i.Name == groupName
                select new { a, o };

            // Application fields come from the action row; the assignment contributes the
            // placement flags, IdFilterRule and RevisionId. Reserved01 is taken from the
            // application, not from the assignment.
            return query.ToList().Select(r => new VUEMUserAssignedApplication
            {
                IdApplication = r.o.IdApplication,
                IdSite = r.o.IdSite,
                Name = r.o.Name ?? string.Empty,
                Description = r.o.Description ?? string.Empty,
                State = r.o.State,
                AppType = r.o.AppType,
                ActionType = r.o.ActionType,
                DisplayName = r.o.DisplayName ?? string.Empty,
                StartMenuTarget = r.o.StartMenuTarget ?? string.Empty,
                TargetPath = r.o.TargetPath ?? string.Empty,
                Parameters = r.o.Parameters ?? string.Empty,
                WorkingDirectory = r.o.WorkingDirectory ?? string.Empty,
                WindowStyle = r.o.WindowStyle ?? string.Empty,
                IconLocation = r.o.IconLocation ?? string.Empty,
                IconIndex = r.o.IconIndex,
                Hotkey = r.o.Hotkey ?? string.Empty,
                IconStream = r.o.IconStream ?? string.Empty,
                isAutoStart = r.a.isAutoStart,
                isDesktop = r.a.isDesktop,
                isQuickLaunch = r.a.isQuickLaunch,
                isStartMenu = r.a.isStartMenu,
                isPinToTaskBar = r.a.isPinToTaskBar,
                isPinToStartMenu = r.a.isPinToStartMenu,
                IdFilterRule = r.a.IdFilterRule,
                RevisionId = r.a.RevisionId,
                Reserved01 = r.o.Reserved01 ?? string.Empty
            }).ToList();
        }

        /// <summary>
        /// Joins the variable assignments for this name and site to their variables. As with
        /// applications, RevisionId comes from the assignment and Reserved01 from the variable.
        /// </summary>
        public List<VUEMUserAssignedEnvVariable> GetCachedVuemUserAssignedEnvVariablesList(string groupName, long siteId)
        {
            var query =
                from a in Context.VUEMAssignedEnvVariables join i in Context.VUEMItems on a.IdItem equals i.IdItem
                join o in Context.VUEMEnvVariables on a.IdEnvVariable equals o.IdEnvVariable
                where a.IdSite == siteId &&
                      i.Name == groupName
                select new { a, o };

            return query.ToList().Select(r => new VUEMUserAssignedEnvVariable
            {
                IdEnvVariable = r.o.IdEnvVariable,
                IdSite = r.o.IdSite,
                Name = r.o.Name ?? string.Empty,
                Description = r.o.Description ?? string.Empty,
                State = r.o.State,
                ActionType = r.o.ActionType,
                VariableName = r.o.VariableName ?? string.Empty,
                VariableValue = r.o.VariableValue ?? string.Empty,
                VariableType = r.o.VariableType ?? string.Empty,
                IdFilterRule = r.a.IdFilterRule,
                RevisionId = r.a.RevisionId,
                Reserved01 = r.o.Reserved01 ?? string.Empty
            }).ToList();
        }

        /// <summary>
        /// Same join for external tasks. Task settings come from the task row, and the filter rule
        /// and revision come from the assignment.
        /// </summary>
        public List<VUEMUserAssignedExtTask> GetCachedVuemUserAssignedExtTasksList(string groupName, long siteId)
        {
            var query =
                from a in Context.VUEMAssignedExtTasks join i in Context.VUEMItems on a.IdItem equals i.IdItem
                join o in Context.VUEMExtTasks on a.IdExtTask equals o.IdExtTask
                where a.IdSite == siteId &&
                      i.Name == groupName
                select new { a, o };

            return query.ToList().Select(r => new VUEMUserAssignedExtTask
            {
                IdExtTask = r.o.IdExtTask,
                IdSite = r.o.IdSite,
                Name = r.o.Name ?? string.Empty,
                Description = r.o.Description ?? string.Empty,
                State = r.o.State,
                ActionType = r.o.ActionType,
                TargetPath = r.o.TargetPath ?? string.Empty,
                TargetArgs = r.o.TargetArgs ?? string.Empty,
                RunHidden = r.o.RunHidden,
                WaitforFinish = r.o.WaitforFinish,
                TimeOut = r.o.TimeOut,
                ExecOrder = r.o.ExecOrder,
                RunOnce = r.o.RunOnce,
                IdFilterRule = r.a.IdFilterRule,
                RevisionId = r.a.RevisionId,
                Reserved01 = r.o.Reserved01 ?? string.Empty
            }).ToList();
        }

        /// <summary>
        /// Same join for file associations. isDefault here is the association's own flag, not an
        /// assignment value.
        /// </summary>
        public List<VUEMUserAssignedFileAssoc> GetCachedVuemUserAssignedFileAssocsList(string groupName, long siteId)
        {
            var query =
                from a in Context.VUEMAssignedFileAssocs join i in Context.VUEMItems on a.IdItem equals i.IdItem
                join o in Context.VUEMFileAssocs on a.IdFileAssoc equals o.IdFileAssoc
                where a.IdSite == siteId &&
                      i.Name == groupName
                select new { a, o };

            return query.ToList().Select(r => new VUEMUserAssignedFileAssoc
            {
                IdFileAssoc = r.o.IdFileAssoc,
                IdSite = r.o.IdSite,
                Name = r.o.Name ?? string.Empty,
                Description = r.o.Description ?? string.Empty,
                State = r.o.State,
                ActionType = r.o.ActionType,
                FileExt = r.o.FileExt ?? string.Empty,
                ProgId = r.o.ProgId ?? string.Empty,
                Action = r.o.Action ?? string.Empty,
                isDefault = r.o.isDefault,
                TargetPath = r.o.TargetPath ?? string.Empty,
                TargetCommand = r.o.TargetCommand ?? string.Empty,
                TargetOverWrite = r.o.TargetOverWrite,
                RunOnce = r.o.RunOnce,
                IdFilterRule = r.a.IdFilterRule,
                RevisionId = r.a.RevisionId,
                Reserved01 = r.o.Reserved01 ?? string.Empty
            }).ToList();
        }

        /// <summary>
        /// Same join for file system operations, one result per matching assignment row.
        /// </summary>
        public List<VUEMUserAssignedFileSystemOp> GetCachedVuemUserAssignedFileSystemOpsList(string groupName, long siteId)
        {
            var query =
                from a in Context.VUEMAssignedFileSystemOps join i in Context.VUEMItems on a.IdItem equals i.IdItem
                join o in Context.VUEMFileSystemOps on a.IdFileSystemOp equals o.IdFileSystemOp
                where a.IdSite == siteId &&
                      i.Name == groupName
                select new { a, o };

            return query.ToList().Select(r => new VUEMUserAssignedFileSystemOp
            {
                IdFileSystemOp = r.o.IdFileSystemOp,
                IdSite = r.o.IdSite,
                Name = r.o.Name ?? string.Empty,
                Description = r.o.Description ?? string.Empty,
                State = r.o.State,
                ActionType = r.o.ActionType,
                SourcePath = r.o.SourcePath ?? string.Empty,
                TargetPath = r.o.TargetPath ?? string.Empty,
                TargetOverwrite = r.o.TargetOverwrite,
                RunOnce = r.o.RunOnce,
                IdFilterRule = r.a.IdFilterRule,
                RevisionId = r.a.RevisionId,
                Reserved01 = r.o.Reserved01 ?? string.Empty
            }).ToList();
        }

        /// <summary>
        /// Same join for INI file operations, with fields taken as in the unassigned list plus the
        /// assignment's filter rule and revision.
        /// </summary>
        public List<VUEMUserAssignedIniFileOp> GetCachedVuemUserAssignedIniFilesOpsList(string groupName, long siteId)
        {
            var query =
                from a in Context.VUEMAssignedIniFilesOps join i in Context.VUEMItems on a.IdItem equals i.IdItem
                join o in Context.VUEMIniFilesOps on a.IdIniFileOp equals o.IdIniFileOp
                where a.IdSite == siteId &&
                      i.Name == groupName
                select new { a, o };

            return query.ToList().Select(r => new VUEMUserAssignedIniFileOp
            {
                IdIniFileOp = r.o.IdIniFileOp,
                IdSite = r.o.IdSite,
                Name = r.o.Name ?? string.Empty,
                Description = r.o.Description ?? string.Empty,
                State = r.o.State,
                ActionType = r.o.ActionType,
                TargetPath = r.o.TargetPath ?? string.Empty,
                TargetSectionName = r.o.TargetSectionName ?? string.Empty,
                TargetValueName = r.o.TargetValueName ?? string.Empty,
                TargetValue = r.o.TargetValue ?? string.Empty,
                RunOnce = r.o.RunOnce,
                IdFilterRule = r.a.IdFilterRule,
                RevisionId = r.a.RevisionId,
                Reserved01 = r.o.Reserved01 ?? string.Empty
            }).ToList();
        }

        /// <summary>
        /// Same join for network drives. The drive letter comes from the assignment, so one drive
        /// can appear under different letters for different assignments.
        /// </summary>
        public List<VUEMUserAssignedNetDrive> GetCachedVuemUserAssignedNetDrivesList(string groupName, long siteId)
        {
            var query =
                from a in Context.VUEMAssignedNetDrives join i in Context.VUEMItems on a.IdItem equals i.IdItem
                join o in Context.VUEMNetDrives on a.IdNetDrive equals o.IdNetDrive
                where a.IdSite == siteId &&
                      i.Name == groupName
                select new { a, o };

            return query.ToList().Select(r => new VUEMUserAssignedNetDrive
            {
                IdNetDrive = r.o.IdNetDrive,
                IdSite = r.o.IdSite,
                Name = r.o.Name ?? string.Empty,
                Description = r.o.Description ?? string.Empty,
                DisplayName = r.o.DisplayName ?? string.Empty,
                State = r.o.State,
                ActionType = r.o.ActionType,
                TargetPath = (r.o.TargetPath ?? string.Empty).TrimEnd('\\'),
                UseExtCredentials = r.o.UseExtCredentials,
                ExtLogin = r.o.ExtLogin ?? string.Empty,
                ExtPassword = r.o.ExtPassword ?? string.Empty,
                DriveLetter = r.a.DriveLetter ?? string.Empty,
                IdFilterRule = r.a.IdFilterRule,
                RevisionId = r.a.RevisionId,
                Reserved01 = r.o.Reserved01 ?? string.Empty
            }).ToList();
        }

        /// <summary>
        /// Same join for ports, adding only the filter rule and revision from the assignment.
        /// </summary>
        public List<VUEMUserAssignedPort> GetCachedVuemUserAssignedPortsList(string groupName, long siteId)
        {
            var query =
                from a in Context.VUEMAssignedPorts join i in Context.VUEMItems on a.IdItem equals i.IdItem
                join o in Context.VUEMPorts on a.IdPort equals o.IdPort
                where a.IdSite == siteId &&
                      i.Name == groupName
                select new { a, o };

            return query.ToList().Select(r => new VUEMUserAssignedPort
            {
                IdPort = r.o.IdPort,
                IdSite = r.o.IdSite,
                Name = r.o.Name ?? string.Empty,
                Description = r.o.Description ?? string.Empty,
                State = r.o.State,
                ActionType = r.o.ActionType,
                PortName = r.o.PortName ?? string.Empty,
                TargetPath = r.o.TargetPath ?? string.Empty,
                IdFilterRule = r.a.IdFilterRule,
                RevisionId = r.a.RevisionId,
                Reserved01 = r.o.Reserved01 ?? string.Empty
            }).ToList();
        }

        /// <summary>
        /// Same join for printers. Here isDefault comes from the assignment, unlike the file
        /// association list.
        /// </summary>
        public List<VUEMUserAssignedPrinter> GetCachedVuemUserAssignedPrintersList(string groupName, long siteId)
        {
            var query =
                from a in Context.VUEMAssignedPrinters join i in Context.VUEMItems on a.IdItem equals i.IdItem
                join o in Context.VUEMPrinters on a.IdPrinter equals o.IdPrinter
                where a.IdSite == siteId &&
                      i.Name == groupName
                select new { a, o };

            return query.ToList().Select(r => new VUEMUserAssignedPrinter
            {
                IdPrinter = r.o.IdPrinter,
                IdSite = r.o.IdSite,
                Name = r.o.Name ?? string.Empty,
                Description = r.o.Description ?? string.Empty,
                DisplayName = r.o.DisplayName ?? string.Empty,
                State = r.o.State,
                ActionType = r.o.ActionType,
                TargetPath = r.o.TargetPath ?? string.Empty,
                UseExtCredentials = r.o.UseExtCredentials,
                ExtLogin = r.o.ExtLogin ?? string.Empty,
                ExtPassword = r.o.ExtPassword ?? string.Empty,
                isDefault = r.a.isDefault,
                IdFilterRule = r.a.IdFilterRule,
                RevisionId = r.a.RevisionId,
                Reserved01 = r.o.Reserved01 ?? string.Empty
            }).ToList();
        }

        /// <summary>
        /// Same join for registry values, with target fields from the value row.
        /// </summary>
        public List<VUEMUserAssignedRegValue> GetCachedVuemUserAssignedRegValuesList(string groupName, long siteId)
        {
            var query =
                from a in Context.VUEMAssignedRegValues join i in Context.VUEMItems on a.IdItem equals i.IdItem
                join o in Context.VUEMRegValues on a.IdRegValue equals o.IdRegValue
                where a.IdSite == siteId &&
                      i.Name == groupName
                select new { a, o };

            return query.ToList().Select(r => new VUEMUserAssignedRegValue
            {
                IdRegValue = r.o.IdRegValue,
                IdSite = r.o.IdSite,
                Name = r.o.Name ?? string.Empty,
                Description = r.o.Description ?? string.Empty,
                State = r.o.State,
                ActionType = r.o.ActionType,
                TargetRoot = r.o.TargetRoot ?? string.Empty,
                TargetName = r.o.TargetName ?? string.Empty,
                TargetPath = r.o.TargetPath ?? string.Empty,
                TargetType = r.o.TargetType ?? string.Empty,
                TargetValue = r.o.TargetValue ?? string.Empty,
                RunOnce = r.o.RunOnce,
                IdFilterRule = r.a.IdFilterRule,
                RevisionId = r.a.RevisionId,
                Reserved01 = r.o.Reserved01 ?? string.Empty
            }).ToList();
        }

        /// <summary>
        /// Same join for user DSNs, including their stored credentials.
        /// </summary>
        public List<VUEMUserAssignedUserDSN> GetCachedVuemUserAssignedUserDsNsList(string groupName, long siteId)
        {
            var query =
                from a in Context.VUEMAssignedUserDSNs join i in Context.VUEMItems on a.IdItem equals i.IdItem
                join o in Context.VUEMUserDSNs on a.IdUserDSN equals o.IdUserDSN
                where a.IdSite == siteId &&
                      i.Name == groupName
                select new { a, o };

            return query.ToList().Select(r => new VUEMUserAssignedUserDSN
            {
                IdUserDSN = r.o.IdUserDSN,
                IdSite = r.o.IdSite,
                Name = r.o.Name ?? string.Empty,
                Description = r.o.Description ?? string.Empty,
                State = r.o.State,
                ActionType = r.o.ActionType,
                TargetName = r.o.TargetName ?? string.Empty,
                TargetDriverName = r.o.TargetDriverName ?? string.Empty,
                TargetServerName = r.o.TargetServerName ?? string.Empty,
                TargetDatabaseName = r.o.TargetDatabaseName ?? string.Empty,
                UseExtCredentials = r.o.UseExtCredentials,
                ExtLogin = r.o.ExtLogin ?? string.Empty,
                ExtPassword = r.o.ExtPassword ?? string.Empty,
                RunOnce = r.o.RunOnce,
                IdFilterRule = r.a.IdFilterRule,
                RevisionId = r.a.RevisionId,
                Reserved01 = r.o.Reserved01 ?? string.Empty
            }).ToList();
        }

        /// <summary>
        /// Same join for virtual drives: the drive letter comes from the assignment, and the path
        /// is trimmed of trailing backslashes.
        /// </summary>
        public List<VUEMUserAssignedVirtualDrive> GetCachedVuemUserAssignedVirtualDrivesList(string groupName, long siteId)
        {
            var query =
                from a in Context.VUEMAssignedVirtualDrives join i in Context.VUEMItems on a.IdItem equals i.IdItem
                join o in Context.VUEMVirtualDrives on a.IdVirtualDrive equals o.IdVirtualDrive
                where a.IdSite == siteId &&
                      i.Name == groupName
                select new { a, o };

            return query.ToList().Select(r => new VUEMUserAssignedVirtualDrive
            {
                IdVirtualDrive = r.o.IdVirtualDrive,
                IdSite = r.o.IdSite,
                Name = r.o.Name ?? string.Empty,
                Description = r.o.Description ?? string.Empty,
                State = r.o.State,
                ActionType = r.o.ActionType,
                TargetPath = (r.o.TargetPath ?? string.Empty).TrimEnd('\\'),
                DriveLetter = r.a.DriveLetter ?? string.Empty,
                IdFilterRule = r.a.IdFilterRule,
                RevisionId = r.a.RevisionId,
                Reserved01 = r.o.Reserved01 ?? string.Empty
            }).ToList();
        }

        public List<VUEMAssignedActionGroup> GetCachedVuemUserAssignedActionGroupsList(string groupName, long siteId)
        {
            // Ordered by assignment id, like the properties list below, so the two lists can be
            // walked side by side.
            var query =
                from a in Context.VUEMAssignedActionGroups join i in Context.VUEMItems on a.IdItem equals i.IdItem
                join g in Context.VUEMActionGroups on a.IdActionGroup equals g.IdActionGroup
                where a.IdSite == siteId &&
                      i.Name == groupName
                orderby a.IdAssignedActionGroup
                select new { a, g };

            // Both ActionGroupName and DistinctName are set to the group's name.
            return query.ToList().Select(r => new VUEMAssignedActionGroup
            {
                IdAssignedActionGroup = r.a.IdAssignedActionGroup,
                IdActionGroup = r.a.IdActionGroup,
                IdSite = r.a.IdSite,
                IdItem = r.a.IdItem,
                IdFilterRule = r.a.IdFilterRule,
                RevisionId = r.a.RevisionId,
                Reserved01 = r.a.Reserved01 ?? string.Empty,
                ActionGroupName = r.g.Name ?? string.Empty,
                DistinctName = r.g.Name ?? string.Empty
            }).ToList();
        }

        /// <summary>
        /// Returns one entry per property row of each action group assigned to the name in the
        /// site. Three joins link property, assignment, item and group.
        /// </summary>
        public List<VUEMAssignedActionGroupProperty> GetCachedVuemUserAssignedActionGroupsPropertiesList(string groupName, long siteId)
        {
            var query =
                from p in Context.VUEMAssignedActionGroupsProperties
                join a in Context.VUEMAssignedActionGroups on p.IdAssignedActionGroup equals a.IdAssignedActionGroup
                join i in Context.VUEMItems on a.IdItem equals i.IdItem
                join g in Context.VUEMActionGroups on a.IdActionGroup equals g.IdActionGroup
                where a.IdSite == siteId &&
                      i.Name == groupName
                orderby p.IdAssignedActionGroup
                select new { p, a, g };

            // Id carries the action: the 096 application controller matches it to the application's
            // Id. DistinctName is the group's name, as in the groups list above. PropertyType,
            // IdPropertyValue, IdTarget and ApplyOrder have nothing to come from and stay unset;
            // PropertyName has nothing either and is empty, like the other strings here.
            return query.ToList().Select(r => new VUEMAssignedActionGroupProperty
            {
                Id = r.p.IdAction,
                IdAssignedActionGroup = r.p.IdAssignedActionGroup,
                ActionType = r.p.ActionType,
                IdAction = r.p.IdAction,
                Properties = r.p.Properties ?? string.Empty,
                IdActionGroup = r.a.IdActionGroup,
                IdSite = r.a.IdSite,
                IdFilterRule = r.a.IdFilterRule,
                State = r.g.State,
                ActionGroupValid = r.g.State == ActionState.Enabled,
                GroupType = r.p.ActionType == (int)VuemValues.ActionType.Apps ? "application" : string.Empty,
                DistinctName = r.g.Name ?? string.Empty,
                PropertyName = string.Empty,
                RevisionId = r.p.RevisionId,
                Reserved01 = r.p.Reserved01 ?? string.Empty
            }).ToList();
        }

        /// <summary>
        /// Lists the site's event triggers. Strings are copied without null substitutes, so nulls
        /// reach the caller unchanged.
        /// </summary>
        public List<EventTrigger> GetCachedEventTriggers(long siteId)
        {
            return Context.EventTriggers.Where(i => i.IdSite == siteId)
                .Select(i => new EventTrigger
                {
                    TriggerId = i.TriggerId,
                    TriggerGuid = i.TriggerGuid,
                    IdSite = i.IdSite,
                    Name = i.Name,
                    Description = i.Description,
                    TriggerData = i.TriggerData,
                    State = i.State,
                    RevisionId = i.RevisionId,
                    ExtendableData = i.ExtendableData,
                    Reserved01 = i.Reserved01
                }).ToList();
        }

        /// <summary>
        /// Lists the site's trigger associations. Like the triggers list, it keeps nulls as they
        /// are.
        /// </summary>
        public List<EventTriggerAssociation> GetCachedEventTriggerAssociations(long siteId)
        {
            return Context.EventTriggerAssociations.Where(i => i.IdSite == siteId)
                .Select(i => new EventTriggerAssociation
                {
                    AssociationId = i.AssociationId,
                    AssociationGuid = i.AssociationGuid,
                    IdSite = i.IdSite,
                    TriggerId = i.TriggerId,
                    ActionType = i.ActionType,
                    ActionId = i.ActionId,
                    Options = i.Options,
                    State = i.State,
                    RevisionId = i.RevisionId,
                    ExtendableData = i.ExtendableData,
                    Reserved01 = i.Reserved01
                }).ToList();
        }

        /// <summary>
        /// Get all cached Process Hierarchy Control control settings
        /// </summary>
        /// <param name="siteId">Site Id</param>
        public IList<ProcessHierarchyControlSetting> GetProcessHierarchyControlSettings(long siteId)
        {
            // Reads the site's process hierarchy control settings. The projection is part of the
            // query.
            return Context.ProcessHierarchyControlSettings
                .Where(i => i.IdSite == siteId)
                .Select(i => new ProcessHierarchyControlSetting
                {
                    IdSetting = i.IdSetting,
                    IdSite = i.IdSite,
                    Setting = i.Setting ?? string.Empty,
                    Value = i.Value ?? string.Empty,
                    RevisionId = i.RevisionId,
                    Reserved01 = i.Reserved01 ?? string.Empty
                }).ToList();
        }

        /// <summary>
        /// Only constructs the wrapper from row values. Assignments and parsed conditions are
        /// attached later by GetProcessHierarchyControlRules.
        /// </summary>
        private ProcessHierarchyControlRuleWrapper GetProcessHierarchyControlRule(long idRule, long idSite,
            Guid ruleGuid, string ruleName, string description, PolicyType policyType, long priority,
            string targetProcessConditions, string childProcessConditions, long revisionId, string reserved01)
        {
            var rule = new ProcessHierarchyControlRuleWrapper(idRule,
                idSite,
                ruleGuid,
                ruleName,
                description,
                policyType,
                priority,
                targetProcessConditions,
                childProcessConditions,
                revisionId,
                reserved01);

            return rule;
        }

        /// <summary>
        /// Get all process restriction csntrol rules from the cache
        /// </summary>
        /// <param name="siteId">Site Id</param>
        public IList<ProcessHierarchyControlRule> GetProcessHierarchyControlRules(long siteId)
        {
            // Holds the wrapper type during building, so the assignment and condition properties
            // can be set before the list is returned as the base type.
            var rules = new List<ProcessHierarchyControlRuleWrapper>();

            // The rule rows are read into a list first, so the later per-rule queries run after
            // this read has finished.
            foreach (var ar in Context.ProcessHierarchyControlRules.Where(i => i.IdSite == siteId).ToList())
            {
                // The raw target and child match strings are passed in, turned from null into
                // empty strings, and parsed into conditions in the third pass.
                var rule = GetProcessHierarchyControlRule(ar.IdRule, ar.IdSite, ar.RuleGuid,
                    ar.Name ?? string.Empty, ar.Description ?? string.Empty, (PolicyType)ar.PolicyType,
                    ar.Priority, ar.TargetProcessMatchInfo ?? string.Empty, ar.ChildProcessMatchInfo ?? string.Empty,
                    ar.RevisionId, ar.Reserved01 ?? string.Empty);

                rules.Add(rule);
            }

            foreach (var ar in rules)
            {
                // One assignment query per rule, through
                // GetProcessHierarchyControlRuleAssignments.
                ar.AssignedUsers = GetProcessHierarchyControlRuleAssignments(ar.IdRule).ToList();
            }

            foreach (var ar in rules)
            {
                // Each side's id list is parsed separately, so every rule costs two further reads
                // of the match table.
                ar.TargetProcessConditions = GetProcessConditions(ar.TargetConditions);
                ar.ChildProcessConditions = GetProcessConditions(ar.ChildConditions);
            }

            // Cast only changes the static type; the objects in the list are still the wrappers.
            return rules.Cast<ProcessHierarchyControlRule>().ToList();
        }

        /// <summary>
        /// Returns the items assigned to one rule, joined on the assignment's
        /// IdChildProcessControlRule column.
        /// </summary>
        private IEnumerable<VUEMItem> GetProcessHierarchyControlRuleAssignments(long ruleId)
        {
            var assignments = new List<VUEMItem>();

            var query = from ass in Context.ProcessHierarchyControlAssignments
                join i in Context.VUEMItems on ass.IdItem equals i.IdItem
                where ass.IdChildProcessControlRule == ruleId
                select i;

            foreach (var assigment in query.ToList())
            {
                // As with privilege assignments, Name, Description and Reserved01 keep nulls, and
                // DistinguishedName is not copied.
                assignments.Add(new VUEMItem
                {
                    IdItem = assigment.IdItem,
                    IdSite = assigment.IdSite,
                    Name = assigment.Name,
                    Description = assigment.Description,
                    State = assigment.State,
                    Type = assigment.Type,
                    Priority = assigment.Priority,
                    RevisionId = assigment.RevisionId,
                    Reserved01 = assigment.Reserved01
                });
            }

            return assignments;
        }

        /// <summary>
        /// Turns a semicolon-separated list of match ids into condition objects. An empty string
        /// gives an empty list, because its single empty entry matches no id.
        /// </summary>
        private List<GeneralConditionBase> GetProcessConditions(string processConditions)
        {
            List<GeneralConditionBase> conditions = new List<GeneralConditionBase>();

            // For example, "4;7;" splits into "4", "7" and "". The empty entry is harmless, but
            // text such as " 7" or "07" does not equal the id's ToString form and is not matched.
            var ruleConditions = processConditions.Split(new[] { ';' });
            // Conditions come back in the order the database returns them, not in the order the
            // ids are listed. An id listed twice still yields one condition, and ids with no
            // matching row are dropped without notice.
            // EF Core 3 no longer evaluates this test on the client by itself, so the rows are read
            // first.
            var matchInfos = Context.MatchInfo.AsEnumerable()
                .Where(i => ruleConditions.Contains((i.IdMatchInfo).ToString())).ToList();

            // Rows whose type ConvertDataToCondition does not handle are skipped, as are rows it
            // returns null for.
            foreach (var matchInfo in matchInfos)
            {
                var cond = ConvertDataToCondition((GeneralConditionType)matchInfo.ConditionType, matchInfo.JData);
                if (cond != null)
                {
                    // The match id is stored on each condition so it can be traced back to its
                    // row.
                    cond.IdMatchInfo = matchInfo.IdMatchInfo;
                    conditions.Add(cond);
                }
            }

            return conditions;
        }

        /// <summary>
        /// Deserializes one match row's JSON according to its condition type. Types other than
        /// publisher, path and hash give null.
        /// </summary>
        private GeneralConditionBase ConvertDataToCondition(GeneralConditionType type, string data)
        {
            if (type == GeneralConditionType.Publisher)
            {
                // Only the six publisher fields are read from the JSON. They are copied without
                // null substitutes.
                var publisherData = JsonHelper.Deserialize<PublisherConditionData>(data);
                return new GeneralPublisherCondition
                {
                    FilePath = publisherData.FilePath,
                    FileName = publisherData.FileName,
                    LowSection = publisherData.LowSection,
                    HighSection = publisherData.HighSection,
                    Product = publisherData.Product,
                    Publisher = publisherData.Publisher
                };
            }
            else if (type == GeneralConditionType.Path)
            {
                // Path conditions carry only the path from the JSON.
                var pathData = JsonHelper.Deserialize<PathConditionData>(data);
                return new GeneralPathCondition
                {
                    Path = pathData.Path
                };
            }
            else if (type == GeneralConditionType.Hash)
            {
                // Hash data is stored as a JSON array. Each element becomes one file hash, so an
                // empty array gives a hash condition with no hashes.
                var hashDataList = JsonHelper.Deserialize<List<HashConditionData>>(data);
                var hash = new GeneralHashCondition();
                foreach (var hashData in hashDataList)
                {
                    // The hash type and value go to the constructor; the source file name is set
                    // afterwards, and no file length is taken.
                    var fileHash = new GeneralFileHash(hashData.HashType, hashData.Hash);
                    fileHash.SourceFileName = hashData.SourceFileName;
                    hash.Hashes.Add(fileHash);
                }
                return hash;
            } 
            
            // Returned for every other condition type, so GetProcessConditions leaves that row
            // out.
            return null;
        }
    }
}
