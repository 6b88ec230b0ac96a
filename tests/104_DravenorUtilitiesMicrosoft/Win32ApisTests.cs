/*
 * Exercises the process, platform and network-drive helpers against the running system. The
 * process list must contain this test process with its session, working set and name. A child
 * process gets the priority that the "low" setting maps to; after the child exits, setting the
 * priority fails and reading it gives Normal. UNC parsing, the SMB probe, drive labels under
 * MountPoints2 and remembered drives under the user's Network key are also checked, with each
 * registry key removed in finally.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Dravenor.Utilities.Microsoft.ProcessMgmt;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt;
using Microsoft.Win32;
using Xunit;

namespace Tests.DravenorUtilitiesMicrosoft104
{
    public class Win32ApisTests
    {
        [Fact]
        public void RunningProcessesHoldThisProcessWithItsSessionAndMemory()
        {
            using (var self = Process.GetCurrentProcess())
            {
                ProcessInfo info = new ProcessManager(null).GetRunningProcesses().Single(p => p.ProcessId == self.Id);

                Assert.Equal(self.SessionId, info.SessionId);
                Assert.True(info.WorkingSet > 0);
                Assert.False(string.IsNullOrEmpty(info.ProcessName));
            }
        }

        [Fact]
        public void ConfiguredCpuPriorityIsAppliedAndReadBack()
        {
            // This needs a sleep executable on the PATH. The child gives a live pid whose priority
            // can change without touching the test process.
            using (var child = Process.Start(new ProcessStartInfo("sleep", "30") { UseShellExecute = false }))
            {
                try
                {
                    PriorityClass low = ProcessUtilities.CpuPriorityValue["low"];
                    Assert.True(ProcessUtilities.SetProcessPriority((uint)child.Id, low));
                    Assert.Equal(PriorityClass.Idle, ProcessUtilities.GetProcessPriority((uint)child.Id));
                }
                finally
                {
                    child.Kill();
                    child.WaitForExit();
                }
                // Once the child has exited, its pid no longer resolves, so setting the priority
                // fails and reading it yields Normal.
                Assert.False(ProcessUtilities.SetProcessPriority((uint)child.Id, PriorityClass.High));
                Assert.Equal(PriorityClass.Normal, ProcessUtilities.GetProcessPriority((uint)child.Id));
            }
            Assert.Equal(Environment.Is64BitOperatingSystem ? GetSysInfos.Platform.W64 : GetSysInfos.Platform.W32, GetSysInfos.GetPlatform());
        }

        [Fact]
        public void SmbProbeNeedsAUncServerThatAnswers()
        {
            Assert.Equal("fileserver", NetworkDriveUtils.GetServerNameFromUNCPath(@"\\fileserver\share\dir"));
            Assert.Equal(string.Empty, NetworkDriveUtils.GetServerNameFromUNCPath(@"C:\share"));
            // A non-UNC path yields no server name, and the probe reports false for it.
            Assert.False(NetworkDriveUtils.IsSMBAvailable(@"C:\share", 500));
            Assert.False(NetworkDriveUtils.IsSMBAvailable(@"\\localhost\share", 2000));
        }

        [Fact]
        public void DriveLabelAndRememberedDrivesLiveInTheUserRegistry()
        {
            string share = @"\\t104srv\share" + Guid.NewGuid().ToString("N");
            // The key is named after the share with each backslash turned into #, so
            // \\t104srv\shareX becomes ##t104srv#shareX. The label is set with a trailing
            // backslash that the key name lacks.
            string mountPoint = @"Software\Microsoft\Windows\CurrentVersion\Explorer\MountPoints2\" + share.Replace('\\', '#');
            try
            {
                Assert.True(NetworkDriveUtils.SetNetworkDriveLabel(share + @"\", "Team files"));
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(mountPoint))
                    Assert.Equal("Team files", key.GetValue("_LabelFromReg"));

                Registry.CurrentUser.CreateSubKey(@"Network\q").Dispose();
                // A subkey named q under Network is reported as the drive letter Q: with a colon.
                Assert.Contains("Q:", NetworkResourcesUtils.GetRememberedNetworkDrivesLetters());
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(mountPoint, false);
                Registry.CurrentUser.DeleteSubKeyTree(@"Network\q", false);
            }
        }
    }
}
