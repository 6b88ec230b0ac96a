/*
 * Checks how WinNT object paths become backslash account names, first with a domain and then with
 * a machine under a workgroup, and that a two-segment local path also yields a SID.
 */
using System;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using Xunit;

namespace Tests.DravenorUtilitiesMicrosoftWindow092
{
    public class DirectoryServicesHelperTests
    {
        [Fact]
        public void WinNtPathGivesDomainBackslashAccount()
        {
            Assert.Equal(@"CORP\jdoe", DirectoryServicesHelper.GetSamAccountNamefromObjPath("WinNT://CORP/jdoe"));
            // a local account is named after the machine, not the workgroup before it
            Assert.Equal(Environment.MachineName + @"\Administrators",
                DirectoryServicesHelper.GetSamAccountNamefromObjPath("WinNT://WORKGROUP/" + Environment.MachineName + "/Administrators"));
        }

        [Fact]
        public void TwoSegmentWinNtPathOfLocalAccountIsParsed()
        {
            // Only machine and account follow the scheme here, with no workgroup before them as in
            // the test above.
            string path = "WinNT://" + Environment.MachineName + "/Administrator";
            Assert.Equal(Environment.MachineName + @"\Administrator", DirectoryServicesHelper.GetSamAccountNamefromObjPath(path));
            Assert.NotNull(DirectoryServicesHelper.GetSidfromObjPath(path));
        }
    }
}
