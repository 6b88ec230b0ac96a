namespace Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt
{
    /// <summary>
    /// Process IO priority hints, with the values of the native IO_PRIORITY_HINT
    /// (ProcessIoPriority information class).
    /// </summary>
    public enum ProcessIoPriority
    {
        VeryLow = 0,
        Low = 1,
        Normal = 2,
        High = 3,

        /// <summary>Background mode: the lowest IO priority.</summary>
        PROCESS_BACKGROUND_MODE = VeryLow,
        IoPriorityLow = Low,
        ProcessIoPriorityHigh = High
    }
}
