/*
 * Reports that a port is already taken, keeping the port number and the inner exception that came
 * with the failure.
 */
namespace Dravenor.Common.Data
{
    using System;

    public class PortAlreadyInUseException : Exception
    {
        /// <summary>Defines the port already in use.</summary>
        private readonly int port;

        #region Constructors and Destructors

        public PortAlreadyInUseException(int port, Exception inner)
            : base(string.Format(Properties.Resources.PortAlreadyInUseExceptionMessage, port), inner)
        {
            this.port = port;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets Message.
        /// </summary>
        public override string Message
        {
            get
            {
                // Message does not return the text passed to the base constructor. Instead it
                // formats the PortAlreadyInUseExceptionTitle resource with the stored port.
                return string.Format(Properties.Resources.PortAlreadyInUseExceptionTitle, this.port);
            }
        }

        #endregion
    }
}
