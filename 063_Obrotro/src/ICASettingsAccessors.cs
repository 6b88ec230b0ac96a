/*
 * Exposes group policy settings as typed properties on a PolicySettingsBase subclass, either
 * through one shared Settings instance built by Initialize or through instances tied to an
 * explicit session id, session key, or lock and cache choice. Each public constructor sets its
 * options before calling Init. Each property reads an int setting by its value name and turns it
 * into a bool.
 */
using System;
using Obrotro.GroupPolicy.Accessors;

namespace Obrotro
{
    public class ICASettingsAccessors : PolicySettingsBase
    {
        public static ICASettingsAccessors Settings { get; private set; }

        public static void Initialize()
        {
            Initialize(false);
        }

        /// <summary>
        /// Initialize may run only once per process; a second call throws InvalidOperationException
        /// and leaves the existing Settings in place.
        /// </summary>
        public static void Initialize(bool preload)
        {
            if (Settings != null)
            {
                throw new InvalidOperationException("ICASettingsAccessors.Initialize called repeatedly");
            }
            else
            {
                Settings = new ICASettingsAccessors();
                if (preload)
                {
                    // Caching is set before Init is called, so the preload choice is already on
                    // the instance when Init runs.
                    Settings.Caching = CacheSetting.Preload;
                }
                Settings.Init();
            }
        }

        public ICASettingsAccessors(int sessionId)
        {
            ExplicitSession = sessionId;
            Init();
        }
        public ICASettingsAccessors(Guid sessionKey)
        {
            ExplicitSessionKey = sessionKey;
            Init();
        }
        public ICASettingsAccessors(LockSetting locking, CacheSetting caching)
        {
            Locking = locking;
            Caching = caching;
            Init();
        }
        /// <summary>
        /// The private constructor skips Init so that Initialize can set Caching first and then
        /// call Init itself.
        /// </summary>
        private ICASettingsAccessors()
        {
        }

        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.Both, Path = "", Value = "ReconnectSame", Default = false)]
        public bool ReconnectSame
        {
            // Any nonzero stored value reads as true, for example 2 gives true, and only 0 gives
            // false.
            get { return FindSetting<int>("ReconnectSame") != 0; }
        }

        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.Both, Path = "", Value = "EnforceAutoLogon", Default = true)]
        public bool EnforceAutoLogon
        {
            get { return FindSetting<int>("EnforceAutoLogon") != 0; }
        }

        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.Both, Path = "authentication", Value = "DisableSSPI", Default = false)]
        public bool DisableSSPI
        {
            get { return FindSetting<int>("DisableSSPI") != 0; }
        }
        
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.Both, Path = "authentication", Value = "DetectDelegation", Default = true)]
        public bool DetectDelegation
        {
            get { return FindSetting<int>("DetectDelegation") != 0; }
        }
    }
}
