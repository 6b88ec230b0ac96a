/*
 * Starts a client-side Activity for each outgoing WCF request that does not already carry both the
 * traceparent and transaction id headers, writes that activity's trace context into SOAP headers,
 * and returns the activity as correlation state. WCF hands that state back to AfterReceiveReply,
 * which disposes it, so the activity spans the call from send to reply.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace Obrotro.Xaxd.DistributedTracing.Instrumentation.Wcf
{
    /// <summary>
    /// WCF Client side MessageInspector implementation that adds trace context information
    /// to a request before it is sent.
    /// </summary>
    public sealed class TraceContextClientMessageInspector : IClientMessageInspector
    {
        private static readonly ObrotroActivitySource ClientActivitySource = new ObrotroActivitySource(typeof(TraceContextClientMessageInspector));

        /// <summary>
        /// Singleton instance of the TraceContextClientMessageInspector.
        /// </summary>
        public static readonly TraceContextClientMessageInspector Instance = new TraceContextClientMessageInspector();

        /// <summary>
        /// The constructor is private, so the shared Instance is the only inspector that can exist.
        /// </summary>
        private TraceContextClientMessageInspector()
        {
        }

        /// <inheritdoc/>
        public object? BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            var hasTraceParentHeader = request.Headers.FindHeader(WcfHeaders.TraceParent, WcfHeaders.TraceContextNamespace) != -1;
            var hasTransactionIdHeader = request.Headers.FindHeader(WcfHeaders.TransactionIdHeaderName, WcfHeaders.TransactionIdHeaderNamespace) != -1;

            // Returning null as correlation state leaves AfterReceiveReply nothing to dispose. If
            // only one of the two headers is present, the code goes on and adds every header.
            if (hasTraceParentHeader && hasTransactionIdHeader)
            {
                return null;
            }

            // The SOAP action becomes the activity name. A null activity skips all header writing
            // and null is returned.
            var activity = ClientActivitySource.StartActivity(request.Headers.Action, ActivityKind.Client);
            if (activity is not null)
            {
                request.Headers.Add(MessageHeader.CreateHeader(WcfHeaders.TraceParent, WcfHeaders.TraceContextNamespace, activity.Id));
                // The tracestate header is written only when the activity has a non-empty trace
                // state.
                if (!string.IsNullOrEmpty(activity.TraceStateString))
                {
                    request.Headers.Add(MessageHeader.CreateHeader(WcfHeaders.TraceState, WcfHeaders.TraceContextNamespace, activity.TraceStateString));
                }

                request.Headers.Add(MessageHeader.CreateHeader(WcfHeaders.TransactionIdHeaderName, WcfHeaders.TransactionIdHeaderNamespace,
                                                               activity.TransactionId()));

                if (activity.IsAllDataRequested)
                {
                    var endpointAddress = channel.RemoteAddress;
                    if (endpointAddress != null)
                    {
                        // The tag is set only when no http.url tag exists yet, so an earlier value
                        // is kept.
                        if (activity.Tags.All(value => value.Key != "http.url"))
                        {
                            activity.SetTag("http.url", endpointAddress.Uri.ToString());
                        }
                    }
                }
            }

            return activity;
        }

        /// <inheritdoc/>
        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
            (correlationState as IDisposable)?.Dispose();
        }
    }
}
