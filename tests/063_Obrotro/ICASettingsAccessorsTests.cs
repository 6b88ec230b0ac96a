/*
 * Reads Obrotro policy values from the local machine registry through ICASettingsAccessors and
 * checks three things. A missing value gives the built-in default, and a nonzero DWORD reads as
 * true. A per-session user value overrides the machine value. Static initialisation may happen
 * only once. Set writes DWORDs, and Clean runs before and after each registry test, so values left
 * by an aborted run cannot change the result.
 */
using System;
using Microsoft.Win32;
using Obrotro;
using Obrotro.GroupPolicy.Accessors;
using Xunit;

namespace Tests.Obrotro063
{
    public class ICASettingsAccessorsTests
    {
        /// <summary>
        /// Path relative to HKEY_LOCAL_MACHINE; the session and authentication subkeys hang beneath
        /// it.
        /// </summary>
        private const string Root = @"SOFTWARE\Policies\Obrotro";

        private static void Set(string key, string name, int value)
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
            {
                k.SetValue(name, value, RegistryValueKind.DWord);
            }
        }

        private static void Clean()
        {
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(Root, true))
            {
                // The root may not exist yet, hence the null check, and DeleteValue with false
                // ignores an absent value.
                k?.DeleteValue("ReconnectSame", false);
            }
            // Passing false makes the delete a no-op when the tree is absent.
            Registry.LocalMachine.DeleteSubKeyTree(Root + @"\authentication", false);
            Registry.LocalMachine.DeleteSubKeyTree(Root + @"\4242", false);
        }

        [Fact]
        public void ReadsMachinePolicyElseTheDefault()
        {
            Clean();
            try
            {
                var settings = new ICASettingsAccessors(LockSetting.Locked, CacheSetting.None);
                Assert.True(settings.EnforceAutoLogon);
                // DisableSSPI is read once here, before the value exists, so the later true shows
                // that with CacheSetting.None this earlier read was not kept.
                Assert.False(settings.DisableSSPI);
                // The value 2, not 1, shows that any nonzero DWORD reads as true.
                Set(Root + @"\authentication", "DisableSSPI", 2);
                Assert.True(settings.DisableSSPI);
            }
            finally { Clean(); }
        }

        [Fact]
        public void SessionUserPolicyOverridesMachinePolicy()
        {
            Clean();
            try
            {
                Set(Root, "ReconnectSame", 0);
                Set(Root + @"\4242\User", "ReconnectSame", 1);
                // Session 4242 has a User value of 1 overriding the machine 0, so the result is
                // true. Session 4243 has no such key and falls back to the machine 0.
                Assert.True(new ICASettingsAccessors(4242).ReconnectSame);
                Assert.False(new ICASettingsAccessors(4243).ReconnectSame);
            }
            finally { Clean(); }
        }

        [Fact]
        public void InitializeRunsOnce()
        {
            // Initialisation is process-wide: this line would throw if anything earlier in the
            // process had already initialised it.
            ICASettingsAccessors.Initialize(true);
            Assert.NotNull(ICASettingsAccessors.Settings);
            Assert.Throws<InvalidOperationException>(() => ICASettingsAccessors.Initialize());
        }
    }
}
