/*
 * Exercises the CPU and memory optimization controllers, the process creation monitor, the
 * optimization helpers and the multi-session controller against real child processes and
 * hand-built settings. Settings are created with reflection so that the system monitoring part
 * skips its constructor, then filled from raw utility settings. Sampled CPU records are registered
 * per pid, and an analysis pass runs through a small subclass that exposes the protected method.
 * Results are read from emptied record lists, live process priorities, the optimization history
 * and entries in the local database write queue. Dispose kills the child processes each test
 * starts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Performances_Management;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Agent.Optimization.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Xunit;

namespace Tests.Optimization101
{
    public class OptimizationControllersTests : IDisposable
    {
        /// <summary>
        /// Concurrent queues let controller threads log while the test thread reads; events are
        /// discarded.
        /// </summary>
        private sealed class ListLogger : ILogger
        {
            public readonly ConcurrentQueue<string> Warnings = new ConcurrentQueue<string>();
            public readonly ConcurrentQueue<string> Exceptions = new ConcurrentQueue<string>();
            public void AddException(string codePath, string message) { Exceptions.Enqueue(message); }
            public void AddEvent(string codePath, string message) { }
            public void AddWarning(string codePath, string message) { Warnings.Enqueue(message); }
            public void InitLog() { }
        }

        /// <summary>
        /// The subclass exists only to reach the protected analysis pass.
        /// </summary>
        private sealed class CpuController : CpuOptimizationController
        {
            public CpuController(ILogger logger, IAgentServiceSettings settings) : base(logger, settings) { }
            public void Analyze() => AnalyzeSamples();
        }

        private sealed class MemoryController : MemoryOptimizationController
        {
            public MemoryController(ILogger logger, IAgentServiceSettings settings) : base(logger, settings) { }
            public void Analyze() => AnalyzeSamples();
        }

        /// <summary>
        /// Records working set calls instead of applying them: each call enqueues its mode flag and
        /// its maximum, so a test sees exactly what would be set.
        /// </summary>
        private sealed class Monitor : ProcessCreationMonitor
        {
            public Monitor(ILogger logger, IAgentServiceSettings settings) : base(logger, settings) { }
            public void IntelligentCpu(uint pid, string sid, string name) => ProcessIntelligentCpuOptimization(pid, sid, name);
            public readonly ConcurrentQueue<uint> WorkingSetFlags = new ConcurrentQueue<uint>();
            public readonly ConcurrentQueue<int> WorkingSetMax = new ConcurrentQueue<int>();
            public void WorkingSetStartup(Process p) => processWorkingSetStartup(p);
            protected override void SetProcessWorkingSet(string name, uint pid, int min, int max, uint mode) { WorkingSetFlags.Enqueue(mode); WorkingSetMax.Enqueue(max); }
        }

        private readonly ListLogger _logger = new ListLogger();
        private readonly List<Process> _children = new List<Process>();

        /// <summary>
        /// xUnit builds a new instance per test, so this kills only that test's children; a child
        /// that has already exited throws, and the exception is ignored.
        /// </summary>
        public void Dispose()
        {
            foreach (var child in _children)
                try { child.Kill(); } catch (Exception) { }
        }

        private Process Child()
        {
            // A real process is needed wherever a test changes or reads an actual priority.
            var child = Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false });
            _children.Add(child);
            // Until the fork has run exec, the child still bears the test runner's name.
            SpinWait.SpinUntil(() => Process.GetProcessById(child.Id).ProcessName == "sleep", 5000);
            return child;
        }

        private static VUEMSystemUtilitiesSetting S(string name, string value) => new VUEMSystemUtilitiesSetting { Name = name, Value = value };

        /// <summary>
        /// The same utility list goes to the CPU, memory and priority parsers alike; with no
        /// arguments all three get an empty list, which leaves optimization off.
        /// </summary>
        private AgentServiceSettings Settings(params VUEMSystemUtilitiesSetting[] utilities)
        {
            var settings = new AgentServiceSettings(_logger);
            // SystemMonitoringValues lists System32 in its constructor, which Mono has not: hand in
            // one with only its monitored process table.
            var monitoring = (SystemMonitoringValues)FormatterServices.GetUninitializedObject(typeof(SystemMonitoringValues));
            // GetUninitializedObject leaves every field at its default, so only the process table
            // is filled in, and any other member of this object holds a default.
            typeof(SystemMonitoringValues).GetField("_processesEntries", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(monitoring, new ConcurrentDictionary<uint, MonitoredProcessEntry>());
            // Replaces the instance that the AgentServiceSettings constructor made, through its
            // private field.
            typeof(AgentServiceSettings).GetField("systemMonitoringValues", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(settings, monitoring);
            settings.CpuManagement.ProcessFromRawValues(utilities);
            settings.MemoryManagement.ProcessFromRawValues(utilities);
            settings.CpuPriority.ProcessFromRawValues(utilities);
            return settings;
        }

        /// <summary>
        /// Registers the pid in both the sampled and the process tables, with one CPU record per
        /// value; the tests read an emptied record list as the process having been acted on.
        /// </summary>
        private static ProcessDataSampledInfos Sample(AgentServiceSettings settings, uint pid, string name, params int[] cpu)
        {
            var sampled = new ProcessDataSampledInfos(pid, name, settings.ActivityMonitoringTimerPeriod);
            foreach (var value in cpu) sampled.AddProcessDataRecord(value);
            settings.CpuOptimizationValues.SampledProcesses[pid] = sampled;
            settings.CpuOptimizationValues.Processes[pid] = new ProcessData(pid, name);
            return sampled;
        }

        /// <summary>
        /// Puts a monitored entry (name, company, user) for the process, so its optimization is
        /// reported to the local database.
        /// </summary>
        private static void Monitored(AgentServiceSettings settings, uint pid, string name, string company = "Maker")
        {
            // Fills the private file and user information without running the ProcessDetails
            // constructor; the file name gets an ".exe" suffix.
            var details = (ProcessDetails)FormatterServices.GetUninitializedObject(typeof(ProcessDetails));
            typeof(ProcessDetails).GetField("_fileInformations", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(details, new ProcessFileInformations { Company = company, FileName = name + ".exe" });
            typeof(ProcessDetails).GetField("_userInformations", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(details, new ProcessUserInformations { UserSid = "S-1-5-21-101" });
            var entry = new MonitoredProcessEntry { Id = (int)pid, Name = name, Guid = Guid.NewGuid() };
            typeof(MonitoredProcessEntry).GetField("_detailedInformations", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(entry, details);
            settings.SystemMonitoringValues.MonitoredProcessesEntries[pid] = entry;
        }

        private static void EnableReports(AgentServiceSettings settings, string excluded = "")
        {
            // Turns process activity monitoring on with the given exclusion list, then sets the
            // report toggle directly.
            settings.SystemMonitoring.ProcessFromRawValues(new List<VUEMSystemMonitoringSetting>
            {
                new VUEMSystemMonitoringSetting { Name = "ProcessActivityMonitoringEnabled", Value = "1" },
                new VUEMSystemMonitoringSetting { Name = "ExcludedProcesses", Value = excluded }
            });
            settings.SystemMonitoring.UsageAndOptReportToggleEnabled = true;
        }

        /// <summary>
        /// Casts every queued value to a process optimization entry, so anything else in the queue
        /// throws.
        /// </summary>
        private static List<LocalProcessOptimizationEntry> Reported(AgentServiceSettings settings) =>
            settings.AgentLocalDatabaseValues.LocalDatabaseWriteQueue.Select(b => (LocalProcessOptimizationEntry)b.Value).ToList();

        private static bool WaitFor(Func<bool> condition)
        {
            // Polls up to 100 times at 50 ms, about 5 s, then checks once more so a condition met
            // during the last sleep still passes.
            for (var i = 0; i < 100 && !condition(); i++) Thread.Sleep(50);
            return condition();
        }

        [Fact]
        public void CpuSpike_OverThresholdInTheWindow_IsLoweredAndReported()
        {
            // 15 s window over 5 s samples: the last 3 samples count, threshold 70.
            var settings = Settings(S("CpuOptimizationEnabled", "1"), S("ProcessHighCpuThreshold", "70"),
                S("ProcessHighCpuThresholdSampleTime", "15"), S("ProcessHighCpuThresholdPriorityChangeTime", "60"));
            EnableReports(settings);
            var child = Child();
            // Only hot uses the live child's pid, because its priority is read from a real
            // process; the other pids name no child.
            var pid = (uint)child.Id;
            // Worked window: hot's last three records are 80, 80 and 80, averaging 80, above 70,
            // so it is acted on; the leading 0 falls outside the window.
            var hot = Sample(settings, pid, "hot", 0, 80, 80, 80);
            // cool once peaked at 100, but its last three records average 60, below 70, so all 5
            // records stay.
            var cool = Sample(settings, 999101, "cool", 100, 100, 60, 60, 60);
            // young has 2 records, fewer than the 3 the window needs, so it is not judged yet.
            var young = Sample(settings, 999102, "young", 99, 99);
            Monitored(settings, pid, "hot");

            new CpuController(_logger, settings).Analyze();

            Assert.Empty(hot.ProcessData);
            Assert.Equal(5, cool.ProcessData.Count);
            Assert.Equal(2, young.ProcessData.Count);
            // Polled rather than checked once, so a change that lands after Analyze returns still
            // counts.
            Assert.True(WaitFor(() => ProcessUtilities.GetProcessPriority(pid) == PriorityClass.BelowNormal));
            Assert.True(WaitFor(() => settings.CpuOptimizationValues.Processes[pid].PriorityChangedToIdleOrBelowNormal));
            // The limitation is counted in the optimization history (universal user).
            Assert.True(WaitFor(() => settings.CpuOptimizationValues.CpuOptLimitedProcesses.ContainsKey(Constants.UniversalUserSid)));
            var entry = Assert.Single(Reported(settings));
            // DetectedAverage 80 is the window average worked out above, and ActionTaken marks the
            // priority change.
            Assert.Equal(("hot", 80f, (int)OptimizationType.HighCpuUsage, true),
                (entry.ProcessName, entry.DetectedAverage, entry.OptimizationType, entry.ActionTaken));
        }

        [Fact]
        public void CpuSpike_ExcludedOrDisabled_IsLeftAlone_AndExcludedReportsAreNotQueued()
        {
            // Exclusion is on with Mine.exe listed; svchost.exe is not listed, yet the helper test
            // also treats svchost as excluded.
            var settings = Settings(S("CpuOptimizationEnabled", "1"), S("CpuOptimizationExcludeProcesses", "1"),
                S("CpuOptimizationExcludedProcesses", "Mine.exe"));
            EnableReports(settings, "reported");
            var system = Sample(settings, 999201, "svchost.exe", 99, 99, 99);
            // "MINE" still matches "Mine.exe", so the test expects a match without regard to case
            // or extension.
            var mine = Sample(settings, 999202, "MINE", 99, 99, 99);
            var reported = Sample(settings, 999203, "reported", 99, 99, 99);
            var own = Sample(settings, 999204, "own", 99, 99, 99);
            // Monitored as "Reported" while the report exclusion list holds "reported"; its report
            // must still be withheld.
            Monitored(settings, 999203, "Reported");
            Monitored(settings, 999204, "own", VuemValues.DravenorSoftwareCompanyName);

            new CpuController(_logger, settings).Analyze();

            Assert.Equal(3, system.ProcessData.Count);
            Assert.Equal(3, mine.ProcessData.Count);
            // Optimized, but not reported: excluded from reports, or the agent maker's own program.
            Assert.Empty(reported.ProcessData);
            Assert.Empty(own.ProcessData);
            Assert.Empty(Reported(settings));

            // Without CpuOptimizationEnabled, the same high samples are left untouched.
            var off = Settings();
            var sampled = Sample(off, 999205, "hot", 99, 99, 99);
            new CpuController(_logger, off).Analyze();
            Assert.Equal(3, sampled.ProcessData.Count);
        }

        [Fact]
        public void IdleProcess_OverTheIdleDelay_IsTrimmedAndReported_BusyOneIsNot()
        {
            // 1 minute over 5 s samples: more than 12 samples needed, idle at or below 2%.
            var settings = Settings(S("MemoryOptimizationEnabled", "1"), S("ProcessIdleStateDelay", "1"),
                S("ProcessIdleStateLimitPercent", "2"));
            EnableReports(settings);
            // 13 records at 2% are more than 12 and none is above the 2% limit, so the process is
            // trimmed.
            var idle = Sample(settings, 999301, "idle", Enumerable.Repeat(2, 13).ToArray());
            // Same count, but the last record of 30% breaks the idle run.
            var busy = Sample(settings, 999302, "busy", Enumerable.Repeat(2, 12).Concat(new[] { 30 }).ToArray());
            // 12 records at 0% are one short of the more-than-12 rule.
            var few = Sample(settings, 999303, "few", Enumerable.Repeat(0, 12).ToArray());
            // explorer.exe stays untouched despite 13 idle records, so the test expects it to be
            // excluded without being configured.
            var excluded = Sample(settings, 999304, "explorer.exe", Enumerable.Repeat(0, 13).ToArray());
            Monitored(settings, 999301, "idle");

            new MemoryController(_logger, settings).Analyze();

            Assert.Empty(idle.ProcessData);
            Assert.Equal(13, busy.ProcessData.Count);
            Assert.Equal(12, few.ProcessData.Count);
            Assert.Equal(13, excluded.ProcessData.Count);
            var entry = Assert.Single(Reported(settings));
            Assert.Equal(("idle", (int)OptimizationType.MemoryWorkingSeTrim, true), (entry.ProcessName, entry.OptimizationType, entry.ActionTaken));
        }

        [Fact]
        public void IntelligentCpuOptimization_FollowsTheHistoryOfLimitations()
        {
            var settings = Settings(S("CpuOptimizationEnabled", "1"), S("IntelligentCpuOptimizationEnabled", "1"),
                S("ProcessCpuPriorityEnabled", "1"), S("ProcessCpuPriorityList", "pinned,High"));
            // The history controller and the monitor share one settings object, so the limitations
            // the history records are what the monitor reads.
            var history = new OptimizationHistoryController(_logger, settings);
            var monitor = new Monitor(_logger, settings);
            var sid = Constants.UniversalUserSid;

            // Never limited: Normal.
            var fresh = Child();
            // Priority is lowered first so that a move to Normal can be observed.
            ProcessUtilities.SetProcessPriority((uint)fresh.Id, PriorityClass.BelowNormal);
            monitor.IntelligentCpu((uint)fresh.Id, sid, "fresh");
            Assert.True(WaitFor(() => ProcessUtilities.GetProcessPriority((uint)fresh.Id) == PriorityClass.Normal));

            // Limited once by the spikes protection (the history's universal user): BelowNormal.
            history.UpdateProcessOptimizationMemoryCollection(new ProcessData(1, "heavy"));
            var heavy = Child();
            // The child runs as sleep, but the name passed here, heavy, is what is looked up in
            // the history.
            monitor.IntelligentCpu((uint)heavy.Id, sid, "heavy");
            Assert.True(WaitFor(() => ProcessUtilities.GetProcessPriority((uint)heavy.Id) == PriorityClass.BelowNormal));

            // Limited ten times: Idle.
            for (var i = 0; i < 9; i++)
                history.UpdateProcessOptimizationMemoryCollection(new ProcessData(1, "heavy"));
            // Ten recorded limitations of heavy in total push a new heavy process to Idle.
            var heavier = Child();
            monitor.IntelligentCpu((uint)heavier.Id, sid, "heavy");
            Assert.True(WaitFor(() => ProcessUtilities.GetProcessPriority((uint)heavier.Id) == PriorityClass.Idle));

            // A configured priority wins over the history.
            var pinned = Child();
            // pinned is in the configured priority list, and the test expects the history path to
            // leave its priority at Normal.
            monitor.IntelligentCpu((uint)pinned.Id, sid, "pinned");
            // The pause is fixed because the check is that nothing changes, and there is no event
            // to wait for.
            Thread.Sleep(300);
            Assert.Equal(PriorityClass.Normal, ProcessUtilities.GetProcessPriority((uint)pinned.Id));
        }

        [Fact]
        public void WorkingSetLimit_SoftDisablesTheHardMaximum_OtherModesEnableIt()
        {
            var child = Child();
            // A fresh monitor per mode keeps each flag queue to a single call; list entries read
            // name:megabytes:mode, and sleep matches the child's name.
            var flags = new[] { "Soft", "hard" }.Select(mode =>
            {
                var monitor = new Monitor(_logger, Settings(S("MemLimitPerAppEnabled", "1"), S("ProcessWorkingSetList", $"sleep:100:{mode}")));
                monitor.WorkingSetStartup(child);
                return Assert.Single(monitor.WorkingSetFlags);
            }).ToArray();
            // QUOTA_LIMITS_HARDWS_MAX_DISABLE (0x8) for soft, QUOTA_LIMITS_HARDWS_MAX_ENABLE (0x4) otherwise.
            Assert.Equal(new uint[] { 8, 4 }, flags);
        }

        [Fact]
        public void WorkingSetLimit_OfTwoGigabytesOrMore_IsNotWrappedToANegativeOrZeroSize()
        {
            var child = Child();
            // Worked numbers: 2048 MB is 2048 × 1024 × 1024 = 2^31 bytes, which wraps to
            // int.MinValue as an int, and 4096 MB is 2^32, which wraps to 0; the test expects both
            // held at int.MaxValue.
            var max = new[] { 2048, 4096 }.Select(mb =>
            {
                var monitor = new Monitor(_logger, Settings(S("MemLimitPerAppEnabled", "1"), S("ProcessWorkingSetList", $"sleep:{mb}:hard")));
                monitor.WorkingSetStartup(child);
                return Assert.Single(monitor.WorkingSetMax);
            }).ToArray();
            Assert.Equal(new[] { int.MaxValue, int.MaxValue }, max);
        }

        [Fact]
        public void OptimizationHelpers_ExclusionsAndHistoryBands()
        {
            var settings = Settings(S("CpuOptimizationExcludeProcesses", "1"), S("CpuOptimizationExcludedProcesses", "mine"));
            var helpers = new OptimizationHelpers(_logger, settings);
            // Short names are lower-cased with the extension dropped, the form the exclusion
            // checks use.
            Assert.Equal("notepad", helpers.GetProcessShortName("Notepad.EXE"));
            Assert.True(helpers.IsExcluded("svchost"));
            Assert.True(helpers.IsExcluded("mine"));
            Assert.False(helpers.IsExcluded("other"));
            Assert.True(helpers.IsWellKnown("powershell"));

            settings.CpuOptimizationValues.CpuOptLimitedProcesses["S-1-5-21-9"] = new List<KnownAdjustedProcess>
            {
                new KnownAdjustedProcess { ProcessName = "five", AdjustementRecord = 5 }
            };
            // With 5 recorded limitations, the test expects the first and third bands to match and
            // the second and fourth not to; the ".exe" suffix is ignored on lookup.
            Assert.True(helpers.IsKnownAsBadGuy("S-1-5-21-9", "five.exe"));
            Assert.False(helpers.IsKnownAsBad("S-1-5-21-9", "five"));
            Assert.True(helpers.IsKnownAsReallyBad("S-1-5-21-9", "five"));
            Assert.False(helpers.IsKnownAsReallyReallyBad("S-1-5-21-9", "five"));
            // Another user's history does not count.
            Assert.False(helpers.IsKnownAsBadGuy("S-1-5-21-10", "five"));
        }

        [Fact]
        public void MultiSession_ReconnectFindsTheUserBySid_AndStopRestoresSavedPriorities()
        {
            var settings = Settings();
            // Instance is shared across the process, so this test must leave its user map empty,
            // as the last asserts check.
            var controller = MultiSessionOptimizationController.Instance;
            var child = Child();
            var infor = new OptimizationInfor(_logger);
            // The pid int.MaxValue has no process, and the empty exception log below shows that
            // restoring passes over it quietly.
            infor._processCpuPriority.Add(child.Id, PriorityClass.Normal);
            infor._processCpuPriority.Add(int.MaxValue, PriorityClass.High);
            // The live priority is moved away from the saved one so that restoring it can be
            // observed.
            ProcessUtilities.SetProcessPriority((uint)child.Id, PriorityClass.Idle);
            Assert.True(controller.UserOptimizationInfor.TryAdd(new UserInfor("S-1-5-21-101-7"), infor));

            // A new key built from the same SID (as on reconnect) finds the entry.
            Assert.True(controller.UserOptimizationInfor.ContainsKey(new UserInfor("S-1-5-21-101-7")));
            Assert.False(controller.UserOptimizationInfor.ContainsKey(new UserInfor("S-1-5-21-101-8")));

            // The asserts below expect the saved Normal priority to be back, the saved table
            // cleared and the user map emptied.
            controller.StopMultiSessionOptimization(_logger, settings);

            Assert.Equal(PriorityClass.Normal, ProcessUtilities.GetProcessPriority((uint)child.Id));
            Assert.Empty(infor._processCpuPriority);
            Assert.Empty(controller.UserOptimizationInfor);
            Assert.Empty(_logger.Exceptions);
        }
    }
}
