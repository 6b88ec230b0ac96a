namespace Obrotro.Wem.AgentUtility.Configuration
{
    /// <summary>
    /// Exit codes used by SetupExecutor; the same values as Errors.TASK_FAILED and
    /// Errors.INVALID_OPTIONS, which SwitchExecutor returns as 1 and -3.
    /// </summary>
    enum ExitCodes
    {
        ERROR_ERROR = Errors.TASK_FAILED,
        ERROR_INVALID_PARAMETER = Errors.INVALID_OPTIONS,
    }
}
