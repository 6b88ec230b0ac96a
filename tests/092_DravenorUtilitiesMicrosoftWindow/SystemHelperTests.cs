/*
 * Runs the helper's network and imaging queries against the real host. It checks which interface
 * carries a connection to an endpoint, whether the main IP and MAC addresses belong to one
 * adapter, and how a shared PVS image is detected from a Personality.ini file under the folder
 * named by the SystemDrive environment variable.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using Xunit;

namespace Tests.DravenorUtilitiesMicrosoftWindow092
{
    public class SystemHelperTests
    {
        [Fact]
        public void ConnectingInterfaceIsTheOneHoldingTheRouteAddress()
        {
            // For localhost, the reported local address must be a loopback address. Looking the
            // interface up by its returned id must give that same address back, and an unknown id
            // gives an empty string rather than null.
            dynamic information = SystemHelper.GetConnectingInterface("localhost", 443);

            Assert.NotNull(information);
            string localAddress = information.LocalAddress;
            Assert.True(IPAddress.IsLoopback(IPAddress.Parse(localAddress)));
            string interfaceId = information.FriendlyInterfaceGuid;
            Assert.Equal(localAddress, SystemHelper.GetNetworkInterfaceByInterfaceId(interfaceId));
            Assert.Equal(string.Empty, SystemHelper.GetNetworkInterfaceByInterfaceId("no-such-interface"));
        }

        [Fact]
        public void IpAndMacAddressComeFromTheSameMainInterface()
        {
            IPAddress ip = SystemHelper.GetIpAddress();
            if (ip == null) return; // no interface up besides loopback

            Assert.False(IPAddress.IsLoopback(ip));
            // Single fails if no interface holds the returned address, and also if more than one
            // does, so the address must belong to exactly one adapter.
            NetworkInterface owner = NetworkInterface.GetAllNetworkInterfaces()
                .Single(nic => nic.GetIPProperties().UnicastAddresses.Any(a => a.Address.Equals(ip)));
            Assert.Equal(owner.GetPhysicalAddress(), SystemHelper.GetMacAddress());
        }

        [Fact]
        public void SharedPvsImageIsReadFromThePersonalityFile()
        {
            string drive = Path.Combine(Path.GetTempPath(), "t092_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(drive);
            string previous = Environment.GetEnvironmentVariable("SystemDrive");
            // Pointing SystemDrive at a fresh temporary folder lets the test decide whether the
            // personality file exists. The finally block restores the old value and deletes the
            // folder even when an assertion fails.
            Environment.SetEnvironmentVariable("SystemDrive", drive);
            try
            {
                // Neither a missing file nor disk mode P counts as a shared image; disk mode S
                // does.
                Assert.False(SystemHelper.RunningInaSharedPVSImage);
                File.WriteAllLines(drive + @"\Personality.ini", new[] { "[StringData]", "_DiskMode=P" });
                Assert.False(SystemHelper.RunningInaSharedPVSImage);
                File.WriteAllLines(drive + @"\Personality.ini", new[] { "[StringData]", "_DiskMode=S" });
                Assert.True(SystemHelper.RunningInaSharedPVSImage);
            }
            finally
            {
                Environment.SetEnvironmentVariable("SystemDrive", previous);
                Directory.Delete(drive, true);
            }
        }
    }
}
