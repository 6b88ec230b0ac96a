/*
 * Builds SQL Server object names for sync provisioning from a shared "ds_" prefix: the scope
 * table, tracking-table affixes, and per-table stored procedure and bulk type names.
 * GetSyncStoredProceduresForTable returns a new array on each call, one name per suffix in suffix
 * order.
 */
using System.Linq;

namespace Obrotro.Wem.DBSync.Common;

public static class SyncDatabaseNames
{
    /* GENERIC CONSTANTS */
    public const string ScopeInfoTableName = "ds_scope_info";

    /* MSSQL SERVER CONSTANTS */
    public const string StoredProceduresPrefix = "ds_";
    /// <summary>
    /// Twelve suffixes; for table VUEMApps the first name is ds_VUEMApps_selectchanges and the last
    /// ds_VUEMApps_bulkdelete.
    /// </summary>
    private static readonly string[] SyncStoredProceduresSuffixes = new string[]
    {
        "_selectchanges",
        "_selectrow",
        "_insert",
        "_update",
        "_delete",
        "_insertmetadata",
        "_updatemetadata",
        "_deletemetadata",
        "_reset",
        "_bulkinsert",
        "_bulkupdate",
        "_bulkdelete"
    };

    public const string TrackingTablesPrefix = "ds_";
    public const string TrackingTablesSuffix = "_tracking";

    public const string TriggersPrefix = "ds_";

    public static string[] GetSyncStoredProceduresForTable(string table)
    {
        return SyncStoredProceduresSuffixes.Select(suffix => StoredProceduresPrefix + table + suffix).ToArray();
    }

    /// <summary>
    /// E.g. VUEMApps gives ds_VUEMApps_BulkType, with a capitalised suffix unlike the lowercase
    /// procedure suffixes.
    /// </summary>
    public static string GetBulkTypeNameForTable(string table)
    {
        return StoredProceduresPrefix + table + "_BulkType";
    }
}
