/*
 * Reuses at most one StringBuilder per thread. Acquire takes the cached builder when its capacity
 * suffices and empties the cache slot, so a nested Acquire gets a new builder. ReleaseToString
 * returns the text and caches the builder again unless its capacity exceeds 4096.
 */
using System.Text;

namespace Obrotro.Networking.WebSocket.Core
{
    /// <summary>One cached StringBuilder per thread, for building trace text without allocating.</summary>
    internal static class ThreadStaticStringBuilder
    {
        const int MaxCachedCapacity = 4096;

        [System.ThreadStatic]
        static StringBuilder t_cached;

        public static StringBuilder Acquire(int capacity)
        {
            var sb = t_cached;
            if (sb != null && capacity <= sb.Capacity)
            {
                t_cached = null;
                sb.Clear();
                return sb;
            }
            return new StringBuilder(capacity);
        }

        public static string ReleaseToString(StringBuilder sb)
        {
            var result = sb.ToString();
            if (sb.Capacity <= MaxCachedCapacity) t_cached = sb;
            return result;
        }
    }
}
