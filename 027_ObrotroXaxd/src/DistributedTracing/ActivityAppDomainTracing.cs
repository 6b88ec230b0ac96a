using System.Diagnostics;
using System.Runtime.Remoting.Messaging;

namespace Obrotro.Xaxd.DistributedTracing
{
    /// <summary>
    /// It is mostly copied from https://github.com/open-telemetry/opentelemetry-dotnet-contrib/blob/main/src/OpenTelemetry.Contrib.Instrumentation.AspNet/Implementation/ActivityAppDomainTracing.cs
    /// </summary>
    public static class ActivityAppDomainTracing
    {
        /// <summary>
        /// The key for storing the activity's trace id in the app domain call context
        /// </summary>
        public const string AppDomainTraceId = "ObrotroDistributedTracingTraceId";

        /// <summary>
        /// The key for storing the activity's trace state in the app domain call context
        /// </summary>
        public const string AppDomainTraceState = "ObrotroDistributedTracingTraceState";

        /// <summary>
        /// Enable cross app domain tracing using <see cref="CallContext"/>
        /// </summary>
        public static bool EnableCrossAppDomainTracing { get; set; } = true;

        /// <summary>
        /// Must run after the activity is current; it overwrites the call-context ids with this
        /// activity's own.
        /// </summary>
        internal static void StartActivity(Activity activity)
        {
            // Only a root activity can be crossing an AppDomain boundary; a child's parent already
            // supplies the context.
            if (activity.Parent == null)
            {
                var currentTraceId = CurrentTraceId;
                if (currentTraceId != null)
                {
                    // If there is a valid traceId in the call context at the start of a root activity,
                    // that means we're crossing an AppDomain boundary.
                    // Attach it to the root activity so it's preserved in whatever context activity is flowing to.
                    activity.SetCustomProperty(AppDomainTraceId, currentTraceId);
                    // Saved so StopActivity can restore the outer values when this root ends.
                    activity.SetCustomProperty(AppDomainTraceState, CurrentTraceState);
                }
            }

            // Store the app domain details in the CallContext.
            // This ensures various events will get the correct trace information even
            // if they are raised from different threads.
            CurrentTraceId = activity.Id;
            CurrentTraceState = activity.TraceStateString;
        }

        /// <summary>
        /// Restores what StartActivity replaced; calls must pair in stack order or the call context
        /// ends up pointing at the wrong span.
        /// </summary>
        internal static void StopActivity(Activity activity)
        {
            if (activity.Parent != null)
            {
                CurrentTraceId = activity.Parent.Id;
                CurrentTraceState = activity.Parent.TraceStateString;
            }
            else
            {
                // For a root with no saved values, these are null, which clears the slots.
                CurrentTraceId = activity.GetCustomProperty(AppDomainTraceId) as string;
                CurrentTraceState = activity.GetCustomProperty(AppDomainTraceState) as string;
            }
        }

        /// <summary>
        /// Get ActivityContext from the current call context. It may come from custom property of the current activity, or from the <see cref="CallContext"/>
        /// </summary>
        /// <returns>The value of TraceId from <see cref="CallContext"/>, or an empty context</returns>
        public static ActivityContext ActivityContextFromCallContext()
        {
            if (!EnableCrossAppDomainTracing)
            {
                return default;
            }

            var traceId = CurrentTraceId;
            if (traceId == null)
            {
                return default;
            }

            // An unparsable stored id yields a default (invalid) context rather than throwing.
            return ActivityContext.TryParse(traceId, CurrentTraceState, out var context)
                ? context
                : default;
        }

        /// <summary>
        /// Gets the current TraceId from <see cref="CallContext"/>. Sets the value to null if not provided 
        /// </summary>
        public static string CurrentTraceId
        {
            get => CallContext.LogicalGetData(AppDomainTraceId) as string;
            internal set
            {
                // Empty or null frees the slot instead of storing an empty string, so the getter
                // returns null and callers test only for null.
                if (string.IsNullOrEmpty(value))
                {
                    CallContext.FreeNamedDataSlot(AppDomainTraceId);
                    return;
                }

                CallContext.LogicalSetData(AppDomainTraceId, value);
            }
        }

        /// <summary>
        /// Gets the current TraceState from <see cref="CallContext"/>. Sets the value to null if not provided 
        /// </summary>
        public static string CurrentTraceState
        {
            get => CallContext.LogicalGetData(AppDomainTraceState) as string;
            internal set
            {
                if (string.IsNullOrEmpty(value))
                {
                    CallContext.FreeNamedDataSlot(AppDomainTraceState);
                    return;
                }

                CallContext.LogicalSetData(AppDomainTraceState, value);
            }
        }
    }
}
