/*
 * Sends a Wake-on-LAN magic packet for an agent whose network details arrive as a JSON string in
 * the task's LocalParameter. The controller checks the feature toggle and the fields
 * ClientIPV4Address, SubnetV4Mask and MacAddress, then derives the subnet broadcast address from
 * address and mask. It sends the packet both to that broadcast address and straight to the client
 * address over UDP port 9. The task succeeds if either send worked, and the controller's message,
 * not the runner's trace, becomes the TaskResult text.
 */
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Tasks;
using Dravenor.Common.Data.Tasks.Special;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using System;
using System.Net;
using System.Net.Sockets;
using Obrotro.Wem.JsonUtilities;


namespace Dravenor.Agent.Host.Tasks.Controllers.SpecialTasks
{
    public class SendWoLMessageTaskRunner : TaskRunner
    {
        private readonly IAgentHostService m_agentHostService;

        public SendWoLMessageTaskRunner(ILogger logger, IAgentServiceSettings agentServiceSettings, IAgentHostService agentHostService) : base(logger, agentServiceSettings)
        {
            m_agentHostService = agentHostService;
        }

        protected override TaskResult InternalRun(Task task)
        {
            var sendWoLMessageTask = task as SendWoLMessageTask;
            if (sendWoLMessageTask == null)
            {
                throw new ArgumentException(@"sendWoLMessageTask Is null or wrong type", nameof(task));
            }

            var start = DateTime.UtcNow;
            var (result, message) = InternalSendWoLMessageTask(sendWoLMessageTask);
            var end = DateTime.UtcNow;

            // The message from the controller is used as the result text, so the TaskResult
            // explains which check stopped the send or whether a packet went out.
            return new TaskResult(result, message, start, end);
        }

        private (bool result, string message) InternalSendWoLMessageTask(SendWoLMessageTask sendWoLMessageTask)
        {
            Logger.AddEvent(MiscUtils.GetCodePath(), "Execute SendWoLMessageTask Task");
            // A LocalParameter that is not a string becomes null here and is then rejected by the
            // IsNullOrEmpty check in the controller.
            var agentNetworkInformation = sendWoLMessageTask.LocalParameter as string;
            var result = this.SendWoLMessageController(agentNetworkInformation, out var message);
            Logger.AddEvent(MiscUtils.GetCodePath(), $"Execute SendWoLMessageTask Task; Result: {result} - Message: {message}");
            return (result, message);
        }

        /// <summary>
        /// Sends the wo l message.
        /// </summary>
        /// <returns>True if a WakeOnLan packet has been sent.</returns>
        /// <param name="message">Message.</param>
        public bool SendWoLMessageController(string agentNetworkInformation, out string message)
        {
            try
            {
                // Checked first, so while the toggle is off nothing is parsed or sent even for
                // complete network data.
                if (this.AgentServiceSettings.WakeOnLAN.WakeOnLANFeatureToggleEnabled == false)
                {
                    message = "WakeOnLAN feature should be toggled.";
                    Logger.AddWarning(MiscUtils.GetCodePath(), message);
                    return false;
                }

                if (string.IsNullOrEmpty(agentNetworkInformation))
                {
                    message = "The agent network information is missing.";
                    Logger.AddWarning(MiscUtils.GetCodePath(), message);
                    return false;
                }

                // Malformed JSON, or a property that cannot be read as a string below, throws and
                // lands in the catch, which reports false with the exception message.
                dynamic objAgentNetworkInformation = JsonHelper.DeserializeObject(agentNetworkInformation);

                if (objAgentNetworkInformation == null)
                {
                    message = "The agent network information is missing.";
                    Logger.AddWarning(MiscUtils.GetCodePath(), message);
                    return false;
                }

                string clientIPV4Address = objAgentNetworkInformation.ClientIPV4Address;
                string subnetV4Mask = objAgentNetworkInformation.SubnetV4Mask;
                string macAddress = objAgentNetworkInformation.MacAddress;

                // A missing, empty or blank field gives the same message as an absent payload, so
                // the warning text does not tell which check failed.
                if (string.IsNullOrWhiteSpace(clientIPV4Address)
                    || string.IsNullOrWhiteSpace(subnetV4Mask)
                    || string.IsNullOrWhiteSpace(macAddress)
                   )
                {
                    message = "The agent network information is missing.";
                    Logger.AddWarning(MiscUtils.GetCodePath(), message);
                    return false;
                }

                var broadcastAddress = GetBroadcastAddress(clientIPV4Address, subnetV4Mask);
                Logger.AddEvent(MiscUtils.GetCodePath(), $"BroadcastAddress: {broadcastAddress}; macAddress: {macAddress}");
                // Both sends are attempted regardless of each other. SendWOLMessage catches its
                // own errors and returns false, so a failed broadcast does not stop the direct
                // send to the client address.
                var clientSent = SendWOLMessage(macAddress, broadcastAddress.ToString());
                Logger.AddEvent(MiscUtils.GetCodePath(), "Sending message to client v4 address - " + clientIPV4Address + "; macAddress: " + macAddress);
                var clientSentV4 = SendWOLMessage(macAddress, clientIPV4Address);
                var isMessageSent = (clientSent || clientSentV4);
                message = isMessageSent ? "WakeOnLan packet has been sent." : "No WakeOnLan packet has been sent.";
                return isMessageSent;
            }
            catch (Exception ex)
            {
                message = "Unable to send WakeOnLan packet: " + ex.Message;
                Logger.AddException(MiscUtils.GetCodePath(), message);
            }

            // Reached only from the catch block, since every path through the try returns earlier.
            return false;
        }

