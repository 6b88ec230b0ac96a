using System;
using System.Linq;
using Obrotro.Networking.WebSocket.Core;
using Obrotro.Networking.WebSocket.Rpc;

namespace Obrotro.Networking.WebSocket.Hub
{
    /// <summary>
    /// Represents configurable options used by an <see cref="RpcHubClient"/> instance.
    /// </summary>
    public class RpcHubClientOptions : IHaveRpcRequestReplyInspectors, IHaveRpcRequestOutInspector, IHaveRpcRequestInInspector, IHaveRpcReplyOutInspector, IHaveRpcReplyInInspector
    {
        #region Private Fields

        /// <summary>
        /// Fields start from the Default values directly rather than through the property setters,
        /// so these initial values are not rounded or clamped. Only later assignments through the
        /// properties are constrained, and out-of-range values there are replaced by the nearest
        /// bound; no exception is thrown.
        /// </summary>
        private TimeSpan m_sendTimeout = DefaultSendTimeout;
        /// <summary>
        /// The setter raises anything below -1 to -1; 0, the default, and any positive value are
        /// stored as given, with no upper bound.
        /// </summary>
        private int m_maxDispatchConcurrency = DefaultMaxDispatchConcurrency;
        /// <summary>
        /// The setter enforces only the LowestMaxDispatchThreadIdleTime floor; longer times are
        /// stored unchanged.
        /// </summary>
        private TimeSpan m_maxDispatchThreadIdleTime = DefaultMaxDispatchThreadIdleTime;
        private int m_maxMessageSize = DefaultMaxMessageSize;
        /// <summary>
        /// MaxBatchSize has only a lower bound; larger values are stored unchanged.
        /// </summary>
        private int m_maxBatchSize = DefaultMaxBatchSize;
        private short m_maxPendingAcks = DefaultMaxPendingAcks;
        private bool m_sendMultipleAcks = DefaultSendMultipleAcks;
        /// <summary>
        /// Nullable although DefaultCompressionLevel is not: the property accepts null, while a new
        /// instance starts at Optimal.
        /// </summary>
        private System.IO.Compression.CompressionLevel? m_compressionLevel = DefaultCompressionLevel;
        private bool m_useJsonEncoding = DefaultUseJsonEncoding;
        /// <summary>
        /// Takes its default from RpcOptions.DefaultBytesEnabled directly; this class exposes no
        /// default property of its own for BytesEnabled.
        /// </summary>
        private bool m_bytesEnabled = RpcOptions.DefaultBytesEnabled;
        private bool m_favorSynchronousOutbound = DefaultFavorSynchronousOutbound;
        private bool m_passThroughKnownExceptions = DefaultPassThroughKnownExceptions;
        private bool m_dumpSerialization = DefaultDumpSerialization;
        /// <summary>
        /// The setter keeps MinReconnectInterval between LowestMinReconnectInterval and one hour;
        /// the fifteen-second default lies inside that range.
        /// </summary>
        private TimeSpan m_minReconnectInterval = DefaultMinReconnectInterval;
        /// <summary>
        /// CheckConnectionTimeout is clamped to LowestSendTimeout and HighestSendTimeout, the same
        /// bounds as SendTimeout, so changing those bounds changes the range for both properties.
        /// </summary>
        private TimeSpan m_checkConnectionTimeout = DefaultCheckConnectionTimeout;

        /// <summary>
        /// Null is a valid state; the setter stores whatever it is given without any check.
        /// </summary>
        private IIntervalSequencer m_checkConnectionsIntervalSequencer;
        /// <summary>
        /// Each inspector field backs both a Client property and the matching interface property,
        /// and null is accepted for each.
        /// </summary>
        private IRpcRequestOutInspector m_clientRequestOutInspector;
        private IRpcRequestInInspector m_clientRequestInInspector;
        private IRpcReplyOutInspector m_clientReplyOutInspector;
        private IRpcReplyInInspector m_clientReplyInInspector;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Gets the default for a new client's <see cref="SendTimeout"/>.
        /// </summary>
        public static TimeSpan DefaultSendTimeout => RpcClient.DefaultSendTimeout;

