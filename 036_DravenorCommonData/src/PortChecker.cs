using System.Linq;
using System.Net.NetworkInformation;

namespace Dravenor.Common.Data
{
    public class PortChecker
    {
        public virtual bool IsPortFree(int port)
        {
            var ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            var tcpConnectionInformations = ipGlobalProperties.GetActiveTcpConnections();
            var tcpListeners = ipGlobalProperties.GetActiveTcpListeners();
            // Local ports of active TCP connections and TCP listeners are compared. With none at all,
            // All returns true.
            return tcpConnectionInformations.All(p => p.LocalEndPoint.Port != port)
                && tcpListeners.All(l => l.Port != port);
        }
    }
}
