/*
 * Checks that NetworkStatus raises AvailabilityChanged only when its stored state differs from the
 * real one. Also checks that GroupPolicyWatcher, when it cannot register for policy notifications,
 * stops, logs one warning and clears Listening. NetworkStatus's private static state and change
 * handler are reached through reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Dravenor.System_Helpers.Windows.Helpers.Specific_Helpers.Network;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.GroupPoliciesWatcher;
using Xunit;

namespace Tests.DravenorUtilities
{
    public class WatcherTests
    {
        private sealed class ListLogger : ILogger
        {
            /// <summary>
            /// The lock is there because warnings can be added from the watcher's worker rather
            /// than the test thread.
            /// </summary>
            public readonly List<string> Warnings = new List<string>();
            public void AddException(string codePath, string message) { }
            public void AddEvent(string codePath, string message) { }
            public void AddWarning(string codePath, string message) { lock (Warnings) Warnings.Add(message); }
            public void InitLog() { }
        }

        [Fact]
        public void NetworkStatusRaisesOnlyOnRealChange()
        {
            var events = new List<bool>();
            NetworkStatusChangedHandler handler = (s, e) => events.Add(e.IsAvailable);
            // Both private members are looked up by name, the method also by its single object
            // parameter. If either is renamed, the lookup returns null and the invocation fails at
            // run time.
            var state = typeof(NetworkStatus).GetField("isAvailable", BindingFlags.NonPublic | BindingFlags.Static);
            var onChange = typeof(NetworkStatus).GetMethod("OnNetworkAvailabilityChanged", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(object) }, null);
            var actual = NetworkStatus.IsAvailable;

            NetworkStatus.AvailabilityChanged += handler;
            try
            {
                // Storing the opposite of the real status makes the first
                // OnNetworkAvailabilityChanged see a change and raise it. The second call finds
                // the states already equal.
                state.SetValue(null, !actual);
                onChange.Invoke(null, new object[] { this });
                onChange.Invoke(null, new object[] { this });
            }
            finally
            {
                NetworkStatus.AvailabilityChanged -= handler;
            }

            // Exactly one event arrives, carrying the real status, and the stored state ends up
            // matching it.
            Assert.Equal(new[] { actual }, events);
            Assert.Equal(actual, NetworkStatus.IsAvailable);
        }

        [Fact]
        public void GroupPolicyWatcherStopsListeningWhenRegistrationFails()
        {
            // no policy-notification API here, so registering fails inside the worker
            var logger = new ListLogger();
            using (var watcher = new GroupPolicyWatcher(logger))
            {
                var stopped = new ManualResetEventSlim();
                // OnStopped lets the test wait for the worker to give up instead of sleeping for a
                // fixed time.
                watcher.OnStopped += _ => stopped.Set();

                watcher.StartWatching();
                Assert.True(stopped.Wait(5000));
                watcher.StopWatching();

                Assert.False(watcher.Listening);
                // The failed registration logs exactly one warning.
                Assert.Single(logger.Warnings);
            }
        }
    }
}
