/*
 * Polls every two seconds and decides whether to offer a shutdown, either at a configured time of
 * day or after the user has been idle. EnsureIsInCorrectState starts or stops the polling timer,
 * depending on what the subclass's IsPowerSavingEnabled reports. Each tick first checks the timed
 * shutdown, then the idle rule. On a match, the timer is stopped and a modal dialog is shown. The
 * user's answer decides whether the machine suspends, shuts down, or goes back to being monitored.
 * The recorded date and time fields act as a baseline: a timed shutdown fires only once per day
 * after that baseline.
 */
using System;
using System.Timers;
using System.Threading;
using System.Windows.Forms;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Common.Ui;
using Timer = System.Timers.Timer;

namespace Dravenor.Vuem.Agent.Controllers
{
    public abstract class BaseShutdownMonitor : IDisposable
    {
        private readonly ILogger _logger;
        protected readonly IAgentSettings AgentSettings;
        protected readonly IPowerSavingSettings PowerSavingSettings;
        /// <summary>
        /// Guards the dialog so that only one tick at a time can show it.
        /// </summary>
        private readonly object _locker = new object();
        private bool _isDisposed;
        private Timer _isInShutdownTimeTimer;
        /// <summary>
        /// These four fields hold the day, year, hour and minute of the last baseline. While they
        /// are all zero, any day counts as later.
        /// </summary>
        private int _shutdownAtAfterLocalDayOfYear;
        private int _shutdownAfterLocalYear;
        private int _shutdownAfterHours;
        private int _shutdownAfterMinutes;

        protected BaseShutdownMonitor(ILogger logger, IAgentSettings agentSettings, IPowerSavingSettings powerSavingSettings)
        {
            _logger = logger;
            AgentSettings = agentSettings;
            PowerSavingSettings = powerSavingSettings;
        }

        protected IPowerSavingSettings Power
        {
            get { return PowerSavingSettings; }
        }

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _isDisposed flag makes repeated calls do nothing. The timer is stopped before it is
        /// disposed so that no new ticks are raised.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed) { return; }
            if (disposing)
            {
                if (_isInShutdownTimeTimer != null)
                {
                    _isInShutdownTimeTimer.Stop();
                    _isInShutdownTimeTimer.Dispose();
                }
            }

            _isDisposed = true;
        }
        #endregion

        public void EnsureIsInCorrectState()
        {
            // When power saving is off the timer is only stopped, not disposed, so it can be
            // restarted later.
            if (IsPowerSavingEnabled())
            {
                if (_isInShutdownTimeTimer == null ||
                    _isInShutdownTimeTimer.Enabled == false)
                    monitorForAutoShutDown();
            }
            else
                disableThatMonitoring_AnyMoreShutdownsSoon();
        }

        /// <summary>
        /// Resets the baseline to today when the configured time has already passed. This keeps a
        /// restart late in the day from firing that same day.
        /// </summary>
        private void updateTargetDateTimeIfPassed()
        {
            var isInTargetShutdownTime = isInTargetShutdownTimeNow();
            if (isInTargetShutdownTime)
                updateWhenToShutdownIn();
        }

        /// <summary>
        /// Returns true once the current hour and minute reach the configured time. For 18:30, the
        /// result is false at 17:59 and 18:29, and true at 18:30 and 19:05.
        /// </summary>
        private bool isInTargetShutdownTimeNow()
        {
            var dtNow = DateTime.Now;
            var currentHours = dtNow.Hour;
            var currentMinutes = dtNow.Minute;
            if (currentHours <= Power.ShutdownAfter.Hours)
            {
                if (currentHours == Power.ShutdownAfter.Hours)
                    return currentMinutes >= Power.ShutdownAfter.Minutes;

                return false;
            }
            return true;
        }

        private void updateWhenToShutdownIn()
        {
            var dtNow = DateTime.Now;
            _shutdownAtAfterLocalDayOfYear = dtNow.DayOfYear;
            _shutdownAfterLocalYear = dtNow.Year;
            _shutdownAfterHours = Power.ShutdownAfter.Hours;
            _shutdownAfterMinutes = Power.ShutdownAfter.Minutes;
        }

        private void monitorForAutoShutDown()
        {
            if (_isInShutdownTimeTimer == null)
            {
                updateTargetDateTimeIfPassed();
                // System.Timers.Timer repeats by default, so the handler runs every 2000 ms until
                // the timer is stopped.
                _isInShutdownTimeTimer = new Timer(2000);
                _isInShutdownTimeTimer.Elapsed += updateTargetDateTimeIfPassed;
            }
            else if (_isInShutdownTimeTimer.Enabled == false)
                updateTargetDateTimeIfPassed();
            _isInShutdownTimeTimer.Enabled = true;
        }

