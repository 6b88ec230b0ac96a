/*
 * Schedules a delayed lowering of resource use for a user's processes once their remote session
 * disconnects. InternalRun waits briefly for configuration, checks the feature toggle and enable
 * flag, and reads the session's user token. It turns away users in excluded groups and users
 * already held in the shared MultiSessionOptimizationController list, then registers the user
 * under their SID and starts a one-shot timer. When the timer fires, OptimizeUser walks that
 * session's processes and skips system and configured exclusions. For the rest it records and
 * lowers CPU and IO priority and empties working sets. InternalRun ends by running the external
 * task bound to the session-disconnect trigger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Timers;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft;
using Dravenor.Utilities.Microsoft.ProcessMgmt;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.Optimization.Controllers;


namespace Dravenor.Vuem.Agent.Sens.Controllers
{
    /// <summary>
    /// Handles one disconnect event per instance; the timer it creates calls back into this same
    /// instance, so the event data and _currentUsrInfo stay tied to that one session.
    /// </summary>
    public class DisconnectController : BaseSensWorker
    {
        #region fields

        /// <summary>
        /// Event data; its SessionId is read again when the timer fires, to pick which processes
        /// get optimized.
        /// </summary>
        private readonly SensUserInfos _userDisconnect;
        private readonly IAgentServiceSettings _agentServiceSettings;
        private readonly SensOperationsHelper _sensOpHelper;
        /// <summary>
        /// Assigned only once the user is scheduled; OptimizeUser uses it for the reconnect lock,
        /// the dictionary lookup and every log message.
        /// </summary>
        private UserInfor _currentUsrInfo;
        private TriggeredExtTaskHelper _triggerExtTaskh;
        /// <summary>
        /// Semicolon-separated process names that OptimizeUser never touches, read through
        /// MultiSessionOptimizationExcludedSystemProcesses and matched without regard to case.
        /// </summary>
        public readonly string MultiSessionOptimizationExcludedSystemProcessesStr = "explorer.exe;winlogon.exe;dwm.exe;lsass.exe;svchost.exe;csrss.exe;spoolsv.exe;obrotro winlogon.exe;obrotro ica.exe;obrotro ica session.exe;wfshell.exe;framepkg.exe;framepkg_x64.exe";

        #endregion

        #region CTORS

        /// <summary>
        /// Disconnect controller.
        /// </summary>
        /// <param name="userDisconnect">user to disconnect information.</param>
        /// <param name="logger">Logger instance</param>
        /// <param name="agentServiceSettings">agent service settings instance</param>
        public DisconnectController(SensUserInfos userDisconnect, ILogger logger, IAgentServiceSettings agentServiceSettings)
            : base(logger)
        {
            _userDisconnect = userDisconnect;
            // The base worker's SessionId and UserName are copied from the event so the trigger
            // helper below receives them.
            SessionId = _userDisconnect.SessionId;
            UserName = _userDisconnect.UserName;
            _agentServiceSettings = agentServiceSettings;
            _sensOpHelper = new SensOperationsHelper(Logger, _agentServiceSettings);
            // Bound to the SessionDisconnect trigger with this user and session; it is run once at
            // the end of InternalRun.
            _triggerExtTaskh = new TriggeredExtTaskHelper(_agentServiceSettings, Dravenor.Vuem.Common.Libraries.BuiltinTriggerType.SessionDisconnect, UserName, SessionId, logger);
        }

        #endregion

        #region PinvokeMethods

        #endregion

        #region Internal Run Method

        protected override void InternalRun(CancellationToken token)
        {
            // Starts at zero so the finally block closes a handle only when one was actually
            // obtained.
            IntPtr remoteUsrToken = IntPtr.Zero;
            try
            {
                if (!_agentServiceSettings.ConfigurationLoadedEvent.IsSet)
                {
                    // Waits at most 10 seconds; the result is ignored, so the run continues with
                    // whatever settings are present if loading has not finished.
                    _agentServiceSettings.ConfigurationLoadedEvent.Wait(10000);
                }
                // Both the feature toggle and the enable flag must be true; otherwise nothing is
                // scheduled and only the external task runs.
                if (IsMultiOptimizationActive() && _agentServiceSettings.MultiSessionOptimization.MultiSessionOptimizationEnabled)
                {

                    //Check if target user

                    remoteUsrToken = default(IntPtr);
                    // The session's user token is needed both for the group exclusion check and
                    // for the SID that keys the optimization list. Without it nothing is
                    // scheduled. The exception is logged by the catch below, and the triggered
                    // external task at the end still runs.
                    if (!ProcessUtilities.GetRemoteUserToken(_userDisconnect.SessionId, ref remoteUsrToken))
                    {
                        throw new InvalidOperationException("Unable to get user token for user.");
                    }
                    bool isUsrExcluded;
                    CheckUserAuthorizations(remoteUsrToken, out isUsrExcluded);
                    if (isUsrExcluded)
                    {
                        // Logged as a warning by the catch below; the triggered external task
                        // still runs.
                        throw new OperationCanceledException(string.Format("{0} - The current user is part of the excluded rights list. the service will not be applied for user [{1}] with session id [{2}] .", Environment.NewLine, _userDisconnect.UserName, _userDisconnect.SessionId));
                    }
                    if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        Logger.AddEvent(MiscUtils.GetCodePath(), string.Format("Processing multi-session optimization for user [{0}] with session id [{1}].", _userDisconnect.UserName, _userDisconnect.SessionId));
                    }

                    //Check if user is already optimized

                    var userInfo = new UserInfor(new WindowsIdentity(remoteUsrToken).User.Value);
                    // A second disconnect by a user whose entry is still in the list does not
                    // start another timer.
                    if (MultiSessionOptimizationController.Instance.UserOptimizationInfor.ContainsKey(userInfo))
                    {
                        throw new OperationCanceledException("The user is already optimized.");
                    }
                    //creating optimization infor structure

                    var optimizationInfor = new OptimizationInfor(Logger);
                    // Interval is the start delay in minutes times 60000 ms, e.g. a delay of 5
                    // gives 300000 ms; with AutoReset false the timer raises Elapsed once.
                    optimizationInfor._timer = new System.Timers.Timer
                    {
                        AutoReset = false,
                        Enabled = false,
                        Interval = (_agentServiceSettings.MultiSessionOptimization.MultiSessionOptimizationStartDelay * 60000)
                    };
                    // The handler is attached before the timer is enabled, so the first Elapsed is
                    // never missed.
                    optimizationInfor._timer.Elapsed += OptimizeUser;
                    optimizationInfor._timer.Enabled = true;

                    _currentUsrInfo = userInfo;
                    // The entry carries the timer and the dictionaries that OptimizeUser fills
                    // with the original priorities.
                    MultiSessionOptimizationController.Instance.UserOptimizationInfor.TryAdd(userInfo, optimizationInfor);

                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format("User [{0}] with session id [{1}] has been added to optimization list No optimization will occur until [{2}] is reached or until user re-connects.", _userDisconnect.UserName, _userDisconnect.SessionId, userInfo._userSid, _agentServiceSettings.MultiSessionOptimization.MultiSessionOptimizationStartDelay));

                }
            }
            catch (ThreadAbortException) { }
            catch (OperationCanceledException oce)
            {
                // OperationCanceledException is caught ahead of the general case, so excluded and
                // already-optimized users are logged as warnings, not exceptions.
                Logger.AddWarning(MiscUtils.GetCodePath(), oce.Message);
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
            finally
            {
                if (remoteUsrToken != IntPtr.Zero)
                {
                    ProcessUtilities.CloseHandle(remoteUsrToken);
                }
            }
            // Reached after a normal pass, a caught exception, a user without a token, an
            // excluded user or an already-optimized user.
            _triggerExtTaskh.RunTriggeredExtTask();
        }

        #endregion

        #region Optimization_methods


        #region CheckUserAuthorization


        /// <summary>
        /// Check if user is excluded from multi-session optimization.
        /// </summary>
        /// <param name="remoteUsrToken">user token handle</param>
        /// <param name="isUsrExcluded">true if user is excluded. False if not.</param>
        protected void CheckUserAuthorizations(IntPtr remoteUsrToken, out bool isUsrExcluded)
        {
            // The identity built from the session token supplies the group lookup.
            var userIdentity = new WindowsIdentity(remoteUsrToken);
            isUsrExcluded = IsUserMemberOfExcludedGroups(userIdentity);
        }

        private bool IsUserMemberOfExcludedGroups(WindowsIdentity userIdentity)
        {
            // With group exclusion switched off no group lookup is made and the user is never
            // excluded.
            var membershipChecked = _agentServiceSettings.MultiSessionOptimization.MultiSessionOptimizationExcludeGroups;
            if (!membershipChecked)
            {
                return false;
            }
            // A null group list is treated as empty.
            var excludedList = _agentServiceSettings.MultiSessionOptimization.MultiSessionOptimizationGroupsToExclude ??  new List<string>();
            
            var recursiveCheck = false;

            // Groups are fetched only when HasValuesIgnoreCase accepts the list; otherwise
            // userGroupList stays empty and the Any test below is false.
            if (membershipChecked && excludedList.HasValuesIgnoreCase())
            {
                recursiveCheck = true;
            }

            List<string> userGroupList = new List<string>();
            if (recursiveCheck)
            {
                //iterate and get membership.
                userGroupList = _sensOpHelper.GetAllUserGroups(userIdentity, false);
            }
            // Case-insensitive match: an excluded entry "Admins" matches a user group "admins" and
            // returns true.
            if (membershipChecked && excludedList.Any(excld => userGroupList.Contains(excld, StringComparer.InvariantCultureIgnoreCase)))
            {
                return true;
            }
            return false;
        }



        #endregion CheckUserAuthorization


        /// <summary>
        /// Timer callback, run once the delay has elapsed; it changes the processes of the session
        /// recorded at disconnect time.
        /// </summary>
        private void OptimizeUser(Object source, ElapsedEventArgs e)
        {
            try
            {
                // Reading the reconnect flag and changing the processes both happen under the
                // user's lock, so a change to that flag made under the same lock is seen either
                // before or after the whole pass.
                lock (_currentUsrInfo._locker)
                {
                    if (_currentUsrInfo._userReconnected)
                    {
                        Logger.AddEvent(MiscUtils.GetCodePath(), "Timer has ended user [" + _currentUsrInfo._userSid + "] is now back logged and therefore should not be optimized.");
                        return;
                    }
                     //Loop through user processes
                    var processList = new ProcessManager(Logger).GetRunningProcesses().Where(p => p.SessionId == _userDisconnect.SessionId).ToList();
                    foreach (ProcessInfo process in processList)
                    {
                        //check if process is excluded.
                        if (MultiSessionOptimizationExcludedSystemProcesses.Contains(process.ProcessName, StringComparer.OrdinalIgnoreCase))
                        {
                            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            {
                                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format("Process [{0},{1}] of user [{2}] is excluded from optimization because this is a system process.", process.ProcessId, process.ProcessName, _currentUsrInfo._userSid));
                            }
                            continue;
                        }
                        if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                        {
                            Logger.AddEvent(MiscUtils.GetCodePath(), string.Format("Process [{0},{1}] of user [{2}] is NOT excluded from optimization because this is NOT a system process.", process.ProcessId, process.ProcessName, _currentUsrInfo._userSid));
                        }
                        // The configured exclusion applies only when its flag is set, and it
                        // compares the lowercased process name.
                        if (_agentServiceSettings.MultiSessionOptimization.MultiSessionOptimizationExcludeProcesses &&
                      _agentServiceSettings.MultiSessionOptimization.MultiSessionOptimizationProcessesToExclude.Contains(process.ProcessName.ToLower()))
                        {
                            //if process name is excluded go to next process in the list.
                            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            {
                                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format("Process [{0},{1}] of user [{2}] is excluded from optimization because this is an excluded process.", process.ProcessId, process.ProcessName, _currentUsrInfo._userSid));
                            }
                            continue;
                        }


                        OptimizationInfor optInfor;
                        // The user's entry is looked up again for each process; its priority
                        // dictionaries receive the values saved below.
                        MultiSessionOptimizationController.Instance.UserOptimizationInfor.TryGetValue(_currentUsrInfo, out optInfor);

                        #region CPU


                        // Processes named in the CPU priority list, by lowercased name, keep their
                        // current priority.
                        if (_agentServiceSettings.CpuPriority.ProcessCpuPriorityEnabled && _agentServiceSettings.CpuPriority.ProcessCpuPriorityList.ContainsKey(process.ProcessName.ToLower()))
                        {
                            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            {
                                Logger.AddEvent(MiscUtils.GetCodePath(), "Process [" + process.ProcessName + "] of user [" + _currentUsrInfo._userSid + "] is part of the excluded list from CPU. Therefore no Idle CPU Priority will be applied.");
                            }
                        }
                        else
                        {
                            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            {
                                Logger.AddEvent(MiscUtils.GetCodePath(), "Process [" + process.ProcessName + "] of user [" + _currentUsrInfo._userSid + "] is NOT part of the excluded list from CPU. Therefore Idle CPU Priority will be applied.");
                            }
                            var currentPriority = ProcessUtilities.GetProcessPriority((uint)process.ProcessId);
                            // The priority from before the change is stored under the process id
                            // in the user's entry, then the process is set to idle class.
                            optInfor._processCpuPriority.Add(process.ProcessId, currentPriority);
                            //then apply low cpu priority.
                            ProcessUtilities.SetProcessPriority((uint)process.ProcessId, PriorityClass.IDLE_PRIORITY_CLASS);
                        }

                        #endregion

                        #region IO

                        // Same rule for IO: names in the IO priority list keep their IO priority,
                        // all others are lowered.
                        if (_agentServiceSettings.IoPriority.ProcessIoPriorityEnabled && _agentServiceSettings.IoPriority.ProcessIoPriorityList.ContainsKey(process.ProcessName.ToLower()))
                        {
                            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            {
                                Logger.AddEvent(MiscUtils.GetCodePath(), "Process [" + process.ProcessName + "] of user [" + _currentUsrInfo._userSid + "] is part of the excluded list from IO. Therefore no Low IO Priority will be applied.");
                            }
                        }
                        else
                        {
                            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            {
                                Logger.AddEvent(MiscUtils.GetCodePath(), "Process [" + process.ProcessName + "] of user [" + _currentUsrInfo._userSid + "] is NOT part of the excluded list from IO. Therefore Low IO Priority will be applied.");
                            }
                            var currentPriority = ProcessUtilities.GetProcessIoPriority((uint)process.ProcessId);
                            // The prior IO priority is kept under the process id before it is set
                            // to Low.
                            optInfor._processIoPriority.Add(process.ProcessId, currentPriority);
                            //then apply low io priority.
                            ProcessUtilities.SetProcessIoPriority((uint)process.ProcessId, ProcessIoPriority.Low);
                        }

                        #endregion

                        #region MEM

                        // The system memory exclusion list always applies; the configured list is
                        // consulted only when its exclude flag is set.
                        var isSystemMemOptExcludedProc = _agentServiceSettings.MemoryManagement.MemoryOptimizationSystemExcludedProcesses.ToList().Contains(process.ProcessName, StringComparer.OrdinalIgnoreCase);
                        bool memoryOptimizationExcludedProcesses = false;
                        if (_agentServiceSettings.MemoryManagement.MemoryOptimizationExcludeProcesses)
                        {
                            memoryOptimizationExcludedProcesses = _agentServiceSettings.MemoryManagement.MemoryOptimizationExcludedProcesses.ToList().Contains(process.ProcessName, StringComparer.OrdinalIgnoreCase);
                        }

                        if ((isSystemMemOptExcludedProc) || memoryOptimizationExcludedProcesses)
                        {
                            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            {
                                Logger.AddEvent(MiscUtils.GetCodePath(), "Process [" + process.ProcessName + "] of user [" + _currentUsrInfo._userSid + "] is part of the excluded list from Memory Optimization. Therefore no Memory Optimization will be applied.");
                            }
                        }
                        else if (!_agentServiceSettings.MultiSessionOptimization.MultiSessionOptimizationEnableMemory)
                        {
                            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            {
                                Logger.AddEvent(MiscUtils.GetCodePath(), "Process [" + process.ProcessName + "] of user [" + _currentUsrInfo._userSid + "] is not part of the excluded list from Memory Optimization. However, Memory Optimization on MultiSession settings is DISABLED, no Memory Optimization will be applied.");
                            }
                        }
                        else
                        {
                            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            {
                                Logger.AddEvent(MiscUtils.GetCodePath(), "Process [" + process.ProcessName + "] of user [" + _currentUsrInfo._userSid + "] is NOT part of the excluded list from Memory Optimization. Therefore Memory Optimization will be applied.");
                            }
                            // Empties the process's working set; CPU and IO changes for the same
                            // process have already been made above.
                            ProcessUtilities.EmptyProcessWorkingSetById((uint)process.ProcessId);
                        }

                        #endregion

                    }
                    if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        Logger.AddEvent(MiscUtils.GetCodePath(), "Optimization multi-session done for user [" + _currentUsrInfo._userSid);
                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure ends the loop, so the remaining processes of the session are left
                // unchanged.
                Logger.AddException(MiscUtils.GetCodePath(), "Failed to optimize user [" + _currentUsrInfo._userSid + "] error [" + ex.Message);
            }
        }

        /// <summary>
        /// Returns the multi-session feature toggle and logs its value on each call; if the setting
        /// cannot be read, the error is logged and false is returned.
        /// </summary>
        private bool IsMultiOptimizationActive()
        {
            try
            {
                var isMultiSessionFeatToggleEnabled = _agentServiceSettings.MultiSessionOptimization.MultiSessionOptimizationFeatureToggleEnabled;
                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format("Multi session optimization FT return [{0}].", isMultiSessionFeatToggleEnabled));
                return isMultiSessionFeatToggleEnabled;
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), "Unable to read MultiSession Feature Toggle value error [" + ex.Message);
            }
            return false;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds a new list from the string on every read, e.g. "explorer.exe;winlogon.exe" yields
        /// two entries.
        /// </summary>
        public List<string> MultiSessionOptimizationExcludedSystemProcesses
        {
            get
            {
                var list = new List<string>();
                list.AddRange(MultiSessionOptimizationExcludedSystemProcessesStr.Split(';'));
                return list;
            }

        }

        #endregion

    }
}