        /// <summary>
        /// Gets the lowest allowed value for <see cref="SendTimeout"/>.
        /// </summary>
        public static TimeSpan LowestSendTimeout => RpcClient.LowestSendTimeout;

        /// <summary>
        /// Gets the highest allowed value for <see cref="SendTimeout"/>.
        /// </summary>
        public static TimeSpan HighestSendTimeout => RpcClient.HighestSendTimeout;

        /// <summary>
        /// Gets or sets the timeout used when sending.
        /// Constrained to be no less than <see cref="LowestSendTimeout"/> and no more than <see cref="HighestSendTimeout"/>.
        /// </summary>
        public TimeSpan SendTimeout { get => m_sendTimeout; set => m_sendTimeout = value < LowestSendTimeout ? LowestSendTimeout : (value > HighestSendTimeout ? HighestSendTimeout : value); }

        /// <summary>
        /// Gets the default for a new client's <see cref="MaxDispatchConcurrency"/>.
        /// </summary>
        public static int DefaultMaxDispatchConcurrency => 0;

        /// <summary>
        /// Gets the lowest allowed value for <see cref="MaxDispatchConcurrency"/>.
        /// </summary>
        public static int LowestMaxDispatchConcurrency => -1;

        /// <summary>
        /// Gets or sets the maximum dispatch concurrency. Constrained to be no less than <see cref="LowestMaxDispatchConcurrency"/>.
        /// </summary>
        public int MaxDispatchConcurrency { get => m_maxDispatchConcurrency; set => m_maxDispatchConcurrency = value < LowestMaxDispatchConcurrency ? LowestMaxDispatchConcurrency : value; }

        /// <summary>
        /// Gets the default for a new client's <see cref="MaxDispatchThreadIdleTime"/>.
        /// </summary>
        public static TimeSpan DefaultMaxDispatchThreadIdleTime => TimeSpan.FromMinutes(1);

        /// <summary>
        /// Gets the lowest allowed value for <see cref="MaxDispatchThreadIdleTime"/>.
        /// </summary>
        public static TimeSpan LowestMaxDispatchThreadIdleTime => Constants.TimeSpanTenSeconds;

        /// <summary>
        /// Gets or sets the maximum time a dispatch thread may stay idle. Constrained to be no less than <see cref="LowestMaxDispatchThreadIdleTime"/>.
        /// </summary>
        public TimeSpan MaxDispatchThreadIdleTime { get => m_maxDispatchThreadIdleTime; set => m_maxDispatchThreadIdleTime = value < LowestMaxDispatchThreadIdleTime ? LowestMaxDispatchThreadIdleTime : value; }

        /// <summary>
        /// Gets the lowest allowed value for <see cref="MaxMessageSize"/>.
        /// </summary>
        public static int LowestMaxMessageSize => ArraySegmentPool.SegmentByteSize;

        /// <summary>
        /// Gets the highest allowed value for <see cref="MaxMessageSize"/>.
        /// </summary>
        public static int HighestMaxMessageSize => RpcOptions.HighestMaxMessageSize;

        /// <summary>
        /// Gets the default for a new client's <see cref="MaxMessageSize"/>.
        /// </summary>
        public static int DefaultMaxMessageSize => RpcOptions.DefaultMaxMessageSize;

        /// <summary>
        /// Gets or sets the maximum message size. Rounded up to a multiple of the pool segment size and
        /// constrained to be no less than <see cref="LowestMaxMessageSize"/> and no more than <see cref="HighestMaxMessageSize"/>.
        /// </summary>
        public int MaxMessageSize
        {
            get => m_maxMessageSize;
            set {
                // The stored value has already been rounded and clamped, so assigning it again
                // skips the arithmetic. Any other value, even one that rounds to the current
                // value, goes through the full path.
                if (value == m_maxMessageSize) {
                    return;
                }
                // Rounds up to a whole number of pool segments before clamping. For example, if
                // SegmentByteSize were 4096, a value of 5000 gives ceil(5000 / 4096) = 2 segments
                // and is stored as 8192, while 4096 stays 4096. Zero or negative input rounds to
                // zero or below and is then raised to LowestMaxMessageSize, which is one segment.
                value = (int)Math.Min(Math.Ceiling((double)value / ArraySegmentPool.SegmentByteSize) * ArraySegmentPool.SegmentByteSize, HighestMaxMessageSize);
                // Clamping runs after rounding, so a value at the lower bound is always exactly
                // one segment. At the upper end the result is HighestMaxMessageSize as given,
                // whether or not that is a multiple of the segment size.
                m_maxMessageSize = value < LowestMaxMessageSize ? LowestMaxMessageSize : (value > HighestMaxMessageSize ? HighestMaxMessageSize : value);
            }
        }

