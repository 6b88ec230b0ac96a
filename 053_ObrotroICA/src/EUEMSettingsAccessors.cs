namespace Obrotro.ICA
{
    // ***********************************************************************************
    // WARNING: This is an auto-generated file. 
    // It is overwritten during product builds, and any changes made to it will be lost.
    // ***********************************************************************************

    using System;
    using System.Diagnostics.CodeAnalysis;
    using Obrotro.GroupPolicy.Accessors;

    /// <summary>
    /// EUEM policy settings
    /// </summary>
    public class EUEMSettingsAccessors : PolicySettingsBase
    {
        /// <summary>
        /// Gets the singleton instance. The instance and the properties are initialized upon the very first access.
        /// There is no thread safety guaranteed for the instance in the very first access and there will be no reinitialization
        /// affected by the session change events. To get accessor instance with these features, use other constructors.
        /// </summary>
        public static EUEMSettingsAccessors Settings { get; private set; }

        /// <summary>
        /// Initialization for the singleton instance.
        /// This method is not designed to be thread safe.
        /// When preload==false, the properties are initialized on the first access. 
        /// When preload==true, the properties are loaded from COM library. The caller may choose to preload the 
        /// properties at its own preferred time. 
        /// </summary>
        public static void Initialize()
        {
            Initialize(false);
        }

        /// <summary>
        /// Initialization for the singleton instance.
        /// This method is not designed to be thread safe.
        /// When preload==false, the properties are initialized on the first access. 
        /// When preload==true, the properties are loaded from COM library. The caller may choose to preload the 
        /// properties at its own preferred time. 
        /// </summary>
        /// <param name="preload"> true to trigger a preload of properties. default is false.</param>
        public static void Initialize(bool preload)
        {
            // A second call throws rather than replacing the instance, so callers that already
            // hold Settings never see it swapped out underneath them.
            if (Settings != null)
            {
                throw new InvalidOperationException("EUEMSettingsAccessors.Initialize called repeatedly");
            }

            // The private constructor sets no session, lock or cache option, so the shared
            // instance uses the base class defaults for the current session.
            Settings = new EUEMSettingsAccessors();
            if (preload)
            {
                Settings.Caching = CacheSetting.PreLoad;
            }
            // Init runs after Caching is set, so a preload request is in effect when the
            // properties are loaded; setting it afterwards would leave the lazy default in place.
            Settings.Init();
        }

        /// <summary>
        /// constructor based on session id.
        /// Setting is current in sessionId.
        /// </summary>
        /// <param name="sessionId">
        /// session PDID. This PDID is a uint that wraps around.
        /// </param>
        public EUEMSettingsAccessors(int sessionId)
        {
            // The session has to be assigned before Init so the settings are read for that session
            // and not the current one.
            this.ExplicitSession = sessionId;
            this.Init();
        }

        /// <summary>
        /// constructor based on session id.
        /// Setting is current in sessionGuid.
        /// </summary>
        /// <param name="sessionKey">
        /// session guid
        /// </param>
        public EUEMSettingsAccessors(Guid sessionKey)
        {
            // The key is assigned before Init for the same reason: Init reads the policy for
            // whichever session is set at that point.
            this.ExplicitSessionKey = sessionKey;
            this.Init();
        }

        /// <summary>
        /// constructor based on specifying lock and cache setting.
        /// Setting is current in the current session.
        /// </summary>
        /// <param name="locking">whether to apply lock or not </param>
        /// <param name="caching">whether to preload or not </param>
        public EUEMSettingsAccessors(LockSetting locking, CacheSetting caching)
        {
            // Locking and caching are both applied before Init, because Init is what acts on them.
            this.Locking = locking;
            this.Caching = caching;
            this.Init();
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="EUEMSettingsAccessors"/> class from being created.
        /// </summary>
        private EUEMSettingsAccessors()
        {
        }

#region Setting EUEM
        /// <summary>
        /// Gets SemsProcessingQueueLengthLimit that is Default is 1000
        /// </summary>
        [PolicySetting(Phase = PolicySettingsBase.Phase.Run, Path = @"EndUserMonitoring", Value = @"SemsProcessingQueueLengthLimit", Default = 1000)]
        public int SemsProcessingQueueLengthLimit
        {
            get
            {
                // The name passed here must match the property name and the attribute's Value;
                // when no policy value is set, the attribute's default of 1000 applies.
                return this.FindSetting<int>("SemsProcessingQueueLengthLimit");
            }
        }
#endregion EUEM

    }
}
