/*
 * Settles a pending RPC call exactly once with a result, cancellation or exception, for callers
 * using the APM (Begin/End) style. Each Try method first claims the handler through Target. When a
 * connection or per-call reply inspector exists, it then records the outcome and publishes the
 * handler as the current RpcContext before running the connection inspector and then the per-call
 * one. The task is completed only after the inspectors run, and the optional callback receives
 * that finished task as its IAsyncResult.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Obrotro.Diagnostics.Tracing;
using Obrotro.Networking.WebSocket.Tracing;

namespace Obrotro.Networking.WebSocket.Rpc
{
	internal sealed class ApmResultHandler<TResult> : AsyncResultHandler<TResult>
	{
		readonly AsyncCallback m_callback;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ApmResultHandler(RpcItem request, RpcConnection rpcConnection, AsyncCallback callback, object state)
			: base(request, rpcConnection, state)
		{
			m_callback = callback;
		}

		/// <summary>
		/// Reports ApmWithCallback only when a callback was supplied, so a caller that waits on the
		/// task is told apart from one notified by callback.
		/// </summary>
		public override RpcSemantics Semantic
		{
			get
			{
				if (m_callback != null)
				{
					return RpcSemantics.ApmWithCallback;
				}
				return RpcSemantics.Apm;
			}
		}

		public override bool TrySetResult(RpcItem reply)
		{
			// Swapping null for an empty string claims the handler: the first of the three Try
			// methods to do it proceeds, and every later call returns false without touching the
			// task.
			if (Interlocked.CompareExchange(ref Target, String.Empty, null) != null)
			{
				return false;
			}

			Reply = reply;
			// The cast runs before any inspector is called, so a reply of the wrong type settles
			// the task with the cast failure instead.
			TResult result;
			try
			{
				result = (TResult)reply.Result;
			}
			catch (Exception ex)
			{
				// Releasing the claim is needed because TrySetException performs its own
				// CompareExchange; the cast failure then settles the call as an exception.
				Target = null;
				return TrySetException(reply, ex);
			}

			// Inspector failures are logged and swallowed, so a throwing inspector never stops the
			// task from completing.
			if (Connection.m_replyInInspector != null)
			{
				Result = reply.Result;
				m_replyType = RpcReplyTypes.Result;
				RpcContext._current.Value = this;
				try
				{
					Connection.m_replyInInspector.OnReplyIn(this);
				}
				catch (Exception ex)
				{
					Log.Rpc.TraceError(new TC(), "ApmResultHandler.TrySetResult - Connection's OnReplyIn failed. Error: {0}", ex);
				}

				if (m_replyInInspector != null)
				{
					try
					{
						m_replyInInspector.OnReplyIn(this);
					}
					catch (Exception ex)
					{
						Log.Rpc.TraceError(new TC(), "ApmResultHandler.TrySetResult - RpcContext's OnReplyIn failed. Error: {0}", ex);
					}
				}
			}
			else if (m_replyInInspector != null)
			{
				Result = reply.Result;
				m_replyType = RpcReplyTypes.Result;
				RpcContext._current.Value = this;
				try
				{
					m_replyInInspector.OnReplyIn(this);
				}
				catch (Exception ex)
				{
					Log.Rpc.TraceError(new TC(), "ApmResultHandler.TrySetResult - RpcContext's OnReplyIn failed. Error: {0}", ex);
				}
			}

			// The task is completed before the callback runs, so the callback always receives a
			// finished task.
			Tcs.SetResult(result);
			try
			{
				// APM semantics callback, inform everyone using this.
				if (m_callback != null)
				{
					m_callback(Tcs.Task);
				}
			}
			catch (Exception e)
			{
				Log.Rpc.TraceError(new TC(), "ApmResultHandler.TrySetResult - APM callback failed. Error: {0}", e);
			}
			// Within this method m_replyType is set only alongside the current context, so this
			// clears the context just when one of the inspector branches set it.
			if (m_replyType != RpcReplyTypes.Undefined)
			{
				RpcContext._current.Value = null;
			}
			return true;
		}

		public override bool TrySetCanceled()
		{
			if (Interlocked.CompareExchange(ref Target, String.Empty, null) != null)
			{
				return false;
			}

			if (Connection.m_replyInInspector != null)
			{
				// No Reply is stored on cancellation; inspectors see only the Cancelled reply
				// type.
				m_replyType = RpcReplyTypes.Cancelled;
				RpcContext._current.Value = this;
				try
				{
					Connection.m_replyInInspector.OnReplyIn(this);
				}
				catch (Exception ex)
				{
					Log.Rpc.TraceError(new TC(), "ApmResultHandler.TrySetCanceled - Connection's OnReplyIn failed. Error: {0}", ex);
				}
				if (m_replyInInspector != null)
				{
					try
					{
						m_replyInInspector.OnReplyIn(this);
					}
					catch (Exception ex)
					{
						Log.Rpc.TraceError(new TC(), "ApmResultHandler.TrySetCanceled - RpcContext's OnReplyIn failed. Error: {0}", ex);
					}
				}
			}
			else if (m_replyInInspector != null)
			{
				m_replyType = RpcReplyTypes.Cancelled;
				RpcContext._current.Value = this;
				try
				{
					m_replyInInspector.OnReplyIn(this);
				}
				catch (Exception ex)
				{
					Log.Rpc.TraceError(new TC(), "ApmResultHandler.TrySetCanceled - RpcContext's OnReplyIn failed. Error: {0}", ex);
				}
			}
			Tcs.SetCanceled();
			try
			{
				// APM semantics callback, inform everyone using this.
				if (m_callback != null)
				{
					m_callback(Tcs.Task);
				}
			}
			catch (Exception e)
			{
				Log.Rpc.TraceError(new TC(), "ApmResultHandler.TrySetCanceled - APM callback failed. Error: {0}", e);
			}
			if (m_replyType != RpcReplyTypes.Undefined)
			{
				RpcContext._current.Value = null;
			}
			return true;
		}

		public override bool TrySetException(RpcItem reply, Exception exception)
		{
			if (Interlocked.CompareExchange(ref Target, String.Empty, null) != null)
			{
				return false;
			}

			Reply = reply;
			if (Connection.m_replyInInspector != null)
			{
				// m_exception is recorded only when an inspector will read it; the task itself
				// always gets the exception through SetException.
				m_exception = exception;
				m_replyType = RpcReplyTypes.Exception;
				RpcContext._current.Value = this;
				try
				{
					Connection.m_replyInInspector.OnReplyIn(this);
				}
				catch (Exception ex)
				{
					Log.Rpc.TraceError(new TC(), "ApmResultHandler.TrySetException - Connection's OnReplyIn failed. Error: {0}", ex);
				}
				if (m_replyInInspector != null)
				{
					try
					{
						m_replyInInspector.OnReplyIn(this);
					}
					catch (Exception ex)
					{
						Log.Rpc.TraceError(new TC(), "ApmResultHandler.TrySetException - RpcContext's OnReplyIn failed. Error: {0}", ex);
					}
				}
			}
			else if (m_replyInInspector != null)
			{
				m_exception = exception;
				m_replyType = RpcReplyTypes.Exception;
				RpcContext._current.Value = this;
				try
				{
					m_replyInInspector.OnReplyIn(this);
				}
				catch (Exception ex)
				{
					Log.Rpc.TraceError(new TC(), "ApmResultHandler.TrySetException - RpcContext's OnReplyIn failed. Error: {0}", ex);
				}
			}
			Tcs.SetException(exception);
			try
			{
				// APM semantics callback, inform everyone using this.
				if (m_callback != null)
				{
					m_callback(Tcs.Task);
				}
			}
			catch (Exception e)
			{
				Log.Rpc.TraceError(new TC(), "ApmResultHandler.TrySetException - APM callback failed. Error: {0}", e);
			}
			if (m_replyType != RpcReplyTypes.Undefined)
			{
				RpcContext._current.Value = null;
			}
			return true;
		}
	}
}
