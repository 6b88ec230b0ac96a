/*
 * Exposes numbered slots under the policy path VdaDataCollection\Config\NNNN as read-only typed
 * properties: a ClassName string for slots 0022 to 0049, a ClassId integer for slots 0000 to 0049,
 * and an Aggregate flag for slots 0000 to 0003. Each property pairs a PolicySetting attribute with
 * a getter. The attribute gives the slot path, the entry name, the phase and a default. The getter
 * passes a literal equal to its own property name to the inherited FindSetting<T> and returns the
 * result, so reading a value is always one lookup by that name. No property has a setter, so
 * callers can only read values through this class.
 */
namespace Obrotro.GroupPolicy.GpfxObjects
{
    using Obrotro.GroupPolicy.Accessors;

    public partial class VdaDataCollectorAccessors : PolicySettingsBase
    {
        //**************** Policy Config ClassNames ****************

        [PolicySetting(Path = "VdaDataCollection\\Config\\0022", Value = "ClassName", Phase = Phase.CachedUserSettingChanged, Default="")]
        public string ClassName0022
        {
            // The getter passes the literal "ClassName0022" to FindSetting<string>, the same text
            // as the property name. Adding or renaming a property in this file means changing the
            // property name, the literal and the Path digits together, or the attribute and the
            // lookup will refer to different things.
            get { return FindSetting<string>("ClassName0022"); }
        }

        /// <summary>
        /// In C# the Path literal "VdaDataCollection\\Config\\0023" is the text
        /// VdaDataCollection\Config\0023, because each doubled backslash is one escaped backslash.
        /// The last segment is the four-digit slot number, and it always equals the property's
        /// suffix.
        /// </summary>
        [PolicySetting(Path = "VdaDataCollection\\Config\\0023", Value = "ClassName", Phase = Phase.CachedUserSettingChanged, Default = "")]
        public string ClassName0023
        {
            // The string type argument must match the attribute's Default, which is an empty
            // string for every ClassName property here. The ClassId and Aggregate blocks below use
            // int for the same lookup.
            get { return FindSetting<string>("ClassName0023"); }
        }

        /// <summary>
        /// Value = "ClassName" names the entry inside the slot's path. The ClassId properties
        /// further down use the same Path with Value = "ClassId", so one slot holds several entries
        /// that differ only by this field.
        /// </summary>
        [PolicySetting(Path = "VdaDataCollection\\Config\\0024", Value = "ClassName", Phase = Phase.CachedUserSettingChanged, Default = "")]
        public string ClassName0024
        {
            // Slot 0024 follows the same pattern as every other ClassName property. Only the
            // digits in the Path, the property name and the lookup literal differ from one block
            // to the next.
            get { return FindSetting<string>("ClassName0024"); }
        }

        /// <summary>
        /// Every property in this file declares Phase.CachedUserSettingChanged. A new property that
        /// should behave the same way must repeat this phase, because each attribute carries its
        /// own copy.
        /// </summary>
        [PolicySetting(Path = "VdaDataCollection\\Config\\0025", Value = "ClassName", Phase = Phase.CachedUserSettingChanged, Default = "")]
        public string ClassName0025
        {
            get { return FindSetting<string>("ClassName0025"); }
        }        

