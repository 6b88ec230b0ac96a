namespace Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt
{
    /// <summary>
    /// Process CPU priority classes, with the values of the Win32 *_PRIORITY_CLASS flags (the
    /// same values as System.Diagnostics.ProcessPriorityClass).
    /// </summary>
    public enum PriorityClass : uint
    {
        Normal = 0x00000020,
        Idle = 0x00000040,
        High = 0x00000080,
        RealTime = 0x00000100,
        BelowNormal = 0x00004000,
        AboveNormal = 0x00008000,

        IDLE_PRIORITY_CLASS = Idle
    }
}
