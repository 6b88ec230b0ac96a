using System.Diagnostics;

namespace Obrotro.Xaxd.DistributedTracing
{
    /// <summary>
    /// From https://github.com/open-telemetry/opentelemetry-dotnet/blob/dac0513e96d622fc51e6448c41518c124e8e8d1b/src/OpenTelemetry.Api/Trace/ActivityStatus.cs
    /// Include the extension function to set the status in the activity
    /// see https://github.com/open-telemetry/opentelemetry-specification/blob/main/specification/trace/api.md#set-status for more info
    /// </summary>
    public static class ActivityStatus
    {
        /// <summary>
        /// An enumeration of status code.
        /// </summary>
        public enum ActivityStatusCode : int
        {
            /// <summary>
            /// The default status.
            /// </summary>
            Unset = 0,

            /// <summary>
            /// The Span has been validated by an Application developers or Operator to have completed successfully.
            /// </summary>
            OK = 1,

            /// <summary>
            /// The Span contains an error.
            /// </summary>
            Error = 2,
        }

        /// <summary>
        /// Sets the status of the Activity based on the StatusCode / StatusDescription to the obrotro agents enum.
        /// Source for naming: https://github.com/open-telemetry/opentelemetry-specification/blob/main/specification/trace/api.md#set-status
        /// Additional info: https://github.com/googleapis/googleapis/blob/master/google/rpc/code.proto
        /// If attempting to set the Unset, this method will be a no-op.
        /// If a value for StatusDescription is provided with any code other than Error, that value will be ignored.
        /// When a casErrorPayload is provided, it will record the error in the trace activity.
        /// </summary>
        /// <param name="activity">Activity for which the status will be set.</param>
        /// <param name="statusCode">New status code for the activity.</param>
        /// <param name="description">Optional description of the status.</param>
        /// <param name="casErrorPayload">Nullable cas error object.</param>
        /// <returns>The same activity instance.</returns>
        /// <remarks>
        /// Warning: This method could leave tracing related tags to be in an invalid state. Please only use this method to change the status of the activity, rather then manually changing the otel.status_code tags.
        /// </remarks>
        public static Activity SetObrotroStatus(this Activity activity, ActivityStatusCode statusCode, string description, ICasActivityError casErrorPayload = null)
        {
            if (activity == null)
            {
                return activity;
            }

            // Maps to OpenTelemetry's string codes.
            string code;
            string effectiveDescription = null; // per naming conventions

            switch (statusCode)
            {
                case ActivityStatusCode.OK:
                    code = "OK";
                    break;

                case ActivityStatusCode.Error:
                    code = "ERROR";
                    // A description is kept only for Error; OK and Unset clear it by setting null,
                    // which removes the tag.
                    effectiveDescription = description;
                    break;
                default:
                    // Unset is not a no-op: it writes "UNSET" and overwrites any earlier status.
                    code = "UNSET";
                    break;
            }

            activity.SetTag("otel.status_code", code);
            activity.SetTag("otel.status_description", effectiveDescription);

            if (casErrorPayload != null)
            {
                // The CAS payload is attached for any status code, not only Error.
                activity.SetTag("cas.error", casErrorPayload);
            }

            return activity;
        }

        /// <summary>
        /// Sets the status to Error - convenient if you have an activity in-hand in the first place.
        /// Ignores passes null as an activity.
        /// </summary>
        /// <param name="activity">Activity for which the status will be set.</param>
        /// <param name="description">Human readable description of the error.</param>
        /// <param name="casErrorPayload">Nullable cas error object.</param>
        /// <returns>The same activity.</returns>
        public static Activity SetObrotroStatusError(this Activity activity, string description, ICasActivityError casErrorPayload = null)
        {
            if (activity == null)
            {
                return null;
            }

            return SetObrotroStatus(activity, ActivityStatusCode.Error, description, casErrorPayload);
        }
    }
}
