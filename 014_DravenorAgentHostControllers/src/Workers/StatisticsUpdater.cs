/*
 * Drains the shared session statistics queue on a schedule and sends its entries to the broker
 * service, keeping anything that cannot be sent for a later run. Each run opens a fresh broker
 * client when the registration state is Registered. It then separates AgentReportData items,
 * uploaded in ordered batches of up to 100, from agent statistics, user statistics and group
 * policy reports, which are sent one at a time. Failed single entries go back on the queue and,
 * for agent and user statistics, onto the local database write queue; failed reports are saved
 * through the local repository instead. Successful agent and user sends delete any matching saved
 * row, and the client is closed at the end of every run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.GroupPolicy;
using Dravenor.Vuem.Common.Libraries.Report;

namespace Dravenor.Agent.Host.Controllers.Workers
{
    /// <summary>
    /// Main thread which continuously checks the sessions' statistics queue and updates database data accordingly.
    /// </summary>
    public class StatisticsUpdater : BaseScheduledWorker
    {
        private readonly IAgentServiceSettings _settings;
        private readonly VuemAgentServiceConfigurationHelper _configHelper;
        private readonly ConfigurationDataSourcesHelper _dataSourcesHelper;
        private readonly IVuemLocalDataRepository _localDataRepository;
        private readonly AgentLocalDatabaseValues _localDatabaseValues;
        /// <summary>
        /// Replaced only on runs where the registration state is Registered; on other runs it keeps
        /// whatever client an earlier run left, or null before the first such run.
        /// </summary>
        private AgentBrokerClient _agentBrokerClient;

        public StatisticsUpdater(ILogger logger, IAgentServiceSettings agentServiceSettings) : base(logger)
        {
            _settings = agentServiceSettings;
            _configHelper = new VuemAgentServiceConfigurationHelper(Logger, _settings);
            _dataSourcesHelper = new ConfigurationDataSourcesHelper(Logger);
            _localDatabaseValues = agentServiceSettings.AgentLocalDatabaseValues;
            _localDataRepository = agentServiceSettings.LocalDataRepository;
        }

        protected override void InternalRun()
        {
            try
            {
                ProcessStatisticsQueue();
            }
            catch (ThreadAbortException) { }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        /// <summary>
        /// Period in milliseconds: cloud agents use a fixed 60 s; otherwise the configured seconds
        /// are scaled, so a sample interval of 30 gives 30000 ms.
        /// </summary>
        protected override int TimerPeriod()
        {
            return VuemValues.IsCloudAgent
                ? 60000
                : SampleIntervalInSeconds() * 1000;
        }

        /// <summary>
        /// RDS hosts and desktops have separate configured periods, both in seconds.
        /// </summary>
        protected int SampleIntervalInSeconds()
        {
            return _settings.RuntimeValues.IsRdsHost
                    ? _settings.RdsStatisticsUpdaterTimerPeriod
                    : _settings.DesktopStatisticsUpdaterTimerPeriod;       
        }

        protected void ProcessStatisticsQueue()
        {
            // 没有维护的数据就不用往下走了
            if (_settings.SessionsMonitoringValues.StatisticsQueue.IsEmpty)
            {
                return;
            }

            // With any other state no new client is made, and the old client or null decides below
            // whether entries can be sent.
            if (_settings.RuntimeValues.RegistrationState == AgentRegistrationState.Registered)
            {
                TryOpenBrokerConnection();
            }

            // Failed entries are held here rather than re-enqueued at once, so the while loop
            // cannot keep dequeuing the same boxes; they go back onto the queue only in the
            // finally block.
            var savedEntries = new List<StrongBox<object>>();

            // 维护的数据里有什么，就循环汇报什么
            var agentReportDatas = new List<AgentReportData>();
            try
            {
                while (!_settings.SessionsMonitoringValues.StatisticsQueue.IsEmpty)
                {
                    // 从队列中拿出来维护数据
                    if (_settings.SessionsMonitoringValues.StatisticsQueue.TryDequeue(out var statisticStrongbox))
                    {
                        // Report data is never sent one by one; it is collected for the batched
                        // upload in the finally block, whether or not a client is open.
                        if (statisticStrongbox != null && statisticStrongbox.Value is AgentReportData agentReport)
                        {
                            // 加到 agentReport
                            agentReportDatas.Add(agentReport);
                            // 清空 statisxStrongbox 的值
                            statisticStrongbox.Value = null;
                            continue;
                        }

                        // 如果没有broker 连接，存到缓存中，一次性处理
                        if (_agentBrokerClient == null || !_agentBrokerClient.IsOpened)
                        {
                            savedEntries.Add(statisticStrongbox);
                            // Without an open client, only this entry is set aside and the loop
                            // stops. The rest stay in the queue for a later run, while report data
                            // already collected is still handled in the finally block.
                            return;
                        }

                        // A false result covers a closed client, an unregistered agent, a failed
                        // send and an unrecognised object type; all of these keep the entry.
                        if (!TryRecordOrUpdateInformations(statisticStrongbox.Value))
                        {
                            savedEntries.Add(statisticStrongbox);
                        }
                        else
                        {
                            // 汇报成功的话呢，清空其在队列中的值就算完成了
                            RemoveLocalStatisticEntries(statisticStrongbox);
                            statisticStrongbox.Value = null;
                        }
                    }
                }
            }
            finally
            {
                // Runs even on early return or exception. Reports are uploaded first, then failed
                // entries are put back on the queue, then their values are queued for the local
                // database. The client is closed last because the report upload needs it.
                ProcessAgentReportDataList(agentReportDatas);

                ProcessStatisticsQueueRest(savedEntries);

                ProcessStatisticsQueueStrongboxList(savedEntries);

                TryCloseBrokerConnection();
            }
        }

        /// <summary>
        /// Uploads the collected reports, or saves them through the local repository when they
        /// cannot be sent; null or empty input does nothing.
        /// </summary>
        private void ProcessAgentReportDataList(List<AgentReportData> dataList)
        {
            if (dataList == null || !dataList.Any())
            {
                return;
            }

            if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $"Processing Agent Reports - dataList.Count: {dataList.Count}");
            }

            int start;
            // Everything added here is written to the local repository in the finally block,
            // whichever way the method exits.
            var badDataList = new List<AgentReportData>();

            try
            {
                if (_agentBrokerClient == null || !_agentBrokerClient.IsOpened)
                {
                    Logger.AddWarning(MiscUtils.GetCodePath(), @"Processing Agent Reports - failed to open. The reports will be saved.");
                    badDataList = dataList.ToList();
                    return;
                }

                // May register the agent through the open client before the registration check
                // below.
                TryUpdateAgentRegistrationState();

                if (!_settings.RuntimeValues.IsAgentRegistered)
                {
                    Logger.AddWarning(MiscUtils.GetCodePath(), @"Processing Agent Reports - agent is not registered. The reports will be saved.");
                    badDataList = dataList.ToList();
                    return;
                }

                // Sorted oldest first by RecordUtcTime so earlier records are uploaded before
                // later ones.
                var orderedDataList = dataList.OrderBy(item => item.RecordUtcTime).ToList();

                // Batches of at most 100: for 250 reports, starts 0, 100 and 200 give ranges of
                // 100, 100 and Math.Min(250 - 200, 100) = 50.
                for (start = 0; start < orderedDataList.Count; start += 100)
                {
                    List<bool> responseList;
                    var unsavedDataList = orderedDataList.GetRange(start, Math.Min(orderedDataList.Count - start, 100));

                    responseList = null;

                    try
                    {
                        responseList = _configHelper.TryUploadAgentReports(unsavedDataList, _agentBrokerClient);

                        if (responseList == null)
                        {
                            // A null response is turned into an exception so it takes the same
                            // path as a failed call.
                            throw new ArgumentNullException("response received from server is null");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.AddWarning(MiscUtils.GetCodePath(), @"Error attempting to communicating with some data sources, the service will retry the connection. (message: " + ex.Message);
                        // The failing batch and every later one are saved, from start to the end
                        // of the list, while batches already sent are kept as sent. With 250
                        // reports and the call at start 100 failing, items 100 to 249, 150 in all,
                        // are saved.
                        badDataList.AddRange(orderedDataList.GetRange(start, orderedDataList.Count - start));
                        return;
                    }

                    // Pairs each report with the response flag at the same position; Zip stops at
                    // the end of the shorter list.
                    foreach (var tuple in unsavedDataList.Zip(responseList, Tuple.Create))
                    {
                        if (tuple.Item2 == false)
                        {
                            Logger.AddWarning(MiscUtils.GetCodePath(), @"Processing Agent Reports - ID: " + tuple.Item1 + @" is bad. The data will be saved.");
                            badDataList.Add(tuple.Item1);
                        }
                        else if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                        {
                            Logger.AddEvent(MiscUtils.GetCodePath(), @"Processing Agent Reports - ID: " + tuple.Item1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Whatever is in badDataList at this point is still saved by the finally block.
                Logger.AddWarning(MiscUtils.GetCodePath(), $"Processing Agent Reports - aborted with exception: {ex}. The reports will be saved.");
            }
            finally
            {
                try
                {
                    // Saved one at a time; a save that throws ends the loop and is logged once.
                    foreach (var data in badDataList)
                    {
                        _localDataRepository.CreateLocalAgentReportEntry(data);
                    }
                }
                catch (Exception ex)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), $"Processing Agent Reports - unable to save local data: {ex}");
                }
            }
        }

        // 对远端作更新操作
        protected bool TryRecordOrUpdateInformations(object statisticObject)
        {
            // Dispatches by runtime type to the matching overload; agent statistics, user
            // statistics and group policy reports are the only types recognised.
            if (!_agentBrokerClient.IsOpened)
            {
                return false;
            }

            if (statisticObject is AgentStatistic)
            {
                var agentStatistic = (AgentStatistic)statisticObject;
                return TryRecordOrUpdateInformation(agentStatistic);
            }

            if (statisticObject is UserStatistic)
            {
                var userStatistic = (UserStatistic)statisticObject;
                return TryRecordOrUpdateInformation(userStatistic);
            }
            
            if (statisticObject is GroupPolicyReport groupPolicyReport)
            {
                return TryRecordInformation(groupPolicyReport);
            }

            // Any other type returns false and is put back on the queue on every run;
            // ProcessObjectToLocalDatabase also skips it.
            return false;
        }

        private bool TryRecordOrUpdateInformation(AgentStatistic agentStatistic)
        {
            // Attempts registration first, since the statistic is sent only for a registered
            // agent; otherwise false is returned, with a warning in debug mode.
            TryUpdateAgentRegistrationState();

            return _settings.RuntimeValues.IsAgentRegistered
                    ? _configHelper.TryUpdateAgentStatistic(_agentBrokerClient, agentStatistic)
                    : TraceAndReturn();

            bool TraceAndReturn()
            {
                if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    Logger.AddWarning(MiscUtils.GetCodePath(), LoggingMessages.LOG_MSG_CANNOT_RECORD_STATISTIC_AGENT_IS_NOT_REGISTERED);
                }
                return false;
            }
        }

        private bool TryRecordOrUpdateInformation(UserStatistic userStatistic)
        {
            TryUpdateAgentRegistrationState();

            // && short-circuits: the user statistic is sent only after the user registration
            // update succeeds, and either failure keeps the entry.
            return _settings.RuntimeValues.IsAgentRegistered
                    ? _configHelper.TryUpdateUserRegistration(_agentBrokerClient, userStatistic)
                            && _configHelper.TryUpdateUserStatistic(_agentBrokerClient, userStatistic)
                    : TraceAndReturn();
            bool TraceAndReturn()
            {
                if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    Logger.AddWarning(MiscUtils.GetCodePath(), LoggingMessages.LOG_MSG_CANNOT_RECORD_STATISTIC_AGENT_IS_NOT_REGISTERED);
                }
                return false;
            }
        }

        /// <summary>
        /// Sends report on current applied group policy to the Broker Service
        /// </summary>
        /// <param name="report">Group Policy report</param>
        /// <returns>bool value indicating if needed update data has been send without issues</returns>
        private bool TryRecordInformation(GroupPolicyReport report)
        {
            // A report held back because the agent is unregistered is put back on the queue but
            // never written to the local database, which takes only agent and user statistics.
            TryUpdateAgentRegistrationState();

            if (!_settings.RuntimeValues.IsAgentRegistered)
            {
                if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    Logger.AddWarning(MiscUtils.GetCodePath(), LoggingMessages.LOG_MSG_CANNOT_RECORD_STATISTIC_AGENT_IS_NOT_REGISTERED);
                }

                return false;
            }

            try
            {
                var success = _agentBrokerClient.ReportGroupPolicyResult(_settings.RuntimeValues.HardwareId, report);

                if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    if (success)
                    {
                        // The report timestamp is logged with millisecond precision in the same
                        // format for success and failure.
                        Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(LoggingMessages.LOG_MSG_GP_REPORT_SEND_SUCCESS, report.Timestamp.ToString("yyyy-MM-ddTHH:mm:ss.fff")));
                    }
                    else
                    {
                        Logger.AddException(MiscUtils.GetCodePath(), string.Format(LoggingMessages.LOG_MSG_GP_REPORT_SEND_FAIL, report.Timestamp.ToString("yyyy-MM-ddTHH:mm:ss.fff")));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }

            return true;   //鉴于Broker机制经常会出现那样或这样的问题，所以不管有没有发送成功GP report，一律返回true
        }

        /// <summary>
        /// Contacts the broker only while the agent is unregistered and does nothing once
        /// IsAgentRegistered is true. It is called before every send, so registration can succeed
        /// partway through a run.
        /// </summary>
        private void TryUpdateAgentRegistrationState()
        {
            if (_settings.RuntimeValues.IsAgentRegistered)
            {
                return;
            }
            _configHelper.TryUpdateAgentRegistration(_agentBrokerClient);
        }

        /// <summary>
        /// A new client is created on every run. It is opened only when the connectivity state is
        /// Connected and the broker test passes, so in any other state the client stays unopened
        /// and nothing is sent.
        /// </summary>
        private void TryOpenBrokerConnection()
        {
            _agentBrokerClient = new AgentBrokerClient(Logger);
            if (_settings.RuntimeValues.ConnectivityState == ConnectivityState.Connected)
            {
                if (!TestBrokerServiceConnection())
                {
                    return;
                }
                OpenBrokerServiceConnection();
            }
        }

        private void TryCloseBrokerConnection()
        {
            try
            {
                // Close is skipped when no client exists or it is not open; errors on close are
                // logged so the run still completes.
                if (_agentBrokerClient != null && _agentBrokerClient.IsOpened)
                {
                    _agentBrokerClient.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        /// <summary>
        /// 统一处理后台队列的内容
        /// </summary>
        /// <param name="list"></param>
        private void ProcessStatisticsQueueStrongboxList(List<StrongBox<object>> list)
        {
            // Reads each box's current value; boxes cleared after a successful send never reach
            // this list.
            foreach (var entry in list.Select(x => x.Value))
            {
                ProcessObjectToLocalDatabase(entry);
            }
        }

        private void ProcessStatisticsQueueRest(List<StrongBox<object>> list)
        {
            // Re-enqueues the same box objects, so the next run sees the same values.
            list.ForEach(ProcessStatisticsReportToLocalDatabase);
        }

        private bool TestBrokerServiceConnection()
        {
            // A failed probe leaves the newly created client unopened for this run.
            return _dataSourcesHelper.CheckBrokerSvcConnection(_settings.BrokerSvcName, _settings.BrokerSvcPort, _settings.ServiceAdvancedOptions.AgentServiceDebugMode, false);
        }

        private void OpenBrokerServiceConnection()
        {
            _agentBrokerClient.ServiceName = _settings.BrokerSvcName;
            _agentBrokerClient.ServicePort = _settings.BrokerSvcPort;
            // A failure to open is only logged; callers then decide by IsOpened whether entries
            // are sent or saved.
            try
            {
                _agentBrokerClient.Open();
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }

            if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(LoggingMessages.LOG_MSG_BROKER_CONNECTION_OPEN_AUTH_TYPE, _agentBrokerClient.ServiceCredentialsType));
            }
        }

        /// <summary>
        /// Called after a successful send to delete the saved copy of the same statistic, matched
        /// by guid; other types have no saved copy and are passed over.
        /// </summary>
        private void RemoveLocalStatisticEntries(StrongBox<object> strongbox)
        {
            var entry = strongbox.Value;
            if (entry is UserStatistic)
            {
                var userStatistic = (UserStatistic)entry;
                UpdateLocalUserEntries(userStatistic);
            }

            if (entry is AgentStatistic)
            {
                var agentStatistic = (AgentStatistic)entry;
                UpdateLocalAgentEntries(agentStatistic);
            }
        }

        private void UpdateLocalAgentEntries(AgentStatistic agentStatistic)
        {
            // Reloads the repository's list first so the match below sees saved rows; a failed
            // refresh is only logged.
            RefreshLocalAgentEntries();
            // A missing guid becomes Guid.Empty through GetValueOrDefault and is matched as that
            // value.
            var instanceGuid = agentStatistic.InstanceGuid.GetValueOrDefault();
            // All(...) being true means no row has this guid, so nothing is deleted; otherwise
            // only the first matching row is deleted per call.
            if (_localDataRepository.LocalAgentStatisticEntries.All(item => item.Guid != instanceGuid))
            {
                return;
            }
            try
            {
                var report = _localDataRepository.LocalAgentStatisticEntries.FirstOrDefault(item => item.Guid == instanceGuid);
                _localDataRepository.DeleteLocalAgentStatisticEntry(report);
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        private void UpdateLocalUserEntries(UserStatistic userStatistic)
        {
            RefreshLocalUserEntries();
            var sessionGuid = userStatistic.SessionGuid.GetValueOrDefault();
            // Same matching as for agent rows, keyed by the session guid instead of the instance
            // guid.
            if (_localDataRepository.LocalUserStatisticEntries.All(item => item.Guid != sessionGuid))
            {
                return;
            }
            try
            {
                var report = _localDataRepository.LocalUserStatisticEntries.FirstOrDefault(item => item.Guid == sessionGuid);
                _localDataRepository.DeleteLocalUserStatisticEntry(report);
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        private void ProcessStatisticsReportToLocalDatabase(StrongBox<object> strongbox)
        {
            // Puts the box back on the in-memory statistics queue rather than into the database.
            _settings.SessionsMonitoringValues.StatisticsQueue.Enqueue(strongbox);
        }

        /// <summary>
        /// Types other than user and agent statistics are skipped, and an exception from
        /// serialising or queueing is logged so the remaining entries are still processed.
        /// </summary>
        private void ProcessObjectToLocalDatabase(object entry)
        {
            try
            {
                if (entry is UserStatistic)
                {
                    var userStatistic = (UserStatistic)entry;
                    ProcessUserStatisticReportToLocalDatabase(userStatistic);
                }

                if (entry is AgentStatistic)
                {
                    var agentStatistic = (AgentStatistic)entry;
                    ProcessAgentStatisticReportToLocalDatabase(agentStatistic);
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        private void ProcessAgentStatisticReportToLocalDatabase(AgentStatistic agentStatistic)
        {
          
            RefreshLocalAgentEntries();
            var instanceGuid = agentStatistic.InstanceGuid.GetValueOrDefault();
            // Perform a check against ongoing reports, to ignore needless additions in queue
            if (_localDataRepository.LocalAgentStatisticEntries.Any(item => item.Guid == instanceGuid))
            {
                return;
            }
            var xml = XmlSerialization.SerializeObject(agentStatistic);
            var entry = new LocalAgentStatisticEntry { TimeStamp = DateTime.UtcNow, Guid = instanceGuid, Value = xml };
            // Only queued here; the write to the database is done by the consumer of
            // LocalDatabaseWriteQueue.
            _localDatabaseValues.LocalDatabaseWriteQueue.TryAdd(new StrongBox<object>(entry));
        }

        private void ProcessUserStatisticReportToLocalDatabase(UserStatistic userStatistic)
        {
            RefreshLocalUserEntries();
            var sessionGuid = userStatistic.SessionGuid.GetValueOrDefault();
            // Perform a check against ongoing reports, to ignore needless additions in queue
            if (_localDataRepository.LocalUserStatisticEntries.Any(item => item.Guid == sessionGuid))
            {
                return;
            }
            var xml = XmlSerialization.SerializeObject(userStatistic);
            var entry = new LocalUserStatisticEntry
            { TimeStamp = DateTime.UtcNow, Guid = sessionGuid, Type = 1, Value = xml };
            _localDatabaseValues.LocalDatabaseWriteQueue.TryAdd(new StrongBox<object>(entry));
        }

        private void RefreshLocalUserEntries()
        {
            try
            {
                // DateTime.MinValue to DateTime.MaxValue loads every saved row whatever its
                // timestamp; exceptions are logged and not rethrown, so callers go on with the
                // list as it is.
                _localDataRepository.RefreshLocalUserStatisticEntries(DateTime.MinValue, DateTime.MaxValue);
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        private void RefreshLocalAgentEntries()
        {
            try
            {
                _localDataRepository.RefreshLocalAgentStatisticEntries(DateTime.MinValue, DateTime.MaxValue);
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }
    }
}
