/*
 * Adapts a delegate into an IRpcReplyInInspector: each incoming reply's arguments go to the
 * handler, which must be non-null at construction and can be replaced later through HandleReply.
 */
using System;

namespace Obrotro.Networking.WebSocket.Rpc
{
	public sealed class RpcReplyInInspector : IRpcReplyInInspector
	{
		private Action<IOnReplyInArgs> m_handleReply;

		public RpcReplyInInspector(Action<IOnReplyInArgs> handleReply)
		{
			m_handleReply = handleReply ?? throw new ArgumentNullException("handleReply");
		}

		public Action<IOnReplyInArgs> HandleReply
		{
			get { return m_handleReply; }
			set { m_handleReply = value; }
		}

		public void OnReplyIn(IOnReplyInArgs onReplyInArgs)
		{
			m_handleReply(onReplyInArgs);
		}
	}
}
