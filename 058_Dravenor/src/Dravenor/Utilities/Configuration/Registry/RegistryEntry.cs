/*
 * Holds one configuration entry as a key, its value and a registry data kind.
 */
using Microsoft.Win32;

namespace Dravenor.Utilities.Configuration.Registry
{
    public class RegistryEntry : IConfigurationEntry
    {
        public string Key { get; set; }
        public object Value { get; set; }
        public RegistryValueKind DataType { get; set; }

    }
}
