/*
 * Tests four agent host workers against real collaborators: the CPU usage history monitor, the
 * elevation pipe controller, the installation-type lookup and the profile check result reader. The
 * CPU test drives the monitor only through the shared CpuOptimizationValues object, raising its
 * populated event and reading the sampled history. It first waits, with a probe sample, until the
 * monitor's thread has subscribed. The registry and temp-file tests change machine state and
 * restore or delete it in finally blocks.
 */
using System.IO;
using System.Linq;
using Dravenor.Agent.Host.Controllers.Workers;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Microsoft.Performances_Management;
using Elevation.Engine.Controller;
using Xunit;

namespace Tests.AgentHost014
{
    public class WorkerTests
    {
        // Each CPU sample adds the tracked processes' usage to their history, drops the history of
        // processes no longer tracked, and signals the history listeners.
        [Fact]
        public void CpuUsageHistoryFollowsTheTrackedProcesses()
        {
            var logger = new RecordingLogger();
            var settings = new AgentServiceSettings(logger);
            var values = settings.CpuOptimizationValues;
            var signalled = 0;
            // Counts every history signal, probe samples included until the reset below.
            values.CpuStatsHistoryPopulated += () => signalled++;
            var monitor = new ProcessCpuUsageHistoryMonitor(logger, settings);
            monitor.Start();
            try
            {
                Assert.True(SpinWaitForSubscription(values));
                // The probe samples raised the signal too, so counting restarts here for the two
                // real samples.
                signalled = 0;
                values.Processes.TryAdd(10, new ProcessData(10, "a.exe") { CpuUsage = 40 });
                values.Processes.TryAdd(11, new ProcessData(11, "b.exe") { CpuUsage = 5 });
                // First sample: process 10 has history [40] and process 11 has [5].
                values.OnCpuStatsPopulated();
                values.Processes.TryRemove(11, out _);
                // Second sample with 11 no longer tracked: 10 grows to [40, 40] and 11's history
                // is dropped, giving the two signals asserted below.
                values.OnCpuStatsPopulated();
            }
            finally
            {
                // Stopping in finally keeps the monitor's thread from outliving a failed
                // assertion.
                monitor.Stop();
            }

            Assert.Equal(2, signalled);
            Assert.Equal(new[] { 40, 40 }, values.SampledProcesses[10].ProcessData);
            Assert.False(values.SampledProcesses.ContainsKey(11));
        }

        private static bool SpinWaitForSubscription(CpuOptimizationValues values)
        {
            // The monitor subscribes on its own thread; a probe sample shows when it listens.
            for (var i = 0; i < 100; i++)
            {
                values.Processes.TryAdd(99, new ProcessData(99, "probe.exe"));
                values.OnCpuStatsPopulated();
                values.Processes.TryRemove(99, out _);
                // The probe is already untracked again when this is checked, so its presence shows
                // the monitor handled the sample at the earlier call. The extra sample then drops
                // the probe's history before the real test begins.
                if (values.SampledProcesses.ContainsKey(99))
                {
                    values.OnCpuStatsPopulated();
                    return true;
                }
                // 100 tries with 50 ms pauses give up after about five seconds.
                System.Threading.Thread.Sleep(50);
            }
            return false;
        }

        // A pipe request is read whole from the length in its header; a request cut short or of
        // an unknown type gets no handler and is logged.
        [Fact]
        public void ElevationRequestIsReadByItsHeaderLength()
        {
            var logger = new RecordingLogger();
            var controller = new ElevationEngineController(logger, new AgentServiceSettings(logger));
            // Bytes 4 to 7 hold 16 as a little-endian int, equal to the array's length. Bytes 8 to
            // 11 hold 5, which the warning reports as the request type.
            var request = new byte[] { 0x4E, 0x4F, 0x52, 0x4B, 16, 0, 0, 0, 5, 0, 0, 0, 1, 0, 0, 0 };

            var read = controller.ReadRequest(new MemoryStream(request));
            Assert.Equal(request, read);
            // Type 5 is unknown, so no handler is made and a warning is logged.
            Assert.Null(controller.CreateHandler(read, read.Length, null));
            Assert.True(logger.Has("Warning", "Unknown elevation request type 5"));

            // Only 14 of the 16 bytes the header promises are given, so the read yields null and
            // logs the declared length.
            Assert.Null(controller.ReadRequest(new MemoryStream(request.Take(14).ToArray())));
            Assert.True(logger.Has("Warning", "Incomplete elevation request of length 16"));
        }

        // A full server install ("Server") has the Desktop Experience; a core install has none.
        [Fact]
        public void OnlyServerCoreLacksTheDesktopExperienceLabel()
        {
            // CreateSubKey opens the existing key for writing, so the real value is saved first
            // and put back in finally.
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                var saved = key.GetValue("InstallationType");
                try
                {
                    key.SetValue("InstallationType", "Server Core");
                    // "Server Core" maps to an empty label and "Server" to the padded " Desktop
                    // Experience " text, with its spaces as asserted.
                    Assert.Equal(string.Empty, ObrotroOptimizerHelper.GetWinInstallationType());
                    key.SetValue("InstallationType", "Server");
                    Assert.Equal(" Desktop Experience ", ObrotroOptimizerHelper.GetWinInstallationType());
                }
                finally
                {
                    // If the machine had no InstallationType value, the one written by the test is
                    // removed instead.
                    if (saved != null) key.SetValue("InstallationType", saved);
                    else key.DeleteValue("InstallationType", false);
                }
            }
        }

        // A check whose output holds both Success and Warning nodes reports a warning.
        [Fact]
        public void ProfileCheckWithWarningsIsNotReportedAsSuccess()
        {
            var logger = new RecordingLogger();
            var controller = new UPMConfigurationStatusCheckController(logger, new AgentServiceSettings(logger));
            // The invoked method takes no arguments, so the XML is placed at this fixed name in
            // the temp folder for it to read.
            var xmlFilePath = Path.GetTempPath() + "check_profile_output.xml";
            File.WriteAllText(xmlFilePath, "<Results><Result><Success/></Result><Result><Warning/></Result></Results>");
            try
            {
                // The reader is a private instance method, reached through reflection. Its object
                // result is compared with the string "warning".
                var result = typeof(UPMConfigurationStatusCheckController).GetMethod("GetResultFromXML", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(controller, null);
                Assert.Equal("warning", result);
            }
            finally
            {
                File.Delete(xmlFilePath);
            }
        }
    }
}
