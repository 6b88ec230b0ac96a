using System.ServiceModel;
using System.ServiceModel.Description;
using Dravenor.Common.Data.Contracts;
using Xunit;

namespace Tests.DravenorCommonDataContracts
{
    public class ContractDescriptionTests
    {
        // The agent clients (broker, proxy, cache sync) build their channels from these contracts;
        // WCF rejects an invalid contract (e.g. a Begin/End pair that does not match) right here.
        [Theory]
        [InlineData(typeof(IAgentContract))]
        [InlineData(typeof(IAgentProxy))]
        [InlineData(typeof(ICacheSyncProxy))]
        public void ClientContractsAreValidSessionContracts(System.Type contract)
        {
            var description = ContractDescription.GetContract(contract);

            Assert.Equal(SessionMode.Required, description.SessionMode);
            Assert.NotEmpty(description.Operations);
        }

        // The session agent listens for pushed commands through the duplex messaging channel.
        [Fact]
        public void MessagingContractCallsBackOnAgentCommands()
        {
            var description = ContractDescription.GetContract(typeof(IAgentMessaging));

            Assert.Equal(typeof(IAgentCommands), description.CallbackContractType);
            Assert.True(description.Operations.Find(nameof(IAgentMessaging.StartListeningForCommands)).IsOneWay);
            Assert.All(ContractDescription.GetContract(typeof(IAgentCommands)).Operations, o => Assert.True(o.IsOneWay));
        }
    }
}
