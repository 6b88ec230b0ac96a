/*
 * Tests the encrypted SQLite agent cache and the local agent database through their contexts, data
 * clients and the cache utility. xUnit builds a new instance per test, so each test gets its own
 * temp folder. The constructor keys a new cache file, creates its schema through a writable
 * context, and seeds a schema parameter, one site with JSON properties and two applications in
 * sites 1 and 2. Tests add rows through Fill, read them back through CacheSqliteDataClient or the
 * agent's application controller, and check that wrong keys, missing files and writes through a
 * read-only context fail.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Agent.Libraries.Tasks.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules;
using Microsoft.Data.Sqlite;
using Obrotro.Wem.Common.Data.Agent.Sqlite;
using Obrotro.Wem.Common.Data.Sqlite;
using Obrotro.Wem.DBSync.Common;
using Obrotro.Wem.DBSync.Common.Data.Cache;
using Tests.AgentProxy029;
using Xunit;

namespace Tests.ObrotroWemCommonDataSqlite
{
    public class CacheSqliteTests : IDisposable
    {
        /// <summary>
        /// The same key writes and reads the cache; any other key must fail, as the wrong-key tests
        /// check.
        /// </summary>
        private const string Key = "agent_cache";
        /// <summary>
        /// A fresh GUID per test instance keeps the folders of separate tests apart.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "t015_" + Guid.NewGuid().ToString("N"));
        private readonly string _cache;

        public CacheSqliteTests()
        {
            Directory.CreateDirectory(_dir);
            _cache = Path.Combine(_dir, "AgentCache.db");
            // The sync client writes the cache; here a keyed file is made and filled through the context.
            using (var conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = _cache }.ConnectionString))
            {
                // The key is set on a connection to the new file before the context creates the
                // schema, so the file is keyed, as the first test checks.
                conn.SetDatabaseKey(Key);
            }
            // ReadOnly must be turned off, since a context left at its default refuses
            // SaveChanges, as Cache_is_opened_read_only shows.
            using (var ctx = new CacheSqliteContext(null, _cache, Key) { ReadOnly = false })
            {
                ctx.Database.EnsureCreated();
                ctx.GlobalParameters.Add(new GlobalParameterDbItem { IdItem = 1, Setting = "SyncSchemaVersion", Value = "3" });
                // The JSON holds a string and a number; reading it back turns both into strings,
                // so n comes back as "5".
                ctx.VUEMSites.Add(new VUEMSiteDbItem { IdSite = 1, Name = "Site", State = 1, JProperties = "{\"a\":\"x\",\"n\":5}" });
                ctx.VUEMApps.Add(new VUEMAppDbItem { IdApplication = 10, IdSite = 1, Name = "Notepad", TargetPath = "notepad.exe" });
                // This application sits in site 2, so the site 1 application list still holds only
                // Notepad.
                ctx.VUEMApps.Add(new VUEMAppDbItem { IdApplication = 11, IdSite = 2, Name = "Other" });
                ctx.SaveChanges();
            }
        }

        public void Dispose()
        {
            // Delete errors are swallowed so a file still held open does not fail an otherwise
            // passing test.
            try { Directory.Delete(_dir, true); } catch { }
        }

        [Fact]
        public void Cache_is_encrypted_and_read_with_its_key()
        {
            // The plain SQLite header text must not appear anywhere in the file's bytes.
            Assert.DoesNotContain("SQLite format 3", File.ReadAllText(_cache));
            using (var client = new CacheSqliteDataClient(null, _cache, Key))
            {
                var site = client.GetCachedVUEMSites().Single();
                Assert.Equal("x", site.Properties["a"]);
                Assert.Equal("5", site.Properties["n"]);
                // An unknown site id gives an object with a null name rather than a null result.
                Assert.Null(client.GetVUEMSite(7).Name);
                Assert.Equal("notepad.exe", client.GetCachedVuemAppsList(1).Single().TargetPath);
                // A description never set comes back as an empty string, not null.
                Assert.Equal(string.Empty, client.GetCachedVuemAppsList(1).Single().Description);
            }
            Assert.True(CacheUtility.IsValidCache(_cache, Key));
        }

        [Fact]
        public void Wrong_key_or_missing_file_fails()
        {
            Assert.False(CacheUtility.IsValidCache(_cache, "wrong"));
            // Validity check, local-value read and queries all fail with a wrong key. A client
            // opened with the wrong key is still created, and only its first query throws.
            Assert.ThrowsAny<Exception>(() => CacheUtility.GetSqliteLocalValues(_cache, "wrong"));
            using (var client = new CacheSqliteDataClient(null, _cache, "wrong"))
            {
                Assert.ThrowsAny<Exception>(() => client.GetCachedVUEMSites());
            }
            // A missing file is refused in the constructor with ArgumentException.
            Assert.Throws<ArgumentException>(() => new CacheSqliteDataClient(null, Path.Combine(_dir, "none.db"), Key));
        }

        [Fact]
        public void Cache_is_opened_read_only()
        {
            using (var ctx = new CacheSqliteContext(null, _cache, Key))
            {
                // This context keeps its default ReadOnly, so adding a row succeeds but saving
                // throws.
                ctx.VUEMSites.Add(new VUEMSiteDbItem { IdSite = 2, Name = "New" });
                Assert.ThrowsAny<Exception>(() => ctx.SaveChanges());
            }
        }

        [Fact]
        public void Local_values_are_upserted()
        {
            // The whitespace-only key is skipped and the null value is kept. The second call
            // updates LastSyncTimestamp to "2", leaving two entries: LastSyncTimestamp and Other.
            CacheUtility.SetSqliteLocalValues(_cache, Key, new Dictionary<string, string> { { "LastSyncTimestamp", "1" }, { "Other", null }, { " ", "skipped" } });
            CacheUtility.SetSqliteLocalValues(_cache, Key, new Dictionary<string, string> { { "LastSyncTimestamp", "2" } });
            var values = CacheUtility.GetSqliteLocalValues(_cache, Key);
            Assert.Equal(2, values.Count);
            Assert.Equal("2", values["LastSyncTimestamp"]);
            Assert.Null(values["Other"]);
        }

        [Fact]
        public void Local_database_is_created_keyed_and_stores_samples()
        {
            string file = Path.Combine(_dir, "AgentLocal.db");
            var now = DateTime.Now;
            using (var client = new AgentLocalDbSqliteDataClient(null, file, "local_database"))
            {
                // CreateDatabase returns true when it creates the file and false when the database
                // already exists.
                Assert.True(client.CreateDatabase());
                Assert.False(client.CreateDatabase());
                Assert.True(client.CreateLocalSystemMonitoringEntry(new LocalSystemMonitoringEntry { SampleTimeStamp = now, PercentProcessorTime = 12 }));
                // The sample falls inside a window of one minute either side of now, and a later
                // window returns nothing.
                Assert.Equal(12, client.GetLocalSystemMonitoringEntries(now.AddMinutes(-1), now.AddMinutes(1)).Single().PercentProcessorTime);
                Assert.Empty(client.GetLocalSystemMonitoringEntries(now.AddMinutes(1), now.AddMinutes(2)));
            }
            using (var client = new AgentLocalDbSqliteDataClient(null, file, "wrong"))
            {
                // The local database was keyed with "local_database", so a different key fails on
                // the first query.
                Assert.ThrowsAny<Exception>(() => client.GetLocalSystemMonitoringEntries(now.AddMinutes(-1), now.AddMinutes(1)));
            }
        }

        /// <summary>
        /// Opens a writable context, applies the caller's additions and saves them in one
        /// SaveChanges.
        /// </summary>
        private void Fill(Action<CacheSqliteContext> fill)
        {
            using (var ctx = new CacheSqliteContext(null, _cache, Key) { ReadOnly = false })
            {
                fill(ctx);
                ctx.SaveChanges();
            }
        }

        [Fact]
        public void Assigned_actions_are_those_of_the_named_item_in_the_site()
        {
            Fill(ctx =>
            {
                ctx.VUEMItems.Add(new VUEMItemDbItem { IdItem = 1, IdSite = 1, Name = "grp" });
                ctx.VUEMItems.Add(new VUEMItemDbItem { IdItem = 2, IdSite = 1, Name = "other" });
                // Of the three assignments, only this one is both in site 1 and on the item named
                // "grp". Assignment 2 is on "other" and assignment 3 is in site 2.
                ctx.VUEMAssignedApps.Add(new VUEMAssignedAppDbItem { IdAssignedApplication = 1, IdSite = 1, IdApplication = 10, IdItem = 1, isDesktop = 1, IdFilterRule = 4, RevisionId = 9 });
                ctx.VUEMAssignedApps.Add(new VUEMAssignedAppDbItem { IdAssignedApplication = 2, IdSite = 1, IdApplication = 10, IdItem = 2 });
                ctx.VUEMAssignedApps.Add(new VUEMAssignedAppDbItem { IdAssignedApplication = 3, IdSite = 2, IdApplication = 11, IdItem = 1 });
            });
            using (var client = new CacheSqliteDataClient(null, _cache, Key))
            {
                // The result joins application 10's target path with this assignment's isDesktop
                // and filter rule values.
                var app = client.GetCachedVuemUserAssignedAppsList("grp", 1).Single();
                Assert.Equal("notepad.exe", app.TargetPath);
                Assert.Equal(1, app.isDesktop);
                Assert.Equal(4, app.IdFilterRule);
                Assert.Empty(client.GetCachedVuemUserAssignedAppsList("nobody", 1));
            }
        }

        [Fact]
        public void Action_group_properties_carry_their_assignment()
        {
            Fill(ctx =>
            {
                ctx.VUEMItems.Add(new VUEMItemDbItem { IdItem = 1, IdSite = 1, Name = "grp" });
                ctx.VUEMActionGroups.Add(new VUEMActionGroupDbItem { IdActionGroup = 30, IdSite = 1, Name = "Group", State = 1 });
                ctx.VUEMAssignedActionGroups.Add(new VUEMAssignedActionGroupDbItem { IdAssignedActionGroup = 7, IdActionGroup = 30, IdSite = 1, IdItem = 1, IdFilterRule = 5 });
                // Inserted after id 7, yet the list comes back ordered as 3 then 7.
                ctx.VUEMAssignedActionGroups.Add(new VUEMAssignedActionGroupDbItem { IdAssignedActionGroup = 3, IdActionGroup = 30, IdSite = 1, IdItem = 1, IdFilterRule = 6 });
                // The property row belongs to assignment 7 only, so it carries filter rule 5,
                // group 30 and the group's state 1.
                ctx.VUEMAssignedActionGroupsProperties.Add(new VUEMAssignedActionGroupsPropertyDbItem { Id = 1, IdAssignedActionGroup = 7, ActionType = 0, IdAction = 10, Properties = "33" });
            });
            using (var client = new CacheSqliteDataClient(null, _cache, Key))
            {
                var groups = client.GetCachedVuemUserAssignedActionGroupsList("grp", 1);
                Assert.Equal(new long[] { 3, 7 }, groups.Select(g => g.IdAssignedActionGroup));
                Assert.Equal("Group", groups[0].ActionGroupName);
                var property = client.GetCachedVuemUserAssignedActionGroupsPropertiesList("grp", 1).Single();
                Assert.Equal(30, property.IdActionGroup);
                Assert.Equal(5, property.IdFilterRule);
                Assert.Equal(1, property.State);
                Assert.Equal("33", property.Properties);
            }
        }

        /// <summary>
        /// A subclass lets the test call RetrieveAssignedEntityTasksList, running as a logon-time
        /// controller with an empty item dictionary.
        /// </summary>
        private sealed class Applications : VuemApplicationController
        {
            public Applications(AgentSettings settings) : base(new ListLogger(), settings, new ConcurrentDictionary<VUEMItem, string>(), AgentExecutionContext.Login, AgentRefreshType.Logon) { }

            public IList<VUEMUserAssignedApplication> Assigned(VUEMItem item)
            {
                // The call must report success before its output list is used.
                Assert.True(RetrieveAssignedEntityTasksList(item, out var assigned));
                return assigned;
            }
        }

        // The agent reads the cache as the host hands it over; an application of an assigned
        // action group joins the directly assigned one, under the assignment's filter rule.
        [Fact]
        public void Application_controller_adds_the_applications_of_assigned_action_groups()
        {
            Fill(ctx =>
            {
                ctx.VUEMApps.Add(new VUEMAppDbItem { IdApplication = 12, IdSite = 1, Name = "Calc" });
                ctx.VUEMItems.Add(new VUEMItemDbItem { IdItem = 1, IdSite = 1, Name = "S-1-5-21-15" });
                ctx.VUEMAssignedApps.Add(new VUEMAssignedAppDbItem { IdAssignedApplication = 1, IdSite = 1, IdApplication = 10, IdItem = 1 });
                ctx.VUEMActionGroups.Add(new VUEMActionGroupDbItem { IdActionGroup = 30, IdSite = 1, Name = "Group", State = 1 });
                ctx.VUEMAssignedActionGroups.Add(new VUEMAssignedActionGroupDbItem { IdAssignedActionGroup = 7, IdActionGroup = 30, IdSite = 1, IdItem = 1, IdFilterRule = 5 });
                // This property ties application 12 to assignment 7 of action group 30. The test
                // expects the resulting entry to have isDesktop 1 and the assignment's filter rule
                // 5.
                ctx.VUEMAssignedActionGroupsProperties.Add(new VUEMAssignedActionGroupsPropertyDbItem { Id = 1, IdAssignedActionGroup = 7, ActionType = 0, IdAction = 12, Properties = "1" });
            });
            // A cache provider for site 1 over the same file; Open is called before any query.
            using (var cache = new AgentCacheDataProvider(new ListLogger(), 1, _cache, Key))
            {
                cache.Open();
                var settings = new AgentSettings(new ListLogger());
                // The fake routes each named provider method to the cache provider, so the
                // controller reads the seeded cache.
                settings.InitializeDataRepository(new FakeOf<IAgentDataProvider>(new Dictionary<string, Func<object[], object>>
                {
                    ["GetVuemUserAssignedAppsList"] = a => cache.GetVuemUserAssignedAppsList((string)a[0]),
                    ["GetVuemUserAssignedActionGroupsPropertiesList"] = a => cache.GetVuemUserAssignedActionGroupsPropertiesList((string)a[0]),
                    ["GetVuemUserAssignedActionGroupsList"] = a => cache.GetVuemUserAssignedActionGroupsList((string)a[0]),
                    ["GetVuemAppsList"] = a => cache.GetVuemAppsList()
                }).Object);

                var apps = new Applications(settings).Assigned(new VUEMItem { IdItem = 1, IdSite = 1, Name = "S-1-5-21-15" });

                // The direct assignment of application 10 comes first, then application 12 from
                // the action group.
                Assert.Equal(new long[] { 10, 12 }, apps.Select(x => x.IdApplication));
                Assert.Equal(5, apps[1].IdFilterRule);
                Assert.Equal(1, apps[1].isDesktop);
            }
        }

        [Fact]
        public void AppLocker_rules_of_the_user_come_with_their_conditions()
        {
            Fill(ctx =>
            {
                ctx.VUEMItems.Add(new VUEMItemDbItem { IdItem = 1, IdSite = 1, Name = "S-1-5-21-1" });
                ctx.AppLockerRules.Add(new AppLockerRuleDbItem { IdRule = 5, IdSite = 1, RuleGuid = Guid.NewGuid(), CollectionType = 1, RuleType = 0, Name = "Allow apps", Action = 0, State = 1 });
                // Rule 6 has no assignment, so only rule 5 is returned for this user.
                ctx.AppLockerRules.Add(new AppLockerRuleDbItem { IdRule = 6, IdSite = 1, RuleGuid = Guid.NewGuid(), CollectionType = 1, RuleType = 0, Name = "Unassigned" });
                ctx.AppLockerRuleAssignments.Add(new AppLockerRuleAssignmentDbItem { IdAssignedAppLockerRule = 1, IdSite = 1, IdAppLockerRule = 5, IdItem = 1 });
                ctx.AppLockerRulePathConditions.Add(new AppLockerRulePathConditionDbItem { IdCondition = 1, IdRule = 5, Path = @"C:\Apps\*" });
                // A condition flagged as an exception goes into FilePathExceptions instead of
                // PathConditions.
                ctx.AppLockerRulePathConditions.Add(new AppLockerRulePathConditionDbItem { IdCondition = 2, IdRule = 5, Path = @"C:\Apps\x.exe", IsException = true });
            });
            using (var client = new CacheSqliteDataClient(null, _cache, Key))
            {
                var rule = (WemAppLockerPathRule)client.GetAppLockerRules("S-1-5-21-1", 1).Single();
                Assert.Equal("Allow apps", rule.RuleName);
                Assert.Equal("S-1-5-21-1", rule.UserSid);
                Assert.Equal(@"C:\Apps\*", rule.PathConditions.Single().Path);
                Assert.Equal(@"C:\Apps\x.exe", rule.FilePathExceptions.Single().Path);
                // The same user in site 2 has no rules.
                Assert.Empty(client.GetAppLockerRules("S-1-5-21-1", 2));
            }
        }

        [Fact]
        public void Advanced_privilege_rules_keep_their_type_and_all_condition_kinds()
        {
            Fill(ctx =>
            {
                // RuleType AdvInstall makes the client build a self-elevation rule, as the cast
                // below requires, with both path and publisher conditions attached.
                ctx.PrivElevationRules.Add(new PrivilegeMgmtRuleDbItem { IdRule = 1, IdSite = 1, RuleGuid = Guid.NewGuid(), CollectionType = 6, RuleType = (int)RuleType.AdvInstall, Name = "Install" });
                ctx.PrivElevationPathConditions.Add(new PrivilegeMgmtRulePathConditionDbItem { IdCondition = 1, IdRule = 1, Path = @"C:\Setup\*" });
                ctx.PrivElevationPublisherConditions.Add(new PrivilegeMgmtRulePublisherConditionDbItem { IdCondition = 2, IdRule = 1, Publisher = "O=Vendor" });
            });
            using (var client = new CacheSqliteDataClient(null, _cache, Key))
            {
                var rule = (WemPrivilegeMgmtSelfElevationRule)client.GetPrivilegeMgmtRules(1).Single();
                Assert.Equal(RuleType.AdvInstall, rule.RuleType);
                Assert.Equal(@"C:\Setup\*", rule.PathConditions.Single().Path);
                Assert.Equal("O=Vendor", rule.PublisherConditions.Single().Publisher);
            }
        }

        [Fact]
        public void Process_conditions_are_read_from_their_json_data()
        {
            Fill(ctx =>
            {
                // The target holds the match-info ids 1 and 2 separated by a semicolon; the empty
                // child list yields no child conditions.
                ctx.ProcessHierarchyControlRules.Add(new ProcessHierarchyControlRuleDbItem { IdRule = 1, IdSite = 1, RuleGuid = Guid.NewGuid(), Name = "r", TargetProcessMatchInfo = "1;2", ChildProcessMatchInfo = "" });
                ctx.MatchInfo.Add(new MatchInfoDbItem { IdMatchInfo = 1, IdSite = 1, ConditionType = (int)GeneralConditionType.Publisher, JData = "{\"Publisher\":\"O=Vendor\",\"Product\":\"Tool\"}" });
                // The test expects only the publisher condition to come through, so this entry,
                // with type 9 and empty JSON, yields none.
                ctx.MatchInfo.Add(new MatchInfoDbItem { IdMatchInfo = 2, IdSite = 1, ConditionType = 9, JData = "{}" });
            });
            using (var client = new CacheSqliteDataClient(null, _cache, Key))
            {
                var condition = (GeneralPublisherCondition)client.GetProcessHierarchyControlRules(1).Single().TargetProcessConditions.Single();
                Assert.Equal("O=Vendor", condition.Publisher);
                Assert.Equal("Tool", condition.Product);
            }
        }

        [Fact]
        public void Trimming_the_local_database_drops_unused_process_entries()
        {
            string file = Path.Combine(_dir, "AgentLocal.db");
            using (var client = new AgentLocalDbSqliteDataClient(null, file, "local_database"))
            {
                client.CreateDatabase();
            }
            using (var ctx = new AgentLocalDbSqliteContext(null, file, "local_database"))
            {
                // 1001 process entries are made, but only process 5 is referenced by monitoring
                // data.
                for (int i = 1; i <= 1001; i++)
                    ctx.LocalProcessEntries.Add(new Obrotro.Wem.DBSync.Common.Data.LocalDatabase.LocalProcessItem { IdProcess = i, Name = "p" });
                ctx.LocalProcessMonitoringData.Add(new Obrotro.Wem.DBSync.Common.Data.LocalDatabase.LocalProcessMonitoringDataItem { SampleId = 1, IdProcess = 5, IdUser = 1 });
                ctx.SaveChanges();
            }
            using (var client = new AgentLocalDbSqliteDataClient(null, file, "local_database"))
            {
                // Trimming removes the 1000 unreferenced entries and returns that count.
                Assert.Equal(1000, client.TrimLocalDatabase());
            }
        }
    }
}
