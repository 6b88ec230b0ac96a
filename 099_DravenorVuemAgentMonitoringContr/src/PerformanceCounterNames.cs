/*
 * Gathers the exact strings that name Windows performance counters, split into categories, counter
 * names and instances; a counter is addressed by one value from each, such as Processor, %
 * Processor Time and _Total.
 */
namespace Dravenor.Vuem.Agent.Monitoring.Controllers
{
    /// <summary>
    /// Windows performance counter categories sampled by the system monitoring.
    /// </summary>
    public static class PerformanceCounterCategories
    {
        public const string Processor = "Processor";
        public const string System = "System";
        public const string Memory = "Memory";
        public const string PhysicalDisk = "PhysicalDisk";
        /// <summary>
        /// The space is part of the Windows category name, and these strings must match the names
        /// exactly.
        /// </summary>
        public const string PagingFile = "Paging File";
        public const string Process = "Process";
        public const string TerminalServices = "Terminal Services";
    }

    /// <summary>
    /// Windows performance counter names sampled by the system monitoring.
    /// </summary>
    public static class PerformanceCounterNames
    {
        public const string PercentProcessorTime = "% Processor Time";
        public const string ProcessorQueueLength = "Processor Queue Length";
        public const string AvailableMBytes = "Available MBytes";
        public const string PercentCommittedBytesInUse = "% Committed Bytes In Use";
        public const string ContextSwitchesPerSecond = "Context Switches/sec";
        public const string FileReadOperationsPerSecond = "File Read Operations/sec";
        public const string FileWriteOperationsPerSecond = "File Write Operations/sec";
        public const string CurrentDiskQueueLength = "Current Disk Queue Length";
        /// <summary>
        /// Counter of the Paging File category, giving the share of the paging file in use.
        /// </summary>
        public const string PercentUsage = "% Usage";
        /// <summary>
        /// Counts only pages not shared with other processes, unlike Working Set below.
        /// </summary>
        public const string WorkingSetPrivate = "Working Set - Private";
        public const string WorkingSet = "Working Set";
        public const string TotalSessions = "Total Sessions";
    }

    /// <summary>
    /// Windows performance counter instances sampled by the system monitoring.
    /// </summary>
    public static class PerformanceCounterInstances
    {
        /// <summary>
        /// Instance that aggregates all instances of a category.
        /// </summary>
        public const string Total = "_Total";
        /// <summary>
        /// Process instance of the system idle process.
        /// </summary>
        public const string IdleProcess = "Idle";
    }
}
