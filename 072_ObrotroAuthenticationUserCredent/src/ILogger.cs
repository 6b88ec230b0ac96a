/*
 * Logging contract with three free-text severities and a security channel that carries a numeric
 * event code with the message.
 */
namespace Obrotro.Authentication.UserCredentialServices.Tracing
{
    public interface ILogger
    {
        void TraceInformation(string message, params object[] parameters);
        void TraceWarning(string message, params object[] parameters);
        void TraceError(string message, params object[] parameters);

        void TraceSecurity(int code, string message, params object[] inserts);
    }
}
