/*
 * Defines serializable value-type records for items assigned to users: applications, environment
 * variables, external tasks, file associations, file-system and INI operations, network and
 * virtual drives, ports, printers, registry values and DSNs. It also defines unassigned DSN and
 * virtual-drive records and one record that can no longer be used. Apart from two computed
 * IdUiAction properties, every property is an auto-property marked [DataMember], so
 * DataContractSerializer writes exactly those, while [Serializable] lets field-based formatters
 * handle the backing fields. Each struct implements ICloneable through MemberwiseClone, and none
 * contains logic or validation.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// Being a struct, an instance is copied on every assignment and on every read from a
    /// List&lt;T&gt; indexer, so list[i].State = 1 will not compile; read the element, change the
    /// copy, and write it back. A default instance has every number 0 and every string null.
    /// </summary>
    [Serializable, 
        DataContract]
    public struct VUEMUserAssignedApplication : ICloneable
    {
        /// <summary>
        /// State and ActionType are plain ints in every struct here; nothing in this file gives
        /// their values meaning or checks their range.
        /// </summary>
        [DataMember] public int State { get; set; }
        [DataMember] public int AppType { get; set; }
        [DataMember] public int ActionType { get; set; }
        /// <summary>
        /// Held as int rather than bool, like the other is* members; nothing in this struct limits
        /// them to 0 and 1.
        /// </summary>
        [DataMember] public int isAutoStart { get; set; }
        [DataMember] public int isDesktop { get; set; }
        [DataMember] public int isQuickLaunch { get; set; }
        [DataMember] public int isStartMenu { get; set; }
        [DataMember] public int isPinToTaskBar { get; set; }
        [DataMember] public int isPinToStartMenu { get; set; }
        /// <summary>
        /// Without an Order on [DataMember], DataContractSerializer writes members alphabetically,
        /// so moving these declarations changes nothing on the wire, but renaming one changes its
        /// element name and no longer matches data written earlier.
        /// </summary>
        [DataMember] public long IdApplication { get; set; }
        [DataMember] public long IdSite { get; set; }
        [DataMember] public long IconIndex { get; set; }
        [DataMember] public long IdFilterRule { get; set; }
        [DataMember] public long RevisionId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public string StartMenuTarget { get; set; }
        [DataMember] public string TargetPath { get; set; }
        [DataMember] public string Parameters { get; set; }
        [DataMember] public string WorkingDirectory { get; set; }
        [DataMember] public string WindowStyle { get; set; }
        [DataMember] public string IconLocation { get; set; }
        [DataMember] public string Hotkey { get; set; }
        [DataMember] public string IconStream { get; set; }
        /// <summary>
        /// Reserved01 is a [DataMember] like the rest, so whatever a caller puts here is written
        /// and read with the record.
        /// </summary>
        [DataMember] public string Reserved01 { get; set; }

        /// <summary>
        /// MemberwiseClone boxes this value and returns a boxed copy, so callers must cast back, as
        /// (VUEMUserAssignedApplication)a.Clone(); plain assignment already yields the same copy.
        /// Every member is an int, long or string, and strings are immutable, so the copy and the
        /// source cannot change each other.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    [Serializable, DataContract]
    public struct VUEMUserAssignedEnvVariable : ICloneable
    {
        [DataMember] public int State { get; set; }
        [DataMember] public int ActionType { get; set; }
        [DataMember] public long IdEnvVariable { get; set; }
        [DataMember] public long IdSite { get; set; }
        /// <summary>
        /// IdFilterRule appears in every struct with Assigned in its name and in none of the three
        /// without it.
        /// </summary>
        [DataMember] public long IdFilterRule { get; set; }
        [DataMember] public long RevisionId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string VariableName { get; set; }
        [DataMember] public string VariableValue { get; set; }
        [DataMember] public string VariableType { get; set; }
        [DataMember] public string Reserved01 { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }


    [Serializable, DataContract]
    public struct VUEMUserAssignedExtTask : ICloneable
    {
        [DataMember] public int State { get; set; }
        [DataMember] public int ActionType { get; set; }
        [DataMember] public int RunHidden { get; set; }
        /// <summary>
        /// The data-contract element name is taken from the property name as spelled, case
        /// included, so changing the casing of WaitforFinish changes what is written and what
        /// earlier data will match.
        /// </summary>
        [DataMember] public int WaitforFinish { get; set; }
        [DataMember] public int TimeOut { get; set; }
        [DataMember] public int ExecOrder { get; set; }
        [DataMember] public int RunOnce { get; set; }
        [DataMember] public long IdExtTask { get; set; }
        [DataMember] public long IdSite { get; set; }
        [DataMember] public long IdFilterRule { get; set; }
        [DataMember] public long RevisionId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string TargetPath { get; set; }
        [DataMember] public string TargetArgs { get; set; }
        [DataMember] public string Reserved01 { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    [Serializable, DataContract]
    public struct VUEMUserAssignedFileAssoc : ICloneable
    {
        [DataMember] public int State { get; set; }
        [DataMember] public int ActionType { get; set; }
        [DataMember] public int isDefault { get; set; }
        /// <summary>
        /// TargetOverWrite has a capital W here but is TargetOverwrite in
        /// VUEMUserAssignedFileSystemOp; the two serialize under different element names, so code
        /// copying one into the other must map them by hand.
        /// </summary>
        [DataMember] public int TargetOverWrite { get; set; }
        [DataMember] public int RunOnce { get; set; }
        [DataMember] public long IdFileAssoc { get; set; }
        [DataMember] public long IdSite { get; set; }
        [DataMember] public long IdFilterRule { get; set; }
        [DataMember] public long RevisionId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string FileExt { get; set; }
        [DataMember] public string ProgId { get; set; }
        [DataMember] public string Action { get; set; }
        [DataMember] public string TargetPath { get; set; }
        [DataMember] public string TargetCommand { get; set; }
        [DataMember] public string Reserved01 { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    [Serializable, DataContract]
    public struct VUEMUserAssignedFileSystemOp : ICloneable
    {
        [DataMember] public int State { get; set; }
        [DataMember] public int ActionType { get; set; }
        [DataMember] public int TargetOverwrite { get; set; }
        [DataMember] public int RunOnce { get; set; }
        [DataMember] public long IdFileSystemOp { get; set; }
        [DataMember] public long IdSite { get; set; }
        [DataMember] public long IdFilterRule { get; set; }
        [DataMember] public long RevisionId { get; set; }
        [DataMember] public string SourcePath { get; set; }
        [DataMember] public string TargetPath { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string Reserved01 { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    [Serializable, DataContract]
    public struct VUEMUserAssignedIniFileOp : ICloneable
    {
        [DataMember] public int State { get; set; }
        [DataMember] public int ActionType { get; set; }
        [DataMember] public int RunOnce { get; set; }
        [DataMember] public long IdIniFileOp { get; set; }
        [DataMember] public long IdSite { get; set; }
        [DataMember] public long IdFilterRule { get; set; }
        [DataMember] public long RevisionId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string TargetPath { get; set; }
        [DataMember] public string TargetSectionName { get; set; }
        [DataMember] public string TargetValueName { get; set; }
        [DataMember] public string TargetValue { get; set; }
        [DataMember] public string Reserved01 { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    [Serializable, 
     DataContract]
    public struct VUEMUserAssignedNetDrive : ICloneable
    {
        [DataMember] public int State { get; set; }
        [DataMember] public int ActionType { get; set; }
        /// <summary>
        /// UseExtCredentials is an int, and the struct does not tie ExtLogin or ExtPassword to it,
        /// so they may be set or null whatever its value.
        /// </summary>
        [DataMember] public int UseExtCredentials { get; set; }
        [DataMember] public long IdNetDrive { get; set; }
        [DataMember] public long IdSite { get; set; }
        [DataMember] public long IdFilterRule { get; set; }
        [DataMember] public long RevisionId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public string TargetPath { get; set; }
        [DataMember] public string ExtLogin { get; set; }
        [DataMember] public string ExtPassword { get; set; }
        [DataMember] public string DriveLetter { get; set; }
        [DataMember] public string Reserved01 { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    [Serializable, DataContract]
    public struct VUEMUserAssignedPort : ICloneable
    {
        [DataMember] public int State { get; set; }
        [DataMember] public int ActionType { get; set; }
        [DataMember] public long IdPort { get; set; }
        [DataMember] public long IdSite { get; set; }
        [DataMember] public long IdFilterRule { get; set; }
        [DataMember] public long RevisionId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string PortName { get; set; }
        [DataMember] public string TargetPath { get; set; }
        [DataMember] public string Reserved01 { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// IdPrinter and IdSite are declared first here, unlike in the other structs; with
    /// DataContractSerializer's alphabetical default this has no effect on the serialized order.
    /// </summary>
    [Serializable, DataContract]
    public struct VUEMUserAssignedPrinter : ICloneable
    {
        [DataMember] public long IdPrinter { get; set; }
        [DataMember] public long IdSite { get; set; }
        [DataMember] public int State { get; set; }
        [DataMember] public int ActionType { get; set; }
        [DataMember] public int UseExtCredentials { get; set; }
        [DataMember] public int isDefault { get; set; }
        [DataMember] public long IdFilterRule { get; set; }
        [DataMember] public long RevisionId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public string TargetPath { get; set; }
        [DataMember] public string ExtLogin { get; set; }
        [DataMember] public string ExtPassword { get; set; }
        [DataMember] public string Reserved01 { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    [Serializable, 
        DataContract]
    public struct VUEMUserAssignedRegValue : ICloneable
    {
        /// <summary>
        /// RunOnce is declared before State here; as with the printer record, declaration order
        /// does not show in data-contract output.
        /// </summary>
        [DataMember] public int RunOnce { get; set; }
        [DataMember] public int State { get; set; }
        [DataMember] public int ActionType { get; set; }
        [DataMember] public long IdRegValue { get; set; }
        [DataMember] public long IdSite { get; set; }
        [DataMember] public long IdFilterRule { get; set; }
        [DataMember] public long RevisionId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string TargetRoot { get; set; }
        [DataMember] public string TargetName { get; set; }
        [DataMember] public string TargetPath { get; set; }
        [DataMember] public string TargetType { get; set; }
        [DataMember] public string TargetValue { get; set; }
        [DataMember] public string Reserved01 { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// Holds every member of VUEMUserDSN plus IdFilterRule and the computed IdUiAction. IdUiAction
    /// has no [DataMember] and no backing field, so neither serializer writes it; it is recomputed
    /// from IdUserDSN on each read, including after deserialization. The data contract name
    /// defaults to the type name, so XML written for VUEMUserDSN does not deserialize as this type
    /// without a name mapping.
    /// </summary>
    [Serializable, DataContract]
    public struct VUEMUserAssignedUserDSN : ICloneable
    {
        [DataMember] public int State { get; set; }
        [DataMember] public int ActionType { get; set; }
        [DataMember] public int UseExtCredentials { get; set; }
        [DataMember] public int RunOnce { get; set; }
        [DataMember] public long IdUserDSN { get; set; }
        [DataMember] public long IdSite { get; set; }
        [DataMember] public long IdFilterRule { get; set; }
        [DataMember] public long RevisionId { get; set; }
        [DataMember] public string Name { get; set; }
        // Names other parts use for these values.
        public long IdUiAction => IdUserDSN;
        [DataMember] public string Description { get; set; }
        [DataMember] public string TargetName { get; set; }
        [DataMember] public string TargetDriverName { get; set; }
        [DataMember] public string TargetServerName { get; set; }
        [DataMember] public string TargetDatabaseName { get; set; }
        [DataMember] public string ExtLogin { get; set; }
        [DataMember] public string ExtPassword { get; set; }
        [DataMember] public string Reserved01 { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// As in the DSN record, IdUiAction only returns IdVirtualDrive and is never serialized; this
    /// struct adds IdFilterRule and DriveLetter to the members of VUEMVirtualDrive.
    /// </summary>
    [Serializable, DataContract]
    public struct VUEMUserAssignedVirtualDrive : ICloneable
    {
        [DataMember] public int State { get; set; }
        [DataMember] public int ActionType { get; set; }

        [DataMember] public long IdVirtualDrive { get; set; }
        [DataMember] public long IdSite { get; set; }
        // Names other parts use for these values.
        public long IdUiAction => IdVirtualDrive;
        [DataMember] public long IdFilterRule { get; set; }
        [DataMember] public long RevisionId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string TargetPath { get; set; }
        [DataMember] public string DriveLetter { get; set; }
        [DataMember] public string Reserved01 { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// Unassigned form of the DSN record. A VUEMUserAssignedUserDSN filled only from these members
    /// keeps IdFilterRule at its default of 0.
    /// </summary>
    [Serializable, 
        DataContract]
    public struct VUEMUserDSN : ICloneable
    {
        [DataMember] public int UseExtCredentials { get; set; }
        [DataMember] public int RunOnce { get; set; }
        [DataMember] public int State { get; set; }
        [DataMember] public int ActionType { get; set; }
        [DataMember] public long IdUserDSN { get; set; }
        [DataMember] public long IdSite { get; set; }
        [DataMember] public long RevisionId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string TargetName { get; set; }
        [DataMember] public string TargetDriverName { get; set; }
        [DataMember] public string TargetServerName { get; set; }
        [DataMember] public string TargetDatabaseName { get; set; }
        [DataMember] public string ExtLogin { get; set; }
        [DataMember] public string ExtPassword { get; set; }
        [DataMember] public string Reserved01 { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// Obsolete with its error flag set to true, so any code outside this declaration that names
    /// the type fails to compile instead of getting a warning.
    /// </summary>
    [Serializable, 
        DataContract]
    [Obsolete("== Drop for wem-113 == ", true)]
    public struct VUEMUserInformations : ICloneable
    {

        [DataMember] public long IdUserInfo { get; set; }
        [DataMember] public long IdSite { get; set; }
        [DataMember] public long RevisionId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string LastConnection { get; set; }
        [DataMember] public string LastDeviceName { get; set; }
        [DataMember] public string LastAgentType { get; set; }
        [DataMember] public string ExtraInfos01 { get; set; }
        [DataMember] public string Reserved01 { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// Each [DataMember] sits on its own line here; attribute placement has no effect on
    /// serialization, so the contract matches the one-line style used elsewhere.
    /// </summary>
    [Serializable, DataContract]
    public struct VUEMVirtualDrive : ICloneable
    {
        [DataMember]
        public int State { get; set; }
        [DataMember]
        public int ActionType { get; set; }
        [DataMember]
        public long IdVirtualDrive { get; set; }
        [DataMember]
        public long IdSite { get; set; }
        [DataMember]
        public long RevisionId { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public string TargetPath { get; set; }
        [DataMember]
        public string Reserved01 { get; set; }

        /// <summary>
        /// As elsewhere, the boxed copy returned here must be unboxed with a cast to
        /// VUEMVirtualDrive.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
