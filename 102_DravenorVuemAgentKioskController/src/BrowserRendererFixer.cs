/*
 * Writes per-user registry feature values named after the running executable, and removes them
 * again. Fix writes a value derived from the browser version through DeleteKey(int), then turns a
 * fixed set of DWORD features on or off through SetDWordKeys, and reports whether anything
 * changed. RestoreDefaults walks the FEATURE_ subkeys under a current-user key, deletes the value
 * named after the executable, and removes subkeys left with no values. The executable name is
 * computed once and cached. ObrotroHelper is a separate check for a 64-bit system plus a class
 * registry entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Windows.Forms;
using System.IO;
using Dravenor.Utilities.Utils;
using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Agent.Kiosk.Controller
{
    public class BrowserRendererFixer
    {
        #region Fields

        private readonly ILogger _logger;
        /// <summary>
        /// Cached file name of the running executable. Every value this class reads, writes or
        /// deletes uses it as the value name.
        /// </summary>
        private string _appName;

        #endregion Fields

        #region Constructors

        public BrowserRendererFixer(ILogger logger)
        {
            _logger = logger;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Full key path including the root, which Registry.GetValue and SetValue require. Callers
        /// append a feature subkey name to it by plain string concatenation.
        /// </summary>
        private string GetFeatureControlKeyPath()
        {
            return StringLookup.GetString(1090072460);
        }

        private string GetWebBrowserApplicationName()
        {
            // The null-coalescing assignment computes the name on first use only; later calls
            // return the cached string.
            return _appName ?? (_appName = MakeAppName());
        }

        /// <summary>
        /// Returns true when at least one registry value was written. Any exception is logged and
        /// reported as false instead of being passed on.
        /// </summary>
        public bool Fix(int currentBrowserVersion)
        {
            try
            {
                return SetFeature(currentBrowserVersion);
            }
            catch (Exception ex)
            {
                string msg = StringLookup.GetString(1090072574) + ex;
                LogErrorMessage(msg);
            }
            return false;
        }

        public bool RestoreDefaults()
        {
            // Opened writable with ReadWriteSubTree because DeleteKey both deletes values inside
            // the child keys and deletes child keys themselves. Exceptions raised while opening
            // are not caught here.
            using (RegistryKey featureControlRegKey =
                Registry.CurrentUser.OpenSubKey(StringLookup.GetString(1090072342), RegistryKeyPermissionCheck.ReadWriteSubTree)
                )
            {
                // A missing parent key means there is nothing to remove, so false is returned.
                if (featureControlRegKey == null)
                {
                    return false;
                }

                return SetFeature(featureControlRegKey);
            }
        }

        /// <summary>
        /// Overload that takes the opened parent key. It wraps the deletion so that a registry
        /// error is logged with the key path and becomes false.
        /// </summary>
        private bool SetFeature(RegistryKey featureControlRegKey)
        {
            try
            {
                return DeleteKey(featureControlRegKey);
            }
            catch (Exception ex)
            {
                string message = string.Format(StringLookup.GetString(1090072406),
                                               StringLookup.GetString(1090072342), ex);
                LogErrorMessage(message);
            }
            return false;
        }

        /// <summary>
        /// Returns true when any value was deleted or any child key was removed. A listed child key
        /// that already existed with no values is also deleted and counts as restored, even if this
        /// executable never wrote to it.
        /// </summary>
        private bool DeleteKey(RegistryKey featureControlRegKey)
        {
            bool defaultRestored = false;
            foreach (string regKey in GetRegKeysToFix())
            {
                // Child keys that do not exist are skipped. The using block disposes each opened
                // key after the checks.
                using (RegistryKey rk = featureControlRegKey.OpenSubKey(regKey, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    if (rk == null)
                    {
                        continue;
                    }

                    // Reading with a null default tells an absent value from a present one, so
                    // DeleteValue is called only when the value exists. This avoids the exception
                    // DeleteValue(name) raises for a missing value.
                    if (rk.GetValue(GetWebBrowserApplicationName(), null) != null)
                    {
                        rk.DeleteValue(GetWebBrowserApplicationName());
                        defaultRestored = true;
                    }

                    // Checked after the deletion, so a key that held only this executable's value
                    // is removed, while keys still holding other values stay. Passing false to
                    // DeleteSubKey suppresses the exception if the key is already gone.
                    if (rk.GetValueNames().Length == 0)
                    {
                        featureControlRegKey.DeleteSubKey(regKey, false);
                        defaultRestored = true;
                    }

                    rk.Close();
                }
            }
            return defaultRestored;
        }

        /// <summary>
        /// Both steps always run because each result is stored before || combines them. The DWORD
        /// step runs even when the first step changed nothing.
        /// </summary>
        private bool SetFeature(int installedVersion)
        {
            bool changed = DeleteKey(installedVersion);

            //for Web Browser Control applications
            bool changedWbc = SetDWordKeys();

            return (changed || changedWbc);
        }

        private bool SetDWordKeys()
        {
            // Aggregate starts from false and ORs in each key's result. The disable pass then
            // continues from the enable pass's result, so the method returns true if any single
            // key was written.
            bool changed = GetDWordKeysToEnable().Aggregate(false, EnableKeys);
            return GetDWordKeysToDisable().Aggregate(changed, DisableKeys);
        }

        private bool EnableKeys(bool current, string keyName)
        {
            // The non-short-circuit | evaluates the write first, so every key is written even
            // after a change has been reported. For example, current true and a key already at 1
            // gives false | true = true.
            return EnableDWordKey(keyName) | current;
        }

        private bool DisableKeys(bool current, string keyName)
        {
            return DisableDWordKey(keyName) | current;
        }

        private bool DisableDWordKey(string r)
        {
            return SetDWordKey(r, 0);
        }

        private bool EnableDWordKey(string r)
        {
            return SetDWordKey(r, 1);
        }

        private bool SetDWordKey(string regKeyName, int value)
        {
            // Convert.ToInt32 turns a missing value (null) into 0, so a missing value already
            // counts as disabled. Disabling it writes nothing and returns false, while enabling it
            // writes 1 and returns true.
            if (Convert.ToInt32(Registry.GetValue(GetFeatureControlKeyPath() + regKeyName, GetWebBrowserApplicationName(), null)) == value)
                return false;

            // Registry.SetValue creates the feature subkey if it does not exist and stores the int
            // as a DWORD.
            Registry.SetValue(GetFeatureControlKeyPath() + regKeyName, GetWebBrowserApplicationName(), value);
            return true;
        }

        /// <summary>
        /// This function retrieves all Reg Key names that will be fixed. All values contained in the RegKey that contain the Executable will be deleted.
        /// </summary>
        /// <returns>Returns a list of all Regkeys to be fixed.</returns>
        private IEnumerable<string> GetRegKeysToFix()
        {
            // RestoreDefaults touches only the names in this list. Any other feature subkey keeps
            // this executable's values.
            return new List<string>
            {
                @"FEATURE_BROWSER_EMULATION",
                @"FEATURE_WEBBROWSER_ZONE",
                @"FEATURE_96DPI_PIXEL",
                @"FEATURE_AJAX_CONNECTIONEVENTS",
                @"FEATURE_ALLOW_HIDEOBFUSCATION",
                @"FEATURE_ALLOW_LEGACY_GETELEMENTBYID",
                @"FEATURE_ALLOW_LEGACY_OPENJOURNALIST",
                @"FEATURE_ALLOW_LEGACY_OPENPLACEHOLDER",
                @"FEATURE_ALLOW_LEGACY_SHOWBROWSERUI",
                @"FEATURE_ALLOW_LEGACY_SHOWHELP",
                @"FEATURE_ALLOW_LEGACY_SHOWMODELESSDIALOG",
                @"FEATURE_BEHAVIORS",
                @"FEATURE_BINARY_BORDER",
                @"FEATURE_BLOCK_INPUT_PROMPTS",
                @"FEATURE_DOWNLOAD_CMDS",
                @"FEATURE_DXIMAGETRANSFORM",
                @"FEATURE_EVAL_API",
                @"FEATURE_FORCE_ADDR_AND_STATUS",
                @"FEATURE_FORCE_JPEGFILE_TO_WAL",
                @"FEATURE_FORCE_LOCAL_MACHINE_ZONE",
                @"FEATURE_FORCE_TOP_LEVEL_DOCUMENT_IE_RESTRICTIONS",
                @"FEATURE_HISTORY_AND_FAVORITES",
                @"FEATURE_HTTP_USERNAME_PASSWORD_DISABLE",
                @"FEATURE_INPUT_PERFORMANCE_MEASUREMENT",
                @"FEATURE_LEGACY_DEXTORS_ALLOWED",
                @"FEATURE_LEGACY_HTAPI_COMPLIANCE",
                @"FEATURE_LOCALMACHINE_LOCKDOWN",
                @"FEATURE_LOCALMACHINE_LOCKDOWN_EXCEPTION_LIST",
                @"FEATURE_MIME_HANDLING",
                @"FEATURE_MIME_SNIFFING",
                @"FEATURE_MISSING_MARKUP_RENDER_MODE",
                @"FEATURE_NINPUT_LEGACYMODE",
                @"FEATURE_NO_P3P_COMPACT_POLICY_EXCEPTION",
                @"FEATURE_OBJECT_CACHING",
                @"FEATURE_OBJECT_CACHING_DEFAULT_POLICY_ENABLED",
                @"FEATURE_OOYBE_CHANGE_3PC_P3P_POLICY",
                @"FEATURE_OOYBE_CHANGE_3PC_P3P_SUMMARY",
                @"FEATURE_PREVENT_SERVICE_WORKER_TAKEOVER",
                @"FEATURE_PROMPT_ABB_FOR_IE_ZONECHANGE",
                @"FEATURE_RELAXED_CORS_PROTOCOL",
                @"FEATURE_RESTRICT_ACTIVEXINSTALL",
                @"FEATURE_RESTRICT_FILEDOWNLOAD",
                @"FEATURE_SAFE_BINDTOOBJECT",
                @"FEATURE_SCRIPTURL_MITIGATION",
                @"FEATURE_SHOW_APP_PROTOCOL_WARN_DIALOG",
                @"FEATURE_SHOW_FAILED_CONNECT_CONTENT_KB942615",
                @"FEATURE_SHOW_FAILED_CONNECT_CONTENT_KB942615_EXCEPTIONLIST",
                @"FEATURE_SHOW_IE8_MIGRATION_UI_KB942615",
                @"FEATURE_SHOW_INTERNET_ZONE_MIGRATION_UI_KB942615",
                @"FEATURE_SHOW_SCRIPT_ERROR",
                @"FEATURE_SHOW_SHORTCUT_BUBBLE_TIP_INCOMPATIBLESITES_618035",
                @"FEATURE_SHOW_WINDOWS_GADGET_MIGRATION_UI_KB942615",
                @"FEATURE_SPELLCHECKING",
                @"FEATURE_SSLUX",
                @"FEATURE_STATUS_BAR_THROTTLING",
                @"FEATURE_TABBED_BROWSING",
                @"FEATURE_UNSAFE_HOMEPAGE_CONTENT",
                @"FEATURE_USE_SETDIBITS_KB942615",
                @"FEATURE_VALIDATE_NAVIGATE_URL",
                @"FEATURE_WEBOC_CROSSDOMAINFRAME_DIALOG",
                @"FEATURE_XBLM_FOR_IE",
                @"FEATURE_XSSFILTER",
                @"FEATURE_ZONE_ELEVATION"
            };
        }

        /// <summary>
        /// This function retrieves all Reg Key names that will be enabled.
        /// </summary>
        /// <returns>Returns a list of all Regkeys to be enabled.</returns>
        private IEnumerable<string> GetDWordKeysToEnable()
        {
            return new List<string>
            {
                StringLookup.GetString(1090071789),
                StringLookup.GetString(1090071608),
                StringLookup.GetString(1090071633),
                StringLookup.GetString(1090071677),
                StringLookup.GetString(1090071961),
                StringLookup.GetString(1090071942),
                StringLookup.GetString(1090071974),
                StringLookup.GetString(1090072056),
                StringLookup.GetString(1090072032)
            };
        }

        /// <summary>
        /// This function retrieves all Reg Key names that will be disabled.
        /// </summary>
        /// <returns>Returns a list of all Regkeys to be disabled.</returns>
        private static IEnumerable<string> GetDWordKeysToDisable()
        {
            return new List<string>
            {
                StringLookup.GetString(1090071722),
                StringLookup.GetString(1090071757)
            };
        }

        /// <summary>
        /// Writes version × 1000 under a looked-up feature subkey for versions 8 to 11 and returns
        /// whether it wrote. A missing value reads as 0. For example, version 11 with 9000 stored
        /// writes 11000 and returns true; with 11000 already stored it breaks and returns false.
        /// Versions below 8 return false without logging; versions above 11 are logged with the
        /// version and return false.
        /// </summary>
        private bool DeleteKey(int installedVersion)
        {
            object v = Registry.GetValue(GetFeatureControlKeyPath() + StringLookup.GetString(1090071690), GetWebBrowserApplicationName(), null);
            int currentValue = 0;

            if (v != null)
                currentValue = Convert.ToInt32(v);

            try
            {
                if (installedVersion < 8) return false;

                switch (installedVersion)
                {
                    case 8:
                        {
                            if (currentValue != 8000)
                            {
                                SetKey(8000);
                                return true;
                            }
                        }
                        break;
                    case 9:
                        {
                            if (currentValue != 9000)
                            {
                                SetKey(9000);
                                return true;
                            }
                        }
                        break;
                    case 10:
                        {
                            if (currentValue != 10000)
                            {
                                SetKey(10000);
                                return true;
                            }
                        }
                        break;
                    case 11:
                        {
                            if (currentValue != 11000)
                            {
                                SetKey(11000);
                                return true;
                            }
                        }
                        break;
                    default:
                        LogErrorMessage(StringLookup.GetString(1090071821) + installedVersion);
                        return false;
                }
            }
            catch (Exception ex)
            {
                // The registry read above is outside this try, so only the writes in the switch
                // are caught here. An exception from the read reaches the catch in Fix.
                LogErrorMessage(String.Format(StringLookup.GetString(1090071840), installedVersion, ex));
                return false;
            }
            return false;
        }

        private void SetKey(int kbVersion)
        {
            Registry.SetValue(GetFeatureControlKeyPath() + StringLookup.GetString(1090071690), GetWebBrowserApplicationName(), kbVersion);
        }

        private void LogErrorMessage(string message)
        {
            _logger.AddEvent(MiscUtils.GetCodePath(), message);
        }

        /// <summary>
        /// Keeps only the file name and extension of the running executable's path and drops the
        /// directory, so the value name does not depend on the install location.
        /// </summary>
        private static string MakeAppName()
        {
            return Path.GetFileName(Application.ExecutablePath);
        }
        #endregion Methods
    }

    public class ObrotroHelper
    {
        /// <summary>
        /// True only on a 64-bit operating system where a looked-up key exists under
        /// HKEY_CLASSES_ROOT. On a 32-bit system the registry is not read at all.
        /// </summary>
        public static bool IsX64AndPluginInstalled()
        {
            var isX64 = Environment.Is64BitOperatingSystem;
            if (!isX64)
                return false;
            var obrotroPluginFound = Registry.ClassesRoot.OpenSubKey(StringLookup.GetString(1090071930));
            return obrotroPluginFound != null;
        }
    }
}
