// Stand-in for the Dotmim.Sync.Sqlite 0.x provider (not served by NuGet here): the local side of a
// sync kept in one SQLite file. It makes the tables of the schema it is given, applies the rows
// the other side sends and keeps the scope rows. The file keeps no change tracking, so it has no
// changes of its own to send: the synced tables are a read-only copy.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dotmim.Sync.Batch;
using Dotmim.Sync.Data;
using Dotmim.Sync.Enumerations;
using Dotmim.Sync.Messages;
using Microsoft.Data.Sqlite;

namespace Dotmim.Sync.Sqlite
{
    public class SqliteSyncProvider : IProvider
    {
        private CancellationToken cancellationToken;

        public SqliteSyncProvider(string filePath)
        {
            this.ConnectionString = new SqliteConnectionStringBuilder { DataSource = filePath }.ConnectionString;
        }

        public string ConnectionString { get; }

        public SyncOptions Options { get; } = new SyncOptions();

        public SyncConfiguration Configuration { get; private set; } = new SyncConfiguration();

        public virtual DbConnection CreateConnection()
        {
            return new SqliteConnection(this.ConnectionString);
        }

        public void SetOptions(Action<SyncOptions> options) => options?.Invoke(this.Options);

        public void SetConfiguration(Action<SyncConfiguration> configuration) => configuration?.Invoke(this.Configuration);

        public void SetCancellationToken(CancellationToken token) => this.cancellationToken = token;

        /// <summary>
        /// Progress is not reported in this stub, while the library's provider passes a report for
        /// each step to the progress object it is given.
        /// </summary>
        public void SetProgress(IProgress<ProgressArgs> progress)
        {
        }

        /// <summary>
        /// The interceptor is dropped here, so no session hook runs, while the library calls
        /// interceptors at its steps.
        /// </summary>
        public void SetInterceptor(InterceptorBase interceptorBase)
        {
        }

        public Task<(SyncContext context, SyncConfiguration serverSchema)> BeginSessionAsync(SyncContext context, MessageBeginSession message)
        {
            return Task.FromResult((context, this.Configuration));
        }

        public Task<(SyncContext context, List<ScopeInfo> scopes)> EnsureScopesAsync(SyncContext context, MessageEnsureScopes messsage)
        {
            using (var connection = this.OpenConnection())
            {
                Execute(connection, null, $"CREATE TABLE IF NOT EXISTS {Quote(messsage.ScopeInfoTableName)} (sync_scope_id BLOB NOT NULL PRIMARY KEY, sync_scope_name TEXT NOT NULL, scope_is_local INTEGER NOT NULL, scope_last_sync TEXT NULL, scope_last_sync_timestamp INTEGER NULL);");

                ScopeInfo scope = null;
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = $"SELECT sync_scope_id, scope_last_sync, scope_last_sync_timestamp FROM {Quote(messsage.ScopeInfoTableName)} WHERE sync_scope_name = @name AND scope_is_local = 1;";
                    AddParameter(command, "@name", messsage.ScopeName);
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            scope = new ScopeInfo
                            {
                                Id = new Guid((byte[])reader[0]),
                                Name = messsage.ScopeName,
                                IsLocal = true,
                                LastSync = reader.IsDBNull(1) ? (DateTime?)null : DateTime.Parse(reader.GetString(1)),
                                LastSyncTimestamp = reader.IsDBNull(2) ? 0 : reader.GetInt64(2),
                                IsNewScope = reader.IsDBNull(1)
                            };
                        }
                    }
                }

                if (scope == null)
                {
                    scope = new ScopeInfo { Id = Guid.NewGuid(), Name = messsage.ScopeName, IsLocal = true, IsNewScope = true };
                    this.WriteScope(connection, messsage.ScopeInfoTableName, scope);
                }

