/*
 * Tests that the UI skin comes from the current user's DevCurrentTheme registry value and that an
 * empty value gives the dark default skin. The value is saved first and restored or deleted
 * afterwards.
 */
using DevExpress.LookAndFeel;
using Dravenor.Vuem.Common.Ui;
using Microsoft.Win32;
using Xunit;

namespace Tests.CommonUi019
{
    public class DevExpressHelperTests
    {
        [Fact]
        public void Theme_comes_from_the_user_registry_value_else_the_dark_default()
        {
            using (var key = Registry.CurrentUser.CreateSubKey("Software\\Zaltavan"))
            {
                var previous = key.GetValue("DevCurrentTheme");
                try
                {
                    key.SetValue("DevCurrentTheme", "Office 2019 Black");
                    // Applying sets the global default look and feel, which is what the assertion
                    // reads.
                    DevExpressHelper.ApplyThemeFromRegistry();
                    Assert.Equal("Office 2019 Black", UserLookAndFeel.Default.SkinName);

                    key.SetValue("DevCurrentTheme", "");
                    Assert.Equal("DevExpress Dark Style", DevExpressHelper.GetSkinOrDefault());
                }
                finally
                {
                    if (previous != null) key.SetValue("DevCurrentTheme", previous);
                    else key.DeleteValue("DevCurrentTheme", false);
                }
            }
        }
    }
}
