namespace Obrotro.VirtApp.Vda.Common
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using Obrotro.VirtApp.Studio.PowerShellManager;
    using Microsoft.Win32;

    /// <summary>
    /// This class defines the runtime supported App-V features which are currently using the registry key and value to set/get the supported status.
    /// </summary>
    public static class AppVFeatureSupport
    {
        /// <summary>
        /// Registry key holding the App-V feature values.
        /// </summary>
        public const string FeatureKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Obrotro\AppV\Features\";

        /// <summary>
        /// Check if the specified runtime feature is supported.
        /// </summary>
        /// <param name="appVFeature">The AppV feature.</param>
        /// <returns>Boolean indicating whether the feature is supported or not.</returns>
        public static bool IsFeatureEnabled(AppVFeature appVFeature)
        {
            // Missing or unparsable values leave this false, so features are off by default.
            bool isFeatureEnabled = false; // assume not enabled until the registry says otherwise

            // The enum member name is the registry value name, so renaming a member silently turns
            // its feature off.
            string appVFeatureName = Enum.GetName(typeof(AppVFeature), appVFeature);
            Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Querying AppV feature support: {0}", appVFeatureName), "IsFeatureEnabled");
            // Returns null when the key or value does not exist, which is treated as disabled.
            object value = Registry.GetValue(FeatureKey, appVFeatureName, null);
            if (value != null)  // if the feature is registry-enabled, convert the value to a bool
            {
                // Only text that bool.TryParse accepts, "true" or "false" in any case, enables the
                // feature; a DWORD 1 becomes "1" and stays disabled.
                if (!bool.TryParse(value.ToString(), out isFeatureEnabled))
                {
                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "The AppV feature value '{0}' is not valid", value.ToString()), "IsFeatureEnabled");
                }
            }
            else // not registry enabled?  it is not supported yet
            {
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "AppV feature value not found: {0}", appVFeatureName), "IsFeatureEnabled");
            }

            Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "{0}={1}", appVFeatureName, isFeatureEnabled), "IsFeatureEnabled");

            return isFeatureEnabled;
        }
    }
}
