/*
 * Holds shared TimeSpan values; ten seconds is the reconnect floor and cleanup delay.
 */
using System;

namespace Obrotro.Networking.WebSocket.Core
{
    /// <summary>Shared constant values.</summary>
    internal static class Constants
    {
        public static readonly TimeSpan TimeSpanTenSeconds = TimeSpan.FromSeconds(10d);
    }
}
