/*
 * Starts and stops a trace capture session named "BrokerAgent" to match the LogToFile value under
 * a machine registry key, and routes its records to a CsvProvider. Start runs a background watcher
 * that applies the value once, then re-reads it after each registry change. StartCapture tears
 * down any earlier session and creates a new one with a one-shot flush timer. The timer handler
 * flushes the session and then the CSV provider. The static m_Lock serializes starting, stopping,
 * cleanup and timed flushes across the watcher, timer and disposing threads.
 */
using Obrotro.Diagnostics.Tracing;
using System;
using System.Diagnostics;
using System.Threading;

namespace Obrotro.Cds.CdsUtilities
{
    public class CdfLogger : IDisposable
    {
        private static readonly CdfLogger instance = new CdfLogger();

        private Thread m_RegistryWatcher;

        // Trace proivders and sessions
        private CsvProvider m_CsvProvider = null;

        /// <summary>
        /// Holds a value only while a session runs; CleanUp flushes, disposes and clears it.
        /// </summary>
        private CdfCapture m_CdfCapture = null;

        private static readonly Object m_Lock = new Object();

        // Registry related
        private const string m_CdfLoggerKey = @"LogToFile";

        // Trace Session Name
        private const string m_CdfCaptureSessionName = "BrokerAgent";

        /// <summary>
        /// Null whenever no session runs; CleanUp disposes and clears it.
        /// </summary>
        private System.Timers.Timer m_FlushTimer;

        public static CdfLogger Instance
        {
            get
            {
                return instance;
            }
        }
        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Volatile because Dispose writes it while the watcher loop reads it on another thread.
        /// </summary>
        private volatile bool disposing = false;

        private CdfLogger()
        {
        }

        public void Start()
        {
            m_RegistryWatcher = new Thread(RegistryWatcher);
            m_RegistryWatcher.Name = "CdfLogger Registry Watcher";
            m_RegistryWatcher.IsBackground = true;
            m_RegistryWatcher.Start();
            Log.TraceMsg("CdfLogger Registry Watcher Thread started");
        }

        private void RegistryWatcher()
        {
            Log.TraceMsg("CdfLogger Registry Watcher Thread starting.");
            try
            {
                IRegistry registry = new Win32Registry();
                using (IRegistryKey root = registry.LocalMachine.OpenSubkey(@"Software\Obrotro\VirtualDesktopAgent\Trace"))
                {
                    // A positive value turns capture on: 1 starts it, while 0 or -1 leave it off.
                    // A value that is not a boxed int makes the cast throw, which ends the watcher
                    // through the outer catch.
                    bool logToFile = (int)root.GetValue(m_CdfLoggerKey, 0) > 0;
                    if (logToFile)
                    {
                        // Only a start is needed here because nothing is running yet at startup.
                        StartCapture();
                    }

                    RegistryNotifyFilters filters = RegistryNotifyFilters.NameChange | RegistryNotifyFilters.ValueChange;
                    do
                    {
                        // Every change under the key causes a re-read. If LogToFile stays
                        // positive, the running session is torn down and recreated, because
                        // StartCapture always cleans up first.
                        if (root.WaitForKeyValuesChange(true, filters))
                        {
                            Log.TraceMsg("RegistryWatcher Registry key is changed.");
                            logToFile = (int)root.GetValue(m_CdfLoggerKey, 0) > 0;
                            if (logToFile)
                            {
                                StartCapture();
                            }
                            else
                            {
                                StopCapture();
                            }
                        }
                    }
                    while (!disposing);
                }
            }
            catch (ThreadAbortException threadAbortException)
            {
                Log.TraceMsg("RegistryWatcher ThreadAbortException: {0}", threadAbortException);
            }
            catch (Exception e)
            {
                Log.TraceErr("RegistryWatcher failed with exception: {0}", e);
            }
        }

