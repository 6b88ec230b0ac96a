/*
 * Adapts a delegate into an IRpcRequestOutInspector: each outgoing request's arguments are passed
 * to the handler, which must be non-null at construction and can be replaced later through
 * HandleRequest.
 */
using System;

namespace Obrotro.Networking.WebSocket.Rpc
{
	public sealed class RpcRequestOutInspector : IRpcRequestOutInspector
	{
		private Action<IOnRequestOutArgs> m_handleRequest;

		public RpcRequestOutInspector(Action<IOnRequestOutArgs> handleRequest)
		{
			if (handleRequest == null)
				throw new ArgumentNullException("handleRequest");

			m_handleRequest = handleRequest;
		}

		public Action<IOnRequestOutArgs> HandleRequest
		{
			get { return m_handleRequest; }
			set { m_handleRequest = value; }
		}

		public void OnRequestOut(IOnRequestOutArgs onRequestOutArgs)
		{
			m_handleRequest(onRequestOutArgs);
		}
	}
}
