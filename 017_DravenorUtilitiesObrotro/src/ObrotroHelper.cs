/*
 * Reads registry keys under LocalMachine and CurrentUser to report whether a component is
 * installed, an install path, store names, a temporary path and an on/off setting. Every key path
 * and value name comes from ResourceStrings.Lookup with a numeric id. Most methods open a key with
 * OpenSubKey to test that it exists, then read a value through Registry.GetValue with a full key
 * name. Those wrapped in try/catch return an empty string on any exception. SelfServiceTempPath
 * can write a value that its later calls read first.
 */
using System;
using Microsoft.Win32;

namespace Dravenor.Utilities.Obrotro {
    public class ObrotroHelper {
        public ObrotroHelper() {
        }

        public static bool IsVdaInstalled() {
            // On 64-bit systems either of two keys counts as installed; otherwise only the second
            // key is checked.
            if (Dravenor.Utilities.Microsoft.Windows.Win32APIs.GetSysInfos.isX64()) {
                return Registry.LocalMachine.OpenSubKey(ResourceStrings.Lookup(-1473672696)) != null
                    || Registry.LocalMachine.OpenSubKey(ResourceStrings.Lookup(-1473672650)) != null;
            }
            return Registry.LocalMachine.OpenSubKey(ResourceStrings.Lookup(-1473672650)) != null;
        }

        public static string ReceiverInstallationPath() {
            try {
                string path = string.Empty;
                if (Dravenor.Utilities.Microsoft.Windows.Win32APIs.GetSysInfos.isX64()) {
                    if (Registry.LocalMachine.OpenSubKey(ResourceStrings.Lookup(-1473672600)) != null) {
                        // If GetValue returns null here, ToString throws and the catch turns that
                        // into an empty string.
                        path = Registry.GetValue(ResourceStrings.Lookup(-1473672555), ResourceStrings.Lookup(-1473672467), string.Empty).ToString();
                    }
                    // The second key is read only when the first gave no path, so the first one
                    // wins when both hold a value.
                    if (string.IsNullOrEmpty(path) && Registry.LocalMachine.OpenSubKey(ResourceStrings.Lookup(-1473672455)) != null) {
                        path = Registry.GetValue(ResourceStrings.Lookup(-1473672430), ResourceStrings.Lookup(-1473672467), string.Empty).ToString();
                    }
                } else if (Registry.LocalMachine.OpenSubKey(ResourceStrings.Lookup(-1473672455)) != null) {
                    path = Registry.GetValue(ResourceStrings.Lookup(-1473672430), ResourceStrings.Lookup(-1473672467), string.Empty).ToString();
                }
                return path;
            } catch (Exception) {
                return string.Empty;
            }
        }

        [System.Obsolete("This is deprecated.")]
        public static string StoreName() {
            try {
                string name = string.Empty;
                if (Registry.CurrentUser.OpenSubKey(ResourceStrings.Lookup(-1473672362)) != null) {
                    name = Registry.GetValue(ResourceStrings.Lookup(-1473672305), ResourceStrings.Lookup(-1473672270), string.Empty).ToString();
                }
                // The second key is read only when the first is missing or gave an empty name.
                if (string.IsNullOrEmpty(name) && Registry.CurrentUser.OpenSubKey(ResourceStrings.Lookup(-1473672225)) != null) {
                    name = Registry.GetValue(ResourceStrings.Lookup(-1473672196), ResourceStrings.Lookup(-1473672270), string.Empty).ToString();
                }
                return name;
            } catch (Exception) {
                return string.Empty;
            }
        }

        [System.Obsolete("This is deprecated.")]
        public static string StoreName(string StoreUrl) {
            try {
                RegistryKey storesKey;
                // Whichever key exists first decides which list of stores is scanned; with
                // neither, the result is empty.
                if (Registry.CurrentUser.OpenSubKey(ResourceStrings.Lookup(-1473672362)) != null) {
                    storesKey = Registry.CurrentUser.OpenSubKey(ResourceStrings.Lookup(-1473673197));
                } else if (Registry.CurrentUser.OpenSubKey(ResourceStrings.Lookup(-1473672225)) != null) {
                    storesKey = Registry.CurrentUser.OpenSubKey(ResourceStrings.Lookup(-1473673150));
                } else {
                    return string.Empty;
                }
                if (storesKey.SubKeyCount != 0) {
                    foreach (string storeName in storesKey.GetSubKeyNames()) {
                        // RegistryKey.ToString gives the subkey's full name including its root,
                        // which is the form Registry.GetValue needs.
                        string storeAddress = Registry.GetValue(storesKey.OpenSubKey(storeName).ToString(), ResourceStrings.Lookup(-1473673091), string.Empty).ToString();
                        // Case-insensitive substring match, first hit wins: an address "ab"
                        // matches a StoreUrl "XABY", and an empty address matches any URL.
                        if (StoreUrl.ToUpper().Contains(storeAddress.ToUpper())) {
                            return storeName;
                        }
                    }
                }
                return string.Empty;
            } catch (Exception) {
                return string.Empty;
            }
        }

        public static string SelfServiceTempPath() {
            try {
                string path = string.Empty;
                // A previously saved path under the first key is used directly when that key
                // exists.
                if (Registry.CurrentUser.OpenSubKey(ResourceStrings.Lookup(-1473673080)) != null) {
                    path = Registry.GetValue(ResourceStrings.Lookup(-1473673031), ResourceStrings.Lookup(-1473672972), string.Empty).ToString();
                } else if (Registry.CurrentUser.OpenSubKey(ResourceStrings.Lookup(-1473672959)) != null) {
                    // Otherwise the path is built from another value plus a suffix and saved under
                    // the first key, so later calls take the branch above.
                    path = Registry.GetValue(ResourceStrings.Lookup(-1473672924), ResourceStrings.Lookup(-1473672871), string.Empty).ToString() + ResourceStrings.Lookup(-1473672860);
                    RegistryKey key = Registry.CurrentUser.CreateSubKey(ResourceStrings.Lookup(-1473673080));
                    key.SetValue(ResourceStrings.Lookup(-1473672972), path);
                    key.Close();
                }
                // This suffix is appended even when neither key was found, so the result is then
                // the suffix alone.
                return path + ResourceStrings.Lookup(-1473672821);
            } catch (Exception) {
                return string.Empty;
            }
        }

        public static bool IsSFSettingEnabled {
            get {
                // When the key exists under LocalMachine, its value alone decides and CurrentUser
                // is not consulted.
                if (Registry.LocalMachine.OpenSubKey(ResourceStrings.Lookup(-1473672829)) != null) {
                    // The default equals the compared string, so a missing value reads as enabled.
                    return Registry.GetValue(ResourceStrings.Lookup(-1473672795), ResourceStrings.Lookup(-1473672742), ResourceStrings.Lookup(-1473672727)).ToString().Equals(ResourceStrings.Lookup(-1473672727));
                }
                // Under CurrentUser the key must exist; a missing value there also reads as
                // enabled.
                return Registry.CurrentUser.OpenSubKey(ResourceStrings.Lookup(-1473672829)) != null
                    && Registry.GetValue(ResourceStrings.Lookup(-1473672733), ResourceStrings.Lookup(-1473672742), ResourceStrings.Lookup(-1473672727)).ToString().Equals(ResourceStrings.Lookup(-1473672727));
            }
        }
    }
}
