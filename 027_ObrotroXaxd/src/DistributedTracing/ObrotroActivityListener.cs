/*
 * Installs one process-wide ActivityListener that switches Activity IDs to W3C format and samples
 * with PropagationData, so trace context flows through matching sources without recording tags or
 * timing.
 */
using System.Diagnostics;

namespace Obrotro.Xaxd.DistributedTracing
{
    public static class ObrotroActivityListener
    {
        /// <summary>
        /// Shared across all callers so that a later call can dispose the earlier listener.
        /// </summary>
        private static ActivityListener _propagationListener;

        public static void EnableActivityPropagation(bool listenToAll = false)
        {
            Activity.DefaultIdFormat = ActivityIdFormat.W3C;

            // Disposing unregisters the old listener, so repeated calls never leave two
            // propagation listeners active.
            _propagationListener?.Dispose();
            _propagationListener = new ActivityListener
            {
                Sample = (ref ActivityCreationOptions<ActivityContext> options) => ActivitySamplingResult.PropagationData,
                SampleUsingParentId = (ref ActivityCreationOptions<string> options) => ActivitySamplingResult.PropagationData,
            };

            // listen for all activitySources or only ObrotroActivitySource
            // you should enable all activitySources to get Obrotro Trace
            if (listenToAll)
            {
                // Accepts every ActivitySource, not only those registered through
                // ObrotroActivitySource.
                _propagationListener.ShouldListenTo = activitySource => true;
            }
            else
            {
                // Only sources registered through ObrotroActivitySource are sampled unless
                // listenToAll is set.
                _propagationListener.ShouldListenTo = activitySource => ObrotroActivitySource.KnownActivitySourceNames.ContainsKey(activitySource.Name);
            }

            // Start and stop hooks are attached only when cross-app-domain tracing is enabled;
            // otherwise the listener only samples.
            if (ActivityAppDomainTracing.EnableCrossAppDomainTracing)
            {
                _propagationListener.ActivityStarted = ActivityAppDomainTracing.StartActivity;
                _propagationListener.ActivityStopped = ActivityAppDomainTracing.StopActivity;
            }

            // Added last because AddActivityListener checks ShouldListenTo against sources that
            // already exist at this point.
            ActivitySource.AddActivityListener(_propagationListener);
        }
    }
}
