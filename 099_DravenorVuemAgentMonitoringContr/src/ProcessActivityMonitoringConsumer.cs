/*
 * Turns queued process snapshots into per-process monitoring entries and local database records.
 * ProcessQueuedSample runs once per sample. It keeps only the processes that IsLongRunningProcess
 * accepts and stores them in filteredProcessInfoSnapshot. It then refreshes the per-PID session
 * GUIDs and the MonitoredProcessesEntries held in the shared SystemMonitoringValues, and queues
 * any new process and user catalog records on the local database write queue. Every 120th sample
 * it also queues averaged per-process monitoring records (only when user-centric reporting is
 * enabled), drops entries for processes no longer present, and resets each entry's accumulated
 * data. filteredProcessInfoSnapshot must be assigned before the session, entry and pruning steps
 * run, because they all read it.
 */
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Common.Consts;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Dravenor.Vuem.Agent.Monitoring.Controllers
{
    public partial class ProcessActivityMonitoringConsumer : BaseWorker
    {
        #region Fields
        private readonly SystemMonitoringValues SystemMonitoringValues;
        private readonly IAgentServiceSettings AgentServiceSettings;
        private readonly AgentLocalDatabaseValues AgentLocalDatabaseValues;
        /// <summary>
        /// Counts samples processed since the last report window closed; reaching 120 triggers the
        /// report and pruning, and it is reset to 0 after a report or while monitoring is disabled.
        /// </summary>
        private int SampleCounter;
        /// <summary>
        /// Upper bound on tracked entries, read once from the registry; 0 means no limit, since the
        /// cap check in UpdateProcessEntry is skipped when it is 0.
        /// </summary>
        private int detailedProcessInformationMaximumCount;
        /// <summary>
        /// Snapshot of the current sample after filtering; it stays null until the first enabled
        /// sample is processed.
        /// </summary>
        private List<Dravenor.Utilities.Microsoft.ProcessMgmt.ProcessInfo> filteredProcessInfoSnapshot;
        #endregion Fields

        #region Constructor/Destructor
        /// <summary>
        /// The registry cap is read only here, so a changed registry value takes effect only when a
        /// new instance is created.
        /// </summary>
        public ProcessActivityMonitoringConsumer(ILogger logger, IAgentServiceSettings agentServiceSettings) : base(logger)
        {
            AgentServiceSettings = agentServiceSettings;
            SystemMonitoringValues = AgentServiceSettings.SystemMonitoringValues;
            AgentLocalDatabaseValues = AgentServiceSettings.AgentLocalDatabaseValues;
            SampleCounter = 0;
            detailedProcessInformationMaximumCount = GetProcessDetailedInformationsMaximumCountFromRegistry();
        }
        #endregion Constructor/Destructor

        #region Methods
        protected override void InternalRun(CancellationToken token)
        {
            try
            {
                foreach (var queuedSample in SystemMonitoringValues.ProcessInfoQueue.GetConsumingEnumerable(token))
                {
                    // A cancelled token closes the queue to further adds instead of processing the
                    // sample; cancellation while waiting surfaces as OperationCanceledException
                    // and is swallowed below.
                    if (!token.IsCancellationRequested)  ProcessQueuedSample(queuedSample.Value.GetValueOrDefault());
                    else SystemMonitoringValues.ProcessInfoQueue.CompleteAdding();
                    // Clears the box after use so it no longer holds a reference to the snapshot.
                    queuedSample.Value = null;
                }
            }
            catch (ThreadAbortException) { }
            catch (OperationCanceledException) { }
            catch (Exception mainEx) { Logger.AddException(MiscUtils.GetCodePath(), mainEx.Message); }
        }

        /// <summary>
        /// Entry point for one snapshot: filters it, updates sessions and entries, queues catalog
        /// data, and on every 120th sample emits the report and closes the window; any exception is
        /// logged so the consumer loop keeps running.
        /// </summary>
        protected void ProcessQueuedSample(LocalActivityMonitoringSample queuedSample)
        {

            try
            {
                Boolean userCentricActivityReportEnabled = AgentServiceSettings.SystemMonitoring.UsageAndOptReportEnabled;
                // Intelligent optimization counts only when the general CPU optimization switch
                // and both intelligent switches are all on.
                Boolean intelligentCpuOptimizationEnabled = AgentServiceSettings.CpuManagement.CpuOptimizationEnabled && AgentServiceSettings.CpuManagement.IntelligentCpuOptimizationEnabled && AgentServiceSettings.EnableUserCentricIntelligentOptimization;

                // With both features off, no state is kept: the entries are emptied and the window
                // restarts from 0 when a feature is turned back on; MonitoredSessions is left as
                // it is.
                if (!userCentricActivityReportEnabled && !intelligentCpuOptimizationEnabled)
                {
                    SystemMonitoringValues.MonitoredProcessesEntries.Clear();
                    // Here reset the sample counter
                    ResetSampleCounter();
                    return;
                }

                // Cast the samples from the queue to ProcessInfo objects
                var currentSamples = queuedSample.Value.ToList();
                // Here filter the current samples by removing the user's processes not long-running
                filteredProcessInfoSnapshot = FilterLocalSamples(currentSamples);

                // First increment the sample counter
                SampleCounter++;

                // The first thing is to manage the session activity.
                // So look for new process or processes not running any longer.
                UpdateSessionList();

                // Second save the data into the monitoring entries
                UpdateMonitoringEntries();

                // Simplification of code syntax, implicit casting into List type...
                var processEntries = SystemMonitoringValues.MonitoredProcessesEntries.Values.ToList();

                // Now do the logging of the process and users information.
                WriteDataToLocalDatabase(processEntries);

                // Not enough samples collected yet, exit here...
                if (SampleCounter < 120) return;

                // When only intelligent CPU optimization is on, entries and catalog data are still
                // maintained, but no monitoring records are queued.
                if (userCentricActivityReportEnabled)
                {
                    // Some application are not "user initiated" so filter them.
                    var excludedProcesses = AgentServiceSettings.SystemMonitoring.ExcludedProcessesFromApplicationReports;
                    // Keeps the entries for which IsApplicationToIgnore returns true, meaning
                    // those that passed all of its checks.
                    var filteredProcessList = processEntries.Where(entry => (IsApplicationToIgnore(excludedProcesses, entry))).ToList();

                    // Now write the necessary data to the local database
                    ProcessProcessMonitoringDataToLocalDatabase(filteredProcessList);
                }

                // Finally log the statistics.
                if (AgentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"The count of process entries to save is: {processEntries.Count()}, the current local database max count is: {detailedProcessInformationMaximumCount}");

                // Reset things
                RemoveUnusedMonitoredProcessEntries();
                // Pruning runs before the reset, so only the entries of processes still present
                // have their accumulated data cleared for the next 120-sample window.
                ResetPublicationData();
                ResetSampleCounter();
            }
            catch (ThreadAbortException) { }
            catch (OperationCanceledException) { }
            catch (Exception mainEx) { Logger.AddException(MiscUtils.GetCodePath(), mainEx.Message); }
        }

        /// <summary>
        /// This methods check if an application is initated by user or not.
        /// </summary>
        /// <returns>True in the case the application is user initiated false otherwise.</returns>
        private Boolean IsApplicationToIgnore(List<string> excludedProcesses, MonitoredProcessEntry processEntry)
        {
            // Returns true only when every condition holds: the entry was updated at least once,
            // has more than one sample, has a SID that is not a well-known local one, and has a
            // company not equal to ProcessConst.MicrosoftCompanyName (case-sensitive).
            try
            {
                // Check the validity of the process entry.
                if (processEntry.LastUpdate != DateTime.MinValue && processEntry.SampleCount > 1 && processEntry.DetailedInformations.UserInformations.UserSid != null && !UserSidHelper.IsWellKnownLocalSid(processEntry.DetailedInformations.UserInformations.UserSid)
                   && !string.Equals(processEntry.DetailedInformations.FileInformations.Company, ProcessConst.MicrosoftCompanyName))
                {
                    // Only the name is lowercased and Contains is exact, so excluded names must be
                    // stored in lowercase to match; a null list excludes nothing.
                    if (excludedProcesses == null || !excludedProcesses.Contains(processEntry.Name.ToLower())) return true;
                }
            }
            catch (Exception checkApplicationToIgnoreEx)
            {
                if (AgentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    Logger.AddWarning(MiscUtils.GetCodePath(), "Failed to check if the current process needs to be reported for user centric reporting, error: " + checkApplicationToIgnoreEx.Message);
            }

            // Any exception during the checks, for example a missing nested object, also ends
            // here, so a failing entry is treated as not reportable.
            return false;
        }
        #endregion Methods

        #region SessionList

        /// <summary>
        /// Keeps MonitoredSessions in step with the filtered snapshot. Example: snapshot PIDs {10,
        /// 20} and tracked {20, 30} add 10 with a new Guid, remove 30, and leave 20's Guid
        /// unchanged.
        /// </summary>
        private void UpdateSessionList()
        {

            // Create an empty
            HashSet<Int32> currentProcessSnapshot = new HashSet<Int32>();
            filteredProcessInfoSnapshot.ForEach(process => { currentProcessSnapshot.Add(process.ProcessId); });

            // A copied key list, so the lazy queries below are not affected by the adds and
            // removes made while they enumerate.
            List<Int32> trackedProcessList = SystemMonitoringValues.MonitoredSessions.Keys.ToList();

            // Take the entries that have to be added to the current session Guid list.
            var samplesToAdd = currentProcessSnapshot.Where(currentKey => !trackedProcessList.Any(trackedKey => trackedKey == currentKey));
            foreach (var sampleToAdd in samplesToAdd)
            {
                // TryAdd never replaces an existing PID, so a process keeps the same session Guid
                // for as long as it stays in consecutive snapshots.
                SystemMonitoringValues.MonitoredSessions.TryAdd(sampleToAdd, Guid.NewGuid());
            }

            // Take the entries that have to be removed from the current session Guid list.
            var samplesToRemove = trackedProcessList.Where(trackedKey => !currentProcessSnapshot.Any(currentKey => trackedKey == currentKey));
            foreach (var sampleToRemove in samplesToRemove)
            {
                SystemMonitoringValues.MonitoredSessions.TryRemove(sampleToRemove, out Guid guid);
            }
        }

        #endregion SessionList

        #region CrossSample

        private void ResetSampleCounter()
        {
            SampleCounter = 0;
        }

        private void ResetPublicationData()
        {
            foreach (MonitoredProcessEntry entry in SystemMonitoringValues.MonitoredProcessesEntries.Values)
            {
                entry.Reset();
            }
        }
        #endregion CrossSample

        #region UpdateMonitoredEntriesList

        /// <summary>
        /// Each process is updated in its own try block, so one failing snapshot entry is logged
        /// and does not stop the rest.
        /// </summary>
        private void UpdateMonitoringEntries()
        {
            foreach (Dravenor.Utilities.Microsoft.ProcessMgmt.ProcessInfo currentProcessInfo in filteredProcessInfoSnapshot)
            {
                try
                {
                    UpdateProcessEntry(currentProcessInfo);
                }
                catch (Exception updateSampleEx)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), updateSampleEx.Message);
                }
            }
        }

        /// <summary>
        /// Adds an entry for a PID not yet tracked, or feeds the new sample into the existing
        /// entry.
        /// </summary>
        private void UpdateProcessEntry(Dravenor.Utilities.Microsoft.ProcessMgmt.ProcessInfo processInfo)
        {
            // First we have to check if the sample is already tracked
            MonitoredProcessEntry monitoredProcessEntry = FindMonitoredProcessEntry(processInfo);

            if (monitoredProcessEntry == null)
            {
                // Once the cap is reached, new PIDs are skipped but existing entries still update;
                // entries of exited processes keep counting toward the cap until the next pruning.
                if (detailedProcessInformationMaximumCount != 0 && SystemMonitoringValues.MonitoredProcessesEntries.Count() >= detailedProcessInformationMaximumCount)
                    return;

                var processDetail = CreateDetailedProcessInformations(processInfo);
                var entry = CreateMonitoredProcessEntry(processInfo, processDetail);
                // Entries are keyed by the PID cast to UInt32, while MonitoredSessions uses the
                // Int32 PID.
                SystemMonitoringValues.MonitoredProcessesEntries.TryAdd((UInt32)processInfo.ProcessId, entry);
                return;
            }

            monitoredProcessEntry.UpdateSample(processInfo);
        }

        /// <summary>
        /// Removes entries whose PID is absent from the current filtered snapshot; this runs only
        /// when a report window closes.
        /// </summary>
        private void RemoveUnusedMonitoredProcessEntries()
        {
            // Take the entries that have to be removed from the current process list.
            var itemsToRemove = SystemMonitoringValues.MonitoredProcessesEntries.Keys.ToList().Where(currentKey => filteredProcessInfoSnapshot.Any(value => currentKey == value.ProcessId) == false).ToList();

            foreach (var item in itemsToRemove)
            {
                // Need to ignore output values
                // Remove the entry.
                SystemMonitoringValues.MonitoredProcessesEntries.TryRemove(item, out MonitoredProcessEntry monitoredEntry);
            }
        }

        /// <summary>
        /// Returns the registry value capped at 300 (500 gives 300, 50 gives 50), or 0 when the key
        /// or value is missing or reading fails.
        /// </summary>
        private Int32 GetProcessDetailedInformationsMaximumCountFromRegistry()
        {
            try
            {
                using (var clientKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(VuemValues.VuemRootAgentsRegPath, writable: false))
                {
                    if (clientKey == null) return 0;
                    var value = clientKey.GetValue("ApplicationsDetailedDataMaxCount");
                    return value != null ? Math.Min(300, Convert.ToInt32(value)) : 0;
                }
            }
            catch (Exception getMaximumCountMaxCountEx)
            {
                Logger.AddWarning(MiscUtils.GetCodePath(), "Failed to get application detailed data maximum count, error: " + getMaximumCountMaxCountEx.Message);
            }

            return 0;
        }

        private MonitoredProcessEntry CreateMonitoredProcessEntry(Dravenor.Utilities.Microsoft.ProcessMgmt.ProcessInfo process, ProcessDetails detailedInformations)
        {
            return new MonitoredProcessEntry(process, detailedInformations);
        }

        private ProcessDetails CreateDetailedProcessInformations(Dravenor.Utilities.Microsoft.ProcessMgmt.ProcessInfo process)
        {
            return new ProcessDetails(AgentServiceSettings, process);
        }

        private MonitoredProcessEntry FindMonitoredProcessEntry(Dravenor.Utilities.Microsoft.ProcessMgmt.ProcessInfo process)
        {
            SystemMonitoringValues.MonitoredProcessesEntries.TryGetValue((UInt32)process.ProcessId, out MonitoredProcessEntry currentProcessEntry);
            return currentProcessEntry;
        }
        #endregion UpdateProccessEntries

        #region WriteToLocalDatabase

        /// <summary>
        /// Runs on every sample; the process catalog batch is queued before the user batch.
        /// </summary>
        private void WriteDataToLocalDatabase(List<MonitoredProcessEntry> processList)
        {
            ProcessProcessDataToLocalDatabase(processList);
            ProcessProcessUserMonitoringDataToLocalDatabase(processList);
        }

        #endregion WriteToLocalDatabase

        #region ProcessUserMonitoring

        private void ProcessProcessMonitoringDataToLocalDatabase(List<MonitoredProcessEntry> processList)
        {
            var localProcessMonitoringEntries = ConvertToLocalProcessMonitoringList(processList);
            if (localProcessMonitoringEntries.Count == 0) return;
            // Each non-empty batch goes to the shared write queue as one boxed list; empty batches
            // are not queued.
            AgentLocalDatabaseValues.LocalDatabaseWriteQueue.Add(new StrongBox<object>(localProcessMonitoringEntries));
        }

        private void ProcessProcessUserMonitoringDataToLocalDatabase(List<MonitoredProcessEntry> processList)
        {
            var localUserEntries = ConvertToLocalUserList(processList);
            if (localUserEntries.Count == 0) return;
            AgentLocalDatabaseValues.LocalDatabaseWriteQueue.Add(new StrongBox<object>(localUserEntries));
        }

        private void ProcessProcessDataToLocalDatabase(List<MonitoredProcessEntry> processList)
        {
            var localProcessEntries = ConvertToLocalProcessEntryList(processList);
            if (localProcessEntries.Count == 0) return;
            AgentLocalDatabaseValues.LocalDatabaseWriteQueue.Add(new StrongBox<object>(localProcessEntries));
        }

        /// <summary>
        /// Only entries whose file is signed produce a monitoring record.
        /// </summary>
        private static List<LocalProcessMonitoringEntry> ConvertToLocalProcessMonitoringList(List<MonitoredProcessEntry> processes)
        {
            List<LocalProcessMonitoringEntry> localProcessMonitoringList = new List<LocalProcessMonitoringEntry>();
            processes.Where(processEntry => processEntry.DetailedInformations.FileInformations.IsSigned)
                     .ToList()
                     .ForEach(entry => localProcessMonitoringList.Add(ConvertToLocalProcessMonitoring(entry)));
            return localProcessMonitoringList;
        }

        /// <summary>
        /// Builds one catalog record per distinct executable missing from the repository. Because
        /// the repository check is repeated on every call, an executable is queued again on later
        /// samples while the repository still has no matching record.
        /// </summary>
        private List<LocalProcessEntry> ConvertToLocalProcessEntryList(List<MonitoredProcessEntry> processes)
        {

            // Then we create a distinct first.
            HashSet<Guid> hashSet = new HashSet<Guid>();
            // Entries already in the repository (same name ignoring case and same company) are
            // left out; the Guid set removes duplicate instances.
            processes.Where(ProcessLocalEntryDoesNotExist).ToList().ForEach(item => hashSet.Add(item.Guid));

            List<LocalProcessEntry> convertedList = new List<LocalProcessEntry>();
            List<MonitoredProcessEntry> distinctList = new List<MonitoredProcessEntry>();

            foreach (var key in hashSet)
            {
                MonitoredProcessEntry sample = processes.ToList().FirstOrDefault(s => s.Guid == key);

                // first check the validity of the sample.
                if (sample != null && !ProcessSampleExistInList(distinctList, sample))
                {
                    convertedList.Add(ConvertTo(sample));
                    distinctList.Add(sample);
                }
            }

            // return the distinct converted sample list
            return convertedList;
        }

        /// <summary>
        /// Collects the distinct SIDs of reportable entries that are not yet in the repository's
        /// user entries (compared ignoring case) and wraps each SID as a user entry name.
        /// </summary>
        private List<LocalUserEntry> ConvertToLocalUserList(List<MonitoredProcessEntry> processes)
        {
            HashSet<string> hashSet = new HashSet<string>();
            List<LocalUserEntry> convertedList = new List<LocalUserEntry>();
            processes.Where(process => IsApplicationToIgnore(this.AgentServiceSettings.SystemMonitoring.ExcludedProcessesFromApplicationReports, process)) // First process to ignore
                     .Where(process => ProcessUserEntryDoesNotExist(process)) // Second process if user entry exist
                     .ToList().ForEach(item => hashSet.Add(item.DetailedInformations.UserInformations.UserSid));

            convertedList.AddRange(hashSet.Select(ConvertToLocalUser));
            return convertedList;
        }

        private static LocalProcessEntry ConvertTo(MonitoredProcessEntry process)
        {
            return new LocalProcessEntry
            {
                Name = process.Name,
                FileName = process.DetailedInformations.FileInformations.FileName,
                ProductName = process.DetailedInformations.FileInformations.ProductName,
                Company = process.DetailedInformations.FileInformations.Company,
                Description = process.DetailedInformations.FileInformations.Description,
                ProductVersion = process.DetailedInformations.FileInformations.ProductVersion,
                FileVersion = process.DetailedInformations.FileInformations.FileVersion
            };
        }

        private static LocalUserEntry ConvertToLocalUser(String sid)
        {
            return new LocalUserEntry
            {
                Name = sid
            };
        }

        /// <summary>
        /// Converts the update time to local time and copies the averaged counters, together with
        /// the static file and user fields, into one record.
        /// </summary>
        private static LocalProcessMonitoringEntry ConvertToLocalProcessMonitoring(MonitoredProcessEntry process)
        {
            return new LocalProcessMonitoringEntry
            {
                SampleTimeStamp = process.LastUpdate.ToLocalTime(),
                InstanceGuid = process.Guid,
                SessionGuid = process.DetailedInformations.UserInformations.SessionGuid,
                SessionId = process.DetailedInformations.UserInformations.SessionId,

                // Average data...
                CpuUsage = process.CpuUsageAverage,
                PoolPagedBytes = process.PoolPagedBytesAverage,
                PoolNonpagedBytes = process.PoolNonpagedBytesAverage,
                VirtualBytes = process.VirtualBytesAverage,
                WorkingSet = process.WorkingSetAverage,
                WorkingSetPrivate = process.WorkingSetPrivateAverage,
                PrivateBytes = process.PrivateBytesAverage,
                ReadOperationCount = process.ReadOperationCountAverage,
                WriteOperationCount = process.WriteOperationCountAverage,
                ReadTransferCount = process.ReadTransferCountAverage,
                WriteTransferCount = process.WriteTransferCountAverage,

                // Static data from the process
                ProcessName = process.Name,
                ProcessFileName = process.DetailedInformations.FileInformations.FileName,
                ProcessFileVersion = process.DetailedInformations.FileInformations.FileVersion,
                ProcessUserName = process.DetailedInformations.UserInformations.UserSid
            };
        }

        /// <summary>
        /// Keeps the snapshot processes for which IsLongRunningProcess returns true; everything
        /// downstream sees only these.
        /// </summary>
        private static List<Dravenor.Utilities.Microsoft.ProcessMgmt.ProcessInfo> FilterLocalSamples(IEnumerable<Dravenor.Utilities.Microsoft.ProcessMgmt.ProcessInfo> localSamples)
        {
            return localSamples.Where(sample => IsLongRunningProcess(sample)).ToList();
        }

        private Boolean ProcessUserEntryExists(MonitoredProcessEntry process)
        {
            return AgentServiceSettings.LocalDataRepository.LocalUserEntries.ToList().Any(e => e.Name.Equals(process.DetailedInformations.UserInformations.UserSid, StringComparison.InvariantCultureIgnoreCase));
        }

        private Boolean LocalProcessEntryExists(MonitoredProcessEntry process)
        {
            // The name comparison ignores case, but the company comparison is exact.
            return AgentServiceSettings.LocalDataRepository.LocalProcessEntries.ToList().Any(e => e.Name.Equals(process.Name, StringComparison.InvariantCultureIgnoreCase) && e.Company.Equals(process.DetailedInformations.FileInformations.Company));
        }

        private static bool ProcessSampleExistInList(List<MonitoredProcessEntry> samples, MonitoredProcessEntry entry)
        {
            // File details are compared with FileInformations' own Equals, together with the name
            // ignoring case.
            return samples.ToList().Any(sample => (sample.Name.Equals(entry.Name, StringComparison.InvariantCultureIgnoreCase) && sample.DetailedInformations.FileInformations.Equals(entry.DetailedInformations.FileInformations)));
        }

        private Boolean ProcessLocalEntryDoesNotExist(MonitoredProcessEntry process)
        {
            return !LocalProcessEntryExists(process);
        }

        private Boolean ProcessUserEntryDoesNotExist(MonitoredProcessEntry process)
        {
            return !ProcessUserEntryExists(process);
        }
        #endregion ProcessUserMonitoring
    }
}
