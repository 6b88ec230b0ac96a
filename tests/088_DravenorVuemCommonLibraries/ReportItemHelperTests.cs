/*
 * Checks the ReportItemHelper family functions against their lookup tables. Every code a
 * Get...Family or Get...Category function returns for the sampled inputs must be a key of its
 * matching table, and the samples include a negative value and values far above the usual range. A
 * few boundary inputs fix which side of a threshold they land on. Device OS strings map to table
 * indexes, and an unmatched string such as Plan9 gets code 0.
 */
using Dravenor.Vuem.Common.Libraries;
using Xunit;

namespace Tests.DravenorVuemCommonLibraries
{
    // Report items (036) turn measurements into family codes and look the codes up in these tables.
    public class ReportItemHelperTests
    {
        [Fact]
        public void FamilyCodes_AreKeysOfTheirTables()
        {
            foreach (var v in new[] { -1f, 10f, 25f, 50f, 99f })
                Assert.True(ReportItemHelper.CpuUsageFamilies.ContainsKey(ReportItemHelper.GetCpuUsageFamily(v)));
            foreach (var v in new[] { 0f, 100f, 500f, 5000f })
                Assert.True(ReportItemHelper.FreeMemoryFamilies.ContainsKey(ReportItemHelper.GetFreeMoryFamily(v)));
            foreach (var v in new[] { 0L, 10L, 45L, 60L, 75L, 500L })
                Assert.True(ReportItemHelper.LoginTimesFamilies.ContainsKey(ReportItemHelper.GetLoginCategory(v)));
            foreach (var v in new[] { 0L, 20L, 119L, 120L, 900L })
                Assert.True(ReportItemHelper.BootTimesFamilies.ContainsKey(ReportItemHelper.GetBootCategory(v)));
        }

        [Fact]
        public void Boundaries_DiskQueueInclusiveCpuExclusive()
        {
            // An input of exactly 1 still falls in disk-queue family 0, while a CPU value of
            // exactly 10 already opens family 1.
            Assert.Equal(0, ReportItemHelper.GetDiskQueueLengthFamily(1f));
            Assert.Equal(1, ReportItemHelper.GetCpuUsageFamily(10f));
            Assert.Equal(6, ReportItemHelper.GetLoginCategory(75));
        }

        [Fact]
        public void DeviceOsFamily_MatchesPrefixIgnoringCase()
        {
            Assert.Equal(2, ReportItemHelper.GetDeviceOsFamily("iPad OS 17"));
            Assert.Equal(5, ReportItemHelper.GetDeviceOsFamily("Android 14"));
            Assert.Equal(0, ReportItemHelper.GetDeviceOsFamily("Plan9"));
            // The code returned for an OS string is the index of its name in DeviceTypesFamilies.
            Assert.Equal("ipad", ReportItemHelper.DeviceTypesFamilies[2]);
        }
    }
}
