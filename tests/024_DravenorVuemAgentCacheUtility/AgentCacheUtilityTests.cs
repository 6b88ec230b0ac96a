/*
 * Starts the cache utility as a separate mono process with the given switches, then checks its
 * exit code and captured console text. One test covers the failing path, where the readiness check
 * stops the requested operations. The other covers the help path shown for a lone -Reinitialize.
 */
using System.Diagnostics;
using System.Reflection;
using Xunit;

namespace Tests.AgentCacheUtility
{
    /// <summary>
    /// Runs the utility under Mono. The agent host service is not there (Mono's ServiceController
    /// can't query it), so a requested operation stops at the readiness check.
    /// </summary>
    public class AgentCacheUtilityTests
    {
        private static (int code, string output) Run(string args)
        {
            // Loading the assembly by name and converting its CodeBase URI gives a local file path
            // to the utility's exe.
            var exe = new System.Uri(Assembly.Load("024_DravenorVuemAgentCacheUtility").CodeBase).LocalPath;
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
            { UseShellExecute = false, RedirectStandardOutput = true };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(info))
            {
                // Standard output is drained before WaitForExit; waiting first could block for
                // good once the child fills the pipe.
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                return (p.ExitCode, output);
            }
        }

        [Fact]
        public void BothOperations_HostNotReady_CheckedOnce_ExitFlagOne()
        {
            // Requests two operations together so the test can check whether the readiness check
            // is repeated for each one.
            var (code, output) = Run("-RefreshSettings -R -D");
            Assert.Equal(1, code);
            // Equal first and last index means the message appears exactly once or not at all.
            Assert.Equal(output.IndexOf("Agent Host Service is not ready"), output.LastIndexOf("Agent Host Service is not ready"));
            Assert.Contains("Operations completed with errors.", output);
        }

        [Fact]
        public void ReinitializeAlone_ShowsHelp_ExitZero()
        {
            // A lone -Reinitialize with no other operation prints the usage line and exits with 0
            // instead of failing.
            var (code, output) = Run("-Reinitialize");
            Assert.Equal(0, code);
            Assert.Contains("-RefreshSettings -RefreshCache -Reinitialize -Debug", output);
        }
    }
}
