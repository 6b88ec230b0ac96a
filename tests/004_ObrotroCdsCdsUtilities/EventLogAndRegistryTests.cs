/*
 * Tests for the event log manager and registry wrapper. One test writes a real event through
 * Mono's event log, with MONO_EVENTLOG_TYPE pointing it at a temp folder, and reads the entry back
 * from the file. Another records logged ids through RecordingEventLog and controls group
 * throttling with Throttle. The last round-trips an HKCU value through Win32Registry.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Obrotro.Cds.CdsUtilities;
using Obrotro.Cds.CdsUtilities.EventLogManagement;
using Xunit;

namespace Tests.ObrotroCdsCdsUtilities
{
    public class EventLogAndRegistryTests
    {
        /// <summary>
        /// The ids are passed as enum values, and the logged ids are their numbers.
        /// </summary>
        enum EventIds { Failed = 0x2001, Started = 0x2002 }

        class RecordingEventLog : INtEventLog
        {
            public readonly System.Collections.Generic.List<long> Ids = new System.Collections.Generic.List<long>();
            public void LogEvent(EventLogEntryType type, long id, params object[] args) { Ids.Add(id); }
        }

        class Throttle : IThrottlingBehaviour
        {
            /// <summary>
            /// Allow decides whether the event is logged; SeenGroup keeps the group id that the
            /// manager passed in.
            /// </summary>
            public bool Allow;
            public string SeenGroup;
            public bool ShouldLogDetectedEvent(IEventLogManager manager, string eventGroupId, EventDetails detectedEvent)
            {
                SeenGroup = eventGroupId;
                return Allow;
            }
        }

        [Fact]
        public void DetectedEventIsWrittenToTheEventLogWithItsSeverityBits()
        {
            var dir = Path.Combine(Path.GetTempPath(), "t004-eventlog-" + Guid.NewGuid().ToString("N"));
            // The "local:" form makes Mono keep event log entries as files under the given folder;
            // the finally block clears it again for other code.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + dir);
            try
            {
                IEventLogManager manager = new EventLogManager("T004 Agent Service");
                manager.DetectedError("T004 Agent Service", EventIds.Failed, "Install", "disk full");
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
            }

            var text = File.ReadAllText(Directory.GetFiles(dir, "*.log", SearchOption.AllDirectories).Single());
            // A detected error is logged with both top bits set: 0xC0000000 combined with 0x2001
            // gives 0xC0002001.
            Assert.Contains("InstanceID: " + 0xC0002001L, text);
            Assert.Contains("disk full", text);
        }

        [Fact]
        public void GroupThrottlingDecidesAndDynamicGroupsAreCreatedOnDemand()
        {
            var eventLog = new RecordingEventLog();
            var throttle = new Throttle();
            var manager = new EventLogManager(eventLog);
            manager.AddEventGroup("quiet", throttle);
            // The first warning is blocked because Allow is false. The allowed one adds 0x2002,
            // and the info for a group that was never added is still written as 0x2001.
            manager.DetectedWarning("quiet", EventIds.Failed);
            throttle.Allow = true;
            manager.DetectedWarning("quiet", EventIds.Started);
            manager.DetectedInfo("ungrouped", EventIds.Failed);
            Assert.Equal(new[] { 0x2002L, 0x2001L }, eventLog.Ids);

            int created = 0;
            var dynamicThrottle = new Throttle();
            // The factory runs once for id "7", and the group is kept as "session\7" and reused by
            // the second call. dynamicThrottle.Allow stays false, so both errors are blocked and
            // the count stays at the two earlier entries.
            manager.AddDynamicEventGroup("session", (m, id) => { created++; return new EventLogGroup("session", new IThrottlingBehaviour[] { dynamicThrottle }); });
            manager.DetectedError("session", "7", EventIds.Failed);
            manager.DetectedError("session", "7", EventIds.Failed);
            Assert.Equal(1, created);
            Assert.Equal(@"session\7", dynamicThrottle.SeenGroup);
            Assert.True(manager.HasEventGroup(@"session\7"));
            Assert.Equal(2, eventLog.Ids.Count);
        }

        [Fact]
        public void RegistryValuesRoundTripByPathAndMissingSubkeysOpenAsNull()
        {
            IRegistry registry = new Win32Registry();
            var path = @"HKEY_CURRENT_USER\Software\T004_" + Guid.NewGuid().ToString("N");
            // The path includes the hive name and the value is written as a DWORD.
            registry.SetValue(path, "LogToFile", 1, Microsoft.Win32.RegistryValueKind.DWord);
            Assert.Equal(1, registry.GetValue(path, "LogToFile", 0));
            // A missing value gives the supplied default, 0.
            Assert.Equal(0, registry.GetValue(path, "Missing", 0));
            // The subkey path is relative to CurrentUser; a subkey that does not exist opens as
            // null.
            Assert.Null(registry.CurrentUser.OpenSubkey(path.Substring("HKEY_CURRENT_USER\\".Length) + @"\Missing"));
            // Cleanup runs only when every assert passes; a failure leaves the key behind.
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(path.Substring("HKEY_CURRENT_USER\\".Length));
        }
    }
}
