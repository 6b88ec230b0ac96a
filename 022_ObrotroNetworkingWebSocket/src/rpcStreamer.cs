/*
 * Implements IRpcStreamer for one connection by turning each GetSources or SendStreams call into a
 * before/after pair of hooks on an RpcStreamer. Each call builds new event args holding the
 * connection, the request and an empty reply. The before hook fills the reply, which is returned
 * to the caller. The after hook runs in a finally block, so it sees the same args even when the
 * before hook throws. The async variants await both hooks without resuming on a captured context.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Obrotro.Networking.WebSocket;
using Obrotro.Networking.WebSocket.Tracing;
using Obrotro.Networking.WebSocket.Core;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.Networking.WebSocket
{
    namespace Rpc
    {
        /// <summary>
        /// Reply is created up front with an empty Sources list, so hooks only add entries.
        /// Connection and Request are filled through the internal setters by RpcStreamerService.
        /// </summary>
        public class GetSourcesEventArgs : EventArgs
        {
            internal GetSourcesEventArgs()
            {
                Reply =
                    new RpcStreamingGetSourcesReply()
                    {
                        Sources = new List<RpcStreamingSource>()
                    };
            }

            public RpcConnection Connection { get; internal set; }
            public RpcStreamingGetSourcesRequest Request { get; internal set; }
            public RpcStreamingGetSourcesReply Reply { get; private set; }
            public Boolean IsHandled { get; private set; }
        }

        /// <summary>
        /// Reply starts as an empty RpcStreamingSendStreamsReply, and instances can only be created
        /// inside this assembly.
        /// </summary>
        public class SendStreamsEventArgs : EventArgs
        {
            internal SendStreamsEventArgs()
            {
                Reply = new RpcStreamingSendStreamsReply();
            }

            public RpcConnection Connection { get; internal set; }
            public RpcStreamingSendStreamsRequest Request { get; internal set; }
            public RpcStreamingSendStreamsReply Reply { get; private set; }
            public Boolean IsHandled { get; private set; }
        }


        /// <summary>
        /// Holds one connection and the RpcStreamer whose hooks each call goes through.
        /// </summary>
        internal class RpcStreamerService
        : IRpcStreamer, IDisposable
        {
            public RpcStreamerService(
                RpcStreamer rpcStreamer,
                RpcConnection connection)
            {
                using (Log.RpcDebug.TraceEntryExit(new TC(), "RpcStreamerService.Ctor"))
                {
                    Streamer = rpcStreamer;
                    Connection = connection;
                }
            }


            /// <summary>
            /// The reply reference is fixed by the return before finally runs. OnAfterGetSources
            /// can still change the contents the caller receives, and an exception thrown there
            /// replaces the result.
            /// </summary>
            RpcStreamingGetSourcesReply IRpcStreamer.GetSources(RpcStreamingGetSourcesRequest request)
            {
                using (Log.Rpc.TraceEntryExit(new TC(), "RpcStreamerService.GetSources"))
                {
                    GetSourcesEventArgs eventArgs = new GetSourcesEventArgs()
                    {
                        Connection = Connection,
                        Request = request
                    };

                    try
                    {
                        this.Streamer.OnBeforeGetSources(eventArgs);
                        return eventArgs.Reply;
                    }
                    finally
                    {
                        this.Streamer.OnAfterGetSources(eventArgs);
                    }
                }
            }

            /// <summary>
            /// Async form of the same sequence. The after hook is awaited inside finally, so the
            /// returned task completes only once it has finished.
            /// </summary>
            async Task<RpcStreamingGetSourcesReply> IRpcStreamer.GetSourcesAsync(RpcStreamingGetSourcesRequest request)
            {
                using (Log.Rpc.TraceEntryExit(new TC(), "RpcStreamerService.GetSourcesAsync"))
                {
                    GetSourcesEventArgs eventArgs = new GetSourcesEventArgs()
                    {
                        Connection = Connection,
                        Request = request
                    };

                    try
                    {
                        await this.Streamer.OnBeforeGetSourcesAsync(eventArgs).ConfigureAwait(false);
                        return eventArgs.Reply;
                    }
                    finally
                    {
                        await this.Streamer.OnAfterGetSourcesAsync(eventArgs).ConfigureAwait(false);
                    }
                }
            }

            /// <summary>
            /// SendStreams has only an async form; the flow matches GetSourcesAsync with
            /// SendStreamsEventArgs.
            /// </summary>
            async Task<RpcStreamingSendStreamsReply> IRpcStreamer.SendStreamsAsync(RpcStreamingSendStreamsRequest request)
            {
                using (Log.Rpc.TraceEntryExit(new TC(), "RpcStreamerService.SendStreamsAsync"))
                {
                    SendStreamsEventArgs eventArgs = new SendStreamsEventArgs()
                    {
                        Connection = Connection,
                        Request = request
                    };

                    try
                    {
                        await this.Streamer.OnBeforeSendStreamsAsync(eventArgs).ConfigureAwait(false);
                        return eventArgs.Reply;
                    }
                    finally
                    {
                        await this.Streamer.OnAfterSendStreamsAsync(eventArgs).ConfigureAwait(false);
                    }
                }
            }

            /// <summary>
            /// SuppressFinalize sits in finally, so the finalizer is skipped even if Dispose(true)
            /// throws.
            /// </summary>
            public void Dispose()
            {
                using (Log.Rpc.TraceEntryExit(new TC(), "RpcStreamingService.Dispose"))
                {
                    try
                    {
                        Dispose(true);
                    }
                    finally
                    {
                        GC.SuppressFinalize(this);
                    }
                }
            }

            /// <summary>
            /// Runs only if Dispose was never called, and passes false to mark the finalizer path.
            /// </summary>
            ~RpcStreamerService()
            {
                using (Log.Rpc.TraceEntryExit(new TC(), "RpcStreamingService.~RpcStreamingService"))
                {
                    Dispose(false);
                }
            }

            /// <summary>
            /// Only traces here. Overrides add their own cleanup and can tell the Dispose path
            /// (true) from the finalizer path (false).
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                using (Log.RpcDebug.TraceEntryExit(new TC(), "RpcStreamingService.Dispose({0})", disposing))
                {
                }
            }

            /// <summary>
            /// Connection and Streamer are assigned only in the constructor.
            /// </summary>
            protected RpcConnection Connection { get; private set; }

            protected RpcStreamer Streamer { get; private set; }
        }
    }
}
