/*
 * Bridges System.Text.Json and the IJsonValue model. Reading hands tokens to the reader extension,
 * or parses string tokens as JSON text, and writing emits the value's own serialized text.
 */
using System;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace WELTERIA.Core.Text.Json {
    public class JsonValueConverter : JsonConverter<IJsonValue> {
        public override bool CanConvert(Type typeToConvert) {
            // Accepts the declared type or any type implementing IJsonValue, so concrete value
            // classes also use this converter.
            if(base.CanConvert(typeToConvert)) {
                return true;
            }
            else if(typeof(IJsonValue).IsAssignableFrom(typeToConvert)) {
                return true;
            }
            return false;
        }

        public override IJsonValue Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options) {

            if(reader.TokenType == JsonTokenType.None) {
                return null;
            }
            else if(reader.TokenType == JsonTokenType.String) {
                string jsonString = reader.GetString();
                // A string token holding JSON text, such as "[1,2]", becomes that array; text that
                // fails to parse stays a plain JsonString.
                try {
                    return new JsonParser(jsonString).ReadValue();
                }
                catch(JsonParserException) {
                    return new JsonString(jsonString);
                }
            }
            else
                return reader.Deserialize();

        }
        public override void Write(Utf8JsonWriter writer, IJsonValue value, JsonSerializerOptions options) {
            writer.WriteRawValue(value.SerializeToString(), skipInputValidation:false);
        }
    }
}
