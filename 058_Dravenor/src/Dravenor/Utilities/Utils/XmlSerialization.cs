using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Dravenor.Utilities.Utils
{
    /// <summary>
    /// Provides xml serialization / deserialization methods
    /// </summary>
    public static class XmlSerialization
    {
        /// <summary>
        /// Serializes an object to xml string
        /// </summary>
        /// <typeparam name="T">The object type</typeparam>
        /// <param name="obj">The object</param>
        /// <returns>An xml formatted string</returns>
        public static string SerializeObject<T>(T obj)
        {
            try
            {
                // The bytes written in UTF-8 are decoded back with UTF8Encoding, so the string is
                // the XML text as serialized.
                using (var memoryStream = new MemoryStream())
                using (var xmlTextWriter = new XmlTextWriter(memoryStream, new UTF8Encoding(false)))
                {
                    var xmlSerializer = new XmlSerializer(typeof(T));
                    xmlSerializer.Serialize(xmlTextWriter, obj);
                    var buffer = memoryStream.ToArray();
                    return new UTF8Encoding().GetString(buffer);
                }
            }
            catch (Exception ex)
            {
                // The message includes only the inner exception; the full exception is kept as the
                // inner exception of the one thrown.
                throw new SerializationException(string.Format("Cannot serialize object type: {0}.\r\nException: {1}", typeof(T).Name, ex.InnerException), ex);
            }
        }

        /// <summary>
        /// Deserializes an object from an xml string
        /// </summary>
        /// <typeparam name="T">The object type</typeparam>
        /// <param name="xml">The xml string to deserialize from</param>
        /// <returns>The object read from the xml string</returns>
        public static T DeserializeObject<T>(string xml)
        {
            try
            {
                // The string is re-encoded to UTF-8 bytes before reading, so the encoding in the
                // XML declaration should agree with this.
                using (var memoryStream = new MemoryStream(new UTF8Encoding().GetBytes(xml)))
                using (var xmlTextReader = new XmlTextReader(memoryStream) { XmlResolver = null })
                {
                    var deserializer = new XmlSerializer(typeof(T));
                    return (T)deserializer.Deserialize(xmlTextReader);
                }
            }
            catch (Exception ex)
            {
                throw new SerializationException(string.Format("Cannot deserialize object type: {0}.\r\nException: {1}", typeof(T).Name, ex.InnerException), ex);
            }
        }
    }
}
