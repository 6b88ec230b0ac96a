/*
 * Runs the built launcher as a separate process under mono and uses a marker file to check that it
 * starts the program named in its arguments. RunLauncher waits up to a minute and returns the
 * launcher's exit code. Each test then polls for up to five seconds for the marker, since the
 * started program may still be running after the launcher exits.
 */
using System.Diagnostics;
using System.IO;
using Dravenor.Vuem.HiddenLauncher;
using Xunit;

namespace Tests.HiddenLauncher078
{
    public class HiddenLauncherTests
    {
        private static int RunLauncher(string arguments)
        {
            var exe = typeof(HiddenLauncherApplicationContext).Assembly.Location;
            using (var process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments) { UseShellExecute = false }))
            {
                process.WaitForExit(60000);
                return process.ExitCode;
            }
        }

        [Fact]
        public void StartsTheGivenProgramWithItsArgumentsAndExits()
        {
            var marker = Path.Combine(Path.GetTempPath(), "hiddenlauncher078.txt");
            File.Delete(marker);

            Assert.Equal(0, RunLauncher("/usr/bin/touch " + marker));
            for (var i = 0; i < 50 && !File.Exists(marker); i++) System.Threading.Thread.Sleep(100);

            Assert.True(File.Exists(marker));
        }

        [Fact]
        public void AnArgumentWithASpaceReachesTheProgramWhole()
        {
            var marker = Path.Combine(Path.GetTempPath(), "hidden launcher 078.txt");
            File.Delete(marker);

            // The quoted path has to reach touch as one argument; split on its spaces, it would
            // create files named after the separate parts.
            Assert.Equal(0, RunLauncher("/usr/bin/touch \"" + marker + "\""));
            for (var i = 0; i < 50 && !File.Exists(marker); i++) System.Threading.Thread.Sleep(100);

            Assert.True(File.Exists(marker));
        }

        [Fact]
        public void AProgramThatCannotStartStillExitsWithZero()
        {
            Assert.Equal(0, RunLauncher("/nonexistent/program"));
        }
    }
}
