/*
 * Writes trace text to a timestamped log file, dropping messages whose category ends in a digit
 * above the configured level, and rolls over to a new file once a size limit is reached. Each
 * write bumps a shared counter, and on every 512th write RotateLogFileIfNecessary checks the size
 * under a lock, opens a fresh file through CreateLog, keeps the replaced file open as the previous
 * pair and calls CleanupLogs. CleanupLogs either deletes the oldest plain logs beyond the
 * retention count, or, when an archive limit is set, has a background thread zip the matching
 * logs, rename the archive, delete the originals and trim old archives. If the log cannot be
 * opened, the writer stays null and every write is silently skipped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using JalvaRa.Utils;

namespace JalvaRa.Diagnostics
{
    /// <summary>
    /// File trace listener
    /// </summary>
    public class FileTraceListener : TraceListener
    {
        /// <summary>
        /// Used when WriteLine gets a null or empty category; its trailing digit gives it level 5.
        /// </summary>
        private const string DefaultCategory = "Trace5";

        /// <summary>
        /// Current stream and writer that all writes go to; both are replaced together during
        /// rotation.
        /// </summary>
        private FileStream _logFile;
        private StreamWriter _logFileWriter;

        /// <summary>
        /// Pair replaced by the latest rotation; it stays open until the next rotation or Dispose,
        /// so a write that read the old writer field just before the swap can still complete.
        /// </summary>
        private FileStream _logFilePrev;
        private StreamWriter _logFileWriterPrev;

        private string _logFileBaseName;
        /// <summary>
        /// Whole megabytes; 0 turns rotation off.
        /// </summary>
        private uint _maxLogFileSizeMB;
        /// <summary>
        /// Incremented with Interlocked by every counted write, so each write gets a distinct
        /// sequence number.
        /// </summary>
        private long _numberOfWrites;
        /// <summary>
        /// The size check runs only when the write number is a multiple of this, so a file can grow
        /// up to 511 writes past the limit before it rotates.
        /// </summary>
        private const long _numberOfWritesModuloCheck = 512;
        /// <summary>
        /// Entry gate for NeedForCompression: incremented on entry and decremented in finally, so
        /// only a caller that sees 1 launches a thread.
        /// </summary>
        private int _zipLauncherCounter;
        /// <summary>
        /// Same kind of gate for StartCompression, so at most one compression pass runs at a time.
        /// </summary>
        private int _zipRunnerCounter;
        private bool disposed;

        /// <summary>
        /// Highest level written; a message whose category ends in a larger digit is dropped.
        /// </summary>
        private uint _maxLevel = 9;
        /// <summary>
        /// Number of older plain logs kept next to the current one; a negative value turns deletion
        /// off in CleanupLogs.
        /// </summary>
        private int _maxNumOfLogsRetained = -1;
        /// <summary>
        /// Archive limit; a value above 0 enables compression. CleanupLogs sets it to 0 for good
        /// once too many plain logs pile up.
        /// </summary>
        private long _numberMaxCompressed = -1;
        /// <summary>
        /// Serializes rotation so that only one thread swaps the current file.
        /// </summary>
        private readonly object _rotateLogFileLock = new object();
        /// <summary>
        /// Once more plain log files than this exist, compression is switched off.
        /// </summary>
        private int _maxNumOfRunAwayLogs = 25;

        /// <summary>
        /// Diagnostics about the listener itself go to this shared default listener, never to the
        /// log file.
        /// </summary>
        private static DefaultTraceListener _defaultTraceListener = new DefaultTraceListener();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="path"></param>
        /// <param name="logFileBaseName"></param>
        /// <param name="level"></param>
        /// <param name="maxLogFileSizeMB"></param>
        /// <param name="maxNumOfLogsRetained"></param>
        public FileTraceListener(string path, string logFileBaseName, uint level, uint maxLogFileSizeMB,
            int maxNumOfLogsRetained)
            : this(path, logFileBaseName, level, maxLogFileSizeMB, maxNumOfLogsRetained, 0)
        {
        }

        /// <summary>
        /// The five-argument constructor passes 0 archives, which disables compression.
        /// overWriteExisting reuses the timestamped name even if a file exists, and FileMode.Create
        /// then truncates it.
        /// </summary>
        public FileTraceListener(string path, string logFileBaseName, uint level, uint maxLogFileSizeMB,
            int maxNumOfLogsRetained, int maxNumOfZipLogsRetained, bool overWriteExisting = false)
        {
            // A negative archive count is rejected before any field is set; it is logged to the
            // default listener and then thrown.
            if (maxNumOfZipLogsRetained < 0)
            {
                _defaultTraceListener.WriteLine("Exception: " +
                    MethodBase.GetCurrentMethod().Name + " " + "_maxNumOfLogsRetained is not assigned ");

                throw new ArgumentException("_maxNumOfLogsRetained is not assigned");
            }

            LogPath = path;
            _logFileBaseName = logFileBaseName;
            _maxLevel = level;
            _maxLogFileSizeMB = maxLogFileSizeMB;
            _maxNumOfLogsRetained = maxNumOfLogsRetained;
            _numberMaxCompressed = maxNumOfZipLogsRetained;
            _zipLauncherCounter = 0;
            _zipRunnerCounter = 0;

            // Opens the first file immediately; on failure both out fields stay null and the
            // listener writes nothing.
            CreateLog(logFileBaseName, out _logFile, out _logFileWriter, overWriteExisting);
        }

        /// <summary>
        /// Relative path name
        /// </summary>
        public string LogPath { get; private set; }

        /// <summary>
        /// Set by CreateLog from the base name: "sync.log" gives "sync_*.log" and "sync_*.zip". The
        /// current log matches its own pattern, so cleanup counts it too.
        /// </summary>
        public string FileSearchPattern { get; private set; }
        public string FileSearchZipPattern { get; private set; }

        /// <summary>
        /// Splits the extension off the name, settles LogPath if none was given, sets the search
        /// patterns and opens a new uniquely named file. Errors are logged and swallowed, leaving
        /// both out values null.
        /// </summary>
        private void CreateLog(string logFileBaseName, out FileStream logFile, out StreamWriter logFileWriter, bool overWriteExisting = false)
        {
            _defaultTraceListener.WriteLine("Entry: " +
                MethodBase.GetCurrentMethod().Name);

            string ext = ".log";
            string extZip = ".zip";
            logFile = null;
            logFileWriter = null;

            // Divide to extention and base name
            var index = logFileBaseName.LastIndexOf('.');
            // index > 0 keeps a name that only starts with a dot whole with ".log". "sync.txt"
            // gives "sync" and ".txt", while "sync" keeps ".log".
            if (index > 0)
            {
                ext = logFileBaseName.Substring(index);
                logFileBaseName = logFileBaseName.Substring(0, index);
            }

            // Runs only while LogPath is empty; once set, later rotations reuse the same
            // directory.
            if (string.IsNullOrEmpty(LogPath))
            {
                if (CommonUtils.IsMono)
                {
                    // On Mono the folder is built from the application-data folder with ".config"
                    // replaced by "Library/Logs", plus two subfolders.
                    LogPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).Replace(".config", "Library/Logs") + Path.DirectorySeparatorChar + "MeldaRix"
                        + Path.DirectorySeparatorChar + "SyncEngine";
                }
                else
                {
                    LogPath = Path.GetTempPath() + "\\MeldaRix";
                }

                if (!Directory.Exists(LogPath))
                {
                    try
                    {
                        Directory.CreateDirectory(LogPath);
                    }
                    catch
                    {
                        // If the folder cannot be created, the temp directory itself is used.
                        LogPath = Path.GetTempPath();
                    }
                }
            }

            // A trailing separator is appended so that CreateFileName can join the folder and the
            // file name directly.
            if (LogPath.EndsWith(Path.DirectorySeparatorChar.ToString(), false, CultureInfo.InvariantCulture) == false)
                LogPath = String.Format("{0}{1}", LogPath, Path.DirectorySeparatorChar);


            FileSearchPattern = logFileBaseName + "_*" + ext;
            FileSearchZipPattern = logFileBaseName + "_*" + extZip;

            try
            {
                var logFilePath = GetLogFilePath(logFileBaseName, ext, overWriteExisting);
                _defaultTraceListener.WriteLine("Trace: " +
                    MethodBase.GetCurrentMethod().Name + " " + "Log file name: " + logFilePath);

                // FileMode.Create creates or truncates the file, and FileShare.Read lets other
                // processes read the log while it is open.
                logFile = new FileStream(logFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);

                logFileWriter = new StreamWriter(logFile);
            }
            #pragma warning disable 168
            catch (Exception e)
            {
                _defaultTraceListener.WriteLine("Exception: " +
                    MethodBase.GetCurrentMethod().Name + " " + e.ToString());

                // The writer is still null if the FileStream constructor threw, so each object is
                // checked before it is disposed.
                if (logFileWriter != null)
                {
                    logFileWriter.Dispose();
                }

                if (logFile != null)
                {
                    logFile.Dispose();
                }

                logFile = null;
                logFileWriter = null;
            }
            #pragma warning restore 168

            _defaultTraceListener.WriteLine("Exit: " +
                MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Builds "LogPath + base_yyyy-MM-dd_HH-mm-ss + ext", for example
        /// "sync_yyyy-MM-dd_HH-mm-ss.log", or with instance 2, "sync_yyyy-MM-dd_HH-mm-ss(2).log".
        /// </summary>
        private string CreateFileName(string logFileBaseName, string ext, DateTime dateTime, int? instance = null)
        {
            var dateTimeFormat = "{0}{1}_{2:yyyy-MM-dd}_{2:HH-mm-ss}";
            if (instance != null)
            {
                // Argument 3 is the extension, so "({4})" is appended before the "{3}" that is
                // added afterwards, placing the counter ahead of the extension.
                dateTimeFormat += "({4})";
            }

            var logFile = string.Format(dateTimeFormat + "{3}", LogPath, logFileBaseName, dateTime, ext, instance);
            return logFile;
        }

        /// <summary>
        /// All candidates share one timestamp. If a file with that second's name exists, it tries
        /// (2), (3) and so on until a name is free. With overWriteExisting it returns the plain
        /// name right away.
        /// </summary>
        private string GetLogFilePath(string logFileBaseName, string ext, bool overWriteExisting)
        {
            var now = DateTime.Now;
            var logFile = CreateFileName(logFileBaseName, ext, now);

            var index = 2;
            while (!overWriteExisting && File.Exists(logFile))
            {
                logFile = CreateFileName(logFileBaseName, ext, now, index++);
            }

            return logFile;
        }

        private void RotateLogFileIfNecessary(long numberOfWrites)
        {
            // This cheap modulo test runs outside the lock, so 511 of every 512 writes never take
            // it.
            if ((numberOfWrites % _numberOfWritesModuloCheck) != 0)
            {
                return;
            }

            lock (this._rotateLogFileLock)
            {
                #pragma warning disable 168
                try
                {
                    if (_maxLogFileSizeMB > 0)
                    {
                        // The size is whole megabytes rounded down, so with a 5 MB limit a 4.9 MB
                        // file (counted as 4) is not rotated.
                        if (GetFileSizeInMB() >= _maxLogFileSizeMB)
                        {
                            _defaultTraceListener.WriteLine("Trace: " +
                                MethodBase.GetCurrentMethod().Name + " " + "Current log file name: " + _logFile.Name + " " +
                                "NumberOfWrites: " + numberOfWrites);

                            FileStream logFile = null;
                            StreamWriter logFileWriter = null;
                            // CreateLog stamps the new file with the current time, so its name
                            // differs from the file it replaces unless that file was created in
                            // the same second.
                            CreateLog(_logFileBaseName, out logFile, out logFileWriter);

                            // If the new file could not be opened, writing continues into the
                            // current file and rotation is tried again at the next check.
                            if (logFile != null && logFileWriter != null)
                            {
                                _defaultTraceListener.WriteLine("Trace: " +
                                    MethodBase.GetCurrentMethod().Name + " " + "New log file name: " + logFile.Name);

                                // The pair kept from the earlier rotation is closed only now, one
                                // rotation after it stopped receiving writes.
                                if (_logFileWriterPrev != null)
                                    _logFileWriterPrev.Dispose();

                                if (_logFilePrev != null)
                                    _logFilePrev.Dispose();

                                // The current pair is moved to the previous slots before the new
                                // pair is installed, so the old writer is never lost without being
                                // disposed.
                                Interlocked.Exchange(ref _logFilePrev, _logFile);
                                Interlocked.Exchange(ref _logFileWriterPrev, _logFileWriter);

                                Interlocked.Exchange(ref _logFile, logFile);
                                Interlocked.Exchange(ref _logFileWriter, logFileWriter);

                                // Runs after every successful rotation, while the lock is still
                                // held.
                                CleanupLogs();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    _defaultTraceListener.WriteLine("Exception: " +
                        MethodBase.GetCurrentMethod().Name + " " + e.ToString());
                }
                #pragma warning restore 168
            }
        }

        /// <summary>
        /// Chooses between compression and deletion. Once the plain-log count exceeds
        /// _maxNumOfRunAwayLogs, compression is disabled and only deletion applies.
        /// </summary>
        public void CleanupLogs()
        {
            _defaultTraceListener.WriteLine("Entry: " +
                MethodBase.GetCurrentMethod().Name);

            var dInfo = new DirectoryInfo(LogPath);
            if (Directory.Exists(LogPath) && dInfo.GetFiles(FileSearchPattern).Length > _maxNumOfRunAwayLogs)
            {
                _numberMaxCompressed = 0; // If we get this many log files for one path, there is some problem with compression
            }

            // NeedForCompression starts the work on another thread and returns.
            if (_numberMaxCompressed > 0) // NeedForCompression
            {
                NeedForCompression(); // Starts compression through a new thread
            }
            else if (_maxNumOfLogsRetained >= 0)
            {
                #pragma warning disable 168
                try
                {
                    var directory = new DirectoryInfo(LogPath);
                    var files = directory.GetFiles(FileSearchPattern);
                    // Sorted oldest first by creation time, so the current (newest) log sits at
                    // the end and is kept.
                    Array.Sort(files, (file1, file2) => file1.CreationTime.CompareTo(file2.CreationTime));

                    // Keeps the retention count plus one for the current file. With 3 retained and
                    // 6 matches, 6 - 4 = 2 of the oldest are deleted.
                    if (files.Length > (_maxNumOfLogsRetained + 1))
                    {
                        var count = files.Length - (_maxNumOfLogsRetained + 1);
                        for (int i = 0; i < count; i++)
                        {
                            files[i].Delete();
                        }
                    }
                }
                catch (Exception e)
                {
                    _defaultTraceListener.WriteLine("Exception: " +
                        MethodBase.GetCurrentMethod().Name + " " + e.ToString());
                }
                #pragma warning restore 168
            }

            _defaultTraceListener.WriteLine("Exit: " +
                MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Checks whether more plain logs exist than are retained and, if so, hands the file list
        /// found here to a new thread running StartCompression.
        /// </summary>
        public void NeedForCompression()
        {
            _defaultTraceListener.WriteLine("Entry: " +
                MethodBase.GetCurrentMethod().Name);

            // Only the caller that raised the counter from 0 to 1 proceeds; concurrent callers
            // skip the work and just decrement in finally.
            var counter = Interlocked.Increment(ref _zipLauncherCounter);
            #pragma warning disable 168
            try
            {
                if (counter == 1)
                {
                    if (Directory.Exists(LogPath))
                    {
                        var directory = new DirectoryInfo(LogPath);
                        var files = directory.GetFiles(FileSearchPattern);
                        if (files.Length > _maxNumOfLogsRetained)
                        {
                            // Launch another thread to start compression
                            try
                            {
                                // A background thread does not keep the process alive. The
                                // launcher gate is released as soon as the thread starts, which is
                                // why StartCompression has its own gate.
                                var thread = new Thread(() => StartCompression(files))
                                {
                                    IsBackground = true,
                                    Priority = ThreadPriority.BelowNormal
                                };
                                thread.Start();
                            }
                            catch (Exception e)
                            {
                                _defaultTraceListener.WriteLine("Exception: " +
                                    MethodBase.GetCurrentMethod().Name + " " + e.ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _defaultTraceListener.WriteLine("Exception: " +
                    MethodBase.GetCurrentMethod().Name + " " + e.ToString());
            }
            finally
            {
                Interlocked.Decrement(ref _zipLauncherCounter);

                _defaultTraceListener.WriteLine("Exit: " +
                    MethodBase.GetCurrentMethod().Name);
            }
            #pragma warning restore 168
        }

        /// <summary>
        /// Zips the given files under a temporary name, renames the archive to its final name,
        /// deletes the zipped originals, then trims archives down to the limit. Any failed step
        /// logs and returns early.
        /// </summary>
        public void StartCompression(FileInfo[] files)
        {
            // A run started while another is in progress finds a counter above 1 and does nothing
            // except decrement in finally.
            var counter = Interlocked.Increment(ref _zipRunnerCounter);
            #pragma warning disable 168
            try
            {
                if (counter == 1)
                {
                    var logFileName = FileSearchPattern;
                    // The prefix is the pattern up to its "_*" wildcard, for example
                    // "sync_*.log" gives "sync". A base name that itself contains an underscore is
                    // kept whole.
                    var index = FileSearchPattern.LastIndexOf("_*", StringComparison.Ordinal);
                    if (index > 0)
                    {
                        logFileName = FileSearchPattern.Substring(0, index);
                    }

                    List<FileInfo> filesToDelete;
                    try
                    {
                        var directory = new DirectoryInfo(LogPath);
                        // Temporary archives from earlier runs are removed, except the last entry
                        // returned.
                        var files2 = directory.GetFiles("Temp_" + logFileName + "*.zip");
                        for (var i = 0; i < files2.Length - 1; i++)
                        {
                            files2[i].Delete();
                        }
                    }
                    catch (Exception e)
                    {
                        _defaultTraceListener.WriteLine("Exception: It could not check for temporary zip files due to: \n" + 
                            MethodBase.GetCurrentMethod().Name + " " + e.ToString());
                    }

                    Array.Sort(files, (file1, file2) => file1.CreationTime.CompareTo(file2.CreationTime));

                    var now = string.Format("{0:yyyy-MM-dd}_{0:HH-mm-ss}", DateTime.Now);
                    // The archive is written as "Temp_..." and renamed only after zipping
                    // finishes. An interrupted run leaves a Temp_ file that does not match
                    // FileSearchZipPattern and is swept on the next run.
                    var zipTempFileName = string.Format("Temp_{0}_{1}.zip", logFileName, now);
                    
                    try
                    {
                        // zip all files
                        filesToDelete = ZipPackagingHelper.ZipCompressLogs(files, LogPath, zipTempFileName);
                    }
                    catch(Exception e)
                    {
                        _defaultTraceListener.WriteLine("Exception: " +
                            MethodBase.GetCurrentMethod().Name + " " + e.ToString());

                        return;
                    }
                    
                    try
                    {
                        // The final name matches FileSearchZipPattern, for example
                        // "sync_yyyy-MM-dd_HH-mm-ss.zip", so the trimming below counts it.
                        string zipFileName = logFileName + "_" + now + ".zip";

                        // rename the file
                        File.Move(Path.Combine(LogPath, zipTempFileName), Path.Combine(LogPath, zipFileName));

                        try
                        {
                            // delete zipped files
                            foreach (var file in filesToDelete)
                            {
                                // Originals are deleted only after the rename succeeded, so they
                                // are not lost if the archive stays under its temporary name.
                                file.Delete();
                            }
                        }
                        catch (Exception e)
                        {
                            _defaultTraceListener.WriteLine("Exception: " +
                                MethodBase.GetCurrentMethod().Name + " " + e.ToString());

                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        _defaultTraceListener.WriteLine("Exception: " +
                            MethodBase.GetCurrentMethod().Name + " " + e.ToString());

                        return;
                    }

                    try
                    {
                        // count of zip files is more then a limit
                        
                        var directory = new DirectoryInfo(LogPath);
                        var files2 = directory.GetFiles(FileSearchZipPattern);
                        // With a limit of 3 and 5 archives, the 2 oldest by creation time are
                        // deleted.
                        if (files2.Length > _numberMaxCompressed)
                        {
                            Array.Sort(files2, (file1, file2) => file1.CreationTime.CompareTo(file2.CreationTime));

                            // delete excessive zip files
                            try
                            {
                                var count = files2.Length - (int)_numberMaxCompressed;
                                for (int i = 0; i < count; i++)
                                {
                                    files2[i].Delete();
                                }
                            }
                            catch (Exception e)
                            {
                                _defaultTraceListener.WriteLine("Exception: " +
                                    MethodBase.GetCurrentMethod().Name + " " + e.ToString());
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        _defaultTraceListener.WriteLine("Exception: " +
                            MethodBase.GetCurrentMethod().Name + " " + e.ToString());
                    }
                }
            }
            finally
            {
                _defaultTraceListener.WriteLine("Exit: " +
                    MethodBase.GetCurrentMethod().Name);

                // Decremented in finally so that every early return still releases the gate.
                Interlocked.Decrement(ref _zipRunnerCounter);
            }
            #pragma warning restore 168
        }

        /// <summary>
        /// Determines whether writes are thread safe.
        /// </summary>
        /// <value></value>
        /// <returns>false</returns>
        public override bool IsThreadSafe
        {
            // Returning false asks System.Diagnostics callers to serialize their calls into this
            // listener.
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Stream writeline
        /// </summary>
        /// <param name="message"></param>
        public override void WriteLine(string message)
        {
            // "Trace" has no trailing digit, so it gets level 0 and always passes the level
            // filter.
            WriteLine(message, "Trace");
        }

        /// <summary>
        ///  Write a stream line
        /// </summary>
        /// <param name="message"></param>
        /// <param name="category"></param>
        public override void WriteLine(string message, string category)
        {
            try
            {
                if (_logFileWriter != null)
                {
                    if (null == category || 0 == category.Length)
                        category = DefaultCategory;

                    uint level = 0;
                    // The level is only the last character: "Trace5" gives 5, "Debug12" gives 2,
                    // and "Info" gives 0.
                    var lastCharOfCat = category[category.Length - 1];

                    if (char.IsDigit(lastCharOfCat))
                    {
                        level = (uint)(lastCharOfCat - '0');
                    }

                    if (level <= _maxLevel)
                    {
                        // The counter is bumped before the rotation check, so write numbers 512,
                        // 1024 and so on trigger a size check.
                        var numberOfWrites = Interlocked.Increment(ref _numberOfWrites);
                        RotateLogFileIfNecessary(numberOfWrites); 

                        // Thread id in hex padded to 4, local time with milliseconds, category
                        // right-aligned to 8, then the message. Thread 10 shows as "[   a]".
                        _logFileWriter.WriteLine("[{0,4:x}] {1,18} {2,8}: {3}",
                            Thread.CurrentThread.ManagedThreadId, DateTime.Now.ToString("MM/dd HH:mm:ss:fff"), category, message);
                        // Flushing after each line sends the writer's buffer to the file at once,
                        // so readers sharing the file and the size check see current content.
                        _logFileWriter.Flush();
                    }
                }
            }
            #pragma warning disable 168
            catch
            {
            }
            #pragma warning restore 168
        }

        /// <summary>
        /// Write stream
        /// </summary>
        /// <param name="message"></param>
        public override void Write(string message)
        {
            try
            {
                if (_logFileWriter != null)
                {
                    // No category here, so every call is counted and written without level
                    // filtering.
                    var numberOfWrites = Interlocked.Increment(ref _numberOfWrites);
                    RotateLogFileIfNecessary(numberOfWrites);
                    _logFileWriter.Write(message);
                    _logFileWriter.Flush();
                }
            }
            #pragma warning disable 168
            catch
            {
            }
            #pragma warning restore 168
        }

        /// <summary>
        ///  Write stream
        /// </summary>
        /// <param name="message"></param>
        /// <param name="category"></param>
        public override void Write(string message, string category)
        {
            try
            {
                if (_logFileWriter != null)
                {
                    uint level = 0;
                    // No default category is substituted here: a null or empty category throws,
                    // and the empty catch drops the message.
                    var lastCharOfCat = category[category.Length - 1];

                    if (char.IsDigit(lastCharOfCat))
                    {
                        level = (uint)(lastCharOfCat - '0');
                    }
                    if (level <= _maxLevel)
                    {
                        var numberOfWrites = Interlocked.Increment(ref _numberOfWrites);
                        RotateLogFileIfNecessary(numberOfWrites);
                        // Writes no timestamp or line break, only the category, a tab and the
                        // message.
                        _logFileWriter.Write(category + ":\t" + message);
                        _logFileWriter.Flush();
                    }
                }
            }
            #pragma warning disable 168
            catch
            {
            }
            #pragma warning restore 168
        }

        /// <summary>
        /// Gets the size of the file in mb.
        /// </summary>
        /// <returns></returns>
        public int GetFileSizeInMB()
        {
            // Integer division rounds down: 3,145,727 bytes gives 2.
            return (int)(_logFile.Length / (1024 * 1024));
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The disposed flag makes repeated calls no-ops. Both the current and the previous
            // pair are closed, each writer before its stream.
            base.Dispose(disposing);
            if (!disposed)
            {
                if (disposing)
                {
                    // Managed resources
                    if (_logFileWriter != null)
                        _logFileWriter.Dispose();
                    if (_logFile != null)
                        _logFile.Dispose();

                    if (_logFileWriterPrev != null)
                        _logFileWriterPrev.Dispose();
                    if (_logFilePrev != null)
                        _logFilePrev.Dispose();
                }

                disposed = true;
            }
        }

    }
}
