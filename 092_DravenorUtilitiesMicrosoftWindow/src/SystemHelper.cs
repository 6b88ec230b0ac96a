using System;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace Dravenor.Utilities.Microsoft.Windows.Helpers
{
    /// <summary>
    /// Facts about this machine: OS, model, boot time, session host role, PVS image mode and its
    /// network addresses. Network facts come from System.Net.NetworkInformation, the rest from WMI.
    /// </summary>
    public static class SystemHelper
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetShortPathName(string longPath, StringBuilder shortPath, int bufferSize);

        /// <summary>
        /// True when the machine boots from a shared (standard mode) PVS image: the personality
        /// file at the root of the system drive names the disk mode, S for shared, P for private.
        /// </summary>
        public static bool RunningInaSharedPVSImage
        {
            get
            {
                string personality = (Environment.GetEnvironmentVariable("SystemDrive") ?? "C:") + @"\Personality.ini";
                if (!File.Exists(personality)) return false;
                return File.ReadAllLines(personality)
                    .Select(line => line.Trim().TrimStart('_', '$'))
                    .Any(line => line.StartsWith("DiskMode=", StringComparison.OrdinalIgnoreCase)
                                 && line.Substring("DiskMode=".Length).Trim().StartsWith("S", StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>The OS name (for example "Microsoft Windows 10 Enterprise").</summary>
        public static string getOSInfo()
        {
            try
            {
                string caption = QueryWmi("SELECT Caption FROM Win32_OperatingSystem", "Caption") as string;
                if (!string.IsNullOrEmpty(caption)) return caption.Trim();
            }
            catch (Exception)
            {
            }
            return Environment.OSVersion.VersionString;
        }

        /// <summary>True on a session host, where Remote Desktop runs in application server mode.</summary>
        public static bool IsRdsHost()
        {
            try
            {
                object mode = QueryWmi("SELECT TerminalServerMode FROM Win32_TerminalServiceSetting", "TerminalServerMode", @"root\cimv2\TerminalServices");
                return mode != null && Convert.ToInt32(mode) == 1;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string GetComputerModel()
        {
            return (QueryWmi("SELECT Model FROM Win32_ComputerSystem", "Model") as string)?.Trim() ?? string.Empty;
        }

        /// <summary>Last boot time in UTC, or null when WMI can't tell.</summary>
        public static DateTime? GetSystemLastBootUpTime()
        {
            try
            {
                string bootTime = QueryWmi("SELECT LastBootUpTime FROM Win32_OperatingSystem", "LastBootUpTime") as string;
                return string.IsNullOrEmpty(bootTime) ? (DateTime?)null : ManagementDateTimeConverter.ToDateTime(bootTime).ToUniversalTime();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The 8.3 form of an existing path, or the path itself when it has none.</summary>
        public static string GetShortPath(string path)
        {
            var shortPath = new StringBuilder(1024);
            int length = GetShortPathName(path, shortPath, shortPath.Capacity);
            return length > 0 && length < shortPath.Capacity ? shortPath.ToString() : path;
        }

        /// <summary>The IPv4 address of the main interface, or null when no interface is up.</summary>
        public static IPAddress GetIpAddress()
        {
            NetworkInterface main = GetMainInterface();
            return main == null ? null : GetIPv4(main)?.Address;
        }

        /// <summary>The hardware address of the main interface (PhysicalAddress.None without one).</summary>
        public static PhysicalAddress GetMacAddress()
        {
            return GetMainInterface()?.GetPhysicalAddress() ?? PhysicalAddress.None;
        }

        /// <summary>The interface with that Id, or null.</summary>
        public static NetworkInterface GetPhysicalNetworkInterfaceById(string interfaceId)
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(nic => string.Equals(nic.Id, interfaceId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The IPv4 address of the interface with that Id, or an empty string.</summary>
        public static string GetNetworkInterfaceByInterfaceId(string interfaceId)
        {
            NetworkInterface nic = GetPhysicalNetworkInterfaceById(interfaceId);
            return nic == null ? string.Empty : GetIPv4(nic)?.Address.ToString() ?? string.Empty;
        }

        /// <summary>
        /// The interface this machine uses to reach host:port, chosen by the routing table (a UDP
        /// socket is connected, which sends nothing). Returns an object with FqdnHostname,
        /// InterfaceName, LocalAddress, SubnetMask, OsReportedMacAddress and FriendlyInterfaceGuid,
        /// or null when no local interface holds the route's address.
        /// </summary>
        public static dynamic GetConnectingInterface(string host, int port)
        {
            foreach (IPAddress target in Dns.GetHostAddresses(host).OrderBy(a => a.AddressFamily != AddressFamily.InterNetwork))
            {
                IPAddress local;
                using (var socket = new Socket(target.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.Connect(target, port);
                    local = ((IPEndPoint)socket.LocalEndPoint).Address;
                }
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    UnicastIPAddressInformation address = nic.GetIPProperties().UnicastAddresses.FirstOrDefault(a => a.Address.Equals(local));
                    if (address == null) continue;

                    IPGlobalProperties global = IPGlobalProperties.GetIPGlobalProperties();
                    dynamic information = new ExpandoObject();
                    information.FqdnHostname = string.IsNullOrEmpty(global.DomainName) ? global.HostName : global.HostName + "." + global.DomainName;
                    information.InterfaceName = nic.Name;
                    information.LocalAddress = local.ToString();
                    information.SubnetMask = address.IPv4Mask?.ToString() ?? string.Empty;
                    information.OsReportedMacAddress = nic.GetPhysicalAddress().ToString();
                    information.FriendlyInterfaceGuid = nic.Id;
                    return information;
                }
            }
            return null;
        }

        /// <summary>
        /// The first interface that is up and not loopback or tunnel, preferring one with a
        /// default gateway.
        /// </summary>
        private static NetworkInterface GetMainInterface()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up
                              && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback
                              && nic.NetworkInterfaceType != NetworkInterfaceType.Tunnel
                              && GetIPv4(nic) != null)
                .OrderBy(nic => nic.GetIPProperties().GatewayAddresses.Any(g => !g.Address.Equals(IPAddress.Any)) ? 0 : 1)
                .FirstOrDefault();
        }

        private static UnicastIPAddressInformation GetIPv4(NetworkInterface nic)
        {
            return nic.GetIPProperties().UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
        }

        private static object QueryWmi(string query, string property, string scope = @"root\cimv2")
        {
            using (var searcher = new ManagementObjectSearcher(scope, query))
            using (ManagementObjectCollection results = searcher.Get())
            {
                foreach (ManagementBaseObject result in results)
                {
                    return result[property];
                }
            }
            return null;
        }
    }
}
