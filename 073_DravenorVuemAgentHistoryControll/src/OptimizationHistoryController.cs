using Dravenor.Agents.Configuration;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Performances_Management;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dravenor.Vuem.Agent.History.Controllers
{
    /// <summary>
    /// Keeps the per-user record of processes held back for high processor use, keyed by user SID
    /// or by the universal SID, and chooses the SQLite store or the task history by the user
    /// centric setting.
    /// </summary>
    public class OptimizationHistoryController
    {
        private readonly ILogger _logger;
        private readonly IAgentServiceSettings _agentServiceSettings;
        private readonly IVuemLocalDataRepository _vuemLocalSqliteDataRepository;

        private readonly AgentLocalDatabaseValues _agentLocalDatabaseValues;
        private readonly CpuOptimizationValues _cpuOptimizationValues;
        private readonly SystemMonitoringValues _systemMonitoringValues;

        private readonly VuemAgentServiceHistoryController _agentServiceHistoryController;

        public OptimizationHistoryController(ILogger logger, IAgentServiceSettings agentServiceSettings)
        {
            // Save local objects
            _logger = logger;
            _agentServiceSettings = agentServiceSettings;

            // Initialize class private members
            _cpuOptimizationValues = _agentServiceSettings.CpuOptimizationValues;
            _systemMonitoringValues = _agentServiceSettings.SystemMonitoringValues;
            _agentLocalDatabaseValues = _agentServiceSettings.AgentLocalDatabaseValues;
            _vuemLocalSqliteDataRepository = _agentServiceSettings.LocalDataRepository;

            // Initialize the task history controller
            _agentServiceHistoryController = new VuemAgentServiceHistoryController(_logger, _agentServiceSettings);
        }

        /// <summary>
        /// Adds nothing when CPU optimization or intelligent optimization is off. TryAdd never
        /// replaces a SID key already present, so entries already in memory win over loaded ones.
        /// </summary>
        public void LoadHistoryData()
        {
            // Check if history data is needed
            if (!_agentServiceSettings.CpuManagement.CpuOptimizationEnabled
                || !_agentServiceSettings.CpuManagement.IntelligentCpuOptimizationEnabled)
            {
                return;
            }

            // Check if user centric optimization is enabled or not
            // If the user centric opt is disabled, only take the service counters
            if (_agentServiceSettings.EnableUserCentricIntelligentOptimization)
            {
                // Load the history from the Sqlite database (user centric data)
                var dataFromDatabase = LoadHistoryDataFromDatabase();
                // Keys here are the ProcessUserName values from the database rows, not SIDs, so
                // they may not match the SID keys used by
                // UpdateProcessOptimizationMemoryCollection.
                foreach (var entry in dataFromDatabase)
                {
                    _agentServiceSettings.CpuOptimizationValues.CpuOptLimitedProcesses
                        .TryAdd(entry.Key, entry.Value);
                }
            }
            else
            {
                // Load the history of optimizations from the hidden task history
                var previouslyAdjustedProcessRecords = LoadHistoryDataFromAgentTaskHistory();

                // The whole flat task history goes under the single universal SID.
                _agentServiceSettings.CpuOptimizationValues.CpuOptLimitedProcesses
                    .TryAdd(Constants.UniversalUserSid, previouslyAdjustedProcessRecords);
            }
        }

        /// <summary>
        /// The target store follows the current user centric setting, so switching the setting
        /// between load and store writes to the other store.
        /// </summary>
        public void StoreHistoryData(Dictionary<string, List<KnownAdjustedProcess>> processesDictionary)
        {
            // Verify if user centric optimization is enabled
            if (_agentServiceSettings.EnableUserCentricIntelligentOptimization)
            {
                // In user centric mode, store into the Sqlite database
                StoreHistoryDataToDatabase(processesDictionary);
            }
            else
            {
                // Otherwise, store into the hidden task history
                StoreHistoryDataToAgentTaskHistory(processesDictionary);
            }
        }

        /// <summary>
        /// Counts one more limitation for the process under its owner, or under the universal SID
        /// when user centric mode is off. A process name seen for the first time starts at a count
        /// of one.
        /// </summary>
        public void UpdateProcessOptimizationMemoryCollection(ProcessData processData)
        {
            // Read information about the process
            var processName = processData.Name;
            var processId = processData.Id;
            // May be null when no monitored entry matches. That is tolerated only outside user
            // centric mode, where it is replaced below.
            var processFileInformation = GetMonitoredProcessEntryFileInformations(processData);

            // Check if user centric intelligent optimization is enabled
            string currentUserSid;
            // Outside user centric mode, entries are matched by name only, so empty file
            // information is enough.
            if (!_agentServiceSettings.EnableUserCentricIntelligentOptimization)
            {
                // Use the values from the universal user
                currentUserSid = Constants.UniversalUserSid;

                // Set fake informations
                processFileInformation = new ProcessFileInformations();
            }
            else
            {
                // Read information about the process owner
                var processUsername = processData.ProcessUserName;
                if (string.IsNullOrEmpty(processUsername))
                {
                    _logger.AddWarning(MiscUtils.GetCodePath(), $"The process user name access was denied for the process \"{processName}\" (process Id: {processId}).");
                    return;
                }

                // Get the Sid of the process owner
                currentUserSid = _agentServiceSettings.RuntimeValues
                    .GetSidFromItemsNamesDictionary(processUsername);
                // The lookup returns the user name unchanged when no SID is known. An equal result
                // means the SID is unresolved, and counting it would key the entry by name.
                if (currentUserSid.Equals(processUsername, StringComparison.InvariantCultureIgnoreCase))
                {
                    _logger.AddWarning(MiscUtils.GetCodePath(),
                        $"The process entry \"{processName}\" (process Id: {processId}) is owned by the user " +
                        $"\"{processUsername}\" which SID couldn't be retrieved.");
                    return;
                }

                // Make sure the process file information is set correctly
                if (processFileInformation == null)
                {
                    _logger.AddWarning(MiscUtils.GetCodePath(), $"The optimization history entry process file information " +
                                                                $"are not set for the process \"{processName}\" (process Id: {processId}).");
                    return;
                }
            }

            // Convert the user SID if needed
            var currentUsername = currentUserSid == Constants.UniversalUserSid
                ? Constants.UniversalUserName
                : _agentServiceSettings.RuntimeValues.GetNameFromItemsNamesDictionary(currentUserSid);

            // Check for user presence in adjustments collection
            if (!_cpuOptimizationValues.CpuOptLimitedProcesses.ContainsKey(currentUserSid))
            {
                // Add a new user entry
                _logger.LogEvent(MiscUtils.GetCodePath(), $"The user \"{currentUsername}\" is not registered for CPU usage limitation. " +
                                                          $"Registering the user with the process \"{processName}\" (process Id: {processId}).",
                    _agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode);

                // Add the entry
                _cpuOptimizationValues.CpuOptLimitedProcesses.TryAdd(currentUserSid, new List<KnownAdjustedProcess>
                {
                    new KnownAdjustedProcess
                    {
                        // The file information is cloned so that later changes to the monitored
                        // entry do not alter the stored history.
                        ProcessName = processName,
                        AdjustementRecord = 1,
                        FileInformations = (ProcessFileInformations) processFileInformation.Clone()
                    }
                });

                // We're good to continue
                return;
            }

            // Retrieve the previously saved entries
            if (!_cpuOptimizationValues.CpuOptLimitedProcesses.TryGetValue(currentUserSid, out var processList))
            {
                // Only logged. The code below carries on with an empty list.
                _logger.AddWarning(MiscUtils.GetCodePath(), $"The user \"{currentUsername}\" is registered for CPU usage limitation " +
                                                            $"but his process list couldn't be retrieved by the process \"{processName}\" (process Id: {processId}).");
            }

            // The process list may be null at this stage, if the user is registered but without
            // any entry to its name in the process list
            processList = processList ?? new List<KnownAdjustedProcess>();

            // Check for current process presence in the list
            if (!processList.Any(p => p.ProcessName == processName))
            {
                // Add a new process entry for the process
                _logger.LogEvent(MiscUtils.GetCodePath(), $"Updating the process entry \"{processName}\" " +
                                                          $"(process Id: {processId}) for the user {currentUsername}.",
                    _agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode);

                // A list that was null is only created here, and TryUpdate below compares it with
                // itself. It therefore never replaces a missing or null value, and the new entry
                // can be lost.
                processList.Add(new KnownAdjustedProcess
                {
                    ProcessName = processName,
                    AdjustementRecord = 1,
                    FileInformations = (ProcessFileInformations) processFileInformation.Clone()
                });

                // Update the adjustments collection
                _cpuOptimizationValues.CpuOptLimitedProcesses.TryUpdate(currentUserSid, processList, processList);

                // Everything is good from here
                return;
            }

            // Retrieve the previous process entry
            var knownAdjustedProcess = !_agentServiceSettings.EnableUserCentricIntelligentOptimization
                ? processList.SingleOrDefault(p => p.ProcessName == processName)
                : processList.FirstOrDefault(p => p.ProcessName == processName
                                                   && (p.FileInformations.Company == string.Empty || p.FileInformations.Company == processFileInformation.Company)
                                                   && (p.FileInformations.Description == string.Empty || p.FileInformations.Description == processFileInformation.Description)
                                                   && p.FileInformations.FileName == processFileInformation.FileName
                                                   && (p.FileInformations.OriginalFileName == string.Empty || p.FileInformations.OriginalFileName == processFileInformation.OriginalFileName)
                                                   && (p.FileInformations.ProductName == string.Empty || p.FileInformations.ProductName == processFileInformation.ProductName));
            // In user centric mode, a name match with different file details finds nothing.
            // Nothing is counted and no new entry is added, because the name already exists.
            // Details that the database does not keep are empty in entries loaded from it, and
            // match any value.
            if (knownAdjustedProcess != null)
            {
                // Update the adjustment record count
                _logger.LogEvent(MiscUtils.GetCodePath(), $"Updating the process entry \"{processName}\" " +
                                                          $"(process Id: {processId}) for the user {currentUsername}.",
                    _agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode);

                // This changes the shared list object in place, so the count takes effect even
                // without the TryUpdate that follows.
                knownAdjustedProcess.AdjustementRecord += 1;
            }

            // Update the adjustments collection
            _cpuOptimizationValues.CpuOptLimitedProcesses.TryUpdate(currentUserSid, processList, processList);
        }

        private MonitoredProcessEntry GetCurrentProcessMonitoringEntry(ProcessData processData)
        {
            // Make sure there is a related customized monitoring entry for the process
            return _systemMonitoringValues.GetRelatedMonitoredProcessEntry(processData);
        }

        private ProcessFileInformations GetMonitoredProcessEntryFileInformations(ProcessData processData)
        {
            // Get the related monitoring entry for the current process
            var monitoredProcessEntry = GetCurrentProcessMonitoringEntry(processData);

            // Return the process file informations
            return monitoredProcessEntry?.DetailedInformations.FileInformations;
        }

        /// <summary>
        /// On failure this only logs, and processOptResults is then whatever GetTaskHistory left in
        /// the out value.
        /// </summary>
        private List<KnownAdjustedProcess> LoadHistoryDataFromAgentTaskHistory()
        {
            _logger.LogEvent(MiscUtils.GetCodePath(),
                $"Load user history from agent task history (universal history mode)",
                _agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode);

            // Try to get the optimization history task entries
            if (!_agentServiceHistoryController.GetTaskHistory(VuemAgentTaskType.ProcessOptimization,
                out List<KnownAdjustedProcess> processOptResults))
            {
                _logger.AddException(MiscUtils.GetCodePath(), "Couldn't get the process optimization task history data");
            }

            // Log the number of retrieved user entries
            _logger.LogEvent(MiscUtils.GetCodePath(),
                $" -> {processOptResults.Count} process entries loaded from the previous task history",
                _agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode);

            // Return the task history entries in the adequate format
            return processOptResults;
        }

        /// <summary>
        /// Reads every stored row, since the range runs from DateTime.MinValue to
        /// DateTime.MaxValue. Any failure is logged and leaves an empty result.
        /// </summary>
        private Dictionary<string, List<KnownAdjustedProcess>> LoadHistoryDataFromDatabase()
        {
            // Set the complete user and processes collections
            var loadedEntries = new List<LocalProcessOptimizationHistoryEntry>();

            try
            {
                _logger.LogEvent(MiscUtils.GetCodePath(),
                    "Load user history from Sqlite database (user centric history mode)",
                    _agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode);

                // Load the local data repository
                _vuemLocalSqliteDataRepository.RefreshLocalProcessOptimizationHistoryEntries(DateTime.MinValue, DateTime.MaxValue);

                // Get the optimization history entries
                loadedEntries = _vuemLocalSqliteDataRepository.LocalProcessOptimizationHistoryEntries.ToList();

                // Log the number of retrieved user entries
                _logger.LogEvent(MiscUtils.GetCodePath(),
                    $" -> {loadedEntries.Count} process entries loaded from the database",
                    _agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode);
            }
            catch (Exception exc)
            {
                // Execution continues with the rows loaded so far, which is an empty list when the
                // read failed.
                _logger.AddException(MiscUtils.GetCodePath(),
                    "Couldn't load the agent history entre from the Sqlite database. The error message following: " + exc.Message);
            }

            // Map the loaded entries to known adjusted processes
            var formattedLocalProcessOptimizationHistoryEntries = loadedEntries
                .GroupBy(t => t.ProcessUserName,
                    t => t,
                    (key, g) => new
                    {
                        Username = key,
                        Processes = g.Select(p => new KnownAdjustedProcess
                        {
                            ProcessName = p.ProcessName,
                            DateTime = p.EntryTimeStamp,
                            AdjustementRecord = p.AdjustmentCount,
                            FileInformations = new ProcessFileInformations
                            {
                                Company = string.Empty,
                                Description = string.Empty,
                                FileName = p.ProcessFileName,
                                OriginalFileName = string.Empty,
                                ProductName = string.Empty,
                                FileVersion = p.ProcessFileVersion
                            }
                        }).ToList()
                    }).ToDictionary(p => p.Username, p => p.Processes);

            // Return
            return formattedLocalProcessOptimizationHistoryEntries;
        }

        /// <summary>
        /// User keys are dropped. All users' entries are joined into one list in dictionary order.
        /// </summary>
        private void StoreHistoryDataToAgentTaskHistory(Dictionary<string, List<KnownAdjustedProcess>> processesDictionary)
        {
            // Flatten the dictionary
            var entriesToFlatten = processesDictionary.ToList();
            var flattenEntries = new List<KnownAdjustedProcess>();
            entriesToFlatten.ForEach(u => { flattenEntries.AddRange(u.Value); });

            // Write the result to the DB
            if (!_agentServiceHistoryController.SetTaskHistory(VuemAgentTaskType.ProcessOptimization, flattenEntries))
            {
                _logger.AddException(MiscUtils.GetCodePath(), "Couldn't set the process optimization task history data");
            }
        }

        /// <summary>
        /// Errors are logged, never thrown, so a failed save leaves no trace for the caller.
        /// </summary>
        private void StoreHistoryDataToDatabase(Dictionary<string, List<KnownAdjustedProcess>> processesDictionary)
        {
            try
            {
                _logger.LogEvent(MiscUtils.GetCodePath(), "Store users process history entries into the database.",
                    _agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode);

                // Flatten the data
                var formattedEntries = new List<LocalProcessOptimizationHistoryEntry>();
                foreach (var userEntry in processesDictionary)
                {
                    // Iterate each user data
                    foreach (var entry in userEntry.Value)
                    {
                        // Convert real user entries into database entries
                        var sqliteProcessEntry = ConvertHistoryEntryToDatabaseEntry(userEntry.Key, entry);
                        // Entries with no file information, or with no matching local user or
                        // process row, are skipped.
                        if (sqliteProcessEntry == null)
                            continue;

                        _logger.LogEvent(MiscUtils.GetCodePath(), $"\t=> Formatting optimizations entries for process \"{sqliteProcessEntry.Value.ProcessName}\" and user \"{_agentServiceSettings.RuntimeValues.GetNameFromItemsNamesDictionary(sqliteProcessEntry.Value.ProcessUserName)}\".",
                            _agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode);

                        // Add to the list
                        formattedEntries.Add(sqliteProcessEntry.Value);
                    }
                }

                // Make sure the saving is desired
                if (formattedEntries.Count == 0)
                {
                    // Nothing is written when no entry converted, so the repository is not called
                    // with an empty list.
                    return;
                }

                // Write the data in the database
                _logger.LogEvent(MiscUtils.GetCodePath(), $"Store {formattedEntries.Count} process history entries into the Sqlite database.",
                    _agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode);
                _vuemLocalSqliteDataRepository.WriteLocalProcessOptimizationHistoryEntries(formattedEntries);
            }
            catch (Exception exc)
            {
                _logger.AddException(MiscUtils.GetCodePath(), $"Failed to store the process history to the Sqlite database. The error message following: {exc.Message}");
            }
        }

        /// <summary>
        /// Returns null when the entry cannot be tied to a stored user and process. The database
        /// ids come from those rows, not from the entry.
        /// </summary>
        private LocalProcessOptimizationHistoryEntry? ConvertHistoryEntryToDatabaseEntry(string currentUserSid, KnownAdjustedProcess entry)
        {
            // Verify if an optimization counter is set
            var usernameString = _agentServiceSettings.RuntimeValues.GetNameFromItemsNamesDictionary(currentUserSid);
            var processNameString = entry.ProcessName;

            if (entry.FileInformations == null)
            {
                _logger.LogEvent(MiscUtils.GetCodePath(), $"No optimization record is defined for process \"{processNameString}\"." +
                                                          "No entry is going to be stored into the database.",
                    _agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode);

                return null;
            }
            _logger.LogEvent(MiscUtils.GetCodePath(), $"Writing history for process \"{processNameString}\", " +
                                                      $"by user \"{usernameString}\" into the database",
                _agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode);

            // Get user and process Ids
            var localUserEntry = _vuemLocalSqliteDataRepository.LocalUserEntries
                .ToList().SingleOrDefault(l => l.Name == currentUserSid);

            // SingleOrDefault throws when two rows share the same name, file name and version. The
            // throw is caught by the caller's handler and aborts the whole store.
            var localProcessEntry = _vuemLocalSqliteDataRepository.LocalProcessEntries.ToList()
                .SingleOrDefault(l => l.Name == entry.ProcessName
                                      && l.FileName == entry.FileInformations.FileName
                                      && l.FileVersion == entry.FileInformations.FileVersion);

            // The entries are value types, so "not found" comes back as default. An id of 0 marks
            // that case.
            if (localUserEntry.IdUser == 0 || localProcessEntry.IdProcess == 0)
            {
                return null;
            }
            return new LocalProcessOptimizationHistoryEntry
            {
                EntryTimeStamp = DateTime.UtcNow,
                IdUser = localUserEntry.IdUser,
                ProcessUserName = localUserEntry.Name,
                IdProcess = localProcessEntry.IdProcess,
                ProcessName = localProcessEntry.Name,
                ProcessFileName = localProcessEntry.FileName,
                ProcessFileVersion = localProcessEntry.FileVersion,
                AdjustmentCount = entry.AdjustementRecord
            };
        }
    }
}
