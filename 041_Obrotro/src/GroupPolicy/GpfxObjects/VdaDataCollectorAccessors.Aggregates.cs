/*
 * Exposes a block of on/off data-collection settings as read-only boolean properties on a partial
 * class built on PolicySettingsBase. Each property carries a PolicySetting attribute that ties it
 * to the Perf phase, a backslash-separated path ending in a four-digit number, a value name and a
 * false default. Its getter asks FindSetting<int> for an integer under a key spelled the same as
 * the property's own name, then turns that integer into a boolean by comparing it with zero. Two
 * families share the same path scheme: Aggregate covers 0004 to 0049 and SeparateEventWatcher
 * covers 0000 to 0029, so paths 0004 to 0029 carry both value names.
 */
namespace Obrotro.GroupPolicy.GpfxObjects
{
    using Obrotro.GroupPolicy.Accessors;

    public partial class VdaDataCollectorAccessors : PolicySettingsBase
    {
        /// <summary>
        /// Aggregate numbering starts at 0004, not 0000. Every Aggregate attribute gives the same
        /// Value, so only the path suffix tells these attributes apart. The FindSetting key carries
        /// both the family name and the number.
        /// </summary>
        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0004", Value = "Aggregate", Default = false)]
        public bool Aggregate0004 => FindSetting<int>("Aggregate0004") != 0;

        /// <summary>
        /// The test is != 0 rather than == 1, so any nonzero integer turns the flag on. A stored 1,
        /// 5 or -1 all read as true, and only exactly 0 reads as false.
        /// </summary>
        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0005", Value = "Aggregate", Default = false)]
        public bool Aggregate0005 => FindSetting<int>("Aggregate0005") != 0;

        /// <summary>
        /// The property is expression-bodied, so FindSetting runs again on every read. This class
        /// keeps no copy of the result, and a later read reflects whatever FindSetting returns at
        /// that time.
        /// </summary>
        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0006", Value = "Aggregate", Default = false)]
        public bool Aggregate0006 => FindSetting<int>("Aggregate0006") != 0;

        /// <summary>
        /// The attribute declares Default as a bool, but the getter asks FindSetting for an int and
        /// never looks at Default itself. The getter's only logic is the comparison of the returned
        /// int with zero.
        /// </summary>
        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0007", Value = "Aggregate", Default = false)]
        public bool Aggregate0007 => FindSetting<int>("Aggregate0007") != 0;

        /// <summary>
        /// The key is a plain string literal, not nameof(...), so renaming the property leaves the
        /// key text unchanged. In every entry here the literal and the property name are identical,
        /// and nothing derives one from the other.
        /// </summary>
        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0008", Value = "Aggregate", Default = false)]
        public bool Aggregate0008 => FindSetting<int>("Aggregate0008") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0009", Value = "Aggregate", Default = false)]
        public bool Aggregate0009 => FindSetting<int>("Aggregate0009") != 0;

        /// <summary>
        /// Suffixes stay zero-padded to four digits in the path, the property name and the key.
        /// Here that is 0010 in all three, so the number text matches character for character
        /// across them.
        /// </summary>
        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0010", Value = "Aggregate", Default = false)]
        public bool Aggregate0010 => FindSetting<int>("Aggregate0010") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0011", Value = "Aggregate", Default = false)]
        public bool Aggregate0011 => FindSetting<int>("Aggregate0011") != 0;

        /// <summary>
        /// The path is a verbatim @ string, so each backslash is a literal character rather than an
        /// escape. The path VdaDataCollection\Config\0012 therefore holds exactly two backslash
        /// separators.
        /// </summary>
        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0012", Value = "Aggregate", Default = false)]
        public bool Aggregate0012 => FindSetting<int>("Aggregate0012") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0013", Value = "Aggregate", Default = false)]
        public bool Aggregate0013 => FindSetting<int>("Aggregate0013") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0014", Value = "Aggregate", Default = false)]
        public bool Aggregate0014 => FindSetting<int>("Aggregate0014") != 0;

        /// <summary>
        /// Phase, Path, Value and Default are passed as named attribute arguments, which C# allows
        /// in any order. Every entry in this file writes them in the same order.
        /// </summary>
        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0015", Value = "Aggregate", Default = false)]
        public bool Aggregate0015 => FindSetting<int>("Aggregate0015") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0016", Value = "Aggregate", Default = false)]
        public bool Aggregate0016 => FindSetting<int>("Aggregate0016") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0017", Value = "Aggregate", Default = false)]
        public bool Aggregate0017 => FindSetting<int>("Aggregate0017") != 0;

