/*
 * Exposes graphics policy values as typed properties, each tagged with its phase, path, value name
 * and default, and read by value name through FindSetting. A shared instance is created once by
 * Initialize. The public constructors instead build separate instances tied to a session id, a
 * session key, or chosen locking and caching, and each calls Init.
 */
namespace Obrotro.ICA
{
    using System;
    using Obrotro.GroupPolicy.Accessors;

    public class GraphicsSettingsAccessors : PolicySettingsBase
    {
        public static GraphicsSettingsAccessors Settings { get; private set; }

        public static void Initialize()
        {
            Initialize(false);
        }

        public static void Initialize(bool preload)
        {
            // A second call throws, so the shared Settings instance is never replaced.
            if (Settings != null)
                throw new InvalidOperationException("GraphicsSettingsAccessors.Initialize called repeatedly");

            Settings = new GraphicsSettingsAccessors();
            if (preload)
            {
               // Preload all settings. 
               Settings.Caching = CacheSetting.Preloaded;
            }

            Settings.Init();
        }

        public GraphicsSettingsAccessors(int sessionId) 
        {
            ExplicitSession = sessionId;
            Init();
        }

        public GraphicsSettingsAccessors(Guid sessionKey) 
        {
            ExplicitSessionKey = sessionKey;
            Init();
        }

        public GraphicsSettingsAccessors(LockSetting locking, CacheSetting caching)
        {
            Locking = locking;
            Caching = caching;
            Init();
        }

        /// <summary>
        /// Skips Init so that Initialize can set Caching before Init runs.
        /// </summary>
        private GraphicsSettingsAccessors()
        {
        }

        [PolicySetting(Phase = Phase.Session, Path = "GraphicsSettings", Value="SpeedScreenMultimediaShadowDisable", Default = true)]
        public bool SpeedScreenMultimediaShadowDisable
        {
            // Any nonzero stored integer reads as true, so 0 gives false while 1 or 5 give true.
            get { return FindSetting<int>("SpeedScreenMultimediaShadowDisable") != 0; }
        }

        [PolicySetting(Phase = Phase.Session, Path = "GraphicsPolicies", Value = "SpeedBrowseChunkSize", Default = 1024)]
        public int SpeedBrowseChunkSize
        {
            get { return FindSetting<int>("SpeedBrowseChunkSize"); }
        }

        [PolicySetting(Phase = Phase.Session, Path = "GraphicsPolicies", Value = "OutstandingDataPercent", Default = 10)]
        public int OutstandingDataPercent
        {
            get { return FindSetting<int>("OutstandingDataPercent"); }
        }
    }
}
