/*
 * Client for the cache sync service over a named pipe on the local machine. Each call takes the
 * shared IPC client lock for reading, checks the client state, and forwards the call and its out
 * report through the channel.
 */
using System;
using System.ServiceModel;
using Dravenor.Common.Data.Contracts;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Extensions.Threading;

namespace Dravenor.Common.Data.Agent
{
    public class CacheSyncInterfaceClient : BaseIpcClient<ICacheSyncProxy>, ICacheSyncProxy
    {
        private const string CacheSyncServiceName = "CacheSyncService";

        public CacheSyncInterfaceClient(ILogger logger) : base(logger, new NetNamedPipeBinding(), GetEndpoint())
        {
        }

        public bool SynchronizeAndGetReport(out string report, bool reinitialize)
        {
            // A read lock lets several calls share the client at once while keeping out anything
            // that holds its write lock.
            using (IpcClientLock.GetReadLock())
            {
                CheckIpcClientState();
                return IpcClient.GetChannel().SynchronizeAndGetReport(out report, reinitialize);
            }
        }

        public bool RefreshAgentServiceSettings(out string report)
        {
            using (IpcClientLock.GetReadLock())
            {
                CheckIpcClientState();
                return IpcClient.GetChannel().RefreshAgentServiceSettings(out report);
            }
        }

        private static EndpointAddress GetEndpoint()
        {
            return new EndpointAddress(new UriBuilder(Uri.UriSchemeNetPipe, Environment.MachineName, -1,
                CacheSyncServiceName).ToString());
        }
    }
}
