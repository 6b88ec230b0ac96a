/*
 * Read helpers over an open connection for sync metadata: GlobalParameters as a dictionary, the
 * schema version and instance id parsed from it, the EncryptedData version stamp and the
 * VUEMParameters version, plus two SQL Server methods that check for the scope table and purge old
 * scope rows in batches. Each query uses its own command with a 300-second timeout, except the
 * purge at 900.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;

namespace Obrotro.Wem.DBSync.Common;

public static class SyncDataExtension
{
    /// <summary>
    /// Re-reads the whole GlobalParameters table on every call; a missing row and a non-numeric
    /// value end in the same ArgumentException, e.g. "12" returns 12, "v12" throws.
    /// </summary>
    public static long GetSyncSchemaVersion(this DbConnection connection)
    {
        string version;
        if (GetGlobalParameters(connection).TryGetValue("SyncSchemaVersion", out version) && long.TryParse(version, out var schemaVersion))
        {
            return schemaVersion;
        }

        throw new ArgumentException("Cannot get sync schema version.");
    }

    public static Guid GetDatabaseInstanceId(this DbConnection connection)
    {
        string instanceId;
        if (GetGlobalParameters(connection).TryGetValue("InstanceId", out instanceId) && Guid.TryParse(instanceId, out var id))
        {
            return id;
        }

        throw new ArgumentException("Cannot get database instance id.");
    }

    /// <summary>
    /// Not an extension method, unlike its neighbours. A NULL column becomes empty text through
    /// DBNull's ToString.
    /// </summary>
    public static IDictionary<string, string> GetGlobalParameters(DbConnection connection)
    {
        using (DbCommand command = connection.CreateCommand())
        {
            command.CommandText = "SELECT * FROM GlobalParameters";
            command.CommandTimeout = 300;
            using (DbDataReader reader = command.ExecuteReader())
            {
                var result = new Dictionary<string, string>();
                while (reader.Read())
                {
                    string key = reader["Setting"].ToString();
                    string value = reader["Value"].ToString();
                    // Duplicate settings do not throw; the indexer keeps the last row read.
                    result[key] = value;
                }
                return result;
            }
        }
    }

    /// <summary>
    /// No matching row gives null and a NULL RevisionId gives DBNull; either makes the unboxing
    /// cast throw, as does any boxed type other than long.
    /// </summary>
    public static long GetEncryptedDataVersionStamp(this DbConnection connection)
    {
        using (DbCommand command = connection.CreateCommand())
        {
            command.CommandText = "SELECT RevisionId FROM EncryptedData WHERE Name = 'VersionStamp' AND IdSite = 1";
            command.CommandTimeout = 300;
            return (long)command.ExecuteScalar();
        }
    }

    public static Version GetDatabaseVersion(this DbConnection connection)
    {
        using (DbCommand command = connection.CreateCommand())
        {
            command.CommandText = "SELECT [Value] FROM VUEMParameters WHERE [Name] = 'VersionInfo'";
            command.CommandTimeout = 300;
            return Version.Parse(command.ExecuteScalar().ToString());
        }
    }

    /* SQLSERVER SPECIFIC METHODS */
    public static bool IsDatabaseProvisionedForSync(this SqlConnection connection)
    {
        // Looks only in the dbo schema; the IF/ELSE yields a T-SQL int, matching the (int) cast.
        using (SqlCommand command = connection.CreateCommand())
        {
            command.CommandText = "IF EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = N'dbo' AND TABLE_NAME = @ScopeTableName) SELECT 1 ELSE SELECT 0";
            command.CommandTimeout = 300;
            command.Parameters.AddWithValue("@ScopeTableName", SyncDatabaseNames.ScopeInfoTableName);
            return (int)command.ExecuteScalar() == 1;
        }
    }

    /// <summary>
    /// deleted is reset first and grows per batch, so after an exception it still holds the rows
    /// removed before the failure.
    /// </summary>
    public static void DeleteExpiredSyncScopes(this SqlConnection connection, ref long deleted)
    {
        int deletedTrx;
        int trx = 0;
        deleted = 0;
        // Removes non-local scopes older than the newest-synced scope among those last synced two
        // or more weeks ago; if none qualifies the subquery is NULL and nothing is deleted.
        string delScopesCommand = "DELETE TOP (10000) FROM [ds_scope_info] WHERE [scope_is_local] = 0 AND [scope_timestamp] < (SELECT TOP 1 [scope_timestamp] FROM [ds_scope_info] WHERE [scope_last_sync] <= DATEADD(week, -2, GETDATE()) ORDER BY [scope_last_sync] DESC)";
        using (var command = connection.CreateCommand())
        {
            command.CommandText = delScopesCommand;
            command.CommandTimeout = 900;

            // Stops when a batch deletes nothing or after 10000 batches, at most 100,000,000 rows;
            // e.g. 25,000 rows run as 10000, 10000, 5000, then 0.
            while ((trx < 10000) && (deletedTrx = command.ExecuteNonQuery()) > 0)
            {
                deleted += Convert.ToInt64(deletedTrx);
                trx++;
            }
        }
    }
}
