/*
 * Wraps one registry key twice: a managed RegistryKey that serves values, subkeys and deletion,
 * and a native Advapi32 handle that serves child opens and change notifications. Creating or
 * opening a child yields a managed key plus a native handle opened from this key's native handle,
 * joined into a new wrapper. Each guarded member takes m_LockObject and throws
 * ObjectDisposedException once Close has cleared m_Key. WaitForKeyValuesChange blocks until a
 * change is seen or until Close or AbortWait signals the close event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using Obrotro.Diagnostics;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace Obrotro.Cds.CdsUtilities
{
    /// <summary>
    /// Abstracts Win32 calls for manipulating performing Registry operations.
    /// Natively exposed functionality is surfaced here.
    /// </summary>
    class Win32RegistryKey : IRegistryKey
    {
        /// <summary>
        /// Holds the predefined root handle values and the Advapi32 imports;
        /// RegNotifyChangeKeyValue is private and reached only through the instance wrapper on
        /// SafeRegistryHandle.
        /// </summary>
        static class NativeMethods
        {
            // use unchecked to silence compiler warnings about overflow
            public static readonly IntPtr HKEY_CLASSES_ROOT = new IntPtr(unchecked((int)0x80000000));
            public static readonly IntPtr HKEY_CURRENT_USER = new IntPtr(unchecked((int)0x80000001));
            public static readonly IntPtr HKEY_LOCAL_MACHINE = new IntPtr(unchecked((int)0x80000002));
            public static readonly IntPtr HKEY_USERS = new IntPtr(unchecked((int)0x80000003));
            public static readonly IntPtr HKEY_PERFORMANCE_DATA = new IntPtr(unchecked((int)0x80000004));
            public static readonly IntPtr HKEY_CURRENT_CONFIG = new IntPtr(unchecked((int)0x80000005));
            public static readonly IntPtr HKEY_DYN_DATA = new IntPtr(unchecked((int)0x80000006));

            /// <summary>
            /// Returns a Win32 error code, zero on success; with asynchronous true it returns at
            /// once and signals eventHandle when a change matching notifyFilter occurs.
            /// </summary>
            [DllImport("Advapi32.dll", EntryPoint = "RegNotifyChangeKeyValue", SetLastError = true)]
            static extern uint RegNotifyChangeKeyValue(SafeHandle regKeyHandle,
                                                       [MarshalAs(UnmanagedType.Bool)] Boolean watchSubtree,
                                                       RegistryNotifyFilters notifyFilter,
                                                       SafeWaitHandle eventHandle,
                                                       [MarshalAs(UnmanagedType.Bool)] Boolean asynchronous);

            /// <summary>
            /// Opens subkey relative to regKeyHandle and hands back a new owned handle through
            /// subKeyHandle; the result is a Win32 error code where zero means success.
            /// </summary>
            [DllImport("Advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern uint RegOpenKeyEx(SafeRegistryHandle regKeyHandle,
                                      [MarshalAs(UnmanagedType.LPWStr)] string subkey,
                                      uint options,
                                      RegistryAccessRights accessRights,
                                      out SafeRegistryHandle subKeyHandle);

            /// <summary>
            /// Access mask passed to RegOpenKeyEx; this class only ever passes Read.
            /// </summary>
            [Flags]
            public enum RegistryAccessRights
                : int
            {
                Delete = 65536,
                ReadControl = 131072,
                WriteAccessControl = 262144,
                WriteOwner = 524288,
                Synchronize = 1048576,
                QueryValue = 1,
                SetValue = 2,
                CreateSubKey = 4,
                EnumerateSubKey = 8,
                Notify = 16,
                CreateLink = 32,
                Wow6464 = 256,
                Wow6432 = 512,
                Wow64Res = 768,
                Read = 131097,
                Write = 131078,
            }

            /// <summary>
            /// Handle type for native keys; zero and minus one count as invalid, and ReleaseHandle
            /// runs only for handles created with ownsHandle true.
            /// </summary>
            public class SafeRegistryHandle : SafeHandleZeroOrMinusOneIsInvalid
            {
                [DllImport("Advapi32.dll", EntryPoint = "RegCloseKey", SetLastError = true)]
                static extern Int32 RegCloseKey(IntPtr regKeyHandle);

                /// <summary>
                /// Lets the marshaler create the instance filled by RegOpenKeyEx's out parameter;
                /// such handles are owned and closed on release.
                /// </summary>
                public SafeRegistryHandle()
                    : base(true)
                {
                }

                /// <summary>
                /// Wraps an existing handle value; the root constructor passes false, so the
                /// predefined root handles are never passed to RegCloseKey.
                /// </summary>
                public SafeRegistryHandle(IntPtr handle, bool ownsHandle)
                    : base(ownsHandle)
                {
                    SetHandle(handle);
                }

                /// <summary>
                /// Reports success only when RegCloseKey returns zero.
                /// </summary>
                override protected bool ReleaseHandle()
                {
                    return RegCloseKey(handle) == 0;
                }

                /// <summary>
                /// Passes this handle and the wait handle's SafeWaitHandle to the native call, so
                /// callers only supply a managed WaitHandle.
                /// </summary>
                public UInt32 RegNotifyChangeKeyValue(Boolean watchSubtree, RegistryNotifyFilters notifyFilter, WaitHandle eventHandle, Boolean asynchronous)
                {
                    return NativeMethods.RegNotifyChangeKeyValue(this, watchSubtree, notifyFilter, eventHandle.SafeWaitHandle, asynchronous);
                }
            }
        }

        /// <summary>
        /// Selects which predefined root the internal constructor wraps.
        /// </summary>
        internal enum RegistryRoot
        {
            ClassesRoot,
            CurrentConfig,
            CurrentUser,
            DynamicData,
            LocalMachine,
            PerformanceData,
            Users
        }

        /// <summary>
        /// Managed key used for every value and subkey operation; null after Close, which every
        /// guarded member treats as disposed.
        /// </summary>
        RegistryKey m_Key;
        /// <summary>
        /// Native handle for the same key, used as the parent in RegOpenKeyEx and as the target of
        /// change notifications.
        /// </summary>
        NativeMethods.SafeRegistryHandle m_NativeKeyHandle;
        /// <summary>
        /// Signalled by AbortWait and Close to release a thread blocked in WaitForKeyValuesChange;
        /// as an auto-reset event, a Set with no waiter stays pending until the next wait consumes
        /// it.
        /// </summary>
        AutoResetEvent m_CloseEvent = new AutoResetEvent(false);
        readonly object m_LockObject = new object();
        /// <summary>
        /// Verbosity level checked with Trace.Category.API before each optional trace call in this
        /// class.
        /// </summary>
        const int LogLevel = 10;

        /// <summary>
        /// Pairs the static managed root key with a non-owned native handle for the same root; a
        /// root value with no case falls to the default branch and throws ArgumentException.
        /// </summary>
        internal Win32RegistryKey(RegistryRoot root)
        {
            RegistryKey newKey;
            NativeMethods.SafeRegistryHandle newNativeKeyHandle;
            switch (root)
            {
                case RegistryRoot.ClassesRoot:
                    newKey = Microsoft.Win32.Registry.ClassesRoot;
                    newNativeKeyHandle = new NativeMethods.SafeRegistryHandle(NativeMethods.HKEY_CLASSES_ROOT, false);
                    break;
                case RegistryRoot.CurrentConfig:
                    newKey = Microsoft.Win32.Registry.CurrentConfig;
                    newNativeKeyHandle = new NativeMethods.SafeRegistryHandle(NativeMethods.HKEY_CURRENT_CONFIG, false);
                    break;
                case RegistryRoot.CurrentUser:
                    newKey = Microsoft.Win32.Registry.CurrentUser;
                    newNativeKeyHandle = new NativeMethods.SafeRegistryHandle(NativeMethods.HKEY_CURRENT_USER, false);
                    break;
                case RegistryRoot.LocalMachine:
                    newKey = Microsoft.Win32.Registry.LocalMachine;
                    newNativeKeyHandle = new NativeMethods.SafeRegistryHandle(NativeMethods.HKEY_LOCAL_MACHINE, false);
                    break;
                case RegistryRoot.PerformanceData:
                    newKey = Microsoft.Win32.Registry.PerformanceData;
                    newNativeKeyHandle = new NativeMethods.SafeRegistryHandle(NativeMethods.HKEY_PERFORMANCE_DATA, false); ;
                    break;
                case RegistryRoot.Users:
                    newKey = Microsoft.Win32.Registry.Users;
                    newNativeKeyHandle = new NativeMethods.SafeRegistryHandle(NativeMethods.HKEY_USERS, false); ;
                    break;
                default:
                    throw new ArgumentException("Unrecognised registry root");
            }
            m_Key = newKey;
            m_NativeKeyHandle = newNativeKeyHandle;
        }

        /// <summary>
        /// Reached only through WrapRegistryKey for child keys; both parts must be present.
        /// </summary>
        private Win32RegistryKey(RegistryKey key, NativeMethods.SafeRegistryHandle nativeKey)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            if (nativeKey == null)
                throw new ArgumentNullException("nativeKey");
            m_Key = key;
            m_NativeKeyHandle = nativeKey;
        }

        /// <summary>
        /// Returns null instead of throwing when either part is missing, which is how OpenSubkey
        /// reports a subkey that does not exist.
        /// </summary>
        private static Win32RegistryKey WrapRegistryKey(RegistryKey subKey, NativeMethods.SafeRegistryHandle nativeSubKey)
        {
            if (subKey == null || nativeSubKey == null)
            {
                return null;
            }
            else
                return new Win32RegistryKey(subKey, nativeSubKey);
        }

        /// <summary>
        /// Creates or opens the subkey through the managed API, then opens a second, native read
        /// handle on the same path so the returned wrapper can also wait for changes.
        /// </summary>
        public IRegistryKey CreateSubkey(string name)
        {
            // A null or empty name yields this same instance rather than a new key, so disposing
            // the result disposes the parent.
            if (String.IsNullOrEmpty(name))
                return this;

            lock (m_LockObject)
            {
                if (m_Key == null)
                    throw new ObjectDisposedException("key");

                // RegistryKey.CreateSubKey opens the subkey if it already exists, so repeated
                // calls with the same name succeed.
                RegistryKey regSubKey = m_Key.CreateSubKey(name);

                NativeMethods.SafeRegistryHandle subKeyHandle;
                uint status = NativeMethods.RegOpenKeyEx(m_NativeKeyHandle, name, 0, NativeMethods.RegistryAccessRights.Read, out subKeyHandle);
                // A nonzero native status is reported as ArgumentException carrying the name and
                // the Win32 error code.
                if (status != 0)
                {
                    throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "Native registry subkey '{0}' open failed: {1}", name, status), "name");
                }
                return WrapRegistryKey(regSubKey, subKeyHandle);
            }
        }

        public IRegistryKey CreateSubkey(string name, bool volatileKey)
        {
            if (String.IsNullOrEmpty(name))
                return this;
            lock (m_LockObject)
            {
                if (m_Key == null)
                {
                    throw new ObjectDisposedException("key");
                }

                // Requests read-write access to the subtree; volatileKey true asks for a key that
                // is held in memory and not kept across a restart, and the option has no effect on
                // a key that already exists.
                RegistryKey regSubKey = m_Key.CreateSubKey(name, RegistryKeyPermissionCheck.ReadWriteSubTree, volatileKey ? RegistryOptions.Volatile : RegistryOptions.None);
                NativeMethods.SafeRegistryHandle subKeyHandle;
                uint status = NativeMethods.RegOpenKeyEx(m_NativeKeyHandle, name, 0, NativeMethods.RegistryAccessRights.Read, out subKeyHandle);
                if (status != 0)
                {
                    throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "Native registry subkey '{0}' open failed: {1}", name, status), "name");
                }
                return WrapRegistryKey(regSubKey, subKeyHandle);
            }
        }

        /// <summary>
        /// Read-only open.
        /// </summary>
        public IRegistryKey OpenSubkey(string subkeyName)
        {
            return OpenSubkey(subkeyName, false);
        }

        /// <summary>
        /// Opens an existing subkey: a null or empty name returns this instance, a missing subkey
        /// returns null, and a native open failure is logged and thrown as ArgumentException.
        /// </summary>
        public IRegistryKey OpenSubkey(string subkeyName, bool writable)
        {
            if (String.IsNullOrEmpty(subkeyName))
                return this;

            lock (m_LockObject)
            {
                if (m_Key == null)
                    throw new ObjectDisposedException("key");

                // Writable opens are traced only when API tracing is enabled at LogLevel.
                if (writable && Log.IsEnabled(Trace.Category.API, LogLevel))
                {
                    Log.TraceEntryExit("RegistryKey.OpenSubkey, open writable, key is '{0}', subkey is '{1}'", m_Key.Name, subkeyName);
                }

                RegistryKey regSubKey = m_Key.OpenSubKey(subkeyName, writable);
                NativeMethods.SafeRegistryHandle subKeyHandle = null;
                // The native open runs only when the managed open found the key, so subKeyHandle
                // stays null for a missing key and WrapRegistryKey turns that into a null result.
                if (regSubKey != null)
                {
                    // The native handle is opened with Read rights even when writable is true;
                    // writes go through the managed key.
                    uint status = NativeMethods.RegOpenKeyEx(m_NativeKeyHandle, subkeyName, 0, NativeMethods.RegistryAccessRights.Read, out subKeyHandle);
                    if (status != 0)
                    {
                        Log.TraceErr("RegistryKey.OpenSubkey failed, key is '{0}', subkey is '{1}', native error {2} ", m_Key.Name, subkeyName, status);

                        throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "Native registry subkey '{0}' of '{1}' open failed: {2}", subkeyName, m_Key.Name, status), "subkeyName");
                    }

                    if (Log.IsEnabled(Trace.Category.API, LogLevel))
                    {
                        Log.TraceMsg("RegistryKey.OpenSubkey success, key is '{0}', subkey is '{1}'", m_Key.Name, subkeyName);
                    }

                }

                return WrapRegistryKey(regSubKey, subKeyHandle);
            }
        }

        /// <summary>
        /// Value accessors hold the lock and check m_Key so a concurrent Close cannot release the
        /// key mid-call; results and exceptions come straight from RegistryKey.
        /// </summary>
        public object GetValue(string valueName)
        {
            lock (m_LockObject)
            {
                if (m_Key == null)
                    throw new ObjectDisposedException("key");

                return m_Key.GetValue(valueName);
            }
        }

        public object GetValue(string valueName, object defaultValue)
        {
            lock (m_LockObject)
            {
                if (m_Key == null)
                    throw new ObjectDisposedException("key");

                return m_Key.GetValue(valueName, defaultValue);
            }
        }

        public object GetValue(string valueName, object defaultValue, RegistryValueOptions options)
        {
            lock (m_LockObject)
            {
                if (m_Key == null)
                    throw new ObjectDisposedException("key");

                return m_Key.GetValue(valueName, defaultValue, options);
            }
        }

        public RegistryValueKind GetValueKind(string valueName)
        {
            lock (m_LockObject)
            {
                if (m_Key == null)
                    throw new ObjectDisposedException("key");

                return m_Key.GetValueKind(valueName);
            }
        }

        /// <summary>
        /// RegistryKey.SetValue infers the value kind from the object's type; the overload below
        /// sets it explicitly.
        /// </summary>
        public void SetValue(string valueName, object value)
        {
            lock (m_LockObject)
            {
                if (m_Key == null)
                    throw new ObjectDisposedException("key");

                m_Key.SetValue(valueName, value);
            }
        }

        public void SetValue(string valueName, object value, RegistryValueKind valueKind)
        {
            lock (m_LockObject)
            {
                if (m_Key == null)
                    throw new ObjectDisposedException("key");

                m_Key.SetValue(valueName, value, valueKind);
            }
        }

        public void DeleteValue(string valueName)
        {
            lock (m_LockObject)
            {
                if (m_Key == null)
                    throw new ObjectDisposedException("key");

                m_Key.DeleteValue(valueName);
            }
        }

        /// <summary>
        /// Managed DeleteSubKey refuses a subkey that has its own subkeys; DeleteSubkeyTree removes
        /// those as well.
        /// </summary>
        public void DeleteSubkey(string subkeyName)
        {
            lock (m_LockObject)
            {
                if (m_Key == null)
                    throw new ObjectDisposedException("key");

                m_Key.DeleteSubKey(subkeyName);
            }
        }

        public void DeleteSubkeyTree(string subkeyName)
        {
            lock (m_LockObject)
            {
                if (m_Key == null)
                    throw new ObjectDisposedException("key");

                m_Key.DeleteSubKeyTree(subkeyName);
            }
        }

        /// <summary>
        /// throwOnMissingValue false lets deleting an absent subtree pass without an exception.
        /// </summary>
        public void DeleteSubkeyTree(string subkeyName, bool throwOnMissingValue)
        {
            lock (m_LockObject)
            {
                if (m_Key == null)
                    throw new ObjectDisposedException("key");

                m_Key.DeleteSubKeyTree(subkeyName, throwOnMissingValue);
            }
        }

        /// <summary>
        /// Wakes a waiter in WaitForKeyValuesChange, which then returns false; with no waiter the
        /// event stays set and the next wait returns false at once. Throws after Dispose has
        /// released the event.
        /// </summary>
        public void AbortWait()
        {
            lock (m_LockObject)
            {
                if (m_CloseEvent == null)
                    throw new ObjectDisposedException("key");

                m_CloseEvent.Set();
            }
        }

        /// <summary>
        /// Closes the managed key and wakes any waiter; a second call throws
        /// ObjectDisposedException because m_Key is already null.
        /// </summary>
        public void Close()
        {
            lock (m_LockObject)
            {
                if (m_Key == null)
                    throw new ObjectDisposedException("key");

                if (Log.IsEnabled(Trace.Category.API, LogLevel))
                {
                    Log.TraceEntryExit("Win32RegistryKey.Close() for '{0}'", m_Key.Name);
                }

                m_NativeKeyHandle = null;
                m_Key.Close();
                m_Key = null;
                // Setting the close event after m_Key becomes null lets a blocked
                // WaitForKeyValuesChange exit through index 0, and its timeout loop also stops
                // because m_Key is null.
                m_CloseEvent.Set();
            }
        }

        /// <summary>
        /// Wait for registry changes to this key
        /// </summary>
        /// <param name="watchSubtree">Set to True to also watch subkeys for changes. This method will not wait for subkeys to be created/removed.</param>
        /// <param name="filter">Change type(s) to watch for.</param>
        /// <returns>False if wait abandoned.</returns>
        public bool WaitForKeyValuesChange(bool watchSubtree, RegistryNotifyFilters filter)
        {
            // Registers for one change notification while holding the lock, then waits outside it
            // so Close and AbortWait can take the lock and signal. Example: a value write under
            // this key returns true, a Close during the wait returns false.
            string keyName;
            // A fresh event per call, since each registration made below signals it for one change
            // only.
            EventWaitHandle changeEvent = new AutoResetEvent(false);
            lock (m_LockObject)
            {
                if (m_Key == null)
                    throw new ObjectDisposedException("key");

                keyName = m_Key.Name;

                if (Log.IsEnabled(Trace.Category.API, LogLevel))
                {
                    Log.TraceEntryExit("WaitForKeyValuesChange for registry key '{0}'", keyName);
                }

                // asynchronous true makes the registration return at once; the actual blocking
                // happens on changeEvent below.
                System.UInt32 status = m_NativeKeyHandle.RegNotifyChangeKeyValue(watchSubtree, filter, changeEvent, true);
                if (status != 0)
                {
                    // ERROR_KEY_DELETED
                    if (status == 1018)
                    {
                        throw new RegKeyDeletedException("Failed to monitor for Registry Change. Encountered system error code " + "ERROR_KEY_DELETED");
                    }
                    else
                    {
                        // Any other nonzero code is reported with its number.
                        throw new InvalidOperationException(
                            String.Format(CultureInfo.InvariantCulture, "Failed to monitor for Registry Change, error {0}",
                                status));
                    }
                }
            }

            // Order matters: index 0 is the close event and index 1 the change event, which the
            // result test below relies on.
            List<WaitHandle> handles = new List<WaitHandle>(2) { m_CloseEvent, changeEvent };

            // Sometimes RegNotifyChangeKeyValue returns success but doesn't actually trigger the wait. Therefore, do not ever
            // block  the caller thread forever. Instead limit the wait to only 10s and then check changeEvent again.
            int index;
            // Each pass waits up to 10 seconds; a timeout repeats the wait while the key is still
            // open and ends it with false once Close has cleared m_Key.
            do
            {
                index = WaitHandle.WaitAny(handles.ToArray(), 10 * 1000, false);
            } while (index == WaitHandle.WaitTimeout && m_Key != null);

            // Only a signalled change event counts as a change; a close signal, or a timeout after
            // close, gives false.
            bool changed = index == 1;
            if (Log.IsEnabled(Trace.Category.API, LogLevel))
            {
                Log.TraceEntryExit("WaitForKeyValuesChange exit for registry key '{0}', result {1}", keyName, changed);
            }
            return changed;
        }

        /// <summary>
        /// Returns all the sub-key names for this key.
        /// </summary>
        public string[] GetSubkeyNames()
        {
            lock (m_LockObject)
            {
                if (m_Key == null)
                    throw new ObjectDisposedException("key");

                return m_Key.GetSubKeyNames();
            }
        }

        /// <summary>
        /// Returns all the value names for this key.
        /// </summary>
        public string[] GetValueNames()
        {
            lock (m_LockObject)
            {
                if (m_Key == null)
                    throw new ObjectDisposedException("key");

                return m_Key.GetValueNames();
            }
        }


        public string Name
        {
            get {
                lock (m_LockObject)
                {
                    if (m_Key == null)
                        throw new ObjectDisposedException("key");

                    return m_Key.Name;
                }
            }
        }

        /// <summary>
        /// Wrappers compare by their underlying RegistryKey through object.Equals; two closed
        /// wrappers both hold null and so compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj)
                return true;

            Win32RegistryKey rhs = obj as Win32RegistryKey;
            return rhs != null && object.Equals(m_Key, rhs.m_Key);
        }

        /// <summary>
        /// Unlike Equals, this throws once the key is closed, so hashing a closed wrapper fails.
        /// </summary>
        public override int GetHashCode()
        {
            lock (m_LockObject)
            {
                if (m_Key == null)
                    throw new ObjectDisposedException("key");

                return m_Key.GetHashCode();
            }
        }

        /// <summary>
        /// Falls back to the type name after Close instead of throwing, so closed keys can still be
        /// logged.
        /// </summary>
        public override string ToString()
        {
            lock (m_LockObject)
            {
                if (m_Key != null)
                {
                    return m_Key.ToString();
                }
                return base.ToString();
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose overload.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (m_LockObject)
                {
                    // Close takes m_LockObject again; Monitor locks are reentrant on the same
                    // thread, so this does not deadlock.
                    if (m_Key != null)
                    {
                        Close();
                    }

                    // Nulling the event makes later AbortWait calls throw ObjectDisposedException.
                    if (m_CloseEvent != null)
                    {
                        m_CloseEvent.Close();
                        m_CloseEvent = null;
                    }
                }
            }
        }
        #endregion
    }
}
