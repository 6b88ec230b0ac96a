/*
 * Gives a class static trace methods backed by one DefaultLogger per closed generic type, created
 * on first use from the attributes on TCdfModule. Every LoggingBase of the same module shares that
 * logger.
 */
using Obrotro.Diagnostics;

namespace Obrotro.Authentication.UserCredentialServices.Tracing
{
    public class LoggingBase<TCdfModule> where TCdfModule : TraceModule
    {
        private static readonly ILogger Logger = new DefaultLogger(typeof(TCdfModule));

        protected LoggingBase()
        {
        }

        public static void TraceInformation(string message, params object[] parameters)
        {
            Logger.TraceInformation(message, parameters);
        }

        public static void TraceWarning(string message, params object[] parameters)
        {
            Logger.TraceWarning(message, parameters);
        }

        public static void TraceError(string message, params object[] parameters)
        {
            Logger.TraceError(message, parameters);
        }
    }
}
