/*
 * Writes Windows autologon values under a HKLM registry key and later resets them, using a marker
 * flag so the reset happens only where these helpers did the writing. Set calls SetSettings, which
 * records the flag through the base class and then writes the values. RemoveIfWasSetBefore calls
 * RemoveSettings, which resets the values and clears the flag only when IsSetByVuem finds the
 * flag. The public methods are static, but the flag name is stored in a base class static by the
 * constructor, so an instance must be created before either method is called.
 */
using System;
using Microsoft.Win32;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// Autologon class helper, afwl with VUEM use case
    /// </summary>
    public class AutologonHelper : BaseRegistrySettingsHelper
    {
        /// <summary>
        /// Only default constructor
        /// </summary>
        public AutologonHelper()
            : base(AfwlFeatureSetter.AfwlFlagName)
        {
        }

        /// <summary>
        /// Sets the autologon values which are required to login as the specific user
        /// </summary>
        /// <param name="defaultUserName"></param>
        /// <param name="autoAdminLogon"></param>
        /// <param name="defaultDomain"></param>
        /// <param name="autoLogonCount"></param>
        /// <param name="legalNoticeText"></param>
        public static void Set(string defaultUserName, string autoAdminLogon, string defaultDomain, string autoLogonCount, string legalNoticeText)
        {
            try
            {
                SetSettings(defaultUserName, autoAdminLogon, defaultDomain, autoLogonCount, legalNoticeText);
            }
            catch (Exception ex)
            {
                // The new message embeds ex.ToString(), so it includes the inner stack trace. The
                // original exception is also kept as InnerException.
                throw new Exception("Autologon class helper. Set error:" + ex, ex);
            }

        }

        /// <summary>
        /// Removes the autologon values if the type werent set on Afwl console agent type
        /// </summary>
        public static void RemoveIfWasSetBefore()
        {
            try
            {
                RemoveSettings();
            }
            catch (Exception ex)
            {
                throw new Exception("Autologon class helper. RemoveIfWasSetBefore error:" + ex, ex);
            }
        }

        private static void RemoveSettings()
        {
            // CreateSubKey opens the key for writing and creates it if it is missing, so even a
            // reset that finds no flag can leave an empty key behind.
            using (var regKey = Registry.LocalMachine.CreateSubKey(RegistryLocations.LogonRegistryPath))
            {
                if (regKey == null)
                {
                    return;
                }
                // Without the flag the key is left untouched, so autologon values that these
                // helpers did not write survive the removal.
                if (!IsSetByVuem())
                {
                    return;
                }

                // The user, password and domain values are overwritten with empty strings rather
                // than deleted.
                regKey.SetValue(RegistryLocations.DefaultUserNameParameter, string.Empty);
                regKey.SetValue(RegistryLocations.DefaultPasswordParameter, string.Empty);
                regKey.SetValue(RegistryLocations.DefaultDomainNameParameter, string.Empty);
                regKey.SetValue(RegistryLocations.AutoAdminLogonParameter, RegistryLocations.DefaultAutoLogonValue);
                regKey.SetValue(RegistryLocations.LegalNoticeCaptionParameter, RegistryLocations.TrueValue);
                // This count is written explicitly as a DWORD, while most other values here are
                // strings.
                regKey.SetValue(RegistryLocations.AutoLogonCountParameter, 10, RegistryValueKind.DWord);
                // The flag is cleared only after every value has been reset. If a write above
                // throws, the flag stays and a later call tries the reset again.
                RemoveSetByVuemFlag();
            }
        }

        private static void SetSettings(string defaultUserName, string autoAdminLogon, string defaultDomain, string autoLogonCount, string legalNoticeText)
        {
            using (var regKey = Registry.LocalMachine.CreateSubKey(RegistryLocations.LogonRegistryPath))
            {
                if (regKey == null)
                {
                    return;
                }

                // The flag is set before any value is written. If a later SetValue throws, the
                // flag is already present and RemoveIfWasSetBefore will still reset the key.
                ApplySetByVuemFlag();

                regKey.SetValue(RegistryLocations.DefaultUserNameParameter, RegistryLocations.TrueValue);
                regKey.SetValue(RegistryLocations.DefaultPasswordParameter, string.Format(RegistryLocations.AutologonLegalNoticeText, defaultDomain, defaultUserName));
                regKey.SetValue(RegistryLocations.DefaultDomainNameParameter, autoAdminLogon);
                regKey.SetValue(RegistryLocations.AutoAdminLogonParameter, autoLogonCount);
                regKey.SetValue(RegistryLocations.LegalNoticeCaptionParameter, legalNoticeText);
                // The autologon count is written as a DWORD 0, independent of the autoLogonCount
                // argument.
                regKey.SetValue(RegistryLocations.AutoLogonCountParameter, 0, RegistryValueKind.DWord);
            }
        }
    }
}
