using Obrotro.Dmc.Vda.Common;
using Obrotro.Dmc.Vda.Com;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Management.Instrumentation;
using System.Runtime.InteropServices;

namespace Obrotro.Dmc.Vda.Wmi.Classes
{
    /// <summary>
    /// WMI class exposing the windows of active user sessions; each instance is one top-level
    /// window, keyed by its window handle.
    /// </summary>
    [InstrumentationClass(InstrumentationType.Instance)]
    [ManagementEntity(Name = "Obrotro_Application")]
    public class Obrotro_Application
    {
        [ManagementKey]
        public ulong ApplicationId { get; private set; }

        [ManagementProbe]
        public string SessionId { get; private set; }

        [ManagementProbe]
        public string TaskName { get; private set; }

        [ManagementProbe]
        public bool Status { get; private set; }

        public ApplicationType AppType { get; private set; }

        [ManagementProbe]
        public string ApplicationType { 
            get { return AppType.ToString(); }
            set {
                AppType = (ApplicationType)Enum.Parse(typeof(ApplicationType), value);
            }
        }

        /// <summary>
        /// Lists windows across every active session except session 0. A session whose COM call
        /// fails is logged and left out instead of failing the whole enumeration.
        /// </summary>
        [ManagementEnumerator]
        public static IEnumerable EnumerateTasks()
        {
            Dictionary<string, ApplicationData[]> sessionDict = new Dictionary<string, ApplicationData[]>();

            //The pppSessionInfo parameter must be released by passing it to WTSFreeMemory.
            IntPtr pSessionInfo = IntPtr.Zero;

            try
            {
                int sessionCount = 0;
                // Returns nonzero on success. The returned array must be freed with WTSFreeMemory,
                // which the finally block does.
                int retVal = NativeMethods.WTSEnumerateSessions(IntPtr.Zero, 0, 1, ref pSessionInfo, ref sessionCount);
                if (retVal != 0)
                {
                    int dataSize = Marshal.SizeOf(typeof(WTS_SESSION_INFO));
                    // The array is walked by hand, advancing a 64-bit address by the marshalled
                    // record size for each entry.
                    Int64 currentSession = (Int64)pSessionInfo;

                    for (int i = 0; i < sessionCount; i++)
                    {
                        WTS_SESSION_INFO sessionInfo =
                            (WTS_SESSION_INFO)Marshal.PtrToStructure((System.IntPtr)currentSession, typeof(WTS_SESSION_INFO));

                        //consider only Active sessions, session 0 is skipped.
                        if ((sessionInfo.SessionID != 0) && (sessionInfo.State == WTS_CONNECTSTATE_CLASS.WTSActive))
                        {
                            ApplicationData[] dataSet = null;
                            //Trying to avoid the COM exception & not to provide faulty values.
                            try
                            {
                                String sessionIdStr = sessionInfo.SessionID.ToString(CultureInfo.InvariantCulture);
                                dataSet = SessionUtils.GetSessionObject(sessionInfo.SessionID).GetApplicationData();
                                // Add throws ArgumentException on a duplicate session id; that is
                                // caught below and the session is skipped.
                                sessionDict.Add(sessionIdStr, dataSet);
                            }
                            catch (COMException ex)
                            {
                                Log.TraceErr(string.Format(CultureInfo.InvariantCulture,
                                    "Ignoring exception!!!!, Session COM API error: {0}\n{1}",
                                    ex.Message, ex.StackTrace));
                            }
                            catch (ArgumentException ex)
                            {
                                Log.TraceErr(string.Format(CultureInfo.InvariantCulture, "Ignoring exception!!!!, Windows SessionId={0}, Error={1}\n{2}",
                                    sessionInfo.SessionID, ex.Message, ex.StackTrace));
                            }
                        }

                        // Move the pointer forward to next record... 
                        currentSession += dataSize;
                    }
                }
                else
                {
                    System.Diagnostics.Trace.TraceError("WTSEnumerateSessions failed w/err 0x{0}",
                        retVal.ToString("X", CultureInfo.InvariantCulture));
                }

                // GetTaskEnumerator is an iterator, but sessionDict is already filled here, so
                // freeing the native buffer in finally does not affect the results.
                return GetTaskEnumerator(sessionDict);
            }
            finally
            {
                if (pSessionInfo != IntPtr.Zero)
                {
                    NativeMethods.WTSFreeMemory(pSessionInfo);
                }
            }
        }

