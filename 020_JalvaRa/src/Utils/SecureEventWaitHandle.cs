using System;
using System.Security;
using System.Security.AccessControl;
using System.Security.Permissions;

using JalvaRa.Diagnostics;

using System.Threading;
using System.Security.Principal;

namespace JalvaRa.Utils {
    /// <summary>
    /// Securely-scoped event wait handle which houses the System.Threading event wait handle instance.
    /// </summary>
    public class SecureEventWaitHandle : IDisposable {

        /// <summary>
        /// Constructor for the wrapper.
        /// </summary>
        /// <param name="ewh">The event wait handle instance to be wrapped.</param>
        protected SecureEventWaitHandle(EventWaitHandle ewh) {
            this.ewh = ewh;
        }

        /// <summary>
        /// Destructor for the wrapper.
        /// </summary>
        ~SecureEventWaitHandle() {
            Dispose(false);
        }

        /// <summary>
        /// Disposes the insance.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            if(disposing) {
                if(ewh != null) {
                    ewh.Dispose();
                    ewh = null;
                }

                this.configuredTrace = null;
            }
        }


        /// <summary>
        /// Configures which trace to use for all interactions with the named event wait handle.  
        /// Cannot be changed once set.
        /// </summary>
        /// <param name="trace">The trace module to use.</param>
        public void ConfigureTrace(FunctionTrace trace) {
            if(configuredTrace == null && trace != null) {
                configuredTrace = trace;
            }
        }

        /// <summary>
        /// Wraps calls to Trace.WriteLine.
        /// </summary>
        /// <param name="trace"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        private static void TraceLog(FunctionTrace trace, string format, params object[] args) {
            if(trace != null) {
                trace.Log(format, args);
            } else {
                System.Diagnostics.Trace.WriteLine(String.Format(format, args));
            }
        }

        /// <summary>
        /// Wraps error output, falling back to Trace.WriteLine.
        /// </summary>
        /// <param name="trace"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        private static void TraceError(FunctionTrace trace, string format, params object[] args) {
            if(trace != null) {
                trace.Error(format, args);
            } else {
                System.Diagnostics.Trace.WriteLine(String.Format(format, args));
            }
        }

        /// <summary>
        /// Instantiates a named event wait handle.
        /// </summary>
        /// <param name="mode">The manual reset mode of the event.</param>
        /// <param name="name">The name of the event.</param>
        /// <param name="trace">The FunctionTrace instance to use for this SecureEventWaitHandle.</param>
        /// <param name="openExisting"><see langword="true"/> to try to open an existing event if an unauthorized
        /// access occurs when creating the event wait handle.</param>
        /// <returns>A named event wait handle.</returns>
        /// <exception cref="ArgumentException"><paramref name="name"/> is <c>null</c> or an empty string.</exception>
        public static SecureEventWaitHandle Create(EventResetMode mode, string name,
            FunctionTrace trace = null, bool openExisting = true) {
            if(String.IsNullOrEmpty(name)) {
                TraceError(trace, "Invalid event wait handle name.");
                throw new ArgumentException("Value cannot be null or empty.", "name");
            }

            var security = (EventWaitHandleSecurity)null;
            if(!CommonUtils.IsMono) {
                var sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                var rule = new EventWaitHandleAccessRule(sid,
                                                         EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize,
                                                         AccessControlType.Allow);

                security = new EventWaitHandleSecurity();
                security.AddAccessRule(rule);
            }

            var ewh = (EventWaitHandle)null;
            try {
                if(CommonUtils.IsMono) {
                    ewh = new EventWaitHandle(false, mode, name);
                } else {
                    var createdNew = false;
                    ewh = new EventWaitHandle(false, mode, name, out createdNew, security);
                }
            } catch(WaitHandleCannotBeOpenedException) {
                TraceLog(trace, "Unable to create the EventWaitHandle named: {0}", name);
                // do nothing
            } catch(UnauthorizedAccessException) {
                TraceLog(trace, "Unable to access the EventWaitHandle named: {0}", name);

                // EventWaitHandle exists but user accessing it doesn't have correct permission
                if(openExisting) {
                    try {
                        ewh = EventWaitHandle.OpenExisting(name, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize);
                    } catch { }
                }
            }

            var newEwh = new SecureEventWaitHandle(ewh);
            newEwh.ConfigureTrace(trace);
            return newEwh;
        }

        /// <summary>
        /// Returns a named event wait handle by only opening an existing event wait handle.
        /// </summary>
        /// <param name="name">The name of the event.</param>
        /// <param name="trace">The FunctionTrace instance to use for this SecureEventWaitHandle.</param>
        /// <returns>A named event wait handle.</returns>
        /// <exception cref="ArgumentException"><paramref name="name"/> is <c>null</c> or an empty string.</exception>
        public static SecureEventWaitHandle Open(string name, FunctionTrace trace = null) {
            if(String.IsNullOrEmpty(name)) {
                TraceError(trace, "Invalid event wait handle name.");
                throw new ArgumentException("Value cannot be null or empty.", "name");
            }

            var ewh = (EventWaitHandle)null;
            try {
                if(CommonUtils.IsMono) {
                    ewh = EventWaitHandle.OpenExisting(name);
                } else {
                    ewh = EventWaitHandle.OpenExisting(name, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize);
                }
            } catch(WaitHandleCannotBeOpenedException) {
                TraceLog(trace, "Unable to find the EventWaitHandle named: {0}", name);
            } catch(UnauthorizedAccessException) {
                TraceLog(trace, "Unable to open the EventWaitHandle named: {0}", name);
            }

            var newEwh = new SecureEventWaitHandle(ewh);
            newEwh.ConfigureTrace(trace);
            return newEwh;
        }

        /// <summary>
        /// Gets a value indicating whether this wait handle is available. False if the underlying event wait handle is null.
        /// </summary>
        public bool IsAvailable { get { return (ewh != null); } }

        public WaitHandle WaitHandle {  get {
            if(ewh == null) {
                TraceError(configuredTrace, "Invalid use of null event wait handle: WaitHandle.");
                throw new InvalidOperationException("Attempted to reference null WaitHandle.");
            }
            return ewh;
        } }


        /// <summary>
        /// <see cref="System.Threading.EventWaitHandle.Set"/>
        /// </summary>
        public bool Set() {
            if(ewh == null) {
                TraceError(configuredTrace, "Invalid use of null event wait handle: Set.");
                throw new InvalidOperationException("Attempted to set null WaitHandle.");
            }
            return ewh.Set();
        }

        /// <summary>
        /// <see cref="System.Threading.EventWaitHandle.Reset"/>
        /// </summary>
        public bool Reset() {
            if(ewh == null) {
                TraceError(configuredTrace, "Invalid use of null event wait handle: Reset.");
                throw new InvalidOperationException("Attempted to reset null WaitHandle.");
            }
            return ewh.Reset();
        }

        /// <summary>
        /// <see cref="System.Threading.EventWaitHandle.WaitOne()"/>
        /// </summary>
        public bool WaitOne() {
            if(ewh == null) {
                TraceError(configuredTrace, "Invalid use of null event wait handle: WaitOne.");
                throw new InvalidOperationException("Attempted to wait on null WaitHandle.");
            }
            return ewh.WaitOne();
        }

        /// <summary>
        /// <see cref="System.Threading.EventWaitHandle.WaitOne(int)"/>
        /// </summary>
        public bool WaitOne(int millisecondsTimeout) {
            if(ewh == null) {
                TraceError(configuredTrace, "Invalid use of null event wait handle: WaitOne.");
                throw new InvalidOperationException("Attempted to wait on null WaitHandle.");
            }
            return ewh.WaitOne(millisecondsTimeout);
        }

        /// <summary>
        /// <see cref="System.Threading.EventWaitHandle.WaitOne(TimeSpan)"/>
        /// </summary>
        public bool WaitOne(TimeSpan timeout) {
            if(ewh == null) {
                TraceError(configuredTrace, "Invalid use of null event wait handle: WaitOne.");
                throw new InvalidOperationException("Attempted to wait on null WaitHandle.");
            }
            return ewh.WaitOne(timeout);
        }

        /// <summary>
        /// <see cref="System.Threading.EventWaitHandle.WaitOne(int, bool)"/>
        /// </summary>
        public bool WaitOne(int millisecondsTimeout, bool exitContext) {
            if(ewh == null) {
                TraceError(configuredTrace, "Invalid use of null event wait handle: WaitOne.");
                throw new InvalidOperationException("Attempted to wait on null WaitHandle.");
            }
            return ewh.WaitOne(millisecondsTimeout, exitContext);
        }

        /// <summary>
        /// <see cref="System.Threading.EventWaitHandle.WaitOne(TimeSpan, bool)"/>
        /// </summary>
        public bool WaitOne(TimeSpan timeout, bool exitContext) {
            if(ewh == null) {
                TraceError(configuredTrace, "Invalid use of null event wait handle: WaitOne.");
                throw new InvalidOperationException("Attempted to wait on null WaitHandle.");
            }
            return ewh.WaitOne(timeout, exitContext);
        }

        /// <summary>
        /// The underlying event wait handle.
        /// </summary>
        protected EventWaitHandle ewh;

        /// <summary>
        /// The trace module to use.
        /// </summary>
        private FunctionTrace configuredTrace;
    }
}
