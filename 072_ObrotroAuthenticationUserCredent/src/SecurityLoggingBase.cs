/*
 * Static security-logging entry points backed by one SecurityLogger per closed generic type, built
 * on first use from the attributes on TCdfModule. Every caller using the same module type shares
 * that logger.
 */
using Obrotro.Diagnostics;

namespace Obrotro.Authentication.UserCredentialServices.Tracing
{
    public class SecurityLoggingBase<TCdfModule> where TCdfModule : TraceModule
    {
        private static readonly ILogger SecurityLogger = new SecurityLogger(typeof(TCdfModule));

        protected SecurityLoggingBase()
        {
        }

        /// <summary>
        /// Exposes the shared instance so it can be passed where an ILogger is expected, such as
        /// the Tracer constructor.
        /// </summary>
        public static ILogger GetLogger()
        {
            return SecurityLogger;
        }

        public static void TraceInformation(string message, params object[] parameters)
        {
            SecurityLogger.TraceInformation(message, parameters);
        }

        public static void TraceWarning(string message, params object[] parameters)
        {
            SecurityLogger.TraceWarning(message, parameters);
        }

        public static void TraceError(string message, params object[] parameters)
        {
            SecurityLogger.TraceError(message, parameters);
        }

        public static void TraceSecurity(int code, string message, params object[] inserts)
        {
            SecurityLogger.TraceSecurity(code, message, inserts);
        }
    }
}
