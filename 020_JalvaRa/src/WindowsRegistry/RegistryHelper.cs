using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;
using System.Diagnostics;
using System.Globalization;
using JalvaRa.Interop.Windows;

namespace JalvaRa.WindowsRegistry
{
    /// <summary>
    /// Static helpers over the registry. Every getter returns null (or -1 for GetIntFromRegistry)
    /// rather than throwing, and every setter or remover returns false rather than throwing, so
    /// callers cannot tell a missing value from an access failure.
    /// </summary>
    public class RegistryHelper
    {
        /// <summary>
        /// Access mask passed to the raw Advapi32 calls in GetHKCUObjectUserImpersonated;
        /// RegistryKey callers do not use it.
        /// </summary>
        private const int KEY_READ = 0x20019;

        #region Registry helper functions

        /// <summary>
        /// Gets the object from the registry. This method will return NULL
        /// if the key or value doesn't exist, or if there are problems accessing it
        /// </summary>
        /// <param name="baseKey">Registry key you are interested in</param>
        /// <param name="registryKey">Key you are interested in.</param>
        /// <param name="valueName">Value name you are interested in.</param>
        /// <returns>Object stored in the registry</returns>
        public static object GetObject(RegistryKey baseKey, string registryKey, string valueName, bool bImpersonated = false)
        {

            object o = null;
            RegistryKey cuKeyop = null;

            try
            {
                // Only an HKEY_CURRENT_USER base key is redirected when impersonating. Any other
                // hive is read through baseKey as usual even with bImpersonated set. The prefix
                // test is case-sensitive.
                if (bImpersonated && baseKey.Name.StartsWith("HKEY_CURRENT_USER", false, CultureInfo.InvariantCulture))
                {
                    return GetHKCUObjectUserImpersonated(registryKey, valueName);
                }

                // Opened read-only. A null result means the subkey is missing or could not be
                // opened, and the method returns null below.
                cuKeyop = baseKey.OpenSubKey(registryKey);
            }
            catch (Exception)
            {
                return null;
            }


            if (null == cuKeyop)
            {

                return null;
            }


            try
            {
                // GetValue returns null when the value name is absent, so a missing value and a
                // stored null look the same to callers.
                o = cuKeyop.GetValue(valueName);

            }
            catch (Exception)
            {
                // An early return here leaves cuKeyop open; only the success path reaches Close.
                return null;
            }

            try
            {
                cuKeyop.Close();
            }
            catch (Exception) { }

            return o;
        }

        /// <summary>
        /// Gets the object from the registry 64bit. This method will return NULL
        /// if the key or value doesn't exist, or if there are problems accessing it
        /// </summary>
        /// <param name="baseKey">Registry key you are interested in</param>
        /// <param name="registryKey">Key you are interested in.</param>
        /// <param name="valueName">Value name you are interested in.</param>
        /// <returns>Object stored in the registry</returns>
        public static object GetObject64(RegistryKey baseKey, string registryKey, string valueName, bool bImpersonated = false)
        {
            // The lookup goes to the hive baseKey refers to, seen through the 64-bit view.
            if (null == baseKey) return null;

            object o = null;
            RegistryKey cuKeyop = null;

            RegistryKey cuKeyop64 = null;

            try
            {
                if (bImpersonated && baseKey.Name.StartsWith("HKEY_CURRENT_USER", false, CultureInfo.InvariantCulture))
                {
                    return GetHKCUObjectUserImpersonated(registryKey, valueName);
                }
                // The 64-bit view shares baseKey's handle and is never closed; only the subkey
                // opened from it is.
                try
                {
                    cuKeyop64 = RegistryKey.FromHandle(baseKey.Handle, RegistryView.Registry64);
                }
                catch (NotImplementedException)
                {
                    // Mono has no key handles and a single view, which baseKey already is.
                    cuKeyop64 = baseKey;
                }
                if (cuKeyop64 == null)
                    return null;

                try
                {
                    cuKeyop = cuKeyop64.OpenSubKey(registryKey);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }

            if (null == cuKeyop)
            {

                return null;
            }


            try
            {
                o = cuKeyop.GetValue(valueName);

            }
            catch (Exception)
            {
                return null;
            }

            try
            {
                cuKeyop.Close();
            }
            catch (Exception) { }


            return o;
        }

