namespace Dravenor.Common.Data.Agent
{
    /// <summary>
    /// Messages of this library.
    /// </summary>
    internal static class Strings
    {
        internal const string AgentLocalMappedAccountHelper_instance_is_not_initialized = "The local mapped account helper instance is not initialized.";
    }
}
