namespace Dravenor.Vuem.Agent.Logging
{
    /// <summary>
    /// Constant strings written by the loggers of this assembly
    /// </summary>
    internal static class General
    {
        /// <summary>
        /// Note left in the initial log file when logging moves to the configured log file.
        /// </summary>
        public const string AgentLogFileChangedDesc = "Agent log file changed";
        public const string ContinuationLogMsg = "Logging continues in the configured agent log file";
    }
}
