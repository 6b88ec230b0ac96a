/*
 * Queues log entries from any thread and writes them on one long-running background task, so
 * callers never wait for log output. The worker drains the blocking queue and hands each entry to
 * the subclass's ProcessLogEntry, dropping any exception it raises. Closing the logger marks the
 * queue complete and waits for the worker to finish what was already queued. The subclass supplies
 * the output through the file and event-log helpers.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Dravenor.Utilities.Common
{
    public abstract class BaseLogger : ILoggerEx, ILogger
    {
        protected readonly BlockingCollection<StrongBox<LogParam>> logQueue = new BlockingCollection<StrongBox<LogParam>>();
        protected readonly object LogFileLocker = new object();
        private readonly Task _worker;

        protected BaseLogger()
        {
            _worker = Task.Factory.StartNew(() =>
            {
                try
                {
                    // Blocks until entries arrive and ends once adding is completed and the queue
                    // is empty.
                    foreach (var item in logQueue.GetConsumingEnumerable())
                    {
                        try
                        {
                            ProcessLogEntry(item.Value);
                        }
                        catch
                        {
                            //ignored
                        }

                        // Clears the box so the entry can be collected even while the box itself
                        // is still referenced.
                        item.Value = null;
                    }
                }
                catch
                {
                    //ignored
                }
            }, TaskCreationOptions.LongRunning);
        }

        public void CloseLogger()
        {
            // After this, further Add calls on the queue throw InvalidOperationException, so
            // entries logged after closing are not accepted.
            logQueue.CompleteAdding();
            _worker.Wait();
        }

        public bool TryCloseLogger(TimeSpan timeout)
        {
            logQueue.CompleteAdding();
            // Returns false if the worker has not drained the queue within the timeout; the queue
            // stays closed either way.
            return _worker.Wait(timeout);
        }

        public abstract void InitLog();

        public void AddException(string codePath, string message)
        {
            var logParm = new LogParam(LogParam.LogType.Error, message, codePath);
            logQueue.Add(new StrongBox<LogParam>(logParm));
        }

        public void AddEvent(string codePath, string message)
        {
            var logParm = new LogParam(LogParam.LogType.Info, message, codePath);
            logQueue.Add(new StrongBox<LogParam>(logParm));
        }

        public void AddWarning(string codePath, string message)
        {
            var logParm = new LogParam(LogParam.LogType.Warning, message, codePath);
            logQueue.Add(new StrongBox<LogParam>(logParm));
        }

        protected abstract void ProcessLogEntry(LogParam logParam);

        protected static string LogTimeStamp()
        {
            return DateTime.Now.ToLongTimeString();
        }

        protected void WriteToLog(string logFile, string message)
        {
            try
            {
                // Serialises writes from this instance; the file is reopened in append mode for
                // each message and closed again.
                lock (LogFileLocker)
                {
                    using (var logStreamWriter = File.AppendText(Environment.ExpandEnvironmentVariables(logFile)))
                    {
                        logStreamWriter.WriteLine(message);
                        logStreamWriter.Flush();
                        logStreamWriter.Close();
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        protected void WriteAsEvent(EventLog eventLog, string message, EventLogEntryType entryType)
        {
            try
            {
                eventLog.WriteEntry(message, entryType);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public void LogMessageEx(LogParam.LogType level, string message, object extra,
            [CallerMemberName] string caller = null)
        {
            var logParam = new LogParam(level, message, caller)
            {
                ExtraInfo = extra
            };
            logQueue.Add(new StrongBox<LogParam>(logParam));
        }
    }
}
