using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Obrotro.Xaxd.DistributedTracing
{
    public sealed class ObrotroActivitySource : IDisposable
    {
        private ActivitySource ActivitySource { get; }

        public static ConcurrentDictionary<string, bool> KnownActivitySourceNames { get; } = new ConcurrentDictionary<string, bool>();

        private static readonly ActivityGetUtcNowDelegate ActivityGetUtcNow = CreateActivityGetUtcNowDelegate();
        private static readonly Func<DateTime> GetHighGranularityUtcNow = GetGranularDateTimeApi();

        public ObrotroActivitySource(Type T)
        {
            // A null FullName (for example a generic parameter type) is reported as an
            // ArgumentNullException.
            string name = T.FullName ?? throw new ArgumentNullException(nameof(T));
            string version = AssemblyVersionHelper.LocateDescriptiveVersion(T.Assembly) ?? string.Empty;

            // collect the names of ActivitySources we are tracing
            KnownActivitySourceNames[name] = true;

            // create an ActivitySource for each main unit of the applications we are tracking
            ActivitySource = new ActivitySource(name, version);
        }

        public ObrotroActivitySource(string name, string version = "")
        {
            // collect the names of ActivitySources we are tracing
            KnownActivitySourceNames[name] = true;

            // create an ActivitySource for each main unit of the applications we are tracking
            ActivitySource = new ActivitySource(name, version);
        }

        // isolates the activity contexts between AppDomains
        public static void VerifyCurrentActivity()
        {
            // A completed activity left in Activity.Current would otherwise become the parent of
            // the next one; clearing it keeps a stopped trace from carrying over.
            if (Activity.Current != null && Activity.Current.HasCompleted())
            {
                if (ActivityAppDomainTracing.EnableCrossAppDomainTracing)
                {
                    ActivityAppDomainTracing.CurrentTraceId = null;
                    ActivityAppDomainTracing.CurrentTraceState = null;
                }
                Activity.Current = null;
            }
        }

        /// <summary>
        /// An empty call-context result stays default, so ActivitySource falls back to
        /// Activity.Current as parent.
        /// </summary>
        public Activity StartActivity(string name, ActivityKind kind = default)
        {
            VerifyCurrentActivity();
            // only elevate out of call context if the call context is more reliable than the current activity
            ActivityContext callContext = default;
            if (Activity.Current is null)
            {
                callContext = ActivityAppDomainTracing.ActivityContextFromCallContext();
            }
            return ActivitySource.StartActivity(name, kind, callContext);
        }

        public Activity StartActivity<T>(string name, ActivityKind kind, T headers, ActivityContextFactory.TryGetValues<T> tryGetValues,
            IEnumerable<KeyValuePair<string, object>> tags = null,
            IEnumerable<ActivityLink> links = null,
            DateTimeOffset startTime = default,
            bool isCasStart = false)
        {
            VerifyCurrentActivity();
            var successfulTraceParent = true;
            var context = default(ActivityContext);
            // The trace-context header wins; the transaction id is only tried when it is missing
            // or invalid.
            if (!ActivityContextFactory.TrySetTraceContext(headers, tryGetValues, isCasStart, out context))
            {
                successfulTraceParent = false;
                ActivityContextFactory.TrySetTransactionId(headers, tryGetValues, isCasStart, out context);
            }
            // only elevate out of call context if the call context is more reliable than the null previous context information
            if (context == default) // if no context was read
            {
                context = ActivityAppDomainTracing.ActivityContextFromCallContext();
            }

            var activity = ActivitySource.StartActivity(name, kind, context, tags, links, startTime);

            // When the trace parent was read, the transaction id is still copied onto the
            // activity. The activity is null when no listener samples it.
            if (successfulTraceParent)
            {
                activity.SetTransactionIdFromHeader(headers, tryGetValues);
            }

            return activity;
        }

        public Activity StartActivity(string name, ActivityKind kind, NameValueCollection headers,
            IEnumerable<KeyValuePair<string, object>> tags = null,
            IEnumerable<ActivityLink> links = null,
            DateTimeOffset startTime = default)
        {
            return StartActivity(name, kind, headers, ActivityContextFactory.NameValueCollectionTryGetValues, tags, links, startTime);
        }

        public Activity StartActivity(string name, ActivityKind kind, IEnumerable<KeyValuePair<string, object>> tags)
        {
            VerifyCurrentActivity();
            // only elevate out of call context if the call context is more reliable than the current activity
            ActivityContext callContext = default;
            if (Activity.Current is null)
            {
                callContext = ActivityAppDomainTracing.ActivityContextFromCallContext();
            }
            return ActivitySource.StartActivity(name, kind, callContext, tags);
        }

        public Activity StartActivity(string name, ActivityKind kind, ActivityContext parentContext, IEnumerable<KeyValuePair<string, object>> tags = null, IEnumerable<ActivityLink> links = null, DateTimeOffset startTime = default)
        {
            VerifyCurrentActivity();
            // only elevate out of call context if the call context is more reliable than the passed in activity context
            if (parentContext == default)
            {
                parentContext = ActivityAppDomainTracing.ActivityContextFromCallContext();
            }
            var activity = ActivitySource.StartActivity(name, kind, parentContext, tags, links, startTime);
            return activity;
        }

        public Activity StartActivity(string name, ActivityKind kind, string parentId, IEnumerable<KeyValuePair<string, object>> tags = null, IEnumerable<ActivityLink> links = null, DateTimeOffset startTime = default)
        {
            VerifyCurrentActivity();
            var activity = ActivitySource.StartActivity(name, kind, parentId, tags, links, startTime);
            return activity;
        }

        /// <summary>
        /// Unparsable input leaves parentContext default, so the parent falls back to
        /// Activity.Current. Any exception restores the previous current activity and returns null.
        /// </summary>
        public Activity StartActivity(string name, ActivityKind kind, string traceParent, string traceState, IEnumerable<KeyValuePair<string, object>> tags = null)
        {
            var previousDefaultActivity = Activity.Current;

            try
            {
                VerifyCurrentActivity();
                ActivityContext.TryParse(traceParent, traceState, out ActivityContext parentContext);
                var activity = ActivitySource.StartActivity(name, kind, parentContext, tags);
                return activity;
            }
            catch
            {
                Activity.Current = previousDefaultActivity;
                return null;
            }
        }

        public Activity StartActivity(string name, ActivityKind kind, Guid transactionId, IEnumerable<KeyValuePair<string, object>> tags)
        {
            return StartActivity(name, kind, transactionId, tags, isCasActivity: false);
        }

        public Activity StartActivity(string name, ActivityKind kind, Guid transactionId, IEnumerable<KeyValuePair<string, object>> tags = null, bool isCasActivity = false)
        {
            var previousDefaultActivity = Activity.Current;

            try
            {
                VerifyCurrentActivity();

                var context = default(ActivityContext);
                IEnumerable<ActivityLink> links = null;
                string traceState = null;

                // CAS activities always get a transaction id (a new one if empty), stored in the
                // trace state with the CAS flag.
                if (isCasActivity)
                {
                    if (transactionId == Guid.Empty)
                    {
                        transactionId = Guid.NewGuid();
                    }
                    traceState = ObrotroTraceState.SetObrotroTraceState(traceState, transactionId, ObrotroTraceState.ObrotroTraceStateFlags.IsCasTrace);
                }

                if (transactionId != Guid.Empty)
                {
                    // The Guid in "N" form is 32 hex digits, the same length as a W3C trace id, so
                    // the transaction id becomes the trace id.
                    var traceId = ActivityTraceId.CreateFromString(transactionId.ToString("N", CultureInfo.InvariantCulture).AsSpan());
                    var spanId = IdGenerators.GenerateInternalSpanId();
                    context = new ActivityContext(traceId, spanId, ActivityTraceFlags.None, traceState, isRemote: false);

                    // since we are using the transactionId as the trace id, let's add a link to the parent just in case
                    if (previousDefaultActivity != null)
                    {
                        // The explicit context replaces the previous current activity as parent,
                        // so a link keeps that relation visible.
                        links = new[]
                        {
                            new ActivityLink(previousDefaultActivity.Context)
                        };
                    }
                }

                var activity = ActivitySource.StartActivity(name, kind, context, tags, links);

                return activity;
            }
            catch
            {
                Activity.Current = previousDefaultActivity;
                return null;
            }
        }

        public void Dispose()
        {
            ActivitySource.Dispose();
        }

        public static DateTime GetActivityUtcNow()
        {
            return GetHighGranularityUtcNow();
        }

        private delegate DateTime ActivityGetUtcNowDelegate();

        /// <summary>
        /// Gets UtcNow from Activity by binding to its non-public static GetUtcNow method.
        /// </summary>
        /// <returns>A delegate returning the UTC timestamp used by Activity.</returns>
        private static ActivityGetUtcNowDelegate CreateActivityGetUtcNowDelegate()
        {
            // Binds through reflection to a non-public method; if a library build lacks it, static
            // initialisation throws.
            var getUtcNowMethod = typeof(Activity).GetMethod("GetUtcNow", BindingFlags.NonPublic | BindingFlags.Static);

            if (getUtcNowMethod != null)
            {
                return ((ActivityGetUtcNowDelegate)Delegate.CreateDelegate(typeof(ActivityGetUtcNowDelegate), null, getUtcNowMethod));
            }
            throw new MissingMethodException($"{typeof(Activity)} does not contain GetUtcNow");
        }

        /// <summary>
        /// Gets the high-fidelity time dependent upon the runtime.
        /// On Windows the precise system time API is used, unless it differs from DateTime.UtcNow
        /// by more than 100ms, in which case Activity's UtcNow is used instead. Elsewhere, or if the
        /// precise API fails, DateTime.UtcNow is used.
        /// </summary>
        /// <returns>The most accurate and precise system-aware UTC timestamp.</returns>
        private static Func<DateTime> GetGranularDateTimeApi()
        {
            // This check and the drift check below run once, in the static initialiser; later
            // clock changes keep the chosen source.
            bool IsWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
            if (!IsWindows)
            {
                return () => DateTime.UtcNow;
            }

            try
            {
                DateTime now = DateTime.UtcNow;
                NativeMethods.GetSystemTimePreciseAsFileTime(out long systemTimePrecise);
                DateTime nowPrecise = DateTime.FromFileTimeUtc(systemTimePrecise);
                // More than 100 ms between the precise clock and DateTime.UtcNow means the precise
                // value is not used; Activity's own clock takes its place.
                if (Math.Abs((now - nowPrecise).TotalMilliseconds) > 100)
                {
                    return () => ActivityGetUtcNow();
                }

                return () =>
                {
                    NativeMethods.GetSystemTimePreciseAsFileTime(out long dt);
                    return DateTime.FromFileTimeUtc(dt);
                };
            }
            catch
            {
            }

            return () => DateTime.UtcNow;
        }
    }
}
