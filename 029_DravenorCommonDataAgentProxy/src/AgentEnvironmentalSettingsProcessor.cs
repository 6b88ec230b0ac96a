/*
 * Writes per-user environmental settings into the registry under the user's root key, one named
 * setting per call. ProcessEntitySetting opens two writable Explorer subkeys below
 * UserRootRegistryKey. It then finds the requested entry in CurrentSettings and dispatches on its
 * name to a handler. Most handlers create a policy subkey if it is missing, open it writable,
 * write one DWORD parsed from the entry's value and close it. Handlers for paired settings look up
 * both entries in CurrentSettings themselves, so both must be present. Parse and registry
 * exceptions from any handler are caught and logged by ProcessEntitySetting, which then returns
 * false.
 */
using Microsoft.Win32;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Security.Principal;

namespace Dravenor.Common.Data.Agent.Proxy
{
    /// <summary>
    /// Applies VUEMEnvironmentalSetting entries from the inherited CurrentSettings collection. It
    /// uses the per-user registry root that the base class exposes as UserRootRegistryKey.
    /// </summary>
    public class AgentEnvironmentalSettingsProcessor : BaseAgentPrivilegedActionProcessor<VUEMEnvironmentalSetting>
    {
        /// <summary>
        /// The logger, agent settings and user identity are passed unchanged to the base class.
        /// </summary>
        public AgentEnvironmentalSettingsProcessor(ILogger logger, IAgentServiceSettings agentServiceSettings, WindowsIdentity userIdentity)
            : base(logger, agentServiceSettings, userIdentity) { }

