/*
 * Shared state for CPU optimization: thread-safe collections that several threads can read and
 * write, plus two events that signal when CPU statistics and their history have been filled in.
 * Producers add to ProcessInfoQueue, a BlockingCollection that lets consumers wait for items,
 * first-in first-out by default. The On methods raise the events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Dravenor.Utilities.Microsoft.Performances_Management;

namespace Dravenor.Agents.Configuration
{
    public class CpuOptimizationValues
    {
        public event Action CpuStatsPopulated;

        public event Action CpuStatsHistoryPopulated;

        /// <summary>
        /// Each item is a StrongBox around a nullable sample, so a box can carry no sample.
        /// </summary>
        public BlockingCollection<StrongBox<LocalActivityMonitoringSample?>> ProcessInfoQueue { get; } = new BlockingCollection<StrongBox<LocalActivityMonitoringSample?>>();

        public ConcurrentDictionary<string, List<KnownAdjustedProcess>> CpuOptLimitedProcesses { get; } =
            new ConcurrentDictionary<string, List<KnownAdjustedProcess>>();

        public ConcurrentDictionary<uint, ProcessData> Processes { get; } = new ConcurrentDictionary<uint, ProcessData>();

        public ConcurrentDictionary<uint, ProcessDataSampledInfos> SampledProcesses { get; } =
            new ConcurrentDictionary<uint, ProcessDataSampledInfos>();

        public virtual void OnCpuStatsPopulated()
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // handler if a subscriber detaches on another thread.
            var handler = CpuStatsPopulated;
            handler?.Invoke();
        }

        public virtual void OnCpuStatsHistoryPopulated()
        {
            var handler = CpuStatsHistoryPopulated;
            handler?.Invoke();
        }
    }
}
