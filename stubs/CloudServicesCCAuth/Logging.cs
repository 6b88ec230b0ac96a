// Stand-in for the logging hook of the maker's cloud sign-in client library
// (Obrotro.CloudServices.Security.CCAuth.Logging).
namespace Obrotro.CloudServices.Security.CCAuth.Logging
{
    public enum LoggingLevel
    {
        Verbose,
        Information,
        Warning,
        Error,
        Off
    }

    public interface ILogger
    {
        void Write(LoggingLevel level, string message);
    }
}
