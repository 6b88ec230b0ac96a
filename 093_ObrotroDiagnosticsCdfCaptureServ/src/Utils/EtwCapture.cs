/*
 * Runs a real-time ETW session on a dedicated background thread and forwards each decoded event to
 * an IEtwTraceEventHandler. Start creates the object and starts the thread, and the thread then
 * owns the whole session lifetime. It creates the session, applies buffer settings from app
 * config, attaches the CDF, optional Docker and dynamic parsers, and enables every configured
 * provider. It then blocks in source.Process. Stop and the thread share _traceEventSession and
 * _stopped through Interlocked operations: Stop disposes the session, which ends processing, and
 * then joins the thread. Handler exceptions are logged and swallowed, so one bad event does not
 * end the capture.
 */
using Obrotro.Diagnostics.CdfCaptureService.Tracing;
using Microsoft.Diagnostics.Tracing;
using Microsoft.Diagnostics.Tracing.Parsers;
using Microsoft.Diagnostics.Tracing.Session;
using Obrotro.Diagnostics.Tracing;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading;

namespace Obrotro.Diagnostics.CdfCaptureService.Utils
{
    class EtwCapture : IDisposable
    {
        #region Private members
        IEtwTraceEventHandler _traceEventHandler;
        Thread _captureThread;
        /// <summary>
        /// Keyed by module name; each value supplies the GUID, level and class mask used to enable
        /// a provider.
        /// </summary>
        private readonly Dictionary<string, TraceProviderInfo> _traceProviderInfosByName;
        private TraceEventSession _traceEventSession;
        /// <summary>
        /// Set to 1 by Stop and read by the capture thread, so that a Stop arriving during session
        /// creation is not missed.
        /// </summary>
        private int _stopped;
        /// <summary>
        /// When false, no Docker parser is attached and those events reach only the dynamic parser,
        /// if it decodes them.
        /// </summary>
        private readonly Boolean _dockerEtwEnabled;
        #endregion //Private membere


        #region Public interfaces
        public IEtwTraceEventHandler TraceEventHandler { get { return _traceEventHandler; } set { _traceEventHandler = value; } }
        
        /// <summary>
        /// Looks up the caller's dictionary, so matching follows that dictionary's own key
        /// comparer.
        /// </summary>
        public bool HasModuleName(string moduleName)
        {
            return _traceProviderInfosByName.ContainsKey(moduleName);
        }

        /// <summary>
        /// Returns as soon as the capture thread has started; the session is created later on that
        /// thread, so Flush may run before a session exists.
        /// </summary>
        static public EtwCapture Start(IEtwTraceEventHandler traceRecordHandler, Dictionary<string, TraceProviderInfo> traceProviderInfosByName, bool dockerEtwEnabled)
        {
            if(traceRecordHandler == null)
            {
                throw new ArgumentNullException("traceRecordHandler");
            }
            var etwCapture = new EtwCapture(traceRecordHandler, traceProviderInfosByName, dockerEtwEnabled);
            try
            {
                etwCapture.InternalStart();
            }
            catch
            {
                // If the thread fails to start, the object is disposed so that nothing stays
                // half-started, and the original exception is rethrown.
                try { etwCapture.Dispose(); } catch {}
                throw;
            }
            return etwCapture;
        }

