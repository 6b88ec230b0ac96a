/*
 * Keeps a local encrypted SQLite agent cache in step with a remote sync service. Run opens the
 * service client, inspects any existing cache file through a read-only connection to choose full,
 * delta or unsupported mode, and for delta mode loads a cached schema and remote timestamp into
 * fields. DoSync then runs a Dotmim.Sync SyncAgent with a timeout, after which SyncEncryptedData
 * and SaveSyncSchema reopen the cache writable to store encrypted items and the schema for the
 * next run. The shared _localConn is opened only through OpenLocalConnection and released through
 * CloseLocalConnection between phases. A failed sync is retried once as a full sync, unless it was
 * cancelled or wraps a FaultException.
 */
using System;
using Dravenor.Vuem.Common.Libraries;
using Obrotro.Wem.DBSync.Common;
using Obrotro.Wem.DBSync.Common.Logging;
using Obrotro.Wem.DBSync.Contract;
using System.IO;
using Microsoft.Data.Sqlite;
using Dotmim.Sync.Sqlite;
using Dotmim.Sync;
using Dotmim.Sync.Enumerations;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Data.Common;
using System.Threading.Tasks;
using System.Threading;
using System.ServiceModel;
using Newtonsoft.Json;

namespace Obrotro.Wem.DBSync.Client.Agent
{
    /// <summary>
    /// Sync agent information from server database to local cache.
    /// </summary>
    internal class SyncTask : IDisposable
    {
        #region Fields

        /// <summary>
        /// Agent cache folder name in temp folder.
        /// </summary>
        private const string BatchDirName = "WemAgentDbSync";

        /// <summary>
        /// Temp folder for syncing.
        /// </summary>
        private readonly string _tempDir;

        /// <summary>
        /// Batch directory name for current sync.
        /// </summary>
        private readonly string _uid;

        /// <summary>
        /// Sync service client instance.
        /// </summary>
        private readonly AgentSyncNetClient _client;
        
        /// <summary>
        /// Local cache connection.
        /// </summary>
        private SqliteConnection _localConn;

        /// <summary>
        /// Cached sync schema for delta sync.
        /// </summary>
        private byte[] _cachedSyncSchema;

        /// <summary>
        /// Cached remote timestamp.
        /// </summary>
        private long? _cachedRemoteTimestamp;

        /// <summary>
        /// Flag to indicate dispose state.
        /// </summary>
        private bool _disposed;

        #endregion

        #region Properties

        /// <summary>
        /// Batch folder of current sync task.
        /// </summary>
        private string BatchDir => Path.Combine(_tempDir, BatchDirName, _uid);

        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// Create an instance of <see cref="SyncTask"/>.
        /// </summary>
        public SyncTask()
        {
            // The temp path plus a fresh GUID gives each instance its own BatchDir, so Dispose can
            // delete that folder recursively without touching another run's batch files.
            _tempDir = Path.GetTempPath();
            _uid = Guid.NewGuid().ToString();
            // The client is only constructed here; Run must call Open before anything uses
            // Channel, and Dispose releases it.
            _client = new AgentSyncNetClient();
        }

        #endregion

        #region Public Methods
        
        /// <summary>
        /// Do agent cache sync.
        /// </summary>
        /// <returns>Sync status error type.</returns>
        public SyncError Run()
        {

            // Run returns only NoError or UnsupportedRemoteDatabase; every other failure (status
            // lookup, timeout, encrypted data, a failed retry) leaves this method as an exception
            // rather than as a SyncError value.
            ConsoleLogger.Log(LogLevel.Important, "Start WEM agent cache synchronization...", nameof(Run));

            // show cache path
            ConsoleLogger.Log(LogLevel.Important, $"Agent cache file: {Options.CachePath}", nameof(Run));

            // create agent cache directory no matter what
            var cacheDir = Path.GetDirectoryName(Options.CachePath);
            // The folder must exist before the sync provider or OpenLocalConnection work with the
            // cache file path, including the first run when no cache exists yet.
            if (!Directory.Exists(cacheDir))
            {
                if (Options.Verbose)
                    ConsoleLogger.Log(LogLevel.Info, $"Create agent cache folder: {cacheDir}", nameof(Run));
                Directory.CreateDirectory(cacheDir);
            }

            // open service connection
            _client.Open();

            // check sync mode
            SyncMode mode;
            Version cachedVer;
            // Without a cache file _localConn stays null, and ChechCacheSyncMode then returns
            // FullSync once the remote support check passes.
            if (File.Exists(Options.CachePath))
            {
                // open local cache
                try
                {
                    // Opened with the default read-only mode, so choosing the sync mode does not
                    // write to the cache.
                    OpenLocalConnection();
                }
                catch (Exception e)
                {
                    ConsoleLogger.Log(LogLevel.Warning, $"Failed to open local cache database. Exception: {e}", nameof(Run));
                    // Resets _localConn to null after a failed open, because OpenLocalConnection
                    // keeps a field it assigned before the key test, and a null connection makes
                    // ChechCacheSyncMode choose FullSync.
                    CloseLocalConnection();
                }

                // check remote version and compare with local one
                mode = ChechCacheSyncMode(out cachedVer);

                // mode should be delta sync
                if (mode == SyncMode.DeltaSync)
                {
                    // get cached sync schema for delta sync
                    GetCachedSyncSchema(cachedVer);

                    // get cached remote timestamp
                    GetCachedRemoteTimestamp();
                }

                // Released before DoSync because a full sync deletes the cache file and the sync
                // provider opens the file itself; the later steps open their own writable
                // connection.
                CloseLocalConnection();
            }
            else
                mode = ChechCacheSyncMode(out cachedVer);

            // check mode
            if (mode == SyncMode.Unsupported)
                return SyncError.UnsupportedRemoteDatabase;

            // do sync
            try
            {
                // DBSyncRetryException comes only from DoSync's AggregateException handler;
                // TimeoutException and DBSyncException pass straight out of Run.
                DoSync(mode);
            }
            catch (DBSyncRetryException)
            {
                // The retry always runs as FullSync, so the cache file is deleted and rebuilt
                // whatever mode failed; any exception from this second attempt, including another
                // DBSyncRetryException, is not caught here.
                ConsoleLogger.Log(LogLevel.Warning, "Error happened while synchronizing agent cache. Retry once.", nameof(Run));
                // refresh channel
                _client.Reset();
                // retry once with full sync
                DoSync(SyncMode.FullSync);
            }

            // Reached only when the first attempt or the single retry finished without throwing.
            return SyncError.NoError;
        }

