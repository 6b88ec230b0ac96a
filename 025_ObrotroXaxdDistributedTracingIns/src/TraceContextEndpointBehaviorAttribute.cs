/*
 * Registers the client inspector on outgoing calls and the dispatch inspector on incoming
 * requests. For duplex contracts it also wires the opposite inspector into the callback runtime,
 * so callbacks travelling the other way are traced too. It can be applied as an attribute on a
 * class or interface, or through the shared Instance.
 */
using System;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace Obrotro.Xaxd.DistributedTracing.Instrumentation.Wcf
{
    /// <summary>
    /// An IEndpointBehavior that adds MessageInspector objects to facilitate the
    /// propagation of tracing context on both the client and server side
    /// of a service.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class TraceContextEndpointBehaviorAttribute : Attribute, IEndpointBehavior
    {
        /// <summary>
        /// Singleton of TraceContextEndpointBehaviorAttribute.
        /// </summary>
        public static readonly TraceContextEndpointBehaviorAttribute Instance = new TraceContextEndpointBehaviorAttribute();

        /// <inheritdoc/>
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        /// <inheritdoc/>
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // Every call this client sends gets trace headers and a client activity.
            clientRuntime.MessageInspectors.Add(TraceContextClientMessageInspector.Instance);
            if (endpoint.Contract.CallbackContractType is not null)
            {
                // On the client, callbacks arrive as incoming messages, so they get the dispatch
                // inspector, which attaches an OperationTraceContext.
                clientRuntime.CallbackDispatchRuntime.MessageInspectors.Add(TraceContextDispatchMessageInspector.Instance);
            }
        }

        /// <inheritdoc/>
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(TraceContextDispatchMessageInspector.Instance);
            if (endpoint.Contract.CallbackContractType is not null)
            {
                // On the service, callbacks are outgoing calls to the client, so they get the
                // client inspector and carry trace headers.
                endpointDispatcher.DispatchRuntime.CallbackClientRuntime.MessageInspectors.Add(TraceContextClientMessageInspector.Instance);
            }
        }

        /// <inheritdoc/>
        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
