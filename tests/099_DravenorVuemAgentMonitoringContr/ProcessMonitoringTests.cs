/*
 * Tests the three process monitoring controllers. ProcessActivityMonitor samples the machine's
 * running processes and puts a snapshot on each queue whose consumer is enabled: CPU optimization
 * and system monitoring reporting. ProcessCpuMonitor takes snapshots from the CPU optimization
 * queue and keeps per-process CPU usage. ProcessActivityMonitoringConsumer takes snapshots from
 * the monitoring queue and passes records on to the local database write queue. The tests feed
 * hand-built snapshots to the consumers and wait on the events each controller raises after a
 * pass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Microsoft.ProcessMgmt;
using Dravenor.Vuem.Agent.Monitoring.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Xunit;

namespace Tests.Monitoring099
{
    public class ProcessMonitoringTests
    {
        /// <summary>
        /// Wraps the time and processes in the boxed, nullable sample type that the queues carry.
        /// </summary>
        private static StrongBox<LocalActivityMonitoringSample?> Snapshot(DateTime at, params ProcessInfo[] processes)
        {
            return new StrongBox<LocalActivityMonitoringSample?>(new LocalActivityMonitoringSample(at, processes.ToList()));
        }

        /// <summary>
        /// cpuTicks is user processor time in TimeSpan ticks; kernel time stays unset.
        /// </summary>
        private static ProcessInfo Process(int id, string name, long cpuTicks, DateTime at)
        {
            return new ProcessInfo { ProcessId = id, ProcessName = name, UserTime = cpuTicks, TimeStamp = at };
        }

        private static readonly string[] ReportOn = { VUEMSystemMonitoringSetting.ProcessActivityMonitoringEnabled };

        [Fact]
        public void ActivityMonitorQueuesTheRunningProcessesForOptimizationAndReporting()
        {
            var logger = new ListLogger();
            // Activity monitoring with reporting feeds the monitoring queue, and CPU optimization
            // feeds the other queue, so both queues should receive a snapshot.
            var settings = Agent.Settings(logger, null, ReportOn, new[] { VUEMSystemUtilitiesSetting.CpuOptimizationEnabled });
            settings.SystemMonitoring.UsageAndOptReportToggleEnabled = true;
            var sampled = 0;
            // ProcessSamplingUpdated is raised after a sampling pass, so sampled > 0 means at
            // least one pass has completed.
            settings.SystemMonitoringValues.ProcessSamplingUpdated += () => sampled++;
            var monitor = new ProcessActivityMonitor(logger, settings);
            monitor.Start();
            try
            {
                Assert.True(Agent.WaitFor(() => sampled > 0));
                // The sample covers the real running processes, so the test's own process must be
                // in it.
                var self = System.Diagnostics.Process.GetCurrentProcess().Id;
                Assert.True(settings.CpuOptimizationValues.ProcessInfoQueue.TryTake(out var forOptimization));
                Assert.True(settings.SystemMonitoringValues.ProcessInfoQueue.TryTake(out var forReports));
                Assert.Contains(forOptimization.Value.Value.Value, p => p.ProcessId == self);
                Assert.Contains(forReports.Value.Value.Value, p => p.ProcessId == self);
                // each consumer gets its own copy
                Assert.NotSame(forOptimization.Value.Value.Value, forReports.Value.Value.Value);
            }
            finally { monitor.Stop(); }
        }

        [Fact]
        public void ActivityMonitorQueuesNothingWhenNoConsumerNeedsTheProcessList()
        {
            var logger = new ListLogger();
            // With no switches, sampling still runs and raises the event, but neither queue
            // receives anything.
            var settings = Agent.Settings(logger, null);
            var sampled = 0;
            settings.SystemMonitoringValues.ProcessSamplingUpdated += () => sampled++;
            var monitor = new ProcessActivityMonitor(logger, settings);
            monitor.Start();
            try
            {
                Assert.True(Agent.WaitFor(() => sampled > 0));
                Assert.Empty(settings.CpuOptimizationValues.ProcessInfoQueue);
                Assert.Empty(settings.SystemMonitoringValues.ProcessInfoQueue);
            }
            finally { monitor.Stop(); }
        }

        [Fact]
        public async Task CpuMonitorMeasuresProcessesBetweenSnapshotsAndForgetsEndedOnes()
        {
            var logger = new ListLogger();
            var settings = Agent.Settings(logger, null, null, new[] { VUEMSystemUtilitiesSetting.CpuOptimizationEnabled });
            var populated = 0;
            // CpuStatsPopulated fires once per snapshot handled, so its count shows which snapshot
            // the state below reflects.
            settings.CpuOptimizationValues.CpuStatsPopulated += () => populated++;
            var monitor = new ProcessCpuMonitor(logger, settings);
            monitor.Start();
            var queue = settings.CpuOptimizationValues.ProcessInfoQueue;
            var t0 = new DateTime(2024, 3, 1, 10, 0, 0, DateTimeKind.Utc);

            // Ids 0 and 4 are left out of tracking, so only a.exe and b.exe are kept.
            queue.Add(Snapshot(t0, Process(0, "Idle", 0, t0), Process(4, "System", 0, t0), Process(100, "a.exe", 0, t0), Process(200, "b.exe", 0, t0)));
            Assert.True(Agent.WaitFor(() => populated == 1));
            Assert.Equal(new uint[] { 100, 200 }, settings.CpuOptimizationValues.Processes.Keys.OrderBy(k => k));

            // one second later a.exe has used one second of processor time; b.exe has ended
            var t1 = t0.AddSeconds(1);
            queue.Add(Snapshot(t1, Process(100, "a.exe", TimeSpan.TicksPerSecond, t1)));
            Assert.True(Agent.WaitFor(() => populated == 2));
            // b.exe is missing from this snapshot, so it is no longer tracked.
            Assert.Equal(new uint[] { 100 }, settings.CpuOptimizationValues.Processes.Keys);
            // One second of user time over one second of wall time is 100 percent of one
            // processor, spread over all processors: with 4 processors 100 / 4 = 25, and with 8
            // the integer division gives 12.
            Assert.Equal(100 / Environment.ProcessorCount, settings.CpuOptimizationValues.Processes[100].CpuUsage);

            // optimization switched off: the tracked processes are dropped
            settings.CpuManagement.ProcessFromRawValues(new List<VUEMSystemUtilitiesSetting>());
            queue.Add(Snapshot(t1.AddSeconds(1), Process(100, "a.exe", TimeSpan.TicksPerSecond, t1.AddSeconds(1))));
            Assert.True(Agent.WaitFor(() => populated == 3));
            Assert.Empty(settings.CpuOptimizationValues.Processes);

            // stopping waits for the next snapshot, which closes the queue
            var stop = Task.Run(() => monitor.Stop());
            await Task.Delay(200);
            queue.Add(Snapshot(t1, Process(100, "a.exe", 0, t1)));
            // WhenAny returns the stop task only if Stop finished within 5 seconds.
            Assert.Same(stop, await Task.WhenAny(stop, Task.Delay(5000)));
            // After Stop, the queue accepts no more items.
            Assert.True(queue.IsAddingCompleted);
        }

        [Fact]
        public void ActivityConsumerFollowsProcessesThatUsedCpuAndQueuesTheirRecords()
        {
            var logger = new ListLogger();
            var settings = Agent.Settings(logger, null, ReportOn);
            settings.SystemMonitoring.UsageAndOptReportToggleEnabled = true;
            var consumer = new ProcessActivityMonitoringConsumer(logger, settings);
            // The consumer runs on its own thread, and Stop in the finally block ends it.
            consumer.Start();
            try
            {
                var t0 = DateTime.UtcNow;
                // app.exe has 10 ticks of user time and new.exe has none.
                settings.SystemMonitoringValues.ProcessInfoQueue.Add(Snapshot(t0, Process(100, "app.exe", 10, t0), Process(200, "new.exe", 0, t0)));
                // A non-empty write queue marks the end of the first pass.
                Assert.True(Agent.WaitFor(() => settings.AgentLocalDatabaseValues.LocalDatabaseWriteQueue.Count > 0));

                // only the process that has had processor time is followed
                Assert.Equal(new[] { 100 }, settings.SystemMonitoringValues.MonitoredSessions.Keys);
                // Process 100 is held both in the session map and in the monitored process
                // entries.
                Assert.Equal(new uint[] { 100 }, settings.SystemMonitoringValues.MonitoredProcessesEntries.Keys);
                // The pass queued a list of process records, taken here as the first item on the
                // write queue.
                var records = (List<LocalProcessEntry>)settings.AgentLocalDatabaseValues.LocalDatabaseWriteQueue.Take().Value;
                Assert.Equal("app.exe", records.Single().Name);

                // reporting switched off: everything followed is dropped
                settings.SystemMonitoring.UsageAndOptReportToggleEnabled = false;
                settings.SystemMonitoringValues.ProcessInfoQueue.Add(Snapshot(t0, Process(100, "app.exe", 20, t0)));
                // The next snapshot after the toggle is turned off empties the monitored entries.
                Assert.True(Agent.WaitFor(() => settings.SystemMonitoringValues.MonitoredProcessesEntries.IsEmpty));
            }
            finally { consumer.Stop(); }
        }
    }
}
