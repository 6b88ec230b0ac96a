using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using System.Management.Instrumentation;
using System.Security;
using Obrotro.Dmc.Vda.Common;

namespace Obrotro.Dmc.Vda.Wmi.Classes
{
    [InstrumentationClass(InstrumentationType.Instance)]
    [ManagementEntity(Name = "Obrotro_WinRMPerfCounters")]
    public class Obrotro_WinRMPerfCounters
    {
        /// <summary>
        /// Cached once for the lifetime of the process; drives added later are not counted.
        /// </summary>
        static Nullable<Int64> diskSize;
        static Int64 DiskSize
        {
            get
            {
                if(diskSize == null)
                {
                    diskSize = GetDriveSize();
                }
                return (Int64) diskSize;
            }
        }

        /// <summary>
        /// Sum of TotalSize over ready drives only; drives that are not ready, such as empty
        /// optical drives, are skipped.
        /// </summary>
        static Int64 GetDriveSize()
        {
            Int64 retVal = 0;
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                if (d.IsReady)
                {
                    retVal += d.TotalSize;
                }
            }

            return retVal;
        }

        /// <summary>
        /// perfCounterNames is ';'-separated. Returns 0 and "name:value;…" when at least one value
        /// was read, otherwise -1. A null perfCounterNames throws before the try.
        /// </summary>
        [ManagementTask]
        public static int GetPerformanceCounters(string perfCategory, string perfCounterNames, string instanceName,
            out String returnCounters)
        {
            Log.TraceEntryExit(" GetPerformanceCounters() is entering...");

            int ret = 0;

            List<String> perfCounterList = new List<String>();
            returnCounters = String.Empty;
            String[] perfCounterElements = perfCounterNames.Split(new[] { StringConstants.Delimiter },
                                                                  StringSplitOptions.RemoveEmptyEntries);
            try
            {
                foreach (String element in perfCounterElements)
                {
                    // The cache key is "category:counter" plus ":instance" when an instance is
                    // given, for example "Processor:% Processor Time:_Total".
                    ExtractCounters(
                        String.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{3}", perfCategory, StringConstants.Separator, element,
                                      string.IsNullOrEmpty(instanceName) ? String.Empty : string.Format(CultureInfo.InvariantCulture, "{0}{1}", StringConstants.Separator, instanceName)),
                        perfCategory, element, instanceName, perfCounterList);
                }
            }
            catch (Exception e)
            {
                Log.TraceEntryExit("Exception in GetPerformanceCounters(). Exception : {0}", e);
                ret = -1;
            }

            if (ret != -1 && perfCounterList.Count > 0)
            {
                returnCounters = String.Join(StringConstants.Delimiter, perfCounterList.ToArray());
            }
            else
            {
                ret = -1;
            }