        /// <summary>
        /// The timed shutdown is checked before idle, so when both rules apply, the dialog shows
        /// the specified-time type.
        /// </summary>
        private void updateTargetDateTimeIfPassed(object sender, ElapsedEventArgs e)
        {
            if (hasNowPassedSetAutoShutDownTime())
                showShutdownDialogTypeAndShutdownIfNeeded(ShutdownType.ShutdownAtSpecifiedTime);

            else if (hasIdled())
                showShutdownDialogTypeAndShutdownIfNeeded(ShutdownType.ShutdownAfterIdle);
        }

        private void showShutdownDialogTypeAndShutdownIfNeeded(ShutdownType shutdownType)
        {
            //Only enter once, if already inside then leave
            if (!Monitor.TryEnter(_locker))
                return;
            try
            {
                // Stops ticks before the modal dialog blocks this thread, and keeps them stopped
                // until the user answers.
                disableThatMonitoring_AnyMoreShutdownsSoon();
                displayShutdownDialogAndTakeAfterResponse(shutdownType);
            }
            finally
            {
                Monitor.Exit(_locker);
            }
        }

        private bool hasNowPassedSetAutoShutDownTime()
        {
            if (!Power.ShutdownAfterEnabled) { return false; }
            var dtNow = DateTime.Now;
            var currentDayOfYear = dtNow.DayOfYear;
            var currentYear = dtNow.Year;
            // Fires when the date is later than the baseline or the configured time is later than
            // the recorded one, and the configured time has been reached today. For example, with
            // a baseline of day 120 at 18:30, the check fires on day 121 at 18:30. It also fires
            // on day 120 if the setting moves to 19:00 and it is now 19:00.
            return
                    (
                    hasDateTimeNowPassed(currentDayOfYear, currentYear)
                    || isShutdownTimeSameDayButHourPassed()
                    )
                && isInTargetShutdownTimeNow();
        }

        private bool isShutdownTimeSameDayButHourPassed()
        {
            // True only when the configured time is strictly later than the recorded one. Moving
            // the setting from 18:30 to 19:00 gives true; moving it to 18:00, or keeping 18:30,
            // gives false.
            if (Power.ShutdownAfter.Hours <= _shutdownAfterHours)
            {
                if (Power.ShutdownAfter.Hours == _shutdownAfterHours)
                    return Power.ShutdownAfter.Minutes > _shutdownAfterMinutes;

                return false;
            }
            return true;
        }

        private bool hasDateTimeNowPassed(int currentDayOfYear, int currentYear)
        {
            // The year test covers the new year, where the day of year drops, for example from 365
            // to 1.
            return currentDayOfYear > _shutdownAtAfterLocalDayOfYear
                || currentYear > _shutdownAfterLocalYear;
        }

        private void displayShutdownDialogAndTakeAfterResponse(ShutdownType shutdownType)
        {
            using (var winForm = new ShutdownNotificationForm(_logger, AgentSettings))
            {
                var result = winForm.ShowDialog();
                // On Cancel, a timed shutdown re-baselines to today so it won't fire again until
                // tomorrow. Monitoring then resumes for both types.
                if (result == DialogResult.Cancel)
                {
                    if (shutdownType == ShutdownType.ShutdownAtSpecifiedTime)
                        updateWhenToShutdownIn();
                    monitorForAutoShutDown();
                    return;
                }

                // Any answer other than Cancel or Yes leaves the timer stopped until
                // EnsureIsInCorrectState restarts it.
                if (result != DialogResult.Yes) return;

                var powerOptionsHelper = new PowerOptionsHelper(AgentSettings);
                if (Power.SuspendInsteadOfShutdown)
                    powerOptionsHelper.Suspend(false);
                else
                    powerOptionsHelper.Shutdown(false);
            }
        }

        private void disableThatMonitoring_AnyMoreShutdownsSoon()
        {
            if (_isInShutdownTimeTimer != null)
                _isInShutdownTimeTimer.Stop();
        }

        private bool hasIdled()
        {
            if (!Power.ShutdownAfterIdleEnabled) { return false; }

            var userIdleInSeconds = IdleTimerHelper.GetIdleTimeinSeconds();
            // The idle time in seconds must strictly exceed the configured value. Equal values do
            // not trigger.
            var exceededIdleTime = userIdleInSeconds > Power.ShutdownAfterIdleTime;
            return exceededIdleTime;
        }

        protected abstract bool IsPowerSavingEnabled();
    }
}
