namespace Dravenor.Common.Data.Agent
{
    /// <summary>
    /// Address path of the broker's agent service (plain value of this build).
    /// </summary>
    public static class AgentBrokerServiceConstants
    {
        public const string AgentBrokerServiceEncodingKey = "WEM/AgentBroker/service";
    }

    /// <summary>
    /// Client endpoint configuration used by a cloud agent for the broker's agent service.
    /// </summary>
    public static class WemCloudContractValues
    {
        public const string CloudBrokeredAgentHostName = "AgentBrokerClientCloud";
    }

    /// <summary>
    /// Client endpoint configuration used by an on-premises agent for the broker's agent service.
    /// </summary>
    public static class DravenorValues
    {
        public const string ServiceName = "AgentBrokerClientOnprem";
    }
}