        /// <summary>
        /// Get cached remote timestamp.
        /// </summary>
        private void GetCachedRemoteTimestamp()
        {
            // Any failure is only logged, leaving _cachedRemoteTimestamp unset; DoSync then does
            // not pass a timestamp to the remote provider.
            try
            {
                if (Options.Verbose)
                    ConsoleLogger.Log(LogLevel.Info, "Try to get cached remote timestamp...", nameof(GetCachedRemoteTimestamp));

                // Relies on the read-only connection Run opens before calling this method and
                // closes afterwards.
                if (_localConn == null)
                    throw new ArgumentNullException("Invalid local database connection.");

                using (var cmd = _localConn.CreateCommand())
                {
                    // Reads the last-sync timestamp from the row whose scope_is_local is 0;
                    // ExecuteScalar returns only the first column of the first row, or null when
                    // no row matches.
                    cmd.CommandText = "SELECT [scope_last_sync_timestamp] FROM [ds_scope_info] WHERE [scope_is_local] = 0;";
                    // Microsoft.Data.Sqlite returns SQLite integers as Int64, so a stored integer
                    // survives the "as long?" cast, while NULL, a missing row or a non-integer
                    // value becomes null.
                    var ts = cmd.ExecuteScalar() as long?;
                    if (Options.Verbose)
                        ConsoleLogger.Log(LogLevel.Info, $"Cached remote timestamp: {ts}", nameof(GetCachedRemoteTimestamp));
                    _cachedRemoteTimestamp = ts;
                }
            }
            catch (Exception e)
            {
                ConsoleLogger.Log(LogLevel.Warning, $"Cannot get cached remote timestamp. Exception: {e.Message}", nameof(GetCachedRemoteTimestamp));
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Do agent cache sync.
        /// </summary>
        /// <param name="mode">Sync mode.</param>
        private void DoSync(SyncMode mode)
        {
            // remove local cache for full sync
            if (mode == SyncMode.FullSync && File.Exists(Options.CachePath))
            {
                // Deleting the file gives the local provider an empty database; the LocalValues,
                // EncryptedData and sync_schema_cache tables are recreated later in the same run.
                if (Options.Verbose)
                    ConsoleLogger.Log(LogLevel.Info, "Remove existing agent local cache database...", nameof(DoSync));

                File.Delete(Options.CachePath);
            }

            // setup provider
            var remote = new AgentSyncProxyProvider(_client);
            // Batch files for this run are written under BatchDir, which Dispose removes.
            remote.SetOptions(options => { 
                options.BatchDirectory = BatchDir;    // set sync options
                options.CleanMetadatas = true;        // clean metadata tables(since some data will be cleaned every time)
            });
            // Both cached values apply only to DeltaSync, so the full-sync retry ignores them even
            // when Run loaded them.
            if (mode == SyncMode.DeltaSync && _cachedRemoteTimestamp.HasValue)
            {
                // set cached remote timestamp
                remote.CachedRemoteTimestamp = _cachedRemoteTimestamp;
            }

            // _cachedSyncSchema is null whenever GetCachedSyncSchema rejected the stored schema,
            // and then no LocalSchema is handed to the provider.
            if (mode == SyncMode.DeltaSync && _cachedSyncSchema != null)
            {
                // use cached sync schema for delta sync
                remote.LocalSchema = _cachedSyncSchema;
            }

            // Uses the same cache path and key that OpenLocalConnection uses, so the later
            // writable connection opens the database this provider wrote.
            var local = new SqlcipherAgentLocalProvider(Options.CachePath, Options.CacheKey);
            // "AgentCache" is the scope name passed to the SyncAgent.
            var synAgent = new SyncAgent("AgentCache", local, remote);

            // Create a cancellation token and cancel it when timeout
            CancellationTokenSource cts = new CancellationTokenSource();

            // create sync task
            ConsoleLogger.Log(LogLevel.Important,
                $"Create agent cache sync task. Sync timeout: {Options.SyncTimeout}s", nameof(DoSync));

            // A full sync runs as SyncType.Reinitialize and a delta sync as SyncType.Normal; the
            // one token goes to both Task.Run and SynchronizeAsync, so a cancel applies whether or
            // not the task has started.
            Task<SyncContext> syncTask = Task.Run(() => 
                synAgent.SynchronizeAsync(
                    mode == SyncMode.FullSync ? SyncType.Reinitialize : SyncType.Normal, 
                    cts.Token), 
                cts.Token);

            // wait sync task
            try
            {
                // Wait returns false once Options.SyncTimeout seconds pass; for example a value of
                // 300 allows five minutes. A sync that faults in time makes Wait throw an
                // AggregateException, handled below.
                if (!syncTask.Wait(TimeSpan.FromSeconds(Options.SyncTimeout)))
                {
                    // After cancelling, the unbounded Wait lets the task finish before the method
                    // moves on, so the sync is no longer running when the caller retries or
                    // disposes; the exception from the cancelled task is discarded.
                    cts.Cancel();

                    // wait task complete
                    try
                    {
                        syncTask.Wait();
                    }
                    catch { }

                    // TimeoutException is not an AggregateException, so it escapes this method's
                    // catch and Run's retry catch: a timeout is never retried.
                    throw new TimeoutException("Agent cache sync timed out.");
                }

                // The task has completed here, so Result does not block; the SyncContext text is
                // used for the log and the report.
                var syncResult = syncTask.Result.ToString();

                // sync encrypted data also
                SyncEncryptedData();

                // Logged only after SyncEncryptedData succeeded; its DBSyncException escapes both
                // this method and Run without a retry.
                ConsoleLogger.Log(LogLevel.Important, $"Agent cache sync successfully finished. Result:{Environment.NewLine}{syncResult}", nameof(DoSync));
                ConsoleLogger.Report(syncResult);

                // save sync schema for next delta sync
                if (remote.RemoteSchema != null)
                    SaveSyncSchema(remote.RemoteSchema);
            }
            catch (AggregateException e)
            {
                // retry starts true and is cleared by a cancellation or by a SyncException
                // wrapping a FaultException; Handle returns true for each inner exception, so all
                // are logged and none is rethrown from Handle.
                bool retry = true;
                e.Flatten().Handle(ex =>
                {
                    if (ex is OperationCanceledException || ex is TaskCanceledException)
                        retry = false;
                    if (ex is SyncException)
                    {
                        // A SyncException with a service fault as its inner exception also turns
                        // off the retry.
                        if (ex.InnerException is FaultException)
                            retry = false;
                    }
                    ConsoleLogger.Log(LogLevel.Error, ex, nameof(DoSync));
                    return true;
                });

                // If any inner exception cleared retry, the whole failure becomes DBSyncException;
                // otherwise Run catches the retry exception and tries once more.
                if (retry)
                    throw new DBSyncRetryException("Retry sync once.");

                throw new DBSyncException("Error happened while synchronizing agent cache.");
            }
        }

        /// <summary>
        /// Get DB value from object.
        /// </summary>
        /// <param name="data">Input data.</param>
        /// <returns>DB value.</returns>
        private object GetDataObject(object data)
        {
            // ADO.NET parameters take DBNull.Value rather than null for SQL NULL, so null item
            // fields are stored as NULL.
            if (data == null)
                return DBNull.Value;

            return data;
        }

        /// <summary>
        /// Sync encrypted database.
        /// </summary>
        private void SyncEncryptedData()
        {
            // Declared outside try so the finally block can dispose it on every path.
            RSAEncryptionHelper helper = null;

            try
            {
                if (Options.Verbose)
                    ConsoleLogger.Log(LogLevel.Info, "Synchronizing encrypted data from remote server...",
                        nameof(SyncEncryptedData));

                // open local cache
                CloseLocalConnection();
                // Closing first matters because OpenLocalConnection returns early while any
                // connection exists, which could be read-only; passing false opens it writable.
                OpenLocalConnection(false);

                // write agent hardware id
                if (!string.IsNullOrEmpty(Options.AgentHardwareId))
                {
                    if (Options.Verbose)
                        ConsoleLogger.Log(LogLevel.Info, $"Writing agent hardware id {Options.AgentHardwareId} to local cache...", nameof(SyncEncryptedData));

                    // create local value table
                    using (var cmd = _localConn.CreateCommand())
                    {
                        // The UNIQUE constraint on ValueName is what lets the upsert below use ON
                        // CONFLICT(ValueName).
                        cmd.CommandText = "CREATE TABLE IF NOT EXISTS LocalValues (ValueId INTEGER PRIMARY KEY, ValueName TEXT NOT NULL UNIQUE, ValueData TEXT);";
                        cmd.ExecuteNonQuery();
                    }

                    // insert row
                    using (var cmd = _localConn.CreateCommand())
                    {
                        // Keeps one row per name: a later run with the same name updates ValueData
                        // instead of adding a second row.
                        cmd.CommandText = "INSERT INTO LocalValues (ValueName, ValueData) VALUES (@ValueName, @ValueData) ON CONFLICT(ValueName) DO UPDATE SET ValueData = @ValueData;";

                        var paraName = cmd.CreateParameter();
                        paraName.ParameterName = "@ValueName";
                        paraName.SqliteType = SqliteType.Text;
                        cmd.Parameters.Add(paraName);

                        var paraValue = cmd.CreateParameter();
                        paraValue.ParameterName = "@ValueData";
                        paraValue.SqliteType = SqliteType.Text;
                        cmd.Parameters.Add(paraValue);

                        paraName.Value = "AgentHardwareId";
                        paraValue.Value = Options.AgentHardwareId;

                        cmd.ExecuteNonQuery();
                    }
                }

                // version stamp
                long version = -1;
                // If reading the stamp throws, version stays -1 and is sent to the server
                // unchanged.
                try
                {
                    version = _localConn.GetEncryptedDataVersionStamp();
                }
                catch { }

                if (Options.Verbose)
                    ConsoleLogger.Log(LogLevel.Info, $"Local version stamp: {version}",
                        nameof(SyncEncryptedData));

                // call GetEncryptedData
                string publicKey = RSAEncryptionHelper.AgentPublicKey;
                // Returning here skips all encrypted data without error, although the hardware id
                // written above remains; the finally block still closes the connection.
                if (string.IsNullOrEmpty(publicKey))
                {
                    ConsoleLogger.Log(LogLevel.Warning, "Cannot get agent public key. Will skip encrypted data synchronization.", nameof(SyncEncryptedData));
                    return;
                }

                // A null response ends the step without touching the existing EncryptedData table.
                var response = _client.Channel.GetEncryptedData(publicKey, version);
                if (response == null)
                {
                    if (Options.Verbose)
                        ConsoleLogger.Log(LogLevel.Info, $"Encrypted data synchronization skipped.",
                            nameof(SyncEncryptedData));
                    return;
                }

                // decrypt
                helper = new RSAEncryptionHelper();

                // get random key
                byte[] randomKey = Convert.FromBase64String(helper.GetDecryptedString(response.EncryptedKey));
                // The decrypted key text is Base64-decoded and must be exactly 32 bytes; text that
                // is not valid Base64 throws FormatException earlier, which the outer catch turns
                // into DBSyncException.
                if (randomKey == null || randomKey.Length != 32)
                    throw new ArgumentException("Invalid random key.");

                // decrypt returned data
                string results = ProtectedDataHelper.GetDecryptedString(response.SerializedData, "EncryptedData", randomKey);
                // The payload is decrypted with the 32-byte key, with the "EncryptedData" string
                // passed as ProtectedDataHelper's extra argument; a null result counts as failure.
                if (results == null)
                    throw new InvalidOperationException("Failed to decrypt results.");

                // deserialize results
                var items = JsonConvert.DeserializeObject<List<EncryptedDataItem>>(results);
                // Null comes back when the decrypted JSON is the literal null; malformed JSON
                // throws inside DeserializeObject and reaches the outer catch.
                if (items == null)
                    throw new InvalidOperationException("Invalid server results.");

                // encrypt with agent public key
                foreach (var item in items)
                {
                    // skip site based version stamp
                    if (item.Name == "VersionStamp" && item.IdSite == 1)
                        continue;

                    // encrypt with RSA public key
                    item.Value = helper.GetEncryptedString(item.Value);
                    // The VersionStamp item with IdSite 1 is skipped by the loop and keeps its
                    // server value; an item that fails re-encryption is logged but still written
                    // below with a NULL Value.
                    if (item.Value == null)
                        ConsoleLogger.Log(LogLevel.Error, $"Cannot encrypt data item: {item.Name}", nameof(SyncEncryptedData));
                }

                // write to local cache

                // create encrypted data table
                using (var cmd = _localConn.CreateCommand())
                {
                    // Created when missing, for example after a full sync deleted the cache file.
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS EncryptedData (IdItem INTEGER PRIMARY KEY, IdSite INTEGER NOT NULL, Name TEXT NOT NULL, Value TEXT, State INTEGER NOT NULL, RevisionId INTEGER NOT NULL, Reserved01 TEXT);";
                    cmd.ExecuteNonQuery();
                }

                // clean data
                using (var cmd = _localConn.CreateCommand())
                {
                    // Clearing first makes the table hold only the latest server list; this delete
                    // is not part of the transaction below and takes effect on its own.
                    cmd.CommandText = "DELETE FROM EncryptedData;";
                    cmd.ExecuteNonQuery();
                }

                // write encrypted data
                using (var tran = _localConn.BeginTransaction())
                {
                    using (var cmd = _localConn.CreateCommand())
                    {
                        // IdItem is the INTEGER PRIMARY KEY, so two items with the same IdItem
                        // make the second insert fail, ending in DBSyncException.
                        cmd.CommandText = "INSERT INTO EncryptedData (IdItem,IdSite,Name,Value,State,RevisionId,Reserved01) VALUES (@IdItem,@IdSite,@Name,@Value,@State,@RevisionId,@Reserved01);";
                        cmd.Transaction = tran;

                        // Parameters are created once and only their values change per item, so
                        // each row reuses the same command.
                        var paraIdItem = cmd.CreateParameter();
                        paraIdItem.ParameterName = "@IdItem";
                        paraIdItem.SqliteType = SqliteType.Integer;
                        cmd.Parameters.Add(paraIdItem);

                        var paraIdSite = cmd.CreateParameter();
                        paraIdSite.ParameterName = "@IdSite";
                        paraIdSite.SqliteType = SqliteType.Integer;
                        cmd.Parameters.Add(paraIdSite);

                        var paraName = cmd.CreateParameter();
                        paraName.ParameterName = "@Name";
                        paraName.SqliteType = SqliteType.Text;
                        cmd.Parameters.Add(paraName);

                        var paraValue = cmd.CreateParameter();
                        paraValue.ParameterName = "@Value";
                        paraValue.SqliteType = SqliteType.Text;
                        cmd.Parameters.Add(paraValue);

                        var paraState = cmd.CreateParameter();
                        paraState.ParameterName = "@State";
                        paraState.SqliteType = SqliteType.Integer;
                        cmd.Parameters.Add(paraState);

                        var paraRevisionId = cmd.CreateParameter();
                        paraRevisionId.ParameterName = "@RevisionId";
                        paraRevisionId.SqliteType = SqliteType.Integer;
                        cmd.Parameters.Add(paraRevisionId);

                        var paraReserved = cmd.CreateParameter();
                        paraReserved.ParameterName = "@Reserved01";
                        paraReserved.SqliteType = SqliteType.Text;
                        cmd.Parameters.Add(paraReserved);

                        foreach (var item in items)
                        {
                            paraIdItem.Value = item.IdItem;
                            paraIdSite.Value = item.IdSite;
                            paraName.Value = GetDataObject(item.Name);
                            paraValue.Value = GetDataObject(item.Value);
                            paraState.Value = item.State;
                            paraRevisionId.Value = item.RevisionId;
                            paraReserved.Value = GetDataObject(item.Reserved01);
                            // Each insert must report exactly one affected row; anything else
                            // aborts the whole transaction.
                            if (cmd.ExecuteNonQuery() != 1)
                                throw new InvalidOperationException("Cannot write data to database.");
                        }

                        // commit
                        tran.Commit();
                    }
                }

                ConsoleLogger.Log(LogLevel.Important, $"Encrypted data synchronized.",
                    nameof(SyncEncryptedData));
            }
            catch (Exception e)
            {
                // Every failure in this method is logged with its full exception and rethrown as
                // DBSyncException, which DoSync lets through without a retry.
                ConsoleLogger.Log(LogLevel.Error,
                    $"Failed to sync encrypted data. Exception: {e}", nameof(SyncEncryptedData));
                throw new DBSyncException("Cannot sync encrypted data.");
            }
            finally
            {
                // Runs on every path, including the early returns, so no connection stays open
                // after this step.
                CloseLocalConnection();

                if (helper != null)
                {
                    // Disposed only if it was created, which happens after the server returned a
                    // response.
                    helper.Dispose();
                    helper = null;
                }
            }
        }

        /// <summary>
        /// Save sync schema to local cache.
        /// </summary>
        /// <param name="schemaData">Schema data from remote database.</param>
        private void SaveSyncSchema(byte[] schemaData)
        {
            // Failures are logged and not thrown, so a finished sync still counts as successful if
            // the schema cannot be saved.
            try
            {
                // A null schema returns at once; the finally block then has no connection to
                // close.
                if (schemaData == null)
                    return;

                if (Options.Verbose)
                    ConsoleLogger.Log(LogLevel.Info, "Saving sync schema to local cache...", nameof(SaveSyncSchema));

                CloseLocalConnection();
                // Writable, because the table is created, cleared and filled below.
                OpenLocalConnection(false);

                // get database version
                var ver = _localConn.GetDatabaseVersion();

                // create cache schema table
                using (var cmd = _localConn.CreateCommand())
                {
                    // The table holds at most one row, since it is emptied before each insert.
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS sync_schema_cache (DatabaseVersion TEXT, Checksum TEXT, SchemaData BLOB);";
                    cmd.ExecuteNonQuery();
                }

                // delete old records
                using (var cmd = _localConn.CreateCommand())
                {
                    // Keeps a single row, matching GetCachedSyncSchema, which reads only the first
                    // row.
                    cmd.CommandText = "DELETE FROM sync_schema_cache";
                    cmd.ExecuteNonQuery();
                }

                // get checksum
                var sha256 = GetSha256HashString(schemaData);

                // insert
                using (var cmd = _localConn.CreateCommand())
                {
                    cmd.CommandText = "INSERT INTO sync_schema_cache VALUES (@DatabaseVersion, @Checksum, @SchemaData);";

                    var p1 = cmd.CreateParameter();
                    p1.ParameterName = "@DatabaseVersion";
                    // This string form is what GetCachedSyncSchema reads back with Version.Parse
                    // and compares against the remote database version.
                    p1.Value = ver.ToString();
                    p1.SqliteType = SqliteType.Text;
                    cmd.Parameters.Add(p1);


                    var p2 = cmd.CreateParameter();
                    p2.ParameterName = "@Checksum";
                    // The Base64 SHA-256 of the schema bytes, 44 characters long, recomputed and
                    // compared when the schema is loaded.
                    p2.Value = sha256;
                    p2.SqliteType = SqliteType.Text;
                    cmd.Parameters.Add(p2);

                    var p3 = cmd.CreateParameter();
                    p3.ParameterName = "@SchemaData";
                    p3.Value = schemaData;
                    p3.SqliteType = SqliteType.Blob;
                    cmd.Parameters.Add(p3);

                    // Exactly one inserted row is expected; otherwise the catch below drops the
                    // table.
                    if (cmd.ExecuteNonQuery() != 1)
                        throw new InvalidOperationException("Cannot insert data.");
                }

                ConsoleLogger.Log(LogLevel.Important, 
                    $"Successfully saved sync schema to local cache. Corresponding database version: {ver}", nameof(SaveSyncSchema));
            }
            catch (Exception e)
            {
                ConsoleLogger.Log(LogLevel.Error,
                    $"Failed to save sync schema to local cache. Exception: {e}", nameof(SaveSyncSchema));

                // Dropping the table means the next GetCachedSyncSchema finds no cached schema and
                // delta sync runs without one, instead of reading a partly written row.
                try
                {
                    // remove local sync schema cache
                    if (Options.Verbose)
                        ConsoleLogger.Log(LogLevel.Info, "Removing local sync schema cache...", nameof(SaveSyncSchema));
                    CloseLocalConnection();
                    OpenLocalConnection(false);

                    using (var cmd = _localConn.CreateCommand())
                    {
                        cmd.CommandText = "DROP TABLE IF EXISTS sync_schema_cache;";
                        cmd.ExecuteNonQuery();
                    }
                }
                catch { }
            }
            finally
            {
                // Closes whichever connection is open after success, after the drop attempt, or
                // after an open that failed.
                CloseLocalConnection();
            }
        }

        /// <summary>
        /// Check remote database status.
        /// </summary>
        /// <param name="databaseVersion">Remote database version.</param>
        /// <returns>Sync mode.</returns>
        private SyncMode ChechCacheSyncMode(out Version databaseVersion)
        {
            // get remote version and status
            var status = _client.Channel.GetDatabaseStatus();
            // A null status throws ArgumentException, which Run does not catch; otherwise
            // databaseVersion is assigned before any return, even for Unsupported.
            if (status == null)
                throw new ArgumentException("Failed to get remote database status.");

            // for caller
            databaseVersion = status.DatabaseVersion;

            // if remote does not support sync, return Unsupported
            if (!status.SupportSync || !status.InstanceId.HasValue || !status.SyncSchemaVersion.HasValue)
            {
                // Missing sync support, instance id or sync schema version each make the mode
                // Unsupported, and Run then returns without syncing.
                ConsoleLogger.Log(LogLevel.Error, "Remote database does not support synchronization.", nameof(ChechCacheSyncMode));
                return SyncMode.Unsupported;
            }

            // if local cache is not opened, return FULL
            if (_localConn == null)
                return SyncMode.FullSync;

            // check hardware id
            if (!string.IsNullOrEmpty(Options.AgentHardwareId))
            {
                // Checked only when Options.AgentHardwareId is set; any read failure, such as a
                // missing LocalValues table, leaves localHwId null.
                string localHwId = null;
                try
                {
                    using (var cmd = _localConn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT ValueData FROM LocalValues WHERE ValueName = 'AgentHardwareId';";
                        localHwId = cmd.ExecuteScalar() as string;
                    }
                }
                catch
                {
                    localHwId = null;
                }

                if (Options.Verbose)
                {
                    ConsoleLogger.Log(LogLevel.Info, $"Agent machine hardware id: {Options.AgentHardwareId}", nameof(ChechCacheSyncMode));
                    ConsoleLogger.Log(LogLevel.Info, $"Agent cache hardware id: {localHwId}", nameof(ChechCacheSyncMode));
                }

                // The comparison ignores case, so "ABC" matches "abc"; a null localHwId never
                // equals the non-empty agent id, forcing FullSync.
                if (!string.Equals(Options.AgentHardwareId, localHwId, StringComparison.OrdinalIgnoreCase))
                {
                    ConsoleLogger.Log(LogLevel.Warning, 
                        $"Cache hardware id does not match agent machine hardware id. Will reinitialize local cache.",
                        nameof(ChechCacheSyncMode));
                    return SyncMode.FullSync;
                }

            }

            Guid instanceId;
            long syncSchemaVer;
            // Either value failing to read means the local database is treated as unusable and a
            // full sync follows.
            try
            {
                // assume local db is valid, other wise exception will be thrown.
                instanceId = _localConn.GetDatabaseInstanceId();
                syncSchemaVer = _localConn.GetSyncSchemaVersion();
            }
            catch (Exception e)
            {
                ConsoleLogger.Log(LogLevel.Warning,
                    $"Failed to get local database parameters. Exception: {e}", nameof(ChechCacheSyncMode));
                // if local db is broken, return FULL
                return SyncMode.FullSync;
            }

            // show
            if(Options.Verbose)
            {
                ConsoleLogger.Log(LogLevel.Info, $"Remote database instance id: {status.InstanceId}", nameof(ChechCacheSyncMode));
                ConsoleLogger.Log(LogLevel.Info, $"Remote database sync schema version: {status.SyncSchemaVersion}", nameof(ChechCacheSyncMode));
                ConsoleLogger.Log(LogLevel.Info, $"Local database instance id: {instanceId}", nameof(ChechCacheSyncMode));
                ConsoleLogger.Log(LogLevel.Info, $"Local database sync schema version: {syncSchemaVer}", nameof(ChechCacheSyncMode));
            }

            // if any part changed, return FULL_SYNC
            if (status.InstanceId != instanceId)
            {
                ConsoleLogger.Log(LogLevel.Warning, 
                    $"Remote database has different instance id. Will reinitialize local cache.", nameof(ChechCacheSyncMode));
                return SyncMode.FullSync;
            }

            // Same for the sync schema version: a remote 3 against a local 2 returns FullSync.
            if (status.SyncSchemaVersion != syncSchemaVer)
            {
                ConsoleLogger.Log(LogLevel.Warning,
                    $"Remote database has different sync schema version. Will reinitialize local cache.", nameof(ChechCacheSyncMode));
                return SyncMode.FullSync;
            }

            // DeltaSync results only when the connection is open, the hardware id (if any)
            // matches, and both instance id and sync schema version agree.
            return SyncMode.DeltaSync;
        }

        /// <summary>
        /// Open cache.
        /// </summary>
        /// <param name="readOnly">
        /// True if open connection as read only; otherwise, false.
        /// </param>
        private void OpenLocalConnection(bool readOnly = true)
        {
            // only open once
            if (_localConn != null)
                return;

            // Returns early while a connection exists, so callers close first when they need a
            // different open mode; readOnly defaults to true and writers pass false.
            if (Options.Verbose)
                ConsoleLogger.Log(LogLevel.Info, "Open local cache database...", nameof(OpenLocalConnection));

            // Only the data source and open mode are set here; the key is applied through
            // SetDatabaseKey below.
            var builder = new SqliteConnectionStringBuilder
            {
                DataSource = Options.CachePath
            };

            // set open mode
            if (readOnly)
                builder.Mode = SqliteOpenMode.ReadOnly;

            // The field is assigned before the key test, so if TestDatabaseKey throws it still
            // holds this connection and the caller must close it.
            _localConn = new SqliteConnection(builder.ConnectionString);

            // set database key
            _localConn.SetDatabaseKey(Options.CacheKey);

            // test database key
            _localConn.TestDatabaseKey();
        }

        /// <summary>
        /// Close local cache.
        /// </summary>
        private void CloseLocalConnection()
        {
            // Returns at once when nothing is open, so it can be called repeatedly.
            if (_localConn == null)
                return;

            if (Options.Verbose)
                ConsoleLogger.Log(LogLevel.Info, "Close local cache database...", nameof(CloseLocalConnection));

            try
            {
                // Errors from Close are ignored so that Dispose still runs and the field is
                // cleared, letting the next OpenLocalConnection build a fresh connection.
                _localConn.Close();
            }
            catch { }

            _localConn.Dispose();
            _localConn = null;
        }

        /// <summary>
        /// Cached schema and version.
        /// </summary>
        private class CachedSchema
        {
            /// <summary>
            /// Gets or sets checksum.
            /// </summary>
            public string Checksum { get; set; }

            /// <summary>
            /// Gets or sets cache data.
            /// </summary>
            public byte[] Schema { get; set; }

            /// <summary>
            /// Gets or sets cached remote database version.
            /// </summary>
            public Version DatabaseVersion { get; set; }
        }

        /// <summary>
        /// Get cached sync schema.
        /// </summary>
        private void GetCachedSyncSchema(Version remoteVersion)
        {
            // Any failed check lands in the catch, which leaves _cachedSyncSchema null, and delta
            // sync then proceeds without a cached schema.
            try
            {
                if (Options.Verbose)
                    ConsoleLogger.Log(LogLevel.Important, "Checking cached sync schema...", nameof(GetCachedSyncSchema));
                
                // remoteVersion is the DatabaseVersion that ChechCacheSyncMode got from the remote
                // status.
                if (remoteVersion == null)
                    throw new ArgumentException("Unknown remote database version.");

                if (_localConn == null)
                    throw new ArgumentException("Local cache connection not opened.");

                // check table exists
                using (var cmd = _localConn.CreateCommand())
                {
                    // EXISTS yields 0 or 1 as an Int64, which is why the result is cast to long.
                    cmd.CommandText = "SELECT EXISTS (SELECT * FROM sqlite_master WHERE type = 'table' AND name = 'sync_schema_cache')";
                    if ((long)cmd.ExecuteScalar() == 0)
                        throw new ArgumentException("Local sync schema cache not found.");                   
                }

                // load data
                CachedSchema data = null;
                using (var cmd = _localConn.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM sync_schema_cache";
                    using (var rdr = cmd.ExecuteReader())
                    {
                        // Only the first row is read; SaveSyncSchema keeps the table at one row.
                        if (rdr.Read())
                        {
                            // A NULL column comes back as DBNull and fails its cast, and a
                            // malformed version string makes Version.Parse throw; both reach the
                            // catch.
                            data = new CachedSchema
                            {
                                Checksum = (string)rdr["Checksum"],
                                Schema = (byte[])rdr["SchemaData"],
                                DatabaseVersion = Version.Parse((string)rdr["DatabaseVersion"])
                            };
                        }
                    }
                }

                if (data == null || string.IsNullOrEmpty(data.Checksum) || data.Schema == null || data.DatabaseVersion == null)
                    throw new ArgumentException("Invalid cached schema data.");
                
                if (Options.Verbose)
                {
                    ConsoleLogger.Log(LogLevel.Info, $"Remote database version: {remoteVersion}", nameof(GetCachedSyncSchema));
                    ConsoleLogger.Log(LogLevel.Info, $"Local database version: {data.DatabaseVersion}", nameof(GetCachedSyncSchema));
                }

                // fail if version does not match
                if (data.DatabaseVersion != remoteVersion)
                    throw new InvalidOperationException("Remote database version is different from local database version.");

                // validate
                if (data.Checksum != GetSha256HashString(data.Schema))
                    throw new InvalidDataException("Failed to validate cached schema data.");

                // copy
                ConsoleLogger.Log(LogLevel.Important, 
                    $"Successfully loaded cached sync schema. Corresponding database version: {data.DatabaseVersion}", nameof(GetCachedSyncSchema));
                // DoSync hands this field to the remote provider as LocalSchema for a delta sync.
                _cachedSyncSchema = data.Schema;
            }
            catch(Exception e)
            {
                ConsoleLogger.Log(LogLevel.Warning, $"Cached sync schema not available. Reason: {e.Message}", nameof(GetCachedSyncSchema));
                _cachedSyncSchema = null;
            }
        }

        /// <summary>
        /// Get sha256 hash, return base64 encoded string
        /// </summary>
        /// <param name="data">Input data.</param>
        private string GetSha256HashString(byte[] data)
        {
            // Callers pass only non-null data: SaveSyncSchema checks for null first and
            // GetCachedSyncSchema has already rejected a null schema.
            if (data == null)
                throw new ArgumentNullException("Input data cannot be null.");

            using (var sha = SHA256.Create())
            {
                // SHA-256 yields 32 bytes, which Base64 encodes as a 44-character string.
                return Convert.ToBase64String(sha.ComputeHash(data));
            }
        }

        #endregion

        #region IDispose

        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            // Repeated calls do nothing once the first call has finished.
            if (_disposed)
                return;

            // close local
            CloseLocalConnection();

            // close service client
            _client.Dispose();

            // delete temp folder
            try
            {
                // Removes this instance's batch files; a failed delete is ignored so Dispose still
                // completes.
                if (Directory.Exists(BatchDir))
                    Directory.Delete(BatchDir, true);
            }
            catch { }

            // Set last, so a call that threw before this point can run the cleanup again.
            _disposed = true;
        }
        #endregion
    }
}
