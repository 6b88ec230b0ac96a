namespace Dravenor.Utilities.Configuration
{
    /// <summary>
    /// This interface represents the service generic configuration
    /// </summary>
    public interface IServiceConfiguration
    {
        /// <summary>
        /// This overload takes a fallback value for callers to use when the key has no value.
        /// </summary>
        T GetValue<T>(string key, T defaultValue);
        T GetValue<T>(string key);
        void SetValue<T>(string key, T value);
    }    
}
