/*
 * Runs each special task through the real TaskRunnerFactory, which is built over the special-task
 * factory and the fake host. xUnit creates a new class instance for each test, so the fake's lists
 * and the settings start empty every time. The theory checks that each host-bound task kind calls
 * exactly one reaction. The facts cover a failing host, parameter parsing for the
 * profile-container task, the silent-refresh broadcast to session agents, and unknown or
 * mismatched task kinds.
 */
using System;
using System.Collections.Generic;
using Dravenor.Agent.Host.Tasks.Controllers;
using Dravenor.Agent.Host.Tasks.Controllers.SpecialTasks;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Contracts;
using Dravenor.Common.Data.Tasks;
using Dravenor.Common.Data.Tasks.Special;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Common.Libraries;
using Xunit;

namespace Tests.HostTasks055
{
    // The dispatcher of the special tasks the broker sends: each task reaches the runner of its
    // type, which calls the host service and returns a TaskResult with its trace.
    public class TaskDispatchTests
    {
        /// <summary>
        /// The tests read Calls and Arguments from this same instance after each run.
        /// </summary>
        private readonly FakeHostService _host = new FakeHostService();
        private readonly AgentServiceSettings _settings;
        private readonly TaskRunnerFactory _factory;

        /// <summary>
        /// The settings object given to the runners is the one kept in _settings. Editing
        /// _settings.WorkspaceAgents in a test therefore changes what the silent-refresh runner
        /// sees.
        /// </summary>
        public TaskDispatchTests()
        {
            var logger = new NullLogger();
            _settings = new AgentServiceSettings(logger);
            _factory = new TaskRunnerFactory(logger, _settings, new SpecialTaskRunnerFactory(logger, _settings, _host));
        }

        /// <summary>
        /// The runner is chosen by the task's TaskType and then gets the same task object to run.
        /// </summary>
        private TaskResult Run(Task task) => _factory.Create(task.TaskType).Run(task);

        /// <summary>
        /// Each row pairs a task with the nameof string the fake records. Several host method names
        /// differ from the task names: RefreshCache goes to SynchonizeLocalCache, and
        /// RefreshUPMConfigurationStatus goes to ResetUPMConfigurationStatus.
        /// </summary>
        public static IEnumerable<object[]> HostTasks => new[]
        {
            new object[] { new RefreshCacheTask(SpecialTaskType.RefreshCache), "SynchonizeLocalCache" },
            new object[] { new RefreshSettingsTask(SpecialTaskType.RefreshSettings), "RefreshAgentHostConfiguration" },
            new object[] { new UploadDataTask(SpecialTaskType.UploadData), "UploadLocalData" },
            new object[] { new ObrotroUpmSettingsResetTask(SpecialTaskType.ObrotroUpmSettingsReset), "ResetObrotroUpmsettings" },
            new object[] { new MicrosoftUsvSettingsResetTask(SpecialTaskType.MicrosoftUsvSettingsReset), "ResetMachineUsvSettings" },
            new object[] { new VmwarePersonaSettingsResetTask(SpecialTaskType.VmwarePersonaSettingsReset), "ResetVmwarePersonaSettings" },
            new object[] { new RefreshUPMConfigurationStatusTask(SpecialTaskType.RefreshUPMConfigurationStatus), "ResetUPMConfigurationStatus" },
            new object[] { new ObrotroOptimizerProcessTask(SpecialTaskType.ObrotroOptimizerProcess), "ProcessObrotroOptimizer" },
            new object[] { new ExecutableTaskTask(SpecialTaskType.RunAgentExecutableTask), "ProcessExecutableTask" },
        };

        [Theory]
        [MemberData(nameof(HostTasks))]
        public void SpecialTaskReachesTheHostReactionOfItsType(Task task, string reaction)
        {
            var result = Run(task);

            // Comparing against a one-item array fails if the runner calls the host twice or calls
            // a different reaction.
            Assert.Equal(new[] { reaction }, _host.Calls);
            Assert.True(result.IsSuccess);
            // The host's message must reach the run trace, not just the success flag.
            Assert.Contains("host report", result.RunMessage);
        }

