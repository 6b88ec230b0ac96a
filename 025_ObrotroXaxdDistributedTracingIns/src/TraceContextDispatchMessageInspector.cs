using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace Obrotro.Xaxd.DistributedTracing.Instrumentation.Wcf
{
    /// <summary>
    /// This MessageInspector establishes an OperationTraceContext prior to the dispatching of a received request.
    /// </summary>
    public sealed class TraceContextDispatchMessageInspector : IDispatchMessageInspector
    {
        /// <summary>
        /// Singleton instance of TraceContextDispatchMessageInspector.
        /// </summary>
        public static readonly TraceContextDispatchMessageInspector Instance = new TraceContextDispatchMessageInspector();

        private TraceContextDispatchMessageInspector()
        {
        }

        /// <inheritdoc/>
        public object? AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            // The server span is started here and ended by the OperationCompleted handler, so null
            // is returned and BeforeSendReply has nothing to dispose.
            OperationContext.Current.AttachTraceContext();
            return null;
        }

        /// <inheritdoc/>
        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            (correlationState as IDisposable)?.Dispose();
        }
    }
}
