/*
 * Decides whether a built-in trigger's external task should run for one user session and, if it
 * should, gets it running there. RunTriggeredExtTask first needs a non-empty global parameter,
 * then an enabled trigger of this helper's type that has an association. ExecuteTriggeredExtTask
 * then looks for the UI or command agent process in the session. If one is found, it signals that
 * agent's registered callback channel, but only when the session's event mask has the type's bit
 * set. If none is found, it launches the command agent in the session with a mode argument chosen
 * by type. All state is the constructor's settings, type, user name and session id, which every
 * step reads.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Obrotro.Wem.JsonUtilities;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Contracts;
using Dravenor.Common.LocalResources;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.ProcessMgmt;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Sens.Controllers
{
    public class TriggeredExtTaskHelper
    {
        private readonly IAgentServiceSettings _agentServiceSettings;
        private readonly BuiltinTriggerType _type;
        private readonly ILogger _logger;

        /// <summary>
        /// Stored as an empty string when null, so the user name can go straight into formatted log
        /// messages.
        /// </summary>
        private readonly string _userName;
        /// <summary>
        /// Matched against Process.SessionId as an int, used as the key into
        /// ConnectedListeningAgents, and passed to process creation.
        /// </summary>
        private readonly uint _sessionId;

        public TriggeredExtTaskHelper(IAgentServiceSettings agentServiceSettings, BuiltinTriggerType type, string userName, uint sessionId, ILogger logger)
        {
            _agentServiceSettings = agentServiceSettings;
            _type = type;
            _logger = logger;
            _userName = userName ?? string.Empty;
            _sessionId = sessionId;
        }

        /// <summary>
        /// Entry point; any failure is logged inside the helpers and never thrown to the caller.
        /// </summary>
        public void RunTriggeredExtTask()
        {
            //存在全局配置并可以立即执行远程任务
            if (!CanExecuteDependingOnGlobalParameter() ||
                !CanExecuteDependingOnEventTriggerState())
            {//存在无效的全局变量或者触发器不允许执行该类型的远程任务
                return;
            }

            ExecuteTriggeredExtTask();
        }

        //type对应的触发器是否允许执行
        private bool CanExecuteDependingOnEventTriggerState()
        {
            //type类型无效
            if (_type == BuiltinTriggerType.BUILTIN_TRIGGER_TYPE_INVALID_TYPE)
            {
                _logger.AddException(MiscUtils.GetCodePath(), Catalog.GE(ResourceKeys.VUEM_TRIGGERED_TASK_EXTENSIBILITY_BACKGROUND_TYPE_INVALID));
                return false;
            }

            try
            {
                // Only the first enabled trigger of this type is considered, and it needs at least
                // one association matched by trigger id; otherwise nothing runs.
                var eventTriggers = _agentServiceSettings.DataRepository.EventTriggers;
                var eventTriggerAssociations = _agentServiceSettings.DataRepository.EventTriggerAssociations;

                var eventTrigger =
                   eventTriggers
                      .Where(IsStartChgPswTriggerEvent)
                      .FirstOrDefault();

               if (eventTrigger == null)
               {
                   return false;
               }
               // Only the existence of a matching association matters; the association itself is
               // not used afterwards.
               var eventTriggerAssociation =
                    eventTriggerAssociations
                    .Where(p => p.TriggerId == eventTrigger.TriggerId)
                    .FirstOrDefault();
               if (eventTriggerAssociation == null)
               {
                   return false;
               }
            }
            catch (Exception ex)
            {
                // Any exception from reading the repository or parsing a trigger's JSON counts as
                // "not allowed" and is logged with the type.
                _logger.AddException(MiscUtils.GetCodePath(), string.Format(Catalog.GE(ResourceKeys.VUEM_TRIGGERED_TASK_EXTENSIBILITY_BACKGROUND_Config_Filed), _type, ex.Message));
                return false;
            }

            return true;
        }

        //globalparameter中是否存在可用的全局令牌
        private bool CanExecuteDependingOnGlobalParameter()
        {
            try
            {
                // True as soon as one global parameter has a non-null, non-empty value; an empty
                // collection gives false.
                return _agentServiceSettings.DataRepository.GlobalParameters.Any(p => !string.IsNullOrEmpty(p.Value));
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), Catalog.GE(ResourceKeys.VUEM_TRIGGERED_TASK_EXTENSIBILITY_BACKGROUND_GLOBALPARAMETER_INVALID_TOKEN)+ex.Message);
            }

            // Reached only after an exception, which is logged and treated like having no usable
            // parameter.
            return false;
        }

        //执行远程任务
        private void ExecuteTriggeredExtTask()
        {
            // The catch blocks below also receive the ArgumentNullException and ArgumentException
            // thrown by KillCurrentCmdExtTaskAndCreateNew, so those end up as warnings and never
            // leave this method.
            try
            {
                var rt = Catalog.GE(ResourceKeys.VUEM_TRIGGERED_TASK_EXTENSIBILITY_BACKGROUND_TASK_START);
                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    _logger.AddEvent(MiscUtils.GetCodePath(), string.Format(rt, _type, _sessionId));
                }

                // Both agent file names are passed to Left with their length minus four, giving
                // names comparable to Process.ProcessName, which omits the extension; for example,
                // a nine-character name such as Agent.exe gives a five-character prefix.
                var uiPname = MiscUtils.Left(_agentServiceSettings.AgentServiceValues.UiAgentFileName,
                    _agentServiceSettings.AgentServiceValues.UiAgentFileName.Length - 4);
                var cmdPname = MiscUtils.Left(_agentServiceSettings.AgentServiceValues.CmdAgentFileName,
                    _agentServiceSettings.AgentServiceValues.CmdAgentFileName.Length - 4);
                // One snapshot of all processes is used both here and in the else branch below.
                var localProcessesList = Process.GetProcesses();
                // The && chain reads StartTime only for processes already matched by session and
                // name, so processes of other sessions are never asked for it.
                var localProcesses = localProcessesList.Where(p => p.SessionId.Equals((int)_sessionId) &&
                                                                   (p.ProcessName.Equals(uiPname) ||
                                                                   p.ProcessName.Equals(cmdPname)) &&
                                                                   p.StartTime.Date <= DateTime.Now.Date)
                                                                   .ToList();
                if (localProcesses.Any())
                {
                    if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        _logger.AddEvent(MiscUtils.GetCodePath(),string.Format(Catalog.GE(ResourceKeys.VUEM_TRIGGERED_TASK_EXTENSIBILITY_BACKGROUND_TASK_Associated),_type,_sessionId));
                    }

                    WorkspaceAgentRegistration agentRegisration = null;
                    uint retrycount;
                    IAgentCommands proxy = null;
                    // Only the key-management type waits for the agent to register; every other
                    // type gives up on the first miss.
                    if (_type == BuiltinTriggerType.BUILTIN_TRIGGER_TYPE_KEYMANAGEMENT)
                    {
                        retrycount = 0;
                        var tryGetValue = _agentServiceSettings.WorkspaceAgents.ConnectedListeningAgents.TryGetValue(_sessionId, out agentRegisration);

                        // Checks up to five more times, two seconds apart; when the sixth miss
                        // raises the counter to 6 it returns, so the wait is at most about ten
                        // seconds.
                        while (!tryGetValue)
                        {
                            retrycount++;
                            if (retrycount > 5)
                            {
                                _logger.AddWarning(MiscUtils.GetCodePath(),string.Format(Catalog.GE(ResourceKeys.VUEM_TRIGGERED_TASK_EXTENSIBILITY_BACKGROUND_KEY_WORKSPACEAGENTREGISTATION_NULL),_type));
                                return;
                            }
                            _logger.AddWarning(MiscUtils.GetCodePath(),string.Format(Catalog.GE(ResourceKeys.VUEM_TRIGGERED_TASK_EXTENSIBILITY_BACKGROUND_KEY_WORKSPACEAGENTREGISTATION_NULL),retrycount));
                            System.Threading.Thread.Sleep(2000);
                            tryGetValue = _agentServiceSettings.WorkspaceAgents.ConnectedListeningAgents.TryGetValue(_sessionId, out agentRegisration);
                        }
                        // The counter is reset so that waiting for the callback channel gets its
                        // own budget of five retries.
                        retrycount = 0;
                        proxy = agentRegisration.CallbackChannel;
                        // Each retry looks the registration up again, because a fresh registration
                        // may carry a channel the earlier one lacked.
                        while (proxy == null)
                        {
                            retrycount++;
                            if (retrycount > 5)
                            {
                                _logger.AddWarning(MiscUtils.GetCodePath(),string.Format(Catalog.GE(ResourceKeys.VUEM_TRIGGERED_TASK_EXTENSIBILITY_BACKGROUND_KEY_AGENTCOMMANDS_NULL),_type));
                                return;
                            }
                            _logger.AddWarning(MiscUtils.GetCodePath(), string.Format(Catalog.GE(ResourceKeys.VUEM_TRIGGERED_TASK_EXTENSIBILITY_BACKGROUND_KEY_AGENTCOMMANDS_NULL),retrycount));
                            System.Threading.Thread.Sleep(2000);
                            tryGetValue = _agentServiceSettings.WorkspaceAgents.ConnectedListeningAgents.TryGetValue(_sessionId, out agentRegisration);
                            if (tryGetValue)
                            {
                                proxy = agentRegisration.CallbackChannel;
                            }
                        }
                    }
                    else
                    {
                        var query = _agentServiceSettings.WorkspaceAgents.ConnectedListeningAgents.TryGetValue(_sessionId, out agentRegisration);
                        if (!query)
                        {
                            _logger.AddWarning(MiscUtils.GetCodePath(),string.Format(Catalog.GE(ResourceKeys.VUEM_TRIGGERED_TASK_EXTENSIBILITY_BACKGROUND_KEY_WORKSPACEAGENTREGISTATION_NULL),_type));
                            return;
                        }

                        proxy = agentRegisration.CallbackChannel;
                        if (proxy == null)
                        {
                            _logger.AddWarning(MiscUtils.GetCodePath(),string.Format(Catalog.GE(ResourceKeys.VUEM_TRIGGERED_TASK_EXTENSIBILITY_BACKGROUND_KEY_AGENTCOMMANDS_NULL),_type));
                            return;
                        }
                    }
                    // The event mask tells which trigger types the agent in this session has
                    // accepted.
                    var getSessionEvents = agentRegisration.GetSessionEvents();
                    // Each type owns one bit of the mask; for a type whose value were 3 this gives
                    // 8, so a mask of 10 (binary 1010) passes the test below and a mask of 2 does
                    // not.
                    var triggerStatus = (long) 1U << (int) _type;
                    //cmdagent可用, 通过回调通道执行远程任务
                    if ((getSessionEvents & triggerStatus) == triggerStatus)
                    {
                        proxy.NotifyTriggeredExtTaskEvent(_type);
                    }
                    else if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        _logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Catalog.GE(ResourceKeys.VUEM_TRIGGERED_TASK_EXTENSIBILITY_BACKGROUND_TRIGGER_INVALID),_sessionId,_type,getSessionEvents));
                    }
                }
                else
                {
                    // Stays true when no UI agent has to be waited for, so the launch goes ahead.
                    var processFlg = true;
                    if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        _logger.AddEvent(MiscUtils.GetCodePath(),string.Format(Catalog.GE(ResourceKeys.VUEM_TRIGGERED_TASK_EXTENSIBILITY_BACKGROUND_RETRY_EXECUETE_TIME), _type,_sessionId));
                    }
                    // Filters the same snapshot as above, this time for the UI agent name only.
                    var uiproc = localProcessesList.Where(p => p.SessionId.Equals((int)_sessionId) &&
                                                                   p.ProcessName.Equals(uiPname) &&
                                                                   p.StartTime.Date <= DateTime.Now.Date)
                                                                   .ToList();
                    if (uiproc.Any())
                    {
                        processFlg = RetryExecuteTimeUtilityProc(uiproc);
                    }
                    // Launches only if no UI agent was found, or if RetryExecuteTimeUtilityProc
                    // reports that the single one exited in time.
                    if (processFlg)
                    {
                        KillCurrentCmdExtTaskAndCreateNew();
                    }
                }
            }
            catch (ThreadAbortException)
            {
                //无需记录日志, 原因是: 关闭进程的时候会引发ThreadAbortException异常，不需要不记录日志
            }
            catch (OperationCanceledException exOpeContr)
            {
                // A cancellation is logged with its message only, without the type or session.
                _logger.AddWarning(MiscUtils.GetCodePath(),exOpeContr.Message);
            }
            catch (Exception ex)
            {
                _logger.AddWarning(MiscUtils.GetCodePath(),string.Format(Catalog.GE(ResourceKeys.VUEM_TRIGGERED_TASK_EXTENSIBILITY_BACKGROUND_TASK_PROCESS),_type,_sessionId,ex.Message));
            }
        }

        /// <summary>
        /// Decides whether it is clear to start a new command agent. An empty list means yes, and
        /// more than one instance means no without waiting. A single instance means yes only if it
        /// exits within thirty seconds.
        /// </summary>
        private bool RetryExecuteTimeUtilityProc(System.Collections.Generic.List<Process> localProcessesList)
        {
            //每次只有一个CmdAgent运行
            if (localProcessesList.Count == 0)
            {
                return true;
            }
            if (localProcessesList.Count > 1)
            {
                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    _logger.AddWarning(MiscUtils.GetCodePath(), string.Format(Catalog.GE(ResourceKeys.VUEM_TRIGGERED_TASK_EXTENSIBILITY_BACKGROUND_TASK_PROCESSNAME_MORE_INSTANCE), _sessionId, _userName) + string.Format(Catalog.GE(ResourceKeys.VUEM_TRIGGERED_TASK_EXTENSIBILITY_BACKGROUND_TASK_PROCESSNAME_WiatForQiut), _type));
                }
                return false;
            }
            //uiagent或者cmdagent正在运行，等待其退出
            var process = localProcessesList.First();
            // The timeout throws into this method's own catch, so a wait that runs out and any
            // other wait failure both give false.
            try
            {
                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    _logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Catalog.GE(ResourceKeys.VUEM_TRIGGERED_TASK_EXTENSIBILITY_BACKGROUND_TASK_PROCESSNAME_WAIT_QUIT_ENTER), _sessionId, _userName));
                }
                // WaitForExit takes milliseconds, so this waits up to 30 seconds.
                if (!process.WaitForExit(30 * 1000))
                {
                    throw new InvalidOperationException(Catalog.GE(ResourceKeys.VUEM_TRIGGERED_TASK_EXTENSIBILITY_BACKGROUND_TASK_PROCESSNAME_WAIT_QUITERROR));
                }
                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    _logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Catalog.GE(ResourceKeys.VUEM_TRIGGERED_TASK_EXTENSIBILITY_BACKGROUND_TASK_PROCESSNAME_WAIT_QUIT_ENTER_END), _sessionId, _userName));
                }
            }
            catch (Exception ex)
            {
                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    _logger.AddWarning(MiscUtils.GetCodePath(),string.Format(Catalog.GE(ResourceKeys.VUEM_TRIGGERED_TASK_EXTENSIBILITY_BACKGROUND_TASK_PROCESSNAME_WAIT_QUITERROR_Other),_type)+string.Format(Catalog.GE(ResourceKeys.VUEM_TRIGGERED_TASK_EXTENSIBILITY_BACKGROUND_TASK_PROCESSNAME_WAIT_QUIT_ENTER_END_Error),_sessionId,_userName,ex.Message));
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the command agent's full path and its mode argument from the type, then starts it
        /// in the target session. Throws when the agent path or the type's mode is missing, and
        /// leaves the caller to log it.
        /// </summary>
        private void KillCurrentCmdExtTaskAndCreateNew()
        {
            var execPath = string.Empty;
            if (string.IsNullOrEmpty(_agentServiceSettings.RuntimeValues.AgentPath))
            {
                _logger.AddException(MiscUtils.GetCodePath(),Catalog.GE(ResourceKeys.VUEM_TRIGGERED_TASK_EXTENSIBILITY_BACKGROUND_NEWPROCESS_ARGUMENTNULLEXCEPTION));
                throw new ArgumentNullException(_agentServiceSettings.RuntimeValues.AgentPath);
            }

            execPath += _agentServiceSettings.RuntimeValues.AgentPath;

            // Adds a backslash only when the path lacks one; for example C:\Agent becomes
            // C:\Agent\ while C:\Agent\ stays unchanged before the file name is appended.
            if (MiscUtils.Right(execPath, 1) != @"\")
            {
                execPath += @"\";
            }

            execPath += _agentServiceSettings.AgentServiceValues.CmdAgentFileName;

            var modeType = string.Empty;

            // Only the Admx, Ext and Keys types map to a mode; every other type falls through to
            // empty and is rejected just below.
            switch (_type)
            {
                case BuiltinTriggerType.BUILTIN_TRIGGER_TYPE_ADMOD:
                    modeType = @" -TriggeredExtTaskExe Admx";
                    break;
                case BuiltinTriggerType.BUILTIN_TRIGGER_TYPE_EXTTASK:
                    modeType = @" -TriggeredExtTaskExe Ext";
                    break;
                case BuiltinTriggerType.BUILTIN_TRIGGER_TYPE_KEYMANAGEMENT:
                    modeType = @" -TriggeredExtTaskExe Keys";
                    break;
                default:
                    modeType = string.Empty;
                    break;
            }

            if (string.IsNullOrEmpty(modeType))
            {
                throw new ArgumentException(string.Format(Catalog.GE(ResourceKeys.VUEM_TRIGGERED_TASK_EXTENSIBILITY_BACKGROUND_TASK_PROCESSNAME_WAIT_QUITERROR_ARGS),_type));
            }
            ProcessInformation pi = new ProcessInformation();
            // The path is quoted so a directory with spaces stays one argument, and the mode text
            // already starts with a space.
            if (!ProcessUtilities.CreateVisibleHighPriorityProcessAsUserInRemoteSession(_sessionId,
                "\"" + execPath + "\"" + modeType, ref pi))
            {
                _logger.AddException(MiscUtils.GetCodePath(), string.Format(Catalog.GE(ResourceKeys.VUEM_TRIGGERED_TASK_EXTENSIBILITY_BACKGROUND_CreateVisibleHighPriorityProcessAsUserInRemoteSession), _type) + execPath);
            }
            else
            {
                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    _logger.AddWarning(MiscUtils.GetCodePath(),string.Format(Catalog.GE(ResourceKeys.VUEM_TRIGGERED_TASK_EXTENSIBILITY_BACKGROUND_CreateVisibleHighPriorityProcessAsUserInRemoteSession_Success),_type,_userName));
                }
            }
            // On systems older than Vista the I/O priority step is skipped, but both handles are
            // still closed before returning.
            if (!VersionInfo.IsWindowsVistaOrGreater())
            {
                ProcessUtilities.CloseHandle(pi.hThread);
                ProcessUtilities.CloseHandle(pi.hProcess);
                return;
            }
            // Uses the new process id from pi to set normal I/O priority; a failure here is only
            // logged as a warning, and the handles are still closed.
            if (!ProcessUtilities.SetProcessIoPriority(pi.dwProcessId,
                ProcessIoPriority.Normal))
            {
                _logger.AddWarning(MiscUtils.GetCodePath(),Catalog.GE(ResourceKeys.VUEM_TRIGGERED_TASK_EXTENSIBILITY_BACKGROUND_SETPROCESSIO_FLAG) +_userName);
            }
            ProcessUtilities.CloseHandle(pi.hThread);
            ProcessUtilities.CloseHandle(pi.hProcess);
        }

        /// <summary>
        /// An enabled trigger has State 1, and its BuiltInTrigger, read from the JSON in
        /// ExtendableData, must equal this helper's type.
        /// </summary>
        private bool IsStartChgPswTriggerEvent(EventTrigger p)
        {
            // Both conditions must hold; State is checked first, so the JSON in ExtendableData is
            // parsed only for triggers whose State is 1.
            return
                p.State == 1 &&
                JsonHelper.GetSimpleJsonProperty<BuiltinTriggerType>(p.ExtendableData, @"BuiltInTrigger") == _type;
        }
    }
}
