/*
 * Checks how raw minimum and maximum sync intervals become the values actually used.
 */
using Obrotro.Authentication.VirtualSmartcard.Agent;
using Xunit;

namespace Tests.ObrotroAuthenticationVirtualSmar
{
    public class SyncIntervalTests
    {
        [Theory]
        [InlineData(null, null, 5, 10)]
        [InlineData(20, null, 20, 20)]
        [InlineData(null, 3, 3, 3)]
        [InlineData(0, 120, 5, 50)]
        public void IntervalsFallBackClampAndKeepMinAtMostMax(int? rawMin, int? rawMax, int min, int max)
        {
            Configuration.ProcessRawSyncIntervalMinutes(rawMin, rawMax, out var actualMin, out var actualMax);
            Assert.Equal((min, max), (actualMin, actualMax));
        }
    }
}
