namespace Obrotro.GroupPolicy.Accessors
{
    /// <summary>
    /// How an accessor keeps the values it reads from the policy store.
    /// </summary>
    public enum CacheSetting
    {
        /// <summary>Each setting is read on its first access and kept (the default).</summary>
        OnDemand = 0,

        /// <summary>Each access reads the policy store again.</summary>
        None,

        /// <summary>All settings are read by Init and kept.</summary>
        Preload,

        // The accessors name the preload mode in several ways; all of them mean Preload.
        PreLoad = Preload,
        Preloaded = Preload,
        PreloadAll = Preload,
        Cached = Preload,
        Data = Preload,
        Initialize = Preload,
    }
}
