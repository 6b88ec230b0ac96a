namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// Zero is success; Unknown is -1 so it is never confused with a real result.
    /// </summary>
    public enum ExecutableTaskErrorCode : int
    {
        UNKNOWN = -1,
        SUCCESS = 0,
        FAILE = 1,

        // Names other parts use for these values.
        None = SUCCESS,
        DownloadFailed = 2,
    }

    /// <summary>
    /// POWERSHELL is 0, so an unset task type defaults to it rather than to UNKNOWN.
    /// </summary>
    public enum ExecutableTaskType
    {
        POWERSHELL = 0,
        UNKNOWN = 1
    }
}
