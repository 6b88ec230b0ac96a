/*
 * Runs a CSV trace capture session: it starts an ETW capture whose events pass through an
 * EtwTraceEventhandler into the CSV provider, and it manages that provider's files on flush,
 * rotate, stop and archive. OnStart reads the compression, error-count and upload settings and
 * builds the capture. It then runs the caller's action, and only after that wires the provider's
 * ArchiveFile event. Closed files get marker names (.archiving, !---FLUSH---!, !---ROTATE---!,
 * !---STOP---!, .(Errors=N)). A low-priority archiver thread zips .archiving files, and each zip
 * wakes an upload thread that sends .zip files to Azure Blob Storage and renames them to .U.zip.
 * Stop, OnStop and Dispose share one lock, and the capture, handler and events are taken out of
 * their fields with Interlocked.Exchange before disposal.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Azure.Storage.Blobs;
using Azure;
using Obrotro.Diagnostics.CdfCaptureService.Tracing;
using Obrotro.Diagnostics.CdfCaptureService.Utils;
using Obrotro.Diagnostics.Tracing;
using Obrotro.XenDesktop.Cloud.DataStore.Client;
using Microsoft.Diagnostics.Tracing;
using Microsoft.Win32;

namespace Obrotro.Diagnostics.CdfCaptureService
{
    // ReSharper disable once ClassNeverInstantiated.Global
    internal sealed class CsvSession : ICaptureSession, IDisposable
    {
        public const bool DefaultUseCcAgentLogger = true;

        /// <summary>
        /// Created with RegistryOptions.Volatile by UpdateSplunkStatus, so the registry does not
        /// keep it across a restart; OnStart and Dispose delete its counter value.
        /// </summary>
        private const string CdfCaptureServiceSplunkReg
            = @"SOFTWARE\Obrotro\CdfCaptureService\Splunk";
        private const string ConfigRefreshCountName
            = @"ConfigRefreshCount";
        private readonly CdfCaptureService _cdfCaptureService;
        /// <summary>
        /// Estimated size in bytes (13,000,000) of one zip archive, passed to
        /// CheckAvailableFreeSpace at startup when compression is on and again after a disk-full
        /// zip failure.
        /// </summary>
        private const long DefaultZipArchiveFileAverageSize = 13000000;
        private CsvProvider _csvProvider;
        /// <summary>
        /// When false, CountErrors adds nothing, so a file only carries an .(Errors=N) name if
        /// TryParseErrorCount found one in the current file name.
        /// </summary>
        private bool _decorateFilenamesWithErrorCount;
        private bool _uploadtostorageaccount;
        private EtwCapture _etwCapture;
        /// <summary>
        /// Last Splunk config revision applied; read and written only when the service's SiteId is
        /// 0, where ApplyConfig compares it with the registry value to skip rebuilding the capture.
        /// </summary>
        private long _splunkConfigRevision;
        private EtwTraceEventhandler _etwTraceEventHandler;
        private CompressionLevel _compressionLevel;
        /// <summary>
        /// Set by ArchiveFileWithCompression and StopArchiverThread to wake ArchiverThread; created
        /// signaled so the first pass runs at once.
        /// </summary>
        private AutoResetEvent _archiverEvent;
        /// <summary>
        /// Also serves as the run flag: ArchiverThread keeps looping, and pausing between files,
        /// only while this is non-null, and StopArchiverThread clears it before waking the thread.
        /// </summary>
        private Thread _archiverThread;
        /// <summary>
        /// Set by CreateZipFile after each zip and by StopAzureStorageUploadThread; created
        /// signaled for an initial upload pass.
        /// </summary>
        private AutoResetEvent _azureStorageUploadEvent;
        /// <summary>
        /// Run flag for the upload loops, cleared by StopAzureStorageUploadThread before it wakes
        /// the thread.
        /// </summary>
        private Thread _azureStorageUploadThread;
        /// <summary>
        /// Error records counted for the current file; GetFilePathNameWithErrorCount builds it into
        /// file names, and both ArchiveFile handlers reset it to 0.
        /// </summary>
        private int _errorCount;
        /// <summary>
        /// Serializes Stop, OnStop and Dispose so teardown steps do not run at the same time.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// All four turn false once _etwCapture is cleared by DisposeEtwCapture, which StopCapture,
        /// ApplyConfig and Dispose call; a failed rebuild in ApplyConfig also leaves them false.
        /// </summary>
        public bool CanFlush => _etwCapture != null;
        public bool CanRotate => _etwCapture != null;
        public bool CanApplyConfig => _etwCapture != null;
        public bool CanStop => _etwCapture != null;

        public CsvSession(CdfCaptureService cdfCaptureService)
        {
            _cdfCaptureService = cdfCaptureService;
        }

        public void OnStart(Action action)
        {
            // Clears a refresh counter left by an earlier run; a failure is only logged, so
            // startup goes on.
            try
            {
                RemoveSplunkStatus();
            }
            catch (Exception ex)
            {
                try {Log.Default.TraceError("CsvSession.OnStart - Error: {0}", ex);InMemoryTracing.Flush();}catch{}// ignored
            }

            // Get Compression Level
            Enum.TryParse<CompressionLevel>(ConfigurationManager.AppSettings["TraceProvider.Csv.CompressionLevel"], true, out _compressionLevel);

            // Log the compression type that was obtained
            Log.Default.TraceInformation("CsvSession.OnStart - TraceProvider.Csv.CompressionLevel = {0}", _compressionLevel);

            // Has to be set before ConfigEtwCapture, which hands it to the event handler, and
            // before the free-space and error-count steps that read its paths; the cast throws if
            // Log.Csv holds another provider type.
            _csvProvider = (CsvProvider)Log.Csv.TraceProvider;

            Log.Default.TraceInformation("CsvSession.OnStart - Csv BaseFileName = \"{0}\"", _csvProvider.BaseFilePathName);

            // Starts the ETW capture here, so events can reach the CSV file before either
            // ArchiveFile handler is attached below.
            ConfigEtwCapture();

            // Runs after the compression level is known, because that level picks the archive
            // extension and the size estimate.
            CheckAvailableFreeSpace();

            // Continues the count of a file reopened under an .(Errors=N) name instead of starting
            // again at 0.
            TryParseErrorCount();

            // Get DecorateFilenamesWithErrorCount
            if (!bool.TryParse(ConfigurationManager.AppSettings["TraceProvider.Csv.DecorateFilenamesWithErrorCount"], out _decorateFilenamesWithErrorCount))
            {
                // A missing or unparsable setting turns decoration off.
                _decorateFilenamesWithErrorCount = false;
            }

            Log.Default.TraceInformation("CsvSession.OnStart - DecorateFilenamesWithErrorCount = {0}", _decorateFilenamesWithErrorCount);

            // Get UploadToStorageAccount
            if (!bool.TryParse(ConfigurationManager.AppSettings["CsvSession.UploadToStorageAccount"], out _uploadtostorageaccount))
            {
                _uploadtostorageaccount = false;
            }

            Log.Default.TraceInformation("CsvSession.OnStart - UploadToStorageAccount = {0}", _uploadtostorageaccount);

            // Blocks in Log.WaitForCaptureToStart only when the capture includes the
            // CdfCaptureService module; otherwise the action runs straight away.
            if (_etwCapture.HasModuleName("CdfCaptureService"))
            {
                Log.WaitForCaptureToStart();
            }

            // The caller's action runs once the capture is up, but before either ArchiveFile
            // handler is subscribed and before the upload thread starts.
            action();


            // Redirect ArchiveFile event
            if (_compressionLevel != CompressionLevel.NoCompression)
            {
                // Also taken when the setting is missing or invalid: Enum.TryParse then leaves
                // default(CompressionLevel), which is Optimal, so compression is on unless
                // NoCompression is configured.
                _csvProvider.ArchiveFile += ArchiveFileWithCompression;
                StartArchiverThread();
            }
            else
            {
                // Uncompressed files stay where they are; this handler only renames them to carry
                // the error count.
                _csvProvider.ArchiveFile += ArchiveFile;
            }

            if (_uploadtostorageaccount)
            {
                // Started whatever the compression level, though the thread only looks for .zip
                // files.
                StartAzureStorageUploadThread();
            }

            // SiteId 0 turns on Splunk revision tracking; for any other site the cached revision
            // stays 0 and ApplyConfig always rebuilds the capture.
            if (_cdfCaptureService.SiteId == 0)
            {
                try
                {
                    // The third argument of Registry.GetValue is the default returned for an
                    // absent value, and it is not a long, so an absent value, like a missing key
                    // (null), leaves the revision unchanged.
                    if (Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Obrotro\XaXdCloudProxy",
                            "SplunkConfigRevision",
                            RegistryValueKind.QWord) is long val)
                    {
                        _splunkConfigRevision = val;
                        Log.Default.TraceVerbose(
                            "CsvSession.OnStart - Splunk config revision from registry is: {0}",
                            _splunkConfigRevision);
                    }

                    // Bumps the volatile refresh counter after Splunk setup; its return code is
                    // not used here.
                    UpdateSplunkStatus();
                }
                catch (Exception ex)
                {
                    try {Log.Default.TraceError("CsvSession.OnStart - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
                }
            }
        }

        private void ConfigEtwCapture()
        {
            using (Log.Default.TraceEntryExit("CsvSession.ConfigEtwCapture"))
            {
                // One settings snapshot feeds both the handler and the capture, so the two agree
                // on providers and filters.
                var info = new TraceProvidersInfo();

                // The handler writes into _csvProvider, so a rebuild in ApplyConfig keeps the same
                // CSV provider and file.
                _etwTraceEventHandler = new EtwTraceEventhandler(
                    _cdfCaptureService, _csvProvider,
                    info.CdfCaptureConfig, 
                    info.SplunkFiltersByName, 
                    info.SplunkEventFiltersByName);

                // DockerEtwEnabled is nullable; only an explicit true is passed on as true, and
                // null counts as false.
                _etwCapture = EtwCapture.Start(_etwTraceEventHandler,
                    info.TraceProviderInfosByName,
                    info.CdfCaptureConfig.DockerEtwEnabled == true);
            }
        }

        private void CheckAvailableFreeSpace()
        {
            // Roughly check to see there is enough space to make the estimated at least 1 archive average fits within a day:
            long trailFileSize;
            if (_compressionLevel != CompressionLevel.NoCompression)
            {
                // With compression on, the provider is told that archived files end in .zip.
                _csvProvider.ArchiveExtension = ".zip";
                trailFileSize = DefaultZipArchiveFileAverageSize;
            }
            else
                trailFileSize = 0;

            // A true result is logged as a lowered TrailCount; with compression off the estimate
            // passed is 0 bytes.
            if (_csvProvider.CheckAvailableFreeSpace(trailFileSize))
            {
                Log.Default.TraceWarning("CsvSession.OnStart - Lowered _csvProvider.TrailCount to: {0}", _csvProvider.TrailCount);
            }
        }

        public void CountErrors(ICdfTraceRecord cdfTraceRecord)
        {
            // With decoration off nothing is counted.
            if (!_decorateFilenamesWithErrorCount)
                return;

            // Only CdfClass.Error records count; every other class is ignored.
            switch (cdfTraceRecord.Class)
            {
                case CdfClass.Error:
                    _errorCount++;
                    break;
            }
        }

        public void Flush()
        {
            // Drains buffered events and allows 250 ms for them to reach the handler before Splunk
            // output is pushed and the file is snapshotted.
            _etwCapture.Flush();
            Thread.Sleep(250);
            _etwTraceEventHandler.FlushSplunk();
            // Removes earlier flush snapshots so only the one made below is left in the folder.
            DeleteFlushFile();

            // Kept so the finally block can put it back whatever happens during the swap.
            var sourceTraceHandler = _etwCapture.TraceEventHandler;
            string archivingFilePathName = null;

            try
            {
                // Silence any incoming events...
                _etwCapture.TraceEventHandler = new RecordHandlerWithLock(sourceTraceHandler);

                // Holding the wrapper's lock makes any event that arrives through
                // RecordHandlerWithLock wait until CloseAndReopen returns, so nothing is written
                // while the snapshot is taken.
                lock (_etwCapture.TraceEventHandler)
                {
                    if (_compressionLevel == CompressionLevel.NoCompression)
                    {
                        // The lambda copies the live file to a .!---FLUSH---! name and records
                        // that name for the wait below.
                        _csvProvider.CloseAndReopen
                        (
                            () =>
                            {
                                archivingFilePathName = FlushCloseAndReopenAction();

                                return true;
                            }
                        );
                    }
                    else
                    {
                        // Compressed mode writes the snapshot straight into a zip instead of a
                        // plain copy.
                        _csvProvider.CloseAndReopen
                        (
                            () =>
                            {
                                archivingFilePathName = FlushCloseAndReopenActionWithCompression();

                                return true;
                            }
                        );
                    }
                }
            }
            finally
            {
                // Restored even if the copy or zip throws, so events do not stay routed through
                // the lock wrapper.
                _etwCapture.TraceEventHandler = sourceTraceHandler;
            }

            // Null if CloseAndReopen never ran the lambda.
            if (archivingFilePathName != null)
            {
                string archiveFilePathName;
                // The snapshot name already ends in the provider extension or .zip, so the name
                // keeps its form; the wait then returns once no handle is open on it, or after
                // about 30 s.
                if (_compressionLevel == CompressionLevel.NoCompression)
                {
                    archiveFilePathName = Path.ChangeExtension(archivingFilePathName, _csvProvider.FileExtension);
                }
                else
                {
                    archiveFilePathName = Path.ChangeExtension(archivingFilePathName, ".zip");
                }

                // Wait for the file to finish:
                WaitForFileToBeUnlocked(archiveFilePathName);
            }
        }

        private void DeleteFlushFile()
        {
            var flushFilesPathName = _csvProvider.FolderPath;
            
            foreach (var flushFile in Directory.EnumerateFiles(flushFilesPathName,
                         $"{_csvProvider.BaseFileNameWithoutExtension}.????-??-??.??.??.*.!---FLUSH---!.*",
                         SearchOption.TopDirectoryOnly))
            {
                try
                {
                    File.Delete(flushFile);
                }
                catch
                {
                    // ignored
                }
            }
        }

        private string FlushCloseAndReopenAction()
        {
            var filePathName = _csvProvider.FilePathName;
            // With a .csv extension, trace.csv becomes trace.!---FLUSH---!.csv at 0 errors and
            // trace.(Errors=3).!---FLUSH---!.csv at 3, since ChangeExtension replaces only the
            // last extension.
            var rotateArchiving = Path.ChangeExtension(_errorCount == 0 ? filePathName : GetFilePathNameWithErrorCount(),
                ".!---FLUSH---!" + _csvProvider.FileExtension);

            // A copy rather than a move, so the live file keeps growing after the flush; an older
            // copy with the same name is overwritten.
            File.Copy(filePathName, rotateArchiving, true);
            return rotateArchiving;
        }

        private string FlushCloseAndReopenActionWithCompression()
        {
            string rotateArchivingZip;
            var filePathName = _csvProvider.FilePathName;
            var rotateArchiving = Path.ChangeExtension(_errorCount == 0 ? filePathName : GetFilePathNameWithErrorCount(),
                ".!---FLUSH---!" + _csvProvider.FileExtension);

            // e.g. trace.!---FLUSH---!.csv becomes trace.!---FLUSH---!.zip, while the entry inside
            // keeps the .csv name.
            rotateArchivingZip = Path.ChangeExtension(rotateArchiving, ".zip");

            // Zips the live file directly; the zip name is returned whatever CreateZipFile
            // reports.
            CreateZipFile(filePathName, rotateArchivingZip, Path.GetFileName(rotateArchiving));
            return rotateArchivingZip;
        }

        public void Rotate()
        {
            string archivingExtension;
            string archivingFileNameFormat;

            // Same drain sequence as Flush: capture flush, 250 ms pause, Splunk flush, old flush
            // snapshots removed.
            _etwCapture.Flush();
            Thread.Sleep(250);
            _etwTraceEventHandler.FlushSplunk();
            DeleteFlushFile();
            
            var sourceTraceHandler = _etwCapture.TraceEventHandler;
            string archivingFilePathName = null;

            try
            {
                // Silence any incoming events...
                _etwCapture.TraceEventHandler = new RecordHandlerWithLock(sourceTraceHandler);

                lock (_etwCapture.TraceEventHandler)
                {
                    // Rotation happens only when the sorting handler's flush returns more than 1;
                    // otherwise the file stays open as it is and nothing is awaited.
                    if (_etwTraceEventHandler.FlushSortingHandler() > 1)
                    {
                        if (_compressionLevel == CompressionLevel.NoCompression)
                        {
                            // e.g. trace.csv becomes trace.!---ROTATE---!.csv, and
                            // trace.001.!---ROTATE---!.csv if that name is taken.
                            archivingExtension = "!---ROTATE---!" + _csvProvider.FileExtension;
                            archivingFileNameFormat = "{0}{1:000}." + archivingExtension;
                        }
                        else
                        {
                            // Compressed mode gives the moved file the .archiving extension that
                            // ArchiverThread looks for.
                            archivingExtension = "!---ROTATE---!.archiving";
                            archivingFileNameFormat = "{0}{1:000}." + archivingExtension;
                        }

                        _csvProvider.CloseAndReopen
                        (
                            () =>
                            {
                                archivingFilePathName =
                                    RotateCloseAndReopenAction(archivingExtension, archivingFileNameFormat);

                                // Returns false to CloseAndReopen, where the Flush lambdas return
                                // true.
                                return false;
                            }
                        );
                    }
                }
            }
            finally
            {
                _etwCapture.TraceEventHandler = sourceTraceHandler;
            }

            if (archivingFilePathName != null)
            {
                string archiveFilePathName;
                // For an uncompressed rotate the moved file's name already ends in the provider
                // extension, so that name is awaited.
                if (_compressionLevel == CompressionLevel.NoCompression)
                {
                    archiveFilePathName = Path.ChangeExtension(archivingFilePathName, _csvProvider.FileExtension);
                }
                else
                {
                    // The .archiving name maps to the zip that ArchiverThread will write, so the
                    // wait covers compression too, up to about 30 s.
                    archiveFilePathName = Path.ChangeExtension(archivingFilePathName, ".zip");
                }

                // Wait for the file to finish:
                WaitForFileToBeUnlocked(archiveFilePathName);
            }
        }

        private void WaitForFileToBeUnlocked(string filePathName)
        {
            // Up to 30 tries one second apart, so the caller waits at most about 30 s plus the
            // open attempts.
            var attempts = 1;
            while (attempts <= 30)
            {
                try
                {
                    // The sleep comes before each try, so even a file that is already free costs
                    // one second.
                    Thread.Sleep(1000);

                    // An exclusive open succeeds only when no other handle is open on the file.
                    // Any failure, including a missing file, just leads to another try, for at
                    // most 30 tries, so an archive that is never written does not hang the command.
                    using (new FileStream(filePathName, FileMode.Open, FileAccess.Read, FileShare.None, 255, FileOptions.SequentialScan | FileOptions.WriteThrough))
                    {
                    }

                    break;
                }
                catch
                {
                    // ignored
                }

                ++attempts;
            }
        }

        private string RotateCloseAndReopenAction(string archivingExtension, string archivingFileNameFormat)
        {
            var filePathName = _csvProvider.FilePathName;
            // ChangeExtension with an empty string keeps the trailing period, so
            // trace.(Errors=2).csv becomes trace.(Errors=2). and the marker is appended straight
            // after it.
            var rotateFilePathName = Path.ChangeExtension(_errorCount == 0 ? filePathName : GetFilePathNameWithErrorCount(), @"");
            var rotateArchiving = rotateFilePathName + archivingExtension;
            var attempt = 1;

            while (true)
            {
                try
                {
                    // A move: afterwards nothing is left under FilePathName.
                    File.Move(filePathName, rotateArchiving);
                    break;
                }
                catch (IOException ex)
                {
                    // Only this one HResult leads to a retry under a numbered name; any other
                    // IOException, and any other exception, goes to the caller.
                    if (ex.HResult != -2147024713)
                        throw;

                    // Attempt 1 gives trace.001.!---ROTATE---!.csv, then 002 and so on; the 000
                    // format pads to three digits and simply grows past 999.
                    rotateArchiving = string.Format(CultureInfo.InvariantCulture, archivingFileNameFormat, rotateFilePathName, attempt);
                }

                ++attempt;
            }

            return rotateArchiving;
        }

        public void ApplyConfig()
        {
            // Stays 0 unless the registry holds a long, so an absent value equals a cached 0 and
            // nothing is rebuilt.
            long splunkConfigRevision = 0;
            if (_cdfCaptureService.SiteId == 0)
            {
                if (Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Obrotro\XaXdCloudProxy",
                        "SplunkConfigRevision",
                        RegistryValueKind.QWord) is long val)
                {
                    splunkConfigRevision = val;
                }

                if (_splunkConfigRevision == splunkConfigRevision)
                {
                    Log.Default.TraceVerbose(
                        "CsvSession.ApplyConfig - Nothing to do because cached Splunk config revision: {0} is the same as registry config revision",
                        _splunkConfigRevision);
                    return;
                }

                Log.Default.TraceVerbose(
                    "CsvSession.ApplyConfig - Re-initializing Splunk because cached config revision: {0} is different than registry value: {1}",
                    _splunkConfigRevision, splunkConfigRevision);
            }

            // Each teardown and rebuild step has its own try, so a failure in one is logged and
            // the later steps still run.
            try
            {
                // Capture first, then handler, the same order StopCapture and Dispose use.
                DisposeEtwCapture();
            }
            catch (Exception ex)
            {
                try {Log.Default.TraceError("CsvSession.ApplyConfig - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
            }

            try
            {
                DisposeEtwTraceEventHandler();
            }
            catch (Exception ex)
            {
                try {Log.Default.TraceError("CsvSession.ApplyConfig - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
            }

            try
            {
                // Rebuilds the handler and capture from fresh TraceProvidersInfo, while the CSV
                // provider and its open file are kept.
                ConfigEtwCapture();
            }
            catch (Exception ex)
            {
                try {Log.Default.TraceError("CsvSession.ApplyConfig - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
            }

            try
            {
                // If the rebuild failed, _etwCapture is null and this throws into the catch below,
                // which only logs.
                if (_etwCapture.HasModuleName("CdfCaptureService"))
                {
                    Log.WaitForCaptureToStart();
                }
            }
            catch (Exception ex)
            {
                try {Log.Default.TraceError("CsvSession.ApplyConfig - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
            }

            if (_cdfCaptureService.SiteId == 0)
            {
                // The new revision is stored after the rebuild attempt whether or not it
                // succeeded, so a later ApplyConfig with the same registry value does nothing.
                _splunkConfigRevision = splunkConfigRevision;

                try
                {
                    UpdateSplunkStatus();
                }
                catch (Exception ex)
                {
                    try {Log.Default.TraceError("CsvSession.ApplyConfig - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
                }
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                try
                {
                    // Five minutes bounds the archiver and upload thread joins inside StopCapture;
                    // OnStop and Dispose use the 10 s default.
                    var timeout = TimeSpan.FromMinutes(5.0);
                    StopCapture(timeout);
                    StopAzureStorageUploadThread(timeout);
                }
                catch (Exception ex)
                {
                    try {Log.Default.TraceError("CsvSession.Stop - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
                }
            }
        }

        private int UpdateSplunkStatus()
        {
            // -2 means Splunk is not initialized and -1 that the key could not be created; any
            // other result is the stored count.
            if (!_etwTraceEventHandler.IsSplunkInitialized)
                return -2;

            // A volatile key lasts only until the system restarts.
            using (var key = Registry.LocalMachine.CreateSubKey(CdfCaptureServiceSplunkReg, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryOptions.Volatile))
            {
                if (key == null)
                    return -1;

                int value;

                // Counter sequence: an absent or non-DWORD value gives 0, then 1, 2 and so on; a
                // stored negative value starts again at 1.
                if (key.GetValue(ConfigRefreshCountName) is int count)
                {
                    if (count >= 0)
                        value = count + 1;
                    else
                        value = 1;
                }
                else
                    value = 0;

                key.SetValue(ConfigRefreshCountName, value, RegistryValueKind.DWord);
                return value;
            }
        }

        private static bool RemoveSplunkStatus()
        {
            // Returns false when the key does not exist; DeleteValue with false does not throw
            // when the value is already gone.
            using (var key = Registry.LocalMachine.OpenSubKey(CdfCaptureServiceSplunkReg, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                if (key == null)
                    return false;

                key.DeleteValue(ConfigRefreshCountName, false);
                return true;
            }
        }

        private void ArchiveFile(object sender, EventArgs e)
        {
            using (Log.Default.TraceEntryExit("CsvSession.ArchiveFile - FilePathName=\"{0}\"", _csvProvider.FilePathName))
            {
                try
                {
                    // A file with no recorded errors is left as it is.
                    if (_errorCount > 0)
                    {
                        try
                        {
                            // The rename is skipped while the service command is Rotate, which
                            // names the file itself through RotateCloseAndReopenAction; the count
                            // is still reset.
                            if (_cdfCaptureService.ServiceCommand != CdfCaptureService.ServiceCommands.Rotate)
                            {
                                var filePathName = _csvProvider.FilePathName;
                                var filePathNameWithErrorCount = GetFilePathNameWithErrorCount();

                                // e.g. trace.csv with 4 errors is moved to trace.(Errors=4).csv.
                                File.Move(filePathName, filePathNameWithErrorCount);
                            }
                        }
                        catch (FileNotFoundException)
                        {
                            // Ignore...
                        }
                        finally
                        {
                            // Reset in finally, so a missing file or a failed move still starts
                            // the next file's count at 0.
                            _errorCount = 0;
                        }
                    }
                }
                catch (Exception ex)
                {
                    try {Log.Default.TraceError("CsvSession.ArchiveFile - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
                }
            }
        }

        private void ArchiveFileWithCompression(object sender, EventArgs e)
        {
            try
            {
                var filePathName = _csvProvider.FilePathName;
                // e.g. trace.csv becomes trace.archiving at 0 errors and
                // trace.(Errors=2).archiving at 2.
                var rotateArchiving = Path.ChangeExtension(_errorCount == 0 ? filePathName : GetFilePathNameWithErrorCount(), ".archiving");

                try
                {
                    if (_cdfCaptureService.ServiceCommand != CdfCaptureService.ServiceCommands.Rotate)
                    {
                        File.Move(filePathName, rotateArchiving);
                    }
                }
                catch (FileNotFoundException)
                {
                    // Ignore...
                }
                finally
                {
                    _errorCount = 0;
                    // The archiver is woken whether or not the move happened, so it also finds
                    // .archiving files left by Rotate or by the stop rename.
                    _archiverEvent.Set();
                }
            }
            catch (Exception ex)
            {
                try {Log.Default.TraceError("CsvSession.ArchiveFileWithCompression - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
            }
        }

        private void ArchiverThread()
        {
            using (Log.Default.TraceEntryExit("CsvSession.ArchiverThread"))
            {
                try
                {
                    do
                    {
                        // The event starts signaled, so the first pass runs right after
                        // StartArchiverThread and zips any .archiving files left over.
                        _archiverEvent.WaitOne();

                        foreach (var filePathname in Directory.EnumerateFiles(_csvProvider.FolderPath,
                                     $"{_csvProvider.BaseFileNameWithoutExtension}.????-??-??.??.??.*.archiving",
                                     SearchOption.TopDirectoryOnly))
                        {
                            // While running, one-second pauses spread the work between files; once
                            // StopArchiverThread has cleared the field, the pauses are skipped so
                            // the thread finishes sooner.
                            if (_archiverThread != null)
                                Thread.Sleep(1000);

                            Log.Default.TraceInformation("CsvSession.ArchiverThread - Zip: \"{0}\"...", filePathname);

                            using (Log.Default.TracePerformance("CsvSession.ArchiverThread - \"{0}\" Took: {{Elapsed}}", filePathname))
                            {
                                var zipFilePathName = Path.ChangeExtension(filePathname, ".zip");
                                // The entry name swaps .archiving back to the provider extension,
                                // e.g. trace.(Errors=2).archiving is stored as
                                // trace.(Errors=2).csv inside trace.(Errors=2).zip.
                                var entryName = Path.GetFileNameWithoutExtension(filePathname) + _csvProvider.FileExtension;
                                var zipped = CreateZipFile(filePathname, zipFilePathName, entryName);

                                if (_archiverThread != null)
                                    Thread.Sleep(1000);
                                    
                                try
                                {
                                    Log.Default.TraceInformation("CsvSession.ArchiverThread - Delete: \"{0}\"...", filePathname);
                                    // The source is deleted only when its zip was written, so a failed
                                    // compression keeps the log for the next pass.
                                    if (zipped)
                                        File.Delete(filePathname);
                                }
                                catch (Exception ex)
                                {
                                    try {Log.Default.TraceError("CsvSession.ArchiverThread - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
                                }
                            }
                        }
                    } 
                    while (_archiverThread != null);

                    // Compress remains, if any:
                    foreach (var filePathname in Directory.EnumerateFiles(_csvProvider.FolderPath,
                                 $"{_csvProvider.BaseFileNameWithoutExtension}.????-??-??.??.??.*{_csvProvider.FileExtension}",
                                 SearchOption.TopDirectoryOnly))
                    {
                        // After the stop signal, every matching file that still has the provider
                        // extension, apart from the live file, is zipped too, so uncompressed
                        // leftovers are compressed before the thread ends.
                        if (filePathname != _csvProvider.FilePathName)
                        {
                            Log.Default.TraceInformation("CsvSession.ArchiverThread - Zip: \"{0}\"...", filePathname);

                            using (Log.Default.TracePerformance("CsvSession.ArchiverThread - \"{0}\" Took: {{Elapsed}}", filePathname))
                            {
                                var zipFilePathName = Path.ChangeExtension(filePathname, ".zip");
                                var entryName = Path.GetFileNameWithoutExtension(filePathname) + _csvProvider.FileExtension;
                                var zipped = CreateZipFile(filePathname, zipFilePathName, entryName);

                                try
                                {
                                    Log.Default.TraceInformation("CsvSession.ArchiverThread - Delete: \"{0}\"...", filePathname);
                                    if (zipped)
                                        File.Delete(filePathname);
                                }
                                catch (Exception ex)
                                {
                                    try {Log.Default.TraceError("CsvSession.ArchiverThread - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    try {Log.Default.TraceError("CsvSession.ArchiverThread - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
                }
            }
        }

        private bool CreateZipFile(string sourceFilePathName, string zipFilePathname, string entryName)
        {
            try
            {
                // Delete the destination first (to make sure the data is written from scratch):
                try
                {
                    // ZipFile.Open in Create mode fails if the file exists, so a leftover zip is
                    // removed first; a failed delete is ignored and then shows up as that open
                    // failing.
                    File.Delete(zipFilePathname);
                }
                catch
                {
                    // ignored
                }

                // Write the compressed data file:
                using (var archive = ZipFile.Open(zipFilePathname, ZipArchiveMode.Create))
                {
                    // Each archive holds one entry, compressed at the configured level; the source
                    // file is only read here, and the callers decide whether to delete it.
                    archive.CreateEntryFromFile(sourceFilePathName, entryName, _compressionLevel);
                }

                // Signal the AzureStorageThread:
                SetAzureStorageUploadEvent();
                return true;
            }
            catch (Exception ex)
            {
                // Handle destination path disk full exeption, perhaps there is less expensive way of detecting that:
                var diskFull = false;
                // A disk-full failure reruns the free-space check with the 13,000,000-byte
                // estimate and is not logged as an error; other failures are logged, and in both
                // cases false tells the caller to keep the source.
                if (ex is IOException ioEx && (ioEx.HResult & 0xffff) == 0x70 /* no more space */)
                {
                    if (_csvProvider.CheckAvailableFreeSpace(DefaultZipArchiveFileAverageSize))
                    {
                        Log.Default.TraceWarning("CsvSession.ArchiverThread - Lowered _csvProvider.TrailCount to: {0}", _csvProvider.TrailCount);
                    }

                    diskFull = true;
                }

                if (!diskFull)
                {
                    try {Log.Default.TraceError("CsvSession.ArchiverThread - Error: {0}", ex); InMemoryTracing.Flush();}catch{}// ignored
                }

                return false;
            }
        }

        private void StartArchiverThread()
        {
            // Initially signaled, so the thread makes a pass at once.
            _archiverEvent = new AutoResetEvent(true);

            // A background thread does not keep the process alive; it runs at lowest priority
            // until a stop raises it to normal.
            _archiverThread = new Thread(ArchiverThread)
            {
                Name = "ArchiverThread",
                IsBackground = true,
                Priority = ThreadPriority.Lowest,
            };

            _archiverThread.Start();
        }

        private void StopArchiverThread(TimeSpan timeout = default)
        {
            if (_archiverThread == null)
                return;

            try
            {
                // default(TimeSpan) is zero, so an unset or zero timeout becomes 10 s.
                if (timeout == default)
                {
                    timeout = TimeSpan.FromSeconds(10.0);
                }

                var archiverThread = _archiverThread;
                // Clearing the field is the stop signal: ArchiverThread's loop exits after the
                // pass that the Set below wakes, then it compresses the leftovers.
                _archiverThread = null;
                archiverThread.Priority = ThreadPriority.Normal;  // If finishing is slow try to finish faster
                _archiverEvent.Set();
                // Join gives up after the timeout even if the thread is still zipping; the event
                // is disposed after that in any case.
                archiverThread.Join(timeout);
            }
            catch (Exception ex)
            {
                try {Log.Default.TraceError("CsvSession.StopArchiverThread - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
            }

            try
            {
                // Exchange takes the event and nulls the field in one step, so it is disposed only
                // once.
                Interlocked.Exchange(ref _archiverEvent, null)?.Dispose();
            }
            catch (Exception ex)
            {
                try {Log.Default.TraceError("CsvSession.StopArchiverThread - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
            }
        }
 
        private void AzureStorageUploadThread()
        {
            using (Log.Default.TraceEntryExit("CsvSession.AzureStorageUploadThread"))
            {
                // Folder and base name are read once, so the thread keeps working after
                // _csvProvider has been set to null.
                var folder = _csvProvider.FolderPath;
                var baseFilenameNoExt = _csvProvider.BaseFileNameWithoutExtension;

                // The SAS credential and data-store client are cached across passes and set back
                // to null on any error, so the next pass fetches them again.
                AzureSasCredential sasToken = null;
                IDataStoreClient cloudDataStore = null;
                var serviceCommand = CdfCaptureService.ServiceCommands.None;

                do
                {
                    try
                    {
                        // Woken by each new zip and by the stop routine; the event starts signaled
                        // for an initial pass.
                        _azureStorageUploadEvent.WaitOne();

                        // Both ids are needed for the storage host and container names; if a
                        // refresh still leaves one empty, the pass is skipped.
                        if (string.IsNullOrEmpty(_etwTraceEventHandler.ControlPlaneIdValue) || string.IsNullOrEmpty(_etwTraceEventHandler.TenantIdValue))
                        {
                            _etwTraceEventHandler.RefreshDdcControlPlaneAndTenantIds();

                            if (string.IsNullOrEmpty(_etwTraceEventHandler.ControlPlaneIdValue) || string.IsNullOrEmpty(_etwTraceEventHandler.TenantIdValue))
                            {
                                Log.Default.TraceWarning("CsvSession.AzureStorageUploadThread - Cannot upload to azure 'till these two fields are loaded: _etwTraceEventHandler.ControlPlaneIdValue=\"{0}\", _etwTraceEventHandler.TenantIdValue=\"{1}\"", _etwTraceEventHandler.ControlPlaneIdValue, _etwTraceEventHandler.TenantIdValue);
                                // In a do-while, continue jumps to the loop test, so the thread
                                // goes back to waiting unless it has been stopped.
                                continue;
                            }
                        }

                        if (cloudDataStore == null)
                            cloudDataStore = new DataStoreClient();

                        // Uploads run only when the data store's CdfCaptureAzureUpload feature has
                        // Enabled set to a string that parses as true; anything else skips the
                        // pass.
                        if (!(cloudDataStore.GetFeature("CdfCaptureAzureUpload").TryGetValue("Enabled", out var enabledString)
                              && bool.TryParse(enabledString, out var enabled)
                              && enabled))
                        {
                            Log.Default.TraceVerbose("CsvSession.AzureStorageUploadThread - Feature: \"{0}\" not enabled", "CdfCaptureAzureUpload");
                            continue;
                        }

                        if (sasToken == null)
                        {
                            // The token comes from the handler's Azure config; a null config or an
                            // empty token skips the pass without an error.
                            var sasTokenString = _etwTraceEventHandler.TryGetAzureConfig()?.sasToken;
                            if (string.IsNullOrEmpty(sasTokenString))
                            {
                                    Log.Default.TraceVerbose("CsvSession.AzureStorageUploadThread - SasToken not available");
                                    continue;
                            }

                            sasToken = new AzureSasCredential(sasTokenString);
                        }

                        // Normally one pass; if a Stop command starts during a pass (snapshot not
                        // Stop, current command Stop), one more pass runs so zips made after the
                        // stop began are picked up.
                        do
                        {
                            serviceCommand = _cdfCaptureService.ServiceCommand;

                            foreach (var filePathname in Directory.EnumerateFiles(folder,
                                         $"{baseFilenameNoExt}.????-??-??.??.??.*.zip",
                                         SearchOption.TopDirectoryOnly))
                            {
                                // Once the thread has been told to stop, the pass is cut short
                                // unless a Stop command is in progress, in which case uploads keep
                                // going.
                                if (_azureStorageUploadThread == null && _cdfCaptureService.ServiceCommand != CdfCaptureService.ServiceCommands.Stop)
                                    break;

                                // Files already renamed to .U.zip and flush snapshots are never
                                // uploaded.
                                if (filePathname.EndsWith(".U.zip") || filePathname.EndsWith("!---FLUSH---!.zip"))
                                    // Ignore upload or flush marked as done:
                                    continue;

                                // One second per file spaces out the uploads; the stop check is
                                // repeated after the pause.
                                Thread.Sleep(1000);

                                if (_azureStorageUploadThread == null && _cdfCaptureService.ServiceCommand != CdfCaptureService.ServiceCommands.Stop)
                                    break;

                                try
                                {
                                    Log.Default.TraceInformation("CsvSession.AzureStorageUploadThread - File: \"{0}\"...", filePathname);

                                    using (Log.Default.TracePerformance("CsvSession.AzureStorageUploadThread - \"{0}\" Took: {{Elapsed}}", filePathname))
                                    {
                                        // e.g. dir\trace.zip maps to dir\trace.U.zip; an older
                                        // file with that name is deleted first so the move below
                                        // does not collide.
                                        var filePathNameDone = Path.Combine(Path.GetDirectoryName(filePathname),
                                                                   Path.GetFileNameWithoutExtension(filePathname)) +
                                                               ".U" + Path.GetExtension(filePathname);

                                        File.Delete(filePathNameDone);

                                        // Splits on backslash, which is the separator in the
                                        // Windows paths returned by EnumerateFiles.
                                        var filePathParts = filePathname.Split('\\');
                                        var fileName = filePathParts[filePathParts.Length - 1];
                                        var descriptorCreationTime = File.GetCreationTime(@"C:\Logs\EnvironmentDescriptor.log");
                                        // The folder is year_month_day_hour of that file's
                                        // creation time with no zero padding, e.g. month 5 and
                                        // hour 9 appear as 5 and 9.
                                        var creationTimeFolder = descriptorCreationTime.Year + "_" + descriptorCreationTime.Month + "_" +
                                                                 descriptorCreationTime.Day + "_" + descriptorCreationTime.Hour;
                                        // Keeps the first two dash-separated parts of the machine
                                        // name, e.g. ab-cd-ef gives ab-cd; a name without dashes
                                        // stays whole.
                                        var machinePrefix = string.Join("-", Environment.MachineName.Split('-').Take(2));
                                        // The blob path is prefix, machine name, time folder and
                                        // file name joined with backslashes.
                                        var blobName = machinePrefix + "\\" + Environment.MachineName + "\\" + creationTimeFolder + "\\" + fileName;

                                        // Upload file to remote container:
                                        var blobUri = new Uri(
                                            "https://" + _etwTraceEventHandler.ControlPlaneIdValue + "logs.blob.core.windows.net/" +
                                            GetLogsContainerName(_etwTraceEventHandler.TenantIdValue) + "/" +
                                            blobName);

                                        // Sas token obtained from DDC
                                        BlobClient blobClient = new BlobClient(blobUri, sasToken);

                                        // Without an overwrite flag the upload fails when the blob
                                        // already exists, and that error reaches the catch below
                                        // like any other.
                                        blobClient.Upload(filePathname);

                                        File.Move(filePathname, filePathNameDone); // Prevent future uploads by marking the file as done with "task" extension change:

                                        Log.Default.TraceInformation("CsvSession.AzureStorageUploadThread - Renamed: \"{0}\" (Uploaded to: \"{1}\")", filePathNameDone, blobUri);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Mark for reconnect
                                    cloudDataStore = null;
                                    sasToken = null;
                                    try {Log.Default.TraceError("CsvSession.AzureStorageUploadThread - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
                                    // A 403 ends this pass, leaving the remaining files for the
                                    // next wake-up; other errors move on to the next file.
                                    if (ex is RequestFailedException azureStorageException )
                                        if (azureStorageException.Status == 403)
                                            break;// try again not until logs rotate
                                    
                                }
                            }
                        }
                        while (_cdfCaptureService.ServiceCommand == CdfCaptureService.ServiceCommands.Stop && serviceCommand != CdfCaptureService.ServiceCommands.Stop);
                    }
                    catch (Exception ex)
                    {
                        // Mark for reconnect
                        cloudDataStore = null;
                        // Any failure outside the per-file handling, such as in the feature
                        // lookup, also drops the cached client and token before the thread goes
                        // back to waiting.
                        sasToken = null;
                        try {Log.Default.TraceError("CsvSession.AzureStorageUploadThread - Error: {0}", ex); InMemoryTracing.Flush();}catch{}// ignored
                    }
                }
                while (_azureStorageUploadThread != null);
            }
        }

        private static string GetLogsContainerName(string customerId)
        {
            // Ids of two characters or fewer get a -logs suffix, e.g. ab becomes ab-logs; longer
            // ids are used unchanged as the container name.
            return customerId.Length <= 2 ? customerId + "-logs" : customerId;
        }

        private void SetAzureStorageUploadEvent()
        {
            using (Log.Default.TraceEntryExit("CsvSession.SetAzureStorageUploadEvent"))
            {
                try
                {
                    // Does nothing when uploading is off or StopAzureStorageUploadThread has
                    // already cleared the event.
                    _azureStorageUploadEvent?.Set();
                }
                catch (Exception ex)
                {
                    try {Log.Default.TraceError("CsvSession.SetAzureStorageUploadEvent - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
                }
            }
        }

        private void StartAzureStorageUploadThread()
        {
            using (Log.Default.TraceEntryExit("CsvSession.StartAzureStorageUploadThread"))
            {
                // Starts signaled, so zips left by earlier runs are uploaded on the first pass.
                _azureStorageUploadEvent = new AutoResetEvent(true);

                // Normal priority, unlike the archiver's lowest priority.
                _azureStorageUploadThread = new Thread(AzureStorageUploadThread)
                {
                    Name = "AzureStorageUploadThread",
                    IsBackground = true,
                    Priority = ThreadPriority.Normal,
                };

                _azureStorageUploadThread.Start();
            }
        }

        private void StopAzureStorageUploadThread(TimeSpan timeout = default)
        {
            if (_azureStorageUploadThread == null)
                return;

            using (Log.Default.TraceEntryExit("CsvSession.StopAzureStorageUploadThread"))
            {
                try
                {
                    if (timeout == default)
                    {
                        timeout = TimeSpan.FromSeconds(10.0);
                    }

                    var azureStorageUploadThread = _azureStorageUploadThread;
                    // Clearing the field is the stop signal checked by both upload loops.
                    _azureStorageUploadThread = null;
                    azureStorageUploadThread.Priority = ThreadPriority.Normal;  // If finishing is slow try to finish faster
                    _azureStorageUploadEvent.Set();
                    // Waits up to the timeout (10 s by default, 5 min from Stop); a thread still
                    // uploading after that keeps running in the background.
                    azureStorageUploadThread.Join(timeout);
                }
                catch (Exception ex)
                {
                    try {Log.Default.TraceError("CsvSession.StopAzureStorageUploadThread - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
                }

                try
                {
                    Interlocked.Exchange(ref _azureStorageUploadEvent, null)?.Dispose();
                }
                catch (Exception ex)
                {
                    try {Log.Default.TraceError("CsvSession.StopAzureStorageUploadThread - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
                }
            }
        }

        private void TryParseErrorCount()
        {
            var filePathName = _csvProvider.FilePathName;
            // Finds the last .(Errors= marker, so the count is read from the end of the name.
            var nameErrorCountIndex = filePathName.LastIndexOf(".(Errors=", StringComparison.Ordinal);
            if (nameErrorCountIndex >= 0)
            {
                // The 10 is the 9 characters of .(Errors= plus the closing parenthesis:
                // log.(Errors=12).csv has length 19 and the marker index 3, so 19-3-10-4 = 2
                // digits from index 12, giving 12.
                var digitCount = filePathName.Length - nameErrorCountIndex - 10 - _csvProvider.FileExtension.Length;
                if (digitCount > 0)
                {
                    // A failed parse sets _errorCount to 0.
                    int.TryParse(filePathName.Substring(nameErrorCountIndex + 9, digitCount), out _errorCount);
                }
            }
        }

        private string GetFilePathNameWithErrorCount()
        {
            var filePathName = _csvProvider.FilePathName;
            var nameErrorCountIndex = filePathName.LastIndexOf(".(Errors=", StringComparison.Ordinal);
            if (nameErrorCountIndex >= 0)
            {
                // An existing marker is rewritten with the current count: log.(Errors=12).csv at
                // 15 errors gives log.(Errors=15).csv.
                return filePathName.Substring(0, nameErrorCountIndex + 9) + _errorCount + ")" + _csvProvider.FileExtension;
            }
            else
            {
                // Otherwise the marker goes before the extension: log.csv at 3 errors gives
                // log.(Errors=3).csv. Both branches expect the path to end with FileExtension.
                return filePathName.Substring(0, filePathName.Length - _csvProvider.FileExtension.Length) + ".(Errors=" + _errorCount + ")" + _csvProvider.FileExtension;
            }
        }


        public void OnStop()
        {
            lock (_lock)
            {
                try
                {
                    // Unlike Stop, uses the default timeouts, so each thread join waits at most 10
                    // s.
                    StopCapture();
                }
                catch (Exception ex)
                {
                    try {Log.Default.TraceError("CsvSession.OnStop - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
                }
            }
        }

        private void StopCapture(TimeSpan timeout = default)
        {
            if (_etwCapture != null)
            {
                // Drains buffered events and pauses 250 ms before the handler is flushed and
                // everything is torn down.
                _etwCapture.Flush();
                Thread.Sleep(250);
            }

            long listProcessed = 0;
            if (_etwTraceEventHandler != null)
            {
                _etwTraceEventHandler.FlushSplunk();

                // The count returned here decides whether the last file gets a !---STOP---! name.
                listProcessed = _etwTraceEventHandler.FlushSortingHandler();
            }
            
            // The capture and handler go first, so no more records reach the provider before it is
            // disposed and its file is renamed.
            DisposeEtwCapture();

            DisposeEtwTraceEventHandler();

            // Renames only when more than 1 was returned, the same test Rotate uses.
            DisposeCsvProvider(listProcessed > 1, timeout);

            StopAzureStorageUploadThread(timeout);
        }

        public void Dispose()
        {
            lock (_lock)
            {
                // Every step has its own try, so teardown goes on past any failure; the archiver
                // and upload threads are stopped before the capture, with the 10 s default
                // timeouts.
                try
                {
                    RemoveSplunkStatus();
                }
                catch (Exception ex)
                {
                    try {Log.Default.TraceError("CsvSession.Dispose - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
                }

                try
                {
                    StopArchiverThread();
                }
                catch (Exception ex)
                {
                    try {Log.Default.TraceError("CsvSession.Dispose - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
                }

                try
                {
                    StopAzureStorageUploadThread();
                }
                catch (Exception ex)
                {
                    try {Log.Default.TraceError("CsvSession.Dispose - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
                }

                try
                {
                    DisposeEtwCapture();
                }
                catch (Exception ex)
                {
                    try {Log.Default.TraceError("CsvSession.Dispose - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
                }

                try
                {
                    DisposeEtwTraceEventHandler();
                }
                catch (Exception ex)
                {
                    try {Log.Default.TraceError("CsvSession.Dispose - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
                }

                try
                {
                    // Disposes the provider without the final !---STOP---! rename.
                    DisposeCsvProvider(false);
                }
                catch (Exception ex)
                {
                    try {Log.Default.TraceError("CsvSession.Dispose - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
                }

                try
                {
                    StopAzureStorageUploadThread();
                }
                catch (Exception ex)
                {
                    try {Log.Default.TraceError("CsvSession.Dispose - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
                }
            }
        }

        private void DisposeCsvProvider(bool rotate, TimeSpan timeout = default)
        {
            if (_csvProvider == null)
                return;

            try
            {
                if (_csvProvider == null)
                    return;

                try
                {
                    // Detaches the provider from Log.Csv before disposing it.
                    Log.Csv.TraceProvider = null;
                    _csvProvider.Dispose();

                    if (rotate)
                    {
                        // The final file is renamed with a !---STOP---! marker; in compressed mode
                        // it gets .archiving, so the archiver's last pass, started by
                        // StopArchiverThread below, zips it.
                        if (_compressionLevel == CompressionLevel.NoCompression)
                        {
                            var archivingExtension = "!---STOP---!" + _csvProvider.FileExtension;
                            var archivingFileNameFormat = "{0}{1:000}." + archivingExtension;
                            RotateCloseAndReopenAction(archivingExtension, archivingFileNameFormat);
                        }
                        else
                            RotateCloseAndReopenAction("!---STOP---!.archiving", "{0}{1:000}.!---STOP---!.archiving");
                    }

                    // Stopped only after the final rename, so its closing pass sees that file.
                    StopArchiverThread(timeout);
                }
                catch (Exception ex)
                {
                    try {Log.Default.TraceError("CsvSession.DisposeCsvProvider - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
                }
                finally
                {
                    _csvProvider.ArchiveFile -= ArchiveFileWithCompression;
                    // Cleared even when disposal or the rename failed, so a later call returns at
                    // the first check.
                    _csvProvider = null;
                }

            }
            catch (Exception ex)
            {
                try {Log.Default.TraceError("CsvSession.DisposeCsvProvider - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
            }
        }

        private void DisposeEtwCapture()
        {
            if (_etwCapture != null)
            {
                try
                {
                    // Exchange takes the capture out of the field before disposing it, so a later
                    // or concurrent call finds null and does nothing.
                    Interlocked.Exchange(ref _etwCapture, null)?.Dispose();
                }
                catch (Exception ex)
                {
                    try {Log.Default.TraceError("CsvSession.DisposeEtwCapture - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
                }
            }
        }

        private void DisposeEtwTraceEventHandler()
        {
            if (_etwTraceEventHandler != null)
            {
                try
                {
                    // The handler is taken out of its field the same way, so it is disposed only
                    // once.
                    Interlocked.Exchange(ref _etwTraceEventHandler, null)?.Dispose();
                }
                catch (Exception ex)
                {
                    try {Log.Default.TraceError("CsvSession.DisposeEtwTraceEventHandler - Error: {0}",ex);InMemoryTracing.Flush();}catch{}// ignored
                }
            }
        }

        /// <summary>
        /// Wraps a handler so every event it forwards is delivered under a lock on the wrapper. Flush and
        /// Rotate install it for the duration of the file swap and always put the original handler
        /// back afterwards.
        /// </summary>
        private sealed class RecordHandlerWithLock : IEtwTraceEventHandler
        {
            /// <summary>
            /// The real handler; every event is passed on unchanged.
            /// </summary>
            private readonly IEtwTraceEventHandler _traceRecordHandler;

            public RecordHandlerWithLock(IEtwTraceEventHandler traceRecordHandler)
            {
                _traceRecordHandler = traceRecordHandler;
            }

            public void OnHandleTraceEvent(TraceEvent traceEvent)
            {
                // Locks the wrapper itself, the same object Flush and Rotate lock while the file
                // is swapped, so an event arriving during the swap waits until it ends.
                lock (this)
                {
                    _traceRecordHandler.OnHandleTraceEvent(traceEvent);
                }
            }
        }
    }
}
