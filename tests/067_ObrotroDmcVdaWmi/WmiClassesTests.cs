/*
 * Checks how the WMI classes turn session data into published instances. The private
 * GetTaskEnumerator of each class is called by reflection on a one-session dictionary. Published
 * values are checked as converted by WmiMarshal into types WMI carries. Also checks the
 * thread-safe dictionary's behaviour after a failed read and the name:value string returned for
 * performance counters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Obrotro.Dmc.Vda.Com;
using Obrotro.Dmc.Vda.Wmi.Classes;
using Obrotro.Dmc.Vda.Wmi.Provider;
using Xunit;

namespace Tests.ObrotroDmcVdaWmi
{
    public class WmiClassesTests
    {
        // The classes' enumerators get their data from the session COM object, which needs Windows;
        // the mapping from that data to the instances they publish is run here directly.
        private static List<object> Map<T>(Type wmiClass, string sessionId, T[] data)
        {
            // A renamed or no longer static method gives null here, and the test then fails at
            // Invoke.
            var method = wmiClass.GetMethod("GetTaskEnumerator", BindingFlags.NonPublic | BindingFlags.Static);
            var sessions = new Dictionary<string, T[]> { { sessionId, data } };
            // ToList runs the enumerator to the end, so every instance is built and checked here.
            return ((IEnumerable)method.Invoke(null, new object[] { sessions })).Cast<object>().ToList();
        }

        [Fact]
        public void Application_PublishesOneInstancePerWindow()
        {
            var apps = Map(typeof(Obrotro_Application), "2", new[]
            {
                new ApplicationData { windowHandle = new IntPtr(0x1A2B), title = "Notepad", status = true, type = (ApplicationType)1 }
            });

            var app = Assert.IsType<Obrotro_Application>(Assert.Single(apps));
            // The window handle 0x1A2B becomes the ulong ApplicationId, and the session key "2"
            // becomes SessionId.
            Assert.Equal(0x1A2BUL, app.ApplicationId);
            Assert.Equal("2", app.SessionId);
            Assert.Equal("Notepad", app.TaskName);
            Assert.True(app.Status);
            Assert.Equal(((ApplicationType)1).ToString(), app.ApplicationType);

            // A session whose data is missing gives no item.
            Assert.Empty(Map<ApplicationData>(typeof(Obrotro_Application), "3", null));
        }

        [Fact]
        public void Process_PublishesSessionAndSamplerFigures()
        {
            var processes = Map(typeof(Obrotro_Process), "4", new[]
            {
                new ProcessData { ProcessId = int.MaxValue, SessionId = 4, ProcessName = "app.exe", UserName = "alice" },
                new ProcessData { ProcessId = int.MaxValue - 1, SessionId = 0, ProcessName = "svc.exe", UserName = "SYSTEM" }
            }).Cast<Obrotro_Process>().ToList();

            // A ProcessId of int.MaxValue comes through unchanged as a uint.
            Assert.Equal((uint)int.MaxValue, processes[0].ProcessId);
            // The second record has the same key "4" but is published with a null SessionId, so
            // the value comes from each record's own SessionId, not from the key.
            Assert.Equal("4", processes[0].SessionId);
            Assert.Equal("app.exe", processes[0].ProcessName);
            Assert.Equal("alice", processes[0].UserName);
            // No sample of these ids yet: the figures stay 0.
            Assert.Equal(0, processes[0].MemoryPrivateInKB);
            Assert.Equal(0, processes[0].CpuUsagePercent);
            // Session 0 is published without a session id.
            Assert.Null(processes[1].SessionId);
            Assert.Empty(Map<ProcessData>(typeof(Obrotro_Process), "5", null));
        }

        [Fact]
        public void PublishedValues_AreConvertedToTypesWmiCarries()
        {
            object id = 0x1A2BUL, pid = uint.MaxValue, missing = null, ids = new[] { 1UL, 2UL };
            WmiMarshal.PrepareManagedObjectForWMI(ref id);
            WmiMarshal.PrepareManagedObjectForWMI(ref pid);
            WmiMarshal.PrepareManagedObjectForWMI(ref missing);
            WmiMarshal.PrepareManagedObjectForWMI(ref ids);

            // The ulong becomes its decimal text: 0x1A2B = 1*4096 + 10*256 + 2*16 + 11 = 6699.
            Assert.Equal("6699", id);
            // uint.MaxValue becomes the int -1, the same 32 bits read as signed.
            Assert.Equal(-1, pid);
            // null becomes DBNull.Value, and a ulong array becomes an array of decimal strings.
            Assert.Equal(DBNull.Value, missing);
            Assert.Equal(new[] { "1", "2" }, ids);
        }

        [Fact]
        public void ReadingAMissingKey_DoesNotBlockLaterWriters()
        {
            var table = new ThreadSafeDictionaryCustom<Guid, WmiClassesTests>();
            // The indexer throws KeyNotFoundException for a missing key rather than returning a
            // default.
            Assert.Throws<KeyNotFoundException>(() => table[Guid.NewGuid()]);

            // The write runs on another thread and the wait is bounded, so a failed read that left
            // the table held shows up as a false result rather than a hung test.
            var write = System.Threading.Tasks.Task.Run(() => table[Guid.NewGuid()] = this);
            Assert.True(write.Wait(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void PerformanceCounters_AreReturnedAsNameValuePairs()
        {
            string counters;
            // A 0 return means success. The output holds "name:value" pairs joined by ';' in the
            // order the names were asked for, and reading it needs the Processor counters on the
            // machine running the test.
            Assert.Equal(0, Obrotro_WinRMPerfCounters.GetPerformanceCounters("Processor", "% Processor Time;% Idle Time", "_Total", out counters));
            var pairs = counters.Split(';');
            Assert.Equal(2, pairs.Length);
            Assert.StartsWith("% Processor Time:", pairs[0]);
            Assert.StartsWith("% Idle Time:", pairs[1]);
        }
    }
}
