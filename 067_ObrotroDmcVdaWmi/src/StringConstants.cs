namespace Obrotro.Dmc.Vda.Wmi
{
    /// <summary>
    /// Counter and category names must match the names Windows registers, since they are passed to
    /// the performance counter APIs. Separator and Delimiter make up the "name:value;" wire format
    /// that clients parse.
    /// </summary>
    internal static class StringConstants
    {
        internal const string AvailableMemoryBytes = "Available Bytes";
        internal const string AverageDiskTransfer = "Avg. Disk sec/Transfer";
        internal const string ObrotroProfileManagement = "Obrotro Profile Management";
        internal const string Delimiter = ";";
        internal const string DiskQueueLength = "Current Disk Queue Length";
        internal const string DiskSize = "DiskSize";
        internal const string ICALatency = "ICA Session";
        internal const string Idle = "Idle";
        internal const string IdProcess = "ID Process";
        internal const string LastRecordedICALatency = "Latency - Last Recorded";
        internal const string LogonDuration = "Logon Duration";
        internal const string MemoryArg = "Working Set - Private";
        internal const string Process = "Process";
        internal const string Processor = "Processor";
        internal const string PercentProcessorTime = "% Processor Time";
        internal const string ProfilePath = "Obrotro Profile Path";
        internal const string PhysicalDisk = "PhysicalDisk";
        internal const string ProcessArg = "% Processor Time";
        internal const string Separator = ":";
        internal const string SystemMemory = "Memory";
        internal const string Total = "_Total";
        internal const string TotalPhysicalMemory = "Total Physical Memory";
        internal const string UserName = "User Name";
        internal const string vCPU = "vCPU";
    }
}
