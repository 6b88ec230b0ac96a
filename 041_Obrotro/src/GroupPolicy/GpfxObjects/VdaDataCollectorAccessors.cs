/*
 * Exposes the VDA data collector policy values as typed, read-only properties built on the
 * PolicySettingsBase lookup. One process-wide instance is created once through Initialize, which
 * can switch caching to preload before calling Init. Other instances target an explicit session,
 * by numeric id or by Guid key, or carry explicit locking and caching choices, and every public
 * constructor ends by calling Init. Each property has a PolicySetting attribute that names a
 * startup-phase key path, a value name and a default. Each getter calls FindSetting with the
 * property's own name. Numbered slots 0000 to 0049 each hold an operation type, and slots 0000 to
 * 0014 also hold a collection interval.
 */
using System;
using Obrotro.GroupPolicy.Accessors;

namespace Obrotro.GroupPolicy.GpfxObjects
{
    /// <summary>
    /// Supports accessing Group Policy Settings for the VDA data collector plugin.
    /// </summary>

    public partial class VdaDataCollectorAccessors : PolicySettingsBase
    {
        #region Singleton methods for one global session
        /// <summary>Global settings object.</summary>
        public static VdaDataCollectorAccessors Settings { get; private set; } // auto-assigned in Initialize()

        /// <summary>First-time initialization with no preload.</summary>
        public static void Initialize()
        {
            // Delegates with preload set to false, so Caching keeps whatever value the base class
            // gives it. Both overloads share the same once-only guard, so calling either one after
            // the other has succeeded throws.
            Initialize(false);
        }

        /// <summary>
        /// First-time initialization with optional preload.
        /// Executing this method more than once throws InvalidOperationException.
        /// </summary>
        public static void Initialize(bool preload)
        {
            // Settings only goes from null to non-null, and nothing here resets it. The first call
            // that reaches the assignment below therefore locks out every later call, whatever
            // preload value those calls pass.
            if (Settings != null)
            {
                throw new InvalidOperationException("VdaDataCollectorAccessors.Initialize called repeatedly");
            }
            // Uses the private parameterless constructor, which does not call Init. The caching
            // choice can then be applied before initialization happens, not after it.
            Settings = new VdaDataCollectorAccessors();
            if (preload)
            {
                // The value is assigned before Init runs, so it is already in place when Init
                // reads the instance state. Moving this after Init would leave initialization to
                // run with the default caching setting.
                Settings.Caching = CacheSetting.Preload;
            }
            // Init is the last step. If it throws, Settings has already been assigned, so any
            // retry through Initialize hits the guard above and gets InvalidOperationException
            // instead of running initialization again.
            Settings.Init();
        }
        #endregion
        #region Constructors assigning other sessions
        /// <summary>Creates PolicySetting object for the specified session, using defaults for locking and caching.</summary>
        public VdaDataCollectorAccessors(int sessionId)
        {
            // The session id is stored before Init so that initialization already sees the target
            // session. This constructor never touches the static Settings, so any number of
            // per-session instances can exist beside the global one.
            ExplicitSession = sessionId;
            Init();
        }

        /// <summary>Creates PolicySetting object for the specified session using its unique key, using defaults for locking and caching.</summary>
        public VdaDataCollectorAccessors(Guid sessionKey)
        {
            // Same pattern as the id constructor, but it identifies the session by its Guid key.
            // Only ExplicitSessionKey is assigned, so Locking and Caching keep their base
            // defaults.
            ExplicitSessionKey = sessionKey;
            Init();
        }

        /// <summary>Creates PolicySetting object, using explicit locking and caching values.</summary>
        public VdaDataCollectorAccessors(LockSetting locking, CacheSetting caching)
        {
            // Locking and Caching are both set before Init, in the same order as in Initialize.
            // Passing CacheSetting.Preload here gives a non-global instance the same caching value
            // that Initialize(true) gives the global one.
            Locking = locking;
            Caching = caching;
            // No session property is assigned on this path, so the instance uses whatever session
            // the base class picks when ExplicitSession and ExplicitSessionKey are left unset.
            Init();
        }
        #endregion
        #region Private

        /// <summary>Default constructor.</summary>
        private VdaDataCollectorAccessors()
        {
        }

        #endregion

        #region Properties corresponding to VDA policy settings

        /// <summary>
        /// The master toggle is the only setting under the VdcFeatureToggle subkey. Its attribute
        /// declares a bool default, but the getter reads the stored value as an int.
        /// </summary>
        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\VdcFeatureToggle", Value = "VdcPolicyEnable", Default = false)]
        public bool VdcPolicyEnable
        {
            get
            {
                // Any non-zero integer counts as enabled: a stored 1 gives true, 0 gives false,
                // and -1 also gives true. The comparison is the only conversion done by any getter
                // in this class.
                return FindSetting<int>("VdcPolicyEnable") != 0;
            }
        }

