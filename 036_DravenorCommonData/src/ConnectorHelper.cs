/*
 * Tracks which cloud connectors are currently usable and hands out the usable ones in random
 * order. Each GetShuffledAvailable call first resyncs its list with the configured connector list,
 * and SetOffline marks one connector as failed for OfflineRetryDelay. All state is static and
 * guarded by one lock, and both public methods swallow every exception, returning an empty result
 * or doing nothing.
 */
using Dravenor.Vuem.Common.Libraries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Dravenor.Common.Data
{
    public static class ConnectorHelper
    {

        [DllImport("Kernel32.dll")]
        private static extern ulong GetTickCount64();

        /// <summary>
        /// Guards States and Rnd; System.Random is not safe for concurrent use.
        /// </summary>
        private static readonly object _lockObj = new object();

        /// <summary>
        /// Empty until the first GetShuffledAvailable call fills it from the configured list.
        /// </summary>
        private static readonly List<ConnectorStateInfo> States = new List<ConnectorStateInfo>();

        private static readonly Random Rnd = new Random();

        // How long, in milliseconds, a connector marked offline is skipped (5 minutes).
        private const ulong OfflineRetryDelay = 5 * 60 * 1000;

        /// <summary>
        /// Keeps existing entries whose connector is still configured, along with their offline
        /// timestamps. Adds each newly configured name as online and drops removed names. The
        /// second loop checks validStats, so a name configured twice gets a single entry.
        /// </summary>
        private static void AmendStates()
        {
            IList<string> connectorLst = VuemValues.CloudConnectorList ?? new List<string>();

            List<ConnectorStateInfo> validStats = new List<ConnectorStateInfo>();
            foreach (var state in States)
            {
                if (connectorLst.Any(item => item == state.Connector))
                {
                    validStats.Add(state);
                }
            }

            foreach (var item in connectorLst)
            {
                if (!validStats.Any(stat => stat.Connector == item))
                {
                    validStats.Add(
                        new ConnectorStateInfo
                        {
                            Connector = item,
                            IsOnline = true,
                            TimeOfflineFrom = 0
                        });
                }
            }

            // Refills the same list instance rather than replacing the readonly field.
            States.Clear();
            States.AddRange(validStats);
        }

        /// <summary>
        /// Returns an empty array when no connectors are configured or on any exception. The throw
        /// below exists only to reach the catch.
        /// </summary>
        public static string[] GetShuffledAvailable()
        {
            List<string> connectors;
            var result = new List<string>();
            try
            {
                lock (_lockObj)
                {
                    AmendStates();
                    if (States.Count == 0)
                        throw new ArgumentNullException();
                    // A connector marked offline is reset to online only once OfflineRetryDelay
                    // milliseconds have passed since SetOffline; until then it is left out.
                    foreach (ConnectorStateInfo state in States.Where(state => state.TimeOfflineFrom > 0 && GetTickCount64() - state.TimeOfflineFrom >= OfflineRetryDelay))
                    {
                        state.IsOnline = true;
                        state.TimeOfflineFrom = 0;
                    }

                    // Example: with A, B, C configured and B marked offline two minutes ago, the
                    // candidates are A and C.
                    connectors = States.Where(state => state.IsOnline).Select(state => state.Connector).ToList();

                    // When every connector is offline, all are reset to online and returned, so
                    // callers always get something to try while any are configured.
                    if (connectors.Count == 0)
                    {
                        foreach (ConnectorStateInfo state in States)
                        {
                            state.IsOnline = true;
                            state.TimeOfflineFrom = 0;
                        }

                        connectors = States.Select(state => state.Connector).ToList();
                    }

                    // Fisher-Yates-style draw without replacement: each pass picks a random
                    // remaining index, appends it, and removes it, so every order is equally
                    // likely.
                    while (connectors.Count != 0)
                    {
                        var rndIndex = Rnd.Next(connectors.Count);
                        result.Add(connectors[rndIndex]);
                        connectors.RemoveAt(rndIndex);
                    }
                }
            }
            catch
            {
                // Discards any partial result, so a failure never returns a half-filled list.
                result.Clear();
            }

            return result.ToArray();
        }


        /// <summary>
        /// Null or empty names, an empty state list and unknown connectors are all ignored
        /// silently.
        /// </summary>
        public static void SetOffline(string connector)
        {
            try
            {
                if(string.IsNullOrEmpty(connector))
                    throw new ArgumentNullException();

                lock (_lockObj)
                {
                    if (States.Count == 0)
                        throw new ArgumentNullException();

                    // First throws for a name absent from States, and that exception is swallowed
                    // by the catch below.
                    var currState = States.First(state => state.Connector == connector);

                    currState.IsOnline = false;
                    // Milliseconds since system start, compared against OfflineRetryDelay in
                    // GetShuffledAvailable.
                    currState.TimeOfflineFrom = GetTickCount64();	
				}
            }
            catch
            {
                // ignored
            }
        }


        private class ConnectorStateInfo
        {
            private string _connector;
            private bool _isOnline;
            private ulong _timeOfflineFrom;

            public string Connector
            {
                get { return _connector; }
                set { _connector = value; }
            }

            public bool IsOnline
            {
                get { return _isOnline; }
                set { _isOnline = value; }
            }

            /// <summary>
            /// Zero means the connector is not in an offline window; any other value is the tick
            /// count at which SetOffline ran.
            /// </summary>
            public ulong TimeOfflineFrom
            {
                get { return _timeOfflineFrom; }
                set { _timeOfflineFrom = value; }
            }
        }
    }
}
