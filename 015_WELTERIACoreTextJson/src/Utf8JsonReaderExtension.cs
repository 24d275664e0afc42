/*
 * Builds an IJsonValue tree from a Utf8JsonReader by recursive descent over its tokens.
 * Deserialize dispatches on the current token, and the object and array readers call it for each
 * member. Each call starts on a value's first token and leaves the reader on its last one, which
 * callers then step past with NextToken.
 */
using System;
using System.Linq.Expressions;
using System.Text;
using System.Text.Json;
using System.Collections.Generic;

namespace WELTERIA.Core.Text.Json {
    internal static class Utf8JsonReaderExtension {
        public static IJsonValue Deserialize(ref this Utf8JsonReader reader) {
            // Comment tokens appear only when the reader options allow them, and they are skipped
            // before choosing a value.
            while(reader.TokenType == JsonTokenType.Comment) {
                reader.NextToken();
            }

            switch(reader.TokenType) {
                case JsonTokenType.StartObject:
                    return DeserializeToObject(ref reader);

                case JsonTokenType.StartArray:
                    return DeserializeToArray(ref reader);

                case JsonTokenType.PropertyName:
                    throw new JsonParserException("Unexpected property name token");

                case JsonTokenType.String:
                    return new JsonString(reader.GetString()!);

                case JsonTokenType.Number:
                    // Numbers are read as decimal, so a value outside decimal's range makes
                    // GetDecimal throw.
                    return new JsonNumber(reader.GetDecimal());

                case JsonTokenType.True:
                case JsonTokenType.False:
                    return new JsonBoolean(reader.GetBoolean());

                case JsonTokenType.Null:
#pragma warning disable CS8603
                    return null;
#pragma warning restore CS8603

                default:
                    throw new JsonParserException("Malform JSON");
            }
        }
        public static JsonObject DeserializeToObject(ref this Utf8JsonReader reader) {
            // Steps off StartObject; an empty object lands straight on EndObject and yields no
            // properties.
            reader.NextToken();
            List<KeyValuePair<string, IJsonValue>> jsonProperties = new List<KeyValuePair<string, IJsonValue>>();

            while(reader.TokenType != JsonTokenType.EndObject) {
                // ReadPropertyName advances to the value, Deserialize stops on its last token, and
                // NextToken then moves to the next name or to EndObject.
                jsonProperties.Add(new KeyValuePair<string, IJsonValue>(reader.ReadPropertyName(), Deserialize(ref reader)));
                reader.NextToken();
            }

            return new JsonObject(jsonProperties);
        }
        public static JsonArray DeserializeToArray(ref this Utf8JsonReader reader) {

            reader.NextToken();
            List<IJsonValue> jsonItems = new List<IJsonValue>();

            while(reader.TokenType != JsonTokenType.EndArray) {
                jsonItems.Add(Deserialize(ref reader));
                reader.NextToken();
            }

            return new JsonArray(jsonItems);
        }
        public static string ReadPropertyName(ref this Utf8JsonReader reader) {
            if(reader.TokenType != JsonTokenType.PropertyName) {
                throw new JsonParserException("Expected property name token");
            }
            string? propertyName = reader.GetString();
            reader.NextToken();
#pragma warning disable CS8603, CS8604
            return propertyName;
#pragma warning restore CS8603, CS8604
        }

        public static void NextToken(ref this Utf8JsonReader reader) { 
            // Turns the reader's end of input into a JsonParserException rather than a false
            // return.
            if(!reader.Read())
                throw new JsonParserException("Unexpected end-of-stream.");
        }
    }
}
