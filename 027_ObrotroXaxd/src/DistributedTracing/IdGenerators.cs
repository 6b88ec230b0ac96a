using System.Diagnostics;

namespace Obrotro.Xaxd.DistributedTracing
{
    internal static class IdGenerators
    {
        /// <summary>A new random span id for a context this process creates.</summary>
        public static ActivitySpanId GenerateInternalSpanId()
        {
            return ActivitySpanId.CreateRandom();
        }
    }
}
