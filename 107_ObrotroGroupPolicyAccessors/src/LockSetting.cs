namespace Obrotro.GroupPolicy.Accessors
{
    /// <summary>
    /// Whether an accessor guards its kept values with a lock.
    /// </summary>
    public enum LockSetting
    {
        /// <summary>Kept values are read and filled under a lock (the default).</summary>
        Locked = 0,

        /// <summary>No lock; for an instance used by one thread only.</summary>
        None,
    }
}
