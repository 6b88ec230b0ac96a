/*
 * Routes logging to two sinks: each message goes to the StaticLogHelper trace logger and then to
 * FileLogger.TraceMessage. Every helper prefixes the text with the calling method's name, which
 * CallerMemberName supplies, so callers do not pass it. Errors always go through ToSplunk, while
 * plain messages go there only when toSplunk is true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;

using Obrotro.Fma.Sdk.Utilities.Logging;
using Obrotro.VirtApp.Vda.Common;



namespace Obrotro.VirtApp.Studio.PowerShellManager
{
    static class Logger
    {
        internal static void LogEntry([CallerMemberName] string method = "")
        {
            // Called from GetIcon, this produces "FUNCTION: GetIcon >> Entered method".
            string message = string.Format(CultureInfo.InvariantCulture, "FUNCTION: {0} >> Entered method", method);
            StaticLogHelper<AppVCommonLogSource>.Logger.TraceMsg(message);
            FileLogger.TraceMessage(message, Globals.ModuleName);
        }

        internal static void LogExit([CallerMemberName]string method = "")
        {
            string message = string.Format(CultureInfo.InvariantCulture, "FUNCTION: {0} << Exit method", method);
            StaticLogHelper<AppVCommonLogSource>.Logger.TraceMsg(message);
            FileLogger.TraceMessage(message, Globals.ModuleName);
        }

        /// <summary>
        /// The properties dictionary is attached only on the Splunk route and is ignored when
        /// toSplunk is false.
        /// </summary>
        internal static void LogMessage(string message, bool toSplunk, Dictionary<string, object> dictionary, [CallerMemberName]string method = "")
        {
            message = string.Format(CultureInfo.InvariantCulture, "FUNCTION: {0} MESSAGE: {1}", method, message);
            if (toSplunk)
            {
                if (dictionary != null)
                {
                    StaticLogHelper<AppVCommonLogSource>.Logger.ToSplunk().WithProperties(dictionary).TraceMsg(message);
                }
                else
                {
                    StaticLogHelper<AppVCommonLogSource>.Logger.ToSplunk().TraceMsg(message);
                }
            }
            else
            {
                StaticLogHelper<AppVCommonLogSource>.Logger.TraceMsg(message);
            }
            FileLogger.TraceMessage(message, Globals.ModuleName);
        }

        internal static void LogMessage(string message, bool toSplunk, [CallerMemberName]string method = "")
        {
            // Passes method on explicitly so the original caller's name is logged instead of this
            // overload's.
            LogMessage(message, toSplunk, null, method);
        }

        internal static void LogMessage(string message, [CallerMemberName]string method = "")
        {
            LogMessage(message, false, null, method);
        }

        /// <summary>
        /// Because method comes before dictionary, a caller that wants to attach properties has to
        /// pass method or name the dictionary argument.
        /// </summary>
        internal static void LogError(string message, Exception ex = null, [CallerMemberName]string method = "", Dictionary<string, object> dictionary = null)
        {
            message = string.Format(CultureInfo.InvariantCulture, "FUNCTION: {0} ERROR MESSAGE: {1}", method, message);
            if (ex != null)
            {
                // With an exception, the exception's message and stack trace follow the prefixed
                // text, each on its own line.
                message = string.Format(CultureInfo.InvariantCulture, "{0}\nEXCEPTION DETAILS:\n{1}\n{2}", message, ex.Message, ex.StackTrace);
            }
            if (dictionary != null)
            {
                StaticLogHelper<AppVCommonLogSource>.Logger.ToSplunk().WithProperties(dictionary).TraceErr(message);
            }
            else
            {
                StaticLogHelper<AppVCommonLogSource>.Logger.ToSplunk().TraceErr(message);
            }      
            FileLogger.TraceMessage(message, Globals.ModuleName);
        }
    }
}