                return Task.FromResult((context, new List<ScopeInfo> { scope }));
            }
        }

        public Task<(SyncContext context, DmSet serverSchema)> EnsureSchemaAsync(SyncContext context, MessageEnsureSchema message)
        {
            return Task.FromResult((context, message.Schema));
        }

        public Task<SyncContext> EnsureDatabaseAsync(SyncContext context, MessageEnsureDatabase message)
        {
            using (var connection = this.OpenConnection())
            {
                foreach (var table in message.Schema?.Tables ?? new List<DmTable>())
                {
                    var columns = table.Columns.Select(c => $"{Quote(c.ColumnName)} {SqliteType(c.DataType)}{(c.AllowDBNull ? string.Empty : " NOT NULL")}").ToList();
                    if (table.PrimaryKeys.Any())
                    {
                        columns.Add($"PRIMARY KEY ({string.Join(", ", table.PrimaryKeys.Select(Quote))})");
                    }

                    Execute(connection, null, $"CREATE TABLE IF NOT EXISTS {Quote(table.TableName)} ({string.Join(", ", columns)});");
                }
            }

            return Task.FromResult(context);
        }

        /// <summary>
        /// The timestamp is the machine clock's UTC ticks, while the library's SQLite provider asks
        /// the database for it.
        /// </summary>
        public Task<(SyncContext context, long localTimestamp)> GetLocalTimestampAsync(SyncContext context, MessageTimestamp message)
        {
            return Task.FromResult((context, DateTime.UtcNow.Ticks));
        }

        public Task<(SyncContext context, BatchInfo changes, DatabaseChangesSelected changesSelected)> GetChangeBatchAsync(SyncContext context, MessageGetChangesBatch message)
        {
            return Task.FromResult((context, new BatchInfo(true, this.Options.BatchDirectory), new DatabaseChangesSelected()));
        }

        /// <summary>
        /// All parts in one transaction: added and modified rows are written over the row with the
        /// same key, deleted rows are removed. A reinitializing sync empties the tables first.
        /// </summary>
        public Task<(SyncContext context, DatabaseChangesApplied changesApplied)> ApplyChangesAsync(SyncContext context, MessageApplyChanges message)
        {
            var applied = new DatabaseChangesApplied();

            using (var connection = this.OpenConnection())
            using (var transaction = connection.BeginTransaction())
            {
                if (context.SyncType == SyncType.Reinitialize)
                {
                    foreach (var table in message.Schema?.Tables ?? new List<DmTable>())
                    {
                        Execute(connection, transaction, $"DELETE FROM {Quote(table.TableName)};");
                    }
                }

                foreach (var part in message.Changes?.BatchPartsInfo ?? new List<BatchPartInfo>())
                {
                    this.cancellationToken.ThrowIfCancellationRequested();

                    foreach (var table in message.Changes.GetSet(part)?.Tables ?? new List<DmTable>())
                    {
                        foreach (var row in table.Rows)
                        {
                            using (var command = connection.CreateCommand())
                            {
                                command.Transaction = transaction;
                                if (row.RowState == DmRowState.Deleted)
                                {
                                    var keys = table.PrimaryKeys.Select(k => table.Columns.FindIndex(c => c.ColumnName == k)).ToList();
                                    command.CommandText = $"DELETE FROM {Quote(table.TableName)} WHERE {string.Join(" AND ", keys.Select(i => $"{Quote(table.Columns[i].ColumnName)} = @p{i}"))};";
                                    keys.ForEach(i => AddParameter(command, "@p" + i, row.ItemArray[i]));
                                }
                                else
                                {
                                    // Rows are written over with no conflict check, and
                                    // message.Policy is never read, while the library's provider
                                    // detects conflicts from its tracking data and settles them by
                                    // that policy.
                                    command.CommandText = $"INSERT OR REPLACE INTO {Quote(table.TableName)} ({string.Join(", ", table.Columns.Select(c => Quote(c.ColumnName)))}) VALUES ({string.Join(", ", table.Columns.Select((c, i) => "@p" + i))});";
                                    for (int i = 0; i < table.Columns.Count; i++)
                                    {
                                        AddParameter(command, "@p" + i, row.ItemArray[i]);
                                    }
                                }

                                command.ExecuteNonQuery();
                                applied.TotalAppliedChanges++;
                            }
                        }
                    }
                }

                transaction.Commit();
            }

            message.Changes?.Clear(true);

            return Task.FromResult((context, applied));
        }

        public Task<SyncContext> WriteScopesAsync(SyncContext context, MessageWriteScopes message)
        {
            using (var connection = this.OpenConnection())
            {
                foreach (var scope in message.Scopes)
                {
                    this.WriteScope(connection, message.ScopeInfoTableName, scope);
                }
            }

            return Task.FromResult(context);
        }

        public Task<SyncContext> EndSessionAsync(SyncContext context)
        {
            return Task.FromResult(context);
        }

        private DbConnection OpenConnection()
        {
            this.cancellationToken.ThrowIfCancellationRequested();

            var connection = this.CreateConnection();
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }

            return connection;
        }

        private void WriteScope(DbConnection connection, string scopeInfoTableName, ScopeInfo scope)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = $"INSERT OR REPLACE INTO {Quote(scopeInfoTableName)} (sync_scope_id, sync_scope_name, scope_is_local, scope_last_sync, scope_last_sync_timestamp) VALUES (@id, @name, @isLocal, @lastSync, @timestamp);";
                AddParameter(command, "@id", scope.Id.ToByteArray());
                AddParameter(command, "@name", scope.Name);
                AddParameter(command, "@isLocal", scope.IsLocal ? 1 : 0);
                AddParameter(command, "@lastSync", scope.LastSync?.ToString("o"));
                AddParameter(command, "@timestamp", scope.LastSync.HasValue ? (object)scope.LastSyncTimestamp : null);
                command.ExecuteNonQuery();
            }
        }

        private static void Execute(DbConnection connection, DbTransaction transaction, string sql)
        {
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        private static void AddParameter(DbCommand command, string name, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        private static string Quote(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        private static string SqliteType(Type type)
        {
            if (type == typeof(bool) || type == typeof(byte) || type == typeof(short) || type == typeof(int) || type == typeof(long))
            {
                return "INTEGER";
            }

            if (type == typeof(float) || type == typeof(double))
            {
                return "REAL";
            }

            return type == typeof(byte[]) || type == typeof(Guid) ? "BLOB" : "TEXT";
        }
    }
}
