/*
 * Lists applications running in active user sessions and returns them keyed by process id.
 * WTSEnumerateSessions yields the sessions. For each active session other than session 0,
 * GetSessionObject binds a session moniker to a COM class factory and creates a session object.
 * That object's GetApplicationData supplies titles, window handles, status, process ids and types,
 * which are copied into RunningApplication records. Errors are logged, and the applications
 * gathered so far are still returned.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;


namespace Obrotro.Monitor.VdaPlugin
{

    /// <summary>
    /// Plain record copied from one entry of the session object's application data. ApplicationType
    /// is the raw type number cast to AppType.
    /// </summary>
    public class RunningApplication
    {
        public String Title { get; set; }

        public IntPtr WindowHandle { get; set; }

        public Boolean Status { get; set; }

        public Int32 ProcessId { get; set; }

        public AppType ApplicationType { get; set; }
    }

    public static class ApplicationInformation
    {
        /// <summary>
        /// Builds the moniker from the session id and the session-object CLSID, for example
        /// "Session:3!clsid:{…}" for session 3. It binds that moniker to get the class factory and
        /// asks for IUnknown. The result is wrapped as a managed ISessionObject.
        /// </summary>
        private static ISessionObject GetSessionObject(uint windowsSessionId)
        {
            var IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
            const string objname = "Session:{0}!clsid:{1}";
            const string CLSIDSESSIONOBJECT = "{7208BD48-B348-4A35-B870-EAD2CDF1670B}";

            int retVal = ((IClassFactory)Marshal.BindToMoniker(string.Format(CultureInfo.InvariantCulture, objname, windowsSessionId, CLSIDSESSIONOBJECT)))
                                .CreateInstance(IntPtr.Zero, ref IID_IUnknown, out var pIUnknown);

            // A non-zero return from CreateInstance is logged here. Execution then continues into
            // the wrapping step below.
            if (retVal != 0)
            {
                PluginLog.TraceErr("GetSessionObject failed with error:{0}", retVal);
            }

            try
            {
                // GetObjectForIUnknown gives a runtime-callable wrapper that holds its own
                // reference. Releasing the raw pointer in finally balances the reference from
                // CreateInstance without freeing the wrapped object.
                return (ISessionObject)Marshal.GetObjectForIUnknown(pIUnknown);
            }
            finally
            {
                if (pIUnknown != IntPtr.Zero) Marshal.Release(pIUnknown);
            }
        }

        /// <summary>
        /// The result maps process id to application. It is always non-null and is empty if
        /// enumeration fails or no active session reports applications.
        /// </summary>
        public static System.Collections.Generic.Dictionary<uint, RunningApplication> EnumerateApplications()
        {
            var applications = new System.Collections.Generic.Dictionary<uint, RunningApplication>();

            IntPtr sessionPtrs = IntPtr.Zero;
            Int32 count = 0;
            try
            {
                // Server handle zero targets the local server, 0 is the reserved argument and 1 is
                // the version. A non-zero result means sessionPtrs now points to count
                // WTS_SESSION_INFO records.
                int rslt = NativeMethods.WTSEnumerateSessions(IntPtr.Zero, 0, 1, ref sessionPtrs, ref count);

                if (rslt != 0)
                {
                    Int32 dataSize = Marshal.SizeOf(typeof(WTS_SESSION_INFO));
                    // The session array is walked by hand. The address is held as a 64-bit integer
                    // and advanced by the marshalled struct size, so entry idx sits at base + idx
                    // × dataSize.
                    Int64 dataPtr = (Int64)sessionPtrs;
                    for (Int32 idx = 0; idx < count; idx++)
                    {

                        WTS_SESSION_INFO sessionInfo = (WTS_SESSION_INFO)Marshal.PtrToStructure((IntPtr)dataPtr, typeof(WTS_SESSION_INFO));

                        // Session 0 and any session not in the WTSActive state are skipped.
                        if (sessionInfo.SessionID != 0 && sessionInfo.State == WTS_CONNECTSTATE_CLASS.WTSActive)
                        {
                            try
                            {
                                var sessionObject = GetSessionObject(sessionInfo.SessionID);
                                var appDataArray = sessionObject.GetApplicationData();
                                if (appDataArray.Length > 0)
                                {
                                    foreach (var appData in appDataArray)
                                    {
                                        var runningApp = new RunningApplication
                                        {
                                            Title = appData.title,
                                            WindowHandle = appData.windowHandle,
                                            Status = appData.status,
                                            ProcessId = appData.processId,
                                            ApplicationType = (AppType)appData.type,
                                        };
                                        // Process ids are unique keys, so when two sessions report
                                        // the same id, the first one seen is kept and later ones
                                        // are dropped.
                                        if (!applications.ContainsKey((UInt32)runningApp.ProcessId))
                                        {
                                            applications.Add((UInt32)runningApp.ProcessId, runningApp);
                                        }
                                    }
                                }
                            }
                            catch (COMException comEx)
                            {

                                // COM and argument errors affect only the current session. They
                                // are logged and the loop moves on to the next session.
                                PluginLog.TraceErr(String.Format(CultureInfo.InvariantCulture, "Ignoring exception!!!!, Session COM API error: {0}\n{1}", comEx.Message, comEx.StackTrace));
                            }
                            catch (ArgumentException e)
                            {
                                PluginLog.TraceErr(String.Format(CultureInfo.InvariantCulture, "Ignoring exception!!!!, Windows SessionId={0}, Error={1}\n{2}", sessionInfo.SessionID, e.Message, e.StackTrace));
                            }
                        }
                        // The pointer advances outside the session filter, so skipped sessions
                        // still move the walk forward by one record.
                        dataPtr += dataSize;
                    }
                }
                else
                {
                    PluginLog.TraceErr("WTSEnumerateSessions failed w/err 0x{0}", rslt.ToString("X", CultureInfo.InvariantCulture));
                }
            }
            catch (Exception exc)
            {
                // Any other exception ends enumeration early. Applications already added are still
                // returned.
                PluginLog.TraceErr("exception caught={0} \n{1}", exc.Message, exc.StackTrace);
            }
            finally
            {
                // The buffer from WTSEnumerateSessions is freed whether or not enumeration threw.
                if (sessionPtrs != IntPtr.Zero) NativeMethods.WTSFreeMemory(sessionPtrs);
            }
            return applications;
        }


    }


}
