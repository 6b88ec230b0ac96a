/*
 * Runs an external sync client executable to refresh the cache and reports the outcome. SyncCache
 * starts the process with redirected streams and starts a reader task on its standard output
 * before writing anything. It then sends each Options entry as a key=Base64 line on standard input
 * and closes input to mark the end. The reader forwards LOG| lines to the logger and keeps the
 * latest REPORT| text. After the process exits and the reader finishes, the exit code is mapped
 * onto SyncError to choose the message and the boolean result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Obrotro.Wem.DBSync.Common;
using Obrotro.Wem.DBSync.Common.Logging;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt;
using Dravenor.Utilities.Utils;
using System.Diagnostics;

namespace Obrotro.Wem.Common.Data.Sqlite
{
    public class SyncClientHelper
    {
        private readonly ILogger _logger;
        private readonly bool _debugMode;

        public SyncClientHelper(ILogger logger, bool debugMode)
        {
            _logger = logger;
            _debugMode = debugMode;
        }

        public string ClientPath { get; set; }
        public Dictionary<string, string> Options { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Returns true only for SyncError.Success; every other path, including thrown exceptions,
        /// returns false, and message is assigned on every path.
        /// </summary>
        public bool SyncCache(out string message)
        {
            Process process = null;
            bool success = false;
            try
            {
                // verify specified client path
                if (string.IsNullOrWhiteSpace(ClientPath))
                {
                    throw new ArgumentException("Missing sync client path.");
                }

                // A relative path is resolved against the current directory before the existence
                // check.
                string fullClientPath = Path.GetFullPath(ClientPath);
                if (!File.Exists(fullClientPath))
                {
                    throw new ArgumentException($"Specified sync client not found: {fullClientPath}");
                }

                // Standard input carries the options and standard output carries the client's log
                // protocol, so both are redirected; -verbose is passed only in debug mode.
                process = new Process()
                {
                    StartInfo =
                    {
                        FileName = fullClientPath,
                        Arguments = _debugMode ? "-verbose" : string.Empty,
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true
                    }
                };

                if (_debugMode)
                {
                    _logger.AddEvent(MiscUtils.GetFuncName(), "Start cache sync client...");
                }

                process.Start();
                // CPU and IO priority are lowered right after start, and a failure here only logs
                // a warning.
                AdjustProcessPriority(process);
                // The PID is read once and captured by the reader, so every forwarded log entry is
                // tagged with it.
                int pid = process.Id;

                string report = null;

                // create a reader task to receive log messages from sync client
                ManualResetEventSlim readerEvent = new ManualResetEventSlim(false);
                // Output is drained on a long-running task while this thread writes input and
                // waits for exit, so a full stdout pipe cannot stall the client. The loop ends
                // when ReadLine returns null at end of stream; report is written by this task and
                // read only after readerTask.Wait().
                Task readerTask = Task.Factory.StartNew(() =>
                {
                    readerEvent.Set();
                    try
                    {
                        while (true)
                        {
                            string line = process.StandardOutput.ReadLine();
                            if (line == null)
                            {
                                break;
                            }

                            DecodeConsoleLog(pid, line, ref report);
                        }
                    }
                    catch
                    {
                        // IGNORED exceptions because reader task can fail if the sync process crashes
                    }
                }, TaskCreationOptions.LongRunning);
                // Blocks until the reader task has begun running, before any input is sent.
                readerEvent.Wait();

                // send command to sync client
                foreach (KeyValuePair<string, string> optionPair in this.Options)
                {
                    string key = optionPair.Key;
                    string value = optionPair.Value;

                    if (string.IsNullOrWhiteSpace(key))
                    {
                        continue;
                    }

                    // For example, key Server with value abc is sent as Server=YWJj; a null value
                    // makes FormatParameter throw, which lands in the catch below.
                    process.StandardInput.WriteLine(FormatParameter(key, value));
                }

                // close input stream
                process.StandardInput.Close();

                // wait for the process to exit
                process.WaitForExit();
                // The exit code is read after WaitForExit, and waiting on the reader next ensures
                // the final REPORT output has been handled before message is built.
                int exitCode = process.ExitCode;

                // wait for reader task to complete
                readerTask.Wait();

                // Exit codes that are not defined members of SyncError produce the
                // unrecognized-error message and false.
                if (!Enum.IsDefined(typeof(SyncError), exitCode))
                {
                    message = $"Cache sync failed with unrecognized error: {exitCode}";
                    _logger.AddException(MiscUtils.GetFuncName(), message);
                }
                else
                {
                    SyncError error = (SyncError)exitCode;
                    switch (error)
                    {
                    case SyncError.Success:
                        // A REPORT text from the client takes the place of the default success
                        // message.
                        message = report ?? "Cache sync finished successfully.";
                        success = true;
                        break;
                    // NotSupported and Busy are logged as warnings rather than exceptions, but
                    // still return false.
                    case SyncError.NotSupported:
                        message = "Cache sync not supported.";
                        _logger.AddWarning(MiscUtils.GetFuncName(), message);
                        break;
                    case SyncError.Busy:
                        message = "Another cache sync task is in progress.";
                        _logger.AddWarning(MiscUtils.GetFuncName(), message);
                        break;
                    default:
                        message = $"Cache sync failed with error: {error}";
                        _logger.AddException(MiscUtils.GetFuncName(), message);
                        break;
                    }
                }

                // Disposing and clearing the reference here leaves the finally block nothing to do
                // on the normal path; it only cleans up when an exception skipped these steps.
                process.Dispose();
                process = null;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                _logger.AddException(MiscUtils.GetFuncName(), $"Failed to sync cache. Exception: {ex}");
            }
            finally
            {
                if (process != null)
                {
                    try
                    {
                        process.StandardInput?.Close();
                    }
                    catch
                    {
                    }

                    process.Dispose();
                    process = null;
                }
            }

            return success;
        }

        private string FormatParameter(string key, string value)
        {
            // Each value is Base64 of its UTF-8 bytes, so newlines or '=' inside it cannot break
            // the one-line key=value format; keys are sent unchanged.
            string encodedValue = Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
            return $"{key}={encodedValue}";
        }

        private void AdjustProcessPriority(Process proc)
        {
            try
            {
                // The client may already have exited; an exit between this check and the calls
                // below is also caught and only logged.
                if ((proc == null) || proc.HasExited)
                {
                    return;
                }

                // set process priority to below normal
                proc.PriorityClass = ProcessPriorityClass.BelowNormal;

                // set process io priority to low
                if (!ProcessUtilities.SetProcessIoPriority(Convert.ToUInt32(proc.Id), ProcessIoPriority.IoPriorityLow))
                {
                    throw new InvalidOperationException("Cannot change sync client process IO priority.");
                }
            }
            catch (Exception ex)
            {
                _logger.AddWarning(MiscUtils.GetFuncName(), $"Failed to adjust sync client process priority. Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Handles one output line from the client: lines with neither prefix are ignored, and any
        /// parse or Base64 error is swallowed, so one bad line does not stop the reader.
        /// </summary>
        private void DecodeConsoleLog(int pid, string log, ref string report)
        {
            try
            {
                log = log.Trim();
                if (log.StartsWith("REPORT|", StringComparison.Ordinal))
                {
                    // parse report message
                    string[] parts = log.Split('|');

                    // decode and keep as report
                    string msg = Encoding.UTF8.GetString(Convert.FromBase64String(parts[1]));
                    // A blank decoded report leaves the previous report in place; otherwise the
                    // latest REPORT wins.
                    if (!string.IsNullOrWhiteSpace(msg))
                    {
                        report = msg;
                    }
                }
                else if (log.StartsWith("LOG|", StringComparison.Ordinal))
                {
                    // parse and output to logger
                    // format: LOG|<log_level>|<callerName>|<message>
                    string[] parts = log.Split('|');
                    if (parts.Length != 4)
                    {
                        return;
                    }

                    // log level
                    if (!Enum.TryParse(parts[1], out LogLevel logLevel))
                    {
                        return;
                    }

                    // caller name
                    string callerName = $"[Sync Client (PID:{pid})] {parts[2]}()";

                    // decode log message
                    string message = Encoding.UTF8.GetString(Convert.FromBase64String(parts[3]));

                    // output to logger
                    switch (logLevel)
                    {
                    // Only Warning and Error get their own logger calls; all other levels are
                    // recorded as events.
                    case LogLevel.Warning:
                        _logger.AddWarning(callerName, message);
                        break;
                    case LogLevel.Error:
                        _logger.AddException(callerName, message);
                        break;
                    default:
                        _logger.AddEvent(callerName, message);
                        break;
                    }
                }
            }
            catch
            {
                // IGNORED more serious error has occurred, simply do nothing.
            }
        }
    }
}
