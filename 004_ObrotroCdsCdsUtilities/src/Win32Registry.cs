/*
 * Exposes the standard registry hives as IRegistryKey wrappers and forwards whole-path value reads
 * and writes to Microsoft.Win32.Registry. Each hive property builds its Win32RegistryKey on first
 * access and caches it in a field, so repeated reads return the same wrapper. Dispose releases
 * whichever wrappers were built and clears their fields.
 */
using System;

namespace Obrotro.Cds.CdsUtilities
{
    public class Win32Registry : IRegistry
    {
        public Win32Registry()
        {
        }

        /// <summary>
        /// Cached wrapper for this hive; it is null until the getter first runs and null again
        /// after Dispose, when the next access builds a new one.
        /// </summary>
        IRegistryKey m_ClassesRoot;
        public IRegistryKey ClassesRoot
        {
            get { return m_ClassesRoot ?? (m_ClassesRoot = new Win32RegistryKey(Win32RegistryKey.RegistryRoot.ClassesRoot)); }
        }

        IRegistryKey m_CurrentConfig;
        public IRegistryKey CurrentConfig
        {
            get { return m_CurrentConfig ?? (m_CurrentConfig = new Win32RegistryKey(Win32RegistryKey.RegistryRoot.CurrentConfig)); }
        }

        IRegistryKey m_CurrentUser;
        public IRegistryKey CurrentUser
        {
            get { return m_CurrentUser ?? (m_CurrentUser = new Win32RegistryKey(Win32RegistryKey.RegistryRoot.CurrentUser)); }
        }

        IRegistryKey m_DynamicData;
        public IRegistryKey DynData
        {
            get { return m_DynamicData ?? (m_DynamicData = new Win32RegistryKey(Win32RegistryKey.RegistryRoot.DynamicData)); }
        }

        IRegistryKey m_LocalMachine;
        public IRegistryKey LocalMachine
        {
            get { return m_LocalMachine ?? (m_LocalMachine = new Win32RegistryKey(Win32RegistryKey.RegistryRoot.LocalMachine)); }
        }

        IRegistryKey m_PerformanceData;
        public IRegistryKey PerformanceData
        {
            get { return m_PerformanceData ?? (m_PerformanceData = new Win32RegistryKey(Win32RegistryKey.RegistryRoot.PerformanceData)); }
        }

        IRegistryKey m_Users;
        public IRegistryKey Users
        {
            get { return m_Users ?? (m_Users = new Win32RegistryKey(Win32RegistryKey.RegistryRoot.Users)); }
        }

        /// <summary>
        /// keyName is a full path that starts with a hive name; Registry.GetValue returns null when
        /// the key is absent and defaultValue when only the value is absent.
        /// </summary>
        public object GetValue(string keyName, string valueName, object defaultValue)
        {
            return Microsoft.Win32.Registry.GetValue(keyName, valueName, defaultValue);
        }

        /// <summary>
        /// Registry.SetValue creates the key named by the full path if it does not exist, and
        /// infers the value kind from the object's type.
        /// </summary>
        public void SetValue(string keyName, string valueName, object value)
        {
            Microsoft.Win32.Registry.SetValue(keyName, valueName, value);
        }

        /// <summary>
        /// Same path handling as the overload above, but the value is written with the given
        /// valueKind instead of an inferred one.
        /// </summary>
        public void SetValue(string keyName, string valueName, object value, Microsoft.Win32.RegistryValueKind valueKind)
        {
            Microsoft.Win32.Registry.SetValue(keyName, valueName, value, valueKind);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only wrappers that were actually built are disposed; the null checks skip hives never
        /// accessed, and resetting each field makes a second Dispose do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_ClassesRoot != null)
                {
                    m_ClassesRoot.Dispose();
                    m_ClassesRoot = null;
                }

                if (m_CurrentConfig != null)
                {
                    m_CurrentConfig.Dispose();
                    m_CurrentConfig = null;
                }

                if (m_CurrentUser != null)
                {
                    m_CurrentUser.Dispose();
                    m_CurrentUser = null;
                }

                if (m_DynamicData != null)
                {
                    m_DynamicData.Dispose();
                    m_DynamicData = null;
                }

                if (m_LocalMachine != null)
                {
                    m_LocalMachine.Dispose();
                    m_LocalMachine = null;
                }

                if (m_PerformanceData != null)
                {
                    m_PerformanceData.Dispose();
                    m_PerformanceData = null;
                }

                if (m_Users != null)
                {
                    m_Users.Dispose();
                    m_Users = null;
                }
            }
        }
    }
}
