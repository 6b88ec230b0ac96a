/*
 * Declares the streamer's notification events and the methods that raise them. There are
 * synchronous before/after handlers for getting sources, awaited asynchronous before/after
 * handlers for getting sources and for sending streams, and per-transfer byte counters. The async
 * raisers copy the delegate to a local before the null check and await the handlers through
 * InvokeAsync. They log any exception to the Hub log rather than rethrowing it, so their task
 * completes normally. The synchronous raisers and the byte-count events let handler exceptions
 * reach the caller.
 */
using Obrotro.Diagnostics.Tracing;
using Obrotro.Networking.WebSocket.Core;
using Obrotro.Networking.WebSocket.Tracing;
using System;
using System.Threading.Tasks;

namespace Obrotro.Networking.WebSocket.Rpc
{
    public partial class RpcStreamer : IDisposable
    {
        #region events

        public event EventHandler<GetSourcesEventArgs> BeforeGetSources;

        public event EventHandler<GetSourcesEventArgs> AfterGetSources;

        /// <summary>
        /// Awaited by OnBeforeGetSourcesAsync; unlike BeforeGetSources, a failure in these handlers
        /// is logged, not thrown.
        /// </summary>
        public event AsyncEventHandler<GetSourcesEventArgs> BeforeGetSourcesAsync;

        public event AsyncEventHandler<GetSourcesEventArgs> AfterGetSourcesAsync;

        public event AsyncEventHandler<SendStreamsEventArgs> BeforeSendStreamsAsync;

        public event AsyncEventHandler<SendStreamsEventArgs> AfterSendStreamsAsync;

        /// <summary>
        /// Raised by OnBytesRead with the source stream and the number of bytes just read;
        /// BytesWritten is the matching event for target streams.
        /// </summary>
        public event EventHandler<BytesReadEventArgs> BytesRead;

        public event EventHandler<BytesWrittenEventArgs> BytesWritten;

        #endregion events

        #region protected internal methods

        /// <summary>
        /// There is no catch here, so an exception from a handler propagates to whoever called this
        /// raiser.
        /// </summary>
        protected internal virtual void OnBeforeGetSources(GetSourcesEventArgs eventArgs)
        {
            using (Log.Rpc.TraceEntryExit("RpcStreamer.OnBeforeGetSources"))
            {
                BeforeGetSources?.Invoke(this, eventArgs);
            }
        }

        protected internal virtual void OnAfterGetSources(GetSourcesEventArgs eventArgs)
        {
            using (Log.Rpc.TraceEntryExit("RpcStreamer.OnAfterGetSources"))
            {
                AfterGetSources?.Invoke(this, eventArgs);
            }
        }

        protected internal virtual async Task OnBeforeGetSourcesAsync(GetSourcesEventArgs eventArgs)
        {
            using (Log.Rpc.TraceEntryExit("RpcStreamer.OnBeforeGetSourcesAsync"))
            {
                try
                {
                    // Reading the event into a local once means the null check and the invocation
                    // use the same delegate, even if a handler unsubscribes in between.
                    AsyncEventHandler<GetSourcesEventArgs> beforeHandlers = BeforeGetSourcesAsync;
                    if (beforeHandlers != null)
                    {
                        // ConfigureAwait(false) lets the rest of the method continue without
                        // returning to the caller's synchronization context.
                        await beforeHandlers.InvokeAsync(eventArgs).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    // Errors go to the Hub log, while entry and exit are traced on the Rpc log.
                    Log.Hub.TraceError("RpcStreamer.OnBeforeGetSourcesAsync - Error: {0}", ex);
                }
            }
        }

        protected internal virtual async Task OnAfterGetSourcesAsync(GetSourcesEventArgs eventArgs)
        {
            using (Log.Rpc.TraceEntryExit("RpcStreamer.OnAfterGetSourcesAsync"))
            {
                try
                {
                    AsyncEventHandler<GetSourcesEventArgs> afterHandlers = AfterGetSourcesAsync;
                    if (afterHandlers != null)
                    {
                        await afterHandlers.InvokeAsync(eventArgs).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    Log.Hub.TraceError("RpcStreamer.OnAfterGetSourcesAsync - Error: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Same pattern as the GetSources raisers, carrying SendStreamsEventArgs; a handler failure
        /// never faults the returned task.
        /// </summary>
        protected internal virtual async Task OnBeforeSendStreamsAsync(SendStreamsEventArgs eventArgs)
        {
            using (Log.Rpc.TraceEntryExit("RpcStreamer.OnBeforeSendStreamsAsync"))
            {
                try
                {
                    AsyncEventHandler<SendStreamsEventArgs> beforeHandlers = BeforeSendStreamsAsync;
                    if (beforeHandlers != null)
                    {
                        await beforeHandlers.InvokeAsync(eventArgs).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    Log.Hub.TraceError("RpcStreamer.OnBeforeSendStreamsAsync - Error: {0}", ex);
                }
            }
        }

        protected internal virtual async Task OnAfterSendStreamsAsync(SendStreamsEventArgs eventArgs)
        {
            using (Log.Rpc.TraceEntryExit("RpcStreamer.OnAfterSendStreamsAsync"))
            {
                try
                {
                    AsyncEventHandler<SendStreamsEventArgs> afterHandlers = AfterSendStreamsAsync;
                    if (afterHandlers != null)
                    {
                        await afterHandlers.InvokeAsync(eventArgs).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    Log.Hub.TraceError("RpcStreamer.OnAfterSendStreamsAsync - Error: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Builds a fresh args object on every call, even when nobody is subscribed, and does no
        /// entry/exit tracing, unlike the other raisers.
        /// </summary>
        protected virtual void OnBytesRead(
            IRpcBytesSourceStream rpcBytesSourceStream,
            int byteCount)
        {
            BytesReadEventArgs args = new BytesReadEventArgs(
                rpcBytesSourceStream,
                byteCount);
            BytesRead?.Invoke(this, args);
        }

        protected virtual void OnBytesWritten(IRpcBytesTargetStream rpcBytesTargetStream, int byteCount)
        {
            BytesWrittenEventArgs args = new BytesWrittenEventArgs(
                rpcBytesTargetStream,
                byteCount);
            BytesWritten?.Invoke(this, args);
        }

        #endregion protected internal methods
    }
}
