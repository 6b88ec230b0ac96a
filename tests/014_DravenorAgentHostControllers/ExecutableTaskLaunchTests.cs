using CommandLine;
using Dravenor.Agent.Host.Controllers.Workers;
using Dravenor.Vuem.Common.Libraries;
using Obrotro.Wem.AgentUtility.ExecutableTask;
using Xunit;

namespace Tests.AgentHost014
{
    // The command line the executable task controller starts the runner with reaches the runner's
    // own parser, which reads the command line split on spaces after the quoted program path.
    public class ExecutableTaskLaunchTests
    {
        [Theory]
        [InlineData(true, 1)]
        [InlineData(false, 0)]
        public void RunnerParsesTheLaunchArguments(bool verifySignature, int expectedSignature)
        {
            var workFolder = @"C:\Program Files\Task Folder";
            var commandLine = "\"/opt/agent/016_Obrotro.exe\" " +
                              ExecutableTaskController.GetTaskRunnerCommandLine(workFolder, "0a1b2c", "PowerShell", verifySignature);

            Options options = null;
            var parsed = new Parser(s => s.HelpWriter = null).ParseArguments<Options>(commandLine.Split(' ')).WithParsed(o => options = o);

            Assert.Equal(ParserResultType.Parsed, parsed.Tag);
            Assert.Equal("0a1b2c", options.CheckSum);
            Assert.Equal(workFolder, ExecutableTaskConstants.DecodeBase64(options.WorkFolder));
            Assert.Equal("PowerShell", options.Type);
            Assert.Equal(expectedSignature, options.VerifySignature);
        }
    }
}
