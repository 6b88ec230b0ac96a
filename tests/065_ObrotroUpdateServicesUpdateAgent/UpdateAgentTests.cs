using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Newtonsoft.Json;
using Obrotro.UpdateServices.UpdateAgent;
using Obrotro.UpdateServices.UpdateAgent.Model;
using UpdateServerStub;
using Xunit;

namespace Tests.UpdateServicesUpdateAgent
{
    /// <summary>
    /// Hosts the update controller stand-in on 127.0.0.1:443 (the agent always calls https on the
    /// default port) and points this machine's agent settings at it.
    /// </summary>
    public sealed class UpdateServerFixture : IDisposable
    {
        public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "updateserver-" + Guid.NewGuid().ToString("N"));
        public UpdateServer Server { get; }

        public UpdateServerFixture()
        {
            Directory.CreateDirectory(Path.Combine(DataFolder, "files"));
            File.WriteAllText(Path.Combine(DataFolder, "files", "VDAWorkstationSetup.exe"), "installer");
            // cert-sync leaves the user's trust store holding just this certificate. Where the store
            // holds another one with the same subject (an earlier stand-in certificate), a first run
            // writes ours over that one's file and then deletes the file as stale; a second run adds it.
            for (int i = 0; i < 2; i++)
            {
                using (var trust = Process.Start(new ProcessStartInfo("cert-sync", "--quiet --user \"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updateserver.crt") + "\"") { UseShellExecute = false }))
                {
                    trust.WaitForExit();
                    if (trust.ExitCode != 0)
                    {
                        throw new InvalidOperationException("cert-sync could not trust the stand-in's certificate, exit code " + trust.ExitCode);
                    }
                }
            }
            // The agent looks for its key data beside its own assembly (run from a shadow copy here).
            AgentMachine.Setup(Path.GetDirectoryName(typeof(KeyUtils).Assembly.Location), "https://127.0.0.1", "10.0.0.0");
            if (KeyUtils.ReadKeyData() == null)
            {
                // The agent names the folder with a backslash, which Mono maps only with MONO_IOMAP=all.
                throw new InvalidOperationException("The agent finds no key data under " + KeyUtils.PersistentDataLocation + " (run with MONO_IOMAP=all)");
            }
            Server = new UpdateServer(DataFolder, UpdateServer.LoadCertificate());
            Server.Start();
        }

        public void Dispose()
        {
            Server.Dispose();
            Registry.LocalMachine.DeleteSubKeyTree(AgentMachine.AgentStateKey, false);
            Directory.Delete(DataFolder, true);
        }
    }

    public class UpdateAgentTests : IClassFixture<UpdateServerFixture>
    {
        private readonly UpdateServerFixture _fixture;

        public UpdateAgentTests(UpdateServerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary> Offers one schedule, runs the agent until it reports a state for it, returns that state. </summary>
        private UpgradeStateInfo RunAgent(string releaseVersion, string signature = null)
        {
            var upgradeId = Guid.NewGuid().ToString();
            File.WriteAllText(Path.Combine(_fixture.DataFolder, "updates.json"), JsonConvert.SerializeObject(new UpdateData
            {
                MachineId = Guid.NewGuid(),
                Schedule = new UpgradeInfo
                {
                    UpgradeId = upgradeId,
                    ComponentType = ComponentType.VDA,
                    ReleaseVersion = releaseVersion,
                    SASToken = "sig=test",
                    VDAPackageInfo = new VDAPackageInfo
                    {
                        Signature = signature,
                        Installers = new[] { new Installer { DownloadPath = "VDAWorkstationSetup.exe", PackageName = "VDAWorkstationSetup.exe" } }
                    }
                }
            }));
            Registry.LocalMachine.DeleteSubKeyTree(AgentMachine.AgentStateKey, false);
            lock (_fixture.Server.Errors)
            {
                _fixture.Server.Errors.Clear();
            }

            string put = null;
            using (new UpdateAgent())
            {
                // Waits for the report and for the agent to finish its tick (it resets its state
                // after reporting); stops at once when a connection to the stand-in failed.
                for (int i = 0; i < 300 && (put == null || UpdateAgent.State != UpdateAgent.UpdateAgentState.Idle.ToString()); i++)
                {
                    Thread.Sleep(100);
                    lock (_fixture.Server.Requests)
                    {
                        put = _fixture.Server.Requests.FirstOrDefault(r => r.StartsWith("PUT ") && r.Contains("/schedules/" + upgradeId + "/state "));
                    }
                    lock (_fixture.Server.Errors)
                    {
                        Assert.True(_fixture.Server.Errors.Count == 0, "A connection to the stand-in failed (the agent drops one whose certificate it doesn't trust): " + string.Join("; ", _fixture.Server.Errors));
                    }
                }
            }
            Assert.NotNull(put);
            Assert.Equal(UpdateAgent.UpdateAgentState.Idle.ToString(), UpdateAgent.State);
            return JsonConvert.DeserializeObject<UpgradeStateInfo>(put.Substring(put.IndexOf(' ', 4) + 1));
        }

        [Fact]
        public void NewerReleaseIsAcceptedAndDownloadedOrReportedFailed()
        {
            var state = RunAgent("10.1.0.0");

            // Under Mono the download folder's access rules can't be set, so the download stops
            // there and the agent reports the failure with the installer's error.
            Assert.Equal(MachineScheduleState.UpgradeFailed, state.State);
            Assert.Contains("Download Failed", state.StatusMessage);
        }

        [Fact]
        public void ReleaseNotNewerThanInstalledIsReportedUpToDate()
        {
            // 9.5 is older than the installed 10.0 as a version, though not as text.
            var state = RunAgent("9.5.0.0");

            Assert.Equal(MachineScheduleState.UpgradeSuccess, state.State);
        }

        [Fact]
        public void ScheduleWithBadPackageSignatureIsRejected()
        {
            var state = RunAgent("10.1.0.0", Convert.ToBase64String(new byte[256]));

            Assert.Equal(MachineScheduleState.UpgradeValidationFailed, state.State);
            Assert.Equal("Metadata validation failed", state.StatusMessage);
        }
    }
}
