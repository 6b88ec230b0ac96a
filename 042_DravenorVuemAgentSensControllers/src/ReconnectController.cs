/*
 * Handles one session reconnection. It first settles any per-user optimization state that
 * MultiSessionOptimizationController still holds for the user. Then, if configuration and the
 * user's authorizations allow it, it replaces the agent process running in the reconnected
 * session. InternalRun gets the session's user token, passes it to HandleOptimizationDuringLogon
 * and to the authorization check, and closes it in its finally block. The agent path comes from
 * ComputeAgentandMessengerProcessesInformations. CloseAgentProcess ends the session's existing
 * agents, gracefully through a Sync command when there is one and by killing them when there are
 * several, and LaunchNewAgentInstance then starts the replacement with the hardware id argument.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.ProcessMgmt;
using Dravenor.Utilities.Microsoft.RDS;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.Optimization.Controllers;

namespace Dravenor.Vuem.Agent.Sens.Controllers
{
    /// <summary>
    /// SensMonitoring creates one instance per reconnect event and starts it as a worker. SessionId
    /// and UserName are copied from the queued reconnection so that a later event for the same
    /// session and user can find and stop this worker.
    /// </summary>
    public class ReconnectController : BaseSensWorker
    {
        private readonly SensUserInfos _reconnectedUser;
        private readonly IAgentServiceSettings _agentServiceSettings;
        private readonly SensOperationsHelper _sensOperationsHelper;
        /// <summary>
        /// Set by CheckUserAuthorizations during InternalRun and read only later in the same run.
        /// </summary>
        private bool _userIsAdmin;

        public ReconnectController(SensUserInfos queuedReconnection, ILogger logger, IAgentServiceSettings agentServiceSettings) : base(logger)
        {
            _reconnectedUser = queuedReconnection;
            SessionId = _reconnectedUser.SessionId;
            UserName = _reconnectedUser.UserName;
            _agentServiceSettings = agentServiceSettings;
            _sensOperationsHelper = new SensOperationsHelper(Logger, _agentServiceSettings);
        }

        protected override void InternalRun(CancellationToken token)
        {
            // A value of zero means no token was obtained, and the finally block closes the handle
            // only when it is non-zero.
            nint reconnectedUserToken = 0;
            try
            {
                // Waits at most 10 seconds for configuration to load. The result of Wait is
                // ignored, so the run continues after a timeout with whatever settings are
                // present.
                if (!_agentServiceSettings.ConfigurationLoadedEvent.IsSet) _agentServiceSettings.ConfigurationLoadedEvent.Wait(10000);
                var sensUserInfos = _reconnectedUser;
                // Without a token nothing else runs, including the optimization handling, since
                // both it and the authorization check need the token.
                if (!ProcessUtilities.GetRemoteUserToken(sensUserInfos.SessionId, ref reconnectedUserToken))
                {
                    Logger.AddException(MiscUtils.GetCodePath(), "Unable to get this session token, the optimization control for reconnection won't be done");
                    return;
                }

                // Runs before any launch-related configuration check, so optimizations are settled
                // even when agent launching is disabled.
                HandleOptimizationDuringLogon(reconnectedUserToken);

                // Both LaunchAgentOnLogon and LaunchAgentOnReconnect must be true for the agent to
                // be relaunched on reconnect.
                if (!_agentServiceSettings.AgentServiceActions.LaunchAgentOnLogon || !_agentServiceSettings.AgentServiceActions.LaunchAgentOnReconnect)
                    return;
                sensUserInfos = _reconnectedUser;
                // A session counts as RDS only when both the session id and the protocol type are
                // non-zero. For example, session 2 with protocol type 0 is not RDS, and 0 is also
                // what SensMonitoring.GetSessionCapacity returns when the lookup fails.
                var isRdsSession = sensUserInfos.SessionId != 0 && sensUserInfos.ProtocolType != 0;

                // Non-RDS sessions, such as console sessions, continue only when
                // EnableVirtualDesktopCompatibility is set.
                if (!_agentServiceSettings.AgentServiceActions.EnableVirtualDesktopCompatibility && !isRdsSession)
                    return;

                bool isRestricted;
                _sensOperationsHelper.CheckUserAuthorizations(reconnectedUserToken, out _userIsAdmin, out isRestricted);

                if (isRestricted)
                {
                    Logger.AddWarning(MiscUtils.GetCodePath(),
                        $"The user doesn't have the necessary authorizations to launch the agent. {Environment.NewLine}Security:{_reconnectedUser.UserName}. Session:{_reconnectedUser.SessionId}");
                    return;
                }

                // Administrators are skipped unless ProcessAgentLaunchForAdmins allows them.
                if (_userIsAdmin && !_agentServiceSettings.AgentServiceActions.ProcessAgentLaunchForAdmins)
                {
                    Logger.AddWarning(MiscUtils.GetCodePath(), $"Admin won't be processed based on the current configuration value for ProcessAgentLaunchForAdmins. Admin:{_reconnectedUser.UserName}");
                    return;
                }

                var agentProcessPath = string.Empty;
                var agentMessengerProcessPath = string.Empty;

                // Both strings start empty because the method appends to the incoming values, so
                // they end up holding only the configured paths.
                ComputeAgentandMessengerProcessesInformations(ref agentProcessPath, ref agentMessengerProcessPath);

                // Process.ProcessName has no extension, so the last four characters of the
                // configured file name are dropped. For example, "Agent.exe" (9 chars) becomes
                // Left(…, 5) = "Agent".
                var uiAgentProcessName = MiscUtils.Left(_agentServiceSettings.AgentServiceValues.UiAgentFileName, _agentServiceSettings.AgentServiceValues.UiAgentFileName.Length - 4);
                var cmdAgentProcessName = MiscUtils.Left(_agentServiceSettings.AgentServiceValues.CmdAgentFileName, _agentServiceSettings.AgentServiceValues.CmdAgentFileName.Length - 4);

                // Matches agent processes by name, limited to the reconnected session so that
                // other users' agents on a multi-user host are left alone.
                var reconnectedSessionId = Convert.ToInt32(_reconnectedUser.SessionId);
                // The Process objects in this list are disposed by CloseAgentProcess.
                var agentProcessList = Process.GetProcesses().Where(p => (p.ProcessName == uiAgentProcessName || p.ProcessName == cmdAgentProcessName || p.ProcessName == uiAgentProcessName || p.ProcessName == cmdAgentProcessName) && p.SessionId == reconnectedSessionId).ToList();

                // Existing agents in the session are closed before the launch, so the session is
                // left with only the new instance.
                CloseAgentProcess(agentProcessList);

                LaunchNewAgentInstance(agentProcessPath);
            }
            catch (ThreadAbortException)
            {
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Logger.AddException(MiscUtils.GetCodePath(), e.Message);
            }
            finally
            {
                if (reconnectedUserToken != default)
                    ProcessUtilities.CloseHandle(reconnectedUserToken);
            }
        }

        /// <summary>
        /// Starts the agent in the reconnected user's session, with " --hardwareId " and the
        /// runtime hardware id appended to the executable path as its command line.
        /// </summary>
        protected void LaunchNewAgentInstance(string vuemAgentPath)
        {
            // Stays at its default, zeroed values unless the create call fills it in.
            ProcessInformation userProcessInformation = default;

            if (!ProcessUtilities.CreateVisibleHighPriorityProcessAsUserInRemoteSession(_reconnectedUser.SessionId, vuemAgentPath + " --hardwareId " + _agentServiceSettings.RuntimeValues.HardwareId,
                ref userProcessInformation))
            {
                Logger.AddException(MiscUtils.GetCodePath(), "Unable to start the agent process : " + vuemAgentPath);
            }
            else if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                Logger.AddWarning(MiscUtils.GetCodePath(), "Process successfully launched in the session of " + _reconnectedUser.UserName);
            }

            // Puts the new process in background IO mode. A failure here is only logged as a
            // warning.
            if (!ProcessUtilities.SetProcessIoPriority(userProcessInformation.dwProcessId, ProcessIoPriority.PROCESS_BACKGROUND_MODE))
            {
                Logger.AddWarning(MiscUtils.GetCodePath(), "Low IO priority not applied for process in the user session: " + _reconnectedUser.UserName);
            }

            // Releases the thread and process handles returned by the create call. This releases
            // only the service's references to the process.
            ProcessUtilities.CloseHandle(userProcessInformation.hThread);
            ProcessUtilities.CloseHandle(userProcessInformation.hProcess);
        }

        /// <summary>
        /// Builds the agent executable path and the messenger path through the ref parameters. It
        /// throws when AgentPath is empty, and InternalRun's general catch logs that and skips the
        /// launch.
        /// </summary>
        protected void ComputeAgentandMessengerProcessesInformations(ref string vuemAgentPath, ref string vuemAgentMsgPath)
        {
            if (string.IsNullOrEmpty(_agentServiceSettings.RuntimeValues.AgentPath))
            {
                Logger.AddException(MiscUtils.GetCodePath(),
                    "Unable to find the agent path currently, the local agent can't be started for the session");
                throw new ArgumentNullException(_agentServiceSettings.RuntimeValues.AgentPath);
            }

            // Appends to whatever the caller passed in, which is empty in InternalRun.
            vuemAgentPath = vuemAgentPath + _agentServiceSettings.RuntimeValues.AgentPath;
            vuemAgentMsgPath = vuemAgentMsgPath + _agentServiceSettings.RuntimeValues.ComponentsPath;

            // Guarantees exactly one trailing backslash before a file name is appended. For
            // example, "C:\Agent" becomes "C:\Agent\", while "C:\Agent\" is left unchanged.
            if (MiscUtils.Right(vuemAgentPath, 1) != "\\")
                vuemAgentPath = vuemAgentPath + "\\";

            if (MiscUtils.Right(vuemAgentMsgPath, 1) != "\\")
                vuemAgentMsgPath = vuemAgentMsgPath + "\\";

            vuemAgentMsgPath = vuemAgentMsgPath + _agentServiceSettings.AgentServiceValues.AgentMessengerFileName;

            // A non-empty RDS initial program marks the session as a published application.
            // Together with ExecuteOnlyCmdAgentInPublishedApplications, it forces the command-line
            // agent regardless of AgentType.
            if (!string.IsNullOrEmpty(RdsHelper.GetRdsInitialProgram(Convert.ToInt32(_reconnectedUser.SessionId))) &&
                _agentServiceSettings.AgentServiceActions.ExecuteOnlyCmdAgentInPublishedApplications)
            {
                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    Logger.AddWarning(MiscUtils.GetCodePath(),
                        $"The session of user {_reconnectedUser.UserName} is a published application, hence we will only launch the CMD agent. Virtual session : {_reconnectedUser.SessionId}");
                }

                vuemAgentPath = vuemAgentPath + _agentServiceSettings.AgentServiceValues.CmdAgentFileName;
                return;
            }


            // Cmd selects the command-line agent. Ui and any other value fall back to the UI
            // agent.
            switch (_agentServiceSettings.AgentServiceActions.AgentType)
            {
                case VuemAgentType.Cmd:
                    vuemAgentPath = vuemAgentPath + _agentServiceSettings.AgentServiceValues.CmdAgentFileName;
                    break;
                case VuemAgentType.Ui:
                    vuemAgentPath = vuemAgentPath + _agentServiceSettings.AgentServiceValues.UiAgentFileName;
                    break;
                default:
                    vuemAgentPath = vuemAgentPath + _agentServiceSettings.AgentServiceValues.UiAgentFileName;
                    break;
            }
        }

        /// <summary>
        /// Closes the agent processes found in the session and disposes every Process object it is
        /// given. An empty list does nothing, several processes are killed outright, and a single
        /// process gets a graceful attempt first.
        /// </summary>
        protected void CloseAgentProcess(List<Process> agentProcessList)
        {
            if (agentProcessList.Count == 0) return;
            // With more than one match there is no graceful attempt. Each process is killed, kill
            // errors are swallowed so that the rest are still handled, and each object is disposed
            // in the inner finally.
            if (agentProcessList.Count > 1)
            {
                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    Logger.AddWarning(MiscUtils.GetCodePath(), $"Multiple agent process detected. The service will attempt on close all of them. SessionID {SessionId} User {UserName}");
                }

                foreach (var process in agentProcessList)
                    try
                    {
                        process.Kill();
                    }
                    catch
                    {
                        // Ignored
                    }
                    finally
                    {
                        process.Dispose();
                    }

                return;
            }

            // Exactly one process remains at this point.
            var currentProcess = agentProcessList.First();

            try
            {
                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"Attempting close of last agent associated to the session {SessionId} and user {UserName}");
                }

                // The graceful path needs the listening agent registered under this worker's
                // SessionId. When there is none, the thrown exception routes into the forceful
                // kill below.
                if (!_agentServiceSettings.WorkspaceAgents.ConnectedListeningAgents.TryGetValue(SessionId, out var agentAssociatedToSession))
                {
                    throw new InvalidOperationException("No callback registered.");
                }

                var callbackChannel = agentAssociatedToSession.CallbackChannel;

                if (callbackChannel == null)
                {
                    throw new InvalidOperationException("No callback registered. call is null");
                }

                // After sending Sync, the code waits up to 30 seconds for the process to exit. A
                // timeout, a missing channel or a failure of the call itself all end in the catch
                // block's Kill.
                callbackChannel.ExecuteCommand(Dravenor.Common.Data.AgentCommand.Sync);

                if (!currentProcess.WaitForExit(30000))
                {
                    throw new InvalidOperationException("The agent doesn't respond to the command");
                }

                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"Agent Process shutdown Gracefully based on the active event from byte comparison in schedule states, for the session {SessionId} and user {UserName}");
                }
            }
            catch (Exception ex)
            {
                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    Logger.AddWarning(MiscUtils.GetCodePath(), $"Agent Process attempting forceful shutdown for the session {SessionId} and user {UserName}:{ex.Message}");
                }

                try
                {
                    // Kill errors are ignored, for example when the process has already exited
                    // between the wait and this call.
                    currentProcess.Kill();
                }
                catch
                {
                    // Ignored
                }
            }
            finally
            {
                // Disposes the Process object whether the graceful or the forceful path ran.
                currentProcess.Dispose();
            }
        }

        /// <summary>
        ///     Handle the optimizations for session reconnection.
        /// </summary>
        /// <param name="userToken">The user's security token</param>
        private void HandleOptimizationDuringLogon(nint userToken)
        {
            try
            {
                // The user's SID string, read from the session token, identifies the user's entry
                // in MultiSessionOptimizationController.
                var userSid = new WindowsIdentity(userToken).User.Value;
                var user = new UserInfor(userSid);

                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) Logger.AddEvent(MiscUtils.GetCodePath(), $"Handling optimizations for user {userSid}");
                if (MultiSessionOptimizationController.Instance.UserOptimizationInfor.ContainsKey(user))
                {
                    MultiSessionOptimizationController.Instance.UserOptimizationInfor.TryGetValue(user, out var value);

                    // There are two outcomes. With the timer still enabled, the timer is cancelled
                    // and the user is marked as reconnected, with no settings reverted. With the
                    // timer already disabled, the stored priorities are reverted first. In both
                    // cases the entry is removed afterwards.
                    lock (user._locker)
                    {
                        if (value._timer.Enabled)
                        {
                            Logger.AddEvent(MiscUtils.GetCodePath(), $"Timer is enabled for {userSid}: Stopping it and updating data.");

                            value._timer.Enabled = false;

                            value._timer.Dispose();
                            value._timer = null;
                            user._userReconnected = true;

                            MultiSessionOptimizationController.Instance.UserOptimizationInfor.TryRemove(user, out value);
                        }
                        else
                        {
                            Logger.AddEvent(MiscUtils.GetCodePath(), $"Timer is disabled for {userSid}: reverting settings.");
                            ApplyOptimizations(userSid, value);

                            value._timer.Dispose();
                            value._timer = null;
                            MultiSessionOptimizationController.Instance.UserOptimizationInfor.TryRemove(user, out value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the SID lookup, is logged and does not stop InternalRun
                // from continuing.
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        /// <summary>
        ///     Apply OptimizationInfor settings to user session processes.
        /// </summary>
        /// <param name="userSid">The user security identifier</param>
        /// <param name="userOptimizationInfor">The previous optimization settings</param>
        private void ApplyOptimizations(string userSid, OptimizationInfor userOptimizationInfor)
        {
            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) Logger.AddEvent(MiscUtils.GetCodePath(), $"Processing key {userSid}  on ProcessCPUPriority");

            foreach (var optimizedProcess in userOptimizationInfor._processCpuPriority)
            {
                Process requestedProcess;
                try
                {
                    // GetProcessById throws ArgumentException when no process has the id; such
                    // entries are skipped.
                    requestedProcess = Process.GetProcessById(optimizedProcess.Key);
                }
                catch (ArgumentException ae)
                {
                    if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) Logger.AddEvent(MiscUtils.GetCodePath(), $"Process with ID {optimizedProcess.Key} may have exited : {ae.Message} ");
                    continue;
                }
                catch (Exception ex)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), $"unknown exception : {ex.Message} ");
                    continue;
                }

                if (requestedProcess.HasExited)
                {
                    {
                        if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) Logger.AddEvent(MiscUtils.GetCodePath(), $"Process {requestedProcess.ProcessName} has exited, do not try to set its priority and/or IO.");
                        continue;
                    }
                }

                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) Logger.AddEvent(MiscUtils.GetCodePath(), $"Setting back the Priority to {optimizedProcess.Value} for process with ID {optimizedProcess.Key}:{requestedProcess.ProcessName} and session :{userSid} ");
                // optimizedProcess.Key is the process id and optimizedProcess.Value is the saved
                // priority being written back.
                ProcessUtilities.SetProcessPriority((uint)optimizedProcess.Key, optimizedProcess.Value);
            }

            // Cleared after the loop, so skipped entries are discarded along with the restored
            // ones.
            userOptimizationInfor._processCpuPriority.Clear();

            foreach (var optimizedProcess in userOptimizationInfor._processIoPriority)
            {
                Process requestedProcess;
                try
                {
                    requestedProcess = Process.GetProcessById(optimizedProcess.Key);
                }
                catch (ArgumentException ae)
                {
                    if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) Logger.AddEvent(MiscUtils.GetCodePath(), $"Process with ID {optimizedProcess.Key} may have exited : {ae.Message} ");
                    continue;
                }
                catch (Exception ex)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), $"unknown exception : {ex.Message} ");
                    continue;
                }

                if (requestedProcess.HasExited)
                {
                    if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) Logger.AddEvent(MiscUtils.GetCodePath(), $"Process {requestedProcess.ProcessName} has exited, do not try to set its priority and/or IO.");
                }
                else
                {
                    if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) Logger.AddEvent(MiscUtils.GetCodePath(), $"Setting back the IOPriority to {optimizedProcess.Value} for process with ID {optimizedProcess.Key}:{requestedProcess.ProcessName} and session :{userSid} ");
                    // Same pattern as the CPU pass, applied to the saved IO priority of each
                    // process that is still running.
                    ProcessUtilities.SetProcessIoPriority((uint)optimizedProcess.Key, optimizedProcess.Value);
                }
            }

            userOptimizationInfor._processIoPriority.Clear();

            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) Logger.AddEvent(MiscUtils.GetCodePath(), $"Apply setting completed for user :{userSid}");
        }
    }
}
