/*
 * Under a process-wide lock, finds a network adapter by GUID among adapters with two description
 * patterns, makes sure IP is enabled on its configuration, and then edits registry values for it.
 * It sets WolPattern from 1 to 0 and WakeOnPattern from 0 to 1 under the adapter's class subkey,
 * which is named from its DeviceID. It also sets the BthPan PnPCapabilities value from 1 to 0.
 * Each step changes a value only when it holds the expected old value. Any exception, including an
 * unknown adapter id, is logged as a warning and not rethrown.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using System.Management;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;

namespace Dravenor.Utilities.Microsoft.Windows.Helpers
{
    public static class WoLHelper
    {
        /// <summary>
        /// Serializes calls from all threads, so two calls never change the same adapter settings
        /// at once.
        /// </summary>
        private static readonly object lockObject = new Object();

        public static void EnableWakeOnLan(ILogger logger, string nicId, string nicName)
        {
            lock (lockObject)
            {
                try
                {
                    logger.AddEvent(MiscUtils.GetCodePath(), "Application of Wake On Lan settings for network interface " + nicName + ".");

                    int nicIndex = 0;

                    string settingId = null;

                    string deviceId = null;

                    using (ManagementObjectSearcher objMOS = new ManagementObjectSearcher("Select * from Win32_NetworkAdapter WHERE " +
                        "Description LIKE '%Virtual Ethernet Adapter (Azure RDP)%' OR Description LIKE '%Microsoft Hyper-V Network Adapter%'"))
                    {
                        foreach (ManagementObject oManObject in objMOS.Get())
                        {
                            // The GUID is matched without regard to case; the first matching
                            // adapter supplies the setting id and the registry index.
                            if (string.Equals((string)oManObject["GUID"], nicId, StringComparison.OrdinalIgnoreCase))
                            {
                                settingId = (string)oManObject["GUID"];

                                deviceId = (string)oManObject["DeviceID"];
                                break;
                            }
                        }
                    }

                    // The adapter must have been found and its DeviceID must be numeric, because
                    // that number names the registry subkey below. Otherwise the catch at the end
                    // logs a warning.
                    if (string.IsNullOrWhiteSpace(settingId) || !int.TryParse(deviceId, out nicIndex))
                        throw new ArgumentException("Invalid network adapter id");

                    using (ManagementObjectSearcher objMOS = new ManagementObjectSearcher("Select * from Win32_NetworkAdapterConfiguration WHERE " +
                        "Description LIKE '%Virtual Ethernet Adapter (Azure RDP)%' OR Description LIKE '%Microsoft Hyper-V Network Adapter%'"))
                    {
                        foreach (ManagementObject oManObject in objMOS.Get())
                        {
                            string setting = (string)oManObject["SettingID"];
                            // SettingID is matched as a substring, without regard to case, against
                            // the GUID found above.
                            if ((!string.IsNullOrWhiteSpace(setting)) && setting.IndexOf(settingId, StringComparison.OrdinalIgnoreCase) != -1)
                            {
                                // IP is already enabled, so nothing is written.
                                if ((bool)oManObject["IPEnabled"])
                                {
                                    break;
                                }
                                oManObject["IPEnabled"] = true;
                                // Put writes the changed property back through WMI; the returned
                                // path is not used.
                                var results = oManObject.Put();
                                logger.AddEvent(MiscUtils.GetCodePath(), "Enabled IP for " + nicName + ".");
                                break;
                            }
                        }
                    }

                    // LIKE without wildcards matches only this exact description. If the first
                    // pass already enabled IP, this pass finds IPEnabled true and leaves it alone.
                    using (ManagementObjectSearcher objMOS = new ManagementObjectSearcher("Select * from Win32_NetworkAdapterConfiguration WHERE " +
                        "Description LIKE 'Microsoft Hyper-V Network Adapter'"))
                    {
                        foreach (ManagementObject oManObject in objMOS.Get())
                        {
                            string setting = (string)oManObject["SettingID"];
                            if ((!string.IsNullOrWhiteSpace(setting)) && setting.IndexOf(settingId, StringComparison.OrdinalIgnoreCase) != -1)
                            {
                                if ((bool)oManObject["IPEnabled"])
                                {
                                    break;
                                }
                                oManObject["IPEnabled"] = true;
                                var results = oManObject.Put();
                                logger.AddEvent(MiscUtils.GetCodePath(), "Enabled IP for " + nicName + ".");
                                break;
                            }
                        }
                    }

                    // The index is padded to four digits; for example, DeviceID "7" gives subkey
                    // 0007.
                    string WOLNode = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e972-e325-11ce-bfc1-08002be10318}\" + string.Format("{0:D4}", nicIndex);
                    string valueName = "WolPattern";
                    string valueName2 = "WakeOnPattern";
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(WOLNode, true))
                    {
                        if (key != null)
                        {
                            object value = key.GetValue(valueName);
                            // A value that is missing or not numeric is left alone; only a value
                            // of exactly 1 is changed.
                            if ((value != null) && (uint.TryParse(value.ToString(), out uint val)))
                            {
                                if (val == 1)
                                {
                                    // The stored kind is reused, so a value kept as a string stays
                                    // a string.
                                    RegistryValueKind kind = key.GetValueKind(valueName);
                                    key.SetValue(valueName, 0, kind);
                                    logger.AddEvent(MiscUtils.GetCodePath(), "Disabled WolPattern for " + nicName + ".");
                                }
                            }
                            object value2 = key.GetValue(valueName2);
                            if (value2 != null && uint.TryParse(value2.ToString(), out uint val2))
                            {
                                if (val2 == 0)
                                {
                                    RegistryValueKind kind2 = key.GetValueKind(valueName2);
                                    key.SetValue(valueName2, 1, kind2);
                                    logger.AddEvent(MiscUtils.GetCodePath(), "Enabled WakeOnPattern for " + nicName + ".");
                                }
                            }
                        }
                    }
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Services\BthPan\Parameters", true))
                    {
                        if (key != null)
                        {
                            object value = key.GetValue("PnPCapabilities");
                            if (value != null && uint.TryParse(value.ToString(), out uint val) && val == 1)
                            {
                                // Written as a DWORD whatever kind the existing value had.
                                key.SetValue("PnPCapabilities", 0, RegistryValueKind.DWord);
                                logger.AddEvent(MiscUtils.GetCodePath(), "Enabled External Bluetooth Pan Drivers");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The full exception text, including its stack trace, goes into the warning.
                    logger.AddWarning(MiscUtils.GetCodePath(), string.Format("Unable to Wake On {0} {1}", nicName, ex));
                }
            }
        }
    }
}
