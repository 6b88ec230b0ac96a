/*
 * Forwards authentication log messages to the general logger, mapping each level to a logger
 * method under the "Authentication" category. A null logger turns every call into a no-op.
 */
using Obrotro.Wem.Cloud.Apis;
using Dravenor.Utilities.Common;

namespace Dravenor.Common.Data
{
    public class AuthLoggerWrapper : IAuthLogger
    {
        public AuthLoggerWrapper(ILogger logger)
        {
            this.logger = logger;
        }

        public void WriteLog(AuthLogLevel level, string message)
        {
            // Any exception from the logger is swallowed, so logging can never break the
            // authentication code that calls this.
            try
            {
                // Debug is not told apart from Info: both are written as ordinary events through
                // AddEvent.
                switch (level)
                {
                    case AuthLogLevel.Debug:
                    case AuthLogLevel.Info:
                        {
                            ILogger logger = this.logger;
                            if (logger != null)
                            {
                                logger.AddEvent("Authentication", message);
                            }
                            return;
                        }
                    case AuthLogLevel.Warning:
                        {
                            ILogger logger = this.logger;
                            if (logger == null)
                            {
                                return;
                            }
                            logger.AddWarning("Authentication", message);
                            return;
                        }
                    // Errors arrive as message text only, yet they are still recorded through
                    // AddException.
                    case AuthLogLevel.Error:
                        {
                            ILogger logger = this.logger;
                            if (logger == null)
                            {
                                return;
                            }
                            logger.AddException("Authentication", message);
                            return;
                        }
                    // Levels outside the four handled ones write nothing.
                    default:
                        return;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// May be null; each branch checks it before use instead of the constructor rejecting it.
        /// </summary>
        private readonly ILogger logger;
    }
}
