namespace Dravenor.Agents.Processes
{
    /// <summary>
    /// Names under which the monitoring keeps the two fixed entries of the well-known process paths
    /// (file names without ".exe", like the names taken from System32).
    /// </summary>
    public static class XmlProcessAppInfoSerializer
    {
        public const string LocalProcessName = "ulsysmonhelper";

        public const string Win32ProcessName = "dllhost";
    }
}
