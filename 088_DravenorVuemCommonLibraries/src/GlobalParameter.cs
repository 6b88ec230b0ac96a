/*
 * Serializable setting name and value pair, identified by IdItem and tracked by RevisionId, plus
 * two constant setting names.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public class GlobalParameter : ICloneable
    {
        /// <summary>Setting names of global parameters that the agent host reads.</summary>
        public const string DEFAULT_HOST_SETTING_KIOSK__AUTOLOGON_ENCRYPTED_PASSWORD = "KioskAutologonEncryptedPassword";
        public const string UPM_CONFIGURATION_CHECK_PARAM_NAME = "UpmConfigurationCheck";

        #region Properites
        [DataMember]
        public long IdItem { get; set; }

        [DataMember]
        public string Setting { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public string Reserved01 { get; set; }
        #endregion
        /// <summary>
        /// MemberwiseClone gives a shallow copy; every member is a long or an immutable string, so
        /// the copy is independent.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
