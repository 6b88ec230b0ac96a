/*
 * Runs WebSocketListener on a free loopback port. A plain HTTP GET must get 400 without reaching
 * the handler's accept callback, and after Dispose the port must no longer answer.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Threading.Tasks;
using Obrotro.Networking.WebSocket.Core;
using Obrotro.Networking.WebSocket.Rpc;
using Xunit;

namespace Tests.ObrotroNetworkingWebSocket
{
    // Mono's HttpListener has no WebSocket handshake (IsWebSocketRequest is always false and
    // AcceptWebSocketAsync is not implemented), so only the listener's HTTP side runs here.
    public class WebSocketListenerTests
    {
        /// <summary>
        /// The handler counts accept callbacks and gives the listener a new HttpListener.
        /// </summary>
        sealed class CountingHandler : IWebSocketListenerHandler
        {
            public int AcceptCalls;

            public string Tcms => "test";

            public HttpListener CreateHttpListener() => new HttpListener();

            public Task ServerAcceptConnectionAsync(RpcServerAcceptConnectionEventArgs e)
            {
                AcceptCalls++;
                return Task.CompletedTask;
            }

            public Task HandleNewConnectionAsync(RpcServerAcceptConnectionEventArgs e, WebSocketContext context) => Task.CompletedTask;
        }

        [Fact]
        public async Task PlainHttpRequest_IsRefusedWith400_AndDisposeStopsListening()
        {
            // Port 0 lets the OS pick a free port. The probe is stopped so the listener can bind
            // that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var prefix = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/ws/";
            probe.Stop();

            var handler = new CountingHandler();
            var listener = new WebSocketListener(handler, 2);
            using (var http = new HttpClient())
            {
                listener.Start(prefix);
                var response = await http.GetAsync(prefix);
                Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
                Assert.Equal(0, handler.AcceptCalls);

                listener.Dispose();
                // With the listener disposed, the request fails and surfaces as an
                // HttpRequestException.
                await Assert.ThrowsAnyAsync<HttpRequestException>(() => http.GetAsync(prefix));
            }
        }
    }
}
