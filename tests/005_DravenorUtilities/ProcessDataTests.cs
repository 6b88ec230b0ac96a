/*
 * Tests the CPU share arithmetic in ProcessData and the bounded history in
 * ProcessDataSampledInfos. It also checks that ProcessesHelper can feed stdin and collect output
 * without hanging on a child that writes heavily to stderr.
 */
using System;
using System.Threading.Tasks;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using Dravenor.Utilities.Microsoft.Performances_Management;
using Xunit;

namespace Tests.DravenorUtilities
{
    public class ProcessDataTests
    {
        [Fact]
        public void CpuUsageIsMachineShareOfElapsedTicks()
        {
            var cores = Environment.ProcessorCount;
            var t0 = new DateTime(2020, 1, 1);
            var data = new ProcessData(42, "p.exe", 0, 0);
            // The first sample, at t0 with zero times, only sets the baseline.
            data.UpdateCpuUsage(0, 0, t0);

            // 4,000,000 ticks per core over 10,000,000 elapsed ticks is 40 % of the machine
            Assert.Equal(40, data.UpdateCpuUsage(1000000L * cores, 3000000L * cores, t0.AddTicks(10000000)));
            Assert.Equal(40, data.CpuUsage);

            // a repeated timestamp gives 0 and keeps the previous sample as the baseline
            Assert.Equal(0, data.UpdateCpuUsage(9000000L * cores, 0, t0.AddTicks(10000000)));
            Assert.Equal(40, data.CpuUsage);
            // Measured from the kept sample: 6,000,000 minus 4,000,000 ticks per core, over
            // 30,000,000 minus 10,000,000 elapsed ticks, is 10 %.
            Assert.Equal(10, data.UpdateCpuUsage(2000000L * cores, 4000000L * cores, t0.AddTicks(30000000)));
        }

        [Fact]
        public void SampledInfosKeepThreeHoursAndDropOldestFirst()
        {
            var infos = new ProcessDataSampledInfos(1, "p.exe", 3600);
            // With 3600 passed, the fourth record pushes out the first, leaving three.
            for (var i = 1; i <= 4; i++) infos.AddProcessDataRecord(i);

            Assert.Equal(new[] { 2, 3, 4 }, infos.ProcessData);

            infos.ClearProcessDataRecord();
            Assert.Empty(infos.ProcessData);
        }

        [Fact]
        public void ExternalProcessOutputDoesNotHangOnStdinOrFullStderr()
        {
            var withInput = Task.Run(() => ProcessesHelper.StartExtProcessWithInputAndGetOutput("/bin/cat", "", true, "hello"));
            Assert.True(withInput.Wait(20000));
            Assert.Equal("hello" + Environment.NewLine, withInput.Result);

            // The child writes 200,000 bytes to stderr before echoing. An undrained stderr pipe
            // would fill and block the child, and the 20-second waits turn such a hang into a
            // failure.
            var noisy = Task.Run(() => ProcessesHelper.StartExtProcessAndGetOutput("/bin/sh", "-c \"head -c 200000 /dev/zero >&2; echo done\"", true));
            Assert.True(noisy.Wait(20000));
            Assert.Equal("done\n", noisy.Result);
        }
    }
}
