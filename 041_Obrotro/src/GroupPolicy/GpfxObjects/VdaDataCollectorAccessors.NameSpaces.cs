/*
 * Exposes numbered group policy values stored under subkeys of VdaDataCollection\Config as typed,
 * read-only properties of a PolicySettingsBase subclass. Each property carries a PolicySetting
 * attribute that names the subkey, the value name, the read phase and a declared default. Its
 * getter fetches the value through the inherited FindSetting<T>, passing the property's own name
 * as the key. Subkeys 0000 to 0049 each expose a NameSpace string, 0000 to 0007 also a
 * QueryCondition string, and 0030 to 0049 also a SeparateEventWatcher flag, so one numbered subkey
 * can back two properties. Strings are returned as FindSetting yields them, while flags are read
 * as integers and turned into booleans.
 */
using System.Security.AccessControl;

using Obrotro.GroupPolicy.Accessors;

namespace Obrotro.GroupPolicy.GpfxObjects
{
	public partial class VdaDataCollectorAccessors: PolicySettingsBase
	{

	/// <summary>
	/// The attribute declares a boolean default of false, but the getter asks FindSetting for an
	/// int, so the conversion to bool happens in the getter rather than in the lookup. Subkey 0030
	/// also backs NameSpace0030, so these two properties read different value names from the same
	/// subkey.
	/// </summary>
	[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0030", Value="SeparateEventWatcher", Default=(false))]
	public bool SeparateEventWatcher0030
	{
		// Any nonzero integer reads as true and only zero reads as false: a stored 1 or -1 gives
		// true, and 0 gives false. The key string is the property's own name, as in every getter
		// in this class, so renaming the property without changing the literal would put the two
		// out of step.
		get { return FindSetting<int>("SeparateEventWatcher0030") != 0; }
	}

	/// <summary>
	/// The four digits in the property name, in the subkey of Path and in the string key are the
	/// same (0031 here), and that match holds for every entry in the block; a copied entry with one
	/// digit group left unchanged would read another subkey's setting under this name.
	/// </summary>
	[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0031", Value="SeparateEventWatcher", Default=(false))]
	public bool SeparateEventWatcher0031
	{
		get { return FindSetting<int>("SeparateEventWatcher0031") != 0; }
	}

	/// <summary>
	/// Value stays "SeparateEventWatcher" for every numbered entry; only the subkey in Path tells
	/// the entries apart, so two attributes with equal Path and Value would describe the same
	/// stored setting.
	/// </summary>
	[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0032", Value="SeparateEventWatcher", Default=(false))]
	public bool SeparateEventWatcher0032
	{
		get { return FindSetting<int>("SeparateEventWatcher0032") != 0; }
	}

	[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0033", Value="SeparateEventWatcher", Default=(false))]
	public bool SeparateEventWatcher0033
	{
		get { return FindSetting<int>("SeparateEventWatcher0033") != 0; }
	}

	[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0034", Value="SeparateEventWatcher", Default=(false))]
	public bool SeparateEventWatcher0034
	{
		get { return FindSetting<int>("SeparateEventWatcher0034") != 0; }
	}

	/// <summary>
	/// Like the other flags, this one has no setter, so a change to the stored value can only come
	/// through whatever fills the settings that FindSetting reads.
	/// </summary>
	[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0035", Value="SeparateEventWatcher", Default=(false))]
	public bool SeparateEventWatcher0035
	{
		get { return FindSetting<int>("SeparateEventWatcher0035") != 0; }
	}

	[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0036", Value="SeparateEventWatcher", Default=(false))]
	public bool SeparateEventWatcher0036
	{
		get { return FindSetting<int>("SeparateEventWatcher0036") != 0; }
	}

	[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0037", Value="SeparateEventWatcher", Default=(false))]
	public bool SeparateEventWatcher0037
	{
		get { return FindSetting<int>("SeparateEventWatcher0037") != 0; }
	}

	[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0038", Value="SeparateEventWatcher", Default=(false))]
	public bool SeparateEventWatcher0038
	{
		get { return FindSetting<int>("SeparateEventWatcher0038") != 0; }
	}

	[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0039", Value="SeparateEventWatcher", Default=(false))]
	public bool SeparateEventWatcher0039
	{
		get { return FindSetting<int>("SeparateEventWatcher0039") != 0; }
	}

	/// <summary>
	/// Flags start at subkey 0030 and run without gaps through 0049, twenty entries, all in the
	/// same subkey range as the last twenty NameSpace entries.
	/// </summary>
	[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0040", Value="SeparateEventWatcher", Default=(false))]
	public bool SeparateEventWatcher0040
	{
		get { return FindSetting<int>("SeparateEventWatcher0040") != 0; }
	}

	[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0041", Value="SeparateEventWatcher", Default=(false))]
	public bool SeparateEventWatcher0041
	{
		get { return FindSetting<int>("SeparateEventWatcher0041") != 0; }
	}

	[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0042", Value="SeparateEventWatcher", Default=(false))]
	public bool SeparateEventWatcher0042
	{
		get { return FindSetting<int>("SeparateEventWatcher0042") != 0; }
	}

	[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0043", Value="SeparateEventWatcher", Default=(false))]
	public bool SeparateEventWatcher0043
	{
		get { return FindSetting<int>("SeparateEventWatcher0043") != 0; }
	}

	[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0044", Value="SeparateEventWatcher", Default=(false))]
	public bool SeparateEventWatcher0044
	{
		get { return FindSetting<int>("SeparateEventWatcher0044") != 0; }
	}

	/// <summary>
	/// The comparison is against zero only, so a value of 2 counts as enabled just as 1 does;
	/// callers get no way to tell these apart from the bool.
	/// </summary>
	[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0045", Value="SeparateEventWatcher", Default=(false))]
	public bool SeparateEventWatcher0045
	{
		get { return FindSetting<int>("SeparateEventWatcher0045") != 0; }
	}

	[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0046", Value="SeparateEventWatcher", Default=(false))]
	public bool SeparateEventWatcher0046
	{
		get { return FindSetting<int>("SeparateEventWatcher0046") != 0; }
	}

	[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0047", Value="SeparateEventWatcher", Default=(false))]
	public bool SeparateEventWatcher0047
	{
		get { return FindSetting<int>("SeparateEventWatcher0047") != 0; }
	}

	[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0048", Value="SeparateEventWatcher", Default=(false))]
	public bool SeparateEventWatcher0048
	{
		get { return FindSetting<int>("SeparateEventWatcher0048") != 0; }
	}

	[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0049", Value="SeparateEventWatcher", Default=(false))]
	public bool SeparateEventWatcher0049
	{
		// Last flag entry. Adding subkey 0050 would need a new property here with matching digits
		// in its name, Path and key string, and a matching NameSpace0050 if that subkey is to
		// carry both value names as its neighbours do.
		get { return FindSetting<int>("SeparateEventWatcher0049") != 0; }
	}

		/// <summary>
		/// String settings declare an empty string as their default, and the getter returns
		/// FindSetting&lt;string&gt; directly with no trimming or conversion; what a caller
		/// receives when the value is absent depends on FindSetting, not on this property.
		/// </summary>
		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0000", Value="NameSpace", Default="")]
		public string NameSpace0000 { get { return FindSetting<string>("NameSpace0000"); } }

		/// <summary>
		/// Subkey 0001 backs this and QueryCondition0001; each of the first eight subkeys is read
		/// for both value names.
		/// </summary>
		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0001", Value="NameSpace", Default="")]
		public string NameSpace0001 { get { return FindSetting<string>("NameSpace0001"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0002", Value="NameSpace", Default="")]
		public string NameSpace0002 { get { return FindSetting<string>("NameSpace0002"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0003", Value="NameSpace", Default="")]
		public string NameSpace0003 { get { return FindSetting<string>("NameSpace0003"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0004", Value="NameSpace", Default="")]
		public string NameSpace0004 { get { return FindSetting<string>("NameSpace0004"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0005", Value="NameSpace", Default="")]
		public string NameSpace0005 { get { return FindSetting<string>("NameSpace0005"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0006", Value="NameSpace", Default="")]
		public string NameSpace0006 { get { return FindSetting<string>("NameSpace0006"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0007", Value="NameSpace", Default="")]
		public string NameSpace0007 { get { return FindSetting<string>("NameSpace0007"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0008", Value="NameSpace", Default="")]
		public string NameSpace0008 { get { return FindSetting<string>("NameSpace0008"); } }

		/// <summary>
		/// From subkey 0008 to 0029, NameSpace is the only value name read, since neither
		/// QueryCondition nor SeparateEventWatcher has entries there.
		/// </summary>
		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0009", Value="NameSpace", Default="")]
		public string NameSpace0009 { get { return FindSetting<string>("NameSpace0009"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0010", Value="NameSpace", Default="")]
		public string NameSpace0010 { get { return FindSetting<string>("NameSpace0010"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0011", Value="NameSpace", Default="")]
		public string NameSpace0011 { get { return FindSetting<string>("NameSpace0011"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0012", Value="NameSpace", Default="")]
		public string NameSpace0012 { get { return FindSetting<string>("NameSpace0012"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0013", Value="NameSpace", Default="")]
		public string NameSpace0013 { get { return FindSetting<string>("NameSpace0013"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0014", Value="NameSpace", Default="")]
		public string NameSpace0014 { get { return FindSetting<string>("NameSpace0014"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0015", Value="NameSpace", Default="")]
		public string NameSpace0015 { get { return FindSetting<string>("NameSpace0015"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0016", Value="NameSpace", Default="")]
		public string NameSpace0016 { get { return FindSetting<string>("NameSpace0016"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0017", Value="NameSpace", Default="")]
		public string NameSpace0017 { get { return FindSetting<string>("NameSpace0017"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0018", Value="NameSpace", Default="")]
		public string NameSpace0018 { get { return FindSetting<string>("NameSpace0018"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0019", Value="NameSpace", Default="")]
		public string NameSpace0019 { get { return FindSetting<string>("NameSpace0019"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0020", Value="NameSpace", Default="")]
		public string NameSpace0020 { get { return FindSetting<string>("NameSpace0020"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0021", Value="NameSpace", Default="")]
		public string NameSpace0021 { get { return FindSetting<string>("NameSpace0021"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0022", Value="NameSpace", Default="")]
		public string NameSpace0022 { get { return FindSetting<string>("NameSpace0022"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0023", Value="NameSpace", Default="")]
		public string NameSpace0023 { get { return FindSetting<string>("NameSpace0023"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0024", Value="NameSpace", Default="")]
		public string NameSpace0024 { get { return FindSetting<string>("NameSpace0024"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0025", Value="NameSpace", Default="")]
		public string NameSpace0025 { get { return FindSetting<string>("NameSpace0025"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0026", Value="NameSpace", Default="")]
		public string NameSpace0026 { get { return FindSetting<string>("NameSpace0026"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0027", Value="NameSpace", Default="")]
		public string NameSpace0027 { get { return FindSetting<string>("NameSpace0027"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0028", Value="NameSpace", Default="")]
		public string NameSpace0028 { get { return FindSetting<string>("NameSpace0028"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0029", Value="NameSpace", Default="")]
		public string NameSpace0029 { get { return FindSetting<string>("NameSpace0029"); } }

		/// <summary>
		/// From here on each subkey is also read by a SeparateEventWatcher property, so subkey 0030
		/// yields a string through this property and a flag through SeparateEventWatcher0030.
		/// </summary>
		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0030", Value="NameSpace", Default="")]
		public string NameSpace0030 { get { return FindSetting<string>("NameSpace0030"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0031", Value="NameSpace", Default="")]
		public string NameSpace0031 { get { return FindSetting<string>("NameSpace0031"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0032", Value="NameSpace", Default="")]
		public string NameSpace0032 { get { return FindSetting<string>("NameSpace0032"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0033", Value="NameSpace", Default="")]
		public string NameSpace0033 { get { return FindSetting<string>("NameSpace0033"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0034", Value="NameSpace", Default="")]
		public string NameSpace0034 { get { return FindSetting<string>("NameSpace0034"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0035", Value="NameSpace", Default="")]
		public string NameSpace0035 { get { return FindSetting<string>("NameSpace0035"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0036", Value="NameSpace", Default="")]
		public string NameSpace0036 { get { return FindSetting<string>("NameSpace0036"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0037", Value="NameSpace", Default="")]
		public string NameSpace0037 { get { return FindSetting<string>("NameSpace0037"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0038", Value="NameSpace", Default="")]
		public string NameSpace0038 { get { return FindSetting<string>("NameSpace0038"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0039", Value="NameSpace", Default="")]
		public string NameSpace0039 { get { return FindSetting<string>("NameSpace0039"); } }

		/// <summary>
		/// Path and key digits must move together: changing only the Path here to 0041 would make
		/// this property and NameSpace0041 read the same stored value.
		/// </summary>
		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0040", Value="NameSpace", Default="")]
		public string NameSpace0040 { get { return FindSetting<string>("NameSpace0040"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0041", Value="NameSpace", Default="")]
		public string NameSpace0041 { get { return FindSetting<string>("NameSpace0041"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0042", Value="NameSpace", Default="")]
		public string NameSpace0042 { get { return FindSetting<string>("NameSpace0042"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0043", Value="NameSpace", Default="")]
		public string NameSpace0043 { get { return FindSetting<string>("NameSpace0043"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0044", Value="NameSpace", Default="")]
		public string NameSpace0044 { get { return FindSetting<string>("NameSpace0044"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0045", Value="NameSpace", Default="")]
		public string NameSpace0045 { get { return FindSetting<string>("NameSpace0045"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0046", Value="NameSpace", Default="")]
		public string NameSpace0046 { get { return FindSetting<string>("NameSpace0046"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0047", Value="NameSpace", Default="")]
		public string NameSpace0047 { get { return FindSetting<string>("NameSpace0047"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0048", Value="NameSpace", Default="")]
		public string NameSpace0048 { get { return FindSetting<string>("NameSpace0048"); } }

		/// <summary>
		/// Last NameSpace entry, completing fifty properties for subkeys 0000 to 0049 with no gaps.
		/// </summary>
		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0049", Value="NameSpace", Default="")]
		public string NameSpace0049 { get { return FindSetting<string>("NameSpace0049"); } }

		/// <summary>
		/// QueryCondition reuses subkey 0000 from NameSpace0000 but reads a different value name
		/// there, so the pair for one subkey comes from two separate lookups with two different
		/// keys.
		/// </summary>
		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0000", Value="QueryCondition", Default="")]
		public string QueryCondition0000 { get { return FindSetting<string>("QueryCondition0000"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0001", Value="QueryCondition", Default="")]
		public string QueryCondition0001 { get { return FindSetting<string>("QueryCondition0001"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0002", Value="QueryCondition", Default="")]
		public string QueryCondition0002 { get { return FindSetting<string>("QueryCondition0002"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0003", Value="QueryCondition", Default="")]
		public string QueryCondition0003 { get { return FindSetting<string>("QueryCondition0003"); } }

		/// <summary>
		/// As with NameSpace, the declared default is an empty string, and the result is returned
		/// unchanged from FindSetting&lt;string&gt;.
		/// </summary>
		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0004", Value="QueryCondition", Default="")]
		public string QueryCondition0004 { get { return FindSetting<string>("QueryCondition0004"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0005", Value="QueryCondition", Default="")]
		public string QueryCondition0005 { get { return FindSetting<string>("QueryCondition0005"); } }

		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0006", Value="QueryCondition", Default="")]
		public string QueryCondition0006 { get { return FindSetting<string>("QueryCondition0006"); } }

		/// <summary>
		/// Last QueryCondition entry; conditions exist only for subkeys 0000 to 0007, eight in all,
		/// so NameSpace entries from 0008 upward have no matching condition property.
		/// </summary>
		[PolicySetting(Phase=Phase.Read, Path=@"VdaDataCollection\Config\0007", Value="QueryCondition", Default="")]
		public string QueryCondition0007 { get { return FindSetting<string>("QueryCondition0007"); } }

	}
}
