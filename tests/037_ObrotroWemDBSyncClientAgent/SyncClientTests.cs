using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using Dotmim.Sync;
using Dotmim.Sync.Batch;
using Dotmim.Sync.Data;
using Dotmim.Sync.Data.Surrogate;
using Dotmim.Sync.Enumerations;
using Microsoft.Data.Sqlite;
using Obrotro.Wem.DBSync.Client.Agent;
using Obrotro.Wem.DBSync.Common;
using Obrotro.Wem.DBSync.Contract;
using Obrotro.Wem.DBSync.Contract.Message;
using Xunit;

namespace Tests.ObrotroWemDBSyncClientAgent
{
    public class SyncClientTests
    {
        // The lines 015 SyncClientHelper writes to the client's stdin: name=base64(value).
        private static string HostInput(IDictionary<string, string> options) =>
            string.Concat(options.Select(o => $"{o.Key}={Convert.ToBase64String(Encoding.UTF8.GetBytes(o.Value))}\n")) + "\n";

        /// <summary>
        /// Calls the private reader by reflection with Console.In swapped for the prepared text.
        /// The static InputOptions are cleared first so earlier tests leave nothing behind.
        /// </summary>
        private static void ReadSettings(IDictionary<string, string> options)
        {
            Options.InputOptions.Clear();
            var saved = Console.In;
            Console.SetIn(new StringReader(HostInput(options)));
            try
            {
                typeof(SyncExecutor).GetMethod("ReadSettingsFromConsole", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new SyncExecutor(), null);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the inner exception so Assert.Throws sees the reader's
                // ArgumentException, not the reflection wrapper.
                throw e.InnerException;
            }
            finally
            {
                // Restores the real console input even when reading fails.
                Console.SetIn(saved);
            }
        }

        [Fact]
        public void TheHostsOptionNamesAreRead()
        {
            // As 076 AgentSqliteHelper.CreateOnPremSyncHelper builds them.
            ReadSettings(new Dictionary<string, string> { { "--mode", "onprem" }, { "--connector", "broker.example.test" }, { "--port", "8285" }, { "--dbPath", "/tmp/x/AgentCache.db" }, { "--tableName", "agent_cache" }, { "--hardwareId", "HW1" } });
            Assert.False(Options.Cloud);
            // The port text "8285" comes back as the int 8285, and the other four fields come back
            // as given.
            Assert.Equal(("broker.example.test", 8285, "/tmp/x/AgentCache.db", "agent_cache", "HW1"), (Options.Server, Options.SyncPort, Options.CachePath, Options.CacheKey, Options.AgentHardwareId));

            // In a comma-separated connector list, the entry containing spaces is not a host name
            // and is dropped; the empty proxy is accepted.
            ReadSettings(new Dictionary<string, string> { { "--mode", "cloud" }, { "--connector", "c1.example.test, not a host,c2.example.test" }, { "--proxy", "" }, { "--dbPath", "/tmp/x/AgentCache.db" }, { "--tableName", "agent_cache" }, { "--hardwareId", "HW1" } });
            Assert.True(Options.Cloud);
            Assert.Equal(new[] { "c1.example.test", "c2.example.test" }, Options.AvailableConnectors);
        }

        [Fact]
        public void BadOptionsAreRefused()
        {
            // Short option names are accepted too. Each bad case changes one field of this
            // otherwise valid set: a port above 65535, a server name with spaces, or a blank cache
            // key.
            var good = new Dictionary<string, string> { { "Cloud", "0" }, { "Server", "broker.example.test" }, { "SyncPort", "8285" }, { "CachePath", "/tmp/x/AgentCache.db" }, { "CacheKey", "agent_cache" } };
            foreach (var bad in new[] { ("SyncPort", "70000"), ("Server", "not a host"), ("CacheKey", " ") })
            {
                var options = new Dictionary<string, string>(good) { [bad.Item1] = bad.Item2 };
                Assert.Throws<ArgumentException>(() => ReadSettings(options));
            }

            // In cloud mode, a connector list with no valid host is refused.
            Assert.Throws<ArgumentException>(() => ReadSettings(new Dictionary<string, string> { { "Cloud", "1" }, { "Connectors", "not a host" } }));
        }

