/*
 * Samples per-process CPU and memory use on a timer and reduces the samples into a payload of top
 * processes. The constructor builds the WMI searchers and reads total physical memory. Each tick
 * reads the Process performance-counter category for process IDs and CPU samples, joins them by
 * process ID with WMI process details, resolves an application name and memory percentage, and
 * appends the record to a shared dictionary. Aggregate drains that dictionary under its lock,
 * averages each key's samples, picks the top processes by CPU and by memory, and merges both
 * lists. The timer is one-shot and is re-armed after every tick.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Linq;
using System.Threading;
using Obrotro.Monitor.Pipeline;
using Obrotro.Monitor.VdaPlugin.VdaCommands;
using Obrotro.SessionIdKeyConversion;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Management;

namespace Obrotro.Monitor.VdaPlugin
{
    
    /// <summary>
    /// CPU and Memory Utilization details
    /// </summary>
    internal sealed class ProcessDataProvider : ResourceDataProvider
    {
        /// <summary>
        /// Prefix for trace messages, also passed to the DMTF date parser.
        /// </summary>
        private const string ProviderName = "ProcessDataProvider";
        
        private ManagementObjectSearcher memoryTotalSearcher = null;
        private ManagementObjectSearcher processDetailsSearcher = null;
        /// <summary>
        /// Read once in Initialize from the first row of the total-memory query; it stays 0 if that
        /// query yields no rows, and then every PercentMemory is 0.
        /// </summary>
        private long totalMemory;
        /// <summary>
        /// Maps the key from GetProcessKey to every sample gathered for that process since the last
        /// Aggregate. All access locks on this dictionary itself, because the timer thread writes
        /// it and Aggregate drains it.
        /// </summary>
        private readonly Dictionary<string, List<ProcessData>> processDataLive = new Dictionary<string, List<ProcessData>>();
        /// <summary>
        /// Cache from process name to that name without its extension, filled lazily and never
        /// cleared.
        /// </summary>
        private Dictionary<string, string> applicationNameMap = null;
        private bool isInitialized = false;
        /// <summary>
        /// True only once the total-memory query has succeeded; the constructor starts the timer
        /// only in that case.
        /// </summary>
        public override bool IsInitialized
        {
            get { return isInitialized; }
        }
        /// <summary>
        /// Last CPU CounterSample per performance-counter instance name, so each tick can compute
        /// CPU use over the interval since the previous tick. Entries are never removed.
        /// </summary>
        private readonly ConcurrentDictionary<string, CounterSample> previousCPUCounterSample = new ConcurrentDictionary<string, CounterSample>();
        private Mutex mutexSimulationMode = null;
        private bool isDisposed = false;
 
        /// <summary>
        /// Constructor : To take the configuration values of  ConfigSection, Initialize() and StartDataCollectionTimer() on successful Initialization.
        /// </summary>
        public ProcessDataProvider(ResourceUtilizationConfigSection configSection) :
            base(configSection)
        {
            // Initialize already assigns a periodic timer that starts at once;
            // StartDataCollectionTimer then swaps it for a one-shot timer and disposes it.
            Initialize();
            if (isInitialized)
            {
                StartDataCollectionTimer();
            }
        }

        private void StartDataCollectionTimer()
        {
            // The new timer has an infinite period, so it fires once, ProcessCollectionInterval
            // seconds after this call (e.g. 30 means 30 s later). Exchange returns the old timer
            // so it can be disposed without a window where neither timer is stored.
            Timer previous = Interlocked.Exchange(ref dataCollection,
               new Timer(OnCollect,
                   null,
                   TimeSpan.FromSeconds(ConfigSection.ProcessCollectionInterval),
                   TimeSpan.FromMilliseconds(Timeout.Infinite)));

            previous?.Dispose();
            
        }

        private void Initialize()
        {
            // Collects ProcessID , Session Id , Start Time and Name 
            try
            {
                // A failure here is only logged: initialization continues with a null searcher,
                // and each later tick then ends in CollectProcessData's outer catch.
                this.processDetailsSearcher = new ManagementObjectSearcher(ConfigSection.ProcessNamespace, ConfigSection.ProcessDetailsQuery);
            }
            catch 
            {
                PluginLog.TraceMsg("{0}: failed to initialize WMI ManagementObjectSearcher for Obrotro_ResourceUtilization ", ProviderName);
            }
            

            // Collects Total Physical Memory.
            try
            {
                this.memoryTotalSearcher = new ManagementObjectSearcher(ConfigSection.ResourceNamespace, ConfigSection.TotalMemoryQuery);
                var managementObjects = this.memoryTotalSearcher.Get();
                foreach (var managementObject in managementObjects)
                {
                    // Only the first returned row is used.
                    totalMemory = Convert.ToInt64(managementObject.GetPropertyValue("TotalPhysicalMemory"), CultureInfo.InvariantCulture);
                    break;
                }
            }
            catch 
            {
                PluginLog.TraceMsg("{0}: failed to initialize WMI ProcessDataProvider", ProviderName);
                // Leaving this false stops the constructor from starting the timer, and Aggregate
                // gets no samples.
                isInitialized = false ;
                return;
            }

            PluginLog.TraceMsg("{0}: Initialized WMI ProcessDataProvider", ProviderName);
          
            if (ConfigSection.ApplyProcessThreshold == 1)
            {
                PluginLog.TraceMsg("Collecting top processes by CPU threshold value: {0} and Memory threshold value : {1}", ConfigSection.ThresholdPercentCpu, ConfigSection.ThresholdPercentMemory);
            }
            else
            {
                PluginLog.TraceMsg("Collecting top processes without threshold values");
            }
            
            applicationNameMap = new Dictionary<string, string>();
            isInitialized = true;
            // Periodic timer firing immediately and then every ProcessCollectionInterval seconds;
            // the constructor replaces it right after this returns.
            dataCollection = new Timer(OnCollect, null, 0, ConfigSection.ProcessCollectionInterval * 1000);
        }
        
        public override bool CanCollect
        {
            get
            {
                // Collection needs the machine, process and resource-utilization switches all
                // enabled.
                return MachineDataCollectionEnabled && 
                       ResourceDataProvider.ProcessDataCollectionEnabled 
                       && ResourceUtilizationFeatureEnabled;
            }
        }

        public override void OnCollect(object state)
        {
            try
            {
                if (!CanCollect)
                {
                    // While collection is off, any buffered samples are discarded so a later
                    // Aggregate does not report stale data.
                    lock (processDataLive)
                    {
                        if (processDataLive.Any())
                        {
                            processDataLive.Clear();
                        }
                    }
                    return;
                }

                CollectProcessData();
            }
            catch (Exception e)
            {
                PluginLog.TraceErr("ProcessData Timer unhandled error {0}", e);
            }
            finally
            {
                // Re-arming in finally keeps the one-shot cycle alive after exceptions and
                // disabled ticks. The next tick is scheduled only after this one finishes, so
                // ticks do not overlap.
                StartDataCollectionTimer();
            }
        }

        /// <summary>
        /// Collects CPU and Memory Utilization details like Process ID, Working Set Memory(Memory), %Processor Time (CPU).
        /// </summary>

        private void CollectProcessData()
        {
            Stopwatch stopWatch = Stopwatch.StartNew();
            // Keyed by process ID; used below to take window titles as application names.
            Dictionary<uint, RunningApplication> applications = ApplicationInformation.EnumerateApplications();
            Dictionary<uint, ProcessData> processes = new Dictionary<uint, ProcessData>();

            try
            {
                PerformanceCounterCategory processPerfcounters = new PerformanceCounterCategory("Process");
                // One snapshot of every counter in the category; the instance names below select
                // rows from it.
                InstanceDataCollectionCollection categoryData = processPerfcounters.ReadCategory();
                string[] instanceName = processPerfcounters.GetInstanceNames();
                InstanceDataCollection processIdData = categoryData["ID Process"];
                InstanceDataCollection cpuData = categoryData["% Processor Time"];

                foreach (string instance in instanceName)
                {
                    // _Total is the sum over all processes, not a process.
                    if ((instance == "_Total"))
                        continue;
                    
                    ProcessData pd1 = new ProcessData();
                    InstanceData pd = processIdData[instance];
                    InstanceData cpu = cpuData[instance];

                    long pdRawValue = pd.RawValue;
                    // Instances whose process ID reads 0 are skipped and never get a CPU sample
                    // stored.
                    if (pdRawValue != 0)
                    {
                        pd1.ProcessID = (uint)(pd.RawValue);
                        double counterValue;
                        // With a stored sample, CPU is the change between the two samples. On
                        // first sight the current sample is only stored so the next tick has a
                        // baseline.
                        if (previousCPUCounterSample.TryGetValue(instance, out CounterSample prevValue))
                        {
                            counterValue = CounterSample.Calculate(prevValue, cpu.Sample);
                            previousCPUCounterSample.TryUpdate(instance, cpu.Sample, prevValue);
                        }
                        else
                        {
                            counterValue = CounterSample.Calculate(cpu.Sample);
                            previousCPUCounterSample.TryAdd(instance, cpu.Sample);
                        }

                        // The counter is summed over all cores, so it is divided by the core count
                        // and truncated. Example: 150 on 4 cores gives 37.
                        int cpuPercent = (int)(counterValue / Environment.ProcessorCount);
                        pd1.PercentCPU = cpuPercent;
                        // Add throws on a repeated process ID, and that exception ends the whole
                        // tick through the outer catch.
                        processes.Add(pd1.ProcessID, pd1);
                    }
                }
                
                // WMI rows are joined to the counter results by process ID; rows for processes
                // with no counter entry are skipped.
                foreach (var managementObject in this.processDetailsSearcher.Get())
                {                   
                    try
                    {
                        UInt32 pid = Convert.ToUInt32(managementObject.GetPropertyValue("ProcessID"),
                            CultureInfo.InvariantCulture);
                        
                        if (!processes.ContainsKey(pid))
                        {
                            continue;
                        }
                        
                        ProcessData pd = processes[pid];
                        
                        // A null Name makes ToString throw, which only drops this row through the
                        // inner catch.
                        pd.Name = managementObject.GetPropertyValue("Name").ToString();
                        if (string.IsNullOrEmpty(pd.Name))
                        {
                            continue;
                        }
                        
                        pd.CreationDate = WmiDataProvider.TryParseDmtfToUtc((ManagementObject)managementObject, "CreationDate", ProviderName);
                        // MinValue marks a creation date that could not be parsed; the record is
                        // skipped because the key depends on it.
                        if (pd.CreationDate == DateTime.MinValue)
                        {
                            // We failed to parse the creation time or something
                            continue;
                        }

                        pd.SessionId = Obrotro.SessionIdKeyConversion.SessionIdKeyConversion.SessionIdToSessionKey(
                            Convert.ToInt32(managementObject.GetPropertyValue("SessionId"),
                                CultureInfo.InvariantCulture));

                        bool applicationNameMapped = false;
                        if (applications.ContainsKey(pd.ProcessID))
                        {
                            string applicationName = applications[pd.ProcessID]?.Title;
                            if (!string.IsNullOrEmpty(applicationName))
                            {
                                // Titles over 20 characters are replaced by the executable name
                                // without extension (e.g. "notepad.exe" becomes "notepad"), cached
                                // in applicationNameMap.
                                if (applicationName.Length > 20)
                                {
                                    string name;
                                    if (applicationNameMap.TryGetValue(pd.Name, out name))
                                    {
                                        pd.ApplicationName = name;
                                    }
                                    else
                                    {
                                        pd.ApplicationName = Path.GetFileNameWithoutExtension(pd.Name);
                                        applicationNameMap[pd.Name] = pd.ApplicationName;
                                    }
                                }
                                else
                                {
                                    pd.ApplicationName = applicationName;
                                }

                                applicationNameMapped = true;
                            }

                        }

                        // Fallback for processes with no entry in applications or an empty title:
                        // the same cached name without extension.
                        if (!applicationNameMapped)
                        {
                            string name;
                            if (applicationNameMap.TryGetValue(pd.Name, out name))
                            {
                                pd.ApplicationName = name;
                            }
                            else
                            {
                                pd.ApplicationName = Path.GetFileNameWithoutExtension(pd.Name);
                                applicationNameMap[pd.Name] = pd.ApplicationName;
                            }
                        }

                        ulong WorkingSetPrivateMemory = Convert.ToUInt64(
                            managementObject.GetPropertyValue("WorkingSetPrivate"), CultureInfo.InvariantCulture);
                        
                        if (totalMemory > 0L)
                        {
                            // Private working set as a percentage of total memory, computed in
                            // float. Example: 536870912 of 17179869184 gives 3.125.
                            pd.PercentMemory = (WorkingSetPrivateMemory * 100F) / totalMemory;
                        }
                        else
                        {
                            pd.PercentMemory = 0;
                        }
                        
                        // The key combines process ID, name and creation time, so a reused process
                        // ID does not merge two different processes.
                        string processkey = GetProcessKey(pd);
                        // Records pile up across ticks under the same key until Aggregate averages
                        // and clears them.
                        AddProcessData(processDataLive, pd, processkey);
                    }
                    catch
                    {
                        PluginLog.TraceMsg("{0}: process data collection failed.", ProviderName);
                    }
                }
            }
            catch
            {
                PluginLog.TraceMsg("{0}: process data enumeration failed.", ProviderName);
            }

            stopWatch.Stop();
        }

        /// <summary>
        /// Example: If one process 1234 is started by TEST user and Other process 1234 is started by WIN user, our counters used to record Process ID as instance. Now here 
        /// Process ID and instance name are same and above condition resulted us to collect 1234 multiple(twice) times and eventually inserted into "processDataLive" list. 
        /// </summary>

        private static void AddProcessData(Dictionary<string, List<ProcessData>> rawProcessData, ProcessData processData, string key)
        {
            // Same lock as OnCollect and GetAverageProcessData, so appends never interleave with a
            // drain.
            lock (rawProcessData)
            {            
                if (rawProcessData.ContainsKey(key))
                {
                    rawProcessData[key].Add(processData);
                }
                else
                {
                    rawProcessData.Add(key, new List<ProcessData> { processData });
                }
            }
        }

        public override VdaEventPayload Aggregate
        {
            get
            {
                try
                {
                    // Drains the live buffer; null means nothing was collected since the last
                    // call, and Aggregate then returns null.
                    List<ProcessData> processDataPayload = GetAverageProcessData(processDataLive);
                    if (processDataPayload == null)
                    {
                        return null;
                    }
                    DateTime roundedDownToMinutesUtc = DateTime.UtcNow;
                    List<ProcessData> p1;
                    List<ProcessData> p2;

                    //Collecting Top Processes by threshold value:
                    int applyThreshold = ConfigSection.ApplyProcessThreshold;

                    // 29: OS_ANYSERVER
                    if (NativeMethods.IsOS((ulong)0x1D))
                    {
                        // With thresholds on, processes are kept only when strictly above the
                        // threshold, then the first N are taken. Example: CPU threshold 10 drops a
                        // process at exactly 10.
                        if (applyThreshold == 1)
                        {
                            p1 = new List<ProcessData>(processDataPayload.OrderByDescending(e => e.PercentCPU).Where(e => e.PercentCPU > ConfigSection.ThresholdPercentCpu).Take(ConfigSection.ServerOsNumTopProcesses));
                            p2 = new List<ProcessData>(processDataPayload.OrderByDescending(e => e.PercentMemory).Where(e => e.PercentMemory > ConfigSection.ThresholdPercentMemory).Take(ConfigSection.ServerOsNumTopProcesses));
                        }
                        else
                        {
                            p1 = new List<ProcessData>(processDataPayload.OrderByDescending(e => e.PercentCPU).Take(ConfigSection.ServerOsNumTopProcesses));
                            p2 = new List<ProcessData>(processDataPayload.OrderByDescending(e => e.PercentMemory).Take(ConfigSection.ServerOsNumTopProcesses));
                        }
                    }
                    else
                    {
                        // Same selection as the server branch, sized by DesktopOsNumTopProcesses.
                        if (applyThreshold == 1)
                        {
                            p1 = new List<ProcessData>(processDataPayload.OrderByDescending(e => e.PercentCPU).Where(e => e.PercentCPU > ConfigSection.ThresholdPercentCpu).Take(ConfigSection.DesktopOsNumTopProcesses));
                            p2 = new List<ProcessData>(processDataPayload.OrderByDescending(e => e.PercentMemory).Where(e => e.PercentMemory > ConfigSection.ThresholdPercentMemory).Take(ConfigSection.DesktopOsNumTopProcesses));
                        }
                        else
                        {
                            p1 = new List<ProcessData>(processDataPayload.OrderByDescending(e => e.PercentCPU).Take(ConfigSection.DesktopOsNumTopProcesses));
                            p2 = new List<ProcessData>(processDataPayload.OrderByDescending(e => e.PercentMemory).Take(ConfigSection.DesktopOsNumTopProcesses));
                        }
                    }
                    // Now is the current UTC time truncated to the minute, and ProcessInfo is the
                    // union of the CPU and memory top lists.
                    return new VdaProcessData
                    {
                        Now = new DateTime?(new DateTime(roundedDownToMinutesUtc.Year, roundedDownToMinutesUtc.Month, roundedDownToMinutesUtc.Day, roundedDownToMinutesUtc.Hour, roundedDownToMinutesUtc.Minute, 0, 0)),
                        ProcessInfo = MergeProcessData(p1, p2)
                    };
                }
                catch (Exception e)
                { 
                    // Samples already drained by GetAverageProcessData are not restored when a
                    // later step throws.
                    PluginLog.TraceMsg("Exception during aggregation of process data :{0}", e.Message);
                    return null;
                }

            }
        }
        
        /// <summary>
        /// Average of number of samples collected for an instance (instance that corresponds to Process ID).
        /// </summary>

        private static List<ProcessData> GetAverageProcessData(Dictionary<string, List<ProcessData>> liveProcessData)
        {
            List<ProcessData> processDataPayload = new List<ProcessData>();
            lock (liveProcessData)
            {
                // Null only when the buffer is empty; otherwise an empty or filled list is
                // returned.
                if (liveProcessData.Count == 0)
                {
                    return null;
                }

                foreach (string key in liveProcessData.Keys)
                {
                    if (liveProcessData[key].Any())
                    {
                        // Each key's samples are averaged. Example: CPU readings 10, 20, 30 give
                        // 20.
                        float averageCPU = liveProcessData[key].Average(pd => pd.PercentCPU);
                        float averageMemory = liveProcessData[key].Average(pd => pd.PercentMemory);
                        // The first sample object is reused and overwritten with the averages, so
                        // it keeps that sample's name, session, application name and creation
                        // date.
                        ProcessData pd1 = liveProcessData[key].First();
                        pd1.PercentCPU = averageCPU;
                        pd1.PercentMemory = averageMemory;
                        processDataPayload.Add(pd1);
                    }
                }
                // Clearing under the lock starts a new averaging window with the next tick.
                liveProcessData.Clear();
            }

            return processDataPayload;
        }
        
        private static string GetProcessKey(ProcessData pd)
        {
            // The "G" format drops fractions of a second, so creation times differing by less than
            // a second give the same key for the same process ID and name.
            return pd.ProcessID.ToString(CultureInfo.InvariantCulture) + "_" + pd.Name + "_" + (pd.CreationDate.ToString("G", CultureInfo.InvariantCulture));
        }

        private static List<ProcessData> MergeProcessData(List<ProcessData> p1, List<ProcessData> p2)
        {
            // ToDictionary throws on duplicate keys. The keys in p1 are unique because each record
            // came from a distinct key of the live buffer and its key fields are unchanged.
            Dictionary<string, ProcessData> dict = (from pd1 in p1
                                                    select pd1).ToDictionary(pd1 => GetProcessKey(pd1), (pd1) => pd1);


            foreach (ProcessData pd2 in p2)
            {
                if (pd2 == null)
                {
                    continue;
                }

                string processKey2 = GetProcessKey(pd2);

                // A process in both top lists appears once, and the object from p1 is kept.
                if (!dict.ContainsKey(processKey2))
                {
                    dict.Add(processKey2, pd2);

                }
            }

            return dict.Values.ToList();
        }

        protected override void Dispose(bool disposing)
        {
            // The base class is disposed first; isDisposed keeps a repeated call from disposing
            // the searchers twice.
            base.Dispose(disposing);

            if (!isDisposed)
            {
                processDetailsSearcher?.Dispose();
                processDetailsSearcher = null;
                memoryTotalSearcher?.Dispose();
                memoryTotalSearcher = null;

                mutexSimulationMode?.Dispose();
                mutexSimulationMode = null;
                isDisposed = true;
            }
        }

        ~ProcessDataProvider()
        {
            // The finalizer runs the same cleanup path with disposing set to false.
            Dispose(false);
        }
    }
    
    /// <summary>
    /// Process and it's service resources information.
    /// </summary>
    public class ProcessInformation
    {
        
        /// <summary>
        /// Process ID
        /// </summary>
        public int ProcessId { get; set; }

        /// <summary>
        /// Session Key
        /// </summary>
        public Guid SessionKey { get; set; }

        /// <summary>
        /// Process Browser names
        /// </summary>
        public List<string> BrowserNames { get; set; }
        
        /// <summary>
        /// Process start time
        /// </summary>
        public DateTime StartTime { get; set; }
        
        /// <summary>
        /// Data collected time
        /// </summary>
        public DateTime InfoCollectedTime { get; set; }
    }
}
