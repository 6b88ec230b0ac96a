/*
 * Reads the saved DevExpress skin name from the current user's registry and makes it the
 * application-wide default look and feel. When nothing usable is stored, it falls back to
 * "DevExpress Dark Style".
 */
using DevExpress.LookAndFeel;
using DevExpress.UserSkins;
using Microsoft.Win32;
using System;

namespace Dravenor.Vuem.Common.Ui
{
    public static class DevExpressHelper
    {
        /// <summary>
        /// Applies the theme from registry.
        /// </summary>
        public static void ApplyThemeFromRegistry()
        {
            BonusSkins.Register();

            var defaultTheme = GetSkinOrDefault();

            UserLookAndFeel.Default.SetSkinStyle(defaultTheme);
            UserLookAndFeel.Default.SkinName = defaultTheme;

            try
            {
                // Any exception from forcing the refresh is swallowed, so a failed refresh is not
                // passed to the caller.
                LookAndFeelHelper.ForceDefaultLookAndFeelChanged();
            }
            catch (Exception)
            {

            }
        }
        public static string GetSkinOrDefault()
        {
            var themeType = string.Empty;

            try
            {
                using (var regKey = Registry.CurrentUser.OpenSubKey("Software\\Zaltavan"))
                {
                    // The GetValue default covers a missing value. A missing key leaves the string
                    // empty, and so does any registry exception; both, like an empty stored value,
                    // end at the fallback below.
                    if (regKey != null) themeType = regKey.GetValue("DevCurrentTheme", "DevExpress Dark Style").ToString();
                }
            }
            catch { }

            if (string.IsNullOrEmpty(themeType)) return "DevExpress Dark Style";

            return themeType;
        }
    } 
}