        /// <summary>
        /// The config version is kept under its own ConfigVersion subkey, apart from the numeric
        /// settings that sit directly under VdaDataCollection.
        /// </summary>
        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\ConfigVersion", Value = "ConfigVersion", Default = "")]
        public string ConfigVersion
        {
            get
            {
                // The string comes back exactly as FindSetting returns it. There is no trimming,
                // parsing or version comparison here.
                return FindSetting<string>("ConfigVersion");
            }
        }

        /// <summary>
        /// This and the next three settings share the same path and differ only by value name, so
        /// each one is addressed by its Value string within one key.
        /// </summary>
        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection", Value = "ConfigDataSize", Default = 0)]
        public int ConfigDataSize
        {
            get
            {
                // Like the other integer getters, this one passes the raw value through with no
                // range check, so zero or negative stored values reach callers unchanged.
                return FindSetting<int>("ConfigDataSize");
            }
        }

        /// <summary>
        /// Declared default is 5. The attribute carries the only bound shown here, and nothing in
        /// the getter limits the result.
        /// </summary>
        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection", Value = "MaxThreads", Default = 5)]
        public int MaxThreads
        {
            get
            {
                // A stored 0 or a negative number is returned as is, so any check that the thread
                // count is at least 1 has to happen in the caller.
                return FindSetting<int>("MaxThreads");
            }
        }

        /// <summary>
        /// Declared default is 1. That batch size is the smallest positive value, which is the only
        /// one of these defaults that differs from the others.
        /// </summary>
        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection", Value = "StaticDataBatchSize", Default = 1)]
        public int StaticDataBatchSize
        {
            get
            {
                // Returns the stored integer unchanged, so a policy value of 0 is not replaced by
                // the declared default of 1.
                return FindSetting<int>("StaticDataBatchSize");
            }
        }

        /// <summary>
        /// Declared default is 5. The name gives kilobytes as the unit, but this class does no
        /// conversion to bytes.
        /// </summary>
        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection", Value = "PayloadChunkSizeKB", Default = 5)]
        public int PayloadChunkSizeKB
        {
            get
            {
                // Whatever unit conversion the name implies is left to the caller. Here the value
                // is only fetched as an int.
                return FindSetting<int>("PayloadChunkSizeKB");
            }
        }

        /// <summary>
        /// First of 50 operation-type slots, numbered 0000 to 0049. Each slot has its own
        /// four-digit subkey under Config, and every slot reads the same value name, OperationType,
        /// with Timer as the default.
        /// </summary>
        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0000", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0000
        {
            get
            {
                // The lookup key is the property name, not the attribute's Value. All 50 slots
                // share the Value OperationType, so the property name is the only string here that
                // tells one slot from another.
                return FindSetting<EnumOperationType>("OperationType0000");
            }
        }

        /// <summary>
        /// Slot 0001 follows the same layout as 0000. Only the final path segment and the number in
        /// the property name change from one slot to the next.
        /// </summary>
        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0001", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0001
        {
            get
            {
                // The number in the lookup key matches the number in the path. Adding a slot needs
                // the attribute path, the property name and this string to carry the same
                // four-digit number.
                return FindSetting<EnumOperationType>("OperationType0001");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0002", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0002
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0002");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0003", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0003
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0003");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0004", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0004
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0004");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0005", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0005
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0005");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0006", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0006
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0006");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0007", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0007
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0007");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0008", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0008
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0008");
            }
        }

