/*
 * Runs the SQL CE data clients against a SQLite file. Each test instance creates a fresh temporary
 * .sdf file holding a LocalSystemData table and an AssignedActionGroup table seeded with four
 * rows. xUnit builds and disposes the class once per test, so no test sees another's rows. The
 * tests cover a round trip of monitoring entries, data calls before Open and after Close, the
 * group and site filter with its id order on cached assignments, and hash conditions paired with
 * their own hashes.
 */
using System;
using System.IO;
using Dravenor.Common.Data.SqlServerCe;
using Dravenor.Vuem.Common.Libraries;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Tests.DravenorCommonDataSqlServerCe032
{
    // The SQL CE clients are [Obsolete(..., true)]; only an obsolete caller may name them.
    [Obsolete("SQL CE functions are obsolete")]
    public class SqlCeCacheTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance gives every test its own file in the temp folder.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "sqlce_" + Guid.NewGuid().ToString("N") + ".sdf");

        public SqlCeCacheTests()
        {
            // The using block closes this setup connection before the clients under test open the
            // same file.
            using (var conn = new SqliteConnection("Data Source=" + _file))
            {
                conn.Open();
                var cmd = conn.CreateCommand();
                // For group 'grp' at site 1, ids 7 and 3 are inserted in that order. Id 5 is at
                // site 2 and id 4 belongs to 'other', so the filter and the sort both matter.
                cmd.CommandText =
                    "CREATE TABLE LocalSystemData(SampleId INTEGER PRIMARY KEY, SampleTimeStamp DATETIME, PercentProcessorTime FLOAT, ProcessorQueueLength FLOAT, AvailableMBytes FLOAT, PercentCommittedBytesInUse FLOAT, ContextSwitchesPerSecond FLOAT, FileReadOperationsPerSecond FLOAT, FileWriteOperationsPerSecond FLOAT, DiskQueueLength FLOAT, PageFileUsage FLOAT, ProcessTotalPercentProcessorTime FLOAT, ProcessTotalWorkingSetPrivate FLOAT, ProcessTotalWorkingSet FLOAT, TotalSessions FLOAT);" +
                    "CREATE TABLE AssignedActionGroup(IdAssignedActionGroup BIGINT, IdActionGroup BIGINT, IdSite BIGINT, IdItem BIGINT, IdFilterRule BIGINT, RevisionId BIGINT, Reserved01 NTEXT, UserGroupName NVARCHAR(255));" +
                    "INSERT INTO AssignedActionGroup VALUES (7, 70, 1, 0, 1, 1, NULL, 'grp'), (3, 30, 1, 0, 1, 1, NULL, 'grp'), (5, 50, 2, 0, 1, 1, NULL, 'grp'), (4, 40, 1, 0, 1, 1, NULL, 'other');";
                // The whole command text, tables and inserts alike, is executed in this single
                // call.
                cmd.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            // File.Delete does not throw when the file is already gone.
            File.Delete(_file);
        }

        [Fact]
        public void UxTestEntriesRoundTripOverAnOpenEndedRange()
        {
            // The connection string is set through the initializer, so it is in place before Open
            // is called.
            var client = new BaseAgentUxTestDataClient(null) { ConnectionString = "Data Source=" + _file };
            client.Open();

            // Only PercentProcessorTime and TotalSessions are set, and only those two are read
            // back below.
            Assert.True(client.CreateLocalTestEntry(new LocalSystemMonitoringEntry { SampleTimeStamp = DateTime.Now, PercentProcessorTime = 12.5f, TotalSessions = 3 }));

            // MinValue/MaxValue are pulled into the SQL datetime range before the query.
            var entries = client.GetLocalTestEntries(DateTime.MinValue, DateTime.MaxValue);
            // Exactly one entry is expected because each test starts from an empty LocalSystemData
            // table.
            Assert.Single(entries);
            Assert.Equal(12.5f, entries[0].PercentProcessorTime);
            Assert.Equal(3f, entries[0].TotalSessions);

            // Deleting over the same widened range must remove the entry, and the read that
            // follows proves the table is empty.
            Assert.True(client.DeleteLocalTestEntries(DateTime.MinValue, DateTime.MaxValue));
            Assert.Empty(client.GetLocalTestEntries(DateTime.MinValue, DateTime.MaxValue));
            client.Close();
        }

        [Fact]
        public void DataCallsFailWhenNotOpen()
        {
            var client = new BaseAgentUxTestDataClient(null) { ConnectionString = "Data Source=" + _file };
            // Before Open, the test expects a data call to throw NullReferenceException rather
            // than open a connection itself.
            Assert.Throws<NullReferenceException>(() => client.DeleteLocalTestEntry(1));

            client.Open();
            Assert.True(client.IsOpened);
            client.Close();
            Assert.False(client.IsOpened);
            // After Close, data calls are expected to fail the same way as before Open.
            Assert.Throws<NullReferenceException>(() => client.GetLocalTestEntries(DateTime.MinValue, DateTime.MaxValue));
        }

        [Fact]
        public void CachedAssignmentsAreScopedToGroupAndSiteInIdOrder()
        {
            var client = new AgentCachedDataClient { ConnectionString = "Data Source=" + _file };
            client.Open();

            // Expected result is ids 3 then 7: id 5 is dropped by site, id 4 by group, and the
            // rest come back in ascending id order.
            var groups = client.GetCachedVuemUserAssignedActionGroupsList("grp", 1);

            Assert.Equal(new long[] { 3, 7 }, new[] { groups[0].IdAssignedActionGroup, groups[1].IdAssignedActionGroup });
            Assert.Equal(2, groups.Count);
            client.Close();
        }

        [Fact]
        public void HashConditionsCarryTheirOwnHashes()
        {
            // These two tables are added only for this test, in its own file, after the
            // constructor's setup.
            using (var conn = new SqliteConnection("Data Source=" + _file))
            {
                conn.Open();
                var cmd = conn.CreateCommand();
                // Rule 5 has condition 7, not an exception, with hash a.exe, and condition 8, an
                // exception, with hash b.exe.
                cmd.CommandText =
                    "CREATE TABLE AppLockerFileHashCondition(IdCondition BIGINT, IdRuleEffective BIGINT, isException BIT, RevisionId BIGINT, Reserved01 NTEXT);" +
                    "CREATE TABLE AppLockerHash(IdHash BIGINT, IdCondition BIGINT, IdRuleEffective BIGINT, FileHashType INT, Data VARBINARY, FileName NVARCHAR(255), SourceFileLength BIGINT);" +
                    "INSERT INTO AppLockerFileHashCondition VALUES (7, 5, 0, 1, NULL), (8, 5, 1, 1, NULL);" +
                    "INSERT INTO AppLockerHash VALUES (1, 7, 5, 0, zeroblob(32), 'a.exe', 10), (2, 8, 5, 0, zeroblob(32), 'b.exe', 20);";
                cmd.ExecuteNonQuery();
            }
            var client = new AgentCachedDataClient { ConnectionString = "Data Source=" + _file };
            client.Open();

            // With false, only condition 7 should come back, and its hash list should hold only
            // the a.exe row that points at it.
            var conditions = client.GetAppLockerHashRuleItemsConditions(5, false);

            Assert.Equal("a.exe", Assert.Single(Assert.Single(conditions).Hashes).SourceFileName);
            client.Close();
        }
    }
}
