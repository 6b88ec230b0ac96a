/*
 * Applies four kiosk policy actions by reading and writing two per-user registry DWORD values: one
 * for the screen saver and one for hot keys. ProcessEntitySetting checks the kiosk enabled setting
 * and then sends each action to one of four private handlers. EnableScreenSaver records the
 * current screen saver value in m_HotKeyMask and writes 0, and DisableScreenSaver writes that
 * recorded value back. The hot key pair writes fixed values (0 and 1) instead. The saved and
 * enabled flags live on the instance, so a paired enable and disable must run on the same
 * processor.
 */
namespace Dravenor.Common.Data.Agent.Proxy
{
    using Microsoft.Win32;
    using Dravenor.Agents.Configuration;
    using Dravenor.Agents.Configuration.Kiosk;
    using Dravenor.Common.Data;
    using Dravenor.Utilities.Common;
    using Dravenor.Utilities.Utils;
    using Dravenor.Vuem.Common.Libraries;
    using System;
    using System.Linq;
    using System.Security.Principal;





    public class TransformerPolicyProcessor : BaseAgentPrivilegedActionProcessor<VUEMKioskSettings>
    {
        /// <summary>
        /// Starts true so that DisableScreenSaver still writes a value when no EnableScreenSaver
        /// call has read the registry yet.
        /// </summary>
        private bool m_IsSaverEnabled = true;
        private bool m_IsHotKeysEnabled = true;
        /// <summary>
        /// Set while a screen saver value is recorded. Repeated EnableScreenSaver calls then do
        /// nothing and do not record the 0 they wrote themselves.
        /// </summary>
        private bool m_IsSaverSaved;
        private bool m_IsHotKeysSaved;
        /// <summary>
        /// Holds the screen saver value recorded by EnableScreenSaver. Its initial value of 1 is
        /// what DisableScreenSaver writes if nothing has been recorded.
        /// </summary>
        private uint m_HotKeyMask = 1;
        public TransformerPolicyProcessor(ILogger logger, IAgentServiceSettings agentServiceSettings, WindowsIdentity userIdentity)
            : base(logger, agentServiceSettings, userIdentity)
        {
        }

        /// <summary>
        /// The Value of the enabled setting is parsed as an int and mapped by MiscUtils.IntToBool.
        /// A false result ends the call before any registry write. Every handled action returns
        /// true.
        /// </summary>
        public override bool ProcessEntitySetting(TransformerPolicyAction policyAction)
        {
            //添加权限判断，不满足权限直接跳出
            if (!MiscUtils.IntToBool(int.Parse(CurrentSettings.FirstOrDefault(p => p.Name == KioskModeRawConstants.ENABLED).Value)))
            {
                throw CreateAccessDeniedFault(ResourceStringCache.GetString(1887495089));
            }
            switch (policyAction)
            {
                case TransformerPolicyAction.DisableScreenSaver:
                    return DisableScreenSaver();
                case TransformerPolicyAction.EnableScreenSaver:
                    return EnableScreenSaver();
                case TransformerPolicyAction.DisableHotKeys:
                    return DisableHotKeys();
                case TransformerPolicyAction.EnableHotKeys:
                    return EnableHotKeys();
                default:
                    throw new ArgumentOutOfRangeException(ResourceStringCache.GetString(1887495150), policyAction, null);
            }
        }

        /// <summary>
        /// 禁用屏保
        /// </summary>
        private bool DisableScreenSaver()
        {
            if (!m_IsSaverEnabled)
            {
                return true;
            }
            // Example: the registry held 2, so EnableScreenSaver recorded 2 and wrote 0; this call
            // writes 2 back. Clearing the flag lets the next EnableScreenSaver record a new value.
            SetTimeout(m_HotKeyMask);
            m_IsSaverSaved = false;
            return true;
        }

        /// <summary>
        /// 启用屏保
        /// </summary>
        private bool EnableScreenSaver()
        {
            if (m_IsSaverSaved)
            {
                return true;
            }
            // A missing value, or any value other than 1 or 2, skips the write. It also makes
            // later DisableScreenSaver calls no-ops until a read finds 1 or 2 again.
            m_IsSaverEnabled = IsScreenSaverEnabled();
            if (!m_IsSaverEnabled)
            {
                return true;
            }
            m_HotKeyMask = GetTimeout();
            SetTimeout(0);
            m_IsSaverSaved = true;
            return true;
        }

        /// <summary>
        /// 禁用快捷键
        /// </summary>
        private bool DisableHotKeys()
        {
            if (!m_IsHotKeysEnabled)
            {
                return true;
            }
            // Writes a fixed 1 because no earlier hot key value is recorded.
            EnableShortCuts(1);
            m_IsHotKeysSaved = false;
            return true;
        }

        /// <summary>
        /// 启用快捷键
        /// </summary>
        private bool EnableHotKeys()
        {
            if (m_IsHotKeysSaved)
            {
                return true;
            }
            m_IsHotKeysEnabled = IsHotKeysEnabled();
            if (!m_IsHotKeysEnabled)
            {
                return true;
            }
            EnableShortCuts(0);
            m_IsHotKeysSaved = true;
            return true;
        }

        private bool IsHotKeysEnabled()
        {
            using (RegistryKey policiesKey = UserRootRegistryKey.OpenSubKey(ResourceStringCache.GetString(1887495141), false))
            {
                // A missing key or value gives null, which compares as false. A non-int value
                // makes the cast throw.
                return (int?)policiesKey?.GetValue(ResourceStringCache.GetString(1887488604)) == 1;
            }
        }

        private bool IsScreenSaverEnabled()
        {
            using (RegistryKey policiesKey = UserRootRegistryKey.OpenSubKey(ResourceStringCache.GetString(1887494949), false))
            {
                object activeStatus = policiesKey?.GetValue(ResourceStringCache.GetString(1887489874));
                return (int?)activeStatus == 1 || (int?)activeStatus == 2;
            }
        }

        private uint GetTimeout()
        {
            using (RegistryKey policiesKey = UserRootRegistryKey.OpenSubKey(ResourceStringCache.GetString(1887494949), false))
            {
                object activeStatus = policiesKey?.GetValue(ResourceStringCache.GetString(1887489874));
                if (activeStatus == null)
                {
                    return 0;
                }
                // The unchecked cast maps a negative DWORD read as int to a large uint, for
                // example -1 becomes 4294967295.
                return (uint)(int)activeStatus;
            }
        }

        private void EnableShortCuts(uint value)
        {
            // Writes through the base class helper under the same key and value names that
            // IsHotKeysEnabled reads.
            SetUserPolicyDwordValue(ResourceStringCache.GetString(1887495141), ResourceStringCache.GetString(1887488604), value);
        }

        private void SetTimeout(uint value)
        {
            SetUserPolicyDwordValue(ResourceStringCache.GetString(1887494949), ResourceStringCache.GetString(1887489874), value);
        }
    }
}
