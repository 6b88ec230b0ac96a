/*
 * Writes a log line for each sampled activity when it stops, through caller-supplied delegates:
 * logIsEnabled gates sampling and both callbacks, and logMessage receives the formatted text.
 * While logging is on, matching activities are sampled with AllData and their start and end times
 * are replaced by the high-granularity clock from ObrotroActivitySource. Sources registered in
 * KnownActivitySourceNames plus the extra names are heard, or every source when listenToUnknowns
 * is set. Dispose unregisters the listener.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Obrotro.Xaxd.DistributedTracing
{
    public sealed class ObrotroLoggingActivityListener : IDisposable
    {
        private readonly ActivityListener _listener;
        /// <summary>
        /// Appended once between the header and the activity details; the default '\0' puts a NUL
        /// character in the line.
        /// </summary>
        private readonly char _metadataSeparator;
        private readonly string[] _extraSourceNames;
        private readonly Func<bool> _logIsEnabled;
        private readonly Action<string> _logMessage;

        public ObrotroLoggingActivityListener(Func<bool> logIsEnabled, Action<string> logMessage, bool listenToUnknowns = false, string[] sourceNames = null, char metadataSeparator = '\0')
        {
            _logIsEnabled = logIsEnabled;
            _logMessage = logMessage;
            _metadataSeparator = metadataSeparator;
            // A null list becomes an empty array so ShouldListenTo can call Contains without a
            // null check.
            _extraSourceNames = sourceNames ?? Array.Empty<string>();

            _listener = new ActivityListener
            {
                ActivityStarted = ActivityStarted,
                ActivityStopped = ActivityStopped,
            };

            // The delegate is re-evaluated for each new activity, so toggling logging affects
            // activities created afterwards; None means this listener requests no activity.
            _listener.Sample = (ref ActivityCreationOptions<ActivityContext> options) => _logIsEnabled() ? ActivitySamplingResult.AllData : ActivitySamplingResult.None;
            _listener.SampleUsingParentId = (ref ActivityCreationOptions<string> options) => _logIsEnabled() ? ActivitySamplingResult.AllData : ActivitySamplingResult.None;

            if (listenToUnknowns)
            {
                _listener.ShouldListenTo = activitySource => true;
            }
            else
            {
                _listener.ShouldListenTo = ShouldListenTo;
            }

            // Registered after ShouldListenTo is set so already-existing sources are matched.
            ActivitySource.AddActivityListener(_listener);
        }

        private void ActivityStarted(Activity activity)
        {
            // Logging may be switched off after an activity was sampled, so each callback checks
            // again.
            if (!_logIsEnabled())
            {
                return;
            }

            activity.SetStartTime(ObrotroActivitySource.GetActivityUtcNow());
        }

        private void ActivityStopped(Activity activity)
        {
            if (!_logIsEnabled())
            {
                return;
            }

            activity.SetEndTime(ObrotroActivitySource.GetActivityUtcNow());

            var logLine = new StringBuilder();
            // For source "A" and display name "B" the line begins "Activity stop: A:B".
            logLine.AppendFormat(CultureInfo.InvariantCulture, "Activity stop: {0}:{1}", activity.Source.Name, activity.DisplayName);
            logLine.Append(_metadataSeparator);
            ActivityLoggingCdfHelper.AppendActivity(logLine, activity, true, true);
            _logMessage(logLine.ToString());
        }

        private bool ShouldListenTo(ActivitySource activitySource)
        {
            // Names are matched by exact, case-sensitive string equality.
            return ObrotroActivitySource.KnownActivitySourceNames.ContainsKey(activitySource.Name) || _extraSourceNames.Contains(activitySource.Name);
        }

        public void Dispose()
        {
            _listener.Dispose();
        }
    }
}
