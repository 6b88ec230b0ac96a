namespace Obrotro.VirtApp.Studio.PowerShellManager
{
    using Microsoft.Win32;

    /// <summary>
    /// VDA client information.
    /// </summary>
    public static class VdaClientInfo
    {
        /// <summary>
        /// See documnentation at 
        /// https://docs.microsoft.com/en-us/windows/deployment/update/waas-windows-store-for-business
        /// </summary>
        static string appxRegistryKey = @"Software\Policies\Microsoft\Windows\Appx";
        /// <summary>
        /// See documentation at 
        /// https://docs.microsoft.com/en-us/windows/client-management/mdm/policy-csp-appxpackagemanager
        /// </summary>
        static string appxSideLoadingValueName = "AllowAllTrustedApps";

        /// <summary>
        /// Only this exact value counts as enabled; any other number, or a missing value, means
        /// disabled.
        /// </summary>
        static int appxSideLoadingEnabledValue = 1;

        /// <summary>
        /// Determine whether VDA client is configured to allow the installation 
        /// of MSIX packages.
        /// 
        /// MSIX side loading must be enabled for MSIX app attach.
        /// </summary>
        /// <returns>
        /// Boolean value, true indicates that side loading is allowed.
        /// </returns>
        public static bool IsSideLoadingEnabled()
        {
            Logger.LogMessage("Checking if side loading of MSIX packages is allowed", "IsSideLoadingEnabled");

            // The key is read from the local machine hive, so only the machine-wide policy is
            // considered. A missing key means sideloading is not enabled.
            RegistryKey RegistryKey = Registry.LocalMachine.OpenSubKey(appxRegistryKey);
            if (RegistryKey != null)
            {
                // A missing value defaults to 0. The cast assumes the value is stored as a number,
                // so a value of another kind would throw here.
                int sideLoadingEnabled = (int)RegistryKey.GetValue(appxSideLoadingValueName, 0);
                if (sideLoadingEnabled == appxSideLoadingEnabledValue)
                {
                    Logger.LogMessage("Side loading is enabled", "IsSideLoadingEnabled");
                    return true;
                }
            }

            Logger.LogMessage("Side loading is not enabled", "IsSideLoadingEnabled");
            return false;
        }
    }
}