        private void StartCapture()
        {
            lock (m_Lock)
            {
                // The CSV provider is built once and kept across stops and restarts. The settings
                // lambda answers the provider type and processSafe keys itself and passes every
                // other key to TraceProviderFactory.SettingGetter.
                if (m_CsvProvider == null)
                {
                    TraceModule csvModule = new TraceModule("Csv", (context, key) =>
                    {
                        if (key == "TraceProvider.Csv.Type")
                            return typeof(CsvProvider).Name;
                        else if (key == "TraceProvider.Csv.processSafe")
                            return Boolean.FalseString;
                        return TraceProviderFactory.SettingGetter(context, key);
                    });

                    // The cast relies on the Type setting above naming CsvProvider.
                    m_CsvProvider = (CsvProvider)csvModule.TraceProvider;
                }

                try
                {
                    // In case some unexpected exceptions wrong and it's never cleaned up.
                    CleanUp();

                    using (var session = CdfCapture.TryGetSession(m_CdfCaptureSessionName))
                    {
                        // TryGetSession can return null, so ?. skips Stop; a using block accepts a
                        // null resource.
                        session?.Stop();
                    }
                }
                catch (Exception e)
                {
                    Log.TraceErr("StartCapture failed with exception: {0}", e);
                }

                try
                {
                    // Starts CDF Session.
                    CdfCaptureOptions options = new CdfCaptureOptions { TraceRecordHandler = m_CsvProvider };

                    string[] moduleGuids = {
                        "62411704-4DE9-5CDF-65E1-E84A75ACCE58",
                        "DB15F1F5-8B05-5196-2A65-39E3D001A555",
                        "82BB1497-586E-5B66-7EC3-736F10F9A388",
                        "EDA7E813-FFC2-5752-FC5C-BCEB52610768",
                        "21BDB1E2-C7A4-441B-98E6-787CEF937C52",
                        "D076AEAB-F744-4154-94E0-C64DD3F73BB6",
                        "A7CF7AC8-9F0B-443A-B725-4BA5913DC0B3",
                        "5578BDF2-68FF-48CE-B7BA-7701D4763DE3",
                        "34AE9D0C-2362-467F-8075-C224AB3E9641",
                        "CC773BA8-E14E-4D6C-BDB2-869AD45DC55F",
                        "E0737C7B-C7DB-4B08-B1E3-058E291095BF",
                        "25F387EC-5DAF-4851-A1EC-65659160BCC3",
                        "4D6ACA3F-32C6-4512-98F9-A2323E3695B2",
                        "23D7EDB8-0782-46C7-A823-69A52ECDCBF5",
                        "FCA303E3-F5DB-45D8-ABDF-637248CD7C64",
                    };

                    // If Start or EnableModules throws, the catch only logs and no flush timer is
                    // created. After a Start failure, m_CdfCapture stays null.
                    m_CdfCapture = CdfCapture.Start(m_CdfCaptureSessionName, options);

                    m_CdfCapture.EnableModules(moduleGuids);

                    using (Obrotro.Xaxd.DistributedTracing.ActivityHelper.HideCurrentActivity())
                    {
                        m_FlushTimer = new System.Timers.Timer(60 * 1000); // flush every mimute.
                    }
                    // With AutoReset off, the timer fires once per Start. OnFlushTimedEvent
                    // restarts it in its finally block, so flushes never overlap and each comes 60
                    // seconds after the previous one ends.
                    m_FlushTimer.AutoReset = false;
                    m_FlushTimer.Elapsed += OnFlushTimedEvent;
                    m_FlushTimer.Start();
                }
                catch (Exception e)
                {
                    Log.TraceErr("StartCapture failed with exception: {0}", e);
                }
            }
        }

        /// <summary>
        /// The CSV provider is kept, so a later StartCapture reuses it.
        /// </summary>
        private void StopCapture()
        {
            lock (m_Lock)
            {
                try
                {
                    CleanUp();
                }
                catch (Exception e)
                {
                    Log.TraceErr("StopCapture failed with exception: {0}", e);
                }
            }
        }

