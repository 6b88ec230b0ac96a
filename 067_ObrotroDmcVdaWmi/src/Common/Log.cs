using System.Globalization;
using Obrotro.Diagnostics;

namespace Obrotro.Dmc.Vda.Common
{
    /// <summary>
    /// Trace front of the VDA WMI provider and its service host. Records go to the "DmcVdaWmi"
    /// trace module; a message given with arguments is formatted first.
    /// </summary>
    [TracingModule("DmcVdaWmi", null)]
    public static class Log
    {
        private static readonly Trace trace = new Trace(typeof(Log));

        public static void TraceMsg(string message)
        {
            trace.TraceMsg(message);
        }

        public static void TraceErr(string format, params object[] args)
        {
            trace.TraceErr(Format(format, args));
        }

        public static void TraceEntryExit(string format, params object[] args)
        {
            trace.TraceEntryExit(Format(format, args));
        }

        private static string Format(string format, object[] args)
        {
            return (args == null || args.Length == 0) ? format : string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }
}
