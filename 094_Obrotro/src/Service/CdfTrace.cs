/*
 * Logger sends every message to two sinks: the CDF trace built from the CdfTrace module type, and
 * the PowerShellManager file logger under Globals.ModuleName. Each method prefixes the calling
 * member's name, which the compiler supplies through CallerMemberName. It formats text with the
 * invariant culture and picks the trace level: TraceEntryExit for entry and exit, TraceMsg for
 * messages, and TraceErr for errors.
 */
using System;
using System.ComponentModel;
using System.Management.Automation.Runspaces;
using Obrotro.Diagnostics;

namespace Obrotro.Service
{
    [RunInstaller(true)]
    [TracingModule("GALRETIA_EXE_AppVService", "7962F14C-BAEE-4BB8-83FF-8D057FAB36E2")]
    public class CdfTrace : TraceModule
    {
    }

    /// <summary>
    /// Simple class to wrap CDF tracing and File Logging
    /// </summary>
    public static class Logger 
    {
        /// <summary>
        /// The static field is created once, the first time Logger is used, and every logging
        /// method shares it.
        /// </summary>
        internal static Trace cdfTrace = new Trace(typeof(CdfTrace));

        internal static void LogEntry([System.Runtime.CompilerServices.CallerMemberName] string method = "")
        {
            var message = string.Format(System.Globalization.CultureInfo.InvariantCulture,"FUNCTION: {0} >> Entered method", method);
            cdfTrace.TraceEntryExit(message);
            Obrotro.VirtApp.Studio.PowerShellManager.FileLogger.TraceMessage(message, Obrotro.VirtApp.Studio.PowerShellManager.Globals.ModuleName);

        }

        internal static void LogExit([System.Runtime.CompilerServices.CallerMemberName] string method = "")
        {
            var message = string.Format(System.Globalization.CultureInfo.InvariantCulture, "FUNCTION: {0} << Exit method", method);
            cdfTrace.TraceEntryExit(message);
            Obrotro.VirtApp.Studio.PowerShellManager.FileLogger.TraceMessage(message, Obrotro.VirtApp.Studio.PowerShellManager.Globals.ModuleName);
        }

        public static void LogMessage(string message, [System.Runtime.CompilerServices.CallerMemberName] string method = "")
        {
            message = string.Format(System.Globalization.CultureInfo.InvariantCulture, "FUNCTION: {0} MESSAGE: {1}", method, message);
            cdfTrace.TraceMsg(message);
            Obrotro.VirtApp.Studio.PowerShellManager.FileLogger.TraceMessage(message, Obrotro.VirtApp.Studio.PowerShellManager.Globals.ModuleName);
        }

        internal static void LogError(Exception ex, [System.Runtime.CompilerServices.CallerMemberName] string method = "")
        {
            // The exception's type name becomes the message text. Passing method on explicitly
            // keeps the original caller's name rather than "LogError". For example, an
            // InvalidOperationException raised in StartDiscovery is logged as "FUNCTION:
            // StartDiscovery ERROR MESSAGE: InvalidOperationException", followed by its details.
            LogError(ex.GetType().Name, ex, method);
        }

        internal static void LogError(string message, Exception ex = null, [System.Runtime.CompilerServices.CallerMemberName] string method = "")
        {
            message = string.Format(System.Globalization.CultureInfo.InvariantCulture, "FUNCTION: {0} ERROR MESSAGE: {1}", method, message);
            // The exception's message and stack trace go on separate lines after the header, and
            // only when an exception was supplied.
            if (ex != null)
            {
                message = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}\nEXCEPTION DETAILS:\n{1}\n{2}", message, ex.Message, ex.StackTrace);
            }
                
            cdfTrace.TraceErr(message);
            Obrotro.VirtApp.Studio.PowerShellManager.FileLogger.TraceMessage(message, Obrotro.VirtApp.Studio.PowerShellManager.Globals.ModuleName);
        }
    }
}
