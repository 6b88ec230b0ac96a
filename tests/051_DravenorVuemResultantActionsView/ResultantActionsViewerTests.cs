/*
 * These tests create the resultant actions window RsltMainFrm1 in the test process. Answer pumps
 * its message loop and clicks through modal boxes while an action runs. Field and Call reach
 * private fields and methods by reflection, to feed settings and run the tree-building steps one
 * by one. Provider answers agent data calls for the settings a test builds. Registry data lives
 * under a fresh HKCU key that Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.ResultantActionsViewer;
using Microsoft.Win32;
using Xunit;

namespace Tests.ResultantActions051
{
    public class ResultantActionsViewerTests : IDisposable
    {
        private sealed class NullLogger : ILogger
        {
            public void AddException(string codePath, string message) { }
            public void AddEvent(string codePath, string message) { }
            public void AddWarning(string codePath, string message) { }
            public void InitLog() { }
        }

        // The agent host's data: answers the lists the test sets, an empty list or a default for
        // any other call.
        private sealed class Provider : RealProxy
        {
            /// <summary>
            /// Each function runs on every matching call, so a test can return a new list each
            /// time.
            /// </summary>
            public readonly Dictionary<string, Func<object>> Answers = new Dictionary<string, Func<object>>();

            public Provider() : base(typeof(IAgentDataProvider)) { }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var returnType = ((MethodInfo)call.MethodBase).ReturnType;
                // An IList<T> return gets a new empty List<T>, so callers receive an empty list
                // rather than null.
                object result = Answers.TryGetValue(call.MethodName, out var answer) ? answer()
                    : returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(IList<>) ? Activator.CreateInstance(typeof(List<>).MakeGenericType(returnType.GetGenericArguments()))
                    : returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// A new GUID per test instance keeps this key apart from those of other runs.
        /// </summary>
        private readonly string _root = @"Software\Tests051_" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Name is the key under which the task history is written and read.
        /// </summary>
        private readonly VUEMItem _user = new VUEMItem { IdItem = 1, IdSite = 1, Priority = 1, Name = "S-1-5-21-51", Type = 1 };

        public void Dispose() => Registry.CurrentUser.DeleteSubKeyTree(_root, false);

        /// <summary>
        /// Both helpers look the member up on RsltMainFrm1 itself. A wrong name gives null from
        /// GetField or GetMethod, and then a NullReferenceException.
        /// </summary>
        private static T Field<T>(object form, string name) =>
            (T)typeof(RsltMainFrm1).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

        private static object Call(object form, string name, params object[] args) =>
            typeof(RsltMainFrm1).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args);

        // Runs the form's loop until a box has opened and been answered (OK to a message, the given
        // answer to a question) or the time is up. Returns the boxes' captions.
        private static List<string> Answer(Form form, Action act, string answer, int waitMs)
        {
            var boxes = new List<string>();
            // This is the Windows Forms timer, so Tick runs on this thread inside a modal box's
            // own message loop. That is how boxes are answered while act has not yet returned.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f != form && f.Modal).ToList())
                    {
                        boxes.Add(box.Text);
                        // Clicks the button whose text is answer, or else OK, in each modal form
                        // other than the main one. First throws if a box has neither.
                        box.Controls.OfType<Button>().First(b => b.Text == answer || b.Text == "OK").PerformClick();
                    }
                };
                timer.Start();
                act();
                var end = DateTime.Now.AddMilliseconds(waitMs);
                // Loops until at least one box has been seen and none is still open, or until
                // waitMs has passed. The last DoEvents handles messages queued by the final click.
                while (DateTime.Now < end && (boxes.Count == 0 || Application.OpenForms.Cast<Form>().Any(f => f != form && f.Modal)))
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(20);
                }
                Application.DoEvents();
            }
            return boxes;
        }

        [Fact]
        public void MainWindow_WithoutAgentHost_ReportsTheFailureAndShowsDisconnected()
        {
            using (var form = new RsltMainFrm1())
            {
                // With no agent host to reach, showing the form is expected to raise one box
                // captioned "Resultant Actions Modeling", which is answered with OK.
                var boxes = Answer(form, form.Show, "OK", 30000);

                Assert.Equal(new[] { "Resultant Actions Modeling" }, boxes);
                Assert.Equal("Disconnected", Field<DevExpress.XtraBars.BarStaticItem>(form, "barStaticItem1").Caption);
                Assert.True(form.Enabled);
                Assert.Empty(Field<TreeView>(form, "tvAppliedActions").Nodes);
            }
        }

        [Fact]
        public void Closing_AsksFirst_AndStaysOpenWhenAnsweredNo()
        {
            using (var form = new RsltMainFrm1())
            {
                // Clears the startup box first so it is not counted among the closing boxes.
                Answer(form, form.Show, "OK", 30000);

                var boxes = Answer(form, form.Close, "No", 8000);
                Assert.Equal(new[] { "Exit Application Dialog" }, boxes);
                Assert.True(form.Visible);

                // Answered Yes, the form may be disposed or just hidden, and either passes.
                Answer(form, form.Close, "Yes", 8000);
                Assert.True(form.IsDisposed || !form.Visible);
            }
        }

        // Only the timed shutdown is on: the idle shutdown entry shows off, with no idle-time child.
        [Fact]
        public void PowerSettings_TimedShutdownOn_IdleShutdownShowsOff()
        {
            var provider = new Provider();
            provider.Answers["GetVuemAgentConfigurationSettings"] = () => new List<VUEMAgentConfigurationSetting> { new VUEMAgentConfigurationSetting { Name = "AgentShutdownAfter", Value = "22:00", State = 1 } };
            var settings = new AgentSettings(new NullLogger());
            settings.InitializeDataRepository((IAgentDataProvider)provider.GetTransparentProxy());
            settings.DataRepository.RefreshAgentConfigurationSettings();

            using (var form = new RsltMainFrm1())
            {
                // The two power flags are fed straight into the form's own settings.
                Field<IAgentSettings>(form, "_agentSettings").AgentPowerSettings.ProcessFromRawValues(new List<VUEMAgentConfigurationSetting>
                {
                    new VUEMAgentConfigurationSetting { Name = "ShutdownAfterEnabled", Value = "1", State = 1 },
                    new VUEMAgentConfigurationSetting { Name = "ShutdownAfterIdleEnabled", Value = "0", State = 1 }
                });

                Call(form, "ProcessPowerSettingsTreeNode");

                // The idle node is found by its Tag in the form's private list of power setting
                // nodes. The test expects image 215 and no child nodes.
                var idle = Field<List<TreeNode>>(form, "_agentSqlSettingsCat9List").Single(n => (string)n.Tag == "AgentShutdownAfterIdleEnabled");
                Assert.Equal(215, idle.ImageIndex);
                Assert.Empty(idle.Nodes);
            }
        }

        // A run-once external task that 096 has recorded in the item's history is listed under
        // the excluded actions; one not yet run is listed under the applied actions.
        [Fact]
        public void ExternalTasks_RunOnceInHistory_IsExcluded_OtherIsApplied()
        {
            var logger = new NullLogger();
            var provider = new Provider();
            provider.Answers["GetVuemSite"] = () => new VUEMSite { IdSite = 1, Name = "Site 1" };
            // Both tasks point at rule 1 and have RunOnce set to 1, so whether each appears as
            // applied depends on the recorded history.
            provider.Answers["GetVuemFiltersRulesList"] = () => new List<VUEMFilterRule> { new VUEMFilterRule { IdFilterRule = 1, Name = "Always True", State = 1 } };
            var ran = new VUEMUserAssignedExtTask { IdExtTask = 1, Name = "Ran once", RunOnce = 1, IdFilterRule = 1, State = 1 };
            var fresh = new VUEMUserAssignedExtTask { IdExtTask = 2, Name = "Not run yet", RunOnce = 1, IdFilterRule = 1, State = 1 };
            provider.Answers["GetVuemUserAssignedExtTasksList"] = () => new List<VUEMUserAssignedExtTask> { ran, fresh };
            var settings = new AgentSettings(logger);
            settings.InitializeDataRepository((IAgentDataProvider)provider.GetTransparentProxy());
            settings.DataRepository.RefreshFiltersRulesList();

            using (var form = new RsltMainFrm1())
            {
                var formSettings = Field<IAgentSettings>(form, "_agentSettings");
                // The history is stored under _root, whose key is created before the history is
                // written.
                formSettings.AgentValues.TasksExecCacheLocation = _root;
                Registry.CurrentUser.CreateSubKey(_root).Dispose();
                // Turns on processing of external tasks in the form's settings.
                formSettings.AgentActions.ProcessFromRawValues(new List<VUEMAgentConfigurationSetting> { new VUEMAgentConfigurationSetting { Name = "ProcessVuemExtTasksEnabled", Value = "1", State = 1 } });
                // The history as the external task controller (096) writes it.
                new VuemAgentHistoryController(logger, formSettings).SetTaskHistory(VuemAgentTaskType.VuemExtTasks, _user.Name, new List<VUEMUserAssignedExtTask> { ran });

                // These private steps are called in this order to build the tree without a
                // connection. ProcessActionsForItem must return true for the user item paired with
                // its account name.
                Call(form, "RebuildTreeview");
                Assert.True((bool)Call(form, "ProcessActionsForItem", new KeyValuePair<VUEMItem, string>(_user, @"DOMAIN\user")));
                Call(form, "SortInternalNodeList");
                Call(form, "PopulateActionsTreeview");

                Assert.Equal(new[] { "Not run yet" }, Field<TreeNode>(form, "_extTasksNode1").Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal(new[] { "Ran once" }, Field<TreeNode>(form, "_extTasksNode2").Nodes.Cast<TreeNode>().Select(n => n.Text));
                // The site node must also be the first root of the applied actions view.
                Assert.Same(Field<TreeNode>(form, "_siteNode1"), Field<TreeView>(form, "tvAppliedActions").Nodes[0]);
            }
        }
    }
}
