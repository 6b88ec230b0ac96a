/*
 * Tracks processes of one looked-up name and reacts as they start and finish, driving the kiosk
 * form and end-of-session power actions. Each OntickDesktopMode call gets a code from
 * CheckDesktopChanges. Code 0 means no such process runs, code 1 means a process ID not seen
 * before has appeared, and code 2 means processes run but none is new, or this is the first check.
 * On 1 the form is minimised or hidden as configured. On 0 after a running period, it restarts,
 * logs off, shuts down or restores the form according to the end-of-session setting. _runningstate
 * links the two, so the end-of-session step happens once per running period.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using Dravenor.Agents.Configuration;
using Dravenor.Agents.Configuration.Kiosk;
using Dravenor.Vuem.Agent.Controllers;

namespace Dravenor.Vuem.Agent.Kiosk.Controller
{
    public class DesktopModeHelper
    {
        private readonly FrmKioskUi _frmWindow;
        /// <summary>
        /// Every process ID seen so far. IDs are never removed, so a later process that reuses a
        /// recorded ID is not treated as new.
        /// </summary>
        private readonly List<int> _listProcsBefore = new List<int>();
        /// <summary>
        /// True until the first check finishes. That check reports 2 rather than 1, so processes
        /// already running at start do not trigger minimise or hide.
        /// </summary>
        private bool _bfirsttime = true;
        private bool _runningstate;
        private DateTime _timeDesktopLaunched;
        private readonly bool _bEnableWIlogoff;
        private readonly bool _bminimiseonDesktopLaunch;
        private readonly bool _bhideonDesktopLaunch;
        private readonly IAgentSettings _agentSettings;
        private readonly KioskDesktopModeSettings _kioskDesktopModeSettings;

        public DesktopModeHelper(IAgentSettings agentSettings, FrmKioskUi frmWindow,
            bool bEnableWIlogoff, bool bMinimiseonDesktopLaunch, bool bHideonDesktopLaunch)
        {
            _agentSettings = agentSettings;
            _kioskDesktopModeSettings = _agentSettings.Kiosk.DesktopMode;

            _frmWindow = frmWindow;
            _bEnableWIlogoff = bEnableWIlogoff;
            _bminimiseonDesktopLaunch = bMinimiseonDesktopLaunch;
            _bhideonDesktopLaunch = bHideonDesktopLaunch;
        }

        public static int EnumProcesses()
        {
            return 0;
        }

        public void OntickDesktopMode()
        {
            int iChange = CheckDesktopChanges();

            switch (iChange)
            {
                //new task desktop
                case 1:
                case 2:
                    // Either running code (1 or 2) arms the end-of-session handling for the next
                    // 0.
                    if (_runningstate == false)
                        _runningstate = true;
                    // Only a newly seen process changes the form; code 2 just keeps the running
                    // state.
                    if (iChange == 1)
                    {
                        if (_bEnableWIlogoff)
                            _timeDesktopLaunched = DateTime.Now;

                        if (_bminimiseonDesktopLaunch)
                        {
                            _frmWindow.WindowState = FormWindowState.Minimized;
                            // When both flags are set, minimise wins and the form is only
                            // minimised.
                            break;
                        }

                        if (_bhideonDesktopLaunch)
                        {
                            _frmWindow.Hide();
                        }
                    }
                    break;

                case 0:
                    //last task desktop closed
                    if (!_runningstate)
                        return;

                    var powerOptionsHelper = new PowerOptionsHelper(_agentSettings);

                    // Cleared before acting, so later ticks with no process return early instead
                    // of repeating the power action.
                    _runningstate = false;

                    // EndOfSession values other than the three power actions fall through to
                    // restoring the form.
                    if (_kioskDesktopModeSettings.EndOfSession == EndOfSession.Restart)
                    {
                        powerOptionsHelper.Restart(false);
                    }
                    else if (_kioskDesktopModeSettings.EndOfSession == EndOfSession.LogOff)
                    {
                        powerOptionsHelper.LogOff(false);
                    }
                    else if (_kioskDesktopModeSettings.EndOfSession == EndOfSession.Shudown)
                    {
                        powerOptionsHelper.Shutdown(false);
                    }
                    else
                    {
                        // The form is restored to its configured state (maximised unless in window
                        // mode) when it was minimised, or shown again when it was hidden because of
                        // the hide-on-launch option.
                        if (_bminimiseonDesktopLaunch && _frmWindow.WindowState == FormWindowState.Minimized)
                            _frmWindow.ApplySettings();
                        else if (_bhideonDesktopLaunch && !_frmWindow.Visible)
                            _frmWindow.Show();
                    }
                    break;

                default:
                    break;
            }
        }

        private int CheckDesktopChanges()
        {
            bool foundone = false;

            // This is the same process name that ObrotroProcessWatcher watches.
            Process[] procAfterList = Process.GetProcessesByName(StringLookup.GetString(1090071201));

            // When nothing is running the result is 0. The recorded IDs are kept, so a process
            // started later under a new ID reports 1.
            if (procAfterList.Length == 0)
            {
                if (_bfirsttime)
                    _bfirsttime = false;
                return 0;
            }

            // Records every unseen ID. For example, recorded {10} and running {10, 12} adds 12 and
            // sets foundone.
            foreach (Process p in procAfterList)
            {
                if (_listProcsBefore.Contains(p.Id) == false)
                {
                    _listProcsBefore.Add(p.Id);
                    foundone = true;
                }
            }

            // On the first check the IDs are recorded, but 2 is returned even when all of them
            // were new.
            if (_bfirsttime)
            {
                _bfirsttime = false;
                return 2;
            }

            if (foundone)
            {
                if (_bfirsttime)
                    _bfirsttime = false;
                return 1;
            }

            if (_bfirsttime)
                _bfirsttime = false;
            return 2;
        }
    }
}
