/*
 * Polls the Alt+Tab window list on a scheduled worker and remembers the windows seen so far in
 * _lastAppWindows. Each run compares the current list with that set. ProcessNewApplications adds
 * windows it has not seen, and ProcessStoppedApplications drops windows that have gone; both log
 * the change when agent debug mode is on. When either one reports a change, ApplicationListChanged
 * subscribers get a new set holding the whole current list, never _lastAppWindows itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dravenor.Utilities.Microsoft.Windows.Shell.Shell_Helpers;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Agents.Configuration;

namespace Dravenor.Vuem.Agent.Kiosk.Controller
{
    /// <summary>
    /// Monitors a windows in a ALT TAB Active Applications list.
    /// </summary>
    public class ApplicationMonitor : BaseScheduledWorker
    {
        private readonly OpenedWindowsHelper _oWinHelper;
        /// <summary>
        /// Windows seen as of the last run. Membership is tested with IsEqual, not with the set's
        /// own hashing, so the set's Contains is not what decides whether a window is new.
        /// </summary>
        private readonly HashSet<IWindowItem> _lastAppWindows = new HashSet<IWindowItem>();
        private readonly IAgentSettings _agentSettings;

        public ApplicationMonitor(ILogger logger, IAgentSettings agentSettings)
            : base(logger)
        {
            _agentSettings = agentSettings;
            _oWinHelper = new OpenedWindowsHelper();
        }

        private event Action<HashSet<IWindowItem>> _onApplicationListChanged;
        /// <summary>
        /// Invoked each time when user launced new visible application or closed it.
        /// Items contains IEnumerable of applications.
        /// </summary>
        public event Action<HashSet<IWindowItem>> ApplicationListChanged
        {
            add { _onApplicationListChanged += value; }
            remove { _onApplicationListChanged -= value; }
        }

        protected override void InternalRun()
        {
            try
            {
                // If this call or either comparison throws, the catch below logs it and the run
                // ends without raising the event.
                IList<IWindowItem> curAppWindows = _oWinHelper.GetAltTabWindowsList();

                // Because || short-circuits, a run that finds new windows does not look for closed
                // ones. Those are removed on a later run, which then raises the event again.
                if (ProcessNewApplications(curAppWindows) || ProcessStoppedApplications(curAppWindows))
                    RaiseApplicationListChangedEvent(curAppWindows);
            }
            catch (Exception ex)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(),
                                        string.Format(StringLookup.GetString(1090072237), ex));
            }
        }

        /// <summary>
        /// Finds all stopped (closed) applications between lastAppWindows and new IWindowItems.
        /// </summary>
        /// <returns><c>True</c> is some applications were stopped after monitor's run; otherwise <c>false</c>.</returns>
        protected bool ProcessStoppedApplications(IList<IWindowItem> newList)
        {
            // A remembered window counts as stopped when no item in the current list is IsEqual to
            // it. The result is copied to a list so that _lastAppWindows can be changed while the
            // results are walked.
            var appsStoppedFromLastRun =
                _lastAppWindows.Where(iwin => !newList.Any(niwin => niwin.IsEqual(iwin))).ToList();

            if (appsStoppedFromLastRun.Count <= 0)
                return false;

            appsStoppedFromLastRun.ForEach(item => _lastAppWindows.Remove(item));
            LogOpenedWindowsProcessChange(appsStoppedFromLastRun, true);

            return true;
        }

        /// <summary>
        /// Finds all new (recently started) applications between lastAppWindows and new IWindowItems.
        /// </summary>
        /// <returns><c>True</c> is some applications were launched after monitor's run; otherwise <c>false</c>.</returns>
        protected bool ProcessNewApplications(IList<IWindowItem> newList)
        {
            // A current window is new when nothing in _lastAppWindows is IsEqual to it. For
            // example, a remembered set {A, B} and a current list {A, B, C} give [C], which is
            // then added. ToList is needed because this query reads the set that the next step
            // writes.
            var newWindowItems =
                newList.Where(
                    iwin => !_lastAppWindows.Any(niwin => niwin.IsEqual(iwin)))
                    .ToList();

            if (newWindowItems.Count <= 0)
                return false;

            newWindowItems.ForEach(item => _lastAppWindows.Add(item));
            LogOpenedWindowsProcessChange(newWindowItems, false);

            return true;
        }

        public void LogOpenedWindowsProcessChange(IList<IWindowItem> appItems, bool isRemove)
        {
            // Nothing is logged unless agent debug mode is on. The comparisons above still update
            // _lastAppWindows either way.
            if (!_agentSettings.AgentLogs.AgentDebugMode)
                return;

            foreach (IWindowItem appItem in appItems)
            {
                // Each item is formatted and logged on its own, and any failure is swallowed, so
                // the remaining items are still logged.
                try
                {
                    string mesage = (isRemove) 
                        ? string.Format(StringLookup.GetString(1090072099), appItem.ProcessId, appItem.ProcessName, appItem.Title, appItem.ClassName) 
                        : string.Format(StringLookup.GetString(1090072317), appItem.ProcessId, appItem.ProcessName, appItem.Title, appItem.ClassName);

                    Logger.AddEvent(MiscUtils.GetCodePath(), mesage);
                }
                catch
                {
                }
            }
        }

        protected override int TimerPeriod()
        {
            // The base worker runs InternalRun on this fixed period of 500.
            return 500;
        }

        private void RaiseApplicationListChangedEvent(IList<IWindowItem> windowItems)
        {
            // No event is raised once the worker is stopped, even if the comparison above has
            // already updated the remembered set.
            if (Stopped) return;

            // The delegate is read once, so a handler removed after the null check cannot make the
            // call fail. Each raise hands out a new HashSet built from the current list.
            var appList = _onApplicationListChanged;
            if (appList != null)
                appList(new HashSet<IWindowItem>(windowItems));
        }
    }
}
