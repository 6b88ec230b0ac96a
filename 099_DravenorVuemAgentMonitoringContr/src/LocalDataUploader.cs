/*
 * Moves data the agent has stored locally to a broker service, either on a timer through
 * InternalRun or on request through UploadLocalData. One lock serializes both entry points. Each
 * cycle reloads the upload history and returns early when an unforced run is not yet due.
 * Otherwise it opens a fresh broker client and sends agent and user statistics, agent reports,
 * agent logs and daily usage reports. It then queues a new history entry and closes the client.
 * The last* id fields come from stored history, the pending* fields from the running cycle, and
 * the shared uploadFailed flag collects failures for the caller.
 */
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.Report;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Win32;
using Dravenor.Utilities.Extensions;
using System.Security.Cryptography;
using System.Text;

namespace Dravenor.Vuem.Agent.Monitoring.Controllers
{
    /// <summary>
    /// Local Data Uploader
    /// </summary>
    public partial class LocalDataUploader : BaseScheduledWorker, ILocalDataUploader
    {
        #region Private Properties

        /// <summary>
        /// Source of every setting read here: the local repository, timer periods, debug mode,
        /// monitoring switches, hardware id and the broker name and port.
        /// </summary>
        private readonly IAgentServiceSettings agentSettings;

        /// <summary>
        /// Wraps the broker calls that report success as a bool (logs, reports, registrations,
        /// statistics) and is also where new usage reports are queued.
        /// </summary>
        private readonly VuemAgentServiceConfigurationHelper configHelper;

        /// <summary>
        /// Used only to check that the broker's port answers before a connection is attempted.
        /// </summary>
        private readonly ConfigurationDataSourcesHelper dataSourcesHelper;

        /// <summary>
        /// Supplies the write queue that WriteUploadHistory feeds with the new history entry.
        /// </summary>
        private readonly AgentLocalDatabaseValues databaseValues;

        /// <summary>
        /// Local store that is read, pruned and written back throughout the cycle; statistics and
        /// report rows are deleted here once the broker accepts them.
        /// </summary>
        private readonly IVuemLocalDataRepository localDataRepository;

        /// <summary>
        /// Replaced by PrepareBrokerClient in every cycle that passes the due check and closed in
        /// the finally blocks of both entry points; null until the first such cycle.
        /// </summary>
        private AgentBrokerClient brokerClient;

        /// <summary>
        /// Newest stored history entry, set at the start of every cycle by LoadUploadHistory or
        /// ResetUploadHistory; IsUploadDue reads only its timestamp.
        /// </summary>
        private LocalUploadHistoryEntry? lastUploadHistory = null;

        /// <summary>
        /// This and the next three fields hold the highest ids recorded in the last stored history
        /// entry, so LoadLocalEntries and the IsNew* filters pick up only rows above them; all four
        /// are zeroed when no history exists.
        /// </summary>
        private long lastSystemMonitoringId = 0L;

        private long lastUserEntryId = 0L;

        private long lastUxMonitoringId = 0L;

        private long lastProcessEntryId = 0L;

        /// <summary>
        /// This and the next three fields hold the highest ids uploaded successfully in the current
        /// cycle. They are zeroed by ResetPendingIds and set by UpdatePendingIds; a value of zero
        /// makes WriteUploadHistory keep the matching last* id instead.
        /// </summary>
        private long pendingSystemMonitoringId = 0L;

        private long pendingUserEntryId = 0L;

        private long pendingUxMonitoringId = 0L;

        private long pendingProcessEntryId = 0L;

        /// <summary>
        /// Reset at the start of each cycle and set by any step that fails; UploadLocalData turns
        /// it into its message and RunUploadCycle into its closing log line.
        /// </summary>
        private bool uploadFailed = false;

        /// <summary>
        /// Per-type caches filled by LoadLocalEntries and copied out by GetCachedEntries and
        /// GetLatestId; each stays null until its type has been loaded once.
        /// </summary>
        private List<LocalUserStatisticEntry> userStatisticEntries = null;

        private List<LocalAgentStatisticEntry> agentStatisticEntries = null;

        private List<LocalUserEntry> userEntries = null;

        private List<LocalProcessEntry> processEntries = null;

        private List<LocalSystemMonitoringEntry> systemMonitoringEntries = null;

        private List<LocalUxMonitoringEntry> uxMonitoringEntries = null;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Local Data Uploader.
        /// </summary>
        /// <param name="logger">The logger to use to log messages</param>
        /// <param name="agentServiceSettings"></param>
        public LocalDataUploader(ILogger logger, IAgentServiceSettings agentServiceSettings) : base(logger)
        {
            // The configuration helper and the data sources helper share this worker's logger, so
            // their messages go to the same log as the ones written here.
            this.agentSettings = agentServiceSettings;
            this.configHelper = new VuemAgentServiceConfigurationHelper(this.Logger, this.agentSettings);
            this.dataSourcesHelper = new ConfigurationDataSourcesHelper(this.Logger);
            this.localDataRepository = this.agentSettings.LocalDataRepository;
            this.databaseValues = this.agentSettings.AgentLocalDatabaseValues;
        }

        #endregion

        #region Private Fields

        // The object used to lock the Local Data Uploader class
        private readonly object syncLock = new object();

        #endregion

        #region Private Methods

        /// <summary>
        /// Processes pending aggregated tasks
        /// </summary>
        protected override void InternalRun()
        {
            // UploadLocalData takes the same lock, so a timer run and a manual upload never run at
            // the same time and never touch the list caches or pending ids together.
            lock (this.syncLock)
            {
                try
                {
                    // Upload local data
                    this.RunUploadCycle(force: false);
                }
                catch (ThreadAbortException)
                {
                    // We are done here
                }
                catch (OperationCanceledException)
                {
                    // We are done here
                }
                catch (Exception ex)
                {
                    // Any other failure is logged and dropped so later timer ticks still run.
                    // Thread abort and cancellation end the run silently.
                    Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                }
                finally
                {
                    // Runs on every way out, including the early returns inside RunUploadCycle, so
                    // a client opened in this cycle is not left open.
                    this.CloseBrokerClient();
                }
            }
        }

        /// <summary>
        /// Upload Local Data Tasks
        /// </summary>
        public bool UploadLocalData(out string message)
        {
            // The forced cycle runs even when IsUploadDue would report that no upload is due yet.
            lock (this.syncLock)
            {
                try
                {
                    // Upload local data
                    this.RunUploadCycle(force: true);
                }
                catch (Exception ex)
                {
                    // False is returned only when an exception escapes the cycle. Per-type
                    // failures are caught lower down and only set uploadFailed, so in that case
                    // the method still returns true and the error text goes into the message.
                    message = ex.Message;
                    return false;
                }
                finally
                {
                    this.CloseBrokerClient();
                }

                // uploadFailed is read after the finally block has closed the client; it belongs
                // to the cycle just run because RunUploadCycle clears it first, inside the same
                // lock.
                message = uploadFailed
                    ? "An error occurred uploading local changes to the server." +
                    "Please try again in a few minutes."
                    : "All local changes were successfully uploaded to the server.";

                return true;
            }
        }

        /// <summary>
        /// Timer Period
        /// </summary>
        protected override int TimerPeriod()
        {
            // The setting is scaled by 1000 to milliseconds, so a value of 600 gives 600,000 ms
            // between timer ticks.
            return agentSettings.LocalDataUploadTimerPeriod * 1000;
        }

        /// <summary>
        /// Timer Due Time
        /// </summary>
        protected override int TimerDueTime()
        {
            // The same setting is scaled by 60,000, so a value of 600 gives a first tick after
            // 36,000,000 ms. A tick only starts a cycle; IsUploadDue decides whether anything is
            // sent.
            return agentSettings.LocalDataUploadTimerPeriod * 60 * 1000;
        }

