using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Obrotro.Wem.JsonUtilities
{
    /// <summary>
    /// JSON helpers shared by the agent parts, built on Newtonsoft.Json.
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// Report data carries the name of its type, so it can be read back without knowing it.
        /// </summary>
        private static readonly JsonSerializerSettings ReportDataSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        private const string RegValueTypeAttr = "Type";
        private const string RegValueDataAttr = "Data";

        #region Serialization

        /// <summary>
        /// Serializes an object to JSON
        /// </summary>
        /// <param name="value">the object to serialize</param>
        /// <param name="indented">true for indented output</param>
        public static string Serialize(object value, bool indented)
        {
            return JsonConvert.SerializeObject(value, indented ? Formatting.Indented : Formatting.None);
        }

        /// <summary>
        /// Serializes an object to JSON, same as Serialize
        /// </summary>
        public static string ToJson(object value, bool indented)
        {
            return Serialize(value, indented);
        }

        /// <summary>
        /// Deserializes JSON text to the type given
        /// </summary>
        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Parses JSON to a dynamic object (JObject, JArray or a value). The input may be JSON text
        /// or a token already parsed, so a nested member can be passed back in. Null and empty
        /// input give null.
        /// </summary>
        public static dynamic DeserializeObject(object json)
        {
            return json == null ? null : JsonConvert.DeserializeObject(json.ToString());
        }

        /// <summary>
        /// Deserializes JSON text, or a token already parsed, to the type given
        /// </summary>
        public static T DeserializeObject<T>(object json)
        {
            return json == null ? default(T) : JsonConvert.DeserializeObject<T>(json.ToString());
        }

        /// <summary>
        /// Parses a JSON object to an ExpandoObject, members read through dynamic
        /// </summary>
        public static ExpandoObject DeserializeExpandoObject(string json)
        {
            return JsonConvert.DeserializeObject<ExpandoObject>(json, new ExpandoObjectConverter());
        }

        #endregion

        #region Properties

        /// <summary>
        /// Reads one top-level property of a JSON object. Gives the default of T when the text is
        /// empty or the property is missing.
        /// </summary>
        public static T GetSimpleJsonProperty<T>(this string json, string propertyName)
        {
            if (string.IsNullOrWhiteSpace(json))
                return default(T);

            JToken token = JObject.Parse(json)[propertyName];
            return token == null ? default(T) : token.ToObject<T>();
        }

        /// <summary>
        /// Turns a JSON object into a name/value dictionary; values that are not strings keep their
        /// JSON text. Empty text gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, string> ToStringDictionary(this string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return new Dictionary<string, string>();

            return JObject.Parse(json).Properties().ToDictionary(
                p => p.Name,
                p => p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString(Formatting.None));
        }

        #endregion

        #region Report data

        /// <summary>
        /// Serializes report data together with the name of its type
        /// </summary>
        public static string SetReportData<T>(T data)
        {
            return JsonConvert.SerializeObject(data, typeof(object), ReportDataSettings);
        }

        /// <summary>
        /// Reads report data written by SetReportData as the type given
        /// </summary>
        public static T GetReportData<T>(string json)
        {
            return string.IsNullOrEmpty(json) ? default(T) : JsonConvert.DeserializeObject<T>(json, ReportDataSettings);
        }

        /// <summary>
        /// Reads report data written by SetReportData as the type named in it
        /// </summary>
        public static object GetReportData(string json)
        {
            return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject(json, ReportDataSettings);
        }

        #endregion

        #region Registry values

        /// <summary>
        /// Packs a registry value kind (REG_SZ, REG_DWORD, ...) and its data as JSON
        /// </summary>
        public static string PackRegValueData(string valueType, object valueData)
        {
            return new JObject(
                new JProperty(RegValueTypeAttr, valueType),
                new JProperty(RegValueDataAttr, valueData == null ? JValue.CreateNull() : JToken.FromObject(valueData))).ToString(Formatting.None);
        }

        /// <summary>
        /// Unpacks JSON written by PackRegValueData. The data comes back in the form the registry
        /// takes for its kind: string, byte[] for REG_BINARY, string[] for REG_MULTI_SZ, a number
        /// for the others.
        /// </summary>
        public static object UnpackRegValueData(string json, out string valueType)
        {
            JObject packed = JObject.Parse(json);
            valueType = (string)packed[RegValueTypeAttr];
            JToken data = packed[RegValueDataAttr];
            if (data == null || data.Type == JTokenType.Null)
                return null;

            switch (valueType)
            {
                case "REG_SZ":
                case "REG_EXPAND_SZ":
                    return data.ToObject<string>();
                case "REG_BINARY":
                    return data.ToObject<byte[]>();
                case "REG_MULTI_SZ":
                    return data.ToObject<string[]>();
                default:
                    return data.ToObject<object>();
            }
        }

        #endregion
    }
}