        /// <summary>
        /// No setter is declared, so callers can only read the flag. Aggregate0018 becomes true
        /// only when FindSetting returns a nonzero int for the key Aggregate0018.
        /// </summary>
        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0018", Value = "Aggregate", Default = false)]
        public bool Aggregate0018 => FindSetting<int>("Aggregate0018") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0019", Value = "Aggregate", Default = false)]
        public bool Aggregate0019 => FindSetting<int>("Aggregate0019") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0020", Value = "Aggregate", Default = false)]
        public bool Aggregate0020 => FindSetting<int>("Aggregate0020") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0021", Value = "Aggregate", Default = false)]
        public bool Aggregate0021 => FindSetting<int>("Aggregate0021") != 0;

        /// <summary>
        /// The phase is written as PolicySettingsBase.Phase.Perf, a member reached through the base
        /// class. Every attribute in this file names the same Perf phase.
        /// </summary>
        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0022", Value = "Aggregate", Default = false)]
        public bool Aggregate0022 => FindSetting<int>("Aggregate0022") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0023", Value = "Aggregate", Default = false)]
        public bool Aggregate0023 => FindSetting<int>("Aggregate0023") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0024", Value = "Aggregate", Default = false)]
        public bool Aggregate0024 => FindSetting<int>("Aggregate0024") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0025", Value = "Aggregate", Default = false)]
        public bool Aggregate0025 => FindSetting<int>("Aggregate0025") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0026", Value = "Aggregate", Default = false)]
        public bool Aggregate0026 => FindSetting<int>("Aggregate0026") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0027", Value = "Aggregate", Default = false)]
        public bool Aggregate0027 => FindSetting<int>("Aggregate0027") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0028", Value = "Aggregate", Default = false)]
        public bool Aggregate0028 => FindSetting<int>("Aggregate0028") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0029", Value = "Aggregate", Default = false)]
        public bool Aggregate0029 => FindSetting<int>("Aggregate0029") != 0;

        /// <summary>
        /// From Config\0030 upward, only Aggregate entries name these paths in this file, because
        /// the SeparateEventWatcher family stops at 0029.
        /// </summary>
        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0030", Value = "Aggregate", Default = false)]
        public bool Aggregate0030 => FindSetting<int>("Aggregate0030") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0031", Value = "Aggregate", Default = false)]
        public bool Aggregate0031 => FindSetting<int>("Aggregate0031") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0032", Value = "Aggregate", Default = false)]
        public bool Aggregate0032 => FindSetting<int>("Aggregate0032") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0033", Value = "Aggregate", Default = false)]
        public bool Aggregate0033 => FindSetting<int>("Aggregate0033") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0034", Value = "Aggregate", Default = false)]
        public bool Aggregate0034 => FindSetting<int>("Aggregate0034") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0035", Value = "Aggregate", Default = false)]
        public bool Aggregate0035 => FindSetting<int>("Aggregate0035") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0036", Value = "Aggregate", Default = false)]
        public bool Aggregate0036 => FindSetting<int>("Aggregate0036") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0037", Value = "Aggregate", Default = false)]
        public bool Aggregate0037 => FindSetting<int>("Aggregate0037") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0038", Value = "Aggregate", Default = false)]
        public bool Aggregate0038 => FindSetting<int>("Aggregate0038") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0039", Value = "Aggregate", Default = false)]
        public bool Aggregate0039 => FindSetting<int>("Aggregate0039") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0040", Value = "Aggregate", Default = false)]
        public bool Aggregate0040 => FindSetting<int>("Aggregate0040") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0041", Value = "Aggregate", Default = false)]
        public bool Aggregate0041 => FindSetting<int>("Aggregate0041") != 0;

        /// <summary>
        /// Adding an entry means keeping three copies of the same four-digit number in step: the
        /// path suffix, the property name and the key literal. On this entry all three read 0042.
        /// </summary>
        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0042", Value = "Aggregate", Default = false)]
        public bool Aggregate0042 => FindSetting<int>("Aggregate0042") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0043", Value = "Aggregate", Default = false)]
        public bool Aggregate0043 => FindSetting<int>("Aggregate0043") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0044", Value = "Aggregate", Default = false)]
        public bool Aggregate0044 => FindSetting<int>("Aggregate0044") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0045", Value = "Aggregate", Default = false)]
        public bool Aggregate0045 => FindSetting<int>("Aggregate0045") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0046", Value = "Aggregate", Default = false)]
        public bool Aggregate0046 => FindSetting<int>("Aggregate0046") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0047", Value = "Aggregate", Default = false)]
        public bool Aggregate0047 => FindSetting<int>("Aggregate0047") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0048", Value = "Aggregate", Default = false)]
        public bool Aggregate0048 => FindSetting<int>("Aggregate0048") != 0;

