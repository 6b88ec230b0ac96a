/*
 * Defines an Entity Framework Core context over an existing SQLite cache file that is opened with
 * a key and marked read-only. The constructor passes the logger, path and key to
 * BaseSqliteDbContext. It then rejects a path with no file behind it and sets the inherited
 * ReadOnly flag. Every other member is a DbSet property, one per stored record type, through which
 * callers query the cache tables with LINQ; the context itself holds no query logic.
 */
using Obrotro.Wem.DBSync.Common.Data.Cache;
using Microsoft.EntityFrameworkCore;
using System;
using System.IO;
using Dravenor.Utilities.Common;

namespace Obrotro.Wem.Common.Data.Sqlite
{
    public class CacheSqliteContext : BaseSqliteDbContext
    {
        /// <summary>
        /// The base constructor runs first with the same three arguments, before the existence
        /// check below, so whatever it does with filePath happens even when the file is missing;
        /// the exception then keeps the caller from receiving the object.
        /// </summary>
        public CacheSqliteContext(ILogger logger, string filePath, string key) : base(logger, filePath, key)
        {
            if (!File.Exists(filePath))
            {
                // A missing file is reported as ArgumentException naming the full path, before any
                // query can run against the context.
                throw new ArgumentException($"Database file not found: {filePath}");
            }

            // ReadOnly is inherited and set only after the file check has passed; what it
            // restricts is decided by BaseSqliteDbContext.
            ReadOnly = true;
        }

        /// <summary>
        /// EF Core fills these DbSet properties when the context is created, and by its naming
        /// convention each property name is also the table name unless the model is configured
        /// otherwise; this first group covers global parameters, sites and encrypted data.
        /// </summary>
        public DbSet<GlobalParameterDbItem> GlobalParameters { get; set; }
        public DbSet<VUEMSiteDbItem> VUEMSites { get; set; }
        public DbSet<EncryptedDataDbItem> EncryptedData { get; set; }

