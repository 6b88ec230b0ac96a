/*
 * Drives the system monitoring consumer and controller through the queues held in shared settings,
 * and checks what reaches the local database write queue. Tests push boxed counter samples into
 * the local entry queue and poll the write queue with Agent.WaitFor. They expect one averaged
 * entry per sixty samples, a partial period dropped when monitoring is switched off, and
 * controller samples queued only once global monitoring is on too. Each test stops its worker in a
 * finally block, so a failed assertion leaves no thread running.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Dravenor.Agents.Configuration;
using Dravenor.Vuem.Agent.Monitoring.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Xunit;

namespace Tests.Monitoring099
{
    public class SystemMonitoringTests
    {
        /// <summary>
        /// Builds a sample whose counters all read the same raw value, so each averaged field can
        /// be checked against the sample index alone.
        /// </summary>
        private static CounterSampleData Sample(long raw, DateTime at)
        {
            // A NumberOfItems32 counter calculates to its raw value, so the base, frequency and
            // timestamp fields can stay zero; one instance is shared by every field.
            var counter = new CounterSample(raw, 0, 0, 0, 0, 0, PerformanceCounterType.NumberOfItems32);
            return new CounterSampleData
            {
                SampleTimeStamp = at,
                PercentProcessorTime = counter, ProcessorQueueLength = counter, AvailableMBytes = counter,
                PercentCommittedBytesInUse = counter, ContextSwitchesPerSecond = counter, FileReadOperationsPerSecond = counter,
                FileWriteOperationsPerSecond = counter, DiskQueueLength = counter, PageFileUsage = counter,
                ProcessTotalPercentProcessorTime = counter, IdleProcessTotalCpu = counter, ProcessTotalWorkingSetPrivate = counter,
                ProcessTotalWorkingSet = counter, TotalSessions = counter,
            };
        }

        [Fact]
        public void ConsumerAveragesEverySixtySamplesIntoOneDatabaseEntry()
        {
            var logger = new ListLogger();
            // Only the local monitoring switch is passed, so the global switch stays off.
            var settings = Agent.Settings(logger, null, new[] { VUEMSystemMonitoringSetting.SystemMonitoringEnabled });
            var consumer = new SystemMonitoringConsumer(logger, settings);
            consumer.Start();
            try
            {
                var start = new DateTime(2024, 3, 1, 10, 0, 0, DateTimeKind.Utc);
                // Samples 1 to 59 are one second apart, one short of a full period.
                for (var i = 1; i <= 59; i++)
                    settings.SystemMonitoringValues.LocalSystemMonitoringEntryQueue.Add(new StrongBox<CounterSampleData>(Sample(i, start.AddSeconds(i))));
                // No entry within 500 ms shows that 59 samples do not flush a period.
                Assert.False(Agent.WaitFor(() => settings.AgentLocalDatabaseValues.LocalDatabaseWriteQueue.Count > 0, 500));

                settings.SystemMonitoringValues.LocalSystemMonitoringEntryQueue.Add(new StrongBox<CounterSampleData>(Sample(60, start.AddSeconds(60))));
                // The sixtieth sample completes the period, and exactly one entry must appear.
                Assert.True(Agent.WaitFor(() => settings.AgentLocalDatabaseValues.LocalDatabaseWriteQueue.Count == 1));

                // Take removes the entry, and the cast fails if anything else was queued.
                var entry = (LocalSystemMonitoringEntry)settings.AgentLocalDatabaseValues.LocalDatabaseWriteQueue.Take().Value;
                // the first sample is the baseline: samples 2..60 average to 31
                Assert.Equal(start.AddSeconds(60), entry.SampleTimeStamp);
                // Worked number: 2 + 3 + ... + 60 = 1829, and 1829 / 59 = 31, checked to three
                // decimal places.
                Assert.Equal(31f, entry.ProcessorQueueLength, 3);
                Assert.Equal(31f, entry.AvailableMBytes, 3);
                // The expected 30 differs from the 31 above; it equals the mean of the raw values
                // 1 to 59.
                Assert.Equal(30f, entry.TotalSessions, 3);
                // An exception logged on the consumer thread fails the test even when the numbers
                // match.
                Assert.Empty(logger.Exceptions);
            }
            finally { consumer.Stop(); }
        }

        [Fact]
        public void ConsumerDiscardsPartialPeriodWhenMonitoringIsTurnedOff()
        {
            var logger = new ListLogger();
            var settings = Agent.Settings(logger, null, new[] { VUEMSystemMonitoringSetting.SystemMonitoringEnabled });
            var consumer = new SystemMonitoringConsumer(logger, settings);
            consumer.Start();
            try
            {
                var queue = settings.SystemMonitoringValues.LocalSystemMonitoringEntryQueue;
                for (var i = 1; i <= 30; i++) queue.Add(new StrongBox<CounterSampleData>(Sample(i, DateTime.UtcNow)));

                settings.SystemMonitoring.ProcessFromRawValues(new[] { new VUEMSystemMonitoringSetting { Name = VUEMSystemMonitoringSetting.SystemMonitoringEnabled, Value = "0" } });
                // the consumer empties each box once it has handled the sample
                var whileOff = new StrongBox<CounterSampleData>(Sample(0, DateTime.UtcNow));
                queue.Add(whileOff);
                // The box being emptied shows the consumer handled a sample while off, so the
                // switch took effect before monitoring is turned back on.
                Assert.True(Agent.WaitFor(() => whileOff.Value == null));

                settings.SystemMonitoring.ProcessFromRawValues(new[] { new VUEMSystemMonitoringSetting { Name = VUEMSystemMonitoringSetting.SystemMonitoringEnabled, Value = "1" } });
                // If the 30 earlier samples still counted, an entry would be due at the 30th of
                // these 59.
                for (var i = 1; i <= 59; i++) queue.Add(new StrongBox<CounterSampleData>(Sample(i, DateTime.UtcNow)));
                // 30 + 59 samples, but the 30 before the pause were dropped: no entry yet
                Assert.False(Agent.WaitFor(() => settings.AgentLocalDatabaseValues.LocalDatabaseWriteQueue.Count > 0, 500));
                queue.Add(new StrongBox<CounterSampleData>(Sample(60, DateTime.UtcNow)));
                Assert.True(Agent.WaitFor(() => settings.AgentLocalDatabaseValues.LocalDatabaseWriteQueue.Count == 1));
            }
            finally { consumer.Stop(); }
        }

        [Fact]
        public void ControllerSamplesTheCountersOnlyWhileGlobalMonitoringIsOnToo()
        {
            var logger = new ListLogger();
            var settings = Agent.Settings(logger, null, new[] { VUEMSystemMonitoringSetting.SystemMonitoringEnabled });
            var ticks = 0;
            // Counts every raise of the event, on ticks that queue a sample and on ticks that do
            // not.
            settings.SystemMonitoringValues.GlobalSamplingUpdated += () => ticks++;
            var controller = new SystemMonitoringController(logger, settings);
            controller.Start();
            try
            {
                // every tick is signalled, sampled or not
                Assert.True(Agent.WaitFor(() => ticks > 0));
                // With the global switch still off, ticks happen but nothing is queued.
                Assert.Empty(settings.SystemMonitoringValues.LocalSystemMonitoringEntryQueue);

                settings.SystemMonitoring.ProcessFromRawValues(new[]
                {
                    new VUEMSystemMonitoringSetting { Name = VUEMSystemMonitoringSetting.SystemMonitoringEnabled, Value = "1" },
                    new VUEMSystemMonitoringSetting { Name = VUEMSystemMonitoringSetting.GlobalSystemMonitoringEnabled, Value = "1" },
                });
                // The controller is restarted after the settings change, before a sample is
                // expected.
                controller.Restart();
                Assert.True(Agent.WaitFor(() => settings.SystemMonitoringValues.LocalSystemMonitoringEntryQueue.Count == 1));
                // The timestamp must fall within the last minute of UTC time, so a default value
                // fails.
                Assert.InRange(settings.SystemMonitoringValues.LocalSystemMonitoringEntryQueue.Take().Value.SampleTimeStamp, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
                Assert.Empty(logger.Exceptions);
            }
            finally { controller.Stop(); }
        }
    }
}
