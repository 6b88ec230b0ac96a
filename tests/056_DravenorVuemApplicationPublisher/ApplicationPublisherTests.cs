/*
 * Starts the built publisher under mono, asking it to launch /usr/bin/touch on a marker path. The
 * test checks the launcher's banner on standard output and then waits for the marker to appear.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests.ApplicationPublisher056
{
    public class ApplicationPublisherTests
    {
        [Fact]
        public void LaunchesTheGivenApplicationWithItsArguments()
        {
            var exe = Path.Combine(Path.GetDirectoryName(typeof(ApplicationPublisherTests).Assembly.Location), "056_DravenorVuemApplicationPublisher.exe");
            var marker = Path.Combine(Path.GetTempPath(), "apppublisher056.txt");
            // Deleting first means a marker left by an earlier run cannot make this test pass.
            File.Delete(marker);

            using (var process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" /usr/bin/touch " + marker) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // Output is read to the end before waiting, so a full pipe cannot stall the child.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit(60000);
                Assert.Contains("Command Line Application Launcher", output);
            }
            // touch runs as its own process and may finish after the launcher exits, so this polls
            // up to 50 × 100 ms = 5 s.
            for (var i = 0; i < 50 && !File.Exists(marker); i++) Thread.Sleep(100);

            Assert.True(File.Exists(marker));
        }
    }
}
