using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Dravenor.Agent.Host.Controllers;
using Dravenor.Agents.Configuration;
using Dravenor.Broker.StandIn;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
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

        // The host opens its broker client from the settings and reads the agent configuration
        // that the broker was given.
        [Fact]
        public void TheHostReadsTheAgentConfigurationTheBrokerServes()
        {
            var dir = Path.Combine(Path.GetTempPath(), "broker-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "data.json"), @"{ ""GetVuemAgentConfigurationSettings"": [ { ""Name"": ""AgentLogFile"", ""Value"": ""agent.log"", ""State"": 1 } ] }");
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
                    Assert.Equal(new[] { "AgentLogFile=agent.log" }, host.ReadAgentConfiguration(port));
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
            public string[] ReadAgentConfiguration(int port)
            {
                ILogger logger = new RecordingLogger();
                var settings = new AgentServiceSettings(logger) { BrokerSvcName = "127.0.0.1", BrokerSvcPort = port.ToString() };
                settings.RuntimeValues.ConnectivityState = ConnectivityState.Online;
                var client = new AgentBrokerClient(logger);
                new AgentServiceHelper(logger, settings, null).OpenDataConnection(client, null);
                try
                {
                    return client.GetVuemAgentConfigurationSettings().Select(s => s.Name + "=" + s.Value).ToArray();
                }
                finally
                {
                    client.Close();
                }
            }
        }
    }
}
