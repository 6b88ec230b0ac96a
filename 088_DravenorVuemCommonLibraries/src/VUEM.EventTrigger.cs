namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// Session values here (3 to 5) differ from the BuiltinTriggerType numbering (1 to 3), so
    /// convert by name, not by number.
    /// </summary>
    public enum EventTriggerType
    {
        Unspecified = 0,
        ProcessStart = 1,
        ProcessExit = 2,
        SessionDisconnect = 3,
        SessionLock = 4,
        SessionUnlock = 5
    }

    public enum BuiltinTriggerType
    {
        Unknown = 0,
        /// <summary>
        /// A session disconnect event, aka, the "Red X" icon in StoreFront
        /// </summary>
        SessionDisconnect = 1,
        /// <summary>
        /// A session lock event, aka, the "Windows-L"
        /// </summary>
        SessionLock = 2,
        /// <summary>
        /// A session unlock event, aka, the first key stroke, or network user activity after windows session lock
        /// </summary>
        SessionUnlock = 3
    }
}
