/*
 * Runs a per-session loop that keeps syncing certificates through VirtualSmartcardAgent for as
 * long as configuration says the virtual smart card is enabled. Between passes it waits on a named
 * shutdown event, an auto-reset "sync now" event, or a timeout. The named event also stops a
 * second instance in the same session. Desktop lock callbacks update a lock-guarded activity flag
 * and, on unlock, wake the loop early. A logoff notification sets the shutdown event, after which
 * the agent and lock detection are stopped and the handler is removed.
 */
using Obrotro.Authentication.VirtualSmartcard.Agent;
using Microsoft.Win32;
using System;
using System.Threading;
using static Obrotro.Authentication.UserCredentialServices.Tracing.SecurityLoggingBase<Obrotro.Authentication.VirtualSmartcard.Agent.CdfModule>;
using static Obrotro.Authentication.VirtualSmartcard.Agent.DesktopLockDetection;

namespace Obrotro.Authentication.VirtualSmartcard
{

    static public class Program
    {
        private static VirtualSmartcardAgent _agent;
        /// <summary>
        /// The Local\ prefix places the event in the current session's namespace, so the
        /// single-instance check applies per session.
        /// </summary>
        const string ShutdownNotificationEventName = @"Local\ObrotroVirtualSmartcardAgentStopEvent";
        /// <summary>
        /// Guards _isDesktopActive, which the lock-detection callback writes and the main loop
        /// reads from different threads.
        /// </summary>
        private static readonly object DesktopLockLock = new object();
        private static DesktopLockDetection _desktopLockDetection;
        private static Boolean _isDesktopActive;
        private static Boolean IsDesktopActive
        {
            get
            {
                lock (DesktopLockLock)
                {
                    return _isDesktopActive;
                }
            }
            set
            {
                TraceInformation("IsDesktopActive: [{0}]", value);
                lock (DesktopLockLock)
                {
                    _isDesktopActive = value;
                }
            }
        }

