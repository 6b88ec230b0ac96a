/*
 * Runs the install-upgrade command end to end. The constructor writes an appcast feed and two
 * one-line setup scripts into a fresh temporary folder, and FakeRegistry points the update service
 * at that feed. Each test runs the command for a canary version. It then checks the response and
 * what, if anything, FakeProcessService was asked to start. Dispose deletes the folder.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Threading.Tasks;
using ObdaVik.Commands;
using ObdaVik.Helpers;
using ObdaVik.Logger;
using ObdaVik.Services;
using Serilog.Events;
using ShareFile.Client.Windows.Cbfs.Helpers;
using ShareFile.Client.Windows.Models.Types.ServiceCommands;
using Xunit;

namespace Tests.ObdaVik049
{
    /// <summary>
    /// InstallUpgrade through the real UpdateService and NetSparkle, reading a feed from a local folder.
    /// </summary>
    public class UpgradeTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "obdavik-test-" + Guid.NewGuid().ToString("N"));
        private readonly FakeProcessService processService = new FakeProcessService();
        private readonly FakeRegistry registry = new FakeRegistry();

        public UpgradeTests()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "setup-1.cmd"), "echo 1");
            File.WriteAllText(Path.Combine(folder, "setup-2.cmd"), "echo 2");
            // The feed has four releases. Versions 1.0 and 2.0 link to files that exist, 3.0 links
            // to a file never written, and 4.0 has a relative link. Each bad one is used by a case
            // of BadPackageFailsWithoutLaunching.
            File.WriteAllText(Path.Combine(folder, "appcast.xml"),
                "<rss xmlns:sparkle=\"http://www.andymatuschak.org/xml-namespaces/sparkle\"><channel>" +
                Item("1.0.0.0", "setup-1.cmd") + Item("2.0.0.0", "setup-2.cmd") + Item("3.0.0.0", "missing-3.cmd") +
                "<item><title>4.0.0.0</title><enclosure url=\"setup-4.cmd\" sparkle:version=\"4.0.0.0\" /></item>" +
                "</channel></rss>");
            registry.AppCastUrl = new Uri(Path.Combine(folder, "appcast.xml")).AbsoluteUri;
        }

        private string Item(string version, string file) =>
            $"<item><title>{version}</title><enclosure url=\"{new Uri(Path.Combine(folder, file)).AbsoluteUri}\" sparkle:version=\"{version}\" /></item>";

        private async Task<CommandResponse> Upgrade(string canaryVersion)
        {
            var logger = new Serilog.LoggerConfiguration().CreateLogger();
            var settings = new LoggerSettings(null, null, LogEventLevel.Information, "test", folder);
            // Each call builds a new UpdateService. The using block disposes it once the command
            // has finished or the wait has run out.
            IUpdateService updateService = new UpdateService(logger, settings, registry, new VersionHelper(new RegistryHelper(new EnvironmentHelper())),
                new FileSystem(), processService, new CleanUpService(logger), new NetSparkleFactory());
            using (updateService)
            {
                var command = new CommandFactory(logger, null, updateService)
                    .GetCommand(new InstallUpgradeRequest(Version.Parse(canaryVersion)));
                // Session id 7, passed here, is what FakeProcessService must record.
                var execute = command.Execute(7, new StringWriter());
                // Task.WhenAny returns the delay task if 30 seconds pass first, so a hang fails
                // the assertion instead of blocking the run. Once the assertion passes, execute
                // has completed and Result returns at once.
                Assert.True(await Task.WhenAny(execute, Task.Delay(TimeSpan.FromSeconds(30))) == execute, "upgrade timed out");
                return execute.Result;
            }
        }

        [Fact]
        public async Task UpgradeDownloadsNewestAllowedReleaseAndLaunchesItInClientSession()
        {
            registry.DsaCheckDisabled = true;

            // With canary 2.5, the test expects 2.0 to be chosen as the newest release not above
            // it, passing over 3.0 and 4.0.
            var response = await Upgrade("2.5");

            Assert.True(response.Success, response.ErrorMessage);
            Assert.Equal(7u, processService.SessionId);
            // The command line is the downloaded file's path in double quotes. Trimming the quotes
            // gives a file whose content matches setup-2.cmd.
            Assert.EndsWith("setup-2.cmd\"", processService.CommandLine);
            Assert.Equal("echo 2", File.ReadAllText(processService.CommandLine.Trim('"')));
        }

        /// <summary>
        /// With the check off, 3.0 fails on its unwritten file and 4.0 on its relative link. With
        /// the check on, 2.0 fails because the feed carries no signature for it.
        /// </summary>
        [Theory]
        [InlineData(true, "3.0.0.0", "missing-3")]       // package missing at its link
        [InlineData(false, "2.0.0.0", "DSA signature")]  // unsigned package while the check is on
        [InlineData(true, "4.0.0.0", "URI")]             // link that is not an absolute address
        public async Task BadPackageFailsWithoutLaunching(bool dsaCheckDisabled, string canaryVersion, string error)
        {
            registry.DsaCheckDisabled = dsaCheckDisabled;

            var response = await Upgrade(canaryVersion);

            Assert.False(response.Success);
            Assert.Contains(error, response.ErrorMessage);
            Assert.Null(processService.CommandLine);
        }

        [Fact]
        public async Task CanaryBelowEveryReleaseAnswersNoUpdate()
        {
            var response = await Upgrade("0.5");

            Assert.False(response.Success);
            Assert.Equal("No update available", response.ErrorMessage);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private class FakeProcessService : IProcessService
        {
            public uint SessionId;
            public string CommandLine;

            public void CreateProcessInSession(uint sessionId, string commandLine)
            {
                SessionId = sessionId;
                CommandLine = commandLine;
            }
        }

        private class FakeRegistry : IUpdateServiceRegistryWrapper
        {
            public bool DsaCheckDisabled;
            public string AppCastUrl;

            public bool IsDsaSignatureCheckDisabled() => DsaCheckDisabled;
            public string GetAppCastUrl() => AppCastUrl;
            public Version GetMaxCanaryVersion() => null;
        }
    }
}
