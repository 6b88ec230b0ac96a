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
    /// to "{base}.{yyyy-MM-dd.HH.mm.ss.fff}{ext}" (a TimestampedFiles provider just starts a new such
    /// file) and only the newest TrailCount finished files stay.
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

        /// <summary>The file being written: BaseFilePathName, or for a provider with TimestampedFiles its own "{base}.{time}{ext}".</summary>
        public string FilePathName { get; protected set; }

        public string BaseFilePathName { get; private set; }

        public string FolderPath
        {
            get { return Path.GetDirectoryName(Path.GetFullPath(BaseFilePathName)); }
        }

        public string BaseFileNameWithoutExtension
        {
            get { return Path.GetFileNameWithoutExtension(BaseFilePathName); }
        }

        public string FileExtension
        {
            get { return Path.GetExtension(BaseFilePathName); }
        }

        /// <summary>
        /// Each file is written under its own "{base}.{yyyy-MM-dd.HH.mm.ss.fff}{ext}" name from the
        /// start, so archiving it needs no rename.
        /// </summary>
        protected virtual bool TimestampedFiles
        {
            get { return false; }
        }

        public bool AppendMode { get; private set; }

        public bool ProcessSafe { get; private set; }

        public int SizeLimit { get; private set; }

        public int TrailCount { get; set; }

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
            provider.BaseFilePathName = baseFileName ?? setting("BaseFilename")
                ?? Path.Combine(Path.GetTempPath(), name + provider.DefaultFileExtension);
            provider.AppendMode = appendMode ?? ParseBool(setting("AppendMode"), true);
            provider.SizeLimit = sizeLimit ?? ParseInt(setting("SizeLimit"));
            provider.TrailCount = trailCount ?? ParseInt(setting("TrailCount"));
            provider.ProcessSafe = processSafe ?? ParseBool(setting("processSafe"), true);
            provider.FilePathName = provider.TimestampedFiles ? provider.NewTimestampedFilePathName() : provider.BaseFilePathName;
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
            if (TimestampedFiles)
            {
                OnArchiveFile();
                FilePathName = NewTimestampedFilePathName();
            }
            else
            {
                File.Move(FilePathName, NewTimestampedFilePathName());
            }
            DeleteOldTrail();
        }

        private string NewTimestampedFilePathName()
        {
            return Path.Combine(FolderPath, BaseFileNameWithoutExtension + "." + DateTime.Now.ToString("yyyy-MM-dd.HH.mm.ss.fff", CultureInfo.InvariantCulture) + FileExtension);
        }

        /// <summary>The finished files of the trail (the one being written excepted), newest first.</summary>
        protected virtual string[] GetTrailFiles()
        {
            return Directory.GetFiles(FolderPath, BaseFileNameWithoutExtension + ".????-??-??.??.??.*" + FileExtension)
                .Where(f => !String.Equals(Path.GetFullPath(f), Path.GetFullPath(FilePathName), StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(f => f, StringComparer.Ordinal).ToArray();
        }

        private void DeleteOldTrail()
        {
            if (TrailCount > 0)
            {
                foreach (var old in GetTrailFiles().Skip(TrailCount))
                {
                    File.Delete(old);
                }
            }
        }

        /// <summary>Called with the file closed, before the provider moves on to a new file.</summary>
        protected virtual void OnArchiveFile()
        {
        }

        /// <summary>
        /// Closes the file and runs action, which may copy or move it; when action returns true the
        /// same file is reopened, else the file is archived and a new one is started.
        /// </summary>
        public void CloseAndReopen(Func<bool> action)
        {
            lock (SyncRoot)
            {
                CloseWriter();
                if (!action())
                {
                    if (TimestampedFiles)
                    {
                        OnArchiveFile();
                        FilePathName = NewTimestampedFilePathName();
                    }
                    DeleteOldTrail();
                }
            }
        }

        /// <summary>
        /// Lowers TrailCount when the trail of files of trailFileSize bytes (SizeLimit when 0) would
        /// not fit in the free space of the drive together with the files kept now; true if lowered.
        /// </summary>
        public bool CheckAvailableFreeSpace(long trailFileSize)
        {
            var fileSize = trailFileSize > 0 ? trailFileSize : SizeLimit;
            if (TrailCount <= 0 || fileSize <= 0) return false;
            lock (SyncRoot)
            {
                Directory.CreateDirectory(FolderPath);
                var available = new DriveInfo(Path.GetPathRoot(FolderPath)).AvailableFreeSpace
                    + GetTrailFiles().Sum(f => new FileInfo(f).Length);
                var fitting = (int)Math.Max(1, Math.Min(Int32.MaxValue, available / fileSize));
                if (fitting >= TrailCount) return false;
                TrailCount = fitting;
                return true;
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

        /// <summary>A CSV file trail (SizeLimit or TrailCount set) writes each file under its own time.</summary>
        protected override bool TimestampedFiles
        {
            get { return SizeLimit > 0 || TrailCount > 0; }
        }

        /// <summary>Extension of the archives made from finished files (such as ".zip"); they count in the trail.</summary>
        public string ArchiveExtension { get; set; }

        /// <summary>Raised with the finished file closed (FilePathName) before a new file is started.</summary>
        public event EventHandler ArchiveFile;

        protected override void OnArchiveFile()
        {
            ArchiveFile?.Invoke(this, EventArgs.Empty);
        }

        protected override string[] GetTrailFiles()
        {
            var files = base.GetTrailFiles();
            if (String.IsNullOrEmpty(ArchiveExtension)) return files;
            return files.Concat(Directory.GetFiles(FolderPath, BaseFileNameWithoutExtension + ".????-??-??.??.??.*" + ArchiveExtension))
                .Distinct(StringComparer.OrdinalIgnoreCase).OrderByDescending(f => Path.GetFileName(f), StringComparer.Ordinal).ToArray();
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
