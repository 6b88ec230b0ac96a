/*
 * Builds the two RPC endpoints of a streamer for the IRpcStreamer contract: an inbound service and
 * an outbound proxy. The inbound service creates an RpcStreamerService bound to this instance for
 * each connection. A non-null serviceId is assigned to both endpoints so they share one id.
 */
using Obrotro.Diagnostics.Tracing;
using Obrotro.Networking.WebSocket.Tracing;

namespace Obrotro.Networking.WebSocket.Rpc
{
    public partial class RpcStreamer
    {
        public RpcService Inbound { get; protected set; }
        public RpcProxy Outbound { get; protected set; }

        public RpcStreamer(string serviceId = null)
        {
            using (Log.RpcDebug.TraceEntryExit("RpcStreamer.Ctor"))
            {
                // The factory captures this, so every per-connection service calls back into this
                // streamer.
                Inbound = new RpcService<IRpcStreamer, RpcStreamerService>(
                    connection => new RpcStreamerService(this, connection));
                Outbound = new RpcProxy<IRpcStreamer>();

                if (serviceId != null)
                {
                    // With a null serviceId, both endpoints keep their own default ids.
                    Inbound.ServiceId = Outbound.ServiceId = serviceId;
                }
            }
        }
        
        ~RpcStreamer()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(disposing: false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }
    }
}
