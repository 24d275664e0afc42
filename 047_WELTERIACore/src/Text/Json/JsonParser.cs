using System;
using System.Text;
using System.Text.Json;

namespace WELTERIA.Core.Text.Json
{
    /// <summary>
    /// Reads one JSON value from text; malformed text, or text after the value, throws
    /// JsonParserException.
    /// </summary>
    public class JsonParser
    {
        private readonly string _text;

        public JsonParser(string text)
        {
            _text = text;
        }

        public IJsonValue ReadValue()
        {
            var reader = new Utf8JsonReader(Encoding.UTF8.GetBytes(_text ?? ""));
            try
            {
                reader.NextToken();
                var value = reader.Deserialize();
                if (reader.Read())
                {
                    throw new JsonParserException("Unexpected data after the JSON value.");
                }
                return value;
            }
            catch (JsonException ex)
            {
                throw new JsonParserException(ex.Message);
            }
        }
    }
}
