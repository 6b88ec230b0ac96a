/*
 * Declares nineteen read-only machine-phase policy settings, Properties0031 through
 * Properties0049, in one part of a partial accessor class. Each property pairs a PolicySetting
 * attribute with a getter that calls the base class's FindSetting. The attribute gives a numbered
 * key under VdaDataCollection\Config, the value name "Properties" and an empty string array as the
 * default. The getter asks for an IEnumerable<string> under the property's own name. The
 * properties differ only in the number, which appears in both the key path and the property name.
 */
using Obrotro.GroupPolicy.Accessors;
using System.Collections.Generic;

namespace Obrotro.GroupPolicy.GpfxObjects
{
    public partial class VdaDataCollectorAccessors : PolicySettingsBase
    {
        /// <summary>
        /// Path picks the numbered key and Value names the entry read inside it. Every setting here
        /// reads an entry called "Properties", so only the key number tells one setting from
        /// another.
        /// </summary>
        [PolicySetting(Phase = Phase.Machine, Path = @"VdaDataCollection\Config\0031", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0031 => base.FindSetting<IEnumerable<string>>(nameof(Properties0031));

        /// <summary>
        /// Same pattern as the setting above with the next key number. When adding a setting,
        /// change the number in the Path string and in the property name together, or the name and
        /// key no longer correspond.
        /// </summary>
        [PolicySetting(Phase = Phase.Machine, Path = @"VdaDataCollection\Config\0032", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0032 => base.FindSetting<IEnumerable<string>>(nameof(Properties0032));

        [PolicySetting(Phase = Phase.Machine, Path = @"VdaDataCollection\Config\0033", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0033 => base.FindSetting<IEnumerable<string>>(nameof(Properties0033));

        [PolicySetting(Phase = Phase.Machine, Path = @"VdaDataCollection\Config\0034", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0034 => base.FindSetting<IEnumerable<string>>(nameof(Properties0034));

        [PolicySetting(Phase = Phase.Machine, Path = @"VdaDataCollection\Config\0035", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0035 => base.FindSetting<IEnumerable<string>>(nameof(Properties0035));

        [PolicySetting(Phase = Phase.Machine, Path = @"VdaDataCollection\Config\0036", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0036 => base.FindSetting<IEnumerable<string>>(nameof(Properties0036));

        [PolicySetting(Phase = Phase.Machine, Path = @"VdaDataCollection\Config\0037", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0037 => base.FindSetting<IEnumerable<string>>(nameof(Properties0037));

        [PolicySetting(Phase = Phase.Machine, Path = @"VdaDataCollection\Config\0038", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0038 => base.FindSetting<IEnumerable<string>>(nameof(Properties0038));

        [PolicySetting(Phase = Phase.Machine, Path = @"VdaDataCollection\Config\0039", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0039 => base.FindSetting<IEnumerable<string>>(nameof(Properties0039));

        /// <summary>
        /// The empty string array default is declared the same way on every setting, so none of
        /// these settings has a non-empty default list.
        /// </summary>
        [PolicySetting(Phase = Phase.Machine, Path = @"VdaDataCollection\Config\0040", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0040 => base.FindSetting<IEnumerable<string>>(nameof(Properties0040));

        [PolicySetting(Phase = Phase.Machine, Path = @"VdaDataCollection\Config\0041", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0041 => base.FindSetting<IEnumerable<string>>(nameof(Properties0041));

        [PolicySetting(Phase = Phase.Machine, Path = @"VdaDataCollection\Config\0042", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0042 => base.FindSetting<IEnumerable<string>>(nameof(Properties0042));

        [PolicySetting(Phase = Phase.Machine, Path = @"VdaDataCollection\Config\0043", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0043 => base.FindSetting<IEnumerable<string>>(nameof(Properties0043));

        [PolicySetting(Phase = Phase.Machine, Path = @"VdaDataCollection\Config\0044", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0044 => base.FindSetting<IEnumerable<string>>(nameof(Properties0044));

        [PolicySetting(Phase = Phase.Machine, Path = @"VdaDataCollection\Config\0045", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0045 => base.FindSetting<IEnumerable<string>>(nameof(Properties0045));

        [PolicySetting(Phase = Phase.Machine, Path = @"VdaDataCollection\Config\0046", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0046 => base.FindSetting<IEnumerable<string>>(nameof(Properties0046));

        [PolicySetting(Phase = Phase.Machine, Path = @"VdaDataCollection\Config\0047", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0047 => base.FindSetting<IEnumerable<string>>(nameof(Properties0047));

        [PolicySetting(Phase = Phase.Machine, Path = @"VdaDataCollection\Config\0048", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0048 => base.FindSetting<IEnumerable<string>>(nameof(Properties0048));

        /// <summary>
        /// Last setting in the run. Keys 0031 through 0049 are consecutive, and each number in that
        /// range maps to exactly one property in this file.
        /// </summary>
        [PolicySetting(Phase = Phase.Machine, Path = @"VdaDataCollection\Config\0049", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0049 => base.FindSetting<IEnumerable<string>>(nameof(Properties0049));
    }
}
