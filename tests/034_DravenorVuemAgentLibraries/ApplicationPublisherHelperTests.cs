/*
 * Checks that ApplicationPublisherHelper runs the first argument as a program and passes the rest
 * as its command line. /usr/bin/touch serves as the program, so each created file proves the
 * launch and how its arguments arrived. A delay value under the agent config key in HKLM is
 * cleared before and after each test. The last test sets it to check that a numeric delay holds
 * the constructor and a non-numeric one stops the launch.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Dravenor.Vuem.Agent.Libraries;
using Microsoft.Win32;
using Xunit;

namespace Tests.AgentLibraries034
{
    public class ApplicationPublisherHelperTests : IDisposable
    {
        private const string DelayValue = "AppPublishingTimerInterval";
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "t034p_" + Guid.NewGuid().ToString("N"));

        public ApplicationPublisherHelperTests()
        {
            Directory.CreateDirectory(_dir);
            // Clears any delay left from an earlier run, so the launch tests are not held up.
            SetDelay(null);
        }

        public void Dispose()
        {
            SetDelay(null);
            Directory.Delete(_dir, true);
        }

        private static void SetDelay(string value)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(ApplicationPublisherHelper.AgentConfigKey))
            {
                // The false argument makes DeleteValue quiet when the value is absent.
                if (value == null) key.DeleteValue(DelayValue, false);
                else key.SetValue(DelayValue, value);
            }
        }

        private static bool Appears(string path)
        {
            // The launched process runs on its own, so this polls up to 50 times at 100 ms, about
            // 5 seconds.
            for (var i = 0; i < 50 && !File.Exists(path); i++) Thread.Sleep(100);
            return File.Exists(path);
        }

        [Fact]
        public void LaunchesTheFirstArgumentWithTheOthersAsItsCommandLine()
        {
            var first = Path.Combine(_dir, "first");
            var second = Path.Combine(_dir, "second");
            new ApplicationPublisherHelper(new[] { "/usr/bin/touch", first, second }).Dispose();
            Assert.True(Appears(first));
            Assert.True(Appears(second));
        }

        [Fact]
        public void AnArgumentWithASpaceReachesTheProgramWhole()
        {
            // If the path were split at the space, touch would get two wrong arguments and this
            // file would never appear.
            var folder = Path.Combine(_dir, "my docs");
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "file");
            new ApplicationPublisherHelper(new[] { "/usr/bin/touch", file }).Dispose();
            Assert.True(Appears(file));
        }

        [Fact]
        public void RegistryDelayHoldsTheLaunchAndABadDelayCancelsIt()
        {
            var launched = Path.Combine(_dir, "launched");
            SetDelay("500");
            var watch = Stopwatch.StartNew();
            new ApplicationPublisherHelper(new[] { "/usr/bin/touch", launched });
            // A 500 ms delay is expected to hold the constructor. The check allows 50 ms of timer
            // slack.
            Assert.True(watch.ElapsedMilliseconds >= 450);
            Assert.True(Appears(launched));

            var cancelled = Path.Combine(_dir, "cancelled");
            // "soon" is not a number, and after a one-second wait the file must still be absent.
            SetDelay("soon");
            new ApplicationPublisherHelper(new[] { "/usr/bin/touch", cancelled });
            Thread.Sleep(1000);
            Assert.False(File.Exists(cancelled));
        }
    }
}
