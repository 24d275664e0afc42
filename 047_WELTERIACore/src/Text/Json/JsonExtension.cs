using System;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace WELTERIA.Core.Text.Json
{
    /// <summary>
    /// Conversions between objects, JSON text and JSON values, all with the same serializer options;
    /// text is written with no escapes beyond what JSON requires.
    /// </summary>
    public static class JsonExtension
    {
        public static readonly JsonSerializerOptions SerializerOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            Converters = { new JsonValueConverter() },
        };

        /// <summary>
        /// Compact JSON text; "null" for a null value.
        /// </summary>
        public static string SerializeToString(this IJsonValue value)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                {
                    value.WriteValueTo(writer);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        internal static void WriteValueTo(this IJsonValue value, Utf8JsonWriter writer)
        {
            if (value == null)
            {
                writer.WriteNullValue();
            }
            else
            {
                value.WriteTo(writer);
            }
        }

        public static bool TryGetString(this JsonObject jsonObject, string name, out string value)
        {
            value = (jsonObject?.GetValueOrDefault(name) as JsonString)?.Value;
            return value != null;
        }

        public static IJsonValue ToJsonValue(this object obj)
        {
            if (obj == null || obj is IJsonValue)
            {
                return (IJsonValue)obj;
            }
            return new JsonParser(obj.JsonSerializeToString()).ReadValue();
        }

        public static T MapTo<T>(this IJsonValue value) => (T)value.MapTo(typeof(T));

        /// <summary>
        /// A null value maps to the type's default.
        /// </summary>
        public static object MapTo(this IJsonValue value, Type type)
        {
            if (value == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            return JsonSerializer.Deserialize(value.SerializeToString(), type, SerializerOptions);
        }

        public static string JsonSerializeToString(this object obj) =>
            JsonSerializer.Serialize(obj, obj?.GetType() ?? typeof(object), SerializerOptions);

        public static T DeserializeTo<T>(this string json) => JsonSerializer.Deserialize<T>(json, SerializerOptions);
    }
}
