/*
 * Checks three behaviours of the group policy utility, each in a separate test with nothing
 * shared. The first writes the applied-policy history straight into the machine hive and reads it
 * back through RegistryHelper. The second runs PolicyExecutor on an input file that exists but is
 * empty, with the console captured. The third calls the program's entry point in-process through
 * reflection and checks the exit code it returns for a conflicting pair of switches.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Obrotro.Wem.AgentUtility.GroupPolicy;
using Obrotro.Wem.AgentUtility.GroupPolicy.Helpers;
using Obrotro.Wem.AgentUtility.GroupPolicy.History;
using Xunit;

namespace Tests.GroupPolicyUtility054
{
    public class GroupPolicyUtilityTests
    {
        [Fact]
        public void PolicyHistoryIsReadInOrderUntilTheFirstGapSkippingInvalidRecords()
        {
            // Mono's registry refuses a write through a key while a second handle to it is closed,
            // which the helper's own writers do, so the history is written here directly.
            var valid = Guid.NewGuid();
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Obrotro\WEM\AgentGroupPolicyUtility\AppliedPolicyHistory"))
            {
                // Record 0 is the only one that must survive. Records 1 and 2 must be skipped
                // while the walk goes on. Record 4 must never be read, because there is no record
                // 3.
                key.SetValue("0", "{\"GUID\":\"" + valid + "\",\"RevisionId\":3}");
                key.SetValue("1", "{\"GUID\":\"" + Guid.NewGuid() + "\",\"RevisionId\":0}");
                key.SetValue("2", "not json");
                key.SetValue("4", "{\"GUID\":\"" + Guid.NewGuid() + "\",\"RevisionId\":5}");
            }

            // Machine = true points the helper at the same hive the values above were written to.
            using (var helper = new RegistryHelper(new Options { Machine = true }))
            {
                var history = helper.GetAppliedPolicyHistory();

                Assert.Single(history);
                Assert.Equal(valid, history[0].GUID);
            }
        }

        [Fact]
        public void FatalErrorPrintsOnlyTheErrorReport()
        {
            // GetTempFileName creates a real empty file, so the input path exists but holds no
            // policy, and the run must fail.
            var input = Path.GetTempFileName();
            var output = new StringWriter();
            var original = Console.Out;
            // Output is captured so the whole printout can be inspected. The finally block
            // restores it so later tests write to the real console again.
            Console.SetOut(output);
            try
            {
                var executor = new PolicyExecutor { CommandOptions = new Options { Machine = true, Input = input } };
                Assert.True(executor.Run() < 0);
            }
            finally
            {
                Console.SetOut(original);
                File.Delete(input);
            }

            // Starting with "{" shows that nothing was printed before the JSON error report.
            Assert.StartsWith("{", output.ToString());
            Assert.Contains("\"Error\"", output.ToString());
        }

        [Fact]
        public void MachineAndUserTogetherAreAnArgumentError()
        {
            // The entry point returns its exit code boxed as an object, so comparing it with -1
            // needs no cast.
            var result = typeof(PolicyExecutor).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "-m", "-u", "S-1-5-21-1", "-i", "x.json" } });

            Assert.Equal(-1, result);
        }
    }
}
