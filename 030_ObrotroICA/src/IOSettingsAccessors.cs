/*
 * Exposes policy values stored under the "IOSettings" path as typed read-only properties, each
 * looked up by name through the base class's FindSetting. A shared instance is built once by
 * Initialize and held in Settings, while the public constructors build separate instances tied to
 * an explicit session id, a session key, or a chosen locking and caching mode. Each way of
 * building an instance sets these options before Init is called.
 */
using System;
using System.Collections.Generic;
using Obrotro.GroupPolicy.Accessors;

namespace Obrotro.ICA
{
    public class IOSettingsAccessors : PolicySettingsBase
    {
        public static IOSettingsAccessors Settings { get; private set; }

        public static void Initialize()
        {
            Initialize(false);
        }

        /// <summary>
        /// Throws on a second call, so Settings is assigned only once. When preload is true,
        /// Caching is set to Preloaded before Init runs, so the choice is in place when Init
        /// executes.
        /// </summary>
        public static void Initialize(bool preload)
        {
            if (Settings != null)
            {
                throw new InvalidOperationException("IOSettingsAccessors.Initialize called repeatedly");
            }
            Settings = new IOSettingsAccessors();
            if (preload)
            {
                Settings.Caching = CacheSetting.Preloaded;
            }
            Settings.Init();
        }

        public IOSettingsAccessors(int sessionId) : base()
        {
            this.ExplicitSession = sessionId;
            Init();
        }

        public IOSettingsAccessors(Guid sessionKey) : base()
        {
            this.ExplicitSessionKey = sessionKey;
            Init();
        }

        public IOSettingsAccessors(LockSetting locking, CacheSetting caching) : base()
        {
            this.Locking = locking;
            this.Caching = caching;
            Init();
        }

        /// <summary>
        /// Unlike the public constructors, this one does not call Init, so Initialize can set
        /// Caching first.
        /// </summary>
        private IOSettingsAccessors() : base()
        {
        }

        /// <summary>
        /// Each property's lookup name matches the Value in its attribute; a mismatch would read a
        /// different setting.
        /// </summary>
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.Begin, Path = @"IOSettings", Value = "CdmLockAndReadQuota", Default = 0)]
        public int CdmLockAndReadQuota { get { return FindSetting<int>("CdmLockAndReadQuota"); } }

        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.Begin, Path = @"IOSettings", Value = "CdmRequestTimeout", Default = 600)]
        public int CdmRequestTimeout { get { return FindSetting<int>("CdmRequestTimeout"); } }

        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.Begin, Path = @"IOSettings", Value = "CdmMaxNetCommands", Default = 10)]
        public int CdmMaxNetCommands { get { return FindSetting<int>("CdmMaxNetCommands"); } }

        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.Begin, Path = @"IOSettings", Value = "CdmMaxThreads", Default = 20)]
        public int CdmMaxThreads { get { return FindSetting<int>("CdmMaxThreads"); } }

        /// <summary>
        /// The value is read as an integer, and any nonzero value counts as true; for example, 2
        /// gives true.
        /// </summary>
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.Begin, Path = @"IOSettings", Value = "AutoClientComPorts", Default = false)]
        public bool AutoClientComPorts { get { return FindSetting<int>("AutoClientComPorts") != 0; } }

        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.Begin, Path = @"IOSettings", Value = "InitialClientDriveLetter", Default = @"V")]
        public string InitialClientDriveLetter { get { return FindSetting<string>("InitialClientDriveLetter"); } }

        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.Begin, Path = @"IOSettings", Value = "VirtualClipboardAdditionalFormats", Default = new string[] {})]
        public IEnumerable<string> VirtualClipboardAdditionalFormats { get { return FindSetting<IEnumerable<string>>("VirtualClipboardAdditionalFormats"); } }
    }
}
