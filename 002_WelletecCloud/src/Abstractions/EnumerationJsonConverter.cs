using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Writes an <see cref="Enumeration"/> value as its id and reads it back to the declared value with
    /// that id (an object with an <c>Id</c> property is read as well).
    /// </summary>
    public class EnumerationJsonConverter<T> : JsonConverter<T> where T : Enumeration
    {
        public override void WriteJson(JsonWriter writer, T value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            writer.WriteValue(value.Id);
        }

        public override T ReadJson(JsonReader reader, Type objectType, T existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            switch (token.Type)
            {
                case JTokenType.Integer:
                    return Enumeration.GetValue<T>(token.Value<int>());
                case JTokenType.String:
                    var text = token.Value<string>();
                    return int.TryParse(text, out var id) ? Enumeration.GetValue<T>(id) : Enumeration.GetValue<T>(text);
                case JTokenType.Object:
                    var idToken = token["Id"];
                    return idToken != null ? Enumeration.GetValue<T>(idToken.Value<int>()) : Enumeration.GetValue<T>(token["Name"]?.Value<string>());
                default:
                    return null;
            }
        }
    }
}
