/*
 * Declares read-only, policy-backed settings for numbered data-collection configuration slots, one
 * property per slot and value name. Each property carries a PolicySetting attribute that pairs a
 * path under VdaDataCollection\Config\ with a value name and a default, all in the Runtime phase.
 * Each getter obtains its value by calling FindSetting with a key string equal to the property's
 * own name. Three families are declared: PushInterval for slots 0044 to 0049, EventType for slots
 * 0000 to 0049, and ClassName for slots 0000 to 0021. No property has a setter, and nothing is
 * cached here, so every read goes through FindSetting again.
 */
using Obrotro.GroupPolicy.Accessors;

namespace Obrotro.GroupPolicy.GpfxObjects
{
    public partial class VdaDataCollectorAccessors : PolicySettingsBase
    {
        #region Policy Setting 

        /// <summary>
        /// Slot 0044 is the first of six PushInterval entries, which cover slots 0044 to 0049 only.
        /// Each of these slots also has an EventType entry further down, under the same path but
        /// with a different value name, so every path and value-name pair in this region stays
        /// unique. The Default of 300 is an int, matching both the property type and the type
        /// argument given to FindSetting.
        /// </summary>
        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0044", Value = "PushInterval", Default = 300)]
        public int PushInterval0044 { get { return FindSetting<int>("PushInterval0044"); } }

        /// <summary>
        /// Each entry keeps three spots in agreement: the four-digit suffix in the property name,
        /// the same suffix inside the FindSetting key string, and the last segment of Path. For
        /// this entry all three read 0045. Editing one without the others would make the getter ask
        /// for a key that no longer equals its own property name, or would attach the property to
        /// another slot's path.
        /// </summary>
        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0045", Value = "PushInterval", Default = 300)]
        public int PushInterval0045 { get { return FindSetting<int>("PushInterval0045"); } }

        /// <summary>
        /// All six interval entries use the same value name, PushInterval. Only the numbered path
        /// segment tells them apart, so it is the slot number, not the value name, that picks which
        /// one this property reads.
        /// </summary>
        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0046", Value = "PushInterval", Default = 300)]
        public int PushInterval0046 { get { return FindSetting<int>("PushInterval0046"); } }

        /// <summary>
        /// The property type, the FindSetting type argument and the integer literal in Default all
        /// say int here. A change to the type has to be made in all three places together so that
        /// the declared default and the looked-up type still match.
        /// </summary>
        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0047", Value = "PushInterval", Default = 300)]
        public int PushInterval0047 { get { return FindSetting<int>("PushInterval0047"); } }

        /// <summary>
        /// Slot 0048 repeats the interval pattern exactly: Runtime phase, value name PushInterval,
        /// Default 300, and a key string equal to the property name.
        /// </summary>
        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0048", Value = "PushInterval", Default = 300)]
        public int PushInterval0048 { get { return FindSetting<int>("PushInterval0048"); } }

        /// <summary>
        /// Slot 0049 is the last PushInterval entry and the highest slot number used by any family
        /// in this region. The interval family ends at the same slot as the EventType family.
        /// </summary>
        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0049", Value = "PushInterval", Default = 300)]
        public int PushInterval0049 { get { return FindSetting<int>("PushInterval0049"); } }

        /// <summary>
        /// The EventType family starts at slot 0000 and runs without gaps through 0049, fifty
        /// properties in all. Each is typed EnumEventType with Default EnumEventType.None, and the
        /// type argument passed to FindSetting is the same enum. The attribute default, the
        /// property type and the lookup type therefore stay in step.
        /// </summary>
        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0000", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0000 { get { return FindSetting<EnumEventType>("EventType0000"); } }

        /// <summary>
        /// Every EventType entry uses the value name EventType under its own numbered path. Slot
        /// 0001 differs from slot 0000 only in the path suffix and in the matching suffix of the
        /// name and key string.
        /// </summary>
        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0001", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0001 { get { return FindSetting<EnumEventType>("EventType0001"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0002", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0002 { get { return FindSetting<EnumEventType>("EventType0002"); } }

        /// <summary>
        /// Phase is Runtime here, as it is for every entry in this region. No property in this file
        /// is declared with any other phase.
        /// </summary>
        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0003", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0003 { get { return FindSetting<EnumEventType>("EventType0003"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0004", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0004 { get { return FindSetting<EnumEventType>("EventType0004"); } }

