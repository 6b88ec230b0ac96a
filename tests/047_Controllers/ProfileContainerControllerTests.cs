/*
 * Exercises ProfileContainerController: it starts the worker with monitoring on, calls the volume
 * and logon entry points with monitoring off, and scans a temporary folder tree for large files.
 * Settings builds the service settings for each test, setting the monitor switch and a large-file
 * scan minimum of "1". The logger locks its list because the started worker logs from another
 * thread while the test reads it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Common.Libraries;
using Profile.Container.Controllers;
using Xunit;

namespace Tests.Controllers047
{
    public class ProfileContainerControllerTests
    {
        private sealed class ListLogger : ILogger
        {
            public readonly List<string> Exceptions = new List<string>();
            public void AddException(string codePath, string message) { lock (Exceptions) Exceptions.Add(message); }
            public void AddEvent(string codePath, string message) { }
            public void AddWarning(string codePath, string message) { }
            public void InitLog() { }
        }

        private static AgentServiceSettings Settings(ILogger logger, bool monitorEnabled)
        {
            var settings = new AgentServiceSettings(logger);
            settings.AgentServiceActions.UserProfileContainerMonitorEnabled = monitorEnabled;
            settings.SystemMonitoring.ProcessFromRawValues(new List<VUEMSystemMonitoringSetting>
            {
                new VUEMSystemMonitoringSetting { Name = VUEMSystemMonitoringSetting.LargeFileScanSizeMinimum, Value = "1" }
            });
            return settings;
        }

        [Fact]
        public void StartedWorkerRefreshesAtOnceAndLogsAFailedSessionEnumeration()
        {
            var logger = new ListLogger();
            var worker = new ProfileContainerController(logger, Settings(logger, true));
            worker.Start();
            try
            {
                // No wtsapi32 here: the refresh fails, and the worker logs it instead of throwing.
                for (var i = 0; i < 100 && !logger.Exceptions.Any(); i++) Thread.Sleep(100);
                // The polling above waits up to ten seconds. Taking the same lock as AddException
                // keeps the worker from adding a message while Contains enumerates the list.
                lock (logger.Exceptions)
                    Assert.Contains(logger.Exceptions, m => m.StartsWith("RefreshAllUserProfiles Exception"));
            }
            finally { worker.Stop(); }
            // Stop runs in finally so the worker ends even when the assertion fails, and Stopped
            // must be true afterwards.
            Assert.True(worker.Stopped);
        }

        [Fact]
        public void MonitoringOffRefusesTheVolumeUpdateWithoutEnumeratingSessions()
        {
            var logger = new ListLogger();
            var worker = new ProfileContainerController(logger, Settings(logger, false));
            // With monitoring off, the update returns false and the logon call logs nothing, so
            // neither reached the session enumeration that fails here.
            Assert.False(worker.UpdateUserProfileContainerDat("S-1-5-21-1", "{0}"));
            worker.NewLogonSession(1, "user");
            Assert.Empty(logger.Exceptions);
        }

        [Fact]
        public void LargeFileScanKeepsBigFilesAndFoldersAndCountsTheRestAsSmall()
        {
            var root = Path.Combine(Path.GetTempPath(), "t047_" + Guid.NewGuid().ToString("N"));
            const long mb = 1024 * 1024;
            try
            {
                Directory.CreateDirectory(Path.Combine(root, "small"));
                Directory.CreateDirectory(Path.Combine(root, "bigsub"));
                // SetLength gives the files their size without writing any data.
                using (var f = File.Create(Path.Combine(root, "big.bin"))) f.SetLength(2 * mb);
                using (var f = File.Create(Path.Combine(root, "bigsub", "inner.bin"))) f.SetLength(mb + mb / 2);
                File.WriteAllText(Path.Combine(root, "note.txt"), "0123456789");
                File.WriteAllText(Path.Combine(root, "small", "a.txt"), "0123456789");

                var logger = new ListLogger();
                var worker = new ProfileContainerController(logger, Settings(logger, true));
                var node = new LargeFileScanNode(root, new List<LargeFileScanNode>(), 0, 1, 0);
                // The root node is passed by reference, and the scan fills in its length and
                // children.
                var total = worker.ScanLargeFolderFile(root, ref node);

                // 2,097,152 + 1,572,864 + two 10-byte text files = 3,670,036 bytes, so small files
                // still count toward the total.
                Assert.Equal((ulong)(2 * mb + mb + mb / 2 + 20), total);
                Assert.Equal(total, node.length);
                // There are three children: big.bin, the bigsub folder, and one SmallFiles entry
                // that groups everything below the minimum.
                Assert.Equal(3, node.children.Count);
                Assert.Equal((ulong)(2 * mb), node.children.Single(n => n.name == "big.bin").length);
                // The single child with type 1 is the folder. Its name ends with bigsub, while
                // file children are matched by bare file name.
                var sub = node.children.Single(n => n.type == 1);
                Assert.EndsWith("bigsub", sub.name);
                Assert.Equal((ulong)(mb + mb / 2), sub.length);
                // note.txt and the folder "small" fall under the 1 MB minimum.
                Assert.Equal(2, node.children.Single(n => n.name == "SmallFiles").smallFileFolderCnt);
            }
            finally { Directory.Delete(root, true); }
        }
    }
}
