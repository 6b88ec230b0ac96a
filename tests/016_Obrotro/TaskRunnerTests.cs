/*
 * Tests two early exits of the task runner: a checksum that climbs out of the cache folder makes
 * Run return -3 with an error message, and an unparsable command line makes the entry point return
 * -1.
 */
using Obrotro.Wem.AgentUtility.ExecutableTask;
using Xunit;

namespace Tests.ExecutableTask016
{
    public class TaskRunnerTests
    {
        [Fact]
        public void ChecksumOutsideTheCacheFolderIsRefusedBeforeAnythingRuns()
        {
            var runner = new TaskRunner { CommandOptions = new Options { CheckSum = "../../etc", WorkFolder = "", Type = "ps1", VerifySignature = 1 } };

            Assert.Equal(-3, runner.Run());
            Assert.Contains("Invalid input, checksum", runner.ErrorMessage);
        }

        [Fact]
        public void UnparsableCommandLineGivesMinusOne()
        {
            // Main parses the process's own command line (here the test host's), which lacks the
            // required options.
            var result = typeof(TaskRunner).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });

            Assert.Equal(-1, result);
        }
    }
}
