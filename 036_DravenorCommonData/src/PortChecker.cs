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
            // Only local ports of active TCP connections are compared. With no connections at all,
            // All returns true.
            return tcpConnectionInformations.All(p => p.LocalEndPoint.Port != port);
        }
    }
}
