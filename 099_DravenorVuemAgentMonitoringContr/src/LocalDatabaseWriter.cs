/*
 * Drains the shared local database write queue on a worker thread and routes each item, by its
 * runtime type, to the matching repository write. Before the first item is handled, the
 * constructor loads process and user entries and refreshes the process optimization history.
 * Single value entries go through WriteToLocalDatabase, which holds LocalDatabaseLocker for the
 * write and logs failures. List items, agent report data and process optimization entries call the
 * repository directly. Process optimization history entries are first checked for an existing
 * match, then updated or created, and the history is refreshed afterwards.
 */
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.Report;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Dravenor.Vuem.Agent.Monitoring.Controllers
{
    /// <summary>
    /// Local Database Write Controller for Agent
    /// </summary>
    public class LocalDatabaseWriter : BaseWorker
    {
        private readonly IAgentServiceSettings _agentServiceSettings;
        /// <summary>
        /// Supplies both LocalDatabaseWriteQueue, which InternalRun drains, and
        /// LocalDatabaseLocker, which serializes the locked writes and the history refresh.
        /// </summary>
        private readonly AgentLocalDatabaseValues _agentLocalDatabaseValues;
        private readonly IVuemLocalDataRepository _localDataRepository;

        public LocalDatabaseWriter(ILogger logger, IAgentServiceSettings agentServiceSettings) : base(logger)
        {
            _agentServiceSettings = agentServiceSettings;
            _agentLocalDatabaseValues = _agentServiceSettings.AgentLocalDatabaseValues;
            _localDataRepository = _agentServiceSettings.LocalDataRepository;


            // Each load and the refresh catch and log their own exceptions, so a failing load does
            // not stop the writer from being constructed.
            LoadLocalProcessEntries();
            LoadLocalUserEntries();
            RefreshProcessOptimizationHistoryEntries();
        }

        protected override void InternalRun(CancellationToken token)
        {
            try
            {
                // GetConsumingEnumerable blocks until an item arrives. Once the token is cancelled
                // it throws OperationCanceledException, which the catch below swallows. Any other
                // exception from the enumeration is logged and also ends the loop.
                foreach (var queueItem in _agentLocalDatabaseValues.LocalDatabaseWriteQueue.GetConsumingEnumerable(token))
                {
                    // DispatchQueueItem catches item failures itself, so one bad item does not
                    // stop the loop.
                    DispatchQueueItem(queueItem.Value);
                    // Clearing Value drops the box's reference to the item once it has been
                    // dispatched.
                    queueItem.Value = null;
                }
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

        /// <summary>
        /// Passes a queue item on to the matching local database write.
        /// </summary>
        private void DispatchQueueItem(object queueItem)
        {
            try
            {
                DoDispatchQueueItem(queueItem);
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
        /// <summary>
        /// Tests the item against each known type in order and takes the first match. A null item,
        /// or an item of any other type, matches nothing and is dropped without a log.
        /// </summary>
        private void DoDispatchQueueItem(object queueItem)
        {
            if (queueItem is List<VUEMAgentLogItem>)
            {
                CreateLocalAgentLogEntries(queueItem);
            }
            else if (queueItem is AgentReportData)
            {
                CreateLocalAgentReportEntry(queueItem as AgentReportData);
            }
            else if (queueItem is LocalSystemMonitoringEntry)
            {
                WriteLocalSystemMonitoringEntry(queueItem);
            }
            else if (queueItem is List<LocalProcessEntry>)
            {
                CreateLocalProcessEntries(queueItem as List<LocalProcessEntry>);
            }
            else if (queueItem is List<LocalUserEntry>)
            {
                CreateLocalUserEntries(queueItem as List<LocalUserEntry>);
            }
            else if (queueItem is List<LocalProcessMonitoringEntry>)
            {
                CreateLocalProcessMonitoringEntries(queueItem as List<LocalProcessMonitoringEntry>);
            }
            else if (queueItem is LocalProcessOptimizationEntry)
            {
                CreateLocalProcessOptimizationEntry((LocalProcessOptimizationEntry)queueItem);
            }
            else if (queueItem is LocalUxMonitoringEntry)
            {
                CreateLocalUxMonitoringEntries(queueItem);
            }
            else if (queueItem is LocalUserStatisticEntry)
            {
                CreateLocalUserStatisticEntries(queueItem);
            }
            else if (queueItem is LocalAgentStatisticEntry)
            {
                CreateLocalAgentStatisticEntries(queueItem);
            }
            else if (queueItem is LocalProcessOptimizationHistoryEntry)
            {
                CreateLocalProcessOptimizationHistoryEntries(queueItem);
            }
            else if (queueItem is LocalUploadHistoryEntry)
            {
                CreateLocalUploadHistoryEntries(queueItem);
            }
        }

        /// <summary>
        /// Casts the item to a list of agent log items and hands the whole list to the repository
        /// in one call, without taking LocalDatabaseLocker.
        /// </summary>
        private void CreateLocalAgentLogEntries(object queueItem)
        {
            var localUploadHistoryEntries = (List<VUEMAgentLogItem>)queueItem;
            _localDataRepository.CreateLocalAgentLogEntries(localUploadHistoryEntries);
        }
        private void CreateLocalAgentReportEntry(AgentReportData queueItem)
        {
            _localDataRepository.CreateLocalAgentReportEntry(queueItem);
        }
        private void CreateLocalProcessOptimizationEntry(LocalProcessOptimizationEntry queueItem)
        {
            _localDataRepository.CreateLocalProcessOptimizationEntry(queueItem);
        }
        private void CreateLocalUserEntries(List<LocalUserEntry> queueItem)
        {
            _localDataRepository.CreateLocalUserEntries(queueItem);
        }
        private void CreateLocalProcessEntries(List<LocalProcessEntry> queueItem)
        {
            _localDataRepository.CreateLocalProcessEntries(queueItem);
        }
        /// <summary>
        /// The filter is a deferred LINQ query, so it is evaluated only as the repository
        /// enumerates the sequence.
        /// </summary>
        private void CreateLocalProcessMonitoringEntries(List<LocalProcessMonitoringEntry> queueItem)
        {
            // Process monitoring entries with a null or empty ProcessFileName are filtered out and
            // never written.
            _localDataRepository.CreateLocalProcessMonitoringEntries(queueItem.Where(entry => !string.IsNullOrEmpty(entry.ProcessFileName)));
        }
        /// <summary>
        /// A sample stamped DateTime.MinValue is treated as unset. It is logged as a warning and
        /// never written.
        /// </summary>
        private void WriteLocalSystemMonitoringEntry(object queueItem)
        {
            var localSystemMonitoringEntry = (LocalSystemMonitoringEntry)queueItem;
            if (localSystemMonitoringEntry.SampleTimeStamp == DateTime.MinValue)
            {
                Logger.AddWarning(MiscUtils.GetCodePath(), "Invalid localSystemMonitoringEntry SampleTimeStamp detected");
                return;
            }

            // CreateLocalSystemMonitoringEntry is passed in as the Func<T, bool> write. Its bool
            // result tells WriteToLocalDatabase whether the write succeeded.
            WriteToLocalDatabase(localSystemMonitoringEntry, CreateLocalSystemMonitoringEntry);
        }
        private void CreateLocalUploadHistoryEntries(object queueItem)
        {
            // Unboxing the item into the struct yields a copy, and that copy is what
            // WriteToLocalDatabase receives.
            var localUploadHistoryEntry = (LocalUploadHistoryEntry)queueItem;

            WriteToLocalDatabase(localUploadHistoryEntry, CreateLocalUploadHistoryEntry);
        }
        private void CreateLocalUserStatisticEntries(object queueItem)
        {
            var localUserStatisticEntry = (LocalUserStatisticEntry)queueItem;

            WriteToLocalDatabase(localUserStatisticEntry, CreateLocalUserStatisticEntry);
        }
        private void CreateLocalAgentStatisticEntries(object queueItem)
        {
            var localAgentStatisticEntry = (LocalAgentStatisticEntry)queueItem;

            WriteToLocalDatabase(localAgentStatisticEntry, CreateLocalAgentStatisticEntry);
        }
        private void CreateLocalUxMonitoringEntries(object queueItem)
        {
            var localUxMonitoringEntry = (LocalUxMonitoringEntry)queueItem;
            // As with system monitoring samples, a DateTime.MinValue timestamp is rejected with a
            // warning before any lock is taken.
            if (localUxMonitoringEntry.SampleTimeStamp == DateTime.MinValue)
            {
                Logger.AddWarning(MiscUtils.GetCodePath(), "Invalid LocalUxMonitoringEntry SampleTimeStamp detected -> not written to database.");
                return;
            }

            WriteToLocalDatabase(localUxMonitoringEntry, CreateLocalUxMonitoringEntry);
        }
        /// <summary>
        /// The existence check and the write each take LocalDatabaseLocker separately, so the lock
        /// is released between them.
        /// </summary>
        private void CreateLocalProcessOptimizationHistoryEntries(object queueItem)
        {
            var menosProcessOptimizationHistoryEntry = (LocalProcessOptimizationHistoryEntry)queueItem;

            // The check runs under the database lock; true means an entry with the same ProcessKey
            // and ProcessUserName already exists and is updated, otherwise a new one is created.
            if (TryToUpdateEntry(menosProcessOptimizationHistoryEntry, CreateLocalProcessOptimizationHistoryEntry))
            {
                // If the check itself throws, TryToUpdateEntry returns true, so this update path
                // is taken.
                WriteToLocalDatabase(menosProcessOptimizationHistoryEntry, UpdateLocalProcessOptimizationHistoryEntry);
            }
            else
            {
                WriteToLocalDatabase(menosProcessOptimizationHistoryEntry, AddCreateLocalProcessOptimizationHistoryEntry);
            }
            // Runs after every history write, whether it was an update or a create. The refresh
            // itself is skipped unless all three CPU optimization settings are on.
            RefreshProcessOptimizationHistoryEntries();
        }

        private void RefreshProcessOptimizationHistoryEntries()
        {
            // CpuOptimizationEnabled, IntelligentCpuOptimizationEnabled and
            // EnableUserCentricIntelligentOptimization must all be true, otherwise nothing is
            // refreshed. The same three-way test gates monitoring queueing in the process activity
            // monitor.
            if (!_agentServiceSettings.CpuManagement.CpuOptimizationEnabled || !_agentServiceSettings.CpuManagement.IntelligentCpuOptimizationEnabled || !_agentServiceSettings.EnableUserCentricIntelligentOptimization)
                return;

            lock (_agentLocalDatabaseValues.LocalDatabaseLocker)
            {
                try
                {
                    // The range from MinValue to MaxValue spans every possible date, so no history
                    // entry is excluded by date.
                    _localDataRepository.RefreshLocalProcessOptimizationHistoryEntries(DateTime.MinValue, DateTime.MaxValue);
                }
                catch (Exception ex)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                }
            }
        }

        private void LoadLocalProcessEntries()
        {
            try
            {
                _localDataRepository.LoadLocalProcessEntries();
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }


        private void LoadLocalUserEntries()
        {
            try
            {
                _localDataRepository.LoadLocalUserEntries();
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        /// <summary>
        /// Runs the write delegate under LocalDatabaseLocker; if the delegate throws, the exception
        /// is logged and the result becomes false. Any false result, whether returned or caused by
        /// an exception, adds a second log line naming the entry type, built after the lock is
        /// released. The one-millisecond sleep follows every write, whether it succeeded or not.
        /// </summary>
        private void WriteToLocalDatabase<T>(T localEntry, Func<T, bool> action) where T : struct
        {
            bool success;

            lock (_agentLocalDatabaseValues.LocalDatabaseLocker)
            {
                try
                {
                    success = action(localEntry);
                }
                catch (Exception ex)
                {
                    success = false;
                    Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                }
            }

            if (!success)
            {
                // GetLogPrefixFromType throws ArgumentException for a type it does not list. That
                // exception propagates from here up to DispatchQueueItem.
                Logger.AddException(MiscUtils.GetCodePath(), string.Format("Failed to write {0} entry to database", GetLogPrefixFromType(localEntry)));
            }

            Thread.Sleep(1);
        }
        /// <summary>
        /// Returns the delegate's result while holding LocalDatabaseLocker. If the delegate throws,
        /// the exception is logged and true is returned, so a failed check counts as a match.
        /// </summary>
        private bool TryToUpdateEntry<T>(T localEntry, Func<T, bool> action) where T : struct
        {
            lock (_agentLocalDatabaseValues.LocalDatabaseLocker)
            {
                try
                {

                    return action(localEntry);
                }
                catch (Exception ex)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                    return true;
                }
            }
        }

        /// <summary>
        /// Boxes the struct as ValueType so it can be tested against each known entry type. Nine
        /// types are recognized, and any other type throws ArgumentException.
        /// </summary>
        private static string GetLogPrefixFromType<T>(T localEntry) where T : struct
        {
            var valueTypeEntry = localEntry as ValueType;

            if (valueTypeEntry is LocalSystemMonitoringEntry)
                return "LocalSystemMonitoringEntry";
            if (valueTypeEntry is LocalProcessMonitoringEntry)
                return "LocalProcessMonitoringEntry";
            if (valueTypeEntry is LocalUserEntry)
                return "LocalUserEntry";
            if (valueTypeEntry is LocalProcessEntry)
                return "LocalProcessEntry";
            if (valueTypeEntry is LocalProcessOptimizationEntry)
                return "LocalProcessOptimizationEntry";
            if (valueTypeEntry is LocalAgentStatisticEntry)
                return "LocalAgentStatisticEntry";
            if (valueTypeEntry is LocalUserStatisticEntry)
                return "LocalUserStatisticEntry";
            if (valueTypeEntry is LocalProcessOptimizationHistoryEntry)
                return "LocalProcessOptimizationHistoryEntry";
            if (valueTypeEntry is LocalUploadHistoryEntry)
                return "LocalUploadHistoryEntry";

            throw new ArgumentException("Unknown type");
        }

        private bool CreateLocalSystemMonitoringEntry(LocalSystemMonitoringEntry localEntry)
        {
            return _localDataRepository.CreateLocalSystemMonitoringEntry(localEntry);
        }
        private bool CreateLocalUploadHistoryEntry(LocalUploadHistoryEntry localEntry)
        {
            return _localDataRepository.CreateLocalUploadHistoryEntry(localEntry);
        }
        private bool CreateLocalUserStatisticEntry(LocalUserStatisticEntry localEntry)
        {
            return _localDataRepository.CreateLocalUserStatisticEntry(localEntry);
        }
        private bool CreateLocalAgentStatisticEntry(LocalAgentStatisticEntry localEntry)
        {
            return _localDataRepository.CreateLocalAgentStatisticEntry(localEntry);
        }
        private bool CreateLocalUxMonitoringEntry(LocalUxMonitoringEntry localEntry)
        {
            return _localDataRepository.CreateLocalUxMonitoringEntry(localEntry);
        }
        /// <summary>
        /// Performs no write; it reports whether LocalProcessOptimizationHistoryEntries already
        /// holds an entry with the same ProcessKey and ProcessUserName. Any stops at the first
        /// match, and an empty collection gives false, which leads the caller to create a new
        /// entry.
        /// </summary>
        private bool CreateLocalProcessOptimizationHistoryEntry(LocalProcessOptimizationHistoryEntry menosProcessOptimizationHistoryEntry)
        {
            // ProcessKey and ProcessUserName are compared case-insensitively, so keys differing only in
            // case count as the same entry.
            return _localDataRepository.LocalProcessOptimizationHistoryEntries.Any(entry => string.Equals(entry.ProcessKey, menosProcessOptimizationHistoryEntry.ProcessKey, StringComparison.OrdinalIgnoreCase)
                                                                                            && string.Equals(entry.ProcessUserName, menosProcessOptimizationHistoryEntry.ProcessUserName, StringComparison.OrdinalIgnoreCase));
        }
        private bool UpdateLocalProcessOptimizationHistoryEntry(LocalProcessOptimizationHistoryEntry localEntry)
        {
            return _localDataRepository.UpdateLocalProcessOptimizationHistoryEntry(localEntry);
        }
        /// <summary>
        /// Creates a new history entry and is reached only when the existence check returned false.
        /// </summary>
        private bool AddCreateLocalProcessOptimizationHistoryEntry(LocalProcessOptimizationHistoryEntry localEntry)
        {
            return _localDataRepository.CreateLocalProcessOptimizationHistoryEntry(localEntry);
        }
    }
}
