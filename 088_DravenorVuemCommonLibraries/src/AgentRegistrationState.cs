namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// Zero is Unknown, so a default-initialised value reads as not yet determined rather than
    /// unregistered.
    /// </summary>
    public enum AgentRegistrationState
    {
        Unknown = 0,
        Unregistered = 1,
        Registered = 2,

        // Names other parts use for these values.
        Valid = Registered,
        RegisteredWithSite = Registered,
        Retry = 3,
        UnknownSite = 4,
    }
}
