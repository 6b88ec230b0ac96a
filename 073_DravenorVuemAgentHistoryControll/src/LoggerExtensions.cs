using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Agent.History.Controllers
{
    /// <summary>
    /// Logging helpers for the history controllers.
    /// </summary>
    internal static class LoggerExtensions
    {
        /// <summary>
        /// Adds the event only when the log switch (usually the debug mode) is on.
        /// </summary>
        public static void LogEvent(this ILogger logger, string codePath, string message, bool isEnabled)
        {
            if (isEnabled)
            {
                logger.AddEvent(codePath, message);
            }
        }
    }
}