        /// <summary>
        /// Upload local data.
        /// </summary>
        /// <param name="force">Force upload.</param>
        private void RunUploadCycle(bool force)
        {
            // Cleared first so a failure from an earlier cycle cannot leak into this cycle's
            // result.
            this.uploadFailed = false;

            // Refresh Local Upload History
            this.LoadUploadHistory();

            // Example: with LocalDataUploadFrequency 24 and a last upload 23 hours ago, a timer
            // run returns here without contacting the broker, while a forced run carries on.
            if (!IsUploadDue() &&
                !force)
            {
                return;
            }

            if (!force)
            {
                // Logged only for timer runs, since a forced run does not depend on the schedule.
                Logger.AddEvent(MiscUtils.GetCodePath(), "The Local Database upload timer is overdue.");
            }

            // Refresh Timestamps
            this.ResetPendingIds();

            // Create a Broker Client
            this.PrepareBrokerClient();

            // Check if the agent service is able to open a connection
            if (!this.brokerClient.IsOpened)
            {
                // Log a warning message
                Logger.AddWarning(MiscUtils.GetCodePath(), "Unable to create a client broker to upload local data changes");

                // Nothing has been taken from or deleted in the local store and no history entry
                // is queued, so the stored timestamp stays old and the next timer tick tries the
                // same data again.
                this.uploadFailed = true;
                return;
            }

            // Upload agent statistics
            this.UploadAgentStatisticsEntries();

            // Upload user statistics
            this.UploadUserStatisticsEntries();

            // Upload Agent Reports
            this.UploadAgentReports();

            // Upload Agent Logs
            this.UploadAgentLogs();

            // Create the usage reports
            this.UploadUsageReports();

            // Store the upload history
            this.WriteUploadHistory();

            // Clear the statistic caches
            this.ClearStatisticCaches();

            // By now WriteUploadHistory has queued the pending ids gathered above. The history is
            // queued even when some types failed, and those types keep their earlier ids through
            // WriteUploadHistory's pending-or-last choice.
            if (uploadFailed)
            {
                Logger.AddWarning(MiscUtils.GetCodePath(), "There were errors during local data upload.");
            }
            else
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "All local changes were successfully uploaded to the server.");
            }
        }

        /// <summary>
        /// Sends all stored agent log items to the broker in one call. The items are taken out of
        /// the repository first and recreated there after a false result or an exception, so they
        /// survive for a later cycle. An error while taking them is only logged.
        /// </summary>
        private void UploadAgentLogs()
        {
            if (this.agentSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Sending all local agent log entries to the broker service...");
            }

            try
            {
                // Taking the entries removes them from the local store. If the push throws or
                // fails, they are written back below so they are not lost.
                List<VUEMAgentLogItem> logs = this.localDataRepository.TakeLocalAgentLogEntries();

                Logger.AddEvent(MiscUtils.GetCodePath(), $"About to push the log entries to the broker service [{logs.Count}].");

                // An empty or missing batch sends nothing and leaves the store untouched.
                if (logs != null && logs.Count > 0)
                {
                    try
                    {
                        // An exception or a false result from the update triggers the write-back.
                        if (!this.configHelper.TryUpdateAgentLogs(this.brokerClient, logs))
                        {
                            Logger.AddWarning(MiscUtils.GetCodePath(), "Failed pushing logs to the database.");

                            // We failed to push the log, store them to local DB.
                            this.localDataRepository.CreateLocalAgentLogEntries(logs);
                            // Returns after the write-back so the debug message about sent entries
                            // below is skipped.
                            return;
                        }

                        if (this.agentSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                        {
                            Logger.AddEvent(MiscUtils.GetCodePath(), $"Sent all ({logs.Count}) local agent log entries to the broker service");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.AddException(MiscUtils.GetCodePath(), "Failed pushing logs to the database: " + ex.ToString());

                        // We failed to push the log, store them to local DB.
                        this.localDataRepository.CreateLocalAgentLogEntries(logs);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), "Failed to take local agent log entries from local database. " + ex.ToString());
            }
        }

        /// <summary>
        /// Sends stored agent reports oldest first, 100 per broker call, and deletes each report
        /// the broker accepts. Before that, the store is capped to the 1000 newest by EventTime.
        /// Errors are logged and end the method.
        /// </summary>
        private void UploadAgentReports()
        {
            try
            {
                if (this.agentSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), "Sending all local agent reports...");
                }

                var report_entries = this.localDataRepository.GetLocalAgentReportEntries();

                // Example: with 1250 stored reports sorted newest first, Skip(1000) leaves the 250
                // oldest, which are deleted one by one; the list is then reread so it holds the
                // remaining 1000.
                if (report_entries.Count > 1000)
                {
                    foreach (var report_entry in report_entries.OrderByDescending(report => report.EventTime).Skip(1000))
                    {
                        this.localDataRepository.DeleteLocalAgentReportEntry(report_entry.LocalReportId);
                    }

                    report_entries = this.localDataRepository.GetLocalAgentReportEntries();
                }

                // The cap is applied even when the agent is not registered, so the store stays
                // bounded while reports wait.
                if (report_entries.Count == 0)
                {
                    // Nothing to sync
                    return;
                }

                // Reports stay stored while the agent is unregistered and are sent in a later
                // cycle once registration has happened.
                if (!this.agentSettings.RuntimeValues.IsAgentRegistered)
                {
                    return;
                }

                // Oldest first, so the broker receives reports in the order they happened.
                var sorted_entries = report_entries.OrderBy(report => report.EventTime).ToList();

                for (var batch_start = 0; batch_start < sorted_entries.Count; batch_start += 100)
                {
                    // The count is the smaller of 100 and what remains. With 1000 entries,
                    // batch_start runs 0, 100, …, 900 and every batch has 100 items; with 250
                    // entries, the last batch starts at 200 and has 50.
                    var batch = sorted_entries.GetRange(batch_start, Math.Min(sorted_entries.Count - batch_start, 100));

                    var upload_result = this.configHelper.TryUploadAgentReports(batch, this.brokerClient);

                    // A null result stops the remaining batches for this cycle. Those reports stay
                    // stored and are tried again later.
                    if (upload_result == null)
                    {
                        break;
                    }

                    // Zip pairs each sent report with the broker's flag at the same position and
                    // stops at the shorter sequence, so reports beyond the returned flags are
                    // neither deleted nor warned about.
                    foreach (var combined in batch.Zip(upload_result, Tuple.Create))
                    {
                        if (combined.Item2)
                        {
                            this.localDataRepository.DeleteLocalAgentReportEntry(combined.Item1.LocalReportId);

                            if (agentSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            {
                                Logger.AddEvent(MiscUtils.GetCodePath(), "Local report entry deleted: " + combined.Item1);
                            }
                        }
                        else
                        {
                            // A rejected report stays in the local store and is sent again in a
                            // later batch.
                            Logger.AddWarning(MiscUtils.GetCodePath(), "Unable to update AgentLog to Broker Svc:" + combined.Item1 + ".  Will try again in 10 mns.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), $"Failed to upload local agent reports entries: {ex}");
            }
        }

        /// <summary>
        /// Clears the local cache for local database upload.
        /// </summary>
        private void ClearStatisticCaches()
        {
            // Only the two statistics caches are released. Setting Capacity to 0 after Clear drops
            // the backing array as well as the items; the other caches keep their lists until the
            // next load replaces them.
            userStatisticEntries.Clear();
            userStatisticEntries.Capacity = 0;

            agentStatisticEntries.Clear();
            agentStatisticEntries.Capacity = 0;
        }

        /// <summary>
        /// Upload the local agent statistics.
        /// </summary>
        private void UploadAgentStatisticsEntries()
        {
            UploadEntityType(LocalDataEntityType.AgentStatistics);
        }

        /// <summary>
        /// Upload the local user statistics.
        /// </summary>
        private void UploadUserStatisticsEntries()
        {
            UploadEntityType(LocalDataEntityType.UserStatistics);
        }

        /// <summary>
        /// Log all the system monitoring data entries.
        /// </summary>
        private void UploadSystemMonitoring()
        {
            // If Monitoring is not Enabled then we do not save the data
            if (!agentSettings.SystemMonitoring.GlobalSystemMonitoringEnabled)
            {
                return;
            }
            UploadEntityType(LocalDataEntityType.SystemMonitoring);
        }

        /// <summary>
        /// Log the process registration.
        /// </summary>
        private void UploadProcesses()
        {
            // If Monitoring is not Enabled then we do not save the data
            if (!agentSettings.SystemMonitoring.ProcessActivityMonitoringEnabled)
            {
                return;
            }
            UploadEntityType(LocalDataEntityType.Processes);
        }

        /// <summary>
        /// Log the registration of the users.
        /// </summary>
        private void UploadUsers()
        {
            // If Monitoring is not Enabled then we do not save the data
            if (!agentSettings.SystemMonitoring.ProcessActivityMonitoringEnabled)
            {
                return;
            }
            UploadEntityType(LocalDataEntityType.Users);
        }

        /// <summary>
        /// Log all the process monitoring data entries.
        /// </summary>
        private void UploadProcessOptimizations()
        {
            // If Monitoring is not Enabled then we do not save the data
            if (!agentSettings.SystemMonitoring.ProcessActivityMonitoringEnabled)
            {
                return;
            }
            UploadEntityType(LocalDataEntityType.ProcessMonitoring);
        }

        /// <summary>
        /// Log all the resource optimization data entries.
        /// </summary>
        private void UploadResourceOptimizations()
        {
            UploadEntityType(LocalDataEntityType.AppResourceOptimization);
        }

        /// <summary>
        /// Log all the logon time data entries.
        /// </summary>
        private void UploadUxMonitoring()
        {
            // If Monitoring is not Enabled then we do not save the data
            if (!agentSettings.SystemMonitoring.UserExperienceMonitoringEnabled)
            {
                return;
            }
            UploadEntityType(LocalDataEntityType.UserExperience);
        }

        /// <summary>
        /// Log the registration data.
        /// </summary>
        /// <param name="entityType">Local Entity Type</param>
        private void UploadEntityType(LocalDataEntityType entityType)
        {
            // The entity dictionary supplies the display name used in the debug messages of this
            // method and UploadEntities.
            if (this.agentSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $"Uploading all local {VuemValues.VuemLocalDataEntitiesDictionary[entityType]} entries...");
            }

            // Get the associated entities first.
            this.LoadLocalEntries(entityType);

            // Copies the typed cache filled just above into a list of objects so the rest of the
            // path treats all types alike.
            var uploadedData = this.GetCachedEntries(entityType);

            if (uploadedData.Count == 0)
            {
                // No local data changes found.
                return;
            }


            IList<object> entriesToUpload;
            // Compress time series data into hourly aggregates
            entriesToUpload = IsBatchedEntityType(entityType) ? uploadedData : AggregateHourlyBatches(entityType);

            // Upload all entries
            if (!UploadEntities(entriesToUpload, entityType))
            {
                // On failure the pending id for this type stays zero, so WriteUploadHistory keeps
                // the previous last id and the same rows are loaded again in the next cycle.
                Logger.AddException(MiscUtils.GetCodePath(), $"An error occured while syncing local {VuemValues.VuemLocalDataEntitiesDictionary[entityType]} entries.");

                // Return error
                this.uploadFailed = true;
                return;
            }

            // Purge all the applied ones
            this.UpdatePendingIds(entityType);

        }

        /// <summary>
        /// Stores the upload history with the last uploaded entry ids.
        /// </summary>
        private void WriteUploadHistory()
        {
            // Each id falls back to the stored one when this cycle set no pending value. Example:
            // a last user id of 50 with no new users leaves pending at 0, so 50 is written again;
            // after users up to id 57 are uploaded, the entry stores 57. The other two ids are
            // always written as 0.
            var newEntry = new LocalUploadHistoryEntry()
            {
                TimeStamp = DateTime.UtcNow,
                LastLocalProcessMonitoringData = 0,
                LastLocalProcessEntry = this.pendingProcessEntryId > 0 ? this.pendingProcessEntryId : this.lastProcessEntryId,
                LastLocalUserEntry = this.pendingUserEntryId > 0 ? this.pendingUserEntryId : this.lastUserEntryId,
                LastResourcesOptimizationAction = 0,
                LastLocalSystemMonitoringData = this.pendingSystemMonitoringId > 0 ? this.pendingSystemMonitoringId : this.lastSystemMonitoringId,
                LastLocalUxMonitoringData = this.pendingUxMonitoringId > 0 ? this.pendingUxMonitoringId : this.lastUxMonitoringId
            };

            // The entry is wrapped in a StrongBox and placed on the shared database write queue
            // rather than written to the repository here.
            this.databaseValues.LocalDatabaseWriteQueue.TryAdd(new StrongBox<object>(newEntry));
        }

        /// <summary>
        /// Compares hours since the newest history timestamp with LocalDataUploadFrequency.
        /// Example: with a frequency of 24, a timestamp 30 hours old gives TotalHours 30, which is
        /// due; one 10 hours old is not. A missing value becomes the default entry, whose
        /// DateTime.MinValue timestamp gives a very large gap.
        /// </summary>
        private bool IsUploadDue()
        {
            DateTime lastUploadDateTime = lastUploadHistory.GetValueOrDefault().TimeStamp;

            TimeSpan ts = DateTime.UtcNow - lastUploadDateTime;

            return ts.TotalHours >= agentSettings.SystemMonitoring.LocalDataUploadFrequency;
        }

        /// <summary>
        /// Used when no history is stored. The synthetic entry is dated exactly one upload interval
        /// back, so IsUploadDue finds an upload due at once, and all last ids become 0 so every
        /// stored row counts as new.
        /// </summary>
        private void ResetUploadHistory()
        {
            lastUploadHistory = new LocalUploadHistoryEntry()
            {
                TimeStamp = DateTime.UtcNow.AddHours(-agentSettings.SystemMonitoring.LocalDataUploadFrequency),
                LastLocalProcessMonitoringData = 0,
                LastLocalProcessEntry = 0,
                LastLocalSystemMonitoringData = 0,
                LastLocalUxMonitoringData = 0,
                LastResourcesOptimizationAction = 0,
            };

            lastSystemMonitoringId = 0;
            lastUxMonitoringId = 0;
            lastProcessEntryId = 0;
            lastUserEntryId = 0;
        }

        /// <summary>
        /// Called before any type is uploaded, so pending ids from an earlier cycle cannot end up
        /// in this cycle's history entry.
        /// </summary>
        private void ResetPendingIds()
        {
            pendingSystemMonitoringId = 0;
            pendingUxMonitoringId = 0;
            pendingProcessEntryId = 0;
            pendingUserEntryId = 0;
        }

        /// <summary>
        /// Re-reads the stored history on every cycle and keeps the entry with the latest
        /// TimeStamp; its four ids become the last* ids that decide which rows count as new.
        /// </summary>
        private void LoadUploadHistory()
        {
            localDataRepository.RefreshLocalUploadHistoryEntries();

            if (localDataRepository.LocalUploadHistoryEntries.Count == 0)
            {
                ResetUploadHistory();
                return;
            }

            if (localDataRepository.LocalUploadHistoryEntries.Count > 1)
            {
                // An ascending sort on TimeStamp followed by reversal puts the newest entry at
                // index 0.
                localDataRepository.LocalUploadHistoryEntries.Sort((x, y) => x.TimeStamp.CompareTo(y.TimeStamp));

                var tmpHistoryEntries = localDataRepository.LocalUploadHistoryEntries.Reverse().ToList();

                lastUploadHistory = tmpHistoryEntries[0];
            }
            else
            {
                // With exactly one stored entry, that entry is used directly.
                var tmpHistoryEntries = localDataRepository.LocalUploadHistoryEntries.ToList();

                lastUploadHistory = tmpHistoryEntries[0];
            }

            LocalUploadHistoryEntry lastEntry = lastUploadHistory.GetValueOrDefault();

            lastSystemMonitoringId = lastEntry.LastLocalSystemMonitoringData;
            lastUxMonitoringId = lastEntry.LastLocalUxMonitoringData;
            lastProcessEntryId = lastEntry.LastLocalProcessEntry;
            lastUserEntryId = lastEntry.LastLocalUserEntry;
        }

        /// <summary>
        /// True for the types sent without hourly aggregation. UploadEntityType sends every other
        /// type to AggregateHourlyBatches, and AggregateByType accepts only SystemMonitoring and
        /// UserExperience there.
        /// </summary>
        private static bool IsBatchedEntityType(LocalDataEntityType entityType)
        {
            return
                entityType == LocalDataEntityType.Processes
                || entityType == LocalDataEntityType.Users
                || entityType == LocalDataEntityType.AgentStatistics
                || entityType == LocalDataEntityType.UserStatistics;
        }

        /// <summary>
        /// Records the highest id of the rows loaded this cycle for the four id-tracked types.
        /// Statistics rows need no id because they are deleted one by one after sending. Any other
        /// type throws. The position of the default label among the cases does not affect matching.
        /// </summary>
        private void UpdatePendingIds(LocalDataEntityType entityType)
        {
            switch (entityType)
            {
                case LocalDataEntityType.SystemMonitoring:
                    pendingSystemMonitoringId = this.GetLatestId(entityType);
                    return;
                case LocalDataEntityType.Processes:
                    pendingProcessEntryId = this.GetLatestId(entityType);
                    return;
                case LocalDataEntityType.Users:
                    pendingUserEntryId = this.GetLatestId(entityType);
                    return;
                case LocalDataEntityType.UserExperience:
                    pendingUxMonitoringId = this.GetLatestId(entityType);
                    return;
                default:
                    throw new ArgumentOutOfRangeException(nameof(entityType), entityType, null);
                case LocalDataEntityType.UserStatistics:
                case LocalDataEntityType.AgentStatistics:
                    return;
            }
        }

        /// <summary>
        /// Casts each object back to the concrete type for reportType and passes the typed list to
        /// the matching sender. For aggregated types the objects are the new compressed entries,
        /// still of the same class. A type without a branch throws ArgumentOutOfRangeException.
        /// </summary>
        private bool UploadEntities(IEnumerable<object> uploadedData, LocalDataEntityType reportType)
        {
            if (this.agentSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $"Uploading all local {VuemValues.VuemLocalDataEntitiesDictionary[reportType]} data...");
            }

            if (reportType == LocalDataEntityType.SystemMonitoring)
            {
                var systemData = new List<LocalSystemMonitoringEntry>();

                uploadedData.ToList().ForEach(monitoringEntry => systemData.Add((LocalSystemMonitoringEntry)monitoringEntry));

                return this.RegisterSystemMonitoring(systemData);
            }

            if (reportType == LocalDataEntityType.Processes)
            {
                var processData = new List<LocalProcessEntry>();

                uploadedData.ToList().ForEach(monitoringEntry => processData.Add((LocalProcessEntry)monitoringEntry));

                return this.RegisterProcesses(processData);
            }

            if (reportType == LocalDataEntityType.Users)
            {
                var userData = new List<LocalUserEntry>();

                uploadedData.ToList().ForEach(monitoringEntry => userData.Add((LocalUserEntry)monitoringEntry));

                return this.RegisterUsers(userData);
            }

            if (reportType == LocalDataEntityType.UserExperience)
            {
                var userLogonData = new List<LocalUxMonitoringEntry>();

                uploadedData.ToList().ForEach(monitoringEntry => userLogonData.Add((LocalUxMonitoringEntry)monitoringEntry));

                return this.RegisterUxMonitoring(userLogonData);
            }

            if (reportType == LocalDataEntityType.AgentStatistics)
            {
                List<LocalAgentStatisticEntry> agents = new List<LocalAgentStatisticEntry>();
                uploadedData.ToList().ForEach(agent => agents.Add((LocalAgentStatisticEntry)agent));
                return this.UploadAgentStatistics(agents);
            }

            if (reportType == LocalDataEntityType.UserStatistics)
            {
                List<LocalUserStatisticEntry> userExpData = new List<LocalUserStatisticEntry>();

                uploadedData.ToList().ForEach(userExp => userExpData.Add((LocalUserStatisticEntry)userExp));

                return this.UploadUserStatistics(userExpData);
            }

            throw new ArgumentOutOfRangeException(nameof(reportType), reportType, null);
        }

        /// <summary>
        /// Each stored row holds an XML-serialized UserStatistic. Rows are sent one at a time and
        /// deleted only after success, so a failure leaves just that row for the next cycle.
        /// Example: with three rows where the second fails, the first and third are deleted, the
        /// second stays, and the method returns false.
        /// </summary>
        private bool UploadUserStatistics(IEnumerable<LocalUserStatisticEntry> args)
        {
            var success = true;

            foreach (var entry in args.ToList())
            {
                var agentExperience = XmlSerialization.DeserializeObject<UserStatistic>(entry.Value);

                if (this.SendUserStatistic(agentExperience))
                {
                    this.localDataRepository.DeleteLocalUserStatisticEntry(entry);

                    continue;
                }

                success = false;
            }

            return success;
        }

        /// <summary>
        /// Same pattern as UploadUserStatistics, for XML-serialized AgentStatistic rows: each
        /// accepted row is deleted, and any rejected row stays and makes the result false.
        /// </summary>
        private bool UploadAgentStatistics(IEnumerable<LocalAgentStatisticEntry> args)
        {
            var success = true;

            foreach (var entry in args.ToList())
            {
                var agent = XmlSerialization.DeserializeObject<AgentStatistic>(entry.Value);

                if (this.SendAgentStatistic(agent))
                {
                    this.localDataRepository.DeleteLocalAgentStatisticEntry(entry);

                    continue;
                }

                success = false;
            }

            return success;
        }

        /// <summary>
        /// Sends all aggregated samples in one call keyed by the agent's hardware id; an exception
        /// is logged and counts as a failed upload.
        /// </summary>
        private bool RegisterSystemMonitoring(IList<LocalSystemMonitoringEntry> args)
        {
            try
            {
                return this.brokerClient.RegisterSystemMonitoringData(agentSettings.RuntimeValues.HardwareId, args);
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sends the new process rows in one call, without a hardware id; an exception counts as
        /// failure.
        /// </summary>
        private bool RegisterProcesses(IList<LocalProcessEntry> args)
        {
            try
            {
                return this.brokerClient.RegisterUserProcesses(args);
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Registers each user the broker does not already know. Names it already has are skipped
        /// and count as success. A failure for one user is logged and the loop continues, but the
        /// overall result becomes false, which stops the user id from advancing.
        /// </summary>
        private bool RegisterUsers(IEnumerable<LocalUserEntry> args)
        {
            var success = true;

            foreach (var localUser in args)
            {
                try
                {
                    if (this.brokerClient.IsUserRegistered(localUser.Name))
                    {
                        continue;
                    }

                    // LogonStartTime is the upload time, not a time taken from the local row.
                    // Reserved01 holds GetNtAccountFromStringSid's result for the name only when
                    // IsLocalUser is true for it; otherwise it is null.
                    var user = new UserStatistic()
                    {
                        LogonStartTime = DateTime.UtcNow,
                        UserName = localUser.Name,
                        Reserved01 = UserSidHelper.IsLocalUser(localUser.Name) ? UserSidHelper.GetNtAccountFromStringSid(localUser.Name) : null
                    };

                    if (!this.configHelper.TryUpdateUserRegistration(this.brokerClient, user))
                    {
                        success = false;
                    }
                }
                catch (Exception ex)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                    success = false;
                }
            }

            return success;
        }

        private bool RegisterActivityMonitoring(IList<LocalProcessMonitoringEntry> args)
        {
            try
            {
                // Same one-call, hardware-id-keyed pattern as RegisterSystemMonitoring, for
                // process monitoring rows.
                return this.brokerClient.RegisterActivityMonitoringData(agentSettings.RuntimeValues.HardwareId, args);
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }
        }

        private bool RegisterResourceOptimization(IList<LocalProcessOptimizationEntry> args)
        {
            try
            {
                // Same one-call pattern for process optimization rows; exceptions are logged and
                // give false.
                return this.brokerClient.RegisterResourceOptimizationData(agentSettings.RuntimeValues.HardwareId, args);
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }
        }

        /// <summary>
        /// An exception and a false result from the broker both end as false.
        /// </summary>
        private bool RegisterUxMonitoring(IList<LocalUxMonitoringEntry> args)
        {
            bool success;
            try
            {
                success = this.brokerClient.RegisterUserExperienceMonitoringData(agentSettings.RuntimeValues.HardwareId, args);
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                success = false;
            }

            if (!success)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets a list of local database entities starting from the last uploaded timestamp.
        /// </summary>
        /// <param name="entityType">Entity Type</param>
        private void LoadLocalEntries(LocalDataEntityType entityType)
        {
            // Fills the cache for one type. SystemMonitoring and UserExperience are queried over
            // the full time range with the last uploaded id passed to the repository. Processes
            // and Users are filtered here by IsNewProcess and IsNewUser. Statistics load every
            // stored row, since sent rows are deleted instead of tracked by id. Other types throw.
            switch (entityType)
            {
                case LocalDataEntityType.SystemMonitoring:
                    this.systemMonitoringEntries = this.localDataRepository.GetLocalSystemMonitoringEntries(DateTime.MinValue, DateTime.MaxValue, this.lastSystemMonitoringId).ToList();
                    break;
                case LocalDataEntityType.Processes:
                    this.processEntries = this.localDataRepository.LocalProcessEntries.Where(this.IsNewProcess).ToList();
                    break;
                case LocalDataEntityType.Users:
                    this.userEntries = this.localDataRepository.LocalUserEntries.Where(this.IsNewUser).ToList();
                    break;
                case LocalDataEntityType.UserExperience:
                    this.uxMonitoringEntries = this.localDataRepository.GetLocalUxMonitoringEntries(DateTime.MinValue, DateTime.MaxValue, lastUxMonitoringId).ToList();
                    break;
                case LocalDataEntityType.UserStatistics:
                    this.userStatisticEntries = this.localDataRepository.GetLocalUserStatisticEntries(DateTime.MinValue, DateTime.MaxValue).ToList();
                    break;
                case LocalDataEntityType.AgentStatistics:
                    this.agentStatisticEntries = this.localDataRepository.GetLocalAgentStatisticEntries(DateTime.MinValue, DateTime.MaxValue).ToList();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(entityType), entityType, null);
            }
        }

        /// <summary>
        /// Registers the agent statistics.
        /// </summary>
        /// <param name="args">The agent statistics.</param>
        /// <returns></returns>
        private bool SendAgentStatistic(AgentStatistic args)
        {
            // When the agent is not registered, registration is attempted first and the flag is
            // checked again. If it is still unregistered, nothing is sent and the caller keeps the
            // row.
            this.EnsureAgentRegistered();

            if (agentSettings.RuntimeValues.IsAgentRegistered)
            {
                return configHelper.TryUpdateAgentStatistic(brokerClient, args);
            }

            if (agentSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                Logger.AddWarning(MiscUtils.GetCodePath(), "Unable to log the deployment statistics locally.");
            }

            return false;
        }

        /// <summary>
        /// Registers the user experience statistics.
        /// </summary>
        /// <param name="args">The user experience statistics.</param>
        /// <returns></returns>
        private bool SendUserStatistic(UserStatistic args)
        {
            this.EnsureAgentRegistered();

            if (agentSettings.RuntimeValues.IsAgentRegistered)
            {
                // With &&, the statistic is sent only after the user registration update succeeds;
                // either failure keeps the row for a later cycle.
                return
                    configHelper.TryUpdateUserRegistration(brokerClient, args) &&
                    configHelper.TryUpdateUserStatistic(brokerClient, args);
            }

            if (agentSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                Logger.AddWarning(MiscUtils.GetCodePath(), "Unable to log the statistics locally.");
            }

            return false;
        }

        /// <summary>
        /// Log the registration of the agent.
        /// </summary>
        private void EnsureAgentRegistered()
        {
            // The result of TryUpdateAgentRegistration is not used here; callers read
            // IsAgentRegistered afterwards to see whether it worked.
            if (agentSettings.RuntimeValues.IsAgentRegistered)
            {
                return;
            }

            configHelper.TryUpdateAgentRegistration(brokerClient);
        }

        /// <summary>	
        /// Create the AgentBrokerClient    	
        /// </summary>	
        private void PrepareBrokerClient()
        {
            // A new client is created on every cycle. It is opened only when the agent is
            // connected to the network and the broker's port answers; otherwise it stays unopened,
            // and RunUploadCycle stops with uploadFailed set.
            brokerClient = new AgentBrokerClient(Logger);

            if (agentSettings.RuntimeValues.ConnectivityState == ConnectivityState.ConnectedToNetwork && CanReachBroker())
            {
                OpenBrokerConnection();
            }
        }

        /// <summary>	
        /// Close the AgentBrokerClient    	
        /// </summary>	
        private void CloseBrokerClient()
        {
            try
            {
                // The client is null before the first cycle that passes the due check, and a
                // client that never opened needs no closing; close errors are only logged.
                if (brokerClient != null && brokerClient.IsOpened)
                {
                    brokerClient.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        /// <summary>
        /// Opens the broker aggregation service.
        /// </summary>
        private void OpenBrokerConnection()
        {
            // Name and port are assigned before Open because the client has none of its own.
            brokerClient.ServiceName = agentSettings.BrokerSvcName;
            brokerClient.ServicePort = agentSettings.BrokerSvcPort;

            // Open the proxy
            try
            {
                // Try to open the client connection
                brokerClient.Open();
            }
            catch (Exception exception)
            {
                // A failed open is only logged; RunUploadCycle notices it through IsOpened.
                Logger.AddException(MiscUtils.GetCodePath(), exception.Message);
            }

            if (agentSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                Logger.AddEvent(
                    MiscUtils.GetCodePath(),
                    $"Local data Upload - Client security credential type [{brokerClient.ServiceCredentialsType}].");
            }
        }

        /// <summary>
        /// Confirms if the broker's service port is open.
        /// </summary>
        /// <returns></returns>
        private bool CanReachBroker()
        {
            // Checks the configured broker name and port, passing the debug flag through so the
            // helper can log in detail.
            return dataSourcesHelper.CheckBrokerSvcConnection(agentSettings.BrokerSvcName, agentSettings.BrokerSvcPort, agentSettings.ServiceAdvancedOptions.AgentServiceDebugMode, false);
        }

        /// <summary>
        /// Groups cached entries by the year, day of year and hour of their sample time, and
        /// replaces each non-empty group with AggregateByType's averages. Every combination of the
        /// years and day numbers seen is tried for all 24 hours, and empty groups are skipped.
        /// Example: samples at 10:05, 10:40 and 11:15 on one day give a group of two for hour 10
        /// and one for hour 11.
        /// </summary>
        private IList<object> AggregateHourlyBatches(LocalDataEntityType entityType)
        {
            if (this.agentSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $"Compressing and uploading all local {VuemValues.VuemLocalDataEntitiesDictionary[entityType]} entries ...");
            }

            var year = new HashSet<int>();
            var day = new HashSet<int>();
            // Reads the same cache that UploadEntityType copied just before, so both see the same
            // entries.
            var uploadedData = this.GetCachedEntries(entityType);

            foreach (var entry in uploadedData)
            {
                var dateTime = GetSampleTime(entry);

                year.Add(dateTime.Year);
                day.Add(dateTime.DayOfYear);
            }

            var entriesToUpload = new List<object>();
            foreach (var iYear in year)
            {
                foreach (var iDay in day)
                {
                    for (var hour = 0; hour < 24; hour++)
                    {
                        // Each hour scans the whole list, so the work grows with entries × years ×
                        // days × 24.
                        var hourList = uploadedData.Where(entry => GetSampleTime(entry).Year == iYear
                                                                   && GetSampleTime(entry).DayOfYear == iDay
                                                                   && GetSampleTime(entry).Hour == hour).ToList();

                        if (hourList.Count == 0)
                        {
                            continue;
                        }

                        var hourCompressedData = AggregateByType(hourList, entityType);

                        entriesToUpload.AddRange(hourCompressedData);
                    }
                }
            }

            return entriesToUpload;
        }

        /// <summary>
        /// Copies one type's cache into a new object list. LoadLocalEntries must run first for that
        /// type, because the field is null until it is loaded; a type without a branch gives an
        /// empty list.
        /// </summary>
        private List<object> GetCachedEntries(LocalDataEntityType entityType)
        {
            var uploadedData = new List<object>();

            if (entityType == LocalDataEntityType.SystemMonitoring)
            {
                this.systemMonitoringEntries.ToList().ForEach(monitoringEntry => uploadedData.Add(monitoringEntry));
            }

            if (entityType == LocalDataEntityType.Processes)
            {
                this.processEntries.ToList().ForEach(monitoringEntry => uploadedData.Add(monitoringEntry));
            }

            if (entityType == LocalDataEntityType.Users)
            {
                this.userEntries.ToList().ForEach(monitoringEntry => uploadedData.Add(monitoringEntry));
            }

            if (entityType == LocalDataEntityType.UserExperience)
            {
                this.uxMonitoringEntries.ToList().ForEach(monitoringEntry => uploadedData.Add(monitoringEntry));
            }

            if (entityType == LocalDataEntityType.AgentStatistics)
            {
                this.agentStatisticEntries.ToList().ForEach(agent => uploadedData.Add(agent));
            }

            if (entityType == LocalDataEntityType.UserStatistics)
            {
                this.userStatisticEntries.ToList().ForEach(agent => uploadedData.Add(agent));
            }

            return uploadedData;
        }

        /// <summary>
        /// Sorts the cache in place by id and returns the last, highest value; an empty cache gives
        /// 0, which WriteUploadHistory treats as no new id. Example: ids 12, 40, 31 sort to 12, 31,
        /// 40, and 40 is returned. The ids come from the raw loaded rows, since aggregated entries
        /// carry no copied ids.
        /// </summary>
        private long GetLatestId(LocalDataEntityType entityType)
        {
            switch (entityType)
            {
                case LocalDataEntityType.SystemMonitoring:

                    systemMonitoringEntries.Sort((x, y) => x.SampleId.CompareTo(y.SampleId));
                    if (systemMonitoringEntries.Count != 0)
                    {
                        return systemMonitoringEntries[systemMonitoringEntries.Count - 1].SampleId;
                    }
                    return 0;

                case LocalDataEntityType.Processes:

                    processEntries.Sort((x, y) => x.IdProcess.CompareTo(y.IdProcess));
                    if (processEntries.Count != 0)
                    {
                        return processEntries[processEntries.Count - 1].IdProcess;
                    }
                    return 0;

                case LocalDataEntityType.Users:

                    userEntries.Sort((x, y) => x.IdUser.CompareTo(y.IdUser));
                    if (userEntries.Count != 0)
                    {
                        return userEntries[userEntries.Count - 1].IdUser;
                    }
                    return 0;

                case LocalDataEntityType.UserExperience:

                    uxMonitoringEntries.Sort((x, y) => x.SampleId.CompareTo(y.SampleId));
                    if (uxMonitoringEntries.Count != 0)
                    {
                        return uxMonitoringEntries[uxMonitoringEntries.Count - 1].SampleId;
                    }
                    return 0;
                
                default: throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Only the two aggregated types have an averaging routine; any other type throws.
        /// </summary>
        private static IEnumerable<object> AggregateByType(IEnumerable<object> localData, LocalDataEntityType entityType)
        {
            switch (entityType)
            {
                case LocalDataEntityType.SystemMonitoring:
                    return AggregateSystemEntries(localData);
                case LocalDataEntityType.UserExperience:
                    return AggregateUxEntries(localData);
                default: throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Reduces one hour's UX samples to one entry per SessionGuid. Each counter is summed as a
        /// long and divided by the session's sample count, which truncates: DataRead values of 10
        /// and 11 give 21 / 2 = 10. Session id, guid and user name come from the session's latest
        /// sample.
        /// </summary>
        private static IEnumerable<object> AggregateUxEntries(IEnumerable<object> localData)
        {
            var sessions = new HashSet<Guid>();
            var logonData = new List<LocalUxMonitoringEntry>();
            var compressedLogonData = new List<object>();

            foreach (LocalUxMonitoringEntry entry in localData)
            {
                sessions.Add(entry.SessionGuid);
                logonData.Add(entry);
            }

            foreach (var localSession in sessions)
            {
                var session = localSession;

                var sessionLogonData = logonData.Where(entry => entry.SessionGuid == session).ToList();

                long globalExecution = 0;
                long dataCopy = 0;
                long dataOpen = 0;
                long dataRead = 0;
                long dataCreate = 0;
                long dataCompute = 0;
                long dataWrite = 0;

                foreach (var logonDatum in sessionLogonData)
                {
                    globalExecution += logonDatum.GlobalExecution;
                    dataCopy += logonDatum.DataCopy;
                    dataOpen += logonDatum.DataOpen;
                    dataRead += logonDatum.DataRead;
                    dataCreate += logonDatum.DataCreate;
                    dataCompute += logonDatum.DataCompute;
                    dataWrite += logonDatum.DataWrite;
                }

                sessionLogonData.Sort((x, y) => x.SampleTimeStamp.CompareTo(y.SampleTimeStamp));

                // The list cannot be empty, because each session guid was taken from at least one
                // entry.
                var lastEntry = sessionLogonData[sessionLogonData.Count - 1];

                // Rebuilding the timestamp from its year, month, day, hour, minute and second
                // drops sub-second ticks and gives a DateTime of Kind Unspecified. No SampleId is
                // set on the compressed entry.
                var compressedEntry = new LocalUxMonitoringEntry() { SampleTimeStamp = new DateTime(lastEntry.SampleTimeStamp.Year, lastEntry.SampleTimeStamp.Month, lastEntry.SampleTimeStamp.Day).AddHours(lastEntry.SampleTimeStamp.Hour).AddMinutes(lastEntry.SampleTimeStamp.Minute).AddSeconds(lastEntry.SampleTimeStamp.Second), SessionGuid = lastEntry.SessionGuid, SessionId = lastEntry.SessionId, GlobalExecution = globalExecution / sessionLogonData.Count, DataCopy = dataCopy / sessionLogonData.Count, DataOpen = dataOpen / sessionLogonData.Count, DataRead = dataRead / sessionLogonData.Count, DataCreate = dataCreate / sessionLogonData.Count, DataCompute = dataCompute / sessionLogonData.Count, DataWrite = dataWrite / sessionLogonData.Count, UserName = lastEntry.UserName };

                compressedLogonData.Add(compressedEntry);
            }

            return compressedLogonData;
        }

        /// <summary>
        /// Produces one averaged entry per InstanceGuid from an hour's samples. A sample with NaN
        /// in any of the thirteen counters is left out of every average, and the divisor counts
        /// only the samples kept. Example: processor times of 20, NaN and 40 give (20 + 40) / 2 =
        /// 30.
        /// </summary>
        private static IEnumerable<object> AggregateSystemEntries(IEnumerable<object> localData)
        {
            var agents = new HashSet<Guid>();
            var monitoringData = new List<LocalSystemMonitoringEntry>();
            var compressedSystemData = new List<object>();

            foreach (LocalSystemMonitoringEntry entry in localData)
            {
                agents.Add(entry.InstanceGuid);
                monitoringData.Add(entry);
            }

            foreach (var localAgent in agents)
            {
                var agent = localAgent;

                var agentMonitoringData = monitoringData.Where(entry => entry.InstanceGuid == agent).ToList();

                var avgPercentProcessorTime = 0f;
                var avgProcessorQueueLength = 0f;
                var avgAvailableMBytes = 0f;
                var avgPercentCommittedBytesInUse = 0f;
                var avgContextSwitchesPerSecond = 0f;
                var avgFileReadOperationsPerSecond = 0f;
                var avgFileWriteOperationsPerSecond = 0f;
                var avgDiskQueueLength = 0f;
                var avgPageFileUsage = 0f;
                var avgProcessTotalPercentProcessorTime = 0f;
                var avgProcessTotalWorkingSetPrivate = 0f;
                var avgProcessTotalWorkingSet = 0f;
                var avgTotalSessions = 0f;

                var successfulCompression = 0;

                foreach (var systemDatum in agentMonitoringData)
                {
                    if (float.IsNaN(systemDatum.PercentProcessorTime)
                        || float.IsNaN(systemDatum.ProcessorQueueLength)
                        || float.IsNaN(systemDatum.AvailableMBytes)
                        || float.IsNaN(systemDatum.PercentCommittedBytesInUse)
                        || float.IsNaN(systemDatum.ContextSwitchesPerSecond)
                        || float.IsNaN(systemDatum.FileReadOperationsPerSecond)
                        || float.IsNaN(systemDatum.FileWriteOperationsPerSecond)
                        || float.IsNaN(systemDatum.DiskQueueLength)
                        || float.IsNaN(systemDatum.PageFileUsage)
                        || float.IsNaN(systemDatum.ProcessTotalPercentProcessorTime)
                        || float.IsNaN(systemDatum.ProcessTotalWorkingSetPrivate)
                        || float.IsNaN(systemDatum.ProcessTotalWorkingSet)
                        || float.IsNaN(systemDatum.TotalSessions))
                    {
                        continue;
                    }

                    avgPercentProcessorTime += systemDatum.PercentProcessorTime;
                    avgProcessorQueueLength += systemDatum.ProcessorQueueLength;
                    avgAvailableMBytes += systemDatum.AvailableMBytes;
                    avgPercentCommittedBytesInUse += systemDatum.PercentCommittedBytesInUse;
                    avgContextSwitchesPerSecond += systemDatum.ContextSwitchesPerSecond;
                    avgFileReadOperationsPerSecond += systemDatum.FileReadOperationsPerSecond;
                    avgFileWriteOperationsPerSecond += systemDatum.FileWriteOperationsPerSecond;
                    avgDiskQueueLength += systemDatum.DiskQueueLength;
                    avgPageFileUsage += systemDatum.PageFileUsage;
                    avgProcessTotalPercentProcessorTime += systemDatum.ProcessTotalPercentProcessorTime;
                    avgProcessTotalWorkingSetPrivate += systemDatum.ProcessTotalWorkingSetPrivate;
                    avgProcessTotalWorkingSet += systemDatum.ProcessTotalWorkingSet;
                    avgTotalSessions += systemDatum.TotalSessions;

                    successfulCompression++;
                }

                // Float division by the count of samples kept, not by agentMonitoringData.Count.
                avgPercentProcessorTime = avgPercentProcessorTime / successfulCompression;
                avgProcessorQueueLength = avgProcessorQueueLength / successfulCompression;
                avgAvailableMBytes = avgAvailableMBytes / successfulCompression;
                avgPercentCommittedBytesInUse = avgPercentCommittedBytesInUse / successfulCompression;
                avgContextSwitchesPerSecond = avgContextSwitchesPerSecond / successfulCompression;
                avgFileReadOperationsPerSecond = avgFileReadOperationsPerSecond / successfulCompression;
                avgFileWriteOperationsPerSecond = avgFileWriteOperationsPerSecond / successfulCompression;
                avgDiskQueueLength = avgDiskQueueLength / successfulCompression;
                avgPageFileUsage = avgPageFileUsage / successfulCompression;
                avgProcessTotalPercentProcessorTime = avgProcessTotalPercentProcessorTime / successfulCompression;
                avgProcessTotalWorkingSetPrivate = avgProcessTotalWorkingSetPrivate / successfulCompression;
                avgProcessTotalWorkingSet = avgProcessTotalWorkingSet / successfulCompression;
                avgTotalSessions = avgTotalSessions / successfulCompression;

                agentMonitoringData.Sort((x, y) => x.SampleTimeStamp.CompareTo(y.SampleTimeStamp));

                // The guid and timestamp come from the latest sample, whether or not that sample
                // was used in the averages.
                var lastEntry = agentMonitoringData[agentMonitoringData.Count - 1];

                var compressedEntry = new LocalSystemMonitoringEntry() { SampleTimeStamp = new DateTime
                    (lastEntry.SampleTimeStamp.Year, lastEntry.SampleTimeStamp.Month, lastEntry.SampleTimeStamp.Day).AddHours
                        (lastEntry.SampleTimeStamp.Hour).AddMinutes(lastEntry.SampleTimeStamp.Minute).AddSeconds
                        (lastEntry.SampleTimeStamp.Second), InstanceGuid = lastEntry.InstanceGuid, PercentProcessorTime = avgPercentProcessorTime, ProcessorQueueLength = avgProcessorQueueLength, AvailableMBytes = avgAvailableMBytes, PercentCommittedBytesInUse = avgPercentCommittedBytesInUse, ContextSwitchesPerSecond = avgContextSwitchesPerSecond, FileReadOperationsPerSecond = avgFileReadOperationsPerSecond, FileWriteOperationsPerSecond = avgFileWriteOperationsPerSecond, DiskQueueLength = avgDiskQueueLength, PageFileUsage = avgPageFileUsage, ProcessTotalPercentProcessorTime = avgProcessTotalPercentProcessorTime, ProcessTotalWorkingSetPrivate = avgProcessTotalWorkingSetPrivate, ProcessTotalWorkingSet = avgProcessTotalWorkingSet, TotalSessions = avgTotalSessions };

                compressedSystemData.Add(compressedEntry);
            }

            return compressedSystemData;
        }

        /// <summary>
        /// Optimization entries use ActionTimeStamp and the three monitoring types use
        /// SampleTimeStamp; any other object throws.
        /// </summary>
        private static DateTime GetSampleTime(object entry)
        {
            if (entry is LocalSystemMonitoringEntry e) return e.SampleTimeStamp;
            if (entry is LocalProcessMonitoringEntry ee) return ee.SampleTimeStamp;
            if (entry is LocalProcessOptimizationEntry eee) return eee.ActionTimeStamp;
            if (entry is LocalUxMonitoringEntry eeee) return eeee.SampleTimeStamp;

            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Derives a repeatable Guid from the SHA-256 hash of the UTF-8 text entropy + "_" +
        /// sessionId, keeping the first 16 of its 32 bytes. Equal inputs give the same Guid, which
        /// lets UploadUsageReports find the stored report for the same hardware id and day. Empty
        /// input or a hashing error gives Guid.Empty, which the caller skips.
        /// </summary>
        private Guid BuildAggregationGuid(string entropy, string sessionId)
        {
            if (string.IsNullOrEmpty(entropy) ||
                string.IsNullOrEmpty(sessionId))
            {
                return Guid.Empty;
            }

            try
            {
                using (var algorithm = SHA256.Create())
                {
                    return new Guid(algorithm.ComputeHash(Encoding.UTF8.GetBytes(entropy + "_" + sessionId)).Take(16).ToArray());
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), "Failed to create deterministic guid: " + ex.ToString());
                return Guid.Empty;
            }
        }

        private IEnumerable<Tuple<DateTime, DateTime>> FilterOverlappingIntervals(IEnumerable<Tuple<DateTime, DateTime>> list)
        {
            // Passes the intervals straight to NormalizeDateRanges; SumHours adds up whatever it
            // returns.
            return NormalizeDateRanges(list);
        }

        /// <summary>
        /// Adds the length in hours of each interval FilterOverlappingIntervals returns; for
        /// example, 09:00 to 10:15 contributes 1.25.
        /// </summary>
        private float SumHours(IEnumerable<Tuple<DateTime, DateTime>> groups)
        {
            var totalHours = 0f;
            foreach (var group in this.FilterOverlappingIntervals(groups))
            {
                totalHours += (float)group.Item2.Subtract(group.Item1).TotalHours;
            }

            return totalHours;
        }

        /// <summary>
        /// Returns run hours and a set of user names for one process's entries. Names are collected
        /// until the set holds 10. Hours are built per SessionGuid: each InstanceGuid with two or
        /// more samples adds one interval from its earliest to its latest sample, and the session's
        /// intervals go through SumHours. An instance with a single sample adds nothing. An error
        /// resets the hours to 0 but keeps the names.
        /// </summary>
        private (float Item1, HashSet<string> Item2) GetUsageTotals(IEnumerable<LocalProcessMonitoringEntry> appQualifications)
        {
            var executionUserNames = new HashSet<string>();

            foreach (var validationDatum in appQualifications)
            {
                if (executionUserNames.Count >= 10)
                {
                    break;
                }

                executionUserNames.Add(validationDatum.ProcessUserName);
            }

            var totalHours = 0f;

            try
            {
                var anomalousRecords = new List<Tuple<DateTime, DateTime>>();
                foreach (var executionData in appQualifications.GroupBy(a => a.SessionGuid))
                {
                    // The list is reused for each session, so intervals from different sessions
                    // are never passed to the same SumHours call.
                    anomalousRecords.Clear();

                    foreach (var instanceData in executionData.GroupBy(a => a.InstanceGuid))
                    {
                        if (instanceData.Count() > 1)
                        {
                            var ordered = instanceData.OrderByDescending(a => a.SampleTimeStamp);
                            // Sorted newest first, so Last is the earliest sample and First the
                            // latest. Example: samples at 09:00, 09:30 and 10:15 give the interval
                            // 09:00 to 10:15.
                            anomalousRecords.Add(Tuple.Create(ordered.Last().SampleTimeStamp, ordered.First().SampleTimeStamp));
                        }
                    }

                    if (anomalousRecords.Count != 0)
                    {
                        totalHours += this.SumHours(anomalousRecords);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), "Failed to process Totalhours: " + ex.ToString());
                totalHours = 0;
            }

            return (totalHours, executionUserNames);
        }

        /// <summary>
        /// Builds one statistic per process name, matched case-insensitively and produced in name
        /// order. CPU and private working set are averaged over the samples where neither is NaN,
        /// and negative CPU is raised to 0. GetUsageTotals supplies hours and users, and the day's
        /// optimization entries for the same name give taken and skipped counts. Any exception
        /// returns null for the whole day.
        /// </summary>
        private IEnumerable<ProcessMonitoringStatistic> BuildProcessStatistics(IEnumerable<LocalProcessMonitoringEntry> entries, IEnumerable<LocalProcessOptimizationEntry> optEntries)
        {
            var uniqueAppExecNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            var processes = new List<ProcessMonitoringStatistic>();

            var avgCpu = 0f;
            var avgMemory = 0f;

            long samples = 0;

            int actionTaken = 0;
            int actionSkipped = 0;

            try
            {
                foreach (var monitoringEntry in entries)
                {
                    uniqueAppExecNames.Add(monitoringEntry.ProcessName);
                }

                // The set ignores case, so the spelling added first becomes the reported
                // ProcessName.
                foreach (var appName in uniqueAppExecNames.OrderBy(u => u))
                {
                    // The query is deferred and is evaluated again by the loop below, by
                    // GetUsageTotals, by First and by any later enumeration, each time against the
                    // same entries.
                    var specifiedApp = entries.Where(a => string.Compare(a.ProcessName, appName, ignoreCase: true) == 0);

                    foreach (var monitoringEntry in specifiedApp)
                    {
                        if (float.IsNaN(monitoringEntry.CpuUsage) ||
                            float.IsNaN(monitoringEntry.WorkingSetPrivate))
                        {
                            continue;
                        }

                        avgCpu += monitoringEntry.CpuUsage;
                        avgMemory += monitoringEntry.WorkingSetPrivate;
                        samples++;
                    }

                    var performanceData = new ProcessPerformanceData();

                    // With no usable sample, PerformanceData keeps its defaults. Example: CPU
                    // values of 10, NaN and 30 give samples = 2 and CpuUsage = 20; the NaN
                    // sample's memory is skipped too.
                    if (samples != 0)
                    {
                        performanceData.CpuUsage = (avgCpu) / samples;

                        if (performanceData.CpuUsage < 0)
                        {
                            performanceData.CpuUsage = 0;
                        }

                        performanceData.WorkingSetPrivate = avgMemory / samples;
                        performanceData.SampleCount = samples;
                    }

                    var totals = GetUsageTotals(specifiedApp);

                    var totalHours = totals.Item1;
                    var users = totals.Item2;

                    if (optEntries.Count() > 0)
                    {
                        var optSpecifiedApp = optEntries.Where(a => string.Compare(a.ProcessName, appName, ignoreCase: true) == 0);

                        if (optSpecifiedApp.Count() > 0)
                        {
                            // Counts come only from optimization entries of the same day whose
                            // name matches this process, ignoring case.
                            actionTaken = optSpecifiedApp.Count(p => p.ActionTaken);
                            actionSkipped = optSpecifiedApp.Count(p => !p.ActionTaken);
                        }
                    }

                    var optimizationStatus = new Dictionary<string, long>()
                    {
                        {"ActionTaken", actionTaken },
                        {"ActionSkipped", actionSkipped }
                    };

                    var uploadEntry = new ProcessMonitoringStatistic()
                    {
                        ProcessName = appName,
                        ProcessDescription = specifiedApp.First().ProcessDescription,
                        ProcessUserSid = users,
                        TotalHours = totalHours,
                        PerformanceData = performanceData,
                        OptimizationStatus = optimizationStatus
                    };

                    processes.Add(uploadEntry);

                    // The accumulators live outside the loop and are reset here so each process
                    // starts from zero.
                    avgCpu = 0f;
                    avgMemory = 0f;
                    samples = 0;

                    actionTaken = 0;
                    actionSkipped = 0;
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), "Failed to process upload Data: " + ex.ToString());
                return null;
            }

            return processes;
        }

        /// <summary>
        /// Wraps the statistics as a JSON object of the form {"MonitoringData": [...]}. Null input,
        /// or a serialization error, gives null, which is then passed to SetExtendableData as is.
        /// </summary>
        private object BuildReportData(IEnumerable<ProcessMonitoringStatistic> args)
        {
            if (args == null)
            {
                return null;
            }

            try
            {
                var obj = new JProperty("MonitoringData", JToken.FromObject(args));

                var jObject = new JObject(obj);

                return jObject;
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), $"Failed to create upload object: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Reads a row cap from a value under the agents registry key in HKEY_LOCAL_MACHINE, opened
        /// read-only. A missing key or value falls back to 4800, and so does a read or conversion
        /// error, which is also logged as a warning.
        /// </summary>
        private int ReadMaxReportRows()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(VuemValues.VuemRootAgentsRegPath, false))
                {
                    // Validate the registry key
                    if (key != null)
                    {
                        // Get the value for the specified key
                        var registryValue = key.GetValue(FieldSafe.VuemAgentRegDefaultMaxMonitoringEntries);

                        // Validate the registry value
                        if (registryValue != null)
                        {
                            return Convert.ToInt32(registryValue);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddWarning(MiscUtils.GetCodePath(), $"Failed to read max monitoring entries: {ex.Message}");
            }

            return 4800;
        }

        private bool IsNewUser(LocalUserEntry args)
        {
            // Strictly greater: the row whose id equals the stored last id was already uploaded.
            return args.IdUser > lastUserEntryId;
        }

        /// <summary>
        /// Turns stored process monitoring samples into one usage report per day of year and queues
        /// each report through configHelper. When the feature is off, it discards the stored
        /// samples, optimization entries and usage reports instead. In both paths the monitoring
        /// and optimization rows are deleted at the end, so samples are not counted again in a
        /// later cycle.
        /// </summary>
        private void UploadUsageReports()
        {
            if (agentSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $"Creating Usage Data report to push.");
            }

            if (!agentSettings.SystemMonitoring.UsageAndOptReportEnabled)
            {
                if (agentSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), "User Agent Usage Report is disabled.");
                }

                try
                {
                    localDataRepository.DeleteAllLocalProcessMonitoringEntries();
                    localDataRepository.DeleteAllLocalProcessOptimizationEntries();

                    // The returned usage reports are not used, so stored reports are dropped while
                    // the feature is off.
                    localDataRepository.TakeLocalUsageReportEntries();
                }
                catch (Exception ex)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), "Failed to clear all local monitoring entries. " + ex.ToString());
                }

                return;
            }

            try
            {
                var configuration = this.ReadMaxReportRows();

                if (agentSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"Creating Usage Data report... Number of entries to calculate [{configuration}].");
                }

                var entries = localDataRepository.GetLocalProcessMonitoringEntries();

                if (entries.Count == 0)
                {
                    return;
                }

                // Keeps the newest rows up to the cap, ordered by timestamp. Example: with a cap
                // of 4800 and 5000 samples, the 200 oldest are deleted and the list is reread.
                if (entries.Count > configuration)
                {
                    if (agentSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        Logger.AddEvent(MiscUtils.GetCodePath(), $"Purging last entries...we need to have a max of '{configuration}'. We have '{entries.Count}'");
                    }

                    localDataRepository.DeleteLocalProcessMonitoringEntries(entries.OrderByDescending(entry => (entry.SampleTimeStamp)).Skip(configuration));
                    entries = localDataRepository.GetLocalProcessMonitoringEntries();
                }

                var optEntries = localDataRepository.GetLocalProcessOptimizationEntries();

                // Optimization entries are capped the same way, ordered by ActionTimeStamp.
                if (optEntries.Count > configuration)
                {
                    if (agentSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        Logger.AddEvent(MiscUtils.GetCodePath(), $"Purging last optimization entries...we need to have a max of '{configuration}'. We have '{optEntries.Count}'");
                    }

                    localDataRepository.DeleteLocalProcessOptimizationEntries(optEntries.OrderByDescending(entry => (entry.ActionTimeStamp)).Skip(configuration));
                    optEntries = localDataRepository.GetLocalProcessOptimizationEntries();
                }

                var yearDays = new HashSet<int>();

                foreach (var entry in entries)
                {
                    yearDays.Add(entry.SampleTimeStamp.DayOfYear);
                }

                // date is the highest day number present; only that day's report is written back
                // to the local usage report store.
                var date = yearDays.OrderBy(i => i).Last();
                // Reports stored by earlier cycles; one with the same AggregationGuid is merged
                // with the new figures instead of being replaced.
                var uploadList = localDataRepository.TakeLocalUsageReportEntries();
                var report_event_message = (String)"Usage data generated for last 24 hours";

                foreach (var yearDay in yearDays.OrderBy(a => a))
                {
                    var day = yearDay;

                    // Sorted newest first, so First gives the day's latest sample, which becomes
                    // the report time.
                    var specifiedDayEntries = entries.Where(a => a.SampleTimeStamp.DayOfYear == day).OrderByDescending(entry => entry.SampleTimeStamp);

                    if (specifiedDayEntries.Count() == 0)
                    {
                        continue;
                    }

                    var specifiedDayOptEntries = optEntries.Where(a => a.ActionTimeStamp.DayOfYear == day);

                    var aggregatedProcessesForTheDay = this.BuildProcessStatistics(specifiedDayEntries, specifiedDayOptEntries);

                    if (aggregatedProcessesForTheDay == null)
                    {
                        continue;
                    }

                    if (aggregatedProcessesForTheDay.Count() == 0)
                    {
                        continue;
                    }

                    var sampleTimeStamp = specifiedDayEntries.First().SampleTimeStamp;

                    // The hardware id and the digits of the year followed by the day number (day
                    // 45 adds "45" after the year) give the same Guid for the same machine and
                    // day, so a report for that day can be found again.
                    var aggregatedSessionGuid = this.BuildAggregationGuid(agentSettings.RuntimeValues.HardwareId, $"{sampleTimeStamp.Year}{day}");

                    if (aggregatedSessionGuid == Guid.Empty)
                    {
                        continue;
                    }

                    var entry = new AgentReportData();

                    // EventTime is the day's latest sample converted to UTC; OverwriteLastReport
                    // is set on every report built here.
                    entry.EventTime = sampleTimeStamp.ToUniversalTime();
                    entry.EventSeverity = AgentReportEventSeverity.Information;
                    entry.EventType = AgentReportEventType.Information;
                    entry.EventMessage = report_event_message;
                    entry.AggregationGuid = aggregatedSessionGuid;
                    entry.OverwriteLastReport = true;

                    var existingReport = uploadList.Where(report => report.AggregationGuid == aggregatedSessionGuid).FirstOrDefault();

                    if (existingReport != null)
                    {
                        if (agentSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                        {
                            Logger.AddEvent(MiscUtils.GetCodePath(), $"Usage Data Report EXISTED. New Report Detected, using: AggregatedGuid={existingReport.AggregationGuid}; EventTime={existingReport.EventTime}");
                        }

                        // The stored report's JSON is parsed back into statistics and merged with
                        // today's by MergeUsageReportEntries using the combined CPU, memory and
                        // application property.
                        var previousList = ProcessMonitoringStatistic.JsonToProcessMonitoringStatistic(existingReport.ExtendableDataString);

                        var mergedList = ProcessMonitoringStatistic.MergeUsageReportEntries(previousList, aggregatedProcessesForTheDay, UsageReportProperty.CpuMemoryAppCombined, false);

                        entry.SetExtendableData(this.BuildReportData(mergedList));
                    }
                    else
                    {
                        entry.SetExtendableData(this.BuildReportData(aggregatedProcessesForTheDay));
                    }

                    // Every day's report is queued for upload with the UploadSoon schedule,
                    // whether it was merged or new.
                    this.configHelper.AddNewAgentReport(entry, AgentReportUploadSchedule.UploadSoon);

                    if (day == date)
                    {
                        // Only the newest day's report is stored locally, so only it can be
                        // matched by AggregationGuid and merged with samples collected before the
                        // next cycle.
                        localDataRepository.WriteLocalUsageReportEntries(new List<AgentReportData> { entry });
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), "Failed to aggregate Usage Data: " + ex.ToString());
            }
            finally
            {
                try
                {
                    // Runs after both success and failure, including the early return for an empty
                    // sample list; a failed delete is only logged.
                    localDataRepository.DeleteAllLocalProcessMonitoringEntries();
                    localDataRepository.DeleteAllLocalProcessOptimizationEntries();
                }
                catch (Exception ex)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), "Failed to clear all local monitoring entries. " + ex.ToString());
                }
            }
        }

        private bool IsNewProcess(LocalProcessEntry args)
        {
            // Strictly greater, so rows up to and including the stored last process id are not
            // uploaded again.
            return args.IdProcess > lastProcessEntryId;
        }

        #endregion
    }
}
