/*
 * Applies one user's environmental settings by writing DWORD and string values into that user's
 * hive under HKEY_USERS, keyed by SID. ExecuteEntityPolicySettings loads the current and applied
 * settings from the data repository. It then takes each current setting that is not in
 * PreviousSettings and dispatches it by name to a private writer, which opens its own subkey,
 * writes or deletes values, and closes that subkey. Many writers ignore the setting that triggered
 * them and look up related entries in CurrentSettings, so CurrentSettings must be filled before
 * any writer runs. Paired settings are guarded so that their shared writer runs only once per
 * pass. After the loop, a final step reopens the keys and may set a version value under the
 * Explorer path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Libraries.Policies.Controllers.AgentHost
{
    using Common = Dravenor.Vuem.Common;

    /// <summary>
    /// Controller for the environmental-settings entity, typed on VUEMEnvironmentalSetting. Every
    /// registry write goes through the user hive opened from SidString, never through the machine
    /// hive directly.
    /// </summary>
    public class VuemEnvironmentalSettingsController : VuemUserPoliciesController<VUEMEnvironmentalSetting>
    {
        /// <summary>
        /// The base constructor runs first with the SID, item name, logger and service settings.
        /// This body then marks the entity type and task type that this controller reports.
        /// </summary>
        public VuemEnvironmentalSettingsController(string sidString, string itemName, ILogger logger, IAgentServiceSettings agentServiceSettings) : base(sidString, itemName, logger, agentServiceSettings)
        {
            Entity = VuemEntityType.EnvironmentalSettings;
            TaskType = VuemAgentTaskType.PollForSettings;
        }

        /// <summary>
        /// Returns false when the base key is missing, when any writer throws, or when the
        /// post-loop warnings step fails. Otherwise it returns true, including when no setting has
        /// changed.
        /// </summary>
        protected override bool ExecuteEntityPolicySettings()
        {
            // Starts as true and is cleared only by a caught exception from a writer. Later
            // settings are still processed after one of them fails.
            var succeeded = true;

            //list of item settings currently set in DB
            CurrentSettings = AgentServiceSettings.DataRepository.EnvironmentalSettings.Where(CurrentSettingsFilter).ToList();
            //list of item settings applied previously
            AppliedSettings = AgentServiceSettings.DataRepository.EnvironmentalSettings.Where(AppliedSettingsFilter).ToList();

            // One-shot guards, one for each pair or triple of case labels below. Each guard makes
            // its shared writer run once per call, because that writer reads all the values of its
            // group from CurrentSettings anyway. Every guard starts false on each call, so a new
            // poll writes again.
            var iconsStyleValueChanged = false;
            var notificationBeginValueChanged = false;
            var customMessageBeginValueChanged = false;
            var customMessageEndValueChanged = false;
            var displayProgressBeginValueChanged = false;
            var displayProgressEndValueChanged = false;
            var displayErrorsBeginValueChanged = false;
            var displayErrorsEndValueChanged = false;
            var emptyCustomMessageBeginValueChanged = false;
            var emptyCustomMessageEndValueChanged = false;

            //s contains items to create or update
            foreach (var s in CurrentSettings)
            {
                // Only settings that Contains does not find in PreviousSettings are written, so
                // unchanged entries cause no registry traffic. Whether a changed value counts as a
                // new entry depends on the equality that the setting type defines.
                if (!PreviousSettings.Contains(s))
                {
                    var settingValueApplied = true;
                    // Marks that at least one setting went through a writer on this pass. The flag
                    // is set before the write is attempted, so it is set even if the write later
                    // fails.
                    SettingUpdated = true;

                    // In debug mode only the setting name is logged, never its value.
                    if (AgentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                        Logger.AddWarning(MiscUtils.GetCodePath(), "Value of environmental setting " + s.Name);


                    // The user's hive is opened writable for each changed setting, and the finally
                    // block closes it again before the next iteration.
                    var usersKey = Registry.Users.OpenSubKey(SidString, true);
                    // The base path must already exist. It is never created here. If it is
                    // missing, the method logs and returns false at once, so the remaining
                    // settings and the post-loop step are all skipped for this call.
                    if (usersKey.OpenSubKey(VuemEnvironmentalSetting.RegistryBasePath, true) == null)
                    {
                        Logger.AddException(MiscUtils.GetCodePath(), "Environmental Setting - Base Key " + VuemEnvironmentalSetting.RegistryBasePath + " does not exist");
                        return false;
                    }
                    // esKey is the base-path subkey. Writers that store values under it receive
                    // esKey, and writers whose paths start at the hive root receive usersKey.
                    var esKey = usersKey.OpenSubKey(VuemEnvironmentalSetting.RegistryBasePath, true);

                    try
                    {
                        // Dispatch is by exact name match on the setting. Names with no case fall
                        // to default, which changes nothing and leaves the setting counted as
                        // applied.
                        switch (s.Name)
                        {
                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_X_LOCAL_SHELL_FOLDERS:
                                // This writer only writes on Windows XP, but it creates the
                                // Explorer subkey on every OS before checking the version.
                                DisableExplorerUserRegistrySubKey(esKey, s);
                                break;

                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_IMPROVED_FOLDER_LOAD_TIMES:
                                CreateDisableFastFolderSize(esKey, s);

                                break;

                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_XENAPP_PRINTER_DRIVER_NAMING_CONVENTION:
                                CreatePrintDriverNamingConvention(esKey, s);
                                break;

                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_XENAPP_PRINTER_NAMING_CONVENTION:
                                CreatePrintProcessorNamingConvention(esKey, s);
                                break;

                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_CLASSIC_CONTROLS:
                                // Receives the hive root, not esKey, because the classic-controls
                                // path starts at the root. The writer reads its value from
                                // CurrentSettings rather than from s.
                                CreateClassicControls(usersKey);
                                break;

                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_WORKING_DIRECTORY_FALLBACK:

                                ChangeWorkingDirectoryFallback(esKey, s);
                                break;

                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_DISABLE_DEBUG_LOG:

                                CreateDisableDebugLog(esKey, s);
                                break;

                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_ENABLE_NOROAMING_APPDATA:

                                CreateEnableNoRoamingAppdata(esKey, s);
                                break;

                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_ENABLE_CLASSIC_START_MENU:

                                CreateEnableMenuNameClassic(esKey, s);
                                break;

                            // Both names feed the same writer, which reads the on/off flag and the
                            // data string together. Example: if both entries changed, the first
                            // one that is met writes both values and the second is skipped by
                            // iconsStyleValueChanged.
                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_RUN_SERVICE_HKCU:
                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_RUN_SERVICE_HKCU_VALUE:
                                if (iconsStyleValueChanged == false)
                                {
                                    ExternalHKCUCleanupOnRestartWarnings(usersKey);
                                    iconsStyleValueChanged = true;
                                }
                                break;

                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_X_LOGON_NOTIFICATION:
                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_X_LOGON_NOTIFICATION_ICONBAR:
                                if (notificationBeginValueChanged == false)
                                {
                                    SystemLogonNotificationSubKey(esKey);
                                    notificationBeginValueChanged = true;
                                }
                                break;

                            // Three names share one writer, because the caption flag, the text and
                            // the style setting are all read inside
                            // CreateRegistryWinlogonShhellPath.
                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_X_LOGON_SHOW_LEGAL_NOTICE:
                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_LEGAL_NOTICE_CAPTION:
                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_LEGAL_NOTICE_TEXT:
                                if (customMessageBeginValueChanged == false)
                                {
                                    CreateRegistryWinlogonShhellPath(esKey);

                                    // The second copy of the legal-notice values, stored under the
                                    // run subpath at the hive root, is written only on Windows XP.
                                    if (VersionInfo.IsWindowsXp())
                                        DisableUserRegistrySubKey(usersKey);

                                    customMessageBeginValueChanged = true;
                                }
                                break;

                            // This pair and the next pair both read the same two settings,
                            // RUNONCE_HKLM as the flag and RUNONCE_HKCU as the list. Each pair
                            // writes a different bitmask value under the Explorer path.
                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_NO_ACTIVESETUP:
                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_NO_ACTIVESETUP_LIST:
                                if (customMessageEndValueChanged == false)
                                {
                                    CreateNoActiveSetup(esKey);
                                    customMessageEndValueChanged = true;
                                }
                                break;

                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_NO_CIREGISTER:
                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_NO_CIREGISTER_LIST:
                                if (displayProgressBeginValueChanged == false)
                                {
                                    CreateNoCiRegister(esKey);
                                    displayProgressBeginValueChanged = true;
                                }
                                break;

                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_RUN_AUTOEXEC:
                                // Passes esKey, so the value lands under the base path's Obrotro
                                // subpath, which is created if it is absent.
                                CreateDisableAutoExecNt(esKey, s);
                                break;

                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_RUNONCE_HKLM:
                                // Below Vista nothing is written, yet the setting still counts as
                                // applied because no exception occurs.
                                if (VersionInfo.IsWindowsVistaOrGreater())
                                    CreateDisableRunOnceHKLM(esKey, s);
                                break;

                            // The four run-related writers below open subpaths from the hive root
                            // without creating them. If a subpath is missing they silently do
                            // nothing.
                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_ENABLE_RUN_SERVICE_HKLM:
                                CreateDisableRunServiceHklm(usersKey, s);
                                break;

                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_RUN_HKCU:
                                CreateDisableRunHkcu(usersKey, s);
                                break;

                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_RUNONCE_HKCU:
                                CreateDisableRunOnceHKCU(usersKey, s);
                                break;

                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_RUN_HKLM:
                                CreateDisableRunHklm(usersKey, s);
                                break;

                            // The writer reads STATUS_BAR_DISCONNECT and CUSTOM_DISCONNECT, not
                            // the two names that trigger it here. A change to either label writes
                            // whatever those two entries hold.
                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_X_LOGON_USERNAME:
                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_LOG_APPLICATION_LAUNCH:
                                if (displayProgressEndValueChanged == false)
                                {
                                    LogonUserName(usersKey);
                                    displayProgressEndValueChanged = true;
                                }
                                break;

                            // Both labels trigger the same writer. Its output depends on the
                            // ENABLE_RUNONCE_HKCU and IMPROVED_FOLDER_LOAD_TIMES values, not on
                            // the label that matched.
                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_ENABLE_RUN_HKCU:
                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_DISABLED_BALLOON_POPUP:
                                if (displayErrorsBeginValueChanged == false)
                                {
                                    CreateUsersDisableRunHKCU(usersKey);
                                    displayErrorsBeginValueChanged = true;
                                }
                                break;

                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_ENABLE_RUNONCE_HKCU:
                            // The writer catches and logs its own SetValue failures. Only a
                            // missing or unparsable lookup outside its try reaches the catch below
                            // and marks the setting as failed.
                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_RUN_AUTOEXECBAT:
                                if (displayErrorsEndValueChanged == false)
                                {
                                    CreateUsersDisableRunOnceHKCU(usersKey);
                                    displayErrorsEndValueChanged = true;
                                }
                                break;

                            // LogonDomain always writes a string, either the configured domain or
                            // a default one. It never deletes the value.
                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_X_LOGON_DOMAIN:
                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_EMULATE_CLIENT_OS_ON_XENAPP:
                                if (emptyCustomMessageBeginValueChanged == false)
                                {
                                    LogonDomain(usersKey);
                                    emptyCustomMessageBeginValueChanged = true;
                                }
                                break;

                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_XENAPP_WINDOW_TITLE_BAR_SETTINGS:
                            case Common.Libraries.VuemEnvironmentalSetting.SETTING_DISABLE_FLASH_TAN_HOOK:
                                // The guard is set only when the OS check passes. Below Vista
                                // neither label ever calls the writer.
                                if (VersionInfo.IsWindowsVistaOrGreater() && emptyCustomMessageEndValueChanged == false)
                                {
                                    DisableSessionsSubKey(usersKey);
                                    emptyCustomMessageEndValueChanged = true;
                                }
                                break;
                            // Undefined names are logged only in debug mode and are not treated as
                            // failures.
                            default:

                                if (AgentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                                    Logger.AddWarning(MiscUtils.GetCodePath(), "Setting is not a defined setting " + s.Name);

                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.AddException(MiscUtils.GetCodePath(), e.Message);

                        succeeded = false;
                        settingValueApplied = false;
                    }
                    finally
                    {
                        // Closes the handles from this iteration whether or not the writer threw,
                        // so no handle outlives one setting.
                        esKey.Close();
                        usersKey.Close();
                    }

                    // A failed setting is taken out of AppliedSettings, so that list keeps only
                    // the settings whose writer finished without throwing.
                    if (!settingValueApplied)
                        AppliedSettings.Remove(s);
                }
            }

            // Runs on every call, even when no setting changed, with fresh handles that the using
            // statements dispose.
            using (var usersKey = Registry.Users.OpenSubKey(SidString, true))
            using (var esKey = usersKey.OpenSubKey(VuemEnvironmentalSetting.RegistryBasePath, true))
            {
                try
                {
                    // If no current setting has this name, FirstOrDefault yields null and reading
                    // Value throws. The catch below then makes the whole call return false.
                    var warningsEnabledSetting = CurrentSettings.FirstOrDefault(s => s.Name == Common.Libraries.VuemEnvironmentalSetting.SETTING_DISPLAY_WARNINGS_IF_CLEANUP_ON_RESTART_FAILS);
                    // Example: the value "1" triggers the write, "0" skips it, and "yes" throws a
                    // FormatException, which returns false.
                    if (int.Parse(warningsEnabledSetting.Value) == 1)
                    {
                        CreateEmulateClientOsVersionOnServer(esKey);
                    }
                }
                catch (Exception ex)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), ex.Message);

                    // Returns false even if every setting in the loop succeeded, so a failure at
                    // this step overrides succeeded.
                    return false;
                }
            }

            // False means at least one writer threw. The setting that failed has already been
            // removed from AppliedSettings.
            return succeeded;
        }


        /// <summary>
        /// Writes an inverted flag under the classic-controls subpath at the hive root. It does
        /// this only on Windows 8.1 or later; on earlier systems it returns without touching the
        /// registry.
        /// </summary>
        private void CreateClassicControls(RegistryKey p)
        {
            if (!VersionInfo.IsWindows81OrGreater())
                return;
            CreateRegistrySubKeyIfNotExists(p, VuemEnvironmentalSetting.RegistryClassicsSubPath);
            var classicsKey = p.OpenSubKey(VuemEnvironmentalSetting.RegistryClassicsSubPath, true);
            // The value is looked up by name instead of being passed in. If the setting is absent,
            // this line throws before the null check on the key.
            var nValue = CurrentSettings.FirstOrDefault(s => s.Name == Common.Libraries.VuemEnvironmentalSetting.SETTING_CLASSIC_CONTROLS).Value;
            if (classicsKey == null)
                return;

            // Inverts the stored value. The text "1" writes 0, any other unsigned number such as
            // "0" or "2" writes 1, and non-numeric text throws.
            classicsKey.SetValue(
                VuemEnvironmentalSetting.RegitryNameValue,
                (uint.Parse(nValue) == 1) ? 0 : 1, RegistryValueKind.DWord);
            classicsKey.Close();
        }

        /// <summary>
        /// Sets the version value under the Explorer path of the base key to 1 when it is absent or
        /// 0. An existing non-zero value, such as 3, is left unchanged.
        /// </summary>
        private static void CreateEmulateClientOsVersionOnServer(RegistryKey p)
        {
            using (var componentsKey = p.OpenSubKey(VuemEnvironmentalSetting.ExplorerRegistryPath, true))
            {
                // If the Explorer path is missing, nothing is created and the method just returns.
                if (componentsKey == null)
                    return;


                // GetValue is called twice. The second call runs only when the first found a
                // value, and uint.Parse of its text throws if the stored data is not a
                // non-negative integer.
                if (componentsKey.GetValue(VuemEnvironmentalSetting.RegistryObrotroAgentVersionName, null) == null ||
                    uint.Parse(componentsKey.GetValue(VuemEnvironmentalSetting.RegistryObrotroAgentVersionName, null).ToString()) == 0)
                {
                    componentsKey.SetValue(VuemEnvironmentalSetting.RegistryObrotroAgentVersionName, 1, RegistryValueKind.DWord);
                }

            }
        }

        /// <summary>
        /// Copies the setting's numeric text straight into a DWORD under the base key's Obrotro
        /// path, creating the subkey first so that OpenSubKey normally succeeds.
        /// </summary>
        private void CreateDisableFastFolderSize(RegistryKey p, VUEMEnvironmentalSetting setting)
        {
            CreateRegistrySubKeyIfNotExists(p, VuemEnvironmentalSetting.ObrotroRegistryPath);
            var explorerKey = p.OpenSubKey(VuemEnvironmentalSetting.ObrotroRegistryPath, true);
            if (explorerKey == null)
                return;

            explorerKey.SetValue(VuemEnvironmentalSetting.RegistryFolderDescriptionSilentlyProcessName,
                uint.Parse(setting.Value), RegistryValueKind.DWord);
            explorerKey.Close();
        }

        /// <summary>
        /// Writes four values under the run subpath at the hive root, a DWORD and a string form of
        /// two numbers. It does not create the subkey and returns if it is absent.
        /// </summary>
        private void CreateUsersDisableRunOnceHKCU(RegistryKey p)
        {
            var explorerKey = p.OpenSubKey(VuemEnvironmentalSetting.RegistryRunSubPath, true);
            if (explorerKey == null)
                return;
            // Both lookups run outside the try, so a missing setting throws to the caller's catch
            // rather than being logged here.
            var vuemEnvrionmentalSetting = CurrentSettings.FirstOrDefault(s => s.Name == Common.Libraries.VuemEnvironmentalSetting.SETTING_ENABLE_RUNONCE_HKCU).Value;
            var nValue = CurrentSettings.FirstOrDefault(s => s.Name == Common.Libraries.VuemEnvironmentalSetting.SETTING_IMPROVED_FOLDER_LOAD_TIMES).Value;
            try
            {
                // Example: ENABLE_RUNONCE_HKCU "1" with IMPROVED_FOLDER_LOAD_TIMES "300" writes 1
                // and 300. With "0", it writes 0 and the fallback 20000.
                explorerKey.SetValue(VuemEnvironmentalSetting.RegistryFriendlyTypeSilentlyProcessName, uint.Parse(vuemEnvrionmentalSetting), RegistryValueKind.DWord);
                explorerKey.SetValue(VuemEnvironmentalSetting.RegistryFolderTypeSilentlyProcessName, (MiscUtils.IntToBool(int.Parse(vuemEnvrionmentalSetting))) ? uint.Parse(nValue) : 20000, RegistryValueKind.DWord);
                // With RegistryValueKind.String the uint is stored as its decimal text, so "1" and
                // "300" appear as strings.
                explorerKey.SetValue(VuemEnvironmentalSetting.RegistryFriendlyTypeSilentlyProcessTextName, uint.Parse(vuemEnvrionmentalSetting), RegistryValueKind.String);
                explorerKey.SetValue(VuemEnvironmentalSetting.RegistryFolderTypeSilentlyProcessTextName, (MiscUtils.IntToBool(int.Parse(vuemEnvrionmentalSetting))) ? uint.Parse(nValue) : 20000, RegistryValueKind.String);
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
            finally
            {
                explorerKey.Close();
            }
        }

        /// <summary>
        /// Writes a single DWORD under the run subpath at the hive root. It is driven by the same
        /// two settings as CreateUsersDisableRunOnceHKCU, but its fallback is 400 instead of 20000.
        /// </summary>
        private void CreateUsersDisableRunHKCU(RegistryKey p)
        {
            var explorerKey = p.OpenSubKey(VuemEnvironmentalSetting.RegistryRunSubPath, true);
            if (explorerKey == null)
                return;
            var vuemEnvrionmentalSetting = CurrentSettings.FirstOrDefault(s => s.Name == Common.Libraries.VuemEnvironmentalSetting.SETTING_ENABLE_RUNONCE_HKCU).Value;
            var nValue = CurrentSettings.FirstOrDefault(s => s.Name == Common.Libraries.VuemEnvironmentalSetting.SETTING_IMPROVED_FOLDER_LOAD_TIMES).Value;


            // Example: ENABLE_RUNONCE_HKCU "1" with IMPROVED_FOLDER_LOAD_TIMES "250" writes 250,
            // while "0" writes 400. There is no local try, so parse errors reach the caller's
            // catch.
            explorerKey.SetValue(VuemEnvironmentalSetting.RegistryIgnoreRemovableLinkRestrictionsName,
                (uint)((MiscUtils.IntToBool(int.Parse(vuemEnvrionmentalSetting))) ? uint.Parse(nValue) : 400), RegistryValueKind.DWord);
            explorerKey.Close();
        }

        /// <summary>
        /// Writes the setting's numeric text as a DWORD under the Explorer path of the base key,
        /// creating that subkey first if needed.
        /// </summary>
        private void CreateEnableNoRoamingAppdata(RegistryKey p, VUEMEnvironmentalSetting setting)
        {
            CreateRegistrySubKeyIfNotExists(p, VuemEnvironmentalSetting.ExplorerRegistryPath);
            var explorerKey = p.OpenSubKey(VuemEnvironmentalSetting.ExplorerRegistryPath, true);
            if (explorerKey == null)
                return;

            explorerKey.SetValue(VuemEnvironmentalSetting.RegistryLogOffDisplayNameName,
                uint.Parse(setting.Value), RegistryValueKind.DWord);

            explorerKey.Close();
        }

        /// <summary>
        /// Same pattern as CreateEnableNoRoamingAppdata, but it writes a different value name under
        /// the same Explorer path.
        /// </summary>
        private void CreateDisableDebugLog(RegistryKey p, VUEMEnvironmentalSetting setting)
        {
            CreateRegistrySubKeyIfNotExists(p, VuemEnvironmentalSetting.ExplorerRegistryPath);
            var explorerKey = p.OpenSubKey(VuemEnvironmentalSetting.ExplorerRegistryPath, true);
            if (explorerKey == null)
                return;

            explorerKey.SetValue(VuemEnvironmentalSetting.RegistryLogOffDisplayTimerName,
                uint.Parse(setting.Value), RegistryValueKind.DWord);

            explorerKey.Close();
        }

        /// <summary>
        /// Writes an inverted DWORD under the Explorer path. When IntToBool reports true for the
        /// parsed value it writes 0, otherwise 1.
        /// </summary>
        private void ChangeWorkingDirectoryFallback(RegistryKey p, VUEMEnvironmentalSetting setting)
        {
            CreateRegistrySubKeyIfNotExists(p, VuemEnvironmentalSetting.ExplorerRegistryPath);
            var explorerKey = p.OpenSubKey(VuemEnvironmentalSetting.ExplorerRegistryPath, true);
            if (explorerKey == null)
                return;

            explorerKey.SetValue(VuemEnvironmentalSetting.RegistryLogOffRebootTimerOnCancelName,
                MiscUtils.IntToBool(int.Parse(setting.Value)) ? 0 : 1, RegistryValueKind.DWord);

            explorerKey.Close();
        }

        /// <summary>
        /// Writes the printer-name format number as a DWORD under the Obrotro path of the base key.
        /// The path is created first if it is missing.
        /// </summary>
        private void CreatePrintProcessorNamingConvention(RegistryKey p, VUEMEnvironmentalSetting setting)
        {
            CreateRegistrySubKeyIfNotExists(p, VuemEnvironmentalSetting.ObrotroRegistryPath);
            var obrotroKey = p.OpenSubKey(VuemEnvironmentalSetting.ObrotroRegistryPath, true);
            if (obrotroKey == null)
                return;

            obrotroKey.SetValue(VuemEnvironmentalSetting.RegistryPrinterNameFormatValueName, uint.Parse(setting.Value), RegistryValueKind.DWord);
            obrotroKey.Close();
        }

        /// <summary>
        /// Same as CreatePrintProcessorNamingConvention, but it writes the driver-name format
        /// value.
        /// </summary>
        private void CreatePrintDriverNamingConvention(RegistryKey p, VUEMEnvironmentalSetting setting)
        {
            CreateRegistrySubKeyIfNotExists(p, VuemEnvironmentalSetting.ObrotroRegistryPath);
            var obrotroKey = p.OpenSubKey(VuemEnvironmentalSetting.ObrotroRegistryPath, true);
            if (obrotroKey == null)
                return;

            obrotroKey.SetValue(VuemEnvironmentalSetting.RegistryPrinterDriverNameFormatValueName,
                uint.Parse(setting.Value), RegistryValueKind.DWord);
            obrotroKey.Close();
        }


        #region Policy Methods

        /// <summary>
        /// The paths used by these static writers start at the hive root and are never created. The
        /// inverted flag is written only if the subkey already exists.
        /// </summary>
        private static void CreateDisableRunHklm(RegistryKey p, VUEMEnvironmentalSetting setting)
        {
            var runKey = p.OpenSubKey(VuemEnvironmentalSetting.RegistryRunHklmSubPath, true);
            if (runKey == null)
                return;

            // Example: the setting "1" gives 0 and "0" gives 1, assuming IntToBool maps the parsed
            // integer to on/off.
            runKey.SetValue(VuemEnvironmentalSetting.RegitryDisableHklmRunValue,
                (MiscUtils.IntToBool(int.Parse(setting.Value))) ? 0 : 1, RegistryValueKind.DWord);

            runKey.Close();
        }

        /// <summary>
        /// Writes an inverted DWORD under the run subpath at the hive root. It uses the same
        /// mapping as CreateDisableRunHklm but a different value name.
        /// </summary>
        private static void CreateDisableRunHkcu(RegistryKey p, VUEMEnvironmentalSetting setting)
        {
            var runKey = p.OpenSubKey(VuemEnvironmentalSetting.RegistryRunSubPath, true);
            if (runKey == null)
                return;

            runKey.SetValue(VuemEnvironmentalSetting.RegitryDisableHkcuRunValue,
                (MiscUtils.IntToBool(int.Parse(setting.Value))) ? 0 : 1, RegistryValueKind.DWord);

            runKey.Close();
        }

        /// <summary>
        /// Writes its inverted flag under the same run subpath as the HKCU variant, with a distinct
        /// value name. The subpath is never created.
        /// </summary>
        private static void CreateDisableRunServiceHklm(RegistryKey p, VUEMEnvironmentalSetting setting)
        {
            var runKey = p.OpenSubKey(VuemEnvironmentalSetting.RegistryRunSubPath, true);
            if (runKey == null)
                return;

            runKey.SetValue(VuemEnvironmentalSetting.RegitryDisableServicesHklmRunValue,
                (MiscUtils.IntToBool(int.Parse(setting.Value))) ? 0 : 1, RegistryValueKind.DWord);

            runKey.Close();
        }

        /// <summary>
        /// Unlike its neighbours, this writer stores the parsed number as is, with no inversion.
        /// </summary>
        private static void CreateDisableRunOnceHKCU(RegistryKey p, VUEMEnvironmentalSetting setting)
        {
            var runKey = p.OpenSubKey(VuemEnvironmentalSetting.RegistryRunSubPath, true);
            if (runKey == null)
                return;

            runKey.SetValue(VuemEnvironmentalSetting.RegistryDelayedApplicationsName,
                uint.Parse(setting.Value), RegistryValueKind.DWord);

            runKey.Close();
        }

        /// <summary>
        /// Called only on Vista or later. It writes the setting's number as a DWORD under the
        /// Obrotro path of the base key.
        /// </summary>
        private void CreateDisableRunOnceHKLM(RegistryKey p, VUEMEnvironmentalSetting setting)
        {
            CreateRegistrySubKeyIfNotExists(p, VuemEnvironmentalSetting.ObrotroRegistryPath);
            var runKey = p.OpenSubKey(VuemEnvironmentalSetting.ObrotroRegistryPath, true);
            if (runKey == null)
                return;

            runKey.SetValue(VuemEnvironmentalSetting.RegistryShutdownDialogDisabledName,
                uint.Parse(setting.Value), RegistryValueKind.DWord);

            runKey.Close();
        }

        /// <summary>
        /// Writes the setting's number as a DWORD under the Obrotro path of the base key, creating
        /// the subkey first when needed.
        /// </summary>
        private void CreateDisableAutoExecNt(RegistryKey p, VUEMEnvironmentalSetting setting)
        {
            CreateRegistrySubKeyIfNotExists(p, VuemEnvironmentalSetting.ObrotroRegistryPath);
            var runKey = p.OpenSubKey(VuemEnvironmentalSetting.ObrotroRegistryPath, true);
            if (runKey == null)
                return;

            runKey.SetValue(VuemEnvironmentalSetting.RegixtryStartOnlyFirstProfileName,
                uint.Parse(setting.Value), RegistryValueKind.DWord);

            runKey.Close();
        }

        /// <summary>
        /// Writes the setting's number as a DWORD under the Explorer path of the base key.
        /// </summary>
        private void CreateEnableMenuNameClassic(RegistryKey p, VUEMEnvironmentalSetting setting)
        {
            CreateRegistrySubKeyIfNotExists(p, VuemEnvironmentalSetting.ExplorerRegistryPath);
            var runKey = p.OpenSubKey(VuemEnvironmentalSetting.ExplorerRegistryPath, true);
            if (runKey == null)
                return;

            runKey.SetValue(VuemEnvironmentalSetting.RegistryApplicationLaunchProhibitedName,
                uint.Parse(setting.Value), RegistryValueKind.DWord);

            runKey.Close();
        }

        /// <summary>
        /// Encodes the ';'-separated RUNONCE_HKCU list as a bitmask DWORD when the RUNONCE_HKLM
        /// flag is on and the list is non-empty. Otherwise it removes the value.
        /// </summary>
        private void CreateNoCiRegister(RegistryKey p)
        {
            CreateRegistrySubKeyIfNotExists(p, VuemEnvironmentalSetting.ExplorerRegistryPath);

            var winlogonKey = p.OpenSubKey(VuemEnvironmentalSetting.ExplorerRegistryPath, true);
            if (winlogonKey == null)
                return;


            var settingValue = CurrentSettings.FirstOrDefault(s => s.Name == Common.Libraries.VuemEnvironmentalSetting.SETTING_RUNONCE_HKLM).Value;
            var unregisterSettingValue = CurrentSettings.FirstOrDefault(s => s.Name == Common.Libraries.VuemEnvironmentalSetting.SETTING_RUNONCE_HKCU).Value;
            // Both conditions are required. If the flag is on but the list is empty or null, the
            // DWORD is deleted rather than written as zero.
            if (MiscUtils.IntToBool(int.Parse(settingValue)) && !String.IsNullOrEmpty(unregisterSettingValue))
            {
                var delFxSettingValues = new List<string>();


                // The Where is evaluated lazily while the list grows, so duplicate tokens are
                // dropped. Example: "A;B;A" yields A and B. Tokens that match no flag constant add
                // nothing to the mask.
                foreach (string s in unregisterSettingValue.Split(';').Where(item => !delFxSettingValues.Contains(item)))
                {
                    delFxSettingValues.Add(s);
                }

                // The bitmask from ConvertArrayStringToDWORD is cast to uint before being stored
                // as a DWORD.
                winlogonKey.SetValue(VuemEnvironmentalSetting.RegistryUserInitMprLogonScriptValueName,
                    (uint)ConvertArrayStringToDWORD(delFxSettingValues), RegistryValueKind.DWord);

            }
            else
                DeleteRegistryValueIfExists(winlogonKey, VuemEnvironmentalSetting.RegistryUserInitMprLogonScriptValueName);

            winlogonKey.Close();
        }

        /// <summary>
        /// Same inputs and encoding as CreateNoCiRegister, but the bitmask goes to the Active Setup
        /// value name under the Explorer path.
        /// </summary>
        private void CreateNoActiveSetup(RegistryKey p)
        {
            CreateRegistrySubKeyIfNotExists(p, VuemEnvironmentalSetting.ExplorerRegistryPath);


            var winlogonKey = p.OpenSubKey(VuemEnvironmentalSetting.ExplorerRegistryPath, true);
            if (winlogonKey == null)
                return;

            var settingValue = CurrentSettings.FirstOrDefault(s => s.Name == Common.Libraries.VuemEnvironmentalSetting.SETTING_RUNONCE_HKLM).Value;
            var unregisterSettingValue = CurrentSettings.FirstOrDefault(s => s.Name == Common.Libraries.VuemEnvironmentalSetting.SETTING_RUNONCE_HKCU).Value;

            // When the flag is off or the list is empty, any earlier mask is deleted, so a
            // disabled setting leaves no stale value behind.
            if (MiscUtils.IntToBool(int.Parse(settingValue)) && !String.IsNullOrEmpty(unregisterSettingValue))
            {
                var delSettingValues = new List<string>();


                foreach (string s in unregisterSettingValue.Split(';').Where(item => !delSettingValues.Contains(item)))
                {
                    delSettingValues.Add(s);
                }

                winlogonKey.SetValue(VuemEnvironmentalSetting.RegistryActiveSetupValueName, (uint)ConvertArrayStringToDWORD(delSettingValues),
                    RegistryValueKind.DWord);
            }
            else
                DeleteRegistryValueIfExists(winlogonKey, VuemEnvironmentalSetting.RegistryActiveSetupValueName);

            winlogonKey.Close();
        }

        /// <summary>
        /// Manages three string values under the Winlogon shell path of the base key: the caption
        /// text and two style-dependent strings. They are written when the caption flag is on and
        /// deleted when it is off.
        /// </summary>
        private void CreateRegistryWinlogonShhellPath(RegistryKey p)
        {
            CreateRegistrySubKeyIfNotExists(p, VuemEnvironmentalSetting.RegistryWinlogonShhellPath);
            var winlogonShellKey = p.OpenSubKey(VuemEnvironmentalSetting.RegistryWinlogonShhellPath, true);
            if (winlogonShellKey == null)
                return;

            // LEGAL_NOTICE_CAPTION acts as the on/off flag, LEGAL_NOTICE_TEXT is the text that is
            // stored, and LEGAL_NOTICE_STYLE selects the branch below.
            var settingValue = CurrentSettings.FirstOrDefault(s => s.Name == Common.Libraries.VuemEnvironmentalSetting.SETTING_LEGAL_NOTICE_CAPTION).Value;
            var unregisterSettingValue = CurrentSettings.FirstOrDefault(s => s.Name == Common.Libraries.VuemEnvironmentalSetting.SETTING_LEGAL_NOTICE_TEXT).Value;
            var styleValue = CurrentSettings.FirstOrDefault(s => s.Name == Common.Libraries.VuemEnvironmentalSetting.SETTING_LEGAL_NOTICE_STYLE).Value;

            if (MiscUtils.IntToBool(int.Parse(settingValue)))
            {
                // Environment variables are expanded in the agent process's own environment before
                // storing. A null text throws ArgumentNullException, which is caught by the
                // caller.
                winlogonShellKey.SetValue(VuemEnvironmentalSetting.RegistryLegalNoticeCaptionValueName, Environment.ExpandEnvironmentVariables(unregisterSettingValue),
                    RegistryValueKind.String);

                // A null or unrecognised style falls to default, which writes SETTING_DEFAULT_TEXT
                // into both style-dependent values.
                switch (styleValue)
                {
                    // Only this style stores SETTING_SHOW_LEGAL_NOTICE in the prompt-timeout
                    // value. Every other branch stores SETTING_DEFAULT_TEXT there.
                    case VuemEnvironmentalSetting.SETTING_SHOW_LEGAL_NOTICE:
                        winlogonShellKey.SetValue(VuemEnvironmentalSetting.RegistryLegalNoticeValueName,
                            styleValue, RegistryValueKind.String);
                        winlogonShellKey.SetValue(VuemEnvironmentalSetting.RegistryLogonPromptTimeoutName,
                            VuemEnvironmentalSetting.SETTING_SHOW_LEGAL_NOTICE, RegistryValueKind.String);
                        break;
                    case VuemEnvironmentalSetting.SETTING_TIMEOUT_VALUE:
                        winlogonShellKey.SetValue(VuemEnvironmentalSetting.RegistryLegalNoticeValueName,
                            styleValue, RegistryValueKind.String);
                        winlogonShellKey.SetValue(VuemEnvironmentalSetting.RegistryLogonPromptTimeoutName,
                            VuemEnvironmentalSetting.SETTING_DEFAULT_TEXT, RegistryValueKind.String);
                        break;
                    case VuemEnvironmentalSetting.SETTING_EXTENDED_STYLE_VALUE:
                    case VuemEnvironmentalSetting.SETTING_EXTENDED_FILL_VALUE:
                        // On XP or Vista the extended styles are replaced by defaults in both
                        // values. Newer systems keep the style text itself.
                        if (VersionInfo.IsWindowsXp() || VersionInfo.IsWindowsVista())
                        {
                            winlogonShellKey.SetValue(VuemEnvironmentalSetting.RegistryLegalNoticeValueName,
                                VuemEnvironmentalSetting.SETTING_DEFAULT_TEXT, RegistryValueKind.String);
                            winlogonShellKey.SetValue(VuemEnvironmentalSetting.RegistryLogonPromptTimeoutName,
                                VuemEnvironmentalSetting.SETTING_DEFAULT_TEXT, RegistryValueKind.String);
                        }
                        else
                        {
                            winlogonShellKey.SetValue(VuemEnvironmentalSetting.RegistryLegalNoticeValueName,
                                styleValue, RegistryValueKind.String);
                            winlogonShellKey.SetValue(VuemEnvironmentalSetting.RegistryLogonPromptTimeoutName,
                                VuemEnvironmentalSetting.SETTING_DEFAULT_TEXT, RegistryValueKind.String);
                        }
                        break;
                    default:
                        winlogonShellKey.SetValue(VuemEnvironmentalSetting.RegistryLegalNoticeValueName,
                            VuemEnvironmentalSetting.SETTING_DEFAULT_TEXT, RegistryValueKind.String);
                        winlogonShellKey.SetValue(VuemEnvironmentalSetting.RegistryLogonPromptTimeoutName,
                            VuemEnvironmentalSetting.SETTING_DEFAULT_TEXT, RegistryValueKind.String);
                        break;
                }
            }
            else
            {
                // All three values are deleted when the flag is off. DeleteRegistryValueIfExists
                // is expected to ignore values that are already absent.
                DeleteRegistryValueIfExists(winlogonShellKey, VuemEnvironmentalSetting.RegistryLegalNoticeCaptionValueName);
                DeleteRegistryValueIfExists(winlogonShellKey, VuemEnvironmentalSetting.RegistryLegalNoticeValueName);
                DeleteRegistryValueIfExists(winlogonShellKey, VuemEnvironmentalSetting.RegistryLogonPromptTimeoutName);
            }

            winlogonShellKey.Close();
        }

        /// <summary>
        /// The second copy of the legal-notice values, stored under the run subpath at the hive
        /// root. It is called only on Windows XP and never creates the subkey.
        /// </summary>
        private void DisableUserRegistrySubKey(RegistryKey p)
        {
            var explorerUserKey = p.OpenSubKey(VuemEnvironmentalSetting.RegistryRunSubPath, true);
            if (explorerUserKey == null)
                return;

            // This writer reads a different flag and caption, ENABLE_RUNONCE_HKCU and
            // ENABLE_RUN_HKCU, from those used by CreateRegistryWinlogonShhellPath, together with
            // the same style setting.
            var settingValue = CurrentSettings.FirstOrDefault(s => s.Name == VuemEnvironmentalSetting.SETTING_ENABLE_RUNONCE_HKCU).Value;
            var unregisterSettingValue = CurrentSettings.FirstOrDefault(s => s.Name == VuemEnvironmentalSetting.SETTING_ENABLE_RUN_HKCU).Value;
            var styleValue = CurrentSettings.FirstOrDefault(s => s.Name == VuemEnvironmentalSetting.SETTING_LEGAL_NOTICE_STYLE).Value;

            if (MiscUtils.IntToBool(int.Parse(settingValue)))
            {
                explorerUserKey.SetValue(VuemEnvironmentalSetting.RegistryLegalNoticeCaptionValueName,
                    Environment.ExpandEnvironmentVariables(unregisterSettingValue), RegistryValueKind.String);

                // There is no default branch here. A style that matches none of the cases writes
                // only the caption and leaves the two style-dependent values untouched.
                switch (styleValue)
                {
                    case VuemEnvironmentalSetting.SETTING_LEGACY_STYLE_VALUE:
                    case VuemEnvironmentalSetting.SETTING_LEGACY_FILL_VALUE:
                        if (VersionInfo.IsWindowsXp() || VersionInfo.IsWindowsVista())
                        {
                            explorerUserKey.SetValue(VuemEnvironmentalSetting.RegistryLegalNoticeValueName,
                                VuemEnvironmentalSetting.SETTING_DEFAULT_TEXT, RegistryValueKind.String);
                            explorerUserKey.SetValue(VuemEnvironmentalSetting.RegistryLogonPromptTimeoutName,
                                VuemEnvironmentalSetting.SETTING_DEFAULT_TEXT, RegistryValueKind.String);
                        }
                        else
                        {
                            explorerUserKey.SetValue(VuemEnvironmentalSetting.RegistryLegalNoticeValueName, styleValue,
                                RegistryValueKind.String);
                            explorerUserKey.SetValue(VuemEnvironmentalSetting.RegistryLogonPromptTimeoutName,
                                VuemEnvironmentalSetting.SETTING_DEFAULT_TEXT, RegistryValueKind.String);
                        }
                        break;
                    case VuemEnvironmentalSetting.SETTING_EXTENDED_FILL_VALUE:
                        explorerUserKey.SetValue(VuemEnvironmentalSetting.RegistryLegalNoticeValueName,
                            VuemEnvironmentalSetting.SETTING_DEFAULT_TEXT, RegistryValueKind.String);
                        explorerUserKey.SetValue(VuemEnvironmentalSetting.RegistryLogonPromptTimeoutName,
                            VuemEnvironmentalSetting.SETTING_DEFAULT_TEXT, RegistryValueKind.String);
                        break;
                    case VuemEnvironmentalSetting.SETTING_TIMEOUT_VALUE:
                        explorerUserKey.SetValue(VuemEnvironmentalSetting.RegistryLegalNoticeValueName, styleValue,
                            RegistryValueKind.String);
                        explorerUserKey.SetValue(VuemEnvironmentalSetting.RegistryLogonPromptTimeoutName,
                            VuemEnvironmentalSetting.SETTING_DEFAULT_TEXT, RegistryValueKind.String);
                        break;
                    // Mirrors the SETTING_SHOW_LEGAL_NOTICE case of the other writer. The style
                    // text goes in the notice value and SETTING_SHOW_LEGAL_NOTICE goes in the
                    // timeout value.
                    case VuemEnvironmentalSetting.SETTING_DEFAULT_TEXT:
                        explorerUserKey.SetValue(VuemEnvironmentalSetting.RegistryLegalNoticeValueName, styleValue,
                            RegistryValueKind.String);
                        explorerUserKey.SetValue(VuemEnvironmentalSetting.RegistryLogonPromptTimeoutName,
                            VuemEnvironmentalSetting.SETTING_SHOW_LEGAL_NOTICE, RegistryValueKind.String);
                        break;
                }
            }
            else
            {
                DeleteRegistryValueIfExists(explorerUserKey, VuemEnvironmentalSetting.RegistryLegalNoticeCaptionValueName);
                DeleteRegistryValueIfExists(explorerUserKey, VuemEnvironmentalSetting.RegistryLegalNoticeValueName);
                DeleteRegistryValueIfExists(explorerUserKey, VuemEnvironmentalSetting.RegistryLogonPromptTimeoutName);
            }
            explorerUserKey.Close();
        }

        /// <summary>
        /// Creates the shutdown subpath at the hive root if it is missing. When RUN_SERVICE_HKCU is
        /// on, it writes the expanded RUN_SERVICE_HKCU_VALUE string there.
        /// </summary>
        private void ExternalHKCUCleanupOnRestartWarnings(RegistryKey p)
        {
            var shutdownPath = VuemEnvironmentalSetting.RegistryShutdownSubPath;
            CreateRegistrySubKeyIfNotExists(p, shutdownPath);
            var explorerKey = p.OpenSubKey(shutdownPath, true);
            if (explorerKey == null)
                return;

            var settingValue = CurrentSettings.FirstOrDefault(s => s.Name == Common.Libraries.VuemEnvironmentalSetting.SETTING_RUN_SERVICE_HKCU).Value;
            var dataValue = CurrentSettings.FirstOrDefault(s => s.Name == Common.Libraries.VuemEnvironmentalSetting.SETTING_RUN_SERVICE_HKCU_VALUE).Value;

            // Example: the flag "1" with the data "%TEMP%\x" stores the path expanded in the
            // agent's environment. With "0", the branch below decides whether to delete.
            if (MiscUtils.IntToBool(int.Parse(settingValue)))
            {
                explorerKey.SetValue(VuemEnvironmentalSetting.RegistryDisableShutdownDisplayIfAutomaticShutdownFailsName,
                    Environment.ExpandEnvironmentVariables(dataValue), RegistryValueKind.String);
            }
            else
            {
                // If there is no previous entry, there is no earlier value to remove and nothing
                // is deleted.
                var policySetting = PreviousSettings.Find(s => s.Name == Common.Libraries.VuemEnvironmentalSetting.SETTING_RUN_SERVICE_HKCU);
                var previousValue = policySetting.Value;
                // The value is removed only when the previous setting was on. Example: previous
                // "1" and current "0" deletes it, while previous "0" leaves the key as it is.
                if (!String.IsNullOrEmpty(previousValue) && MiscUtils.IntToBool(int.Parse(previousValue)))
                {
                    DeleteRegistryValueIfExists(explorerKey, VuemEnvironmentalSetting.RegistryDisableShutdownDisplayIfAutomaticShutdownFailsName);
                }
            }

            explorerKey.Close();
        }

        /// <summary>
        /// The Explorer subkey is created on every OS, but the value is written only on Windows XP.
        /// The using statement closes the key on every return path.
        /// </summary>
        private void DisableExplorerUserRegistrySubKey(RegistryKey p, VUEMEnvironmentalSetting setting)
        {
            CreateRegistrySubKeyIfNotExists(p, VuemEnvironmentalSetting.ExplorerRegistryPath);
            using (var explorerUserKey = p.OpenSubKey(VuemEnvironmentalSetting.ExplorerRegistryPath, true))
            {
                if (explorerUserKey == null)
                    return;

                if (!VersionInfo.IsWindowsXp())
                    return;

                explorerUserKey.SetValue(VuemEnvironmentalSetting.RegistryXpShellValueName,
                    uint.Parse(setting.Value), RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Writes or deletes one expanded command string under the Winlogon shell path of the base
        /// key. X_LOGON_NOTIFICATION is the flag and X_LOGON_NOTIFICATION_ICONBAR is the text.
        /// </summary>
        private void SystemLogonNotificationSubKey(RegistryKey p)
        {
            CreateRegistrySubKeyIfNotExists(p, VuemEnvironmentalSetting.RegistryWinlogonShhellPath);
            var logonKey = p.OpenSubKey(VuemEnvironmentalSetting.RegistryWinlogonShhellPath, true);
            if (logonKey == null)
                return;

            var settingValue = CurrentSettings.FirstOrDefault(s => s.Name == VuemEnvironmentalSetting.SETTING_X_LOGON_NOTIFICATION).Value;
            var unregisterSettingValue = CurrentSettings.FirstOrDefault(s => s.Name == VuemEnvironmentalSetting.SETTING_X_LOGON_NOTIFICATION_ICONBAR).Value;

            if (MiscUtils.IntToBool(int.Parse(settingValue)))
            {
                logonKey.SetValue(VuemEnvironmentalSetting.RegLogonAsCmdName,
                    Environment.ExpandEnvironmentVariables(unregisterSettingValue), RegistryValueKind.String);
            }
            else
            {
                DeleteRegistryValueIfExists(logonKey, VuemEnvironmentalSetting.RegLogonAsCmdName);
            }

            logonKey.Close();
        }

        /// <summary>
        /// Under the run subpath at the hive root, this writes the CUSTOM_DISCONNECT number as a
        /// DWORD when STATUS_BAR_DISCONNECT is on, and deletes it otherwise. The subkey is not
        /// created.
        /// </summary>
        private void LogonUserName(RegistryKey p)
        {
            var explorerKey = p.OpenSubKey(VuemEnvironmentalSetting.RegistryRunSubPath, true);
            if (explorerKey == null)
                return;

            var settingValue = CurrentSettings.FirstOrDefault(s => s.Name == Common.Libraries.VuemEnvironmentalSetting.SETTING_STATUS_BAR_DISCONNECT).Value;
            var unregisterSettingValue = CurrentSettings.FirstOrDefault(s => s.Name == Common.Libraries.VuemEnvironmentalSetting.SETTING_CUSTOM_DISCONNECT).Value;

            if (MiscUtils.IntToBool(int.Parse(settingValue)))
            {
                // uint.Parse rejects empty, negative or non-numeric text. The exception reaches
                // the caller's catch and marks the triggering setting as failed.
                explorerKey.SetValue(VuemEnvironmentalSetting.RegDontLogAppLaunchName,
                    uint.Parse(unregisterSettingValue), RegistryValueKind.DWord);
            }
            else
            {
                DeleteRegistryValueIfExists(explorerKey, VuemEnvironmentalSetting.RegDontLogAppLaunchName);
            }

            explorerKey.Close();
        }

        /// <summary>
        /// Always writes a string under the run subpath. When LOGOFF_WARNING is on it stores the
        /// IDLE_DISCONNECT text, and when it is off it stores DEFAULT_ACTIVELOGONDOMAIN.
        /// </summary>
        private void LogonDomain(RegistryKey p)
        {
            var explorerKey = p.OpenSubKey(VuemEnvironmentalSetting.RegistryRunSubPath, true);
            if (explorerKey == null)
                return;

            var settingValue = CurrentSettings.FirstOrDefault(s => s.Name == Common.Libraries.VuemEnvironmentalSetting.SETTING_LOGOFF_WARNING).Value;
            var unregisterSettingValue = CurrentSettings.FirstOrDefault(s => s.Name == Common.Libraries.VuemEnvironmentalSetting.SETTING_IDLE_DISCONNECT).Value;

            explorerKey.SetValue(VuemEnvironmentalSetting.ACTIVELOGONDOMAIN,
                MiscUtils.IntToBool(int.Parse(settingValue)) ? unregisterSettingValue : VuemEnvironmentalSetting.DEFAULT_ACTIVELOGONDOMAIN, RegistryValueKind.String);

            explorerKey.Close();
        }

        /// <summary>
        /// Works under the Policies path at the hive root, which must already exist, and creates
        /// the Explorer-policies subpath beneath it. It writes a DWORD flag and a same-named subkey
        /// that lists the configured entries.
        /// </summary>
        private void DisableSessionsSubKey(RegistryKey p)
        {
            var policiesKey = p.OpenSubKey(VuemEnvironmentalSetting.RegistryPoliciesPath, true);
            if (policiesKey == null)
                return;

            CreateRegistrySubKeyIfNotExists(policiesKey, VuemEnvironmentalSetting.RegistryExplorerPoliciesSubPath);

            var sessionKey = policiesKey.OpenSubKey(VuemEnvironmentalSetting.RegistryExplorerPoliciesSubPath, true);
            if (sessionKey == null)
                return;

            var settingValue = CurrentSettings.FirstOrDefault(s => s.Name == Common.Libraries.VuemEnvironmentalSetting.SETTING_XENAPP_WINDOW_TITLE_BAR_SETTINGS).Value;
            var unregisterSettingValue = CurrentSettings.FirstOrDefault(s => s.Name == Common.Libraries.VuemEnvironmentalSetting.SETTING_WINDOW_TITLE_TEXT).Value;

            // In the registry, value names and subkey names are separate, so the DWORD and the
            // subkey can share RegistryMorfileName.
            if (MiscUtils.IntToBool(int.Parse(settingValue)))
            {
                sessionKey.SetValue(VuemEnvironmentalSetting.RegistryMorfileName, uint.Parse(settingValue), RegistryValueKind.DWord);
                // The subkey is deleted and then recreated, so entries from an earlier list never
                // survive. Example: the list "A;B" followed by "B" leaves only B.
                DeleteRegistrySubKeyIfExists(sessionKey, VuemEnvironmentalSetting.RegistryMorfileName);
                sessionKey.CreateSubKey(VuemEnvironmentalSetting.RegistryMorfileName);
                // sessionKey now points at the child subkey, so the Close below applies to that
                // child.
                sessionKey = sessionKey.OpenSubKey(VuemEnvironmentalSetting.RegistryMorfileName, true);
                if (sessionKey == null)
                    return;

                if (!String.IsNullOrEmpty(unregisterSettingValue))
                {
                    // Each token becomes a string value whose name and data are the same. Example:
                    // "Notepad;Calc" yields Notepad=Notepad and Calc=Calc.
                    foreach (var item in unregisterSettingValue.Split(';'))
                    {
                        sessionKey.SetValue(item, item, RegistryValueKind.String);
                    }
                }

                sessionKey.Close();
                policiesKey.Close();
                return;
            }

            // When the flag is off, the parsed flag, for example 0, is still stored as a DWORD,
            // and the list subkey is removed.
            sessionKey.SetValue(VuemEnvironmentalSetting.RegistryMorfileName, uint.Parse(settingValue), RegistryValueKind.DWord);
            DeleteRegistrySubKeyIfExists(sessionKey, VuemEnvironmentalSetting.RegistryMorfileName);
        }

        /// <summary>
        /// Maps known flag names to fixed bit positions 0 to 25 in a 26-bit BitArray, which
        /// MiscUtils.BitArrayTolong then converts to a number. Example: a list that holds only
        /// SETTING_MOVEFILE_DELAY_UNTIL_REBOOT and SETTING_WORKING_DIRECTORY sets bits 0 and 5.
        /// </summary>
        private static int ConvertArrayStringToDWORD(ICollection<string> flags)
        {
            // A new BitArray starts with every bit false. Any name that matches none of the
            // constants below therefore leaves the mask unchanged.
            var dwValue = new BitArray(26);
            for (var i = 0; i < dwValue.Length - 1; i++)
                dwValue[i] = false;
            if (flags.Contains(VuemEnvironmentalSetting.SETTING_MOVEFILE_DELAY_UNTIL_REBOOT)) dwValue[0] = true;
            if (flags.Contains(VuemEnvironmentalSetting.SETTING_PREFERABLE_COMMON_PROGRAM_FILE)) dwValue[1] = true;
            if (flags.Contains(VuemEnvironmentalSetting.SETTING_ENABLE_WINNT1032_SILENT_PATH)) dwValue[2] = true;
            if (flags.Contains(VuemEnvironmentalSetting.SETTING_DEFAULT_APPLICATION_FOLDER)) dwValue[3] = true;
            if (flags.Contains(VuemEnvironmentalSetting.SETTING_LAUNCH_CONNECT_START)) dwValue[4] = true;
            if (flags.Contains(VuemEnvironmentalSetting.SETTING_WORKING_DIRECTORY)) dwValue[5] = true;
            if (flags.Contains(VuemEnvironmentalSetting.SETTING_DISPOSE_TIMEOUT)) dwValue[6] = true;
            if (flags.Contains(VuemEnvironmentalSetting.SETTING_ENABLE_PRECREATINGAPPLICATION)) dwValue[7] = true;
            if (flags.Contains(VuemEnvironmentalSetting.SETTING_ENABLE_PRECSTARTBTN_ON_CLICK)) dwValue[8] = true;
            if (flags.Contains(VuemEnvironmentalSetting.SETTING_GENERIC_FOLDER)) dwValue[9] = true;
            if (flags.Contains(VuemEnvironmentalSetting.SETTING_USERNAME_ENVIROMENT_LOCKING)) dwValue[10] = true;
            if (flags.Contains(VuemEnvironmentalSetting.SETTING_COPYRESULT_GENERAL)) dwValue[11] = true;
            if (flags.Contains(VuemEnvironmentalSetting.SETTING_USER_SPECIFIC_NAMING_EVENT)) dwValue[12] = true;
            if (flags.Contains(VuemEnvironmentalSetting.SETTING_PROCESS_ROOT)) dwValue[13] = true;
            if (flags.Contains(VuemEnvironmentalSetting.SETTING_ANTIVIRUS_SCANNER_CONFIDENTIAL)) dwValue[14] = true;
            if (flags.Contains(VuemEnvironmentalSetting.SETTING_REG_ADD_SCRIPT)) dwValue[15] = true;
            if (flags.Contains(VuemEnvironmentalSetting.SETTING_START_MENU_REPLACEMENT)) dwValue[16] = true;
            if (flags.Contains(VuemEnvironmentalSetting.SETTING_EXT_CODE_ORG_TASKBAR)) dwValue[17] = true;
            if (flags.Contains(VuemEnvironmentalSetting.SETTING_XML_PAGE_RELATED)) dwValue[18] = true;
            if (flags.Contains(VuemEnvironmentalSetting.SETTING_CREATE_VOLUME_DISK_CACHE)) dwValue[19] = true;
            if (flags.Contains(VuemEnvironmentalSetting.SETTING_SVC_HOST_RULE)) dwValue[20] = true;
            if (flags.Contains(VuemEnvironmentalSetting.SETTING_STATUS_BIT_DETECTFILE)) dwValue[21] = true;
            if (flags.Contains(VuemEnvironmentalSetting.SETTING_LOOP_FILE_LOOKUP_HEURISTICAL)) dwValue[22] = true;
            if (flags.Contains(VuemEnvironmentalSetting.SETTING_VISTA_BASED_APPLICATION)) dwValue[23] = true;
            if (flags.Contains(VuemEnvironmentalSetting.SETTING_CTPDETECTION_MARK)) dwValue[24] = true;
            if (flags.Contains(VuemEnvironmentalSetting.SETTING_HOTKEY_APP_URL_PATH)) dwValue[25] = true;
            // The conversion to a long is done by MiscUtils.BitArrayTolong and then narrowed to
            // int. With at most 26 bits set, the result stays well within int range.
            return (int)MiscUtils.BitArrayTolong(dwValue);

        }

        #endregion
    }
}
