using System.ComponentModel;

namespace Dravenor.Utilities.Microsoft.Windows.Win32APIs
{
    /// <summary>
    /// Printer port redirection ("LPT1:" to a shared printer). Throws a
    /// <see cref="Win32Exception"/> when Windows refuses the call.
    /// </summary>
    public static class NetPortMapping
    {
        private const int RESOURCETYPE_PRINT = 0x2;

        public static void ConnectPort(string portName, string target)
        {
            var resource = new NetworkDriveUtils.NETRESOURCE { dwType = RESOURCETYPE_PRINT, lpLocalName = portName, lpRemoteName = target };
            int result = NetworkDriveUtils.WNetAddConnection2(ref resource, null, null, 0);
            if (result != 0) throw new Win32Exception(result);
        }

        public static void DisconnectPort(string portName, bool force)
        {
            int result = NetworkDriveUtils.WNetCancelConnection2(portName, 0, force);
            if (result != 0) throw new Win32Exception(result);
        }
    }
}
