namespace Obrotro.Wem.AgentUtility.Configuration
{
    /// <summary>
    /// Process exit codes. Positive values mean a task failed, and negative values mean the request
    /// was rejected before or instead of running.
    /// </summary>
    class Errors
    {
        /// <summary>
        /// Execution finished without any error.
        /// </summary>
        public const int NO_ERROR = 0;

        /// <summary>
        /// Command line was not correctly parsed.
        /// </summary>
        public const int UNPARSED_COMMAND_LINE = -1;

        /// <summary>
        /// Executor was not found according to the command line.
        /// </summary>
        public const int NO_EXECUTOR = -2;

        /// <summary>
        /// Execution failed.
        /// </summary>
        public const int TASK_FAILED = 1;

        /// <summary>
        /// Invalid options.
        /// </summary>
        public const int INVALID_OPTIONS = -3;

        /// <summary>
        /// The CLI user does not have enough privileges to perform the task.
        /// </summary>
        public const int ACCESS_DENIED = -4;

        /// <summary>
        /// The task is not executed by request.
        /// </summary>
        public const int NOT_EXECUTE = -5;

        /// <summary>
        /// The task is not supported by the OS.
        /// </summary>
        public const int NOT_SUPPORT = -6;

        /// <summary>
        /// One or more DLLs are missing.
        /// </summary>
        public const int DLL_MISSING = -7;
    }
}
