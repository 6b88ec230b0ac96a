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
        SessionUnlock = 5,

        // Names other parts use for these values.
        UserProcessStart = ProcessStart,
        UserProcessStop = ProcessExit,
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
        SessionUnlock = 3,

        // Names other parts use for these values.
        None = Unknown,
        BUILTIN_TRIGGER_TYPE_INVALID_TYPE = Unknown,
        Disconnect = SessionDisconnect,
        Lock = SessionLock,
        Unlock = SessionUnlock,
        UserScreenLock = SessionLock,
        UserScreenUnlock = SessionUnlock,
        Reconnect = 4,
        SessionStart = 5,
        UserLogon = 6,
        BUILTIN_TRIGGER_TYPE_ADMOD = 7,
        BUILTIN_TRIGGER_TYPE_EXTTASK = 8,
        BUILTIN_TRIGGER_TYPE_KEYMANAGEMENT = 9,
    }
}
