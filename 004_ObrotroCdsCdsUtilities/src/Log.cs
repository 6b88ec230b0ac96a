/*
 * Routes log messages from the static Log methods to a set of sinks picked from application
 * settings: the CDF recorder, the console, the debugger, a synchronous text file, an asynchronous
 * comma-separated file, or an external ILogSink. Init reads the configuration once and builds the
 * sink array. StartFileLogging, StopFileLogging and the FixedLogSink setter later replace entries
 * by copying the array under LockObject and publishing a new one, while Trace and IsEnabled read
 * the current array reference without locking. Every public overload ends in the private Trace,
 * which asks each sink whether it is enabled, formats the text at most once and passes it on. Both
 * file sinks use the size and idle-time rotation limits that Init reads.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Configuration;
using System.Runtime.InteropServices;
using Obrotro.Xaxd.DistributedTracing;
using Obrotro.Diagnostics;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Trace = Obrotro.Diagnostics.Trace;
using Obrotro.Cds.CdsUtilities.EventLogManagement;

namespace Obrotro.Cds.CdsUtilities
{
    /// <summary>
    /// Provides the manner and means of outputting log messages to the Obrotro Trace facility (CDF) 
    /// and/or to the console, the debugger or a file.
    /// </summary>
    /// <remarks>
    /// To use this facility, edit the configuration file to specify where log messages are written.</remarks>
    public static class Log
    {
        /// <summary>
        /// Wrapper around the external sink set through FixedLogSink; it stays null until the
        /// setter first runs.
        /// </summary>
        private static UnitTestLogSink m_FixedLogSink;
        /// <summary>
        /// The synchronous file sink that StartFileLogging and StopFileLogging replace or remove.
        /// The asynchronous file sink that Init can create is not kept here, so those two methods
        /// never touch it.
        /// </summary>
        private static FileLogSink m_FileLogSink;
        /// <summary>
        /// Module used by every overload that takes no LogSourceModule. Init also treats a null
        /// value as "configuration not yet read".
        /// </summary>
        private static LogSourceModule m_BaseSourceModule;
        /// <summary>
        /// Set from the LogLocation setting; when true, Trace puts the caller's file name and line
        /// number in front of each message.
        /// </summary>
        private static bool m_IncludeLocationInfo;
        /// <summary>
        /// Size limit for both file sinks, in bytes once Init has multiplied the configured
        /// kilobytes. Zero turns size-based rotation off.
        /// </summary>
        private static long m_KBytesToKeep;

        /// <summary>
        /// Enables an external logging interface
        /// </summary>
        public static ILogSink FixedLogSink
        {
            get { return m_FixedLogSink.Sink; }
            set
            {
                // Writers of m_TraceSinks take LockObject and never change the published array in
                // place. They build a new array, so a Trace call running on another thread keeps
                // iterating its own snapshot.
                lock (LockObject)
                {
                    var sinksList = m_TraceSinks.ToList();
                    // Takes out the wrapper installed by a previous set. On the first set the
                    // field is null, Remove finds nothing, and the list is unchanged.
                    sinksList.Remove(m_FixedLogSink);
                    m_FixedLogSink = new UnitTestLogSink { Sink = value };
                    sinksList.Add(m_FixedLogSink);
                    m_TraceSinks = sinksList.ToArray();
                }
            }
        }

        /// <summary>
        /// Reads the setting named by the prefix plus "Level". For example, the prefix "LogToFile"
        /// reads "LogToFileLevel", and a value of "3" becomes SeverityLevel 3. A setting that is
        /// missing or not numeric leaves the default of Verbose.
        /// </summary>
        private static Trace.SeverityLevel GetLogLevelFromConfig(string configPrefix)
        {
            var level = Obrotro.Diagnostics.Trace.SeverityLevel.Verbose;
            var levelString = ConfigurationManager.AppSettings[configPrefix + "Level"];

            // Parsed with the current culture, and the number is cast straight to the enum without
            // a range check, so any integer is accepted.
            if (int.TryParse(levelString, NumberStyles.Integer, CultureInfo.CurrentCulture, out var levelNumber))
            {
                level = (Trace.SeverityLevel)levelNumber;
            }
            return level;
        }

        /// <summary>
        /// Initialize logging using the settings in the configuration file. The configuration is only read on the first call. 
        /// To set up file logging after this, use the 
        /// <see cref="StartFileLogging(Trace.SeverityLevel, string, bool, IList{string})"/> method.
        /// </summary>
        /// <remarks>
        /// Note that you can call StartFileLogging at any time to set up new file logging, or StopFileLogging to stop it.
        /// </remarks>
        /// <param name="cdfTraceModule">The class to use to define the CDF trace module</param>
        /// <param name="baseModuleName">A name to use for the base module name for logging</param>
        public static void Init(Type cdfTraceModule, string baseModuleName)
        {
            // The whole configuration read and the sink swap happen under LockObject, so a
            // concurrent StartFileLogging cannot add its sink to an array that Init is about to
            // replace.
            lock (LockObject)
            {
                var sink = new List<LogSink>();
                // Captured before the try block. If configuration reading throws before
                // m_BaseSourceModule is set, the sinks built so far are still installed, and the
                // next Init call reads the configuration again.
                var readConfig = m_BaseSourceModule == null;
                if (m_BaseSourceModule == null)
                {
                    try
                    {
                        var overwriteLogFile = false;
                        var logToCdf = false;
                        var modulesToLog = new List<string>();
                        var configModulesToLog = ConfigurationManager.AppSettings["ModulesToLog"];
                        if (!String.IsNullOrEmpty(configModulesToLog))
                        {
                            // ModulesToLog is a comma-separated list of glob patterns with
                            // surrounding spaces trimmed. For example, " Net* , Db " becomes
                            // "Net*" and "Db". The same list is given to every console, debug and
                            // file sink.
                            modulesToLog.AddRange(configModulesToLog.Split(',').Select((p) => p.Trim()));
                        }
                        if ("1" == ConfigurationManager.AppSettings["LogToConsole"])
                        {
                            // Each text sink gets its own maximum level from "<name>Level". The
                            // CDF sink below has no level and relies only on the module having a
                            // CDF recorder.
                            sink.Add(new ConsoleLogSink(GetLogLevelFromConfig("LogToConsole"), modulesToLog));
                        }
                        if ("1" == ConfigurationManager.AppSettings["LogToDebug"])
                        {
                            sink.Add(new DebugLogSink(GetLogLevelFromConfig("LogToDebug"), modulesToLog));
                        }
                        if ("1" == ConfigurationManager.AppSettings["LogToCDF"])
                        {
                            // logToCdf decides further down whether the base module is built with
                            // the CDF trace module type.
                            sink.Add(new CdfLogSink());
                            logToCdf = true;
                        }
                        if ("1" == ConfigurationManager.AppSettings["OverwriteLogFile"])
                        {
                            overwriteLogFile = true;
                        }
                        string logFileName = ConfigurationManager.AppSettings["LogFileName"];
                        if (!String.IsNullOrEmpty(logFileName))
                        {
                            try
                            {
                                // If expansion throws, the unexpanded name is kept and still used
                                // for the file sink.
                                logFileName = Environment.ExpandEnvironmentVariables(logFileName);
                            }
                            catch (Exception ex)
                            {
                                Debug.WriteLine("Expanding environment variables in logFileName '{0}' failed:\n{1}", logFileName, ex);
                            }
                            Debug.WriteLine("Expanded logFileName is '{0}'", logFileName);
                            // LogToFileAsync chooses the queued writer, which writes
                            // comma-separated lines. Otherwise the synchronous sink is used, which
                            // writes one space-separated line per message and can later be
                            // replaced by StartFileLogging.
                            if ("1" == ConfigurationManager.AppSettings["LogToFileAsync"])
                            {
                                var asyncSink = new FileLogSinkAsync(GetLogLevelFromConfig("LogToFile"), logFileName, overwriteLogFile, modulesToLog);
                                sink.Add(asyncSink);
                            }
                            else
                            {
                                m_FileLogSink = new FileLogSink(GetLogLevelFromConfig("LogToFile"), logFileName, overwriteLogFile, modulesToLog);
                                sink.Add(m_FileLogSink);
                            }
                        }
                        // Fallback: when no other sink was configured, CDF logging is turned on
                        // unless LogToCDF is explicitly "0". A missing setting counts as not "0".
                        if (sink.Count == 0 && ConfigurationManager.AppSettings["LogToCDF"] != "0")
                        {
                            sink.Add(new CdfLogSink());
                            logToCdf = true;
                        }
                        m_IncludeLocationInfo = ConfigurationManager.AppSettings["LogLocation"] == "1";
                        // Only a module built with cdfTraceModule can give the CDF sink a
                        // recorder; without LogToCDF the base module has none.
                        m_BaseSourceModule = logToCdf ? new LogSourceModule(baseModuleName, cdfTraceModule) : new LogSourceModule(baseModuleName);
                        // HoursToKeep is the idle time, in whole hours, after which a file sink
                        // rotates its log on the next write. For example, 24 rotates when the last
                        // write was more than 24 hours ago. A missing or invalid value keeps
                        // TimeSpan.Zero, which turns this rotation off.
                        if (int.TryParse(ConfigurationManager.AppSettings["HoursToKeep"], out int hours))
                        {
                            m_HoursToKeep = TimeSpan.FromHours(hours);
                        }
                        // A failed parse stores 0, which turns size rotation off. For example, 512
                        // becomes 512 × 1024 = 524288 bytes after the next line.
                        long.TryParse(ConfigurationManager.AppSettings["KBytesToKeep"], out m_KBytesToKeep);
                        m_KBytesToKeep *= 1024;
                    }
                    catch (Exception e)
                    {
                        Debug.WriteLine("Exception thrown during init {0}", e);
                        // At this point m_TraceSinks still holds the earlier array, which is empty
                        // on a first call, so this error only reaches sinks installed before Init
                        // ran.
                        TraceErr("Exception thrown during init {0}", e);
                    }
                }
                // Init replaces the sink array only on a call that reads the configuration. Later
                // calls skip configuration because m_BaseSourceModule is already set, so they keep
                // the sinks already installed.
                if (readConfig)
                {
                    m_TraceSinks = sink.ToArray();
                }
            }
        }

        /// <summary>
        /// Outputs the specified message to the internal trace system.
        /// </summary>
        /// <param name="obj">A message to write, or an object whose ToString method can be called to get a message.</param>
        [Conditional("DEBUG")]
        public static void DebugMsg(object obj)
        {
            // Marked Conditional("DEBUG"), so in builds without DEBUG the compiler drops calls to
            // it entirely and their arguments are never evaluated.
            DebugMsg(m_BaseSourceModule, obj);
        }

        /// <summary>
        /// Outputs the specified message to the internal trace system.
        /// </summary>
        /// <param name="source">The source module to apply when determining whether to log the message or not.</param>
        /// <param name="obj">A message to write, or an object whose ToString method can be called to get a message.</param>
        [Conditional("DEBUG")]
        public static void DebugMsg(LogSourceModule source, object obj)
        {
            // A null object is logged as the text "null". The object is passed as a format
            // argument, so braces in its ToString output are not treated as format items.
            Trace(source, Obrotro.Diagnostics.Trace.Category.Information, Obrotro.Diagnostics.Trace.SeverityLevel.Error, "{0}", obj == null ? "null" : obj);
        }

        /// <summary>
        /// Writes an informational message
        /// </summary>
        [Conditional("DEBUG")]
        public static void DebugMsg(string traceMessage, params object[] args)
        {
            DebugMsg(m_BaseSourceModule, traceMessage, args);
        }

        /// <summary>
        /// Writes an informational message
        /// </summary>
        [Conditional("DEBUG")]
        public static void DebugMsg(LogSourceModule source, string traceMessage, params object[] args)
        {
            // Debug messages use the Information category at Error severity, so they pass any sink
            // whose maximum level is Error or higher.
            Trace(source, Obrotro.Diagnostics.Trace.Category.Information, Obrotro.Diagnostics.Trace.SeverityLevel.Error, traceMessage, args);
        }

        /// <summary>
        /// Trace entering or exiting a module, or writes an exception.
        /// </summary>
        public static void TraceEntryExit(string traceMessage, params object[] args)
        {
            TraceEntryExit(m_BaseSourceModule, traceMessage, args);
        }

        /// <summary>
        /// Trace entering or exiting a module, or writes an exception.
        /// </summary>
        public static void TraceEntryExit(int level, string traceMessage, params object[] args)
        {
            TraceEntryExit(m_BaseSourceModule, level, traceMessage, args);
        }

        /// <summary>
        /// Trace entering or exiting a module, or writes an exception.
        /// </summary>
        public static void TraceEntryExit(LogSourceModule source, int logLevel, string traceMessage, params object[] args)
        {
            // The int level is cast to SeverityLevel without a range check inside the private
            // Trace overload.
            Trace(source, Obrotro.Diagnostics.Trace.Category.CodeMarker, logLevel, traceMessage, args);
        }

        /// <summary>
        /// Traces entering or exiting a module, or writes an exception.
        /// </summary>
        public static void TraceEntryExit(LogSourceModule source, string traceMessage, params object[] args)
        {
            // Entry and exit markers default to Verbose, the level Init assumes when a Level
            // setting is missing.
            Trace(source, Obrotro.Diagnostics.Trace.Category.CodeMarker, Obrotro.Diagnostics.Trace.SeverityLevel.Verbose, traceMessage, args);
        }

        /// <summary>
        /// Traces information messages, such as 'Starting interface on port XXX'
        /// </summary>
        public static void TraceMsg(int logLevel, string traceMessage, params object[] args)
        {
            TraceMsg(m_BaseSourceModule, logLevel, traceMessage, args);
        }

        /// <summary>
        /// Traces information messages, such as 'Starting interface on port XXX'
        /// </summary>
        public static void TraceMsg(LogSourceModule source, int logLevel, string traceMessage, params object[] args)
        {
            // Same routing as TraceEntryExit, but in the Information category, which
            // UnitTestLogSink maps to its TraceMsg methods.
            Trace(source, Obrotro.Diagnostics.Trace.Category.Information, logLevel, traceMessage, args);
        }

        /// <summary>
        /// Traces information messages, such as 'Starting interface on port XXX'
        /// </summary>
        public static void TraceMsg(string traceMessage, params object[] args)
        {
            TraceMsg(m_BaseSourceModule, traceMessage, args);
        }

        /// <summary>
        /// Traces information messages, such as 'Starting interface on port XXX'
        /// </summary>
        public static void TraceMsg(LogSourceModule source, string traceMessage, params object[] args)
        {
            // Without an explicit level, information messages are sent at Error severity.
            Trace(source, Obrotro.Diagnostics.Trace.Category.Information, Obrotro.Diagnostics.Trace.SeverityLevel.Error, traceMessage, args);
        }

        /// <summary>
        /// Traces errors, such as 'The interface must be restarted'.
        /// </summary>
        public static void TraceErr(string traceMessage, params object[] args)
        {
            TraceErr(m_BaseSourceModule, traceMessage, args);
        }

        /// <summary>
        /// Traces errors, such as 'The interface must be restarted'.
        /// </summary>
        public static void TraceErr(LogSourceModule source, string traceMessage, params object[] args)
        {
            // Errors always use the Error category and Error severity.
            Trace(source, Obrotro.Diagnostics.Trace.Category.Error, Obrotro.Diagnostics.Trace.SeverityLevel.Error, traceMessage, args);
        }

        /// <summary>
        /// Tests whether the log will record a message for the specified module, category and severity.
        /// </summary>
        public static bool IsEnabled(LogSourceModule source, Trace.Category category, int level)
        {
            // Casts the int to SeverityLevel and asks the sinks as the enum overload does.
            return IsEnabled(source, category, (Trace.SeverityLevel)level);
        }

        /// <summary>
        /// Tests whether the log will record a message for the specified module, category and severity.
        /// </summary>
        public static bool IsEnabled(LogSourceModule source, Trace.Category category, Trace.SeverityLevel level)
        {
            // Reads the current array reference once, so the check uses one consistent set of
            // sinks even if another thread publishes a new array. With an empty array, Any returns
            // false.
            LogSink[] sinks = m_TraceSinks;
            return sinks.Any(sink => sink.Enabled(source, category, level));
        }

        /// <summary>
        /// Tests whether the log will record a message for the specified category and severity.
        /// </summary>
        public static bool IsEnabled(Trace.Category category, int level)
        {
            return IsEnabled(category, (Trace.SeverityLevel)level);
        }

        /// <summary>
        /// Tests whether the log will record a message for the specified category and severity.
        /// </summary>
        public static bool IsEnabled(Trace.Category category, Trace.SeverityLevel level)
        {
            LogSink[] sinks = m_TraceSinks;
            // Same as the overload above, but checks against the base module, which is null until
            // Init has run.
            return sinks.Any(sink => sink.Enabled(m_BaseSourceModule, category, level));
        }

        private static void Trace(LogSourceModule source, Trace.Category category, int level, string message, params object[] args)
        {
            Trace(source, category, (Trace.SeverityLevel)level, message, args);
        }

        /// <summary>
        /// Core dispatcher that every public overload reaches. It loops over a snapshot of the
        /// sinks, formats only when the first enabled sink is found, and sends that same string to
        /// every later enabled sink.
        /// </summary>
        private static void Trace(LogSourceModule source, Trace.Category category, Trace.SeverityLevel level, string message, params object[] args)
        {
            // Format the string only once but only if we need it.
            string sentMessage = null;

            // Local snapshot of the array: a concurrent StartFileLogging or StopFileLogging
            // publishes a new array and leaves this one untouched.
            var sinks = m_TraceSinks;
            foreach (var sink in sinks)
            {
                if (sink.Enabled(source, category, level))
                {
                    if (sentMessage == null)
                    {
                        try
                        {
                            // With location info on, the message always goes through AppendFormat,
                            // even with no arguments. Without it, a call with no arguments sends
                            // the message as given, so braces in it are not parsed.
                            if (m_IncludeLocationInfo)
                            {
                                var sb = new StringBuilder();
                                FormatLocationInfo(sb);
                                sb.AppendFormat(CultureInfo.InvariantCulture, message, args);
                                sentMessage = sb.ToString();
                            }
                            else if (args.Length == 0)
                            {
                                sentMessage = message;
                            }
                            else
                            {
                                sentMessage = string.Format(CultureInfo.InvariantCulture, message, args);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A bad format string or an argument whose ToString throws does not
                            // propagate. The sinks get this text, holding the raw format and the
                            // exception, in place of the message.
                            sentMessage = "Message format \"" + message + "\" failed:\n" + ex;
                        }
                    }

                    // Call each sink in a try/catch, as they may throw, and not all sinks would want others to get skipped.
                    try
                    {
                        // The same sentMessage string is passed to every enabled sink; each sink
                        // builds its own copy when it adds properties.
                        sink.Trace(source, category, level, sentMessage);
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.ToString());
                    }
                }
            }
        }

        private static void FormatLocationInfo(StringBuilder sb)
        {
            try
            {
                // Skips three frames above the StackTrace constructor call, so the reported frame
                // depends on how many Log methods the call went through. File and line details
                // exist only when debug symbols are available; otherwise the file name is empty
                // and nothing is added.
                StackFrame frame = new StackTrace(3, true).GetFrame(0);
                if (!String.IsNullOrEmpty(frame.GetFileName()))
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0, -30} ", Path.GetFileName(frame.GetFileName()));
                    if (frame.GetFileLineNumber() > 0)
                        sb.AppendFormat(CultureInfo.InvariantCulture, "L{0, -5} ", frame.GetFileLineNumber());
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading the stack frame is only written to the debugger, and
                // the message is still logged without location.
                Debug.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Starts file logging, or updates its settings.
        /// </summary>
        /// <param name="maxLogLevel">The maximum severity of messages to write to the file</param>
        /// <param name="logFileSpec">The name of the file to write to</param>
        /// <param name="overwriteLogFile">true to overwrite the file, false to continue writing to its end</param>
        /// <param name="modulesToLog">A list of modules (log categories) to record logs for</param>
        public static void StartFileLogging(Trace.SeverityLevel maxLogLevel, string logFileSpec, bool overwriteLogFile, IList<string> modulesToLog)
        {
            // Replaces the synchronous file sink as one step under LockObject, so other writers
            // never see two synchronous file sinks or a half-built array.
            lock (LockObject)
            {
                var sinksList = m_TraceSinks.ToList();
                if (m_FileLogSink != null)
                {
                    // The old sink is taken out of the list and its file is closed before the new
                    // sink opens one. This lets logFileSpec name the same file again.
                    sinksList.Remove(m_FileLogSink);
                    ((IDisposable)m_FileLogSink).Dispose();
                }
                // A FileLogSink whose file could not be opened is still installed. Its m_TheFile
                // stays null, so it accepts messages and writes nothing.
                m_FileLogSink = new FileLogSink(maxLogLevel, logFileSpec, overwriteLogFile, modulesToLog);
                sinksList.Add(m_FileLogSink);
                m_TraceSinks = sinksList.ToArray();
            }
        }

        /// <summary>
        /// Stops logging to file.
        /// </summary>
        public static void StopFileLogging()
        {
            // After this method, Trace calls made with an earlier snapshot can still reach the
            // disposed sink. Its writer has been disposed, so such a write may fail, and Trace
            // catches exceptions thrown by a sink.
            lock (LockObject)
            {
                if (m_FileLogSink != null)
                {
                    var sinksList = m_TraceSinks.ToList();
                    sinksList.Remove(m_FileLogSink);
                    ((IDisposable)m_FileLogSink).Dispose();
                    // m_FileLogSink keeps pointing to the disposed sink, so a later
                    // StopFileLogging disposes it again, and a later StartFileLogging disposes it
                    // again and removes nothing.
                    m_TraceSinks = sinksList.ToArray();
                }
            }
        }

        /// <summary>
        /// Published sink array. It starts empty, so logging before Init reaches no sink and
        /// IsEnabled returns false.
        /// </summary>
        private static LogSink[] m_TraceSinks = Array.Empty<LogSink>();
        private static readonly Object LockObject = new Object();
        /// <summary>
        /// Idle time after which a file sink rotates on its next write. Zero turns idle rotation
        /// off; Init sets it from HoursToKeep.
        /// </summary>
        private static TimeSpan m_HoursToKeep = TimeSpan.Zero;
        /// <summary>
        /// Static lock that all FileLogSink instances share, so writes and rotations of every
        /// synchronous file sink are serialized together.
        /// </summary>
        private static readonly Object m_FileLogLock = new Object();

        /// <summary>
        /// Contract for every sink: Enabled is a cheap check done before formatting, and Trace
        /// receives the final formatted text.
        /// </summary>
        private abstract class LogSink
        {
            public abstract bool Enabled(LogSourceModule source, Trace.Category category, Trace.SeverityLevel level);
            public abstract void Trace(LogSourceModule source, Trace.Category category, Trace.SeverityLevel level, string message);
        }

        /// <summary>
        /// Adapter that forwards every message to the external ILogSink set through FixedLogSink.
        /// It accepts all levels and categories.
        /// </summary>
        private class UnitTestLogSink : LogSink
        {
            internal ILogSink Sink { get; set; }

            public override bool Enabled(LogSourceModule source, Trace.Category category, Trace.SeverityLevel level)
            {
                return true;
            }

            public override void Trace(LogSourceModule source, Trace.Category category, Trace.SeverityLevel level, string message)
            {
                switch (category)
                {
                    // Maps category and level back onto the ILogSink overload matching the Log
                    // method that produced them. A Verbose code marker uses the overload without a
                    // level, and an Information message at Error uses TraceMsg without a level,
                    // because those are the defaults of the matching Log overloads.
                    case Obrotro.Diagnostics.Trace.Category.CodeMarker:
                        if (level == Obrotro.Diagnostics.Trace.SeverityLevel.Verbose) Sink.TraceEntryExit(message, source);
                        else Sink.TraceEntryExit(level, message, source);
                        break;

                    case Obrotro.Diagnostics.Trace.Category.Information:
                        if (level == Obrotro.Diagnostics.Trace.SeverityLevel.Error) Sink.TraceMsg(message, source);
                        else Sink.TraceMsg(level, message, source);
                        break;

                    case Obrotro.Diagnostics.Trace.Category.Error:
                        Sink.TraceErr(message, source);
                        break;

                    default:
                        // Any other category is forwarded as an information message that keeps its
                        // level.
                        Sink.TraceMsg(level, message, source);
                        break;
                }
            }
        }

        /// <summary>
        /// Writes to the source module's CDF recorder, so a module without a recorder is skipped,
        /// and so is the base module when Init did not enable CDF.
        /// </summary>
        private class CdfLogSink : LogSink
        {
            public override bool Enabled(LogSourceModule source, Trace.Category category, Trace.SeverityLevel level)
            {
                return source.CdfRecorder != null;
            }

            public override void Trace(LogSourceModule source, Trace.Category category, Trace.SeverityLevel level, string message)
            {
                var cdfRecorder = source.CdfRecorder;
                if (cdfRecorder != null)
                {
                    // If an Activity is current, its properties are added after a NUL separator as
                    // comma-separated quoted pairs. For example, "hi" with a = 1 and b = null
                    // becomes hi, NUL, then "a"="1","b". A null value adds only the quoted key.
                    var currentActivity = Activity.Current;
                    if (currentActivity != null)
                    {
                        var activityProps = new Dictionary<string, object>();
                        ActivityLoggingHelper.CollectActivityProperties(activityProps, currentActivity, true, false);
                        if (activityProps.Count > 0)
                        {
                            var sbMessage = new StringBuilder(message);
                            sbMessage.Append('\0');
                            var first = true;
                            foreach (var kvp in activityProps)
                            {
                                if (first) first = false;
                                else sbMessage.Append(',');
                                sbMessage.Append('"').Append(kvp.Key).Append('"');
                                if (kvp.Value != null)
                                {
                                    sbMessage.Append("=\"").Append(kvp.Value).Append('"');
                                }
                            }
                            // Only this local copy changes; other sinks get the message as Trace
                            // formatted it.
                            message = sbMessage.ToString();
                        }
                    }

                    cdfRecorder.LogTrace(category, level, message);
                }
            }
        }

        /// <summary>
        /// Base for the console, debug and file sinks: a message passes when its level is at most
        /// the sink's maximum and its module name matches the configured patterns.
        /// </summary>
        private abstract class SimpleLogSink : LogSink
        {
            private readonly Trace.SeverityLevel m_MaxLevel;
            /// <summary>
            /// Compiled, case-insensitive patterns built from the glob strings passed to the
            /// constructors.
            /// </summary>
            private static readonly IList<Regex> ModulesToLog = new List<Regex>();

            protected SimpleLogSink(Trace.SeverityLevel maxLevel, IEnumerable<string> modulesToLog)
            {
                m_MaxLevel = maxLevel;
                if (modulesToLog != null)
                {
                    foreach (var module in modulesToLog)
                    {
                        if (!string.IsNullOrEmpty(module))
                        {
                            // Translate a glob string into a regex. 
                            var searchString = module;
                            // Backslashes are escaped first; doing this later would double the
                            // backslashes that the dot escaping adds. The glob "Net.*" becomes the
                            // regex Net\..*? and "?" becomes any one character. The regex is not
                            // anchored, so "Db" also matches "MyDbLayer".
                            searchString = searchString.Replace("\\", "\\\\");
                            searchString = searchString.Replace(".", "\\.");
                            searchString = searchString.Replace("?", ".");
                            searchString = searchString.Replace("*", ".*?");
                            searchString = searchString.Replace(" ", "\\s");
                            ModulesToLog.Add(new Regex(searchString, RegexOptions.IgnoreCase | RegexOptions.Compiled));
                        }
                    }
                }
            }

            /// <summary>
            /// Returns true when any pattern matches the phrase anywhere in it; with no patterns,
            /// every phrase matches.
            /// </summary>
            private static bool IsMatch(string searchPhrase)
            {
                // An empty list means all modules
                if (ModulesToLog.Count == 0)
                    return true;

                return ModulesToLog.Select((regex) => regex.Match(searchPhrase)).Any((match) => match.Success);
            }

            /// <summary>
            /// Lower SeverityLevel values are stricter, so with maxLevel 3 the levels 0 to 3 pass
            /// and 4 and above are dropped.
            /// </summary>
            public override bool Enabled(LogSourceModule source, Trace.Category category, Trace.SeverityLevel level)
            {
                return ((ModulesToLog.Count == 0 || ModulesToLog.Any((mod) => IsMatch(source.ModuleName)))
                    && level <= m_MaxLevel);
            }
        }

        /// <summary>
        /// Writes each message to standard output as "Module:message".
        /// </summary>
        private class ConsoleLogSink : SimpleLogSink
        {
            public ConsoleLogSink(Trace.SeverityLevel maxLevel, IEnumerable<string> modulesToLog)
                : base(maxLevel, modulesToLog)
            {
            }

            public override void Trace(LogSourceModule source, Trace.Category category, Trace.SeverityLevel level, string message)
            {
                // Locks on the sink instance, so two threads sharing this sink write whole lines
                // one after another.
                lock (this)
                {
                    // Log.IsEnabled asks every installed sink, not only this one, before the line
                    // is written.
                    if (Log.IsEnabled(source, category, level))
                    {
                        Console.WriteLine(source.ModuleName + ":" + message);
                    }
                }
            }
        }

        /// <summary>
        /// Same as the console sink, but writes through Debug.WriteLine, which only has an effect
        /// when a debug trace listener is attached.
        /// </summary>
        private class DebugLogSink : SimpleLogSink
        {
            public DebugLogSink(Trace.SeverityLevel maxLevel, IEnumerable<string> modulesToLog)
                : base(maxLevel, modulesToLog)
            {
            }

            /// <summary>
            /// Locks on the sink instance, so two threads sharing this sink write whole lines one
            /// after another.
            /// </summary>
            public override void Trace(LogSourceModule source, Trace.Category category, Trace.SeverityLevel level, string message)
            {
                lock (this)
                {
                    if (Log.IsEnabled(source, category, level))
                    {
                        Debug.WriteLine(source.ModuleName + ":" + message);
                    }
                }
            }
        }

        /// <summary>
        /// Synchronous file sink: each Trace call formats, may rotate, writes and flushes one line
        /// while holding the shared file lock.
        /// </summary>
        private sealed class FileLogSink : SimpleLogSink, IDisposable
        {
            private StreamWriter m_TheFile;
            /// <summary>
            /// Captured once per type, so every line from this process shows the same id.
            /// </summary>
            private static readonly string ProcessId = Process.GetCurrentProcess().Id.ToString();
            /// <summary>
            /// UTC time of the last write, used for idle rotation. At open it takes the file's
            /// last-write time, so a file appended to after a long gap can rotate on the first
            /// message.
            /// </summary>
            private DateTime LastWrite = DateTime.MinValue;

            public FileLogSink(Trace.SeverityLevel maxLevel, string fileName, bool overwriteLogFile, IEnumerable<string> modulesToLog)
                : base(maxLevel, modulesToLog)
            {
                try
                {
                    // If the folder does not exist, no file is opened and m_TheFile stays null, so
                    // this sink writes nothing.
                    if (Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(fileName))))
                    {
                        if (!overwriteLogFile && File.Exists(fileName))
                        {
                            // Appending keeps earlier content and marks where this run starts with
                            // a banner line.
                            m_TheFile = File.AppendText(fileName);
                            m_TheFile.WriteLine("************************************* Start of new log ***********************************");
                            LastWrite = File.GetLastWriteTimeUtc(fileName);
                        }
                        else
                        {
                            // CreateText truncates an existing file, which is what
                            // OverwriteLogFile asks for.
                            m_TheFile = File.CreateText(fileName);
                            LastWrite = File.GetLastWriteTimeUtc(fileName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Open failures are reported only to the debugger; the sink stays installed
                    // with no file.
                    Debug.WriteLine("Trace log file open failed : {0}", ex);
                }
            }

            public override void Trace(LogSourceModule source, Trace.Category category, Trace.SeverityLevel level, string message)
            {
                // Activity properties are added after a comma as "key"="value" pairs, the same
                // quoting as the CDF sink but without the NUL separator.
                var currentActivity = Activity.Current;
                if (currentActivity != null)
                {
                    var activityProps = new Dictionary<string, object>();
                    ActivityLoggingHelper.CollectActivityProperties(activityProps, currentActivity, true, false);
                    if (activityProps.Count > 0)
                    {
                        var sbMessage = new StringBuilder(message);
                        sbMessage.Append(',');
                        var first = true;
                        foreach (var kvp in activityProps)
                        {
                            if (first) first = false;
                            else sbMessage.Append(',');
                            sbMessage.Append('"').Append(kvp.Key).Append('"');
                            if (kvp.Value != null)
                            {
                                sbMessage.Append("=\"").Append(kvp.Value).Append('"');
                            }
                        }
                        message = sbMessage.ToString();
                    }
                }
                // Rotation and writing happen under the shared lock, so no other thread can write
                // to the old writer while it is being closed and replaced.
                lock (m_FileLogLock)
                {
                    if (m_TheFile != null)
                    {
                        // The file name is read back from the open stream, so rotation always
                        // works on the file that is actually open.
                        string filename = (m_TheFile.BaseStream as FileStream)?.Name;

                        if (!String.IsNullOrEmpty(filename))
                        {
                            DateTime curTime = DateTime.UtcNow;

                            // Size is checked before writing, so the file can exceed the limit by
                            // one line. Only one kind of rotation runs per call; size wins when
                            // both apply.
                            if (m_KBytesToKeep > 0 && m_TheFile.BaseStream?.Length > m_KBytesToKeep)
                            {
                                RotateLog(filename, "bytes exceeded");
                            }
                            else if (m_HoursToKeep > TimeSpan.Zero &&
                                     LastWrite.Add(m_HoursToKeep) < curTime)
                            {
                                // Rotation on idle time compares UTC times. For example, with 24
                                // hours, a file last written 25 hours ago rotates before this line
                                // is written.
                                RotateLog(filename, "idle hours exceeded");
                            }
                            if (level == Obrotro.Diagnostics.Trace.SeverityLevel.Fatal)
                            {
                                // Only Fatal gets the marker; Error messages are written without
                                // it.
                                message = "***ERROR*** - " + message;
                            }
                            // Checked again because a failed rotation sets m_TheFile to null, and
                            // then the message is dropped.
                            if (m_TheFile != null)
                            {
                                // Line layout is local time with milliseconds, process id, OS
                                // thread id, then "Module:message". For example: 05/03/24
                                // 14:02:11.123 4120 7788: Net:started.
                                m_TheFile.WriteLine("{0} {1} {2}: {3}:{4}", DateTime.Now.ToString("dd/MM/yy HH:mm:ss.fff", CultureInfo.InvariantCulture), 
                                    ProcessId, NativeMethods.GetCurrentWin32ThreadId(), source.ModuleName, message);
                                LastWrite = curTime;
                                // Flushing after each line means the size check sees everything
                                // written and lines survive a crash, at the cost of one flush per
                                // message.
                                m_TheFile.Flush();
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Closes the writer, copies the current file to an "old" subfolder next to it
            /// (overwriting any earlier copy), then truncates the file and writes a continuation
            /// banner. If any step throws, m_TheFile becomes null and this sink stops writing.
            /// </summary>
            private void RotateLog(string logPath, string rotationMessage)
            {
                if (!String.IsNullOrEmpty(logPath))
                {
                    try
                    {
                        // Move the old log file to another directory and start a new one
                        string oldFilename = Path.GetDirectoryName(Path.GetFullPath(logPath)) + "\\old\\" + Path.GetFileName(logPath);
                        // CreateDirectory does nothing when the folder already exists.
                        Directory.CreateDirectory(Path.GetDirectoryName(oldFilename));

                        // The writer is closed before the copy so its buffered data reaches the
                        // file and the file is not held open during the copy.
                        m_TheFile.Close();
                        File.Copy(logPath, oldFilename, true);

                        // And restart the log file
                        m_TheFile = File.CreateText(logPath);
                        m_TheFile.WriteLine("************************************* Continuation of log (" + rotationMessage + ") ***********************************");
                    }
                    catch
                    {
                        m_TheFile = null;
                    }
                }
            }
            /// <summary>
            /// Explicit implementation, so callers such as StartFileLogging and StopFileLogging
            /// cast to IDisposable to close the file.
            /// </summary>
            void IDisposable.Dispose()
            {
                Dispose(true);
            }
            private bool m_Disposed;
            /// <summary>
            /// Disposes the writer only on the first call; later calls only set the flag again.
            /// </summary>
            private void Dispose(bool disposing)
            {
                if (!m_Disposed)
                {
                    if (disposing)
                    {
                        m_TheFile?.Dispose();
                    }
                }
                m_Disposed = true;
            }
        }

        /// <summary>
        /// Queued file sink: Trace only enqueues a message, and one background task formats it into
        /// a comma-separated line and writes it.
        /// </summary>
        private sealed class FileLogSinkAsync : SimpleLogSink, IDisposable
        {
            /// <summary>
            /// Unbounded channel with a single reader, so Trace never blocks and the writer task is
            /// the only consumer.
            /// </summary>
            private readonly Channel<AsyncLogMessage> _logMessages;
            private readonly Task _asyncWriterTask;
            /// <summary>
            /// A field holding any of these characters must be quoted to stay one CSV field.
            /// </summary>
            private static readonly char[] CsvUnsafeChars = new[] { ',', '"', '\r', '\n' };
            private static readonly string ProcessId = Process.GetCurrentProcess().Id.ToString();

            private sealed class AsyncLogMessage
            {
                public DateTime UtcLogTime { get; set; }
                public string Message { get; set; }
                public string ModuleName { get; set; }
                public int Win32ThreadId { get; set; }

                // Dictionary of properties
                public Dictionary<string, object> Properties { get; set; }

                // Trace level on which a given message should be traced
                public Trace.SeverityLevel Level { get; set; }

                // Trace level category under which to display a given message
                public Trace.Category Category { get; set; }
            }

            /// <summary>
            /// Appends the text unchanged when it holds no comma, quote or line break. Otherwise it
            /// wraps the text in quotes and doubles inner quotes. For example, a,b becomes "a,b"
            /// and say "x" becomes "say ""x""".
            /// </summary>
            private static StringBuilder AppendCsvSafeString(StringBuilder sb, string message)
            {
                if (message.IndexOfAny(CsvUnsafeChars) == -1)
                {
                    sb.Append(message);
                    return sb;
                }

                sb.Append('"');
                if (message.IndexOf('"') == -1)
                    sb.Append(message);
                else
                    sb.Append(message.Replace("\"", "\"\""));
                sb.Append('"');
                return sb;
            }

            public FileLogSinkAsync(Trace.SeverityLevel maxLevel, string fileName, bool overwriteLogFile, IEnumerable<string> modulesToLog)
                : base(maxLevel, modulesToLog)
            {
                // The channel exists even if the file cannot be opened, so Trace can still
                // enqueue. Without a writer task, though, nothing reads the queue.
                _logMessages = Channel.CreateUnbounded<AsyncLogMessage>(new UnboundedChannelOptions { SingleReader = true });
                try
                {
                    if (Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(fileName))))
                    {
                        // The writer task opens the file itself, so open errors happen on the task
                        // and are not caught by the catch below.
                        _asyncWriterTask = Task.Run(() => LogWriterAsync(overwriteLogFile, fileName));
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("Trace log file open failed : {0}", ex);
                }
            }

            /// <summary>
            /// Long-running consumer. It opens the file, then waits for messages, checks rotation
            /// once per wake-up, drains every queued message, updates LastWrite and flushes. It
            /// exits and disposes the writer only after the channel is completed and empty.
            /// </summary>
            private async Task LogWriterAsync(bool overwriteLogFile, string fileName)
            {
                var logBuffer = new StringBuilder(256);

                StreamWriter fileStreamWriter;
                DateTime LastWrite;
                if (!overwriteLogFile && File.Exists(fileName))
                {
                    fileStreamWriter = File.AppendText(fileName);
                    await fileStreamWriter.WriteLineAsync("************************************* Start of new log ***********************************").ConfigureAwait(false);
                    LastWrite = File.GetLastWriteTimeUtc(fileName);
                }
                else
                {
                    fileStreamWriter = File.CreateText(fileName);
                    LastWrite = File.GetLastWriteTimeUtc(fileName);
                }

                var logMessageReader = _logMessages.Reader;
                // WaitToReadAsync returns false only once Complete has been called and every
                // queued message has been read.
                while (await logMessageReader.WaitToReadAsync().ConfigureAwait(false))
                {
                    // Clean up the log file if necessary.
                    if (fileStreamWriter != null)
                    {
                        // Rotation is checked once per batch rather than per message, so one large
                        // batch can push the file well past the limit before the next check.
                        if (m_KBytesToKeep > 0 && fileStreamWriter.BaseStream?.Length > m_KBytesToKeep)
                        {
                            // A failed rotation returns null. From then on, messages are still
                            // taken from the queue but not written.
                            fileStreamWriter = RotateLog(fileName, fileStreamWriter, "bytes exceeded");
                        }
                        else if (m_HoursToKeep > TimeSpan.Zero && LastWrite.Add(m_HoursToKeep) < DateTime.UtcNow)
                        {
                            fileStreamWriter = RotateLog(fileName, fileStreamWriter, "idle hours exceeded");
                        }
                    }

                    // Dequeue all messages that were in the queue at the time we woke up and write them all out.
                    while (logMessageReader.TryRead(out var logMessage))
                    {
                        if (fileStreamWriter != null)
                        {
                            // Format the log message for output.
                            logBuffer.Clear();
                            // Column layout: -1, UTC time to five decimal places, thread id,
                            // process id, -1, module, an empty column, 0, an empty column, numeric
                            // level, category name, message, and an optional properties column.
                            logBuffer.Append("-1,");
                            logBuffer.Append(logMessage.UtcLogTime.ToString("yyyy/MM/dd HH:mm:ss.fffff", CultureInfo.InvariantCulture)).Append(',');
                            logBuffer.Append(logMessage.Win32ThreadId).Append(',');
                            logBuffer.Append(ProcessId).Append(',');
                            logBuffer.Append("-1,");
                            logBuffer.Append(logMessage.ModuleName).Append(',');
                            logBuffer.Append(",0,,");
                            logBuffer.Append((int)logMessage.Level).Append(',');
                            logBuffer.Append(logMessage.Category).Append(',');
                            // A NUL in the message is read as the split between text and an
                            // already-formatted property list, the layout CdfLogSink builds. In
                            // that case the Properties dictionary is ignored.
                            var propertyBreak = logMessage.Message.IndexOf('\0');
                            if (propertyBreak != -1)
                            {
                                var splits = logMessage.Message.Split('\0');
                                // First segment is the message, and we know that's not empty, so no need to check for null or empty message
                                AppendCsvSafeString(logBuffer, splits[0]);
                                logBuffer.Append(',');
                                // Next segment is the list of properties, if any.
                                AppendCsvSafeString(logBuffer, splits[1]);
                            }
                            else
                            {
                                AppendCsvSafeString(logBuffer, logMessage.Message);
                                // Properties go into one quoted column. Each key and value is
                                // CSV-escaped first, and then every quote inside the column is
                                // doubled again. For example, a = 1,2 becomes "a=""1,2""".
                                if (logMessage.Properties?.Count > 0)
                                {
                                    logBuffer.Append(",\"");
                                    var first = true;
                                    // Index just after the opening quote, so the Replace below
                                    // doubles only the quotes inside the column and leaves the
                                    // opening quote alone.
                                    var startQuoteReplaceIndex = logBuffer.Length;
                                    foreach (var prop in logMessage.Properties)
                                    {
                                        if (first) first = false;
                                        else logBuffer.Append(',');
                                        AppendCsvSafeString(logBuffer, prop.Key);
                                        if (prop.Value != null)
                                        {
                                            logBuffer.Append('=');
                                            AppendCsvSafeString(logBuffer, prop.Value.ToString());
                                        }
                                    }

                                    // Double-quote all double-quotes since we need to cover for them in the existing double quotes around the trace message
                                    // The start index is after the first quote in the set of them.
                                    logBuffer.Replace("\"", "\"\"", startQuoteReplaceIndex, logBuffer.Length - startQuoteReplaceIndex);
                                    logBuffer.Append('"');
                                }
                            }

                            var actualLogLine = logBuffer.ToString();

                            // Write the log message.
                            await fileStreamWriter.WriteLineAsync(actualLogLine).ConfigureAwait(false);
                        }
                    }
                    // Set after every batch, even an empty one, so idle rotation measures the time
                    // since the writer last woke.
                    LastWrite = DateTime.UtcNow;
                    if (fileStreamWriter != null)
                        await fileStreamWriter.FlushAsync().ConfigureAwait(false);
                }

                fileStreamWriter?.Dispose();
            }

            /// <summary>
            /// Runs on the caller's thread and does no file work. Time, OS thread id and Activity
            /// properties are captured here because the writer task runs later on another thread.
            /// </summary>
            public override void Trace(LogSourceModule source, Trace.Category category, Trace.SeverityLevel level, string message)
            {
                var currentActivity = Activity.Current;
                Dictionary<string, object> activityProps = null;
                if (currentActivity != null)
                {
                    activityProps = new Dictionary<string, object>();
                    ActivityLoggingHelper.CollectActivityProperties(activityProps, currentActivity, true, false);
                }
                var logMessage = new AsyncLogMessage
                {
                    UtcLogTime = ObrotroActivitySource.GetActivityUtcNow(),
                    Win32ThreadId = NativeMethods.GetCurrentWin32ThreadId(),
                    ModuleName = source.ModuleName,
                    Message = message,
                    Properties = activityProps,
                    Level = level,
                    Category = category
                };

                // Enqueue the log message on the channel
                _logMessages.Writer.TryWrite(logMessage);
            }

            /// <summary>
            /// Same rotation as the synchronous sink, but it returns the new writer instead of
            /// setting a field. It returns null when the path is empty or any step fails, and the
            /// caller then stops writing.
            /// </summary>
            private static StreamWriter RotateLog(string logPath, StreamWriter currentStreamWriter, string rotationMessage)
            {
                StreamWriter newStreamWriter = null;
                if (!string.IsNullOrEmpty(logPath))
                {
                    try
                    {
                        // Move the old log file to another directory and start a new one
                        var oldFilename = Path.Combine(Path.GetDirectoryName(logPath), "old", Path.GetFileName(logPath));
                        Directory.CreateDirectory(Path.GetDirectoryName(oldFilename));

                        currentStreamWriter.Close();
                        File.Copy(logPath, oldFilename, true);

                        //And restart the log file
                        newStreamWriter = File.CreateText(logPath);
                        newStreamWriter.WriteLine("************************************* Continuation of log (" + rotationMessage + ") ***********************************");
                    }
                    catch
                    {
                        newStreamWriter = null;
                    }
                }

                return newStreamWriter;
            }

            private bool m_Disposed;

            /// <summary>
            /// Completing the writer lets the task drain what is queued and close the file. The
            /// wait is capped at 10 seconds, so lines not written by then may be lost if the
            /// process exits.
            /// </summary>
            public void Dispose()
            {
                if (!m_Disposed)
                {
                    _logMessages.Writer.Complete();
                    _asyncWriterTask.Wait(TimeSpan.FromSeconds(10));
                    m_Disposed = true;
                }
            }
        }

        /// <summary>
        /// P/Invoke to Kernel32 GetCurrentThreadId, which returns the operating-system thread id
        /// rather than the managed thread id. This ties file lines to OS-level tools.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("Kernel32", EntryPoint = "GetCurrentThreadId", ExactSpelling = true)]
            public static extern int GetCurrentWin32ThreadId();
        }
    }
}
