/*
 * Reads the service's policy settings from one registry key and turns each value into a typed
 * setting with a fallback default. The key sits under the local machine root, or under whatever
 * root ChangeBaseKey supplied. Several readers swallow any failure and return their default. The
 * WCF timeout and receive buffer size are cached in static fields, each behind its own lock. The
 * feature toggles and the certificate expiry percentage are evaluated once, as static
 * initializers. Load is a gate: it throws a service fault when no server addresses are configured,
 * and only the instance it returns can call GetUserCredentialServiceAddresses.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using Obrotro.Authentication.UserCredentialServices.RegistryWrapper;

namespace Obrotro.Authentication.UserCredentialServices
{
    public class Configuration 
    {
        public const string RegistryKey = @"Software\Policies\Obrotro\Authentication\UserCredentialService";
        /// <summary>
        /// Each value under this subkey whose name is Address followed by digits holds one server
        /// address; see GetUserCredentialServiceAddresses.
        /// </summary>
        public const string RegistryKeyAddresses = RegistryKey + @"\Addresses";

        public const string DefaultRoleValue = "DefaultRole";
        public const string WcfTimeoutSecondsValue = "Timeout";
        private const string WcfMaxClientReceiveBufferMbValue = "MaxClientReceiveBufferMB";
        public const string KeyRotationDaysValue = "KeyRotationDays";
        /// <summary>
        /// Used when KeyRotationDays is missing, unreadable or zero.
        /// </summary>
        public const uint DefaultKeyRotationDays = 30;
        public const string CertificateExpiryPercentageValue = "CertificateExpiryPercentage";
        public const string PerformanceCounterUpdateIntervalSecondsValue = "PerformanceCounterUpdateIntervalSeconds";
        /// <summary>
        /// Fallback when CertificateExpiryPercentage is absent, not stored as an int, or outside 1
        /// to 99.
        /// </summary>
        public const uint DefaultCertificateExpiryPercentage = 50;
        public const int DefaultPerformanceCounterUpdateIntervalSeconds = 10;

        /// <summary>
        /// Toggle values are compared to these case-insensitively; any other string leaves the
        /// caller's default in place.
        /// </summary>
        private const string ToggledOnValue = "on";
        private const string ToggledOffValue = "off";

        // Feature toggle names
        public const string SystemHealthMonitoringFeatureToggle = "RosalindSystemHealthFeature";
        public const string KrsCloudRegistrationFeatureToggle = "KrsCloudRegistrationFeature";
        public const string VirtualSmartcardKspFeatureToggle = "VscKspFeature";

        // Configuration settings names
        public const string CloudInstanceSettingName = "Cloud";

        /// <summary>
        /// Cached timeout; null until the first GetWcfTimeoutSeconds call, which fills it under
        /// TimeoutLock.
        /// </summary>
        private static int? _wcfTimeoutSeconds;

        private static readonly object TimeoutLock = new object();

        /// <summary>
        /// Cached buffer size in bytes; ResetWcfMaxReceiveBufferSizeBytes clears it so the next
        /// read goes back to the registry.
        /// </summary>
        private static int? _wcfMaxReceiveBufferSizeBytes = null;
        private static readonly object MaxReceiveBufferSizeLock = new object();

        /// <summary>
        /// Root key override; while it is null, BaseKey hands out the local machine root.
        /// </summary>
        private static IRegistryKey _baseKey = null;

        /// <summary>
        /// These static initializers run once, in textual order, when the type initializes, so
        /// later registry edits or a later ChangeBaseKey do not change them; only this one can be
        /// reassigned, and only by derived classes.
        /// </summary>
        public static bool IsSystemHealthMonitorFeatureToggledOn { get; protected set; } = GetToggleValue(SystemHealthMonitoringFeatureToggle, false);

        public static bool IsCloudRegistrationFeatureToggledOn { get; } = GetToggleValue(KrsCloudRegistrationFeatureToggle, false);

        public static bool IsVirtualSmartcardKspToggledOn { get; } = GetToggleValue(VirtualSmartcardKspFeatureToggle, false);

        /// <summary>
        /// Depends on the two toggles above being initialized first, which holds only while their
        /// declarations stay earlier in the class.
        /// </summary>
        public static bool IsToggledAdminInterfaceEnabled { get; } = IsSystemHealthMonitorFeatureToggledOn || IsCloudRegistrationFeatureToggledOn;

        public static uint CertificateExpiryPercentage { get; } = ReadCertificateExpiryPercentage();

        public static Configuration Load()
        {
            // A missing Addresses subkey means no server is configured, so the call fails with a
            // NetworkError fault instead of returning a configuration with no addresses.
            using (var addresses = BaseKey.OpenSubKey(RegistryKeyAddresses))
            {
                if (addresses == null)
                {
                    var fault = new FederatedAuthenticationServerFault
                    {
                        Reason = (int)FederatedAuthenticationServerFault.ReasonCode.NetworkError,
                        Details = "No Federated Authentication Service configured.  Apply the \"Federated Authentication Service\" Group Policy Object"
                    };
                    // The numeric reason becomes the fault code string and Details the reason
                    // text, the same shape FederatedAuthenticationServerFault.ToFaultException
                    // produces.
                    throw new FaultException<FederatedAuthenticationServerFault>(fault, new FaultReason(fault.Details), new FaultCode(fault.Reason.ToString()));
                }                
                addresses.Close();
                return new Configuration();
            }
        }

        public static string GetDefaultRole()
        {
            using (var key = BaseKey.OpenSubKey(RegistryKey))
            {
                string value = null;
                if (key != null)
                {
                    value = (string)key.GetValue(DefaultRoleValue);
                    key.Close();
                }
                // Falls back to "default" when the key or value is missing or blank; a value that
                // is not a string fails the cast and the exception propagates, since nothing here
                // catches it.
                return !string.IsNullOrWhiteSpace(value) ? value : "default";
            }
        }

        /// <summary>
        /// Maps a zero-based server index to its address; returns an empty dictionary when the
        /// subkey is missing.
        /// </summary>
        public Dictionary<int, string> GetUserCredentialServiceAddresses()
        {
            var addresses = new Dictionary<int, string>();
            using (var key = BaseKey.OpenSubKey(RegistryKeyAddresses))
            {
                if (key != null)
                {
                    foreach (var n in key.GetValueNames())
                    {
                        // The match ignores case, so "address2" is accepted as well as "Address2";
                        // names that do not start this way are skipped.
                        if (!Regex.IsMatch(n, @"^Address\d+", RegexOptions.IgnoreCase))
                        {
                            continue;
                        }

                        // Values that are blank or not strings are skipped, which leaves a gap in
                        // the index sequence.
                        if (string.IsNullOrWhiteSpace(key.GetValue(n) as string))
                        {
                            continue;
                        }

                        // Strips the seven characters of "Address" and converts to zero-based:
                        // "Address3" gives index 2, while "Address0" gives -1 and is dropped
                        // below.
                        var index = int.Parse(n.Remove(0, 7)) - 1;
                        if (index >= 0)
                        {
                            addresses.Add(index, key.GetValue(n) as string);
                        }
                    }
                    key.Close();
                }
            }
            return addresses;
        }

        public static int GetWcfTimeoutSeconds()
        {
            lock (TimeoutLock)
            {
                if (!_wcfTimeoutSeconds.HasValue)
                {
                    // The default is stored before the read, so a missing key, a missing value or
                    // a non-int value leaves 60 cached for the life of the process; nothing in
                    // this class clears this cache.
                    _wcfTimeoutSeconds = 60; // Default if anything fails.

                    try
                    {
                        using (var key = BaseKey.OpenSubKey(RegistryKey))
                        {
                            if (key.GetValue(WcfTimeoutSecondsValue) != null)
                            {
                                _wcfTimeoutSeconds = (int)key.GetValue(WcfTimeoutSecondsValue);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }

                return _wcfTimeoutSeconds.Value;
            }
        }

        public static int GetWcfMaxReceiveBufferSizeBytes()
        {
            lock (MaxReceiveBufferSizeLock)
            {
                if (!_wcfMaxReceiveBufferSizeBytes.HasValue)
                {
                    // 200 MB, that is 209,715,200 bytes; it is stored first so any failure below
                    // keeps it.
                    _wcfMaxReceiveBufferSizeBytes = 200 * 1024 * 1024; // Default if anything fails.

                    try
                    {
                        using (var key = BaseKey.OpenSubKey(RegistryKey))
                        {
                            if (key.GetValue(WcfMaxClientReceiveBufferMbValue) is int value)
                            {
                                // Zero or negative values are ignored; a setting of 50 becomes
                                // 52,428,800 bytes.
                                if (value > 0)
                                {
                                    _wcfMaxReceiveBufferSizeBytes = value * 1024 * 1024;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }

                return _wcfMaxReceiveBufferSizeBytes.Value;
            }
        }

        /// <summary>
        /// Clears the cache so the next GetWcfMaxReceiveBufferSizeBytes call re-reads the registry;
        /// SecureConnection reads the size each time it builds a channel factory.
        /// </summary>
        public static void ResetWcfMaxReceiveBufferSizeBytes()
        {
            lock (MaxReceiveBufferSizeLock)
            {
                _wcfMaxReceiveBufferSizeBytes = null;
            }
        }

        /// <summary>
        /// Nothing is cached, so each call reads the registry; any failure, including a missing key
        /// or a non-int value, yields the 30-day default.
        /// </summary>
        public static TimeSpan GetKeyRotationInterval()
        {
            try
            {
                using (var key = BaseKey.OpenSubKey(RegistryKey))
                {
                    if (key.GetValue(KeyRotationDaysValue) is int value)
                    {
                        try
                        {
                            // Zero selects the 30-day default. In the default unchecked context a
                            // negative int becomes a very large uint: -1 becomes 4,294,967,295
                            // days. Like any count beyond TimeSpan's range, that makes FromDays
                            // throw OverflowException, so TimeSpan.MaxValue is returned.
                            return TimeSpan.FromDays((uint)(value == 0 ? (int)DefaultKeyRotationDays : value));
                        }
                        catch (OverflowException)
                        {
                            return TimeSpan.MaxValue;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
            return TimeSpan.FromDays(DefaultKeyRotationDays);
        }

        /// <summary>
        /// Only "on" or "off" override defaultValue; a missing key, a missing value or a non-string
        /// value keeps it.
        /// </summary>
        public static bool GetToggleValue(string toggleName, bool defaultValue = false)
        {
            var value = defaultValue;
            try
            {
                using (var key = BaseKey.OpenSubKey(RegistryKey))
                {
                    var state = key.GetValue(toggleName) as string;
                    if (string.Equals(ToggledOnValue, state, StringComparison.InvariantCultureIgnoreCase))
                    {
                        value = true;
                    }

                    if (string.Equals(ToggledOffValue, state, StringComparison.InvariantCultureIgnoreCase))
                    {
                        value = false;
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
            return value;
        }

        public static uint ReadCertificateExpiryPercentage()
        {
            try
            {
                using (var key = BaseKey.OpenSubKey(RegistryKey))
                {
                    // The null-conditional and the int pattern let a missing key, or a value of
                    // another type, fall through to the default without an exception.
                    if (key?.GetValue(CertificateExpiryPercentageValue) is int value)
                    {
                        // Accepts 1 to 99 inclusive; 0, 100 and anything beyond fall back to 50.
                        if ( value <= 0 || value >= 100)
                        {
                            return DefaultCertificateExpiryPercentage;
                        }
                        return (uint) value;
                    }
                }

            }
            catch (Exception)
            {
                // ignored
            }
            return DefaultCertificateExpiryPercentage;
        }

        public static int ReadPerformanceCounterUpdateIntervalSeconds()
        {
            try
            {
                using (var key = BaseKey.OpenSubKey(RegistryKey))
                {
                    if (key?.GetValue(PerformanceCounterUpdateIntervalSecondsValue) is int value)
                    {
                        // Zero or negative falls back to 10 seconds; any positive value is used as
                        // is.
                        if (value <= 0 )
                        {
                            return DefaultPerformanceCounterUpdateIntervalSeconds;
                        }

                        return value;
                    }
                }

            }
            catch (Exception)
            {
                // ignored
            }

            return DefaultPerformanceCounterUpdateIntervalSeconds;
        }

        public static string ReadCloudInstanceSetting()
        {
            var cloudInstance = "";
            try
            {
                using (var key = BaseKey.OpenSubKey(RegistryKey))
                {
                    // Returns an empty string, never null, when the key or value is absent or the
                    // value is not a string.
                    cloudInstance = key?.GetValue(CloudInstanceSettingName) as string ?? "";
                }
            }
            catch (Exception)
            {
            }
            return cloudInstance;
        }

        /// <summary>
        /// With no override set, every access constructs a new wrapper and returns its LocalMachine
        /// root.
        /// </summary>
        public static IRegistryKey BaseKey => _baseKey ?? new RegistryWrap().LocalMachine;

        /// <summary>
        /// Passing null restores the local machine root for later reads; values already cached or
        /// initialized are unaffected.
        /// </summary>
        public static void ChangeBaseKey(IRegistryKey inBaseKey) =>  _baseKey = inBaseKey;
    }
}