        /// <summary>
        /// This is the last Aggregate entry. The family holds 46 properties, from 0004 through
        /// 0049, against 30 SeparateEventWatcher properties from 0000 through 0029.
        /// </summary>
        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0049", Value = "Aggregate", Default = false)]
        public bool Aggregate0049 => FindSetting<int>("Aggregate0049") != 0;

        /// <summary>
        /// The second family restarts its numbering at 0000. Config\0000 through Config\0003
        /// therefore carry only a SeparateEventWatcher value in this file.
        /// </summary>
        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0000", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0000 => FindSetting<int>("SeparateEventWatcher0000") != 0;

        /// <summary>
        /// As with Aggregate, the getter compares the returned int with zero. A stored 0 for
        /// SeparateEventWatcher0001 reads false and a stored 1 reads true.
        /// </summary>
        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0001", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0001 => FindSetting<int>("SeparateEventWatcher0001") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0002", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0002 => FindSetting<int>("SeparateEventWatcher0002") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0003", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0003 => FindSetting<int>("SeparateEventWatcher0003") != 0;

        /// <summary>
        /// Config\0004 is the first path named by both families. Aggregate0004 and this property
        /// share the path but differ in Value, and their keys differ by prefix, so each one comes
        /// from its own FindSetting call.
        /// </summary>
        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0004", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0004 => FindSetting<int>("SeparateEventWatcher0004") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0005", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0005 => FindSetting<int>("SeparateEventWatcher0005") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0006", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0006 => FindSetting<int>("SeparateEventWatcher0006") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0007", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0007 => FindSetting<int>("SeparateEventWatcher0007") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0008", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0008 => FindSetting<int>("SeparateEventWatcher0008") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0009", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0009 => FindSetting<int>("SeparateEventWatcher0009") != 0;

        /// <summary>
        /// A trace of the shared path: if FindSetting returns 0 for "Aggregate0010" and 3 for
        /// "SeparateEventWatcher0010", then Aggregate0010 is false and this property is true, even
        /// though both name Config\0010.
        /// </summary>
        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0010", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0010 => FindSetting<int>("SeparateEventWatcher0010") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0011", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0011 => FindSetting<int>("SeparateEventWatcher0011") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0012", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0012 => FindSetting<int>("SeparateEventWatcher0012") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0013", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0013 => FindSetting<int>("SeparateEventWatcher0013") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0014", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0014 => FindSetting<int>("SeparateEventWatcher0014") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0015", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0015 => FindSetting<int>("SeparateEventWatcher0015") != 0;

        /// <summary>
        /// Each flag is a separate lookup. Checking both 0016 entries, Aggregate0016 and this one,
        /// costs two FindSetting calls with two different keys.
        /// </summary>
        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0016", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0016 => FindSetting<int>("SeparateEventWatcher0016") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0017", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0017 => FindSetting<int>("SeparateEventWatcher0017") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0018", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0018 => FindSetting<int>("SeparateEventWatcher0018") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0019", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0019 => FindSetting<int>("SeparateEventWatcher0019") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0020", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0020 => FindSetting<int>("SeparateEventWatcher0020") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0021", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0021 => FindSetting<int>("SeparateEventWatcher0021") != 0;

        /// <summary>
        /// Both families use the same zero-padded suffix format. That is why
        /// SeparateEventWatcher0022 and Aggregate0022 can point at the identical path text
        /// Config\0022.
        /// </summary>
        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0022", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0022 => FindSetting<int>("SeparateEventWatcher0022") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0023", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0023 => FindSetting<int>("SeparateEventWatcher0023") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0024", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0024 => FindSetting<int>("SeparateEventWatcher0024") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0025", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0025 => FindSetting<int>("SeparateEventWatcher0025") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0026", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0026 => FindSetting<int>("SeparateEventWatcher0026") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0027", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0027 => FindSetting<int>("SeparateEventWatcher0027") != 0;

        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0028", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0028 => FindSetting<int>("SeparateEventWatcher0028") != 0;

        /// <summary>
        /// This is the last SeparateEventWatcher entry, at 0029, where the overlap between the
        /// families ends. Aggregate alone continues from 0030 to 0049.
        /// </summary>
        [PolicySetting(Phase = PolicySettingsBase.Phase.Perf, Path = @"VdaDataCollection\Config\0029", Value = "SeparateEventWatcher", Default = false)]
        public bool SeparateEventWatcher0029 => FindSetting<int>("SeparateEventWatcher0029") != 0;
    }
}
