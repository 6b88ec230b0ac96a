namespace Dravenor.Agents.Configuration
{
    /// <summary>
    /// Message texts logged by this assembly.
    /// </summary>
    internal static class DravenorAgentsConfigurationStringValues
    {
        /// <summary>
        /// {0} is the tool's file path, {1} the exception.
        /// </summary>
        internal const string ToolCantBeStarted = "The tool '{0}' can't be started: {1}";
    }
}
