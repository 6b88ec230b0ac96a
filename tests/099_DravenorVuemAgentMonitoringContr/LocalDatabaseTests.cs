/*
 * Tests the local database writer and cleanser against a FakeProvider. LocalDatabaseWriter drains
 * the settings' LocalDatabaseWriteQueue on its own thread between Start and Stop. It turns each
 * entry into the provider's Create or Update call for that entry's type, so the tests push entries
 * with Queue and wait on the recorded calls. The cleanser runs once on the test thread through
 * CleanserNow, which exposes its protected InternalRun, and its delete calls are checked against
 * the retention periods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Agent.Monitoring.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Xunit;

namespace Tests.Monitoring099
{
    public class LocalDatabaseTests
    {
        private static void Queue(AgentServiceSettings settings, object item)
        {
            // Queue items are boxed in StrongBox<object>, so lists and single entries travel
            // through the queue the same way.
            settings.AgentLocalDatabaseValues.LocalDatabaseWriteQueue.Add(new StrongBox<object>(item));
        }

        private sealed class CleanserNow : LocalDatabaseCleanser
        {
            /// <summary>
            /// The cleanser also takes a ConfigurationDataSourcesHelper, built here with the same
            /// logger.
            /// </summary>
            public CleanserNow(ILogger logger, IAgentServiceSettings settings) : base(logger, settings, new ConfigurationDataSourcesHelper(logger)) { }
            public void Run() => InternalRun();
        }

        [Fact]
        public void WriterStoresEachQueuedEntryThroughTheMatchingDatabaseCall()
        {
            var logger = new ListLogger();
            var provider = new FakeProvider();
            var settings = Agent.Settings(logger, provider);
            var writer = new LocalDatabaseWriter(logger, settings);
            // Stop in the finally block ends the writer's thread even when an assertion fails.
            writer.Start();
            try
            {
                Queue(settings, new LocalSystemMonitoringEntry { SampleTimeStamp = DateTime.UtcNow, AvailableMBytes = 512 });
                // A list of process samples is queued as one item, and each entry in it is handled
                // separately.
                Queue(settings, new List<LocalProcessMonitoringEntry>
                {
                    new LocalProcessMonitoringEntry { ProcessName = "app.exe", ProcessFileName = @"C:\app.exe" },
                    new LocalProcessMonitoringEntry { ProcessName = "unknown.exe" },
                });
                Queue(settings, new LocalUploadHistoryEntry { TimeStamp = DateTime.UtcNow });
                // The wait is on the last queued entry; the assertions after it expect the two
                // earlier items to have been written by then.
                Assert.True(Agent.WaitFor(() => provider.CallsTo("CreateLocalUploadHistoryEntry").Count == 1));

                // The check is on the stored entry itself, the first argument of the single create
                // call.
                Assert.Equal(512f, ((LocalSystemMonitoringEntry)provider.CallsTo("CreateLocalSystemMonitoringEntry").Single()[0]).AvailableMBytes);
                // a process sample whose file could not be identified is not stored
                Assert.Equal("app.exe", ((LocalProcessMonitoringEntry)provider.CallsTo("CreateLocalProcessMonitoringEntry").Single()[0]).ProcessName);
                Assert.Empty(logger.Exceptions);
            }
            finally { writer.Stop(); }
        }

        [Fact]
        public void WriterDiscardsEntriesWithoutSampleTimeAndLogsRefusedWrites()
        {
            var logger = new ListLogger();
            // Only CreateLocalUploadHistoryEntry is answered false, and the writer treats that as
            // a refused write.
            var provider = new FakeProvider(new Dictionary<string, Func<object[], object>> { ["CreateLocalUploadHistoryEntry"] = a => false });
            var settings = Agent.Settings(logger, provider);
            var writer = new LocalDatabaseWriter(logger, settings);
            writer.Start();
            try
            {
                // These two entries leave their sample time unset.
                Queue(settings, new LocalSystemMonitoringEntry());
                Queue(settings, new LocalUxMonitoringEntry());
                Queue(settings, new LocalUploadHistoryEntry { TimeStamp = DateTime.UtcNow });
                // The logged exception comes from the last queued item, so by then both entries
                // without a sample time have been handled.
                Assert.True(Agent.WaitFor(() => logger.Exceptions.Count == 1));

                Assert.Equal("Failed to write LocalUploadHistoryEntry entry to database", logger.Exceptions.Single());
                // Each entry without a sample time adds one warning and produces no create call.
                Assert.Equal(2, logger.Warnings.Count);
                Assert.Empty(provider.CallsTo("CreateLocalSystemMonitoringEntry"));
                Assert.Empty(provider.CallsTo("CreateLocalUxMonitoringEntry"));
            }
            finally { writer.Stop(); }
        }

        [Fact]
        public void WriterUpdatesStoredOptimizationHistoryAndCreatesNewOnes()
        {
            var logger = new ListLogger();
            var stored = new LocalProcessOptimizationHistoryEntry { ProcessName = "app.exe", ProcessFileName = @"C:\app.exe", ProcessFileVersion = "1.0", ProcessUserName = "S-1-5-21-1", AdjustmentCount = 1 };
            var provider = new FakeProvider(new Dictionary<string, Func<object[], object>>
            {
                ["GetLocalProcessOptimizationHistoryEntries"] = a => new List<LocalProcessOptimizationHistoryEntry> { stored },
            });
            // Both CPU optimization switches and user-centric intelligent optimization are turned
            // on for the optimization history entries queued below.
            var settings = Agent.Settings(logger, provider, null, new[] { VUEMSystemUtilitiesSetting.CpuOptimizationEnabled, VUEMSystemUtilitiesSetting.IntelligentCpuOptimizationEnabled });
            settings.EnableUserCentricIntelligentOptimization = true;
            var writer = new LocalDatabaseWriter(logger, settings);
            writer.Start();
            try
            {
                // again matches the stored record except for the case of the user name and a
                // higher count, and is expected to update that record.
                var again = stored;
                again.ProcessUserName = "s-1-5-21-1";
                again.AdjustmentCount = 2;
                // other differs from the stored record in its file version and is expected to
                // become a new record.
                var other = stored;
                other.ProcessFileVersion = "2.0";
                Queue(settings, again);
                Queue(settings, other);
                // The wait is on the create call for the second item; the update from the first
                // item is asserted after it.
                Assert.True(Agent.WaitFor(() => provider.CallsTo("CreateLocalProcessOptimizationHistoryEntry").Count == 1));

                // The update carries the new count of 2, so a user name that differs only in case
                // still matched the stored record.
                Assert.Equal(2L, ((LocalProcessOptimizationHistoryEntry)provider.CallsTo("UpdateLocalProcessOptimizationHistoryEntry").Single()[0]).AdjustmentCount);
                Assert.Equal("2.0", ((LocalProcessOptimizationHistoryEntry)provider.CallsTo("CreateLocalProcessOptimizationHistoryEntry").Single()[0]).ProcessFileVersion);
            }
            finally { writer.Stop(); }
        }

        [Fact]
        public void CleanserDeletesEntriesPastRetentionAndUploadHistoryPastNinetyDays()
        {
            var logger = new ListLogger();
            var provider = new FakeProvider();
            // Retention is set to 30 days through the "Name=Value" switch form.
            var settings = Agent.Settings(logger, provider, new[] { VUEMSystemMonitoringSetting.LocalDatabaseRetentionPeriod + "=30" });

            new CleanserNow(logger, settings).Run();

            // Each of the four tables gets exactly one delete call, with DateTime.MinValue as the
            // start and a cutoff about 30 days back.
            foreach (var name in new[] { "DeleteLocalAgentStatisticEntries", "DeleteLocalUserStatisticEntries", "DeleteLocalSystemMonitoringEntries", "DeleteLocalUxMonitoringEntries" })
            {
                var args = provider.CallsTo(name).Single();
                Assert.Equal(DateTime.MinValue, args[0]);
                // The one-minute window allows for time passing between the run and the check,
                // while the cutoff must not be later than now minus 30 days.
                Assert.InRange((DateTime)args[1], DateTime.UtcNow.AddDays(-30).AddMinutes(-1), DateTime.UtcNow.AddDays(-30));
            }
            // Upload history is cut off at 90 days, even though retention is set to 30.
            Assert.InRange((DateTime)provider.CallsTo("DeleteLocalUploadHistoryEntries").Single()[1], DateTime.UtcNow.AddDays(-90).AddMinutes(-1), DateTime.UtcNow.AddDays(-90));
            Assert.Empty(logger.Exceptions);
        }
    }
}
