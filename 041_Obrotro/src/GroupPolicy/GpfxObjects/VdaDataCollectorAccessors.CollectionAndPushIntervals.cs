namespace Obrotro.GroupPolicy.GpfxObjects
{
    using System.Diagnostics.CodeAnalysis;

    using Obrotro.GroupPolicy.Accessors;

    /// <summary>
    /// Accessors for VdaDataCollection settings.
    /// </summary>
    public partial class VdaDataCollectorAccessors : PolicySettingsBase
    {
        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0015", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0015 => FindSetting<int>("CollectionInterval0015");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0016", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0016 => FindSetting<int>("CollectionInterval0016");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0017", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0017 => FindSetting<int>("CollectionInterval0017");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0018", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0018 => FindSetting<int>("CollectionInterval0018");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0019", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0019 => FindSetting<int>("CollectionInterval0019");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0020", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0020 => FindSetting<int>("CollectionInterval0020");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0021", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0021 => FindSetting<int>("CollectionInterval0021");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0022", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0022 => FindSetting<int>("CollectionInterval0022");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0023", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0023 => FindSetting<int>("CollectionInterval0023");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0024", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0024 => FindSetting<int>("CollectionInterval0024");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0025", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0025 => FindSetting<int>("CollectionInterval0025");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0026", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0026 => FindSetting<int>("CollectionInterval0026");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0027", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0027 => FindSetting<int>("CollectionInterval0027");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0028", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0028 => FindSetting<int>("CollectionInterval0028");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0029", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0029 => FindSetting<int>("CollectionInterval0029");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0030", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0030 => FindSetting<int>("CollectionInterval0030");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0031", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0031 => FindSetting<int>("CollectionInterval0031");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0032", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0032 => FindSetting<int>("CollectionInterval0032");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0033", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0033 => FindSetting<int>("CollectionInterval0033");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0034", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0034 => FindSetting<int>("CollectionInterval0034");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0035", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0035 => FindSetting<int>("CollectionInterval0035");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0036", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0036 => FindSetting<int>("CollectionInterval0036");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0037", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0037 => FindSetting<int>("CollectionInterval0037");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0038", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0038 => FindSetting<int>("CollectionInterval0038");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0039", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0039 => FindSetting<int>("CollectionInterval0039");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0040", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0040 => FindSetting<int>("CollectionInterval0040");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0041", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0041 => FindSetting<int>("CollectionInterval0041");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0042", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0042 => FindSetting<int>("CollectionInterval0042");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0043", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0043 => FindSetting<int>("CollectionInterval0043");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0044", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0044 => FindSetting<int>("CollectionInterval0044");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0045", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0045 => FindSetting<int>("CollectionInterval0045");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0046", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0046 => FindSetting<int>("CollectionInterval0046");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0047", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0047 => FindSetting<int>("CollectionInterval0047");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0048", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0048 => FindSetting<int>("CollectionInterval0048");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0049", Value = "CollectionInterval", Default = 30)]
        public int CollectionInterval0049 => FindSetting<int>("CollectionInterval0049");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0000", Value = "PushInterval", Default = 300)]
        public int PushInterval0000 => FindSetting<int>("PushInterval0000");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0001", Value = "PushInterval", Default = 300)]
        public int PushInterval0001 => FindSetting<int>("PushInterval0001");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0002", Value = "PushInterval", Default = 300)]
        public int PushInterval0002 => FindSetting<int>("PushInterval0002");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0003", Value = "PushInterval", Default = 300)]
        public int PushInterval0003 => FindSetting<int>("PushInterval0003");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0004", Value = "PushInterval", Default = 300)]
        public int PushInterval0004 => FindSetting<int>("PushInterval0004");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0005", Value = "PushInterval", Default = 300)]
        public int PushInterval0005 => FindSetting<int>("PushInterval0005");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0006", Value = "PushInterval", Default = 300)]
        public int PushInterval0006 => FindSetting<int>("PushInterval0006");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0007", Value = "PushInterval", Default = 300)]
        public int PushInterval0007 => FindSetting<int>("PushInterval0007");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0008", Value = "PushInterval", Default = 300)]
        public int PushInterval0008 => FindSetting<int>("PushInterval0008");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0009", Value = "PushInterval", Default = 300)]
        public int PushInterval0009 => FindSetting<int>("PushInterval0009");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0010", Value = "PushInterval", Default = 300)]
        public int PushInterval0010 => FindSetting<int>("PushInterval0010");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0011", Value = "PushInterval", Default = 300)]
        public int PushInterval0011 => FindSetting<int>("PushInterval0011");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0012", Value = "PushInterval", Default = 300)]
        public int PushInterval0012 => FindSetting<int>("PushInterval0012");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0013", Value = "PushInterval", Default = 300)]
        public int PushInterval0013 => FindSetting<int>("PushInterval0013");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0014", Value = "PushInterval", Default = 300)]
        public int PushInterval0014 => FindSetting<int>("PushInterval0014");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0015", Value = "PushInterval", Default = 300)]
        public int PushInterval0015 => FindSetting<int>("PushInterval0015");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0016", Value = "PushInterval", Default = 300)]
        public int PushInterval0016 => FindSetting<int>("PushInterval0016");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0017", Value = "PushInterval", Default = 300)]
        public int PushInterval0017 => FindSetting<int>("PushInterval0017");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0018", Value = "PushInterval", Default = 300)]
        public int PushInterval0018 => FindSetting<int>("PushInterval0018");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0019", Value = "PushInterval", Default = 300)]
        public int PushInterval0019 => FindSetting<int>("PushInterval0019");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0020", Value = "PushInterval", Default = 300)]
        public int PushInterval0020 => FindSetting<int>("PushInterval0020");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0021", Value = "PushInterval", Default = 300)]
        public int PushInterval0021 => FindSetting<int>("PushInterval0021");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0022", Value = "PushInterval", Default = 300)]
        public int PushInterval0022 => FindSetting<int>("PushInterval0022");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0023", Value = "PushInterval", Default = 300)]
        public int PushInterval0023 => FindSetting<int>("PushInterval0023");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0024", Value = "PushInterval", Default = 300)]
        public int PushInterval0024 => FindSetting<int>("PushInterval0024");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0025", Value = "PushInterval", Default = 300)]
        public int PushInterval0025 => FindSetting<int>("PushInterval0025");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0026", Value = "PushInterval", Default = 300)]
        public int PushInterval0026 => FindSetting<int>("PushInterval0026");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0027", Value = "PushInterval", Default = 300)]
        public int PushInterval0027 => FindSetting<int>("PushInterval0027");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0028", Value = "PushInterval", Default = 300)]
        public int PushInterval0028 => FindSetting<int>("PushInterval0028");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0029", Value = "PushInterval", Default = 300)]
        public int PushInterval0029 => FindSetting<int>("PushInterval0029");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0030", Value = "PushInterval", Default = 300)]
        public int PushInterval0030 => FindSetting<int>("PushInterval0030");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0031", Value = "PushInterval", Default = 300)]
        public int PushInterval0031 => FindSetting<int>("PushInterval0031");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0032", Value = "PushInterval", Default = 300)]
        public int PushInterval0032 => FindSetting<int>("PushInterval0032");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0033", Value = "PushInterval", Default = 300)]
        public int PushInterval0033 => FindSetting<int>("PushInterval0033");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0034", Value = "PushInterval", Default = 300)]
        public int PushInterval0034 => FindSetting<int>("PushInterval0034");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0035", Value = "PushInterval", Default = 300)]
        public int PushInterval0035 => FindSetting<int>("PushInterval0035");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0036", Value = "PushInterval", Default = 300)]
        public int PushInterval0036 => FindSetting<int>("PushInterval0036");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0037", Value = "PushInterval", Default = 300)]
        public int PushInterval0037 => FindSetting<int>("PushInterval0037");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0038", Value = "PushInterval", Default = 300)]
        public int PushInterval0038 => FindSetting<int>("PushInterval0038");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0039", Value = "PushInterval", Default = 300)]
        public int PushInterval0039 => FindSetting<int>("PushInterval0039");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0040", Value = "PushInterval", Default = 300)]
        public int PushInterval0040 => FindSetting<int>("PushInterval0040");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0041", Value = "PushInterval", Default = 300)]
        public int PushInterval0041 => FindSetting<int>("PushInterval0041");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0042", Value = "PushInterval", Default = 300)]
        public int PushInterval0042 => FindSetting<int>("PushInterval0042");

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Code is auto-generated")]
        [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.PerVda, Path = @"VdaDataCollection\Config\0043", Value = "PushInterval", Default = 300)]
        public int PushInterval0043 => FindSetting<int>("PushInterval0043");
    }
}
