using System;
using Newtonsoft.Json;
using Splat;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// JSON helpers that fall back to a default value instead of throwing.
    /// </summary>
    public static class JsonConvertEx
    {
        public static string SerializeObject(object value, params JsonConverter[] converters)
        {
            return JsonConvert.SerializeObject(value, converters);
        }

        /// <summary>
        /// Deserializes <paramref name="value"/>; an empty text, a null result or invalid JSON gives
        /// <paramref name="defaultValue"/>.
        /// </summary>
        public static T DeserializeObject<T>(string value, T defaultValue, params JsonConverter[] converters)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return defaultValue;
            }

            try
            {
                var result = JsonConvert.DeserializeObject<T>(value, converters);
                return result == null ? defaultValue : result;
            }
            catch (JsonException exception)
            {
                LogHost.Default.Warn(exception, $"Could not deserialize {typeof(T).Name}.");
                return defaultValue;
            }
        }
    }
}