        [Fact]
        public void HostFailureGivesAFailedResultWithTheHostMessage()
        {
            // Both values are set before Run, since the fake returns them only when the runner
            // calls it.
            _host.Result = false;
            _host.Message = "cache sync failed";

            var result = Run(new RefreshCacheTask(SpecialTaskType.RefreshCache));

            Assert.False(result.IsSuccess);
            Assert.Contains("cache sync failed", result.RunMessage);
        }

        [Fact]
        public void ProfileContainerTaskPassesTheUserAndVolumeOfItsParameter()
        {
            // LocalParameter carries JSON, and the runner must parse its UserSID and VolumeGuid
            // out of it.
            var task = new RefreshProfileContainerMonitoringStatusTask(SpecialTaskType.ProfileContainerMonitoringStatus)
            {
                LocalParameter = "{\"UserSID\":\"S-1-5-21-1-2-3-1001\",\"VolumeGuid\":\"{0a1b}\"}"
            };

            Assert.True(Run(task).IsSuccess);
            // The expected order, SID then volume, follows the fake's parameter order.
            Assert.Equal(new object[] { "S-1-5-21-1-2-3-1001", "{0a1b}" }, _host.Arguments);
        }

        // Silent refresh goes to every connected session agent; one that cannot be reached is
        // only a warning in the trace.
        [Fact]
        public void SilentRefreshIsSentToTheConnectedAgents()
        {
            var agent = new RecordingAgent();
            // The dictionary keys show up as ports in the trace. Slot 2 has no callback channel,
            // so sending to it fails and produces the "port 2" warning.
            _settings.WorkspaceAgents.ConnectedListeningAgents[1] = new WorkspaceAgentRegistration { CallbackChannel = agent };
            _settings.WorkspaceAgents.ConnectedListeningAgents[2] = new WorkspaceAgentRegistration();

            var result = Run(new AgentsSilentRefreshTask(SpecialTaskType.WorkspaceAgentsSilentRefresh));

            Assert.True(result.IsSuccess);
            // Assert.Single returns the only element, so the agent must have received exactly one
            // command: SilentRefresh.
            Assert.Equal(AgentCommand.SilentRefresh, Assert.Single(agent.Commands));
            Assert.Contains("WARNING: Failed to send refresh request to port 2", result.RunMessage);
        }

        // Unknown task kinds and mismatched tasks end as failed results (or, for a task kind the
        // factory does not run, an exception), and reach no host reaction.
        [Fact]
        public void UnknownOrMismatchedTaskFails()
        {
            // SpecialTaskType.None has no runner, so the failure result names
            // NotSupportedException. The next line pairs a RefreshCacheTask object with the
            // UploadData kind, which gives the type-mismatch message.
            var unknown = Run(new RefreshCacheTask(SpecialTaskType.None));
            var mismatched = Run(new RefreshCacheTask(SpecialTaskType.UploadData));

            Assert.False(unknown.IsSuccess);
            Assert.Contains("NotSupportedException", unknown.RunMessage);
            Assert.False(mismatched.IsSuccess);
            Assert.Contains("Expecting a UploadDataTask", mismatched.RunMessage);
            Assert.Empty(_host.Calls);
            // For a TaskType outside the special tasks, Create itself throws instead of returning
            // a failed result.
            Assert.Throws<NotSupportedException>(() => _factory.Create(TaskType.Registry));
        }

        private sealed class NullLogger : ILogger
        {
            public void AddException(string codePath, string message) { }
            public void AddEvent(string codePath, string message) { }
            public void AddWarning(string codePath, string message) { }
            public void InitLog() { }
        }

        private sealed class RecordingAgent : IAgentCommands
        {
            public readonly List<AgentCommand> Commands = new List<AgentCommand>();
            /// <summary>
            /// Commands are added under a lock on the list, so calls from more than one thread
            /// cannot corrupt it.
            /// </summary>
            public void ExecuteCommand(AgentCommand command) { lock (Commands) Commands.Add(command); }
            public void NotifyConnectivityStateChange(ConnectivityState state) { }
            public void NotifyUserProcessEvent(string userProcessEvent) { }
            public void NotifyTriggeredExtTaskEvent(BuiltinTriggerType type) { }
        }
    }
}
