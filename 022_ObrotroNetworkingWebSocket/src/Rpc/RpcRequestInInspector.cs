/*
 * Adapts a delegate into an IRpcRequestInInspector: each incoming request's arguments are passed
 * to the handler, which must be non-null at construction and can be replaced later through
 * HandleRequest.
 */
using System;

namespace Obrotro.Networking.WebSocket.Rpc
{
	public sealed class RpcRequestInInspector : IRpcRequestInInspector
	{
		private Action<IOnRequestInArgs> m_handleRequest;

		public RpcRequestInInspector(Action<IOnRequestInArgs> handleRequest)
		{
			if (handleRequest == null)
				throw new ArgumentNullException("handleRequest");

			m_handleRequest = handleRequest;
		}

		public Action<IOnRequestInArgs> HandleRequest
		{
			get { return m_handleRequest; }
			set { m_handleRequest = value; }
		}

		public void OnRequestIn(IOnRequestInArgs onRequestInArgs)
		{
			m_handleRequest(onRequestInArgs);
		}
	}
}
