/*
 * Checks that a process start in a monitored session reaches the agent's event trigger controller.
 * On the agent side, a messages listener and an EventTriggerController are wired together. On the
 * host side, a messaging service for session 7 uses that listener directly as its callback
 * channel, and a UserProcessEventManager is driven through its non-public methods by reflection.
 * The test passes when the agent log shows both the trigger processing line and the
 * started-process line.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Reflection;
using System.Threading;
using Dravenor.Agent.Host.Controllers.Services;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data.Agent.Proxy;
using Dravenor.Common.Data.Contracts;
using Dravenor.Vuem.Agent.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Xunit;

namespace Tests.AgentProxy029
{
    /// <summary>
    /// xUnit does not run tests of the same collection in parallel with each other.
    /// </summary>
    [Collection("AgentProxy029")]
    public class UserProcessEventTests
    {
        // The host's messaging service for the agent of one session, whose callback channel WCF
        // would hand in: here the agent's messages listener itself.
        private sealed class MessagingService : AgentMessagingService
        {
            private readonly IAgentCommands _channel;
            public MessagingService(AgentServiceSettings settings, IAgentCommands channel) : base(new ListLogger(), settings) { _channel = channel; }
            /// <summary>
            /// Returning the listener here sends host commands straight to the agent object
            /// in-process, with no WCF operation context involved.
            /// </summary>
            protected override IAgentCommands CallbackChannel => _channel;
        }

        [Fact]
        public void ProcessStartInARegisteredSessionReachesThatSessionsEventTriggerController()
        {
            var agentLog = new ListLogger();
            var agentSettings = new AgentSettings(agentLog);
            agentSettings.AgentLogs.AgentDebugMode = true;
            var listener = new AgentMessagesListener(agentLog, agentSettings);
            var controller = new EventTriggerController(agentLog, agentSettings, listener);
            controller.Start();
            // This subscription carries events from the listener to the controller, and both
            // asserted log lines depend on it.
            listener.UserProcessEventReceived += controller.ProcessTriggeredEventAsync;

            var hostSettings = new AgentServiceSettings(new ListLogger());
            hostSettings.EventTriggerSettings.UserProcessEventTriggerEnabled = true;
            var messaging = new MessagingService(hostSettings, listener);
            // Session 7 must match the SessionID of 7u in the event below, or the start would not
            // be routed to this agent.
            messaging.StartListeningForCommands(7);
            // The list holds "notepad" while the event carries "notepad.exe", so the test relies
            // on the match accepting the name with its extension.
            messaging.SetMonitoredUserProcesses(VuemValues.Registry.OnStartedHive, new List<string> { "notepad" });

            // Mono has no WMI: Start cannot subscribe (the watcher it makes throws, even from its
            // finalizer), so the trigger worker is started alone and the event handed in as the
            // start subscriber delivers it.
            var manager = new UserProcessEventManager(new ListLogger(), hostSettings);
            // Looks a method up by name among non-public instance methods, so an overloaded name
            // would be ambiguous. Exceptions thrown inside arrive wrapped in
            // TargetInvocationException.
            void Call(string method, params object[] args) =>
                typeof(UserProcessEventManager).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(manager, args);
            // Built as an ExpandoObject so its properties can be set by key; the numeric fields
            // are uint.
            IDictionary<string, object> started = new ExpandoObject();
            started["ClassName"] = "Win32_ProcessStartTrace";
            started["ProcessID"] = 4242u;
            started["ParentProcessID"] = 1234u;
            started["ProcessName"] = "notepad.exe";
            started["SessionID"] = 7u;
            // The worker must be running before the event is handed in, so something is there to
            // pick it up.
            Call("StartTriggerExecuter");
            try
            {
                Call("OnProcessStarted", started);
                bool Logged(string line) { lock (agentLog.Lines) return agentLog.Lines.Contains(line); }
                // Delivery is asynchronous, so the loop polls up to 100 times at 50 ms, about 5
                // seconds, locking Lines the same way the logger does.
                for (var i = 0; i < 100 && !Logged("I User process 4242-notepad.exe is started."); i++) Thread.Sleep(50);

                Assert.True(Logged("I Processing started for TriggerManagedLogon event."));
                Assert.True(Logged("I User process 4242-notepad.exe is started."));
            }
            finally
            {
                // Runs even when an assertion fails, so the manager, controller and messaging
                // service are stopped before the next test.
                manager.Stop();
                controller.Stop();
                messaging.StopListeningForCommands();
            }
        }
    }
}