        [Fact]
        public void TheProgramAnswersInLogLinesAndAnExitCodeTheHostReads()
        {
            // The client program sits beside the Options assembly and is run under mono with the
            // -nolock argument.
            var exe = Path.Combine(Path.GetDirectoryName(typeof(Options).Assembly.Location), "BrokerAgentSyncClient.exe");
            var start = new ProcessStartInfo("mono", $"\"{exe}\" -nolock") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            using (var process = Process.Start(start))
            {
                // Only the mode is sent, then stdin is closed so the reader reaches the end of
                // input.
                process.StandardInput.Write(HostInput(new Dictionary<string, string> { { "--mode", "onprem" } }));
                process.StandardInput.Close();
                // All output is read before waiting for exit, so the child cannot block on a full
                // output pipe.
                var lines = process.StandardOutput.ReadToEnd().Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                process.WaitForExit();

                // Here it stops at the identity check (Mono has no account SIDs), which is logged and fails the run.
                Assert.NotEmpty(lines);
                // Every line has the form LOG|level|word|base64 text, with one of six levels.
                Assert.All(lines, l => Assert.Matches(@"^LOG\|(Debug|Progress|Info|Important|Warning|Error)\|\w+\|[A-Za-z0-9+/=]*$", l));
                Assert.Contains(lines, l => l.StartsWith("LOG|Error|"));
                // The exit code must be a defined SyncError value other than Success.
                Assert.True(Enum.IsDefined(typeof(SyncError), process.ExitCode));
                Assert.NotEqual(SyncError.Success, (SyncError)process.ExitCode);
            }
        }