        /// <summary>
        /// send WOL message
        /// </summary>
        /// <param name="macAddress">Mac address.</param>
        /// <param name="clientIPV4Address">Client ipv4 address.</param>
        private bool SendWOLMessage(string macAddress, string clientIPV4Address)
        {
            try
            {
                // i is the write position in the buffer and keeps advancing across both loops
                // below.
                int i = 0;
                int index;

                // WOL packet contains a 6-bytes header and 16 times a 6-bytes sequence containing the MAC address.
                byte[] bytes = new byte[1024];

                // First 6 bytes should be 0xFF.
                for (index = 0; index < 6; index++)
                {
                    bytes[i] = (byte)(0xFF);
                    i++;
                }

                // Now repeat 16 times the MAC address.
                for (index = 0; index < 16; index++)
                {
                    int macAdressIndex;
                    // MacAddress must be bare hex digits: each pair of characters becomes one
                    // byte. A 12-character value such as 001A2B3C4D5E gives 6 bytes per repeat, so
                    // 6 + 16 × 6 = 102 bytes are filled. Separators such as colons make byte.Parse
                    // throw, and an odd length makes Substring throw; both reach the catch and
                    // return false.
                    for (macAdressIndex = 0; macAdressIndex < macAddress.Length; macAdressIndex += 2)
                    {
                        var hexAdress = macAddress.Substring(macAdressIndex, 2);
                        bytes[i] = byte.Parse(hexAdress, System.Globalization.NumberStyles.HexNumber);
                        i++;
                    }
                }

                // Now send wake up packet.
                int port = 9;
                Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                using (client)
                {
                    // The socket refuses to send to a broadcast address unless this is set; the
                    // direct send to the client address works either way.
                    client.EnableBroadcast = true;
                    // The whole 1024-byte buffer is sent, so everything after the filled packet
                    // goes out as zero bytes.
                    client.SendTo(bytes, new IPEndPoint(IPAddress.Parse(clientIPV4Address), port));
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), $"Unable to send WakeOnLan message: {ex}");
            }

            return false;
        }

        /// <summary>
        /// Gets the broadcast address.
        /// </summary>
        /// <returns>The broadcast address.</returns>
        /// <param name="clientIPV4Address">Client ipv4 address.</param>
        /// <param name="subnetV4Mask">Subnet v mask.</param>
        private IPAddress GetBroadcastAddress(string clientIPV4Address, string subnetV4Mask)
        {
            // IPAddress.Parse throws on malformed text; the exception goes up to the catch in
            // SendWoLMessageController.
            var ipAddress = IPAddress.Parse(clientIPV4Address);
            var subnetMask = IPAddress.Parse(subnetV4Mask);

            // Determine the network portion of the IP.
            int ipAddressAsInteger = BitConverter.ToInt32(ipAddress.GetAddressBytes(), 0);
            int subnetMaskAsInteger = BitConverter.ToInt32(subnetMask.GetAddressBytes(), 0);

            // Determine the Broadcast address.
            return new IPAddress(BitConverter.GetBytes(ipAddressAsInteger | ~subnetMaskAsInteger));
        }
    }
}
