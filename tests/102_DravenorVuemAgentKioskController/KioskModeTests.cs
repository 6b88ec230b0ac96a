/*
 * Drives the kiosk mode controller with a fake tray context and a fake UI controller. The tests
 * check which process launcher watcher runs, which hotkey is registered, and whether the kiosk
 * screen or the launched application exists. The context runs callbacks in place and records the
 * hotkey, so state is visible right after each EnsureKioskModeIsInCorrectState call, made with
 * Login first and Refresh afterwards. Private watcher and timer fields are read by reflection. A
 * private copy of sleep gives launched applications a unique name, and Dispose turns kiosk off and
 * kills any copy still running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Dravenor.Agents.Configuration;
using Dravenor.Agents.Configuration.Kiosk;
using Dravenor.Common.Data;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Windows.Hooks;
using Dravenor.Vuem.Agent.Kiosk.Controller;
using Dravenor.Vuem.Agent.Libraries;
using Dravenor.Vuem.Common.Libraries;
using Xunit;

namespace Tests.Kiosk102
{
    public class KioskModeTests : IDisposable
    {
        /// <summary>
        /// Every message kind goes into one list under a lock, because worker threads may log while
        /// a test searches the list.
        /// </summary>
        internal sealed class ListLogger : ILogger
        {
            public readonly List<string> Lines = new List<string>();
            public void AddException(string codePath, string message) { lock (Lines) Lines.Add(message); }
            public void AddEvent(string codePath, string message) { lock (Lines) Lines.Add(message); }
            public void AddWarning(string codePath, string message) { lock (Lines) Lines.Add(message); }
            public void InitLog() { }
        }

        // The tray agent's context: runs UI work in place and records the hotkey it holds.
        private sealed class Context : IAgentApplicationContext
        {
            public Keys? HotKey;
            public event Action ProcessLauncherUnlocked;
            public event Action ProcessLauncherLocked;
            public void Unlock() => ProcessLauncherUnlocked?.Invoke();
            public void Lock() => ProcessLauncherLocked?.Invoke();
            /// <summary>
            /// Callbacks run synchronously on the caller's thread, so UI work the controller hands
            /// over is done before the call returns.
            /// </summary>
            public void Invoke(Delegate callback) => callback.DynamicInvoke();
            /// <summary>
            /// Rejects any modifiers other than Control plus Alt, and stores the key so tests can
            /// tell the unlock key from the lock key.
            /// </summary>
            public void RegisterHotKey(HotKeyModifierKeys modifierKeys, Keys keys)
            {
                Assert.Equal(HotKeyModifierKeys.Alt | HotKeyModifierKeys.Control, modifierKeys);
                HotKey = keys;
            }
            public void ReleaseHotKey() => HotKey = null;
            public void BuildAgentContextMenu(bool isError) { }
            public void DisableContextMenu() { }
            public void CheckBuildVersion() { }
            public void MinimizeUsedMemory() { }
            public void EnableKeyboardHook(bool lockAltTab) { }
            public void ReleaseKeyboardHook() { }
            public void EnableMouseHook() { }
            public void ReleaseMouseHook() { }
            public void ExitApplicationWithoutConfirmation() { }
            public void NotifyNetworkStatusChanged() { }
            public void SetIconProcessingText() { }
            public void SetIconStandardText() { }
            public void ShowBalloonTip(int timeout, string tipTitle, string tipText, ToolTipIcon tipIcon) { }
            public void ShowDefaultErrorOccuredMessage() { }
            public void ShowNotificationIcon() { }
            public void ShowNotificationIconIfNeeded() { }
            public void ShowProcessAlreadyExecutingMessage() { }
            public void UpgradeStart() { }
            public void UpgradeRestart() { }
            public void UpgradeUpToDate(bool isSuccess) { }
        }

        private sealed class UiController : IUiAgentController
        {
            /// <summary>
            /// Records whether auto refresh was last started or stopped; the other members do
            /// nothing.
            /// </summary>
            public bool AutoRefreshRunning;
            public event Action<object> OnStopped { add { } remove { } }
            public bool Stopped => true;
            public void Start() { }
            public void Restart() { }
            public void Stop() { }
            public void DoAsyncSafeRefresh(AgentExecutionContext executionContext, AgentRefreshType refreshType = AgentRefreshType.Desktop) { }
            public void StartAutoRefreshThread() => AutoRefreshRunning = true;
            public void StopAutoRefreshThread() => AutoRefreshRunning = false;
        }

        private sealed class Launcher : ProcessLauncherController
        {
            /// <summary>
            /// Builds a launcher outside the kiosk controller, with its own UI stub, so its closed
            /// handler can be called directly.
            /// </summary>
            public Launcher(ILogger logger, IAgentSettings settings, IAgentApplicationContext context)
                : base(logger, settings, context, new UiController(), new ShellHelper(logger, settings)) { }
            public void Closed() => OnProcessClosed();
        }

        private sealed class Monitor : ProcessLauncherMonitor
        {
            public Monitor(ILogger logger, IAgentSettings settings) : base(logger, settings) { }
            /// <summary>
            /// Exposes a single check of the monitor, so a test can step it by hand.
            /// </summary>
            public void Run() => InternalRun();
        }

        private readonly ListLogger _logger = new ListLogger();
        private readonly AgentSettings _settings;
        private readonly Context _context = new Context();
        private readonly UiController _ui = new UiController();
        private readonly KioskModeController _kiosk;
        private readonly string _app;

        /// <summary>
        /// xUnit runs this constructor for each test, so every test gets fresh settings, context
        /// and controller.
        /// </summary>
        public KioskModeTests()
        {
            _settings = new AgentSettings(_logger);
            _kiosk = new KioskModeController(_logger, _settings, _context, _ui, new ShellHelper(_logger, _settings));

            // A private copy of sleep, so only this test's processes carry its name.
            var dir = Path.Combine(Path.GetTempPath(), "kiosk102");
            Directory.CreateDirectory(dir);
            _app = Path.Combine(dir, "kioskapp102");
            // The copy is made once and reused by later tests and runs.
            if (!File.Exists(_app))
            {
                File.Copy("/bin/sleep", _app);
                // WaitForExit ensures the copy is executable before any test launches it.
                Process.Start("chmod", "+x " + _app).WaitForExit();
            }
        }

        public void Dispose()
        {
            // Turning kiosk off and rechecking lets the controller stop its watchers and close
            // what it opened before stray copies are killed.
            _settings.Kiosk.Enabled = false;
            _kiosk.EnsureKioskModeIsInCorrectState(AgentExecutionContext.Refresh);
            // Kill throws InvalidOperationException on a process that exited after listing, and
            // that exception is ignored.
            foreach (var p in Running()) { try { p.Kill(); p.WaitForExit(); } catch (InvalidOperationException) { } }
        }

        private static Process[] Running() => Process.GetProcessesByName("kioskapp102");

        private static bool WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 50 && !condition(); i++) Thread.Sleep(100);
            return condition();
        }

        private void EnableLauncher(string application)
        {
            _settings.Kiosk.Enabled = true;
            _settings.Kiosk.ProcessLauncher.Enabled = true;
            _settings.Kiosk.ProcessLauncher.Application = application;
            // An argument of 60 keeps a launched copy alive for a minute, long enough for the
            // checks.
            _settings.Kiosk.ProcessLauncher.Args = "60";
        }

        private bool IsRunning(string watcher)
        {
            // Reads the controller's private launcher, then the named watcher field on it; a
            // watcher counts as running when it is not stopped.
            var launcher = typeof(KioskModeController).GetField("_processLauncherController", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_kiosk);
            var worker = (IBaseWorker)typeof(ProcessLauncherController).GetField(watcher, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(launcher);
            return !worker.Stopped;
        }

        [Fact]
        public void Kiosk_off_touches_no_launcher_setting_and_shows_nothing()
        {
            // The launcher's application was never sent, so reaching the launcher would throw.
            Assert.Null(_settings.Kiosk.ProcessLauncher.Application);
            // With kiosk off, this call must not reach the launcher settings at all.
            _kiosk.EnsureKioskModeIsInCorrectState(AgentExecutionContext.Login);

            Assert.Null(_context.HotKey);
            Assert.False(_kiosk.IsDisplayed);
        }

        [Fact]
        public void Launcher_starts_the_application_once_offers_unlock_key_and_kills_it_when_kiosk_ends()
        {
            EnableLauncher(_app);
            _kiosk.EnsureKioskModeIsInCorrectState(AgentExecutionContext.Login);
            // The second call, a Refresh, must not launch a second copy.
            _kiosk.EnsureKioskModeIsInCorrectState(AgentExecutionContext.Refresh);

            Assert.True(WaitFor(() => Running().Length == 1));
            // The half-second pause gives a duplicate launch time to appear before Single checks.
            Thread.Sleep(500);
            Assert.Single(Running());
            Assert.Equal(Keys.U, _context.HotKey);
            Assert.True(_ui.AutoRefreshRunning);
            Assert.False(_kiosk.IsDisplayed);

            _settings.Kiosk.Enabled = false;
            // Disabling kiosk must kill the launched copy and release the hotkey.
            _kiosk.EnsureKioskModeIsInCorrectState(AgentExecutionContext.Refresh);

            Assert.True(WaitFor(() => Running().Length == 0));
            Assert.Null(_context.HotKey);
        }

        /// <summary>
        /// Each row holds an application path, three mode flags and the one watcher field expected
        /// to run. The rows fix an order: _obrotroWatcher wins through its flag or an application
        /// named WFICA32.exe, even with the second flag on; the second flag beats the third; with
        /// no flag set, the plain monitor runs.
        /// </summary>
        public static IEnumerable<object[]> Modes => new[]
        {
            new object[] { "/nonexistent/app.exe", false, false, false, "_processLauncherMonitor" },
            new object[] { "/nonexistent/WFICA32.exe", false, true, false, "_obrotroWatcher" },
            new object[] { "/nonexistent/app.exe", true, true, true, "_obrotroWatcher" },
            new object[] { "/nonexistent/app.exe", false, true, true, "_remoteDesktopWatcher" },
            new object[] { "/nonexistent/app.exe", false, false, true, "_vmWareViewProcessWatcher" },
        };

        [Theory]
        [MemberData(nameof(Modes))]
        public void Settings_pick_exactly_one_watcher(string application, bool obrotroMode, bool rdsMode, bool viewMode, string expected)
        {
            EnableLauncher(application);
            _settings.Kiosk.ProcessLauncher.EnableObrotroMode = obrotroMode;
            _settings.Kiosk.ProcessLauncher.EnableMicrosoftRdsMode = rdsMode;
            _settings.Kiosk.ProcessLauncher.EnableVMWareViewMode = viewMode;

            _kiosk.EnsureKioskModeIsInCorrectState(AgentExecutionContext.Login);

            var all = new[] { "_processLauncherMonitor", "_obrotroWatcher", "_remoteDesktopWatcher", "_vmWareViewProcessWatcher" };
            // Where must leave exactly the expected watcher, so a second running watcher fails.
            Assert.Equal(new[] { expected }, all.Where(IsRunning).ToArray());
            // A launch that fails is logged, not thrown.
            lock (_logger.Lines) Assert.Contains(_logger.Lines, l => l.StartsWith("Could not start process " + application));
        }

        [Fact]
        public void Obrotro_watcher_keeps_priority_over_remote_desktop_on_a_later_check()
        {
            EnableLauncher("/nonexistent/app.exe");
            _settings.Kiosk.ProcessLauncher.EnableObrotroMode = true;
            _settings.Kiosk.ProcessLauncher.EnableMicrosoftRdsMode = true;
            _kiosk.EnsureKioskModeIsInCorrectState(AgentExecutionContext.Login);
            // A Refresh after Login re-evaluates the mode and must keep the first choice.
            _kiosk.EnsureKioskModeIsInCorrectState(AgentExecutionContext.Refresh);

            Assert.True(IsRunning("_obrotroWatcher"));
            Assert.False(IsRunning("_remoteDesktopWatcher"));
        }

        [Fact]
        public void Unlock_stops_every_watcher_and_offers_the_lock_key_then_lock_restarts_the_monitor()
        {
            EnableLauncher("/nonexistent/app.exe");
            _kiosk.EnsureKioskModeIsInCorrectState(AgentExecutionContext.Login);

            // Raising the unlock event swaps the hotkey to L, stops auto refresh and stops the
            // monitor.
            _context.Unlock();
            Assert.Equal(Keys.L, _context.HotKey);
            Assert.False(_ui.AutoRefreshRunning);
            Assert.False(IsRunning("_processLauncherMonitor"));

            // Lock reverses every step of the unlock.
            _context.Lock();
            Assert.Equal(Keys.U, _context.HotKey);
            Assert.True(_ui.AutoRefreshRunning);
            Assert.True(IsRunning("_processLauncherMonitor"));
        }

        [Fact]
        public void Closed_application_is_relaunched_when_no_end_of_session_action_is_set()
        {
            EnableLauncher(_app);
            // The default end-of-session action is Nothing, and the relaunch depends on it.
            Assert.Equal(EndOfSession.Nothing, _settings.Kiosk.DesktopMode.EndOfSession);

            // Nothing was launched before this call, so the running copy comes from the closed
            // handler.
            new Launcher(_logger, _settings, _context).Closed();

            Assert.True(WaitFor(() => Running().Length == 1));
        }

        [Fact]
        public void Monitor_reports_a_close_only_once_the_application_has_exited()
        {
            EnableLauncher(_app);
            var monitor = new Monitor(_logger, _settings);
            var closed = 0;
            monitor.ProcessClosed += () => closed++;
            // The application is started outside the monitor, which must find it from the
            // configured application.
            var process = Process.Start(_app, "60");
            // Gives the new process time to appear before the monitor looks for it.
            Thread.Sleep(300);

            // While the process runs, a check records it as current and reports no close.
            monitor.Run();
            Assert.Equal(0, closed);
            Assert.Equal(process.Id, monitor.CurrentProcess.Id);

            process.Kill();
            process.WaitForExit();
            // After the exit, one check raises ProcessClosed exactly once and clears the current
            // process.
            monitor.Run();
            Assert.Equal(1, closed);
            Assert.Null(monitor.CurrentProcess);
        }

        [Fact]
        public void Kiosk_without_launcher_shows_the_screen_which_the_user_cannot_close_and_kiosk_off_closes_it()
        {
            _settings.Kiosk.Enabled = true;
            _settings.Kiosk.General.Title = "Lobby";
            _kiosk.EnsureKioskModeIsInCorrectState(AgentExecutionContext.Login);

            Assert.True(_kiosk.IsDisplayed);
            // Exactly one kiosk form must be open, and its title comes from the General settings.
            var screen = Application.OpenForms.OfType<FrmKioskUi>().Single();
            Assert.Equal("Lobby", screen.Text);
            Assert.True(screen.TopMost);
            // The form must stay visible and undisposed below, so this close request is refused.
            screen.Close();
            // Its timer (desktop sessions, battery) ticks without harm.
            for (var until = DateTime.Now.AddSeconds(1.5); DateTime.Now < until; Thread.Sleep(50)) Application.DoEvents();
            Assert.False(screen.IsDisposed);
            Assert.True(screen.Visible);

            _settings.Kiosk.General.Title = "Hall";
            _settings.Kiosk.General.WindowMode = true;
            // A Refresh with a new title and window mode must update the same form, not open a
            // second one; window mode clears TopMost.
            _kiosk.EnsureKioskModeIsInCorrectState(AgentExecutionContext.Refresh);
            Assert.Same(screen, Application.OpenForms.OfType<FrmKioskUi>().Single());
            Assert.Equal("Hall", screen.Text);
            Assert.False(screen.TopMost);

            _settings.Kiosk.Enabled = false;
            _kiosk.EnsureKioskModeIsInCorrectState(AgentExecutionContext.Refresh);
            // Kiosk off must dispose the form itself.
            Assert.True(screen.IsDisposed);
            Assert.False(_kiosk.IsDisplayed);
        }

        [Fact]
        public void Receiver_is_prelaunched_once_when_kiosk_mode_asks_for_it()
        {
            _settings.Kiosk.Enabled = true;
            _settings.Kiosk.ProcessLauncher.Enabled = true;
            _settings.Kiosk.ProcessLauncher.Application = "/nonexistent/app.exe";
            _kiosk.EnsureKioskModeIsInCorrectState(AgentExecutionContext.Login);
            // Pre-launch is still off, so no missing-file message may appear yet.
            lock (_logger.Lines) Assert.DoesNotContain(_logger.Lines, l => l.StartsWith("File not found in"));

            _settings.Kiosk.Administration.PreLaunchReceiver = true;
            _kiosk.EnsureKioskModeIsInCorrectState(AgentExecutionContext.Refresh);
            // Two Refresh calls with pre-launch on should still give only 2 messages, one per
            // program, so the pre-launch runs once rather than on each refresh.
            _kiosk.EnsureKioskModeIsInCorrectState(AgentExecutionContext.Refresh);

            // The client is not installed here: both of its programs are reported missing, once.
            lock (_logger.Lines) Assert.Equal(2, _logger.Lines.Count(l => l.StartsWith("File not found in")));
        }

        [Fact]
        public void Receiver_is_looked_for_in_the_program_files_folder_of_the_platform()
        {
            new ReceiverPreLauncher(_logger).Launch();

            // The expected folder is the 32-bit program files path on a 64-bit OS and the plain
            // one otherwise, written with a Windows drive on any platform.
            var folder = Environment.Is64BitOperatingSystem ? @"C:\Program Files (x86)\" : @"C:\Program Files\";
            Assert.Contains(_logger.Lines, l => l == $@"File not found in {folder}Obrotro\ICA Client\SelfService\SelfService.exe.");
        }

        [Fact]
        public void Kiosk_shutdown_time_in_hours_and_minutes_runs_the_kiosk_shutdown_monitor_only_in_kiosk_mode()
        {
            _settings.Kiosk.ProcessFromRawValues(new List<VUEMKioskSettings>
            {
                new VUEMKioskSettings { Name = KioskModeRawConstants.ENABLED, Value = "1" },
                new VUEMKioskSettings { Name = KioskModeRawConstants.PRELAUNCH_ENABLED, Value = "1" },
                new VUEMKioskSettings { Name = KioskModeRawConstants.PRELAUNCH_APP, Value = "/nonexistent/app.exe" },
                new VUEMKioskSettings { Name = KioskModeRawConstants.SHUTDOWN_AFTER_IDLE_TIME, Value = "18:30", State = 1 },
            });
            // The raw value "18:30", sent with State 1, must be read as 18 hours and 30 minutes.
            Assert.Equal(new TimeSpan(18, 30, 0), _settings.Kiosk.Power.ShutdownAfter);

            _kiosk.EnsureKioskModeIsInCorrectState(AgentExecutionContext.Login);
            // Login in kiosk mode must enable the shutdown timer.
            Assert.True(ShutdownTimerEnabled());

            _settings.Kiosk.Enabled = false;
            _kiosk.EnsureKioskModeIsInCorrectState(AgentExecutionContext.Refresh);
            // Leaving kiosk mode must stop that timer.
            Assert.False(ShutdownTimerEnabled());
        }

        private bool ShutdownTimerEnabled()
        {
            // The timer field is declared on the monitor's base type, so the lookup goes through
            // BaseType; a null timer counts as not enabled.
            var monitor = typeof(KioskModeController).GetField("_kioskShutdownMonitor", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_kiosk);
            var timer = (System.Timers.Timer)monitor.GetType().BaseType.GetField("_isInShutdownTimeTimer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(monitor);
            return timer != null && timer.Enabled;
        }
    }
}
