/*
 * Constant log texts for registry monitoring, statistic recording, group policy reports and the
 * broker connection. A text holding {0} needs one argument when passed to string.Format;
 * formatting it with none throws a FormatException.
 */
namespace Dravenor.Agent.Host.Controllers
{
    /// <summary>
    /// Log texts of the host workers. Texts with a placeholder are used with string.Format.
    /// </summary>
    internal static class LoggingMessages
    {
        internal const string LOG_MSG_REGISTRY_CHANGE_MONITORING = "Registry configuration change monitoring has started.";
        internal const string LOG_MSG_REGISTRY_MONITORING_STOPPED = "Registry configuration change monitoring has stopped.";
        internal const string LOG_MSG_POLICY_SETTINGS_UPDATING = "Policy settings changed, updating the registry configuration...";
        internal const string LOG_MSG_CANNOT_RECORD_STATISTIC_AGENT_IS_NOT_REGISTERED = "The agent is not registered, the statistic cannot be recorded.";
        /// <summary>
        /// The success and failure texts both take a single {0}, so the same argument suits either.
        /// </summary>
        internal const string LOG_MSG_GP_REPORT_SEND_SUCCESS = "Group policy report of {0} sent to the broker.";
        internal const string LOG_MSG_GP_REPORT_SEND_FAIL = "Group policy report of {0} could not be sent to the broker.";
        internal const string LOG_MSG_BROKER_CONNECTION_OPEN_AUTH_TYPE = "Broker connection opened with {0} credentials type.";
    }
}
