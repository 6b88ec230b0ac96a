using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
namespace Obrotro.Xaxd.DistributedTracing.Instrumentation.Wcf
{
    /// <summary>
    /// Attach an Activity that represents tracing context to the current OperationContext
    /// </summary>
    public static class OperationContextExtension
    {
        private static readonly ObrotroActivitySource OperationTraceContextActivitySource = new ObrotroActivitySource(typeof(OperationTraceContext));

        /// <summary>
        /// Attach an Activity that represents the trace context to the current operation.
        /// </summary>
        public static void AttachTraceContext(this OperationContext operationContext)
        {
            // Attaching twice would start a second server span for the same request, so an
            // existing trace context wins and this call does nothing.
            if (operationContext.Extensions.Find<OperationTraceContext>() != null)
            {
                return;
            }
            Activity? activity = null;
            try
            {
                if (operationContext.IncomingMessageProperties.ContainsKey(HttpRequestMessageProperty.Name)
                    && operationContext.Host is WebServiceHost)
                {
                    // REST requests on a WebServiceHost are named from the URI template;
                    // everything else falls back to the SOAP action and service type.
                    activity = CreateWebWcfActivity(operationContext.Extensions.Find<WebOperationContext>() ?? new WebOperationContext(operationContext));
                }
                else
                {
                    activity = CreateWcfActivity(operationContext);
                }
                // Peer address tags are only added when the span is sampled for full data, so
                // unsampled requests skip the property lookup.
                if (activity?.IsAllDataRequested == true
                    && operationContext.IncomingMessageProperties.ContainsKey(RemoteEndpointMessageProperty.Name))
                {
                    if (operationContext.IncomingMessageProperties[RemoteEndpointMessageProperty.Name] is RemoteEndpointMessageProperty remoteEndpoint)
                    {
                        var address = remoteEndpoint.Address;
                        if (address is not null)
                        {
                            activity.SetTag("CallerIP", address);
                            activity.SetTag("net.peer.ip", address);
                        }
                        // The port is tagged even when the address is null, formatted with the
                        // invariant culture so the tag is stable across locales.
                        activity.SetTag("net.peer.port", remoteEndpoint.Port.ToString(CultureInfo.InvariantCulture));
                    }
                }
            }
            catch
            {
                // Make a best-effort attempt to extract tracing information from the request.  Failure to 
                // do so should not fail the request.
            }

            // This runs even after a failure above, so a context is always attached, possibly with
            // a null activity, and a repeat call returns early at the first check.
            var wcfTraceContext = new OperationTraceContext(activity);
            OperationContext.Current.Extensions.Add(wcfTraceContext);
        }

        private static Activity? CreateWebWcfActivity(WebOperationContext webOperationContext)
        {
            IncomingWebRequestContext incomingRequest = webOperationContext.IncomingRequest;
            string urlTemplate = incomingRequest.UriTemplateMatch.Template.ToString();
            // A "*" template matches any path, so the actual request path is used; otherwise base
            // path plus template keeps the name low in cardinality, e.g. "/svc" + "/" +
            // "orders/{id}" gives "/svc/orders/{id}".
            string activityName = urlTemplate == "*" ? incomingRequest.UriTemplateMatch.RequestUri.AbsolutePath : incomingRequest.UriTemplateMatch.BaseUri.AbsolutePath + "/" + urlTemplate;

            // The parent context comes from HTTP headers here, while SOAP requests read it from
            // message headers through TryGetValues.
            var activityContext = ActivityContextFactory.Create(incomingRequest.Headers);
            var activity = OperationTraceContextActivitySource.StartActivity(activityName, ActivityKind.Server, activityContext);
            if (activity?.IsAllDataRequested == true)
            {
                activity.SetTag("http.url", incomingRequest.UriTemplateMatch.RequestUri.ToString())
                        .SetTag("http.user_agent", incomingRequest.UserAgent)
                        .SetTag("http.method", incomingRequest.Method);
            }
            return activity;
        }
        private static Activity? CreateWcfActivity(OperationContext operationContext)
        {
            // The SOAP action is the fallback name if the service type or operation lookup throws.
            string activityName = operationContext.IncomingMessageHeaders.Action;
            try
            {
                string? serviceTypeName = operationContext.Host?.Description.ServiceType.FullName;
                if (serviceTypeName != null)
                {
                    string operationName = FindOperationName(operationContext);
                    activityName = serviceTypeName + "/" + operationName;
                }
            }
            catch (Exception)
            {
                // Ignore: use the activity name based on the SOAP action instead
            }

            return OperationTraceContextActivitySource.StartActivity(activityName, ActivityKind.Server, operationContext.IncomingMessageHeaders, TryGetValues);

        }