        /// <summary>
        /// Reads from the current user's hive by calling Advapi32 directly. Only REG_SZ (returned
        /// as string), REG_DWORD (int) and REG_MULTI_SZ (string[]) are supported; any other type,
        /// or any failure to open or query, gives null.
        /// </summary>
        public static object GetHKCUObjectUserImpersonated(string registryKey, string valueName)
        {
            RegHandle localKey = null;
            RegHandle localSubKey = null;

            // RegOpenCurrentUser resolves the hive of the user the calling thread runs as, so
            // under impersonation this reads that user's hive rather than the process owner's.
            Int32 err = Advapi32.RegOpenCurrentUser(KEY_READ, out localKey);
            if (0 != err)
                return null;

            try
            {
                err = Advapi32.RegOpenKeyExW(localKey, registryKey, 0, KEY_READ, out localSubKey);
                if (0 != err)
                    return null;

                Int32 type = 0;
                Int32 length = 0;
                // The first query passes a null buffer and only asks for the value's type and byte
                // length. The buffer is allocated from that length, and the same value is read
                // again into it.
                err = Advapi32.RegQueryValueExW(localSubKey, valueName, null, ref type, null, ref length);
                if (0 != err)
                    return null;

                if (type == 1) //REG_SZ = 1
                {
                    byte[] data = new byte[length];
                    err = Advapi32.RegQueryValueExW(localSubKey, valueName, null, ref type, data, ref length);
                    try
                    {
                        // The last two bytes are dropped to strip the UTF-16 null terminator.
                        // Example: "ab" stored as 6 bytes decodes 4 bytes to "ab". A value of
                        // under 2 bytes makes the count negative, GetString throws, and the method
                        // returns null.
                        string value = UnicodeEncoding.Unicode.GetString(data, 0, data.Length - 2);
                        return value;
                    }
                    catch (System.Exception)
                    {
                        return null;
                    }
                }
                else if (type == 4) //REG_DWORD = 4
                {
                    byte[] data = new byte[length];
                    err = Advapi32.RegQueryValueExW(localSubKey, valueName, null, ref type, data, ref length);
                    // A DWORD is accepted only when exactly 4 bytes came back; any other length
                    // gives null.
                    if (length == sizeof(Int32))
                    {
                        try
                        {
                            int value = BitConverter.ToInt32(data, 0);
                            return value;
                        }
                        catch (System.Exception)
                        {
                            return null;
                        }
                    }
                    return null;
                }
                else if (type == 7) //REG_MULTI_SZ = 7
                {
                    byte[] data = new byte[length];
                    err = Advapi32.RegQueryValueExW(localSubKey, valueName, null, ref type, data, ref length);
                    String value = null;
                    try
                    {
                        // The whole buffer is decoded, terminators included. Splitting on '\0' and
                        // dropping empty pieces then strips both the separators and the final
                        // double null.
                        value = UnicodeEncoding.Unicode.GetString(data, 0, data.Length);
                    }
                    catch (System.Exception)
                    {
                        return null;
                    }
                    if (null != value)
                    {
                        // Because empty pieces are dropped, empty strings stored inside the
                        // multi-string are lost. Example: "a\0\0b\0\0" comes back as ["a","b"].
                        string[] values = value.Split(char.MinValue); //Strings are separated by NULL
                        List<string> returnValues = new List<string>();
                        foreach (String s in values)
                        {
                            if (!string.IsNullOrEmpty(s))
                            {
                                returnValues.Add(s);
                            }
                        }
                        return returnValues.ToArray();
                    }
                    return null;
                }
                else
                {
                    // err holds the result of the length query, which was 0 to reach this branch,
                    // so the logged number is always 0.
                    Trace.WriteLine("GetObjectUserImpersonated::This method currently supports REG_DWORD, REG_SZ and REG_MULTI_SZ only." + err);
                    return null;
                }
            }
            finally
            {
                // Both handles are disposed on every exit path, including the early returns inside
                // the try.
                if (null != localKey)
                {
                    localKey.Dispose();
                }
                if (null != localSubKey)
                {
                    localSubKey.Dispose();
                }
            }

        }

