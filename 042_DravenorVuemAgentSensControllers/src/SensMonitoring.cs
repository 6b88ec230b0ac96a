/*
 * Subscribes to SENS logon, reconnect, logoff, disconnect and screen-unlock events for as long as
 * the worker runs, and turns each event into a controller worker for the affected session. Logon
 * and reconnect workers are kept in two lock-guarded lists, so that a later event for the same
 * session and user can stop one that is still running through AbortAlreadyExistingSessionTasks.
 * Logoff and disconnect workers are started without being tracked. Logon adds a per-session
 * statistics entry to the shared SessionsMonitoringValues and logoff removes it, and logoff also
 * drops the session's registered listening agent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Obrotro;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.RDS;
using Dravenor.Utilities.Sens;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.Libraries.Policies.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Profile.Container.Controllers;

namespace Dravenor.Vuem.Agent.Sens.Controllers
{
    public class SensMonitoring : BaseWorker
    {
        /// <summary>
        /// Guards _reconnectTasks only; _sensingLocker guards _sensTasks.
        /// </summary>
        private readonly object _reconnectLocker = new object();
        private readonly IList<BaseSensWorker> _reconnectTasks = new List<BaseSensWorker>();
        /// <summary>
        /// Holds the LogonController workers that are still tracked.
        /// </summary>
        private readonly IList<BaseSensWorker> _sensTasks = new List<BaseSensWorker>();
        private readonly object _sensingLocker = new object();
        private readonly IAgentServiceSettings _agentServiceSettings;
        private readonly SessionsMonitoringValues _sessionsMonitoringValues;
        private readonly ProfileContainerController _profileContainerStub;

        public SensMonitoring(ILogger logger, IAgentServiceSettings agentServiceSettings, ProfileContainerController profileContainerStub) : base(logger)
        {
            _agentServiceSettings = agentServiceSettings;
            _sessionsMonitoringValues = _agentServiceSettings.SessionsMonitoringValues;
            _profileContainerStub = profileContainerStub;
        }

        protected override void InternalRun(CancellationToken token)
        {
            try
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Starting the SENS monitoring");
                var sensEventController = new SensLogonAdvisor();
                var sensEventController2 = new SensLogonAdvisor2();

                sensEventController.OnScreenUnlock += VDAReconnect;
                sensEventController2.OnLogon += Logon;
                sensEventController2.OnSessionReconnected += SessionReconnect;
                sensEventController2.OnLogoff += DuringLogoff;
                sensEventController2.OnSessionDisconnected += SessionDisconnect;

                // Signalled only after every handler is attached, so anything waiting on this
                // event knows SENS events will be received.
                _agentServiceSettings.SensRegistrationCompletedEvt.Set();

                Logger.AddEvent(MiscUtils.GetCodePath(), "Sens  successfully registered");

                // Blocks until cancellation. The handlers are then detached before both advisors
                // are disposed.
                token.WaitHandle.WaitOne();

                sensEventController.OnScreenUnlock -= VDAReconnect;
                sensEventController2.OnLogon -= Logon;
                sensEventController2.OnSessionReconnected -= SessionReconnect;
                sensEventController2.OnLogoff -= DuringLogoff;
                sensEventController2.OnSessionDisconnected -= SessionDisconnect;

                sensEventController2.Dispose();
                sensEventController.Dispose();
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                Logger.AddException(MiscUtils.GetCodePath(), e.Message);
            }
        }

        /// <summary>
        /// Records the session's logon statistics first, then starts the logon worker. Unlike the
        /// other handlers, it does not stop earlier tasks for the session.
        /// </summary>
        protected void Logon(object sender, SensLogon2EventArgs e)
        {
            TrackLogonTime(e);
            var protocolType = GetSessionCapacity(e);

            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    $"Logon Event has been detected, stopping all tasks based on this session.{Environment.NewLine}UserName : {e.Username}{Environment.NewLine}SessionID : {e.SessionId}{Environment.NewLine}which is of protocol type :{protocolType}");
            }

            StartLogonTask(e, protocolType);
        }

        protected void StartLogonTask(SensLogon2EventArgs e, int protocolType)
        {
            var sensUserInfos = new SensUserInfos(){UserName = e.Username, SessionId = e.SessionId, ProtocolType = protocolType};

            Logger.AddEvent(MiscUtils.GetCodePath(), $"Logon event completed for : {Environment.NewLine}UserName : {e.Username}{Environment.NewLine}SessionID : {e.SessionId}{Environment.NewLine}which is of protocol type :{sensUserInfos.ProtocolType}");

            BaseSensWorker logonController = new LogonController(sensUserInfos, Logger, _agentServiceSettings);

            // The worker removes itself from the tracked list when it stops.
            logonController.OnStopped += obj => { RemoveSensTask(logonController); };
            logonController.Start();
            AddSensTask(logonController);

            // The profile container controller expects the session id as an int.
            _profileContainerStub.NewLogonSession(Convert.ToInt32(e.SessionId), e.Username);
        }

        private void AddSensTask(BaseSensWorker task)
        {
            lock (_sensingLocker)
            {
                _sensTasks.Add(task);
            }
        }

        private void RemoveSensTask(BaseSensWorker task)
        {
            lock (_sensingLocker)
            {
                // A task that AbortAlreadyExistingSessionTasks has already removed is simply not
                // found here.
                if (_sensTasks.Contains(task)) _sensTasks.Remove(task);
            }
        }

        /// <summary>
        /// The unlock event carries only a username, so the session is taken to be the active
        /// console session and a SensLogon2EventArgs is built for it.
        /// </summary>
        protected void VDAReconnect(object sender, SensLogonEventArgs e)
        {
            SensLogon2EventArgs s = new SensLogon2EventArgs();

            s.SessionId = RdsHelper.WTSGetActiveConsoleSessionId();
            s.Username = e.Username;

            var protocolType = GetSessionCapacity(s);

            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    $"Screen unlock has been detected, stopping all tasks based on this session.{Environment.NewLine}UserName : {s.Username}{Environment.NewLine}SessionID : {s.SessionId}{Environment.NewLine}which is of protocol type :{protocolType}");
            }

            // Treated as a reconnect only when ObrotroHelper.IsVdaInstalled returns true, the
            // unlocking user owns the console session and the host is not an RDS host.
            if (ObrotroHelper.IsVdaInstalled() && s.Username.Equals(RdsHelper.GetUsernameBySessionId(Convert.ToInt32(s.SessionId), true)) && !_agentServiceSettings.RuntimeValues.IsRdsHost)
            {
                AbortAlreadyExistingSessionTasks(s);
                StartReconnectTask(s, protocolType);
            }
        }

        protected void SessionReconnect(object sender, SensLogon2EventArgs e)
        {
            var protocolType = GetSessionCapacity(e);
            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    $"Reconnect event has been detected, stopping all tasks based on this session.{Environment.NewLine}UserName : {e.Username}{Environment.NewLine}SessionID : {e.SessionId}{Environment.NewLine}which is of protocol type :{protocolType}");
            }

            // Earlier logon and reconnect workers for this session and user are stopped before the
            // new reconnect worker starts.
            AbortAlreadyExistingSessionTasks(e);
            StartReconnectTask(e, protocolType);
        }

        protected void StartReconnectTask(SensLogon2EventArgs e, int protocolType)
        {
            var userInfos = new SensUserInfos(){UserName = e.Username, SessionId = e.SessionId, ProtocolType = protocolType};

            Logger.AddEvent(MiscUtils.GetCodePath(), $"User Reconnect event completed for : {Environment.NewLine}UserName : {e.Username}{Environment.NewLine}SessionID : {e.SessionId}{Environment.NewLine}which is of protocol type :{userInfos.ProtocolType}");

            BaseSensWorker reconnectcontroller = new ReconnectController(userInfos, Logger, _agentServiceSettings);
            reconnectcontroller.OnStopped += obj => { RemoveReconnectTask(reconnectcontroller); };
            reconnectcontroller.Start();
            // The worker is added after Start; its OnStopped handler removes it from the list
            // again.
            AddReconnectTask(reconnectcontroller);
        }

        private void AddReconnectTask(BaseSensWorker task)
        {
            lock (_reconnectLocker)
            {
                _reconnectTasks.Add(task);
            }
        }

        private void RemoveReconnectTask(BaseSensWorker task)
        {
            lock (_reconnectLocker)
            {
                if (_reconnectTasks.Contains(task)) _reconnectTasks.Remove(task);
            }
        }

        /// <summary>
        /// First removes the session's statistics entry, then stops the tracked workers and starts
        /// the logoff worker. The session's listening agent registration is removed last.
        /// </summary>
        protected void DuringLogoff(object sender, SensLogon2EventArgs e)
        {
            TrackLogoffTime(e.SessionId);

            var protocolType = GetSessionCapacity(e);
            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    $"Logoff has been detected, stopping all tasks based on this session.{Environment.NewLine}UserName : {e.Username}{Environment.NewLine}SessionID : {e.SessionId}{Environment.NewLine}which is of protocol type :{protocolType}");
            }

            AbortAlreadyExistingSessionTasks(e);
            StartLogoffTask(e, protocolType);
            _agentServiceSettings.WorkspaceAgents.ConnectedListeningAgents.TryRemove(e.SessionId, out var agentAssociatedToSession);
        }

        protected void StartLogoffTask(SensLogon2EventArgs e, int protocolType)
        {
            var userInfos = new SensUserInfos(){UserName = e.Username, SessionId = e.SessionId, ProtocolType = protocolType};

            Logger.AddEvent(MiscUtils.GetCodePath(), $"DuringLogoff event completed for : {Environment.NewLine}UserName : {e.Username}{Environment.NewLine}SessionID : {e.SessionId}{Environment.NewLine}which is of protocol type :{userInfos.ProtocolType}");

            // This worker is not tracked, so later events cannot stop it.
            var duringlogoffcontroller = new LogoffController(userInfos, Logger, _agentServiceSettings);
            duringlogoffcontroller.Start();
        }

        protected void SessionDisconnect(object sender, SensLogon2EventArgs e)
        {
            var protocolType = GetSessionCapacity(e);
            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    $"Session disconnect have been detected, stopping all tasks based on this session.{Environment.NewLine}UserName : {e.Username}{Environment.NewLine}SessionID : {e.SessionId}{Environment.NewLine}which is of protocol type :{protocolType}");
            }

            AbortAlreadyExistingSessionTasks(e);
            StartDisconnectTask(e, protocolType);
        }

        protected void StartDisconnectTask(SensLogon2EventArgs e, int protocolType)
        {
            var userInfos = new SensUserInfos(){UserName = e.Username, SessionId = e.SessionId, ProtocolType = protocolType};

            Logger.AddEvent(MiscUtils.GetCodePath(), $"SessionDisconnect event completed for : {Environment.NewLine}UserName : {e.Username}{Environment.NewLine}SessionID : {e.SessionId}{Environment.NewLine}which is of protocol type :{userInfos.ProtocolType}");

            // Also untracked, like the logoff worker.
            var disconnectController = new DisconnectController(userInfos, Logger, _agentServiceSettings);
            disconnectController.Start();
        }

        /// <summary>
        /// Matches on both session id and username. Only the first match in each list is stopped
        /// and removed, so with two entries for session 3 and the same user, one call removes one
        /// entry. A task that has already stopped is removed without calling Stop.
        /// </summary>
        protected void AbortAlreadyExistingSessionTasks(SensLogon2EventArgs e)
        {
            lock (_sensingLocker)
            {
                if (_sensTasks.Any(task => task.SessionId == e.SessionId && task.UserName == e.Username))
                {
                    var taskToRemove = _sensTasks.FirstOrDefault(task => task.SessionId == e.SessionId && task.UserName == e.Username);

                    if (taskToRemove != null)
                    {
                        if (!taskToRemove.Stopped)
                        {
                            Logger.AddWarning(MiscUtils.GetCodePath(), $"Process has been terminated on logon. {Environment.NewLine}USER ID : {taskToRemove.UserName}{Environment.NewLine}SESSION ID : {taskToRemove.SessionId}");

                            taskToRemove.Stop();
                        }

                        _sensTasks.Remove(taskToRemove);
                    }
                }
            }

            lock (_reconnectLocker)
            {
                if (_reconnectTasks.Any(task => task.SessionId == e.SessionId && task.UserName == e.Username))
                {
                    var taskToRemove = _reconnectTasks.FirstOrDefault(task => task.SessionId == e.SessionId && task.UserName == e.Username);

                    if (taskToRemove != null)
                    {
                        if (!taskToRemove.Stopped)
                        {
                            Logger.AddWarning(MiscUtils.GetCodePath(), $"Process has been terminated on reconnect. {Environment.NewLine}USER ID : {taskToRemove.UserName}{Environment.NewLine}SESSION ID : {taskToRemove.SessionId}");

                            taskToRemove.Stop();
                        }

                        _reconnectTasks.Remove(taskToRemove);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the RDS protocol type of the event's session. Any failure, including a session
        /// id that does not fit in an int, yields 0, which ReconnectController treats as not an RDS
        /// session.
        /// </summary>
        private static int GetSessionCapacity(SensLogon2EventArgs e)
        {
            try
            {
                return RdsHelper.GetSessionProtocolType(Convert.ToInt32(e.SessionId));
            }
            catch (Exception)
            {
                return 0;
            }
        }

        protected void TrackLogonTime(SensLogon2EventArgs e)
        {
            var logonTime = DateTime.UtcNow;
            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) Logger.AddWarning(MiscUtils.GetCodePath(), $"Track log on time for {e.SessionId} :{logonTime}");
            // TryAdd keeps an existing entry for the session id. The UserName field holds the SID
            // looked up from the username, and each new entry gets a fresh SessionGuid.
            _sessionsMonitoringValues.MonitoredUserSessions.TryAdd(e.SessionId, new UserStatistic(){UserName = _agentServiceSettings.RuntimeValues.GetSidFromItemsNamesDictionary(e.Username), SessionGuid = Guid.NewGuid(), LogonStartTime = DateTime.UtcNow});
        }

        protected void TrackLogoffTime(uint sessionId)
        {
            // Removes the statistics entry for the session id that TrackLogonTime added.
            _sessionsMonitoringValues.TryRemoveSessionInformations(sessionId);
        }
    }
}
