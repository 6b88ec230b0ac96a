/*
 * Declares read-only accessors for numbered data-collection configuration entries, each tied by a
 * PolicySettingAttribute to a path of the form VdaDataCollection\Config\NNNN plus a value name.
 * There are two families: 42 QueryCondition string accessors for indexes 0008 through 0049, and 31
 * Properties string-list accessors for indexes 0000 through 0030. For the 23 shared indexes 0008
 * through 0030, both families name the same path and differ only in the Value name. Each getter
 * passes FindSetting the type it returns and a literal key spelled the same as its own property
 * name. No getter stores anything itself.
 */
using Obrotro.GroupPolicy.Accessors;
using System.Collections.Generic;
using System.Linq;

namespace Obrotro.GroupPolicy.GpfxObjects
{
    /// <summary>
    /// Definitions for the Group-Policy accessors that are only
    /// for the VDA DataCollector. These accessors will be pre-cached
    /// at class initialization time, reading these settings from the
    /// group policy-database (and not from here).
    /// </summary>
    public partial class VdaDataCollectorAccessors : PolicySettingsBase
    {
        /// <summary>
        /// The lowest QueryCondition index is 0008. The four digits appear in three places: the
        /// property name, the Path suffix and the FindSetting key. Adding or renumbering an entry
        /// therefore means editing all three together.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0008", Value = "QueryCondition", Default = "")]
        public string QueryCondition0008 { get { return FindSetting<string>("QueryCondition0008"); } }

        /// <summary>
        /// Index 0009 names VdaDataCollection\Config\0009 with the value name QueryCondition.
        /// Properties0009 names the same path with the value name Properties, so the Value field is
        /// the only thing that separates the two.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0009", Value = "QueryCondition", Default = "")]
        public string QueryCondition0009 { get { return FindSetting<string>("QueryCondition0009"); } }

        /// <summary>
        /// The key "QueryCondition0010" is a plain literal, not built from the attribute or from
        /// nameof. If only the property or only the string is renamed, the key no longer spells the
        /// property name.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0010", Value = "QueryCondition", Default = "")]
        public string QueryCondition0010 { get { return FindSetting<string>("QueryCondition0010"); } }

        /// <summary>
        /// Every QueryCondition entry declares Default as the empty string. Here that matches the
        /// string type argument of FindSetting&lt;string&gt;.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0011", Value = "QueryCondition", Default = "")]
        public string QueryCondition0011 { get { return FindSetting<string>("QueryCondition0011"); } }

        /// <summary>
        /// The index is always written zero-padded to four digits, so index 12 becomes "0012" in
        /// both the Path and the key.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0012", Value = "QueryCondition", Default = "")]
        public string QueryCondition0012 { get { return FindSetting<string>("QueryCondition0012"); } }

        /// <summary>
        /// Phase.Initialize is used on this attribute, as on every other attribute here.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0013", Value = "QueryCondition", Default = "")]
        public string QueryCondition0013 { get { return FindSetting<string>("QueryCondition0013"); } }

        /// <summary>
        /// Path, Value and key for index 0014 follow the same pattern as the entries above.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0014", Value = "QueryCondition", Default = "")]
        public string QueryCondition0014 { get { return FindSetting<string>("QueryCondition0014"); } }

        /// <summary>
        /// Properties0015 also points at VdaDataCollection\Config\0015. That path is named by two
        /// accessors, each with its own Value.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0015", Value = "QueryCondition", Default = "")]
        public string QueryCondition0015 { get { return FindSetting<string>("QueryCondition0015"); } }

        /// <summary>
        /// The same pattern holds at index 0016.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0016", Value = "QueryCondition", Default = "")]
        public string QueryCondition0016 { get { return FindSetting<string>("QueryCondition0016"); } }

        /// <summary>
        /// Worked example for index 0017: Path is VdaDataCollection\Config\0017, Value is
        /// "QueryCondition", and the key is "QueryCondition0017".
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0017", Value = "QueryCondition", Default = "")]
        public string QueryCondition0017 { get { return FindSetting<string>("QueryCondition0017"); } }

        /// <summary>
        /// The same pattern holds at index 0018.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0018", Value = "QueryCondition", Default = "")]
        public string QueryCondition0018 { get { return FindSetting<string>("QueryCondition0018"); } }

