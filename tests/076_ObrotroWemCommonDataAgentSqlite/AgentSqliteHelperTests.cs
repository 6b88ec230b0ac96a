/*
 * Tests the agent's SQLite helper against a temporary folder. The helper is a singleton that is
 * built once for the class: Init writes the folder into the agent control registry key,
 * initializes the helper, and removes the value again. Both tests therefore share one instance and
 * its files. The first test creates the local database through the helper's provider and stores a
 * hardware id. The second builds the agent cache the way a sync client would, then checks when the
 * helper counts that cache as ready and current.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dravenor.Vuem.Common.Libraries;
using Microsoft.Data.Sqlite;
using Microsoft.Win32;
using Obrotro.Wem.Common.Data.Agent.Sqlite;
using Obrotro.Wem.Common.Data.Sqlite;
using Obrotro.Wem.DBSync.Common;
using Xunit;

namespace Tests.ObrotroWemCommonDataAgentSqlite
{
    public class AgentSqliteHelperTests
    {
        // The helper is a process-wide singleton, so it is initialized once, with its data folder taken from the registry.
        private static readonly string Dir = Path.Combine(Path.GetTempPath(), "t076_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Static initializers run in textual order, so Dir is assigned before Init reads it.
        /// </summary>
        private static readonly AgentSqliteHelper Helper = Init();

        private static AgentSqliteHelper Init()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(VuemValues.AgentControlKey))
            {
                key.SetValue("BrokerAgentPath", Dir);
                try
                {
                    // The finally block removes the value even if Initialize throws, which leaves
                    // the machine key as it was; the base-dir assertion in the first test shows
                    // the path was taken up during this call.
                    AgentSqliteHelper.Initialize(null);
                }
                finally
                {
                    key.DeleteValue("BrokerAgentPath", false);
                }
            }
            return AgentSqliteHelper.Instance;
        }

        [Fact]
        public void Initialize_then_host_creates_the_keyed_local_database()
        {
            Assert.Equal(Dir, Helper.AgentSqliteBaseDir);
            Assert.True(Directory.Exists(Dir));

            // As the agent host service's CreateLocalServiceDatabase does.
            using (var sqlite = Helper.CreateLocalDatabaseProvider())
            {
                sqlite.Open(true);
                sqlite.CreateDatabase();
                // Calling CreateDatabase again on a database that already exists returns false.
                Assert.False(sqlite.CreateDatabase());
            }
            Helper.SetAgentSqliteDbLocalValues(AgentSqliteHelper.AgentSqliteDb.LocalDatabase, new Dictionary<string, string> { ["hardwareId"] = "HW1" });

            Assert.True(Helper.AgentLocalDbExists);
            // The plain SQLite header text does not appear in the file, which this test takes to
            // mean the database is keyed.
            Assert.DoesNotContain("SQLite format 3", File.ReadAllText(Helper.AgentLocalDbFilePath));
            Assert.Equal("HW1", Helper.GetAgentSqliteDbLocalValues(AgentSqliteHelper.AgentSqliteDb.LocalDatabase)["hardwareId"]);
            // Opening the local database with the cache's key fails, so the two files do not share
            // a key.
            Assert.ThrowsAny<Exception>(() => CacheUtility.GetSqliteLocalValues(Helper.AgentLocalDbFilePath, "agent_cache"));
        }

        [Fact]
        public void Cache_from_the_sync_client_is_ready_while_recent_and_of_this_machine()
        {
            // Any cache left by an earlier test is removed first, because the helper and its
            // folder outlive a single test.
            Helper.RemoveAgentCache();
            Assert.False(Helper.IsAgentCacheReady);
            Assert.False(Helper.IsAgentCacheValidAndUpdated("HW1", 15));

            // The sync client makes the keyed cache and stores the hardware id it was given.
            using (var conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Helper.AgentCacheFilePath }.ConnectionString))
            {
                // Setting the key on a fresh connection gives the cache file the key the helper
                // later reads it with.
                conn.SetDatabaseKey("agent_cache");
            }
            CacheUtility.SetSqliteLocalValues(Helper.AgentCacheFilePath, "agent_cache", new Dictionary<string, string> { ["AgentHardwareId"] = "HW1" });
            Assert.Equal("HW1", Helper.AgentCacheHardwareId);
            // A matching hardware id alone does not make the cache ready; the last sync time is
            // needed as well.
            Assert.False(Helper.IsAgentCacheReady);

            // The cache sync worker then stamps the sync time, in UTC.
            var synced = DateTime.UtcNow.AddMinutes(-20);
            SetLastSyncTime(synced);
            Assert.True(Helper.IsAgentCacheReady);
            // The times are compared to the second, because the stored form has no fractions, and
            // the value read back is marked as UTC.
            Assert.Equal(synced.ToString("yyyy-MM-dd HH:mm:ss"), Helper.GetAgentCacheLastSyncTime().Value.ToString("yyyy-MM-dd HH:mm:ss"));
            Assert.Equal(DateTimeKind.Utc, Helper.GetAgentCacheLastSyncTime().Value.Kind);

            // With the sync stamped 20 minutes back, a second argument of 15 passes and 5 fails.
            // The id matches regardless of case, and a different id fails.
            Assert.True(Helper.IsAgentCacheValidAndUpdated("hw1", 15));
            Assert.False(Helper.IsAgentCacheValidAndUpdated("HW2", 15));
            Assert.False(Helper.IsAgentCacheValidAndUpdated("HW1", 5));

            // A sync time five minutes in the future is refused, even with the argument value that
            // passed above.
            SetLastSyncTime(DateTime.UtcNow.AddMinutes(5));
            Assert.False(Helper.IsAgentCacheValidAndUpdated("HW1", 15));

            Assert.True(Helper.RemoveAgentCache());
            Assert.False(Helper.AgentCacheExists);
        }

        /// <summary>
        /// The stamp is always written from a UTC value, in the same second-precision format the
        /// helper parses back.
        /// </summary>
        private static void SetLastSyncTime(DateTime utc)
        {
            Helper.SetAgentSqliteDbLocalValues(AgentSqliteHelper.AgentSqliteDb.AgentCache, new Dictionary<string, string> { ["LastSyncTime"] = utc.ToString(@"yyyy-MM-dd HH:mm:ss") });
        }
    }
}
