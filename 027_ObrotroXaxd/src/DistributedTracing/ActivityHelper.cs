using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Globalization;
using System.Runtime.Remoting.Messaging;

namespace Obrotro.Xaxd.DistributedTracing
{
    /// <summary>
    /// It is mostly copied from https://github.com/open-telemetry/opentelemetry-dotnet-contrib/blob/main/src/OpenTelemetry.Contrib.Instrumentation.AspNet/Implementation/ActivityHelper.cs
    /// </summary>
    public static class ActivityHelper
    {
        /// <summary>
        /// We are using this so we can Clean CallContext.LogicalGetData etc. whenever a child activity starts and stops
        /// Because AppDomain CallContext may be flowed from parent activity to child activity, such may lead to incorrect trance
        /// It's okay to expose this method
        /// </summary>
        /// <returns>The dis-posable object</returns>
        public static IDisposable HideCurrentActivity()
        {
            // Returns null when there is nothing to hide, so callers must allow for a null
            // disposable, for example in a using block.
            var current = Activity.Current;
            if (current == null)
                return null;
            
            return new CurrentActivityStore(current);
        }

        /// <summary>
        /// We are using this for trace context tests, but I am not ensuring that this is going to work properly. Use `HideActivity` instead
        /// </summary>
        /// <returns>The disposable object</returns>
        public static IDisposable SaveCurrentActivityForRestoring()
        {
            // This does not clear anything, it only snapshots state; disposing restores the
            // snapshot. A null Activity.Current is stored as it is.
            return new CurrentActivityStore(Activity.Current, false);
        }

        /// <summary>
        /// Given a HttpListenerRequest object, eextract all the additional info possible for an activity. Also add
        /// the corresponding tags to the provided dictionary.
        /// </summary>
        /// <param name="request">The HttpListenerRequest object.</param>
        /// <returns>Dictionary having intended activity tags along with the proposed values.</returns>
        public static IDictionary<string, object> ExtractHttpInfoToTags(this HttpListenerRequest request)
        {
            return ExtractHttpInfoToTags(new Dictionary<string, object>(), request);
        }

        /// <summary>
        /// Given a HttpListenerRequest object and a tags dictionary, eextract all the additional info possible for an activity. Also add
        /// the corresponding tags to the provided dictionary.
        /// </summary>
        /// <param name="tags">The dictionary to which the Http info is to be added.</param>
        /// <param name="request">The HttpListenerRequest object.</param>
        /// <returns>Dictionary having intended activity tags along with the proposed values.</returns>
        public static Dictionary<string, object> ExtractHttpInfoToTags(Dictionary<string, object> tags, HttpListenerRequest request)
        {
            // Url is required because every tag below derives from it.
            var uri = request.Url ?? throw new ArgumentNullException(nameof(request), @"Url missing in the request");

            if (uri.IsDefaultPort)
            {
                tags["http.host"] = uri.Host;
            }
            else
            {
                // A non-default port is appended, for example "example.org:8080".
                tags["http.host"] = uri.Host + ":" + uri.Port;
            }

            if (request.RemoteEndPoint != null)
            {
                // The same remote address is stored under two keys.
                tags["CallerIP"] = tags["net.peer.ip"] = request.RemoteEndPoint.Address.ToString();
                tags["net.peer.port"] = request.RemoteEndPoint.Port.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            if (request.LocalEndPoint != null)
            {
                tags["net.host.ip"] = request.LocalEndPoint.Address.ToString();
                tags["net.host.port"] = request.LocalEndPoint.Port.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            tags["http.scheme"] = uri.Scheme;
            // Gives two components, for example "1.1".
            tags["http.flavor"] = request.ProtocolVersion.ToString(2);
            tags["http.request_content_length"] = request.ContentLength64.ToString(System.Globalization.CultureInfo.InvariantCulture);
            tags["http.method"] = request.HttpMethod;
            if (!string.IsNullOrEmpty(request.UserAgent))
            {
                tags["http.user_agent"] = request.UserAgent;
            }

            tags["http.url"] = uri.ToString();
            if (!string.IsNullOrEmpty(request.UserHostName))
            {
                // When present, the Host header the client sent overrides the host taken from the
                // Url.
                tags["http.host"] = request.UserHostName;
            }

            var clientIp = request.Headers["X-Forwarded-For"];
            if (clientIp != null)
            {
                // The header could contain a comma-separated list of client IPs from multiple proxies.
                var indexOfCommaSeparator = clientIp.IndexOf(',');
                if (indexOfCommaSeparator == -1)
                {
                    tags["http.client_ip"] = clientIp;
                }
                else
                {
                    tags["http.client_ip"] = clientIp.Substring(0, indexOfCommaSeparator);
                }
            }

            return tags;
        }


        /// <summary>
        /// Given a HttpListenerResponse object, eextract all the additional info about the response.
        /// </summary>
        /// <param name="response">The HttpListenerResponse object.</param>
        public static void UpdateCurrentActivityWithResponse(HttpListenerResponse response)
        {
            // Unlike UpdateWithHttpResponse, this tags the current activity even when it is not
            // recorded.
            Activity.Current?
                .SetTag("http.status_code", response.StatusCode.ToString(System.Globalization.CultureInfo.InvariantCulture))
                .SetTag("http.response_content_length", response.ContentLength64.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Use this method to clear the Activity.Current and set the CallContext data to null, so a timer/scheduled task can be inserted into a clear Activity Context
        /// </summary>
        public static void ClearCurrentActivity()
        {
            // When cross-AppDomain tracing is disabled, the call-context slots are left untouched.
            Activity.Current = null;
            if (ActivityAppDomainTracing.EnableCrossAppDomainTracing)
            {
                ActivityAppDomainTracing.CurrentTraceId = null;
                ActivityAppDomainTracing.CurrentTraceState = null;
            }
        }
    }

    /// <summary>
    /// Stores the current Activity and resets to null in Activity.Current used across the app for distributes tracing.
    /// Disposing this restores the current activity. It also clears any cross app domain states in CURRENT thread (asser on that).
    /// </summary>
    internal sealed class CurrentActivityStore : IDisposable
    {
        private readonly Activity _previousActivity;
        private readonly string TraceId;
        private readonly string TraceState;

        /// <summary>
        /// The call-context values are snapshotted before clearing, so Dispose can put them back.
        /// </summary>
        public CurrentActivityStore(Activity previousActivity, bool clearCurrentState = true)
        {
            _previousActivity = previousActivity;
            if (clearCurrentState)
            {
                Activity.Current = null;
            }

            if (ActivityAppDomainTracing.EnableCrossAppDomainTracing)
            {
                    TraceId = ActivityAppDomainTracing.CurrentTraceId;
                    TraceState = ActivityAppDomainTracing.CurrentTraceState;
                    if (clearCurrentState)
                    {
                        ActivityAppDomainTracing.CurrentTraceId = null;
                        ActivityAppDomainTracing.CurrentTraceState = null;
                    }
            }
        }

        public void Dispose()
        {
            // The flag is read again at Dispose; if it has changed since construction, the restore
            // may not match the capture.
            Activity.Current = _previousActivity;
            if (ActivityAppDomainTracing.EnableCrossAppDomainTracing)
            {
                ActivityAppDomainTracing.CurrentTraceId = TraceId;
                ActivityAppDomainTracing.CurrentTraceState = TraceState;
            }
        }
    }
}