        /// <summary>
        /// The same pattern holds at index 0019.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0019", Value = "QueryCondition", Default = "")]
        public string QueryCondition0019 { get { return FindSetting<string>("QueryCondition0019"); } }

        /// <summary>
        /// Index 0020 is shared with Properties0020 on the same configuration path.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0020", Value = "QueryCondition", Default = "")]
        public string QueryCondition0020 { get { return FindSetting<string>("QueryCondition0020"); } }

        /// <summary>
        /// The same four-digit pattern holds at index 0021.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0021", Value = "QueryCondition", Default = "")]
        public string QueryCondition0021 { get { return FindSetting<string>("QueryCondition0021"); } }

        /// <summary>
        /// The same pattern holds at index 0022.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0022", Value = "QueryCondition", Default = "")]
        public string QueryCondition0022 { get { return FindSetting<string>("QueryCondition0022"); } }

        /// <summary>
        /// Worked example for index 0023: Path is VdaDataCollection\Config\0023, Value is
        /// "QueryCondition", and the key is "QueryCondition0023".
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0023", Value = "QueryCondition", Default = "")]
        public string QueryCondition0023 { get { return FindSetting<string>("QueryCondition0023"); } }

        /// <summary>
        /// The same pattern holds at index 0024.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0024", Value = "QueryCondition", Default = "")]
        public string QueryCondition0024 { get { return FindSetting<string>("QueryCondition0024"); } }

        /// <summary>
        /// The same pattern holds at index 0025.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0025", Value = "QueryCondition", Default = "")]
        public string QueryCondition0025 { get { return FindSetting<string>("QueryCondition0025"); } }

        /// <summary>
        /// The same pattern holds at index 0026.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0026", Value = "QueryCondition", Default = "")]
        public string QueryCondition0026 { get { return FindSetting<string>("QueryCondition0026"); } }

        /// <summary>
        /// The same pattern holds at index 0027.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0027", Value = "QueryCondition", Default = "")]
        public string QueryCondition0027 { get { return FindSetting<string>("QueryCondition0027"); } }

        /// <summary>
        /// The same pattern holds at index 0028.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0028", Value = "QueryCondition", Default = "")]
        public string QueryCondition0028 { get { return FindSetting<string>("QueryCondition0028"); } }

        /// <summary>
        /// The same pattern holds at index 0029.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0029", Value = "QueryCondition", Default = "")]
        public string QueryCondition0029 { get { return FindSetting<string>("QueryCondition0029"); } }

        /// <summary>
        /// Index 0030 is the highest index that has both a QueryCondition and a Properties
        /// accessor.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0030", Value = "QueryCondition", Default = "")]
        public string QueryCondition0030 { get { return FindSetting<string>("QueryCondition0030"); } }

        /// <summary>
        /// From index 0031 upward, each configuration path here is named only by a QueryCondition
        /// accessor.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0031", Value = "QueryCondition", Default = "")]
        public string QueryCondition0031 { get { return FindSetting<string>("QueryCondition0031"); } }

        /// <summary>
        /// The same pattern holds at index 0032.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0032", Value = "QueryCondition", Default = "")]
        public string QueryCondition0032 { get { return FindSetting<string>("QueryCondition0032"); } }

        /// <summary>
        /// The same pattern holds at index 0033.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0033", Value = "QueryCondition", Default = "")]
        public string QueryCondition0033 { get { return FindSetting<string>("QueryCondition0033"); } }

        /// <summary>
        /// The same pattern holds at index 0034.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0034", Value = "QueryCondition", Default = "")]
        public string QueryCondition0034 { get { return FindSetting<string>("QueryCondition0034"); } }

        /// <summary>
        /// The same pattern holds at index 0035.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0035", Value = "QueryCondition", Default = "")]
        public string QueryCondition0035 { get { return FindSetting<string>("QueryCondition0035"); } }

        /// <summary>
        /// The same pattern holds at index 0036.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0036", Value = "QueryCondition", Default = "")]
        public string QueryCondition0036 { get { return FindSetting<string>("QueryCondition0036"); } }

        /// <summary>
        /// The same pattern holds at index 0037.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0037", Value = "QueryCondition", Default = "")]
        public string QueryCondition0037 { get { return FindSetting<string>("QueryCondition0037"); } }

