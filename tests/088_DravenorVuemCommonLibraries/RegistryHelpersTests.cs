/*
 * Checks that the FSO-mode and autologon helpers undo only the registry values they wrote
 * themselves. Each test constructs a helper instance and calls the static remove once before
 * planting a value, so the result does not depend on earlier state. The planted value stands in
 * for one written by another party, and remove must leave it alone until the helper's own Set has
 * run. The tests share the machine registry, so the class sits in the Registry collection, and
 * xUnit runs the tests of one collection one after another.
 */
using Dravenor.Vuem.Common.Libraries;
using Microsoft.Win32;
using Xunit;

namespace Tests.DravenorVuemCommonLibraries
{
    // The kiosk jobs of the agent host (014): FSO mode and autologon, on Mono's file registry.
    [Collection("Registry")]
    public class RegistryHelpersTests
    {
        private const string FsoKey = @"SYSTEM\CurrentControlSet\Services\WfLeDrv\";

        /// <summary>
        /// Returns null through the null-conditional call when the key is missing, instead of
        /// throwing.
        /// </summary>
        private static object Read(string key, string name)
        {
            using (var k = Registry.LocalMachine.OpenSubKey(key))
                return k?.GetValue(name);
        }

        [Fact]
        public void FsoMode_RemoveOnlyUndoesWhatSetWrote()
        {
            // The static helpers need one instance first to name their flag.
            new FsoModeHelper();
            // Creates the key so that the later OpenSubKey for writing returns a key rather than
            // null.
            Registry.LocalMachine.CreateSubKey(FsoKey).Dispose();
            FsoModeHelper.Remove();
            using (var k = Registry.LocalMachine.OpenSubKey(FsoKey, true))
                k.SetValue("ExclusionList", 7, RegistryValueKind.DWord);

            // Not set by the agent: another party's value stays.
            FsoModeHelper.Remove();
            Assert.Equal(7, Read(FsoKey, "ExclusionList"));

            FsoModeHelper.Set();
            Assert.Equal(1, Read(FsoKey, "ExclusionList"));
            FsoModeHelper.Remove();
            // Remove after Set writes 0 rather than deleting the value, and 0 is what Read returns
            // here.
            Assert.Equal(0, Read(FsoKey, "ExclusionList"));
        }

        [Fact]
        public void Autologon_RemoveIfWasSetBefore_ClearsOnlyAfterSet()
        {
            new AutologonHelper();
            AutologonHelper.RemoveIfWasSetBefore();
            using (var k = Registry.LocalMachine.CreateSubKey(RegistryLocations.LogonRegistryPath))
                k.SetValue(RegistryLocations.DefaultPasswordParameter, "theirs");

            AutologonHelper.RemoveIfWasSetBefore();
            Assert.Equal("theirs", Read(RegistryLocations.LogonRegistryPath, RegistryLocations.DefaultPasswordParameter));

            AutologonHelper.Set("user", "secret", "domain", "1", "0");
            AutologonHelper.RemoveIfWasSetBefore();
            Assert.Equal(string.Empty, Read(RegistryLocations.LogonRegistryPath, RegistryLocations.DefaultPasswordParameter));
            // After removal the logon count reads 10, whatever count was passed to Set.
            Assert.Equal(10, Read(RegistryLocations.LogonRegistryPath, RegistryLocations.AutoLogonCountParameter));
        }
    }
}
