using System.Collections.Generic;
using System.Threading;
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Tasks.Special;

namespace Tests.HostTasks055
{
    // The host service the runners call: each reaction records its name and arguments and answers
    // with Result and Message.
    internal sealed class FakeHostService : IAgentHostService
    {
        public bool Result = true;
        public string Message = "host report";
        public readonly List<string> Calls = new List<string>();
        public readonly List<object> Arguments = new List<object>();

        /// <summary>
        /// React appends the name first, then the arguments flattened one by one. A call without
        /// extra arguments adds nothing to Arguments, while GetProfileContainerMonitoringStatus
        /// adds two items in parameter order.
        /// </summary>
        private bool React(string name, out string message, params object[] arguments)
        {
            Calls.Add(name);
            Arguments.AddRange(arguments);
            message = Message;
            return Result;
        }

        public void Start() { }
        public void Stop() { }
        public ManualResetEventSlim ConfigurationLoadedEvent => null;
        public bool RefreshAgentHostConfiguration(out string message) => React(nameof(RefreshAgentHostConfiguration), out message);
        public bool SynchonizeLocalCache(out string report) => React(nameof(SynchonizeLocalCache), out report);
        public bool UploadLocalData(out string report) => React(nameof(UploadLocalData), out report);
        public bool ResetObrotroUpmsettings(out string message) => React(nameof(ResetObrotroUpmsettings), out message);
        public bool ProcessObrotroOptimizer(out string message) => React(nameof(ProcessObrotroOptimizer), out message);
        /// <summary>
        /// The task object itself is recorded as the single argument.
        /// </summary>
        public bool ProcessExecutableTask(out string message, ExecutableTaskTask executableTask) => React(nameof(ProcessExecutableTask), out message, executableTask);
        public bool ResetMachineUsvSettings(out string message) => React(nameof(ResetMachineUsvSettings), out message);
        public bool ResetVmwarePersonaSettings(out string message) => React(nameof(ResetVmwarePersonaSettings), out message);
        public bool ResetUPMConfigurationStatus(out string message) => React(nameof(ResetUPMConfigurationStatus), out message);
        /// <summary>
        /// UserSID and then voulmeguid are recorded in this order, which is the order the
        /// profile-container test compares against.
        /// </summary>
        public bool GetProfileContainerMonitoringStatus(string UserSID, string voulmeguid, out string report) =>
            React(nameof(GetProfileContainerMonitoringStatus), out report, UserSID, voulmeguid);
    }
}
