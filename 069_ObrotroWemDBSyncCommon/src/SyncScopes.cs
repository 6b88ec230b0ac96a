/*
 * Holds two sync scope names and the ordered table list for each; the public properties hand out
 * copies, so callers cannot reorder the shared arrays. In both lists a table comes after those
 * whose ids the cache entities reference: AppLockerRules precedes its condition tables,
 * AppLockerRuleHashConditions precedes AppLockerRuleFileHashes, GroupPolicyObjects precedes
 * GroupPolicyRegOperations and GroupPolicyAssignments, and EventTriggers precedes
 * EventTriggerAssociations. SyncProvisionTables reuses the broker list, so provisioning covers the
 * broker tables.
 */
using System.Linq;

namespace Obrotro.Wem.DBSync.Common;

/// <summary>
/// A non-static class whose members are all static, so no instance is ever needed.
/// </summary>
public class SyncScopes
{
    /// <summary>
    /// The two scope names; the table lists below carry the matching Agent and Broker prefixes.
    /// </summary>
    public const string AgentCacheSyncScopeName = "AgentCache";
    public const string BrokerCacheSyncScopeName = "BrokerCache";

    // Beware: order matters here!
    private static readonly string[] _orderedAgentCacheTables = new string[]{
        "GlobalParameters",
        "VUEMSites",
        "VUEMParameters",
        "VUEMItems",
        "VUEMAgentSettings",
        "VUEMSystemUtilities",
        "VUEMEnvironmentalSettings",
        "VUEMUPMSettings",
        "VUEMPersonaSettings",
        "VUEMUSVSettings",
        "VUEMKioskSettings",
        "VUEMSystemMonitoringSettings",
        "VUEMFiltersConditions",
        "VUEMFiltersRules",
        "AppLockerSettings",
        "AppLockerRules",
        "AppLockerRulePathConditions",
        "AppLockerRulePublisherConditions",
        "AppLockerRuleHashConditions",
        "AppLockerRuleFileHashes",
        "AppLockerRuleAssignments",
        "PrivElevationSettings",
        "PrivElevationRules",
        "PrivElevationPublisherConditions",
        "PrivElevationPathConditions",
        "PrivElevationHashConditions",
        "PrivElevationRuleFileHashes",
        "PrivElevationAssignments",
        "VUEMApps",
        "VUEMPrinters",
        "VUEMNetDrives",
        "VUEMVirtualDrives",
        "VUEMRegValues",
        "VUEMEnvVariables",
        "VUEMPorts",
        "VUEMIniFilesOps",
        "VUEMExtTasks",
        "VUEMFileSystemOps",
        "VUEMUserDSNs",
        "VUEMFileAssocs",
        "VUEMAssignedApps",
        "VUEMAssignedPrinters",
        "VUEMAssignedNetDrives",
        "VUEMAssignedVirtualDrives",
        "VUEMAssignedRegValues",
        "VUEMAssignedEnvVariables",
        "VUEMAssignedPorts",
        "VUEMAssignedIniFilesOps",
        "VUEMAssignedExtTasks",
        "VUEMAssignedFileSystemOps",
        "VUEMAssignedUserDSNs",
        "VUEMAssignedFileAssocs",
        "VUEMActionGroups", 
        "VUEMActionGroupsTemplates",
        "VUEMAssignedActionGroups", 
        "VUEMAssignedActionGroupsProperties",
        "GroupPolicyGlobalSettings",
        "GroupPolicyObjects",
        "GroupPolicyRegOperations",
        "GroupPolicyAssignments",
        "ProcessHierarchyControlSettings",
        "MatchInfo",
        "ProcessHierarchyControlRules",
        "ProcessHierarchyControlAssignments",
        
        "VUEMObrotroOptimizerTemplatesHash",
        "VUEMObrotroOptimizerConfigurations",
        "EventTriggers",
	    "EventTriggerAssociations"
    };

    /// <summary>
    /// 71 tables: the agent list's 68 in the same relative order, plus EncryptedData after
    /// VUEMSites, VUEMADObjects after VUEMParameters and VUEMAgents after VUEMItems. Adding a table
    /// to one list does not add it to the other, so a table both scopes need must be inserted into
    /// each at the matching position.
    /// </summary>
    private static readonly string[] _orderedBrokerCacheTables = new string[]{
        "GlobalParameters",
        "VUEMSites",
        "EncryptedData",
        "VUEMParameters",
        "VUEMADObjects",
        "VUEMItems",
        "VUEMAgents",
        "VUEMAgentSettings",
        "VUEMSystemUtilities",
        "VUEMEnvironmentalSettings",
        "VUEMUPMSettings",
        "VUEMPersonaSettings",
        "VUEMUSVSettings",
        "VUEMKioskSettings",
        "VUEMSystemMonitoringSettings",
        "VUEMFiltersConditions",
        "VUEMFiltersRules",
        "AppLockerSettings",
        "AppLockerRules",
        "AppLockerRulePathConditions",
        "AppLockerRulePublisherConditions",
        "AppLockerRuleHashConditions",
        "AppLockerRuleFileHashes",
        "AppLockerRuleAssignments",
        "PrivElevationSettings",
        "PrivElevationRules",
        "PrivElevationPublisherConditions",
        "PrivElevationPathConditions",
        "PrivElevationHashConditions",
        "PrivElevationRuleFileHashes",
        "PrivElevationAssignments",
        "VUEMApps",
        "VUEMPrinters",
        "VUEMNetDrives",
        "VUEMVirtualDrives",
        "VUEMRegValues",
        "VUEMEnvVariables",
        "VUEMPorts",
        "VUEMIniFilesOps",
        "VUEMExtTasks",
        "VUEMFileSystemOps",
        "VUEMUserDSNs",
        "VUEMFileAssocs",
        "VUEMAssignedApps",
        "VUEMAssignedPrinters",
        "VUEMAssignedNetDrives",
        "VUEMAssignedVirtualDrives",
        "VUEMAssignedRegValues",
        "VUEMAssignedEnvVariables",
        "VUEMAssignedPorts",
        "VUEMAssignedIniFilesOps",
        "VUEMAssignedExtTasks",
        "VUEMAssignedFileSystemOps",
        "VUEMAssignedUserDSNs",
        "VUEMAssignedFileAssocs",
        "VUEMActionGroups",
        "VUEMActionGroupsTemplates",
        "VUEMAssignedActionGroups",
        "VUEMAssignedActionGroupsProperties",
        "GroupPolicyGlobalSettings",
        "GroupPolicyObjects",
        "GroupPolicyRegOperations",
        "GroupPolicyAssignments",
        "ProcessHierarchyControlSettings",
        "MatchInfo",
        "ProcessHierarchyControlRules",
        "ProcessHierarchyControlAssignments",
        
        "VUEMObrotroOptimizerTemplatesHash",
        "VUEMObrotroOptimizerConfigurations",
	    "EventTriggers",
	    "EventTriggerAssociations"
    };

    /// <summary>
    /// ToArray copies on every read, so sorting or editing the result leaves the ordered source
    /// intact, and each access allocates a new array.
    /// </summary>
    public static string[] AgentCacheTables => _orderedAgentCacheTables.ToArray();
    public static string[] BrokerCacheTables => _orderedBrokerCacheTables.ToArray();
    /// <summary>
    /// Goes through BrokerCacheTables, so it returns a separate copy of the same 71 names in the
    /// same order.
    /// </summary>
    public static string[] SyncProvisionTables => BrokerCacheTables;
}
