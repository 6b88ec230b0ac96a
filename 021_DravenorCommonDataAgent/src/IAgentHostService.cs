/*
 * Contract for the central agent host. Start and Stop bracket its run, and a caller can Wait on
 * ConfigurationLoadedEvent, a ManualResetEventSlim, until it is Set. Each reaction method performs
 * one action and returns a bool, with a text message or report passed back through an out
 * parameter.
 */
using Dravenor.Common.Data.Tasks.Special;
using System.Threading;


// RUNS AGENT HOST - CENTRAL AGENT PROCESS

namespace Dravenor.Common.Data.Agent
{
    public interface IAgentHostService
    {
        void Start();
        void Stop();



        #region Events
        /// <summary>
        /// A manual reset event which signals when the configuration has been loaded.
        /// </summary>
        ManualResetEventSlim ConfigurationLoadedEvent { get; }
        #endregion Events

        #region Reaction Methods
        bool RefreshAgentHostConfiguration(out string message);
        bool SynchonizeLocalCache(out string report);
        bool UploadLocalData(out string report);
        bool ResetObrotroUpmsettings(out string message);
        bool ProcessObrotroOptimizer(out string message);
        /// <summary>
        /// This is the one reaction method that takes an input after its out parameter: the
        /// ExecutableTaskTask to process.
        /// </summary>
        bool ProcessExecutableTask(out string message, ExecutableTaskTask executableTask);
        bool ResetMachineUsvSettings(out string message);
        bool ResetVmwarePersonaSettings(out string message);
        bool ResetUPMConfigurationStatus(out string message);
        /// <summary>
        /// Takes a user SID and the voulmeguid string as inputs ahead of the out report.
        /// </summary>
        bool GetProfileContainerMonitoringStatus(string UserSID, string voulmeguid, out string report);
        #endregion Reaction Methods
    }
}
