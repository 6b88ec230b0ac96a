/*
 * Per-call state shared by the caller and dispatch sides of an RPC. A single object implements
 * every context, inspector, timing and request/reply info interface, and each of those views reads
 * or writes the same fields: Request, Reply, Connection, the two stopwatches, header maps and call
 * states. Caller-side timings combine SendStopwatch with the times carried in Reply, while
 * dispatch-side timings use ReplyStopwatch. Outbound request headers and named call states are
 * created lazily as ordinal, case-sensitive dictionaries on first write.
 */
using Obrotro.Networking.WebSocket.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Obrotro.Networking.WebSocket.Hub;

namespace Obrotro.Networking.WebSocket.Rpc
{
	internal class RpcWorkItem : 
        IRpcHubRoundtripArgs, 
        IRpcInspectorState, 
        IRpcRoundtripArgs,
        IRpcInspectorContext,
        IRpcContext,
        IRpcContextCallerSide,
        IHaveRpcReplyInInspector, 
        IRpcContextDispatchSide,
        IRpcTimesCallerSide, 
        IRpcTimesDispatchSide, 
        IRpcRequestInfo,
        IRpcReplyInfo,
        IOnRequestOutArgs, 
        IOnRequestInArgs,
        IOnReplyOutArgs,
        IOnReplyInArgs
	{
        /// <summary>
        /// Stays None until a completion that runs inspectors sets it. It is exposed read-only
        /// through ReplyType.
        /// </summary>
        protected RpcReplyTypes m_replyType = RpcReplyTypes.None;
        
        /// <summary>
        /// Surfaced through IRpcReplyInfo.Exception.
        /// </summary>
        public Exception m_exception;

        // Caller-side
        internal IDictionary<string, string> m_outboundRequestHeaders;
        public bool m_sticky;
        public TimeSpan? m_sendTimeout;
        public IRpcReplyInInspector m_replyInInspector;
        public Object m_callState;
        /// <summary>
        /// Null until the first SetCallState, so GetCallState returns null before then.
        /// </summary>
        IDictionary<string, object> m_namedCallStates;

        // Dispatch-side
        public OperationInvoker Invoker;
        /// <summary>
        /// Besides holding the dispatch target, result handlers use a non-null value here to mark a
        /// call as completed.
        /// </summary>
        public Object Target;

        public RpcConnection Connection;
		public RpcItem Request;

        // Caller-side
        public Stopwatch SendStopwatch;
        public TimeSpan SendTime;

        // Dispatch-side
        public Stopwatch ReplyStopwatch;
		public RpcItem Reply;

        public SegmentedStream BytesStream;
        public RpcWorkItem Next;

        /// <summary>
        /// Connection.Tag is cast explicitly. A Tag of another type throws InvalidCastException,
        /// and a null Tag yields null.
        /// </summary>
        Hub.RpcHubConnection IRpcHubRoundtripArgs.Connection => (Hub.RpcHubConnection)Connection.Tag;
        IRpcRequestInfo IRpcHubRoundtripArgs.RequestInfo => this;
        IRpcReplyInfo IRpcHubRoundtripArgs.ReplyInfo => this;
        RpcConnection IRpcRoundtripArgs.Connection => Connection;
        IRpcRequestInfo IRpcRoundtripArgs.RequestInfo => this;
        IRpcReplyInfo IRpcRoundtripArgs.ReplyInfo => this;
        RpcConnection IRpcInspectorContext.Connection => Connection;
        IRpcRequestInfo IRpcInspectorContext.RequestInfo => this;
        /// <summary>
        /// This is null until a reply exists, whereas the other ReplyInfo views return this
        /// unconditionally.
        /// </summary>
        IRpcReplyInfo IRpcInspectorContext.ReplyInfo => (Reply!=null)?this:null;
        IRpcTimesCallerSide IRpcInspectorContext.TimesCallerSide => this;
        IRpcTimesDispatchSide IRpcInspectorContext.TimesDispatchSide => this;

        string IRpcRequestInfo.MessageId => Request.MessageId;
        string IRpcRequestInfo.ServiceId => Request.ServiceId;
        string IRpcRequestInfo.OperationId => Request.OperationId;
        object[] IRpcRequestInfo.Args => Request.Args;
        IDictionary<string, string> IRpcRequestInfo.RequestHeaders => Request.Headers;

        public virtual RpcSemantics Semantic => RpcSemantics.None;
        public RpcReplyTypes ReplyType => m_replyType;
            
        /// <summary>
        /// Result handlers reimplement IRpcReplyInfo, so in those classes Result comes from their
        /// own field instead of from Reply.
        /// </summary>
        IDictionary<string, string> IRpcReplyInfo.ReplyHeaders => Reply.Headers;
        object IRpcReplyInfo.Result => Reply.Result;
        Exception IRpcReplyInfo.Exception => m_exception;

        /// <summary>
        /// Every caller-side time except LocalElapsed is TimeSpan.Zero until a reply has arrived.
        /// </summary>
        TimeSpan IRpcTimesCallerSide.MethodTime => Reply!=null ? Reply.MethodTime : TimeSpan.Zero;
        TimeSpan IRpcTimesCallerSide.DispatchTime => Reply!=null ? Reply.DispatchTime : TimeSpan.Zero;
        /// <summary>
        /// Dispatch overhead is the dispatch time minus the method time. For example, 12 ms
        /// dispatch and 9 ms method give 3 ms.
        /// </summary>
        TimeSpan IRpcTimesCallerSide.DispatchLatency => Reply!=null ? Reply.DispatchTime - Reply.MethodTime : TimeSpan.Zero;
        TimeSpan IRpcTimesCallerSide.LocalElapsed => SendStopwatch.Elapsed;
        /// <summary>
        /// Elapsed time minus method time. For example, 50 ms elapsed and 9 ms method give 41 ms.
        /// </summary>
        TimeSpan IRpcTimesCallerSide.TotalLatency => Reply!=null ? SendStopwatch.Elapsed - Reply.MethodTime : TimeSpan.Zero;
        /// <summary>
        /// What remains after removing method time, dispatch overhead and local send time, e.g. 50
        /// ms elapsed, 9 ms method, 3 ms dispatch overhead (12 ms dispatch) and 4 ms send gives 34
        /// ms.
        /// </summary>
        TimeSpan IRpcTimesCallerSide.NetworkLatency => Reply!=null ? SendStopwatch.Elapsed - Reply.DispatchTime - SendTime : TimeSpan.Zero;
        TimeSpan IRpcTimesDispatchSide.MethodTime => Reply!=null ? Reply.MethodTime : TimeSpan.Zero;
        /// <summary>
        /// Read straight from ReplyStopwatch, so it must have been set before this is queried.
        /// </summary>
        TimeSpan IRpcTimesDispatchSide.DispatchTime => ReplyStopwatch.Elapsed;
        TimeSpan IRpcTimesDispatchSide.DispatchLatency => Reply!=null ? ReplyStopwatch.Elapsed - Reply.MethodTime : TimeSpan.Zero;

        public IRpcContextCallerSide CallerSide => this;
        /// <summary>
        /// Non-null only for semantics whose enum value is 6 or more. Otherwise it is null, which
        /// AssertDispatchSide rejects.
        /// </summary>
        public IRpcContextDispatchSide DispatchSide => ((int)Semantic >= 6) ? this : null;

        bool IRpcContextCallerSide.Sticky { get { return m_sticky; } set { m_sticky = value; } }
        TimeSpan? IRpcContextCallerSide.SendTimeout { get { return m_sendTimeout; } set { m_sendTimeout = value; } }
        /// <summary>
        /// Returns null either when no header has been set yet or when the key is absent, because
        /// TryGetValue leaves the default value.
        /// </summary>
        string IRpcContextCallerSide.GetOutboundRequestHeader(string key)
        {
            if( m_outboundRequestHeaders==null )
                return null;
            string result;
            m_outboundRequestHeaders.TryGetValue(key,out result);
            return result;
        }
        /// <summary>
        /// The dictionary is created on first use with ordinal keys, so "Id" and "id" are different
        /// headers. Writing an existing key overwrites its value.
        /// </summary>
        void IRpcContextCallerSide.SetOutboundRequestHeader(string key,string value)
        {
            if( m_outboundRequestHeaders==null )
                m_outboundRequestHeaders = new Dictionary<string,string>(StringComparer.Ordinal);
            m_outboundRequestHeaders[key] = value;
        }
        /// <summary>
        /// The getter creates the map on demand, so it returns null only if null was assigned
        /// through the setter.
        /// </summary>
        IDictionary<string,string> IRpcContextCallerSide.OutboundRequestHeaders { get { if( m_outboundRequestHeaders==null ) m_outboundRequestHeaders = new Dictionary<string,string>(StringComparer.Ordinal); return m_outboundRequestHeaders; } set { m_outboundRequestHeaders = value; } }
        /// <summary>
        /// This reads from Reply, so it needs a reply to have been set.
        /// </summary>
        string IRpcContextCallerSide.GetInboundReplyHeader(string key)
        {
            if( Reply.Headers==null )
                return null;
            string result;
            Reply.Headers.TryGetValue(key,out result);
            return result;
        }
        IDictionary<string,string> IRpcContextCallerSide.InboundReplyHeaders => Reply.Headers;

        RpcConnection IRpcContextDispatchSide.Connection => Connection;
        string IRpcContextDispatchSide.GetInboundRequestHeader(string key)
        {
            if( Request.Headers==null )
                return null;
            string result;
            Request.Headers.TryGetValue(key,out result);
            return result;
        }
        string IRpcContextDispatchSide.GetOutboundReplyHeader(string key)
        {
            if( Reply.Headers==null )
                return null;
            string result;
            Reply.Headers.TryGetValue(key,out result);
            return result;
        }
        /// <summary>
        /// Writes go directly into Reply.Headers, creating it on first use, so there is no separate
        /// outbound copy.
        /// </summary>
        void IRpcContextDispatchSide.SetOutboundReplyHeader(string key,string value)
        {
            if( Reply.Headers==null )
                Reply.Headers = new Dictionary<string,string>(StringComparer.Ordinal);
            Reply.Headers[key] = value;
        }
        IDictionary<string,string> IRpcContextDispatchSide.InboundRequestHeaders => Request.Headers;
        IDictionary<string,string> IRpcContextDispatchSide.OutboundReplyHeaders { get { if( Reply.Headers==null ) Reply.Headers = new Dictionary<string,string>(StringComparer.Ordinal); return Reply.Headers; } set { Reply.Headers = value; } }

        /// <summary>
        /// The per-call inspector. Result handlers call it after the connection's inspector.
        /// </summary>
        public IRpcReplyInInspector ReplyInInspector { get { return m_replyInInspector; } set { m_replyInInspector = value; } }
        Object IRpcInspectorState.CallState { get { return m_callState; } set { m_callState = value; } }
        Object IRpcInspectorState.GetCallState(string key)
        {
            if( m_namedCallStates==null )
                return null;
            object result;
            m_namedCallStates.TryGetValue(key,out result);
            return result;
        }
        void IRpcInspectorState.SetCallState(string key,Object value)
        {
            if( m_namedCallStates==null )
                m_namedCallStates = new Dictionary<string,Object>(StringComparer.Ordinal);
            m_namedCallStates[key] = value;
        }
        /// <summary>
        /// Unlike OutboundRequestHeaders, this getter does not create the map and can return null.
        /// </summary>
        IDictionary<string,Object> IRpcInspectorState.NamedCallStates { get { return m_namedCallStates; } set { m_namedCallStates = value; } }

        /// <summary>
        /// Because of Conditional("DEBUG"), calls to this method are removed entirely from builds
        /// without DEBUG defined.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Conditional("DEBUG")]
        protected void AssertDispatchSide()
        {
            if( DispatchSide==null )
                throw new InvalidOperationException("Only supported during dispatch");
        }
	}
}
