using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace Obrotro.Diagnostics.Tracing
{
    public enum CdfCaptureFileMode
    {
        /// <summary>A new numbered file "{name}-{n}{ext}" whenever the file reaches MaximumFileSize.</summary>
        NewFile,
    }

    public class CdfCaptureOptions
    {
        public ICdfCaptureTraceRecordHandler TraceRecordHandler { get; set; }

        /// <summary>With no TraceRecordHandler, the session writes its records (as CSV lines) to files of this name.</summary>
        public string LogFileName { get; set; }

        public CdfCaptureFileMode FileMode { get; set; }

        /// <summary>In MB.</summary>
        public int MaximumFileSize { get; set; }

        /// <summary>Seconds between flushes of the file.</summary>
        public int FlushTimer { get; set; }
    }

    /// <summary>
    /// A named capture session in this process: each record written by a module whose Guid the
    /// session enabled, for a class in the enabled mask and a level at or below the enabled level,
    /// is handed to the session's TraceRecordHandler as it is written, whatever the module's own
    /// level. Only one session of a name runs at a time.
    /// </summary>
    public sealed class CdfCapture : IDisposable
    {
        private static readonly object s_lock = new object();
        private static readonly Dictionary<string, CdfCapture> s_sessions = new Dictionary<string, CdfCapture>(StringComparer.OrdinalIgnoreCase);
        private static CdfCapture[] s_running = new CdfCapture[0];

        private Dictionary<Guid, KeyValuePair<int, int>> _modules = new Dictionary<Guid, KeyValuePair<int, int>>();

        private LogFileSession _logFile;
        private System.Threading.Timer _flushTimer;

        private CdfCapture(string sessionName, CdfCaptureOptions options)
        {
            SessionName = sessionName;
            TraceRecordHandler = options?.TraceRecordHandler;
            if (TraceRecordHandler == null && !String.IsNullOrEmpty(options?.LogFileName))
            {
                TraceRecordHandler = _logFile = new LogFileSession(sessionName, options.LogFileName, options.MaximumFileSize);
            }
            SetFlushInterval(options?.FlushTimer ?? 0);
        }

        public string SessionName { get; }

        /// <summary>Seconds between flushes; 0 or less flushes only on request.</summary>
        public int FlushInterval { get; private set; }

        private void SetFlushInterval(int seconds)
        {
            FlushInterval = seconds;
            _flushTimer?.Dispose();
            _flushTimer = seconds > 0 ? new System.Threading.Timer(_ => Flush(), null, seconds * 1000L, seconds * 1000L) : null;
        }

        public static void SetFlushInterval(string sessionName, int seconds)
        {
            TryGetSession(sessionName)?.SetFlushInterval(seconds);
        }

        public ICdfCaptureTraceRecordHandler TraceRecordHandler { get; set; }

        /// <exception cref="InvalidOperationException">A session of this name is running.</exception>
        public static CdfCapture Start(string sessionName, CdfCaptureOptions options)
        {
            lock (s_lock)
            {
                if (s_sessions.ContainsKey(sessionName))
                {
                    throw new InvalidOperationException("Capture session \"" + sessionName + "\" is already running.");
                }
                var capture = new CdfCapture(sessionName, options);
                s_sessions.Add(sessionName, capture);
                s_running = s_sessions.Values.ToArray();
                return capture;
            }
        }

        /// <summary>The running session of this name, or null.</summary>
        public static CdfCapture TryGetSession(string sessionName)
        {
            lock (s_lock)
            {
                CdfCapture capture;
                return s_sessions.TryGetValue(sessionName, out capture) ? capture : null;
            }
        }

        /// <summary>Enables the modules for every class at Verbose.</summary>
        public void EnableModules(IEnumerable<string> moduleGuids)
        {
            foreach (var moduleGuid in moduleGuids)
            {
                EnableModule((int)CdfClass.MaxClass, (int)System.Diagnostics.TraceLevel.Verbose, new Guid(moduleGuid));
            }
        }

        public void EnableModule(int classMask, int level, Guid moduleGuid)
        {
            lock (s_lock)
            {
                var modules = new Dictionary<Guid, KeyValuePair<int, int>>(_modules);
                modules[moduleGuid] = new KeyValuePair<int, int>(classMask, level);
                _modules = modules;
            }
        }

        public void DisableModule(Guid moduleGuid)
        {
            lock (s_lock)
            {
                var modules = new Dictionary<Guid, KeyValuePair<int, int>>(_modules);
                modules.Remove(moduleGuid);
                _modules = modules;
            }
        }

        /// <summary>Records reach the handler as they are written; only a session's own file has buffered lines.</summary>
        public void Flush()
        {
            _logFile?.Flush();
        }

        public static void Flush(string sessionName)
        {
            TryGetSession(sessionName)?.Flush();
        }

        public void Stop()
        {
            lock (s_lock)
            {
                CdfCapture capture;
                if (s_sessions.TryGetValue(SessionName, out capture) && capture == this)
                {
                    s_sessions.Remove(SessionName);
                    s_running = s_sessions.Values.ToArray();
                }
            }
            _flushTimer?.Dispose();
            _flushTimer = null;
            _logFile?.Dispose();
        }

        public void Dispose()
        {
            Stop();
        }

        private bool Accepts(Guid moduleGuid, CdfClass cdfClass, int level)
        {
            KeyValuePair<int, int> enabled;
            return _modules.TryGetValue(moduleGuid, out enabled) && (enabled.Key & (int)cdfClass) != 0 && level <= enabled.Value;
        }

        public static bool IsEnabled(Guid moduleGuid, CdfClass cdfClass, int level)
        {
            foreach (var capture in s_running)
            {
                if (capture.Accepts(moduleGuid, cdfClass, level)) return true;
            }
            return false;
        }

        internal static void Dispatch(Guid moduleGuid, ICdfTraceRecord record)
        {
            foreach (var capture in s_running)
            {
                var handler = capture.TraceRecordHandler;
                if (handler != null && capture.Accepts(moduleGuid, record.Class, record.Level))
                {
                    try
                    {
                        handler.OnHandleRecord(record);
                    }
                    catch (Exception)
                    {
                        // A failing handler must not fail the code that traces.
                    }
                }
            }
        }

        /// <summary>Writes a session's records to "{name}-{n}{ext}", starting the next n when a file reaches the size.</summary>
        private sealed class LogFileSession : ICdfCaptureTraceRecordHandler, IDisposable
        {
            private readonly object _lock = new object();
            private readonly string _sessionName;
            private readonly string _logFileName;
            private readonly long _maximumBytes;
            private CsvProvider _file;
            private int _index;

            public LogFileSession(string sessionName, string logFileName, int maximumFileSizeMB)
            {
                _sessionName = sessionName;
                _logFileName = logFileName;
                _maximumBytes = maximumFileSizeMB * 1024L * 1024L;
            }

            public void OnHandleRecord(ICdfTraceRecord traceRecord)
            {
                lock (_lock)
                {
                    if (_file == null || (_maximumBytes > 0 && File.Exists(_file.FilePathName) && new FileInfo(_file.FilePathName).Length >= _maximumBytes))
                    {
                        _file?.Dispose();
                        string fileName;
                        do
                        {
                            fileName = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(_logFileName)),
                                Path.GetFileNameWithoutExtension(_logFileName) + "-" + (++_index) + Path.GetExtension(_logFileName));
                        }
                        while (File.Exists(fileName));
                        _file = CsvProvider.Create(_sessionName, fileName, appendMode: false, sizeLimit: 0, trailCount: 0, processSafe: false);
                    }
                    _file.WriteRecord(traceRecord);
                }
            }

            public void Flush()
            {
                lock (_lock)
                {
                    _file?.Flush();
                }
            }

            public void Dispose()
            {
                lock (_lock)
                {
                    _file?.Dispose();
                    _file = null;
                }
            }
        }

        /// <summary>Module name to Guid string, as TraceModuleInstaller registered them.</summary>
        public static Dictionary<string, string> GetAllTraceModulesFromRegistry()
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            using (var key = Registry.LocalMachine.OpenSubKey(TraceModuleInstaller.ModulesKey))
            {
                if (key != null)
                {
                    foreach (var name in key.GetValueNames())
                    {
                        result[name] = key.GetValue(name) as string;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reads one CSV line into fields (quoted fields may hold commas, doubled quotes and line
        /// breaks); returns the number of fields read, 0 at the end of the reader.
        /// </summary>
        public static int ParseCsvLine(TextReader reader, string[] fields, StringBuilder sb)
        {
            int count = 0;
            int c = reader.Read();
            if (c < 0) return 0;
            bool quoted = false;
            sb.Clear();
            for (; ; c = reader.Read())
            {
                if (c < 0 || (!quoted && (c == ',' || c == '\n' || c == '\r')))
                {
                    if (count < fields.Length) fields[count] = sb.ToString();
                    count++;
                    sb.Clear();
                    if (c != ',')
                    {
                        if (c == '\r' && reader.Peek() == '\n') reader.Read();
                        return count;
                    }
                }
                else if (c == '"')
                {
                    if (quoted && reader.Peek() == '"')
                    {
                        sb.Append('"');
                        reader.Read();
                    }
                    else
                    {
                        quoted = !quoted;
                    }
                }
                else
                {
                    sb.Append((char)c);
                }
            }
        }
    }
}
