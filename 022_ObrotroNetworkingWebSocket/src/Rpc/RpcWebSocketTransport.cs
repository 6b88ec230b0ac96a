/*
 * Sends RPC traffic over a WebSocket, using a dispatch thread pool to run the sends. Queued
 * streams and pending acknowledgements both raise m_queueCount, and only the rise from zero to one
 * schedules this transport on the pool. Dispatch sends pending acks first: either one empty binary
 * message per ack, or one byte holding the count when multiple acks are enabled. Otherwise it
 * dequeues one stream and sends its linked segments in order. Each completion subtracts the work
 * it finished from m_queueCount and calls Dispatch again while work remains. RpcGatewayTransport
 * additionally reports itself as a gateway and writes a per-connection GatewayHeader.
 */
using Obrotro.Diagnostics.Tracing;
using Obrotro.Networking.WebSocket.Core;
using Obrotro.Networking.WebSocket.Tracing;
using System;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Obrotro.Networking.WebSocket.Rpc
{
    internal class RpcWebSocketTransport : WebSocketTransport, IDispatchThreadPoolTarget, IRpcWebSocketTransport
    {
        #region IRpcWebSocketTransport implementation

        bool IRpcWebSocketTransport.IsVirtual => false;
        bool IRpcWebSocketTransport.IsGateway => false;

        /// <summary>
        /// Writes a fixed 4-byte marker at p and returns its length so the caller places the
        /// payload after it; the int store uses the machine's byte order.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        unsafe int IRpcWebSocketTransport.InitForRpcPacket(byte* p)
        {
            *((int*)p) = unchecked((int)0xFFFF0000);
            return 4;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        unsafe int IRpcWebSocketTransport.InitForBlob(byte* p)
        {
            *((int*)p) = unchecked((int)0xFEFF0000);
            return 4;
        }

        /// <summary>
        /// Writes two zero bytes, then the low 16 bits of id high byte first; e.g. id 0x1234 gives
        /// 00 00 12 34, and any higher bits of id are dropped.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        unsafe int IRpcWebSocketTransport.InitForStreaming(byte* p, int id)
        {
            *((short*)p) = 0;
            p[2] = (byte)((id >> 8) & 0xFF);
            p[3] = (byte)(id & 0xFF);
            return 4;
        }

        /// <summary>
        /// The plain transport has no gateway header, so this throws; RpcGatewayTransport supplies
        /// its own implementation.
        /// </summary>
        unsafe void IRpcWebSocketTransport.OverwriteHeader(GatewayHeader* p) => throw new NotSupportedException();

        RpcConnection IRpcWebSocketTransport.Gateway => null;

        #endregion IRpcWebSocketTransport implementation

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RpcWebSocketTransport(System.Net.WebSockets.WebSocket webSocket, bool sendMultipleAcks, IDispatchThreadPool sendQueueThreadPool)
            : base(webSocket, sendQueueThreadPool)
        {
            m_sendMultipleAcks = sendMultipleAcks;
        }

        /// <summary>
        /// A no-op here; only RpcGatewayTransport builds a header from the connection id.
        /// </summary>
        public virtual void InitGatewayHeader(string connectionId) { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void IRpcWebSocketTransport.EnqueueStream(SegmentedStream segmentedStream)
        {
            // The stream is queued before the counter rises, so a Dispatch triggered by that rise
            // can already find it.
            m_sendQueue.Enqueue(segmentedStream);
            // Only the caller that moves the count from 0 to 1 schedules Dispatch; later callers
            // rely on the running chain to pick their work up.
            if (Interlocked.Increment(ref m_queueCount) == 1)
            {
                m_sendQueueThreadPool.Enqueue(this);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void IRpcWebSocketTransport.SendAck()
        {
            // The ack is recorded before m_queueCount rises, for the same reason as in
            // EnqueueStream; each ack accounts for one unit of the queue count.
            Interlocked.Increment(ref m_acksToSend);
            if (Interlocked.Increment(ref m_queueCount) == 1)
            {
                m_sendQueueThreadPool.Enqueue(this);
            }
        }

        #region Dispatch

        public void Dispatch()
        {
            TaskScheduler taskScheduler;
            try
            {
                IDispatchThreadPool sendQueueThreadPool = m_sendQueueThreadPool;
                // With no pool, Dispatch returns without sending or rescheduling.
                if (sendQueueThreadPool == null)
                {
                    return;
                }

                taskScheduler = sendQueueThreadPool.TaskScheduler;

                // Works from a snapshot; acks added after this read stay in m_acksToSend and are
                // sent by a later Dispatch.
                int acksToSend = m_acksToSend;
                if (acksToSend > 0)
                {
                    switch (acksToSend)
                    {
                        case 1:
                            Interlocked.Decrement(ref m_acksToSend);

                            m_webSocket
                                .SendAsync(
                                    EmptyArraySegment,
                                    WebSocketMessageType.Binary,
                                    true,
                                    CancellationToken.None)
                                .ContinueWith(
                                    task =>
                                    {
                                        // One ack equals one unit of the count; if work remains,
                                        // try a stream first, and only if none was dequeued run
                                        // Dispatch again for further acks.
                                        if (Interlocked.Decrement(ref m_queueCount) > 0 && !DequeueStreams(taskScheduler))
                                            Dispatch();
                                    },
                                    CancellationToken.None,
                                    TaskContinuationOptions.ExecuteSynchronously,
                                    taskScheduler);
                            break;
                        default:
                            // Caps the batch at 255 so the count fits in one byte, leaving the
                            // remainder pending; e.g. 300 pending sends 255 now and 45 on a later
                            // pass.
                            if (acksToSend > 0xFF)
                                acksToSend = 0xFF;
                            Interlocked.Add(ref m_acksToSend, -acksToSend);

                            if (m_sendMultipleAcks)
                            {
                                byte[] ack = { (byte)acksToSend };
                                m_webSocket
                                    .SendAsync(
                                        new ArraySegment<byte>(ack),
                                        WebSocketMessageType.Binary,
                                        true,
                                        CancellationToken.None)
                                    .ContinueWith(
                                        task =>
                                        {
                                            // Subtracts the whole batch because each ack raised
                                            // m_queueCount by one.
                                            if (Interlocked.Add(ref m_queueCount, -acksToSend) > 0 && !DequeueStreams(taskScheduler))
                                                Dispatch();
                                        },
                                        CancellationToken.None,
                                        TaskContinuationOptions.ExecuteSynchronously,
                                        taskScheduler);
                            }
                            else
                            {
                                // Without multi-ack support the batch is sent as acksToSend empty
                                // messages, each starting after the previous completes. There is
                                // one here, acksToSend-2 in the loop and a final one below; e.g. 5
                                // acks give 1+3+1, and 2 acks skip the loop.
                                Task work = m_webSocket
                                    .SendAsync(
                                        EmptyArraySegment,
                                        WebSocketMessageType.Binary,
                                        true,
                                        CancellationToken.None)
                                    .ContinueWith(
                                        task =>
                                        {
                                        },
                                        CancellationToken.None,
                                        TaskContinuationOptions.ExecuteSynchronously,
                                        taskScheduler);

                                for (int i = 2; i < acksToSend; ++i)
                                {
                                    // Unwrap makes the next link wait for the inner SendAsync
                                    // continuation rather than just for the outer continuation
                                    // that started it.
                                    work = work
                                        .ContinueWith(
                                            task => m_webSocket
                                                .SendAsync(
                                                    EmptyArraySegment,
                                                    WebSocketMessageType.Binary,
                                                    true,
                                                    CancellationToken.None)
                                                .ContinueWith(
                                                    task2 =>
                                                    {
                                                    },
                                                    CancellationToken.None,
                                                    TaskContinuationOptions.ExecuteSynchronously,
                                                    taskScheduler),
                                            CancellationToken.None,
                                            TaskContinuationOptions.ExecuteSynchronously,
                                            taskScheduler)
                                        .Unwrap();
                                }

                                work = work
                                    .ContinueWith(
                                        task => m_webSocket
                                            .SendAsync(
                                                EmptyArraySegment,
                                                WebSocketMessageType.Binary,
                                                true,
                                                CancellationToken.None)
                                            .ContinueWith(
                                                task2 =>
                                                {
                                                    // Only the last send in the chain settles the queue
                                                    // count, once for the whole batch.
                                                    if (Interlocked.Add(ref m_queueCount, -acksToSend) > 0 && !DequeueStreams(taskScheduler))
                                                        Dispatch();
                                                },
                                                CancellationToken.None,
                                                TaskContinuationOptions.ExecuteSynchronously,
                                                taskScheduler),
                                        CancellationToken.None,
                                        TaskContinuationOptions.ExecuteSynchronously,
                                        taskScheduler)
                                    .Unwrap();
                            }
                            break;
                    }
                }
                else
                {
                    // With no acks, send one stream. If none was dequeued, sleep 1 ms on this pool
                    // thread and re-enqueue, so the outstanding count keeps being serviced.
                    if (!DequeueStreams(taskScheduler))
                    {
                        if (m_webSocket != null)
                        {
                            Thread.Sleep(1);

                            // Reschedule only if not yet terminated
                            if (m_webSocket != null)
                                sendQueueThreadPool.Enqueue(this);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A null m_webSocket is treated as terminated, so errors after shutdown are not
                // logged.
                if (m_webSocket != null)
                {
                    Log.Core.TraceError("RpcWebSocketTransport.Dispatch - Error: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Returns true once a stream has been taken off the queue, whatever happens to its send;
        /// the queue count for it is settled by a continuation or the inner catch, not by the
        /// caller.
        /// </summary>
        private bool DequeueStreams(TaskScheduler taskScheduler)
        {
            SegmentedStream segmentedStream;
            try
            {
                if (m_sendQueue.TryDequeue(out segmentedStream))
                {
                    try
                    {
                        // A stream with no Next link is sent as a single unit.
                        if (segmentedStream.Next == null)
                        {
                            SendStreamSegmentsAsync(segmentedStream)
                                .ContinueWith(
                                    task =>
                                    {
                                        try
                                        {
                                            // Bytes are counted and the stream cleaned up before
                                            // Wait rethrows any send failure, so a faulted send
                                            // still gets cleaned up.
                                            m_datagramHandler.AddBytesSent(segmentedStream.GetLength());

                                            segmentedStream.Cleanup();

                                            task.Wait();
                                        }
                                        catch (Exception ex)
                                        {
                                            SendQueueWorkerCatch(ex, segmentedStream);
                                        }
                                        finally
                                        {
                                            // Runs even on failure, so this stream always gives
                                            // back its one unit of the count.
                                            if (Interlocked.Decrement(ref m_queueCount) > 0)
                                            {
                                                Dispatch();
                                            }
                                        }
                                    },
                                    CancellationToken.None,
                                    TaskContinuationOptions.ExecuteSynchronously,
                                    taskScheduler);
                        }
                        else
                        {
                            // Streams linked through Next are sent strictly in order. Each link
                            // first Waits on the previous one, so a failure rethrows and skips the
                            // sends and cleanups after it. The final continuation reports errors
                            // and decrements the count once for the whole chain.
                            Task work = SendStreamSegmentsAsync(segmentedStream)
                                .ContinueWith(
                                    task =>
                                    {
                                        m_datagramHandler.AddBytesSent(segmentedStream.GetLength());

                                        segmentedStream.Cleanup();

                                        task.Wait();
                                    },
                                    CancellationToken.None,
                                    TaskContinuationOptions.ExecuteSynchronously,
                                    taskScheduler);

                            var next = segmentedStream.Next;
                            do
                            {
                                // A loop-local copy, so each lambda captures its own segment
                                // rather than the variable that advances.
                                var ss = next;
                                work = work
                                    .ContinueWith(
                                        task =>
                                        {
                                            task.Wait();
                                            return SendStreamSegmentsAsync(ss)
                                                .ContinueWith(
                                                    task2 =>
                                                    {
                                                        m_datagramHandler.AddBytesSent(ss.GetLength());

                                                        ss.Cleanup();

                                                        task2.Wait();
                                                    },
                                                    CancellationToken.None,
                                                    TaskContinuationOptions.ExecuteSynchronously,
                                                    taskScheduler);
                                        },
                                        CancellationToken.None,
                                        TaskContinuationOptions.ExecuteSynchronously,
                                        taskScheduler)
                                    .Unwrap();
                                next = next.Next;
                            } while (next != null);

                            work
                                .ContinueWith(
                                    task =>
                                    {
                                        try
                                        {
                                            task.Wait();
                                        }
                                        catch (Exception ex)
                                        {
                                            // Any failure in the chain is reported against the
                                            // head stream.
                                            SendQueueWorkerCatch(ex, segmentedStream);
                                        }
                                        finally
                                        {
                                            if (Interlocked.Decrement(ref m_queueCount) > 0)
                                            {
                                                Dispatch();
                                            }
                                        }
                                    },
                                    CancellationToken.None,
                                    TaskContinuationOptions.ExecuteSynchronously,
                                    taskScheduler);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Handles a synchronous throw while starting the send; no continuation
                        // will run then, so the count is decremented here.
                        SendQueueWorkerCatch(ex, segmentedStream);

                        if (Interlocked.Decrement(ref m_queueCount) > 0)
                        {
                            Dispatch();
                        }
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                if (m_webSocket != null)
                {
                    Log.Core.TraceError("RpcWebSocketTransport.SendItems - Error: {0}", ex);
                }
            }
            return false;
        }
        #endregion Dispatch

        #region fields

        /// <summary>
        /// Pending acks not yet sent; Dispatch subtracts exactly what it sends.
        /// </summary>
        private int m_acksToSend;
        private readonly bool m_sendMultipleAcks;

        #endregion fields
    }

    /// <summary>
    /// Re-listing IRpcWebSocketTransport lets the explicit members here replace the base class's
    /// mapping, while the remaining members keep the base implementations.
    /// </summary>
    internal sealed class RpcGatewayTransport : RpcWebSocketTransport, IRpcWebSocketTransport
    {
        #region methods
        bool IRpcWebSocketTransport.IsGateway => true;

        /// <summary>
        /// Copies the stored per-connection header over the header at p.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        unsafe void IRpcWebSocketTransport.OverwriteHeader(GatewayHeader* p) => *p = m_gatewayHeader;

        RpcConnection IRpcWebSocketTransport.Gateway => null;

        public RpcGatewayTransport(System.Net.WebSockets.WebSocket webSocket, bool sendMultipleAcks, IDispatchThreadPool sendQueueThreadPool)
            : base(webSocket, sendMultipleAcks, sendQueueThreadPool)
        {
        }

        /// <summary>
        /// connectionId must parse as a GUID, or the Guid constructor throws FormatException. Until
        /// this runs, OverwriteHeader writes the default header.
        /// </summary>
        public override void InitGatewayHeader(string connectionId)
        {
            m_gatewayHeader = new GatewayHeader
            {
                Subject = new Guid(connectionId),
                Flags = 1,
                Reserved1 = 0,
                Reserved2 = 0,
                Reserved3 = 0
            };
        }

        #endregion methods

        #region fields

        private GatewayHeader m_gatewayHeader;

        #endregion fields
    }
}
