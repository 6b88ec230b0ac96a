using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using Dravenor.Agent.Host.Controllers;
using Dravenor.Agent.Host.Controllers.Workers;
using Dravenor.Agents.Configuration;
using Dravenor.Broker.StandIn;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Vuem.Agent.Monitoring.Controllers;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Common.Libraries;
using Obrotro.Wem.Common.Data.Agent.Sqlite;
using Xunit;

namespace Tests.AgentHost014
{
    public class BrokerStandInTests : SingletonResettingTests
    {
        // The client endpoint the agent host's configuration names for an on-premises broker.
        private const string ClientConfig =
            @"<?xml version=""1.0"" encoding=""utf-8""?><configuration><system.serviceModel><client>
              <endpoint name=""AgentBrokerClientOnprem"" binding=""netTcpBinding"" bindingConfiguration=""Broker"" contract=""Dravenor.Common.Data.Contracts.IAgentContract"" />
              </client><bindings><netTcpBinding><binding name=""Broker"" maxReceivedMessageSize=""2147483647""><security mode=""None"" /></binding></netTcpBinding></bindings>
              </system.serviceModel></configuration>";

        // What the broker serves: the agent configuration, the site, an optimizer configuration
        // assigned to this agent and the acceptance of the statistics sent to it.
        private const string Data = @"{ ""GetVuemAgentConfigurationSettings"": [ { ""Name"": ""AgentLogFile"", ""Value"": ""agent.log"", ""State"": 1 } ],
            ""GetVuemSite"": { ""IdSite"": 1, ""Name"": ""Site"" }, ""GetExecutableTaskSettings"": { ""Item1"": [], ""Item2"": [] },
            ""GetVuemObrotroOptimizerConfigurationSettings"": [ { ""Name"": ""HCI"", ""State"": 1 } ], ""RecordOrUpdateAgentStatistic"": true }";

        // The host's configuration refresh reads the agent configuration the broker was given
        // into its data repository and reports the update.
        [Fact]
        public void TheHostRefreshesTheConfigurationTheBrokerServes()
        {
            Assert.Equal(new[] { "Configuration has been updated", "AgentLogFile=agent.log" }, OnHostSide((host, port) => host.RefreshConfiguration(port)));
        }

        // Online and not told to use the cache, the optimizer reads its script from the broker;
        // offline it reads the cache (which is not ready here).
        [Fact]
        public void TheOptimizerReadsTheBrokerWhenOnlineAndTheCacheOtherwise()
        {
            var sources = OnHostSide((host, port) => host.OptimizerDataSources(port));

            Assert.Equal(2, sources.Length);
            Assert.Contains("(online) Broker Service successfully", sources[0]);
            Assert.Contains("AgentSqliteHelper.Instance is not ready", sources[1]);
        }

        // Once the refresh has found the broker, the statistics updater sends the queued statistic.
        [Fact]
        public void TheStatisticsUpdaterSendsTheQueuedStatisticWhenConnected()
        {
            Assert.True(OnHostSide((host, port) => host.SendStatistic(port)));
        }

        // Connected after the refresh, the local data uploader opens its broker client and uploads.
        [Fact]
        public void TheLocalDataUploaderOpensTheBrokerWhenConnected()
        {
            Assert.Equal("All local changes were successfully uploaded to the server.", OnHostSide((host, port) => host.UploadLocalData(port)));
        }

        private static T OnHostSide<T>(Func<HostSide, int, T> call)
        {
            var dir = Path.Combine(Path.GetTempPath(), "broker-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "data.json"), Data);
            File.WriteAllText(Path.Combine(dir, "client.config"), ClientConfig);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();

            using (BrokerService.Open(Path.Combine(dir, "data.json"), port))
            {
                var domain = AppDomain.CreateDomain("agent", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = Path.Combine(dir, "client.config") });
                try
                {
                    return call((HostSide) domain.CreateInstanceAndUnwrap(typeof(HostSide).Assembly.FullName, typeof(HostSide).FullName), port);
                }
                finally
                {
                    AppDomain.Unload(domain);
                }
            }
        }

        // Runs in an application domain that carries the host's client configuration.
        public class HostSide : MarshalByRefObject
        {
            private readonly RecordingLogger logger = new RecordingLogger();

            private AgentServiceSettings Refresh(int port, out string message)
            {
                var settings = new AgentServiceSettings(logger) { BrokerSvcName = "127.0.0.1", BrokerSvcPort = port.ToString() };
                AgentSqliteHelper.Initialize(logger);
                var monitor = new CentralConfigurationMonitor(logger, settings, new AgentCacheSyncWorker(logger, settings));
                monitor.RefreshAgentHostConfiguration(out message);
                return settings;
            }

            public string[] RefreshConfiguration(int port)
            {
                var settings = Refresh(port, out var message);
                return new[] { message }.Concat(settings.DataRepository.AgentConfigurationSettings.Select(s => s.Name + "=" + s.Value)).ToArray();
            }

            public string[] OptimizerDataSources(int port)
            {
                var settings = Refresh(port, out _);
                var optimizer = new Optimizer(logger, settings);
                optimizer.Apply();
                settings.RuntimeValues.ConnectivityState = ConnectivityState.Offline;
                optimizer.Apply();
                return logger.Entries.Where(e => e.Contains("Broker Service successfully") || e.Contains("is not ready")).ToArray();
            }

            public string UploadLocalData(int port)
            {
                var settings = Refresh(port, out _);
                settings.InitializeLocalDatabaseRepository(new Tests.Monitoring099.FakeProvider().Object);
                new LocalDataUploader(logger, settings).UploadLocalData(out var message);
                return message;
            }

            public bool SendStatistic(int port)
            {
                var settings = Refresh(port, out _);
                // Registration itself stops under Mono where it reads the machine's properties.
                settings.RuntimeValues.IsAgentRegistered = true;
                var statistic = new StrongBox<object>(new AgentStatistic { IdSite = 1 });
                settings.SessionsMonitoringValues.StatisticsQueue.Enqueue(statistic);
                var updater = new StatisticsUpdater(logger, settings);
                updater.Start();
                // A sent statistic's box is emptied; one that is not sent goes back to the queue.
                var sent = SpinWait.SpinUntil(() => statistic.Value == null, 10000);
                updater.Stop();
                return sent;
            }
        }

        // The optimizer's queue worker applies a queued task through this step.
        private class Optimizer : ObrotroOptimizerController
        {
            public Optimizer(ILogger logger, IAgentServiceSettings settings) : base(logger, settings) { }
            public void Apply() => ProcessObrotroOptimizerSettings(ObrotroOptimizerHelper.TaskType.SpecialTask);
        }
    }
}
