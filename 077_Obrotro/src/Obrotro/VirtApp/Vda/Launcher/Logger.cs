using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using Obrotro.Fma.Sdk.Utilities;
using Obrotro.Fma.Sdk.Utilities.Logging;
using Obrotro.VirtApp.Studio.PowerShellManager;

namespace Obrotro.VirtApp.Vda.Launcher
{
    /// <summary>
    /// Every entry goes to the local trace file under the assembly name; LogMessage and LogError
    /// also send it to the AppVLog helper.
    /// </summary>
    static class Logger
    {
        /// <summary>
        /// The method name is filled in by the compiler from the caller, so callers pass no
        /// argument.
        /// </summary>
        internal static void LogEntry([CallerMemberName] string method = "")
        {
            FileLogger.TraceMessage(string.Format(CultureInfo.InvariantCulture, "FUNCTION: {0} >> Entered method", method), Globals.ModuleName);
        }

        internal static void LogExit([CallerMemberName] string method = "")
        {
            FileLogger.TraceMessage(string.Format(CultureInfo.InvariantCulture, "FUNCTION: {0} << Exit method", method), Globals.ModuleName);
        }

        /// <summary>
        /// Only when logToConcurrentDestination is true does the message go to the central service; the property
        /// dictionary is used only on that path.
        /// </summary>
        internal static void LogMessage(string message, bool logToConcurrentDestination = false, Dictionary<string, object> dictionary = null, [CallerMemberName] string method = "")
        {
            message = $"FUNCTION: {method} MESSAGE: {message}";

            if (logToConcurrentDestination)
            {
                if (dictionary != null)
                {
                    // Properties are attached only when a dictionary is given, so a null
                    // dictionary never reaches WithProperties.
                    AppVLog.Logger.ToSplunk().WithProperties(dictionary).TraceMsg(message);
                }
                else
                {
                    AppVLog.Logger.ToSplunk().TraceMsg(message);
                }
            }
            else
            {
                // Without logToConcurrentDestination the message still goes through the AppVLog helper, only not
                // routed to the central service.
                AppVLog.Logger.TraceMsg(message);
            }

            // The file trace always runs, whichever path the AppVLog call took.
            FileLogger.TraceMessage(message, Globals.ModuleName);
        }

        /// <summary>
        /// Errors never go to the central service here; the dictionary only adds properties to the
        /// trace.
        /// </summary>
        internal static void LogError(string message, Exception ex = null, [CallerMemberName] string method = "", Dictionary<string, object> dictionary = null)
        {
            message = $"FUNCTION: {method} ERROR MESSAGE: {message}";

            if (ex != null)
            {
                // Exception message and stack trace are appended so the file trace holds the full
                // failure.
                message = $"{message}\nEXCEPTION DETAILS:\n{ex.Message}\n{ex.StackTrace}";
            }

            // No reason for splunk logging, this is just for easure of indentification in test/playback
            if (dictionary != null)
            {
                AppVLog.Logger.WithProperties(dictionary).TraceErr(message);
            }
            else
            {
                AppVLog.Logger.TraceErr(message);
            }
            
            FileLogger.TraceMessage(message, Globals.ModuleName);
        }

    }

    /// <summary>
    /// Builds the log source that the AppVLog static helper uses for every entry.
    /// </summary>
    public sealed class AppVLogSource : IStaticLogHelperFactory
    {
        /// <summary>
        /// static log helper factory
        /// </summary>
        #region Implementation of IStaticLogHelperFactory

        public IFmaLog BuildFmaLog()
        {
           // The module name and identifier tag every entry from this launcher; changing them
           // changes how entries are grouped.
           return new LogSourceModule("GALRETIA_EXE_VirtAppLauncher", "87CBB5A6-45CE-4145-9D43-DF4205C6C632");
        }

        #endregion
    }

    /// <summary>
    /// The private constructor stops instances; callers use the static members inherited from the
    /// helper base.
    /// </summary>
    public sealed class AppVLog : StaticLogHelper<AppVLogSource>
    {

        private AppVLog()
        {
        }
    }

}
