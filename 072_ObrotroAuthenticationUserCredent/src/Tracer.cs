/*
 * Brackets a block of work with "Starting" and "Finished" information traces, which fits a using
 * statement. CallerMemberName supplies the caller's name.
 */
using System;
using System.Runtime.CompilerServices;

namespace Obrotro.Authentication.UserCredentialServices.Tracing
{
    public class Tracer : IDisposable
    {
        private readonly ILogger _logger;
        private readonly string _methodName;

        public Tracer(ILogger logger, [CallerMemberName] string methodName = null)
        {
            if (logger == null)
            {
                throw new ArgumentException(nameof(logger));
            }

            _methodName = methodName;
            _logger = logger;
            _logger.TraceInformation("Starting {0}", methodName);
        }

        public void LogEntry(string message)
        {
            // The message is used as a format string with no arguments, so a stray brace makes
            // DefaultLogger record it as an incorrect format at error level.
            _logger.TraceInformation(message);
        }

        public void Dispose()
        {
            _logger.TraceInformation("Finished {0}", _methodName);
        }
    }
}
