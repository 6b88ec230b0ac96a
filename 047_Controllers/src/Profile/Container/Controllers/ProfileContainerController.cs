/*
 * Tracks, for each logged-on user, the capacity and used space of the profile disk volumes that
 * the user's registry values name, and queues these as agent reports. On a logon, NewLogonSession
 * starts a thread that resolves the user's SID from the session token and waits for the user's
 * hive to load. It then fills one statistic from three registry readers and uploads it, and caches
 * the result under the SID in _profileContainerStats. The scheduled InternalRun later prunes cache
 * entries of ended sessions and re-uploads entries older than four hours.
 * UpdateUserProfileContainerDat refreshes a single volume of one cached user on demand. Every read
 * or write of the cache goes through _rwCacheLock, because the logon threads and the scheduled run
 * touch it concurrently.
 */
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Common.Libraries.Report;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Utils;
using Dravenor.Utilities.Extensions.Threading;
using Dravenor.Vuem.Common.Libraries;
using Obrotro.Wem.JsonUtilities;
using Microsoft.Win32;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt;

namespace Profile.Container.Controllers
{
    public class ProfileContainerController : BaseScheduledWorker
    {
        public bool IsFailureInAttachActivities = false;
        /// <summary>
        /// Lists the terminal sessions on the given server. It returns nonzero on success, sets
        /// ppSessionInfo to an array of pCount WtsSessionInfo records, and that array must be
        /// released with WTSFreeMemory.
        /// </summary>
        [DllImport("wtsapi32.dll")]
        static extern int WTSEnumerateSessions(
               IntPtr hServer,
               [MarshalAs(UnmanagedType.U4)] Int32 Reserved,
               [MarshalAs(UnmanagedType.U4)] Int32 Version,
               ref IntPtr ppSessionInfo,
               [MarshalAs(UnmanagedType.U4)] ref Int32 pCount);
        [DllImport("wtsapi32.dll")]
        static extern void WTSFreeMemory(IntPtr pMemory);
        private readonly IAgentServiceSettings _serviceSettings;
        /// <summary>
        /// Queues the built AgentReportData for upload; UploadData is its only user here.
        /// </summary>
        private readonly VuemAgentServiceConfigurationHelper _helper;
        /// <summary>
        /// A zero server handle makes WTSEnumerateSessions enumerate the local machine.
        /// </summary>
        private static readonly IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;

        /// <summary>
        /// Arrives marshalled as a 32-bit integer, so the member order must stay as is: WTSActive
        /// is 0 and WTSInit is 9.
        /// </summary>
        public enum WTS_CONNECTSTATE_CLASS
        {
            WTSActive,
            WTSConnected,
            WTSConnectQuery,
            WTSShadow,
            WTSDisconnected,
            WTSIdle,
            WTSListen,
            WTSReset,
            WTSDown,
            WTSInit
        }

        /// <summary>
        /// Sequential layout with an ANSI string pointer, matching the native record layout, so
        /// Marshal.SizeOf gives the stride for walking the array that WTSEnumerateSessions returns.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WtsSessionInfo
        {
            public Int32 SessionId;
            [MarshalAs(UnmanagedType.LPStr)]
            public String WinStationName;
            public WTS_CONNECTSTATE_CLASS ConnectState;
        }

        /// <summary>
        /// Carries the session id and user name into HandleNewLogonSession, because a thread start
        /// accepts only one object argument.
        /// </summary>
        private sealed class LogonSessionInfo
        {
            public int SessionId;
            public string UserName;
        }

        /// <summary>
        /// The helper is built from the same logger and settings, so report uploads use the same
        /// service configuration that the monitoring checks read.
        /// </summary>
        public ProfileContainerController(ILogger logger, IAgentServiceSettings agentServiceSettings) : base(logger)
        {
            _serviceSettings = agentServiceSettings;
            _helper = new VuemAgentServiceConfigurationHelper(logger, _serviceSettings);
            Logger.AddEvent(MiscUtils.GetCodePath(), "Init ProfileContainerController");
        }

