/*
 * Reads and writes settings in entries from a RegistryConfigSource, taking the first entry whose
 * Key matches the requested key exactly and case-sensitively.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Dravenor.Utilities.Configuration.Registry
{
    public class RegistryServiceConfiguration : BaseServiceConfiguration<RegistryEntry>
    {
        public RegistryServiceConfiguration(bool isRemoteRegistry, string controlKey)
            : base(new RegistryConfigSource(isRemoteRegistry, controlKey))
        {
        }

        public override T GetValue<T>(string key, T defaultValue)
        {
            RegistryEntry entry = Source.Items.FirstOrDefault(n => n.Key == key);

            if (entry != null)
            {
                // The stored value is turned into a string and then parsed to T, so a null Value
                // throws here.
                return ConvertToType<T>(entry.Value.ToString());
            }
            return defaultValue;
        }

        public override void SetValue<T>(string key, T value)
        {
            RegistryEntry entry = Source.Items.FirstOrDefault(n => n.Key == key);

            if (entry != null)
            {
                // Values are stored as invariant-culture strings, so 1.5 is written as "1.5".
                entry.Value = Convert.ChangeType(value, typeof(string),CultureInfo.InvariantCulture) as string;
                Source.Update(entry);
            }
            else
            {
                // New entries leave DataType at its default value.
                entry = new RegistryEntry {Key = key,Value = Convert.ChangeType(value, typeof(string),CultureInfo.InvariantCulture) as string};
                Source.Add(entry);
            }
        }
    }
}
