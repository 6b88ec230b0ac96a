using Microsoft.Win32;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

using System;
using System.Collections.Concurrent;


namespace Dravenor.Agents.Configuration
{
    /// <summary>
    /// Provides generic helpers methods to be able to read / write a policy setting.
    /// </summary>
    public class SettingsHelper
    {

        /// <summary>
        /// Constructor
        /// </summary>
        public SettingsHelper() { }

        /// <summary>
        /// Gets the saved boolean vlaue for a non policy registry value
        /// </summary>
        /// <param name="value">The property name</param>
        /// <returns>true / false</returns>
        public bool GetMachineSavedBooleanRegistryValue(string value)
        {

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(VuemValues.AgentControlKey))
            {
                if (key == null)
                    return false;

                // A missing value reads as 0, which gives false. A stored value that is not an
                // integer makes int.Parse throw.
                return MiscUtils.IntToBool(int.Parse(key.GetValue(value, 0).ToString()));
            }
        }

        /// <summary>
        /// Gets the saved dword value for a non policy registry value
        /// </summary>
        /// <param name="value">The property name</param>
        /// <returns>The saved value, or 0 when missing</returns>
        public uint GetMachineSavedDwordRegistryValue(string value)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(VuemValues.AgentControlKey))
            {
                if (key == null)
                    return 0;

                // A missing value gives 0. A negative or non-numeric stored value makes uint.Parse
                // throw.
                return uint.Parse(key.GetValue(value, 0).ToString());
            }
        }

        /// <summary>
        /// Sets the saved bvalue for a non policy registry value
        /// </summary>
        /// <param name="valueName">The name of the value we want to set</param>
        /// <param name="value">The value of the property</param>
        public void SetMachineSavedBooleanRegistryValue(string valueName, bool value)
        {
            // The key is opened writable but never created. If it is absent, the write is silently
            // skipped.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(VuemValues.AgentControlKey, true))
            {
                if (key == null)
                    return;

                // The flag is stored as a DWord through MiscUtils.BoolToInt, so it can be read
                // back by GetMachineSavedBooleanRegistryValue.
                key.SetValue(valueName, MiscUtils.BoolToInt(value), RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Sets the saved string for a non policy registry value
        /// </summary>
        /// <param name="valueName">The name of the value we want to set</param>
        /// <param name="value">The value of the property</param>
        public void SetMachineSavedStringRegistryValue(string valueName, string value)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(VuemValues.AgentControlKey, true))
            {
                if (key == null)
                    return;

                key.SetValue(valueName, value, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Gets the saved string for a non policy registry value
        /// </summary>
        /// <param name="value">The property name</param>
        public string GetMachineSavedStringRegistryValue(string value)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(VuemValues.AgentControlKey))
            {
                if (key == null)
                    return string.Empty;

                return key.GetValue(value, string.Empty).ToString();
            }
        }

        /// <summary>
        /// Gets the saved boolean vlaue for a non policy registry value
        /// </summary>
        /// <param name="value">The property name</param>
        /// <returns>true / false</returns>
        public bool GetAgentSavedBooleanRegistryValue(string value)
        {

            // This reads from HKEY_CURRENT_USER, so the result depends on the user the calling
            // process runs as.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(new AgentValues().RegistrySettingsRootLocation))
            {
                if (key == null)
                    return false;

                return MiscUtils.IntToBool(int.Parse(key.GetValue(value, 0).ToString()));
            }
        }

        /// <summary>
        /// Gets the saved string value for a non policy registry value
        /// </summary>
        /// <param name="value">The property name</param>
        /// <returns>The saved string, or an empty string when missing</returns>
        public string GetAgentSavedStringRegistryValue(string value)
        {

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(new AgentValues().RegistrySettingsRootLocation))
            {
                if (key == null)
                    return string.Empty;

                return key.GetValue(value, string.Empty).ToString();
            }
        }

        /// <summary>
        /// Sets the saved bvalue for a non policy registry value
        /// </summary>
        /// <param name="valueName">The name of the value we want to set</param>
        /// <param name="value">The value of the property</param>
        public void SetAgentSavedBooleanRegistryValue(string valueName, bool value)
        {
            // The key is opened writable but never created. If it is absent, the write is silently
            // skipped.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(new AgentValues().RegistrySettingsRootLocation, true))
            {
                if (key == null)
                    return;

                key.SetValue(valueName, MiscUtils.BoolToInt(value), RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Sets the saved bvalue for a non policy registry value
        /// </summary>
        /// <param name="valueName">The name of the value we want to set</param>
        /// <param name="value">The value of the property</param>
        public void SetAgentSavedStringRegistryValue(string valueName, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(new AgentValues().RegistrySettingsRootLocation, true))
            {
                if (key == null)
                    return;

                key.SetValue(valueName, value, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Gets a policy setting value
        /// </summary>
        /// <param name="value">The property name</param>
        /// <param name="dftvalue">The value returned when the setting is missing</param>
        public string GetDravenorPolicySetting(string value, string dftvalue)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(VuemValues.AgentConfigKey))
            {
                if (key == null)
                    return dftvalue;

                // The default is returned both when the key is missing and when the value is
                // missing. Non-string values come back through ToString.
                return key.GetValue(value, dftvalue).ToString();
            }
        }

        /// <summary>
        /// Sets a policy setting string value
        /// </summary>
        /// <param name="valueName">The name of the value we want to set</param>
        /// <param name="value">The value of the property</param>
        public void SetDravenorPolicySetting(string valueName, string value)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(VuemValues.AgentConfigKey, true))
            {
                if (key == null)
                    return;

                key.SetValue(valueName, value, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Sets a policy setting qword value
        /// </summary>
        /// <param name="valueName">The name of the value we want to set</param>
        /// <param name="value">The value of the property</param>
        public void SetDravenorPolicySetting(string valueName, long value)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(VuemValues.AgentConfigKey, true))
            {
                if (key == null)
                    return;

                // The QWord overload stores a 64-bit number under the same key as the string
                // overload. Writing with one overload replaces a value of the other kind.
                key.SetValue(valueName, value, RegistryValueKind.QWord);
            }
        }
    }
}
