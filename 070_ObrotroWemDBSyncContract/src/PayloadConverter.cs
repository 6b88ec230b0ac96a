using System;
using System.IO;
using System.Runtime.Serialization.Formatters;
using Dotmim.Sync.Enumerations;
using Dotmim.Sync.Messages;
using Newtonsoft.Json;


namespace Obrotro.Wem.DBSync.Contract
{
    public static class PayloadConverter
    {
        public static byte[] SerializeMessage<T>(T message, SerializationFormat format)
        {
            if (format == SerializationFormat.Json)
            {
                return JsonSerialize<T>(message);
            }
            else if (format == SerializationFormat.Binary)
            {
                return BinarySerialize<T>(message);
            }
            else
            {
                throw new NotSupportedException($"Invalid payload format: {format}");
            }
        }

        static byte[] BinarySerialize<T>(T message)
        {
            using (var ms = new MemoryStream())
            {
                var serializer = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter
                { TypeFormat = FormatterTypeStyle.TypesAlways };
                serializer.Serialize(ms, message);
                return ms.ToArray();
            }
        }

        static byte[] JsonSerialize<T>(T message)
        {
            using (var ms = new MemoryStream())
            {
                using (var sw = new StreamWriter(ms))
                {
                    var json = JsonConvert.SerializeObject(message);
                    sw.Write(json);
                }
                return ms.ToArray();
            }
        }

        public static T DeserializeMessage<T>(byte[] payload, SerializationFormat format)
        {
            if (payload == null)
            {
                throw new ArgumentNullException("Invalid payload.");
            }

            if (format == SerializationFormat.Json)
            {
                return JsonDeserialize<T>(payload);
            }
            else if (format == SerializationFormat.Binary)
            {
                return BinaryDeserialize<T>(payload);
            }
            else
            {
                throw new NotSupportedException($"Invalid payload format: {format}");
            }
        }

        static T BinaryDeserialize<T>(byte[] data)
        {
            using (var ms = new MemoryStream(data))
            {
                var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter
                { TypeFormat = FormatterTypeStyle.TypesAlways };

                return (T)formatter.Deserialize(ms);
            }
        }


        static T JsonDeserialize<T>(byte[] data)
        {
            using (var ms = new MemoryStream(data))
            {
                using (var sr = new StreamReader(ms))
                {
                    var json = sr.ReadToEnd();
                    return JsonConvert.DeserializeObject<T>(json);
                }
            }
        }

    }
}
