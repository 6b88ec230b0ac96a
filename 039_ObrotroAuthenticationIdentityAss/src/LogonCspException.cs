using System;

namespace Obrotro.Authentication.IdentityAssertion
{
    /// <summary>
    /// Raised to the COM caller of the credential selector when a logon request is refused or fails.
    /// </summary>
    public class LogonCspException : Exception
    {
        public enum ErrorCodes
        {
            InternalError
        }

        public ErrorCodes ErrorCode { get; }

        public LogonCspException(string message) : base(message)
        {
        }

        public LogonCspException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public LogonCspException(ErrorCodes errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}