        /// <summary>
        /// Gets the default for a new client's <see cref="MaxBatchSize"/>.
        /// </summary>
        public static int DefaultMaxBatchSize => RpcOptions.DefaultMaxBatchSize;

        /// <summary>
        /// Gets the lowest allowed value for <see cref="MaxBatchSize"/>.
        /// </summary>
        public static int LowestMaxBatchSize => RpcOptions.LowestMaxBatchSize;

        /// <summary>
        /// Gets or sets the maximum batch size. Constrained to be no less than <see cref="LowestMaxBatchSize"/>.
        /// </summary>
        public int MaxBatchSize { get => m_maxBatchSize; set => m_maxBatchSize = value < LowestMaxBatchSize ? LowestMaxBatchSize : value; }

        /// <summary>
        /// Gets the default for a new client's <see cref="MaxPendingAcks"/>.
        /// </summary>
        public static short DefaultMaxPendingAcks => RpcOptions.DefaultMaxPendingAcks;

        /// <summary>
        /// Gets the lowest allowed value for <see cref="MaxPendingAcks"/>.
        /// </summary>
        public static short LowestMaxPendingAcks => RpcOptions.LowestMaxPendingAcks;

        /// <summary>
        /// Gets the highest allowed value for <see cref="MaxPendingAcks"/>.
        /// </summary>
        public static short HighestMaxPendingAcks => RpcOptions.HighestMaxPendingAcks;

        /// <summary>
        /// Gets or sets the maximum number of pending acknowledgements.
        /// Constrained to be no less than <see cref="LowestMaxPendingAcks"/> and no more than <see cref="HighestMaxPendingAcks"/>.
        /// </summary>
        public short MaxPendingAcks
        {
            get => m_maxPendingAcks;
            set {
                // An equal value returns early, leaving the field as it is without clamping it
                // again.
                if (value == m_maxPendingAcks) {
                    return;
                }
                // Values outside LowestMaxPendingAcks and HighestMaxPendingAcks are replaced by
                // that bound instead of being rejected.
                m_maxPendingAcks = value < LowestMaxPendingAcks ? LowestMaxPendingAcks : (value > HighestMaxPendingAcks ? HighestMaxPendingAcks : value);
            }
        }

        /// <summary>
        /// Gets the default for a new client's <see cref="SendMultipleAcks"/>.
        /// </summary>
        public static bool DefaultSendMultipleAcks => RpcOptions.DefaultSendMultipleAcks;

        /// <summary>
        /// Gets or sets whether multiple acknowledgements are sent together.
        /// </summary>
        public bool SendMultipleAcks { get => m_sendMultipleAcks; set => m_sendMultipleAcks = value; }

        /// <summary>
        /// Gets the default for a new client's <see cref="CompressionLevel"/>.
        /// </summary>
        public static System.IO.Compression.CompressionLevel DefaultCompressionLevel => System.IO.Compression.CompressionLevel.Optimal;

        /// <summary>
        /// Gets or sets the optional compression level.
        /// </summary>
        public System.IO.Compression.CompressionLevel? CompressionLevel { get => m_compressionLevel; set => m_compressionLevel = value; }

        /// <summary>
        /// Gets the default for a new client's <see cref="UseJsonEncoding"/>.
        /// </summary>
        public static bool DefaultUseJsonEncoding => true;

        /// <summary>
        /// Gets or sets whether JSON encoding is used.
        /// </summary>
        public bool UseJsonEncoding { get => m_useJsonEncoding; set => m_useJsonEncoding = value; }

