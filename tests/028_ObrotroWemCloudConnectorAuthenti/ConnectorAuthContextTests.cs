/*
 * Checks ConnectorAuthContext.IsValid. A context with every field set and a host name as
 * RemoteServerFQDN is valid; an IP address there, or an empty ServiceKey, makes it invalid.
 */
using Obrotro.Wem.Cloud.Connector.Authentication.Common;
using Xunit;

namespace Tests.CloudConnectorAuthentication
{
    public class ConnectorAuthContextTests
    {
        /// <summary>
        /// Fills every field, so each test can break exactly one.
        /// </summary>
        private static ConnectorAuthContext Context(string fqdn) => new ConnectorAuthContext
        {
            RemoteServerFQDN = fqdn,
            RemoteServerAddress = "connector",
            CustomerId = "customer",
            AgentIdentity = "agent",
            Forest = "forest",
            ServiceKey = "key"
        };

        [Fact]
        public void OnlyAHostNameWithEveryFieldIsValid()
        {
            Assert.True(Context("connector.example.test").IsValid);
            Assert.False(Context("127.0.0.1").IsValid);
            var missing = Context("connector.example.test");
            missing.ServiceKey = "";
            Assert.False(missing.IsValid);
        }
    }
}
