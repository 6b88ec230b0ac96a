using System;
using System.Globalization;

namespace Obrotro.Monitor.Common.Extensions
{
    /// <summary>
    /// Exception helper APIs.
    /// </summary>
    public static class ExceptionHelper
    {

        /// <summary>
        /// Provide more detailed message of exception if it is embedded with inner exception.
        /// </summary>
        /// <param name="exception">Exception to return detailed message</param>
        /// <returns>String that contains detailed message of this exception.</returns>
        public static string DetailedMessage(this Exception exception)
        {
            // Only the type's short name is used, without its namespace.
            string message = String.Format(CultureInfo.InvariantCulture, "Exception of type {0} caught. Message: {1}.", exception.GetType().Name, exception.Message);
            if (exception.InnerException != null)
            {
                // GetBaseException walks to the innermost exception, so any intermediate inner
                // messages are left out.
                message += String.Format(CultureInfo.InvariantCulture, " Internal Error: {0}", exception.GetBaseException().Message);
            }
            return message;
        }

    }
}
