using System;

namespace ShareFile.Client.Windows.Models.Exceptions.Service
{
    /// <summary>
    /// The pipe client opened with a code other than the one the service expects.
    /// </summary>
    public class InvalidHandshakeException : Exception
    {
        public InvalidHandshakeException(string message) : base(message)
        {
        }
    }
}