            Log.TraceEntryExit(" GetPerformanceCounters() is returning ...");
            return ret;
        }

        /// <summary>
        /// Counters are kept in a static cache because NextValue on rate counters needs a previous
        /// sample: a newly created counter returns 0 on its first call.
        /// </summary>
        private static void ExtractCounters(string instanceKey, string perfCategory, String counterName,
                                           string instanceName, List<String> perfCounterList)
        {
            float performanceCounterValue = 0;
            try
            {
                PerformanceCounter pCounter;
                bool wasPerfCounterPreCached = perfCountersInstanceCache.TryGetValue(instanceKey, out pCounter);

                if (!wasPerfCounterPreCached)
                {
                    pCounter = new PerformanceCounter(perfCategory, counterName, instanceName, true);
                }
                try
                {
                    // Counter does not exist, or its instance is gone, for example a process that
                    // exited.
                    performanceCounterValue = pCounter.NextValue();
                }
                    //Processes could change while we are trying to get the counter values.
                catch (InvalidOperationException ex)
                {
                    Log.TraceErr("Exception while retrieving value for key : {0}, exception : {1}", instanceKey, ex);
                    Log.TraceErr("Removing the performance counter cache for key ({0})", instanceKey);
                    if(wasPerfCounterPreCached)
                    {
                        perfCountersInstanceCache.Remove(instanceKey);

                        // Retried once with a fresh counter, for the case where a process instance
                        // was reused under the same name.
                        pCounter = new PerformanceCounter(perfCategory, counterName, instanceName, true);
                        performanceCounterValue = pCounter.NextValue();
                    }
                }
                //Even if our pre-computation for perf-counters worked, this is just safety net setting. So no harm in keeping that
                perfCountersInstanceCache[instanceKey] = pCounter;
                   
                perfCounterList.Add(String.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", counterName, StringConstants.Separator,
                                                  performanceCounterValue));
            }
            catch (InvalidOperationException ex)
            {
                Log.TraceErr("ExtractCounters() ==> Exception : {0}", ex.ToString());
                Log.TraceErr("ExtractCounters() ==> Removing the performance counter cache for key ({0})", instanceKey);
                perfCountersInstanceCache.Remove(instanceKey);
            }
        }


        /// <summary>
        /// Output is "vCPU:n;Total Physical Memory:bytes;DiskSize:bytes;". Memory is reported as 0
        /// if GlobalMemoryStatusEx fails.
        /// </summary>
        [ManagementTask]
        public static int GetMachineHardwareData(out String returnCounters)
        {
            Log.TraceEntryExit(" GetMachineHardwareData() is called...");
            UInt64 totalPhysicalMem = 0;
            int ret = 0;
            returnCounters = String.Empty;
            try
            {
                MEMORYSTATUSEX memStatex = new MEMORYSTATUSEX();
                if (NativeMethods.GlobalMemoryStatusEx(memStatex))
                {
                    totalPhysicalMem = memStatex.ullTotalPhys;
                }

                Int32 vCpus = Environment.ProcessorCount;
                returnCounters = String.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}{10}{11}", StringConstants.vCPU, StringConstants.Separator,
                    vCpus, StringConstants.Delimiter,
                    StringConstants.TotalPhysicalMemory, StringConstants.Separator,
                    totalPhysicalMem, StringConstants.Delimiter,
                    StringConstants.DiskSize, StringConstants.Separator, DiskSize, StringConstants.Delimiter);
            }
            catch (Exception ex)
            {
                ret = -1;
                Log.TraceErr("Exception in GetMachineHardwareData(). Exception : {0}", ex);
            }

            Log.TraceEntryExit(" GetMachineHardwareData() is returning...");
            return ret;
        }

        /// <summary>
        /// Finds the first event of the given source and id written at or after timeWritten whose
        /// first data value matches userName, ignoring case. It then appends Logon Duration from
        /// the profile counter. Returns -1 when no event matches or the log is missing, and -2 when
        /// the counter read fails.
        /// </summary>
        [ManagementTask]
        public static int GetProfileStatistics(string logFile, string sourceName, string eventCode, string timeWritten,
            string userName, string profileName, out String returnCounters)
        {
            Log.TraceEntryExit(" GetProfileStatistics() is called...");
            int ret = 0;
            EventLogPropertySelector logPropertySelector = null;
            EventLogReader reader = null;

            returnCounters = String.Empty;
            // eventCode must be numeric. It is reparsed so that only digits reach the query.
            string eventId = Convert.ToUInt32(eventCode, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            // The log name is placed in XML attributes, so it is escaped. The XPath values go
            // through ToXPathLiteral.
            string logPath = SecurityElement.Escape(logFile);
            String xPathQuery = @"<QueryList>" +
                @"  <Query Id=""0"" Path= """ + logPath + @""">" +
                @"    <Select Path=""" + logPath + @""" >" +
                   @"        *[System[Provider[@Name= " + ToXPathLiteral(sourceName) + @"] and " +
                   @"         (EventID= " + eventId + @") and TimeCreated[@SystemTime&gt;=" + ToXPathLiteral(timeWritten) + @"]]]" +
                @"    </Select>" +
                @"  </Query>" +
                @"</QueryList>";

            try
            {
                EventLogQuery logQuery = new EventLogQuery
                    (logFile, PathType.LogName, xPathQuery);

                Log.TraceMsg(@"Querying the Application channel event log for all events...");
                try
                {
                    reader = new EventLogReader(logQuery);
                    ret = 0;
                }
                catch (EventLogNotFoundException ex)
                {
                    Log.TraceErr("Failed to query the log!. Exception : {0}", ex);
                    ret = -1;
                }

                EventRecord eventdetail;
                if (ret != -1)
                {
                    //1. Retrieve the username and profile path based on ProfileName
                    logPropertySelector =
                        new EventLogPropertySelector(new[]
                        { 
                            "Event/EventData/Data"
                        });

                    eventdetail = reader.ReadEvent();
                    while (eventdetail != null)
                    {
                        try
                        {
                            // Any event whose payload is not a string array, or has too few
                            // entries, falls into the catch and is skipped.
                            string[] values = ((EventLogRecord)eventdetail).GetPropertyValues(logPropertySelector)[0] as string[];

                            if (
                                values.Length >= 2 &&
                                String.Compare(userName, values[0].Trim(), StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                returnCounters = String.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{3}{4}{5}{6}{7}", StringConstants.UserName, StringConstants.Separator,
                                                values[0], StringConstants.Delimiter, StringConstants.ProfilePath, StringConstants.Separator
                                                , values[1], StringConstants.Delimiter);
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.TraceErr(" GetProfileStatistics() Couldn't retrieve event!");
                            Log.TraceErr(" GetProfileStatistics() Exception: Event {0} may not have an XML representation \n\n",
                                         ex);
                        }
                        eventdetail = reader.ReadEvent();
                    }

                    if (!String.IsNullOrEmpty(returnCounters))
                    {
                        string returnCountersQueryTimes = String.Empty;
                        if (
                            GetPerformanceCounters(StringConstants.ObrotroProfileManagement, StringConstants.LogonDuration, profileName,
                                                   out returnCountersQueryTimes) == 0)
                        {
                            String logonDuration =
                                returnCountersQueryTimes.Split(new[] {StringConstants.Delimiter},
                                                               StringSplitOptions.RemoveEmptyEntries)[0].Substring(
                                                                   StringConstants.LogonDuration.Length + 1);

                            if (!String.IsNullOrEmpty(logonDuration))
                            {
                                returnCounters = String.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{3}{4}", returnCounters, StringConstants.LogonDuration,
                                                               StringConstants.Separator, logonDuration, StringConstants.Delimiter);
                            }
                        }
                        else
                        {
                            returnCounters = String.Empty;
                            ret = -2;
                        }
                    }
                    else
                    {
                        ret = -1;
                    }
                }
            }
            finally
            {
                if (reader != null)
                    reader.Dispose();

                if (logPropertySelector != null)
                    logPropertySelector.Dispose();
            }

            Log.TraceEntryExit(" GetProfileStatistics() is returning...");
            return ret;
        }

        private static readonly Dictionary<string, PerformanceCounter> perfCountersInstanceCache =
                            new Dictionary<string, PerformanceCounter>();

        /// <summary>
        /// Wraps a value in whichever quote it does not contain, then XML-escapes it, because the
        /// query is embedded in XML. For example, O'Neil becomes
        /// &amp;quot;O&amp;apos;Neil&amp;quot;.
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            value = value ?? String.Empty;
            bool hasApostrophe = value.IndexOf('\'') >= 0;
            if (hasApostrophe && value.IndexOf('"') >= 0)
            {
                throw new ArgumentException("Value cannot contain both quote characters.", "value");
            }
            string literal = hasApostrophe ? "\"" + value + "\"" : "'" + value + "'";
            return SecurityElement.Escape(literal);
        }

    }
}
