/*
 * Runs a trace capture session that writes size-limited ETL files and zips each finished file for
 * upload. OnStart checks authorization with the logger client, stops any leftover session of the
 * same name, starts capture, enables the configured trace providers and then watches the log
 * folder. Each time a new ETL file appears, OnNewEtlFile archives every older matching file and
 * notifies the logger client, under a lock that the watcher events and the final stop-time sweep
 * share. OnStop and Dispose run at most once: they dispose the capture first and then the watcher,
 * whose disposal does one last archive pass.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;
using Obrotro.Diagnostics.CdfCaptureService.Tracing;
using Obrotro.Diagnostics.LoggerService.Client;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.Diagnostics.CdfCaptureService
{
    /// <summary>
    /// CDF capture session that writes ETL files.
    /// </summary>
    internal sealed class EtlSession : ICaptureSession, IDisposable
    {
        private const string SessionName = "CdfCaptureService";

        private const string SourceFilePath = @"C:\tc\work\b04f2232c79479fb\Cloud\CdfCaptureService\Components\CdfCaptureService\EtlSession.cs";

        private readonly CdfCaptureService _cdfCaptureService;

        private CdfCapture _cdfCapture;
        private LoggerServiceClient _loggerServiceClient;

        private FileSystemWatcher _fileSystemWatcher;
        private Dictionary<string, TraceProviderInfo> _traceProviderInfosByName;

        /// <summary>
        /// Volatile so the unlocked first check in OnStop sees a value another thread set under the
        /// lock.
        /// </summary>
        private volatile bool _disposing;

        public EtlSession(CdfCaptureService cdfCaptureService)
        {
            _cdfCaptureService = cdfCaptureService;
        }

        /// <summary>
        /// Returns true if session cab be flushed
        /// </summary>
        public bool CanFlush { get { return _cdfCaptureService != null; } }

        /// <summary>
        /// Returns true if session cab be rotated
        /// </summary>
        public bool CanRotate { get { return _cdfCaptureService != null; } }
        public bool CanApplyConfig { get { return false; } }
        public bool CanStop { get { return false; } }

        /// <summary>
        ///  OnStart
        /// </summary>
        public void OnStart(Action action)
        {
            // The configured name keeps only its folder and base name, and its extension is forced
            // to ".etl"; the folder and base name also derive the zip pattern and the watcher
            // filter below.
            string BaseFilename = Path.ChangeExtension(ConfigurationManager.AppSettings["EtlSession.BaseFilename"] ?? @"C:\Logs\CDF\CdfCapture", ".etl");
            Log.Default.TraceInformation(new TC(46, "OnStart", SourceFilePath), "EtlSession.OnStart - BaseFilename = \"{0}\"", BaseFilename);

            string directory = Path.GetDirectoryName(BaseFilename);
            string filename = Path.GetFileNameWithoutExtension(BaseFilename);
            // The client is given the pattern base name plus "*.zip". The archives written by
            // OnNewEtlFile start with the base name plus "." and so match it.
            _loggerServiceClient = new LoggerServiceClient(directory, filename + "*.zip", Log.Default);
            string json = IsAuthorized();
            // A null authorization result has already stopped the service inside IsAuthorized, so
            // the session returns without starting capture or the watcher.
            if (json == null)
                return;

            // The JSON returned by authorization is saved beside the executing assembly as
            // "TraceProviders.new.json".
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "TraceProviders.new.json"), json);

            // A session with the same name may still be running from an earlier run. It is stopped
            // here, because starting a new session under that name could otherwise clash with it.
            using (CdfCapture cdfCaptureOld = CdfCapture.TryGetSession(SessionName))
            {
                // Stop CdfCapture session left running by the CdfCaptureService 
                if (cdfCaptureOld != null)
                {
                    cdfCaptureOld.Stop();
                }
            }

            // Missing or non-numeric settings fall back to 1 MB per file and a 600-second flush
            // interval.
            if (!Int32.TryParse(ConfigurationManager.AppSettings["EtlSession.SizeLimit"], out int SizeLimit))
            {
                SizeLimit = 1; // MB
            }

            if (!Int32.TryParse(ConfigurationManager.AppSettings["EtlSession.FlushInterval"], out int FlushInterval))
            {
                FlushInterval = 10 * 60; // Sec
            }

            Log.Default.TraceInformation(new TC(69, "OnStart", SourceFilePath), "EtlSession.OnStart - SizeLimit = {0}", SizeLimit);
            Log.Default.TraceInformation(new TC(70, "OnStart", SourceFilePath), "EtlSession.OnStart - FlushInterval = {0}", FlushInterval);

            _cdfCapture = CdfCapture.Start(SessionName, new CdfCaptureOptions
            {
                LogFileName = BaseFilename,
                FileMode = CdfCaptureFileMode.NewFile,
                MaximumFileSize = SizeLimit,
                FlushTimer = FlushInterval
            });

            // The current provider set is loaded before ApplyConfig. Because both sets are the
            // same here, ApplyConfig disables nothing and enables every provider.
            _traceProviderInfosByName = new TraceProvidersInfo().TraceProviderInfosByName;
            ApplyConfig();

            // The filter is the base name followed by "-*.etl", matching the numbered files that
            // the capture writes in NewFile mode.
            _fileSystemWatcher = new FileSystemWatcher(directory, filename + "-*.etl");
            // Files left from earlier runs are archived before events are wired up. Null means no
            // file is skipped.
            OnNewEtlFile(null);
            _fileSystemWatcher.Created += FileSystemWatcher_Created;
            _fileSystemWatcher.EnableRaisingEvents = true;
        }

        private void FileSystemWatcher_Created(object sender, FileSystemEventArgs e)
        {
            OnNewEtlFile(e?.FullPath);
        }

        private readonly object FsLock = new object();

        /// <summary>
        /// Archives every matching ETL file except newEtlFileName, which is the file the capture
        /// has just created and is still writing. The lock keeps watcher events and the stop-time
        /// sweep from working on the same files at once.
        /// </summary>
        private void OnNewEtlFile(string newEtlFileName)
        {
            lock (FsLock)
            {
                foreach (var fileName in Directory.GetFiles(_fileSystemWatcher.Path, _fileSystemWatcher.Filter, SearchOption.TopDirectoryOnly))
                {
                    if (fileName == newEtlFileName)
                        continue;

                    try
                    {
                        // FileShare.ReadWrite lets the file be opened even while the capture still
                        // holds it open for writing.
                        using (var fsZippedEtl = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 0x80, FileOptions.None))
                        {
                            // Files shorter than 1<<19 bytes (524,288) are deleted without
                            // archiving. A file of exactly that length is also deleted when the
                            // four bytes from offset 120 match the listed values.
                            fsZippedEtl.Position = 120;
                            // skip over small files (too small to have any meaningful bits)  
                            if (fsZippedEtl.Length < 1 << 19 || fsZippedEtl.Length <= 1 << 19 && fsZippedEtl.ReadByte() == 0x46 && fsZippedEtl.ReadByte() == 0x74 && fsZippedEtl.ReadByte() == 0x12 && fsZippedEtl.ReadByte() == 0xA0)
                            {
                                try
                                {
                                    fsZippedEtl.Close();
                                }
                                catch (Exception ex)
                                {
                                    Log.Default.TraceError(new TC(126, "OnNewEtlFile", SourceFilePath), "EtlSession.OnNewEtlFile - Error: {0}", ex);
                                    InMemoryTracing.Flush(2);
                                }

                                // The stream is closed before the pause and delete, because an
                                // open handle in this process could block File.Delete.
                                Thread.Sleep(500);

                                try
                                {
                                    // Delete the small Etl file
                                    File.Delete(fileName);
                                }
                                catch (Exception ex)
                                {
                                    Log.Default.TraceError(new TC(135, "OnNewEtlFile", SourceFilePath), "EtlSession.OnNewEtlFile - Error: {0}", ex);
                                    InMemoryTracing.Flush(2);
                                }

                                continue;
                            }
                        }

                        Thread.Sleep(500);

                        using (Log.Default.TraceEntryExit(new TC(145, "OnNewEtlFile", SourceFilePath), "EtlSession.OnNewEtlFile - EtlFileName=\"{0}\"", fileName))
                        {
                            FileInfo fileInfo = new FileInfo(fileName);
                            // For the filter "CdfCapture-*.etl", this strips "-*.etl" to get the
                            // prefix "CdfCapture.". The timestamp comes from the file's last write
                            // time and is formatted with the invariant culture.
                            string archivePrefix = _fileSystemWatcher.Filter.Substring(0, _fileSystemWatcher.Filter.Length - "-*.etl".Length) + ".";
                            string temporaryFileName = Path.Combine(Path.GetDirectoryName(fileName), archivePrefix + fileInfo.LastWriteTime.ToString("yyyy-MM-dd.HH.mm.ss", CultureInfo.InvariantCulture) + ".archiving");

                            string zipArchiveTemporaryFileName = Path.ChangeExtension(temporaryFileName, ".zip");
                            // A zip with a seconds-precision name may already exist from a file
                            // written in the same second. In that case milliseconds are added to
                            // the name, but the new name is not checked again.
                            if (File.Exists(zipArchiveTemporaryFileName))
                            {
                                Thread.Sleep(500);

                                // An archive with that name already exists, so use millisecond precision in the name
                                temporaryFileName = Path.Combine(Path.GetDirectoryName(fileName), archivePrefix + fileInfo.LastWriteTime.ToString("yyyy-MM-dd.HH.mm.ss.fff", CultureInfo.InvariantCulture) + ".archiving");
                                zipArchiveTemporaryFileName = Path.ChangeExtension(temporaryFileName, ".zip");
                            }

                            // Renaming to ".archiving" takes the file out of the watcher filter,
                            // so a later sweep will not pick it up again while it is being zipped.
                            File.Move(fileName, temporaryFileName);

                            // pause to allow the file to be more solidly flushed    
                            Thread.Sleep(1000);

                            using (ZipArchive zipArchive = ZipFile.Open(zipArchiveTemporaryFileName, ZipArchiveMode.Create))
                            {
                                // The zip entry keeps the archive's own base name but uses the
                                // ".etl" extension.
                                zipArchive.CreateEntryFromFile(temporaryFileName, Path.ChangeExtension(Path.GetFileName(temporaryFileName), ".etl"), CompressionLevel.Optimal);
                            }

                            // The renamed source is deleted only after the zip is written. If
                            // zipping fails, the ".archiving" file stays behind and the error is
                            // logged.
                            File.Delete(temporaryFileName);
                        }
                    }
                    catch (Exception e)
                    {
                        // Logging failures are swallowed so that one bad file cannot stop the loop
                        // over the rest.
                        try
                        {
                            Log.Default.TraceError(new TC(183, "OnNewEtlFile", SourceFilePath), "EtlSession.OnNewEtlFile - Error: {0}", e);
                            InMemoryTracing.Flush(2);
                        }
                        catch
                        {
                        }
                    }
                }

                try
                {
                    // The upload notice is sent once per sweep, after all files are processed. A
                    // false result stops the whole service.
                    if (!_loggerServiceClient.NotifyNewFileForUpload())
                    {
                        _cdfCaptureService.Stop();
                    }
                }
                catch (Exception e)
                {
                    try
                    {
                        Log.Default.TraceError(new TC(206, "OnNewEtlFile", SourceFilePath), "EtlSession.OnNewEtlFile - Error: {0}", e);
                        InMemoryTracing.Flush(2);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Despite the name, this returns the provider JSON from the logger client, or null after
        /// stopping the service.
        /// </summary>
        private string IsAuthorized()
        {
            string json = _loggerServiceClient.IsAuthorized();
            if (json == null)
            {
                _cdfCaptureService.Stop();
                return null;
            }
            return json;
        }

        public void Flush()
        {
            _cdfCapture.Flush();
        }

        public void Rotate()
        {
            _cdfCapture.Flush();
        }

        /// <summary>
        /// ApplyConfig
        /// </summary>
        public void ApplyConfig()
        {
            // Reloads providers and compares them by name with the previous set. Providers whose
            // names are gone are disabled; every provider in the new set is enabled again with its
            // current class and level, including ones already running.
            var traceProviderInfosByName = new TraceProvidersInfo().TraceProviderInfosByName;

            // Disable removed trace providers
            foreach (KeyValuePair<string, TraceProviderInfo> kvp in _traceProviderInfosByName)
            {
                if (!traceProviderInfosByName.ContainsKey(kvp.Key))
                {
                    _cdfCapture.DisableModule(kvp.Value.Guid);
                }
            }

            // Enable added trace providers
            foreach (TraceProviderInfo traceProviderInfo in traceProviderInfosByName.Values)
            {
                _cdfCapture.EnableModule((int)traceProviderInfo.Class, traceProviderInfo.Level, traceProviderInfo.Guid);
            }

            _traceProviderInfosByName = traceProviderInfosByName;
        }

        public void Stop()
        {
            // nothing to do
        }

        public void OnStop()
        {
            // Double-checked under the lock, so concurrent Stop and Dispose calls tear down only
            // once.
            if (!_disposing)
            { 
                lock (Lock)
                {
                    if (!_disposing)
                    {
                        _disposing = true;

                        // Capture is disposed before the watcher, so the current ETL file is
                        // closed by the time the final sweep archives it.
                        DisposeCdfCapture();
                        DisposeFileSystemWatcher();
                    }
                }
            }
        }

        /// <summary>
        /// Exceptions from OnStop are logged and not rethrown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                OnStop();
            }
            catch (Exception e)
            {
                try
                {
                    Log.Default.TraceError(new TC(311, "Dispose", SourceFilePath), "EtlSession.Dispose - Error: {0}", e);
                    InMemoryTracing.Flush(2);
                }
                catch
                {
                }
            }
        }

        private void DisposeCdfCapture()
        {
            // Capture._cdfCapture could be null if the EtlSession was constructed but OnStart was never called
            if (_cdfCapture != null)
            {
                // Exchange hands the instance to exactly one caller, even if another thread
                // reaches this point at the same time.
                Interlocked.Exchange(ref _cdfCapture, null)?.Dispose();
            }
        }

        private void DisposeFileSystemWatcher()
        {
            // Capture._fileSystemWatcher could be null if the EtlSession was constructed but OnStart was never called
            if (_fileSystemWatcher != null)
            {
                // Force a final flush
                OnNewEtlFile(null);

                FileSystemWatcher fileSystemWatcher = Interlocked.Exchange(ref _fileSystemWatcher, null);
                if (fileSystemWatcher != null)
                {
                    // Events are turned off and the handler is removed before disposal, so no late
                    // Created event runs against a disposed watcher.
                    fileSystemWatcher.EnableRaisingEvents = false;
                    fileSystemWatcher.Created -= FileSystemWatcher_Created;
                    fileSystemWatcher.Dispose();
                }
            }
        }

        void ICaptureSession.CountErrors(ICdfTraceRecord cdfTraceRecord)
        {
        }

        private static object Lock { get { return SessionName; } }
    }
}