        /// <summary>
        /// SuppressFinalize runs in finally, so the finalizer is skipped even if disposal throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Dispose(true);
            }
            finally
            {
                GC.SuppressFinalize(this);
            }
        }
        #endregion //Public interfaces

        #region Private methods
        private EtwCapture(IEtwTraceEventHandler traceRecordHandler,
            Dictionary<string, TraceProviderInfo> traceProviderInfosByName, bool dockerEtwEnabled)
        {
            _dockerEtwEnabled = dockerEtwEnabled;
            _traceEventHandler = traceRecordHandler;
            _traceProviderInfosByName = traceProviderInfosByName;
        }
        private void InternalStart()
        {
            // As a background thread it does not keep the process alive if Stop is never called.
            _captureThread = new Thread(CaptureThread) { IsBackground = true, Name = "EtwCaptureThread" };
            _captureThread.Start();
        }
        private void CaptureThread()
        {
            try
            {

                // The session name is also the key used later for CdfCapture flush calls.
                string sessionName = GetDefaultSessionName();
                var newSession = new TraceEventSession(sessionName, null, TraceEventSessionOptions.Create) { StopOnDispose = true };
                // Publishing the session before reading _stopped pairs with Stop, which sets
                // _stopped before taking the session. Either Stop sees and disposes the new
                // session, or this thread sees the flag and disposes the session itself.
                Interlocked.Exchange(ref _traceEventSession, newSession);
                if (Interlocked.CompareExchange(ref _stopped, 0, 0) != 0)
                {
                    newSession = Interlocked.Exchange(ref _traceEventSession, null);
                    if (newSession != null)
                    {
                        newSession.Dispose();
                    }
                    return;
                }
                int buffQuantKB = 0;
                // A missing, non-numeric or below-1 setting keeps the session's current value; the
                // same rule applies to BufferSizeMB.
                if (!int.TryParse(ConfigurationManager.AppSettings["CsvSession.BufferQuantumKB"], out buffQuantKB) || buffQuantKB < 1)
                {
                    buffQuantKB = _traceEventSession.BufferQuantumKB;
                }
                Log.Default.TraceInformation("EtwCapture.CaptureThread - BufferQuantumKB = {0}", buffQuantKB);
                // The session value is assigned only when it differs from the current one.
                if (buffQuantKB != _traceEventSession.BufferQuantumKB)
                {
                    _traceEventSession.BufferQuantumKB = buffQuantKB;
                }
                int buffSizeMB = 0;
                if (!int.TryParse(ConfigurationManager.AppSettings["CsvSession.BufferSizeMB"], out buffSizeMB) || buffSizeMB < 1)
                {
                    buffSizeMB = _traceEventSession.BufferSizeMB;
                }
                Log.Default.TraceInformation("EtwCapture.CaptureThread - BufferSizeMB = {0}", buffSizeMB);
                if (buffSizeMB != _traceEventSession.BufferSizeMB)
                {
                    _traceEventSession.BufferSizeMB = buffSizeMB;
                }
                // Declared outside the try so that the finally block can detach exactly the
                // handlers that were attached.
                CdfNetTraceEventParser cdfNetParser = null;
                DockerEtwEventParser dockerParser = null;
                DynamicTraceEventParser dynamicParser = null;
                try
                {
                    // Reads the named real-time session created above; it is disposed when
                    // processing ends.
                    using (var source = new ETWTraceEventSource(sessionName, TraceEventSourceType.Session))
                    {
                        cdfNetParser = new CdfNetTraceEventParser(source);
                        cdfNetParser.CdfRecord += HandleCdfNetTraceEvent;
                        if (_dockerEtwEnabled)
                        {
                            dockerParser = new DockerEtwEventParser(source);
                            dockerParser.CdfRecord += HandleDockerTraceEvent;
                        }
                        dynamicParser = new DynamicTraceEventParser(source);
                        dynamicParser.All += HandleDynamicTraceEvent;
                        // Set up the providers we want to listen to
                        foreach (var providerInfo in _traceProviderInfosByName.Values)
                        {
                            try
                            {
                                // Level becomes the ETW level and Class the keyword mask; a
                                // provider that fails to enable is logged and skipped, so the
                                // others still start.
                                _traceEventSession.EnableProvider(providerInfo.Guid, (TraceEventLevel)providerInfo.Level, (UInt64)providerInfo.Class);
                            }
                            catch (Exception ex)
                            {
                                // We ignore invalid provider guids here.
                                Log.Default.TraceError("Enable provider failed with invalid provider GUID: {0} - Error: {1}", providerInfo, ex);
                            }
                        }
                        int flushInterval;
                        // A missing or non-numeric setting falls back to 3600; any parsable
                        // number, including zero or a negative value, is passed on unchanged.
                        if (!int.TryParse(ConfigurationManager.AppSettings["CsvSession.FlushInterval"], out flushInterval))
                        {
                            flushInterval = 3600;
                        }
                        Log.Default.TraceInformation("EtwCapture.CaptureThread - FlushInterval = {0}", flushInterval);
                        CdfCapture.SetFlushInterval(sessionName, flushInterval);
                        // Blocks this thread, dispatching events to the handlers until the session
                        // ends; Stop ends it by disposing the session.
                        source.Process();
                    }
                }
                finally
                {
                    //Unsubscribe event handler to ensure we won't have event handling recursively.
                    if (cdfNetParser != null)
                    {
                        // Each handler is detached in its own try, so a failure on one still lets
                        // the others be removed.
                        try { cdfNetParser.CdfRecord -= HandleCdfNetTraceEvent; }
                        catch (Exception ex)
                        {
                            try
                            {
                                Log.Default.TraceError("EtwCapture.CaptureThread - Error: {0}", ex);
                                InMemoryTracing.Flush();
                            }
                            catch
                            {
                                // Ignore any failures
                            }
                        }
                    }
                    if (dockerParser != null)
                    {
                        try { dockerParser.CdfRecord -= HandleDockerTraceEvent; }
                        catch(Exception ex)
                        {
                            try
                            {
                                Log.Default.TraceError("EtwCapture.CaptureThread - Error: {0}", ex);
                                InMemoryTracing.Flush();
                            }
                            catch
                            {
                                // Ignore any failures
                            }
                        }
                    }
                    if (dynamicParser != null)
                    {
                        try { dynamicParser.All -= HandleDynamicTraceEvent; }
                        catch(Exception ex)
                        {
                            try
                            {
                                Log.Default.TraceError("EtwCapture.CaptureThread - Error: {0}", ex);
                                InMemoryTracing.Flush();
                            }
                            catch
                            {
                                // Ignore any failures
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                try
                {
                    Log.Default.TraceError("EtwCapture.CaptureThread - Error: {0}", ex);
                    InMemoryTracing.Flush();
                }
                catch
                {
                    // Ignore any failures
                }
            }
        }

        /// <summary>
        /// All exceptions from the handler are caught and logged here so that processing continues
        /// with the next event.
        /// </summary>
        private void HandleCdfNetTraceEvent(CdfNetTraceEvent data)
        {
            try
            {
                _traceEventHandler.OnHandleTraceEvent(data);
            }
            catch(Exception ex)
            {
                try
                {
                    Log.Default.TraceError("EtwCapture.HandleCdfNetTraceEvent - Error: {0}", ex);
                    InMemoryTracing.Flush();
                }
                catch
                {
                    // Ignore any failures
                }
            }
        }

        private void HandleDockerTraceEvent(DockerTraceEvent data)
        {
            try
            {
                _traceEventHandler.OnHandleTraceEvent(data);
            }
            catch (Exception ex)
            {
                try
                {
                    Log.Default.TraceError("EtwCapture.HandleDockerEtw - Error: {0}", ex);
                    InMemoryTracing.Flush();
                }
                catch
                {
                    // Ignore any failures
                }
            }
        }

        private void HandleDynamicTraceEvent(TraceEvent data)
        {
            try
            {
                // Drops events whose ID is 0xFFFE and every event from MSNT_SystemTrace;
                // everything else goes to the handler.
                if(((int)(data.ID)) != 0xFFFE && data.ProviderName != "MSNT_SystemTrace")
                {
                    _traceEventHandler.OnHandleTraceEvent(data);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    Log.Default.TraceError("EtwCapture.HandleDynamicTraceEvent - Error: {0}", ex);
                    InMemoryTracing.Flush();
                }
                catch
                {
                    // Ignore any failures
                }
            }
        }

        /// <summary>
        /// Strips the extension from the app domain name, for example Capture.vshost.exe becomes
        /// Capture (11 chars removed) and Capture.exe becomes Capture (4 removed).
        /// </summary>
        private static string GetDefaultSessionName()
        {
            string name = AppDomain.CurrentDomain.FriendlyName;
            if (name.EndsWith(".vshost.exe", StringComparison.OrdinalIgnoreCase))
            {
                name = name.Substring(0, name.Length - 11);
            }
            else if (name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                name = name.Substring(0, name.Length - 4);
            }
            return name;
        }

        /// <summary>
        /// Flushes the live ETW session first and then the CDF output tied to its name, so it needs
        /// a session that has been created and not yet stopped.
        /// </summary>
        public void Flush()
        {
            _traceEventSession.Flush();
            CdfCapture.Flush(_traceEventSession.SessionName);
        }

        /// <summary>
        /// Calls Dispose(false), which does nothing, so the session is released only by an explicit
        /// Dispose.
        /// </summary>
        ~EtwCapture()
        {
            Dispose(false);
        }
        // Perform any resource releasing.
        // If disposing equals true, release all managed and unmanaged resources.
        protected virtual void Dispose(bool disposing)
        {
            // If disposing equals true, release all managed and unmanaged resources.
            if (disposing)
            {
                Stop();
            }
        }

        /// <summary>
        /// Each member is taken with Interlocked.Exchange, so a second call finds nulls and does
        /// nothing.
        /// </summary>
        private void Stop()
        {
            try
            {
                // Set before taking the session, matching the order used by the capture thread.
                Interlocked.Exchange(ref _stopped, 1);
                if (_traceEventSession != null)
                {
                    var session = Interlocked.Exchange(ref _traceEventSession, null);
                    if (session != null)
                    {
                        session.Dispose();
                    }
                }
                if (_captureThread != null)
                {
                    var thread = Interlocked.Exchange(ref _captureThread, null);
                    if (thread != null)
                    {
                        // Waits for the capture thread to leave Process and detach its handlers;
                        // Stop must not be called from that thread, or Join would wait on itself.
                        thread.Join();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Default.TraceError("EtwCapture.Stop - Error: {0}", ex);
            }
        }
        #endregion //Private methods
    }
}
