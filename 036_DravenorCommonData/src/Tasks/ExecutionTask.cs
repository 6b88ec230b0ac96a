using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dravenor.Common.Data.Tasks
{
    /// <summary>
    /// Task that runs an executable on the host, optionally checking its exit code against a
    /// defined list.
    /// </summary>
    [DataContract]
    public class ExecutionTask : Task
    {
        private List<ExitCodeInformation> _executionCodes;

        public ExecutionTask()
            : base(TaskType.Execute)
        {
            Description = string.Empty;

            LocalFilePath = string.Empty;
            Arguments = string.Empty;
        }

        /// <summary>
        /// ProcessExitCode defaults to true here but to false in the parameterless constructor.
        /// </summary>
        public ExecutionTask(long id, long revisionId, string name, string description, string localFilePath,
            string arguments, bool processExitCode = true, bool restartHost = false)
            : base(id, revisionId, name, description, TaskType.Execute)
        {
            LocalFilePath = localFilePath;
            Arguments = arguments;
            ProcessExitCode = processExitCode;
            RestartHost = restartHost;
        }

        /// <summary>
        ///     The path to the executable on the host
        /// </summary>
        [DataMember]
        public string LocalFilePath { get; set; }

        /// <summary>
        ///     Optional arguments for the executable on the host
        /// </summary>
        [DataMember]
        public string Arguments { get; set; }

        /// <summary>
        ///     Flags if the task operation should process the exit code of the executable
        /// </summary>
        [DataMember]
        public bool ProcessExitCode { get; set; }

        /// <summary>
        ///     Flags if the task applied runs as a different user then the VUEMUIAgent or the VUEMAgentService.
        /// </summary>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        ///     the encrypted password to access logon as an another user to this machine.
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        ///     A collection of defined exit codes for the executable
        /// </summary>
        [DataMember]
        public List<ExitCodeInformation> ExecutionCodes => _executionCodes ?? (_executionCodes = new List<ExitCodeInformation>());
    }
}