        [PolicySetting(Path = "VdaDataCollection\\Config\\0026", Value = "ClassName", Phase = Phase.CachedUserSettingChanged, Default = "")]
        public string ClassName0026
        {
            // Slot 0026 keeps the same relationship between the Path, the property name and the
            // lookup literal. The digits are zero-padded to four places in all three.
            get { return FindSetting<string>("ClassName0026"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0027", Value = "ClassName", Phase = Phase.CachedUserSettingChanged, Default = "")]
        public string ClassName0027
        {
            get { return FindSetting<string>("ClassName0027"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0028", Value = "ClassName", Phase = Phase.CachedUserSettingChanged, Default = "")]
        public string ClassName0028
        {
            // For slot 0028, compare the lookup literal "ClassName0028" with the Path segment
            // 0028: the padding and the digits match exactly, which is the rule every block here
            // keeps.
            get { return FindSetting<string>("ClassName0028"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0029", Value = "ClassName", Phase = Phase.CachedUserSettingChanged, Default = "")]
        public string ClassName0029
        {
            get { return FindSetting<string>("ClassName0029"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0030", Value = "ClassName", Phase = Phase.CachedUserSettingChanged, Default = "")]
        public string ClassName0030
        {
            // The ClassName block has no gaps in its sequence, so each slot from 0022 up to 0049
            // has exactly one ClassName property in this file.
            get { return FindSetting<string>("ClassName0030"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0031", Value = "ClassName", Phase = Phase.CachedUserSettingChanged, Default = "")]
        public string ClassName0031
        {
            get { return FindSetting<string>("ClassName0031"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0032", Value = "ClassName", Phase = Phase.CachedUserSettingChanged, Default = "")]
        public string ClassName0032
        {
            get { return FindSetting<string>("ClassName0032"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0033", Value = "ClassName", Phase = Phase.CachedUserSettingChanged, Default = "")]
        public string ClassName0033
        {
            // Slot 0033 is read with the same generic call as its neighbours. The result is the
            // string returned by FindSetting<string>, passed through without trimming or checks.
            get { return FindSetting<string>("ClassName0033"); }
        }        

        [PolicySetting(Path = "VdaDataCollection\\Config\\0034", Value = "ClassName", Phase = Phase.CachedUserSettingChanged, Default = "")]
        public string ClassName0034
        {
            get { return FindSetting<string>("ClassName0034"); }
        }          

        [PolicySetting(Path = "VdaDataCollection\\Config\\0035", Value = "ClassName", Phase = Phase.CachedUserSettingChanged, Default = "")]
        public string ClassName0035
        {
            get { return FindSetting<string>("ClassName0035"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0036", Value = "ClassName", Phase = Phase.CachedUserSettingChanged, Default = "")]
        public string ClassName0036
        {
            // The getter returns the lookup result directly, so whatever FindSetting<string> gives
            // for an entry that isn't set is what callers see. The attribute's declared default
            // for that case is an empty string.
            get { return FindSetting<string>("ClassName0036"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0037", Value = "ClassName", Phase = Phase.CachedUserSettingChanged, Default = "")]
        public string ClassName0037
        {
            get { return FindSetting<string>("ClassName0037"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0038", Value = "ClassName", Phase = Phase.CachedUserSettingChanged, Default = "")]
        public string ClassName0038
        {
            get { return FindSetting<string>("ClassName0038"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0039", Value = "ClassName", Phase = Phase.CachedUserSettingChanged, Default = "")]
        public string ClassName0039
        {
            get { return FindSetting<string>("ClassName0039"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0040", Value = "ClassName", Phase = Phase.CachedUserSettingChanged, Default = "")]
        public string ClassName0040
        {
            // Slot 0040 has a ClassName here and a ClassId further down under the same path,
            // "VdaDataCollection\\Config\\0040".
            get { return FindSetting<string>("ClassName0040"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0041", Value = "ClassName", Phase = Phase.CachedUserSettingChanged, Default = "")]
        public string ClassName0041
        {
            get { return FindSetting<string>("ClassName0041"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0042", Value = "ClassName", Phase = Phase.CachedUserSettingChanged, Default = "")]
        public string ClassName0042
        {
            get { return FindSetting<string>("ClassName0042"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0043", Value = "ClassName", Phase = Phase.CachedUserSettingChanged, Default = "")]
        public string ClassName0043
        {
            get { return FindSetting<string>("ClassName0043"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0044", Value = "ClassName", Phase = Phase.CachedUserSettingChanged, Default = "")]
        public string ClassName0044
        {
            get { return FindSetting<string>("ClassName0044"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0045", Value = "ClassName", Phase = Phase.CachedUserSettingChanged, Default = "")]
        public string ClassName0045
        {
            // Each ClassName property has a matching ClassId property for the same slot. For
            // example, slot 0045 is read as ClassName0045 here and as ClassId0045 in the ClassId
            // block.
            get { return FindSetting<string>("ClassName0045"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0046", Value = "ClassName", Phase = Phase.CachedUserSettingChanged, Default = "")]
        public string ClassName0046
        {
            get { return FindSetting<string>("ClassName0046"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0047", Value = "ClassName", Phase = Phase.CachedUserSettingChanged, Default = "")]
        public string ClassName0047
        {
            get { return FindSetting<string>("ClassName0047"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0048", Value = "ClassName", Phase = Phase.CachedUserSettingChanged, Default = "")]
        public string ClassName0048
        {
            get { return FindSetting<string>("ClassName0048"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0049", Value = "ClassName", Phase = Phase.CachedUserSettingChanged, Default = "")]
        public string ClassName0049
        {
            // ClassName0049 is the last ClassName property in this file. Its slot number is also
            // the highest used by any property here.
            get { return FindSetting<string>("ClassName0049"); }
        }

        //**************** Policy Config ClassIds ****************

        [PolicySetting(Path = "VdaDataCollection\\Config\\0000", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0000
        {
            // The ClassId sequence starts at slot 0000, earlier than the ClassName sequence. Slots
            // 0000 to 0021 have a ClassId property in this file but no ClassName property.
            get { return FindSetting<int>("ClassId0000"); }
        }

        /// <summary>
        /// The int type argument matches the attribute's Default = 0. A ClassId getter returns the
        /// integer from FindSetting&lt;int&gt; without converting it.
        /// </summary>
        [PolicySetting(Path = "VdaDataCollection\\Config\\0001", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0001
        {
            get { return FindSetting<int>("ClassId0001"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0002", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0002
        {
            get { return FindSetting<int>("ClassId0002"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0003", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0003
        {
            get { return FindSetting<int>("ClassId0003"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0004", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0004
        {
            get { return FindSetting<int>("ClassId0004"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0005", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0005
        {
            // Slot 0005 is read by the same pattern: the literal "ClassId0005" is passed to the
            // lookup, and the Path ends in the same digits, 0005.
            get { return FindSetting<int>("ClassId0005"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0006", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0006
        {
            get { return FindSetting<int>("ClassId0006"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0007", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0007
        {
            get { return FindSetting<int>("ClassId0007"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0008", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0008
        {
            get { return FindSetting<int>("ClassId0008"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0009", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0009
        {
            get { return FindSetting<int>("ClassId0009"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0010", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0010
        {
            // Slot 0010 keeps the four-digit zero padding. The property name, the lookup literal
            // and the Path segment must all read 0010, not 10.
            get { return FindSetting<int>("ClassId0010"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0011", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0011
        {
            get { return FindSetting<int>("ClassId0011"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0012", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0012
        {
            get { return FindSetting<int>("ClassId0012"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0013", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0013
        {
            get { return FindSetting<int>("ClassId0013"); }
        }
        /// <summary>
        /// Slot 0014 continues the ClassId pattern. Its Path, "VdaDataCollection\\Config\\0014",
        /// differs from the neighbouring blocks only in the slot digits.
        /// </summary>
        [PolicySetting(Path = "VdaDataCollection\\Config\\0014", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0014
        {
            get { return FindSetting<int>("ClassId0014"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0015", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0015
        {
            get { return FindSetting<int>("ClassId0015"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0016", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0016
        {
            get { return FindSetting<int>("ClassId0016"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0017", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0017
        {
            get { return FindSetting<int>("ClassId0017"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0018", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0018
        {
            get { return FindSetting<int>("ClassId0018"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0019", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0019
        {
            get { return FindSetting<int>("ClassId0019"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0020", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0020
        {
            get { return FindSetting<int>("ClassId0020"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0021", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0021
        {
            // ClassId0021 is the last ClassId whose slot has no ClassName property in this file.
            // From slot 0022 on, every slot has both.
            get { return FindSetting<int>("ClassId0021"); }
        }

        /// <summary>
        /// Slot 0022 is the first slot shared with a ClassName property. Both attributes use the
        /// Path "VdaDataCollection\\Config\\0022" and differ only in Value: "ClassId" here,
        /// "ClassName" above.
        /// </summary>
        [PolicySetting(Path = "VdaDataCollection\\Config\\0022", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0022
        {
            get { return FindSetting<int>("ClassId0022"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0023", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0023
        {
            get { return FindSetting<int>("ClassId0023"); }
        }
        /// <summary>
        /// Slot 0024 pairs with ClassName0024 in the same way. Each entry is still read through its
        /// own lookup name, so the two values are fetched by separate calls.
        /// </summary>
        [PolicySetting(Path = "VdaDataCollection\\Config\\0024", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0024
        {
            get { return FindSetting<int>("ClassId0024"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0025", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0025
        {
            get { return FindSetting<int>("ClassId0025"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0026", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0026
        {
            get { return FindSetting<int>("ClassId0026"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0027", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0027
        {
            get { return FindSetting<int>("ClassId0027"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0028", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0028
        {
            get { return FindSetting<int>("ClassId0028"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0029", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0029
        {
            get { return FindSetting<int>("ClassId0029"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0030", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0030
        {
            // Slot 0030 follows the same pattern. The int returned by FindSetting<int> is passed
            // to the caller unchanged.
            get { return FindSetting<int>("ClassId0030"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0031", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0031
        {
            get { return FindSetting<int>("ClassId0031"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0032", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0032
        {
            get { return FindSetting<int>("ClassId0032"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0033", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0033
        {
            get { return FindSetting<int>("ClassId0033"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0034", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0034
        {
            get { return FindSetting<int>("ClassId0034"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0035", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0035
        {
            get { return FindSetting<int>("ClassId0035"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0036", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0036
        {
            get { return FindSetting<int>("ClassId0036"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0037", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0037
        {
            // Slot 0037 keeps the same relationship between the attribute's Path digits, the
            // property name and the lookup literal.
            get { return FindSetting<int>("ClassId0037"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0038", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0038
        {
            get { return FindSetting<int>("ClassId0038"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0039", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0039
        {
            get { return FindSetting<int>("ClassId0039"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0040", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0040
        {
            get { return FindSetting<int>("ClassId0040"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0041", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0041
        {
            get { return FindSetting<int>("ClassId0041"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0042", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0042
        {
            get { return FindSetting<int>("ClassId0042"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0043", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0043
        {
            get { return FindSetting<int>("ClassId0043"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0044", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0044
        {
            // Slot 0044 shares its path with ClassName0044. Only the Value field and the generic
            // type distinguish the two declarations.
            get { return FindSetting<int>("ClassId0044"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0045", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0045
        {
            get { return FindSetting<int>("ClassId0045"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0046", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0046
        {
            get { return FindSetting<int>("ClassId0046"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0047", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0047
        {
            get { return FindSetting<int>("ClassId0047"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0048", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0048
        {
            get { return FindSetting<int>("ClassId0048"); }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0049", Value = "ClassId", Phase = Phase.CachedUserSettingChanged, Default = 0)]
        public int ClassId0049
        {
            // ClassId0049 is the last ClassId property, which closes the contiguous run from slot
            // 0000 to slot 0049.
            get { return FindSetting<int>("ClassId0049"); }
        }

        //**************** Policy Config Aggregates ****************

        [PolicySetting(Path = "VdaDataCollection\\Config\\0000", Value = "Aggregate", Phase = Phase.CachedUserSettingChanged, Default = false)]
        public bool Aggregate0000
        {
            // The Aggregate getters read the entry as an int and turn it into a bool by comparing
            // it with zero. A stored 0 gives false, while 1 gives true, and so do -1 or 5, because
            // any value other than zero counts as true.
            get { return FindSetting<int>("Aggregate0000") != 0; }
        }

        /// <summary>
        /// The attribute declares Default = false as a bool, while the getter asks FindSetting for
        /// an int. The getter alone performs the conversion to bool, through the != 0 comparison.
        /// </summary>
        [PolicySetting(Path = "VdaDataCollection\\Config\\0001", Value = "Aggregate", Phase = Phase.CachedUserSettingChanged, Default = false)]
        public bool Aggregate0001
        {
            get { return FindSetting<int>("Aggregate0001") != 0; }
        }

        /// <summary>
        /// Aggregate0002 uses the same path as ClassId0002, "VdaDataCollection\\Config\\0002". Only
        /// the Value field, "Aggregate" versus "ClassId", separates the two entries.
        /// </summary>
        [PolicySetting(Path = "VdaDataCollection\\Config\\0002", Value = "Aggregate", Phase = Phase.CachedUserSettingChanged, Default = false)]
        public bool Aggregate0002
        {
            get { return FindSetting<int>("Aggregate0002") != 0; }
        }

        [PolicySetting(Path = "VdaDataCollection\\Config\\0003", Value = "Aggregate", Phase = Phase.CachedUserSettingChanged, Default = false)]
        public bool Aggregate0003
        {
            // Aggregate0003 is the last Aggregate property. Aggregate flags in this file exist
            // only for slots 0000 to 0003, so the other slots have no Aggregate property to read.
            get { return FindSetting<int>("Aggregate0003") != 0; }
        }

    }
}
