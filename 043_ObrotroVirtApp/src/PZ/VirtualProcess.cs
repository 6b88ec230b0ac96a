using System;

namespace Obrotro.PZ.PowerShellManager
{
    /// <summary>
    /// One process running inside a virtual application package, as listed by
    /// Get-AppvVirtualProcess.
    /// </summary>
    public class VirtualProcess
    {
        public int? ProcessId { get; set; }

        public string ProcessName { get; set; }

        public string PackageName { get; set; }

        public string UserSid { get; set; }

        public Guid PackageId { get; set; }

        public Guid PackageVersionId { get; set; }
    }
}