        // Fetch the Operation name. It would be used to build activity name <Service>/<Operation>
        internal static string FindOperationName(OperationContext operationContext)
        {
            // The attempts run in order and the first one that yields a name wins; the method
            // always returns a non-null name, at worst "*".
            string action = operationContext.IncomingMessageHeaders.Action;

            // Attempt 1: Get EndpointDispatcher info related to current OperationContext to look up the dispatch 
            // operation (MethodName) based on Action
            var dispatchRuntime = operationContext.EndpointDispatcher?.DispatchRuntime;
            if (dispatchRuntime != null && !string.IsNullOrEmpty(action))
            {
                // Only an exact action match counts; if none matches, the search continues with
                // the action suffix below, not the property check.
                foreach (var dispatchOperation in dispatchRuntime.Operations)
                {
                    if (dispatchOperation.Action == action)
                    {
                        return dispatchOperation.Name;
                    }
                }
            }
            // Attempt 2: Without a dispatch runtime or an action, check whether it's an http message
            // carrying the operation name as a property.
            else if (operationContext.IncomingMessageProperties.ContainsKey("HttpOperationName")
                     && operationContext.IncomingMessageProperties["HttpOperationName"] is string operationName)
            {
                return operationName;
            }

            // Attempt 3: deduce operation name from action
            if (action != null)
            {
                var indexOperationNameBegin = action.LastIndexOf('/');

                if (indexOperationNameBegin != -1)
                {
                    return action.Substring(indexOperationNameBegin + 1);
                }
            }

            // Attempt 4: Path 3 got failed then return UnhandledDispatchOperation
            var unhandledDispatchOperation = dispatchRuntime?.UnhandledDispatchOperation;
            if (unhandledDispatchOperation != null)
            {
                return unhandledDispatchOperation.Name;
            }

            // Attempt 5: Path 4 got failed then return default '*',
            return "*";
        }

        private static bool TryGetValues(MessageHeaders headers, string headername, out IEnumerable<string>? headervalues)
        {
            headervalues = null;

            string headerNamespace;
            // Only traceparent and tracestate live in the W3C namespace; every other requested
            // header name is looked up in the transaction id namespace.
            if (headername == WcfHeaders.TraceParent || headername == WcfHeaders.TraceState)
            {
                headerNamespace = WcfHeaders.TraceContextNamespace;
            }
            else
            {
                headerNamespace = WcfHeaders.TransactionIdHeaderNamespace;
            }
            int index = headers.FindHeader(headername, headerNamespace);
            if (index == -1)
            {
                return false;
            }

            string? rawValue = headers.GetHeader<string>(index);
            // An empty header value is reported as absent so the caller does not parse an empty
            // trace context.
            if (string.IsNullOrEmpty(rawValue))
            {
                return false;
            }

            headervalues = new string[] { rawValue };
            return true;
        }
    }

    /// <summary>
    /// Represent the tracing context of an operation implemented within a WCF server.
    /// </summary>
    public sealed class OperationTraceContext : IExtension<OperationContext>
    {
        private readonly Activity? _activity;

        /// <summary>
        /// Create an OperationTraceContext associated with a tracing Activity.
        /// </summary>
        /// <param name="traceActivity">The Activity that represents the span scope for a WCF operation.</param>
        public OperationTraceContext(Activity? traceActivity)
        {
            _activity = traceActivity;
        }

        #region IExtension<OperationContext> Implementation
        /// <inheritdoc/>
        public void Attach(OperationContext owner)
        {
            if (_activity is not null)
            {
                // The handler is subscribed only when there is an activity, and Detach mirrors
                // that check so subscribe and unsubscribe stay paired.
                owner.OperationCompleted += OwnerOnOperationCompleted;
            }
        }

        private void OwnerOnOperationCompleted(object? sender, EventArgs e)
        {
            // Disposing the activity ends the server span when the operation completes.
            _activity?.Dispose();
        }

        /// <inheritdoc/>
        public void Detach(OperationContext owner)
        {
            if (_activity is not null)
            {
                owner.OperationCompleted -= OwnerOnOperationCompleted;
            }
        }
        #endregion
    }
}
