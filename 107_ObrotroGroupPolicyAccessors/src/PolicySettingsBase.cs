using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Win32;

namespace Obrotro.GroupPolicy.Accessors
{
    /// <summary>
    /// Base of the typed policy accessors. Each property of a derived class carries a
    /// PolicySettingAttribute and reads its value through FindSetting, keyed by the property name.
    /// A value is looked up in the policy store (HKLM\SOFTWARE\Policies\Obrotro): first the
    /// session's user policy (for the phases that take user policy), then the machine policy, then
    /// the registry value under the attribute's BasePath, and last the attribute's Default.
    /// </summary>
    public abstract class PolicySettingsBase
    {
        /// <summary>
        /// Root of the policy store under HKEY_LOCAL_MACHINE.
        /// </summary>
        public const string PolicyRoot = @"SOFTWARE\Policies\Obrotro";

        /// <summary>
        /// When a setting is applied. The accessors spell the phases in several ways.
        /// </summary>
        public enum Phase
        {
            Begin,
            Both,
            CachedUserSettingChanged,
            Controller,
            Full,
            Initialize,
            Machine,
            MachineAndUser,
            Perf,
            PerVda,
            Read,
            Run,
            Runtime,
            Session,
            Startup,
        }

        /// <summary>
        /// Binds a property to one policy value: Path is the key below the policy root, Value the
        /// value name, BasePath an optional registry key (under HKLM) read when no policy is set.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property)]
        public sealed class PolicySettingAttribute : Attribute
        {
            public Phase Phase { get; set; }

            public string Path { get; set; }

            public string Value { get; set; }

            public string BasePath { get; set; }

            public object Default { get; set; }
        }

        private Dictionary<string, PolicySettingAttribute> settings;

        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        private string sessionName;

        protected LockSetting Locking { get; set; }

        protected CacheSetting Caching { get; set; }

        /// <summary>
        /// Session whose user policy is read; the current process's session when neither this
        /// nor ExplicitSessionKey is set.
        /// </summary>
        protected int? ExplicitSession { get; set; }

        protected Guid? ExplicitSessionKey { get; set; }

        /// <summary>
        /// Collects the settings of the derived class and, when Caching asks for it, reads them all.
        /// Derived constructors set session, locking and caching first.
        /// </summary>
        protected void Init()
        {
            settings = new Dictionary<string, PolicySettingAttribute>();
            foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                PolicySettingAttribute setting = property.GetCustomAttribute<PolicySettingAttribute>();
                if (setting != null)
                {
                    settings[property.Name] = setting;
                }
            }

            if (ExplicitSession.HasValue)
            {
                sessionName = ExplicitSession.Value.ToString(CultureInfo.InvariantCulture);
            }
            else if (ExplicitSessionKey.HasValue)
            {
                sessionName = ExplicitSessionKey.Value.ToString("B");
            }
            else
            {
                sessionName = Process.GetCurrentProcess().SessionId.ToString(CultureInfo.InvariantCulture);
            }

            if (Caching == CacheSetting.Preload)
            {
                foreach (KeyValuePair<string, PolicySettingAttribute> setting in settings)
                {
                    KeptValue(setting.Key, setting.Value);
                }
            }
        }

        /// <summary>
        /// Value of the setting on the property called name, converted to T.
        /// </summary>
        protected T FindSetting<T>([CallerMemberName] string name = null)
        {
            PolicySettingAttribute setting;
            if (!settings.TryGetValue(name, out setting))
            {
                throw new ArgumentException("No policy setting named " + name, nameof(name));
            }

            return ConvertValue<T>(Caching == CacheSetting.None ? ReadStore(setting) : KeptValue(name, setting));
        }

        private object KeptValue(string name, PolicySettingAttribute setting)
        {
            bool taken = false;
            try
            {
                if (Locking == LockSetting.Locked)
                {
                    Monitor.Enter(values, ref taken);
                }

                object value;
                if (!values.TryGetValue(name, out value))
                {
                    value = ReadStore(setting);
                    values[name] = value;
                }
                return value;
            }
            finally
            {
                if (taken)
                {
                    Monitor.Exit(values);
                }
            }
        }

        private object ReadStore(PolicySettingAttribute setting)
        {
            object value = null;
            if (setting.Phase == Phase.Both || setting.Phase == Phase.MachineAndUser || setting.Phase == Phase.Session || setting.Phase == Phase.CachedUserSettingChanged)
            {
                value = ReadValue(Combine(PolicyRoot + @"\" + sessionName + @"\User", setting.Path), setting.Value);
            }
            if (value == null)
            {
                value = ReadValue(Combine(PolicyRoot, setting.Path), setting.Value);
            }
            if (value == null && !string.IsNullOrEmpty(setting.BasePath))
            {
                value = ReadValue(Combine(setting.BasePath, setting.Path), setting.Value);
            }
            return value ?? setting.Default;
        }

        private static string Combine(string key, string path)
        {
            return string.IsNullOrEmpty(path) ? key : key + @"\" + path;
        }

        private static object ReadValue(string keyPath, string valueName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath, false))
            {
                return key == null ? null : key.GetValue(valueName);
            }
        }

        /// <summary>
        /// Registry and attribute values come as int, uint, long, bool, string, string[] or an
        /// enum; a DWORD such as 0xffffffff reads back as -1.
        /// </summary>
        private static T ConvertValue<T>(object raw)
        {
            if (raw is T typed)
            {
                return typed;
            }

            Type type = typeof(T);
            if (type == typeof(IEnumerable<string>))
            {
                return (T)(object)new[] { Convert.ToString(raw, CultureInfo.InvariantCulture) };
            }
            if (type.IsEnum)
            {
                return (T)(raw is string name ? Enum.Parse(type, name, true) : Enum.ToObject(type, Convert.ToInt64(raw, CultureInfo.InvariantCulture)));
            }
            if (raw is uint number && type == typeof(int))
            {
                return (T)(object)unchecked((int)number);
            }
            return (T)Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
        }
    }
}
