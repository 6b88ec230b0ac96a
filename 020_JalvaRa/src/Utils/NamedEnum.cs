using System;
using System.Collections.Generic;
using System.Linq;

namespace JalvaRa.Utils
{
    /// <summary>
    /// Holds a named value that represents all of the possibilities of an enum.
    /// This NamedEnum is given a display name and an internal string name for every possible value.
    /// This also can be used when multiple possible strings could map to a certain value.
    /// This makes interopping with the .net over the wire types easier.
    /// </summary>
    /// <typeparam name="T">the enum type this NamedEnum represents</typeparam>
    public class NamedEnumValue<T> where T : struct
    {
        /// <summary>
        /// Null strings become "" and a null list becomes empty, so lookups never meet null fields.
        /// </summary>
        public NamedEnumValue(T value, string display, string sfName, string[] alternateSfNames)
        {
            Value = value;
            DisplayString = display == null ? "" : display;
            InternalString = sfName == null ? "" : sfName;
            AlternateInternalStrings = alternateSfNames == null ? new string[] { } : alternateSfNames;
        }
        /// <summary>
        /// The enum value this represents. e.g. LinkAcessExpiration.Never
        /// </summary>
        public T Value { get; private set; }


        /// <summary>
        /// The string value to be displayed e.g "Never"
        /// </summary>
        public string DisplayString { get; private set; }


        /// <summary>
        /// The string value of the actual value. 
        /// e.g. "never"
        /// There can be multiple InternalStrings to the same value in these NamedEnums but one of them will always unambiguously be the first in the values list.
        /// </summary>
        public string InternalString { get; private set; }

        /// <summary>
        /// Other internal strings that map to the same value
        /// </summary>
        public IEnumerable<string> AlternateInternalStrings { get; private set; }
    }

    /// <summary>
    /// Holds a collection of Named enum values for an enum type. 
    /// e.g. LinkAcessExpiration
    /// There can be 1 unambiguous mapping from an Enum value to an internal string name and a display string. The underlying value is held within the NamedEnumValue.
    /// </summary>
    /// <typeparam name="T">represents the type of an enum</typeparam>
    public class NamedEnum<T> : IEnumerable<NamedEnumValue<T>> where T : struct
    {

        public List<NamedEnumValue<T>> values;
        private Type enumType;
        /// <summary>
        /// T is limited to a struct by its constraint, but only this runtime check makes sure it is
        /// an enum.
        /// </summary>
        public NamedEnum()
        {
            values = new List<NamedEnumValue<T>>();
            enumType = typeof(T);
            
            if (!enumType.IsEnum)
            {
                throw new ArgumentException("Type parameter to NamedEnum must be an enum.");
            }
        }
        /// <summary>
        /// Convenience method to get the Internal string name from the corresponding enum value.
        /// </summary>
        public string this[T value]
        {
            get
            {
                return this.GetInternalStringFromValue(value);
            }
        }

        /// <summary>
        /// Convenience method to get the enum value for a possible sf internal string
        /// </summary>
        public T? this[string setting]
        {
            get
            {
                return GetValueFromInternalString(setting);
            }
        }

        public T? GetValueFromDisplayString(string displayString)
        {
            foreach (var val in this.values)
            {
                if (val.DisplayString == displayString)
                {
                    return val.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Return the matching enum value or null if there is no match.
        /// </summary>
        private T? GetValueFromInternalString(string internalString)
        {
            // The first entry in list order wins. Primary and alternate names are tested together
            // for each entry before moving on, and matching is exact and case-sensitive.
            foreach (var val in this.values)
            {
                if (val.InternalString == internalString)
                {
                    return val.Value;
                }
                foreach (string alt in val.AlternateInternalStrings)
                {
                    if (alt == internalString)
                    {
                        return val.Value;
                    }
                }
            }
            return null;
        }

        private string GetInternalStringFromValue(T value)
        {
            foreach (NamedEnumValue<T> val in this.values)
            {
                if (val.Value.Equals(value))
                {
                    return val.InternalString;
                }
            }
            // A value with no entry throws instead of returning null, unlike the string lookups.
            throw new ArgumentException(enumType.Name + "." + Enum.GetName(enumType, value) + " not found in NamedEnum.", "value");
        }
        /// <summary>
        /// Gets the display string for the given enum value
        /// </summary>
        public string GetDisplayStringFromValue(T value)
        {
            foreach (NamedEnumValue<T> val in this.values)
            {
                if (val.Value.Equals(value))
                {
                    return val.DisplayString;
                }
            }
            throw new ArgumentException(enumType.Name + "." + Enum.GetName(enumType, value) + " not found in NamedEnum.", "value");
        }

        /// <summary>
        /// Lets the collection-initializer syntax in NamedEnums fill the list.
        /// </summary>
        public void Add(T value, string displayName, string sfName, params string[] alternateSFNames)
        {
            values.Add(new NamedEnumValue<T>(value, displayName, sfName, alternateSFNames));
        }

        public IEnumerator<NamedEnumValue<T>> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

    }

    public static class NamedEnums
    {
        /// <summary>
        /// Display strings come from resources, so they follow the UI culture at the time this
        /// static is first initialised. Internal names are fixed wire strings.
        /// </summary>
        public static NamedEnum<LinkAcessExpiration> LinkAcessExpirationNamedEnum = new NamedEnum<LinkAcessExpiration>
        {
            {  LinkAcessExpiration.OneDay, JalvaRa.Properties.Resources.LinkAccessExpiresInOneDay, "one day", new string[] {"a day"}},
            {  LinkAcessExpiration.ThreeDays, JalvaRa.Properties.Resources.LinkAccessExpiresInThreeDays, "three days",new string[] {}},
            {  LinkAcessExpiration.OneWeek, JalvaRa.Properties.Resources.LinkAccessExpiresInOneWeek , "a week",new string[] {"one week"}},
            {  LinkAcessExpiration.OneMonth,JalvaRa.Properties.Resources.LinkAccessExpiresInOneMonth , "a month",new string[] {"one month"}},
            {  LinkAcessExpiration.ThreeMonths, JalvaRa.Properties.Resources.LinkAccessExpiresInThreeMonths, "three months" ,new string[] {}},
            {  LinkAcessExpiration.SixMonths, JalvaRa.Properties.Resources.LinkAccessExpiresInSixMonths ,"six months",new string[] {}},
            {  LinkAcessExpiration.OneYear, JalvaRa.Properties.Resources.LinkAccessExpiresInOneYear , "a year",new string[] {"one year"}},
            {  LinkAcessExpiration.Never,    JalvaRa.Properties.Resources.LinkAccesExpiresNever , "never",new string[] {}}
        };
    }
}