        /// <summary>
        /// Parameters, AD objects, items, agents and the per-area agent settings, followed by
        /// filter conditions and rules.
        /// </summary>
        public DbSet<VUEMParameterDbItem> VUEMParameters { get; set; }
        public DbSet<VUEMADObjectDbItem> VUEMADObjects { get; set; }
        public DbSet<VUEMItemDbItem> VUEMItems { get; set; }
        public DbSet<VUEMAgentDbItem> VUEMAgents { get; set; }
        public DbSet<VUEMAgentSettingDbItem> VUEMAgentSettings { get; set; }
        public DbSet<VUEMSystemUtilityDbItem> VUEMSystemUtilities { get; set; }
        public DbSet<VUEMEnvironmentalSettingDbItem> VUEMEnvironmentalSettings { get; set; }
        public DbSet<VUEMUPMSettingDbItem> VUEMUPMSettings { get; set; }
        public DbSet<VUEMPersonaSettingDbItem> VUEMPersonaSettings { get; set; }
        public DbSet<VUEMUSVSettingDbItem> VUEMUSVSettings { get; set; }
        public DbSet<VUEMKioskSettingDbItem> VUEMKioskSettings { get; set; }
        public DbSet<VUEMSystemMonitoringSettingDbItem> VUEMSystemMonitoringSettings { get; set; }
        public DbSet<VUEMFiltersConditionDbItem> VUEMFiltersConditions { get; set; }
        public DbSet<VUEMFiltersRuleDbItem> VUEMFiltersRules { get; set; }
        /// <summary>
        /// AppLocker settings and rules, with separate sets for path, publisher and hash
        /// conditions, file hashes and rule assignments.
        /// </summary>
        public DbSet<AppLockerSettingDbItem> AppLockerSettings { get; set; }
        public DbSet<AppLockerRuleDbItem> AppLockerRules { get; set; }
        public DbSet<AppLockerRulePathConditionDbItem> AppLockerRulePathConditions { get; set; }
        public DbSet<AppLockerRulePublisherConditionDbItem> AppLockerRulePublisherConditions { get; set; }
        public DbSet<AppLockerRuleHashConditionDbItem> AppLockerRuleHashConditions { get; set; }
        public DbSet<AppLockerRuleFileHashDbItem> AppLockerRuleFileHashes { get; set; }
        public DbSet<AppLockerRuleAssignmentDbItem> AppLockerRuleAssignments { get; set; }
        /// <summary>
        /// The same shape for privilege management records, exposed under PrivElevation property
        /// names although the record types say PrivilegeMgmt; LINQ queries go through the property
        /// names.
        /// </summary>
        public DbSet<PrivilegeMgmtSettingDbItem> PrivElevationSettings { get; set; }
        public DbSet<PrivilegeMgmtRuleDbItem> PrivElevationRules { get; set; }
        public DbSet<PrivilegeMgmtRulePathConditionDbItem> PrivElevationPathConditions { get; set; }
        public DbSet<PrivilegeMgmtRulePublisherConditionDbItem> PrivElevationPublisherConditions { get; set; }
        public DbSet<PrivilegeMgmtRuleHashConditionDbItem> PrivElevationHashConditions { get; set; }
        public DbSet<PrivilegeMgmtRuleFileHashDbItem> PrivElevationRuleFileHashes { get; set; }
        public DbSet<PrivilegeMgmtRuleAssignmentDbItem> PrivElevationAssignments { get; set; }
        /// <summary>
        /// Action definitions, one set per action kind; each kind has a matching VUEMAssigned set
        /// below that holds its assignments.
        /// </summary>
        public DbSet<VUEMAppDbItem> VUEMApps { get; set; }
        public DbSet<VUEMPrinterDbItem> VUEMPrinters { get; set; }
        public DbSet<VUEMNetDriveDbItem> VUEMNetDrives { get; set; }
        public DbSet<VUEMVirtualDriveDbItem> VUEMVirtualDrives { get; set; }
        public DbSet<VUEMRegValueDbItem> VUEMRegValues { get; set; }
        public DbSet<VUEMEnvVariableDbItem> VUEMEnvVariables { get; set; }
        public DbSet<VUEMPortDbItem> VUEMPorts { get; set; }
        public DbSet<VUEMIniFilesOpDbItem> VUEMIniFilesOps { get; set; }
        public DbSet<VUEMExtTaskDbItem> VUEMExtTasks { get; set; }
        public DbSet<VUEMFileSystemOpDbItem> VUEMFileSystemOps { get; set; }
        public DbSet<VUEMUserDSNDbItem> VUEMUserDSNs { get; set; }
        public DbSet<VUEMFileAssocDbItem> VUEMFileAssocs { get; set; }
        public DbSet<VUEMAssignedAppDbItem> VUEMAssignedApps { get; set; }
        public DbSet<VUEMAssignedPrinterDbItem> VUEMAssignedPrinters { get; set; }
        public DbSet<VUEMAssignedNetDriveDbItem> VUEMAssignedNetDrives { get; set; }
        public DbSet<VUEMAssignedVirtualDriveDbItem> VUEMAssignedVirtualDrives { get; set; }
        public DbSet<VUEMAssignedRegValueDbItem> VUEMAssignedRegValues { get; set; }
        public DbSet<VUEMAssignedEnvVariableDbItem> VUEMAssignedEnvVariables { get; set; }
        public DbSet<VUEMAssignedPortDbItem> VUEMAssignedPorts { get; set; }
        public DbSet<VUEMAssignedIniFilesOpDbItem> VUEMAssignedIniFilesOps { get; set; }
        public DbSet<VUEMAssignedExtTaskDbItem> VUEMAssignedExtTasks { get; set; }
        public DbSet<VUEMAssignedFileSystemOpDbItem> VUEMAssignedFileSystemOps { get; set; }
        public DbSet<VUEMAssignedUserDSNDbItem> VUEMAssignedUserDSNs { get; set; }
        public DbSet<VUEMAssignedFileAssocDbItem> VUEMAssignedFileAssocs { get; set; }
        /// <summary>
        /// Action groups, their templates, assignments and assignment properties, then group policy
        /// global settings, objects, registry operations and assignments.
        /// </summary>
        public DbSet<VUEMActionGroupDbItem> VUEMActionGroups { get; set; }
        public DbSet<VUEMActionGroupsTemplateDbItem> VUEMActionGroupsTemplates { get; set; }
        public DbSet<VUEMAssignedActionGroupDbItem> VUEMAssignedActionGroups { get; set; }
        public DbSet<VUEMAssignedActionGroupsPropertyDbItem> VUEMAssignedActionGroupsProperties { get; set; }
        public DbSet<GroupPolicyGlobalSettingDbItem> GroupPolicyGlobalSettings { get; set; }
        public DbSet<GroupPolicyObjectDbItem> GroupPolicyObjects { get; set; }
        public DbSet<GroupPolicyRegOperationDbItem> GroupPolicyRegOperations { get; set; }
        public DbSet<GroupPolicyAssignmentDbItem> GroupPolicyAssignments { get; set; }
        /// <summary>
        /// VUEMObrotroOptimizerTemplatesHash below keeps a singular name, unlike its neighbours;
        /// queries must use it exactly as written.
        /// </summary>
        public DbSet<VUEMObrotroOptimizerConfigurationsDbItem> VUEMObrotroOptimizerConfigurations { get; set; }

        public DbSet<VUEMObrotroOptimizerTemplatesHashDbItem> VUEMObrotroOptimizerTemplatesHash { get; set; }
        /// <summary>
        /// Process hierarchy control settings, rules and assignments, with MatchInfo between them,
        /// and finally event triggers and their associations.
        /// </summary>
        public DbSet<ProcessHierarchyControlSettingDbItem> ProcessHierarchyControlSettings { get; set; }
        public DbSet<ProcessHierarchyControlRuleDbItem> ProcessHierarchyControlRules { get; set; }
        public DbSet<MatchInfoDbItem> MatchInfo { get; set; }
        public DbSet<ProcessHierarchyControlAssignmentDbItem> ProcessHierarchyControlAssignments { get; set; }
        public DbSet<EventTriggerDbItem> EventTriggers { get; set; }
        public DbSet<EventTriggerAssociationDbItem> EventTriggerAssociations { get; set; }
    }
}
