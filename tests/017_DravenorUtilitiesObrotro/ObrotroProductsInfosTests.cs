/*
 * Tests registry lookups of product and session information by writing string values under
 * HKEY_LOCAL_MACHINE. Keys are removed before and after each test. Set creates a key when absent
 * and writes one value. Clean deletes whole key trees, and the false argument to DeleteSubKeyTree
 * means an absent key raises no error. Session values come from a key whose name ends in the
 * session id.
 */
using Dravenor.Utilities.Obrotro;
using Microsoft.Win32;
using Xunit;

namespace Tests._017_DravenorUtilitiesObrotro
{
    public class ObrotroProductsInfosTests
    {
        /// <summary>
        /// The session key's name ends with this id, so lookups by SessionId read exactly that key.
        /// </summary>
        private const int SessionId = 917017;
        private const string SessionKey = @"SYSTEM\CurrentControlSet\Control\Obrotro\Thinwire-917017";
        private const string AgentKey = @"Software\Obrotro\DesktopAgent";
        private const string VdaKey = @"SOFTWARE\Wow6432Node\Obrotro\VirtualDesktopAgent";

        private static void Set(string key, string name, string value)
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
            {
                k.SetValue(name, value, RegistryValueKind.String);
            }
        }

        private static void Clean(params string[] keys)
        {
            foreach (var key in keys)
            {
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }
        }

        [Fact]
        public void SessionInfo_IsReadFromThatSessionsKey_AndEmptyWithoutIt()
        {
            Clean(SessionKey);
            try
            {
                // With no session key the lookup gives an empty string; a value never set, such as
                // the address, also reads as empty.
                Assert.Equal(string.Empty, ObrotroProductsInfos.XdClientName(SessionId));
                Set(SessionKey, "ClientName", "CLIENT-17");
                Set(SessionKey, "InitialProgram", "notepad.exe");
                Assert.Equal("CLIENT-17", ObrotroProductsInfos.XdClientName(SessionId));
                Assert.Equal("notepad.exe", ObrotroProductsInfos.XdInitialProgram(SessionId));
                Assert.Equal(string.Empty, ObrotroProductsInfos.XdClientAddress(SessionId));
            }
            finally
            {
                Clean(SessionKey);
            }
        }

        [Fact]
        public void ClientOs_NonNumericClientId_GivesDefault()
        {
            Clean(SessionKey);
            try
            {
                Set(SessionKey, "ClientId", "abc");
                // A ClientId that is not a number gives the enum's zero value.
                Assert.Equal(0, (int)ObrotroProductsInfos.GetXdUserClientOs(SessionId));
            }
            finally
            {
                Clean(SessionKey);
            }
        }

        [Fact]
        public void XaVersion_FallsBackToXAVersion_AndIsTranslated()
        {
            Clean(AgentKey);
            try
            {
                Assert.Equal(string.Empty, ObrotroProductsInfos.GetXaVer());
                Set(AgentKey, "DisplayVersion", string.Empty);
                Set(AgentKey, "XAVersion", "7.6");
                // An empty DisplayVersion falls back to XAVersion "7.6", shown as "MF 7.6". Once
                // DisplayVersion is "7.6.1000", the test expects "MF 7.6 FR1".
                Assert.Equal("MF 7.6", ObrotroProductsInfos.GetXaVer());
                Set(AgentKey, "DisplayVersion", "7.6.1000");
                Assert.Equal("MF 7.6 FR1", ObrotroProductsInfos.GetXaVer());
            }
            finally
            {
                Clean(AgentKey);
            }
        }

        [Fact]
        public void CatalogName_IsNullWhenAbsent_AndFallsBackToWow64Key()
        {
            Clean(AgentKey, VdaKey);
            try
            {
                Assert.Null(ObrotroProductsInfos.GetDesktopCatalogName());
                Set(VdaKey, "MachineCatalogName", "Catalog-B");
                // With only the Wow6432Node key set, its name is used; once the agent key also has
                // one, the agent key wins.
                Assert.Equal("Catalog-B", ObrotroProductsInfos.GetDesktopCatalogName());
                Set(AgentKey, "MachineCatalogName", "Catalog-A");
                Assert.Equal("Catalog-A", ObrotroProductsInfos.GetDesktopCatalogName());
            }
            finally
            {
                Clean(AgentKey, VdaKey);
            }
        }
    }
}
