/*
 * Configuration section with five required attributes for the command queue: PayloadExpiration,
 * ExtendedExpiration, CachedPayloads, PermissibleLogonDuration and
 * IndividualLogonDurationMaxPercentage. Each property reads and writes through the section's
 * string indexer, using the same name as its ConfigurationProperty attribute, and casts the stored
 * value to the property type. Because IsRequired is true on all five, the configuration system
 * raises an error when the section is loaded with any of them absent.
 */
using System.Configuration;

namespace Obrotro.Monitor.VdaPlugin
{
    public class CommandQueueConfigSection : ConfigurationSection
    {
        [ConfigurationProperty("PayloadExpiration", IsRequired = true)]
        public int PayloadExpiration
        {
            get
            {
                // The indexer key must match the attribute name exactly. A mismatch would read a
                // value that was never declared.
                return (int)this["PayloadExpiration"];
            }
            set
            {
                this["PayloadExpiration"] = value;
            }
        }

        [ConfigurationProperty("ExtendedExpiration", IsRequired = true)]
        public int ExtendedExpiration
        {
            get
            {
                return (int)this["ExtendedExpiration"];
            }
            set
            {
                this["ExtendedExpiration"] = value;
            }
        }
        [ConfigurationProperty("CachedPayloads", IsRequired = true)]
        public int CachedPayloads
        {
            get
            {
                return (int)this["CachedPayloads"];
            }
            set
            {
                this["CachedPayloads"] = value;
            }
        }
        [ConfigurationProperty("PermissibleLogonDuration", IsRequired = true)]
        public int PermissibleLogonDuration
        {
            get
            {
                return (int)this["PermissibleLogonDuration"];
            }
            set
            {
                this["PermissibleLogonDuration"] = value;
            }
        }

        /// <summary>
        /// This is the only double in the section. The other four settings are integers, so the
        /// cast here must stay (double) to match the declared type.
        /// </summary>
        [ConfigurationProperty("IndividualLogonDurationMaxPercentage", IsRequired = true)]
        public double IndividualLogonDurationMaxPercentage
        {
            get
            {
                return (double)this["IndividualLogonDurationMaxPercentage"];
            }
            set
            {
                this["IndividualLogonDurationMaxPercentage"] = value;
            }
        }
    }
}
