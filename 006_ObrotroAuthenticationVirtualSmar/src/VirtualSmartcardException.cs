namespace Obrotro.Authentication.VirtualSmartcard.Agent
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Raised when a virtual smart card request is refused or cannot be served.
    /// </summary>
    public class VirtualSmartcardException : Exception
    {
        public enum ErrorCodes
        {
            AccessDenied
        }

        public VirtualSmartcardException(string message)
            : base(message)
        {
        }

        public VirtualSmartcardException(ErrorCodes errorCode, string format, params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, format, args))
        {
        }
    }
}
