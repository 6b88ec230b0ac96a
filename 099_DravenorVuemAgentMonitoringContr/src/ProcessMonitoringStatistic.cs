using System;
using System.Collections.Generic;
using System.Linq;
using Dravenor.Vuem.Common.Libraries;
using Newtonsoft.Json.Linq;

namespace Dravenor.Vuem.Agent.Monitoring.Controllers
{
    /// <summary>
    /// Averaged CPU and private working set of one application over a day.
    /// </summary>
    public class ProcessPerformanceData
    {
        public float CpuUsage { get; set; }

        public float WorkingSetPrivate { get; set; }

        public long SampleCount { get; set; }
    }

    /// <summary>
    /// One application line of the daily usage report, sent under "MonitoringData" in the report's
    /// extendable data.
    /// </summary>
    public class ProcessMonitoringStatistic
    {
        public string ProcessName { get; set; }

        public string ProcessDescription { get; set; }

        public HashSet<string> ProcessUserSid { get; set; }

        public float TotalHours { get; set; }

        public ProcessPerformanceData PerformanceData { get; set; }

        public Dictionary<string, long> OptimizationStatus { get; set; }

        /// <summary>
        /// Reads the application lines back from a report's extendable data; nothing readable gives
        /// an empty list.
        /// </summary>
        public static List<ProcessMonitoringStatistic> JsonToProcessMonitoringStatistic(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return new List<ProcessMonitoringStatistic>();
            }

            var monitoringData = JObject.Parse(json)["MonitoringData"];

            return monitoringData == null ? new List<ProcessMonitoringStatistic>() : monitoringData.ToObject<List<ProcessMonitoringStatistic>>();
        }

        /// <summary>
        /// Joins an earlier report of the day with the new lines by application name. ResourceUsage
        /// adds up hours, users and sample-weighted performance, Optimization adds up the action
        /// counts, CpuMemoryAppCombined does both; otherwise the new line wins. The result is sorted
        /// by name.
        /// </summary>
        public static List<ProcessMonitoringStatistic> MergeUsageReportEntries(IEnumerable<ProcessMonitoringStatistic> previous, IEnumerable<ProcessMonitoringStatistic> current, UsageReportProperty property, bool descending)
        {
            var mergeResources = (property & (UsageReportProperty.ResourceUsage | UsageReportProperty.CpuMemoryAppCombined)) != 0;
            var mergeOptimizations = (property & (UsageReportProperty.Optimization | UsageReportProperty.CpuMemoryAppCombined)) != 0;

            var merged = new Dictionary<string, ProcessMonitoringStatistic>(StringComparer.OrdinalIgnoreCase);

            foreach (var entry in (previous ?? Enumerable.Empty<ProcessMonitoringStatistic>()).Concat(current ?? Enumerable.Empty<ProcessMonitoringStatistic>()))
            {
                if (!merged.TryGetValue(entry.ProcessName, out var existing))
                {
                    merged[entry.ProcessName] = entry;
                    continue;
                }

                if (mergeResources)
                {
                    entry.TotalHours += existing.TotalHours;
                    entry.ProcessUserSid = new HashSet<string>(existing.ProcessUserSid.Union(entry.ProcessUserSid).Take(10));

                    var samples = existing.PerformanceData.SampleCount + entry.PerformanceData.SampleCount;
                    if (samples != 0)
                    {
                        entry.PerformanceData.CpuUsage = (existing.PerformanceData.CpuUsage * existing.PerformanceData.SampleCount + entry.PerformanceData.CpuUsage * entry.PerformanceData.SampleCount) / samples;
                        entry.PerformanceData.WorkingSetPrivate = (existing.PerformanceData.WorkingSetPrivate * existing.PerformanceData.SampleCount + entry.PerformanceData.WorkingSetPrivate * entry.PerformanceData.SampleCount) / samples;
                        entry.PerformanceData.SampleCount = samples;
                    }
                }

                if (mergeOptimizations)
                {
                    foreach (var status in existing.OptimizationStatus)
                    {
                        entry.OptimizationStatus.TryGetValue(status.Key, out var count);
                        entry.OptimizationStatus[status.Key] = count + status.Value;
                    }
                }

                merged[entry.ProcessName] = entry;
            }

            return (descending ? merged.Values.OrderByDescending(entry => entry.ProcessName) : merged.Values.OrderBy(entry => entry.ProcessName)).ToList();
        }
    }
}
