/*
 * Exercises WCF helpers with a small echo contract. It covers hosting through a wrapper with an
 * instance-provider behavior, a proxy client with custom headers, and a client message inspector
 * that adds identity headers. It also covers a contract attribute that adds standard faults, a
 * service host that retries after a busy port, and a command dispatcher. The echo service reads
 * the host-name header, so one round trip proves the inspector's header reached the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Faults;
using Xunit;

namespace Tests.DravenorCommonData
{
    [ServiceContract]
    public interface IEchoContract
    {
        [OperationContract]
        string Echo(string value);
    }

    public class EchoService : IEchoContract
    {
        /// <summary>
        /// Set through the factory given to the instance provider, so the reply shows the instance
        /// came from that factory.
        /// </summary>
        private readonly string _prefix;

        public EchoService(string prefix)
        {
            _prefix = prefix;
        }

        // Answers with the prefix handed to the factory and the host name the client's inspector sent.
        public string Echo(string value)
        {
            var host = OperationContext.Current.IncomingMessageHeaders.GetHeader<string>(Tags.Identity.HostName, Tags.Identity.Namespace);
            return $"{_prefix}:{value}:{host}";
        }
    }

    public class EchoClient : BaseIpcClient<IEchoContract>
    {
        public EchoClient(Binding binding, EndpointAddress address) : base(null, binding, address) { }

        /// <summary>
        /// The channel call is wrapped by GetItem; once the client is closed the call throws, as
        /// the first test expects.
        /// </summary>
        public string Echo(string value) => GetItem(() => IpcClient.GetChannel().Echo(value));

        public AddressHeaderCollection AddressHeaders => IpcClient.Endpoint.Address.Headers;
    }

    public class WcfPlumbingTests
    {
        // The IPC client of the session agent and host service: a proxy opened with its custom
        // headers (blank ones left out), calls under the read lock, and a clear error once closed.
        // Mono's WCF does not send address headers, so they are checked on the proxy's address.
        [Fact]
        public void IpcClientCallsAHostedServiceWithItsHeaders()
        {
            // A random port from 20000 to 39999 lowers the chance of clashing with another
            // listener.
            var address = new EndpointAddress($"http://localhost:{new Random().Next(20000, 40000)}/echo");
            var binding = new BasicHttpBinding();
            using (var host = new ServiceHostWrapper<EchoService>(
                new ServiceEndpoint(ContractDescription.GetContract(typeof(IEchoContract)), binding, address),
                new InstanceProviderBehavior<EchoService>(() => new EchoService("made"))))
            {
                host.Open();
                var client = new EchoClient(binding, address);
                // The header whose value is only a space is dropped, so only Tenant appears on the
                // proxy's address.
                client.CustomHeaders = new Dictionary<string, string> { { "Tenant", "t1" }, { "Blank", " " } };
                client.Open();
                Assert.True(client.IsOpened);
                Assert.Equal($"made:hi:{Environment.MachineName}", client.Echo("hi"));
                Assert.Equal(new[] { "Tenant" }, client.AddressHeaders.Select(h => h.Name));

                client.Close();
                Assert.False(client.IsOpened);
                Assert.Throws<NullReferenceException>(() => client.Echo("hi"));
            }
        }

        [Fact]
        public void InspectorAddsIdentityHeadersButKeepsOnesAlreadySet()
        {
            var inspector = new ClientMessageInspector();
            // The request already has a host-name header, so the inspector must keep "caller"
            // while still adding the version header.
            var request = Message.CreateMessage(MessageVersion.Soap11, "urn:act");
            request.Headers.Add(MessageHeader.CreateHeader(Tags.Identity.HostName, Tags.Identity.Namespace, "caller"));

            // No correlation state is returned.
            Assert.Null(inspector.BeforeSendRequest(ref request, null));

            Assert.Equal("caller", request.Headers.GetHeader<string>(Tags.Identity.HostName, Tags.Identity.Namespace));
            Assert.Equal(typeof(ClientMessageInspector).Assembly.GetName().Version.ToString(),
                request.Headers.GetHeader<string>(Tags.Identity.Version, Tags.Identity.Namespace));
        }

        [Fact]
        public void StandardFaultsAreDeclaredOnEveryOperation()
        {
            var contract = ContractDescription.GetContract(typeof(IEchoContract));
            // Validate adds the fault descriptions to the contract itself, which is read
            // afterwards.
            new StandardFaultsAttribute().Validate(contract, null);

            var faults = contract.Operations.Single().Faults;
            // The single operation must carry these three fault detail types, in this order.
            Assert.Equal(new[] { typeof(ConnectionFault), typeof(DataReaderFault), typeof(SecurityFault) }, faults.Select(f => f.DetailType));
        }

        private class BusyOncePortChecker : PortChecker
        {
            private int _calls;
            /// <summary>
            /// Returns false only on the first call, so the first Start fails with the port busy
            /// and the second succeeds.
            /// </summary>
            public override bool IsPortFree(int port) => ++_calls > 1;
        }

        private class CountingHostWrapper : IServiceHostWrapper
        {
            public int Opens;
            public void AddServiceEndpoint(ServiceEndpoint endpoint) { }
            public void Open() => Opens++;
            public void AddMetadataEndpoint(EndpointAddress address) { }
            public ServiceHost Host => null;
            public void Dispose() { }
        }

        private class TestServiceHost : WcfServiceHost
        {
            public TestServiceHost(IServiceHostWrapper host, PortChecker checker)
                : base(new Tests.AgentHost014.RecordingLogger(), host, checker, 1) { }
            /// <summary>
            /// Left empty so no host properties are set on the counting wrapper.
            /// </summary>
            protected override void SetServiceHostProperties() { }
        }

        [Fact]
        public void HostStartRetriedAfterABusyPortOpensTheHost()
        {
            var wrapper = new CountingHostWrapper();
            var host = new TestServiceHost(wrapper, new BusyOncePortChecker());
            // The failed start must not open the host, which is why Opens is exactly one after the
            // retry.
            Assert.Throws<PortAlreadyInUseException>(() => host.Start());

            host.Start();
            Assert.Equal(1, wrapper.Opens);
            host.Stop();
        }

        private class Processor : ICommandProcessor
        {
            public readonly ManualResetEventSlim Ran = new ManualResetEventSlim();
            public void Process() => Ran.Set();
        }

        [Fact]
        public void HostCommandsRunTheirProcessorAndUnknownOnesAreRefused()
        {
            var processor = new Processor();
            var commands = new AgentHostCommandProcessor(new Dictionary<AgentHostCommand, ICommandProcessor> { { AgentHostCommand.TaskApplied, processor } });

            commands.ProcessCommand(AgentHostCommand.TaskApplied);
            // The test waits up to five seconds for the event, so the processor may run on another
            // thread.
            Assert.True(processor.Ran.Wait(5000));

            // An empty map holds no processor for the command, so dispatching it throws
            // NotSupportedException.
            Assert.Throws<NotSupportedException>(() => new AgentHostCommandProcessor(new Dictionary<AgentHostCommand, ICommandProcessor>()).ProcessCommand(AgentHostCommand.TaskApplied));
        }
    }
}