        [Fact]
        public void ASyncWritesTheKeyedCacheAndTheNextOneIsADeltaSync()
        {
            var dir = Path.Combine(Path.GetTempPath(), "t037_" + Guid.NewGuid().ToString("N"));
            // Options is static, so the sync run reads the cache path, key and hardware id set
            // here.
            Options.CachePath = Path.Combine(dir, "AgentCache.db");
            Options.CacheKey = "agent_cache";
            Options.AgentHardwareId = "HW1";
            Options.Cloud = false;
            Options.Cloud = false;
            var server = new BrokerStandIn();
            try
            {
                Assert.Equal(SyncError.NoError, NewSyncTask(server).Run());
                Assert.Equal(1, server.SchemaRequests);

                using (var conn = new SqliteConnection("Data Source=" + Options.CachePath))
                {
                    // The cache is opened with the same key given as CacheKey.
                    conn.SetDatabaseKey("agent_cache");
                    Assert.Equal(server.InstanceId, conn.GetDatabaseInstanceId());
                    Assert.Equal(new Version(1, 2), conn.GetDatabaseVersion());
                    var cmd = conn.CreateCommand();
                    cmd.CommandText = "SELECT (SELECT ValueData FROM LocalValues WHERE ValueName = 'AgentHardwareId') || '/' || (SELECT scope_last_sync_timestamp FROM ds_scope_info WHERE scope_is_local = 0) || '/' || (SELECT count(*) FROM sync_schema_cache)";
                    Assert.Equal("HW1/42/1", cmd.ExecuteScalar());
                }

                using (var conn = new SqliteConnection("Data Source=" + Options.CachePath))
                {
                    // A different key must fail the key test, so the cache cannot be read without
                    // the right key.
                    conn.SetDatabaseKey("another key");
                    Assert.ThrowsAny<SqliteException>(() => conn.TestDatabaseKey());
                }

                // Same instance, schema version and database version: the cached schema is used.
                server.Rows.Add(new object[] { "Extra", "1" });
                // The added row arrives only through the change batch, because the schema request
                // count stays at one.
                Assert.Equal(SyncError.NoError, NewSyncTask(server).Run());
                Assert.Equal(1, server.SchemaRequests);
                using (var conn = new SqliteConnection("Data Source=" + Options.CachePath))
                {
                    conn.SetDatabaseKey("agent_cache");
                    Assert.Equal("1", SyncDataExtension.GetGlobalParameters(conn)["Extra"]);
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // SyncTask with its client's channel set to the stand-in, as AgentSyncNetClient.Open leaves it.
        private static SyncTask NewSyncTask(ISyncProviderContract channel)
        {
            var client = (AgentSyncNetClient)FormatterServices.GetUninitializedObject(typeof(AgentSyncNetClient));
            typeof(AgentSyncNetClient).GetField("_channel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(client, channel);
            var task = (SyncTask)FormatterServices.GetUninitializedObject(typeof(SyncTask));
            foreach (var field in new (string, object)[] { ("_client", client), ("_tempDir", Path.GetTempPath()), ("_uid", Guid.NewGuid().ToString()) })
            {
                typeof(SyncTask).GetField(field.Item1, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(task, field.Item2);
            }

            return task;
        }

        /// <summary>The broker's cache sync service: one scope with GlobalParameters and VUEMParameters.</summary>
        private class BrokerStandIn : ISyncProviderContract
        {
            /// <summary>
            /// Reported as the database instance and also written into GlobalParameters, and the
            /// first test reads it back from the cache.
            /// </summary>
            public Guid InstanceId = Guid.NewGuid();
            public int SchemaRequests;
            /// <summary>
            /// Rows for GlobalParameters; SyncSchemaVersion 7 matches the status reply.
            /// </summary>
            public List<object[]> Rows = new List<object[]> { new object[] { "SyncSchemaVersion", "7" } };
            private readonly Guid _scopeId = Guid.NewGuid();
            /// <summary>
            /// Keeps the client scope's timestamp from WriteScopes and returns it in the next
            /// EnsureScopes, which makes the second run a delta sync.
            /// </summary>
            private long _clientTimestamp;

            public void StartSession() { }
            public void StartSession(ConnectorAuthToken token) { }
            public void StartSession(FMATrustAuthToken token) { }
            public void CloseSession() { }
            public EncryptedDataResponse GetEncryptedData(string agentPublicKey, long agentVersionStamp) => null;
            /// <summary>
            /// The first test reads this instance id and database version 1.2 back from the cache.
            /// </summary>
            public DatabaseStatus GetDatabaseStatus() => new DatabaseStatus { SupportSync = true, InstanceId = InstanceId, SyncSchemaVersion = 7, DatabaseVersion = new Version(1, 2) };

            public Task<SyncResponse> ProcessSyncRequest(SyncRequest request)
            {
                BasicSyncMessage answer;
                // Gives a fixed reply for each sync step, and any other step ends the session.
                switch (request.Step)
                {
                    case SyncStep.BeginSession:
                        answer = new BeginSessionResponse { SyncConfiguration = new SyncConfiguration { ScopeInfoTableName = SyncDatabaseNames.ScopeInfoTableName } };
                        break;
                    case SyncStep.EnsureScopes:
                        var clientId = PayloadConverter.DeserializeMessage<EnsureScopesRequest>(request.Payload, request.Format).MessageEnsureScopes.ClientReferenceId.Value;
                        // Returns two scopes: the server's local one, and the client's, keyed by
                        // the request's client reference id and carrying the last recorded
                        // timestamp (zero at first).
                        answer = new EnsureScopesResponse { Scopes = new List<ScopeInfo> { new ScopeInfo { Id = _scopeId, Name = "AgentCache", IsLocal = true }, new ScopeInfo { Id = clientId, Name = "AgentCache", LastSyncTimestamp = _clientTimestamp } } };
                        break;
                    case SyncStep.EnsureSchema:
                        SchemaRequests++;
                        answer = new EnsureSchemaResponse { Schema = new DmSetSurrogate(Schema(false)) };
                        break;
                    case SyncStep.GetLocalTimestamp:
                        answer = new GetLocalTimestampResponse { LocalTimestamp = 42 };
                        break;
                    case SyncStep.GetChangeBatch:
                        // A single batch, marked last, carries all rows as added.
                        answer = new GetChangeBatchResponse { BatchPartInfo = new BatchPartInfo { IsLastBatch = true }, Set = new DmSetSurrogate(Schema(true)) };
                        break;
                    case SyncStep.WriteScopes:
                        _clientTimestamp = PayloadConverter.DeserializeMessage<WriteScopesRequest>(request.Payload, request.Format).MessageWriteScopes.Scopes.Single(s => !s.IsLocal).LastSyncTimestamp;
                        answer = new WriteScopesResponse();
                        break;
                    default:
                        answer = new EndSessionResponse();
                        break;
                }

                // The request's sync context is copied into the reply so the client gets back its
                // own session state.
                answer.SyncContext = PayloadConverter.DeserializeMessage<BasicSyncMessage>(request.Payload, request.Format).SyncContext;
                return Task.FromResult(new SyncResponse { Format = request.Format, Payload = PayloadConverter.SerializeMessage(answer, request.Format) });
            }

            /// <summary>
            /// Both tables have a string key column and a Value column; rows appear only in the
            /// change batch, and the schema has none.
            /// </summary>
            private DmSet Schema(bool withRows)
            {
                DmTable Table(string name, string key, IEnumerable<object[]> rows) => new DmTable
                {
                    TableName = name,
                    Columns = { new DmColumn { ColumnName = key, DataType = typeof(string), AllowDBNull = false }, new DmColumn { ColumnName = "Value", DataType = typeof(string) } },
                    PrimaryKeys = { key },
                    Rows = withRows ? rows.Select(r => new DmRow { RowState = DmRowState.Added, ItemArray = r }).ToList() : new List<DmRow>()
                };

                // InstanceId is appended to the global rows on each call, so Rows itself is never
                // changed.
                return new DmSet { Tables = { Table("GlobalParameters", "Setting", Rows.Append(new object[] { "InstanceId", InstanceId.ToString() })), Table("VUEMParameters", "Name", new[] { new object[] { "VersionInfo", "1.2" } }) } };
            }
        }
    }
}
