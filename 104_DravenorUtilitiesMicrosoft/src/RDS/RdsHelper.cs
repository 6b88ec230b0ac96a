using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Dravenor.Utilities.Microsoft.RDS
{
    /// <summary>
    /// Remote Desktop Services session queries (Terminal Services API).
    /// </summary>
    public static class RdsHelper
    {
        /// <summary>
        /// Operating system of the remote client, by client product id (0 when unknown).
        /// </summary>
        public enum ClientRemoteOs
        {
            Unknown = 0,
            Windows = 1,
            Epoc = 10,
            OS2 = 11,
            Dos32 = 14,
            Linux = 81,
            MacOS = 82,
            iOS = 83,
            Android = 84,
            BlackBerry = 85,
            WindowsPhone = 86,
            WindowsMobile = 87,
            BlackBerryPlaybook = 88,
            HTML5 = 257,
            Java = 261,
            WindowsCE = 7945
        }

        #region Native

        private static readonly IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;
        private const int WTS_CURRENT_SESSION = -1;
        private const int AF_INET = 2;

        private enum WTS_INFO_CLASS
        {
            WTSInitialProgram = 0,
            WTSApplicationName = 1,
            WTSWorkingDirectory = 2,
            WTSOEMId = 3,
            WTSSessionId = 4,
            WTSUserName = 5,
            WTSWinStationName = 6,
            WTSDomainName = 7,
            WTSConnectState = 8,
            WTSClientBuildNumber = 9,
            WTSClientName = 10,
            WTSClientDirectory = 11,
            WTSClientProductId = 12,
            WTSClientHardwareId = 13,
            WTSClientAddress = 14,
            WTSClientDisplay = 15,
            WTSClientProtocolType = 16
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WTS_CLIENT_ADDRESS
        {
            public int AddressFamily;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] Address;
        }

        [DllImport("wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId, WTS_INFO_CLASS wtsInfoClass, out IntPtr ppBuffer, out int pBytesReturned);

        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr pMemory);

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr phToken);

        [DllImport("wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr WTSOpenServer(string pServerName);

        [DllImport("wtsapi32.dll")]
        private static extern void WTSCloseServer(IntPtr hServer);

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSDisconnectSession(IntPtr hServer, int sessionId, bool bWait);

        [DllImport("kernel32.dll", EntryPoint = "WTSGetActiveConsoleSessionId")]
        private static extern uint NativeWTSGetActiveConsoleSessionId();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Reads one session information block; the reader gets the buffer and its size.
        /// </summary>
        private static T QuerySession<T>(int sessionId, WTS_INFO_CLASS infoClass, Func<IntPtr, int, T> read, T defaultValue)
        {
            IntPtr buffer = IntPtr.Zero;
            try
            {
                int bytes;
                if (!WTSQuerySessionInformation(WTS_CURRENT_SERVER_HANDLE, sessionId, infoClass, out buffer, out bytes) || buffer == IntPtr.Zero)
                    return defaultValue;
                return read(buffer, bytes);
            }
            catch (Exception)
            {
                return defaultValue;
            }
            finally
            {
                if (buffer != IntPtr.Zero) WTSFreeMemory(buffer);
            }
        }

        private static string QuerySessionString(int sessionId, WTS_INFO_CLASS infoClass)
        {
            return QuerySession(sessionId, infoClass, (buffer, bytes) => Marshal.PtrToStringUni(buffer) ?? string.Empty, string.Empty);
        }

        private static int QuerySessionShort(int sessionId, WTS_INFO_CLASS infoClass)
        {
            return QuerySession(sessionId, infoClass, (buffer, bytes) => (int)(ushort)Marshal.ReadInt16(buffer), 0);
        }

        #endregion

        #region Sessions

        /// <summary>
        /// Session id of the calling process.
        /// </summary>
        public static int GetCurrentRdsSessionId()
        {
            using (var process = Process.GetCurrentProcess())
            {
                return process.SessionId;
            }
        }

        /// <summary>
        /// Session attached to the physical console.
        /// </summary>
        public static uint WTSGetActiveConsoleSessionId()
        {
            return NativeWTSGetActiveConsoleSessionId();
        }

        /// <summary>
        /// User logged on in a session, as DOMAIN\user with the domain, or user alone; empty
        /// when the session has no user or cannot be queried.
        /// </summary>
        public static string GetUsernameBySessionId(int sessionId, bool prependDomain)
        {
            var userName = QuerySessionString(sessionId, WTS_INFO_CLASS.WTSUserName);
            if (string.IsNullOrEmpty(userName) || !prependDomain) return userName;

            var domainName = QuerySessionString(sessionId, WTS_INFO_CLASS.WTSDomainName);
            return string.IsNullOrEmpty(domainName) ? userName : domainName + "\\" + userName;
        }

        /// <summary>
        /// Windows identity of the user logged on in a session. Throws when the session has no
        /// user token (no user, or the caller lacks the SE_TCB privilege).
        /// </summary>
        public static WindowsIdentity GetIdentityBySessionId(uint sessionId)
        {
            IntPtr token;
            if (!WTSQueryUserToken(sessionId, out token))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                return new WindowsIdentity(token);
            }
            finally
            {
                CloseHandle(token);
            }
        }

        /// <summary>
        /// Protocol of a session: 0 console, 1 ICA, 2 RDP.
        /// </summary>
        public static int GetSessionProtocolType(int sessionId)
        {
            return QuerySessionShort(sessionId, WTS_INFO_CLASS.WTSClientProtocolType);
        }

        /// <summary>
        /// Disconnects a session of a server (the user stays logged on). False when it fails.
        /// </summary>
        public static bool DisconnectRdsSession(string serverName, int sessionId)
        {
            IntPtr server = IntPtr.Zero;
            try
            {
                server = WTSOpenServer(serverName);
                return WTSDisconnectSession(server, sessionId, false);
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (server != IntPtr.Zero) WTSCloseServer(server);
            }
        }

        #endregion

        #region Current session client

        public static string GetRdsInitialProgram(int sessionId)
        {
            return QuerySessionString(sessionId, WTS_INFO_CLASS.WTSInitialProgram);
        }

        public static string GetCurrentRdsInitialProgram()
        {
            return GetRdsInitialProgram(WTS_CURRENT_SESSION);
        }

        public static string GetCurrentRdsAppName()
        {
            return QuerySessionString(WTS_CURRENT_SESSION, WTS_INFO_CLASS.WTSApplicationName);
        }

        public static string GetCurrentRdsClientName()
        {
            return QuerySessionString(WTS_CURRENT_SESSION, WTS_INFO_CLASS.WTSClientName);
        }

        public static string GetCurrentWinStaName()
        {
            return QuerySessionString(WTS_CURRENT_SESSION, WTS_INFO_CLASS.WTSWinStationName);
        }

        /// <summary>
        /// IPv4 address of the client of the current session; empty for a console session or
        /// another address family.
        /// </summary>
        public static string GetCurrentRdsSessionClntIpAddress()
        {
            return QuerySession(WTS_CURRENT_SESSION, WTS_INFO_CLASS.WTSClientAddress, (buffer, bytes) =>
            {
                var address = (WTS_CLIENT_ADDRESS)Marshal.PtrToStructure(buffer, typeof(WTS_CLIENT_ADDRESS));
                if (address.AddressFamily != AF_INET) return string.Empty;
                // the IPv4 bytes start at offset 2 of the address
                return new IPAddress(new[] { address.Address[2], address.Address[3], address.Address[4], address.Address[5] }).ToString();
            }, string.Empty);
        }

        /// <summary>
        /// Operating system of the client of the current session.
        /// </summary>
        public static ClientRemoteOs GetCurrentUserClientOs()
        {
            return GetCurrentUserClientOsFromId(QuerySessionShort(WTS_CURRENT_SESSION, WTS_INFO_CLASS.WTSClientProductId));
        }

        /// <summary>
        /// Operating system for a client product id; Unknown for an id no system has.
        /// </summary>
        public static ClientRemoteOs GetCurrentUserClientOsFromId(int clientId)
        {
            return Enum.IsDefined(typeof(ClientRemoteOs), clientId) ? (ClientRemoteOs)clientId : ClientRemoteOs.Unknown;
        }

        #endregion
    }
}