        /// <summary>
        /// The same pattern holds at index 0038.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0038", Value = "QueryCondition", Default = "")]
        public string QueryCondition0038 { get { return FindSetting<string>("QueryCondition0038"); } }

        /// <summary>
        /// The same pattern holds at index 0039.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0039", Value = "QueryCondition", Default = "")]
        public string QueryCondition0039 { get { return FindSetting<string>("QueryCondition0039"); } }

        /// <summary>
        /// The same pattern holds at index 0040.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0040", Value = "QueryCondition", Default = "")]
        public string QueryCondition0040 { get { return FindSetting<string>("QueryCondition0040"); } }

        /// <summary>
        /// The same pattern holds at index 0041.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0041", Value = "QueryCondition", Default = "")]
        public string QueryCondition0041 { get { return FindSetting<string>("QueryCondition0041"); } }

        /// <summary>
        /// The same pattern holds at index 0042.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0042", Value = "QueryCondition", Default = "")]
        public string QueryCondition0042 { get { return FindSetting<string>("QueryCondition0042"); } }

        /// <summary>
        /// The same pattern holds at index 0043.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0043", Value = "QueryCondition", Default = "")]
        public string QueryCondition0043 { get { return FindSetting<string>("QueryCondition0043"); } }

        /// <summary>
        /// The same pattern holds at index 0044.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0044", Value = "QueryCondition", Default = "")]
        public string QueryCondition0044 { get { return FindSetting<string>("QueryCondition0044"); } }

        /// <summary>
        /// The same pattern holds at index 0045.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0045", Value = "QueryCondition", Default = "")]
        public string QueryCondition0045 { get { return FindSetting<string>("QueryCondition0045"); } }

        /// <summary>
        /// The same pattern holds at index 0046.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0046", Value = "QueryCondition", Default = "")]
        public string QueryCondition0046 { get { return FindSetting<string>("QueryCondition0046"); } }

        /// <summary>
        /// The same pattern holds at index 0047.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0047", Value = "QueryCondition", Default = "")]
        public string QueryCondition0047 { get { return FindSetting<string>("QueryCondition0047"); } }

        /// <summary>
        /// The same pattern holds at index 0048.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0048", Value = "QueryCondition", Default = "")]
        public string QueryCondition0048 { get { return FindSetting<string>("QueryCondition0048"); } }

        /// <summary>
        /// Index 0049 is the last QueryCondition accessor. Counting from 0008 gives 49 − 8 + 1 = 42
        /// entries.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0049", Value = "QueryCondition", Default = "")]
        public string QueryCondition0049 { get { return FindSetting<string>("QueryCondition0049"); } }

        /// <summary>
        /// The Properties family starts at index 0000 and reads the value named Properties. Its
        /// Default is an empty string array, which attribute arguments allow as a constant, and
        /// which is assignable to the IEnumerable&lt;string&gt; that FindSetting is asked for.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0000", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0000 { get { return FindSetting<IEnumerable<string>>("Properties0000"); } }

        /// <summary>
        /// Indexes 0000 through 0007 are named only by Properties accessors. No QueryCondition
        /// accessor here uses those paths.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0001", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0001 { get { return FindSetting<IEnumerable<string>>("Properties0001"); } }

        /// <summary>
        /// The same pattern holds at index 0002.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0002", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0002 { get { return FindSetting<IEnumerable<string>>("Properties0002"); } }

        /// <summary>
        /// The same pattern holds at index 0003.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0003", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0003 { get { return FindSetting<IEnumerable<string>>("Properties0003"); } }

        /// <summary>
        /// The same pattern holds at index 0004.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0004", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0004 { get { return FindSetting<IEnumerable<string>>("Properties0004"); } }

        /// <summary>
        /// Worked example for index 0005: Path is VdaDataCollection\Config\0005, Value is
        /// "Properties", and the key is "Properties0005".
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0005", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0005 { get { return FindSetting<IEnumerable<string>>("Properties0005"); } }

        /// <summary>
        /// The same pattern holds at index 0006.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0006", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0006 { get { return FindSetting<IEnumerable<string>>("Properties0006"); } }

        /// <summary>
        /// Index 0007 is the last Properties entry whose path is not also named by a QueryCondition
        /// accessor.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0007", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0007 { get { return FindSetting<IEnumerable<string>>("Properties0007"); } }

