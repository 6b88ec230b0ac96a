/*
 * Runs the built utility as a separate Mono process with redirected standard output and checks its
 * exit code and printed text. It covers three cases: a process that is found, a name or ID that
 * counts one failure, and help output that exits with 0.
 */
using System.Diagnostics;
using Xunit;

namespace Tests.ProcessExitUtilityTests
{
    /// <summary>
    /// Runs the utility under Mono as an admin or task would. Mono has no user32, so a found
    /// process reaches PostMessage, which fails and is counted in the exit code.
    /// </summary>
    public class ProcessExitUtilityTests
    {
        /// <summary>
        /// Finds the utility's assembly through the CodeBase URI of a type it defines and converts
        /// it to a local path. The path is quoted so that one with spaces stays a single argument.
        /// Returns the exit code together with all of standard output.
        /// </summary>
        private static (int code, string output) Run(string args)
        {
            var info = new ProcessStartInfo("mono", "\"" + new System.Uri(typeof(global::ProcessExitUtility.ProgramActions).Assembly.CodeBase).LocalPath + "\" " + args)
            { UseShellExecute = false, RedirectStandardOutput = true };
            // MONO_IOMAP=all makes Mono resolve paths without regard to case and accept
            // backslashes, as Windows does.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(info))
            {
                // Output is read to the end before waiting, because waiting first could block once
                // the child fills the pipe buffer.
                string output = p.StandardOutput.ReadToEnd();
                // The test fails, rather than hangs, if the utility has not exited within 60
                // seconds.
                Assert.True(p.WaitForExit(60000));
                return (p.ExitCode, output);
            }
        }

        [Fact]
        public void ProcessName_FindsProcessInOwnSession_AndSendsClose()
        {
            // The sleep process gives the utility a process named sleep to find. It is killed in
            // finally so it does not outlive a failed assertion.
            using (var sleeper = Process.Start(new ProcessStartInfo("sleep", "30") { UseShellExecute = false }))
            {
                try
                {
                    var (code, output) = Run("-ProcessName sleep");
                    Assert.Contains("Sending Closing Message to : sleep", output);
                    Assert.True(code >= 1); // PostMessage is missing under Mono
                }
                finally { sleeper.Kill(); }
            }
        }

        /// <summary>
        /// Both cases must end with exit code 1: a name with no match, and an ID that does not
        /// parse, which is reported with an Exception prefix.
        /// </summary>
        [Theory]
        [InlineData("-ProcessName:no_such_process_x", "No no_such_process_x process found in the session")]
        [InlineData("-ProcessID:abc", "Exception : ")]
        public void NotFoundOrBadId_CountsOneFailure(string args, string message)
        {
            var (code, output) = Run(args);
            Assert.Equal(1, code);
            Assert.Contains(message, output);
        }

        /// <summary>
        /// With -Help first, the later -ProcessName switch counts no failure and the exit code
        /// stays 0. An unknown switch prints the same usage text.
        /// </summary>
        [Theory]
        [InlineData("-Help -ProcessName:no_such_process_x")]
        [InlineData("-Unknown")]
        public void HelpFirst_OrUnknownSwitch_ShowsHelp_ExitZero(string args)
        {
            var (code, output) = Run(args);
            Assert.Equal(0, code);
            Assert.Contains("-ProcessName:[pname]", output);
        }
    }
}
