/*
 * Reads sync-client policy values from the registry under one fixed key, trying the machine hive
 * before the user hive for each value.
 */
using JalvaRa.WindowsRegistry;
using Microsoft.Win32;

namespace JalvaRa.Policies
{
    /// <summary>
    /// Administrator settings of the sync client. The machine policy wins over the user policy.
    /// </summary>
    public class Policy
    {
        public const string PolicyKeyPath = @"SOFTWARE\Policies\Obrotro\ShareFile\Sync";

        private static string GetString(string valueName, bool bImpersonated = false)
        {
            // A machine value wins whatever it holds, even an empty string. The user hive is read
            // only when the machine read gives null, and only that read gets the impersonation
            // flag.
            return RegistryHelper.GetString(Registry.LocalMachine, PolicyKeyPath, valueName)
                ?? RegistryHelper.GetString(Registry.CurrentUser, PolicyKeyPath, valueName, bImpersonated);
        }

        private static int? GetInt(string valueName, bool bImpersonated = false)
        {
            return RegistryHelper.GetInt(Registry.LocalMachine, PolicyKeyPath, valueName)
                ?? RegistryHelper.GetInt(Registry.CurrentUser, PolicyKeyPath, valueName, bImpersonated);
        }

        public static string GetJitSyncDriveLetter()
        {
            return GetString("JitSyncDriveLetter");
        }

        public static bool GetIgnoreDriveTypeCheck()
        {
            // Null from both hives, or any number other than 1, gives false.
            return GetInt("IgnoreDriveTypeCheck") == 1;
        }

        public static string GetCustomSharedSecret(bool bImpersonated = false)
        {
            return GetString("CustomSharedSecret", bImpersonated);
        }
    }
}