        private static EventWaitHandle _syncCertificatesNow;
        private static EventWaitHandle _shutDownEvent;
        static public void Main(string[] args)
        {
            bool shutdownEventCreated;
            Int32 minSyncIntervalMinutes = 0, desktopSyncIntervalMinutes = 0;
            // Auto-reset, so one Set releases a single wait and clears itself; several unlocks
            // before the loop waits again still cause only one early sync.
            using (_syncCertificatesNow = new EventWaitHandle(false, EventResetMode.AutoReset))
            {
                // Starts as active so the first interval choice assumes an unlocked desktop until
                // a lock event arrives.
                IsDesktopActive = true;
                // Manual reset keeps the event signaled once set, so the zero-timeout check after
                // WaitAny still sees it. If the event already existed, another process owns it and
                // this one exits.
                using (_shutDownEvent = new EventWaitHandle(false, EventResetMode.ManualReset, ShutdownNotificationEventName, out shutdownEventCreated))
                {
                    if (!shutdownEventCreated)
                    {
                        TraceInformation(
                            "Obrotro Virtual Smart Card - Another instance is already running. Exiting...");
                        return;
                    }

                    AddSessionEndingHandler();
                    try
                    {
                        _desktopLockDetection = new DesktopLockDetection();
                        _desktopLockDetection.Start(OnDesktopLockEvent);
                        _agent = new VirtualSmartcardAgent();
                        try
                        {
                            // The setting is read again on every pass, so disabling it ends the
                            // loop after the current wait.
                            while (Configuration.IsVirtualSmartcardEnabled())
                            {
                                var anyNewCertificatesStored = _agent.SyncCertificates();
                                Configuration.GetSyncIntervalMinutes(out minSyncIntervalMinutes, out desktopSyncIntervalMinutes);
                                // With minimum 5 and desktop 60, a pass that stored new
                                // certificates while active waits 5 minutes; any other pass waits
                                // 60.
                                int syncIntervalMinutes = (anyNewCertificatesStored && IsDesktopActive) ? minSyncIntervalMinutes : desktopSyncIntervalMinutes;

                                // 60000 ms per minute, so 15 minutes gives 900000 ms; zero minutes
                                // gives a zero timeout and WaitAny returns at once.
                                var millisecondsInterval = 60000 * syncIntervalMinutes;  // milliseconds -- every little while

                                TraceInformation("Obrotro Virtual Smart Card Agent: waiting for event or {0} minutes", syncIntervalMinutes);
                                // Returns 0 for shutdown, 1 for sync-now or
                                // WaitHandle.WaitTimeout; the result is only traced.
                                var waitResult = WaitHandle.WaitAny(new WaitHandle[] { _shutDownEvent, _syncCertificatesNow }, millisecondsInterval);
                                TraceInformation("Obrotro Virtual Smart Card Agent: waitResult = {0}", waitResult);

                                // A non-blocking check; a sync-now signal or timeout falls through
                                // to another sync pass.
                                if (_shutDownEvent.WaitOne(0))
                                {
                                    TraceInformation("Obrotro Virtual Smart Card - ShutDownEvent triggered. Exiting...");
                                    break;
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            // Any exception ends the loop, but the agent and lock detection are
                            // still shut down below.
                            TraceError("Main loop exited: {0}", exception);
                        }
                        _agent.Shutdown();
                        _desktopLockDetection.Stop();
                    }
                    finally
                    {
                        // Runs even if lock detection or agent construction throws, so the
                        // SystemEvents handler never outlives Main.
                        RemoveSessionEndingHandler();
                    }

                }

                TraceInformation("Obrotro Virtual Smart Card -- Exited");
            }
        }

        /// <summary>
        /// Registration for logoff notification of the service session can
        /// fail inexplicably (!). In that case still continue running the
        /// service thru shutting down, relying on the logoff
        /// event to trigger shutdown like it would do normally.
        /// </summary>
        private static void AddSessionEndingHandler()
        {
            try
            {
                SystemEvents.SessionEnding += new SessionEndingEventHandler(HandleLogoff);
            }
            catch (Exception)
            {
                TraceError("Could not add SessionEnding handler");
            }
        }

        private static void RemoveSessionEndingHandler()
        {
            try
            {
                SystemEvents.SessionEnding -= new SessionEndingEventHandler(HandleLogoff);
            }
            catch (Exception)
            {
                TraceError("Could not remove SessionEnding handler");
            }
        }

        /// <summary>
        /// Any event other than Unlock marks the desktop inactive. An early sync fires only on a
        /// change to active: Lock then Unlock gives previous false, new true, and sets the event; a
        /// repeated Unlock does not.
        /// </summary>
        public static void OnDesktopLockEvent(UInt32 sessionId, SessionEvent sessionEvent)
        {
            TraceInformation("OnDesktopLockEvent [Session Id: {0}] [Event: {1}]", sessionId, sessionEvent);
            var previousLocalState = IsDesktopActive;
            // True if not Windows Server session or Windows Server session and local 
            var newLocalState = sessionEvent == SessionEvent.Unlock;
            IsDesktopActive = newLocalState;
            if (sessionEvent == SessionEvent.Lock && Configuration.IsVirtualSmartcardDisconnectOnLock())
            {
                TraceInformation("OnDesktopLockEvent Disconnecting locked session [Session Id: {0}]", sessionId);
                _desktopLockDetection.DisconnectSession(sessionId);
            }
            var syncNow = (newLocalState != previousLocalState);
            if (syncNow && newLocalState)
            {
                TraceInformation("OnDesktopLockEvent sync now [Session Id: {0}]", sessionId);
                _syncCertificatesNow.Set();
            }
        }

        /// <summary>
        /// Invoked when the session is ending on logoff
        /// Shutdown the agent and ties up loose ends before finishing
        /// </summary>
        public static void HandleLogoff(Object sender, SessionEndingEventArgs e)
        {
            try
            {
                TraceInformation("HandleLogoffEvent starting");
                // Runs before the shutdown event is set; if it throws, the catch below only traces
                // and the event is not set here.
                ManagedCertificates.ShutDown();
                _shutDownEvent.Set();
                TraceInformation("HandleLogoffEvent ending");
            }
            catch (Exception exception)
            {
                TraceInformation("HandleLogoffEvent() -- ERROR {0}", exception);
            }

        }
    }
}
