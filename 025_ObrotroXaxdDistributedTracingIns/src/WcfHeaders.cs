namespace Obrotro.Xaxd.DistributedTracing.Instrumentation.Wcf
{
    /// <summary>
    /// Headers used for WCF  tracing.
    /// </summary>
    public static class WcfHeaders
    {
        /// <summary>
        /// Header name used as an HTTP transaction ID.
        /// </summary>
        public const string TransactionIdHeaderName = "Obrotro-TransactionId";

        /// <summary>
        /// Namespace used for the transaction id.
        /// </summary>
        public const string TransactionIdHeaderNamespace = "http://www.obrotro.com/fmaplatform/ObrotroTransactionId";

        /// <summary>
        /// The W3C TraceParent header.
        /// </summary>
        public const string TraceParent = "traceparent";

        /// <summary>
        /// The W3C TraceState header.
        /// </summary>
        public const string TraceState = "tracestate";

        /// <summary>
        /// Namespace used W3C trace context headers.
        /// </summary>
        public const string TraceContextNamespace = "https://www.w3.org/TR/trace-context/";
    }
}
