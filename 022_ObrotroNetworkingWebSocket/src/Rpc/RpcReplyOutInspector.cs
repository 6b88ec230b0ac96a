/*
 * Adapts a delegate into an IRpcReplyOutInspector: each outgoing reply's arguments go to the
 * handler, which must be non-null at construction and can be replaced later through HandleReply.
 */
using System;

namespace Obrotro.Networking.WebSocket.Rpc
{
	public sealed class RpcReplyOutInspector : IRpcReplyOutInspector
	{
		private Action<IOnReplyOutArgs> m_handleReply;

		public RpcReplyOutInspector(Action<IOnReplyOutArgs> handleReply)
		{
			m_handleReply = handleReply ?? throw new ArgumentNullException("handleReply");
		}

		public Action<IOnReplyOutArgs> HandleReply
		{
			get { return m_handleReply; }
			set { m_handleReply = value; }
		}

		public void OnReplyOut(IOnReplyOutArgs onReplyOutArgs)
		{
			m_handleReply(onReplyOutArgs);
		}
	}
}
