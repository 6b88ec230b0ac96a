/*
 * Drives the user session utility in two ways. The first is in-process through the entry point,
 * with the profile folders pointed at a fresh temp root so the log can be found and removed. The
 * second is as a child mono process, which captures stderr and the real exit code for argument
 * errors. Both locate the executable next to the test assembly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Tests.UserSession057
{
    public class UserSessionUtilityTests
    {
        private const string Program = "057_ObrotroWemAgentUserSessionUtilit";

        private static string ExePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Program + ".exe");

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FilterRunsUpToTheAgentServiceAndLogsInfoOnlyInDebugMode(bool debug)
        {
            // The agent service pipe is not there, so the task fails once it tries to connect; the
            // log (in the all-users folder under Mono's session 0) shows how far it went.
            var root = Path.Combine(Path.GetTempPath(), "t057_" + Guid.NewGuid().ToString("N"));
            // These are set on the test process itself, because the utility runs in-process and
            // reads them from there.
            Environment.SetEnvironmentVariable("ALLUSERSPROFILE", root);
            Environment.SetEnvironmentVariable("USERPROFILE", root);
            try
            {
                // "--debug" is appended only in the debug case, giving either three or four
                // arguments.
                var args = new[] { "filter", "--group-policy", Guid.NewGuid().ToString() }.Concat(debug ? new[] { "--debug" } : new string[0]).ToArray();
                var result = Assembly.LoadFrom(ExePath).EntryPoint.Invoke(null, new object[] { args });

                // Exit code 3 marks the failure that follows the attempted connection to the agent
                // service.
                Assert.Equal(3, result);
                // Single requires exactly one log file matching the name anywhere under the root.
                var log = File.ReadAllText(Directory.GetFiles(root, "*User Session Utility.log", SearchOption.AllDirectories).Single());
                Assert.Contains("Error happened while filtering group policies", log);
                // This connection message is logged only at the info level, which must appear only
                // with --debug.
                Assert.Equal(debug, log.Contains("Open agent host service connection"));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Theory]
        [InlineData("filter --bogus", 1, "Option 'bogus' is unknown.")]
        [InlineData("filter", 2, "")]
        public void ArgumentErrorsGiveTheParserMessageAndExitCode(string arguments, int exitCode, string message)
        {
            var start = new ProcessStartInfo("mono", $"\"{ExePath}\" {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            var root = Path.Combine(Path.GetTempPath(), "t057_" + Guid.NewGuid().ToString("N"));
            // The child gets its own environment copy, so the test process's variables stay
            // untouched.
            start.EnvironmentVariables["ALLUSERSPROFILE"] = root;
            start.EnvironmentVariables["USERPROFILE"] = root;

            using (var process = Process.Start(start))
            {
                var error = process.StandardError.ReadToEnd();
                // Stdout is drained and discarded so the child is not left writing into an unread
                // pipe.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                Assert.Equal(exitCode, process.ExitCode);
                Assert.Contains(message, error);
            }

            // The child may fail before creating anything under the root, so the root is deleted
            // only if it exists.
            if (Directory.Exists(root))
            {
                Directory.Delete(root, true);
            }
        }
    }
}
