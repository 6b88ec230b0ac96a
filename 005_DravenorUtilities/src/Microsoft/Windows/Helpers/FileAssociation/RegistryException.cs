using System;

namespace Dravenor.Utilities.Microsoft.Windows.Helpers.FileAssociation
{
    /// <summary>
    /// The exception that is thrown when an operation of the registry fails.
    /// </summary>
    public class RegistryException : ApplicationException
    {
        /// <summary>Initializes a new instance of the <see cref="RegistryException" /> class.</summary>
        public RegistryException()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="RegistryException" /> class with a specified error message.</summary>
        /// <param name="message">The message that describes the error.</param>
        public RegistryException(string message)
            : base(message)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="RegistryException" /> class with a specified error message and a reference to the inner exception that is the cause of this exception.</summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public RegistryException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