        /// <summary>
        /// Gets a string from the registry. This method will return null
        /// if the key or value doesn't exist, is empty, or if there are problems accessing it
        /// </summary>
        /// <param name="baseKey">Registry key you are interested in</param>
        /// <param name="registryKey">Key you are interested in.</param>
        /// <param name="valueName">Value name you are interested in.</param>
        /// <returns>Object stored in the registry</returns>
        public static string GetString(RegistryKey baseKey, string registryKey, string valueName, bool bImpersonated = false)
        {
            string stringValueReturned = null;

            object value = GetObject(baseKey, registryKey, valueName, bImpersonated);

            if (null != value)
            {
                try
                {
                    // A non-string value throws InvalidCastException, which is turned into null.
                    // An empty string is also reported as null.
                    stringValueReturned = (string)value;
                    if (string.IsNullOrEmpty(stringValueReturned))
                         stringValueReturned=null; 
                }
                catch (Exception)
                {
                    return null;
                }
            }

            return stringValueReturned;
        }


        /// <summary>
        /// Gets a string from the 64bit registry. This method will return null
        /// if the key or value doesn't exist, is empty, or if there are problems accessing it
        /// </summary>
        /// <param name="baseKey">Registry key you are interested in</param>
        /// <param name="registryKey">Key you are interested in.</param>
        /// <param name="valueName">Value name you are interested in.</param>
        /// <returns>Object stored in the registry</returns>
        public static string GetString64(RegistryKey baseKey, string registryKey, string valueName, bool bImpersonated = false)
        {
            if (null == baseKey) return null;

            string stringValueReturned = null;

            object value = GetObject64(baseKey, registryKey, valueName, bImpersonated);

            if (null != value)
            {
                try
                {
                    stringValueReturned = (string)value;

                    if (string.IsNullOrEmpty(stringValueReturned))
                        stringValueReturned = null; 
                }
                catch (Exception)
                {
                    return null;
                }
            }

            return stringValueReturned;
        }


