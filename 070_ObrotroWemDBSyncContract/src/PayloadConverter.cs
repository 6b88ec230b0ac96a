/*
 * Turns sync messages into byte payloads and back, in the format given by the sync framework's
 * SerializationFormat. JSON goes through Newtonsoft.Json as text. Binary goes through
 * BinaryFormatter with full type names, and on reading, MessageTypeBinder refuses any type outside
 * the set that sync messages are made of. A payload must be read with the format it was written
 * in, since each format has its own reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using Dotmim.Sync;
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
                // Any format value other than Json or Binary, such as an integer cast to the enum,
                // throws instead of producing a payload.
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
                    // Disposing the writer flushes its buffered text into the stream before
                    // ToArray. Reading the array inside this using block could miss bytes still
                    // held in the buffer.
                    sw.Write(json);
                }
                return ms.ToArray();
            }
        }

        public static T DeserializeMessage<T>(byte[] payload, SerializationFormat format)
        {
            if (payload == null)
            {
                // Only null is rejected here; an empty array is passed on to the chosen reader.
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
                { TypeFormat = FormatterTypeStyle.TypesAlways, Binder = new MessageTypeBinder() };

                // If the root object is an allowed type other than T, this cast throws
                // InvalidCastException.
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

        /// <summary>
        /// Binds only the types sync messages are made of: those of this contract and of the sync
        /// framework, and the lists, arrays and column values they hold. Any other type is refused.
        /// </summary>
        sealed class MessageTypeBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // With throwOnError true, a type name that cannot be resolved throws here instead
                // of reaching IsMessageType as null.
                var type = Type.GetType(typeName + ", " + assemblyName, true);

                if (!IsMessageType(type))
                {
                    throw new SerializationException($"Type not allowed in a sync message: {type}");
                }

                return type;
            }

            static bool IsMessageType(Type type)
            {
                if (type.IsArray)
                {
                    // An array passes when its element type does; for example, string[] is checked
                    // as string.
                    return IsMessageType(type.GetElementType());
                }

                if (type.IsGenericType)
                {
                    var definition = type.GetGenericTypeDefinition();
                    // Only List<> and Nullable<> are open, and every type argument is checked.
                    // List<Guid> passes, but Dictionary<string, string> is refused even though
                    // string is allowed.
                    return (definition == typeof(List<>) || definition == typeof(Nullable<>)) && type.GetGenericArguments().All(IsMessageType);
                }

                // Any type from this assembly or from the assembly holding SyncContext passes as a
                // whole. Outside those assemblies, only primitives, string, object, decimal, Guid,
                // DateTime, DateTimeOffset and TimeSpan are allowed.
                return type.Assembly == typeof(PayloadConverter).Assembly || type.Assembly == typeof(SyncContext).Assembly
                    || type.IsPrimitive || type == typeof(string) || type == typeof(object) || type == typeof(decimal)
                    || type == typeof(Guid) || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan);
            }
        }

    }
}
