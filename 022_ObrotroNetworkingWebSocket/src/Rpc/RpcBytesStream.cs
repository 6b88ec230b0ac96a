/*
 * Represents byte streams carried over an RPC connection, each identified by a one-byte id and
 * completed through a task. Source and target variants complete their task only after removing
 * their id from the connection, so whichever completion wins that removal settles the task. The
 * target variant queues incoming chunks and drains them on a dispatch thread pool, writing each
 * into its stream.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Obrotro.Networking.WebSocket.Core;
using Obrotro.Networking.WebSocket.Tracing;
using System.Runtime.CompilerServices;
using Obrotro.Diagnostics.Tracing;
using System.Collections.Concurrent;

namespace Obrotro.Networking.WebSocket.Rpc
{
	abstract class RpcBytesStream
	{
		public readonly RpcConnection m_connection;
		public readonly byte m_id;
		public readonly Stream m_stream;
		protected readonly TaskCompletionSource<object> m_tcs;

		public RpcConnection Connection
		{
			get { return m_connection; }
		}

		public byte Id
		{
			get { return m_id; }
		}

		public Stream Stream
		{
			get { return m_stream; }
		}

		public Task Task
		{
			get { return m_tcs.Task; }
		}

		public string Name { get; set; }

		public object Tag { get; set; }

		protected RpcBytesStream(RpcConnection connection, byte id, Stream stream)
		{
			m_connection = connection;
			m_id = id;
			m_stream = stream;
			// The stream itself is passed as the task's async state, so Task.AsyncState leads back
			// to it.
			m_tcs = new TaskCompletionSource<object>(this);
		}
	}

	sealed class RpcBytesSourceStream : RpcBytesStream, IRpcBytesSourceStream
	{
		public RpcBytesSourceStream(RpcConnection connection, byte id, Stream stream)
			: base(connection, id, stream)
		{
		}

		public bool TrySetResult(object result = null)
		{
			// A null removal result makes this return false without completing the task, so a
			// stream already removed is not settled twice.
			if (m_connection.TryRemoveSourceStream(m_id) == null)
			{
				return false;
			}

			return m_tcs.TrySetResult(result);
		}

		public bool TrySetCanceled()
		{
			if (m_connection.TryRemoveSourceStream(m_id) == null)
			{
				return false;
			}

			return m_tcs.TrySetCanceled();
		}

		public bool TrySetException(params Exception[] exceptions)
		{
			if (m_connection.TryRemoveSourceStream(m_id) == null)
			{
				return false;
			}

			return m_tcs.TrySetException(exceptions);
		}
	}

	sealed class RpcBytesTargetStream : RpcBytesStream, IRpcBytesTargetStream, IDispatchThreadPoolTarget
	{
		private readonly ConcurrentQueue<ReceiveStream> m_queue = new ConcurrentQueue<ReceiveStream>();
		private int m_queueCount;
		private readonly IDispatchThreadPool m_bytesDispatchThreadPool;

		public RpcBytesTargetStream(RpcConnection connection, byte id, Stream stream)
			: base(connection, id, stream)
		{
			m_bytesDispatchThreadPool = connection.Owner.m_bytesDispatchThreadPool;
		}

		public bool TrySetResult(object result = null)
		{
			if (m_connection.TryRemoveTargetStream(m_id) == null)
			{
				return false;
			}

			return m_tcs.TrySetResult(result);
		}

		public bool TrySetCanceled()
		{
			if (m_connection.TryRemoveTargetStream(m_id) == null)
			{
				return false;
			}

			return m_tcs.TrySetCanceled();
		}

		public bool TrySetException(params Exception[] exceptions)
		{
			if (m_connection.TryRemoveTargetStream(m_id) == null)
			{
				return false;
			}

			return m_tcs.TrySetException(exceptions);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void BytesReceived(ReceiveStream receiveStream)
		{
			m_queue.Enqueue(receiveStream);
			// Only the increment from zero to one schedules a dispatch, so later arrivals are
			// picked up by the dispatch already queued.
			if (Interlocked.Increment(ref m_queueCount) == 1)
			{
				m_bytesDispatchThreadPool.Enqueue(this);
			}
		}

		void IDispatchThreadPoolTarget.Dispatch()
		{
			if (m_queue.TryDequeue(out var receiveStream))
			{
				// Counts drained items as a negative number and applies it once at the end; for
				// example, three chunks drained give -3, and if a fourth was counted after the
				// loop ended the total stays at 1 and dispatch is rescheduled.
				var decrementCount = 0;
				try
				{
					do
					{
						--decrementCount;
						try
						{
							// A false return from CopyTo completes the stream's task.
							if (!receiveStream.CopyTo(m_stream))
							{
								TrySetResult();
							}
						}
						catch (Exception e)
						{
							try
							{
								// stream is probably closed, we can just ignore it
								Log.Rpc.TraceError(new TC(), "RpcBytesTargetStream.Dispatch - Error: {0}", e);
							}
							catch
							{
							}
						}
						finally
						{
							receiveStream.Cleanup();
						}
					}
					while (m_queue.TryDequeue(out receiveStream));
				}
				finally
				{
					if (Interlocked.Add(ref m_queueCount, decrementCount) > 0)
					{
						m_bytesDispatchThreadPool.Enqueue(this);
					}
				}
			}
			else if (m_tcs.Task.Status <= TaskStatus.Running)
			{
				// An empty queue while the task is still pending makes the dispatch wait a
				// millisecond and reschedule itself instead of ending.
				Thread.Sleep(1);
				if (m_tcs.Task.Status <= TaskStatus.Running)
				{
					m_bytesDispatchThreadPool.Enqueue(this);
				}
			}
		}
	}
}