        /// <summary>
        /// Slots 0000 through 0021 each have both an EventType entry and a ClassName entry under
        /// the same path. A slot in that range is therefore described by two values, and they are
        /// read on their own through two separate properties.
        /// </summary>
        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0005", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0005 { get { return FindSetting<EnumEventType>("EventType0005"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0006", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0006 { get { return FindSetting<EnumEventType>("EventType0006"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0007", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0007 { get { return FindSetting<EnumEventType>("EventType0007"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0008", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0008 { get { return FindSetting<EnumEventType>("EventType0008"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0009", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0009 { get { return FindSetting<EnumEventType>("EventType0009"); } }

        /// <summary>
        /// The slot suffix is always written as four digits with leading zeros, in the property
        /// name, the key string and the path. Slot ten appears as 0010, not 10, so a key built
        /// without the padding would not equal any property name declared here.
        /// </summary>
        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0010", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0010 { get { return FindSetting<EnumEventType>("EventType0010"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0011", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0011 { get { return FindSetting<EnumEventType>("EventType0011"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0012", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0012 { get { return FindSetting<EnumEventType>("EventType0012"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0013", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0013 { get { return FindSetting<EnumEventType>("EventType0013"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0014", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0014 { get { return FindSetting<EnumEventType>("EventType0014"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0015", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0015 { get { return FindSetting<EnumEventType>("EventType0015"); } }

        /// <summary>
        /// Each getter is a single expression body that forwards to FindSetting. There is no
        /// validation or fallback logic at this level; whatever FindSetting returns for the key is
        /// what the caller receives.
        /// </summary>
        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0016", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0016 { get { return FindSetting<EnumEventType>("EventType0016"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0017", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0017 { get { return FindSetting<EnumEventType>("EventType0017"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0018", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0018 { get { return FindSetting<EnumEventType>("EventType0018"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0019", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0019 { get { return FindSetting<EnumEventType>("EventType0019"); } }

        /// <summary>
        /// Slot 0020 is one of the last slots that also has a ClassName entry. Its EventType
        /// property reads from the same numbered path as ClassName0020 but under a different value
        /// name.
        /// </summary>
        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0020", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0020 { get { return FindSetting<EnumEventType>("EventType0020"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0021", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0021 { get { return FindSetting<EnumEventType>("EventType0021"); } }

        /// <summary>
        /// Slot 0022 is the first EventType entry with no ClassName companion. From 0022 through
        /// 0043 each slot has only its EventType property, and from 0044 onward a PushInterval
        /// property shares the path.
        /// </summary>
        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0022", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0022 { get { return FindSetting<EnumEventType>("EventType0022"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0023", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0023 { get { return FindSetting<EnumEventType>("EventType0023"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0024", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0024 { get { return FindSetting<EnumEventType>("EventType0024"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0025", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0025 { get { return FindSetting<EnumEventType>("EventType0025"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0026", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0026 { get { return FindSetting<EnumEventType>("EventType0026"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0027", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0027 { get { return FindSetting<EnumEventType>("EventType0027"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0028", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0028 { get { return FindSetting<EnumEventType>("EventType0028"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0029", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0029 { get { return FindSetting<EnumEventType>("EventType0029"); } }

        /// <summary>
        /// Slot 0030 sits in the EventType-only stretch. Reading it returns an EnumEventType, with
        /// EnumEventType.None declared as the default for the slot.
        /// </summary>
        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0030", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0030 { get { return FindSetting<EnumEventType>("EventType0030"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0031", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0031 { get { return FindSetting<EnumEventType>("EventType0031"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0032", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0032 { get { return FindSetting<EnumEventType>("EventType0032"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0033", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0033 { get { return FindSetting<EnumEventType>("EventType0033"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0034", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0034 { get { return FindSetting<EnumEventType>("EventType0034"); } }

        /// <summary>
        /// The declarations are ordered by slot number within each family, so an entry's place in
        /// the file follows from its suffix. For example, EventType0035 comes directly after
        /// EventType0034 and before EventType0036.
        /// </summary>
        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0035", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0035 { get { return FindSetting<EnumEventType>("EventType0035"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0036", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0036 { get { return FindSetting<EnumEventType>("EventType0036"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0037", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0037 { get { return FindSetting<EnumEventType>("EventType0037"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0038", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0038 { get { return FindSetting<EnumEventType>("EventType0038"); } }

        /// <summary>
        /// Slot 0039, like its neighbours, shares nothing with the other families: its path is used
        /// only by this one EventType property.
        /// </summary>
        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0039", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0039 { get { return FindSetting<EnumEventType>("EventType0039"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0040", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0040 { get { return FindSetting<EnumEventType>("EventType0040"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0041", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0041 { get { return FindSetting<EnumEventType>("EventType0041"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0042", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0042 { get { return FindSetting<EnumEventType>("EventType0042"); } }

        /// <summary>
        /// Slot 0043 is the last EventType-only slot. Starting at 0044, each EventType path is also
        /// used by one of the PushInterval properties declared at the top of the region.
        /// </summary>
        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0043", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0043 { get { return FindSetting<EnumEventType>("EventType0043"); } }

        /// <summary>
        /// This entry uses the same path as PushInterval0044 but the value name EventType. The two
        /// properties read different values from the same numbered location, and their types
        /// differ: int for the interval and EnumEventType here.
        /// </summary>
        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0044", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0044 { get { return FindSetting<EnumEventType>("EventType0044"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0045", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0045 { get { return FindSetting<EnumEventType>("EventType0045"); } }

        /// <summary>
        /// Slot 0046 pairs with PushInterval0046 in the same way. The shared path segment links the
        /// two entries, and their value names keep them apart.
        /// </summary>
        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0046", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0046 { get { return FindSetting<EnumEventType>("EventType0046"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0047", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0047 { get { return FindSetting<EnumEventType>("EventType0047"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0048", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0048 { get { return FindSetting<EnumEventType>("EventType0048"); } }

        /// <summary>
        /// Slot 0049 closes the EventType family at fifty entries, ending on the same slot as the
        /// PushInterval family.
        /// </summary>
        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0049", Value = "EventType", Default = EnumEventType.None)]
        public EnumEventType EventType0049 { get { return FindSetting<EnumEventType>("EventType0049"); } }

        /// <summary>
        /// The ClassName family holds strings with an empty-string default and covers only slots
        /// 0000 to 0021, twenty-two entries. Each of its paths is shared with an EventType entry,
        /// and none is shared with a PushInterval entry, since the interval family starts at 0044.
        /// </summary>
        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0000", Value = "ClassName", Default = "")]
        public string ClassName0000 { get { return FindSetting<string>("ClassName0000"); } }

        /// <summary>
        /// The value name is ClassName for every entry in this family. As elsewhere, the path
        /// suffix, the property name suffix and the key string suffix must all be 0001 for this
        /// slot.
        /// </summary>
        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0001", Value = "ClassName", Default = "")]
        public string ClassName0001 { get { return FindSetting<string>("ClassName0001"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0002", Value = "ClassName", Default = "")]
        public string ClassName0002 { get { return FindSetting<string>("ClassName0002"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0003", Value = "ClassName", Default = "")]
        public string ClassName0003 { get { return FindSetting<string>("ClassName0003"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0004", Value = "ClassName", Default = "")]
        public string ClassName0004 { get { return FindSetting<string>("ClassName0004"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0005", Value = "ClassName", Default = "")]
        public string ClassName0005 { get { return FindSetting<string>("ClassName0005"); } }

        /// <summary>
        /// The string type argument passed to FindSetting matches the declared string property type
        /// and the string literal used as Default.
        /// </summary>
        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0006", Value = "ClassName", Default = "")]
        public string ClassName0006 { get { return FindSetting<string>("ClassName0006"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0007", Value = "ClassName", Default = "")]
        public string ClassName0007 { get { return FindSetting<string>("ClassName0007"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0008", Value = "ClassName", Default = "")]
        public string ClassName0008 { get { return FindSetting<string>("ClassName0008"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0009", Value = "ClassName", Default = "")]
        public string ClassName0009 { get { return FindSetting<string>("ClassName0009"); } }

        /// <summary>
        /// Slot 0010 pairs with EventType0010 under the same path. A caller that needs both values
        /// for the slot has to read the two properties separately.
        /// </summary>
        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0010", Value = "ClassName", Default = "")]
        public string ClassName0010 { get { return FindSetting<string>("ClassName0010"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0011", Value = "ClassName", Default = "")]
        public string ClassName0011 { get { return FindSetting<string>("ClassName0011"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0012", Value = "ClassName", Default = "")]
        public string ClassName0012 { get { return FindSetting<string>("ClassName0012"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0013", Value = "ClassName", Default = "")]
        public string ClassName0013 { get { return FindSetting<string>("ClassName0013"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0014", Value = "ClassName", Default = "")]
        public string ClassName0014 { get { return FindSetting<string>("ClassName0014"); } }

        /// <summary>
        /// Slot 0015 continues the pattern without variation: Runtime phase, value name ClassName,
        /// and a key string equal to the property name.
        /// </summary>
        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0015", Value = "ClassName", Default = "")]
        public string ClassName0015 { get { return FindSetting<string>("ClassName0015"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0016", Value = "ClassName", Default = "")]
        public string ClassName0016 { get { return FindSetting<string>("ClassName0016"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0017", Value = "ClassName", Default = "")]
        public string ClassName0017 { get { return FindSetting<string>("ClassName0017"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0018", Value = "ClassName", Default = "")]
        public string ClassName0018 { get { return FindSetting<string>("ClassName0018"); } }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0019", Value = "ClassName", Default = "")]
        public string ClassName0019 { get { return FindSetting<string>("ClassName0019"); } }

        /// <summary>
        /// Slot 0020 is the second-to-last ClassName entry. Its counterpart EventType0020 shares
        /// the same path segment.
        /// </summary>
        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0020", Value = "ClassName", Default = "")]
        public string ClassName0020 { get { return FindSetting<string>("ClassName0020"); } }

        /// <summary>
        /// Slot 0021 is the last ClassName entry, so the family stops at twenty-two entries while
        /// EventType continues to 0049. Slots 0022 through 0049 have no ClassName property among
        /// these declarations.
        /// </summary>
        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Runtime, Path = @"VdaDataCollection\Config\0021", Value = "ClassName", Default = "")]
        public string ClassName0021 { get { return FindSetting<string>("ClassName0021"); } }
        #endregion
    }
}
