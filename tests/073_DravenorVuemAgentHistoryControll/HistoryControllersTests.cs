/*
 * Integration tests for the agent's history controllers, which store task history in the registry
 * and, on non-persistent machines, in a file. The session controller writes under a per-test HKCU
 * root. The service controller writes under the HKLM tasks cache root, and under HKEY_USERS for a
 * user's hive. Each test instance uses a unique HKCU root name and a made-up SID. The constructor
 * notes whether the HKLM root already existed, so Dispose removes the whole root only if the tests
 * created it, and otherwise removes just the task keys that Service() registered. Chunked registry
 * values and the CPU optimization history are tested too.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Microsoft.Win32;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Performances_Management;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Xunit;

namespace Tests.History073
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own root and SID, and
    /// Dispose runs after each one.
    /// </summary>
    public class HistoryControllersTests : IDisposable
    {
        /// <summary>
        /// Only exception messages are kept; the optimization test asserts that none were logged.
        /// </summary>
        private sealed class ListLogger : ILogger
        {
            public readonly List<string> Exceptions = new List<string>();
            public void AddException(string codePath, string message) { Exceptions.Add(message); }
            public void AddEvent(string codePath, string message) { }
            public void AddWarning(string codePath, string message) { }
            public void InitLog() { }
        }

        private readonly ListLogger _logger = new ListLogger();
        /// <summary>
        /// The GUID keeps separate runs from sharing an HKCU key.
        /// </summary>
        private readonly string _userRoot = ".T073_" + Guid.NewGuid().ToString("N");
        private readonly string _sid = "S-1-5-21-73-" + Environment.TickCount;
        private readonly bool _machineRootExisted;
        private readonly List<string> _machineKeys = new List<string>();

        public HistoryControllersTests()
        {
            // This check runs before any test writes to HKLM, so it reflects the machine's state
            // before the tests.
            using (var key = Registry.LocalMachine.OpenSubKey(VuemValues.ServiceTasksExecCacheLocation))
                _machineRootExisted = key != null;
        }

        public void Dispose()
        {
            // Passing false for throwOnMissingSubKey lets Dispose succeed when a test never
            // created these keys.
            Registry.CurrentUser.DeleteSubKeyTree(_userRoot, false);
            Registry.Users.DeleteSubKeyTree(_sid, false);
            if (!_machineRootExisted)
                Registry.LocalMachine.DeleteSubKeyTree(VuemValues.ServiceTasksExecCacheLocation, false);
            else
                _machineKeys.ForEach(k => Registry.LocalMachine.DeleteSubKeyTree($@"{VuemValues.ServiceTasksExecCacheLocation}\{k}", false));
        }

        /// <summary>
        /// Session: with createRoot false the HKCU root stays absent, which is the no-cache case.
        /// Otherwise the key is created and closed at once, because only its existence matters.
        /// </summary>
        private VuemAgentHistoryController Session(bool createRoot = true)
        {
            var settings = new AgentSettings(_logger);
            settings.AgentValues.TasksExecCacheLocation = _userRoot;
            if (createRoot)
                Registry.CurrentUser.CreateSubKey(_userRoot).Dispose();
            return new VuemAgentHistoryController(_logger, settings);
        }

        private AgentServiceSettings Service(params string[] machineTaskKeys)
        {
            // Ensures the HKLM root exists, then deletes any leftover keys for the named task
            // types so each test starts with no history for them. The names are recorded so
            // Dispose can remove them.
            Registry.LocalMachine.CreateSubKey(VuemValues.ServiceTasksExecCacheLocation).Dispose();
            foreach (var k in machineTaskKeys)
                Registry.LocalMachine.DeleteSubKeyTree($@"{VuemValues.ServiceTasksExecCacheLocation}\{k}", false);
            _machineKeys.AddRange(machineTaskKeys);
            var settings = new AgentServiceSettings(_logger);
            settings.AgentValues.TasksExecCacheLocation = _userRoot;
            return settings;
        }

        [Fact]
        public void SelfAssignedApplications_AreWrittenReadBackAndCleared()
        {
            var history = Session();
            var apps = new List<VUEMUserAssignedApplication>
            {
                new VUEMUserAssignedApplication { IdApplication = 7, Name = "Notepad" },
                new VUEMUserAssignedApplication { IdApplication = 9, Name = "Calc" }
            };

            // A set followed by a get returns the applications in the order they were written.
            Assert.True(history.SetPreviouslyUserSelfAssignedApplications(apps));
            Assert.True(history.GetPreviouslyUserSelfAssignedApplications(out var read));
            Assert.Equal(new[] { "Notepad", "Calc" }, read.Select(a => a.Name));

            // After clearing, the get still succeeds but yields an empty list rather than failing.
            Assert.True(history.ClearPreviouslyUserSelfAssignedApplications());
            Assert.True(history.GetPreviouslyUserSelfAssignedApplications(out read));
            Assert.Empty(read);
        }

        [Fact]
        public void PerUserHistory_IsKeptPerItem_AndItemsAreListedAndRemoved()
        {
            var history = Session();
            // Two items, keyed by SID, under the same task type; each keeps its own values.
            Assert.True(history.SetTaskHistory<string>(VuemAgentTaskType.Printers, "S-1-5-21-1", new[] { @"\\srv\p1" }));
            Assert.True(history.SetTaskHistory<string>(VuemAgentTaskType.Printers, "S-1-5-21-2", new[] { @"\\srv\p2" }));

            Assert.True(history.GetTaskHistory<string>(VuemAgentTaskType.Printers, "S-1-5-21-1", out var printers));
            Assert.Equal(new[] { @"\\srv\p1" }, printers);
            Assert.True(history.GetPreviousTasksItems(VuemAgentTaskType.Printers, out var items));
            // Key names keep their case on Windows; Mono's registry lowers them.
            Assert.Equal(new[] { "S-1-5-21-1", "S-1-5-21-2" }, items.Select(i => i.Name.ToUpperInvariant()).OrderBy(n => n));

            // Removing the second item's history leaves only the first item listed.
            Assert.True(history.ClearRemovedWorkingSetItemHistory("S-1-5-21-2", VuemAgentTaskType.Printers));
            history.GetPreviousTasksItems(VuemAgentTaskType.Printers, out items);
            Assert.Equal(new[] { "S-1-5-21-1" }, items.Select(i => i.Name.ToUpperInvariant()));
        }

        [Fact]
        public void WithoutTheCacheRoot_NothingIsRecorded_AndTasksCountAsCached()
        {
            // Without the root, set and get both fail, the out list is empty rather than null, and
            // the cache state reads true. The final assert shows that none of these calls created
            // the root.
            var history = Session(createRoot: false);

            Assert.False(history.SetTaskHistory(VuemAgentTaskType.UserGroups, new List<string> { "g" }));
            Assert.False(history.GetTaskHistory(VuemAgentTaskType.UserGroups, out List<string> groups));
            Assert.Empty(groups);
            Assert.True(history.GetTaskCacheState(VuemAgentTaskType.CleanUp, 1));
            Assert.Null(Registry.CurrentUser.OpenSubKey(_userRoot));
        }

        [Fact]
        public void TaskCacheState_NeedsTheTaskTypeKey_ThenIsKeptPerTaskId()
        {
            var history = Session();
            // With the root present but no CleanUp key, setting and reading the cache state both
            // fail. Compare the missing-root case above, where the read returns true.
            Assert.False(history.SetTaskCacheState(true, VuemAgentTaskType.CleanUp, 1));
            Assert.False(history.GetTaskCacheState(VuemAgentTaskType.CleanUp, 1));

            Registry.CurrentUser.CreateSubKey($@"{_userRoot}\{VuemAgentTaskType.CleanUp}").Dispose();
            Assert.True(history.SetTaskCacheState(true, VuemAgentTaskType.CleanUp, 1));
            Assert.True(history.GetTaskCacheState(VuemAgentTaskType.CleanUp, 1));
            // The state is kept per task id: id 1 was set, id 0 was not.
            Assert.False(history.GetTaskCacheState(VuemAgentTaskType.CleanUp, 0));
        }

        [Fact]
        public void KnownGroupsAndDirectoryType_AreForgotten()
        {
            var history = Session();
            // Seeds the known groups and a DirectoryPathUsed value directly, so the clear calls
            // have something to remove.
            history.SetTaskHistory(VuemAgentTaskType.UserGroupResultantSids, new List<string> { "S-1-5-32-545" });
            using (var key = Registry.CurrentUser.OpenSubKey(_userRoot, true))
                key.SetValue("DirectoryPathUsed", "LDAP");

            Assert.True(history.ClearPreviouslyUserKnownGroups());
            // The return value of this clear is not checked; only the removed value is asserted
            // below.
            history.ClearPreviouslyUserKnownDirectoryServiceType();

            // The cleared group history still reads successfully, as an empty list.
            Assert.True(history.GetTaskHistory(VuemAgentTaskType.UserGroupResultantSids, out List<string> sids));
            Assert.Empty(sids);
            using (var key = Registry.CurrentUser.OpenSubKey(_userRoot))
                Assert.Null(key.GetValue("DirectoryPathUsed"));
        }

        [Fact]
        public void MachineHistory_RoundTrips_AndClearEmptiesIt()
        {
            // Service() first deletes any DriveMappings key, so clearing before anything is stored
            // returns false.
            var history = new VuemAgentServiceHistoryController(_logger, Service(nameof(VuemAgentTaskType.DriveMappings)));

            Assert.False(history.ClearTaskHistory(VuemAgentTaskType.DriveMappings));
            Assert.True(history.SetTaskHistory<string>(VuemAgentTaskType.DriveMappings, new[] { "H:", "S:" }));
            Assert.True(history.GetTaskHistory(VuemAgentTaskType.DriveMappings, out List<string> drives));
            Assert.Equal(new[] { "H:", "S:" }, drives);

            // Once history exists the clear succeeds, and a later read yields an empty list.
            Assert.True(history.ClearTaskHistory(VuemAgentTaskType.DriveMappings));
            history.GetTaskHistory(VuemAgentTaskType.DriveMappings, out drives);
            Assert.Empty(drives);
        }

        [Fact]
        public void ExecutableTaskHistory_IsOneValuePerItem()
        {
            var history = new VuemAgentServiceHistoryController(_logger, Service(nameof(VuemAgentTaskType.ExecutableTask)));
            var guid = Guid.NewGuid().ToString();

            // An item with nothing stored reads as success with a null value.
            Assert.True(history.GetTaskHistory(VuemAgentTaskType.ExecutableTask, guid, out string missing));
            Assert.Null(missing);
            Assert.True(history.SetTaskHistory(VuemAgentTaskType.ExecutableTask, guid, "checksum-1"));
            Assert.True(history.GetTaskHistory(VuemAgentTaskType.ExecutableTask, guid, out string stored));
            Assert.Equal("checksum-1", stored);
        }

        [Fact]
        public void PictureCacheHistory_GoesToAFile_OnNonPersistentMachines()
        {
            // Non-persistent mode sends this history to a file under ComponentsPath plus "_cache";
            // the test creates the task-type folder first.
            var settings = Service(nameof(VuemAgentTaskType.PictureCacheSettings));
            settings.UseNonPersistentCompliantHistory = true;
            settings.RuntimeValues.ComponentsPath = Path.Combine(Path.GetTempPath(), "t073_" + Guid.NewGuid().ToString("N"));
            var cacheRoot = settings.RuntimeValues.ComponentsPath + "_cache";
            Directory.CreateDirectory(Path.Combine(cacheRoot, nameof(VuemAgentTaskType.PictureCacheSettings)));
            var file = $@"{cacheRoot}\{VuemAgentTaskType.PictureCacheSettings}\PictureCache.xml";
            try
            {
                var history = new VuemAgentServiceHistoryController(_logger, settings);
                Assert.True(history.SetTaskHistory<string>(VuemAgentTaskType.PictureCacheSettings, new[] { "pic.png" }));
                Assert.True(history.GetTaskHistory(VuemAgentTaskType.PictureCacheSettings, out List<string> pictures));

                Assert.Equal(new[] { "pic.png" }, pictures);
                Assert.True(File.Exists(file));
                // The registry key for this task type must not have been created.
                Assert.Null(Registry.LocalMachine.OpenSubKey($@"{VuemValues.ServiceTasksExecCacheLocation}\{VuemAgentTaskType.PictureCacheSettings}"));
            }
            finally
            {
                // The finally block removes the file and folder even when an assert fails.
                File.Delete(file);
                Directory.Delete(cacheRoot, true);
            }
        }

        [Fact]
        public void UserHiveHistory_NeedsTheLoadedHive_AndIsReadBackFromIt()
        {
            // Called with no task names, Service() only ensures the HKLM root exists.
            var history = new VuemAgentServiceHistoryController(_logger, Service());
            // Until a key for the SID exists under HKEY_USERS, both the cache-root creation and
            // the AppLocker write fail.
            Assert.False(history.CreateUserTasksCacheRoot(_sid));
            Assert.False(history.SetTaskHistory<string>(VuemAgentTaskType.AppLocker, _sid, new[] { "rule" }));

            // Creating the SID key under HKEY_USERS stands in for a loaded user hive.
            Registry.Users.CreateSubKey(_sid).Dispose();
            // AppLocker rules: JSON under the user's AppLocker history key.
            Assert.True(history.SetTaskHistory<string>(VuemAgentTaskType.AppLocker, _sid, new[] { "rule-1" }));
            Assert.True(history.GetTaskHistory(VuemAgentTaskType.AppLocker, _sid, out List<string> rules));
            Assert.Equal(new[] { "rule-1" }, rules);

            // Per-user task history under the user's own tasks cache root.
            Assert.True(history.CreateUserTasksCacheRoot(_sid));
            // Writes item "item" for the user; the read passes the SID in both positions and
            // expects the same values back.
            Assert.True(history.SetTaskHistory<string>(VuemAgentTaskType.RegistryRules, "item", _sid, new[] { @"HKCU\x" }));
            Assert.True(history.GetActionTaskHistory(VuemAgentTaskType.RegistryRules, _sid, _sid, out List<string> values));
            Assert.Equal(new[] { @"HKCU\x" }, values);
        }

        /// <summary>
        /// Builds the monitoring object without running its constructor, sets only its private
        /// process table and places it in the settings' private field through reflection. It then
        /// turns on CPU optimization and intelligent CPU optimization. If a private field is
        /// renamed, GetField returns null and the SetValue call throws.
        /// </summary>
        private static AgentServiceSettings WithIntelligentCpuOptimization(AgentServiceSettings settings)
        {
            // SystemMonitoringValues lists System32 in its constructor, which Mono has not: hand in
            // one with only its (empty) monitored process table.
            var monitoring = (SystemMonitoringValues)FormatterServices.GetUninitializedObject(typeof(SystemMonitoringValues));
            typeof(SystemMonitoringValues).GetField("_processesEntries", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(monitoring, new ConcurrentDictionary<uint, MonitoredProcessEntry>());
            typeof(AgentServiceSettings).GetField("systemMonitoringValues", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(settings, monitoring);
            settings.CpuManagement.ProcessFromRawValues(new List<VUEMSystemUtilitiesSetting>
            {
                new VUEMSystemUtilitiesSetting { Name = VUEMSystemUtilitiesSetting.CpuOptimizationEnabled, Value = "1" },
                new VUEMSystemUtilitiesSetting { Name = VUEMSystemUtilitiesSetting.IntelligentCpuOptimizationEnabled, Value = "1" }
            });
            return settings;
        }

        [Fact]
        public void UniversalOptimizationHistory_CountsLimitations_AndSurvivesStoreAndLoad()
        {
            var settings = WithIntelligentCpuOptimization(Service(nameof(VuemAgentTaskType.ProcessOptimization)));
            var optimization = new OptimizationHistoryController(_logger, settings);

            // Two processes with different ids but the same name give one entry under the
            // universal SID with a count of 2.
            optimization.UpdateProcessOptimizationMemoryCollection(new ProcessData(4242, "busy"));
            optimization.UpdateProcessOptimizationMemoryCollection(new ProcessData(4243, "busy"));
            var limited = settings.CpuOptimizationValues.CpuOptLimitedProcesses;
            Assert.Equal(2, limited[Constants.UniversalUserSid].Single().AdjustementRecord);

            // ToDictionary hands StoreHistoryData a copy of the live collection.
            optimization.StoreHistoryData(limited.ToDictionary(p => p.Key, p => p.Value));
            // Fresh settings stand in for a restart. Service() is called without task names here,
            // so the ProcessOptimization key just stored is not deleted.
            var restarted = WithIntelligentCpuOptimization(Service());
            new OptimizationHistoryController(_logger, restarted).LoadHistoryData();
            var loaded = restarted.CpuOptimizationValues.CpuOptLimitedProcesses[Constants.UniversalUserSid].Single();
            // The loaded entry keeps the name and the count, compared as a long.
            Assert.Equal(("busy", 2L), (loaded.ProcessName, loaded.AdjustementRecord));

            // With optimization off nothing is loaded.
            var off = WithIntelligentCpuOptimization(Service());
            // An empty settings list turns optimization off, so LoadHistoryData loads nothing.
            off.CpuManagement.ProcessFromRawValues(new List<VUEMSystemUtilitiesSetting>());
            new OptimizationHistoryController(_logger, off).LoadHistoryData();
            Assert.Empty(off.CpuOptimizationValues.CpuOptLimitedProcesses);
            // None of the steps in this test may have logged an exception.
            Assert.Empty(_logger.Exceptions);
        }

        [Fact]
        public void LongValues_AreStoredInParts_AndARewriteDropsTheOldParts()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(_userRoot))
            {
                // 600000 'x' plus "end" is 600003 characters; the tail checks that the end of the
                // value survives being written in parts.
                var longValue = new string('x', 600000) + "end";
                RegistryHelper.WriteRegValue(key, "History", longValue);
                Assert.Equal(longValue, RegistryHelper.ReadRegValue(key, "History"));

                // After a short rewrite, the read must return only "short", so the earlier parts
                // must be gone.
                RegistryHelper.WriteRegValue(key, "History", "short");
                Assert.Equal("short", RegistryHelper.ReadRegValue(key, "History"));
            }
        }

        [Fact]
        public void ARewriteKeepsOtherValuesWhoseNameContainsTheValueName()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(_userRoot))
            {
                // This value's name contains "History" as a substring; the rewrite of "History"
                // must leave it in place.
                key.SetValue("OldHistoryNotes", "kept");
                RegistryHelper.WriteRegValue(key, "History", "short");

                Assert.Equal("kept", key.GetValue("OldHistoryNotes"));
            }
        }
    }
}
