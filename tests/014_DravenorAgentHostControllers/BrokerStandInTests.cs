using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Dravenor.Agent.Host.Controllers;
using Dravenor.Agent.Host.Controllers.Workers;
using Dravenor.Agents.Configuration;
using Dravenor.Broker.StandIn;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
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

        // The host's configuration refresh reads the agent configuration the broker was given
        // into its data repository and reports the update.
        [Fact]
        public void TheHostRefreshesTheConfigurationTheBrokerServes()
        {
            var dir = Path.Combine(Path.GetTempPath(), "broker-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "data.json"), @"{ ""GetVuemAgentConfigurationSettings"": [ { ""Name"": ""AgentLogFile"", ""Value"": ""agent.log"", ""State"": 1 } ],
                ""GetVuemSite"": { ""IdSite"": 1, ""Name"": ""Site"" }, ""GetExecutableTaskSettings"": { ""Item1"": [], ""Item2"": [] } }");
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
                    var host = (HostSide) domain.CreateInstanceAndUnwrap(typeof(HostSide).Assembly.FullName, typeof(HostSide).FullName);
                    Assert.Equal(new[] { "Configuration has been updated", "AgentLogFile=agent.log" }, host.RefreshConfiguration(port));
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
            public string[] RefreshConfiguration(int port)
            {
                ILogger logger = new RecordingLogger();
                var settings = new AgentServiceSettings(logger) { BrokerSvcName = "127.0.0.1", BrokerSvcPort = port.ToString() };
                AgentSqliteHelper.Initialize(logger);
                var monitor = new CentralConfigurationMonitor(logger, settings, new AgentCacheSyncWorker(logger, settings));
                monitor.RefreshAgentHostConfiguration(out var message);
                return new[] { message }.Concat(settings.DataRepository.AgentConfigurationSettings.Select(s => s.Name + "=" + s.Value)).ToArray();
            }
        }
    }
}