        /// <summary>
        /// Gets or sets whether bytes are enabled.
        /// </summary>
        public bool BytesEnabled { get => m_bytesEnabled; set => m_bytesEnabled = value; }

        /// <summary>
        /// Gets the default for a new client's <see cref="FavorSynchronousOutbound"/>.
        /// </summary>
        public static bool DefaultFavorSynchronousOutbound => false;

        /// <summary>
        /// Gets or sets whether outbound operations favor synchronous completion.
        /// </summary>
        public bool FavorSynchronousOutbound { get => m_favorSynchronousOutbound; set => m_favorSynchronousOutbound = value; }

        /// <summary>
        /// Gets the default for a new client's <see cref="PassThroughKnownExceptions"/>.
        /// </summary>
        public static bool DefaultPassThroughKnownExceptions => RpcOptions.DefaultPassThroughKnownExceptions;

        /// <summary>
        /// Gets or sets whether known exceptions are passed through.
        /// </summary>
        public bool PassThroughKnownExceptions { get => m_passThroughKnownExceptions; set => m_passThroughKnownExceptions = value; }

        /// <summary>
        /// Gets the default for a new client's <see cref="DumpSerialization"/>.
        /// </summary>
        public static bool DefaultDumpSerialization => RpcOptions.DefaultDumpSerialization;

        /// <summary>
        /// Gets or sets whether serialization is dumped.
        /// </summary>
        public bool DumpSerialization { get => m_dumpSerialization; set => m_dumpSerialization = value; }

        /// <summary>
        /// Gets the default for a new client's <see cref="KeepAliveInterval"/>.
        /// </summary>
        public static TimeSpan DefaultKeepAliveInterval => TimeSpan.FromMinutes(1);

        /// <summary>
        /// Gets or sets the optional keep alive interval.
        /// </summary>
        public TimeSpan? KeepAliveInterval { get; set; } = DefaultKeepAliveInterval;

        /// <summary>
        /// Gets the default for a new client's <see cref="UseDefaultWebProxy"/>.
        /// </summary>
        public static bool DefaultUseDefaultWebProxy => true;

        /// <summary>
        /// Gets or sets whether the default web proxy is used.
        /// </summary>
        public bool UseDefaultWebProxy { get; set; } = DefaultUseDefaultWebProxy;

        /// <summary>
        /// Gets the default for a new client's <see cref="ShuffleBaseUris"/>.
        /// </summary>
        public static bool DefaultShuffleBaseUris => true;

        /// <summary>
        /// Gets or sets whether base URIs are shuffled.
        /// </summary>
        public bool ShuffleBaseUris { get; set; } = DefaultShuffleBaseUris;

        /// <summary>
        /// Gets the default for a new client's <see cref="MaxBaseUrisToConnectTo"/>.
        /// </summary>
        public static int DefaultMaxBaseUrisToConnectTo => 0;

        /// <summary>
        /// Gets or sets the maximum number of base URIs to connect to.
        /// </summary>
        public int MaxBaseUrisToConnectTo { get; set; } = DefaultMaxBaseUrisToConnectTo;

        /// <summary>
        /// Gets or sets an optional sequencer that defines intervals when the connections of a <see cref="RpcHubClient"/> get checked to determine if any are dead and reconnects are needed.
        /// If not specified, a default is used. See <see cref="RpcClient.CheckConnectionsIntervalSequencer"/> and <see cref="StaticIntervalSequencer"/>
        /// </summary>
        public IIntervalSequencer CheckConnectionsIntervalSequencer { get => m_checkConnectionsIntervalSequencer; set => m_checkConnectionsIntervalSequencer = value; }

        /// <summary>
        /// Gets the default for a new client's <see cref="MinReconnectInterval"/>.
        /// </summary>
        public static TimeSpan DefaultMinReconnectInterval => TimeSpan.FromSeconds(15);

        /// <summary>
        /// Gets the lowest allowed value for <see cref="MinReconnectInterval"/>.
        /// </summary>
        public static TimeSpan LowestMinReconnectInterval => Constants.TimeSpanOneSecond;

