/*
 * Exercises the agent's controllers and helpers in-process under Mono, using a recording logger, a
 * RealProxy that implements the host data provider interface and a stub messages listener. Each
 * test gets its own temp folder and a unique HKCU key, which is used as the tasks execution cache;
 * Dispose removes both. Tests either load data through the proxy into the settings' data
 * repository and run helpers over the shared AgentSettings, or drive controllers and check the
 * states, log events or files they produce. WaitFor polls for results that controllers produce on
 * background work.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Dravenor.Agents.Configuration;
using Dravenor.Agents.Configuration.Kiosk;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Agent.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Microsoft.Win32;
using Obrotro.Wem.JsonUtilities;
using Xunit;

namespace Tests.AgentControllers083
{
    public class AgentControllersTests : IDisposable
    {
        /// <summary>
        /// Counts InitLog calls and keeps the message of each event, in order, so tests can check
        /// log initialisation and the order in which helpers log items. Exceptions and warnings are
        /// dropped.
        /// </summary>
        private sealed class Logger : ILogger
        {
            public int InitLogs;
            public readonly List<string> Events = new List<string>();
            public void AddException(string codePath, string message) { }
            public void AddEvent(string codePath, string message) { Events.Add(message); }
            public void AddWarning(string codePath, string message) { }
            public void InitLog() { InitLogs++; }
        }

        // The agent host proxy: answers the lists the test sets, an empty list for any other.
        private sealed class Provider : RealProxy
        {
            public readonly Dictionary<string, Func<object>> Answers = new Dictionary<string, Func<object>>();

            /// <summary>
            /// Passing IAgentDataProvider to the RealProxy base makes GetTransparentProxy return an
            /// object that can be cast to that interface.
            /// </summary>
            public Provider() : base(typeof(IAgentDataProvider)) { }

            /// <summary>
            /// Every call on the transparent proxy arrives here as a message. A registered answer
            /// is looked up by method name only, so overloads share it. Without one, a value-type
            /// return gets its default, and void or any other reference type gets null. For
            /// example, an unregistered method returning IList&lt;EventTrigger&gt; gets a new empty
            /// List&lt;EventTrigger&gt;.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var returnType = ((MethodInfo)call.MethodBase).ReturnType;
                object result = Answers.TryGetValue(call.MethodName, out var answer) ? answer()
                    : returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(IList<>) ? Activator.CreateInstance(typeof(List<>).MakeGenericType(returnType.GetGenericArguments()))
                    : returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
                // Wraps the result as the call's return value, with no out arguments and the
                // caller's call context.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        // The session's messages listener as the event trigger controller sees it.
        private sealed class Listener : IAgentMessagesListener
        {
            /// <summary>
            /// Holds the last list passed for each process event name. The event trigger test reads
            /// it to see which processes the controller asked to watch.
            /// </summary>
            public readonly Dictionary<string, IList<string>> Monitored = new Dictionary<string, IList<string>>();
#pragma warning disable CS0067 // the controller only subscribes
            public event Action RefreshRequestReceived;
            public event Action CloseRefreshReceived;
            public event Action SilentRefreshRequestReceived;
            public event Action<bool> UpgradeUpToDateReceived;
            public event Action UpgradeStartReceived;
            public event Action UpgradeRestartReceived;
            public event Action<ConnectivityState> ConnectivityStateChangeReceived;
            public event Action<object> UserProcessEventReceived;
            public event Action StartedListeningForCommands;
            public event Action<BuiltinTriggerType> TriggeredExtTaskEventReceived;
#pragma warning restore CS0067
            /// <summary>
            /// Always reports connected and returns true from both monitoring setters, so the
            /// listener never refuses a request.
            /// </summary>
            public bool Connected => true;
            public bool SetMonitoredUserProcesses(string processEvent, IList<string> processList) { Monitored[processEvent] = processList; return true; }
            public bool SetMonitoredSessionEvents(long eventsFlag) => true;
            public void Start() { }
            public void Stop() { }
        }

        /// <summary>
        /// New names for each test instance keep repeated or parallel runs from sharing a folder or
        /// registry key.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "t083_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Relative HKCU path. The constructor makes it the tasks cache location, and Dispose
        /// deletes the whole tree without failing if it is absent.
        /// </summary>
        private readonly string _root = @"Software\Tests083_" + Guid.NewGuid().ToString("N");
        private readonly Logger _logger = new Logger();
        private readonly AgentSettings _settings;
        private readonly Provider _provider = new Provider();
        /// <summary>
        /// An enabled item whose Name is a SID-like string. Tests use it as the current user's SID
        /// and as a working-set key.
        /// </summary>
        private readonly VUEMItem _user = new VUEMItem { IdItem = 1, IdSite = 1, Priority = 1, State = 1, Name = "S-1-5-21-83" };

        public AgentControllersTests()
        {
            Directory.CreateDirectory(_dir);
            _settings = new AgentSettings(_logger);
            _settings.AgentValues.TasksExecCacheLocation = _root;
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(_root, false);
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Polls up to 200 times at 50 ms, about 10 seconds in all. It then returns the condition's
        /// final value, so a success on the last check still passes.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
            return condition();
        }

        // The state the run reports, or null when it ends without reporting one.
        private AgentMainControllerState? RunMainController(AgentExecutionContext context, AgentRefreshType refreshType = AgentRefreshType.None)
        {
            var states = new BlockingCollection<AgentMainControllerState>();
            var controller = new MainController(_logger, _settings, null, new ManualResetEvent(true), new object(), context, refreshType);
            controller.MainThEvt += (state, ctx, type, message) => states.Add(state);
            controller.Start();
            // Fails here if the controller does not stop within the WaitFor window, instead of
            // blocking the run.
            Assert.True(WaitFor(() => controller.Stopped));
            return states.TryTake(out var result) ? result : (AgentMainControllerState?)null;
        }

        [Fact]
        public void MainController_WithTheHostUnreachable_EndsOnTheErrorPathsAndKeepsTheLogOnRefresh()
        {
            // External tasks only: the data connection to the host fails, so the run ends quietly.
            Assert.Null(RunMainController(AgentExecutionContext.ExecuteTask));
            // Even the run that ends quietly leaves the tasks cache key under HKCU. It never calls
            // InitLog.
            using (var tasksCache = Registry.CurrentUser.OpenSubKey(_root)) Assert.NotNull(tasksCache);
            Assert.Equal(0, _logger.InitLogs);

            // Logon starts the init log, then the Windows admin check fails under Mono and is reported.
            Assert.Equal(AgentMainControllerState.UnHandledError, RunMainController(AgentExecutionContext.LogOn));
            // Logon is expected to switch the agent log file to the init log file.
            Assert.Equal(_settings.AgentValues.InitLogFile, _settings.AgentLogs.VuemAgentLogFile);
            Assert.Equal(1, _logger.InitLogs);

            // An environment refresh keeps the current log file.
            _settings.AgentLogs.VuemAgentLogFile = "current.log";
            Assert.Equal(AgentMainControllerState.UnHandledError, RunMainController(AgentExecutionContext.AgentRefreshMode, AgentRefreshType.EnvironmentRefresh));
            Assert.Equal("current.log", _settings.AgentLogs.VuemAgentLogFile);
            // InitLogs stays at 1 because the refresh does not start the init log again.
            Assert.Equal(1, _logger.InitLogs);
            Assert.False(MainController.IsExecuteTaskAlreadyInProgress(0));

            // Opening the data connection directly also fails when no host is reachable.
            Assert.False(new AgentUtilitiesHelper(_logger, _settings).OpenDataConnection());
        }

        [Fact]
        public void WorkingSet_HoldsTheEnabledItemsTargetedByGroupSidOrMappedUser()
        {
            // Local factory in which Priority equals the ID. State 0 is used for the one matching
            // item that must be left out.
            VUEMItem Item(long id, string name, int state = 1) => new VUEMItem { IdItem = id, IdSite = 1, Priority = id, State = state, Name = name };
            // Gives the settings a data repository backed by the proxy. Its ItemsList is then
            // filled directly.
            _settings.InitializeDataRepository((IAgentDataProvider)_provider.GetTransparentProxy());
            // Mono cannot translate SIDs in bulk as RefreshItemsList does, so the list is filled as it would leave it.
            foreach (var item in new[] { Item(1, "S-group"), Item(2, _user.Name), Item(3, "S-mapped"), Item(4, "S-other"), Item(5, "S-group2", state: 0) })
                _settings.DataRepository.ItemsList.Add(item);
            // Item 1 matches a user group, item 2 the current user's SID and item 3 the mapped
            // user. Item 4 matches nothing, and item 5 matches a group but has state 0, so the
            // expected IDs are 1, 2 and 3.
            _settings.UserGroups = new List<string> { "S-group", "S-group2" };
            _settings.RuntimeValues.CurrentUserSid = _user.Name;
            _settings.RuntimeValues.MappedUser = "S-mapped";

            var helper = new AgentUtilitiesHelper(_logger, _settings);
            helper.CreateWorkingSet();
            helper.SortWorkingSetAccordingToConfiguredPriorities();

            // The IDs are sorted before comparing, because a dictionary's keys have no defined
            // order.
            Assert.Equal(new long[] { 1, 2, 3 }, _settings.WorkingSet.Keys.Select(k => k.IdItem).OrderBy(id => id));
        }

        [Fact]
        public void WorkingSet_IsListedInPriorityOrder()
        {
            // Indexing with id - 1 gives IDs 1 to 4 the priorities 2, 4, 1 and 3. Each value is
            // "user" followed by the ID.
            var workingSet = new ConcurrentDictionary<VUEMItem, string>();
            foreach (var id in new long[] { 1, 2, 3, 4 })
                workingSet.TryAdd(new VUEMItem { IdItem = id, IdSite = 1, Priority = new[] { 2, 4, 1, 3 }[id - 1], State = 1, Name = "S-" + id }, "user" + id);

            new AgentControllersHelper(_logger, _settings).SortWorkingSetAccordingToConfiguredPriorities(workingSet);

            // The helper logs one event per item as "<user> name". Read in ascending priority, the
            // last four events give IDs 3, 1, 4, 2.
            Assert.Equal(new[] { "<user3> S-3", "<user1> S-1", "<user4> S-4", "<user2> S-2" }, _logger.Events.Skip(_logger.Events.Count - 4));
        }

        [Fact]
        public void MessagesListener_PassesHostCommandsAndEventsOn()
        {
            // The listener is never started. Commands and notifications reach it through direct
            // calls.
            var listener = new AgentMessagesListener(_logger, _settings);
            var received = new List<string>();
            listener.RefreshRequestReceived += () => received.Add("refresh");
            listener.SilentRefreshRequestReceived += () => received.Add("silent");
            listener.UpgradeUpToDateReceived += upToDate => received.Add("upToDate:" + upToDate);
            listener.CloseRefreshReceived += () => received.Add("close");
            listener.UpgradeRestartReceived += () => received.Add("restart");
            listener.UserProcessEventReceived += e => received.Add("process:" + ((dynamic)e).CallbackName);
            listener.TriggeredExtTaskEventReceived += t => received.Add("trigger:" + t);

            listener.ExecuteCommand(AgentCommand.Refresh);
            listener.ExecuteCommand(AgentCommand.SilentRefresh);
            // UpgradeUpToDate and UpgradeNotRequired raise UpgradeUpToDateReceived with true and
            // false respectively.
            listener.ExecuteCommand(AgentCommand.UpgradeUpToDate);
            listener.ExecuteCommand(AgentCommand.UpgradeNotRequired);
            // An undefined command value raises no event.
            listener.ExecuteCommand((AgentCommand)999);
            // As the host sends them: 042's reconnect check asks the agent to close (Sync), 066's
            // upgrade helper restarts it, reports it up to date or re-enables it after a failed download.
            foreach (var command in new[] { AgentCommand.Sync, AgentCommand.RestartAgents, AgentCommand.CheckForUpdate, AgentCommand.UpdateDownloadFailed })
                listener.ExecuteCommand(command);
            // As the host's user process event manager sends it.
            dynamic processEvent = new ExpandoObject();
            processEvent.CallbackName = "TriggerManagedLogon";
            processEvent.StartMessage = new Dictionary<string, object> { { "ProcessID", 12 } };
            // The event is serialized to JSON. The listener must pass it on as an object that
            // exposes CallbackName.
            listener.NotifyUserProcessEvent((string)JsonHelper.Serialize(processEvent, false));
            // JSON without CallbackName, an empty string and trigger type None all raise nothing.
            // Only SessionLock reaches a handler.
            listener.NotifyUserProcessEvent("{\"Other\":1}");
            listener.NotifyUserProcessEvent("");
            listener.NotifyTriggeredExtTaskEvent(BuiltinTriggerType.None);
            listener.NotifyTriggeredExtTaskEvent(BuiltinTriggerType.SessionLock);

            Assert.Equal(new[] { "refresh", "silent", "upToDate:True", "upToDate:False", "close", "restart", "upToDate:True", "upToDate:False", "process:TriggerManagedLogon", "trigger:SessionLock" }, received);
        }

        [Fact]
        public void MessagesListener_WithTheHostUnreachable_StaysDisconnectedAndRefusesMonitoring()
        {
            var listener = new AgentMessagesListener(_logger, _settings);
            var started = false;
            listener.StartedListeningForCommands += () => started = true;

            // Start is expected to fail to connect, so StartedListeningForCommands never fires and
            // both monitoring setters return false.
            listener.Start();
            try
            {
                Assert.False(listener.Connected);
                Assert.False(started);
                Assert.False(listener.SetMonitoredUserProcesses(VuemValues.Registry.OnStartedHive, new List<string> { "a.exe" }));
                Assert.False(listener.SetMonitoredSessionEvents(1));
            }
            finally
            {
                // Stop runs in finally, so a failed assertion does not leave the listener running.
                listener.Stop();
            }
        }

        [Fact]
        public void EventTriggers_WatchTheProcessesOfEnabledTriggersAndRunTheirTaskOnStart()
        {
            // Builds the trigger's Events JSON: a list with one entry. Its Type selects the event,
            // and the assertions below map 1 to started processes and 2 to stopped ones. Its
            // UserProcesses is itself a JSON string holding one name.
            string Processes(int type, string name) =>
                JsonHelper.Serialize(new[] { new Dictionary<string, object> { { "Type", type }, { "UserProcesses", JsonHelper.Serialize(new[] { name }, false) } } }, false);
            // State 1 enables a trigger. Trigger 3 has state 0, so its process "off" must appear
            // in neither watch list.
            EventTrigger Trigger(long id, int state, string events) =>
                new EventTrigger { TriggerId = id, IdSite = 1, Name = "T" + id, State = state, TriggerData = JsonHelper.Serialize(new Dictionary<string, object> { { "Events", events } }, false) };
            EventTriggerAssociation Association(long trigger, long task) =>
                new EventTriggerAssociation { TriggerId = trigger, IdSite = 1, ActionType = "ExternalTask", ActionId = task, State = 1 };
            // Each task runs /bin/sh to create a file named after its ID in the temp folder, so a
            // run shows up as that file existing.
            VUEMUserAssignedExtTask Task(long id) => new VUEMUserAssignedExtTask
            {
                IdExtTask = id, Name = "Task" + id, IdFilterRule = 1, RunHidden = 1, WaitforFinish = 1, TimeOut = 30, State = 1,
                TargetPath = "/bin/sh", TargetArgs = "-c \"echo > " + Path.Combine(_dir, "task" + id) + "\""
            };

            _provider.Answers["GetEventTriggers"] = () => new List<EventTrigger>
            {
                Trigger(1, 1, Processes(1, "editor")), Trigger(2, 1, Processes(2, "viewer")), Trigger(3, 0, Processes(1, "off"))
            };
            // Links trigger 1 to task 10, trigger 2 to task 20 and trigger 3 to task 30.
            _provider.Answers["GetEventTriggerAssociations"] = () => new List<EventTriggerAssociation> { Association(1, 10), Association(2, 20), Association(3, 30) };
            _settings.InitializeDataRepository((IAgentDataProvider)_provider.GetTransparentProxy());
            // Both refreshes read the proxy's registered answers into the repository.
            _settings.DataRepository.RefreshEventTriggers();
            _settings.DataRepository.RefreshEventTriggerAssociations();
            // Each task is paired with the test user, whom the working set maps to a domain user
            // name.
            _settings.DataRepository.AssignedExternalTaskList = new[] { 10L, 20L, 30L }.Select(id => Tuple.Create(Task(id), _user)).ToList();
            _settings.WorkingSet = new ConcurrentDictionary<VUEMItem, string>(new[] { new KeyValuePair<VUEMItem, string>(_user, @"DOMAIN\user") });
            // Turns external task processing on through the raw configuration values.
            _settings.AgentActions.ProcessFromRawValues(new List<VUEMAgentConfigurationSetting> { new VUEMAgentConfigurationSetting { Name = "ProcessVuemExtTasksEnabled", Value = "1", State = 1 } });
            var listener = new Listener();
            var controller = new EventTriggerController(_logger, _settings, listener);

            controller.Start();
            try
            {
                // Only enabled triggers add to the watch lists: "editor" for started processes and
                // "viewer" for stopped ones.
                controller.RefreshEventTriggers();
                Assert.Equal(new[] { "editor" }, listener.Monitored[VuemValues.Registry.OnStartedHive]);
                Assert.Equal(new[] { "viewer" }, listener.Monitored[VuemValues.Registry.OnStoppedHive]);

                // Builds an event in the shape of a user process event. CallbackName holds the
                // event name, and StartMessage holds the process ID, the image name and the file
                // name without its extension.
                dynamic Event(string name, string image)
                {
                    dynamic process = new ExpandoObject();
                    process.ProcessID = 42;
                    process.ProcessName = image;
                    process.FileName = Path.GetFileNameWithoutExtension(image);
                    dynamic e = new ExpandoObject();
                    e.CallbackName = name;
                    e.StartMessage = process;
                    return e;
                }

                // Starting an unwatched process runs nothing. Starting editor.exe runs task 10 of
                // trigger 1 only, so task20 (a stop trigger) and task30 (a disabled trigger) never
                // appear.
                controller.ProcessTriggeredEventAsync(Event(VuemValues.Registry.OnStartedHive, "other.exe"));
                controller.ProcessTriggeredEventAsync(Event(VuemValues.Registry.OnStartedHive, "editor.exe"));
                // Processing is asynchronous, so the test polls for the file.
                Assert.True(WaitFor(() => File.Exists(Path.Combine(_dir, "task10"))));
                Assert.False(File.Exists(Path.Combine(_dir, "task20")));
                Assert.False(File.Exists(Path.Combine(_dir, "task30")));
            }
            finally
            {
                controller.Stop();
            }
        }

        [Fact]
        public void PowerOptions_ReachTheSystemExitOnlyForAnEndOfSessionAction()
        {
            var helper = new PowerOptionsHelper(_settings);

            // With Nothing as the end-of-session action, the call returns without reaching the
            // system exit call.
            helper.ApplyPowerSettings(EndOfSession.Nothing);
            // Under Mono the Windows exit call is not there: reaching it throws.
            Assert.ThrowsAny<Exception>(() => helper.ApplyPowerSettings(EndOfSession.LogOff));
            Assert.ThrowsAny<Exception>(() => helper.ApplyPowerSettings(EndOfSession.Shudown));

            // The kiosk process launcher skips the confirmation dialog.
            _settings.Kiosk.ProcessLauncher.Enabled = true;
            // With the kiosk launcher enabled, Restart reaches the exit call even though
            // showDialog is true, and under Mono that throws.
            Assert.ThrowsAny<Exception>(() => helper.Restart(showDialog: true));
        }
    }
}
