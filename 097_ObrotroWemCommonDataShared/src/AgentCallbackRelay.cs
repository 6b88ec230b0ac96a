namespace Obrotro.Wem.Common.Data.Shared
{
    /// <summary>
    /// if this AgentCallbackRelay::
    /// * None, then we talk to the agent directly
    /// * not None, we will talk to agent via some proxies
    /// </summary>
    public enum AgentCallbackRelay
    {
        /// <summary>
        /// None must stay zero: it is the default for an unset or missing Type, which means talk to
        /// the agent directly.
        /// </summary>
        None = 0,
        Broker,
        ConnectorByForest,
        ConnectorByInstance,
        FmaOnPremCallback,
        /// <summary>
        /// Fixed at 100 so values added after ConnectorByInstance don't shift it.
        /// </summary>
        Unsupported = 100,
    }
}
