using System;
using Match3Engine.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace network
{
    /// <summary>Reads a PendingServerMessage as the Match3Engine.Models subclass its "type" names.</summary>
    public class PendingServerMessageConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(PendingServerMessage);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            var json = JObject.Load(reader);
            var typeName = (string)json["type"];
            var type = typeName == null ? null : typeof(PendingServerMessage).Assembly.GetType(typeof(PendingServerMessage).Namespace + "." + typeName);
            if (type == null || !typeof(PendingServerMessage).IsAssignableFrom(type))
            {
                type = typeof(PendingServerMessage);
            }
            var message = Activator.CreateInstance(type);
            serializer.Populate(json.CreateReader(), message);
            return message;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
