/*
 * UI tests for the tray agent. A class fixture starts one STA thread with a message loop, and a
 * control on that thread marshals calls to it. Each test creates a UiAgentApplicationContext on
 * that thread, waits for the agent's first refresh to end, and reads its settings, controller and
 * menu from private fields through reflection. Tests change settings through raw values, rebuild
 * the menu, click items on the UI thread and poll Application.OpenForms for the windows and
 * message boxes those clicks open. Dispose waits again and then disposes the forms and the context
 * on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Forms.Agent;
using Dravenor.Ui.Elements;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Agent.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.UiAgent;
using Xunit;

namespace Tests.UiAgent074
{
    /// <summary>
    /// The agent's UI thread: an STA thread with a message loop, as the program's main thread. Under
    /// Mono only one thread can own a message loop for the process's whole life, and
    /// WindowsFormsSynchronizationContext marshals through one process-wide control made on the first
    /// thread that made any control; while the tests run, that control is this thread's.
    /// </summary>
    public sealed class AgentUiThread : IDisposable
    {
        /// <summary>
        /// If the runtime has no such field, GetField returns null and the swap is skipped.
        /// </summary>
        private static readonly FieldInfo MonoInvokeControl = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.Static | BindingFlags.NonPublic);
        private object _previousInvokeControl;

        public AgentUiThread()
        {
            // The constructor blocks on this event until the control exists, so Marshal is never
            // null once the fixture is built.
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                Marshal = new Control();
                // CreateControl creates the handle, which Invoke needs.
                Marshal.CreateControl();
                if (MonoInvokeControl != null)
                {
                    // The previous value is kept so Dispose can put it back.
                    _previousInvokeControl = MonoInvokeControl.GetValue(null);
                    MonoInvokeControl.SetValue(null, Marshal);
                }
                ready.Set();
                // Application.Run with no form pumps messages until the thread ends; being a
                // background thread, it does not keep the process alive.
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
        }

        public Control Marshal { get; private set; }

        public void Dispose()
        {
            // Dispose only restores the static field; the UI thread keeps running.
            MonoInvokeControl?.SetValue(null, _previousInvokeControl);
        }
    }

    /// <summary>
    /// Runs the tray agent as its Program does (its context made on the UI thread, exit
    /// suppressed) and drives its menu on that thread. Under Mono the agent host is not reachable,
    /// so the agent's own first refresh ends on its error path.
    /// </summary>
    public class UiAgentTests : IClassFixture<AgentUiThread>, IDisposable
    {
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        private readonly AgentUiThread _ui;
        private readonly UiAgentApplicationContext _context;

        public UiAgentTests(AgentUiThread ui)
        {
            _ui = ui;
            // Creating the context inside Invoke makes it, and the controls it creates, belong to
            // the UI thread.
            _context = (UiAgentApplicationContext)ui.Marshal.Invoke(new Func<UiAgentApplicationContext>(() => new UiAgentApplicationContext(true)));
            WaitUntilStartupDone();
        }

        public void Dispose()
        {
            WaitUntilStartupDone();
            _ui.Marshal.Invoke(new Action(() =>
            {
                // Only forms owned by the UI thread are disposed, so forms on other threads are
                // left alone. ToList takes a copy first, because disposing a form changes
                // OpenForms.
                foreach (var form in Application.OpenForms.Cast<Form>().Where(f => !f.InvokeRequired).ToList()) form.Dispose();
                _context.Dispose();
            }));
        }

        /// <summary>
        /// Each read looks the private field up again; if the field is renamed, GetField returns
        /// null and the read throws.
        /// </summary>
        private AgentSettings Settings => (AgentSettings)typeof(UiAgentApplicationContext).GetField("_agentSettings", Private).GetValue(_context);

        private UiAgentController Controller => (UiAgentController)typeof(UiAgentApplicationContext).GetField("_uiAgentController", Private).GetValue(_context);

        private ContextMenuStrip Menu => (ContextMenuStrip)typeof(UiAgentApplicationContext).GetField("_vuemAgentContextMenu", Private).GetValue(_context);

        /// <summary>
        /// The agent's first refresh runs on its own threads and ends by rebuilding the menu; the
        /// tests start once that refresh is over (or the controller has stopped before it).
        /// </summary>
        private void WaitUntilStartupDone()
        {
            // Polls up to 600 times, about 60 seconds. It is done when the controller has stopped,
            // or when the main controller has stopped and no refresh is running. A second check
            // 200 ms later covers a refresh that starts right after the first check. The ||
            // short-circuits, so mainController is not read when the controller has stopped.
            var controller = Controller;
            var field = typeof(UiAgentController).GetField("_mwTh", Private);
            for (var i = 0; i < 600; i++)
            {
                var mainController = (MainController)field.GetValue(controller);
                if (controller.Stopped || (mainController != null && mainController.Stopped && !controller.IsRefreshAlreadyInProgress()))
                {
                    Thread.Sleep(200);
                    if (controller.Stopped || mainController.Stopped) return;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("The agent's first refresh did not end");
        }

        private T OnUi<T>(Func<T> func)
        {
            // Invoke runs the function synchronously on the UI thread, and its result comes back
            // through the captured variable.
            var result = default(T);
            _context.Invoke(new Action(() => result = func()));
            return result;
        }

        private void Configure(params (string Name, string Value)[] settings)
        {
            // Each pair becomes an enabled setting (State 1).
            Settings.UiAgentOptions.ProcessFromRawValues(settings.Select(s => new VUEMAgentConfigurationSetting { Name = s.Name, Value = s.Value, State = 1 }).ToList());
        }

        private Dictionary<string, bool> BuildMenu(bool isError)
        {
            return OnUi(() =>
            {
                // The menu is rebuilt on every call; the dictionary keeps item order, and two
                // items with the same text would make ToDictionary throw.
                _context.BuildAgentContextMenu(isError);
                return Menu.Items.Cast<ToolStripItem>().ToDictionary(item => item.Text, item => item.Enabled);
            });
        }

        private ToolStripItem MenuItem(string text)
        {
            return OnUi(() =>
            {
                // Single throws if the rebuilt menu has no item with this text or more than one.
                _context.BuildAgentContextMenu(false);
                return Menu.Items.Cast<ToolStripItem>().Single(item => item.Text == text);
            });
        }

        /// <summary>
        /// Clicks the item on the UI thread and answers the confirmation box it opens.
        /// </summary>
        private void ClickAndAnswer(string text, DialogResult answer)
        {
            // The click is posted with BeginInvoke, because PerformClick does not return while its
            // modal box is open. The test thread polls for about 10 seconds for a visible box,
            // closes it by setting DialogResult, then waits up to 10 seconds for the click handler
            // to finish.
            var item = MenuItem(text);
            var clicked = new ManualResetEvent(false);
            _context.BeginInvoke(new Action(() =>
            {
                item.PerformClick();
                clicked.Set();
            }));

            flexMsgBox box = null;
            for (var i = 0; i < 100 && box == null; i++)
            {
                Thread.Sleep(100);
                box = OnUi(() => Application.OpenForms.OfType<flexMsgBox>().FirstOrDefault(f => f.Visible));
            }
            Assert.NotNull(box);
            // The box's title is the localized caption, here the same word as the item.
            Assert.Equal(text, OnUi(() => box.Text));
            _context.Invoke(new Action(() => box.DialogResult = answer));
            Assert.True(clicked.WaitOne(10000));
        }

        private T OpenByClick<T>(string text) where T : Form
        {
            var item = MenuItem(text);
            // Posted so this thread can poll; returns null if no form of that type appears within
            // about 10 seconds.
            _context.BeginInvoke(new Action(() => item.PerformClick()));
            T form = null;
            for (var i = 0; i < 100 && form == null; i++)
            {
                Thread.Sleep(100);
                form = OnUi(() => Application.OpenForms.OfType<T>().FirstOrDefault());
            }
            return form;
        }

        [Fact]
        public void MenuShowsTheSelfServicesTheSettingsAllow()
        {
            // Reset and printers allowed, applications not: the applications item is still listed
            // but disabled, and Help is disabled with no help link set.
            Configure(("AgentAllowUsersToResetCachedActions", "1"), ("AgentAllowUsersToManagePrinters", "1"), ("AgentAllowUsersToManageApplications", "0"));
            var menu = BuildMenu(false);

            Assert.Equal(new[] { "Reset Actions", "Manage Applications", "Manage Printers", "Refresh", "Help", "About", "Exit" }, menu.Keys);
            Assert.True(menu["Manage Printers"]);
            Assert.False(menu["Manage Applications"]);
            Assert.False(menu["Help"]);
            Assert.True(menu["Exit"]);
            Assert.True(OnUi(() => Menu.Enabled));

            // Turning reset off removes its item; screen capture adds an item at the top, and the
            // custom link adds "Custom Items".
            Configure(("AgentAllowUsersToResetCachedActions", "0"), ("AgentAllowUsersToManagePrinters", "0"), ("AgentAllowUsersToManageApplications", "1"), ("AgentExitForAdminsOnly", "1"));
            Settings.Helpdesk.ProcessFromRawValues(new List<VUEMAgentConfigurationSetting>
            {
                new VUEMAgentConfigurationSetting { Name = "WortHelpLink", Value = "https://help.example", State = 1 },
                new VUEMAgentConfigurationSetting { Name = "CustomLink", Value = "https://custom.example", State = 1 }
            });
            Settings.ScreenCapture.ProcessFromRawValues(new List<VUEMAgentConfigurationSetting>
            {
                new VUEMAgentConfigurationSetting { Name = "AgentScreenCaptureFromClient", Value = "1", State = 1 }
            });
            menu = BuildMenu(false);

            Assert.Equal(new[] { "Screen Capture", "Manage Applications", "Manage Printers", "Refresh", "Help", "Custom Items", "About", "Exit" }, menu.Keys);
            Assert.True(menu["Manage Applications"]);
            Assert.False(menu["Manage Printers"]);
            Assert.True(menu["Help"]);
            // Exit is kept for administrators, and the test user is none.
            Assert.False(menu["Exit"]);
        }

        [Fact]
        public void ErrorMenuDisablesTheSelfServicesAndLeavesOutReset()
        {
            // Even with everything allowed, the error menu leaves out Reset Actions and disables
            // the self-service items, while Refresh and Exit stay enabled.
            Configure(("AgentAllowUsersToResetCachedActions", "1"), ("AgentAllowUsersToManagePrinters", "1"), ("AgentAllowUsersToManageApplications", "1"));
            var menu = BuildMenu(true);

            Assert.Equal(new[] { "Manage Applications", "Manage Printers", "Refresh", "Help", "About", "Exit" }, menu.Keys);
            Assert.False(menu["Manage Applications"]);
            Assert.False(menu["Manage Printers"]);
            Assert.True(menu["Refresh"]);
            Assert.True(menu["Exit"]);
        }

        [Fact]
        public void MyApplicationsListsTheApplicationsAndSkipsABadIcon()
        {
            Configure(("AgentEnableApplicationsShortcuts", "1"));
            const string icon = "iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAEklEQVR42mNgGAWjYBSMAggAAAQQAAGvRYgsAAAAAElFTkSuQmCC";
            Settings.CompleteApplicationList.Add(new VUEMUserAssignedApplication { IdApplication = 7, Name = "Editor", DisplayName = "Editor", IconStream = icon });
            Settings.CompleteApplicationList.Add(new VUEMUserAssignedApplication { IdApplication = 8, Name = "Broken", DisplayName = "Broken", IconStream = "not an image" });
            // State 2: the application directory is invalid, so its icon gets the warning overlay.
            Settings.CompleteApplicationList.Add(new VUEMUserAssignedApplication { IdApplication = 9, Name = "Moved", DisplayName = "Moved", State = 2, IconStream = icon });

            var apps = OnUi(() =>
            {
                _context.BuildAgentContextMenu(false);
                // The first item is the applications submenu; each drop-down item's Tag holds the
                // application id.
                var myApps = (ToolStripMenuItem)Menu.Items[0];
                return myApps.Text + ":" + string.Join(",", myApps.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text + "=" + i.Tag));
            });

            // "Broken", whose icon is not an image, is left out; "Moved" is still listed despite
            // its state.
            Assert.Equal("Applications:Editor=7,Moved=9", apps);
            // Exactly one applications entry must be present after the menu is rebuilt.
            Assert.Equal(1, OnUi(() => Menu.Items.Cast<ToolStripItem>().Count(i => i.Text == "Applications")));
        }

        [Fact]
        public void IconHiddenInPublishedApplicationsLeavesTheMenuEmpty()
        {
            // In a published-application context with hiding turned on, the menu is empty and no
            // notify icon is created.
            Settings.RuntimeValues.ShellExecutionContext = ShellExecutionContext.PublishedApplicationContext;
            Settings.PublishedResourcesBehavior.HideUiAgentIconInPublishedApplications = true;

            Assert.Empty(BuildMenu(false));
            Assert.Null(typeof(UiAgentApplicationContext).GetField("_vuemAgentNotify", Private).GetValue(_context));
        }

        [Fact]
        public void EachSelfServiceItemOpensItsScreenOnce()
        {
            Configure(("AgentAllowUsersToResetCachedActions", "1"), ("AgentAllowUsersToManagePrinters", "1"), ("AgentAllowUsersToManageApplications", "1"));

            // Each click must open its form within the polling window.
            Assert.NotNull(OpenByClick<ManagePrintersFrm>("Manage Printers"));
            Assert.NotNull(OpenByClick<ManageApplicationsFrm>("Manage Applications"));
            Assert.NotNull(OpenByClick<ResetActionsFrm>("Reset Actions"));
            Assert.NotNull(OpenByClick<MainAboutBoxFrm>("About"));

            // A second click shows the open window again instead of a second one.
            OpenByClick<ManagePrintersFrm>("Manage Printers");
            // The second click must not add a second printers window.
            Assert.Equal(1, OnUi(() => Application.OpenForms.OfType<ManagePrintersFrm>().Count()));
        }

        [Fact]
        public void TrayIconShownAgainAfterItWasRemovedCanStillBeDrawn()
        {
            // Shows, removes and shows the icon again; its image must still convert to a bitmap on
            // the UI thread, and that bitmap is disposed.
            _context.ShowNotificationIcon();
            _context.RemoveNotificationIcon();
            _context.ShowNotificationIcon();

            var notify = (NotifyIcon)typeof(UiAgentApplicationContext).GetField("_vuemAgentNotify", Private).GetValue(_context);
            OnUi(() => notify.Icon.ToBitmap()).Dispose();
        }

        [Fact]
        public void ScreenCaptureOpensOnItsOwnThread()
        {
            Settings.ScreenCapture.ProcessFromRawValues(new List<VUEMAgentConfigurationSetting>
            {
                new VUEMAgentConfigurationSetting { Name = "AgentScreenCaptureFromClient", Value = "1", State = 1 }
            });

            // The capture form appears in OpenForms, but InvokeRequired is true from the UI
            // thread, so it runs on a thread of its own and is closed through its own Invoke.
            var capture = OpenByClick<ScreenCaptureFrm>("Screen Capture");

            Assert.NotNull(capture);
            Assert.True(OnUi(() => capture.InvokeRequired));
            capture.Invoke(new Action(capture.Close));
        }

        [Fact]
        public void RefreshRunsOnlyWhenConfirmed()
        {
            // _mwTh holds the main controller; a confirmed refresh replaces it with a new
            // instance.
            var field = typeof(UiAgentController).GetField("_mwTh", Private);
            var before = field.GetValue(Controller);

            ClickAndAnswer("Refresh", DialogResult.No);
            // Answering No leaves the same instance in place, so no refresh ran.
            Assert.Same(before, field.GetValue(Controller));

            // Confirmed, a new main controller runs the refresh; on the unreachable host it ends
            // by rebuilding the (error) menu, enabled again.
            ClickAndAnswer("Refresh", DialogResult.Yes);
            Assert.NotSame(before, field.GetValue(Controller));
            WaitUntilStartupDone();
            Assert.True(OnUi(() => Menu.Enabled));
        }

        [Fact]
        public void ExitDisposesTheAgentOnlyWhenConfirmed()
        {
            // Counts ExitRequired events.
            var exitRequired = 0;
            _context.ExitRequired += () => exitRequired++;

            ClickAndAnswer("Exit", DialogResult.No);
            Assert.False(_context.IsDisposed);

            ClickAndAnswer("Exit", DialogResult.Yes);
            // After Yes, the event fired once, the context is disposed and the controller has
            // stopped.
            Assert.Equal(1, exitRequired);
            Assert.True(_context.IsDisposed);
            Assert.True(Controller.Stopped);
        }

        [Fact]
        public void TriggeredEventsOutsideTheThreeTriggersStartNoRefresh()
        {
            var field = typeof(UiAgentController).GetField("_mwTh", Private);
            var before = field.GetValue(Controller);

            // None is not one of the three triggers, so the main controller stays the same and no
            // refresh is in progress.
            Controller.OnTriggeredExtTaskEventReceived(BuiltinTriggerType.None);

            Assert.Same(before, field.GetValue(Controller));
            Assert.False(Controller.IsRefreshAlreadyInProgress());
        }

        [Fact]
        public void ALockEventStartsATriggeredTaskRunInTheLockContext()
        {
            // The triggered-task run logs to its own file, named after its context.
            var log = Environment.ExpandEnvironmentVariables(string.Format(new AgentValues().TriggeredExtTasksLogFileTemplate, AgentExecutionContext.Lock));
            // The log path comes from the template filled with the Lock context, with environment
            // variables expanded. Deleting it first means its later existence proves a new run
            // wrote it; the loop below waits up to about 10 seconds.
            System.IO.File.Delete(log);

            Controller.OnTriggeredExtTaskEventReceived(BuiltinTriggerType.UserScreenLock);

            for (var i = 0; i < 100 && !System.IO.File.Exists(log); i++) Thread.Sleep(100);
            Assert.True(System.IO.File.Exists(log));
        }
    }
}