        /// <summary>
        /// Gets the highest allowed value for <see cref="MinReconnectInterval"/>.
        /// </summary>
        public static TimeSpan HighestMinReconnectInterval => TimeSpan.FromHours(1);

        /// <summary>
        /// Gets or sets the minimum interval of time that must pass after a connection fails until a new connection is attempted.
        /// Constrained to be no less than <see cref="LowestMinReconnectInterval"/> and no more than <see cref="HighestMinReconnectInterval"/>.
        /// </summary>
        public TimeSpan MinReconnectInterval { get => m_minReconnectInterval; set => m_minReconnectInterval = value < LowestMinReconnectInterval ? LowestMinReconnectInterval : (value > HighestMinReconnectInterval ? HighestMinReconnectInterval : value); }

        /// <summary>
        /// Gets the default for a new client's <see cref="CheckConnectionTimeout"/>.
        /// </summary>
        public static TimeSpan DefaultCheckConnectionTimeout => TimeSpan.FromMinutes(1);

        /// <summary>
        /// Gets or sets the timeout value to use when opening a connection.
        /// </summary>
        public TimeSpan CheckConnectionTimeout { get => m_checkConnectionTimeout; set => m_checkConnectionTimeout = value < LowestSendTimeout ? LowestSendTimeout : (value > HighestSendTimeout ? HighestSendTimeout : value); }

        /// <summary>
        /// Gets or sets the optional inspector interface to a callback object that is used to inspect and modify a request as it is sent, before serialization.
        /// This inspector only affects requests from the client out to the hub.
        /// </summary>
        public IRpcRequestOutInspector ClientRequestOutInspector { get => m_clientRequestOutInspector; set => m_clientRequestOutInspector = value; }

        /// <summary>
        /// Gets or sets the optional inspector interface to a callback object that is used to inspect and modify a request as it is received, after deserialization.
        /// This inspector only affects requests from the client on up to service implementations.
        /// </summary>
        public IRpcRequestInInspector ClientRequestInInspector { get => m_clientRequestInInspector; set => m_clientRequestInInspector = value; }

        /// <summary>
        /// Gets or sets the optional inspector interface to a callback object that is used to inspect and modify a reply as it is sent, before serialization.
        /// This inspector only affects replies from the client back to the hub.
        /// </summary>
        public IRpcReplyOutInspector ClientReplyOutInspector { get => m_clientReplyOutInspector; set => m_clientReplyOutInspector = value; }

        /// <summary>
        /// Gets or sets the optional inspector interface to a callback object that is used to inspect and modify a reply as it is received, after deserialization.
        /// This inspector only affects replies from hub up to the client.
        /// </summary>
        public IRpcReplyInInspector ClientReplyInInspector { get => m_clientReplyInInspector; set => m_clientReplyInInspector = value; }

        #endregion Public Properties

        #region IHaveRpcRequestReplyInspectors Properties

        /// <summary>
        /// These interface members forward to the Client properties, so both names share one
        /// backing field and a value set through either is read back through the other. Overriding
        /// this member in a subclass changes what callers of the interface see but not what
        /// ClientRequestOutInspector returns.
        /// </summary>
        public virtual IRpcRequestOutInspector RequestOutInspector { get => ClientRequestOutInspector; set => ClientRequestOutInspector = value; }

        /// <summary>
        /// Same forwarding as RequestOutInspector, sharing the field behind
        /// ClientRequestInInspector.
        /// </summary>
        public virtual IRpcRequestInInspector RequestInInspector { get => ClientRequestInInspector; set => ClientRequestInInspector = value; }

        /// <summary>
        /// Same forwarding as RequestOutInspector, sharing the field behind
        /// ClientReplyOutInspector.
        /// </summary>
        public virtual IRpcReplyOutInspector ReplyOutInspector { get => ClientReplyOutInspector; set => ClientReplyOutInspector = value; }

        /// <summary>
        /// Same forwarding as RequestOutInspector, sharing the field behind ClientReplyInInspector.
        /// </summary>
        public virtual IRpcReplyInInspector ReplyInInspector { get => ClientReplyInInspector; set => ClientReplyInInspector = value; }

        #endregion IHaveRpcRequestReplyInspectors Properties
    }
}
