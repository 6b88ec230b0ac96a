/*
 * Forwards trace messages to the always-on logging calls of one shared Trace, but only while a
 * flag read from application configuration is set. InitAoCdfLog must run first: until it does, the
 * flag stays false and every AoTrace* call does nothing. Each of the five methods passes the
 * message and arguments unchanged to its matching AOLogAlwaysOn* method.
 */
using Obrotro.Diagnostics;
using System.ComponentModel;

namespace Obrotro.Cds.CdsUtilities
{
    [RunInstaller(true)]
    [TracingModule("BrokerAgentAoTracing", "5DA5931D-D5B9-40D3-8CE8-3CC720338BE3", "5DA5931D-D5B9-40D3-8CE8-3CC720338BE3")]
    public class AoTracing : TraceModule
    {
        public static Trace Trace = new Trace(typeof(AoTracing));
        static bool _mLogToAot;

        public static void InitAoCdfLog()
        {
            // Only the exact string "1" turns logging on; a missing setting (null), "0" or "true"
            // leaves it off, and calling this again re-reads the setting.
            _mLogToAot = System.Configuration.ConfigurationManager.AppSettings["LogToAot"] == "1" ? true : false;
        }

        public static void AoTraceError(string traceMessage, params object[] args)
        {
            if (_mLogToAot)
            {
                AoTracing.Trace.AOLogAlwaysOnError(traceMessage, args);
            }
        }

        public static void AoTraceFailure(string traceMessage, params object[] args)
        {
            if (_mLogToAot)
            {
                AoTracing.Trace.AOLogAlwaysOnFailure(traceMessage, args);
            }
        }

        public static void AoTraceInfo(string traceMessage, params object[] args)
        {
            if (_mLogToAot)
            {
                AoTracing.Trace.AOLogAlwaysOnInfo(traceMessage, args);
            }
        }

        public static void AoTraceStartEnd(string traceMessage, params object[] args)
        {
            if (_mLogToAot)
            {
                AoTracing.Trace.AOLogAlwaysOnStartEnd(traceMessage, args);
            }
        }

        public static void AoTraceWarning(string traceMessage, params object[] args)
        {
            if (_mLogToAot)
            {
                AoTracing.Trace.AOLogAlwaysOnWarning(traceMessage, args);
            }
        }
    }
}
