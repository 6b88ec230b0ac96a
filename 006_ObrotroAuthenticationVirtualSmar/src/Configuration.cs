/*
 * Reads the virtual smart card policy values from HKLM and turns missing or malformed values into
 * defaults. Consent, enable and disconnect settings go through ResilientRead, which reopens the
 * key every 500 ms until the value appears or 10 seconds pass, and then throws. Each caller
 * catches that exception and falls back to a default, so an unset value costs roughly ten seconds
 * on every read. Sync intervals use a single-attempt ReadInt, and the results are clamped and
 * reconciled so that min never exceeds max.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;

namespace Obrotro.Authentication.VirtualSmartcard.Agent
{
    public static class Configuration
    {
        /// <summary>
        /// Relative to HKEY_LOCAL_MACHINE; every reader here opens it under the default registry
        /// view.
        /// </summary>
        public const string VirtualSmartcardHive = @"Software\Policies\Obrotro\Authentication\VirtualSmartcard";
        public const string VirtualSmartcardEnabled = @"Enabled";
        public const string VirtualSmartcardConsentScope = @"ConsentScope";
        public const string VirtualSmartcardConsentTimeout = @"ConsentTimeout";
        public const string VirtualSmartcardDisconnectOnLock = @"DisconnectOnLock";
        public const string VirtualSmartcardMinSyncIntervalMinutes = @"MinimumSyncIntervalMinutes";
        public const string VirtualSmartcardMaxSyncIntervalMinutes = @"MaximumSyncIntervalMinutes";
        public const int DefaultMinSyncIntervalMinutes = 5;
        public const int DefaultMaxSyncIntervalMinutes = 10;
        /// <summary>
        /// Upper bound applied to both sync intervals: a configured 75 becomes 50.
        /// </summary>
        public const int AbsoluteMaxSyncIntervalMinutes = 50;

		private static readonly TimeSpan RegistryRetryTimeout = TimeSpan.FromSeconds(10);
		/// <summary>
		/// With a 10-second timeout this allows about twenty attempts before ResilientRead gives
		/// up.
		/// </summary>
		private static readonly TimeSpan RegistryRetryInterval = TimeSpan.FromMilliseconds(500);

		/// <summary>
		/// Enum.Parse in ReadConsentScope is case-insensitive, so the registry string may hold a
		/// name such as "perSession" or a numeric string such as "2".
		/// </summary>
		public enum ConsentScope : int
        {
            NoConsentRequired = 0,
            PerProcess = 1,
            PerSession = 2
        }

        public static void GetSyncIntervalMinutes(out int min, out int max)
        {
            int? rawMin = ReadInt(VirtualSmartcardHive, VirtualSmartcardMinSyncIntervalMinutes);
            int? rawMax = ReadInt(VirtualSmartcardHive, VirtualSmartcardMaxSyncIntervalMinutes);
            ProcessRawSyncIntervalMinutes(rawMin, rawMax, out min, out max);
            Logging.TraceInformation("Configuration::GetSyncIntervalMinutes [min:{0}] [max:{1}]", min, max);
        }

        /// <summary>
        /// Each raw value is sanitized first. If min still exceeds max, the explicitly configured
        /// side wins, with min taking priority. For example, rawMin 20 and rawMax null give 20/10,
        /// so max becomes 20. rawMin null and rawMax 3 give 5/3, so min becomes 3. rawMin 30 and
        /// rawMax 15 give max 30.
        /// </summary>
        public static void ProcessRawSyncIntervalMinutes(int? rawMin, int? rawMax, out int min, out int max)
        {
            min = SantizeSyncInterval(rawMin, DefaultMinSyncIntervalMinutes);
            max = SantizeSyncInterval(rawMax, DefaultMaxSyncIntervalMinutes);
            if (min <= max)
                return;
            if (rawMin.HasValue)
            {
                max = min;
            }
            else
            {
                min = max;
            }
        }

        /// <summary>
        /// Null, zero or negative values take the default; values of 50 or more are capped at 50.
        /// For example, -4 with default 5 gives 5, and 60 gives 50.
        /// </summary>
        private static int SantizeSyncInterval(int? value, int defaultValue)
        {
            var result = value ?? defaultValue;
            result = result > 0 ? result : defaultValue;
            result = result < AbsoluteMaxSyncIntervalMinutes ? result : AbsoluteMaxSyncIntervalMinutes;
            return result;
        }

        public static bool IsVirtualSmartcardEnabled()
        {
            bool result = ReadBool(VirtualSmartcardHive, VirtualSmartcardEnabled, false);
            Logging.TraceInformation("Configuration::IsVirtualSmartcardEnabled [{0}]", result);
            return result;
        }

        /// <summary>
        /// Starts from "-1", so a value that cannot be read, including a non-string registry type
        /// whose cast throws inside the try, yields -1 (never expires).
        /// </summary>
        public static int ReadConsentTimeoutSeconds()
        {
            var value = "-1";
            int result;

            try
            {
                value = (string)ResilientRead(VirtualSmartcardHive, VirtualSmartcardConsentTimeout);
            }
            catch (Exception e)
            {
                Logging.TraceError("Error reading VirtualSmartcardConsentTimeout [{0}]", e.Message);
            }

            // A string that is present but not an integer leaves result at 0 after TryParse, not
            // at -1.
            if (!int.TryParse(value, out result))
            {
                Logging.TraceError("Error parsing Obrotro.Authentication.VirtualSmartcard.ConsentTimeout time: [{0}]", value);
            }

            Logging.TraceInformation("Configuration::ReadConsentTimeout [{0}]", result);

            return result;
        }

        /// <summary>
        /// Defaults to PerProcess when the value is missing or does not parse.
        /// </summary>
        public static ConsentScope ReadConsentScope()
        {
            var result = ConsentScope.PerProcess;
            string value = null;

            try
            {
                value = (string)ResilientRead(VirtualSmartcardHive, VirtualSmartcardConsentScope);
            }
            catch (Exception e)
            {
                Logging.TraceError("Error reading VirtualSmartcardConsentScope [{0}]", e.Message);
            }

            if (value != null)
            {
                try
                {
                    result = (ConsentScope)Enum.Parse(typeof(ConsentScope), value, true);
                }
                catch (Exception)
                {
                    Logging.TraceError("Error parsing Obrotro.Authentication.VirtualSmartcard.PromptUserForConsent value: [{0}]", value);
                }
            }

            Logging.TraceInformation("Configuration::ReadConsentScope [{0}]", result);
            return result;
        }
        public static bool IsVirtualSmartcardDisconnectOnLock()
        {
            bool result = ReadBool(VirtualSmartcardHive, VirtualSmartcardDisconnectOnLock, false);
            Logging.TraceInformation("Configuration::IsVirtualSmartcardDisconnectOnLock [{0}]", result);
            return result;
        }

        /// <summary>
        /// Expects a DWORD, where any nonzero value is true. A missing value, which throws after
        /// the retry timeout, or a value of another type, which fails the cast, returns
        /// defaultValue.
        /// </summary>
        private static bool ReadBool(string hive, string valueName, bool defaultValue)
        {
            var result = defaultValue;
            try
            {
                result = ((int)ResilientRead(hive, valueName)) != 0;
            }
            catch (Exception e)
            {
                Logging.TraceError("Error reading [{0}] error [{1}]", valueName, e.Message);
            }
            return result;
        }

        // This is resilient in that it re-tries in the event of registry
        // related errors (in particular the hive has been lazy unloaded).
        private static object ResilientRead(string keyName, string valueName)
        {
            Stopwatch stopwatch;
            using (var localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
            {
                stopwatch = new Stopwatch();
                stopwatch.Start();
                while (true)
                {
                    using (var key = localMachineKey.OpenSubKey(keyName))
                    {
                        var value = key?.GetValue(valueName);
                        if (value != null)
                        {
                            return value;
                        }
                    }

                    // Checked only after a failed attempt, so at least one read always happens,
                    // even if opening the base key was slow.
                    if (stopwatch.Elapsed > RegistryRetryTimeout)
                    {
                        throw new Exception($"ResilientRead: Registry read failed for {RegistryRetryTimeout}");
                    }
                    Logging.TraceWarning($"ResilientRead: Couldn't read [{valueName}] - retrying in {RegistryRetryInterval}");
                    Thread.Sleep(RegistryRetryInterval);
                }
            }
        }

        /// <summary>
        /// Makes a single attempt with no retry. A missing key or value returns null, and a value
        /// that is not a DWORD makes the cast throw, which is caught and also returns null.
        /// </summary>
        private static int? ReadInt(string keyName, string valueName)
        {
            try
            {
                using (var localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
                using (var key = localMachineKey.OpenSubKey(keyName))
                {
                    return (int?)key?.GetValue(valueName);
                }
            }
            catch (Exception e)
            {
                Logging.TraceError($"Error reading int from {keyName} {e}");
                return null;
            }
        }
    }
}