        /// <summary>
        /// Lists windows of one session. The id must parse as UInt32, otherwise Convert throws
        /// FormatException or OverflowException, which is not caught.
        /// </summary>
        [ManagementEnumerator]
        public static IEnumerable EnumerateTasks(string sessionId)
        {
            Dictionary<string, ApplicationData[]> sessionDict = new Dictionary<string, ApplicationData[]>();
            try
            {
                ApplicationData[] dataSet = SessionUtils.GetSessionObject(Convert.ToUInt32(sessionId, CultureInfo.InvariantCulture)).GetApplicationData();
                sessionDict.Add(sessionId, dataSet);
                return GetTaskEnumerator(sessionDict);
            }
            catch (COMException ex)
            {
                Log.TraceErr(string.Format(CultureInfo.InvariantCulture, "Session COM API failed with error: {0}\n{1}",
                    ex.Message, ex.StackTrace));
                throw;
            }
        }
        
        /// <summary>
        /// Deferred iterator. A session whose data is null yields no item.
        /// </summary>
        static IEnumerable GetTaskEnumerator(Dictionary<string, ApplicationData[]> sessionDict)
        {
            foreach (string sessionId in sessionDict.Keys)
            {
                ApplicationData[] data = sessionDict[sessionId];
                if (data == null)
                {
                    continue;
                }
                foreach (ApplicationData app in data)
                {
                    Obrotro_Application item = new Obrotro_Application
                    {
                        ApplicationId = (ulong)app.windowHandle.ToInt64(),
                        SessionId = sessionId,
                        TaskName = app.title,
                        Status = app.status,
                        AppType =  app.type
                    };
                    yield return item;
                }
            }
        }


        /// <summary>
        /// Returns the TerminateWindow result, where nonzero means failure. COM failures surface as
        /// WmiProviderException carrying the HRESULT.
        /// </summary>
        [ManagementTask]
        public static int EndApplication(ulong applicationId, string sessionId)
        {
            int retVal;

            try
            {
                retVal =
                    SessionUtils.GetSessionObject(Convert.ToUInt32(sessionId, CultureInfo.InvariantCulture))
                        .TerminateWindow(new IntPtr((long) applicationId));

                if(retVal != 0)
                {
                    Log.TraceErr(string.Format(CultureInfo.InvariantCulture, "TerminateWindow API failed with error"));
                }
            }
            catch (COMException ex)
            {
                Log.TraceErr(string.Format(CultureInfo.InvariantCulture, "Session COM API failed with error: {0}\n{1}",
                    ex.Message, ex.StackTrace));
                throw new WmiProviderException(ex.Message, ex.ErrorCode);
            }

            return retVal;
        }

        /// <summary>
        /// retVal is always 0; failure is reported only by throwing. icon is set to null before the
        /// throw, because out parameters must be assigned.
        /// </summary>
        [ManagementTask]
        public static int GetApplicationIcon(ulong applicationId, string sessionId, out Byte[] icon)
        {
            int retVal = 0;

            try
            {
                ISessionObject sessionObject = SessionUtils.GetSessionObject(Convert.ToUInt32(sessionId, CultureInfo.InvariantCulture));

                icon = sessionObject.GetApplicationIcon(new IntPtr((long)applicationId));
            }
            catch (COMException ex)
            {
                Log.TraceErr(string.Format(CultureInfo.InvariantCulture, "Session COM API failed with error: {0}\n{1}",
                    ex.Message, ex.StackTrace));
                icon = null;
                throw new WmiProviderException(ex.Message, ex.ErrorCode);
            }

            return retVal;
        }
    }
}
