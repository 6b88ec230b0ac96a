namespace Dravenor.Common.Data
{
    /// <summary>
    /// Where ConnectorAuthClient finds the connector token service: the client endpoint
    /// configuration that holds the binding, and the address on a connector ({0} is its FQDN).
    /// </summary>
    public static class ConnectorAuthContract
    {
        public const string EndpointNameHttp = "ConnectorAuthClientHttp";

        public const string EndpointHostUriBaseHttp = "http://{0}/WEM/ConnectorAuth/service";
    }
}
