/*
 * Writes autologon values through AutologonHelper into the real Winlogon key under HKLM and reads
 * them back. Afterwards it restores each of the six values it touches. The Registry collection
 * stops xUnit from running this test in parallel with others in that collection.
 */
using System.Linq;
using Dravenor.Vuem.Common.Libraries;
using Microsoft.Win32;
using Xunit;

namespace Tests.DravenorVuemCommonLibraries
{
    [Collection("Registry")]
    public class AutologonWinlogonTests
    {
        private static readonly string[] Names = { "AutoAdminLogon", "DefaultUserName", "DefaultPassword", "ForceAutoLogon", "IgnoreShiftOverride", "AutoLogonCount" };

        /// <summary>
        /// CreateSubKey opens the key and creates it if absent, so a read never meets a missing
        /// key.
        /// </summary>
        private static object Read(string name)
        {
            using (var k = Registry.LocalMachine.CreateSubKey(RegistryLocations.LogonRegistryPath))
                return k.GetValue(name);
        }

        [Fact]
        public void Autologon_SetAsTheHostCalls_WritesEachValueUnderItsWinlogonName()
        {
            // Snapshot taken before any write. A null entry means the value did not exist.
            var before = Names.Select(Read).ToArray();
            try
            {
                // 014's start constructs one helper; UsvAndAutologonController then calls
                // Set(user, password, domain, ForceAutoLogon, IgnoreShiftOverride).
                new AutologonHelper();
                AutologonHelper.Set("kiosk", "secret", "CORP", "1", "0");
                Assert.Equal("1", Read("AutoAdminLogon"));
                // Domain and user are joined with a backslash in DefaultUserName.
                Assert.Equal(@"CORP\kiosk", Read("DefaultUserName"));
                Assert.Equal("secret", Read("DefaultPassword"));
                Assert.Equal("1", Read("ForceAutoLogon"));
                Assert.Equal("0", Read("IgnoreShiftOverride"));

                // Removal is expected to blank the three credential values and to set
                // ForceAutoLogon to 0.
                AutologonHelper.RemoveIfWasSetBefore();
                Assert.Equal(string.Empty, Read("AutoAdminLogon"));
                Assert.Equal(string.Empty, Read("DefaultUserName"));
                Assert.Equal(string.Empty, Read("DefaultPassword"));
                Assert.Equal("0", Read("ForceAutoLogon"));
            }
            finally
            {
                // Values that were absent are deleted, and the rest are written back from the
                // snapshot.
                using (var k = Registry.LocalMachine.CreateSubKey(RegistryLocations.LogonRegistryPath))
                    for (var i = 0; i < Names.Length; i++)
                        if (before[i] == null) k.DeleteValue(Names[i], false); else k.SetValue(Names[i], before[i]);
            }
        }
    }
}