        /// <summary>
        /// Returns true when the handler chosen for settingName reports success. It returns false
        /// when the root or either Explorer subkey is unavailable, the name is unknown or not in
        /// CurrentSettings, or anything throws. Handlers return true without writing when their
        /// Windows version check skips them.
        /// </summary>
        public override bool ProcessEntitySetting(string settingName)
        {
            try
            {
                // A null root ends the call with false, and nothing is logged in that case.
                RegistryKey rootKey = UserRootRegistryKey;
                if (rootKey == null) return false;

                // This call only checks that the Explorer subkey exists and can be opened for
                // writing; the handle it returns is not the one used below. A missing subkey is
                // logged and aborts the whole setting.
                if (rootKey.OpenSubKey(VUEMEnvironmentalSetting.REGISTRYPATH_USER_EXPLORER_SETTING, true) == null)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), $"Could not open sub key {VUEMEnvironmentalSetting.REGISTRYPATH_USER_EXPLORER_SETTING}");
                    return false;
                }
                // The same existence check for the Explorer policy subkey. Both checks must pass
                // before any handler runs.
                if (rootKey.OpenSubKey(VUEMEnvironmentalSetting.REGISTRYPATH_USER_EXPLORER_POLICY_SETTING, true) == null)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), $"Could not open sub key {VUEMEnvironmentalSetting.REGISTRYPATH_USER_EXPLORER_POLICY_SETTING}");
                    return false;
                }

                // These two handles are passed to the handlers and are closed in the finally block
                // below. Handlers open their own subkeys from them and close those subkeys
                // themselves.
                RegistryKey explorerPolicyRegistivyKey = rootKey.OpenSubKey(VUEMEnvironmentalSetting.REGISTRYPATH_USER_EXPLORER_POLICY_SETTING, true);
                RegistryKey explorerRegistivyKey = rootKey.OpenSubKey(VUEMEnvironmentalSetting.REGISTRYPATH_USER_EXPLORER_SETTING, true);

                // When several entries share the name, the first one wins. When none matches,
                // myItem is null and myItem.Name throws a NullReferenceException; the inner catch
                // logs it and the method returns false.
                var myItem = CurrentSettings.FirstOrDefault(item => item.Name ==settingName);

                try
                {
                    // Some pairs of names route to one handler, such as a flag and its colour,
                    // list or op code. The handler re-reads both entries from CurrentSettings, so
                    // changing either member of the pair reapplies the combined setting.
                    switch (myItem.Name)
                    {
                        case VUEMEnvironmentalSetting.VUEM_ENV_SET_DESKTOP_BACKGROUND_COLOR:
                        case VUEMEnvironmentalSetting.VUEM_ENV_SET_DESKTOP_BACKGROUND_COLOR_COLOR:
                            // The colour, admin tools, devices and printers, and Windows 8 corner
                            // and charms handlers receive the user root key. Most other handlers
                            // receive the Explorer policy key as their parent.
                            return ProcessSetDesktopBackGroundColor(rootKey);

                        case VUEMEnvironmentalSetting.VUEM_ENV_HIDE_ADMIN_TOOLS:
                            return ProcessHideAdministrativeTools(rootKey, myItem);


                        case VUEMEnvironmentalSetting.VUEM_ENV_HIDE_DEVICES_AND_PRINTERS:
                            return ProcessHideDevicesandPrinters(rootKey, myItem);


                        case VUEMEnvironmentalSetting.VUEM_ENV_HIDE_COMMON_PROGRAMS:
                            return ProcessHideCommonPrograms(explorerPolicyRegistivyKey, myItem);

                        case VUEMEnvironmentalSetting.VUEM_ENV_HIDE_CONTROL_PANEL:
                            return ProcessHideControlPanel(explorerPolicyRegistivyKey, myItem);

                        case VUEMEnvironmentalSetting.VUEM_ENV_HIDE_CPL_RUN:
                            return ProcessRemoveRunFromStartMenu(explorerPolicyRegistivyKey, myItem);


                        case VUEMEnvironmentalSetting.VUEM_ENV_HIDE_NETWORK_ICON:
                            return ProcessHideNetworkIcon(explorerPolicyRegistivyKey, myItem);

                        case VUEMEnvironmentalSetting.VUEM_ENV_HIDE_NETWORK_CONNECTIONS:
                            return ProcessHideNetworkConnections(explorerPolicyRegistivyKey, myItem);
                        
                        case VUEMEnvironmentalSetting.VUEM_ENV_HIDE_HELP:
                            return ProcessHideHelp(explorerPolicyRegistivyKey, myItem);
                        
                        case VUEMEnvironmentalSetting.VUEM_ENV_HIDE_FIND:
                            return ProcessHideFind(explorerPolicyRegistivyKey, myItem);

                        case VUEMEnvironmentalSetting.VUEM_ENV_HIDE_WINDOWS_UPDATE:
                            return ProcessHideWindowsUpdate(explorerPolicyRegistivyKey, myItem);

                        case VUEMEnvironmentalSetting.VUEM_ENV_HIDE_TURN_OFF:
                            return ProcessHideTurnOff(explorerPolicyRegistivyKey, myItem);

                        case VUEMEnvironmentalSetting.VUEM_ENV_Force_LogOff:
                            return ProcessForceLogoff(explorerPolicyRegistivyKey, myItem);

                        case VUEMEnvironmentalSetting.VUEM_ENV_REMOVE_CONTEXT_MENU_MANAGE_ITEM:

                            return ProcessRemoveContextMenuManageItem(explorerPolicyRegistivyKey, myItem);

                        // This handler is the only one given the non-policy Explorer key. It reads
                        // the KEYNAME_DISABLE_CMD and KEYNAME_DISABLE_SCRIPT entries, not the
                        // entry for VUEM_ENV_SLOW_WINLOGON.
                        case VUEMEnvironmentalSetting.VUEM_ENV_SLOW_WINLOGON:
                        case VUEMEnvironmentalSetting.KEYNAME_DISABLE_SCRIPT:
                            return ProcessDisableCmd(explorerRegistivyKey);

                        case VUEMEnvironmentalSetting.VUEM_ENV_DISABLE_REGISTRY_EDITING:
                        case VUEMEnvironmentalSetting.KEYNAME_DISABLE_REGISTRY_EDITOR:

                            return ProcessDisableRegistryEditing(explorerPolicyRegistivyKey);

                        case VUEMEnvironmentalSetting.VUEM_ENV_REMOVE_ALL_NETWORK_DRIVE:

                            return ProcessNoNetConnectDisconnect(explorerPolicyRegistivyKey, myItem);

                        case VUEMEnvironmentalSetting.VUEM_ENV_REMOVE_ADD_REMOVE_PROGRAMS:

                            // Before Vista the short-circuit returns true and nothing is written.
                            // From Vista onward the result comes from ProcessNoProgramsCpl.
                            return !VersionInfo.IsWindowsVistaOrGreater() || ProcessNoProgramsCpl(explorerPolicyRegistivyKey, myItem);

                        case VUEMEnvironmentalSetting.VUEM_ENV_REMOVE_PROPERTIES_MY_COMPUTER:

                            return ProcessNoPropertiesMyComputer(explorerPolicyRegistivyKey, myItem);

                        case VUEMEnvironmentalSetting.VUEM_ENV_REMOVE_PROPERTIES_RECYCLE_BIN:

                            return ProcessNoPropertiesRecycleBin(explorerPolicyRegistivyKey, myItem);

                        case VUEMEnvironmentalSetting.VUEM_ENV_REMOVE_PROPERTIES_MY_DOCUMENT:

                            // The version test is the reverse of the one above. On Vista or later
                            // the method returns true without writing, so the value is only
                            // written on earlier Windows.
                            return VersionInfo.IsWindowsVistaOrGreater() || ProcessNoPropertiesMyDocuments(explorerPolicyRegistivyKey, myItem);

                        case VUEMEnvironmentalSetting.VUEM_ENV_HIDE_SYSTEM_CLOCK:

                            return ProcessHideSystemClock(explorerPolicyRegistivyKey, myItem);

                        case VUEMEnvironmentalSetting.VUEM_ENV_REMOVE_SECURITY_SCREEN:

                            return ProcessNoNtSecurity(explorerPolicyRegistivyKey, myItem);

                        case VUEMEnvironmentalSetting.VUEM_ENV_DISABLE_TASK_MGR:

                            return ProcessDisableTaskMgr(explorerPolicyRegistivyKey, myItem);

                        case VUEMEnvironmentalSetting.VUEM_ENV_NO_VIEWCONTEXTMENU:

                            return ProcessNoViewContextMenu(explorerPolicyRegistivyKey, myItem);

                        case VUEMEnvironmentalSetting.VUEM_ENV_NO_TRAYCONTEXTMENU:
                            return ProcessNoTrayContextMenu(explorerPolicyRegistivyKey, myItem);

                        case VUEMEnvironmentalSetting.VUEM_ENV_RESTRICT_CPL:
                        case VUEMEnvironmentalSetting.VUEM_ENV_RESTRICT_CPL_OpCode:
                            return ProcessRestrictCpl(explorerPolicyRegistivyKey);

                        case VUEMEnvironmentalSetting.VUEM_ENV_DISALLOW_CPL:
                        case VUEMEnvironmentalSetting.VUEM_ENV_DISALLOW_CPL_OpCode:
                            return ProcessDisallowCpl(explorerPolicyRegistivyKey);

                        case VUEMEnvironmentalSetting.VUEM_ENV_DISABLE_TL_CORNER:
                            return ProcessDisableTLcorner(rootKey, myItem);

                        case VUEMEnvironmentalSetting.VUEM_ENV_DISABLE_CHARMS_HINT:
                            return ProcessDisableCharmsHint(rootKey, myItem);


                        // A name that matched an entry in CurrentSettings but has no case here is
                        // logged as a warning and reported as false.
                        default:
                            Logger.AddWarning(MiscUtils.GetCodePath(), $"Unknown Setting encountered: {myItem.Name}");
                            return false;
                    }
                }
                catch (Exception e)
                {
                    // Catches handler failures such as a FormatException or OverflowException from
                    // int.Parse or uint.Parse on a non-numeric or negative value. It also catches
                    // registry access errors.
                    Logger.AddException(MiscUtils.GetCodePath(), e.Message);
                    return false;
                }
                finally
                {
                    // Closes both Explorer handles on every path out of the switch, including
                    // returns and exceptions. The null-conditional allows for a subkey that could
                    // not be reopened.
                    explorerRegistivyKey?.Close();
                    explorerPolicyRegistivyKey?.Close();
                }
            }
            catch (Exception e)
            {
                // Catches failures raised while reading the root key or opening the Explorer
                // subkeys, before the inner try is entered. Control then falls through to the
                // final return false.
                Logger.AddException(MiscUtils.GetCodePath(), e.Message);
            }
            return false;
        }

        /// <summary>
        /// Each single-value handler below follows the same steps. It ensures the subkey exists,
        /// opens it writable, and returns false if it still cannot be opened. It then writes
        /// item.Value as a DWORD and closes the subkey. A value such as "1" is stored as 1 and "0"
        /// as 0.
        /// </summary>
        protected bool ProcessNoTrayContextMenu(RegistryKey pKey, VUEMEnvironmentalSetting item)
        {
            CreateRegistrySubKeyIfNotExists(pKey, VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM);
            RegistryKey key = pKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM, true);

            if (key == null)
            {
                return false;
            }

            // uint.Parse rejects negative, empty and non-numeric text, and the exception reaches
            // ProcessEntitySetting's catch. The parsed number is stored as given, so values other
            // than 0 and 1 are written unchanged.
            key.SetValue(VUEMEnvironmentalSetting.KEYNAME_NO_TRAYCONTEXTMENU, uint.Parse(item.Value), RegistryValueKind.DWord);

            key.Close();

            return true;
        }

        /// <summary>
        /// Writes item.Value as a DWORD under KEYNAME_NO_VIEWCONTEXTMENU in the system policy
        /// subkey, using the same steps as ProcessNoTrayContextMenu.
        /// </summary>
        protected bool ProcessNoViewContextMenu(RegistryKey pKey, VUEMEnvironmentalSetting item)
        {
            CreateRegistrySubKeyIfNotExists(pKey, VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM);
            RegistryKey key = pKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM, true);

            if (key == null)
            {
                return false;
            }

            key.SetValue(VUEMEnvironmentalSetting.KEYNAME_NO_VIEWCONTEXTMENU, uint.Parse(item.Value), RegistryValueKind.DWord);

            key.Close();

            return true;
        }
        /// <summary>
        /// Runs against the user root key rather than an Explorer key, and writes under the theme
        /// policies subkey.
        /// </summary>
        protected bool ProcessDisableCharmsHint(RegistryKey rKey, VUEMEnvironmentalSetting item)
        {
            // Before Windows 8 this returns true without touching the registry, so the caller
            // counts the setting as applied.
            if (!VersionInfo.IsWindows8OrGreater())
            {
                return true;
            }
            CreateRegistrySubKeyIfNotExists(rKey, VUEMEnvironmentalSetting.SUBKEY_WINDOWS_THEMEPOLICIES);
            RegistryKey key = rKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_WINDOWS_THEMEPOLICIES, true);
            if (key == null)
            {
                return false;
            }


            key.SetValue(VUEMEnvironmentalSetting.KEYNAME_DISABLE_CHARMS_HINT, uint.Parse(item.Value),
                RegistryValueKind.DWord);

            key.Close();
            return true;
        }

        /// <summary>
        /// Shares the Windows 8 check and the theme policies subkey with ProcessDisableCharmsHint,
        /// but writes KEYNAME_DISABLE_TL_CORNER.
        /// </summary>
        protected bool ProcessDisableTLcorner(RegistryKey rKey, VUEMEnvironmentalSetting item)
        {
            if (!VersionInfo.IsWindows8OrGreater())
            {
                return true;
            }
            CreateRegistrySubKeyIfNotExists(rKey, VUEMEnvironmentalSetting.SUBKEY_WINDOWS_THEMEPOLICIES);
            RegistryKey key = rKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_WINDOWS_THEMEPOLICIES, true);

            if (key == null)
            {
                return false;
            }


            key.SetValue(VUEMEnvironmentalSetting.KEYNAME_DISABLE_TL_CORNER, uint.Parse(item.Value),
                RegistryValueKind.DWord);

            key.Close();
            return true;
        }

        /// <summary>
        /// Combines two entries: the op code, which switches the restriction on or off, and a
        /// semicolon-separated list of names. Either entry reaching this handler reapplies both.
        /// </summary>
        protected bool ProcessDisallowCpl(RegistryKey pKey)
        {
            RegistryKey key;

            // FirstOrDefault returns null when the entry is absent, so reading .Value then throws.
            // Both entries must therefore exist in CurrentSettings.
            var disallowOpCode = CurrentSettings.FirstOrDefault(item => item.Name == VUEMEnvironmentalSetting.VUEM_ENV_DISALLOW_CPL_OpCode).Value;

            var disallowCpls = CurrentSettings.FirstOrDefault(item => item.Name == VUEMEnvironmentalSetting.VUEM_ENV_DISALLOW_CPL).Value;

            CreateRegistrySubKeyIfNotExists(pKey, VUEMEnvironmentalSetting.SUBKEY_EXPLORER_POLICIES);
            key = pKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_EXPLORER_POLICIES, true);
            if (key == null)
            {
                return false;
            }

            // int.Parse converts the op code, and MiscUtils.IntToBool decides which branch runs.
            // The same text is later parsed again as uint for the stored value.
            if (MiscUtils.IntToBool(int.Parse(disallowOpCode)))
            {
                // A DWORD value and a subkey can share the SUBKEY_POLICY_DISALLOWCPL name under
                // the policies key. The value holds the op code, and the subkey holds the list.
                key.SetValue(VUEMEnvironmentalSetting.SUBKEY_POLICY_DISALLOWCPL, uint.Parse(disallowOpCode),
                    RegistryValueKind.DWord);
                // The subkey is deleted and recreated so no numbered entries from a previous,
                // longer list remain. If the old list had three entries and the new one has two,
                // entry "3" would otherwise survive.
                DeleteRegistrySubKeyIfExists(key, VUEMEnvironmentalSetting.SUBKEY_POLICY_DISALLOWCPL);
                key.CreateSubKey(VUEMEnvironmentalSetting.SUBKEY_POLICY_DISALLOWCPL);
                // The key variable now refers to the list subkey, so the list values below are
                // written there and not on the policies key.
                key = key.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_POLICY_DISALLOWCPL, true);
                if (key == null)
                {
                    return false;
                }

                // Entries are numbered from 1 in list order. For "a.cpl;b.cpl" the code writes
                // "1"="a.cpl" and "2"="b.cpl". An empty list still splits into one empty string
                // and writes "1"="".
                int i = 1;
                foreach (var cplname in disallowCpls.Split(';'))
                {
                    key.SetValue(i.ToString(CultureInfo.InvariantCulture), cplname, RegistryValueKind.String);
                    i++;
                }
            }
            else
            {
                // When switched off, the flag value is set to 0 and the list subkey is removed.
                key.SetValue(VUEMEnvironmentalSetting.SUBKEY_POLICY_DISALLOWCPL, 0, RegistryValueKind.DWord);
                DeleteRegistrySubKeyIfExists(key, VUEMEnvironmentalSetting.SUBKEY_POLICY_DISALLOWCPL);
            }
            return true;
        }

        /// <summary>
        /// Works like ProcessDisallowCpl but uses the RESTRICT entries and the
        /// SUBKEY_POLICY_RESTRICTCPL value and subkey. It also closes the key it last opened before
        /// returning.
        /// </summary>
        protected bool ProcessRestrictCpl(RegistryKey pKey)
        {
            RegistryKey key;

            // Both entries must exist in CurrentSettings; a missing one makes .Value throw a
            // NullReferenceException.
            var restrictOpCode = CurrentSettings.FirstOrDefault(item => item.Name == VUEMEnvironmentalSetting.VUEM_ENV_RESTRICT_CPL_OpCode).Value;

            var restrictCpls = CurrentSettings.FirstOrDefault(item => item.Name == VUEMEnvironmentalSetting.VUEM_ENV_RESTRICT_CPL).Value;

            CreateRegistrySubKeyIfNotExists(pKey, VUEMEnvironmentalSetting.SUBKEY_EXPLORER_POLICIES);
            key = pKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_EXPLORER_POLICIES, true);
            if (key == null)
            {
                return false;
            }

            if (MiscUtils.IntToBool(int.Parse(restrictOpCode)))
            {
                key.SetValue(VUEMEnvironmentalSetting.SUBKEY_POLICY_RESTRICTCPL, uint.Parse(restrictOpCode), RegistryValueKind.DWord);
                // Deleting before recreating drops list entries left over from an earlier run.
                DeleteRegistrySubKeyIfExists(key, VUEMEnvironmentalSetting.SUBKEY_POLICY_RESTRICTCPL);
                key.CreateSubKey(VUEMEnvironmentalSetting.SUBKEY_POLICY_RESTRICTCPL);
                key = key.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_POLICY_RESTRICTCPL, true);
                if (key == null)
                {
                    return false;
                }
                
                // Writes string values "1", "2" and so on, one per semicolon-separated name, using
                // invariant formatting for the value names.
                int i = 1;
                foreach (var cplname in restrictCpls.Split(';'))
                {
                    key.SetValue(i.ToString(CultureInfo.InvariantCulture), cplname, RegistryValueKind.String);
                    i++;
                }
            }
            else
            {
                // The off state stores 0 in the flag value and removes the list subkey if it
                // exists.
                key.SetValue(VUEMEnvironmentalSetting.SUBKEY_POLICY_RESTRICTCPL, 0, RegistryValueKind.DWord);
                DeleteRegistrySubKeyIfExists(key, VUEMEnvironmentalSetting.SUBKEY_POLICY_RESTRICTCPL);
            }
            key.Close();

            return true;
        }

        /// <summary>
        /// Writes under the Ctrl+Alt+Del options policy subkey, the same subkey
        /// ProcessDisableRegistryEditing uses.
        /// </summary>
        protected bool ProcessDisableTaskMgr(RegistryKey pKey, VUEMEnvironmentalSetting item)
        {
            CreateRegistrySubKeyIfNotExists(pKey, VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM_CTRL_ALT_DEL_OPTIONS);
            RegistryKey key = pKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM_CTRL_ALT_DEL_OPTIONS, true);

            if (key == null)
            {
                return false;
            }

            key.SetValue(VUEMEnvironmentalSetting.KEYNAME_DISABLE_TASK_MGR, uint.Parse(item.Value), RegistryValueKind.DWord);

            key.Close();

            return true;
        }

        /// <summary>
        /// Writes item.Value as a DWORD under KEYNAME_NO_NT_SECURITY_SCREEN in the system policy
        /// subkey.
        /// </summary>
        protected bool ProcessNoNtSecurity(RegistryKey pKey, VUEMEnvironmentalSetting item)
        {
            CreateRegistrySubKeyIfNotExists(pKey, VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM);
            RegistryKey key = pKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM, true);

            if (key == null)
            {
                return false;
            }

            key.SetValue(VUEMEnvironmentalSetting.KEYNAME_NO_NT_SECURITY_SCREEN, uint.Parse(item.Value), RegistryValueKind.DWord);

            key.Close();

            return true;
        }

        /// <summary>
        /// Writes item.Value as a DWORD under KEYNAME_HIDE_SYSTEM_CLOCK in the system policy
        /// subkey.
        /// </summary>
        protected bool ProcessHideSystemClock(RegistryKey pKey, VUEMEnvironmentalSetting item)
        {
            CreateRegistrySubKeyIfNotExists(pKey,
                VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM);
            RegistryKey key =
                  pKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM,
                    true);

            if (key == null)
            {
                return false;
            }


            key.SetValue(VUEMEnvironmentalSetting.KEYNAME_HIDE_SYSTEM_CLOCK, uint.Parse(item.Value),
                RegistryValueKind.DWord);

            key.Close();

            return true;
        }

        /// <summary>
        /// Writes under the Explorer policies subkey. ProcessEntitySetting calls this only before
        /// Vista.
        /// </summary>
        protected bool ProcessNoPropertiesMyDocuments(RegistryKey pKey, VUEMEnvironmentalSetting item)
        {
            CreateRegistrySubKeyIfNotExists(pKey,
                VUEMEnvironmentalSetting.SUBKEY_EXPLORER_POLICIES);
            RegistryKey key =
                  pKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_EXPLORER_POLICIES,
                    true);

            if (key == null)
            {
                return false;
            }


            key.SetValue(VUEMEnvironmentalSetting.KEYNAME_NO_PROPERTIES_MY_DOCUMENTS, uint.Parse(item.Value),
                RegistryValueKind.DWord);

            key.Close();

            return true;
        }

        /// <summary>
        /// Writes item.Value as a DWORD under KEYNAME_NO_PROPERTIES_RECYCLE_BIN in the Explorer
        /// policies subkey.
        /// </summary>
        protected bool ProcessNoPropertiesRecycleBin(RegistryKey pKey, VUEMEnvironmentalSetting item)
        {
            CreateRegistrySubKeyIfNotExists(pKey,
                VUEMEnvironmentalSetting.SUBKEY_EXPLORER_POLICIES);

            RegistryKey key =
              pKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_EXPLORER_POLICIES,
                true);

            if (key == null)
            {
                return false;
            }


            key.SetValue(VUEMEnvironmentalSetting.KEYNAME_NO_PROPERTIES_RECYCLE_BIN, uint.Parse(item.Value),
                RegistryValueKind.DWord);

            key.Close();

            return true;
        }

        /// <summary>
        /// Writes item.Value as a DWORD under KEYNAME_NO_PROPERTIES_MY_COMPUTER in the Explorer
        /// policies subkey.
        /// </summary>
        protected bool ProcessNoPropertiesMyComputer(RegistryKey pKey, VUEMEnvironmentalSetting item)
        {
            CreateRegistrySubKeyIfNotExists(pKey,
                VUEMEnvironmentalSetting.SUBKEY_EXPLORER_POLICIES);

            RegistryKey key =
               pKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_EXPLORER_POLICIES,
                    true);

            if (key == null)
            {
                return false;
            }


            key.SetValue(VUEMEnvironmentalSetting.KEYNAME_NO_PROPERTIES_MY_COMPUTER, uint.Parse(item.Value),
                RegistryValueKind.DWord);

            key.Close();

            return true;
        }

        /// <summary>
        /// Writes under the uninstall policy subkey. ProcessEntitySetting calls this only on Vista
        /// or later.
        /// </summary>
        protected bool ProcessNoProgramsCpl(RegistryKey pKey, VUEMEnvironmentalSetting item)
        {
            CreateRegistrySubKeyIfNotExists(pKey, VUEMEnvironmentalSetting.SUBKEY_WINDOWS_UNINSTALL);
            RegistryKey key = pKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_WINDOWS_UNINSTALL, true);
            if (key == null)
            {
                return false;
            }

            // Unlike the plain handlers, this one writes a fixed 1 when the flag is on. When it is
            // off, the value is deleted instead of being set to 0.
            if (MiscUtils.IntToBool(int.Parse(item.Value)))
            {
                key.SetValue(VUEMEnvironmentalSetting.KEYNAME_NO_PROGRAMS_CPL, 1,
                               RegistryValueKind.DWord);
            }
            else
            {
                DeleteRegistryValueIfExists(key, VUEMEnvironmentalSetting.KEYNAME_NO_PROGRAMS_CPL);
            }

            key.Close();

            return true;
        }

        /// <summary>
        /// Writes item.Value as a DWORD under KEYNAME_NO_NET_CONNECT_DISCONNECT in the system
        /// policy subkey.
        /// </summary>
        protected bool ProcessNoNetConnectDisconnect(RegistryKey pKey, VUEMEnvironmentalSetting item)
        {
            CreateRegistrySubKeyIfNotExists(pKey, VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM);
            RegistryKey key = pKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM, true);

            if (key == null)
            {
                return false;
            }

            key.SetValue(VUEMEnvironmentalSetting.KEYNAME_NO_NET_CONNECT_DISCONNECT, uint.Parse(item.Value), RegistryValueKind.DWord);

            key.Close();

            return true;
        }

        /// <summary>
        /// Derives one DWORD from two entries. With tools=1 and editor=1 it writes 2; with tools=1
        /// and editor=0 it writes 1; with tools=0 it writes 0 whatever the editor flag holds.
        /// </summary>
        protected bool ProcessDisableRegistryEditing(RegistryKey pKey)
        {
            // Both entries are read regardless of which name triggered the call, so both must be
            // present in CurrentSettings.
            var disableRegistryTools = CurrentSettings.FirstOrDefault(item => item.Name == VUEMEnvironmentalSetting.VUEM_ENV_DISABLE_REGISTRY_EDITING).Value;
            var disableRegistryEditor = CurrentSettings.FirstOrDefault(item => item.Name == VUEMEnvironmentalSetting.KEYNAME_DISABLE_REGISTRY_EDITOR).Value;
            CreateRegistrySubKeyIfNotExists(pKey, VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM_CTRL_ALT_DEL_OPTIONS);
            RegistryKey key = pKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM_CTRL_ALT_DEL_OPTIONS, true);

            if (key == null)
            {
                return false;
            }

            // Only the tools flag decides whether anything other than 0 is written. The editor
            // flag then chooses between 2 and 1.
            if (MiscUtils.IntToBool(int.Parse(disableRegistryTools)))
            {
                key.SetValue(VUEMEnvironmentalSetting.KEYNAME_DISABLE_REGISTRY_TOOLS,
                    MiscUtils.IntToBool(int.Parse(disableRegistryEditor)) ? 2 : 1,
                    RegistryValueKind.DWord);
            }
            else
            {
                key.SetValue(VUEMEnvironmentalSetting.KEYNAME_DISABLE_REGISTRY_TOOLS, 0,
                    RegistryValueKind.DWord);
            }

            key.Close();

            return true;
        }

        /// <summary>
        /// Derives one DWORD under the Windows system subkey from two entries. With cmd=1 and
        /// script=1 it writes 1; with cmd=1 and script=0 it writes 2; with cmd=0 it writes 0.
        /// </summary>
        protected bool ProcessDisableCmd(RegistryKey pKey)
        {
            // Both lookups throw a NullReferenceException if their entry is missing. The pair is
            // always reapplied together.
            var disableCMD = CurrentSettings.FirstOrDefault(item => item.Name == VUEMEnvironmentalSetting.KEYNAME_DISABLE_CMD).Value;
            var disableScript = CurrentSettings.FirstOrDefault(item => item.Name == VUEMEnvironmentalSetting.KEYNAME_DISABLE_SCRIPT).Value;
            CreateRegistrySubKeyIfNotExists(pKey, VUEMEnvironmentalSetting.SUBKEY_WINDOWS_SYSTEM);
            RegistryKey key = pKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_WINDOWS_SYSTEM, true);

            if (key == null)
            {
                return false;
            }

            // The mapping is the reverse of ProcessDisableRegistryEditing: a true second flag
            // gives 1 here, not 2.
            if (MiscUtils.IntToBool(int.Parse(disableCMD)))
            {
                key.SetValue(VUEMEnvironmentalSetting.KEYNAME_DISABLE_CMD,
                    MiscUtils.IntToBool(int.Parse(disableScript)) ? 1 : 2,
                    RegistryValueKind.DWord);
            }
            else
            {
                key.SetValue(VUEMEnvironmentalSetting.KEYNAME_DISABLE_CMD, 0,
                   RegistryValueKind.DWord);
            }

            key.Close();

            return true;
        }

        /// <summary>
        /// Writes item.Value as a DWORD under KEYNAME_REMOVE_CONTEXT_MENU_MANAGE_ITEM in the system
        /// policy subkey.
        /// </summary>
        protected bool ProcessRemoveContextMenuManageItem(RegistryKey pKey, VUEMEnvironmentalSetting item)
        {
            CreateRegistrySubKeyIfNotExists(pKey, VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM);
            RegistryKey key = pKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM, true);

            if (key == null)
            {
                return false;
            }

            key.SetValue(VUEMEnvironmentalSetting.KEYNAME_REMOVE_CONTEXT_MENU_MANAGE_ITEM, uint.Parse(item.Value), RegistryValueKind.DWord);

            key.Close();

            return true;
        }

        /// <summary>
        /// Writes item.Value as a DWORD under KEYNAME_FORCE_LOGOFF in the system policy subkey.
        /// </summary>
        protected bool ProcessForceLogoff(RegistryKey pKey, VUEMEnvironmentalSetting item)
        {
            CreateRegistrySubKeyIfNotExists(pKey, VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM);
            RegistryKey key = pKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM, true);

            if (key == null)
            {
                return false;
            }

            key.SetValue(VUEMEnvironmentalSetting.KEYNAME_FORCE_LOGOFF, uint.Parse(item.Value), RegistryValueKind.DWord);

            key.Close();

            return true;
        }

        /// <summary>
        /// Writes item.Value as a DWORD under KEYNAME_HIDE_TURNOFF in the system policy subkey.
        /// </summary>
        protected bool ProcessHideTurnOff(RegistryKey pKey, VUEMEnvironmentalSetting item)
        {
            CreateRegistrySubKeyIfNotExists(pKey, VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM);
            RegistryKey key = pKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM, true);

            if (key == null)
            {
                return false;
            }

            key.SetValue(VUEMEnvironmentalSetting.KEYNAME_HIDE_TURNOFF, uint.Parse(item.Value), RegistryValueKind.DWord);

            key.Close();

            return true;
        }

        /// <summary>
        /// Writes item.Value as a DWORD under KEYNAME_HIDE_WINDOWS_UPDATE in the system policy
        /// subkey.
        /// </summary>
        protected bool ProcessHideWindowsUpdate(RegistryKey pKey, VUEMEnvironmentalSetting item)
        {
            CreateRegistrySubKeyIfNotExists(pKey, VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM);
            RegistryKey key = pKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM, true);

            if (key == null)
            {
                return false;
            }

            key.SetValue(VUEMEnvironmentalSetting.KEYNAME_HIDE_WINDOWS_UPDATE, uint.Parse(item.Value), RegistryValueKind.DWord);

            key.Close();

            return true;
        }

        /// <summary>
        /// Writes item.Value as a DWORD under KEYNAME_HIDE_FIND in the system policy subkey.
        /// </summary>
        protected bool ProcessHideFind(RegistryKey pKey, VUEMEnvironmentalSetting item)
        {
            CreateRegistrySubKeyIfNotExists(pKey, VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM);
            RegistryKey key = pKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM, true);

            if (key == null)
            {
                return false;
            }

            key.SetValue(VUEMEnvironmentalSetting.KEYNAME_HIDE_FIND, uint.Parse(item.Value), RegistryValueKind.DWord);

            key.Close();

            return true;
        }

        /// <summary>
        /// Writes item.Value as a DWORD under KEYNAME_HIDE_HELP in the system policy subkey.
        /// </summary>
        protected bool ProcessHideHelp(RegistryKey pKey, VUEMEnvironmentalSetting item)
        {
            CreateRegistrySubKeyIfNotExists(pKey, VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM);
            RegistryKey key = pKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM, true);

            if (key == null)
            {
                return false;
            }

            key.SetValue(VUEMEnvironmentalSetting.KEYNAME_HIDE_HELP, uint.Parse(item.Value), RegistryValueKind.DWord);

            key.Close();

            return true;
        }

        /// <summary>
        /// Writes item.Value as a DWORD under KEYNAME_HIDE_NETWORK_CONNECTIONS in the system policy
        /// subkey.
        /// </summary>
        protected bool ProcessHideNetworkConnections(RegistryKey pKey, VUEMEnvironmentalSetting item)
        {
            CreateRegistrySubKeyIfNotExists(pKey, VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM);
            RegistryKey key = pKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM, true);

            if (key == null)
            {
                return false;
            }

            key.SetValue(VUEMEnvironmentalSetting.KEYNAME_HIDE_NETWORK_CONNECTIONS, uint.Parse(item.Value), RegistryValueKind.DWord);

            key.Close();

            return true;
        }

        /// <summary>
        /// Writes item.Value as a DWORD under KEYNAME_HIDE_NETWORK_ICONS in the system policy
        /// subkey.
        /// </summary>
        protected bool ProcessHideNetworkIcon(RegistryKey pKey, VUEMEnvironmentalSetting item)
        {
            CreateRegistrySubKeyIfNotExists(pKey, VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM);
            RegistryKey key = pKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM, true);

            if (key == null)
            {
                return false;
            }

            key.SetValue(VUEMEnvironmentalSetting.KEYNAME_HIDE_NETWORK_ICONS, uint.Parse(item.Value), RegistryValueKind.DWord);

            key.Close();

            return true;
        }

        /// <summary>
        /// Turning the setting on writes KEYNAME_REMOVE_RUN; turning it off deletes the value
        /// rather than storing 0.
        /// </summary>
        protected bool ProcessRemoveRunFromStartMenu(RegistryKey pKey, VUEMEnvironmentalSetting item)
        {
            CreateRegistrySubKeyIfNotExists(pKey, VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM);
            RegistryKey key = pKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM, true);

            if (key == null)
            {
                return false;
            }

            if (MiscUtils.IntToBool(int.Parse(item.Value)))
            {
                // This branch runs only when the flag is true, so the conditional here always
                // yields 1.
                key.SetValue(VUEMEnvironmentalSetting.KEYNAME_REMOVE_RUN,
                                MiscUtils.IntToBool(int.Parse(item.Value)) ? 1 : 0,
                               RegistryValueKind.DWord);
            }
            else
            {
                DeleteRegistryValueIfExists(key, VUEMEnvironmentalSetting.KEYNAME_REMOVE_RUN);
            }

            key.Close();

            return true;
        }

        /// <summary>
        /// Writes item.Value as a DWORD under KEYNAME_DISABLE_CONTROL_PANEL in the system policy
        /// subkey.
        /// </summary>
        protected bool ProcessHideControlPanel(RegistryKey pKey, VUEMEnvironmentalSetting item)
        {
            CreateRegistrySubKeyIfNotExists(pKey, VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM);
            RegistryKey key = pKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM, true);

            if (key == null)
            {
                return false;
            }

            key.SetValue(VUEMEnvironmentalSetting.KEYNAME_DISABLE_CONTROL_PANEL, uint.Parse(item.Value), RegistryValueKind.DWord);

            key.Close();

            return true;
        }

        /// <summary>
        /// Writes item.Value as a DWORD under KEYNAME_DISABLE_COMMON_PROGRAM in the system policy
        /// subkey.
        /// </summary>
        protected bool ProcessHideCommonPrograms(RegistryKey pKey, VUEMEnvironmentalSetting item)
        {
            CreateRegistrySubKeyIfNotExists(pKey, VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM);
            RegistryKey key = pKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_POLICY_SYSTEM, true);

            if (key == null)
            {
                return false;
            }

            key.SetValue(VUEMEnvironmentalSetting.KEYNAME_DISABLE_COMMON_PROGRAM, uint.Parse(item.Value), RegistryValueKind.DWord);

            key.Close();

            return true;
        }

        /// <summary>
        /// Opens the Explorer policy subkey under the user root without creating it first, so a
        /// missing subkey returns false.
        /// </summary>
        protected bool ProcessHideDevicesandPrinters(RegistryKey rKey, VUEMEnvironmentalSetting item)
        {
            RegistryKey key = rKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_POLICY_EXPLORER, true);

            if (key == null)
            {
                return false;
            }
            // The stored value is the inverse of the flag: a value of "1" writes 0, and "0" writes
            // 1.
            key.SetValue(VUEMEnvironmentalSetting.KEYNAME_SHOW_SUPERHIDDEN,
                MiscUtils.IntToBool(int.Parse(item.Value)) ? 0 : 1,
                RegistryValueKind.DWord);

            key.Close();

            return true;
        }

        /// <summary>
        /// Like ProcessHideDevicesandPrinters, this does not create the subkey first, and it
        /// inverts the flag into KEYNAME_HIDE_ADMIN_TOOLS.
        /// </summary>
        protected bool ProcessHideAdministrativeTools(RegistryKey rKey, VUEMEnvironmentalSetting item)
        {
            RegistryKey key = rKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_POLICY_EXPLORER, true);

            if (key == null)
            {
                return false;
            }
            // A true flag stores 0 and a false flag stores 1.
            key.SetValue(VUEMEnvironmentalSetting.KEYNAME_HIDE_ADMIN_TOOLS,
                MiscUtils.IntToBool(int.Parse(item.Value)) ? 0 : 1,
                RegistryValueKind.DWord);

            key.Close();

            return true;
        }



        /// <summary>
        /// Stores the desktop background as a space-separated "R G B" string under the active
        /// desktop subkey of the user root. Both the enable flag and the colour name entry must be
        /// present in CurrentSettings.
        /// </summary>
        protected bool ProcessSetDesktopBackGroundColor(RegistryKey rKey)
        {
            CreateRegistrySubKeyIfNotExists(rKey, VUEMEnvironmentalSetting.SUBKEY_WINDOWS_ACTIVEDESKTOP);

            RegistryKey key = rKey.OpenSubKey(VUEMEnvironmentalSetting.SUBKEY_WINDOWS_ACTIVEDESKTOP, true);

            if (key == null)
            {
                return false;
            }
            // The flag is parsed with int.Parse. The colour entry is only checked for null or
            // empty text.
            var setDesktopBckGrdColorEnv = CurrentSettings.FirstOrDefault(item => item.Name == VUEMEnvironmentalSetting.VUEM_ENV_SET_DESKTOP_BACKGROUND_COLOR).Value;
            var setDesktopBckGrdColor = CurrentSettings.FirstOrDefault(item => item.Name == VUEMEnvironmentalSetting.VUEM_ENV_SET_DESKTOP_BACKGROUND_COLOR_COLOR).Value;

            if (MiscUtils.IntToBool(int.Parse(setDesktopBckGrdColorEnv)))
            {
                // When the flag is on but no colour name is set, nothing is written and the method
                // still returns true.
                if (!string.IsNullOrEmpty(setDesktopBckGrdColor))
                {
                    // Color.FromName resolves known colour names. An unrecognised name yields a
                    // colour whose components are all zero, so it is stored as "0 0 0".
                    Color sysClr = Color.FromName(setDesktopBckGrdColor);

                    // Invariant formatting keeps the components as plain integers, so "Red"
                    // becomes "255 0 0".
                    string color = $"{sysClr.R.ToString(CultureInfo.InvariantCulture)} {sysClr.G.ToString(CultureInfo.InvariantCulture)} {sysClr.B.ToString(CultureInfo.InvariantCulture)}";
                    key.SetValue(VUEMEnvironmentalSetting.KEYNAME_COLORS_BACKGROUND, color,
                        RegistryValueKind.String);
                }
            }
            else if (key.GetValue(VUEMEnvironmentalSetting.KEYNAME_COLORS_BACKGROUND, null) != null)
            {
                // When the setting is off, an existing value is reset to black. When no value
                // exists, none is created.
                key.SetValue(VUEMEnvironmentalSetting.KEYNAME_COLORS_BACKGROUND, "0 0 0",
                    RegistryValueKind.String);
            }

            key.Close();

            return true;
        }
    }
}
