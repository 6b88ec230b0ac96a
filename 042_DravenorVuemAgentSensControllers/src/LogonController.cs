/*
 * Runs the logon sequence for one queued session user and, if every check passes, starts an agent
 * process inside that session. InternalRun drives it in order. It waits for configuration and the
 * session's userinit shell event, then checks that the session and user qualify. It takes the
 * session user's token to get the SID and admin status, then waits for the profile hive, applies
 * registry and per-user settings, waits for a shell process, and launches the agent. All polling
 * loops share one pacing pair: a one-shot timer sets an AutoResetEvent, and WaitOne re-arms the
 * timer for 100 ms, so each loop pass takes about 100 ms. Every helper that reads _userSid must
 * run after CheckUserAuthorizations has filled it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using Microsoft.Win32;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Obrotro;
using Dravenor.Utilities.Microsoft.ProcessMgmt;
using Dravenor.Utilities.Microsoft.RDS;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Agent.Libraries.Policies.Controllers.AgentHost;

namespace Dravenor.Vuem.Agent.Sens.Controllers
{
    /// <summary>
    /// One instance handles one queued logon; InternalRun is the override that receives the
    /// cancellation token and does all the work.
    /// </summary>
    public class LogonController : BaseSensWorker
    {
        /// <summary>
        /// Paces every polling loop: the timer callback sets it and WaitOne consumes the signal, so
        /// each Set releases exactly one wait.
        /// </summary>
        private readonly AutoResetEvent _waitLoop = new AutoResetEvent(false);
        /// <summary>
        /// Queued logon data (session id, user name, protocol type) that every step of the run
        /// reads.
        /// </summary>
        private readonly SensUserInfos _queuedLogon;
        private readonly VuemAgentServiceHistoryController _taskHistoryController;
        private readonly IAgentServiceSettings _settings;
        private readonly SensOperationsHelper _agentLaunchOperationsController;
        /// <summary>
        /// Per-session monitoring values; used here only to look up the session GUID passed on the
        /// agent command line.
        /// </summary>
        private readonly SessionsMonitoringValues _sessionStates;
        /// <summary>
        /// Shared by InternalRun's finally block and WaitOne, so the timer is never re-armed after
        /// it has been stopped and disposed.
        /// </summary>
        private readonly object _finalizeLocker = new object();

        /// <summary>
        /// Set when InternalRun had to block on the configuration-loaded event because it was not
        /// yet set on entry.
        /// </summary>
        internal bool configurationWaited;
        /// <summary>
        /// 1 means no run is active and the timer may be gone; 0 means the run is active and the
        /// timer may be re-armed. It starts at 1, the constructor sets 0, and InternalRun's finally
        /// block sets 1 again.
        /// </summary>
        private        int  _empty         = 1;
        /// <summary>
        /// Captured at the start of InternalRun so the polling helpers can throw once cancellation
        /// is requested.
        /// </summary>
        private CancellationToken _taskToken;
        /// <summary>
        /// One-shot timer that fires once at construction, then is re-armed for a single 100 ms
        /// shot by each WaitOne while the run is active.
        /// </summary>
        private readonly Timer    _waitLoopTimer;
        /// <summary>
        /// Filled by CheckUserAuthorizations in InternalRun; every registry helper reads its Value,
        /// so none of them may be called before that point.
        /// </summary>
        private SecurityIdentifier _userSid;
        /// <summary>
        /// True when the session user is an administrator; it gates the admin skips for agent
        /// launch, environmental settings and USV settings.
        /// </summary>
        private bool _isAdmin;

        /// <summary>
        /// Copies the session id and user name from the queued logon and builds the history and
        /// operations helpers on the shared logger and settings.
        /// </summary>
        public LogonController(SensUserInfos queuedlogon, ILogger logger, IAgentServiceSettings agentServiceSettings)
            : base(logger)
        {
            _queuedLogon = queuedlogon;
            SessionId = _queuedLogon.SessionId;
            UserName = _queuedLogon.UserName;
            _settings = agentServiceSettings;
            _sessionStates = _settings.SessionsMonitoringValues;
            
            _taskHistoryController = new VuemAgentServiceHistoryController(Logger, _settings);
            _agentLaunchOperationsController = new SensOperationsHelper(Logger, _settings);

            // The timer gets due time 0 and no period, so it fires once right away and pre-sets
            // the wait event; the first WaitOne therefore returns almost at once. The active state
            // is set under the same lock that the finally block later uses to shut the timer down.
            lock (_finalizeLocker)
            {
                SetEmpty(false);
                //Don't set to AutoInstant because we wanna lock after change. 
                //Instant = we continue before timer is done, no so accurate.
                _waitLoopTimer = new Timer(SignalWaitLoop, null, 0, Timeout.Infinite);
            }
        }

        #region ProperysesFields

        /// <summary>
        /// Atomic read: CompareExchange swaps 1 for 1, which changes nothing, and returns the
        /// current value, so the result is true only when _empty holds 1.
        /// </summary>
        private bool IsEmpty()
        {
            // ReSharper disable once RedundantCast -> for lock
            return (Interlocked.CompareExchange(ref _empty, 1, 1) == 1);
        }

        /// <summary>
        /// Stores 1 for empty and 0 for active, atomically.
        /// </summary>
        private void SetEmpty(bool isEmpty)
        {
            Interlocked.Exchange(ref _empty, isEmpty ? 1 : 0);
        }

        #endregion

        /// <summary>
        /// Every early return or exception still reaches the finally block, which closes the user
        /// token and shuts the timer down.
        /// </summary>
        protected override void InternalRun(CancellationToken token)
        {
          
            // Zero means no token was obtained; the finally block closes only a non-zero handle.
            nint hRemoteUserToken = default;

            try
            {
                //Init internals
                _taskToken = token;

                //Check settings sync
                if (!_settings.ConfigurationLoadedEvent.IsSet)
                {
                    // Waits at most 10000 ms; the run goes on afterward whether or not the event
                    // was set.
                    _settings.ConfigurationLoadedEvent.Wait(10000);
                    configurationWaited = true;
                }

                //Wait for console to be attached  
                /// <see cref="https://support.obrotro.com/article/CTX113099"/>
                WaitForConsoleAttached();

                // With launch-on-logon off, nothing else runs, not even the profile or registry
                // work.
                if (!_settings.AgentServiceActions.LaunchAgentOnLogon)
                    return;

                //Is it a legit user ?
                bool isLegitTsUser = _queuedLogon.SessionId != 0 && _queuedLogon.ProtocolType != 0;
                // Goes on only for a session with a non-zero session id and a non-zero protocol
                // type, or when virtual desktop compatibility is on. For example, session 0 or
                // protocol type 0 ends the run here unless that option is set.
                if (!(_settings.AgentServiceActions.EnableVirtualDesktopCompatibility || isLegitTsUser))
                {
                    return;
                }

                #region Impersonate

                // The token of the user in the logon session is needed to read the SID and admin
                // status; on failure the run logs and ends.
                if (!ProcessUtilities.GetRemoteUserToken(_queuedLogon.SessionId,
                    ref hRemoteUserToken))
                {
                    Logger.AddException(MiscUtils.GetCodePath(), MsgStringSens.Launch_Unable_impersonate);
                    return;
                }

                #endregion

                // Grab our user sid
                _agentLaunchOperationsController.CheckUserAuthorizations(hRemoteUserToken, out _isAdmin, out var isUserExempts, out _userSid);

                // Exempt users stop the run before any profile or registry work.
                if (isUserExempts)
                {
                    Logger.AddWarning(MiscUtils.GetCodePath(), string.Format(MsgStringSens.Launch_Cancelled_UserExempts, Environment.NewLine, _queuedLogon.UserName, _queuedLogon.SessionId));
                    return;
                }

                // Admins are skipped unless agent launch for admins is allowed in settings.
                if (_isAdmin && !_settings.AgentServiceActions.ProcessAgentLaunchForAdmins)
                {
                    Logger.AddWarning(MiscUtils.GetCodePath(), MsgStringSens.Launch_Cancelled_UserIsAdmin + _queuedLogon.UserName);
                    return;
                }

                #region PostLogon

                //Check if profile is fully loaded
                WaitForProfileLoad();
                // Runs after WaitForProfileLoad, which polls until the user's key appears under
                // HKEY_USERS.
                ShellIconSizeIntegrityCheck();

                // The redirects subkey is created and its access set only when environmental
                // settings, process management or USV configuration is enabled.
                if (_settings.EnvironmentalSettings.ProcessEnvironmentalSettings ||
                    _settings.ProcessManagement.EnableProcessesManagement        ||
                    _settings.MicrosoftUsv.ProcessUsvConfiguration)
                {
                    CreatePolicyHiveIfNotExisting();
                    SetPolicyHivesSecurity();
                }

                // Failures in these registry steps are logged, and the run continues.
                if (!_agentLaunchOperationsController.FixDisableLocalMachineRun(_userSid.Value))
                    Logger.AddException(MiscUtils.GetCodePath(), string.Concat(MsgStringSens.CreateRunOnce_Registry, _queuedLogon.UserName));

                if (!_taskHistoryController.CreateUserTasksCacheRoot(_userSid.Value))
                    Logger.AddException(MiscUtils.GetCodePath(), string.Concat(MsgStringSens.CreateCacheTask_Registry, _queuedLogon.UserName));

                #region Launch user settings

                // USV settings are applied before environmental settings; each helper returns at
                // once when its setting is off.
                ProcessUsvSettings();
                ProcessEnvironmentalSettings();

                #endregion

                // Failure to create the UI agent's initial registry values is logged only; the
                // launch still proceeds.
                if (!_agentLaunchOperationsController.CreateUiAgentInitialRegistrySettings(_userSid.Value))
                    Logger.AddException(MiscUtils.GetCodePath(), string.Concat(MsgStringSens.CreateAgentRegistry_Error, _queuedLogon.UserName));

                #endregion
                //Wait for user shell or taskbar to be created
                WaitForShellStart(out var isWfshellStarted, out var isPicaShellStarted, out var isRdpshellStarted, out var isExplorerStarted);

                // Stays empty when no wfshell, Pica or rdpshell process was found; that emptiness
                // later selects the full-desktop path.
                var shellInitializationProcess = string.Empty;
                // At most one of the four flags can be true, because WaitForShellStart stops at
                // the first shell it finds, in the order wfshell, Pica, rdpshell, explorer.
                if (isWfshellStarted || isPicaShellStarted || isRdpshellStarted)
                {
                    if (isWfshellStarted && _settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        Logger.AddWarning(MiscUtils.GetCodePath(),
                            MsgStringSens.WaitShellLoad_Wfshell_Ok + _queuedLogon.UserName);
                    }

                    if (isPicaShellStarted && _settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        Logger.AddWarning(MiscUtils.GetCodePath(),
                            MsgStringSens.WaitShellLoad_Picashell_Ok + _queuedLogon.UserName);
                    }

                    if (isRdpshellStarted && _settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        Logger.AddWarning(MiscUtils.GetCodePath(),
                            MsgStringSens.WaitShellLoad_Rdpshell_Ok + _queuedLogon.UserName);
                    }

                    //Is Shell seamless RemoteApp
                    shellInitializationProcess = ComputeShellProcess(isPicaShellStarted);

                    if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        Logger.AddWarning(MiscUtils.GetCodePath(),
                            string.Format(MsgStringSens.WaitShellLoad_Get_Shell, _queuedLogon.UserName, shellInitializationProcess));
                    }
                }

                // Full-desktop path: taken when no initial program was obtained, including when no
                // shell appeared within the wait, or when explorer was the shell found. A seamless
                // shell with a non-empty initial program skips the explorer wait, the ie4uinit
                // check and the startup delay.
                if (string.IsNullOrEmpty(shellInitializationProcess) | isExplorerStarted)
                {
                    // If explorer was already detected by WaitForShellStart, this second wait is
                    // skipped.
                    if (!isExplorerStarted)
                    {
                        //Wait until explorer loaded
                        WaitForDesktopExplorer();
                    }

                    // The ie4uinit wait can be bypassed by setting; the startup delay below still
                    // applies.
                    if (!_settings.ServiceAdvancedOptions.ByPassie4UinitCheck)
                    {
                        //Process IE4Uinit Checking
                        Processie4UinitChecks();
                    }

                    //Won't start the agent until dely is over
                    ExecStartupDelay();
                }

                //At this point, user shell is loaded, regitry setted, roamed profile. We can launch the agent
                var vuemAgentPath = string.Empty;

                //Creates agent instance params and path
                ComputeAgentProcessInformations(ref vuemAgentPath, shellInitializationProcess);


                //Launch Visible Agent Context
                LaunchAgentInstance(vuemAgentPath);
            }
            //ReSharper disable once RedundantCatchClause
            catch (ThreadAbortException)
            {
                // A thread abort ends the run quietly; the finally block still runs.
                return;
            }
            catch (OperationCanceledException)
            {
                // Cancellation thrown by ThrowIfCancellationRequested in the polling helpers lands
                // here and ends the run without logging.
                return;
            }
            //ReSharper disable once RedundantCatchClause
            catch (Exception ex)
            {
                // Any other failure, including the ArgumentNullException for an empty agent path,
                // is logged by message only and ends the run before launch.
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return;
            }
            finally
            {
                //Close
                if (hRemoteUserToken != default)
                    ProcessUtilities.CloseHandle(hRemoteUserToken);
                // Stopping and disposing the timer and then marking empty inside the lock means a
                // WaitOne on another thread either re-arms before this block or sees empty and
                // leaves the timer alone.
                lock (_finalizeLocker)
                {
                    _waitLoopTimer.Change(-1, -1);
                    _waitLoopTimer.Dispose();
                    SetEmpty(true);
                }
            }
        }
      
        /// <summary>
        /// Timer callback; each firing releases one pending or future WaitOne.
        /// </summary>
        private void SignalWaitLoop(object e)
        {
            _waitLoop.Set();
        }

        /// <summary>
        /// Blocks until the timer signals, then re-arms it for one shot 100 ms later, so
        /// consecutive calls are about 100 ms apart.
        /// </summary>
        private void WaitOne()
        {
            _waitLoop.WaitOne();
            // IsEmpty is checked under the same lock as the finally block, so Change is never
            // called on a disposed timer.
            lock (_finalizeLocker)
            {
                //can be switched to False in SetEmpty(True)...
                if (!IsEmpty())
                    _waitLoopTimer.Change(100, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Launches the agent based upon settings
        /// </summary>
        /// <param name="vuemAgentPath"></param>
        protected void LaunchAgentInstance(string vuemAgentPath)
        {
            // Filled by the create call with the new process and thread handles and process id.
            // The command line becomes " -uid <agent file path> -sid <session GUID> -hid <hardware
            // id>"; when the session has no GUID, the Guid default is used.
            ProcessInformation hProcess = default;
            // Start process and inherit handles.
            if (!ProcessUtilities.CreateVisibleHighPriorityProcessAsUserInRemoteSession(_queuedLogon.SessionId,
                @" -uid " + vuemAgentPath + @" -sid " +
                _sessionStates.GetSessionGuid(_queuedLogon.SessionId).GetValueOrDefault() + @" -hid " +
                _settings.RuntimeValues.HardwareId,
                ref hProcess))
            {
                Logger.AddException(MiscUtils.GetCodePath(),
                    MsgStringSens.LaunchAgent_Unable_to_Start + vuemAgentPath);
            }
            else if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    MsgStringSens.LaunchAgent_Started + _queuedLogon.UserName);

            //Check OS version compatibility (post XP/W2003)
            if (!VersionInfo.IsWindowsVistaOrGreater())
            {
                //Close
                ProcessUtilities.CloseHandle(hProcess.hThread);
                // On systems older than Vista only the handles are closed; the IO priority is not
                // set.
                ProcessUtilities.CloseHandle(hProcess.hProcess);
                return;
            }

            //Set IO Priority
            if (!ProcessUtilities.SetProcessIoPriority(hProcess.dwProcessId, ProcessIoPriority.ProcessIoPriorityHigh))
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    MsgStringSens.LaunchAgent_Failed_To_Set_IO_Priority + _queuedLogon.UserName);

            //Close
            ProcessUtilities.CloseHandle(hProcess.hThread);
            // Closing both handles releases this service's references; it does not stop the
            // started process.
            ProcessUtilities.CloseHandle(hProcess.hProcess);
        }

        /// <summary>
        /// Computes the agent file path and its invokation parameters
        /// </summary>
        /// <param name="vuemAgentPath"></param>
        /// <param name="sessInitProgName"></param>
        protected void ComputeAgentProcessInformations(ref string vuemAgentPath, string sessInitProgName)
        {
            // An empty agent path is logged and thrown; InternalRun's general catch logs it again
            // and ends the run before any launch.
            if (string.IsNullOrEmpty(_settings.RuntimeValues.AgentPath))
            {
                Logger.AddException(MiscUtils.GetCodePath(),
                    MsgStringSens.CannotLaunchAgentEmptyAgentPathFromXml);
                throw new ArgumentNullException(_settings.RuntimeValues.AgentPath);
            }

            // vuemAgentPath arrives empty from InternalRun, so this yields the configured
            // directory. For example, "C:\Agent" gets a trailing backslash below and then the file
            // name, giving "C:\Agent\" plus the file name.
            vuemAgentPath = vuemAgentPath + _settings.RuntimeValues.AgentPath;

            // Adds a trailing backslash only when the path does not already end with one, so the
            // file name never fuses with the directory.
            if (MiscUtils.Right(vuemAgentPath, 1) != @"\")
                vuemAgentPath = vuemAgentPath + @"\";

            //Agent in command line
            if (!string.IsNullOrEmpty(sessInitProgName)
                && _settings.AgentServiceActions.ExecuteOnlyCmdAgentInPublishedApplications)
            {
                // A non-empty initial program means a seamless published application. With the
                // cmd-only option on, the command-line agent file is used whatever AgentType says.
                if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    Logger.AddWarning(MiscUtils.GetCodePath(),
                        string.Format(MsgStringSens.LaunchAgent_Only_Cmd_Agent_Published, _queuedLogon.UserName, _queuedLogon.SessionId));

                vuemAgentPath = vuemAgentPath + _settings.AgentServiceValues.CmdAgentFileName;
                return;
            }

            //Launch cmd or ui agent
            switch (_settings.AgentServiceActions.AgentType)
            {
                // Any unlisted agent type falls through to the UI agent file through the default
                // label.
                case VuemAgentType.Ui:
                default:
                    vuemAgentPath = vuemAgentPath + _settings.AgentServiceValues.UiAgentFileName;
                    break;
                case VuemAgentType.Cmd:
                    vuemAgentPath = vuemAgentPath + _settings.AgentServiceValues.CmdAgentFileName;
                    break;
            }
        }

        /// <summary>
        /// The delay is divided by 100 to count 100 ms WaitOne steps. For example, 2500 gives 25
        /// steps, about 2.5 s, and integer division means 250 gives only 2 steps. Zero or a
        /// negative value returns at once.
        /// </summary>
        private void ExecStartupDelay()
        {
            if (_settings.ServiceAdvancedOptions.AgentDesktopsExtraLaunchDelay <= 0)
                return;

            var newTime = 0;
            if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                Logger.AddWarning(MiscUtils.GetCodePath(), MsgStringSens.WaitShellLoad_Wait_ForAgent + _queuedLogon.UserName);
            while (newTime < _settings.ServiceAdvancedOptions.AgentDesktopsExtraLaunchDelay / 100)
            {
                // Checked on each step, so a cancelled run leaves the delay within about one step.
                _taskToken.ThrowIfCancellationRequested();
                WaitOne();

                newTime++;
            }

            if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    MsgStringSens.WaitShellLoad_Wait_ForAgent_Before_Extralaunchdelay + _queuedLogon.UserName);
        }

        /// <summary>
        /// Watches for any IE4UinitProcess instances. Blocks until all instances are terminated.
        /// Return when terminated or timeout
        /// </summary>
        protected void Processie4UinitChecks()
        {
            // Compares the per-user RunOnce value IE4_Nogrigri with the value of the same name
            // under the machine CurrentVersion key. Equal values, including both missing and read
            // as empty, end the method with no wait; otherwise it polls for ie4uinit in the
            // session.
            if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    MsgStringSens.WaitShellLoad_Checking_Ie4UInit_Need_Ok + _queuedLogon.UserName);

            var timeout = 0;

            //Get Ie4uinit access
            var userRunOnceKey =
                Registry.Users.OpenSubKey(_userSid.Value +
                                          @"\Software\Microsoft\Windows\CurrentVersion\Explorer\RunOnce");
            var valueStringBefore = string.Empty;
            // A missing RunOnce key leaves the per-user value empty for the comparison.
            if (userRunOnceKey != null)
                valueStringBefore = (string)userRunOnceKey.GetValue("IE4_Nogrigri", string.Empty);

            var valueStringAfter = string.Empty;
            using (var regKey = Registry.LocalMachine.OpenSubKey(
                @"Software\Microsoft\Windows\CurrentVersion"))
            {
                if (regKey != null)
                    valueStringAfter = (string)regKey.GetValue("IE4_Nogrigri", string.Empty);
            }

            if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    string.Format(MsgStringSens.WaitShellLoad_Check_Ie4UInit_Values, _queuedLogon.UserName, valueStringBefore, valueStringAfter));

            //If no change in IE4_Nogrigri, assuming OS, continue
            if (valueStringBefore == valueStringAfter)
                return;

            if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    string.Format(MsgStringSens.WaitShellLoad_Checking_Ie4UInit_Setting, _queuedLogon.UserName, valueStringBefore, valueStringAfter));

            // The loop ends once one ie4uinit process in the session has been waited on, or after
            // the counter passes 120000. It counts 100 per pass, so that is about 1201 passes of
            // roughly 100 ms.
            var finished = false;
            while (!finished && timeout <= 120000)
            {
                _taskToken.ThrowIfCancellationRequested();
                //Find our process
                var jobs = from p in Process.GetProcessesByName("ie4uinit")
                           where p.SessionId == (int)_queuedLogon.SessionId
                           select p;

                // Only the first matching process is waited on, for up to 120000 ms; the loop is
                // then marked finished.
                foreach (var p in jobs)
                {
                    //Wait until process finish
                    // ReSharper disable once PossibleLossOfFraction
                    p.WaitForExit(120000);

                    // Clear up
                    p.Close();
                    finished = true;

                    break;
                }

                // Also runs after a process was handled, so one more ~100 ms step passes before
                // the while check exits.
                WaitOne();
                timeout = timeout + 100;
            }

            if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    MsgStringSens.WaitShellLoad_Checking_Ie4UInit_Exited + _queuedLogon.UserName);
        }

        /// <summary>
        /// Wait for explorer to load in session
        /// </summary>
        protected void WaitForDesktopExplorer()
        {
            // Counts 100 per pass, so the cap of 120000 allows 1201 passes, roughly two minutes.
            var desktopLaunchTimeout = 0;

            if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    MsgStringSens.WaitShellLoad_Checking_Explorer_Load + _queuedLogon.UserName);

            while (desktopLaunchTimeout <= 120000)
            {
                //We don't have to wait as long as userinit and explorer
                //because we are in the normal logon proccess.
                _taskToken.ThrowIfCancellationRequested();
                //Find our process
                var explorer = Process.GetProcessesByName("explorer");
                // Stops as soon as any explorer process belongs to the logon session; explorer in
                // other sessions is ignored.
                if (explorer.Any(p => p.SessionId == (int)_queuedLogon.SessionId))
                    break;

                WaitOne();
                desktopLaunchTimeout = desktopLaunchTimeout + 100;
            }

            // The same completion message is logged whether explorer was found or the wait ran
            // out.
            if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    MsgStringSens.WaitShellLoad_Explorer_Loaded + _queuedLogon.UserName);
        }

        /// <summary>
        /// Evaluates the session shell initialization process
        /// </summary>
        /// <param name="picaShellStarted"></param>
        /// <returns></returns>
        private string ComputeShellProcess(bool picaShellStarted)
        {
            // With a Pica shell the initial program comes from the product helper, otherwise from
            // the RDS helper; an empty result sends InternalRun down the full-desktop path.
            var shellInitializationProcess = picaShellStarted
                ? ObrotroProductsInfos.XdInitialProgram((int)_queuedLogon.SessionId)
                : RdsHelper.GetRdsInitialProgram((int)_queuedLogon.SessionId);
            return shellInitializationProcess;
        }

        /// <summary>
        /// Wait for shell processes to start as un appsray seamless application (esperience feature since XA650)
        /// </summary>
        /// <param name="wfshellStarted"></param>
        /// <param name="picaShellStarted"></param>
        /// <param name="rdpshellStarted"></param>
        /// <param name="explorerStarted"></param>
        protected void WaitForShellStart(out bool wfshellStarted, out bool picaShellStarted, out bool rdpshellStarted,
            out bool explorerStarted)
        {
            // Counts 100 per pass; polling stops after 120000, about two minutes, or at the first
            // shell found.
            var desktopLaunchTimeout = 0;
            // All four flags start false, so a timeout reports none of them and InternalRun falls
            // back to waiting for explorer.
            explorerStarted = false;
            wfshellStarted = false;
            picaShellStarted = false;
            rdpshellStarted = false;

            if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    MsgStringSens.WaitShellLoad_Waiting_Shell_Load + _queuedLogon.UserName);

            while (desktopLaunchTimeout <= 120000)
            {
                _taskToken.ThrowIfCancellationRequested();
                //(SELF) Is Wfshell Started Yet
                var wfproc = Process.GetProcessesByName("wfshell");
                // Only processes in the logon session count; a wfshell in another session is
                // ignored.
                wfshellStarted = wfproc.Any(p => p.SessionId == _queuedLogon.SessionId);
                if (wfshellStarted)
                    break;

                //(XA) Is Pica Started Yet
                var picaproc = Process.GetProcessesByName("Pica");
                picaShellStarted = picaproc.Any(p => p.SessionId == _queuedLogon.SessionId);
                if (picaShellStarted)
                    break;

                //(RDP) Is RDP Started Yet
                var rdpproc = Process.GetProcessesByName("rdpshell");
                rdpshellStarted = rdpproc.Any(p => p.SessionId == _queuedLogon.SessionId);
                if (rdpshellStarted)
                    break;

                //Check if Explorer Started
                var explorer = Process.GetProcessesByName("explorer");
                // Explorer is checked last, so a session running both a seamless shell and
                // explorer reports only the shell.
                explorerStarted = explorer.Any(p => p.SessionId == _queuedLogon.SessionId);
                if (explorerStarted)
                    break;

                WaitOne();
                desktopLaunchTimeout = desktopLaunchTimeout + 100;
            }

            if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    MsgStringSens.WaitShellLoad_Shell_Loaded + _queuedLogon.UserName);
        }

        /// <summary>
        /// Processess env settings if enabled (for non admin or admins if forced)
        /// </summary>
        protected void ProcessEnvironmentalSettings()
        {

            // With environmental settings off, neither the cmd fix nor the per-user controller
            // runs.
            if (!_settings.EnvironmentalSettings.ProcessEnvironmentalSettings)
                return;

            //Fix CMD-line disables
            if (!_agentLaunchOperationsController.FixDisableCmd(_userSid.Value))
                Logger.AddException(MiscUtils.GetCodePath(), MsgStringSens.EnvSettings_UserDisableCmd + _queuedLogon.UserName);

            // The cmd fix above applies to admins too; only the per-user controller depends on
            // admin status and the for-admins option.
            if (!_isAdmin || _settings.EnvironmentalSettings.ProcessEnvironmentalSettingsForAdmins)
            {
                if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    Logger.AddWarning(MiscUtils.GetCodePath(),
                        MsgStringSens.EnvSettings_Start + _queuedLogon.UserName);

                //Process Environment Variables
                IVuemUserPoliciesController envSettingsController =
                    new VuemEnvironmentalSettingsController(_userSid.Value, _queuedLogon.UserName, Logger, _settings);
                // A false result is logged, and the logon run continues with the next step.
                if (!envSettingsController.ProcessEntitySettings())
                {
                    Logger.AddException(MiscUtils.GetCodePath(),
                        MsgStringSens.EnvSettings_Failed + _queuedLogon.UserName);
                }
            }
            else if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    MsgStringSens.EnvSettings_Cancelled_UserIsAdmin + _queuedLogon.UserName);
            }
        }

        /// <summary>
        /// Processess USv agent if enabled
        /// </summary>
        protected void ProcessUsvSettings()
        {
            // With USV configuration off, nothing is done and nothing is logged.
            if (!_settings.MicrosoftUsv.ProcessUsvConfiguration)
                return;

            //Don't handle USV for admins
            if (!_isAdmin || _settings.MicrosoftUsv.ProcessUsvConfigurationForAdmins)
            {
                // Runs for non-admins, or for admins when ProcessUsvConfigurationForAdmins is set;
                // otherwise only a debug-mode warning is logged.
                IVuemUserPoliciesController vuemUsvSettingsController =
                    new VuemUserUsvSettingsController(_userSid.Value, _queuedLogon.UserName, Logger, _settings);
                if (!vuemUsvSettingsController.ProcessEntitySettings())
                {
                    Logger.AddException(MiscUtils.GetCodePath(),
                        MsgStringSens.Launch_Usv_user_settings_failed + _queuedLogon.UserName);
                }
            }
            else if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    MsgStringSens.Launch_Usv_user_settings_cancelled_user_is_admin + _queuedLogon.UserName);
            }
        }

        /// <summary>
        /// Grants users permissions
        /// </summary>
        protected void SetPolicyHivesSecurity()
        {
            if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    MsgStringSens.SetPolicyKeysAcl_Set + _queuedLogon.UserName);

            // A false result is logged; the logon run continues.
            if (!_agentLaunchOperationsController.SetPoliciesRegistryAcl(_userSid.Value, _queuedLogon.UserName))
            {
                Logger.AddException(MiscUtils.GetCodePath(),
                    MsgStringSens.SetPolicyKeysAcl_Unable + _queuedLogon.UserName);
            }
        }

        /// <summary>
        /// Create OU and user branch if they do not exists
        /// </summary>
        protected void CreatePolicyHiveIfNotExisting()
        {
            if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    MsgStringSens.SetPolicyKeysAcl_Preccess + _queuedLogon.UserName);

            // Opened writable because the subkey may be created below; when the user's key is not
            // loaded under HKEY_USERS, the method does nothing.
            using (var regKey =
                Registry.Users.OpenSubKey(_userSid.Value, true))
            {
                //Process OU Key
                if (regKey == null)
                    return;

                // An existing redirects subkey ends the method with no change; only a missing one
                // is created.
                var redirectKey = regKey.OpenSubKey(@"Software\Dravenor\Vuem_redirects");
                if (redirectKey != null)
                    return;

                // Create if non existent
                if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    Logger.AddWarning(MiscUtils.GetCodePath(),
                        MsgStringSens.SetPolicyKeysAcl_Missing_Hive + _queuedLogon.UserName);

                regKey.CreateSubKey(@"Software\Dravenor\Vuem_redirects");
            }
        }

        /// <summary>
        /// Fixes the shell icon size settings of the user
        /// </summary>
        protected void ShellIconSizeIntegrityCheck()
        {
            if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    MsgStringSens.SetIconPolicyKeysAcl_Start + _queuedLogon.UserName);

            //Fix Icon Size
            if (!_agentLaunchOperationsController.FixShellIconSize(_userSid.Value))
            {
                Logger.AddException(MiscUtils.GetCodePath(),
                    MsgStringSens.SetIconPolicyKeysAcl_Err + _queuedLogon.UserName);
            }
        }

        /// <summary>
        /// Wait until the profile is fully loaded by windows or FER. It takes his profile from the logon parameters
        /// </summary>
        protected void WaitForProfileLoad()
        {
            //If we cannot get profile directory, that's abad sign ; we invoke code flow.
            if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    MsgStringSens.WaitProfileLoad_Wait + _queuedLogon.UserName);

            // Counts 100 per WaitOne, so the user's key under HKEY_USERS is polled for at most
            // 1201 passes, about two minutes; the run goes on even if it never appears.
            var iteration = 0;
            while (Registry.Users.OpenSubKey(_userSid.Value) == null && iteration <= 120000)
            {
                _taskToken.ThrowIfCancellationRequested();
                WaitOne();
                iteration = iteration + 100;
            }

            if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    MsgStringSens.WaitProfileLoad_Completed + _queuedLogon.UserName);
        }

        /// <summary>
        /// Watches for any UserInit process instances in session. Blocks until all instances are terminated.
        /// </summary>
        private void WaitForConsoleAttached()
        {
            // Null until TryOpenExisting succeeds; the finally block closes it only if it was
            // opened.
            EventWaitHandle waitUserInitAccess = null;
            try
            {
                // The event is looked up in the session's own namespace; session 3, for example,
                // gives \Sessions\3\BaseNamedObjects\USERINITSHELLEVENT. If the event does not
                // exist, the method goes on at once. If it exists but is not signalled within 30
                // seconds, a warning is logged and the run continues.
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    MsgStringSens.WaitConsoleAttached_Start);

                //The TS doesn't inject the load in userinit it create a new session and attach console siginal is sent right before explorer is injected. This simple line of code waits for 
                //console to be attach and start explorer before executing our processes.
                if ((EventWaitHandle.TryOpenExisting(string.Format(@"\Sessions\{0}\BaseNamedObjects\USERINITSHELLEVENT", _queuedLogon.SessionId), out waitUserInitAccess)
                     && !waitUserInitAccess.WaitOne(TimeSpan.FromSeconds(30))))
                    Logger.AddWarning(MiscUtils.GetCodePath(),
                        MsgStringSens.WaitConsoleAttached_Cannot_Get_Console_Access);
            }
            catch //silently ignores any exception.
            {
                //Silently
            }
            finally
            {
                // Closed in every path; exceptions from opening or waiting are swallowed, so the
                // logon run always proceeds past this step.
                waitUserInitAccess?.Close();
                waitUserInitAccess = null;
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    MsgStringSens.WaitConsoleAttached_End);
            }
        }
    }
}
