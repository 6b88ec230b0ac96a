/*
 * Holds optimizer template content keyed by IdContent together with its hash, and a second struct
 * with only IdContent and TemplateHash, so a hash can travel without the content string.
 */
using System;
using System.Runtime.Serialization;
using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContractAttribute]
    public struct VUEMObrotroOptimizerTemplate : ICloneable
    {
        [DataMember]
        public long IdContent { get; set; }

        /// <summary>
        /// TemplateHash is stored as given. Nothing here computes it from TemplateContent or checks
        /// that the two match.
        /// </summary>
        [DataMember]
        public string TemplateHash { get; set; }

        [DataMember]
        public string TemplateContent { get; set; }

        #region ICloneable Members

        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion
    }

    [Serializable]
    [DataContractAttribute]
    public struct VUEMObrotroOptimizerTemplateHash : ICloneable
    {
        [DataMember]
        public long IdContent { get; set; }

        [DataMember]
        public string TemplateHash { get; set; }

        #region ICloneable Members

        /// <summary>
        /// Boxes a copy of the two fields; the hash string is shared, not copied.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion
    }
}
