/*
 * Event data for an incoming RPC server connection; calling Accept stores data that can later be
 * read back through AcceptData.
 */
using System.Net;
using Obrotro.Networking.WebSocket.Core;

namespace Obrotro.Networking.WebSocket.Rpc
{
	public class RpcServerAcceptConnectionEventArgs : AcceptConnectionEventArgs
	{
		internal RpcServerAcceptConnectionEventArgs(HttpListenerContext httpListenerContext)
			: base(httpListenerContext)
		{
		}

		public string ConnectionId { get; internal set; }

		public object AcceptData { get; private set; }

		public void Accept(object acceptData)
		{
			AcceptData = acceptData;
		}
	}
}
