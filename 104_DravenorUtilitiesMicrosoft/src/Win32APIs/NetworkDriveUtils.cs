using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace Dravenor.Utilities.Microsoft.Windows.Win32APIs
{
    /// <summary>
    /// Network drive connections (mpr.dll) and the drive letters in use. Connect, disconnect and
    /// restore throw a <see cref="Win32Exception"/> when Windows refuses the call.
    /// </summary>
    public static class NetworkDriveUtils
    {
        private const int RESOURCETYPE_DISK = 0x1;
        private const int CONNECT_UPDATE_PROFILE = 0x1;
        private const int CONNECT_CMD_SAVECRED = 0x1000;
        private const int NO_ERROR = 0;
        private const int SmbPort = 445;
        private const string MountPoints2 = @"Software\Microsoft\Windows\CurrentVersion\Explorer\MountPoints2";

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct NETRESOURCE
        {
            public int dwScope;
            public int dwType;
            public int dwDisplayType;
            public int dwUsage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        internal static extern int WNetAddConnection2(ref NETRESOURCE netResource, string password, string username, int flags);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        internal static extern int WNetCancelConnection2(string name, int flags, bool force);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetRestoreConnectionW(IntPtr hwnd, string localName);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);

        public static void ConnectDrive(string driveLetter, string target, bool persist)
        {
            ConnectDrive(driveLetter, target, persist, null, null, false);
        }

        /// <summary>
        /// Connects target (a UNC path) to driveLetter ("H:"; null or empty connects without a
        /// letter), with the given credentials when user is set.
        /// </summary>
        public static void ConnectDrive(string driveLetter, string target, bool persist, string user, string password, bool saveCredentials)
        {
            var resource = new NETRESOURCE
            {
                dwType = RESOURCETYPE_DISK,
                lpLocalName = string.IsNullOrEmpty(driveLetter) ? null : driveLetter,
                lpRemoteName = target
            };
            int flags = (persist ? CONNECT_UPDATE_PROFILE : 0) | (saveCredentials ? CONNECT_CMD_SAVECRED : 0);
            int result = WNetAddConnection2(ref resource, password, string.IsNullOrEmpty(user) ? null : user, flags);
            if (result != NO_ERROR) throw new Win32Exception(result);
        }

        /// <summary>Removes the connection of a drive letter ("H:") or UNC path, and its remembered entry.</summary>
        public static void DisconnectDrive(string name, bool force)
        {
            int result = WNetCancelConnection2(name, CONNECT_UPDATE_PROFILE, force);
            if (result != NO_ERROR) throw new Win32Exception(result);
        }

        /// <summary>Reconnects a remembered drive ("H:").</summary>
        public static void RestoreConnection(string driveLetter)
        {
            int result = WNetRestoreConnectionW(IntPtr.Zero, driveLetter);
            if (result != NO_ERROR) throw new Win32Exception(result);
        }

        /// <summary>The server part of a UNC path: "\\srv\share\dir" gives "srv"; anything else gives an empty string.</summary>
        public static string GetServerNameFromUNCPath(string uncPath)
        {
            if (string.IsNullOrEmpty(uncPath) || !uncPath.StartsWith(@"\\")) return string.Empty;
            return uncPath.Substring(2).Split('\\')[0];
        }

        /// <summary>
        /// True when the server of a UNC path accepts a connection on the SMB port within timeout
        /// milliseconds.
        /// </summary>
        public static bool IsSMBAvailable(string uncPath, int timeout)
        {
            string server = GetServerNameFromUNCPath(uncPath);
            if (server.Length == 0) return false;
            try
            {
                using (var client = new TcpClient())
                {
                    var connect = client.ConnectAsync(server, SmbPort);
                    return connect.Wait(timeout) && client.Connected;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Every drive letter in use, as "C:".</summary>
        public static bool GetUsedDrivesLetters(out List<string> driveLetters)
        {
            try
            {
                driveLetters = DriveInfo.GetDrives().Select(d => d.Name.TrimEnd('\\')).ToList();
                return true;
            }
            catch (Exception)
            {
                driveLetters = new List<string>();
                return false;
            }
        }

        /// <summary>The letters ("H:") of the connected network drives, read without touching the network.</summary>
        public static bool GetUsedNetworkDrivesLetters(out List<string> driveLetters)
        {
            Dictionary<string, string> connections;
            bool result = TryGetNetworkConnections(out connections);
            driveLetters = connections.Keys.ToList();
            return result;
        }

        /// <summary>The targets of the connected network drives, upper case and without a trailing backslash.</summary>
        public static bool GetUsedNetworkDrivesTargets(out List<string> targets)
        {
            Dictionary<string, string> connections;
            bool result = TryGetNetworkConnections(out connections);
            targets = connections.Values.Select(t => t.TrimEnd('\\').ToUpper()).ToList();
            return result;
        }

        /// <summary>
        /// Names the network drive shown for target in Explorer (its MountPoints2 entry, where
        /// "\\srv\share" is kept as "##srv#share").
        /// </summary>
        public static bool SetNetworkDriveLabel(string target, string label)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(MountPoints2 + @"\" + target.TrimEnd('\\').Replace('\\', '#')))
                {
                    key.SetValue("_LabelFromReg", label, RegistryValueKind.String);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Drive letter ("H:") to target of each connected network drive.</summary>
        internal static bool TryGetNetworkConnections(out Dictionary<string, string> connections)
        {
            connections = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                for (char letter = 'A'; letter <= 'Z'; letter++)
                {
                    string drive = letter + ":";
                    var remote = new StringBuilder(1024);
                    int length = remote.Capacity;
                    if (WNetGetConnection(drive, remote, ref length) == NO_ERROR) connections[drive] = remote.ToString();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
