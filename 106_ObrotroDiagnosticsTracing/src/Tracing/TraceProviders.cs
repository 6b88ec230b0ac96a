using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Obrotro.Diagnostics.Tracing
{
    /// <summary>Where a module's records are written.</summary>
    public interface ITraceProvider : IDisposable
    {
        void WriteRecord(ICdfTraceRecord record);

        void Flush();
    }

    /// <summary>
    /// Writes records as text lines to a file. Settings "TraceProvider.{name}.BaseFilename",
    /// ".AppendMode", ".SizeLimit", ".TrailCount" and ".processSafe" fill what Create is not given.
    /// Process-safe mode opens and closes the file for each record; otherwise the file stays open
    /// and Flush writes out what is buffered. When the file reaches SizeLimit bytes it is renamed
    /// to "{base}.{yyyy-MM-dd.HH.mm.ss.fff}{ext}" and only the newest TrailCount renamed files stay.
    /// </summary>
    public class LogFileProvider : ITraceProvider
    {
        protected readonly object SyncRoot = new object();
        private StreamWriter _writer;
        private bool _started;

        public LogFileProvider(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public string FilePathName { get; private set; }

        public string BaseFilePathName
        {
            get { return FilePathName; }
        }

        public string FolderPath
        {
            get { return Path.GetDirectoryName(Path.GetFullPath(FilePathName)); }
        }

        public string BaseFileNameWithoutExtension
        {
            get { return Path.GetFileNameWithoutExtension(FilePathName); }
        }

        public string FileExtension
        {
            get { return Path.GetExtension(FilePathName); }
        }

        public bool AppendMode { get; private set; }

        public bool ProcessSafe { get; private set; }

        public int SizeLimit { get; private set; }

        public int TrailCount { get; private set; }

        protected virtual string DefaultFileExtension
        {
            get { return ".log"; }
        }

        public static LogFileProvider Create(string name, string baseFileName = null, bool? appendMode = null, int? sizeLimit = null,
            int? trailCount = null, bool? processSafe = null, Func<string, string, string> settingGetter = null)
        {
            return Create(() => new LogFileProvider(name), name, baseFileName, appendMode, sizeLimit, trailCount, processSafe, settingGetter);
        }

        public static T Create<T>(Func<T> factory, string name, string baseFileName, bool? appendMode, int? sizeLimit,
            int? trailCount, bool? processSafe, Func<string, string, string> settingGetter) where T : LogFileProvider
        {
            var getter = settingGetter ?? TraceProviderFactory.SettingGetter;
            Func<string, string> setting = key => getter(name, "TraceProvider." + name + "." + key);
            T provider = factory();
            provider.FilePathName = baseFileName ?? setting("BaseFilename")
                ?? Path.Combine(Path.GetTempPath(), name + provider.DefaultFileExtension);
            provider.AppendMode = appendMode ?? ParseBool(setting("AppendMode"), true);
            provider.SizeLimit = sizeLimit ?? ParseInt(setting("SizeLimit"));
            provider.TrailCount = trailCount ?? ParseInt(setting("TrailCount"));
            provider.ProcessSafe = processSafe ?? ParseBool(setting("processSafe"), true);
            return provider;
        }

        public void WriteRecord(ICdfTraceRecord record)
        {
            WriteFile(FormatRecord(record));
        }

        /// <summary>"time [pid:tid] module class: message {comment}" and a line end.</summary>
        protected virtual string FormatRecord(ICdfTraceRecord record)
        {
            return FormatText(record) + "\r\n";
        }

        internal static string FormatText(ICdfTraceRecord record)
        {
            var text = String.Format(CultureInfo.InvariantCulture, "{0:yyyy/MM/dd HH:mm:ss.fff} [{1}:{2}] {3} {4}: {5}",
                record.Time, record.ProcessId, record.ThreadId, record.ModuleName, record.Class, record.Message);
            return String.IsNullOrEmpty(record.Comment) ? text : text + " {" + record.Comment + "}";
        }

        protected void WriteFile(string text)
        {
            lock (SyncRoot)
            {
                if (!_started)
                {
                    Directory.CreateDirectory(FolderPath);
                    if (!AppendMode && File.Exists(FilePathName)) File.Delete(FilePathName);
                    _started = true;
                }
                if (SizeLimit > 0 && File.Exists(FilePathName) && new FileInfo(FilePathName).Length >= SizeLimit)
                {
                    Rotate();
                }
                if (ProcessSafe)
                {
                    using (var stream = new FileStream(FilePathName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                    using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
                    {
                        writer.Write(text);
                    }
                }
                else
                {
                    if (_writer == null)
                    {
                        _writer = new StreamWriter(new FileStream(FilePathName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete), new UTF8Encoding(false));
                    }
                    _writer.Write(text);
                }
            }
        }

        private void Rotate()
        {
            CloseWriter();
            var folder = FolderPath;
            var baseName = BaseFileNameWithoutExtension;
            var extension = FileExtension;
            File.Move(FilePathName, Path.Combine(folder, baseName + "." + DateTime.Now.ToString("yyyy-MM-dd.HH.mm.ss.fff", CultureInfo.InvariantCulture) + extension));
            if (TrailCount > 0)
            {
                foreach (var old in Directory.GetFiles(folder, baseName + ".????-??-??.??.??.*" + extension).OrderByDescending(f => f, StringComparer.Ordinal).Skip(TrailCount))
                {
                    File.Delete(old);
                }
            }
        }

        public void Flush()
        {
            lock (SyncRoot)
            {
                _writer?.Flush();
            }
        }

        public void Dispose()
        {
            lock (SyncRoot)
            {
                CloseWriter();
            }
        }

        private void CloseWriter()
        {
            _writer?.Dispose();
            _writer = null;
        }

        private static bool ParseBool(string value, bool defaultValue)
        {
            bool result;
            return Boolean.TryParse(value, out result) ? result : defaultValue;
        }

        private static int ParseInt(string value)
        {
            int result;
            return Int32.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
        }
    }

    /// <summary>
    /// Writes records as CSV lines that CdfCapture.ParseCsvLine reads back: TraceNumber, Cpu, Time,
    /// ThreadId, ProcessId, SessionId, ModuleName, File, Line, Method, Level, Class, Message (line
    /// breaks as U+0003), Comment. It also handles the records of a capture session.
    /// </summary>
    public class CsvProvider : LogFileProvider, ICdfCaptureTraceRecordHandler
    {
        public CsvProvider(string name)
            : base(name)
        {
        }

        protected override string DefaultFileExtension
        {
            get { return ".csv"; }
        }

        public static new CsvProvider Create(string name, string baseFileName = null, bool? appendMode = null, int? sizeLimit = null,
            int? trailCount = null, bool? processSafe = null, Func<string, string, string> settingGetter = null)
        {
            return Create(() => new CsvProvider(name), name, baseFileName, appendMode, sizeLimit, trailCount, processSafe, settingGetter);
        }

        public void OnHandleRecord(ICdfTraceRecord traceRecord)
        {
            WriteRecord(traceRecord);
        }

        protected override string FormatRecord(ICdfTraceRecord record)
        {
            var fields = new[]
            {
                record.TraceNumber.ToString(CultureInfo.InvariantCulture),
                record.Cpu.ToString(CultureInfo.InvariantCulture),
                record.Time.ToString("yyyy/MM/dd HH:mm:ss.fffff", CultureInfo.InvariantCulture),
                record.ThreadId.ToString(CultureInfo.InvariantCulture),
                record.ProcessId.ToString(CultureInfo.InvariantCulture),
                record.SessionId.ToString(CultureInfo.InvariantCulture),
                record.ModuleName,
                record.File,
                record.Line.ToString(CultureInfo.InvariantCulture),
                record.Method,
                record.Level.ToString(CultureInfo.InvariantCulture),
                record.Class.ToString(),
                (record.Message ?? String.Empty).Replace("\r\n", "\u0003").Replace('\n', '\u0003'),
                record.Comment,
            };
            return String.Join(",", fields.Select(Quote)) + "\r\n";
        }

        private static string Quote(string field)
        {
            if (String.IsNullOrEmpty(field)) return String.Empty;
            return field.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? field : "\"" + field.Replace("\"", "\"\"") + "\"";
        }
    }

    /// <summary>Writes records as text lines to the console.</summary>
    public class ConsoleProvider : ITraceProvider
    {
        public void WriteRecord(ICdfTraceRecord record)
        {
            Console.WriteLine(LogFileProvider.FormatText(record));
        }

        public void Flush()
        {
            Console.Out.Flush();
        }

        public void Dispose()
        {
        }
    }
}
