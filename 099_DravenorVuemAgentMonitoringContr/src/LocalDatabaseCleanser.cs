/*
 * Runs as a scheduled worker that prunes the agent's local database. Each run works out cutoff
 * dates and then deletes, in a fixed order, agent statistic, user statistic, system monitoring and
 * UX monitoring entries older than the configured retention period. It then deletes upload history
 * older than a fixed 90 days. The timer period and the first due time are read from settings in
 * hours and minutes and converted to milliseconds.
 */
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using System;
using System.Threading;

namespace Dravenor.Vuem.Agent.Monitoring.Controllers
{
    /// <summary>
    /// Removes expired entries from the agent's local database
    /// </summary>
    public class LocalDatabaseCleanser : BaseScheduledWorker
    {
        private readonly IAgentServiceSettings _agentServiceSettings;
        private readonly AgentLocalDatabaseValues _agentLocalDatabaseValues;
        private readonly IVuemLocalDataRepository _localDataRepository;
        private readonly ConfigurationDataSourcesHelper _configurationDataSourcesHelper;

        public LocalDatabaseCleanser(ILogger logger, IAgentServiceSettings agentServiceSettings, ConfigurationDataSourcesHelper configurationDataSourcesHelper) : base(logger)
        {
            _configurationDataSourcesHelper = configurationDataSourcesHelper;
            _agentServiceSettings = agentServiceSettings;
            _agentLocalDatabaseValues = _agentServiceSettings.AgentLocalDatabaseValues;
            _localDataRepository = _agentServiceSettings.LocalDataRepository;
        }

        /// <summary>
        /// Cancellation and thread-abort exceptions end the run silently. Any other exception is
        /// logged by message only and is not rethrown, so a failing delete skips every delete after
        /// it in this run.
        /// </summary>
        protected override void InternalRun()
        {
            try
            {
                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), "Waking up to check on local database entries");
                }

                DoTheDatabaseCleansing();
            }
            catch (ThreadAbortException)
            {
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        private void DoTheDatabaseCleansing()
        {
            // Every delete range starts at DateTime.MinValue, so each one covers everything older
            // than its cutoff. With a retention period of 30, entries stamped before UtcNow minus
            // 30 days are deleted.
            var activityEntryDeletionDate = DateTime.UtcNow.AddDays(-_agentServiceSettings.SystemMonitoring.LocalDatabaseRetentionPeriod);
            // Upload history uses a fixed 90-day cutoff that does not follow the retention
            // setting.
            var locoUploadHistoryEntryDeletionDate = DateTime.UtcNow.AddDays(-90);

            _localDataRepository.DeleteLocalAgentStatisticEntries(DateTime.MinValue, activityEntryDeletionDate);
            Thread.Sleep(1);
            _localDataRepository.DeleteLocalUserStatisticEntries(DateTime.MinValue, activityEntryDeletionDate);
            Thread.Sleep(1);
            _localDataRepository.DeleteLocalSystemMonitoringEntries(DateTime.MinValue, activityEntryDeletionDate);
            Thread.Sleep(1);
            _localDataRepository.DeleteLocalUxMonitoringEntries(DateTime.MinValue, activityEntryDeletionDate);
            Thread.Sleep(1);
            _localDataRepository.DeleteLocalUploadHistoryEntries(DateTime.MinValue, locoUploadHistoryEntryDeletionDate);
            Thread.Sleep(1);
        }

        protected override int TimerPeriod()
        {
            // Converts hours to milliseconds, so 24 becomes 86,400,000. The int arithmetic stays
            // in range up to 596 hours.
            return _agentServiceSettings.LocalDatabaseCleanserTimerPeriod * 60 * 60 * 1000; // Default to hours;
        }

        protected override int TimerDueTime()
        {
            // Converts minutes to milliseconds, so 5 becomes 300,000.
            return _agentServiceSettings.LocalDatabaseCleanserTimerDueTime * 60 * 1000; // Default to Minutes
        }
    }
}
