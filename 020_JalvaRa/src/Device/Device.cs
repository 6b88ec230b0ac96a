/*
 * Persists two per-user values, the device ID and a device wipe token. Under Mono they go to the
 * Mac defaults domain; otherwise they go to a fixed HKCU registry key. Every method catches and
 * traces its own exceptions instead of throwing, so the readers fall back to an empty string and
 * the wipe-token writer to false. Logged wipe-token values are masked as "***", while the device
 * ID is logged in full.
 */
using Microsoft.Win32;
using JalvaRa.Diagnostics;
using JalvaRa.Utils;
using System;
using System.Reflection;

namespace JalvaRa.Device
{
	public class Device
	{
		public const string ShareFileSyncKeyPath = @"SOFTWARE\Obrotro\ShareFile\Sync";
		public const string DeviceIdValueName = "DeviceId";
        public const string WipeTokenValueName = "WipeToken";

        /// <summary>
        /// A missing or null stored value is normalized to an empty string, and the same empty
        /// result comes back if reading throws, so callers cannot tell a failure from an absent
        /// token.
        /// </summary>
        public static string ReadDeviceWipeTokenFromUserStorage()
        {
            var trace = FunctionTrace.Enter(MethodBase.GetCurrentMethod());
            string wipeToken = string.Empty;

            try
            {
                wipeToken = CommonUtils.IsMono ?
                    MacDefaults.DefaultsHelper.GetStringValue(MacDefaults.SfAppDomain.SyncEngineDomain, WipeTokenValueName)
                    : WindowsRegistry.RegistryHelper.GetString(Registry.CurrentUser, ShareFileSyncKeyPath, WipeTokenValueName, false);

                if (string.IsNullOrEmpty(wipeToken))
                {
                    trace.Log("No wipe token present for device");
                    wipeToken = string.Empty; // ensure that the string isn't null...
                }
                else
                {
                    trace.Log("WipeToken: '{0}'", "***");
                }
            }
            catch (Exception ex)
            {
                trace.Except(ex);
            }

            trace.Exit();
            return wipeToken;
        }

        /// <summary>
        /// Returns true only when the platform store reports success: the Mac path compares against
        /// SfSuccess and the Windows path uses the registry helper's result; exceptions leave it
        /// false.
        /// </summary>
        public static bool WriteDeviceWipeTokenToUserStorage(String wipeToken)
        {
            var trace = FunctionTrace.Enter(MethodBase.GetCurrentMethod(), FunctionTraceLevel.Short, "WipeToken: '{0}'", "***");
            bool success = false;
            try
            {
                success = CommonUtils.IsMono ?
                    MacDefaults.DefaultsHelper.SaveStringValue(MacDefaults.SfAppDomain.SyncEngineDomain, WipeTokenValueName, wipeToken) == SyncEngine.SfResult.SfSuccess
                    : WindowsRegistry.RegistryHelper.SetString(Registry.CurrentUser, ShareFileSyncKeyPath, WipeTokenValueName, wipeToken);

                trace.Log(success ? "Successfully written user preference value {0} with deviceId: '{1}'" : "Unable to write user preference value {0} with deviceId: '{1}'", WipeTokenValueName, "***");
            }
            catch (Exception ex)
            {
                trace.Except(ex);
            }

            trace.Exit();
            return success;
        }

        public static string ReadDeviceIdFromUserStorage()
		{
			var trace = FunctionTrace.Enter(MethodBase.GetCurrentMethod());
			string deviceId = string.Empty;
			
			try
            {
                if (CommonUtils.IsMono)
                {
                    deviceId = MacDefaults.DefaultsHelper.GetStringValue(MacDefaults.SfAppDomain.SyncEngineDomain, DeviceIdValueName);
                }
				else
				{
                    // OpenSubKey opens the key read-only and yields null when the key has never
                    // been created, which leaves deviceId empty without logging an error.
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ShareFileSyncKeyPath))
					{
						if (key != null)
						{
							object value = key.GetValue(DeviceIdValueName);
							// Only a REG_SZ value is accepted; a value of any other kind is logged
							// as a read failure and the ID stays empty, while an absent value is
							// logged as expected.
							if (value != null && key.GetValueKind(DeviceIdValueName) == RegistryValueKind.String)
							{
								deviceId = (string) value;
							}
							else
							{
								if (value == null)
								{
									trace.Log(@"HKCU registry value: {0}\{1} does not exist (expected if it has never been written)", ShareFileSyncKeyPath, DeviceIdValueName);
								}
								else
								{
									trace.Error(@"Failed to read HKCU registry value: {0}\{1}", ShareFileSyncKeyPath, DeviceIdValueName);
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				trace.Except(ex);
			}
			
			trace.Exit("DeviceId: '{0}'", deviceId);
			return deviceId;
		}
		
		/// <summary>
		/// Returns nothing, so callers learn of a failed write only through the trace.
		/// </summary>
		public static void WriteDeviceIdToUserStorage(string deviceId)
		{
			var trace = FunctionTrace.Enter(MethodBase.GetCurrentMethod(), FunctionTraceLevel.Short, "DeviceId: '{0}'", deviceId);
			try
			{
                if (CommonUtils.IsMono)
                {
                    MacDefaults.DefaultsHelper.SaveStringValue(MacDefaults.SfAppDomain.SyncEngineDomain, DeviceIdValueName, deviceId);
                    trace.Log("Successfully written user preference value {0} with deviceId: '{1}'", DeviceIdValueName, deviceId);
                }
				else
				{
                    // CreateSubKey opens the key for writing, creating it first if absent;
                    // SetValue with a string stores a REG_SZ value, which is the kind
                    // ReadDeviceIdFromUserStorage accepts.
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ShareFileSyncKeyPath))
					{
						key.SetValue(DeviceIdValueName, deviceId);
					}
					trace.Log(@"Successfully written HKCU registry value {0}\{1} with deviceId: '{2}'", ShareFileSyncKeyPath, DeviceIdValueName, deviceId);
				}
            }
			catch (Exception ex)
			{
				trace.Except(ex);
			}

			trace.Exit();
		}
	}
}
