/*
 * Checks the WCF trace-context behaviour on both ends of a call. The constructor turns on
 * propagation and registers an ActivityListener that records every activity started by sources in
 * the instrumentation's namespace. The list is locked on each access because WCF can start
 * activities on other threads. One test hosts PingService over HTTP on a free loopback port, with
 * the behaviour on both host and client, and checks that the client and server spans share one
 * trace and are linked as parent and child. The other calls the client inspector directly with a
 * request that already carries both headers and expects it to do nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Obrotro.Xaxd.DistributedTracing;
using Obrotro.Xaxd.DistributedTracing.Instrumentation.Wcf;
using Xunit;

namespace Tests.ObrotroXaxdDistributedTracingIns
{
    [ServiceContract(Namespace = "urn:test")]
    public interface IPing
    {
        [OperationContract]
        bool Ping();
    }

    /// <summary>
    /// Single instance mode is what lets ServiceHost accept the ready-made PingService object
    /// passed to its constructor.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class PingService : IPing
    {
        /// <summary>
        /// Returns true only when the server-side behaviour has attached an OperationTraceContext
        /// to the current operation, which shows the inspector ran for this call.
        /// </summary>
        public bool Ping() => OperationContext.Current.Extensions.Find<OperationTraceContext>() != null;
    }

    public class TraceContextInspectorTests : IDisposable
    {
        private readonly List<Activity> _started = new List<Activity>();
        private readonly ActivityListener _listener;

        public TraceContextInspectorTests()
        {
            // As a host does: W3C ids and propagation for the Obrotro sources.
            ObrotroActivityListener.EnableActivityPropagation();
            // ShouldListenTo matches on the WcfHeaders namespace as a prefix, so every source
            // under it is picked up. AllDataAndRecorded keeps each activity from being sampled
            // out, so it is created and recorded.
            _listener = new ActivityListener
            {
                ShouldListenTo = source => source.Name.StartsWith(typeof(WcfHeaders).Namespace),
                Sample = (ref ActivityCreationOptions<ActivityContext> options) => ActivitySamplingResult.AllDataAndRecorded,
                ActivityStarted = activity => { lock (_started) _started.Add(activity); }
            };
            // The registration is process-wide and stays in force until Dispose removes it.
            ActivitySource.AddActivityListener(_listener);
        }

        public void Dispose()
        {
            // Disposing the listener unregisters it, so activities started later no longer land in
            // this instance's list.
            _listener.Dispose();
        }

        [Fact]
        public void CallThroughTheBehaviourContinuesTheClientTraceOnTheServer()
        {
            // Binding to port 0 lets the OS choose a free port. The probe is stopped at once so
            // the service host can bind that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var address = new Uri("http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/ping");
            probe.Stop();

            var host = new ServiceHost(new PingService());
            // The same behaviour instance goes on the server endpoint and, below, on the client
            // factory, so the trace headers are written on send and read on receipt.
            host.AddServiceEndpoint(typeof(IPing), new BasicHttpBinding(), address).Behaviors.Add(TraceContextEndpointBehaviorAttribute.Instance);
            host.Open();
            var factory = new ChannelFactory<IPing>(new BasicHttpBinding(), new EndpointAddress(address));
            factory.Endpoint.Behaviors.Add(TraceContextEndpointBehaviorAttribute.Instance);
            try
            {
                // A true reply means the server saw the trace context. The span checks below run
                // only after both sides are torn down.
                Assert.True(factory.CreateChannel().Ping());
            }
            finally
            {
                // Abort tears the channels down at once, without the wait a graceful Close could
                // involve.
                factory.Abort();
                host.Abort();
            }

            Activity client, server;
            lock (_started)
            {
                // Assert.Single fails if the call produced no span of that kind or more than one.
                client = Assert.Single(_started, a => a.Kind == ActivityKind.Client);
                server = Assert.Single(_started, a => a.Kind == ActivityKind.Server);
            }
            // The client span records the exact endpoint URL and must already be stopped once the
            // reply is back.
            Assert.Equal(address.ToString(), client.GetTagItem("http.url"));
            Assert.True(client.IsStopped);
            // A shared trace id, and the server's parent being the client span, show the context
            // crossed the wire.
            Assert.Equal(client.TraceId, server.TraceId);
            Assert.Equal(client.SpanId, server.ParentSpanId);
            // The server span is named after the service type's full name plus the operation name.
            Assert.Equal(typeof(PingService).FullName + "/Ping", server.DisplayName);
        }

        [Fact]
        public void RequestAlreadyCarryingBothHeadersStartsNoClientSpan()
        {
            // The message is built by hand, so no host or channel is involved.
            var request = Message.CreateMessage(MessageVersion.Soap11, "urn:test/IPing/Ping");
            // A fixed W3C traceparent value and a random transaction id fill both headers the
            // inspector would otherwise add.
            request.Headers.Add(MessageHeader.CreateHeader(WcfHeaders.TraceParent, WcfHeaders.TraceContextNamespace, "00-0af7651916cd43dd8448eb211c80319c-b7ad6b7169203331-01"));
            request.Headers.Add(MessageHeader.CreateHeader(WcfHeaders.TransactionIdHeaderName, WcfHeaders.TransactionIdHeaderNamespace, Guid.NewGuid().ToString()));
            var count = request.Headers.Count;

            // Three checks together show the client span was skipped: a null correlation state, an
            // unchanged header count and no started activity.
            Assert.Null(TraceContextClientMessageInspector.Instance.BeforeSendRequest(ref request, null));
            Assert.Equal(count, request.Headers.Count);
            Assert.Empty(_started);
        }
    }
}
