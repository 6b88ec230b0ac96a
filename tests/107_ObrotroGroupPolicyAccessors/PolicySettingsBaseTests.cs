/*
 * Tests check how a policy-settings base class reads values from the local machine registry. A
 * nested subclass declares three attributed properties that read through FindSetting. Each test
 * writes registry values under a policy key or a base key, then checks what those properties
 * return. Clean deletes both key trees before and after every test, so each run starts with
 * nothing stored.
 */
using System.Collections.Generic;
using Microsoft.Win32;
using Obrotro.GroupPolicy.Accessors;
using Xunit;

namespace Tests.ObrotroGroupPolicyAccessors
{
    public class PolicySettingsBaseTests
    {
        private const string PolicyKey = PolicySettingsBase.PolicyRoot + @"\Tests107";
        private const string BaseKey = @"SOFTWARE\Tests107Base\Tests107";

        public enum Mode { Off, On }

        private class ProbeAccessors : PolicySettingsBase
        {
            public ProbeAccessors(CacheSetting caching)
            {
                // Caching is assigned before Init so Init sees the chosen mode; the Preloaded case
                // in the caching test depends on values already being read by the end of
                // construction.
                Caching = caching;
                Init();
            }

            /// <summary>
            /// With nothing stored, the test expects -1, the int with the same 32 bits as
            /// 0xffffffff.
            /// </summary>
            [PolicySetting(Phase = Phase.Machine, Path = "Tests107", Value = "Limit", BasePath = @"SOFTWARE\Tests107Base", Default = 0xffffffff)]
            public int Limit => FindSetting<int>();

            [PolicySetting(Phase = Phase.Machine, Path = "Tests107", Value = "Names", Default = new string[] { })]
            public IEnumerable<string> Names => FindSetting<IEnumerable<string>>();

            [PolicySetting(Phase = Phase.Machine, Path = "Tests107", Value = "Mode", Default = Mode.Off)]
            public Mode Mode => FindSetting<Mode>();
        }

        /// <summary>
        /// CreateSubKey opens the key or creates it if missing; values default to DWORD.
        /// </summary>
        private static void Set(string key, string name, object value, RegistryValueKind kind = RegistryValueKind.DWord)
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
            {
                k.SetValue(name, value, kind);
            }
        }

        private static void Clean()
        {
            // Passing false makes deletion of an absent tree a no-op rather than an exception.
            Registry.LocalMachine.DeleteSubKeyTree(PolicyKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Tests107Base", false);
        }

        [Fact]
        public void PolicyComesBeforeBasePathAndDefault()
        {
            Clean();
            try
            {
                var probe = new ProbeAccessors(CacheSetting.None);
                // Precedence trace: nothing stored gives the default -1, a base-path value of 7
                // replaces it, and a policy value of 9 then wins over both.
                Assert.Equal(-1, probe.Limit);
                Set(BaseKey, "Limit", 7);
                Assert.Equal(7, probe.Limit);
                Set(PolicyKey, "Limit", 9);
                Assert.Equal(9, probe.Limit);
            }
            finally { Clean(); }
        }

        [Fact]
        public void StoredValuesConvertToThePropertyType()
        {
            Clean();
            try
            {
                var probe = new ProbeAccessors(CacheSetting.None);
                Assert.Empty(probe.Names);
                // A single REG_SZ string comes back as a one-element sequence.
                Set(PolicyKey, "Names", "a", RegistryValueKind.String);
                Assert.Equal(new[] { "a" }, probe.Names);
                Set(PolicyKey, "Names", new[] { "a", "b" }, RegistryValueKind.MultiString);
                Assert.Equal(new[] { "a", "b" }, probe.Names);
                // DWORD 1 maps to Mode.On, the enum member with value 1.
                Set(PolicyKey, "Mode", 1);
                Assert.Equal(Mode.On, probe.Mode);
            }
            finally { Clean(); }
        }

        [Fact]
        public void CachingDecidesWhenTheStoreIsRead()
        {
            Clean();
            try
            {
                Set(PolicyKey, "Limit", 1);
                var preloaded = new ProbeAccessors(CacheSetting.Preloaded);
                var onDemand = new ProbeAccessors(CacheSetting.OnDemand);
                var uncached = new ProbeAccessors(CacheSetting.None);
                // Preloaded keeps 1 from construction, OnDemand reads 2 at first access and keeps
                // it after the change to 3, and None rereads every time and sees 3.
                Set(PolicyKey, "Limit", 2);
                Assert.Equal(1, preloaded.Limit);
                Assert.Equal(2, onDemand.Limit);
                Set(PolicyKey, "Limit", 3);
                Assert.Equal(2, onDemand.Limit);
                Assert.Equal(3, uncached.Limit);
            }
            finally { Clean(); }
        }
    }
}