        /// <summary>
        /// Slot 0009. The next slot rolls over to 0010, and the four-digit zero padding in both the
        /// path and the name keeps the same width across that change.
        /// </summary>
        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0009", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0009
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0009");
            }
        }

        /// <summary>
        /// Slot 0010. Because of the zero padding, the number is written as 0010 in the path and in
        /// the property name, not as 10.
        /// </summary>
        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0010", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0010
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0010");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0011", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0011
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0011");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0012", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0012
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0012");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0013", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0013
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0013");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0014", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0014
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0014");
            }
        }

        /// <summary>
        /// Slot 0015 is the first operation-type slot with no CollectionInterval property of the
        /// same number in this class. Slots 0000 to 0014 have both.
        /// </summary>
        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0015", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0015
        {
            get
            {
                // For slots from here up to 0049, only the operation type can be read through this
                // class. No matching interval getter is defined here for them.
                return FindSetting<EnumOperationType>("OperationType0015");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0016", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0016
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0016");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0017", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0017
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0017");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0018", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0018
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0018");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0019", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0019
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0019");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0020", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0020
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0020");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0021", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0021
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0021");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0022", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0022
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0022");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0023", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0023
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0023");
            }
        }

        /// <summary>
        /// Slot 0024 sits at the midpoint of the 50-slot run and is laid out exactly like its
        /// neighbours.
        /// </summary>
        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0024", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0024
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0024");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0025", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0025
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0025");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0026", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0026
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0026");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0027", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0027
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0027");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0028", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0028
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0028");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0029", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0029
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0029");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0030", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0030
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0030");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0031", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0031
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0031");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0032", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0032
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0032");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0033", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0033
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0033");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0034", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0034
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0034");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0035", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0035
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0035");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0036", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0036
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0036");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0037", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0037
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0037");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0038", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0038
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0038");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0039", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0039
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0039");
            }
        }

        /// <summary>
        /// Slot 0040 keeps the same attribute shape. The default stays EnumOperationType.Timer for
        /// every slot in the run.
        /// </summary>
        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0040", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0040
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0040");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0041", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0041
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0041");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0042", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0042
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0042");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0043", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0043
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0043");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0044", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0044
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0044");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0045", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0045
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0045");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0046", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0046
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0046");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0047", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0047
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0047");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0048", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0048
        {
            get
            {
                return FindSetting<EnumOperationType>("OperationType0048");
            }
        }

        /// <summary>
        /// Slot 0049 is the highest numbered operation type, so valid slot numbers here run from
        /// 0000 to 0049 inclusive, 50 slots in all.
        /// </summary>
        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0049", Value = "OperationType", Default = EnumOperationType.Timer)]
        public EnumOperationType OperationType0049
        {
            get
            {
                // Reading any slot number above 0049 would need a new property. No getter in this
                // class takes the slot number as a parameter.
                return FindSetting<EnumOperationType>("OperationType0049");
            }
        }

        /// <summary>
        /// First of 15 collection-interval slots, numbered 0000 to 0014, each with a default of 30.
        /// Each one shares its Path with the OperationType slot of the same number and is told
        /// apart from it only by the value name CollectionInterval.
        /// </summary>
        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0000", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0000
        {
            get
            {
                // The lookup key again is the property name. CollectionInterval0000 and
                // OperationType0000 use different keys, even though both read from the Config\0000
                // path.
                return FindSetting<int>("CollectionInterval0000");
            }
        }

        /// <summary>
        /// Slot 0001 pairs with OperationType0001 through the shared Config\0001 path.
        /// </summary>
        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0001", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0001
        {
            get
            {
                // Returns the stored integer as is. The default of 30 comes from the attribute,
                // and the getter does no unit conversion and no range check.
                return FindSetting<int>("CollectionInterval0001");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0002", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0002
        {
            get
            {
                return FindSetting<int>("CollectionInterval0002");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0003", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0003
        {
            get
            {
                return FindSetting<int>("CollectionInterval0003");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0004", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0004
        {
            get
            {
                return FindSetting<int>("CollectionInterval0004");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0005", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0005
        {
            get
            {
                return FindSetting<int>("CollectionInterval0005");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0006", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0006
        {
            get
            {
                return FindSetting<int>("CollectionInterval0006");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0007", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0007
        {
            get
            {
                return FindSetting<int>("CollectionInterval0007");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0008", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0008
        {
            get
            {
                return FindSetting<int>("CollectionInterval0008");
            }
        }

        /// <summary>
        /// Slot 0009. As with the operation types, the next slot moves to the two-digit 0010 form,
        /// with zero padding keeping four digits.
        /// </summary>
        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0009", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0009
        {
            get
            {
                return FindSetting<int>("CollectionInterval0009");
            }
        }

        /// <summary>
        /// Slot 0010 pairs with OperationType0010 under Config\0010.
        /// </summary>
        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0010", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0010
        {
            get
            {
                return FindSetting<int>("CollectionInterval0010");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0011", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0011
        {
            get
            {
                return FindSetting<int>("CollectionInterval0011");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0012", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0012
        {
            get
            {
                return FindSetting<int>("CollectionInterval0012");
            }
        }

        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0013", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0013
        {
            get
            {
                return FindSetting<int>("CollectionInterval0013");
            }
        }

        /// <summary>
        /// Slot 0014 is the last collection-interval slot. It is the highest number for which both
        /// an operation type and an interval can be read through this class.
        /// </summary>
        [PolicySetting(Phase = Phase.Startup, Path = @"VdaDataCollection\Config\0014", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0014
        {
            get
            {
                // A stored zero or negative interval is passed through unchanged. Any lower bound
                // on the interval has to be enforced by the code that schedules collection from
                // this value.
                return FindSetting<int>("CollectionInterval0014");
            }
        }
        #endregion
    }
}
