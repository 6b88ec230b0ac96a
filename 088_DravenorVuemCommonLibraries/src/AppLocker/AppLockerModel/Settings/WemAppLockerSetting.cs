using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings
{
    /// <summary>
    /// An wem-applocker setting
    /// </summary>
    [DataContract]
    public sealed class WemAppLockerSetting : ICloneable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WemAppLockerSetting"/> class.
        /// </summary>
        public WemAppLockerSetting() { }

        /// <summary>
        /// Gets or sets the id setting.
        /// </summary>
        /// <value>
        /// The id setting.
        /// </value>
        [DataMember]
        public long IdSetting { get; set; }

        /// <summary>
        /// Gets or sets the id site.
        /// </summary>
        /// <value>
        /// The id site.
        /// </value>
        [DataMember]
        public long IdSite { get; set; }
        /// <summary>
        /// Gets or sets the setting.
        /// </summary>
        /// <value>
        /// The setting.
        /// </value>
        [DataMember]
        public string Setting { get; set; }
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        [DataMember]
        public string Value { get; set; }
        /// <summary>
        /// Gets or sets the revision identifier.
        /// </summary>
        /// <value>
        /// The revision identifier.
        /// </value>
        [DataMember]
        public long RevisionId { get; set; }
        /// <summary>
        /// Gets or sets the reserved01.
        /// </summary>
        /// <value>
        /// The reserved01.
        /// </value>
        [DataMember]
        public string Reserved01 { get; set; }

        /// <summary>
        /// MemberwiseClone copies every property; all of them are values or strings, so editing the
        /// clone never changes the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }


    }
}
