using System.Net;
using System.Net.WebSockets;
using System.Threading.Tasks;
using Obrotro.Networking.WebSocket.Rpc;

namespace Obrotro.Networking.WebSocket.Core
{
    /// <summary>
    /// Callbacks of a <see cref="WebSocketListener"/>: it creates the HttpListener, decides on each
    /// WebSocket request (Reject on the event arguments to refuse it) and serves each accepted
    /// connection.
    /// </summary>
    internal interface IWebSocketListenerHandler
    {
        string Tcms { get; }

        HttpListener CreateHttpListener();

        Task ServerAcceptConnectionAsync(RpcServerAcceptConnectionEventArgs acceptConnectionEventArgs);

        Task HandleNewConnectionAsync(RpcServerAcceptConnectionEventArgs acceptConnectionEventArgs, WebSocketContext webSocketContext);
    }
}