        /// <summary>
        /// From index 0008 onward, this path is the same one QueryCondition0008 names. The two
        /// differ only in the Value name and in the type argument given to FindSetting.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0008", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0008 { get { return FindSetting<IEnumerable<string>>("Properties0008"); } }

        /// <summary>
        /// The same pattern holds at index 0009.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0009", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0009 { get { return FindSetting<IEnumerable<string>>("Properties0009"); } }

        /// <summary>
        /// The type argument must stay IEnumerable&lt;string&gt; to match the property type.
        /// Switching it to string[] would change what the getter returns.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0010", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0010 { get { return FindSetting<IEnumerable<string>>("Properties0010"); } }

        /// <summary>
        /// The same pattern holds at index 0011.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0011", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0011 { get { return FindSetting<IEnumerable<string>>("Properties0011"); } }

        /// <summary>
        /// The same pattern holds at index 0012.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0012", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0012 { get { return FindSetting<IEnumerable<string>>("Properties0012"); } }

        /// <summary>
        /// The same pattern holds at index 0013.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0013", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0013 { get { return FindSetting<IEnumerable<string>>("Properties0013"); } }

        /// <summary>
        /// The same pattern holds at index 0014.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0014", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0014 { get { return FindSetting<IEnumerable<string>>("Properties0014"); } }

        /// <summary>
        /// The same pattern holds at index 0015.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0015", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0015 { get { return FindSetting<IEnumerable<string>>("Properties0015"); } }

        /// <summary>
        /// The same pattern holds at index 0016.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0016", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0016 { get { return FindSetting<IEnumerable<string>>("Properties0016"); } }

        /// <summary>
        /// The same pattern holds at index 0017.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0017", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0017 { get { return FindSetting<IEnumerable<string>>("Properties0017"); } }

        /// <summary>
        /// The same pattern holds at index 0018.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0018", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0018 { get { return FindSetting<IEnumerable<string>>("Properties0018"); } }

        /// <summary>
        /// The same pattern holds at index 0019.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0019", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0019 { get { return FindSetting<IEnumerable<string>>("Properties0019"); } }

        /// <summary>
        /// The same pattern holds at index 0020.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0020", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0020 { get { return FindSetting<IEnumerable<string>>("Properties0020"); } }

        /// <summary>
        /// The same pattern holds at index 0021.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0021", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0021 { get { return FindSetting<IEnumerable<string>>("Properties0021"); } }

        /// <summary>
        /// The same pattern holds at index 0022.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0022", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0022 { get { return FindSetting<IEnumerable<string>>("Properties0022"); } }

        /// <summary>
        /// The same pattern holds at index 0023.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0023", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0023 { get { return FindSetting<IEnumerable<string>>("Properties0023"); } }

        /// <summary>
        /// The same pattern holds at index 0024.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0024", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0024 { get { return FindSetting<IEnumerable<string>>("Properties0024"); } }

        /// <summary>
        /// The same pattern holds at index 0025.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0025", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0025 { get { return FindSetting<IEnumerable<string>>("Properties0025"); } }

        /// <summary>
        /// The same pattern holds at index 0026.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0026", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0026 { get { return FindSetting<IEnumerable<string>>("Properties0026"); } }

        /// <summary>
        /// The same pattern holds at index 0027.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0027", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0027 { get { return FindSetting<IEnumerable<string>>("Properties0027"); } }

        /// <summary>
        /// The same pattern holds at index 0028.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0028", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0028 { get { return FindSetting<IEnumerable<string>>("Properties0028"); } }

        /// <summary>
        /// The same pattern holds at index 0029.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0029", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0029 { get { return FindSetting<IEnumerable<string>>("Properties0029"); } }

        /// <summary>
        /// Index 0030 is the last Properties accessor. Counting from 0000 gives 30 − 0 + 1 = 31
        /// entries, and 23 of them share a path with a QueryCondition accessor.
        /// </summary>
        [PolicySettingAttribute(Phase = Phase.Initialize, Path = @"VdaDataCollection\Config\0030", Value = "Properties", Default = new string[] { })]
        public IEnumerable<string> Properties0030 { get { return FindSetting<IEnumerable<string>>("Properties0030"); } }
    }
}
