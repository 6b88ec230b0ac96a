/*
 * Empty data contract returned from SendStreamsAsync; it declares no members of its own to
 * serialize.
 */
using Obrotro.Networking.WebSocket;
using Obrotro.Networking.WebSocket.Core;
using Obrotro.Diagnostics.Tracing;
using Obrotro.Networking.WebSocket.Tracing;

namespace Obrotro.Networking.WebSocket
{
    namespace Rpc
    {
        [System.Runtime.Serialization.DataContract(Namespace = "http://schemas.vendor.example/Obrotro.Networking.WebSocket")]
        public class RpcStreamingSendStreamsReply : DataContract
        {
        }
    }
}
