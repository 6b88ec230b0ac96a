/*
 * Reads group-policy values back through session-scoped accessors after writing DWORDs directly
 * under the policy root in HKLM. Two private session numbers keep the written keys apart. Clean
 * deletes both session trees before and after each test, so a failed test leaves nothing behind.
 * The last test covers the one-time initialization of the static data-collector settings.
 */
using System;
using Microsoft.Win32;
using Obrotro.GroupPolicy.Accessors;
using Obrotro.GroupPolicy.GpfxObjects;
using Xunit;

namespace Tests.Obrotro041
{
    public class AccessorsTests
    {
        // Session numbers of our own, so the user policy lands under Obrotro\4141 and Obrotro\4142.
        private const int Session = 4141;
        private const int OtherSession = 4142;

        private static string UserKey(int session, string path)
        {
            // For session 4141 and path GraphicsPolicies this gives
            // PolicyRoot\4141\User\GraphicsPolicies.
            return PolicySettingsBase.PolicyRoot + @"\" + session + @"\User\" + path;
        }

        private static void Set(string key, string name, int value)
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
            {
                // Values are written explicitly as DWORD because the accessors read them as
                // integers.
                k.SetValue(name, value, RegistryValueKind.DWord);
            }
        }

        private static void Clean()
        {
            // Passing false for throwOnMissingSubKey lets Clean run before anything has been
            // written.
            Registry.LocalMachine.DeleteSubKeyTree(PolicySettingsBase.PolicyRoot + @"\" + Session, false);
            Registry.LocalMachine.DeleteSubKeyTree(PolicySettingsBase.PolicyRoot + @"\" + OtherSession, false);
        }

        // What the graphics tray reads before it registers its lossless hotkey: the session's own
        // VisualQuality user policy, and nothing from another session.
        [Fact]
        public void GraphicsVisualQualityComesFromTheSessionsUserPolicy()
        {
            Clean();
            try
            {
                Set(UserKey(Session, "GraphicsPolicies"), "VisualQuality", (int)EnumVisualQuality.AlwaysLossless);
                // The raw value stored is the AlwaysLossless number, while the accessor reports
                // the VisualQuality_AlwaysLossless member.
                Assert.Equal(EnumVisualQuality.VisualQuality_AlwaysLossless, new GraphicsAccessors(Session).VisualQuality);
                // The same value is not visible from another session, which reads as
                // NotConfigured.
                Assert.Equal(EnumVisualQuality.NotConfigured, new GraphicsAccessors(OtherSession).VisualQuality);
            }
            finally { Clean(); }
        }

        // Each data-collection slot reads its own Config\NNNN key; integer flags are true when nonzero.
        [Fact]
        public void DataCollectorSlotsReadTheirOwnKeys()
        {
            Clean();
            try
            {
                Set(UserKey(Session, @"VdaDataCollection\Config\0000"), "Aggregate", 2);
                Set(UserKey(Session, @"VdaDataCollection\Config\0001"), "ClassId", 7);
                var settings = new VdaDataCollectorAccessors(Session);
                Assert.True(settings.Aggregate0000);
                // Slot 0001 has no Aggregate value, so it reads false. In the same way, slot 0000
                // has no ClassId and reads 0.
                Assert.False(settings.Aggregate0001);
                Assert.Equal(0, settings.ClassId0000);
                Assert.Equal(7, settings.ClassId0001);
                // Unset slots read as Timer and None, and an unset property list reads as empty
                // rather than null.
                Assert.Equal(EnumOperationType.Timer, settings.OperationType0000);
                Assert.Equal(EnumEventType.None, settings.EventType0000);
                Assert.Empty(settings.Properties0031);
            }
            finally { Clean(); }
        }

        [Fact]
        public void GlobalSettingsInitializeOnlyOnce()
        {
            VdaDataCollectorAccessors.Initialize();
            Assert.NotNull(VdaDataCollectorAccessors.Settings);
            // A second call, here with the argument true, throws InvalidOperationException instead
            // of building the static settings again.
            Assert.Throws<InvalidOperationException>(() => VdaDataCollectorAccessors.Initialize(true));
        }
    }
}
