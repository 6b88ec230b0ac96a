/*
 * Drives the self-service forms and the application launcher through their WinForms code. Each
 * test gets a unique HKCU subtree and temp folder, an AgentSettings whose registry locations point
 * into that subtree, a working set with one user, and a data repository backed by a remoting
 * proxy. The forms are subclassed to reach protected members, and their private controls are read
 * by reflection. Modal dialogs are handled by a timer that ticks inside the dialog's own message
 * loop. Dispose closes leftover forms and removes the subtree and folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.SelfServices;
using Microsoft.Win32;
using Xunit;

namespace Tests.SelfServices033
{
    public class SelfServicesTests : IDisposable
    {
        /// <summary>
        /// Keeps only exception messages, which the tests search; events and warnings are dropped.
        /// </summary>
        private sealed class ListLogger : ILogger
        {
            public readonly List<string> Exceptions = new List<string>();
            public void AddException(string codePath, string message) { Exceptions.Add(message); }
            public void AddEvent(string codePath, string message) { }
            public void AddWarning(string codePath, string message) { }
            public void InitLog() { }
        }

        // The agent host proxy: answers the lists the test sets, an empty list for any other.
        private sealed class Provider : RealProxy
        {
            /// <summary>
            /// Keyed by method name. Each function runs on every call, so a list it returns
            /// reflects changes made after setup.
            /// </summary>
            public readonly Dictionary<string, Func<object>> Answers = new Dictionary<string, Func<object>>();

            public Provider() : base(typeof(IAgentDataProvider)) { }

            /// <summary>
            /// Unanswered calls returning IList&lt;T&gt; get a new empty List&lt;T&gt;, for example
            /// IList&lt;VUEMUserAssignedApplication&gt; gives an empty
            /// List&lt;VUEMUserAssignedApplication&gt;. Other value types get their default and
            /// everything else gets null.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var returnType = ((MethodInfo)call.MethodBase).ReturnType;
                try
                {
                    object result = Answers.TryGetValue(call.MethodName, out var answer) ? answer()
                        : returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(IList<>) ? Activator.CreateInstance(typeof(List<>).MakeGenericType(returnType.GetGenericArguments()))
                        : returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
                    return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
                }
                catch (Exception ex)
                {
                    // An exception from an answer goes back in the return message, so it is thrown
                    // to the caller of the proxy method.
                    return new ReturnMessage(ex, call);
                }
            }
        }

        private sealed class AppsFrm : BaseManageApplicationsFrm
        {
            public AppsFrm(ILogger logger, IAgentSettings settings) : base(logger, settings) { }
            /// <summary>
            /// Reads each grid row by index and casts it, so every row must be a
            /// SelfServiceApplication.
            /// </summary>
            public List<SelfServiceApplication> Rows =>
                Enumerable.Range(0, _mainGridView.GridControl.Rows.Count).Select(i => (SelfServiceApplication)_mainGridView.GetRow(i)).ToList();
        }

        private sealed class PrintersFrm : BaseManagePrintersFrm
        {
            public PrintersFrm(ILogger logger, IAgentSettings settings) : base(logger, settings) { }
        }

        private sealed class ResetFrm : BaseResetActionsFrm
        {
            public ResetFrm(ILogger logger, IAgentSettings settings) : base(logger, settings) { }
        }

        private sealed class CaptureFrm : BaseScreenCaptureFrm
        {
            public CaptureFrm(ILogger logger, IAgentSettings settings) : base(logger, settings) { }
            /// <summary>
            /// Exposes the protected Capture image so the test can check it was taken on open.
            /// </summary>
            public System.Drawing.Bitmap Picture => Capture;
        }

        /// <summary>
        /// The unique suffix keeps each test's registry subtree apart.
        /// </summary>
        private readonly string _root = @"Software\Tests033_" + Guid.NewGuid().ToString("N");
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "t033_" + Guid.NewGuid().ToString("N"));
        private readonly ListLogger _logger = new ListLogger();
        private readonly AgentSettings _settings;
        private readonly Provider _provider = new Provider();
        private readonly List<VUEMUserAssignedApplication> _apps = new List<VUEMUserAssignedApplication>();

        public SelfServicesTests()
        {
            Directory.CreateDirectory(_dir);
            _settings = new AgentSettings(_logger);
            // Redirects the task, printer, VUEM and RAP locations under the test root. Only the
            // task cache key is created up front.
            _settings.AgentValues.TasksExecCacheLocation = _root + @"\Tasks";
            _settings.AgentValues.UserPrintersManagementLocation = _root + @"\Printers";
            _settings.RegistryRoots.CurrentUserVuemRootKey = _root + @"\Vuem";
            _settings.RegistryRoots.CurrentUserRapRootKey = _root + @"\Rap";
            Registry.CurrentUser.CreateSubKey(_settings.AgentValues.TasksExecCacheLocation).Dispose();
            _settings.WorkingSet = new System.Collections.Concurrent.ConcurrentDictionary<VUEMItem, string>();
            _settings.WorkingSet[new VUEMItem { IdItem = 1, IdSite = 1, Priority = 1, Name = "S-1-5-21-33" }] = @"DOMAIN\user";
            // Returns the live _apps list, so apps added inside a test are seen when the form
            // loads.
            _provider.Answers["GetVuemUserAssignedAppsList"] = () => _apps;
            _settings.InitializeDataRepository((IAgentDataProvider)_provider.GetTransparentProxy());
        }

        public void Dispose()
        {
            // Copies OpenForms first, because disposing a form removes it from that collection
            // during the loop.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose();
            // The false argument stops DeleteSubKeyTree from throwing when the subtree is already
            // gone.
            Registry.CurrentUser.DeleteSubKeyTree(_root, false);
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// IdSite copies the id. The target path does not exist, and Reserved01 holds an empty
        /// serialized option list.
        /// </summary>
        private static VUEMUserAssignedApplication App(long id, string name, int desktop) =>
            new VUEMUserAssignedApplication { IdApplication = id, IdSite = id, Name = name, DisplayName = name, State = 1, IdFilterRule = 1, isDesktop = desktop, TargetPath = "/nonexistent/" + name, Reserved01 = "<ArrayOfVUEMActionAdvancedOption />" };

        /// <summary>
        /// Looks in BaseType, which works only because each form here derives directly from the
        /// class that declares the field.
        /// </summary>
        private static T Field<T>(object form, string name) =>
            (T)form.GetType().BaseType.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

        private static void ShowAndLoad(Form form)
        {
            form.Show();
            // Twenty message pumps give Load and any posted work a fixed chance to run before the
            // test reads the form.
            for (int i = 0; i < 20; i++) Application.DoEvents();
        }

        // Acts on the modal dialog that a call opens, from that dialog's own message loop.
        private static void OnNextDialog(Action<Form> act)
        {
            // A WinForms timer ticks on the UI thread, so its ticks also run inside a modal
            // dialog's loop. It must be armed before the blocking call that opens the dialog.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // If no modal form is visible yet, the tick returns and the next tick tries again.
                var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (form == null) return;
                // Disposed before acting, so the action runs once even if the action itself pumps
                // messages.
                timer.Dispose();
                act(form);
                // Setting DialogResult on a modal form closes it and lets the blocking call
                // return.
                form.DialogResult = DialogResult.OK;
            };
            timer.Start();
        }

        [Fact]
        public void ManageApplications_lists_the_assigned_apps_and_a_saved_choice_wins_over_the_assignment()
        {
            _apps.Add(App(7, "Notepad", 1));
            _apps.Add(App(9, "Calc", 1));
            // The history says app 7 is not on the desktop while its assignment says it is; the
            // form is expected to show the saved choice.
            new VuemAgentHistoryController(_logger, _settings).SetPreviouslyUserSelfAssignedApplications(
                new List<VUEMUserAssignedApplication> { new VUEMUserAssignedApplication { IdApplication = 7, Name = "Notepad", isDesktop = 0 } });

            var form = new AppsFrm(_logger, _settings);
            ShowAndLoad(form);

            // Sorted by id so the assertions do not depend on the grid's row order.
            var rows = form.Rows.OrderBy(r => r.IdApplication).ToList();
            Assert.Equal(new long[] { 7, 9 }, rows.Select(r => r.IdApplication));
            Assert.False(rows[0].IsDesktop);
            Assert.True(rows[0].IsDesktopEnabled);
            Assert.True(rows[1].IsDesktop);
        }

        [Fact]
        public void ManageApplications_saves_the_users_choice_in_the_history_even_when_the_shortcut_fails()
        {
            _apps.Add(App(7, "Notepad", 0));
            var form = new AppsFrm(_logger, _settings);
            ShowAndLoad(form);
            Field<CheckEdit>(form, "_desktopLocationCheckEdit").Checked = true;

            string shown = null;
            // The click blocks until the dialog closes, so the handler is armed first. The test
            // then expects the history to hold isDesktop 1 for app 7.
            OnNextDialog(dialog => shown = dialog.Text);
            Field<SimpleButton>(form, "_advancedSettingsBtn").PerformClick();

            Assert.NotNull(shown);
            new VuemAgentHistoryController(_logger, _settings).GetPreviouslyUserSelfAssignedApplications(out var saved);
            Assert.Equal(1, saved.Single(a => a.IdApplication == 7).isDesktop);
        }

        [Fact]
        public void ManageApplications_stays_empty_and_logs_when_the_app_list_cannot_be_read()
        {
            // The answer throws on every call, so the list is never returned, and _apps is
            // ignored.
            _provider.Answers["GetVuemUserAssignedAppsList"] = () => throw new InvalidOperationException("host gone");
            _apps.Add(App(7, "Notepad", 1));

            var form = new AppsFrm(_logger, _settings);
            ShowAndLoad(form);

            Assert.Empty(form.Rows);
            Assert.Contains(_logger.Exceptions, m => m.Contains("host gone"));
        }

        [Fact]
        public void ManagePrinters_shows_the_users_default_and_Clear_empties_it()
        {
            // The default printer is written before the form opens, so it is read during load.
            using (var key = Registry.CurrentUser.CreateSubKey(_settings.AgentValues.UserPrintersManagementLocation))
                key.SetValue(_settings.AgentValues.UserPrintersManagementDefaultPrnValueName, "Office-Laser");

            var form = new PrintersFrm(_logger, _settings);
            ShowAndLoad(form);
            var text = Field<TextEdit>(form, "txtDefaultPrinter");
            Assert.Equal("Office-Laser", text.Text);

            Field<SimpleButton>(form, "btnClearDefault").PerformClick();

            using (var key = Registry.CurrentUser.OpenSubKey(_settings.AgentValues.UserPrintersManagementLocation))
                Assert.Equal("", key.GetValue(_settings.AgentValues.UserPrintersManagementDefaultPrnValueName));
            // After Clear, the registry holds an empty string while the text box shows the
            // localized no-printer text, which must not itself be empty.
            Assert.Equal(_settings.LocalizationHelper.GetstrUIAgentManagePrinterItem(UiAgentManagePrintersItems.NoSetPrinter), text.Text);
            Assert.NotEqual("", text.Text);
        }

        [Fact]
        public void ResetActions_deletes_only_the_ticked_keys_each_under_its_root_and_reports_success()
        {
            // Vuem\Tasks is created but left unticked, to show that reset removes only the ticked
            // keys.
            foreach (var k in new[] { @"Vuem\Resources", @"Vuem\Tasks", @"Rap\Rap" })
                Registry.CurrentUser.CreateSubKey(_root + @"\" + k).Dispose();

            var form = new ResetFrm(_logger, _settings);
            ShowAndLoad(form);
            Field<CheckEdit>(form, "chkSelResource").Checked = true;
            Field<CheckEdit>(form, "chkSelRap").Checked = true;
            Assert.True(Field<SimpleButton>(form, "btnReset").Enabled);

            string caption = null, message = null;
            OnNextDialog(dialog =>
            {
                caption = dialog.Text;
                // Joins the Text of every nested control, so Contains finds the message in
                // whichever control holds it.
                message = string.Join("|", Descendants(dialog).Select(c => c.Text));
            });
            Field<SimpleButton>(form, "btnReset").PerformClick();

            Assert.Null(Registry.CurrentUser.OpenSubKey(_root + @"\Vuem\Resources"));
            Assert.Null(Registry.CurrentUser.OpenSubKey(_root + @"\Rap\Rap"));
            Assert.NotNull(Registry.CurrentUser.OpenSubKey(_root + @"\Vuem\Tasks"));
            // The dialog's title is the caption text and its body the message text.
            Assert.Equal(_settings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.ResetSucceedPopupgCaption), caption);
            Assert.Contains(_settings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.ResetSucceedPopupMessage), message);
        }

        [Fact]
        public void ResetActions_buttons_tick_and_untick_every_box_and_follow_the_reset_button()
        {
            var form = new ResetFrm(_logger, _settings);
            ShowAndLoad(form);
            var boxes = Descendants(form).OfType<CheckEdit>().ToList();

            Field<SimpleButton>(form, "btnSelectAll").PerformClick();
            Assert.All(boxes, b => Assert.True(b.Checked));
            boxes[0].Checked = false;
            // With one box unticked after Select All, reset stays enabled because at least one is
            // still ticked.
            Assert.True(Field<SimpleButton>(form, "btnReset").Enabled);

            Field<SimpleButton>(form, "btnDeSelectAll").PerformClick();
            Assert.All(boxes, b => Assert.False(b.Checked));
            Assert.False(Field<SimpleButton>(form, "btnReset").Enabled);
            // The form is expected to hold exactly 20 check boxes.
            Assert.Equal(20, boxes.Count);
        }

        [Fact]
        public void ApplicationLauncher_starts_the_expanded_target_but_never_an_app_under_maintenance()
        {
            var marker = Path.Combine(_dir, "started");
            // Set for the whole process, so %T033_SHELL% expands to /bin/sh and the shell writes
            // to the marker path through $T033_MARKER.
            Environment.SetEnvironmentVariable("T033_SHELL", "/bin/sh");
            Environment.SetEnvironmentVariable("T033_MARKER", marker);
            // Points the components folder at the temp directory, which holds no messenger.
            _settings.RuntimeValues.ComponentsPath = _dir;
            var app = new VUEMUserAssignedApplication { Name = "sh", TargetPath = "%T033_SHELL%", Parameters = "-c \"echo x > $T033_MARKER\"", State = 2 };
            var launcher = new ApplicationLauncher(_logger, _settings);

            // Under maintenance the messenger is started instead; it is not in the components
            // folder here, so the failure is logged and shown, and the target stays unstarted.
            OnNextDialog(dialog => { });
            // With State 2, the test expects no launch. The empty action just closes the error
            // dialog so TryRun can return.
            launcher.TryRun(app);
            Assert.False(File.Exists(marker));
            Assert.NotEmpty(_logger.Exceptions);

            app.State = 1;
            // With State 1 the target starts. The loop then polls up to 50 times at 100 ms, about
            // 5 seconds, for the marker.
            launcher.Run(app);
            for (int i = 0; i < 50 && !File.Exists(marker); i++) System.Threading.Thread.Sleep(100);
            Assert.True(File.Exists(marker));
        }

        [Fact]
        public void ScreenCapture_takes_the_screens_on_open_and_reports_a_mail_that_cannot_be_sent()
        {
            // Turns on the support e-mail option through its raw setting name, with value "1" and
            // state 1.
            _settings.ScreenCapture.ProcessFromRawValues(new List<VUEMAgentConfigurationSetting>
            {
                new VUEMAgentConfigurationSetting { Name = "AgentScreenCaptureEnableSupportEmail", Value = "1", State = 1 }
            });
            // SaveButtonDisabled is set before Show, so the save button is already disabled when
            // the form loads.
            var form = new CaptureFrm(_logger, _settings) { SaveButtonDisabled = true };
            ShowAndLoad(form);
            Assert.NotNull(form.Picture);
            Assert.False(Field<SimpleButton>(form, "_saveBtn").Enabled);

            // No mail server is configured, so sending fails: the error is shown and the window stays.
            string shown = null;
            OnNextDialog(dialog => shown = string.Join("|", Descendants(dialog).Select(c => c.Text)));
            Field<SimpleButton>(form, "_sendToSupportBtn").PerformClick();
            Assert.Contains(_settings.LocalizationHelper.GetstrUIAgentScreenCaptureItem(UiAgentScreenCaptureItems.SendEmailErrorMessage), shown);
            Assert.False(form.IsDisposed);
        }

        /// <summary>
        /// Depth-first and parent before children, built recursively through each control's
        /// Controls collection.
        /// </summary>
        private static IEnumerable<Control> Descendants(Control root) =>
            root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
    }
}
