/*
 * Connects to the host's IAgentMessaging pipe as a client, passing the InstanceContext it is given
 * to the base. Each public method takes the IpcClientLock read lock and calls CheckIpcClientState.
 * It then forwards its arguments to the channel from IpcClient and returns the service's result
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Obrotro.Wem.Common.Data;
using Obrotro.Wem.JsonUtilities;
using Dravenor.Common.Data.Contracts;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Extensions.Threading;

namespace Dravenor.Common.Data.Agent {
    public class AgentMessagingClient : BaseIpcClient<IAgentMessaging> {
        private readonly ILogger _logger;

        /// <summary>
        /// The binding's infinite ReceiveTimeout matches the host's messaging binding, so a
        /// connection that sits waiting for commands is not closed as idle.
        /// </summary>
        public AgentMessagingClient(ILogger logger,InstanceContext context)
            : base(logger,context, new NetNamedPipeBinding() {
                ReceiveTimeout = TimeSpan.MaxValue
            }, GetClientEndpointAddress()) {
            _logger = logger;
        }

        /// <summary>
        /// This is static because it runs inside the base-constructor arguments, where instance
        /// members cannot be used yet. It builds the same net.pipe URI as
        /// AgentHostMessagingEndpoint.
        /// </summary>
        private static EndpointAddress GetClientEndpointAddress() {
            return new EndpointAddress(
                new UriBuilder(Uri.UriSchemeNetPipe, Environment.MachineName, -1,
                    StringObfuscator.Decrypt(AgentServicesSetupInfo.PipeName4Messaging)).ToString());
        }

        public void StartListeningForCommands(uint sessionId) {
            // The read lock covers both the state check and the channel call, so both work against
            // the same IpcClient.
            using (IpcClientLock.GetReadLock()) {
                CheckIpcClientState();
                IpcClient.GetChannel()
                    .StartListeningForCommands(sessionId);
            }
        }

        public void StopListeningForCommands() {
            using (IpcClientLock.GetReadLock()) {
                CheckIpcClientState();
                IpcClient.GetChannel().StopListeningForCommands();
            }

        }

        /// <summary>
        /// The bool comes straight from the service. This client does not check processEvent or
        /// processList.
        /// </summary>
        public bool SetMonitoredUserProcesses(string processEvent, IList<string> processList) {
            using (IpcClientLock.GetReadLock()) {
                CheckIpcClientState();
                return IpcClient.GetChannel().SetMonitoredUserProcesses(processEvent, processList);
            }
        }

        public bool SetMonitoredSessionEvents(long eventsFlag) {
            using (IpcClientLock.GetReadLock()) {
                CheckIpcClientState();
                return IpcClient.GetChannel().SetMonitoredSessionEvents(eventsFlag);
            }
        }
    }
}
