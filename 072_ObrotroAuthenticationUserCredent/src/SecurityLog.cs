using Obrotro.Diagnostics;

namespace Obrotro.Authentication.UserCredentialServices.Tracing
{
    /// <summary>
    /// Tracing module of the shared security log; the attributes name the log file and event
    /// source settings keys and the default event source.
    /// </summary>
    [TracingModule("Obrotro.Authentication.UserCredentialServices", "968E93FD-7CD5-4F0B-A166-93A0ED443A93")]
    [LoggingSettings(
        LogFileKey = "Obrotro.Authentication.UserCredentialServices.LogFileName",
        EventSourceKey = "Obrotro.Authentication.UserCredentialServices.SystemLog",
        DefaultEventSourceName = "Obrotro.Authentication.UserCredentialServices")]
    public class SecurityLogModule : TraceModule
    {
    }

    /// <summary>
    /// Security log shared by the credential-service components, with the event codes they write.
    /// </summary>
    public class SecurityLog : SecurityLoggingBase<SecurityLogModule>
    {
        protected SecurityLog() : base()
        {
        }

        /// <summary>
        /// Authentication event codes.
        /// </summary>
        public static class AuthN
        {
            public const int VirtualSmartCardAccessAuthorized = 109;
        }
    }
}