        /// <summary>
        /// Gets a multi-string from the registry. This method will return NULL
        /// if the key or value doesn't exist, or if there are problems accessing it
        /// </summary>
        /// <param name="baseKey">Registry key you are interested in</param>
        /// <param name="registryKey">Key you are interested in.</param>
        /// <param name="valueName">Value name you are interested in.</param>
        /// <returns>Object stored in the registry</returns>
        public static List<string> GetMultiStrings(RegistryKey baseKey, string registryKey, string valueName, bool bImpersonated = false)
        {
            List<string> stringListValueReturned = null;

            object value = GetObject(baseKey, registryKey, valueName, bImpersonated);

            if (null != value)
            {
                try
                {
                    // The cast succeeds only for a string[] value, such as REG_MULTI_SZ or the
                    // impersonated multi-string path; any other type gives null.
                    stringListValueReturned = new List<string>((string[])value);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            return stringListValueReturned;
        }


        /// <summary>
        /// Gets an int from the registry. This method will return null if the key
        /// or value doesn't exist, or if there are problems accessing it
        /// </summary>
        /// <param name="baseKey">Registry key you are interested in</param>
        /// <param name="registryKey">Key you are interested in.</param>
        /// <param name="valueName">Value name you are interested in.</param>
        /// <returns>Object stored in the registry</returns>
        public static int? GetInt(RegistryKey baseKey, string registryKey, string valueName, bool bImpersonated = false)
        {
            int? value = null;
            object retValue = GetObject(baseKey, registryKey, valueName, bImpersonated);

            if (null != retValue)
            {
                try
                {
                    // Unboxing succeeds only when the stored object is an int, as a REG_DWORD is.
                    // A QWORD (long) or a string holding digits throws and gives null.
                    value = (int)retValue;
                }
                catch (Exception)
                {
                    return null;
                }
            }

            return value;
        }

        /// <summary>
        /// Gets an int from the 64bit registry. This method will return null if the key
        /// or value doesn't exist, or if there are problems accessing it
        /// </summary>
        /// <param name="baseKey">Registry key you are interested in</param>
        /// <param name="registryKey">Key you are interested in.</param>
        /// <param name="valueName">Value name you are interested in.</param>
        /// <returns>Object stored in the registry</returns>
        public static int? GetInt64(RegistryKey baseKey, string registryKey, string valueName, bool bImpersonated = false)
        {
            if (null == baseKey) return null;

            int? value = null;
            object retValue = GetObject64(baseKey, registryKey, valueName, bImpersonated);

            if (null != retValue)
            {
                try
                {
                    value = (int)retValue;
                }
                catch (Exception)
                {
                    return null;
                }
            }

            return value;
        }

        /// <summary>
        /// Opens the subkey for writing and creates it, with missing parents, when absent. Creating
        /// an existing key just opens it, so a repeated call is harmless.
        /// </summary>
        public static bool SetObject(RegistryKey baseKey, string registryKey, string valueName, object valueData, RegistryValueKind valueType)
        {
            RegistryKey orkey = null;

            try
            {
                // ReadWriteSubTree is needed here; the one-argument OpenSubKey opens read-only and
                // SetValue would then fail.
                orkey = baseKey.OpenSubKey(registryKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            catch (Exception)
            {
                return false;
            }

            if (null == orkey) //The key does not exist, let's create it
            {
                try
                {
                    orkey = baseKey.CreateSubKey(registryKey);
                }
                catch (Exception)
                {
                    return false;
                }
                if (null == orkey)
                {
                    return false;
                }
            }

            try
            {
                orkey.SetValue(valueName, valueData, valueType);
            }
            catch (Exception)
            {
                return false;
            }

            try
            {
                orkey.Close();
            }
            catch (Exception)
            {
            }



            return true;
        }


        /// <summary>
        /// Writes through the explicit 64-bit view of the hive, so a 32-bit process lands in the
        /// native key instead of the WOW6432Node redirect.
        /// </summary>
        private static bool SetObject64(RegistryHive registryHive, string registryKey, string valueName, object valueData, RegistryValueKind valueType)
        {
            RegistryKey orkey = null;

            RegistryKey orkey64 = null;

            try
            {
                orkey64 = RegistryKey.OpenBaseKey(registryHive, RegistryView.Registry64);

                if (orkey64 == null)
                    return false;
                orkey = orkey64.OpenSubKey(registryKey, true);
            }
            catch (Exception)
            {
                return false;
            }

            if (null == orkey) //The key does not exist, let's create it
            {
                try
                {
                    orkey = orkey64.CreateSubKey(registryKey);
                }
                catch (Exception)
                {
                    return false;
                }
                if (null == orkey)
                {
                    return false;
                }
            }

            try
            {
                orkey.SetValue(valueName, valueData, valueType);
            }
            catch (Exception)
            {
                return false;
            }

            try
            {
                orkey.Close();
            }
            catch (Exception)
            {
            }


            return true;
        }

        /// <summary>
        /// Writes a string to the registry. This method will return false if the key
        /// cannot be opened or created, or if there are problems accessing it
        /// </summary>
        /// <param name="baseKey">Registry key you are interested in</param>
        /// <param name="registryKey">Key you are interested in.</param>
        /// <param name="valueName">Value name you are interested in.</param>
        /// <returns>true if the value was written</returns>
        public static bool SetString(RegistryKey baseKey, string registryKey, string valueName, string valueData)
        {
            return SetObject(baseKey, registryKey, valueName, valueData, RegistryValueKind.String);
        }


        /// <summary>
        /// Writes an int to the registry. This method will return false if the key
        /// cannot be opened or created, or if there are problems accessing it
        /// </summary>
        /// <param name="baseKey">Registry key you are interested in</param>
        /// <param name="registryKey">Key you are interested in.</param>
        /// <param name="valueName">Value name you are interested in.</param>
        /// <param name="valueData">value you are interested in.</param>
        /// <returns>true if the value was written</returns>
        public static bool SetInt(RegistryKey baseKey, string registryKey, string valueName, int valueData)
        {
            return SetObject(baseKey, registryKey, valueName, valueData, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Writes a multi-string to the registry. This method will return false if the key
        /// cannot be opened or created, or if there are problems accessing it
        /// </summary>
        /// <param name="baseKey">Registry key you are interested in</param>
        /// <param name="registryKey">Key you are interested in.</param>
        /// <param name="valueName">Value name you are interested in.</param>
        /// <param name="valueData">value you are interested in.</param>
        /// <returns>true if the value was written</returns>
        public static bool SetMultiString(RegistryKey baseKey, string registryKey, string valueName, List<string> valueData)
        {
            // valueData must not be null; ToArray would throw before SetObject catches anything.
            return SetObject(baseKey, registryKey, valueName, valueData.ToArray(), RegistryValueKind.MultiString);
        }

        /// <summary>
        /// Writes a expand string to the registry. This method will return false if the key
        /// cannot be opened or created, or if there are problems accessing it
        /// </summary>
        /// <param name="baseKey">Registry key you are interested in</param>
        /// <param name="registryKey">Key you are interested in.</param>
        /// <param name="valueName">Value name you are interested in.</param>
        /// <param name="valueData">value you are interested in.</param>
        /// <returns>true if the value was written</returns>
        public static bool SetExpandString(RegistryKey baseKey, string registryKey, string valueName, string valueData)
        {
            return SetObject(baseKey, registryKey, valueName, valueData, RegistryValueKind.ExpandString);
        }


        /// <summary>
        /// Writes a string to the 64bit registry. This method will return false if the key
        /// cannot be opened or created, or if there are problems accessing it
        /// </summary>
        /// <param name="registryHive">registry hive you are interested in</param>
        /// <param name="registryKey">Key you are interested in.</param>
        /// <param name="valueName">Value name you are interested in.</param>
        /// <param name="valueData">value you are interested in.</param>
        /// <returns>true if the value was written</returns>
        public static bool SetString64(RegistryHive registryHive, string registryKey, string valueName, string valueData)
        {
            return SetObject64(registryHive, registryKey, valueName, valueData, RegistryValueKind.String);
        }


        /// <summary>
        /// Writes an integer to the 64bit registry. This method will return false if the key
        /// cannot be opened or created, or if there are problems accessing it
        /// </summary>
        /// <param name="registryHive">registry hive you are interested in</param>
        /// <param name="registryKey">Key you are interested in.</param>
        /// <param name="valueName">Value name you are interested in.</param>
        /// <param name="valueData">value you are interested in.</param>
        /// <returns>true if the value was written</returns>
        public static bool SetInt64(RegistryHive registryHive, string registryKey, string valueName, int valueData)
        {
            return SetObject64(registryHive, registryKey, valueName, valueData, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Writes a multi-string to the 64bit registry. This method will return false if the key
        /// cannot be opened or created, or if there are problems accessing it
        /// </summary>
        /// <param name="registryHive">registry hive you are interested in</param>
        /// <param name="registryKey">Key you are interested in.</param>
        /// <param name="valueName">Value name you are interested in.</param>
        /// <param name="valueData">value you are interested in.</param>
        /// <returns>true if the value was written</returns>
        public static bool SetMultiString64(RegistryHive registryHive, string registryKey, string valueName, List<string> valueData)
        {
            return SetObject64(registryHive, registryKey, valueName, valueData.ToArray(), RegistryValueKind.MultiString);
        }


        /// <summary>
        /// Writes a expand string to the 64bit registry. This method will return false if the key
        /// cannot be opened or created, or if there are problems accessing it
        /// </summary>
        /// <param name="registryHive">registry hive you are interested in</param>
        /// <param name="registryKey">Key you are interested in.</param>
        /// <param name="valueName">Value name you are interested in.</param>
        /// <param name="valueData">value you are interested in.</param>
        /// <returns>true if the value was written</returns>
        public static bool SetExpandString64(RegistryHive registryHive, string registryKey, string valueName, string valueData)
        {
            return SetObject64(registryHive, registryKey, valueName, valueData, RegistryValueKind.ExpandString);
        }


        /// <summary>
        /// Writes a value to the registry 32bit. This method will return false if the key
        /// cannot be opened or created, or if there are problems accessing it
        /// </summary>
        /// <param name="registryHive">registry hive you are interested in</param>
        /// <param name="registryKey">Key you are interested in.</param>
        /// <param name="valueName">Value name you are interested in.</param>
        /// <param name="valueData">value you are interested in.</param>
        /// <returns>true if the value was written</returns>
        private static bool SetObject32(RegistryHive registryHive, string registryKey, string valueName, object valueData, RegistryValueKind valueType)
        {
            RegistryKey orkey = null;

            RegistryKey orkey32 = null;

            try
            {
                // Writes through the explicit 32-bit view, which on 64-bit Windows is the
                // redirected WOW6432Node location for the machine hive.
                orkey32 = RegistryKey.OpenBaseKey(registryHive, RegistryView.Registry32);

                if (orkey32 == null)
                    return false;
                orkey = orkey32.OpenSubKey(registryKey, true);
            }
            catch (Exception)
            {
                return false;
            }

            if (null == orkey) //The key does not exist, let's create it
            {
                try
                {
                    orkey = orkey32.CreateSubKey(registryKey);
                }
                catch (Exception)
                {
                    return false;
                }
                if (null == orkey)
                {
                    return false;
                }
            }

            try
            {
                orkey.SetValue(valueName, valueData, valueType);
            }
            catch (Exception)
            {
                return false;
            }

            try
            {
                orkey.Close();
            }
            catch (Exception)
            {
            }


            return true;
        }


        /// <summary>
        /// Writes a string to the registry 32bit. This method will return false if the key
        /// cannot be opened or created, or if there are problems accessing it
        /// </summary>
        /// <param name="registryHive">registry hive you are interested in</param>
        /// <param name="registryKey">Key you are interested in.</param>
        /// <param name="valueName">Value name you are interested in.</param>
        /// <param name="valueData">value you are interested in.</param>
        /// <returns>true if the value was written</returns>
        public static bool SetString32(RegistryHive registryHive, string registryKey, string valueName, string valueData)
        {
            return SetObject32(registryHive, registryKey, valueName, valueData, RegistryValueKind.String);
        }


        /// <summary>
        /// Writes an integer to the registry 32bit. This method will return false if the key
        /// cannot be opened or created, or if there are problems accessing it
        /// </summary>
        /// <param name="registryHive">registry hive you are interested in</param>
        /// <param name="registryKey">Key you are interested in.</param>
        /// <param name="valueName">Value name you are interested in.</param>
        /// <param name="valueData">value you are interested in.</param>
        /// <returns>true if the value was written</returns>
        public static bool SetInt32(RegistryHive registryHive, string registryKey, string valueName, int valueData)
        {
            return SetObject32(registryHive, registryKey, valueName, valueData, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Writes a multi-string to the registry 32bit. This method will return false if the key
        /// cannot be opened or created, or if there are problems accessing it
        /// </summary>
        /// <param name="registryHive">registry hive you are interested in</param>
        /// <param name="registryKey">Key you are interested in.</param>
        /// <param name="valueName">Value name you are interested in.</param>
        /// <param name="valueData">value you are interested in.</param>
        /// <returns>true if the value was written</returns>
        public static bool SetMultiString32(RegistryHive registryHive, string registryKey, string valueName, List<string> valueData)
        {
            return SetObject32(registryHive, registryKey, valueName, valueData.ToArray(), RegistryValueKind.MultiString);
        }


        /// <summary>
        /// Writes a expand string to the registry 32bit. This method will return false if the key
        /// cannot be opened or created, or if there are problems accessing it
        /// </summary>
        /// <param name="registryHive">registry hive you are interested in</param>
        /// <param name="registryKey">Key you are interested in.</param>
        /// <param name="valueName">Value name you are interested in.</param>
        /// <param name="valueData">value you are interested in.</param>
        /// <returns>true if the value was written</returns>
        public static bool SetExpandString32(RegistryHive registryHive, string registryKey, string valueName, string valueData)
        {
            return SetObject32(registryHive, registryKey, valueName, valueData, RegistryValueKind.ExpandString);
        }

        /// <summary>
        /// Deletes keyName and everything under it within registryParentKey. A missing parent key
        /// counts as success, and so does a missing keyName.
        /// </summary>
        private static bool RemoveKey(RegistryHive registryHive, RegistryView registryView, string registryParentKey, string keyName)
        {
            RegistryKey orkey = null;

            RegistryKey orkeyview = null;

            try
            {
                orkeyview = RegistryKey.OpenBaseKey(registryHive, registryView);

                if (orkeyview == null)
                    return false;
                orkey = orkeyview.OpenSubKey(registryParentKey, true);
            }
            catch (Exception)
            {
                return false;
            }

            if (null == orkey) //The key does not exist
            {
                return true; //We didn't found it, nothing to do
            }

            try
            {
                orkey.DeleteSubKeyTree(keyName, false);
            }
            catch (Exception)
            {
                return false;
            }

            try
            {
                orkey.Close();
            }
            catch (Exception)
            {
            }

            return true;
        }

        /// <summary>
        /// Remove registry key from registry
        /// </summary>
        /// <param name="registryHive">registry hive you are interested in</param>
        /// <param name="keyName">Key you are interested in.</param>
        /// <returns>true if operation succeeded. false otherwise</returns>
        public static bool RemoveKeyFromRegistry(RegistryHive registryHive, string registryParentKey, string keyName)
        {
            // Both views are always tried; the 64-bit removal still runs when the 32-bit one
            // fails. The result is true only when both succeed.
            bool b_32 = RemoveKey(registryHive, RegistryView.Registry32, registryParentKey, keyName);
            bool b_64 = RemoveKey(registryHive, RegistryView.Registry64, registryParentKey, keyName);
            if (!b_32 || !b_64)
            {
                return false;
            }
            return true;
        }

        public static bool RemoveValue(RegistryHive registryHive, RegistryView registryView, string registryKey, string valueName)
        {
            RegistryKey orkey = null;

			RegistryKey orkeyview = null;

            try
            {
				orkeyview = RegistryKey.OpenBaseKey(registryHive, registryView);
				
				if (orkeyview == null)                    
                    return false;
                orkey = orkeyview.OpenSubKey(registryKey, true);
            }
            catch (Exception)
            {
                return false;
            }

            if (null == orkey) //The key does not exist
            {
                return true; //We didn't found it, nothing to do
            }

            try
            {
                // throwOnMissingValue is false, so an absent value counts as success.
                orkey.DeleteValue(valueName, false);
            }
            catch (Exception)
            {
                return false;
            }

            try
            {
                orkey.Close();
            }
            catch (Exception)
            {
            }

            return true;
        }

        /// <summary>
        /// Remove registry value from registry
        /// </summary>
        /// <param name="registryHive">registry hive you are interested in</param>
        /// <param name="registryKey">Key you are interested in.</param>
        /// <returns>true if operation succeeded. false otherwise</returns>
        public static bool RemoveValueFromRegistry(RegistryHive registryHive, string registryKey, string valueName)
        {
			bool b_32 = RemoveValue(registryHive, RegistryView.Registry32, registryKey, valueName);
            bool b_64 = RemoveValue(registryHive, RegistryView.Registry64, registryKey, valueName);
            if (!b_32 || !b_64)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Despite the name, this works through baseKey's own view, which is the 32-bit one only in
        /// a 32-bit process or when baseKey was opened with that view.
        /// </summary>
        public static bool RemoveValue32(RegistryKey baseKey, string registryKey, string valueName)
        {
			if (null == baseKey) return false;

			RegistryKey orkey = null;
            
            try
            {
                orkey = baseKey.OpenSubKey(registryKey, true);
            }
            catch (Exception)
            {
                return false;
            }

            if (null == orkey) //The key does not exist
            {
                return true; //We didn't found it, nothing to do
            }

            try
            {
                orkey.DeleteValue(valueName, false);
            }
            catch (Exception)
            {
                return false;
            }

            try
            {
                orkey.Close();
            }
            catch (Exception)
            {
            }

            return true;
        }

        public static bool RemoveValue64(RegistryKey baseKey, string registryKey, string valueName)
        {
            if (null == baseKey) return false;

            RegistryKey orkey = null;            

            RegistryKey orkey64 = null;
            
            try
            {
                // Like GetObject64, this works on baseKey itself, seen through the 64-bit view.
                orkey64 = RegistryKey.FromHandle(baseKey.Handle, RegistryView.Registry64);
            }
            catch (NotImplementedException)
            {
                // Mono has no key handles and a single view, which baseKey already is.
                orkey64 = baseKey;
            }
            catch (Exception)
            {
                return false;
            }

            if (orkey64 == null)
                return false;

            try
            {
                orkey = orkey64.OpenSubKey(registryKey, true);
            }
            catch (Exception)
            {
                return false;
            }

            if (null == orkey) //The key does not exist
            {
                return true; //We didn't found it, nothing to do
            }

            try
            {
                orkey.DeleteValue(valueName, false);
            }
            catch (Exception)
            {
                return false;
            }

            try
            {
                orkey.Close();
            }
            catch (Exception)
            {
            }

            return true;
        }

        /// <summary>
        /// Remove registry value from registry
        /// </summary>
        /// <param name="baseKey">Registry key you are interested in</param>
        /// <param name="registryKey">Key you are interested in.</param>
        /// <returns>true if operation succeeded. false otherwise</returns>
        public static bool RemoveValueFromRegistry(RegistryKey baseKey, string registryKey, string valueName)
        {
            if (null == baseKey) return false;

            bool b_32 = RemoveValue32(baseKey, registryKey, valueName);
            bool b_64 = RemoveValue64(baseKey, registryKey, valueName);
            if (!b_32 || !b_64)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets a string from the registry or 64 bit registry. This method will return null
        /// if the key or value doesn't exist, or if there are problems accessing it
        /// </summary>
        /// <param name="baseKey">Registry key you are interested in</param>
        /// <param name="registryKey">Key you are interested in.</param>
        /// <param name="valueName">Value name you are interested in.</param>
        /// <returns>Object stored in the registry</returns>
        public static string GetStringFromRegistry(RegistryKey baseKey, string registryKey, string valueName)
        {
            if (null == baseKey) return null;

            // A 32-bit or default-view miss, including an empty or non-string value, falls back to
            // the 64-bit view of the same hive.
            string str = GetString(baseKey, registryKey, valueName);
            if (null != str)
                return str;
            else
                return GetString64(baseKey, registryKey, valueName);
        }

        /// <summary>
        /// Gets an int from the registry or 64 bit registry.
        /// This method will return -1 if the key
        /// doesn't exist, or if there are problems accessing it
        /// or value is not a DWORD
        /// </summary>
        /// <param name="baseKey">Registry key you are interested in</param>
        /// <param name="registryKey">Key you are interested in.</param>
        /// <param name="valueName">Value name you are interested in.</param>
        /// <returns>Object stored in the registry</returns>
        public static int GetIntFromRegistry(RegistryKey baseKey, string registryKey, string valueName, bool bImpersonated = false)
        {
            // -1 doubles as the failure result, so a stored DWORD of -1 cannot be told apart from
            // a missing value.
            if (null == baseKey) return -1;

            object value = null;

            int? typeInt32 = GetInt(baseKey, registryKey, valueName, bImpersonated);

            if (typeInt32 != null)
            {
                value = typeInt32;
            }
            else
            {
                value = GetInt64(baseKey, registryKey, valueName, bImpersonated);
            }

            if (null != value)
            {
                try
                {
                    return (int)value;
                }
                catch (Exception)
                {
                    return -1;
                }
            }

            return -1;
        }
        #endregion
    }
}
