using System;
using System.ServiceModel.Dispatcher;
using Obrotro.Diagnostics;

namespace Obrotro.Cds.CdsUtilities
{
    public class UnhandledWcfExceptionHandler : ExceptionHandler
    {
        /// <summary>
        /// Every unhandled WCF exception is logged and treated as handled, so no error in a service
        /// call ever tears down the channel.
        /// </summary>
        public override bool HandleException(Exception exception)
        {
            Log.TraceErr("*** An unhandled exception in WCF has been caught ***: {0}", exception);

            // Returning true to signal that the exception has been handled. This prevents
            // WCF from aborting the current connection and instead it just cleans it up by
            // calling OperationCompleted.
            //
            // Returning false will cause WCF to abort the current connection and its underlying
            // session and transport sessions.
            return true;
        }

    }
}
