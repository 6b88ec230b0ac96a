/*
 * Covers the agent host's session-event controllers. It checks which agent a logon or reconnect
 * starts, when logon, logoff and disconnect go on to work that needs the user's session token, and
 * how reconnect closes running agents. It also checks how a later event aborts a pending logon
 * worker, and when a triggered external task runs or is forwarded to an agent. Host builds loaded
 * settings from name-value pairs, and Run starts a worker and waits up to 30 seconds for it to
 * stop. The test process has no session token, so a logged exception shows that a controller went
 * on past its checks. SettingsWithData passes every settings call to real settings except the data
 * repository, which answers from a dictionary keyed by accessor name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Threading.Tasks;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Contracts;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Sens;
using Dravenor.Vuem.Agent.Sens.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Profile.Container.Controllers;
using Xunit;

namespace Tests.Sens042
{
    /// <summary>
    /// Adds under a lock so that workers on other threads can log without corrupting the lists.
    /// Events are discarded.
    /// </summary>
    internal sealed class ListLogger : ILogger
    {
        public readonly List<string> Exceptions = new List<string>();
        public readonly List<string> Warnings = new List<string>();
        public void AddException(string codePath, string message) { lock (Exceptions) Exceptions.Add(message); }
        public void AddEvent(string codePath, string message) { }
        public void AddWarning(string codePath, string message) { lock (Warnings) Warnings.Add(message); }
        public void InitLog() { }
    }

    internal static class Host
    {
        /// <summary>Agent host settings with the given records (agent configuration and system utilities), loaded.</summary>
        public static AgentServiceSettings Settings(ILogger logger, params (string name, string value)[] values)
        {
            var settings = new AgentServiceSettings(logger);
            // Every pair becomes both an agent configuration record and a system utilities record,
            // so a test need not know which settings section reads a given name.
            var agent = values.Select(v => new VUEMAgentConfigurationSetting { Name = v.name, Value = v.value }).ToList();
            var utilities = values.Select(v => new VUEMSystemUtilitiesSetting { Name = v.name, Value = v.value }).ToList();
            settings.AgentServiceActions.ProcessFromRawValues(agent);
            settings.ServiceAdvancedOptions.ProcessFromRawValues(agent);
            settings.FastLogoff.ProcessFromRawValues(utilities);
            settings.MultiSessionOptimization.ProcessFromRawValues(utilities);
            settings.RuntimeValues.AgentPath = @"C:\Agent";
            settings.RuntimeValues.ComponentsPath = @"C:\Components\";
            // Setting this event releases workers that wait for configuration. The abort test
            // resets it to keep a logon worker waiting.
            settings.ConfigurationLoadedEvent.Set();
            return settings;
        }

        /// <summary>
        /// The session ID and protocol type drive the session checks in the theories. For example,
        /// the console case uses session 0 with protocol 0.
        /// </summary>
        public static SensUserInfos User(uint sessionId, int protocolType) => new SensUserInfos { UserName = @"DOM\user", SessionId = sessionId, ProtocolType = protocolType };

        public static void Run(BaseSensWorker worker)
        {
            using (var stopped = new ManualResetEventSlim())
            {
                // The handler is attached before Start, so a worker that finishes at once still
                // signals. The assertion fails if stopping takes over 30 seconds.
                worker.OnStopped += o => stopped.Set();
                worker.Start();
                Assert.True(stopped.Wait(30000));
            }
        }
    }

    public class LogonControllerTests
    {
        private sealed class Logon : LogonController
        {
            public Logon(ILogger logger, IAgentServiceSettings settings) : base(Host.User(2, 2), logger, settings) { }

            /// <summary>
            /// Exposes the protected path computation. The path starts empty and is filled through
            /// the ref parameter.
            /// </summary>
            public string AgentPath(string sessionInitialProgram)
            {
                var path = string.Empty;
                ComputeAgentProcessInformations(ref path, sessionInitialProgram);
                return path;
            }
        }

        [Theory]
        [InlineData("VUEMC", "0", "", true)]
        [InlineData("VUEMU", "0", "", false)]
        [InlineData("", "0", "", false)] // no or unknown type: the UI agent
        [InlineData("VUEMU", "1", "excel.exe", true)] // a published application gets the command-line agent
        [InlineData("VUEMU", "0", "excel.exe", false)]
        public void LogonStartsTheAgentThatTheSettingsAndTheSessionShellCallFor(string agentType, string cmdOnlyInPublishedApps, string initialProgram, bool commandLineAgent)
        {
            var settings = Host.Settings(new ListLogger(), ("AgentType", agentType), ("ExecuteOnlyCmdAgentInPublishedApplications", cmdOnlyInPublishedApps));

            var path = new Logon(new ListLogger(), settings).AgentPath(initialProgram);

            // Agent type VUEMC gives C:\Agent\ plus the command-line agent file name. VUEMU with
            // the published-application flag set and excel.exe as the shell also gives that file
            // name. With the flag off, VUEMU gives the UI agent.
            Assert.Equal(@"C:\Agent\" + (commandLineAgent ? settings.AgentServiceValues.CmdAgentFileName : settings.AgentServiceValues.UiAgentFileName), path);
        }

        [Fact]
        public void LogonWithoutAnAgentPathStartsNothingAndLogsIt()
        {
            var logger = new ListLogger();
            var settings = Host.Settings(logger);
            settings.RuntimeValues.AgentPath = string.Empty;

            // With an empty agent path, the computation throws ArgumentNullException and logs
            // exactly one exception.
            Assert.Throws<ArgumentNullException>(() => new Logon(logger, settings).AgentPath(string.Empty));
            Assert.Single(logger.Exceptions);
        }

        [Theory]
        [InlineData("0", "0", 2u, 2, false)]
        [InlineData("1", "0", 2u, 2, true)] // a remote session
        [InlineData("1", "0", 0u, 0, false)] // console session, virtual desktop compatibility off
        [InlineData("1", "1", 0u, 0, true)]
        public void LogonGoesOnToTheUsersTokenOnlyWhenTheAgentIsToBeLaunchedInTheSession(string launchOnLogon, string virtualDesktops, uint sessionId, int protocolType, bool goesOn)
        {
            var logger = new ListLogger();
            // Virtual desktop compatibility matters only for the console session. A remote session
            // goes on with just launch-on-logon set.
            var settings = Host.Settings(logger, ("LaunchAgentOnLogon", launchOnLogon), ("EnableVirtualDesktopCompatibility", virtualDesktops));

            Host.Run(new LogonController(Host.User(sessionId, protocolType), logger, settings));

            // No session token can be had here, so going on to it ends in a logged failure.
            Assert.Equal(goesOn, logger.Exceptions.Any());
        }
    }

    public class LogoffAndDisconnectControllerTests
    {
        [Theory]
        [InlineData("0", "1", 2u, 2, false)]
        [InlineData("1", "1", 2u, 2, true)]
        [InlineData("1", "1", 2u, 0, false)] // not a virtual desktop session
        [InlineData("1", "0", 2u, 2, false)] // virtual desktop compatibility off
        public void FastLogoffActsOnlyOnVirtualDesktopSessions(string fastLogoff, string virtualDesktops, uint sessionId, int protocolType, bool goesOn)
        {
            var logger = new ListLogger();
            var settings = Host.Settings(logger, ("FastLogoffEnabled", fastLogoff), ("EnableVirtualDesktopCompatibility", virtualDesktops));

            // Fast logoff goes on only when it is enabled, virtual desktop compatibility is on and
            // the protocol type is 2. Protocol 0 stops it even in session 2.
            Host.Run(new LogoffController(Host.User(sessionId, protocolType), logger, settings));

            Assert.Equal(goesOn, logger.Exceptions.Any());
        }

        [Theory]
        [InlineData(false, "1", false)]
        [InlineData(true, "0", false)]
        [InlineData(true, "1", true)]
        public void DisconnectOptimizesTheSessionOnlyWhenMultiSessionOptimizationIsOnAndEnabled(bool featureToggle, string enabled, bool goesOn)
        {
            var logger = new ListLogger();
            var settings = Host.Settings(logger, ("MultiSessionOptimizationEnabled", enabled));
            // The feature toggle is a property set directly rather than a record. Both the toggle
            // and the enabled record must be on for disconnect to go on.
            settings.MultiSessionOptimization.MultiSessionOptimizationFeatureToggleEnabled = featureToggle;

            Host.Run(new DisconnectController(Host.User(2, 2), logger, settings));

            Assert.Equal(goesOn, logger.Exceptions.Any());
        }

        [Fact]
        public void DisconnectRunsItsTriggeredTaskAlsoWhenTheSessionIsNotOptimized()
        {
            var logger = new ListLogger();
            var settings = Host.Settings(logger, ("MultiSessionOptimizationEnabled", "1"));
            settings.MultiSessionOptimization.MultiSessionOptimizationFeatureToggleEnabled = true;
            settings.RuntimeValues.AgentPath = string.Empty; // a task that runs fails to find the agent, and logs it
            var data = new Dictionary<string, object>
            {
                ["get_GlobalParameters"] = new List<GlobalParameter> { new GlobalParameter { Setting = "Token", Value = "token" } },
                ["get_EventTriggers"] = new List<EventTrigger> { new EventTrigger { TriggerId = 7, State = 1, ExtendableData = "{\"BuiltInTrigger\":" + (int)BuiltinTriggerType.SessionDisconnect + "}" } },
                ["get_EventTriggerAssociations"] = new List<EventTriggerAssociation> { new EventTriggerAssociation { TriggerId = 7 } },
            };

            // Trigger 7 is an enabled SessionDisconnect trigger, it is associated, and a global
            // token is present. So the task runs after the session optimization has already
            // failed, and each failure adds its own exception.
            Host.Run(new DisconnectController(Host.User(2, 2), logger, new SettingsWithData(settings, data).Object));

            // No session token can be had here: that failure, then the task's.
            Assert.Equal(2, logger.Exceptions.Count);
        }
    }

    public class ReconnectControllerTests
    {
        private sealed class Reconnect : ReconnectController
        {
            public Reconnect(ILogger logger, IAgentServiceSettings settings) : base(Host.User(2, 2), logger, settings) { }

            public string[] Paths()
            {
                string agent = string.Empty, messenger = string.Empty;
                // Both paths are filled through ref parameters: the agent path is built under
                // AgentPath and the messenger path under ComponentsPath.
                ComputeAgentandMessengerProcessesInformations(ref agent, ref messenger);
                return new[] { agent, messenger };
            }

            public void Close(params Process[] agents) => CloseAgentProcess(agents.ToList());
        }

        /// <summary>
        /// Acts as an agent's callback channel. It records the commands and triggers it receives,
        /// and on any command ends the given process.
        /// </summary>
        internal sealed class AgentCallback : IAgentCommands
        {
            private readonly Process _agent;
            public readonly List<AgentCommand> Commands = new List<AgentCommand>();
            public readonly List<BuiltinTriggerType> Triggers = new List<BuiltinTriggerType>();
            public AgentCallback(Process agent) { _agent = agent; }

            public void ExecuteCommand(AgentCommand command)
            {
                Commands.Add(command);
                // Ending the process mimics an agent that exits once it receives a command.
                _agent.Kill(); // the agent quits
            }

            public void NotifyConnectivityStateChange(ConnectivityState state) { }
            public void NotifyUserProcessEvent(string userProcessEvent) { }
            public void NotifyTriggeredExtTaskEvent(BuiltinTriggerType type) => Triggers.Add(type);
        }

        /// <summary>
        /// Starts a process that stays alive for 60 seconds, so there is something to close or
        /// kill.
        /// </summary>
        private static Process Agent() => Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false });

        [Theory]
        [InlineData("VUEMC", true)]
        [InlineData("VUEMU", false)]
        public void ReconnectRelaunchesTheConfiguredAgentBesideTheMessenger(string agentType, bool commandLineAgent)
        {
            var settings = Host.Settings(new ListLogger(), ("AgentType", agentType));

            var paths = new Reconnect(new ListLogger(), settings).Paths();

            Assert.Equal(@"C:\Agent\" + (commandLineAgent ? settings.AgentServiceValues.CmdAgentFileName : settings.AgentServiceValues.UiAgentFileName), paths[0]);
            Assert.Equal(@"C:\Components\" + settings.AgentServiceValues.AgentMessengerFileName, paths[1]);
        }

        [Fact]
        public void ReconnectAsksTheSessionsConnectedAgentToCloseThroughItsCallback()
        {
            var settings = Host.Settings(new ListLogger());
            var agent = Agent();
            var callback = new AgentCallback(Process.GetProcessById(agent.Id));
            // The callback is registered under session 2, the session of Host.User(2, 2), so Close
            // can find a connected agent for that session.
            settings.WorkspaceAgents.ConnectedListeningAgents[2] = new WorkspaceAgentRegistration { CallbackChannel = callback };

            new Reconnect(new ListLogger(), settings).Close(agent);

            // Closing sends exactly one command, and it is Sync.
            Assert.Equal(AgentCommand.Sync, Assert.Single(callback.Commands));
        }

        [Fact]
        public void ReconnectKillsAgentsItCannotAskToClose()
        {
            var settings = Host.Settings(new ListLogger());
            var reconnect = new Reconnect(new ListLogger(), settings);
            // one agent but none registered for the session; several agents
            var alone = Agent();
            var several = new[] { Agent(), Agent() };
            // Separate Process objects, looked up by ID, watch for exit independently of the ones
            // handed to Close.
            var watched = new[] { alone }.Concat(several).Select(p => Process.GetProcessById(p.Id)).ToList();

            reconnect.Close(alone);
            reconnect.Close(several);

            // Each of the three processes must exit within 10 seconds, well before its 60-second
            // sleep ends.
            Assert.All(watched, p => Assert.True(p.WaitForExit(10000)));
        }
    }

    public class SensMonitoringTests
    {
        /// <summary>
        /// Exposes the protected logon start for session 2 and the abort of a session's existing
        /// tasks.
        /// </summary>
        private sealed class Monitor : SensMonitoring
        {
            public Monitor(ILogger logger, IAgentServiceSettings settings) : base(logger, settings, new ProfileContainerController(logger, settings)) { }
            public void Logon(SensLogon2EventArgs e) => StartLogonTask(e, 2);
            public void Abort(SensLogon2EventArgs e) => AbortAlreadyExistingSessionTasks(e);
        }

        [Fact]
        public void ALaterEventForTheSessionStopsItsRunningLogonWorkerWithoutWaitingForIt()
        {
            var logger = new ListLogger();
            var settings = Host.Settings(logger);
            settings.ConfigurationLoadedEvent.Reset(); // keeps the logon worker waiting
            var monitor = new Monitor(logger, settings);
            var e = new SensLogon2EventArgs { Username = @"DOM\user", SessionId = 2 };
            monitor.Logon(e);
            try
            {
                // Each abort must return within 5 seconds, which it could not do if it waited for
                // the blocked worker.
                Assert.True(Task.Run(() => monitor.Abort(e)).Wait(5000));
                Assert.True(Task.Run(() => monitor.Abort(e)).Wait(5000)); // already forgotten

                // Exactly one termination warning is expected, because the second abort finds no
                // worker left to stop.
                Assert.Single(logger.Warnings, w => w.StartsWith("Process has been terminated on logon."));
            }
            finally
            {
                // Signals the event again, so the blocked worker is released and the settings end
                // up in the loaded state.
                settings.ConfigurationLoadedEvent.Set();
            }
        }
    }

    /// <summary>Agent host settings whose data repository holds the given global parameters, triggers and associations.</summary>
    internal sealed class SettingsWithData : RealProxy
    {
        private readonly AgentServiceSettings _settings;
        private readonly Dictionary<string, object> _data;

        /// <summary>
        /// Answers every repository call from the dictionary by method name.
        /// </summary>
        private sealed class Repository : RealProxy
        {
            private readonly Dictionary<string, object> _data;
            public Repository(Dictionary<string, object> data) : base(typeof(IVuemAgentHostDataRepository)) { _data = data; }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                // TryGetValue leaves result null on a miss, so any repository call without an
                // entry returns null instead of throwing.
                _data.TryGetValue(call.MethodName, out var result);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        public SettingsWithData(AgentServiceSettings settings, Dictionary<string, object> data) : base(typeof(IAgentServiceSettings))
        {
            _settings = settings;
            _data = data;
        }

        public IAgentServiceSettings Object => (IAgentServiceSettings)GetTransparentProxy();

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            // Property reads arrive as get_ methods. get_DataRepository is replaced by a
            // dictionary-backed repository, and every other call is invoked on the real settings
            // through reflection.
            var result = call.MethodName == "get_DataRepository"
                ? new Repository(_data).GetTransparentProxy()
                : ((MethodInfo)call.MethodBase).Invoke(_settings, call.Args);
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }

    public class TriggeredExtTaskHelperTests
    {
        [Theory]
        [InlineData("token", 1, BuiltinTriggerType.SessionLock, 7L, true)]
        [InlineData("", 1, BuiltinTriggerType.SessionLock, 7L, false)] // no global token
        [InlineData("token", 0, BuiltinTriggerType.SessionLock, 7L, false)] // trigger off
        [InlineData("token", 1, BuiltinTriggerType.SessionUnlock, 7L, false)] // trigger of another event
        [InlineData("token", 1, BuiltinTriggerType.SessionLock, 8L, false)] // associated with another trigger
        public void ATriggeredTaskRunsOnlyForAnEnabledAssociatedTriggerOfItsEvent(string globalValue, int triggerState, BuiltinTriggerType triggerType, long associatedTriggerId, bool runs)
        {
            var logger = new ListLogger();
            var settings = Host.Settings(logger);
            settings.RuntimeValues.AgentPath = string.Empty; // a task that runs fails to find the agent, and logs it
            var data = new Dictionary<string, object>
            {
                ["get_GlobalParameters"] = new List<GlobalParameter> { new GlobalParameter { Setting = "Token", Value = globalValue } },
                ["get_EventTriggers"] = new List<EventTrigger> { new EventTrigger { TriggerId = 7, Name = "Lock", State = triggerState, ExtendableData = "{\"BuiltInTrigger\":" + (int)triggerType + "}" } },
                ["get_EventTriggerAssociations"] = new List<EventTriggerAssociation> { new EventTriggerAssociation { TriggerId = associatedTriggerId } },
            };

            // The helper is built for SessionLock. Trigger 7's type comes from the BuiltInTrigger
            // number in its JSON data and must match that event, and the association must name ID
            // 7.
            new TriggeredExtTaskHelper(new SettingsWithData(settings, data).Object, BuiltinTriggerType.SessionLock, @"DOM\user", 2, logger).RunTriggeredExtTask();

            Assert.Equal(runs, logger.Exceptions.Any());
        }

        [Fact]
        public void ALockIsSentToTheSessionsAgentRegisteredForIt()
        {
            var logger = new ListLogger();
            var settings = Host.Settings(logger);
            var session = (uint)Process.GetCurrentProcess().SessionId;
            // A UI agent runs in the session.
            var exe = System.IO.Path.Combine(System.IO.Path.GetTempPath(), settings.AgentServiceValues.UiAgentFileName);
            // Copies /bin/sleep under the UI agent's file name, so the running process carries
            // that name.
            System.IO.File.Copy("/bin/sleep", exe, true);
            var agent = Process.Start(new ProcessStartInfo(exe, "60") { UseShellExecute = false });
            try
            {
                var callback = new ReconnectControllerTests.AgentCallback(agent);
                // The trigger as the agent's MainController reads it, and the mask it registers from it.
                var registration = new WorkspaceAgentRegistration { CallbackChannel = callback };
                // The registration's event mask has only the SessionLock bit set: 1 shifted left
                // by that enum value.
                registration.SetSessionEvents(1L << (int)BuiltinTriggerType.SessionLock);
                settings.WorkspaceAgents.ConnectedListeningAgents[session] = registration;
                var data = new Dictionary<string, object>
                {
                    ["get_GlobalParameters"] = new List<GlobalParameter> { new GlobalParameter { Setting = "Token", Value = "token" } },
                    ["get_EventTriggers"] = new List<EventTrigger> { new EventTrigger { TriggerId = 7, State = 1, ExtendableData = "{\"BuiltInTrigger\":" + (int)BuiltinTriggerType.SessionLock + "}" } },
                    ["get_EventTriggerAssociations"] = new List<EventTriggerAssociation> { new EventTriggerAssociation { TriggerId = 7 } },
                };

                // The helper runs for UserScreenLock while the trigger and the mask name
                // SessionLock. The callback must receive SessionLock exactly once.
                new TriggeredExtTaskHelper(new SettingsWithData(settings, data).Object, BuiltinTriggerType.UserScreenLock, @"DOM\user", session, logger).RunTriggeredExtTask();

                Assert.Equal(BuiltinTriggerType.SessionLock, Assert.Single(callback.Triggers));
            }
            finally
            {
                // Kills the copied process whether or not the assertions pass.
                agent.Kill();
            }
        }
    }
}