        /// <summary>
        /// Serializes OnHandleRecord on the wrapper's own monitor. Flush holds that same monitor
        /// while flushing the CSV provider, so records delivered through the wrapper wait for the
        /// CSV flush to end.
        /// </summary>
        private sealed class RecordHandlerWithLock : ICdfCaptureTraceRecordHandler
        {
            private ICdfCaptureTraceRecordHandler m_traceRecordHandler;
            public RecordHandlerWithLock(ICdfCaptureTraceRecordHandler traceRecordHandler)
            {
                m_traceRecordHandler = traceRecordHandler;
            }

            public void OnHandleRecord(ICdfTraceRecord traceRecord)
            {
                lock (this)
                {
                    m_traceRecordHandler.OnHandleRecord(traceRecord);
                }
            }
        }

        /// <summary>
        /// Takes m_Lock so a timed flush cannot interleave with CleanUp or StartCapture.
        /// </summary>
        private void OnFlushTimedEvent(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (m_Lock)
            {
                try
                {
                    Flush();
                }
                catch (Exception exception)
                {
                    Log.TraceErr("OnFlushTimedEvent failed with exception: {0}", exception);
                }
                finally
                {
                    // The null-conditional covers a CleanUp that ran while this handler waited for
                    // the lock; the timer is then null and stays stopped.
                    m_FlushTimer?.Start();
                }
            }
        }

        /// <summary>
        /// Callers hold m_Lock. The capture session is flushed first, then the CSV provider is
        /// flushed while the record handler is temporarily wrapped. Without a running capture, it
        /// does nothing.
        /// </summary>
        private void Flush()
        {
            if (m_CdfCapture != null)
            {
                m_CdfCapture.Flush();

                // In order to protect CSV Trace Provider from CdfCapture's concurrent use, we need to replace the record handler.
                var origHandler = m_CdfCapture.TraceRecordHandler;
                try
                {
                    m_CdfCapture.TraceRecordHandler = new RecordHandlerWithLock(origHandler);
                    // Locks the object that the TraceRecordHandler getter returns after the
                    // wrapper was assigned.
                    lock (m_CdfCapture.TraceRecordHandler)
                    {
                        m_CsvProvider.Flush();
                    }
                }
                finally
                {
                    // Runs even if the CSV flush throws, so the wrapper is installed only for the
                    // length of that flush.
                    m_CdfCapture.TraceRecordHandler = origHandler;
                }
            }
        }

        private void CleanUp()
        {
            // Monitor locks are reentrant, so taking m_Lock again here works when StartCapture or
            // StopCapture already hold it.
            lock (m_Lock)
            {
                if (m_FlushTimer != null)
                {
                    // The timer goes first. A timed handler still waiting for the lock then finds
                    // no capture, and its flush does nothing.
                    m_FlushTimer.Dispose();
                    m_FlushTimer = null;
                }

                if (m_CdfCapture != null)
                {
                    // A final flush writes out buffered records before the session is disposed.
                    Flush();
                    m_CdfCapture.Dispose();
                    m_CdfCapture = null;
                }
            }
        }

        protected virtual void Dispose(bool isDisposing)
        {
            // Raising the flag lets the watcher loop end after its current wait returns.
            disposing = isDisposing;
            if (!disposedValue)
            {
                if (isDisposing)
                {
                    // Capture is stopped and flushed before the watcher is aborted, so the last
                    // records are written while the thread may still be running.
                    StopCapture();

                    if (m_RegistryWatcher != null)
                    {
                        m_RegistryWatcher.Abort();
                        m_RegistryWatcher.Join(TimeSpan.FromSeconds(2));    //If the thread we are waiting didn't came back we just continue.
                        m_RegistryWatcher = null;
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