        /// <summary>
        /// Hands the base worker the run period; read as milliseconds, 600000 is ten minutes
        /// between InternalRun calls.
        /// </summary>
        protected override int TimerPeriod()
        {
            return 600000;
        }
        /// <summary>
        /// Cache keyed by user SID, one entry per user. A newer logon of the same user replaces the
        /// older entry. Each entry keeps its session id, the last uploaded statistic, its
        /// aggregation guid and the time it was last updated.
        /// </summary>
        private Dictionary<string, ProfileContainerMonitoringStatisticInternal> _profileContainerStats = new Dictionary<string, ProfileContainerMonitoringStatisticInternal>();
        /// <summary>
        /// Recursion is allowed, so code that already holds the write lock can take it again on the
        /// same thread.
        /// </summary>
        private readonly System.Threading.ReaderWriterLockSlim _rwCacheLock = new System.Threading.ReaderWriterLockSlim(System.Threading.LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// Blocks until HKEY_USERS has a subkey named after the SID, polling roughly every 200 ms.
        /// cnt grows by 200 per pass, whatever time actually passed, and stops after 120000, so at
        /// most 601 polls. The method returns nothing either way, so a hive that never loads only
        /// delays the caller by about two minutes.
        /// </summary>
        protected void WaitForProfileLoad(string usersid)
        {
            using (System.Threading.AutoResetEvent autoEvent = new System.Threading.AutoResetEvent(false))
            {
                if (_serviceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), "Waiting $Users\\" + usersid);
                }
                // Due time 0 and period -1 fire the callback once at once, so the first WaitOne
                // returns immediately. Every later wait simply times out after 200 ms.
                Timer timer = new Timer((obj) =>
                {
                    autoEvent.Set();
                }, null, 0, -1);

                for (int cnt = 0; Registry.Users.OpenSubKey(usersid) == null && cnt <= 120000; cnt += 200)
                {
                    autoEvent.WaitOne(200);
                }
                // The timer is stopped before disposal so that its callback cannot set the event
                // after the using block disposes it.
                timer.Change(-1, -1);
                timer.Dispose();
                if (_serviceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), "Registry Loaded: $Users\\" + usersid);
                }
            }
        }

        public List<NewProfileContainerMonitoringStatistic> _profileContainerEvents = new List<NewProfileContainerMonitoringStatistic>();
        /// <summary>
        /// Re-reads one volume of one user and uploads the cached statistic with the fresh numbers.
        /// It returns false when monitoring is off, when session enumeration fails, or when no
        /// cache entry of the user sits in a live nonzero session. It also returns false when the
        /// statistic lacks the volume or the volume query fails.
        /// </summary>
        public bool UpdateUserProfileContainerDat(string usersid, string volumeguid)
        {
            if (!_serviceSettings.AgentServiceActions.UserProfileContainerMonitorEnabled)
            {
                return false;
            }
            bool ret = true;
            IntPtr server = IntPtr.Zero;
            IntPtr ppSessionInfo = IntPtr.Zero;
            int sessionCount = 0;
            IntPtr currentSession = WTS_CURRENT_SERVER_HANDLE;
            Int32 dataSize = Marshal.SizeOf(typeof(WtsSessionInfo));
            List<uint> activeSession = new List<uint>();

            // 0 = error
            int retVal = WTSEnumerateSessions(currentSession, 0, 1, ref ppSessionInfo, ref sessionCount);

            // Walks the native array by raw address: each record is read at current, which then
            // moves forward by dataSize bytes.
            Int64 current = (Int64)ppSessionInfo;

            if (retVal != 0)
            {
                for (int i = 0; i < sessionCount; i++)
                {
                    WtsSessionInfo si = (WtsSessionInfo)Marshal.PtrToStructure((System.IntPtr)current, typeof(WtsSessionInfo));
                    current += dataSize;
                    activeSession.Add((uint)si.SessionId);
                }
                // The records have been copied into activeSession by now, so the native buffer can
                // be freed before the cache is locked.
                WTSFreeMemory(ppSessionInfo);
                // The write lock is held through the volume query and the upload, and a return
                // inside the block releases it as the using block ends.
                using (_rwCacheLock.GetWriteLock())
                {
                    DateTime UploadTime = DateTime.UtcNow;

                    //get only non-agged current entries of the given user.
                    List<ProfileContainerMonitoringStatisticInternal> userEntries = _profileContainerStats.Where(e => e.Key == usersid && activeSession.Contains(e.Value.SessionId) && e.Value.SessionId != 0).Select(e => e.Value).ToList();
                    // The cache has one value per SID, so this list has at most one element and
                    // userEntries[0] is that user's entry.
                    if (userEntries.Count() > 0)
                    {
                        try
                        {
                            ProfileContainerMonitoringStatisticInternal newEntry = userEntries[0];
                            NewProfileContainerMonitoringStatistic newUpload = newEntry.profileContainerMonitoringStatistic;
                            // volumeguid must be a key that ReportDiskStatus stored, which is the
                            // volume path without its first 10 characters and final backslash,
                            // such as "{abc}" from "\\?\Volume{abc}\".
                            if (!newUpload.diskstatus.ContainsKey(volumeguid))
                            {
                                return false;
                            }
                            DiskStatus status = newUpload.diskstatus[volumeguid];

                            // Rebuilds a volume root from the key, for example "{abc}" becomes
                            // "\\.\Volume{abc}\". GetVolumeCap then looks that string up as a
                            // Win32_Volume name.
                            string path = "\\\\.\\Volume" + volumeguid + "\\";
                            ulong vms, vmu;
                            // GetVolumeCap puts the capacity in its first out value and the used
                            // bytes in its second, so vms is capacity and vmu is used space.
                            if (GetVolumeCap(path, out vms, out vmu))
                            {
                                status.CurrentCapacity = vms;
                                status.CurrentUsedSpace = vmu;
                                newUpload.diskstatus[volumeguid] = status;
                                // Reuses the entry's aggregation guid, so this upload goes out
                                // under the same guid as the entry's earlier reports.
                                UploadData(newUpload, userEntries[0].userName, userEntries[0].userSid, userEntries[0].agid, UploadTime);
                                newEntry.LastUpdateTime = UploadTime;
                                newEntry.profileContainerMonitoringStatistic = newUpload;
                                // The updated entry is stored back under its SID so the next
                                // refresh sees the new time and sizes.
                                _profileContainerStats[newEntry.userSid] = newEntry;
                            }
                            else
                            {
                                Logger.AddWarning(MiscUtils.GetCodePath(), String.Format("{0} Get Volume Capacity Failed", usersid));
                                ret = false;
                            }

                            return ret;
                        }
                        catch (Exception ex)
                        {
                            ret = false;
                            Logger.AddException(MiscUtils.GetCodePath(), String.Format("{0} Get Volume Capacity Failed {1}", usersid, ex.ToString()));
                            return ret;
                        }
                    }
                    else
                    {
                        ret = false;
                    }
                }
            }
            else
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "WTSEnumerateSessions faied.");
                ret = false;
            }
            return ret;
        }
        /// <summary>
        /// Run on every scheduled tick. It enumerates the live sessions and drops cache entries
        /// whose nonzero session has ended. Each remaining entry not updated for more than 240
        /// minutes has all its volumes re-read and is uploaded again. Failures are logged, not
        /// thrown.
        /// </summary>
        private void RefreshAllUserProfiles()
        {
            if (!_serviceSettings.AgentServiceActions.UserProfileContainerMonitorEnabled)
            {
                return;
            }
            try
            {
                IntPtr server = IntPtr.Zero;
                IntPtr ppSessionInfo = IntPtr.Zero;
                int sessionCount = 0;
                IntPtr currentSession = WTS_CURRENT_SERVER_HANDLE;
                Int32 dataSize = Marshal.SizeOf(typeof(WtsSessionInfo));
                List<uint> activeSession = new List<uint>();

                // 0 = error
                int retVal = WTSEnumerateSessions(currentSession, 0, 1, ref ppSessionInfo, ref sessionCount);

                // Same raw walk over the session array as in UpdateUserProfileContainerDat.
                Int64 current = (Int64)ppSessionInfo;

                if (retVal != 0)
                {
                    for (int i = 0; i < sessionCount; i++)
                    {
                        WtsSessionInfo si = (WtsSessionInfo)Marshal.PtrToStructure((System.IntPtr)current, typeof(WtsSessionInfo));
                        current += dataSize;
                        activeSession.Add((uint)si.SessionId);
                    }
                    WTSFreeMemory(ppSessionInfo);
                    // One write lock covers both the pruning and the refresh, so a logon thread
                    // cannot insert an entry between the two passes.
                    using (_rwCacheLock.GetWriteLock())
                    {
                        DateTime UploadTime = DateTime.UtcNow;
                        // Removes entries whose session id no longer appears in the WTS
                        // enumeration, so the cache follows logoffs. Entries with SessionId 0 are never
                        // removed here.
                        foreach (string session in _profileContainerStats.Where(e => !activeSession.Contains(e.Value.SessionId) && e.Value.SessionId != 0).Select(e => e.Key).ToList())
                        {
                            _profileContainerStats.Remove(session);
                        }
                        // Keys are copied first because assigning through the indexer inside the
                        // loop would invalidate a live enumeration of the dictionary.
                        foreach (string session in new List<string>(_profileContainerStats.Keys))
                        {
                            ProfileContainerMonitoringStatisticInternal newEntry = _profileContainerStats[session];
                            // Duration makes the age absolute, so an entry dated more than four
                            // hours in the future after a clock change is refreshed too.
                            if ((UploadTime - newEntry.LastUpdateTime).Duration() > TimeSpan.FromMinutes(240))
                            {
                                // The volume keys are copied for the same reason, since each
                                // status is written back through the indexer inside this loop.
                                foreach (string volumeguid in new List<string>(newEntry.profileContainerMonitoringStatistic.diskstatus.Keys))
                                {
                                    DiskStatus status = newEntry.profileContainerMonitoringStatistic.diskstatus[volumeguid];
                                    string path = "\\\\.\\Volume" + volumeguid + "\\";
                                    ulong vms, vmu;
                                    if (GetVolumeCap(path, out vms, out vmu))
                                    {
                                        // Stored numbers change only when used space moved by more
                                        // than 5% of capacity in either direction. With 100 GB
                                        // capacity and 40 GB stored, 46 GB gives 0.06 and updates,
                                        // while 43 GB gives 0.03 and keeps 40.
                                        if (((double)vmu - (double)status.CurrentUsedSpace) / (double)(vms) > 0.05 || ((double)status.CurrentUsedSpace - (double)vmu) / (double)(vms) > 0.05)
                                        {
                                            status.CurrentCapacity = vms;
                                            status.CurrentUsedSpace = vmu;
                                            newEntry.profileContainerMonitoringStatistic.diskstatus[volumeguid] = status;
                                        }
                                    }
                                }
                                // The time is reset and the entry uploaded even when no volume
                                // changed or a volume query failed, so each entry is re-sent about
                                // every four hours.
                                newEntry.LastUpdateTime = UploadTime;
                                _profileContainerStats[session] = newEntry;
                                UploadData(newEntry.profileContainerMonitoringStatistic, newEntry.userName, newEntry.userSid, newEntry.agid, UploadTime);
                            }
                        }
                    }
                }
                else
                {
                    // Enumeration failure skips both pruning and refresh for this tick; the cache
                    // stays as it was.
                    Logger.AddException(MiscUtils.GetCodePath(), "WTSEnumerateSessions faied.");
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), "RefreshAllUserProfiles Exception:" + ex.ToString());
            }
        }

        /// <summary>
        /// Recursively sums file sizes under a folder and fills currentNode with the files and
        /// subfolders that reach the size minimum. Smaller ones are only counted. It returns the
        /// folder's total byte count.
        /// </summary>
        public ulong ScanLargeFolderFile(string name, ref LargeFileScanNode currentNode)
        {
            ulong length = 0;
            long smallFiles = 0;
            try
            {
                foreach (string file in Directory.GetFiles(name))
                {
                    System.IO.FileInfo f = new System.IO.FileInfo(file);
                    ulong l = (ulong)f.Length;
                    length = length + l;
                    // The minimum is set in megabytes. A setting of 100 gives 104857600 bytes, so
                    // a 50 MB file only raises smallFiles while a 200 MB file becomes a child
                    // node.
                    if (l < (ulong)(_serviceSettings.SystemMonitoring.LargeFileScanSizeMinimum * 1024L * 1024L))
                    {
                        smallFiles++;
                        continue;
                    }
                    // File nodes get the file's own name, no child list, zeros in the two counters
                    // and the byte size.
                    LargeFileScanNode fileNode = new LargeFileScanNode(f.Name, null, 0, 0, l);
                    currentNode.children.Add(fileNode);
                }
                // Each subfolder is scanned in full before the decision, so small subfolders still
                // cost a complete walk and add to length.
                foreach (string dir in Directory.GetDirectories(name))
                {
                    LargeFileScanNode childNode = new LargeFileScanNode(dir, new List<LargeFileScanNode>(), 0, 1, 0);
                    ulong childNodeLength = ScanLargeFolderFile(dir, ref childNode);
                    childNode.length = childNodeLength;
                    length = length + childNodeLength;
                    // Subfolders below the minimum count into the same smallFiles tally as files,
                    // so the summary node counts both.
                    if (childNodeLength < (ulong)(_serviceSettings.SystemMonitoring.LargeFileScanSizeMinimum * 1024L * 1024L))
                    {
                        smallFiles++;
                        continue;
                    }
                    currentNode.children.Add(childNode);
                }
                // Added once per scanned folder that finishes without an exception, carrying the
                // count of small files and folders together.
                LargeFileScanNode smallsFilesNode = new LargeFileScanNode("SmallFiles", null, smallFiles, 2, 0);
                currentNode.children.Add(smallsFilesNode);
                currentNode.length = length;
                string nodename;
                // The node name becomes the last path segment after trimming one trailing
                // backslash, for example "C:\Users\a\" gives "a". A volume root such as
                // "\\?\Volume{abc}\" gives "Volume{abc}".
                nodename = name.EndsWith("\\") ? name.Substring(0, name.Length - 1) : name;
                int index = nodename.LastIndexOf('\\');
                currentNode.name = nodename.Substring(index + 1);
            }
            catch (System.Exception)
            {
            }
            // When an exception occurs, for example access denied on a subfolder, the bytes summed
            // so far are returned. Children already added stay on the node, but the SmallFiles
            // node and the name are not set.
            return length;
        }

        /// <summary>
        /// Returns at once and does the work on a new thread, because the handler may wait about
        /// two minutes for the hive plus a fixed 30 seconds. Each call starts its own thread, with
        /// no limit on how many run at once.
        /// </summary>
        public void NewLogonSession(int session, string username)
        {
            if (!_serviceSettings.AgentServiceActions.UserProfileContainerMonitorEnabled)
            {
                return;
            }
            try
            {
                Thread thr = new Thread(HandleNewLogonSession);
                LogonSessionInfo info = new LogonSessionInfo();
                info.SessionId = session;
                info.UserName = username;
                thr.Start(info);
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), String.Format("Exception {0} - {1} - {2}",
                    session, username, ex.ToString()));
            }
        }

        /// <summary>
        /// Thread body for one logon. It resolves the SID, waits for the hive, and lets the three
        /// readers add volumes to one statistic. Only when at least one volume was added does it
        /// upload the statistic and cache it.
        /// </summary>
        private void HandleNewLogonSession(object state)
        {
            LogonSessionInfo info = (LogonSessionInfo)state;
            int session = info.SessionId;
            string username = info.UserName;
            DateTime LogonTime;
            NewProfileContainerMonitoringStatistic newUpload = new NewProfileContainerMonitoringStatistic();
            string userSid = string.Empty;
            System.IntPtr pToken = IntPtr.Zero;

            // Without a token the SID cannot be resolved, so the logon is logged and dropped
            // without any report or cache entry.
            if (!Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt.ProcessUtilities.GetRemoteUserToken((uint)session, ref pToken))
            {
                Logger.AddException(MiscUtils.GetCodePath(), "CaptureUserToken faied.: " + username);
                return;
            }
            WindowsIdentity securityID = new WindowsIdentity(pToken);
            // WindowsIdentity holds its own copy of the token, so the session token is closed here.
            Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt.ProcessUtilities.CloseHandle(pToken);
            userSid = securityID.User.Value;
            Logger.AddEvent(MiscUtils.GetCodePath(), String.Format("New Logon Sid = {0}(username={1})", userSid, username));
            // The per-user readers and the later HKEY_USERS writes in ReportDiskStatus need the
            // user's hive to be present.
            WaitForProfileLoad(userSid);
            Thread.Sleep(30000);
            LogonTime = DateTime.UtcNow;
            // The three readers add to one diskstatus dictionary, so their order decides which one
            // stores a volume first. ReportDiskStatus uses Add, so a later reader naming the same
            // volume throws inside its own try and only logs it.
            if (ReportFSLogixStatus(ref newUpload, username, userSid, session, LogonTime))
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "ReportFSLogixStatus done for: " + username);
            }
            if (ReportProfileSpaceControlStatus(ref newUpload, username, userSid, session, LogonTime))
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "ReportProfileSpaceControlStatus done for: " + username);
            }
            if (ReportCVADStatus(ref newUpload, username, userSid, session, LogonTime))
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "ReportCVADStatus done for: " + username);
            }
            // No volume was found or measured, so nothing is uploaded and nothing is cached for
            // this user.
            if (newUpload.diskstatus.Count() == 0)
            {
                return;
            }
            // A fresh aggregation guid per logon; it is stored in the cache entry, and later
            // refreshes upload with the entry's agid.
            Guid upload = Guid.NewGuid();
            UploadData(newUpload, username, userSid, upload, LogonTime);
            ProfileContainerMonitoringStatisticInternal newEntry = new ProfileContainerMonitoringStatisticInternal(userSid,
                username,
                (uint)session,
                newUpload,
                upload,
                LogonTime);
            // Any earlier entry for the same SID, for example from a previous session of the user,
            // is replaced.
            using (_rwCacheLock.GetWriteLock())
            {
                _profileContainerStats[userSid] = newEntry;
            }
        }
        /// <summary>
        /// Wraps the statistic as a UserProfileContainerMonitoringStatistic report tied to the user
        /// and the aggregation guid, and queues it with the scheduled upload option.
        /// </summary>
        private void UploadData(NewProfileContainerMonitoringStatistic stats, string username, string userSid, Guid uploadGuid, DateTime time)
        {
            AgentReportData data = new AgentReportData();
            data.EventType = AgentReportEventType.UserProfileContainerMonitoringStatistic;
            data.EventTime = time;
            data.UserSid = userSid;
            data.UserName = username;
            data.AggregationGuid = uploadGuid;
            data.SetExtendableData(stats);
            data.OverwriteLastReport = true;
            _helper.AddNewAgentReport(data, AgentReportUploadSchedule.Schedule);

        }
        protected override void InternalRun()
        {
            try
            {
                // The abort catch logs nothing. The runtime raises ThreadAbortException again at
                // the end of that catch block unless the abort is reset.
                RefreshAllUserProfiles();
            }
            catch (System.Threading.ThreadAbortException )
            {
                
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }
        /// <summary>
        /// Reports the space-control volume as disk type 1. It returns true whenever the registry
        /// values were read, even when location or guid is empty or the report threw. It returns
        /// false only when the reader failed.
        /// </summary>
        private bool ReportProfileSpaceControlStatus(ref NewProfileContainerMonitoringStatistic stats, string userName, string sid, int session, DateTime uploadTime)
        {
            int status;
            string location;
            int limit;
            int dbenabled;
            string guid;
            if (GetSpaceControlMonitorValue(sid, out status, out location, out dbenabled, out limit, out guid))
            {
                try
                {
                    // Both values are needed: location is the volume path and guid is the device
                    // name stored with the status.
                    if (!String.IsNullOrEmpty(location) && !String.IsNullOrEmpty(guid))
                    {
                        ReportDiskStatus(ref stats, 1, location, status, limit, guid, uploadTime, sid);
                    }
                }
                catch (Exception ex)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), String.Format("User {0}: reporting space control failed{1}", userName, ex.ToString()));
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Same flow as ReportProfileSpaceControlStatus, but with GetFSLogixMonitorValue and disk
        /// type 0.
        /// </summary>
        private bool ReportFSLogixStatus(ref NewProfileContainerMonitoringStatistic stats, string userName, string sid, int session, DateTime uploadTime)
        {
            int status;
            string location;
            int limit;
            int dbenabled;
            string vhdName;
            if (GetFSLogixMonitorValue(sid, out status, out location, out dbenabled, out limit, out vhdName))
            {
                try
                {
                    if (!String.IsNullOrEmpty(location) && !String.IsNullOrEmpty(vhdName))
                    {
                        ReportDiskStatus(ref stats, 0, location, status, limit, vhdName, uploadTime, sid);
                    }
                }
                catch (Exception ex)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), String.Format("User {0}: reporting FSLogix failed{1}", userName, ex.ToString()));
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// One CVAD registry read can yield up to three disks: type 2 from the full path and device
        /// name, type 3 from the GUID path and disk GUID, type 4 from the disk status value and
        /// in-use GUID. All three share the same limited and limit values.
        /// </summary>
        private bool ReportCVADStatus(ref NewProfileContainerMonitoringStatistic stats, string userName, string sid, int session, DateTime uploadTime)
        {
            int status;
            string location;
            int limit;
            string dbenabled;
            string guid;
            string guidpath;
            string inuse;
            string devicename;
            if (GetCVADMonitorValue(sid, out status, out location, out guidpath, out dbenabled, out limit, out devicename, out guid, out inuse))
            {
                try
                {
                    // Each ReportDiskStatus call cuts 10 characters from its path. A value of 10
                    // characters or fewer throws, and the later calls in this block are then
                    // skipped by the catch.
                    if (!String.IsNullOrEmpty(location) && !String.IsNullOrEmpty(devicename))
                    {
                        ReportDiskStatus(ref stats, 2, location, status, limit, devicename, uploadTime, sid);
                    }
                    if (!String.IsNullOrEmpty(guidpath) && !String.IsNullOrEmpty(guid))
                    {
                        ReportDiskStatus(ref stats, 3, guidpath, status, limit, guid, uploadTime, sid);
                    }
                    if (!String.IsNullOrEmpty(dbenabled) && !String.IsNullOrEmpty(inuse))
                    {
                        ReportDiskStatus(ref stats, 4, dbenabled, status, limit, inuse, uploadTime, sid);
                    }
                }
                catch (Exception ex)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), String.Format("User {0}: reporting CVAD failed{1}", userName, ex.ToString()));
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Requires the vendor profile manager key under HKLM\SOFTWARE. Then it reads the per-user
        /// values from HKLM\&lt;sid&gt;\profilecontainer\profile. Missing values are logged and
        /// keep their defaults: limited -1, limit 0, empty strings. A missing per-user key gives
        /// false, and so does any exception.
        /// </summary>
        private bool GetSpaceControlMonitorValue(string sid, out int limited, out string location, out int dbenabled, out int limit, out string guid)
        {
            limited = -1;
            dbenabled = 1;
            location = string.Empty;
            guid = string.Empty;
            limit = 0;
            bool ret = true;

            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obrotro\UserprofileManager"))
                {
                    if (key != null)
                    {
                        var v = key.GetValue("ProfileSpaceDbEnabled", null);
                        // Only the exact string "false" switches dbenabled to 0; any other value
                        // or none leaves it at 1.
                        if (v != null && v.ToString() == "false")
                        {
                            dbenabled = 0;
                        }
                    }
                    else
                    {
                        Logger.AddEvent(MiscUtils.GetCodePath(), "ERROR: Profile Management configuration is not found.");
                        return false;
                    }
                }

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(String.Format(@"{0}\profilecontainer\profile", sid)))
                {
                    if (key != null)
                    {
                        var v = key.GetValue("UserProfileLocation", null);
                        if (v != null)
                        {
                            // Convert.ToInt32 throws on a non-numeric value, and the outer catch
                            // then makes the whole read return false.
                            limited = Convert.ToInt32(v);
                        }
                        else
                        {
                            Logger.AddWarning(MiscUtils.GetCodePath(), "Space control key UserProfileLocation is not found for user sid: " + sid);
                        }

                        v = key.GetValue("UserProfileGuid", null);
                        if (v != null)
                        {
                            guid = v.ToString();
                        }
                        else
                        {
                            Logger.AddWarning(MiscUtils.GetCodePath(), "Space control key UserProfileGuid is not found for user sid: " + sid);
                        }

                        v = key.GetValue("FullProfileVirtualDiskGuid", null);
                        if (v != null)
                        {
                            // limit becomes 1 only when the full profile disk GUID equals the user
                            // profile GUID; otherwise it stays 0.
                            if (guid == v.ToString())
                            {
                                limit = 1;
                            }
                        }
                        else
                        {
                            Logger.AddWarning(MiscUtils.GetCodePath(), "Space control key HOMEDRIVE is not found for user sid: " + sid);
                        }

                        v = key.GetValue("FullProfileVirtualDiskLocation", null);
                        if (v != null)
                        {
                            location = v.ToString();
                        }
                        else
                        {
                            Logger.AddWarning(MiscUtils.GetCodePath(), "Space control key FullProfileVirtualDiskLocation is not found for user sid: " + sid);
                        }
                    }
                    else
                    {
                        ret = false;
                        Logger.AddEvent(MiscUtils.GetCodePath(), "INFO: no space control profile for user sid: " + sid);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), "ERROR: getting space control profile size failed " + ex.ToString());
                return false;
            }
            return ret;
        }

        /// <summary>
        /// Same reads as GetSpaceControlMonitorValue, but gated on the FSLogix profiles key. The
        /// user GUID is returned as vhdName. Both readers open the same per-SID key, so with both
        /// gate keys present they return the same location and identifier.
        /// </summary>
        private bool GetFSLogixMonitorValue(string sid, out int limited, out string location, out int dbenabled, out int limit, out string vhdName)
        {
            limited = -1;
            dbenabled = 1;
            location = string.Empty;
            vhdName = string.Empty;
            limit = 0;
            bool ret = true;

            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\FSLogix\Profiles"))
                {
                    if (key != null)
                    {
                        var v = key.GetValue("ProfileSpaceDbEnabled", null);
                        if (v != null && v.ToString() == "false")
                        {
                            dbenabled = 0;
                        }
                    }
                    else
                    {
                        Logger.AddEvent(MiscUtils.GetCodePath(), "ERROR: FSLogix configuration is not found.");
                        return false;
                    }
                }

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(String.Format(@"{0}\profilecontainer\profile", sid)))
                {
                    vhdName = string.Empty;

                    if (key != null)
                    {
                        var v = key.GetValue("UserProfileLocation", null);
                        if (v != null)
                        {
                            limited = Convert.ToInt32(v);
                        }
                        else
                        {
                            Logger.AddWarning(MiscUtils.GetCodePath(), "Space control key UserProfileLocation is not found for user sid: " + sid);
                        }

                        v = key.GetValue("UserProfileGuid", null);
                        if (v != null)
                        {
                            vhdName = v.ToString();
                        }
                        else
                        {
                            Logger.AddWarning(MiscUtils.GetCodePath(), "Space control key UserProfileGuid is not found for user sid: " + sid);
                        }

                        v = key.GetValue("FullProfileVirtualDiskGuid", null);
                        if (v != null)
                        {
                            if (vhdName == v.ToString())
                            {
                                limit = 1;
                            }
                        }
                        else
                        {
                            Logger.AddWarning(MiscUtils.GetCodePath(), "Space control key HOMEDRIVE is not found for user sid: " + sid);
                        }

                        v = key.GetValue("FullProfileVirtualDiskLocation", null);
                        if (v != null)
                        {
                            location = v.ToString();
                        }
                        else
                        {
                            Logger.AddWarning(MiscUtils.GetCodePath(), "Space control key FullProfileVirtualDiskLocation is not found for user sid: " + sid);
                        }
                    }
                    else
                    {
                        ret = false;
                        Logger.AddEvent(MiscUtils.GetCodePath(), "INFO: no space control profile for user sid: " + sid);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), "ERROR: getting space control profile size failed " + ex.ToString());
                return false;
            }
            return ret;
        }

        private bool GetCVADMonitorValue(string sid, out int limited, out string location, out string guidpath, out string dbenabled, out int limit, out string devicename, out string guid, out string inuse)
        {
            limited = -1;
            location = string.Empty;
            guidpath = string.Empty;
            dbenabled = string.Empty;
            limit = 0;
            devicename = string.Empty;
            guid = string.Empty;
            inuse = string.Empty;
            bool ret = true;

            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(String.Format(@"{0}\wfshell\user", sid)))
                {
                    if (key != null)
                    {
                        var v = key.GetValue("FlipFlopCurrentProfileDiskSize", null);
                        if (v != null)
                        {
                            limited = Convert.ToInt32(v);
                        }
                        else
                        {
                            Logger.AddWarning(MiscUtils.GetCodePath(), "CVAD key FlipFlopCurrentProfileDiskSize is not found for user sid: " + sid);
                        }

                        v = key.GetValue("CurrentProfileDiskEnabled", null);
                        if (v != null)
                        {
                            // The flag is inverted: CurrentProfileDiskEnabled 1 gives limit 0,
                            // while 0 or any other number gives limit 1.
                            limit = Convert.ToInt32(v) == 1 ? 0 : 1;
                        }
                        else
                        {
                            Logger.AddWarning(MiscUtils.GetCodePath(), "CVAD key CurrentProfileDiskEnabled is not found for user sid: " + sid);
                        }

                        v = key.GetValue("FlipFlopProfileDiskFullPath", null);
                        if (v != null)
                        {
                            location = v.ToString();
                        }
                        else
                        {
                            Logger.AddWarning(MiscUtils.GetCodePath(), "CVAD key FlipFlopProfileDiskFullPath is not found for user sid: " + sid);
                        }

                        v = key.GetValue("FlipFlopProfileDiskGuidPath", null);
                        if (v != null)
                        {
                            guidpath = v.ToString();
                        }
                        else
                        {
                            Logger.AddWarning(MiscUtils.GetCodePath(), "CVAD key FlipFlopProfileDiskGuidPath is not found for user sid: " + sid);
                        }

                        v = key.GetValue("FlipFlopCurrentProfileDiskStatus", null);
                        if (v != null)
                        {
                            dbenabled = v.ToString();
                        }
                        else
                        {
                            Logger.AddWarning(MiscUtils.GetCodePath(), "CVAD key FlipFlopCurrentProfileDiskStatus is not found for user sid: " + sid);
                        }

                        v = key.GetValue("ProfileDiskGuid", null);
                        if (v != null)
                        {
                            guid = v.ToString();
                        }
                        else
                        {
                            Logger.AddWarning(MiscUtils.GetCodePath(), "CVAD key ProfileDiskGuid is not found for user sid: " + sid);
                        }

                        v = key.GetValue("InUseProfileDiskGuid", null);
                        if (v != null)
                        {
                            inuse = v.ToString();
                        }
                        else
                        {
                            Logger.AddWarning(MiscUtils.GetCodePath(), "CVAD key InUseProfileDiskGuid is not found for user sid: " + sid);
                        }

                        v = key.GetValue("ProfileDiskDeviceName", null);
                        if (v != null)
                        {
                            devicename = v.ToString();
                        }
                        else
                        {
                            Logger.AddWarning(MiscUtils.GetCodePath(), "CVAD key ProfileDiskDeviceName is not found for user sid: " + sid);
                        }
                    }
                    else
                    {
                        ret = false;
                        Logger.AddEvent(MiscUtils.GetCodePath(), "INFO: no user flip flop policy setting for user sid: " + sid);
                    }
                }
                return ret;
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), "ERROR: getting flip flop user profile size failed " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Measures one volume and adds a DiskStatus, holding one AttachActivity, to stats under
        /// the volume name. For types 0 and 2 on a volume used above the configured percentage, it
        /// also attaches a large-file scan at most once a day per user. When the volume cannot be
        /// measured it only logs.
        /// </summary>
        private void ReportDiskStatus(ref NewProfileContainerMonitoringStatistic stats, int type, string path, int limited, int limit, string devicename, DateTime LogonTime, string caller)
        {
            RegistryKey registryKey;
            DateTime lastLargeFileScanTime;

            // path is expected to be a volume root, and the key is the path without its first 10
            // characters and last one: "\\?\Volume{abc}\" becomes "{abc}", the form
            // UpdateUserProfileContainerDat rebuilds.
            string volumeName = path.Substring(10);
            ulong lpFreeBytesAvailable;
            ulong lpTotalNumberOfBytes;
            volumeName = volumeName.Substring(0, volumeName.Length - 1);
            // Case-sensitive substring test, so ".vhdx" names also count while ".VHD" does not.
            int isVhd = devicename.Contains(".vhd") ? 1 : 0;
            // Despite their names, lpFreeBytesAvailable receives the capacity and
            // lpTotalNumberOfBytes the used bytes, because of how GetVolumeCap fills its out
            // values.
            if (GetVolumeCap(path, out lpFreeBytesAvailable, out lpTotalNumberOfBytes))
            {
                AttachActivity activity = new AttachActivity(limited, limit, lpFreeBytesAvailable, lpTotalNumberOfBytes, LogonTime, System.Environment.MachineName);
                DiskStatus status = new DiskStatus(isVhd, lpFreeBytesAvailable, lpTotalNumberOfBytes, type, devicename);
                Logger.AddEvent(MiscUtils.GetCodePath(), "check current profile state:" + _serviceSettings.SystemMonitoring.LargeFileScanEnabled.ToString() +
                   ", folder type:" + type +
                   ", used bytes:" + lpTotalNumberOfBytes +
                   ", lpFreeBytesAvailable:"    + lpFreeBytesAvailable + 
                  ", Minimum Percentage" + _serviceSettings.SystemMonitoring.LargeFileScanDiskUsageMinimum);

                // get large frolder file info
                if (_serviceSettings.SystemMonitoring.LargeFileScanEnabled && (lpTotalNumberOfBytes * 100d / lpFreeBytesAvailable > _serviceSettings.SystemMonitoring.LargeFileScanDiskUsageMinimum))
                {
                    // Reached only when scanning is enabled and used*100/capacity exceeds the
                    // minimum percentage: 8 GB used of 10 GB gives 80. Of these volumes, only
                    // types 0 and 2 are scanned.
                    if (type == 2 || type == 0)
                    {
                        LargeFileScanNode rootNode = null;
                        // use hkcu need regular update
                        registryKey = Registry.Users.OpenSubKey(caller + @"\Software\Obrotro\ProfMgr\Profile Container", true);
                        // The key lives in the user's hive under HKEY_USERS\<sid>, which is why
                        // HandleNewLogonSession waits for that hive. When the key is missing it is
                        // created and opened again.
                        if ( registryKey == null )
                        {
                            Logger.AddWarning(MiscUtils.GetCodePath(), "Current User can't reg Key.");
                            Registry.Users.CreateSubKey(caller + @"\Software\Obrotro\ProfMgr\Profile Container", true);
                            registryKey = Registry.Users.OpenSubKey(caller + @"\Software\Obrotro\ProfMgr\Profile Container", true);
                        }

                        DateTime currentTime = DateTime.UtcNow;
                        if (registryKey != null)
                        {
                            object regTime = registryKey.GetValue("LastUploadOfLargeFileScan");
                            if (regTime != null)
                            {
                                // The stamp is written with DateTime.ToString and parsed with
                                // Convert.ToDateTime, both in the current culture. A value that
                                // does not parse throws out of this method, and nothing is added
                                // for this volume.
                                lastLargeFileScanTime = Convert.ToDateTime(Convert.ToString(regTime));
                                Logger.AddEvent(MiscUtils.GetCodePath(), "current time is:" + currentTime + " and Last RegKey time is:" + lastLargeFileScanTime);
                                // Rescans only when the last scan is over one day old, for example
                                // 25 hours. Within that day the activity carries no scan data.
                                if ((currentTime - lastLargeFileScanTime).TotalDays > 1)
                                {
                                    rootNode = new LargeFileScanNode(devicename, new List<LargeFileScanNode>(), 0, 1, 0);
                                    // The root node's name is replaced during the scan by the
                                    // volume path's last segment, so devicename stays only if the
                                    // scan throws early.
                                    ScanLargeFolderFile(path, ref rootNode);
                                    LargeFileScan data = new LargeFileScan(_serviceSettings.SystemMonitoring.LargeFileScanSizeMinimum,
                                        _serviceSettings.SystemMonitoring.LargeFileScanDiskUsageMinimum, rootNode);
                                    activity.LargeFolderAndFileScan = JsonHelper.SetReportData(data);

                                    // use hkcu need regular update
                                    registryKey.SetValue("LastUploadOfLargeFileScan", DateTime.UtcNow.ToString());
                                }
                            }
                            else
                            {
                                Logger.AddWarning(MiscUtils.GetCodePath(), "Current User missed timestamp and get large Folder File.");
                                rootNode = new LargeFileScanNode(devicename, new List<LargeFileScanNode>(), 0, 1, 0);
                                ScanLargeFolderFile(path, ref rootNode);
                                LargeFileScan data = new LargeFileScan(_serviceSettings.SystemMonitoring.LargeFileScanSizeMinimum,
                                    _serviceSettings.SystemMonitoring.LargeFileScanDiskUsageMinimum, rootNode);
                                activity.LargeFolderAndFileScan = JsonHelper.SetReportData(data);

                                // use hkcu need regular update
                                registryKey.SetValue("LastUploadOfLargeFileScan", DateTime.UtcNow.ToString());
                            }
                            // The key is closed on both branches that opened it; the failure
                            // branch below has no key to close.
                            registryKey.Close();
                        }
                        else
                        {
                            Logger.AddException(MiscUtils.GetCodePath(), "Failed to open classic VHD registry.");
                        }
                    }
                }

                // Add throws when this volume name is already present from an earlier reader in
                // the same statistic, and the caller's catch then logs it.
                status.AttachActivities.Add(activity);
                stats.diskstatus.Add(volumeName, status);
            } else
            {
                Logger.AddWarning(MiscUtils.GetCodePath(), "GetVolumeInfoKbFromWin32_Volume: can't get driver space info");
            }
        }
        /// <summary>
        /// Queries Win32_Volume for a volume whose Name equals VolumePath. The first out value
        /// receives its Capacity and the second Capacity minus FreeSpace, so used bytes. It returns
        /// true only when a volume matched; exceptions are logged and give false with both values
        /// 0.
        /// </summary>
        private bool GetVolumeCap(string VolumePath, out ulong freeSpace, out ulong totalSpace)
        {
            freeSpace = 0;
            totalSpace = 0;
            try
            {
                // WQL string literals treat backslash as an escape, so each backslash is doubled
                // and each single quote escaped before the path goes into the quoted Name
                // comparison.
                string volumename = VolumePath.Replace("\\", "\\\\").Replace("'", "\\'");
                ManagementObjectSearcher search = new ManagementObjectSearcher(new ObjectQuery("select * from Win32_Volume where Name = '" + volumename + "'"));
                // The count and the loop each call Get, so the query runs twice; only the first
                // matching object is read before returning.
                if (search.Get().Count > 0)
                {
                    foreach (System.Management.ManagementObject service in search.Get())
                    {
                        freeSpace = Convert.ToUInt64(service["Capacity"]);
                        // With Capacity 100 GB and FreeSpace 30 GB the second value is 70 GB. A
                        // FreeSpace larger than Capacity would wrap around the unsigned type.
                        totalSpace = freeSpace - Convert.ToUInt64(service["FreeSpace"]);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), "Get Single Volume Descriptoin :" + ex.ToString());
            }
            return false;
        }
    }
}
