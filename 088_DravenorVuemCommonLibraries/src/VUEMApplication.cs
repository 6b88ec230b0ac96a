using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// State, AppType and ActionType are plain integers. Their meaning is set by whatever code
    /// consumes them, not by this record.
    /// </summary>
    [Serializable]
    [DataContractAttribute]
    public struct VUEMApplication : ICloneable
    {
        [DataMember]
        public Int32 State { get; set; }

        [DataMember]
        public Int32 AppType { get; set; }

        [DataMember]
        public Int32 ActionType { get; set; }

        [DataMember]
        public long IdApplication { get; set; }

        private string _type;

        /// <summary>
        /// Kind of the entry ("application" for the ones action groups may assign); empty when unset.
        /// </summary>
        [DataMember]
        public string Type { get { return _type ?? string.Empty; } set { _type = value; } }

        // Names other parts use for these values.
        public long Id => IdApplication;

        /// <summary>
        /// Site Identifier
        /// </summary>
        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public long IconIndex { get; set; }

        /// <summary>
        /// Revision Identifier
        /// </summary>
        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string StartMenuTarget { get; set; }

        [DataMember]
        public string TargetPath { get; set; }

        [DataMember]
        public string Parameters { get; set; }

        [DataMember]
        public string WorkingDirectory { get; set; }

        [DataMember]
        public string WindowStyle { get; set; }

        [DataMember]
        public string IconLocation { get; set; }

        [DataMember]
        public string Hotkey { get; set; }

        /// <summary>
        /// Travels as a string like every other member. Its size adds directly to the serialized
        /// message.
        /// </summary>
        [DataMember]
        public string IconStream { get; set; }

        /// <summary>
        /// Reserved for Future Use.
        /// </summary>
        [DataMember]
        public string Reserved01 { get; set; }

        /// <summary>
        /// Values of AppType that have no shortcut to pin (store apps and URLs).
        /// </summary>
        public enum AppTypeEnum
        {
            MetroApp = 1,
            Url = 4
        }

        #region ICloneable Members

        /// <summary>
        /// Returns a boxed shallow copy. Because every member is a value type or a string, the copy
        /// is independent.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion
    }
}
