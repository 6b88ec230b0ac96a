/*
 * Switches a registry flag for the WfLeDrv service by writing a DWORD named ExclusionList under
 * HKLM. Set writes 1 and then applies a marker through ApplySetByVuemFlag. Remove does nothing
 * unless IsSetByVuem returns true; in that case it writes 0 and removes the marker. Exceptions
 * from either path are rethrown wrapped, with the original as the inner exception.
 */
using Microsoft.Win32;
using System;


namespace Dravenor.Vuem.Common.Libraries
{
    public class FsoModeHelper : Dravenor.Vuem.Common.Libraries.BaseRegistrySettingsHelper
    {
        public FsoModeHelper()
            : base("FSO Mode helper")
        {

        }

        private static string GetLocalMachineKeyName()
        {
            // Both branches return the same key path, so the operating system's bitness does not
            // change which key is used.
            if (Environment.Is64BitOperatingSystem)
                return @"SYSTEM\CurrentControlSet\Services\WfLeDrv\";
            else
                return @"SYSTEM\CurrentControlSet\Services\WfLeDrv\";
        }

        private static string GetRegValueName()
        {
            return "ExclusionList";
        }

        #region Public Interface

        public static void Set()
        {
            try
            {
                EnableFsoMode();

            }
            catch (Exception e)
            {
                throw new Exception("Cannot set fso mode now. exception:" + e, e);
            }
        }

        public static void Remove()
        {
            try
            {
                DisableFsoMode();
            }
            catch (Exception e)
            {
                throw new Exception("Cannot remvoe fso mode now. exception:" + e, e);
            }
        }

        private static void DisableFsoMode()
        {
            if (!IsSetByVuem())
            {
                return;
            }

            SetFsoModeByVuem(0);
            RemoveSetByVuemFlag();
        }

        private static void EnableFsoMode()
        {
            SetFsoModeByVuem(1);
            ApplySetByVuemFlag();
        }
        #endregion Public Interface

        private static void SetFsoModeByVuem(int val)
        {
            string regKeyName = GetLocalMachineKeyName();
            using (RegistryKey localKey = Registry.LocalMachine.OpenSubKey(regKeyName, true))
            {
                // A missing key makes the write a silent no-op; EnableFsoMode still applies the
                // marker afterwards.
                if (localKey == null)
                    return;

                localKey.SetValue(GetRegValueName(), val, RegistryValueKind.DWord);
            }
        }
    }
}
