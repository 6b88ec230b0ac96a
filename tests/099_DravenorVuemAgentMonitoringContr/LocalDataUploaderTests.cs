/*
 * Exercises LocalDataUploader with a FakeProvider and no reachable broker. The tests cover a
 * forced upload, the scheduled run's timing check, writing refused log entries back to the local
 * store, and merging an earlier usage report with new statistics. UploaderNow subclasses the
 * uploader only to call its protected InternalRun on the test thread, so each scheduled pass
 * finishes before the assertions run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Agent.Monitoring.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.Report;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Monitoring099
{
    public class LocalDataUploaderTests
    {
        private sealed class UploaderNow : LocalDataUploader
        {
            public UploaderNow(ILogger logger, IAgentServiceSettings settings) : base(logger, settings) { }
            public void Run() => InternalRun();
        }

        /// <summary>
        /// Only GetLastLocalUploadHistoryEntry is answered, with a single entry at timeStamp; every
        /// other provider call falls back to FakeProvider's defaults.
        /// </summary>
        private static FakeProvider LastUploadAt(DateTime timeStamp)
        {
            return new FakeProvider(new Dictionary<string, Func<object[], object>>
            {
                ["GetLastLocalUploadHistoryEntry"] = a => new List<LocalUploadHistoryEntry> { new LocalUploadHistoryEntry { TimeStamp = timeStamp } },
            });
        }

        [Fact]
        public void ForcedUploadWithoutBrokerReportsTheFailureAndKeepsTheLocalData()
        {
            var logger = new ListLogger();
            var provider = LastUploadAt(DateTime.UtcNow);
            // Although the last upload was just now, the forced call still attempts an upload, as
            // the broker warning below shows.
            var uploader = new LocalDataUploader(logger, Agent.Settings(logger, provider));

            // The call returns true even though the upload failed; the failure is reported through
            // message and a logged warning.
            Assert.True(uploader.UploadLocalData(out var message));

            Assert.StartsWith("An error occurred uploading local changes", message);
            Assert.Contains("Unable to create a client broker to upload local data changes", logger.Warnings);
            // No Delete, Take or Create call means nothing was removed from the local store or
            // rewritten to it.
            Assert.DoesNotContain(provider.Calls, c => c.name.StartsWith("Delete") || c.name.StartsWith("Take") || c.name.StartsWith("Create"));
        }

        [Fact]
        public void ScheduledRunWaitsUntilTheUploadFrequencyHasPassed()
        {
            var logger = new ListLogger();
            // Three hours since the last upload is under the frequency, so this run logs nothing
            // at all.
            new UploaderNow(logger, Agent.Settings(logger, LastUploadAt(DateTime.UtcNow.AddHours(-3)))).Run();
            Assert.Empty(logger.Events);
            Assert.Empty(logger.Warnings);

            // the default frequency is 4 hours; the newest of several history entries counts
            var provider = new FakeProvider(new Dictionary<string, Func<object[], object>>
            {
                ["GetLastLocalUploadHistoryEntry"] = a => new List<LocalUploadHistoryEntry>
                {
                    new LocalUploadHistoryEntry { TimeStamp = DateTime.UtcNow.AddHours(-5) },
                    new LocalUploadHistoryEntry { TimeStamp = DateTime.UtcNow.AddHours(-9) },
                },
            });
            // The newest entry is 5 hours old, past the frequency, so this run goes on to the
            // upload and stops at creating the broker.
            new UploaderNow(logger, Agent.Settings(logger, provider)).Run();
            Assert.Contains("The Local Database upload timer is overdue.", logger.Events);
            Assert.Contains("Unable to create a client broker to upload local data changes", logger.Warnings);
        }

        [Fact]
        public void LogEntriesTheBrokerRefusesAreWrittenBackToTheLocalStore()
        {
            var logger = new ListLogger();
            var logs = new List<VUEMAgentLogItem> { new VUEMAgentLogItem(), new VUEMAgentLogItem() };
            var provider = new FakeProvider(new Dictionary<string, Func<object[], object>> { ["TakeLocalAgentLogEntries"] = a => logs });
            // The agent is not registered yet, so the broker update returns false without throwing.
            var uploader = new LocalDataUploader(logger, Agent.Settings(logger, provider));

            // UploadAgentLogs is private, so reflection runs it directly; any exception it throws
            // would surface wrapped in TargetInvocationException.
            typeof(LocalDataUploader).GetMethod("UploadAgentLogs", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(uploader, null);

            // Expects exactly one CreateLocalAgentLogEntries call, whose first argument holds the
            // same two entries that the Take call returned.
            Assert.Equal(logs, Assert.Single(provider.CallsTo("CreateLocalAgentLogEntries"))[0]);
        }

        [Fact]
        public void EarlierUsageReportOfTheDayMergesWithTheNewStatistics()
        {
            var earlier = new AgentReportData();
            // The earlier report keeps its statistics as JSON under MonitoringData in the
            // extendable data, the form that JsonToProcessMonitoringStatistic reads back.
            earlier.SetExtendableData(new JObject(new JProperty("MonitoringData", JToken.FromObject(new[]
            {
                new ProcessMonitoringStatistic
                {
                    ProcessName = "app.exe", ProcessUserSid = new HashSet<string> { "S-1" }, TotalHours = 1.5f,
                    PerformanceData = new ProcessPerformanceData { CpuUsage = 10, WorkingSetPrivate = 100, SampleCount = 1 },
                    OptimizationStatus = new Dictionary<string, long> { { "ActionTaken", 1 }, { "ActionSkipped", 0 } },
                },
            }))));
            var current = new ProcessMonitoringStatistic
            {
                ProcessName = "APP.EXE", ProcessUserSid = new HashSet<string> { "S-2" }, TotalHours = 0.5f,
                PerformanceData = new ProcessPerformanceData { CpuUsage = 40, WorkingSetPrivate = 400, SampleCount = 3 },
                OptimizationStatus = new Dictionary<string, long> { { "ActionTaken", 2 }, { "ActionSkipped", 1 } },
            };

            var previous = ProcessMonitoringStatistic.JsonToProcessMonitoringStatistic(earlier.ExtendableDataString);
            // The process names differ only in case, yet they merge into a single entry.
            var merged = ProcessMonitoringStatistic.MergeUsageReportEntries(previous, new[] { current }, UsageReportProperty.CpuMemoryAppCombined, false).Single();

            // TotalHours add up: 1.5 + 0.5 = 2.
            Assert.Equal(2f, merged.TotalHours);
            // The user SIDs are the union of both sets.
            Assert.Equal(new[] { "S-1", "S-2" }, merged.ProcessUserSid.OrderBy(s => s));
            // Sample counts add up, 1 + 3 = 4, and CPU usage is weighted by them: (10 × 1 + 40 ×
            // 3) / 4 = 130 / 4 = 32.5.
            Assert.Equal(4, merged.PerformanceData.SampleCount);
            Assert.Equal(32.5f, merged.PerformanceData.CpuUsage);
            // Optimization counters add up per key: ActionTaken 1 + 2 = 3 and ActionSkipped 0 + 1
            // = 1.
            Assert.Equal(3, merged.OptimizationStatus["ActionTaken"]);
            Assert.Equal(1, merged.OptimizationStatus["ActionSkipped"]);
        }
    }
}
