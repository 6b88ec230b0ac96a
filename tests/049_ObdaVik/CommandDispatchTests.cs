/*
 * These tests parse service command JSON into CommandRequest objects through
 * CommandRequestConverter. They check which command the factory builds for each request. They also
 * run the uninstall command against FakeInstaller, which records the product codes it is asked to
 * remove.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ObdaVik.Commands;
using ObdaVik.Services;
using ShareFile.Client.Windows.Models.Converters;
using ShareFile.Client.Windows.Models.Types.ServiceCommands;
using Xunit;

namespace Tests.ObdaVik049
{
    public class CommandDispatchTests
    {
        private static CommandRequest Parse(string json) =>
            JsonConvert.DeserializeObject<CommandRequest>(json, new CommandRequestConverter());

        /// <summary>
        /// The factory takes a logger, an installer service and an update service. Null is passed
        /// for whichever service the command under test does not use.
        /// </summary>
        private static CommandFactory Factory(IInstallerService installer = null) =>
            new CommandFactory(new Serilog.LoggerConfiguration().CreateLogger(), installer, null);

        [Fact]
        public void ParsedRequestsDispatchToTheirCommands()
        {
            var upgrade = Parse("{\"CommandType\":\"InstallUpgrade\",\"CanaryVersion\":\"2.1.0.5\"}");
            Assert.Equal(new Version(2, 1, 0, 5), Assert.IsType<InstallUpgradeRequest>(upgrade).CanaryVersion);
            Assert.IsType<InstallUpgradeCommand>(Factory().GetCommand(upgrade));

            // CommandType may also be given as a number, and 0 is expected to give the uninstall
            // request.
            var uninstall = Parse("{\"CommandType\":0}");
            Assert.IsType<UninstallSyncCommand>(Factory(new FakeInstaller()).GetCommand(uninstall));
        }

        [Fact]
        public void UnknownOrMalformedCommandsAreRejected()
        {
            Assert.ThrowsAny<Exception>(() => Parse("{\"CommandType\":\"Reboot\"}"));
            // A body with no CommandType is expected to fail inside the converter with a
            // JsonException.
            Assert.ThrowsAny<JsonException>(() => Parse("{\"CanaryVersion\":\"2.0\"}"));
            // Type 9 gets through the converter, so the ArgumentException must come from
            // GetCommand.
            Assert.Throws<ArgumentException>(() => Factory().GetCommand(Parse("{\"CommandType\":9}")));
            // An upgrade command that is not an InstallUpgradeRequest carries no version.
            Assert.Throws<ArgumentException>(() => Factory().GetCommand(new CommandRequest(CommandType.InstallUpgrade)));
        }

        [Fact]
        public async Task UninstallReportsEachFailedProduct()
        {
            // FakeInstaller returns 0 for {A} and 1603 for {B}. Both products are expected to be
            // uninstalled in that order, with only the non-zero code reported in the error
            // message.
            var installer = new FakeInstaller { Results = { ["{A}"] = 0, ["{B}"] = 1603 } };
            var command = Factory(installer).GetCommand(new CommandRequest(CommandType.UninstallSync));

            var response = await command.Execute(3, new StringWriter());

            Assert.Equal(new[] { "{A}", "{B}" }, installer.Uninstalled);
            Assert.False(response.Success);
            Assert.Contains("Uninstall {B} returned 1603", response.ErrorMessage);
            Assert.DoesNotContain("{A}", response.ErrorMessage);
        }

        private class FakeInstaller : IInstallerService
        {
            public Dictionary<string, int> Results { get; } = new Dictionary<string, int>();
            public List<string> Uninstalled { get; } = new List<string>();

            /// <summary>
            /// Every key of Results is returned as a product code, whatever upgrade code is asked
            /// for.
            /// </summary>
            public IList<string> GetProductCodes(string upgradeCode) => new List<string>(Results.Keys);

            public Task<int> Uninstall(string productCode, bool silent)
            {
                Uninstalled.Add(productCode);
                return Task.FromResult(Results[productCode]);
            }
        }
    }
}
