/*
 * Exposes winstation policy values as typed read-only properties over PolicySettingsBase. A
 * process-wide instance is created once through the static Initialize methods, and separate
 * instances can be bound to a session id, a session key, or chosen locking and caching modes. Each
 * property looks up its value by name through FindSetting, and its attribute declares the phase,
 * path and default for that name.
 */
using System;
using Obrotro.GroupPolicy.Accessors;

namespace Obrotro.ICA
{
    public class WinstationAccessors : PolicySettingsBase
    {
        /// <summary>
        /// Null until Initialize runs; after that it holds one instance for the rest of the
        /// process.
        /// </summary>
        public static WinstationAccessors Settings { get; private set; }
        public static void Initialize()
        {
            Initialize(false);
        }

        public static void Initialize(bool preload)
        {
            // A second call throws instead of replacing the existing instance, so callers must
            // initialize exactly once.
            if (Settings != null)
            {
                throw new InvalidOperationException("WinstationAccessors.Initialize called repeatedly");
            }
            Settings = new WinstationAccessors();
            if (preload)
            {
                // Caching is changed before Init so that Init runs with the preload mode already
                // in place.
                Settings.Caching = CacheSetting.PreloadAll;
            }
            Settings.Init();
        }

        public WinstationAccessors(int sessionId)
        {
            // The session id is assigned before Init so that Init works with this session rather
            // than the default.
            ExplicitSession = sessionId;
            Init();
        }

        public WinstationAccessors(Guid sessionKey)
        {
            ExplicitSessionKey = sessionKey;
            Init();
        }

        public WinstationAccessors(LockSetting locking, CacheSetting caching)
        {
            Locking = locking;
            Caching = caching;
            Init();
        }

        /// <summary>
        /// Unlike the public constructors, this one skips Init, which Initialize calls itself after
        /// the optional caching change.
        /// </summary>
        private WinstationAccessors()
        {
        }

        [PolicySetting(Phase = Phase.Controller, Path = "WinstationSettings", Value = "WsConfigEnable", Default = true)]
        public bool WsConfigEnable
        {
            // The value is stored as an int, so any nonzero value reads as true and only 0 reads
            // as false.
            get { return FindSetting<int>("WsConfigEnable") != 0; }
        }

        [PolicySetting(Phase = Phase.Runtime, Path = "WinstationSettings", Value = "WsConfigOutputBufferLength", Default = 530)]
        public int WsConfigOutputBufferLength
        {
            get { return FindSetting<int>("WsConfigOutputBufferLength"); }
        }

        [PolicySetting(Phase = Phase.Runtime, Path = "WinstationSettings", Value = "WsConfigOutputBufferCount", Default = 6)]
        public int WsConfigOutputBufferCount
        {
            get { return FindSetting<int>("WsConfigOutputBufferCount"); }
        }

        [PolicySetting(Phase = Phase.Runtime, Path = "WinstationSettings", Value = "WsConfigOutputBufferDelay", Default = 100)]
        public int WsConfigOutputBufferDelay
        {
            get { return FindSetting<int>("WsConfigOutputBufferDelay"); }
        }

        [PolicySetting(Phase = Phase.Runtime, Path = "WinstationSettings", Value = "WsConfigInteractiveDelay", Default = 10)]
        public int WsConfigInteractiveDelay
        {
            get { return FindSetting<int>("WsConfigInteractiveDelay"); }
        }

        [PolicySetting(Phase = Phase.Runtime, Path = "WinstationSettings", Value = "WsConfigCount", Default = 1)]
        public int WsConfigCount
        {
            get { return FindSetting<int>("WsConfigCount"); }
        }

        [PolicySetting(Phase = Phase.Runtime, Path = "WinstationSettings", Value = "WsConfigKeepAliveForcePing", Default = 0)]
        public int WsConfigKeepAliveForcePing
        {
            get { return FindSetting<int>("WsConfigKeepAliveForcePing"); }
        }

        [PolicySetting(Phase = Phase.Controller, Path = "WinstationSettings", Value = "LocalhostOnlyAccess", Default = false)]
        public bool LocalhostOnlyAccess
        {
            // Same int-to-bool rule as WsConfigEnable, and its declared default is false.
            get { return FindSetting<int>("LocalhostOnlyAccess") != 0; }
        }
    }
}
