/*
 * Exposes three static WMI management tasks that act on a user session: ending an application
 * window, ending a process, and reading the session's RA connection string. Each task gets a
 * session object from SessionUtils and calls one method on it. COM failures are logged with their
 * stack trace and rethrown as WmiProviderException, which carries the COM error code.
 */
using System;
using System.Globalization;
using System.Management.Instrumentation;
using Obrotro.Dmc.Vda;
using Obrotro.Dmc.Vda.Common;

namespace Obrotro.Dmc.Vda.Wmi.Classes
{
    [InstrumentationClass(InstrumentationType.Instance)]
    [ManagementEntity(Name = "Obrotro_Actions")]
    public class Obrotro_Actions
    {
        public Obrotro_Actions()
        {
        }

        [ManagementTask]
        public static int EndApplication(UInt64 applicationId, string sessionId)
        {
            int retVal;
            try
            {
                // The sessionId text is parsed as an invariant-culture decimal, so "12" gives
                // session 12, while "-1" or non-numeric text throws an overflow or format
                // exception that this method does not catch; applicationId is reinterpreted as a
                // window handle.
                retVal = SessionUtils.GetSessionObject(Convert.ToUInt32(sessionId, CultureInfo.InvariantCulture)).TerminateWindow(new IntPtr((long)applicationId));
                // A nonzero TerminateWindow result is only logged; it is still returned to the
                // caller rather than thrown.
                if (retVal != 0)
                {
                    Log.TraceErr(
                        string.Format(CultureInfo.InvariantCulture,
                            "TerminateWindow API failed with error"
                        )
                    );
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Log.TraceErr(
                    string.Format(CultureInfo.InvariantCulture,
                        "Session COM API failed with error: {0}\n{1}",
                        ex.Message,
                        ex.StackTrace));
                throw new WmiProviderException(ex.Message, ex.ErrorCode);
            }
            return retVal;
        }

        [ManagementTask]
        public static int EndProcess(int processId)
        {
            int retVal;
            try
            {
                // if we attempt to call Session::EndProcess (which calls NtTerminateProcess) on a process in another session, we don't do anything
                // instead, call it on the correct session
                UInt32 sessionId = (UInt32)Obrotro_Process.ProcessIdToSessionId(processId);
                // A process whose owning session is 0 is refused as access denied before any
                // session object is requested.
                if (sessionId == 0)
                {
                    throw new UnauthorizedAccessException();
                }
                retVal = SessionUtils.GetSessionObject(sessionId).EndProcess(processId);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Log.TraceErr(
                    string.Format(CultureInfo.InvariantCulture,
                        "Session COM API failed with error: {0}\n{1}",
                        ex.Message,
                        ex.StackTrace));
                retVal = 0;
                throw new WmiProviderException(ex.Message, ex.ErrorCode);
            }
            catch (UnauthorizedAccessException)
            {
                Log.TraceErr(
                    string.Format(CultureInfo.InvariantCulture,
                        "Process ending failed for {0} due to access denied exception",
                        processId));
                // This also catches the exception raised for session 0 and rethrows a new one, so
                // the original stack trace is lost.
                throw new UnauthorizedAccessException();
            }
            return retVal;
        }

        [ManagementTask]
        public static String GetRAConnectionString(string sessionId)
        {
            try
            {
                // The session id is parsed the same way as in EndApplication, and the string from
                // the session object is returned unchanged.
                return SessionUtils.GetSessionObject(Convert.ToUInt32(sessionId, CultureInfo.InvariantCulture)).GetRAConnectionString();
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Log.TraceErr(
                    string.Format(CultureInfo.InvariantCulture,
                        "Session COM API failed with error: {0}\n{1}",
                        ex.Message,
                        ex.StackTrace));
                throw new WmiProviderException(ex.Message, ex.ErrorCode);
            }
        }
    }
}
