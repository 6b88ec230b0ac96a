/*
 * Holds one site record with an optional string-to-string Properties dictionary alongside its ids,
 * state, name and description. Clone copies the struct and then gives the copy its own dictionary.
 * GetSiteProperty reads one property and turns every kind of absence into an empty string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContractAttribute]
    public struct VUEMSite : ICloneable
    {
        [DataMemberAttribute]
        public int State { get; set; }

        [DataMemberAttribute]
        public long IdSite { get; set; }

        [DataMemberAttribute]
        public long RevisionId { get; set; }

        [DataMemberAttribute]
        public string Name { get; set; }

        [DataMemberAttribute]
        public string Description { get; set; }

        [DataMemberAttribute(IsRequired = false)]
        public Dictionary<string, string> Properties { get; set; }

        [DataMemberAttribute]
        public string Reserved01 { get; set; }


        /// <summary>
        /// Note that since there are no cloning capabilities in strings, this is a shallow copy for those
        /// objects, which is likely okay
        /// </summary>
        public object Clone()
        {
            var clone = (VUEMSite) MemberwiseClone();

            // clone deep objects
            if (Properties != null)
            {
                // Without a new dictionary, the copy and the original would share one, and a
                // change made through either would show in both. The copy uses the default,
                // case-sensitive key comparer.
                clone.Properties = new Dictionary<string, string>(Properties);
            }

            return clone;
        }

        public string GetSiteProperty(string property)
        {
            // This check also keeps a null key away from TryGetValue, which throws on null.
            if (string.IsNullOrEmpty(property))
            {
                return string.Empty;
            }

            if (Properties == null)
            {
                return string.Empty;
            }

            if (!Properties.TryGetValue(property, out string propValue))
            {
                return string.Empty;
            }


            // A key stored with a null value also yields an empty string, so {"Region": null} and
            // a missing key give the same result.
            return propValue ?? string.Empty;
        }
    }
}
