/*
 * Runs scripts described by executable-task definitions on this machine and reports their results.
 * Two producers put `ExecutableTaskSetting` items on one blocking queue: the parameterless
 * `ProcessingExecutableTask` does it for every stored setting, and the callback overload does it
 * for one on-demand request. `InternalRun` drains the queue on the worker thread. For each item it
 * loads the script bytes into a checksum-keyed cache and verifies them, copies the script into a
 * per-account folder with restricted permissions, and launches the task runner as that service
 * account. It then reads the runner's JSON output and any report file, applies an optional regular
 * expression with context, and uploads a report, keeping history only for scheduled runs.
 * `Initialize` must run before `Instance` is read, because it creates the singleton and resolves
 * the runner path that process launch depends on.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Obrotro.Wem.Common.Data.Agent.Sqlite;
using Obrotro.Wem.JsonUtilities;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Contracts;
using Dravenor.Common.Data.Tasks.Special;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.Report;

namespace Dravenor.Agent.Host.Controllers.Workers
{
    /// <summary>
    /// Serves as both producer and consumer of the task queue: the public
    /// `ProcessingExecutableTask` overloads enqueue, and the `InternalRun` override inherited from
    /// `BaseWorker` dequeues and executes. Static fields hold the single instance and the
    /// file-system paths that every run shares.
    /// </summary>
    public class ExecutableTaskController : BaseWorker, IExecutableTaskHost
    {
        /// <summary>
        /// The queue is unbounded and created with no backing collection, so it is FIFO and
        /// `TryAdd` never waits. Once `CompleteAdding` has been called by `InternalRun` on
        /// cancellation, any later add throws `InvalidOperationException`.
        /// </summary>
        private readonly BlockingCollection<ExecutableTaskSetting> _executableTaskQueue = new BlockingCollection<ExecutableTaskSetting>();
        private readonly IAgentServiceSettings _agentServiceSettings;
        private readonly ConfigurationDataSourcesHelper _dataSourcesHelper;
        /// <summary>
        /// Used only by `SendReportToCloud` to queue agent reports for upload.
        /// </summary>
        private readonly VuemAgentServiceConfigurationHelper _vuemCoWorkersConfigurationHelper;
        /// <summary>
        /// Stores per-task history keyed by the aggregation guid string; written after scheduled
        /// runs by `SetExecutableTaskHistory`.
        /// </summary>
        private readonly VuemAgentServiceHistoryController _vuemAgentServiceHistoryController;

        /// <summary>
        /// Only builds helper objects from the same logger and settings; folder creation and
        /// runner-path resolution happen in `Initialize`, not here.
        /// </summary>
        public ExecutableTaskController(ILogger logger, IAgentServiceSettings agentServiceSettings) : base(logger)
        {
            _agentServiceSettings = agentServiceSettings;
            _dataSourcesHelper = new ConfigurationDataSourcesHelper(logger);
            _vuemCoWorkersConfigurationHelper = new VuemAgentServiceConfigurationHelper(logger, agentServiceSettings);
            _vuemAgentServiceHistoryController = new VuemAgentServiceHistoryController(Logger, agentServiceSettings);
        }

        /// <summary>
        /// Marked volatile so the unlocked read in `Initialize` and `Instance` sees a fully
        /// constructed object once another thread has published it.
        /// </summary>
        private static volatile ExecutableTaskController _instance = null;
        private static object _lockInstance = new object();
        /// <summary>
        /// The directory of the executing assembly, taken from its `CodeBase` URI converted to a
        /// local path; the script cache lives beneath it.
        /// </summary>
        private static readonly string _agentExePath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
        /// <summary>
        /// Root of the script cache; each script is stored as
        /// `&lt;root&gt;/&lt;checksum&gt;/&lt;checksum&gt;`, so identical content shared by several
        /// tasks is cached once.
        /// </summary>
        private static readonly string _cachedScriptFolderPath = Path.Combine(_agentExePath, ExecutableTaskConstants.CACHED_SCRIPT_FOLDER_NAME);
        /// <summary>
        /// Null until `Initialize` runs; `StartProcessAs` passes it to process creation, so tasks
        /// cannot launch before initialization.
        /// </summary>
        private static string _executableTaskRunnerPath;
        /// <summary>
        /// Guards the double-checked creation in `Initialize`.
        /// </summary>
        private static object _localLock = new object();

        /// <summary>
        /// Executable task controller is a singleton class
        /// </summary>
        public static ExecutableTaskController Instance
        {
            // Returns null until `Initialize` has been called at least once.
            get { return _instance; }
        }

        /// <summary>
        /// Idempotent: only the first call constructs the instance. Later calls, even with
        /// different logger or settings arguments, keep the first instance and only ensure the
        /// cache folder exists.
        /// </summary>
        public static void Initialize(ILogger logger, IAgentServiceSettings serviceSettings)
        {
            // The outer check skips the lock after the first successful call; the inner check
            // inside the lock stops a second construction when two threads pass the outer check
            // together.
            if (_instance == null)
            {
                lock (_localLock)
                {
                    if (_instance == null)
                    {
                        _instance = new ExecutableTaskController(logger, serviceSettings);
                        // The runner executable is expected beside the agent: the path joins the
                        // agent's own directory with just the file name of the assembly that
                        // defines the runner's `Options` type.
                        _executableTaskRunnerPath = Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath), Path.GetFileName(typeof(Obrotro.Wem.AgentUtility.ExecutableTask.Options).Assembly.Location));
                    }
                }
            }

            // Runs on every call, outside the lock; `CreateDirectory` does nothing when the folder
            // already exists, so a race here is harmless.
            if (!Directory.Exists(_cachedScriptFolderPath))
            {
                Directory.CreateDirectory(_cachedScriptFolderPath);
            }
        }

        /// <summary>
        /// Exposes the queue itself, not a copy, so external code can add to or consume from the
        /// same collection the worker drains.
        /// </summary>
        public BlockingCollection<ExecutableTaskSetting> TaskSettingQueue
        {
            get { return this._executableTaskQueue; }
        }

        /// <summary>
        /// Check if task is enabled
        /// Not only the task itself needs to be enabled
        /// The feature toggle so that the controller can be disabled silently
        /// </summary>
        private bool IsFeatureEnabled()
        {
            try
            {
                // Any exception while reading the nested global configuration, such as a missing
                // section, is treated as the feature being off.
                bool featureEnabled = _agentServiceSettings.ExecutableTaskGlobalConfiguration.ExecutableTaskFeatureToggleEnabled;

                Logger.AddEvent(MiscUtils.GetCodePath(), $"GetAgentExecutableTask (global setting): configuration feature enabled = {featureEnabled}");

                return featureEnabled;
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), "GetAgentExecutableTask (global setting) exception:" + ex.Message);

                return false;
            }
        }

        #region DiffBetweenDates

        /// <summary>
        /// Subtracts raw tick counts without regard to `DateTimeKind`, so both values should share
        /// a kind; the result is negative when `endTime` is earlier. Example: 08:00 to 10:30 gives
        /// 2.5.
        /// </summary>
        public double DiffHours(DateTime startTime, DateTime endTime)
        {
            TimeSpan diffResult = new TimeSpan(endTime.Ticks - startTime.Ticks);
            return diffResult.TotalHours;
        }

        /// <summary>
        /// Generate guid for specific task and site with sha256 hash method
        /// </summary>
        private Guid GetGuidByCoS(string cos, string hardwareId)
        {
            try
            {
                // get hash result from the string
                using (SHA256 sha256 = SHA256.Create())
                {
                    // Keeps the first 16 of the 32 SHA-256 bytes as the Guid, so the result is
                    // deterministic: the same definition guid and hardware id always give the same
                    // value. This lets repeated runs of one task on one machine share an
                    // aggregation id. Example: inputs "abc" and "H1" hash the UTF-8 text "abc-H1".
                    return new Guid(sha256.ComputeHash(Encoding.UTF8.GetBytes(cos + "-" + hardwareId)).Take(16).ToArray());
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), $"GetGuidByCoS exception, cos={cos}, hardwareId={hardwareId}, message={ex.Message}");

                return new Guid();
            }
        }

        #endregion

        /// <summary>
        /// Enqueue executable task to the user session queue, then the user session agent would process and execute the task accordingly
        /// </summary>
        private void ProcessingExecutableTaskQueue(ExecutableTaskSetting executableTaskSetting)
        {
            // Enqueue only; execution happens later on the worker thread in `InternalRun`, in
            // arrival order.
            Logger.AddEvent(MiscUtils.GetCodePath(), $"Queue the executable task: Site: {executableTaskSetting.IdSite}, Task: {executableTaskSetting.IdExecutableTask}");

            // add the task to the queue
            TaskSettingQueue.TryAdd(executableTaskSetting);
        }

        /// <summary>
        /// Re-pulls task settings and definitions from the broker, but only when connectivity is
        /// Online and the cache is not forced; in every other state it does nothing. Failures are
        /// logged and swallowed, so callers simply re-read the repository afterwards and treat a
        /// second miss as final.
        /// </summary>
        private void RefreshExecutableTaskDefinitonSetting()
        {
            try
            {
                // Created unconditionally but only configured and opened inside the online branch.
                AgentBrokerClient client = new AgentBrokerClient(Logger);

                if ((_agentServiceSettings.RuntimeValues.ConnectivityState == ConnectivityState.Online) && (!_agentServiceSettings.ServiceAdvancedOptions.UseCacheEvenIfOnline))
                {
                    //Create bond to corresponding AgentHub(broker) SVC
                    client.ServiceName = _agentServiceSettings.BrokerSvcName;
                    client.ServicePort = _agentServiceSettings.BrokerSvcPort;
                    client.Open();

                    //Initialize the WEM Service DataRepository based on broker or cache
                    _agentServiceSettings.InitializeDataRepository(client);

                    if (this._agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        Logger.AddEvent(MiscUtils.GetCodePath(), $"Get executable task data via agent service data repository, broker connection type:{client.ServiceCredentialsType}...");
                    }

                    // The refresh is skipped when `Open` did not leave the client connected, but
                    // the repository connection is still closed below.
                    if (client.IsOpened)
                    {
                        _agentServiceSettings.DataRepository.RefreshExecutableTaskSettingsAndDefinitions();
                    }

                    // Reached only when nothing above threw; on an exception the catch below logs
                    // it and the connection is not closed here.
                    _agentServiceSettings.DataRepository.CloseDataRepositoryConnection();
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        /// <summary>
        /// On-demand entry point. It parses the request's local parameters, resolves the definition
        /// (refreshing once on a miss), builds a setting marked as manual, and enqueues it. It
        /// returns false with a message when the definition id is absent, the definition cannot be
        /// found, or any step throws. It returns true once the item is queued, and also when the
        /// feature toggle is off.
        /// </summary>
        public bool ProcessingExecutableTask(out string message, ExecutableTaskTask executableTask)
        {
            if (IsFeatureEnabled())
            {
                try
                {
                    // `LocalParameter` must hold a JSON object serialized as a string; the keys
                    // read below are the `AGENT_CALLBACK_*` constants.
                    Dictionary<string, object> localParameter = JsonHelper.Deserialize<Dictionary<string, object>>(executableTask.LocalParameter as string);
                    if (!localParameter.ContainsKey(ExecutableTaskConstants.AGENT_CALLBACK_TASK_DEFINITION_ID))
                    {
                        message = "No metadata provided";
                        return false;
                    }

                    // `Convert.ToInt64` accepts a boxed number or numeric text; anything else
                    // throws and ends in the catch below with `ex.Message` as the result.
                    long scriptId = Convert.ToInt64(localParameter[ExecutableTaskConstants.AGENT_CALLBACK_TASK_DEFINITION_ID]);

                    List<ExecutableTask> ets = _agentServiceSettings.DataRepository.ExecutableTaskDefinition.ToList();
                    ExecutableTask minimumScript = ets.FirstOrDefault(i => i.IdExecutableTask == scriptId);
                    // A miss is detected by comparison with the type's default value; the
                    // repository is refreshed once and the lookup repeated before giving up.
                    if (minimumScript.Equals(default(ExecutableTask)))
                    {
                        RefreshExecutableTaskDefinitonSetting();

                        minimumScript = _agentServiceSettings.DataRepository.ExecutableTaskDefinition.ToList().FirstOrDefault(i => i.IdExecutableTask == scriptId);
                        if (minimumScript.Equals(default(ExecutableTask)))
                        {
                            message = string.Format("Cannot find corresponsding script for id: {0}", scriptId);
                            return false;
                        }
                    }

                    List<string> highlightPatterns = new List<string>();
                    if (localParameter.ContainsKey(ExecutableTaskConstants.AGENT_CALLBACK_TASK_HIGHLIGHT_PATTERN))
                    {
                        // The pattern value is converted through a dynamic `ToObject` call, so it
                        // must arrive as a deserializer token that supports `ToObject`, such as a
                        // JSON array. Any other shape throws and is reported through the catch
                        // below.
                        highlightPatterns = ((dynamic)localParameter[ExecutableTaskConstants.AGENT_CALLBACK_TASK_HIGHLIGHT_PATTERN]).ToObject<List<string>>();
                    }

                    // `IdSite` -1 marks an on-demand run: `InternalRun` treats it as a manual
                    // task, and `SendReportToCloud` skips history for it. When absent from the
                    // request, need-report defaults to "True" and verify-signature to "False".
                    // `InternalRun` reads both with `bool.Parse`, so any value supplied must be
                    // "True" or "False" in any letter case. The highlight patterns are joined into
                    // one string.
                    ExecutableTaskSetting editableExecuctableTask = new ExecutableTaskSetting()
                    {
                        IdExecutableTask = scriptId,
                        IdSite = -1, //cos 
                        ExecutableTaskName = minimumScript.Name,
                        Items = new List<ExecutableTaskSettingItem>()
                        {
                            new ExecutableTaskSettingItem()
                            {
                                Name = ExecutableTaskConstants.TASK_SETTING_TOKEN_SCHEDULE_TASK_NEED_REPORT,
                                Setting = localParameter.ContainsKey(ExecutableTaskConstants.AGENT_CALLBACK_TASK_NEED_REPORT) ? localParameter[ExecutableTaskConstants.AGENT_CALLBACK_TASK_NEED_REPORT].ToString() : bool.TrueString,
                            },
                            new ExecutableTaskSettingItem()
                            {
                                Name = ExecutableTaskConstants.TASK_SETTING_TOKEN_SCHEDULE_TASK_NEED_VERIFY_SIGNATURE,
                                Setting = localParameter.ContainsKey(ExecutableTaskConstants.AGENT_CALLBACK_TASK_VERIFY_SIGNATURE) ? localParameter[ExecutableTaskConstants.AGENT_CALLBACK_TASK_VERIFY_SIGNATURE].ToString() : bool.FalseString,
                            },
                            new ExecutableTaskSettingItem()
                            {
                                Name = ExecutableTaskConstants.TASK_SETTING_TOKEN_SCHEDULE_TASK_REPORT_HIGHLIGHT_PATTERN,
                                Setting = string.Join(",", highlightPatterns.Select(q => q))
                            }
                        }
                    };

                    // The expression setting is optional; without it `ProceedRegexOperation` logs
                    // and returns no regex result.
                    if (localParameter.ContainsKey(ExecutableTaskConstants.AGENT_CALLBACK_TASK_EXPRESSION))
                    {
                        editableExecuctableTask.Items.Add(new ExecutableTaskSettingItem()
                        {
                            Name = ExecutableTaskConstants.TASK_SETTING_TOKEN_SCHEDULE_TASK_EXPRESSION,
                            Setting = localParameter[ExecutableTaskConstants.AGENT_CALLBACK_TASK_EXPRESSION].ToString()
                        });
                    }

                    // Success below means only that the task was queued; its outcome is reported
                    // separately by `InternalRun`.
                    ProcessingExecutableTaskQueue(editableExecuctableTask);
                }
                catch (Exception ex)
                {
                    message = ex.Message;
                    return false;
                }

                message = "Processing completed, check status from Console's Action Manager";
                return true;
            }

            // With the feature off nothing is queued, yet the call still reports success with this
            // message.
            message = "Feature toggle was off on VUEM cloud controller (Could be fixed in later version)";
            return true;
        }

        /// <summary>
        /// Scheduled entry point. It enqueues every stored task setting whose definition can be
        /// resolved, refreshing the repository on a miss, and silently does nothing when the
        /// feature toggle is off. Settings enqueued here keep their real `IdSite`, so their runs
        /// are recorded in history.
        /// </summary>
        public void ProcessingExecutableTask()
        {
            if (IsFeatureEnabled())
            {
                List<ExecutableTask> ets = _agentServiceSettings.DataRepository.ExecutableTaskDefinition.ToList();
                // The lambda's `return` skips only the current setting; the remaining settings are
                // still processed.
                _agentServiceSettings.DataRepository.ExecutableTaskSetting.ToList().ForEach(taskSetting =>
                {
                    ExecutableTask task = ets.FirstOrDefault(p => p.IdExecutableTask == taskSetting.IdExecutableTask);
                    // A miss triggers a refresh, and the second lookup below searches the ets
                    // list re-read after that refresh.
                    if (task.Equals(default(ExecutableTask)))
                    {
                        // The refresh can run once per setting with a missing definition, so
                        // several unknown ids cause several broker round trips.
                        RefreshExecutableTaskDefinitonSetting();

                        ets = _agentServiceSettings.DataRepository.ExecutableTaskDefinition.ToList();
                        task = ets.FirstOrDefault(i => i.IdExecutableTask == taskSetting.IdExecutableTask);
                        if (task.Equals(default(ExecutableTask)))
                        {
                            Logger.AddEvent(MiscUtils.GetCodePath(), $"Cannot find corresponsding task: {taskSetting.ExecutableTaskName} SID: {taskSetting.IdSite} TID: {taskSetting.IdExecutableTask}");
                            return;
                        }
                    }

                    ProcessingExecutableTaskQueue(taskSetting);
                });
            }
        }

        /// <summary>
        /// Only logs; the download's success is decided by the boolean returned from
        /// `StartDownload`, not by this handler.
        /// </summary>
        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $"Download failed from web, reason: {e.Error.Message}, try to retrieve from cloud cache server...");
                return;
            }

            Logger.AddEvent(MiscUtils.GetCodePath(), $"Download succeeded from web, use the raw script...");
        }

        /// <summary>
        /// Builds one agent report from a result item and queues it for normal-schedule upload.
        /// Every report is flagged to overwrite the previous one for the same aggregation guid, the
        /// deterministic value from `GetGuidByCoS`.
        /// </summary>
        private void SendReportToCloud(ExecutableTaskResultItem item)
        {
            AgentReportData rData = new AgentReportData();

            rData.EventTime = DateTime.UtcNow;
            rData.EventType = item.eventType;
            rData.AggregationGuid = item.AggregationGuid;
            rData.SetExtendableData(item);
            rData.OverwriteLastReport = true;
            rData.EventResult = item.ResultCode;
            rData.EventSeverity = item.EventSeverity;

            // Only an `errorCode` of exactly 0 yields the success text; every other code,
            // including download failures, yields the failure text.
            if (item.errorCode == 0)
            {
                rData.EventMessage = $"Executable task named {item.taskDefinitionName} runs on machine {Environment.MachineName} succeeded!";
            }
            else
            {
                rData.EventMessage = $"Executable task named {item.taskDefinitionName} runs on machine {Environment.MachineName} failed, check informaiton log for more details";
            }

            _vuemCoWorkersConfigurationHelper.AddNewAgentReport(rData, AgentReportUploadSchedule.Normal);

            // History is written only for scheduled runs; manual runs (`IdSite` -1) are reported
            // but never recorded.
            if (!item.isManualTask)
            {
                SetExecutableTaskHistory(new ExecutableTaskHistoryItem()
                {
                    AggregationGuid = item.AggregationGuid,
                    taskDoneTime = item.taskDoneTime
                });
            }
        }

        /// <summary>
        /// Best-effort delete for temporary files: null is skipped (for example when
        /// `GetTempFileName` threw before assigning), and any delete error is ignored.
        /// </summary>
        private void DeleteFileGracefully(string path)
        {
            if (path != null)
            {
                try
                {
                    File.Delete(path);
                }
                catch
                {
                    // don't care
                }
            }
        }

        /// <summary>
        /// Download the script
        /// </summary>
        private bool DownloadFile(
            ExecutableTaskOptionItem hasReportItem,
            ExecutableTask minimumScript,
            ExecutableTaskSetting setting,
            AgentReportEventType AgentReportEventType,
            bool currentCos,
            Guid aggregationGuid,
            string scriptDownloadDirectory,
            string scriptDownloadFilePath
        )
        {
            // Obtains the script bytes from one of two sources, verifies them against the
            // definition's checksum, and writes them to the cache path. A download link is used
            // only for predefined tasks; otherwise the content comes through the broker. On every
            // failure it reports or logs and returns false, and `InternalRun` then skips the task.
            // Only bytes that passed a checksum check reach the write at the end.
            byte[] cachedData = new byte[0];

            // Both conditions are required: a non-empty link alone does not choose the web source
            // when the task is not predefined.
            if (!string.IsNullOrEmpty(hasReportItem.downloadLink) && hasReportItem.predefined)
            {
                string tmpPath = null;

                try
                {
                    // A fresh temp file receives the download; the `finally` below removes it
                    // whether the download succeeded, failed verification, or threw.
                    tmpPath = Path.GetTempFileName();

                    FileDownloader client = new FileDownloader(Logger)
                    {
                        Url = hasReportItem.downloadLink,
                        PathToSave = tmpPath,
                        Timeout = 300
                    };

                    // No progress handler is passed; the completion handler only logs, and the
                    // return value alone drives the failure branch.
                    bool operationResult = client.StartDownload(null, new AsyncCompletedEventHandler(client_DownloadFileCompleted));

                    // failed to get file
                    if (!operationResult)
                    {
                        SendReportToCloud(new ExecutableTaskResultItem()
                        {
                            errorCode = ExecutableTaskErrorCode.DownloadFailed,
                            errorMessage = "Download failed",
                            taskDoneTime = DateTime.UtcNow,
                            hardWareId = _agentServiceSettings.RuntimeValues.HardwareId,
                            taskDefinitionId = minimumScript.IdExecutableTask,
                            taskDefinitionName = minimumScript.Name,
                            highlightPattern = ExtractHightlightPattern(setting),
                            eventType = AgentReportEventType,
                            EventSeverity = AgentReportEventSeverity.Error,
                            isManualTask = currentCos,
                            AggregationGuid = aggregationGuid
                        });

                        //log a warning to remimd user script download failed
                        Logger.AddWarning(MiscUtils.GetCodePath(), string.Format("Executable task named {0} from site {1} id {2} can not be downloaded, skip this task...", setting.ExecutableTaskName, setting.IdSite, setting.IdExecutableTask));
                        return false;
                    }

                    cachedData = File.ReadAllBytes(tmpPath);

                    // The downloaded bytes must hash to the definition's checksum string under an
                    // exact, case-sensitive comparison; a mismatch is reported as a download
                    // failure and nothing is cached.
                    if (!ExecutableTaskConstants.GetCheckSum(cachedData).Equals(minimumScript.CheckSum))
                    {
                        SendReportToCloud(new ExecutableTaskResultItem()
                        {
                            errorCode = ExecutableTaskErrorCode.DownloadFailed,
                            errorMessage = "Download failed due to verification issue",
                            taskDoneTime = DateTime.UtcNow,
                            hardWareId = _agentServiceSettings.RuntimeValues.HardwareId,
                            taskDefinitionId = minimumScript.IdExecutableTask,
                            taskDefinitionName = minimumScript.Name,
                            highlightPattern = ExtractHightlightPattern(setting),
                            eventType = AgentReportEventType,
                            EventSeverity = AgentReportEventSeverity.Error,
                            isManualTask = currentCos,
                            AggregationGuid = aggregationGuid
                        });

                        //log a warning to remimd user script verification failed
                        Logger.AddWarning(MiscUtils.GetCodePath(), string.Format("Executable task named {0} from site {1} id {2} has different hash with corresponding definition, skip this task...", setting.ExecutableTaskName, setting.IdSite, setting.IdExecutableTask));
                        return false;
                    }
                }
                finally
                {
                    // delete the tmp file
                    DeleteFileGracefully(tmpPath);
                }
            }
            else
            {
                // Each read of `DataRepository` opens a new connection, so it is read once here
                // and closed in the `finally` below. If the cache is not ready or the site id is
                // below 1, the getter throws here, outside the try, and the exception reaches the
                // per-item catch in `InternalRun`.
                IAgentBrokerHostDataProvider dataRepository = DataRepository;
                // Null means the broker check or open failed while online, or the cache database
                // failed to open while offline.
                if (dataRepository != null)
                {
                    try
                    {
                        // Only the broker source can supply script content; a cache provider leads
                        // to the failure branch below.
                        if (dataRepository is AgentBrokerClient)
                        {
                            Logger.AddEvent(MiscUtils.GetCodePath(), $"GetExecutableTaskDefinitionById via agent broker host");

                            // The definition content arrives Base64-encoded and is decoded to raw
                            // bytes before hashing.
                            cachedData = ExecutableTaskConstants.DecodeBase64Bytes(dataRepository.GetExecutableTaskDefinitionById(minimumScript.IdExecutableTask).Content);

                            if (!ExecutableTaskConstants.GetCheckSum(cachedData).Equals(minimumScript.CheckSum))
                            {
                                //report executable task result to cloud
                                SendReportToCloud(new ExecutableTaskResultItem()
                                {
                                    errorCode = ExecutableTaskErrorCode.DownloadFailed,
                                    errorMessage = $"Download ET from local DB failed, signature miss match, refresh ET definition manually",
                                    taskDoneTime = DateTime.UtcNow,
                                    hardWareId = _agentServiceSettings.RuntimeValues.HardwareId,
                                    taskDefinitionId = minimumScript.IdExecutableTask,
                                    taskDefinitionName = minimumScript.Name,
                                    highlightPattern = ExtractHightlightPattern(setting),
                                    eventType = AgentReportEventType,
                                    EventSeverity = AgentReportEventSeverity.Error,
                                    isManualTask = currentCos,
                                    AggregationGuid = aggregationGuid
                                });

                                //log a warning to remimd user script verification failed
                                Logger.AddWarning(MiscUtils.GetCodePath(), string.Format("Executable task named {0} from site {1} id {2} has different hash with corresponding definition, skip this task...", setting.ExecutableTaskName, setting.IdSite, setting.IdExecutableTask));
                                return false;
                            }
                        }
                        else
                        {
                            Logger.AddEvent(MiscUtils.GetCodePath(), $"Download executable task {setting.ExecutableTaskName} via agent cache db failed from both web and cloud, skip this task...");
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                        return false;
                    }
                    finally
                    {
                        // Runs for every outcome of the try, including the early returns, so the
                        // connection opened by `DataRepository` is always released.
                        CloseDataConnection(dataRepository);
                    }
                }
                else
                {
                    Logger.AddWarning(MiscUtils.GetCodePath(), $"No data repository available to get executable task {setting.ExecutableTaskName}, skip this task...");
                    return false;
                }
            }

            // create new directory
            if (!Directory.Exists(scriptDownloadDirectory))
            {
                // The checksum-named subfolder is created on first use.
                Directory.CreateDirectory(scriptDownloadDirectory);
            }

            // Overwrites any existing cache file; `InternalRun` has already deleted a file that
            // failed verification.
            File.WriteAllBytes(scriptDownloadFilePath, cachedData);

            return true;
        }

        private List<string> ExtractHightlightPattern(ExecutableTaskSetting setting)
        {
            // `First` throws `InvalidOperationException` when no highlight-pattern item exists.
            // Settings built by the callback path always include one; for stored settings the
            // exception is caught per item in `InternalRun`.
            return setting.Items.First(i => i.Name == ExecutableTaskConstants.TASK_SETTING_TOKEN_SCHEDULE_TASK_REPORT_HIGHLIGHT_PATTERN).Setting.Split(':').Select(i => i).ToList();
        }

        /// <summary>
        /// A null expression counts as valid. The later read of its properties in
        /// `ProceedRegexOperation` then throws inside that method's try, which logs a warning and
        /// returns no regex result.
        /// </summary>
        private static bool CheckIfValidExpression(ExecutableTaskExpressionItem expression)
        {
            if (expression != null)
            {
                try
                {
                    // Constructed only as a syntax check: an invalid pattern throws
                    // `ArgumentException` and the expression is rejected. The options used for
                    // real matching are not applied here.
                    new Regex(expression.value);
                }
                catch (Exception)
                {
                    return false;
                }

                // The context line count must lie inside the inclusive range given by the two
                // constants; values outside it reject the whole expression.
                if (expression.contextLineNumber < ExecutableTaskConstants.TASK_MATCH_RESULT_CONTEXT_LINES_MIN || expression.contextLineNumber > ExecutableTaskConstants.TASK_MATCH_RESULT_CONTEXT_LINES_MAN)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Matches the regex against all lines joined with newlines and builds one context item per
        /// match: which line the match ends on and a text snippet around it. The snippet is bounded
        /// by `EXPRESSION_MATCH_CONTEXT_MAX_LENGTH`. A hit line at or above that limit is trimmed
        /// around the match itself. A shorter line is returned whole, with up to
        /// `contextLineBeforeAndAfter` neighbouring lines on each side, trimmed to the remaining
        /// budget.
        /// </summary>
        private void ProceedRegexInfoWithinContext(Regex regex, List<string> data, int contextLineBeforeAndAfter, string origin, out MatchCollection matches, out List<ExecutableTaskExpressionResultContextItem> contexts)
        {
            string concatenatedResult = string.Join(Environment.NewLine, data);
            matches = regex.Matches(concatenatedResult);
            contexts = new List<ExecutableTaskExpressionResultContextItem>();

            // Length of the separator used in the join (2 on Windows for CR LF); it is needed to
            // map positions in the joined text back to lines.
            int originalLength = Environment.NewLine.Length;
            foreach (Match item in matches)
            {
                // Exclusive end position of the match in the joined text; the match is assigned to
                // the line containing its end.
                int endPos = item.Length + item.Index;

                int aggregatedLinesLength = 0;
                int lineNumber = 0;

                foreach (string oneLine in data)
                {
                    if (aggregatedLinesLength + oneLine.Length + originalLength >= endPos)
                    {
                        break;
                    }

                    aggregatedLinesLength += oneLine.Length + originalLength;
                    lineNumber++;
                }

                // The hit line's length decides between single-line trimming and multi-line
                // context.
                int hitedLength = data[lineNumber].Length;

                List<string> contextLines = new List<string>();
                if (hitedLength >= ExecutableTaskConstants.EXPRESSION_MATCH_CONTEXT_MAX_LENGTH)
                {
                    string line = data[lineNumber];

                    // Half of the budget left after the matched text goes to each side. Example:
                    // if the limit were 100 and the match 10 characters long, each side would get
                    // 45.
                    int maxLengthExcludingRegexLength = (ExecutableTaskConstants.EXPRESSION_MATCH_CONTEXT_MAX_LENGTH - item.Value.Length) / 2;
                    // Position of the match inside its line. Continuing the earlier example, 6 - 5
                    // = 1.
                    int matchOffsetPos = item.Index - aggregatedLinesLength;

                    string leftPart = string.Empty;
                    // Takes at most the per-side budget immediately before the match, or
                    // everything before it when the match sits closer to the line start.
                    if (matchOffsetPos > maxLengthExcludingRegexLength)
                    {
                        leftPart = line.Substring(matchOffsetPos - maxLengthExcludingRegexLength, maxLengthExcludingRegexLength);
                    }
                    else
                    {
                        leftPart = line.Substring(0, matchOffsetPos);
                    }

                    string rightPart = string.Empty;
                    // Holds the number of characters after the match on the line; at most the
                    // per-side budget of them is kept.
                    int leftPosition = line.Length - matchOffsetPos - item.Value.Length;
                    if (leftPosition > maxLengthExcludingRegexLength)
                    {
                        rightPart = line.Substring(matchOffsetPos + item.Value.Length, maxLengthExcludingRegexLength);
                    }
                    else
                    {
                        rightPart = line.Substring(matchOffsetPos + item.Value.Length, leftPosition);
                    }

                    // A single snippet line: left part, matched text, right part.
                    contextLines.Add(leftPart + item.Value + rightPart);
                }
                else
                {
                    //sticker all above and below lines between contextLineBeforeAndAfter if "contextLineBeforeAndAfter" enables
                    int startLineNumberInContext = 0, beginStickerTemper = 0, endStickerTemper = 0, endLineNumberInContext = 0;
                    int maxLenghtExcludingMatchedLengthRatio = (ExecutableTaskConstants.EXPRESSION_MATCH_CONTEXT_MAX_LENGTH - hitedLength) / 2;

                    int topContext = 0;
                    int bottomContext = 0;

                    // Walks outward one line at a time in both directions. A side stops once its
                    // accumulated length reaches its budget; the line that crosses the budget is
                    // remembered as the edge and marked for trimming.
                    for (int i = 1; i <= contextLineBeforeAndAfter; i++)
                    {
                        int left = lineNumber - i;
                        int right = lineNumber + i;

                        if (left >= 0 && topContext < maxLenghtExcludingMatchedLengthRatio)
                        {
                            string lineAbove = data[left];
                            if (topContext + lineAbove.Length > maxLenghtExcludingMatchedLengthRatio)
                            {
                                // Records how many characters of the crossing line still fit; that
                                // many are later taken from its end. Example: budget 35, nothing
                                // taken yet, a 50-character line above: 35 characters of it are
                                // kept, the ones nearest the hit.
                                beginStickerTemper = maxLenghtExcludingMatchedLengthRatio - topContext;
                            }

                            startLineNumberInContext = left;
                            topContext += lineAbove.Length;
                        }
                        else if (topContext < maxLenghtExcludingMatchedLengthRatio)
                        {
                            startLineNumberInContext = 0;
                        }

                        if (right < data.Count && bottomContext < maxLenghtExcludingMatchedLengthRatio)
                        {
                            string lineBelow = data[right];
                            if (bottomContext + lineBelow.Length > maxLenghtExcludingMatchedLengthRatio)
                            {
                                // Records how many characters of the crossing line below still
                                // fit; that many are later taken from its start.
                                endStickerTemper = maxLenghtExcludingMatchedLengthRatio - bottomContext;
                            }

                            endLineNumberInContext = right;
                            bottomContext += lineBelow.Length;
                        }
                        else if (bottomContext < maxLenghtExcludingMatchedLengthRatio)
                        {
                            // Ran past the last line while still under budget, so the context ends
                            // at the final line.
                            endLineNumberInContext = data.Count - 1;
                        }
                    }

                    // adjust the context if exceeding maximum length
                    for (int i = startLineNumberInContext; i <= endLineNumberInContext; i++)
                    {
                        // The edge lines are trimmed so that the parts nearest the hit line
                        // survive: the top edge keeps its tail and the bottom edge keeps its head.
                        // Every line between them is copied whole.
                        if (i == startLineNumberInContext && beginStickerTemper != 0)
                        {
                            contextLines.Add(data[i].Substring(data[i].Length - beginStickerTemper, beginStickerTemper));
                        }
                        else if (i == endLineNumberInContext && endStickerTemper != 0)
                        {
                            contextLines.Add(data[i].Substring(0, endStickerTemper));
                        }
                        else
                        {
                            contextLines.Add(data[i]);
                        }
                    }
                }

                // `lineNumber` is stored 1-based for display; `matchIndex` stays an offset in the
                // joined text, and `origin` tags whether the match came from console output or the
                // report file.
                contexts.Add(new ExecutableTaskExpressionResultContextItem() { matchIndex = item.Index, origin = origin, value = contextLines, lineNumber = lineNumber + 1 });
            }
        }

        /// <summary>
        /// Proceed regex operation
        /// </summary>
        private void ProceedRegexOperation(ExecutableTaskSetting setting, List<string> consoleContexts, List<string> rawReport, out ExecutableTaskExpressionResultItem ete)
        {
            // Null signals "no expression result"; the caller sends the report with a null regex
            // in that case. This happens when the setting is absent, invalid, or any step throws.
            ete = null;
            ExecutableTaskSettingItem item = setting.Items.FirstOrDefault(i => i.Name == ExecutableTaskConstants.TASK_SETTING_TOKEN_SCHEDULE_TASK_EXPRESSION);
            if (item == null)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $"No Expresion found in metadata with key: {ExecutableTaskConstants.TASK_SETTING_TOKEN_SCHEDULE_TASK_EXPRESSION}, return default search result");
                return;
            }

            try
            {
                // The expression setting is JSON describing the pattern, its flags and the context
                // line count.
                ExecutableTaskExpressionItem expression = JsonHelper.Deserialize<ExecutableTaskExpressionItem>(item.Setting.ToString());
                bool isValidExpression = CheckIfValidExpression(expression);

                if (!isValidExpression)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), "Invalid Expresion found in metadata, return default search result");
                    return;
                }

                Logger.AddEvent(MiscUtils.GetCodePath(), $"Trying to match Expresion, includes: {item.Setting.ToString()}");

                // Each run builds and compiles a new `Regex`; the three flags from the expression
                // are OR-ed onto `Compiled`.
                RegexOptions regexOptions = RegexOptions.Compiled;
                if (expression.ignoreCase)
                {
                    regexOptions = regexOptions | RegexOptions.IgnoreCase;
                }

                if (expression.multiline)
                {
                    regexOptions = regexOptions | RegexOptions.Multiline;
                }

                if (expression.explicitCapture)
                {
                    regexOptions = regexOptions | RegexOptions.ExplicitCapture;
                }

                // The match timeout is in seconds. `Matches` is evaluated lazily while
                // `ProceedRegexInfoWithinContext` enumerates it, so a `RegexMatchTimeoutException`
                // surfaces inside this try and ends in the warning below.
                Regex compiledRegex = new Regex(expression.value, regexOptions, TimeSpan.FromSeconds(ExecutableTaskConstants.EXPRESSION_MATCH_TIMEOUT));

                // The same compiled regex is applied separately to console lines and report lines,
                // so line numbers and offsets are relative to each source.
                ProceedRegexInfoWithinContext(compiledRegex, consoleContexts, expression.contextLineNumber, ExecutableTaskConstants.EXPRESSION_MATCH_CONTEXT_ORIGIN_CONSOLE, out MatchCollection consoleMatches, out List<ExecutableTaskExpressionResultContextItem> consoleRegexContexts);
                ProceedRegexInfoWithinContext(compiledRegex, rawReport, expression.contextLineNumber, ExecutableTaskConstants.EXPRESSION_MATCH_CONTEXT_ORIGIN_FILE, out MatchCollection fileMatches, out List<ExecutableTaskExpressionResultContextItem> fileRegexContexts);

                // Console contexts come first, followed by report-file contexts; the two
                // `MatchCollection`s stay separate in the result.
                consoleRegexContexts.AddRange(fileRegexContexts);
                ete = new ExecutableTaskExpressionResultItem()
                {
                    expression = expression,
                    fileMatches = fileMatches,
                    consoleMatches = consoleMatches,
                    contexts = consoleRegexContexts
                };
            }
            catch (Exception ex)
            {
                Logger.AddWarning(MiscUtils.GetCodePath(), $"Error occured when try to match expression, reason: {ex.Message}. return default setting...");
            }
        }

        /// <summary>
        /// The InternalRun method runs in a different thread.
        /// </summary>
        protected override void InternalRun(CancellationToken token)
        {
            // Runs on the worker thread for the life of the worker. Each dequeued setting goes
            // through a fixed order: resolve the definition, ensure a verified cached script,
            // prepare a per-account folder, launch the runner, read output, match the expression,
            // report, and clean up. Any failure in one item is logged and the loop moves on to the
            // next.
            Logger.AddEvent(MiscUtils.GetCodePath(), $"Start processing executable tasks...");

            try
            {
                // Blocks until an item arrives. When the token is cancelled, the enumeration
                // throws `OperationCanceledException`, which the outer catch absorbs to end the
                // method.
                foreach (ExecutableTaskSetting setting in TaskSettingQueue.GetConsumingEnumerable(token))
                {
                    try
                    {
                        if (token.IsCancellationRequested)
                        {
                            // If cancellation is seen after an item was taken, that item is
                            // dropped and the queue is closed to further adds.
                            TaskSettingQueue.CompleteAdding();
                        }
                        else
                        {
                            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            {
                                Logger.AddEvent(MiscUtils.GetCodePath(), $"Trying to process executable task, site: {setting.IdSite}, task: {setting.IdExecutableTask}");
                            }

                            // Unlike the enqueue paths, no refresh is attempted here; a definition
                            // missing at run time just skips the item.
                            List<ExecutableTask> ets = _agentServiceSettings.DataRepository.ExecutableTaskDefinition.ToList();
                            ExecutableTask minimumScript = ets.FirstOrDefault(p => p.IdExecutableTask == setting.IdExecutableTask);
                            if (minimumScript.Equals(default(ExecutableTask)))
                            {
                                Logger.AddWarning(MiscUtils.GetCodePath(), $"Could not find task definition for: {setting.ExecutableTaskName} SID: {setting.IdSite} TID: {setting.IdExecutableTask}, stop processing...");
                                continue;
                            }

                            // -1 is the site id the on-demand path assigns, so true here means a
                            // manual run.
                            bool currentCos = (setting.IdSite == -1);

                            // The health-check definition gets its own event type, which later
                            // skips expression matching and maps a nonzero script result to a
                            // warning.
                            AgentReportEventType AgentReportEventType = minimumScript.Guid.Equals(ExecutableTaskConstants.CLOUD_HEALTH_CHECK_TASK_DEFINITION.Guid) ? AgentReportEventType.ExecutableTaskNetwork : AgentReportEventType.ExecutableTask;
                            // Deterministic per definition and machine, so every run of the same
                            // task on this machine carries the same aggregation guid for report
                            // overwrite and history.
                            Guid aggregationGuid = GetGuidByCoS(minimumScript.Guid.ToString(), _agentServiceSettings.RuntimeValues.HardwareId);

                            // The definition's `Option` JSON drives the rest of the run: download
                            // link, run-as level, script type, work folder, report file and line
                            // limit.
                            ExecutableTaskOptionItem hasReportItem = JsonHelper.Deserialize<ExecutableTaskOptionItem>(minimumScript.Option);
                            Logger.AddEvent(MiscUtils.GetCodePath(), $"Task meta data: {JsonHelper.Serialize(hasReportItem, false)}");

                            // working path
                            string scriptCachePath = Path.Combine(_cachedScriptFolderPath, minimumScript.CheckSum);
                            // Cache layout is `<cache root>/<checksum>/<checksum>`; the first path
                            // is the folder `DownloadFile` creates.
                            string cachedScriptPath = Path.Combine(_cachedScriptFolderPath, minimumScript.CheckSum, minimumScript.CheckSum);

                            //check out if script exists and valid
                            bool skipDownload = File.Exists(cachedScriptPath);
                            bool checkSum = true;

                            // A cached file is re-hashed on every run; content that no longer
                            // matches is deleted and fetched again.
                            if (skipDownload && !ExecutableTaskConstants.GetCheckSum(File.ReadAllBytes(cachedScriptPath)).Equals(minimumScript.CheckSum))
                            {
                                checkSum = false;
                                File.Delete(cachedScriptPath);
                            }
                            // After the delete above, the file no longer exists, so a mismatch and
                            // a missing file both lead to a download; a failed download skips the
                            // task.
                            if (!File.Exists(cachedScriptPath) || !checkSum)
                            {
                                if (!DownloadFile(hasReportItem, minimumScript, setting, AgentReportEventType, currentCos, aggregationGuid, scriptCachePath, cachedScriptPath))
                                {
                                    continue;
                                }
                            }

                            // `bool.Parse` accepts only "True" or "False" (any case); other text
                            // throws and is caught per item.
                            bool needVerfiySignature = bool.Parse(setting.Items.First(i => i.Name == ExecutableTaskConstants.TASK_SETTING_TOKEN_SCHEDULE_TASK_NEED_VERIFY_SIGNATURE).Setting);
                            // Signature verification is forced on for LocalSystem runs, regardless
                            // of the setting.
                            if (hasReportItem.runAs == RunAsPermissionLevel.LocalSystem && !needVerfiySignature)
                            {
                                Logger.AddEvent(MiscUtils.GetCodePath(), $"Must need verify signature for LocalSystem, does not allow you to skip it!!!");
                                needVerfiySignature = true;
                            }

                            // generate permission level
                            string currentRunAsAccountName = GetAccountNameByRunAs(hasReportItem.runAs);
                            // An unknown level, or a failed SID translation, yields an empty name
                            // and skips the task.
                            if (string.IsNullOrEmpty(currentRunAsAccountName))
                            {
                                Logger.AddEvent(MiscUtils.GetCodePath(), $"Found unknown run as permission level: {hasReportItem.runAs}, skip this task...");
                                continue;
                            }

                            // get the unique directory using checksum
                            string scriptFileFinalFolder = Path.Combine(ExecutableTaskConstants.SCRIPT_FILE_FINAL_FOLDER, minimumScript.CheckSum); // the big (parent) folder

                            // get unique script folder for delete
                            string scriptFolder = Path.Combine(scriptFileFinalFolder, ExecutableTaskConstants.reallyScriptFolders[hasReportItem.runAs]);

                            // generate script file path (could be vbs/bat/cmd/ps1)
                            string scriptFile = Path.Combine(scriptFolder, minimumScript.CheckSum + ExecutableTaskConstants.scriptExtension[hasReportItem.scriptType]);

                            // delete all other files and directory
                            if (Directory.Exists(scriptFolder))
                            {
                                // The per-account folder is wiped and recreated so it holds only
                                // this run's files; `File.Copy` below would throw if the target
                                // file already existed.
                                Directory.Delete(scriptFolder, true);
                            }

                            // create new directory
                            Directory.CreateDirectory(scriptFolder);

                            // prepare script file
                            File.Copy(cachedScriptPath, scriptFile);

                            // try to limit generate new script folder permission
                            if (!ACLUtils.LimitDirectoryAndChildrenPermission(scriptFolder, currentRunAsAccountName))
                            {
                                // Permission limiting must succeed before launch; on failure the
                                // task is skipped without running.
                                Logger.AddEvent(MiscUtils.GetCodePath(), $"Trying to set script folder or child any files to Read&Execute & List Content for {currentRunAsAccountName}, failed, path: {scriptFolder}, stop processing...");
                                continue;
                            }

                            // The runner is expected to write its JSON result to this file beside
                            // the script; `StartProcessAs` reads it after the process ends.
                            string cmdOutputPath = Path.Combine(scriptFolder, (minimumScript.CheckSum + ExecutableTaskConstants.TASK_RUNNER_RESULT_FILE_EXTENSION));

                            //execute script with powershell, vbs and bat and return result
                            int exitCode = StartProcessAs(
                                string.IsNullOrEmpty(hasReportItem.workFolder) ? scriptFolder : hasReportItem.workFolder, // working folder somehow equals to cache folder
                                minimumScript.CheckSum,
                                hasReportItem.scriptType,
                                needVerfiySignature,
                                currentRunAsAccountName,
                                cmdOutputPath,
                                out string jsonOutput
                            );

                            // process the result
                            if (exitCode == 0)
                            {
                                // Exit code 0 here is the runner's, meaning it produced a result;
                                // the script's own result code is read from the JSON below.
                                bool needToReadReport = bool.Parse(setting.Items.First(i => i.Name == ExecutableTaskConstants.TASK_SETTING_TOKEN_SCHEDULE_TASK_NEED_REPORT).Setting);

                                List<string> rawReport = new List<string>();
                                List<string> consoleContexts = new List<string>();

                                if (hasReportItem.hasReport && needToReadReport)
                                {
                                    // `reportLocation` is combined with the script folder, so a
                                    // relative value is resolved there, while an absolute value
                                    // replaces the folder entirely.
                                    string reportFile = Path.Combine(scriptFolder, hasReportItem.reportLocation);
                                    if (File.Exists(reportFile))
                                    {
                                        // A report file that is missing leaves the list empty
                                        // rather than failing the run.
                                        rawReport = File.ReadLines(reportFile, Encoding.UTF8).ToList();
                                    }
                                }

                                // read cmd output
                                consoleContexts = JsonHelper.GetSimpleJsonProperty<List<string>>(jsonOutput, ExecutableTaskConstants.TASK_RUNNER_RESULT_ATTR).Select(i => i).ToList();

                                Logger.AddEvent(MiscUtils.GetCodePath(), $"All task has execeutued finally, start creating or overwriting report and send to cloud...");

                                AgentReportEventSeverity severity = AgentReportEventSeverity.Informational;
                                // The script's own result code from the runner's JSON, distinct
                                // from the process exit code checked above.
                                int resultCode = JsonHelper.GetSimpleJsonProperty<int>(jsonOutput, ExecutableTaskConstants.TASK_RUNNER_EXIT_CODE_ATTR);

                                ExecutableTaskExpressionResultItem regex = null;

                                // do not proceed report line filter for health check
                                if (AgentReportEventType != AgentReportEventType.ExecutableTaskNetwork)
                                {
                                    // proceed result report data to DOS if it exists else proceed result report data to console output
                                    ProceedRegexOperation(setting, consoleContexts, rawReport, out regex);
                                }
                                else
                                {
                                    // Only for health checks does a nonzero script result lower
                                    // the severity to Warning; other tasks stay Informational.
                                    if (resultCode != 0)
                                    {
                                        severity = AgentReportEventSeverity.Warning;
                                    }
                                }

                                // A `reportLineLimit` of 0 means "use the default limit"; both
                                // console output and report lines are cut to the first N lines.
                                SendReportToCloud(new ExecutableTaskResultItem()
                                {
                                    errorCode = ExecutableTaskErrorCode.None,
                                    errorMessage = "Finish executing tasks",
                                    output = consoleContexts.Take(hasReportItem.reportLineLimit != 0 ? hasReportItem.reportLineLimit : ExecutableTaskConstants.DEFAULT_MAX_RESULT_LINE).ToList(),
                                    report = rawReport.Take(hasReportItem.reportLineLimit != 0 ? hasReportItem.reportLineLimit : ExecutableTaskConstants.DEFAULT_MAX_RESULT_LINE).ToList(),
                                    taskDoneTime = DateTime.UtcNow,
                                    hardWareId = _agentServiceSettings.RuntimeValues.HardwareId,
                                    taskDefinitionId = minimumScript.IdExecutableTask,
                                    taskDefinitionName = minimumScript.Name,
                                    highlightPattern = ExtractHightlightPattern(setting),
                                    ResultCode = resultCode,
                                    eventType = AgentReportEventType,
                                    EventSeverity = severity,
                                    isManualTask = currentCos,
                                    AggregationGuid = aggregationGuid,
                                    regex = regex
                                });
                            }
                            else
                            {
                                Logger.AddEvent(MiscUtils.GetCodePath(), $"Cannot run script caused by exception");
                                Logger.AddEvent(MiscUtils.GetCodePath(), $"Read finding from cache dir is: {jsonOutput}");

                                // An exit code of -100 means the JSON output carries the error
                                // text as is; for other codes the error attribute is extracted
                                // from the JSON.
                                SendReportToCloud(new ExecutableTaskResultItem()
                                {
                                    errorCode = ExecutableTaskErrorCode.DownloadFailed,
                                    errorMessage = (exitCode == -100) ? jsonOutput : JsonHelper.GetSimpleJsonProperty<string>(jsonOutput, ExecutableTaskConstants.TASK_RUNNER_ERROR_ATTR),
                                    taskDoneTime = DateTime.UtcNow,
                                    hardWareId = _agentServiceSettings.RuntimeValues.HardwareId,
                                    taskDefinitionId = minimumScript.IdExecutableTask,
                                    taskDefinitionName = minimumScript.Name,
                                    highlightPattern = ExtractHightlightPattern(setting),
                                    eventType = AgentReportEventType,
                                    ResultCode = exitCode,
                                    EventSeverity = AgentReportEventSeverity.Error,
                                    isManualTask = currentCos,
                                    AggregationGuid = aggregationGuid
                                });

                                // In debug mode only this message is logged; the cleanup condition
                                // below is what actually keeps the files.
                                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                                {
                                    Logger.AddEvent(MiscUtils.GetCodePath(), $"Do not trying to delete script cause running into debug mode");
                                }
                            }

                            // Removes the whole checksum folder, covering every run-as subfolder,
                            // after success and failure alike. The checksum-keyed cache under the
                            // agent folder is untouched, so the next run avoids a download.
                            if (!_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode && Directory.Exists(scriptFileFinalFolder))
                            {
                                // success and fail all delete files and directories to save disk space
                                Directory.Delete(scriptFileFinalFolder, true);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The per-item catch keeps the loop alive, so one bad task does not stop
                        // later ones.
                        Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Resolves account names from well-known SIDs instead of fixed strings, so the names match
        /// the system's language. Any level not listed, or a translation failure, returns an empty
        /// string, which callers treat as "cannot run".
        /// </summary>
        public static string GetAccountNameByRunAs(RunAsPermissionLevel runAs)
        {
            try
            {
                switch (runAs)
                {
                    case RunAsPermissionLevel.LocalService:
                        return new SecurityIdentifier(WellKnownSidType.LocalServiceSid, null).Translate(typeof(NTAccount)).Value;
                    case RunAsPermissionLevel.NetworkService:
                        return new SecurityIdentifier(WellKnownSidType.NetworkServiceSid, null).Translate(typeof(NTAccount)).Value;
                    case RunAsPermissionLevel.LocalSystem:
                        return new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null).Translate(typeof(NTAccount)).Value;
                    default:
                        return string.Empty;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Arguments passed to the task runner, which splits its command line on spaces: the values
        /// go unquoted, and the work folder is Base64-encoded so spaces in the path survive.
        /// </summary>
        public static string GetTaskRunnerCommandLine(string workFolder, string checkSum, string scriptType, bool verifySignature)
        {
            // Example: work folder "C:\a b", checksum "X", type "ps1", verify true gives
            // "--checkSum X --workFolder <Base64 of C:\a b> --type ps1 --signature 1".
            List<string> argumentTokens = new List<string>
            {
                "--checkSum",
                checkSum,
                "--workFolder",
                ExecutableTaskConstants.EncodeBase64(workFolder),
                "--type",
                scriptType,
                "--signature",
                (verifySignature ? 1 : 0).ToString(),
            };
            return string.Join(" ", argumentTokens);
        }

        /// <summary>
        /// Launches the task runner under the account named by `queryToken`, passing the command
        /// line built from the task values. It waits a bounded time, then returns the process exit
        /// code and the runner's JSON result, or a fixed failure text when no result file exists.
        /// </summary>
        private int StartProcessAs(
            string workFolder,
            string checkSum,
            string scriptType,
            bool verifySignature,
            string queryToken, 
            string cmdOutputPath,
            out string jsonOutput
        )
        {
            string commandLine = GetTaskRunnerCommandLine(workFolder, checkSum, scriptType, verifySignature);

            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $"use commandLine: {commandLine}");
            }

            // trying to start process
            ProcessInformation procInfo = default(ProcessInformation);
            // If process creation fails, no wait happens and -1 is returned with the fixed failure
            // text as output.
            if (!ProcessUtilities.CreateProcessAs(_executableTaskRunnerPath, commandLine, queryToken, ref procInfo))
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "WeStartProcessAs denied this request since run as account not allowed to query");
                jsonOutput = ExecutableTaskConstants.TASK_FIND_FAILED_OR_TIMEOUT;
                return -1;
            }

            // catch the exit code
            uint ExitCode = 0;
            // Waits at most 180000 ms (180 seconds), then reads whatever exit code the process
            // has; the wait's outcome is not inspected.
            if (procInfo.hProcess != IntPtr.Zero)
            {
                // wait up to 180 secs for the script to finish its works
                ProcessUtilities.WaitForSingleObject(procInfo.hProcess, 180000);
                ProcessUtilities.GetExitCodeProcess(procInfo.hProcess, ref ExitCode);
            }

            // Both handles are closed on every path that reaches here.
            ProcessUtilities.CloseHandle(procInfo.hProcess);
            ProcessUtilities.CloseHandle(procInfo.hThread);

            // The result file's absence, for example after a runner crash or timeout, yields the
            // same fixed text as a failed launch.
            if (File.Exists(cmdOutputPath))
            {
                jsonOutput = File.ReadAllText(cmdOutputPath);
            }
            else
            {
                jsonOutput = ExecutableTaskConstants.TASK_FIND_FAILED_OR_TIMEOUT;
            }

            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $"Process with exit code: {(int)ExitCode}");
                Logger.AddEvent(MiscUtils.GetCodePath(), $"Generated result: {jsonOutput}");
            }

            // The unsigned exit code is cast to int, so values above `int.MaxValue` become
            // negative.
            return (int)ExitCode;
        }

        /// <summary>
        /// History is keyed by the aggregation guid's string form, so each new run of the same task
        /// on this machine replaces the previous entry; a failed write is only logged.
        /// </summary>
        private void SetExecutableTaskHistory(ExecutableTaskHistoryItem targetTaskHistory)
        {
            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $"SetExecutableTaskHistory for guid: {targetTaskHistory.AggregationGuid}");
            }

            if (!_vuemAgentServiceHistoryController.SetTaskHistory(VuemAgentTaskType.ExecutableTask, targetTaskHistory.AggregationGuid.ToString(), targetTaskHistory))
            {
                Logger.AddException(MiscUtils.GetCodePath(), $"SetExecutableTaskHistory failed for guid: {targetTaskHistory.AggregationGuid}");
            }
        }

        /// <summary>
        /// Looks up history by the key passed in and returns the history controller's success flag
        /// unchanged.
        /// </summary>
        private bool GetExecutableTaskHistory(string targetCheckSum, out ExecutableTaskHistoryItem targetTaskHistory)
        {
            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $"GetExecutableTaskHistory for cos: {targetCheckSum}");
            }

            return _vuemAgentServiceHistoryController.GetTaskHistory(VuemAgentTaskType.ExecutableTask, targetCheckSum, out targetTaskHistory);
        }

        public void CloseDataConnection(IAgentBrokerHostDataProvider client)
        {
            // Closes either provider type and leaves any other type untouched; a null argument
            // matches neither pattern and is ignored.
            if (client is AgentBrokerClient agentBrokerClient)
            {
                agentBrokerClient.Close();
            }

            if (client is AgentCacheDataProvider agentCacheDataProvider)
            {
                agentCacheDataProvider.Close();
            }
        }

        #region DataProcess

        /// <summary>
        /// Every read creates and opens a new connection that the caller must close through
        /// `CloseDataConnection`. When online, it returns a broker client, or null if the broker is
        /// unreachable; there is no fallback to the cache. Offline or with the cache forced, it
        /// returns a cache provider, which may throw or be null.
        /// </summary>
        private IAgentBrokerHostDataProvider DataRepository
        {
            get
            {
                if (IsInOnlineState())
                {
                    return GetAgentBrokerClient(true);
                }

                return InitCacheDataProvider();
            }
        }

        private AgentCacheDataProvider InitCacheDataProvider()
        {
            // Throws instead of returning null when the cache database is not ready or no site id
            // (below 1) is known yet.
            if (!AgentSqliteHelper.Instance.IsAgentCacheReady)
            {
                throw new InvalidOperationException($"Agent cache sqlite DB is not available, could be a fatal error");
            }

            if (_agentServiceSettings.RuntimeValues.SiteId < 1)
            {
                throw new InvalidOperationException($"Site Id is not available yet, could be a fatal error");
            }

            AgentCacheDataProvider client = AgentSqliteHelper.Instance.CreateCacheDataProvider(_agentServiceSettings.RuntimeValues.SiteId);

            try
            {
                // An open failure is logged and turned into null, which `DownloadFile` reports as
                // no repository available.
                client.Open();

                Logger.AddEvent(MiscUtils.GetCodePath(), "Open agent cache DB connection!");
                return client;
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), $"Open agent cache DB connection failed with error: {ex.Message}");
                return null;
            }
        }

        private AgentBrokerClient GetAgentBrokerClient(bool isTrial)
        {
            // The connection is probed first with `isTrial`; a failed probe returns null without
            // creating a client.
            if (!_dataSourcesHelper.CheckBrokerSvcConnection(_agentServiceSettings.BrokerSvcName, _agentServiceSettings.BrokerSvcPort, _agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode, isTrial))
            {
                return null;
            }

            //Create bond to corresponding AgentHub SVC
            AgentBrokerClient cloudClient = new AgentBrokerClient(Logger);

            cloudClient.ServiceName = _agentServiceSettings.BrokerSvcName;
            cloudClient.ServicePort = _agentServiceSettings.BrokerSvcPort;

            try
            {
                // An open failure is logged and yields null, the same as a failed probe.
                cloudClient.Open();

                Logger.AddEvent(MiscUtils.GetCodePath(), "Open agent broker host connection!");
                return cloudClient;
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), $"Open agent broker host connection failed with error: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Determine if we're in online mode and not forced to use the cache
        /// </summary>
        private bool IsInOnlineState()
        {
            // Any connectivity state other than Offline counts as online, unless the cache is
            // forced by the advanced options.
            return !IsInOfflineState() && !UsingCacheEvenIfOnlineQuery();
        }

        private bool UsingCacheEvenIfOnlineQuery()
        {
            return _agentServiceSettings.ServiceAdvancedOptions.UseCacheEvenIfOnline;
        }

        /// <summary>
        /// Determine if we're in offline mode
        /// </summary>
        private bool IsInOfflineState()
        {
            // Only the exact Offline state counts here; other states fall through to the online
            // path.
            return _agentServiceSettings.RuntimeValues.ConnectivityState == ConnectivityState.Offline;
        }

        #endregion
    }
}
