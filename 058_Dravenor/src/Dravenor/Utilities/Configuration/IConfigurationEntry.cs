namespace Dravenor.Utilities.Configuration
{
    /// <summary>
    /// Represents a configuration entry for use with the IServiceConfigurationSource.cs
    /// </summary>
    public interface IConfigurationEntry
    {
        string Key { get; set; }
        /// <summary>
        /// The value is untyped, so readers must cast it to the type they expect.
        /// </summary>
        object Value { get; set; }
    }
}
