/*
 * Drives the agent's task controllers against an in-memory data provider. A RealProxy stands in
 * for IAgentDataProvider and returns whatever lists a test places in its answer table. Each test
 * builds fresh settings whose task cache location and registry targets use a unique key name under
 * HKEY_CURRENT_USER. A test applies environment variables, registry values or external tasks, then
 * reads the history controller to see what was recorded. Filter rules are backed by files in a
 * temporary folder, so creating or deleting a file makes a rule pass or fail. Dispose clears the
 * two variables, the key and the folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Agent.Libraries.Tasks.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Microsoft.Win32;
using Xunit;

namespace Tests.TaskControllers096
{
    public class TaskControllersTests : IDisposable
    {
        /// <summary>
        /// Discards every log call so controllers can log freely during tests.
        /// </summary>
        private sealed class NullLogger : ILogger
        {
            public void AddException(string codePath, string message) { }
            public void AddEvent(string codePath, string message) { }
            public void AddWarning(string codePath, string message) { }
            public void InitLog() { }
        }

        // The agent host proxy: answers the lists the test sets, an empty list for any other.
        private sealed class Provider : RealProxy
        {
            /// <summary>
            /// Keyed by method name only, so overloads share one answer. The function runs on every
            /// call, so a test can replace an answer, or make it throw, between runs.
            /// </summary>
            public readonly Dictionary<string, Func<object>> Answers = new Dictionary<string, Func<object>>();

            public Provider() : base(typeof(IAgentDataProvider)) { }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var returnType = ((MethodInfo)call.MethodBase).ReturnType;
                try
                {
                    // Answers are chosen in order: a registered function first; otherwise a new
                    // empty List<T> when the return type is IList<T>; otherwise the default of a
                    // value type; otherwise null, which also covers void. For example, an
                    // unregistered method returning IList<VUEMPrinter> gets an empty
                    // List<VUEMPrinter>, and one returning int gets 0.
                    object result = Answers.TryGetValue(call.MethodName, out var answer) ? answer()
                        : returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(IList<>) ? Activator.CreateInstance(typeof(List<>).MakeGenericType(returnType.GetGenericArguments()))
                        : returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
                    return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
                }
                catch (Exception ex)
                {
                    // An exception from an answer goes back as the call's exception, so the caller
                    // sees it thrown by the proxied method. The unreachable-host test relies on
                    // this.
                    return new ReturnMessage(ex, call);
                }
            }
        }

        private const string VarA = "T096_VAR_A";
        private const string VarB = "T096_VAR_B";
        /// <summary>
        /// A fresh key name and folder per test instance keep tests from seeing each other's
        /// history, registry values or rule files.
        /// </summary>
        private readonly string _root = @"Software\Tests096_" + Guid.NewGuid().ToString("N");
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "t096_" + Guid.NewGuid().ToString("N"));
        private readonly NullLogger _logger = new NullLogger();
        private readonly AgentSettings _settings;
        private readonly Provider _provider = new Provider();
        /// <summary>
        /// The only user in the working set; its Name is the user key used when reading task
        /// history.
        /// </summary>
        private readonly VUEMItem _user = new VUEMItem { IdItem = 1, IdSite = 1, Priority = 1, Name = "S-1-5-21-96" };
        private readonly ConcurrentDictionary<VUEMItem, string> _workingSet = new ConcurrentDictionary<VUEMItem, string>();
        /// <summary>
        /// These backing lists are returned by reference from the provider answers, so adding to or
        /// clearing them changes what the next run sees without registering the answers again.
        /// </summary>
        private readonly List<VUEMUserAssignedEnvVariable> _envVariables = new List<VUEMUserAssignedEnvVariable>();
        private readonly List<VUEMUserAssignedRegValue> _regValues = new List<VUEMUserAssignedRegValue>();
        private readonly List<VUEMFilterRule> _rules = new List<VUEMFilterRule>();
        private readonly List<VUEMFilterCondition> _conditions = new List<VUEMFilterCondition>();

        public TaskControllersTests()
        {
            Directory.CreateDirectory(_dir);
            _settings = new AgentSettings(_logger);
            // Points the task cache at the per-test key that Dispose removes.
            _settings.AgentValues.TasksExecCacheLocation = _root;
            _workingSet[_user] = @"DOMAIN\user";
            _provider.Answers["GetVuemUserAssignedEnvVariablesList"] = () => _envVariables;
            _provider.Answers["GetVuemUserAssignedRegValuesList"] = () => _regValues;
            _provider.Answers["GetVuemFiltersRulesList"] = () => _rules;
            _provider.Answers["GetVuemFiltersConditionsList"] = () => _conditions;
            // The settings receive the transparent proxy, so every provider call they make goes
            // through Provider.Invoke.
            _settings.InitializeDataRepository((IAgentDataProvider)_provider.GetTransparentProxy());
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(VarA, null);
            Environment.SetEnvironmentVariable(VarB, null);
            // The false lets cleanup pass when a test never created the key.
            Registry.CurrentUser.DeleteSubKeyTree(_root, false);
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Builds a process-scope variable under filter rule 1 unless another rule is given. A
        /// nonzero execOrder is stored in Reserved01 as a serialized ExecOrder advanced option;
        /// zero leaves Reserved01 null, so no order is given.
        /// </summary>
        private static VUEMUserAssignedEnvVariable EnvVariable(long id, string name, string value, long filterRule = 1, int execOrder = 0) =>
            new VUEMUserAssignedEnvVariable
            {
                IdEnvVariable = id, Name = "Env" + id, VariableName = name, VariableValue = value, VariableType = "Process", IdFilterRule = filterRule,
                Reserved01 = execOrder == 0 ? null : XmlSerialization.SerializeObject(new List<VUEMActionAdvancedOption> { new VUEMActionAdvancedOption { Name = "ExecOrder", Value = execOrder.ToString() } })
            };

        /// <summary>
        /// Values are written under the Values subkey of the per-test key. A test raises RevisionId
        /// to signal that the definition changed.
        /// </summary>
        private VUEMUserAssignedRegValue RegValue(long id, string name, string type, string value, long revision = 1) =>
            new VUEMUserAssignedRegValue { IdRegValue = id, Name = "Reg" + id, TargetPath = _root + @"\Values", TargetName = name, TargetType = type, TargetValue = value, IdFilterRule = 1, RevisionId = revision };

        /// <summary>
        /// Turns on one revert setting by feeding a single enabled raw configuration entry with
        /// value 1.
        /// </summary>
        private void Enable(string name) =>
            _settings.RevertProcessing.ProcessFromRawValues(new List<VUEMAgentConfigurationSetting> { new VUEMAgentConfigurationSetting { Name = name, Value = "1", State = 1 } });

        /// <summary>
        /// Turns on filter enforcement for environment variables in the same way.
        /// </summary>
        private void EnforceFilters() =>
            _settings.FiltersProcessing.ProcessFromRawValues(new List<VUEMAgentConfigurationSetting> { new VUEMAgentConfigurationSetting { Name = "EnforceEnvVariablesFiltersProcessing", Value = "1", State = 1 } });

        // A rule met only while the file exists (condition type 58: file or folder exists).
        private string FileRule(long id)
        {
            // The condition's TestResult holds the file path, and the rule lists that condition's
            // id. The file itself is not created here; the test decides when it exists.
            var file = Path.Combine(_dir, "rule" + id);
            _conditions.Add(new VUEMFilterCondition { IdFilterCondition = id, Name = "C" + id, State = 1, Type = 58, TestResult = file });
            _rules.Add(new VUEMFilterRule { IdFilterRule = id, Name = "R" + id, State = 1, Conditions = id.ToString() });
            // Refreshes both lists so the repository reads the new rule and condition from the
            // provider before the next run.
            _settings.DataRepository.RefreshFiltersRulesList();
            _settings.DataRepository.RefreshFiltersConditionsList();
            return file;
        }

        /// <summary>
        /// Each run uses a new controller for a logon, so anything carried between runs must come
        /// from the settings, the repository or the stored history.
        /// </summary>
        private void RunEnvironmentVariables() =>
            new VuemEnvironmentVariableController(_logger, _settings, _workingSet, AgentExecutionContext.Login, AgentRefreshType.Logon).ProcessEntityActions();

        private List<T> History<T>(VuemAgentTaskType type)
        {
            // History is read for the single test user and the given task type.
            new VuemAgentHistoryController(_logger, _settings).GetTaskHistory(type, _user.Name, out List<T> history);
            return history;
        }

        [Fact]
        public void AssignedAndActionGroupVariables_AreAppliedInAdvancedExecutionOrder()
        {
            // Both assigned entries set the same variable. With execOrder 1 applied before 2,
            // "last" wins even though it is listed first.
            _envVariables.Add(EnvVariable(1, VarA, "last", execOrder: 2));
            _envVariables.Add(EnvVariable(2, VarA, "first", execOrder: 1));
            // Action group 7 adds a third variable, id 3, through a group property whose IdAction
            // points at it; the group is assigned under revision 5.
            _provider.Answers["GetVuemUserAssignedActionGroupsPropertiesList"] = () => new List<VUEMAssignedActionGroupProperty>
            {
                new VUEMAssignedActionGroupProperty { ActionType = 16, IdActionGroup = 7, IdAction = 3 }
            };
            _provider.Answers["GetVuemEnvVariablesList"] = () => new List<VUEMEnvVariable>
            {
                new VUEMEnvVariable { IdEnvVariable = 3, ActionType = 16, Name = "Env3", VariableName = VarB, VariableValue = "from group", VariableType = "Process" }
            };
            _provider.Answers["GetVuemUserAssignedActionGroupsList"] = () => new List<VUEMAssignedActionGroup>
            {
                new VUEMAssignedActionGroup { IdActionGroup = 7, IdFilterRule = 1, RevisionId = 5 }
            };

            RunEnvironmentVariables();

            Assert.Equal("last", Environment.GetEnvironmentVariable(VarA));
            Assert.Equal("from group", Environment.GetEnvironmentVariable(VarB));
            // History records all three: the two assigned variables and the one from the group.
            Assert.Equal(new long[] { 1, 2, 3 }, History<VUEMUserAssignedEnvVariable>(VuemAgentTaskType.EnvVariablesTask).Select(v => v.IdEnvVariable).OrderBy(i => i));
        }

        [Fact]
        public void RemovedVariable_IsRevertedFromHistoryOnlyWhenRevertingIsOn()
        {
            _envVariables.Add(EnvVariable(1, VarA, "kept"));
            // Without the revert setting, removing the assignment leaves the variable set but
            // drops it from history.
            RunEnvironmentVariables();
            _envVariables.Clear();
            RunEnvironmentVariables();
            Assert.Equal("kept", Environment.GetEnvironmentVariable(VarA));
            Assert.Empty(History<VUEMUserAssignedEnvVariable>(VuemAgentTaskType.EnvVariablesTask));

            // With reverting on, removing the assignment unsets the variable and clears its
            // history.
            Enable(VuemConstants.AgentConfigurationSettings.UnassignVueEnvVarsValuesOnSessionEnd);
            _envVariables.Add(EnvVariable(1, VarA, "removed"));
            RunEnvironmentVariables();
            Assert.Equal("removed", Environment.GetEnvironmentVariable(VarA));
            _envVariables.Clear();
            RunEnvironmentVariables();

            Assert.Null(Environment.GetEnvironmentVariable(VarA));
            Assert.Empty(History<VUEMUserAssignedEnvVariable>(VuemAgentTaskType.EnvVariablesTask));
        }

        [Fact]
        public void VariableWhoseFilterFails_IsNotAppliedAndIsRevertedOnlyWhenFiltersAreEnforced()
        {
            var ruleFile = FileRule(20);
            _envVariables.Add(EnvVariable(1, VarA, "filtered", filterRule: 20));

            // The file for rule 20 does not exist yet, so the variable is not applied.
            RunEnvironmentVariables();
            Assert.Null(Environment.GetEnvironmentVariable(VarA));

            File.WriteAllText(ruleFile, "");
            RunEnvironmentVariables();
            Assert.Equal("filtered", Environment.GetEnvironmentVariable(VarA));

            // When the rule fails again, the applied value stays, because filters are not enforced
            // yet.
            File.Delete(ruleFile);
            RunEnvironmentVariables();
            Assert.Equal("filtered", Environment.GetEnvironmentVariable(VarA));

            // With enforcement on, the failing rule reverts the applied value and removes it from
            // history.
            EnforceFilters();
            RunEnvironmentVariables();
            Assert.Null(Environment.GetEnvironmentVariable(VarA));
            Assert.Empty(History<VUEMUserAssignedEnvVariable>(VuemAgentTaskType.EnvVariablesTask));
        }

        [Fact]
        public void ItemWhoseActionsCannotBeRead_KeepsItsAppliedActions()
        {
            Enable(VuemConstants.AgentConfigurationSettings.UnassignVueEnvVarsValuesOnSessionEnd);
            _envVariables.Add(EnvVariable(1, VarA, "applied"));
            RunEnvironmentVariables();

            // The provider now throws for the assigned list. The value applied earlier and its one
            // history entry both survive, even though reverting is on.
            _provider.Answers["GetVuemUserAssignedEnvVariablesList"] = () => throw new InvalidOperationException("host unreachable");
            RunEnvironmentVariables();

            Assert.Equal("applied", Environment.GetEnvironmentVariable(VarA));
            Assert.Single(History<VUEMUserAssignedEnvVariable>(VuemAgentTaskType.EnvVariablesTask));
        }

        [Fact]
        public void RegistryValues_AreWrittenOncePerRevisionAndFailedOnesAreNotRecorded()
        {
            _regValues.Add(RegValue(1, "Text", "REG_SZ", "one"));
            _regValues.Add(RegValue(2, "Bad", "REG_DWORD", "not a number"));
            // A local function so that each run gets a new controller.
            IVuemTasksController Controller() => new VuemRegistryValueController(_logger, _settings, _workingSet, null, AgentExecutionContext.Login, AgentRefreshType.Logon);

            // The REG_DWORD entry with a non-numeric value is neither written nor recorded in
            // history; the REG_SZ entry is both.
            Controller().ProcessEntityActions();
            Assert.Equal(new long[] { 1 }, History<VUEMUserAssignedRegValue>(VuemAgentTaskType.RegistryData).Select(v => v.IdRegValue));

            using (var key = Registry.CurrentUser.OpenSubKey(_root + @"\Values", true))
            {
                Assert.Equal("one", key.GetValue("Text"));
                Assert.Null(key.GetValue("Bad"));
                // The value is changed outside the agent, to show that a second run at the same
                // revision leaves it alone.
                key.SetValue("Text", "changed by user");
            }

            Controller().ProcessEntityActions();
            using (var key = Registry.CurrentUser.OpenSubKey(_root + @"\Values"))
                Assert.Equal("changed by user", key.GetValue("Text"));

            // Raising the revision to 2 makes the next run write the new value over the user's
            // change.
            _regValues[0] = RegValue(1, "Text", "REG_SZ", "two", revision: 2);
            Controller().ProcessEntityActions();
            using (var key = Registry.CurrentUser.OpenSubKey(_root + @"\Values"))
                Assert.Equal("two", key.GetValue("Text"));
        }

        [Fact]
        public void ExternalTasks_RunOnlyForTheirEventsAndTriggeredRunsKeepTheStoredList()
        {
            // Each task runs /bin/sh to write a marker file named after its id, so the file's
            // presence shows that the task ran. A non-null refreshEvt is stored in Reserved01 as
            // the RefreshEvt advanced option.
            VUEMUserAssignedExtTask Task(long id, int execOrder, string refreshEvt) => new VUEMUserAssignedExtTask
            {
                IdExtTask = id, Name = "Task" + id, ExecOrder = execOrder, IdFilterRule = 1, RunHidden = 1, WaitforFinish = 1, TimeOut = 30,
                TargetPath = "/bin/sh", TargetArgs = "-c \"echo > " + Path.Combine(_dir, "task" + id) + "\"",
                Reserved01 = refreshEvt == null ? null : XmlSerialization.SerializeObject(new List<VUEMActionAdvancedOption> { new VUEMActionAdvancedOption { Name = VuemValues.ActionAdvSettings.RefreshEvt, Value = refreshEvt } })
            };
            // Task 1 has its RefreshEvt option set to "0" and order 2; task 2 has no options and
            // order 1.
            var notOnRefresh = Task(1, 2, "0");
            _provider.Answers["GetVuemUserAssignedExtTasksList"] = () => new List<VUEMUserAssignedExtTask> { notOnRefresh, Task(2, 1, null) };

            // In a manual refresh, task 1 is skipped and task 2 runs, yet both stay in the
            // repository's assigned list.
            new VuemExternalTaskController(_logger, _settings, _workingSet, AgentExecutionContext.Refresh, AgentRefreshType.Manual).ProcessEntityActions();

            Assert.False(File.Exists(Path.Combine(_dir, "task1")));
            Assert.True(File.Exists(Path.Combine(_dir, "task2")));
            Assert.Equal(2, _settings.DataRepository.AssignedExternalTaskList.Count);

            // An event-triggered run of task 1 for the test user runs it and leaves the stored
            // list of two unchanged.
            new EventTriggeredExternalTaskController(_logger, _settings, _workingSet, new[] { Tuple.Create(notOnRefresh, _user) }).ProcessEntityActions();

            Assert.True(File.Exists(Path.Combine(_dir, "task1")));
            Assert.Equal(2, _settings.DataRepository.AssignedExternalTaskList.Count);
        }

        // The tray agent starts its first refresh as Startup and its menu refresh as Service:
        // the first is a logon, the second a refresh, for the tasks' event settings.
        [Fact]
        public void ExternalTasks_TheTrayAgentsStartupIsALogonAndItsMenuRefreshARefresh()
        {
            // Each task sets one event option to "0": task 1 its logon option, task 2 its refresh
            // option.
            VUEMUserAssignedExtTask Task(long id, string disabledEvent) => new VUEMUserAssignedExtTask
            {
                IdExtTask = id, Name = "Task" + id, ExecOrder = (int)id, IdFilterRule = 1, RunHidden = 1, WaitforFinish = 1, TimeOut = 30,
                TargetPath = "/bin/sh", TargetArgs = "-c \"echo > " + Path.Combine(_dir, "task" + id) + "\"",
                Reserved01 = XmlSerialization.SerializeObject(new List<VUEMActionAdvancedOption> { new VUEMActionAdvancedOption { Name = disabledEvent, Value = "0" } })
            };
            _provider.Answers["GetVuemUserAssignedExtTasksList"] = () => new List<VUEMUserAssignedExtTask> { Task(1, VuemValues.ActionAdvSettings.LogonEvt), Task(2, VuemValues.ActionAdvSettings.RefreshEvt) };

            // Startup with Desktop counts as a logon, so task 1 does not run. Task 2's marker is
            // then deleted so the next check reflects only the next run.
            new VuemExternalTaskController(_logger, _settings, _workingSet, AgentExecutionContext.Startup, AgentRefreshType.Desktop).ProcessEntityActions();
            Assert.False(File.Exists(Path.Combine(_dir, "task1")));
            File.Delete(Path.Combine(_dir, "task2"));

            // Service with Split counts as a refresh, so task 1 runs and task 2 does not.
            new VuemExternalTaskController(_logger, _settings, _workingSet, AgentExecutionContext.Service, AgentRefreshType.Split).ProcessEntityActions();
            Assert.True(File.Exists(Path.Combine(_dir, "task1")));
            Assert.False(File.Exists(Path.Combine(_dir, "task2")));
        }

        [Fact]
        public void ExternalTasks_OfAnActionGroupAllRunThoughTheyShareAnOrder()
        {
            // All three tasks share ExecOrder 1, but only tasks 1 and 2 are properties of group 7.
            VUEMExtTask Task(long id) => new VUEMExtTask
            {
                IdExtTask = id, Name = "Task" + id, ExecOrder = 1, State = 1, RunHidden = 1, WaitforFinish = 1, TimeOut = 30,
                TargetPath = "/bin/sh", TargetArgs = "-c \"echo > " + Path.Combine(_dir, "task" + id) + "\""
            };
            _provider.Answers["GetVuemExtTasksList"] = () => new List<VUEMExtTask> { Task(1), Task(2), Task(3) };
            _provider.Answers["GetVuemUserAssignedActionGroupsList"] = () => new List<VUEMAssignedActionGroup> { new VUEMAssignedActionGroup { IdActionGroup = 7, IdFilterRule = 1 } };
            // The group also holds an application property next to the two task properties.
            _provider.Answers["GetVuemUserAssignedActionGroupsPropertiesList"] = () => new List<VUEMAssignedActionGroupProperty>
            {
                new VUEMAssignedActionGroupProperty { IdActionGroup = 7, ActionType = (int)VuemValues.ActionType.Apps, IdAction = 3, Properties = "37" },
                new VUEMAssignedActionGroupProperty { IdActionGroup = 7, ActionType = (int)VuemValues.ActionType.ExtTasks, IdAction = 1 },
                new VUEMAssignedActionGroupProperty { IdActionGroup = 7, ActionType = (int)VuemValues.ActionType.ExtTasks, IdAction = 2 }
            };

            new VuemExternalTaskController(_logger, _settings, _workingSet, AgentExecutionContext.Refresh, AgentRefreshType.Manual).ProcessEntityActions();

            // Both grouped tasks run despite their shared order. Task 3 is in the task list but
            // not in the group, so it does not run.
            Assert.True(File.Exists(Path.Combine(_dir, "task1")));
            Assert.True(File.Exists(Path.Combine(_dir, "task2")));
            Assert.False(File.Exists(Path.Combine(_dir, "task3")));
        }

        // A group holding an application, two virtual drives and two user DSNs, and a group
        // reached through a filter rule that holds two file associations and two file operations.
        [Fact]
        public void ActionGroupsWithSeveralActionsOfAKind_AssignEachOfThem()
        {
            // Runs only the retrieval step and reads the private ActionList by reflection, so
            // nothing is applied to the machine.
            List<T> Assigned<T>(IVuemTasksController controller)
            {
                controller.RetrieveEntityActions();
                var list = (List<KeyValuePair<T, VUEMItem>>)controller.GetType().GetProperty("ActionList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(controller, null);
                return list.Select(a => a.Key).ToList();
            }
            VUEMAssignedActionGroupProperty Property(VuemValues.ActionType type, long id, string properties) =>
                new VUEMAssignedActionGroupProperty { IdActionGroup = 7, ActionGroupValid = true, ActionType = (int)type, IdAction = id, Properties = properties };
            // Group 7 lists its actions directly, all marked ActionGroupValid. The last property
            // gives group 8 a filter-rule property with value 9, and the file associations and
            // file operations below carry IdActionGroup 9.
            _provider.Answers["GetVuemUserAssignedActionGroupsPropertiesList"] = () => new List<VUEMAssignedActionGroupProperty>
            {
                Property(VuemValues.ActionType.Apps, 1, "37"),
                Property(VuemValues.ActionType.VirtualDrives, 1, "X:"),
                Property(VuemValues.ActionType.VirtualDrives, 2, "Y:"),
                Property(VuemValues.ActionType.UserDSNs, 1, ""),
                Property(VuemValues.ActionType.UserDSNs, 2, ""),
                new VUEMAssignedActionGroupProperty { IdActionGroup = 8, PropertyType = (int)VUEMEntityPropertyType.FilterRule, IdPropertyValue = 9 }
            };
            _provider.Answers["GetVuemVirtualDrivesList"] = () => new List<VUEMVirtualDrive> { new VUEMVirtualDrive { IdVirtualDrive = 1, State = 1 }, new VUEMVirtualDrive { IdVirtualDrive = 2, State = 1 } };
            _provider.Answers["GetVuemUserDsNsList"] = () => new List<VUEMUserDSN> { new VUEMUserDSN { IdUserDSN = 1, State = 1 }, new VUEMUserDSN { IdUserDSN = 2, State = 1 } };
            _provider.Answers["GetVuemFileAssocsList"] = () => new List<VUEMFileAssoc> { new VUEMFileAssoc { IdFileAssoc = 1, IdActionGroup = 9, State = 1 }, new VUEMFileAssoc { IdFileAssoc = 2, IdActionGroup = 9, State = 1 } };
            _provider.Answers["GetVuemFileSystemOpsList"] = () => new List<VUEMFileSystemOp> { new VUEMFileSystemOp { IdFileSystemOp = 1, IdActionGroup = 9, State = 1 }, new VUEMFileSystemOp { IdFileSystemOp = 2, IdActionGroup = 9, State = 1 } };

            // Each controller must return both actions of its kind. The drive letters X: and Y:
            // come from the Properties values of the group properties.
            Assert.Equal(new[] { "X:", "Y:" }, Assigned<VUEMUserAssignedVirtualDrive>(new VuemVirtualDriveController(_logger, _settings, _workingSet)).Select(d => d.DriveLetter));
            Assert.Equal(new long[] { 1, 2 }, Assigned<VUEMUserAssignedUserDSN>(new VuemUserDsnController(_logger, _settings, _workingSet)).Select(d => d.IdUserDSN));
            Assert.Equal(new long[] { 1, 2 }, Assigned<VUEMUserAssignedFileAssoc>(new VuemFileAssociationController(_logger, _settings, _workingSet)).Select(a => a.IdFileAssoc));
            Assert.Equal(new long[] { 1, 2 }, Assigned<VUEMUserAssignedFileSystemOp>(new VuemFilesystemOperationController(_logger, _settings, _workingSet)).Select(o => o.IdFileSystemOp));
        }

        // A group holding two printers, the first of them the default, and a port.
        [Fact]
        public void ActionGroupPrintersAndPorts_AreAssignedWithTheDefaultPrinterFlag()
        {
            // Unlike the previous test, ActionGroupValid is left unset here.
            VUEMAssignedActionGroupProperty Property(VuemValues.ActionType type, long id, string properties) =>
                new VUEMAssignedActionGroupProperty { IdActionGroup = 7, ActionType = (int)type, IdAction = id, Properties = properties };
            // For printers, the Properties value "1" or "0" becomes the isDefault flag of the
            // assigned printer, as asserted below.
            _provider.Answers["GetVuemUserAssignedActionGroupsPropertiesList"] = () => new List<VUEMAssignedActionGroupProperty>
            {
                Property(VuemValues.ActionType.Printers, 1, "1"),
                Property(VuemValues.ActionType.Printers, 2, "0"),
                Property(VuemValues.ActionType.Ports, 3, "")
            };
            _provider.Answers["GetVuemPrintersList"] = () => new List<VUEMPrinter> { new VUEMPrinter { IdPrinter = 1, IdSite = 1, State = 1 }, new VUEMPrinter { IdPrinter = 2, IdSite = 1, State = 1 } };
            _provider.Answers["GetVuemPortsList"] = () => new List<VUEMPort> { new VUEMPort { IdPort = 3, IdSite = 1, State = 1 } };

            var printers = new VuemPrinterController(_logger, _settings, _workingSet);
            printers.RetrieveEntityActions();
            var assigned = ((List<KeyValuePair<VUEMUserAssignedPrinter, VUEMItem>>)printers.GetType().GetProperty("ActionList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(printers, null)).Select(a => a.Key).ToList();
            Assert.Equal(new long[] { 1, 2 }, assigned.Select(p => p.IdPrinter));
            Assert.Equal(new[] { 1, 0 }, assigned.Select(p => p.isDefault));

            var ports = new VuemPortController(_logger, _settings, _workingSet);
            ports.RetrieveEntityActions();
            // The port has an empty Properties value and is still assigned exactly once.
            Assert.Equal(3, ((List<KeyValuePair<VUEMUserAssignedPort, VUEMItem>>)ports.GetType().GetProperty("ActionList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ports, null)).Single().Key.IdPort);
        }

        [Fact]
        public void SelfServiceList_KeepsTheFirstMatchingFilterLevelPerSiteAndSortsByFilter()
        {
            var helper = new ApplicationsSelfServiceHelper(_logger, _settings, _workingSet);
            var apps = new List<VUEMUserAssignedApplication>
            {
                new VUEMUserAssignedApplication { IdSite = 1, Name = "group", IdFilterRule = 2 },
                new VUEMUserAssignedApplication { IdSite = 1, Name = "computers", IdFilterRule = 17 },
                new VUEMUserAssignedApplication { IdSite = 2, Name = "other", IdFilterRule = 5 },
                new VUEMUserAssignedApplication { IdSite = 2, Name = "other too", IdFilterRule = 9 },
                new VUEMUserAssignedApplication { IdSite = 3, Name = "single", IdFilterRule = 0 }
            };

            // Site 1 keeps only its filter-17 entry, site 2 keeps both entries (9 and 5), and site
            // 3 keeps its filter-0 entry. The result is ordered by IdFilterRule from highest to
            // lowest: 17, 9, 5, 0.
            var names = helper.FilterApplicationList(apps).Select(a => a.Name).ToList();

            Assert.Equal(new[] { "computers", "other too", "other", "single" }, names);
        }
    }
}
