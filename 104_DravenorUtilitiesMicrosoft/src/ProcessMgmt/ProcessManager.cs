/*
 * Samples every running process into ProcessInfo objects. GetRunningProcesses lists the processes,
 * then names and time-stamps each one. ReadCounters then fills in session, memory and CPU values
 * from the Process class. On Windows it also reads IO counts and the private working set through
 * kernel32. The only state is the optional logger, used when the process list itself cannot be
 * read. A failure inside one process never stops the loop: that sample keeps what was read before
 * the failure, and values never read stay 0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;

namespace Dravenor.Utilities.Microsoft.ProcessMgmt
{
    /// <summary>
    /// Takes samples of the running processes.
    /// </summary>
    public class ProcessManager
    {
        /// <summary>
        /// May be null. Every use is written as _logger?., so logging is then skipped.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Field order and widths follow the native IO_COUNTERS record that GetProcessIoCounters
        /// fills. The Other counts are read but not copied into ProcessInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct IoCounters
        {
            public ulong ReadOperationCount;
            public ulong WriteOperationCount;
            public ulong OtherOperationCount;
            public ulong ReadTransferCount;
            public ulong WriteTransferCount;
            public ulong OtherTransferCount;
        }

        /// <summary>
        /// The fields must stay in native order. The size the API checks is this struct's
        /// marshalled size, stored in cb before the call. Only PrivateWorkingSetSize is used
        /// afterwards.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct ProcessMemoryCountersEx2
        {
            public uint cb;
            public uint PageFaultCount;
            public UIntPtr PeakWorkingSetSize;
            public UIntPtr WorkingSetSize;
            public UIntPtr QuotaPeakPagedPoolUsage;
            public UIntPtr QuotaPagedPoolUsage;
            public UIntPtr QuotaPeakNonPagedPoolUsage;
            public UIntPtr QuotaNonPagedPoolUsage;
            public UIntPtr PagefileUsage;
            public UIntPtr PeakPagefileUsage;
            public UIntPtr PrivateUsage;
            public UIntPtr PrivateWorkingSetSize;
            public ulong SharedCommitUsage;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetProcessIoCounters(IntPtr hProcess, out IoCounters lpIoCounters);

        /// <summary>
        /// Bound to the K32 export in kernel32, so psapi.dll is not needed.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "K32GetProcessMemoryInfo", SetLastError = true)]
        private static extern bool GetProcessMemoryInfo(IntPtr hProcess, ref ProcessMemoryCountersEx2 counters, uint size);

        public ProcessManager(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// One sample per running process, all with the same time stamp. A process that ends or
        /// refuses access while it is read keeps the counters read so far; an empty list when
        /// the process list itself cannot be read.
        /// </summary>
        public IList<ProcessInfo> GetRunningProcesses()
        {
            var result = new List<ProcessInfo>();
            Process[] processes;
            try
            {
                processes = Process.GetProcesses();
            }
            catch (Exception ex)
            {
                _logger?.AddException(MiscUtils.GetCodePath(), ex.Message);
                return result;
            }

            // Taken once, after listing, so every sample in one result carries the same time
            // stamp.
            var timeStamp = DateTime.UtcNow;
            var isWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            foreach (var process in processes)
            {
                // Each Process is disposed after its sample, including one skipped by continue.
                using (process)
                {
                    ProcessInfo info;
                    try
                    {
                        // Windows strips ".exe" from ProcessName; the image name keeps it (not for
                        // the Idle and System pseudo processes).
                        info = new ProcessInfo
                        {
                            ProcessId = process.Id,
                            ProcessName = isWindows && process.Id > 4 ? process.ProcessName + ".exe" : process.ProcessName,
                            TimeStamp = timeStamp
                        };
                    }
                    catch (Exception)
                    {
                        // ended before its name could be read
                        continue;
                    }

                    ReadCounters(process, info, isWindows);
                    result.Add(info);
                }
            }

            return result;
        }

        private static void ReadCounters(Process process, ProcessInfo info, bool isWindows)
        {
            try
            {
                // An exception at any property skips the rest of this block. A process that
                // refuses access part-way keeps the fields set before it, and the later ones stay
                // 0.
                info.SessionId = process.SessionId;
                info.WorkingSet = process.WorkingSet64;
                info.PrivateBytes = process.PrivateMemorySize64;
                info.VirtualBytes = process.VirtualMemorySize64;
                info.PoolPagedBytes = process.PagedSystemMemorySize64;
                info.PoolNonpagedBytes = process.NonpagedSystemMemorySize64;
                // TimeSpan ticks are 100 ns units, which matches the unit ProcessInfo documents.
                info.UserTime = process.UserProcessorTime.Ticks;
                info.KernelTime = process.PrivilegedProcessorTime.Ticks;
            }
            catch (Exception)
            {
                // access denied or ended: the counters read so far stay
            }

            // The calls below are Win32 only. On other platforms the IO counters and
            // WorkingSetPrivate stay 0.
            if (!isWindows) return;
            try
            {
                IoCounters io;
                // Reading process.Handle opens the process and throws when access is denied; the
                // catch below absorbs that. A false return leaves the IO fields at 0, but the
                // memory query is still tried.
                if (GetProcessIoCounters(process.Handle, out io))
                {
                    info.ReadOperationCount = (long)io.ReadOperationCount;
                    info.WriteOperationCount = (long)io.WriteOperationCount;
                    info.ReadTransferCount = (long)io.ReadTransferCount;
                    info.WriteTransferCount = (long)io.WriteTransferCount;
                }

                var memory = new ProcessMemoryCountersEx2 { cb = (uint)Marshal.SizeOf(typeof(ProcessMemoryCountersEx2)) };
                // cb is passed both inside the struct and as the size argument. On failure
                // WorkingSetPrivate keeps its default of 0.
                if (GetProcessMemoryInfo(process.Handle, ref memory, memory.cb))
                {
                    info.WorkingSetPrivate = (long)memory.PrivateWorkingSetSize.ToUInt64();
                }
            }
            catch (Exception)
            {
                // no access to the process handle
            }
        }
    }
}
