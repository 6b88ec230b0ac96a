/*
 * Deserializes a command request by reading its CommandType first and then filling an instance of
 * the matching class, InstallUpgradeRequest or the base CommandRequest; writing is left to the
 * serializer.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ShareFile.Client.Windows.Models.Types.ServiceCommands;

namespace ShareFile.Client.Windows.Models.Converters
{
    /// <summary>
    /// Reads a CommandRequest as the request class that matches its CommandType.
    /// </summary>
    public class CommandRequestConverter : JsonConverter
    {
        /// <summary>
        /// With CanWrite false the serializer writes requests its usual way, so WriteJson is not
        /// reached.
        /// </summary>
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return typeof(CommandRequest).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var jObject = JObject.Load(reader);
            // The property name matches in any casing, and a missing one fails the read instead of
            // defaulting.
            var commandType = jObject.GetValue(nameof(CommandRequest.CommandType), StringComparison.OrdinalIgnoreCase)?.ToObject<CommandType>()
                ?? throw new JsonSerializationException("Command type missing");

            CommandRequest request;
            switch (commandType)
            {
                case CommandType.InstallUpgrade:
                    request = new InstallUpgradeRequest();
                    break;
                default:
                    request = new CommandRequest();
                    break;
            }

            // jObject holds the whole object, so a fresh reader over it fills the chosen instance;
            // Populate fills that existing object instead of passing the root back through this
            // converter.
            serializer.Populate(jObject.CreateReader(), request);
            return request;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
