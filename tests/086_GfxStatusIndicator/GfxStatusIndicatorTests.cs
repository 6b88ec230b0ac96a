/*
 * Tests the graphics status indicator's hot-key parsing and its pixel-perfect handling, reaching
 * the form's private methods by reflection. NewForm fixes the session ID and gives each form a
 * freshly recreated HKCU key, so user settings start empty. The policy and indicator tests write
 * under HKLM paths built from the session ID and delete that subtree in finally.
 */
using System;
using System.Reflection;
using GfxStatusIndicator;
using Microsoft.Win32;
using Obrotro.GroupPolicy.GpfxObjects;
using Xunit;

namespace Tests.GfxStatusIndicator086
{
    public class GfxStatusIndicatorTests
    {
        private const int SessionId = 7086;
        private const string UserKeyPath = @"Software\Tests086\Graphics";

        /// <summary>
        /// Invokes a parameterless non-public instance method by name and returns its result, or
        /// null for a void method.
        /// </summary>
        private static object Call(object target, string method)
        {
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, null);
        }

        private static GfxStatusIndicatorForm NewForm()
        {
            // Both values are static, so they are set before each construction and are shared by
            // every form in the process.
            Program.sessionID = SessionId;
            // Deleting the key first makes each form start from an empty user key.
            Registry.CurrentUser.DeleteSubKeyTree(UserKeyPath, false);
            GfxStatusIndicatorForm.currentUserRegKey = Registry.CurrentUser.CreateSubKey(UserKeyPath);
            return new GfxStatusIndicatorForm();
        }

        /// <summary>
        /// Modifier bits are Alt 1, Control 2, Shift 4 and Win 8. So A=1,S=1 gives 5, c=1,W=1 gives
        /// 10, and A=0 adds nothing. A letter key comes back upper-cased, a digit comes back as D
        /// plus the digit, and a 0x value is read as a key code. A missing key, an empty entry or a
        /// key that does not parse gives null. In those cases the modifiers read before the point
        /// of failure are kept.
        /// </summary>
        [Theory]
        [InlineData("A=1,S=1,K=a", "A", 5u)]
        [InlineData("c=1,W=1,K=7", "D7", 10u)]
        [InlineData("A=0,K=0x77", "F8", 0u)]
        [InlineData("A=1,S=1", null, 5u)]
        [InlineData("A=1,,K=1", null, 1u)]
        [InlineData("K=ab", null, 0u)]
        [InlineData("K=%", null, 0u)]
        [InlineData("K=0xzz", null, 0u)]
        public void HotKeySettingGivesKeyNameAndModifierMask(string setting, string key, uint modifiers)
        {
            var parser = new ParseHotKeys();

            Assert.Equal(key, parser.ProcessInputString(setting));
            // Reads the private modifier field, because the parser returns only the key name.
            Assert.Equal(modifiers, typeof(ParseHotKeys).GetField("iHotKeyModifier", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(parser));
        }

        [Fact]
        public void AlwaysLosslessPolicyForcesPixelPerfectUntilTheFormCloses()
        {
            // The policy key sits under the session ID, so deleting the session subtree in finally
            // removes it.
            string policyKey = @"SOFTWARE\Policies\Obrotro\" + SessionId + @"\User\GraphicsPolicies";
            try
            {
                using (var form = NewForm())
                {
                    // With no policy value written yet, the check reports false.
                    Assert.False((bool)Call(form, "IsPixelPerfectEnabledByPolicy"));

                    Registry.LocalMachine.CreateSubKey(policyKey).SetValue("VisualQuality", (int)EnumVisualQuality.AlwaysLossless);
                    Assert.True((bool)Call(form, "IsPixelPerfectEnabledByPolicy"));
                    // The check is also expected to write PixelPerfect = 1 into the user key.
                    Assert.Equal(1, GfxStatusIndicatorForm.currentUserRegKey.GetValue("PixelPerfect"));
                }
                // Disposing the form is expected to reset PixelPerfect to 0 in the user key, which
                // stays open.
                Assert.Equal(0, GfxStatusIndicatorForm.currentUserRegKey.GetValue("PixelPerfect"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Policies\Obrotro\" + SessionId, false);
            }
        }

        [Fact]
        public void ToggleWritesUserSettingAndSessionLosslessIndicator()
        {
            // A full path with the hive prefix, which Registry.GetValue requires.
            string indicatorKey = @"HKEY_LOCAL_MACHINE\Software\Obrotro\Graphics\" + SessionId + @"\LLIndicator";
            try
            {
                using (var form = NewForm())
                {
                    // Each toggle flips the user setting and the session's lossless indicator
                    // together: first to 1, then back to 0.
                    Call(form, "TogglePixelPerfectOnContextMenu");
                    Assert.Equal(1, GfxStatusIndicatorForm.currentUserRegKey.GetValue("PixelPerfect"));
                    Assert.Equal(1, Registry.GetValue(indicatorKey, "LLIndicator", null));

                    Call(form, "TogglePixelPerfectOnContextMenu");
                    Assert.Equal(0, GfxStatusIndicatorForm.currentUserRegKey.GetValue("PixelPerfect"));
                    Assert.Equal(0, Registry.GetValue(indicatorKey, "LLIndicator", null));
                }
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\Obrotro\Graphics\" + SessionId, false);
            }
        }
    }
}
