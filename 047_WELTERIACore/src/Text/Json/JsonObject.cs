using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace WELTERIA.Core.Text.Json
{
    /// <summary>
    /// Fields in source order, duplicates kept; lookups by name ignore case and take the first.
    /// </summary>
    public class JsonObject : IJsonValue, IEnumerable<KeyValuePair<string, IJsonValue>>
    {
        private readonly List<KeyValuePair<string, IJsonValue>> _fields;

        public JsonObject(IEnumerable<KeyValuePair<string, IJsonValue>> fields)
        {
            _fields = fields.ToList();
        }

        public JsonValueType ValueType => JsonValueType.Object;

        public IEnumerable<string> FieldNames => _fields.Select(f => f.Key);

        public IJsonValue GetValueOrDefault(string name) =>
            _fields.FirstOrDefault(f => string.Equals(f.Key, name, StringComparison.OrdinalIgnoreCase)).Value;

        public void WriteTo(Utf8JsonWriter writer)
        {
            writer.WriteStartObject();
            foreach (var field in _fields)
            {
                writer.WritePropertyName(field.Key);
                field.Value.WriteValueTo(writer);
            }
            writer.WriteEndObject();
        }

        public IEnumerator<KeyValuePair<string, IJsonValue>> GetEnumerator() => _fields.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => this.SerializeToString();
    }
}
