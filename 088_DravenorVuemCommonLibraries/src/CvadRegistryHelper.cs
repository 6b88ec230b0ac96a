/*
 * Reads session, mapped-account and state values from registry subkeys under HKLM. Every read goes
 * through GetRegistryStringFromSubkey, which swallows all failures (missing key, missing value or
 * wrong value type) and returns default(T): null for strings and 0 for ints. IcaSessions builds
 * the per-session subkey path from the session id. LocalMappedAccounts turns a stored JSON string
 * into an object. VdaState keeps the last non-blank value in static fields, so a later read that
 * finds nothing still returns the earlier value.
 */
using System;
using Obrotro.Wem.JsonUtilities;
using Microsoft.Win32;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// Static class containing a collection of helpers for accessing CVAD specific registry information.
    /// </summary>
    public static class CvadRegistryHelper
    {
        #region Support methods

        /// <summary>
        /// T may be any type. The final cast is an unbox or reference cast, so it must match the
        /// stored kind exactly: a DWORD read as int works, but read as long it throws
        /// InvalidCastException, and the catch turns that into default.
        /// </summary>
        private static T GetRegistryStringFromSubkey<T>(RegistryKey baseKey, string subkeyName, string keyName)
        {
            try
            {
                // The throws inside the try only jump to the empty catch; none of them ever leaves
                // the method.
                if (baseKey == null)
                {
                    throw new ArgumentNullException("baseKey");
                }

                // The subkey is opened read-only and is disposed before the method returns.
                using (var subkey = baseKey.OpenSubKey(subkeyName, false))
                {
                    if (subkey == null)
                    {
                        throw new ArgumentNullException("subkey");
                    }

                    var regValue = subkey.GetValue(keyName);
                    if (regValue == null)
                    {
                        throw new ArgumentNullException("regValue");
                    }

                    return (T)regValue;
                }
            }
            catch
            {

            }

            // Success not required by callers (at the time of writing,
            // subsequent development will be done via the agent)
            return default(T);
        }
        #endregion

        public static class IcaSessions
        {
            #region Constants

            // Values for the reported ICA/HDX protocol type.
            public const Int32 ProtocolTypeConsole = 1;
            /// <summary>
            /// These constants are what GetProtocolType is compared against; its failure value of 0
            /// matches none of them.
            /// </summary>
            public const Int32 ProtocolTypeIca = 2;
            public const Int32 ProtocolTypeRdp = 3;

            #endregion

            public static string GetUserSid(uint sessionId)
            {
                // For example, session id 3 reads the user_sid value under the Sessions\3 subkey
                // and returns null if that value is absent.
                return GetRegistryStringFromSubkey<string>(Registry.LocalMachine, string.Format(@"SOFTWARE\Obrotro\Brokeragent\Sessions\{0}", sessionId), "user_sid");
            }

            public static string GetUserName(uint sessionId)
            {
                return GetRegistryStringFromSubkey<string>(Registry.LocalMachine, string.Format(@"SOFTWARE\Obrotro\Brokeragent\Sessions\{0}", sessionId), "user_name");
            }


            public static string GetTransactionId(uint sessionId)
            {
                return GetRegistryStringFromSubkey<string>(Registry.LocalMachine, string.Format(@"SOFTWARE\Obrotro\Brokeragent\Sessions\{0}", sessionId), "transaction_id");
            }

            public static string GetSessionKey(uint sessionId)
            {
                return GetRegistryStringFromSubkey<string>(Registry.LocalMachine, string.Format(@"SOFTWARE\Obrotro\Brokeragent\Sessions\{0}", sessionId), "session_key");
            }

            /// <summary>
            /// The protocol value must be stored as a DWORD to come back as an int; a missing value
            /// or one of any other kind yields 0.
            /// </summary>
            public static int GetProtocolType(uint sessionId)
            {
                return GetRegistryStringFromSubkey<int>(Registry.LocalMachine, string.Format(@"SOFTWARE\Obrotro\Brokeragent\Sessions\{0}", sessionId), "protocol");
            }
        }

        public static class LocalMappedAccounts
        {
            /// <summary>
            /// Returns null in every failure case: an empty sid, a missing or empty value named sid
            /// + "_VC", or a deserialization error. The local named fileTime actually holds that
            /// JSON text.
            /// </summary>
            public static object GetUniversalClaimContext(string sid)
            {
                try
                {
                    if (string.IsNullOrEmpty(sid))
                    {
                        throw new ArgumentException("GetUniversalClaimContext: No SID value supplied.");
                    }

                    var fileTime = GetRegistryStringFromSubkey<string>(Registry.LocalMachine, @"SOFTWARE\Obrotro\Brokeragent\LocalMappedUsers", sid + "_VC");
                    if (string.IsNullOrEmpty(fileTime))
                    {
                        throw new ArgumentException("GetUniversalClaimContext: Failed to retrieve the SID claim data.");
                    }

                    return JsonHelper.DeserializeObject(fileTime);
                }
                catch
                {
                }

                return null;
            }
        }

        public static class VdaState
        {
            /// <summary>
            /// These static caches are shared by every caller in the process and are only ever
            /// replaced with non-blank values.
            /// </summary>
            private static string _routingTemplateUri;
            private static string _desktopCatalogId;
            private static string _desktopCatalogName;

            public static string RoutingTemplateUri
            {
                get
                {
                    // The registry is read on every access. A blank or missing value keeps the
                    // cached result, and before any non-blank read the property returns null.
                    var overrideNotSet = GetRegistryStringFromSubkey<string>(Registry.LocalMachine, @"SOFTWARE\Obrotro\Brokeragent\State", "RoutingTemplateUri");
                    if (!string.IsNullOrWhiteSpace(overrideNotSet))
                    {
                        _routingTemplateUri = overrideNotSet;
                    }

                    return _routingTemplateUri;
                }
            }
            public static string DesktopCatalogId
            {
                get
                {
                    // Same caching rule as RoutingTemplateUri, using the DesktopCatalogId value.
                    var overrideNotSet = GetRegistryStringFromSubkey<string>(Registry.LocalMachine, @"SOFTWARE\Obrotro\Brokeragent\State", "DesktopCatalogId");
                    if (!string.IsNullOrWhiteSpace(overrideNotSet))
                    {
                        _desktopCatalogId = overrideNotSet;
                    }

                    return _desktopCatalogId;
                }
            }
            public static string DesktopCatalogName
            {
                get
                {
                    // Same caching rule as RoutingTemplateUri, using the DesktopCatalogName value.
                    var overrideNotSet = GetRegistryStringFromSubkey<string>(Registry.LocalMachine, @"SOFTWARE\Obrotro\Brokeragent\State", "DesktopCatalogName");
                    if (!string.IsNullOrWhiteSpace(overrideNotSet))
                    {
                        _desktopCatalogName = overrideNotSet;
                    }

                    return _desktopCatalogName;
                }
            }
        }
    }
}
